/*
 * Runs a manual test whose ManualTestResult is created with the test, given an end time at Stop,
 * and saved or deleted with the test. Start makes the result the only entry of the result list,
 * takes the millisecond tick count as offset and copies the side into the result. Stop stores the
 * end relative to that offset. In offline mode both skip status changes and the base calls.
 * SaveAll saves the base test first and then each entry in Results; Delete removes the result
 * rows by SQL before the base delete.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.System;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Entities.Units;
using Privivia.ObdeRex.Domain.Interfaces.Repository;
using Privivia.ObdeRex.Domain.Interfaces.TestResults;
using Privivia.ObdeRex.Domain.Interfaces.Tests;
using Privivia.ObdeRex.Domain.Services.Tools;
using Caliburn.Micro;
using NHibernate;
using System.Linq;
using Privivia.ObdeRex.Domain.Entities.Template;
using Privivia.ObdeRex.Domain.Interfaces.Template;
using Recording = Privivia.ObdeRex.Domain.Entities.Units.Recording;

namespace Privivia.ObdeRex.Domain.Entities.Tests
{
    [Serializable]
    public class ManualTest : TestBase
    {
        #region fields

        private TemplateProtocolStep _protocolStep;
        private TestType _type;
        private ManualTestResult _result;

        #endregion

        #region properties

        public ManualTestResult Result
        {
            get => _result;
            set => _result = value;
        }

        /// <summary>
        /// Loads lazily: when the list is null and TestId is nonzero, results are fetched from the
        /// data manager; otherwise an empty list is kept.
        /// </summary>
        public override ObservableCollection<ITestResult> Results
        {
            get
            {
                if (_results == null)
                {
                    if (TestId != 0)
                        _results = new ObservableCollection<ITestResult>(IoC.Get<IAppDataManager>()
                            .GetTestResults(this));
                    if (_results == null)
                        _results = new ObservableCollection<ITestResult>();
                }

                return _results;
            }
        }

        #endregion

        #region ctors

        /// <summary>
        /// Leaves _result null, unlike the public constructor.
        /// </summary>
        private ManualTest()
        {
        }

        /// <summary>
        /// Create a new manual test.
        /// </summary>
        /// <param name="type">Test type. Eg., maximum voluntary contraction, MVC</param>
        /// <param name="protocolStep">Protocol step of the test template.</param>
        /// <param name="setInitialStatus">Whether the initial test status is set. Default true.</param>
        public ManualTest(TestType type, TemplateProtocolStep protocolStep, bool setInitialStatus = true) : base(type, protocolStep, setInitialStatus)
        {
            _protocolStep = protocolStep;
            _type = type;
            // End is filled in later by Stop.
            _result = new ManualTestResult(this) {Start = 0, Taken = DateTime.Now}; 
        }

        #endregion

        #region method

        // methods
        public override TestStartResult Start(bool customRecording = false,
            Recording recording = Recording.Off)
        {
            _results = new ObservableCollection<ITestResult> { Result };
            TimestampOffset = Environment.TickCount;
            // Result must exist, so a test built by the parameterless constructor needs Result set
            // before Start.
            Result.Side = TestSide;

            if (Offline)
            {
                return TestStartResult.NoError;
            }


            return base.Start(customRecording, recording);
        }

        public override TestStartResult StartTest()
        {
            ChangeTestStatus(TestStatuses.Started);

            return base.StartTest();
        }

        public override async Task Stop(bool silentStop = false)
        {
            // save time
            Result.End = Environment.TickCount - TimestampOffset;

            if (!Offline)
            {
                ChangeTestStatus(TestStatuses.Finished);
                await base.Stop(silentStop);
            }
        }

        /// <summary>
        /// With overrideDal, the base outcome is not checked and each result goes through
        /// NHibernateHelper.EmergencySave. Otherwise a failed base save ends the call before any
        /// result is saved, and the first failing Persist stops the loop, logs a warning and makes
        /// the call return false.
        /// </summary>
        public override bool SaveAll(bool overrideDal = false)
        {
            var result = true;
            var resultsPersisted = true;
            var message = "";
            if (overrideDal)
            {
                base.SaveAll(overrideDal);
            } else
            {
                if (!base.SaveAll())
                    return false;
            }

            foreach (var testResultBase in Results)
            {
                if (overrideDal)
                {
                    NHibernateHelper.EmergencySave(testResultBase);
                }
                else
                {
                    if (!IoC.Get<IAppDataManager>().Persist(testResultBase))
                    {
                        resultsPersisted = false;
                        message = "Manual test result failed to save.";
                        break;
                    }
                }
            }

            if (!resultsPersisted)
            {
                Logger.Warn("Test save doesn't succeed. " + message);
                result = false;
            }

            return result;
        }

        public override void Delete()
        {
            // The numeric TestId is turned into a Guid by LittleEndianGuidConverter and passed as
            // text to Firebird's CHAR_TO_UUID. Result rows are then matched on their TEST column
            // and removed in their own committed transaction before base.Delete runs.
            var converter = new LittleEndianGuidConverter();
            var guid = (Guid) converter.Convert(TestId, null, null, null);

            using (var session = NHibernateHelper.GetSession())
            {
                using (var transaction = session.BeginTransaction())
                {
                    var squery = "DELETE FROM ManualTestResult WHERE TEST=CHAR_TO_UUID(:testGuid)";

                    session.CreateSQLQuery(squery).SetParameter("testGuid", guid.ToString()).ExecuteUpdate();
                    transaction.Commit();
                }

                session.Close();
            }

            base.Delete();
        }

        #endregion
    }
}
