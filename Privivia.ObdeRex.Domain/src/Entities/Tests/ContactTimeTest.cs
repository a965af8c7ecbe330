/*
 * Turns trigger-mat edge events into contact results, works out summary values from them, and
 * saves the test with its data cropped to the window the results cover. Live data enters through
 * ProcessData and replayed data through ProcessOfflineData. Both go through ProcessIrMat, which
 * pairs a falling edge with the next rising edge and hands the pair to CreateTestResult. Start and
 * Recalculate call InitializeTest first, so the counters and the pending edge are reset before any
 * event arrives. CalculateResults, SaveAll and CalculateTimeSegments read the results afterwards.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Caliburn.Micro;
using Castle.Core.Logging;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Common.Extensions;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Events.EventArgs;
using Privivia.ObdeRex.Domain.Entities.Sensors;
using static Privivia.ObdeRex.Domain.Entities.Shared.CommonStructures;
using Privivia.ObdeRex.Domain.Entities.Template;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Entities.Units;
using Privivia.ObdeRex.Domain.Interfaces.Repository;
using Privivia.ObdeRex.Domain.Interfaces.Sensors;
using Privivia.ObdeRex.Domain.Interfaces.Template;
using Privivia.ObdeRex.Domain.Interfaces.TestResults;
using Privivia.ObdeRex.Domain.Interfaces.Tests;
using Privivia.ObdeRex.Domain.Services.Tools;

namespace Privivia.ObdeRex.Domain.Entities.Tests
{
    [Serializable]
    public class ContactTimeTest : TestBase
    {
        /// <summary>
        /// Shortest accepted contact in ms; shorter contacts are dropped without taking a running
        /// number.
        /// </summary>
        private int _minContactTime;
        /// <summary>
        /// Timestamp of the pending falling edge; 0 means no contact is open.
        /// </summary>
        private int _fallingTime;
        /// <summary>
        /// Last running number given out; the first accepted contact gets 1.
        /// </summary>
        private int _runningNumber;
        /// <summary>
        /// Set by the first accepted contact; until then each falling edge moves TimestampOffset.
        /// </summary>
        private bool _testStarted;

        public override global::System.Collections.ObjectModel.ObservableCollection<ITestResult> Results
        {
            get
            {
                // The first read of a saved test (TestId not 0) queries the data manager; an unsaved
                // test gets an empty collection, so this getter never returns null.
                if (_results == null)
                {
                    if (TestId != 0)
                    {
                        _results = new global::System.Collections.ObjectModel.ObservableCollection<ITestResult>(
                            IoC.Get<IAppDataManager>().GetTestResults(this));
                    }

                    if (_results == null)
                    {
                        _results = new global::System.Collections.ObjectModel.ObservableCollection<ITestResult>();
                    }
                }

                return _results;
            }
        }

        [Description("ContNum")]
        public int ContactsNumber => Results?.Count ?? 0;

        [Description("Tt,s")]
        public double TotalTime { get; set; }

        [Description("Freq,contsPerSec")]
        public double Frequency { get; set; }

        [Description("Avg_tc,ms")]
        public int AverageContactTime { get; set; }

        public ContactTimeTest()
        {
        }

        public ContactTimeTest(TestType type, Template.TemplateProtocolStep protocolStep, bool setInitialStatus = true) : base(type, protocolStep, setInitialStatus)
        {
        }

        public override TestStartResult Start(bool customRecording = false, Recording recording = Recording.Off)
        {
            // The reset must come before base.Start so that edges arriving at once meet cleared
            // counters.
            InitializeTest();
            Running = true;
            ChangeTestStatus(TestStatuses.Recording);
            return base.Start(customRecording, recording);
        }

        public override global::System.Threading.Tasks.Task Stop(bool silentStop = false)
        {
            ChangeTestStatus(TestStatuses.Finished);
            var stop = base.Stop(silentStop);
            Running = false;

            return stop;
        }

        public override void CalculateResults()
        {
            if (!Results.Any()) return;
            // Results are ordered by RunningNumber so that the last contact sets the end of the
            // test.
            var results = Results.Cast<ContactTimeTestResult>().OrderBy(a => a.RunningNumber).ToList();
            var lastResult = results.Last();
            // Example: last Time 3000 ms and ContactTime 200 ms give TotalTime 3.2 s; with 10
            // results Frequency is 10 / 3.2 = 3.125 contacts per second.
            TotalTime = ((double)lastResult.Time + lastResult.ContactTime) / 1000.0;
            Frequency = results.Count / TotalTime;
            // The average is cut to a whole number of ms, not rounded.
            AverageContactTime = (int) results.Average(a => a.ContactTime);
        }

        public override void UpdateSetupParameters((TestSetupParameters, object) parameter)
        {
            // Only a MinContactTime given as a positive int is taken; any other parameter or value
            // is ignored. InitializeTest later overrides it if the template holds a value that
            // parses.
            if (parameter.IsDefault()) return;
            if (parameter.Item1 != TestSetupParameters.MinContactTime) return;
            if (!(parameter.Item2 is int param)) return;
            if (param <= 0) return;
            _minContactTime = param;
        }

        public override bool SaveAll(bool overrideDal = false)
        {
            var result = true;
            var failureReason = "";
            // The emergency path clears TestId and saves through NHibernateHelper; data saves are
            // then not checked, while the normal path stops at the first failed persist.
            if (overrideDal)
            {
                TestId = 0;
                NHibernateHelper.EmergencySave(this);
            }
            else
            {
                if (!IoC.Get<IAppDataManager>().Persist(this))
                {
                    return WarnAndExit("Contact Time test template failed to save.");
                }
            }

            var conditionCode = ProtocolStep.Template.Condition.TestConditionId;
            // The window start is TimestampOffset minus 500 ms, but never earlier than
            // FirstTimeStamp. Example: offset 12000 and first stamp 11000 give 11500.
            var delta = FirstTimeStamp > TimestampOffset - 500 ? FirstTimeStamp : TimestampOffset - 500;
            //for trigger measurement save just the part of the data that corresponds to the test results
            if (conditionCode == TestConditionCode.Ct)
            {
                int minTime, maxTime;
                if (Results != null && Results.Any())
                {
                    var results = Results.Cast<ContactTimeTestResult>().ToList();
                    minTime = results.Min(t => t.Start);
                    maxTime = results.Max(t => t.End);
                    // Results are stored relative to TimestampOffset, so Start gets delta added
                    // and End gets the offset added. Example: Start 0 and End 3400 with the values
                    // above keep raw keys 11500 to 15400.
                    minTime += delta;
                    maxTime += TimestampOffset;
                }
                else
                {
                    // With no results, everything from delta up to the last received timestamp is
                    // kept.
                    minTime = delta;
                    maxTime = _lastTimestamp;
                }

                foreach (var testData in Data.Where(t => t.RawData.Count > 0))
                {
                    // ToList takes a copy so that entries can be removed from RawData while
                    // iterating.
                    foreach (var item in testData.RawData.ToList()
                                 .Where(kvp => kvp.Key < minTime || kvp.Key > maxTime))
                    {
                        testData.RawData.Remove(item.Key);
                    }

                    if (overrideDal)
                    {
                        testData.SaveAll(overrideDal);
                    }
                    else
                    {
                        if (testData.SaveAll(false)) continue;
                        return WarnAndExit("Contact Time test data failed to save.");
                    }
                }
            }


            if (Results != null)
            {
                foreach (var testResult in Results)
                {
                    if (overrideDal)
                    {
                        NHibernateHelper.EmergencySave(testResult);
                    }
                    else
                    {
                        if (IoC.Get<IAppDataManager>().Persist(testResult)) continue;
                        return WarnAndExit("Contact Time test result failed to save.");
                    }
                }
            }

            // The template is marked as having tests and saved even when the data step was skipped
            // for other condition codes.
            ProtocolStep.Template.HasTests = true;
            if (overrideDal)
            {
                NHibernateHelper.EmergencySave(ProtocolStep.Template);
            }
            else
            {
                if (!IoC.Get<IAppDataManager>().Persist(ProtocolStep.Template))
                {
                    failureReason = "Contact Time test template failed to save.";
                    result = false;
                }
            }

            // Notify runs before the failure check, so listeners hear about the template even when
            // its save failed.
            ProtocolStep.Template.Notify();

            if (!result)
            {
                return WarnAndExit(failureReason);
            }


            return result;

            bool WarnAndExit(string reason)
            {
                IoC.Get<ILogger>().Warn($"Test save doesn't succeed. {reason}");
                return false;
            }
        }


        public override void CalculateTimeSegments()
        {
            var delta = FirstTimeStamp > TimestampOffset - 500 ? FirstTimeStamp : TimestampOffset - 500;
            // Expects at least one result, since Min and Max throw on an empty collection. The
            // window uses the same offsets as SaveAll and is added as a new segment.
            var minTime = Results.Min(t => t.Start);
            var maxTime = Results.Max(t => t.End);

            minTime += delta;
            maxTime += TimestampOffset;

            TimestampSegments.Add(new[] { minTime, maxTime });
        }

        public override void Recalculate(object result = null)
        {
            // The edge state is reset first, so a replay pairs edges from scratch rather than
            // continuing from the live run.
            InitializeTest();

            base.Recalculate((ITestResult)result);
        }

        protected override bool ProcessData(DataReceivedEventArgs e, ITestBase t, ITemplateUnit u)
        {
            // Only trigger-sensor events on the primary concrete TemplateUnit are handled; other
            // events report as not processed.
            return e.Sensor is TriggerSensor && u.IsPrimary && u is TemplateUnit && ProcessIrMat(e, u);
        }


        protected override bool ProcessOfflineData(OfflineDataReceivedEventArgs eventArgs, ITestBase test,
            TemplateUnit templateUnit,
            CombinedTemplateUnit combinedTemplateUnit)
        {
            // Without a recalculation request, offline data goes through the base handling
            // unchanged.
            if (eventArgs.ShouldRecalculate == false)
            {
                return base.ProcessOfflineData(eventArgs, test, templateUnit, combinedTemplateUnit);
            }

            if (eventArgs.Data.Any())
            {
                // Each item holds a timestamp at index 0 and an edge byte at index 1, rebuilt as a
                // live-style event so that replay follows the same pairing rules.
                foreach (var item in eventArgs.Data)
                {
                    var e = new DataReceivedEventArgs
                    {
                        Sensor = eventArgs.Sensor,
                        DataContainer = new RoutingDataContainer
                        {
                            Timestamp = (int)item[0],
                            Edge = (TriggerEdge)(byte)item[1],
                            SensorType = SensorType.Trigger,
                            SensorVariant = SensorVariant.Single
                        }
                    };
                    ProcessIrMat(e, templateUnit);
                }

                // The base Recalculate finalizes once the replay is done.
            }


            return true;
        }

        private void InitializeTest()
        {
            _testStarted = false;
            _runningNumber = 0;
            _fallingTime = 0;
            // If the property does not parse, the previous threshold is kept. A parsed value of 0
            // or less falls back to 50 ms.
            if (int.TryParse(ProtocolStep.Template.GetProperty("MinContactTime"), out var thresh))
            {
                if (thresh > 0)
                {
                    _minContactTime = thresh;
                    return;
                }

                _minContactTime = 50;
            }
        }

        private bool ProcessIrMat(DataReceivedEventArgs e, ITemplateUnit t)
        {
            var dataProcessed = true;
            if (e.DataContainer is RoutingDataContainer drc)
            {
                var (timestamp, edge) = (drc.Timestamp, drc.Edge);
                // Before the start, each falling edge resets both the offset and the pending edge,
                // so the time base becomes the falling edge of the first contact that is accepted.
                if (!_testStarted)
                {
                    if (edge == TriggerEdge.Falling)
                    {
                        TimestampOffset = timestamp;
                        _fallingTime = timestamp;
                    }
                    else if (edge == TriggerEdge.Rising && _fallingTime > 0)
                    {
                        var result = CreateTestResult(timestamp);
                        if (result.Item1)
                        {
                            // The start command is sent before the first result so the UI can
                            // prepare before it shows data.
                            InformGuiAboutTestStart(e.Sensor, t);
                            UpdateGiuWithResult(e.Sensor, result.Item2, t);
                            _testStarted = true;
                        }
                    }
                    else
                    {
                        dataProcessed = false;
                    }
                }
                else
                {
                    if (edge == TriggerEdge.Rising && _fallingTime > 0)
                    {
                        var result = CreateTestResult(timestamp);
                        if (result.Item1)
                        {
                            UpdateGiuWithResult(e.Sensor, result.Item2, t);
                        }
                    }
                    else if (edge == TriggerEdge.Falling && _fallingTime == 0)
                    {
                        _fallingTime = timestamp;
                    }
                    else
                    {
                        dataProcessed = false;
                    }
                }
            }

            return dataProcessed;
        }

        private (bool, ITestResult) CreateTestResult(int timestamp)
        {
            // Example: falling at 12000 and rising at 12180 give 180 ms, which is kept with
            // threshold 50. At 30 ms the contact is dropped and the pending edge is cleared, so
            // the next rising edge is ignored until a new falling edge arrives.
            var contactTime = timestamp - _fallingTime;
            if (contactTime < _minContactTime)
            {
                _fallingTime = 0;
                return (false, null);
            }

            var tr = new ContactTimeTestResult(this)
            {
                RunningNumber = ++_runningNumber,
                Time = _fallingTime - TimestampOffset,
                ContactTime = contactTime,
                Start = _fallingTime - TimestampOffset,
                End = timestamp - TimestampOffset,
                Taken = DateTime.Now
            };

            // During offline replay the result goes to _recalculatedResults instead of the visible
            // Results.
            if (!Offline)
            {
                Results.Add(tr);
            }
            else
            {
                _recalculatedResults.Add(tr);
            }

            _fallingTime = 0;
            return (true, tr);
        }

        private void UpdateGiuWithResult(ISensor sensor, ITestResult result, ITemplateUnit t)
        {
            // The result travels to listeners inside a routing container through OnDataAvailable.
            var drc = new RoutingDataContainer { SensorType = SensorType.Trigger, SensorVariant = SensorVariant.Single, TestResult = result };
            OnDataAvailable(sensor, new object[] { drc }, t);
        }

        private void InformGuiAboutTestStart(ISensor sensor, ITemplateUnit t)
        {
            var drc = new RoutingDataContainer { SensorType = SensorType.Trigger, SensorVariant = SensorVariant.Single };
            // A container with only the Start command and no result marks the start of the test.
            drc.LogicalCommands.Add(RdCommand.Start, true);
            OnDataAvailable(sensor, new object[] { drc }, t);
        }
    }
}
