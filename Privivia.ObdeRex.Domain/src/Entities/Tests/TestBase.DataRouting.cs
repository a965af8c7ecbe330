/*
 * Routes live and offline sensor samples of a test session to plot events and to the per-unit data
 * cache, and keeps the highest timestamp seen in _lastTimestamp. That timestamp and
 * TimestampOffset set the default window in which wireless recording units are checked for time
 * gaps. Gaps are added to UnitTimeGaps. Test and custom status changes go through single methods
 * that write the bound properties. Recalculation runs in a fixed order: InitRecalculation resets
 * calculation state and sets Skip. The caller then fills _recalculatedResults. FinalizeRecalculation moves _recalculatedResults into
 * _results, persists when recalculating, clears Skip and announces the change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ceras;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Events.EventArgs;
using Privivia.ObdeRex.Domain.Entities.Events.EventHandlers;
using Privivia.ObdeRex.Domain.Entities.Interception;
using Privivia.ObdeRex.Domain.Entities.Messages;
using Privivia.ObdeRex.Domain.Entities.Sensors;
using Privivia.ObdeRex.Domain.Entities.Sensors.SoftSensors;
using Privivia.ObdeRex.Domain.Entities.Template;
using Privivia.ObdeRex.Domain.Entities.Units;
using Privivia.ObdeRex.Domain.Interfaces.Repository;
using Privivia.ObdeRex.Domain.Interfaces.Report;
using Privivia.ObdeRex.Domain.Interfaces.Sensors;
using Privivia.ObdeRex.Domain.Interfaces.Template;
using Privivia.ObdeRex.Domain.Interfaces.Tests;
using Privivia.ObdeRex.Domain.Interfaces.TestResults;
using Privivia.ObdeRex.Domain.Interfaces.Units;
using Caliburn.Micro;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Interfaces.System;
using System.Buffers;
using EventArgs = System.EventArgs;

namespace Privivia.ObdeRex.Domain.Entities.Tests
{
    public partial class TestBase : ITestBase, IResultsSource, ICloneable, global::System.ComponentModel.INotifyPropertyChanged, IExportable, IReportDataContainer
    {       
        /// <summary>
        /// Finds the last sync-out and the last sync-in marker at or before the timestamp, takes
        /// the earlier of the two and subtracts 100. For example, with timestamp 5000, SyncOutData
        /// [1000, 4000, 6000] and SyncInData [3000], outts is 4000 and intss is 3000, so the result
        /// is (true, 2900). With checkOnly it only reports whether any sync data exists, with
        /// timestamp 0.
        /// </summary>
        public (bool success, int timestamp) GetSyncRelatedTs(
            int timestamp,
            [global::System.Diagnostics.CodeAnalysis.SuppressMessage("ReSharper.DPA", "DPA0003: Excessive memory allocations in LOH", MessageId = "type: System.Int32[]")]
            bool checkOnly = false)
        {
            // Unless a marker is found, the caller gets success false and the timestamp it passed
            // in.
            var ret = (success: false, timestamp);
            try
            {
                var syncOut = CheckSyncOutData();
                var syncIn = CheckSyncInData();
                if (checkOnly)
                    return (syncOut || syncIn, 0);
                var outts = 0;
                var intss = 0;
                // LastOrDefault returns the last match in stored order, which is the nearest
                // marker only if the list is ascending. It returns 0 when nothing matches, so a
                // marker whose value is 0 counts as absent.
                if (syncOut)
                    outts = SyncOutData.Where(d => d <= timestamp).LastOrDefault();
                if (syncIn)
                    intss = SyncInData.Where(d => d <= timestamp).LastOrDefault();
                if (intss != 0 && outts != 0)
                {
                    ret.success = true;
                    ret.Item2 = intss >= outts
                        ? outts - 100
                        : intss - 100;
                }
                else if (intss != 0)
                {
                    ret.success = true;
                    ret.Item2 = intss - 100;
                }
                else if (outts != 0)
                {
                    ret.success = true;
                    ret.Item2 = outts - 100;
                }
            }
            catch (Exception ex)
            {
                // An exception is only logged as a warning, and whatever ret holds at that point
                // is returned.
                IoC.Get<Castle.Core.Logging.ILogger>().Warn(ex.Message);
                
            }

            return ret;
        }

        /// <summary>
        /// Offline samples reach OfflineDataAvailable only when ShouldPlot is set. Here the result
        /// is true in every case.
        /// </summary>
        protected virtual bool ProcessOfflineData(OfflineDataReceivedEventArgs eventArgs, ITestBase test, TemplateUnit templateUnit, CombinedTemplateUnit combinedTemplateUnit)
        {
            if (eventArgs.ShouldPlot)
                OnOfflineDataAvailable(eventArgs.Sensor, eventArgs.Data, templateUnit, combinedTemplateUnit);
            return true;
        }

        /// <summary>
        /// Live samples are plotted only for the primary template unit. DataReceived calls this for
        /// both soft and hard sensors.
        /// </summary>
        protected virtual bool ProcessData(DataReceivedEventArgs eventArgs, ITestBase test, ITemplateUnit templateUnit)
        {
            if (eventArgs.ShouldPlot && templateUnit.IsPrimary)
                OnDataAvailable(eventArgs.Sensor, eventArgs.Data, templateUnit);
            return true;
        }

        public void OnDataAvailable(ISensor sensor, object[] data, ITemplateUnit templateUnit = null)
        {
            DataAvailable?.Invoke(sensor, data, this, templateUnit);
        }

        protected virtual void OnOfflineDataAvailable(ISensor sensor, List<object[]> data, TemplateUnit templateunit, CombinedTemplateUnit combinedTemplateUnit)
        {
            OfflineDataAvailable?.Invoke(sensor, data, this, templateunit, combinedTemplateUnit);
        }

        /// <summary>
        /// Default window for the gap search: from TimestampOffset to the highest timestamp
        /// DataReceived has recorded.
        /// </summary>
        protected virtual int[] GetUnitDataRange()
        {
            return new[] { TimestampOffset, _lastTimestamp };
        }

        /// <summary>
        /// Appends to UnitTimeGaps and never clears it, so repeated calls add more entries. Gaps
        /// are recorded only when a range is passed. With a null range the samples are sorted, but
        /// nothing is added.
        /// </summary>
        protected void FindUnitDataGaps(
            [global::System.Diagnostics.CodeAnalysis.SuppressMessage("ReSharper.DPA", "DPA0003: Excessive memory allocations in LOH", MessageId = "type: System.Int32[]")]
            int[] range = null,
            List<IUnit> exceptionList = null)
        {
            if (range != null)
                Logger.InfoFormat("Data range is from {0} to {1}", range[0], range[1]);
            var test = new SortedDictionary<int, int>();

            if (UnitTimeGaps == null)
                UnitTimeGaps = new List<KeyValuePair<IUnit, int[]>>();
            // Only wireless units with DefaultRecording On are examined, both here and in the data
            // filter below.
            if (Units.Any(t => t.IsWireless && t.DefaultRecording == Recording.On))
            {
                if (UnitTimeGaps == null)
                    UnitTimeGaps = new List<KeyValuePair<IUnit, int[]>>();
                foreach (var dataWT in Data.Where(t => t.TemplateUnit != null && (t.TemplateUnit as TemplateUnit).PreferredSensor != null && (t.TemplateUnit as TemplateUnit).PreferredSensor.Unit.IsWireless && (t.TemplateUnit as TemplateUnit).PreferredSensor.Unit.DefaultRecording == Recording.On))
                {
                    bool exception;
                    var templateunit = dataWT.TemplateUnit as TemplateUnit;
                    var samplerate = dataWT.TemplateUnit.PreferredSensor.Unit.RecordingSampleRate;
                    IoC.Get<LoggingInterceptor>().Logger.Info(String.Format("Checking data fot {0}", dataWT.TemplateUnit.PreferredSensor.Unit.Name));
                    // Unit types 10 and 13 are passed over without any gap check.
                    switch (dataWT.TemplateUnit.UnitTypeMseId)
                    {
                        case 10:
                            break;
                        case 13:
                            break;
                        default:
                            // A zero sample rate becomes 1, which avoids dividing by zero. The
                            // interval uses integer division, so a rate of 200 gives 5 and a rate
                            // of 3 gives 333.
                            if (samplerate == 0)
                                samplerate = 1;
                            var insterval = 1000 / samplerate;
                            var tuUnit = templateunit.PreferredSensor.Unit;
                            // The unit is taken from Units by matching MseId, so that it matches
                            // the entries in exceptionList.
                            var unit = Units.FirstOrDefault(l => l.MseId == tuUnit.MseId);
                            exception = exceptionList != null && exceptionList.Contains(unit);

                            IList<KeyValuePair<int, object[]>> keyValuePairs = new List<KeyValuePair<int, object[]>>();
                            if (range == null)
                            {
                                keyValuePairs = dataWT.RawData.OrderBy(t => t.Key).ToList();
                            }
                            else
                            {
                                // Both ends of the range are inclusive. Sorting before filtering
                                // keeps the keys ascending for the differences taken below.
                                keyValuePairs = dataWT.RawData.OrderBy(t => t.Key).Where(t => t.Key >= range[0] && t.Key <= range[1]).ToList();
                            }
                            if (range != null)
                            {
                                if (exception)
                                {
                                    IoC.Get<Castle.Core.Logging.ILogger>().Info(unit.Name + " in exception list");
                                    var isLaserUnit = unit is LaserUnit;
                                    var doublecount = keyValuePairs.Select(t => t.Key).OrderBy(t => t);
                                    var list = doublecount.ToList();
                                    // A unit with no samples in the range gets the whole range as
                                    // one gap.
                                    if (!list.Any())
                                    {
                                        UnitTimeGaps.Add(new KeyValuePair<IUnit, int[]>(unit, new[] { range[0], range[1] }));
                                    }
                                    else
                                    {
                                        // Start gap example: with range [1000, 5000], interval 10
                                        // and a first sample at 1030, the gap of 30 is more than
                                        // 10, so [1000, 1030] is added. For a laser unit, a gap of
                                        // exactly interval plus or minus 5 (15 or 5 here) is not
                                        // counted.
                                        var gap = list[0] - range[0];
                                        bool add = gap > insterval;
                                        if (isLaserUnit)
                                        {
                                            //some samples are a little bit shifted behind and laser unit treats it like a gap 
                                            if (gap == insterval + 5 || gap == insterval - 5)
                                                add = false;
                                        }

                                        if (add)
                                        {
                                            UnitTimeGaps.Add(new KeyValuePair<IUnit, int[]>(unit, new[] { range[0], list[0] }));
                                            IoC.Get<Castle.Core.Logging.ILogger>().Info($"{unit.Name} has start gap from> {range[0]} to> {list[0]}");
                                        }

                                        // Compares each pair of neighbouring sample keys.
                                        // Duplicate keys give a difference of 0 and never count as
                                        // a gap.
                                        for (int i = 1; i < list.Count; i++)
                                        {
                                            var l = list[i] - list[i - 1];
                                            add = l > insterval;
                                            if (isLaserUnit)
                                            {
                                                if (l == insterval + 5 || l == insterval - 5)
                                                    add = false;
                                            }
                                            if (add)
                                            {
                                                UnitTimeGaps.Add(new KeyValuePair<IUnit, int[]>(unit, new[] { list[i - 1], list[i] }));
                                                IoC.Get<Castle.Core.Logging.ILogger>().Info($"{unit.Name} has gap from> {list[i - 1]} to> {list[i]}");
                                            }
                                        }

                                        // End gap from the last sample to the end of the range.
                                        // Laser units allow up to 200 here instead of the interval
                                        // tolerance, so a last sample at 4850 in a range ending at
                                        // 5000 adds nothing.
                                        var k = range[1] - list[list.Count - 1];
                                        add = k > insterval;
                                        if (isLaserUnit && add)
                                            if (k <= 200)
                                                add = false;
                                        if (add)
                                        {
                                            UnitTimeGaps.Add(new KeyValuePair<IUnit, int[]>(unit, new[] { list[list.Count - 1], range[1] }));
                                            IoC.Get<Castle.Core.Logging.ILogger>().Info($"{unit.Name} has end gap from> {list[list.Count - 1]} to> {range[1]}");
                                        }
                                    }
                                }
                                else
                                {
                                    // A unit that is not in exceptionList is recorded with the
                                    // full range as a single gap, without looking at its samples.
                                    UnitTimeGaps.Add(new KeyValuePair<IUnit, int[]>(unit, new[] { range[0], range[1] }));
                                }
                            }
                            break;
                    }
                }
            }
        }

        protected virtual void OnPropertyChanged([global::System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new global::System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Asking for the current status returns it unchanged without writing it again, except in
        /// two cases. Idle is written again, and so is any status while Reviving is set, which also
        /// clears Reviving. In every other case the new status is written and returned.
        /// </summary>
        public virtual TestStatuses ChangeTestStatus(TestStatuses newStatus = TestStatuses.Idle)
        {
           if (TestStatus == newStatus)
           {
               if (newStatus == TestStatuses.Idle)
                   TestStatus = newStatus;
               if(Reviving)
               {
                   Reviving = false;
                   TestStatus = newStatus;
               }
               else
                   return TestStatus;
           }
           TestStatus = newStatus;
           return newStatus;
        }

        /// <summary>
        /// All five arguments are kept together in _lastCustomStatus. Each one is assigned even
        /// when it is left at its default, so a call with only statusText sets StartButtonText and
        /// StartButtonEnabled to null. Status is written last.
        /// </summary>
        public virtual void ChangeCustomStatus(
            string statusText = null,
            string subStatusText = null,
            TestViewLedColors ledColor = TestViewLedColors.NoChange,
            string startButtonText = null,
            bool? startButtonEnabled = null)
        {
            _lastCustomStatus = new Tuple<string, string, TestViewLedColors, string, bool?>(statusText, subStatusText, ledColor, startButtonText, startButtonEnabled);
            LedColor = ledColor;
            StartButtonText = startButtonText;
            StartButtonEnabled = startButtonEnabled;
            SubStatusText = subStatusText;
            Status = statusText;
        }

        /// <summary>
        /// Puts the test in offline mode. A test that is NotAvailable, Idle or Finished moves to
        /// Recalculating. In that case every Data entry is unloaded and _testData is dropped. Any other
        /// status, such as CalculatingResults, copies _testData into TempDataContainer instead.
        /// </summary>
        protected virtual bool InitRecalculation(ITestResult initResult = null)
        {
                   
            Offline = true;
            Started = false;
            
            if (TestStatus == TestStatuses.NotAvailable || TestStatus == TestStatuses.Idle || TestStatus == TestStatuses.Finished)
                ChangeTestStatus(TestStatuses.Recalculating);
            if (TestStatus == TestStatuses.Recalculating)
            {
                foreach (var d in Data)
                {
                    IoC.Get<IAppDataManager>().Unload(d);
                }

                _testData = null;
            }
            else
            {
                TempDataContainer = new List<ITestData>(_testData.ToList());
            }

            // Calculation objects and _recalculatedResults start empty, so results from an earlier run cannot mix
            // into this one.
            CalculatedDataObject = null;
            CalcObjectCollection.Clear();
            _recalculatedResults = new List<ITestResult>();
            // With no raw samples at all, the test returns to Idle and false tells the caller to
            // stop. Otherwise Skip stays true until FinalizeRecalculation clears it.
            if (Data.All(t => t.RawData == null || t.RawData.Count == 0)) //check if raw data is empty (soft sensors)
            {
                ChangeTestStatus(TestStatuses.Idle);
                return false;
            }
            Skip = true;
            return true;
        }

        /// <summary>
        /// Two modes. With a result, only the first entry of _recalculatedResults replaces it: it takes over Taken
        /// and UserWeight, the old result is deleted, and the new one is added to _results and
        /// persisted. Without a result, _recalculatedResults is appended to _results. When recalculating, old results are
        /// deleted first and the new ones are persisted.
        /// </summary>
        protected virtual void FinalizeRecalculation(ITestResult result)
        {
            if (result != null)
            {
                if (_recalculatedResults.Any())
                {
                    var tempres = _recalculatedResults[0];
                    tempres.Taken = result.Taken;
                    tempres.UserWeight = result.UserWeight;
                    IoC.Get<IAppDataManager>().DeleteResult(result);
                    _results.Add(tempres);
                    IoC.Get<IAppDataManager>().Persist(tempres);
                }
            }
            else
            {
                if (TestStatus == TestStatuses.Recalculating)
                {
                // Iterates over a list copy of Results while deleting.
                foreach (var r in Results.ToList())
                {
                    IoC.Get<IAppDataManager>().DeleteResult(r);
                }
                }
                // _results is cleared only in these two statuses. In any other status the new results
                // are appended to the existing ones.
                if (TestStatus == TestStatuses.CalculatingResults || TestStatus == TestStatuses.Recalculating)
                    _results.Clear();

                foreach (var r in _recalculatedResults)
                {
                    _results.Add(r);
                    if (TestStatus == TestStatuses.Recalculating)
                    {
                    IoC.Get<IAppDataManager>().Persist(r);
                    }
                }
            }
            // Skip is cleared before the listeners are notified, so handlers of TestResultsCanged
            // see it as false.
            Skip = false;
            if (TestStatus == TestStatuses.Recalculating)
            {
            IoC.Get<IAppDataManager>().Persist(this);
            }
            OnTestResultsChanged();
            ExtendRawData();
        }

        /// <summary>
        /// The ReloadTest message is published without being awaited, so its UI-thread handlers may
        /// run after this method returns.
        /// </summary>
        protected virtual void OnTestResultsChanged()
        {
            TestResultsCanged?.Invoke(this, EventArgs.Empty);
            var msg = new GenericMessage(MessageActions.ReloadTest, this);
            IoC.Get<IEventAggregator>().PublishOnUIThreadAsync(msg);
        }

        protected virtual void OnWdtFinished(ISensor sensor)
        {
            WdtFinished?.Invoke(sensor);
        }

        protected virtual void OnWirelessDataReady(ITestData testData)
        {
            WirelessDataReady?.Invoke(testData);
        }

        /// <summary>
        /// Returns false only when a predefined test time is set and the start falls after the
        /// limit. For example, with TimestampOffset 1000 and PredefinedTestTime 10, the check is
        /// startTime - 1000 &gt; 11000, so any start after 12000 is rejected. With
        /// PredefinedTestTime 0 the result is always true.
        /// </summary>
        protected bool ValidateResultStart(int startTime)
        {
            var ret = true;
            if (PredefinedTestTime > 0 && (startTime - TimestampOffset > TimestampOffset + PredefinedTestTime * 1000))
                ret = false;
            return ret;
        }

        protected void DataReceived(DataReceivedEventArgs eventArgs)
        {
            var hardSensor = eventArgs.Sensor;
            // Samples are dropped unless the test is running and no data transfer is in progress.
            if (!Running || TestStatus == TestStatuses.DataTransfer)
            {
                return;
            }

            if(!(hardSensor is SoftSensor) && hardSensor.Unit.UnitType.MseId == 9)//mse id = 9 = trigger
                Logger.Info("Trigger data arrived");
            var softSensor = eventArgs.Sensor as SoftSensor;
            // The first element of Data must be a boxed int timestamp, because the unboxing cast
            // throws for any other type.
            var timestamp = (int)eventArgs.Data[0];
            // _lastTimestamp only grows. GetUnitDataRange uses it as the end of the gap-search
            // window.
            if (timestamp > _lastTimestamp)
            {
               _lastTimestamp = timestamp; 
            }

            if (softSensor != null)
            {
                // Soft sensors are matched by reference against the template's combined unit
                // types. SingleOrDefault throws if the same unit appears more than once.
                var combinedTemplateUnit = ProtocolStep.Template.CombinedUnitTypes.SingleOrDefault(ut => ut == softSensor.TemplateUnit);
                if (combinedTemplateUnit == null)
                    return;

                ProcessData(eventArgs, this, combinedTemplateUnit);

                if (!eventArgs.ShouldSave)
                    return;
                //save data to cache
                var testdata =
                    Data.Where(d => d is MultiTestData).SingleOrDefault(d => d.CommonTempUnit == combinedTemplateUnit);
                if (testdata == null)
                    return;
                var time = timestamp;
                // The value queued is a copy, so later changes to eventArgs.Data do not reach the
                // cache. The enqueue runs on a task that is not awaited, so this method returns
                // before the value is stored.
                var data = new object[eventArgs.Data.Length];
                Array.Copy(eventArgs.Data, data, data.Length);
                Task.Factory.StartNew(() => testdata.EnqueueValue(time, data));                
                return;
            }

            // Offset detection runs only for hard sensors, before the template unit is matched.
            DetectOffset(eventArgs);
            var templateUnits = UnitTypesList.Where(t => t.UnitType.MseId == hardSensor.Unit.UnitType.MseId);
            // When several template units share the unit type, the sample goes to the one whose
            // preferred sensor sent it. When none matches, it is neither cached nor plotted.
            if (templateUnits.Count() > 1)
                templateUnits = templateUnits.Where(t => t.PreferredSensor == hardSensor);

            var templateUnit = templateUnits.SingleOrDefault();
            if (templateUnit == null)
                return;
            Running = true;
            if (eventArgs.ShouldSave)
            {
                // In polling tests, samples earlier than TimestampOffset are not cached but are
                // still plotted below. Other test types cache every sample.
                if (TestType.TestTypeId != TypeOfTest.PolingTest || timestamp >= TimestampOffset)
                {
                    //save data to cache
                    var testdata = Data.SingleOrDefault(d => !(d is MultiTestData) && d.TemplateUnit == templateUnit);
                    if (testdata != null)
                    {
                        var time = timestamp;
                        var data = new object[eventArgs.Data.Length];
                        Array.Copy(eventArgs.Data, data, data.Length);
                        Task.Factory.StartNew(() => testdata.EnqueueValue(time, data));
                    }
                }
            }
            // Plotting happens after caching is queued and does not depend on ShouldSave.
            ProcessData(eventArgs, this, templateUnit);
        }
    }
}
