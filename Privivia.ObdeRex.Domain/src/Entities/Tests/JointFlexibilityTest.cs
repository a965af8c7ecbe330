/*
 * Keeps, for each EgmSensor feeding a joint flexibility test, one tuple holding the first and
 * latest sample timestamps and the lowest and highest angle seen, updated by ProcessData as
 * samples arrive. Stop turns each tuple into a JointFlexibilityTestResult, shifting its times by
 * TimestampOffset, and adds it to Results. SaveAll saves the base test first and then each result.
 * Delete removes the stored results by a direct SQL statement before the base test is deleted. The
 * Results getter loads saved results lazily when the collection is empty and the test has an id.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Castle.Core.Logging;
using Privivia.ObdeRex.Domain.Entities.Events.EventArgs;
using Privivia.ObdeRex.Domain.Entities.Sensors;
using Privivia.ObdeRex.Domain.Entities.Template;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Entities.Units;
using Privivia.ObdeRex.Domain.Services.Tools;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.System;
using Privivia.ObdeRex.Domain.Interfaces.Repository;
using Privivia.ObdeRex.Domain.Interfaces.Template;
using Privivia.ObdeRex.Domain.Interfaces.TestResults;
using Privivia.ObdeRex.Domain.Interfaces.Tests;
using Privivia.ObdeRex.Domain.Interfaces.Sensors;
using NHibernate;
using Privivia.ObdeRex.Domain.Interfaces.Units;

namespace Privivia.ObdeRex.Domain.Entities.Tests
{
    [Serializable] public class JointFlexibilityTest : TestBase
    {
        private IUnit _mainEgmUnit;
        /// <summary>
        /// One entry per sensor: start and end are the raw microsecond timestamps of the first and
        /// latest sample, minAngle and maxAngle are running extremes, and taken is the wall-clock
        /// time of the first sample.
        /// </summary>
        private List<(string attachmentPoint, ISensor, int start, int end, short minAngle, short maxAngle, DateTime taken, bool isPrimary)> _sensorsResultsList;

        public override ObservableCollection<ITestResult> Results
        {
            get
            {
                // Only a null collection counts as unloaded.
                if (_results == null)
                {
                    if (TestId != 0)
                    {
                        _results =
                            new ObservableCollection<ITestResult> (IoC.Get<IAppDataManager> ().GetTestResults (this));
                    }

                    // An unsaved test (TestId 0) or a null answer gets an empty collection, so the
                    // getter never returns null.
                    if (_results == null) _results = new ObservableCollection<ITestResult> ();
                }

                return _results;
            }
        }

        public JointFlexibilityTest () : base ()
        {
        }

        public JointFlexibilityTest (TestType type, TemplateProtocolStep protocolStep, bool setInitialStatus = true)
            : base (type, protocolStep, setInitialStatus)
        { 
            // ProcessData uses this unit to decide which samples from secondary template units are
            // recorded.
            _mainEgmUnit = ProtocolStep.Template.UnitTypes.FirstOrDefault(t => t.IsPrimary).PreferredUnit;
            _sensorsResultsList =
                new List<(string attachmentPoint, ISensor, int start, int end, short minAngle, short maxAngle, DateTime
                    taken, bool isPrimary)> ();
        }

    protected override bool ProcessData (DataReceivedEventArgs e, ITestBase t, ITemplateUnit u)
        {
            // Primary units are always recorded; a secondary unit counts only when the sensor's
            // unit is the primary unit's preferred unit, and everything else goes to the base
            // handling.
            if (e.Sensor is EgmSensor && u.IsPrimary && u is TemplateUnit)
            {
                return ProcessEgmSensorSensor (e, (TemplateUnit) u);
            }
            else if(e.Sensor is EgmSensor && !u.IsPrimary && u is TemplateUnit && e.Sensor.Unit == _mainEgmUnit)
            {
                return ProcessEgmSensorSensor (e, (TemplateUnit) u);
            }

            return base.ProcessData(e, t, u);
        }

        private bool ProcessEgmSensorSensor (DataReceivedEventArgs e, TemplateUnit t)
        {
            // Data[0] is read as the timestamp in microseconds and Data[1] as the angle;
            // Convert.ToInt16 throws for an angle outside the short range.
            int microseconds = (int) e.Data[0];
            var sensor = e.Sensor;
            var angle = Convert.ToInt16 (e.Data[1]);
            var existingPoint = _sensorsResultsList.FirstOrDefault (sd => sd.Item2 == sensor);
            // The default tuple has a null sensor, so equality with default means this sensor has
            // no entry yet.
            if (!existingPoint.Equals (default))
            {
                // Tuples are values, so the changed copy has to replace the stored one. Example:
                // an entry with min 10 and max 40 that gets a sample of 5 becomes min 5, max 40,
                // with end moved to the new timestamp.
                _sensorsResultsList.Remove (existingPoint);
                existingPoint.end = microseconds;
                existingPoint.minAngle = (existingPoint.minAngle > angle ? angle : existingPoint.minAngle);
                existingPoint.maxAngle = (existingPoint.maxAngle < angle ? angle : existingPoint.maxAngle);
                _sensorsResultsList.Add (existingPoint);
            }
            else
            {
                // The first sample sets start and end to the same timestamp and both extremes to
                // its angle.
                _sensorsResultsList.Add ((t.Name, sensor, microseconds, microseconds, angle, angle, DateTime.Now, t.IsPrimary));
            }

            // Listeners receive only the angle, never the timestamp.
            OnDataAvailable (sensor, new object[] {angle}, t);
            return true;
        }

        public override bool SaveAll(bool overrideDal = false)
        {
            bool result = true, commonResult = true;
            string commonError = "";
            bool baseSaved = true;

            // With overrideDal, the base result is ignored and every result goes through
            // EmergencySave. Without it, results are written only after the base save succeeds,
            // and the loop stops at the first failed Persist.
            if (overrideDal)
            {
                base.SaveAll(overrideDal);
            }
            else
            {
                baseSaved = base.SaveAll(false);
            }

            if (baseSaved)
            {
                foreach (var r in Results)
                {
                    if (overrideDal)
                    {
                        NHibernateHelper.EmergencySave(r);
                    }
                    else
                    {
                        if (!IoC.Get<IAppDataManager>().Persist(r))
                        {

                            commonResult = false;
                            commonError = "Joint flexibility test result failed to save.";
                            break;
                        }
                    }
                }
            }

            if (!commonResult)
            {
                IoC.Get<ILogger>().Warn($"Test save doesn't succeed. {commonError}");
                result = false;
            }

            return result;
        }

        public override TestStartResult Start(bool customRecording = false,
            Recording recording = Recording.Off)
        {
            // The caller's recording arguments are replaced by no custom recording and
            // Recording.Off, and offline tests skip the base start entirely.
            _results = new ObservableCollection<ITestResult>();
            _sensorsResultsList?.Clear();
            if (!Offline)
            {
                return base.Start(false, Recording.Off);
            }

            return TestStartResult.NoError;
        }

        public override TestStartResult StartTest()
        {
            // The status changes to Started before the base class starts the test.
            ChangeTestStatus(TestStatuses.Started);
            return base.StartTest();
        }

        public override async Task Stop(bool silentStop = false)
        {
            // Offline tests skip the status change and the base stop, but they still build results
            // from the collected tuples.
            if (!Offline)
            {
                ChangeTestStatus(TestStatuses.Finished);
                await base.Stop(silentStop);
            }

            foreach (var (attachmentPoint, _, start, end, minAngle, maxAngle, taken, isPrimary) in _sensorsResultsList)
            {
                // Times are made relative to TimestampOffset. Example: a raw start of 2,500,000
                // with an offset of 2,000,000 gives a Start of 500,000.
                JointFlexibilityTestResult result = new JointFlexibilityTestResult(this)
                {
                    AttachmentPoint = attachmentPoint,
                    Start = start - TimestampOffset,
                    End = end - TimestampOffset,
                    MinAngle = minAngle,
                    MaxAngle = maxAngle,
                    Side = TestSide,
                    Taken = taken,
                    PrimaryResult = isPrimary,
                };
                Results.Add(result);
            }
        }

        public override void Delete()
        {
            // The numeric TestId is converted to a Guid, whose string form Firebird's CHAR_TO_UUID
            // matches against the TEST column.
            LittleEndianGuidConverter guidConverter = new LittleEndianGuidConverter();
            Guid id = (Guid) guidConverter.Convert(TestId, null, null, null);
            using (ISession session = NHibernateHelper.GetSession())
            {
                using (ITransaction transaction = session.BeginTransaction ())
                {
                    var hql = "DELETE FROM JointFlexibilityTestResult WHERE TEST=CHAR_TO_UUID(:id)";
                    var query = session.CreateSQLQuery (hql);
                    query.SetParameter ("id", id.ToString ());
                    query.ExecuteUpdate ();
                    // The result rows are committed in their own transaction before base.Delete
                    // runs.
                    transaction.Commit ();
                }

                session.Close ();
            }
            base.Delete();
        }
    }
}
