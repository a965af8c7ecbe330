/*
 * Runs a test that can be paused and resumed, turning each recorded stretch into an
 * AdvancedTestResult whose Start and End are sample timestamps. StartTest and UnPause set
 * Recording status, ProcessData tracks the first and latest timestamp of each stretch, and Pause
 * closes the stretch into Results. When the test is segmented, Stop moves the earliest segment
 * start to TimestampOffset, GetUnitDataRange spans all segments, and SaveAll keeps only raw data
 * inside segments before it persists the test, data, results and template. Clear and Delete remove
 * results along with their data or database rows.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Caliburn.Micro;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Events;
using Privivia.ObdeRex.Domain.Entities.Messages;
using Privivia.ObdeRex.Domain.Entities.Template;
using Privivia.ObdeRex.Domain.Entities.System;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Entities.Units;
using Privivia.ObdeRex.Domain.Interfaces;
using Privivia.ObdeRex.Domain.Interfaces.Template;
using Privivia.ObdeRex.Domain.Interfaces.TestResults;
using Privivia.ObdeRex.Domain.Interfaces.Tests;
using Privivia.ObdeRex.Domain.Interfaces.Units;
using Privivia.ObdeRex.Domain.Services.Tools;
using IAppDataManager = Privivia.ObdeRex.Domain.Interfaces.Repository.IAppDataManager;
using DataReceivedEventArgs = Privivia.ObdeRex.Domain.Entities.Events.EventArgs.DataReceivedEventArgs;
using Privivia.ObdeRex.Domain.Entities.Sensors;


namespace Privivia.ObdeRex.Domain.Entities.Tests
{
    /// <summary>
    /// Represemts actual test made upon given test data, base for real test result creation.
    /// </summary>
    [Serializable]
    public class AdvancedTest : TestBase
    {
        /// <summary>
        /// Segment being recorded; it is null until the first pause and is replaced on each
        /// UnPause.
        /// </summary>
        private AdvancedTestResult _result;
        /// <summary>
        /// First timestamp seen since start or the last resume; 0 means none has been captured yet.
        /// </summary>
        private int _resumeTime;
        /// <summary>
        /// Latest timestamp seen, used as the End of the segment that Pause closes.
        /// </summary>
        private int _pauseTime;
        private bool _testPaused;

        /// <summary>
        /// Get the test results
        /// </summary>
        public override ObservableCollection<ITestResult> Results
        {
            get
            {
                // A saved test (TestId not 0) asks the data manager on the first read; an unsaved
                // test gets an empty collection.
                if (_results == null)
                {
                    if (TestId != 0)
                    {
                        _results = new ObservableCollection<ITestResult>(
                            IoC.Get<IAppDataManager>()
                                .GetTestResults(this));
                    }

                    if (_results == null)
                    {
                        _results = new ObservableCollection<ITestResult>();
                    }
                }
                return _results;
            }
        }

        public AdvancedTest()
            : base() { }

        public AdvancedTest(TestType type, TemplateProtocolStep protocolStep, bool setInitialStatus = true)
            : base(type, protocolStep, setInitialStatus)
        {
            _results = new ObservableCollection<ITestResult>();
        }

        protected override bool ProcessData(DataReceivedEventArgs eventArgs, ITestBase test, ITemplateUnit templateUnit)
        {
            if (Offline)
            {
                return base.ProcessData(eventArgs, test, templateUnit);
            }

            // The first element of each sample is taken as its timestamp.
            int timestamp = (int)eventArgs.Data[0];

            // Only the first sample after a resume sets the start, so a sample with timestamp 0
            // leaves it at 0 and the next sample sets it. While paused, samples still move
            // _pauseTime but never _resumeTime.
            if (_resumeTime == 0 && !_testPaused)
            {
                _resumeTime = timestamp;
            }

            _pauseTime = timestamp;

            return base.ProcessData(eventArgs, test, templateUnit);
        }

        /// <summary>
        /// Gets the range of the data to be considered as valid.
        /// </summary>
        /// <returns></returns>
        protected override int[] GetUnitDataRange()
        {
            // Segmented data spans from the earliest segment start to the latest segment end, gaps
            // included; segments 120-2000 and 2600-4100 give 120 and 4100.
            if (Segmented && Results.Any())
            {
                return
                    new[]
                    {
                        Results.Min(r => r.Start),
                        Results.Max(r => r.End)
                    };
            }

            return base.GetUnitDataRange();
        }

        /// <summary>
        /// The segments are the stretches the user recorded, which the samples do not tell, so a
        /// recalculation keeps them, stored anew as the other tests store their recalculation.
        /// </summary>
        protected override void FinalizeRecalculation(ITestResult result)
        {
            var segments = result == null ? Results.ToList() : new List<ITestResult> { result };
            _recalculatedResults.AddRange(segments.Select(r => new AdvancedTestResult(this) { Side = r.Side, Taken = r.Taken, Start = r.Start, End = r.End }));
            base.FinalizeRecalculation(result);
        }

        /// <summary>
        /// Pauses the test
        /// </summary>
        public override void Pause(bool onlyTestPause = true)
        {
            ChangeTestStatus(TestStatuses.Paused);
            // Trigger sensors are pulled on each Pause and again on each UnPause.
            foreach (var converter in Sensors.Where(t => t.Unit is TriggerUnit).OfType<TriggerSensor>())
            {
                converter.Pull();
            }

            _testPaused = true;
            // The first pause builds the segment from TimestampOffset, with Taken moved back by
            // that offset in milliseconds; later pauses fill the segment that UnPause created,
            // starting from _resumeTime. Recording from offset 120 and pausing after sample 2000
            // gives 120-2000; resuming with samples 2600 to 4100 and pausing again gives
            // 2600-4100.
            if (_result == null)
            {
                _result = new AdvancedTestResult(this)
                {
                    Side = TestSide,
                    Taken = DateTime.Now.AddMilliseconds(-TimestampOffset),
                    Start = TimestampOffset,
                    End = _pauseTime
                };
            }
            else
            {
                _result.Start = _resumeTime;
                _result.End = _pauseTime;
            }

            // Resets the marker so the next sample after UnPause sets the new segment start.
            _resumeTime = 0;

            // If a result already ends at this timestamp, no sample has come since the last pause,
            // so nothing is added, published or raised.
            if (Results.Any(t => t is AdvancedTestResult r && r.End == _pauseTime))
            {
                return;
            }

            Results.Add(_result);

            var message = new MessageForTestDebugger(MessageActions.TestDebug,
                $"Start: {_result.Start} ---> End: {_result.End}   TimestampOffset: {TimestampOffset}");

            EventAggregator.PublishOnUIThreadAsync(message);
            // Listeners receive the closed segment as the only item of the data array.
            OnDataAvailable(null, new object[] { _result });
        }

        /// <summary>
        /// Continue the paused test
        /// </summary>
        public override void UnPause(bool onlyTestPause = true)
        {
            ChangeTestStatus(TestStatuses.Recording);

            //unPause converter
            foreach (var converter in Sensors.Where(t => t.Unit is TriggerUnit).OfType<TriggerSensor>())
            {
                converter.Pull();
            }

            // Fresh result for the next segment; its Start and End are set only when Pause closes
            // it.
            _result = new AdvancedTestResult(this) { Side = TestSide, Taken = DateTime.Now };
            _testPaused = false;
        }

        /// <summary>
        /// Clears the specified test data
        /// </summary>
        /// <param name="clearData"></param>
        /// <param name="items"></param>
        public override void Clear(ClearDataType clearData, List<ITestResult> items)
        {
            // ClearDataType.RemoveAll is handled by the base class; any other value apart from
            // SelectedItems changes nothing.
            switch (clearData)
            {
                case ClearDataType.RemoveAll:
                    base.Clear(clearData, items);
                    break;

                case ClearDataType.SelectedItems:
                    // Every result must be an AdvancedTestResult, or Cast throws.
                    var results = Results
                                    .Cast<AdvancedTestResult>()
                                    .Where(t => t.IsSelected)
                                    .ToList();

                    var pairs = results.Select(selection =>
                        new KeyValuePair<int, int>(selection.Start, selection.End)).ToList();

                    foreach (var data in Data)
                    {
                        // Snapshot of the entries, so RawData can be changed while they are
                        // enumerated.
                        var keysToRemove = data.RawData.ToList();

                        // Ranges are inclusive: a selected segment 100-200 removes keys 100
                        // through 200 from every data set.
                        foreach (var key in pairs.SelectMany(kvp => 
                            keysToRemove.Where(pair => pair.Key >= kvp.Key && pair.Key <= kvp.Value)))
                        {
                            data.RawData.Remove(key.Key);
                        }
                    }

                    foreach (var advancedTestResult in results)
                    {
                        Results.Remove(advancedTestResult);
                    }

                    break;
            }
        }

        /// <summary>
        /// Stops the current test
        /// </summary>
        public override async Task Stop(bool silentStop = false)
        {
            await base.Stop(false);
            ChangeTestStatus(TestStatuses.Finished);
            Running = false;

            if (!Segmented)
            {
                return;
            }

            // The earliest segment is moved to start at TimestampOffset, which widens the range
            // that SaveAll keeps.
            var firstResult = Results
                                .Cast<AdvancedTestResult>()
                                .OrderBy(t => t.Start)
                                .FirstOrDefault();

            if (firstResult != null && firstResult.Start != TimestampOffset)
            {
                firstResult.Start = TimestampOffset;
            }
        }

        /// <summary>
        /// Saves the Test with all the Data included
        /// </summary>
        /// <param name="overrideDal">If set to TRUE, it will override concurrency with last saved version. i.e. for stopping test when exception occurs</param>
        /// <returns>True if save succeeds otherwise false.</returns>
        public override bool SaveAll(bool overrideDal = false)
        {
            if (!Segmented)
            {
                return base.SaveAll(overrideDal);
            }
            bool result = true;
            bool succeed = true;
            string failMessage = "";

            // With overrideDal, TestId is reset to 0 and saving goes through
            // NHibernateHelper.EmergencySave, and every emergency save below counts as success.
            // Without it, a failed Persist jumps to end and skips the remaining saves.
            if (overrideDal)
            {
                TestId = 0;
                NHibernateHelper.EmergencySave(this);
            }
            else
            {
                succeed = IoC.Get<IAppDataManager>().Persist(this);

                if (!succeed)
                {
                    failMessage = "Advanced test template failed to save.";
                    goto end;
                }
            }

            foreach (var data in Data)
            {
                // Keeps only samples inside some result range, inclusive; with segments 120-2000
                // and 2600-4100, key 2300 is dropped. Overlapping segments select a key twice, and
                // the ContainsKey check adds it only once.
                var keys = data.RawData.OrderBy(t => t.Key).ToList();
                var selectedKeys = new List<KeyValuePair<int, object[]>>();

                foreach (AdvancedTestResult testResult in Results)
                {
                    selectedKeys.AddRange(keys.Where(t => t.Key >= testResult.Start && t.Key <= testResult.End));
                }

                // RawData is trimmed in memory before saving, so it stays trimmed even if the save
                // below fails.
                data.RawData.Clear();

                foreach (KeyValuePair<int, object[]> keyValuePair in selectedKeys)
                {
                    if (!data.RawData.ContainsKey(keyValuePair.Key))
                    {
                        data.RawData.Add(keyValuePair.Key, keyValuePair.Value);
                    }
                }

                if (overrideDal)
                {
                    data.SaveAll(overrideDal);
                    succeed = true;
                    continue;
                }

                succeed = data.SaveAll(false);
                if (!succeed)
                {
                    failMessage = "Advanced test data failed to save.";
                    goto end;
                }
            }

            foreach (ITestResult item in Results)
            {
                if (overrideDal)
                {
                    NHibernateHelper.EmergencySave(item);
                    succeed = true;
                    continue;
                }

                succeed = IoC.Get<IAppDataManager>().Persist(item);
                if (!succeed)
                {
                    failMessage = "Advanced test result failed to save.";
                    goto end;
                }
            }

            // Marks the template as having tests before it is persisted.
            ProtocolStep.Template.HasTests = true;

            if (overrideDal)
            {
                NHibernateHelper.EmergencySave(ProtocolStep.Template);
                succeed = true;
            }
            else
            {
                succeed = IoC.Get<IAppDataManager>().Persist(ProtocolStep.Template);
                if (!succeed)
                {
                    failMessage = "Advanced test template failed to save.";
                }
            }

        // Every failure path arrives here with succeed false; the warning is logged and false is
        // returned.
        end:
            if (!succeed)
            {
                IoC.Get<Castle.Core.Logging.ILogger>().Warn($"Test save doesn't succeed. {failMessage}");
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Deletes the test with all defendence object from DB
        /// </summary>
        public override void Delete()
        {
            var converter = new LittleEndianGuidConverter();
            // LittleEndianGuidConverter turns TestId into the Guid compared against the TEST
            // column.
            var newGuid = (Guid)converter.Convert(TestId, null, null, null);

            using (var session = NHibernateHelper.GetSession())
            {
                using (var transaction = session.BeginTransaction())
                {
                    // Result rows are deleted in their own committed transaction before
                    // base.Delete runs.
                    string sqlDelete = $"DELETE FROM AdvancedTestResult WHERE TEST=CHAR_TO_UUID('{newGuid}')";

                    var query = session.CreateSQLQuery(sqlDelete);
                    query.ExecuteUpdate();

                    transaction.Commit();
                }

                session.Close();
            }

            base.Delete();
        }

        /// <summary>
        /// Tell mainboard to start test
        /// </summary>
        public override TestStartResult StartTest()
        {
            // Status switches to Recording before the base start runs.
            ChangeTestStatus(TestStatuses.Recording);
            return base.StartTest();
        }
    }
}
