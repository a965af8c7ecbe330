/*
 * Turns the left and right force-pole streams of a poling test into per-cycle results, both live
 * and when stored recordings are recalculated. ProcessForcePoleData runs a per-side state machine
 * that cuts each stream into single pushes, and once both sides hold a finished push,
 * CalculateVariables pairs them into one PolingTestResult. Recalculate finds the force-bar and IMU
 * data of each combined unit and wraps them in RecalcDataContainer objects, which merge them into
 * force, forward-force and ratio rows. ProcessOfflineData then replays those rows through the same
 * state machine, after clearing the old results. SaveAll trims raw data to the span of the
 * results, recalculates, and persists the test, data, results and template.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Castle.Core.Logging;
using Dew.Math;
using Dew.Signal.Units;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Events.EventArgs;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Interception;
using Privivia.ObdeRex.Domain.Entities.Messages;
using Privivia.ObdeRex.Domain.Entities.Sensors;
using Privivia.ObdeRex.Domain.Entities.Sensors.SoftSensors;
using Privivia.ObdeRex.Domain.Entities.Shared;
using Privivia.ObdeRex.Domain.Entities.System;
using Privivia.ObdeRex.Domain.Entities.System.Collections.Generic;
using Privivia.ObdeRex.Domain.Entities.Template;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Entities.Units;
using Privivia.ObdeRex.Domain.Interfaces.Messages;
using Privivia.ObdeRex.Domain.Interfaces.Repository;
using Privivia.ObdeRex.Domain.Interfaces.Sensors;
using Privivia.ObdeRex.Domain.Interfaces.Template;
using Privivia.ObdeRex.Domain.Interfaces.TestResults;
using Privivia.ObdeRex.Domain.Interfaces.Tests;
using Privivia.ObdeRex.Domain.Interfaces.Units;
using Privivia.ObdeRex.Domain.Services.Tools;
using NHibernate;
using NHibernate.Criterion;

namespace Privivia.ObdeRex.Domain.Entities.Tests
{
    /// <summary>
    /// Test type for poling measurements. The per-side buffers, cycle states and ready flags below
    /// are shared by the live and the recalculation paths, so only one of them may feed
    /// ProcessForcePoleData at a time.
    /// </summary>
    [Serializable]
    public sealed class PolingTest : TestBase
    {
        #region Variables

        [NonSerialized]
        readonly QueuedLock _ergoLock = new QueuedLock();
        
        /// <summary>
        /// Most recently built result. CalculateVariables overwrites it on every accepted cycle,
        /// after the same object has been added to Results.
        /// </summary>
        PolingTestResult _result;
        /// <summary>
        /// Copy of the results that existed before a recalculation. CalculateVariables matches new
        /// results against it to carry over velocity, pole length and incline, and it stays null
        /// during live tests.
        /// </summary>
        List<PolingTestResult> _tempResultsCollection;

        /// <summary>
        /// Buffer for the push currently being collected on this side. A new instance is created
        /// each time the side leaves Idle, so a buffer handed to _leftFinishedBuffer is never
        /// written again.
        /// </summary>
        private DataBuffer _leftDataBuffer = new DataBuffer();
        private DataBuffer _rightDataBuffer = new DataBuffer();
        private bool _primarySensorCombined;
        /// <summary>
        /// Per-side cycle state. It goes Idle, then Started when force reaches Threshold, then
        /// Finished while the pole is lifted, and back to Idle once the gap is long enough.
        /// </summary>
        private CycleStatus _leftCycleStatus;
        private CycleStatus _rightCycleStatus;
        private bool _leftFinished, _rightFinished;
        /// <summary>
        /// Set when a side closes a push. CalculateVariables runs only when both flags are true,
        /// unless GetMostOfData forces it earlier, and it clears both flags on every path except
        /// the first early return.
        /// </summary>
        private bool _leftReadyToCalc, _rightReadyToCalc;
        /// <summary>
        /// Completed pushes waiting to be paired. They are null when nothing is pending, and
        /// CalculateVariables reads both and then nulls them.
        /// </summary>
        private DataBuffer _leftFinishedBuffer, _rightFinishedBuffer;
        /// <summary>
        /// Running result number. CalculateVariables increments it before validating, and restores
        /// the saved value when a cycle is rejected, so the numbers of accepted results stay
        /// consecutive starting at 1.
        /// </summary>
        private int _number, _incrementBy;
        private List<ITestResult> _tempResultsList;
        /// <summary>
        /// Last known velocity, pole length and incline during a recalculation. New results that
        /// match no old result take these values.
        /// </summary>
        private double _tempVelocity;
        private int _tempPoleLength;
        private double _tempIncline;
        private bool _online;
        private float _normalizationOffset;
        private object _locker = new object();

        /// <summary>
        /// Force level that separates the pole being loaded from the pole being lifted. A sample at
        /// or above it counts as loaded.
        /// </summary>
        private const int Threshold = 10;
        #endregion

        #region Properties

        /// <summary>
        /// Data containers for each side, set only by Recalculate. ProcessOfflineData reads them
        /// and then disposes them.
        /// </summary>
        private RecalcDataContainer _leftDataContainer, _rightDataContainer;
        public override ObservableCollection<ITestResult> Results
        {
            // Loads lazily. On first access a stored test (TestId not 0) fetches its results from
            // the database, and a new or unstored test gets an empty collection. The loaded
            // collection is cached, so later changes must go through this instance.
            get
            {
                if (_results == null)
                {
                    if (TestId != 0)
                    {
                        IList<ITestResult> items = null;
                        using (ISession session = NHibernateHelper.GetSession())
                        {
                            // Queries PolingTestResult rows whose Test reference equals this
                            // entity. The session is disposed right after the list is read.
                            items = session.CreateCriteria<PolingTestResult>().Add(Restrictions.Eq("Test", this)).List<ITestResult>();
                        }
                        if (items != null)
                            _results = new ObservableCollection<ITestResult>(items);
                    }
                    if (_results == null)
                        _results = new ObservableCollection<ITestResult>();
                }

                return _results;
            }
        }

        public double Velocity { get; set; }
        public int PoleLength { get; set; }
        public double Incline { get; set; }
        /// <summary>
        /// When true, InitRecalculation runs NormalizeForceData before the results are rebuilt.
        /// </summary>
        public bool MustNormalizeForceData { get; set; }
        /// <summary>
        /// When true, a push on one side may form a result without a partner from the other side.
        /// When false, pushes are accepted only in left and right pairs.
        /// </summary>
        public bool GetMostOfData { get; set; }
        #endregion


        // Used to save data to the database.
        private PolingTest()
        {
        }

        /// <summary>
        /// Starts with an empty, non-null results collection so that Results never queries the
        /// database for a new test. The number counter starts at 0.
        /// </summary>
        public PolingTest(TestType type, TemplateProtocolStep protocolStep, bool setInitialStatus = true)
            : base(type, protocolStep, setInitialStatus)
        {
            _results = new ObservableCollection<ITestResult>();

            _number = 0;
            // Raw data is kept as one continuous recording and not only inside result windows.
            // SaveAll later trims it to the results' span.
            ContinuousRawData = true;

            // Notes whether the template has a primary combined unit type, which is the kind of
            // unit ProcessData accepts.
            if (protocolStep.Template.CombinedUnitTypes.Any(t => t.IsPrimary))
                _primarySensorCombined = true;
        }

        private bool _hasExtraData;
        /// <summary>
        /// Live entry point for each sample. Only force-pole samples from a primary combined unit
        /// reach the state machine. Everything else is ignored, and the method always returns true.
        /// </summary>
        protected override bool ProcessData(DataReceivedEventArgs e, ITestBase t, ITemplateUnit u)
        {
            if (!u.IsPrimary || !(u is CombinedTemplateUnit))
                return true;


            if (e.Sensor is ForcePoleSensor)
            {
                ProcessForcePoleData(e, (CombinedTemplateUnit)u);
            }

            return true;
        }

        /// <summary>
        /// With ShouldRecalculate set, this rebuilds all results from the containers that
        /// Recalculate prepared. Otherwise it only passes the event to the base class for plotting.
        /// Returns false if any step throws, and the exception message is logged.
        /// </summary>
        protected override bool ProcessOfflineData(OfflineDataReceivedEventArgs eventArgs, ITestBase test, TemplateUnit templateUnit, CombinedTemplateUnit combinedTemplateUnit)
        {
            if (eventArgs.ShouldRecalculate)
            {
                try
                {
                    // Special case. This unit usually handles more sensors and all
                    // need to be processed by the test.


                    _leftDataContainer.CalculateFpsData();
                    _rightDataContainer.CalculateFpsData();


                    // The old results are copied before they are deleted and cleared, so that
                    // CalculateVariables can still look up their velocity, pole length and
                    // incline.
                    _tempResultsCollection = new List<PolingTestResult>(Results.Cast<PolingTestResult>());
                    foreach (var result in Results)
                    {
                        NHibernateHelper.EmergencyDelete(result);
                    }
                    Results.Clear();

                    // Resets the pairing state so that replayed data starts from Idle on both
                    // sides and is not mixed with leftovers from a live run.
                    _number = 0;
                    _incrementBy = 0;
                    _leftFinishedBuffer = null;
                    _rightFinishedBuffer = null;
                    _leftFinished = false;
                    _rightFinished = false;
                    _leftReadyToCalc = false;
                    _rightReadyToCalc = false;
                    _leftCycleStatus = CycleStatus.Idle;
                    _rightCycleStatus = CycleStatus.Idle;

                    int leftCount = _leftDataContainer.FpsData.RawData.Count;
                    int rightCount = _rightDataContainer.FpsData.RawData.Count;
                    // The loop runs over the longer of the two sides. For example, with 900 left
                    // rows and 1000 right rows, the last 100 iterations feed only the right side.
                    int count = leftCount > rightCount ? leftCount : rightCount;

                    

                    // Rows are sorted by timestamp so that each side is replayed in time order, as
                    // the gap timing in the state machine requires.
                    var left = _leftDataContainer.FpsData.RawData.OrderBy(t => t.Key).Select(t => t.Value).ToArray();
                    var right = _rightDataContainer.FpsData.RawData.OrderBy(t => t.Key).Select(t => t.Value).ToArray();

                    // Feeds the i-th left row and the i-th right row together. This pairs rows by
                    // position, not by timestamp, so the two sides advance at the same pace
                    // through the replay.
                    for (int i = 0; i < count; i++)
                    {
                        object[] leftRow = new object[0];
                        object[] rightRow = new object[0];
                        if (i < leftCount)
                            leftRow = left[i];
                        if (i < rightCount)
                            rightRow = right[i];


                        if (leftRow.Any() && rightRow.Any())
                        {
                            // Column 0 holds the timestamp. When the left row's timestamp is
                            // larger, the left row goes first. On equal timestamps the right row
                            // goes first.
                            if ((int)leftRow[0] > (int)rightRow[0])
                            {
                                // First process the left one, then right.
                                var uea = new DataReceivedEventArgs()
                                {
                                    Data = leftRow,
                                    Sensor = _leftDataContainer.FpSensor,
                                    ShouldPlot = false,
                                    ShouldSave = true
                                };
                                ProcessForcePoleData(uea, (CombinedTemplateUnit)_leftDataContainer.FpsData.CombinedTemplateUnit);

                                uea = new DataReceivedEventArgs()
                                {
                                    Data = rightRow,
                                    Sensor = _rightDataContainer.FpSensor,
                                    ShouldPlot = false,
                                    ShouldSave = true
                                };
                                ProcessForcePoleData(uea, (CombinedTemplateUnit)_rightDataContainer.FpsData.CombinedTemplateUnit);
                            }
                            else
                            {
                                // First process the right one, then left.
                                var uea = new DataReceivedEventArgs()
                                {
                                    Data = rightRow,
                                    Sensor = _rightDataContainer.FpSensor,
                                    ShouldPlot = false,
                                    ShouldSave = true
                                };
                                ProcessForcePoleData(uea, (CombinedTemplateUnit)_rightDataContainer.FpsData.CombinedTemplateUnit);

                                uea = new DataReceivedEventArgs()
                                {
                                    Data = leftRow,
                                    Sensor = _leftDataContainer.FpSensor,
                                    ShouldPlot = false,
                                    ShouldSave = true
                                };
                                ProcessForcePoleData(uea, (CombinedTemplateUnit)_leftDataContainer.FpsData.CombinedTemplateUnit);
                            }
                        }
                        else if (leftRow.Any())
                        {
                            // Only the left side has rows left at this index.
                            var uea = new DataReceivedEventArgs()
                            {
                                Data = leftRow,
                                Sensor = _leftDataContainer.FpSensor,
                                ShouldPlot = false,
                                ShouldSave = true
                            };
                            ProcessForcePoleData(uea, (CombinedTemplateUnit)_leftDataContainer.FpsData.CombinedTemplateUnit);
                        }
                        else if (rightRow.Any())
                        {
                            var uea = new DataReceivedEventArgs()
                            {
                                Data = rightRow,
                                Sensor = _rightDataContainer.FpSensor,
                                ShouldPlot = false,
                                ShouldSave = true
                            };
                            ProcessForcePoleData(uea, (CombinedTemplateUnit)_rightDataContainer.FpsData.CombinedTemplateUnit);
                        }
                    }

                    // Releases the data and sensors that the containers hold. Because of this,
                    // each recalculation needs new containers from Recalculate.
                    _leftDataContainer.Dispose();
                    _rightDataContainer.Dispose();
                }
                catch (Exception ex)
                {
                    // Errors during recalculation are logged, not rethrown. The false return value
                    // tells Recalculate not to persist.
                    IoC.Get<LoggingInterceptor>(null).Logger.Info(ex.Message);
                    return false;
                }
            }
            else
            {
                // In this point we will just call the base method to plot the data.
                return base.ProcessOfflineData(eventArgs, test, templateUnit, combinedTemplateUnit);
            }

            return true;
        }

        protected override int[] GetUnitDataRange()
        {
            // Range of raw timestamps to show: from 1500 before the first result's start to 500
            // after the last result's end, converted back to absolute time with TimestampOffset.
            // For example, with an offset of 10000 and results spanning 200 to 8000, the range is
            // 8700 to 18500. Without results, the base range is used.
            if (Results != null && Results.Any())
            {
                // Calculate data range.
                var tempStart = Results.Min(t => (t as PolingTestResult).Start) + TimestampOffset - 1500;
                var tempEnd = Results.Max(t => (t as PolingTestResult).End) + TimestampOffset + 500;

                return new[] { tempStart, tempEnd };
            }

            return base.GetUnitDataRange();
        }

        /// <summary>
        /// Sets the Recalculating status before the base setup runs. Normalization runs only when
        /// the base setup succeeded and the flag is set.
        /// </summary>
        protected override bool InitRecalculation(ITestResult initResult = null)
        {
            ChangeTestStatus(TestStatuses.Recalculating);

            var result = base.InitRecalculation();

            if (result && MustNormalizeForceData)
            {
                result = NormalizeForceData();
            }

            return result;
        }

        #region Private methods        

        /// <summary>
        /// Per-side push detector. Column 0 is the timestamp, column 1 the force and column 2 the
        /// value stored as fforce. A push starts at the first sample at or above Threshold. It ends
        /// when force stays below Threshold for more than 300 time units after the first low
        /// sample. Every sample from start to end, gap included, is stored in the buffer.
        /// </summary>
        private bool ProcessForcePoleData(DataReceivedEventArgs e, CombinedTemplateUnit u)
        {

            var s = e.Sensor;
            var t = (int)e.Data[0];
            var force = (float)e.Data[1];
            var fforce = (float)e.Data[2];
            var side = u.Side;
            var ea = IoC.Get<IEventAggregator>();

            // The side comes from the template unit, not from the sensor, so each side's samples
            // must arrive with that side's combined unit.
            switch (side)
            {
                case BodySide.Left:
                    switch (_leftCycleStatus)
                    {
                        // Idle ignores samples below Threshold. A loaded sample opens a new buffer
                        // whose StartTime is this sample's timestamp.
                        case CycleStatus.Idle:
                            if (force < Threshold)
                                return true;

                            // First force value above threshold.
                            ea.PublishOnUIThreadAsync(new MessageForTestDebugger(MessageActions.TestDebug, $"{t} --- Left Idle, Force={force}"));

                            _leftDataBuffer = new DataBuffer
                            {
                                Taken = DateTime.Now,
                                StartTime = t,
                            };
                            _leftDataBuffer.ForceData.Add(new KeyValuePair<int, float>(t, force));
                            _leftDataBuffer.FforceData.Add(new KeyValuePair<int, float>(t, fforce));

                            _leftCycleStatus = CycleStatus.Started;
                            break;

                        // While the pole stays loaded, samples are only collected. The first low
                        // sample marks GapStartTime, which later serves as the end of the
                        // push-off, and moves the cycle to Finished.
                        case CycleStatus.Started:
                            if (force >= Threshold)
                            {
                                // Make sure pole is on the ground.
                                // Collect regular data.
                                _leftDataBuffer.ForceData.Add(new KeyValuePair<int, float>(t, force));
                                _leftDataBuffer.FforceData.Add(new KeyValuePair<int, float>(t, fforce));
                            }
                            else
                            {
                                _leftDataBuffer.GapStartTime = t;

                                _leftDataBuffer.ForceData.Add(new KeyValuePair<int, float>(t, force));
                                _leftDataBuffer.FforceData.Add(new KeyValuePair<int, float>(t, fforce));

                                _leftCycleStatus = CycleStatus.Finished;
                            }
                            break;

                        case CycleStatus.Finished:

                            // Time since the pole was lifted. For example, if the lift was at
                            // 12000 and this sample is at 12301, the gap is 301, which is above
                            // 300, so the push closes here.
                            int gapDuration = t - _leftDataBuffer.GapStartTime;
                            if (force < Threshold)
                            {
                                // Still in gap.
                                if (gapDuration > 300)
                                {
                                    _leftDataBuffer.ForceData.Add(new KeyValuePair<int, float>(t, force));
                                    _leftDataBuffer.FforceData.Add(new KeyValuePair<int, float>(t, fforce));
                                    _leftDataBuffer.EndTime = t;
                                    // In GetMostOfData mode, a previous push that is still
                                    // unpaired is turned into a single-side result before this
                                    // buffer replaces it. Otherwise that push would be lost.
                                    if (GetMostOfData && _leftFinishedBuffer != null)
                                      CalculateVariables(s, u);
                                    // The closed buffer becomes the finished push for this side,
                                    // and the state returns to Idle so that the next loaded sample
                                    // opens a new buffer.
                                    _leftFinishedBuffer = _leftDataBuffer;
                                    _leftReadyToCalc = true;
                                    _leftCycleStatus = CycleStatus.Idle;
                                }
                                else
                                {
                                    _leftDataBuffer.ForceData.Add(new KeyValuePair<int, float>(t, force));
                                    _leftDataBuffer.FforceData.Add(new KeyValuePair<int, float>(t, fforce));
                                }
                            }
                            else
                            {
                                // Acquire data, but check whether gap was large enough.
                                if (gapDuration > 300)
                                {
                                    // A loaded sample after a long enough gap closes the current
                                    // push. This sample is stored in the old buffer and does not
                                    // start the next one, so the next push begins with the
                                    // following loaded sample.
                                    _leftDataBuffer.ForceData.Add(new KeyValuePair<int, float>(t, force));
                                    _leftDataBuffer.FforceData.Add(new KeyValuePair<int, float>(t, fforce));
                                    _leftDataBuffer.EndTime = t;
                                    if (GetMostOfData && _leftFinishedBuffer != null)
                                      CalculateVariables(s, u);
                                    _leftFinishedBuffer = _leftDataBuffer;
                                    _leftReadyToCalc = true;
                                    _leftCycleStatus = CycleStatus.Idle;
                                }
                                else
                                {
                                    // Continue with data acquisition, but current cycle too short.
                                    _leftDataBuffer.ForceData.Add(new KeyValuePair<int, float>(t, force));
                                    _leftDataBuffer.FforceData.Add(new KeyValuePair<int, float>(t, fforce));
                                    // The gap was 300 or shorter, so the lift is treated as part
                                    // of the same push. The next low sample sets a new
                                    // GapStartTime, which makes the push-off longer.
                                    _leftCycleStatus = CycleStatus.Started;
                                }
                            }

                            break;
                    }
                    break;

                // Mirrors the left-side logic for the right pole, with its own buffer, state and
                // flags.
                case BodySide.Right:
                    switch (_rightCycleStatus)
                    {
                        case CycleStatus.Idle:
                            if (force < Threshold)
                                return true;

                            ea.PublishOnUIThreadAsync(new MessageForTestDebugger(MessageActions.TestDebug, $"{t} --- right Idle, Force={force}"));
                            _rightDataBuffer = new DataBuffer()
                            {
                                Taken = DateTime.Now,
                                StartTime = t
                            };
                            _rightDataBuffer.ForceData.Add(new KeyValuePair<int, float>(t, force));
                            _rightDataBuffer.FforceData.Add(new KeyValuePair<int, float>(t, fforce));
                            _rightCycleStatus = CycleStatus.Started;

                            break;

                        case CycleStatus.Started:
                            if (force >= Threshold)
                            {

                                // Make sure pole is on the ground.
                                // Collect regular data.
                                _rightDataBuffer.ForceData.Add(new KeyValuePair<int, float>(t, force));
                                _rightDataBuffer.FforceData.Add(new KeyValuePair<int, float>(t, fforce));
                            }
                            else
                            {
                                _rightDataBuffer.GapStartTime = t;

                                _rightDataBuffer.ForceData.Add(new KeyValuePair<int, float>(t, force));
                                _rightDataBuffer.FforceData.Add(new KeyValuePair<int, float>(t, fforce));

                                _rightCycleStatus = CycleStatus.Finished;
                            }
                            break;

                        case CycleStatus.Finished:

                            int gapDuration = t - _rightDataBuffer.GapStartTime;
                            if (force < Threshold)
                            {

                                // Still in gap.
                                if (gapDuration > 300)
                                {
                                    _rightDataBuffer.ForceData.Add(new KeyValuePair<int, float>(t, force));
                                    _rightDataBuffer.FforceData.Add(new KeyValuePair<int, float>(t, fforce));
                                    _rightDataBuffer.EndTime = t;
                                    if (GetMostOfData && _rightFinishedBuffer != null)
                                      CalculateVariables(s, u);

                                    _rightFinishedBuffer = _rightDataBuffer;
                                    _rightReadyToCalc = true;
                                    _rightCycleStatus = CycleStatus.Idle;
                                }
                                else
                                {
                                    // Continue acquiring data.
                                    _rightDataBuffer.ForceData.Add(new KeyValuePair<int, float>(t, force));
                                    _rightDataBuffer.FforceData.Add(new KeyValuePair<int, float>(t, fforce));
                                }
                            }
                            else
                            {
                                // Acquire data but check whether gap was large enough.
                                if (gapDuration > 300)
                                {
                                    _rightDataBuffer.ForceData.Add(new KeyValuePair<int, float>(t, force));
                                    _rightDataBuffer.FforceData.Add(new KeyValuePair<int, float>(t, fforce));
                                    _rightDataBuffer.EndTime = t;
                                    if (GetMostOfData && _rightFinishedBuffer != null)
                                      CalculateVariables(s, u);
                                    _rightFinishedBuffer = _rightDataBuffer;
                                    _rightReadyToCalc = true;
                                    _rightCycleStatus = CycleStatus.Idle;
                                }
                                else
                                {

                                    // Continue with data acquisition, but current cycle too short.
                                    _rightDataBuffer.ForceData.Add(new KeyValuePair<int, float>(t, force));
                                    _rightDataBuffer.FforceData.Add(new KeyValuePair<int, float>(t, fforce));
                                    _rightCycleStatus = CycleStatus.Started;
                                }
                            }
                            break;
                    }
                    break;
            }

            // A result is built only once both sides have a finished push waiting. The sensor and
            // unit passed on belong to the sample that completed the pair.
            if (_leftReadyToCalc && _rightReadyToCalc)
            {
                CalculateVariables(s, u);
                ea.PublishOnUIThreadAsync(new MessageForTestDebugger(MessageActions.TestDebug, "CalculateVariables"));
            }

            return true;
        }
        #endregion

        /// <summary>
        /// IF we inteded to use this method in offline and real time mode it would mean that when in offline
        /// mode, data will be calculated on both sides separately. This would influence our results.
        /// </summary>
        private void CalculateVariables(ISensor sensor, ITemplateUnit templateUnit)
        {
            // left/right hand indexes
            float leftResult = 0, rightResult = 0, leftFResult = 0, rightFResult = 0;
            // The counter value before this call is kept so that any rejection can roll back the
            // increment.
            var n = _number;
            // Threshold for the force-time value of each side's push, below which the push is
            // rejected.
            const int minPoleDuration = 7; // In Samples! No special meaning
            _number++;

            if (_leftFinishedBuffer == null && _rightFinishedBuffer == null)
                return;

            // In paired mode a missing side discards both pending pushes. Unlike the other
            // rejection paths, the ready flags are also cleared here.
            if (!GetMostOfData)
            {
                if (_leftFinishedBuffer == null || _rightFinishedBuffer == null)
                {
                    _leftFinishedBuffer = null;
                    _rightFinishedBuffer = null;
                    _leftFinished = false;
                    _rightFinished = false;
                    _leftReadyToCalc = false;
                    _rightReadyToCalc = false;
                    _number = n;

                    return ;
                }
            }

            bool calculateLeft = _leftFinishedBuffer != null ? true : false;
            bool calculateRight = _rightFinishedBuffer != null ? true : false;

            // Defined for scope
            int leftPoleStart = 0, leftPoleEnd = 0;
            if (calculateLeft)
            {
                // The push-off window runs from the first loaded sample to the first low sample.
                // Gap samples after the lift are left out of force, forward force and average.
                leftPoleStart = _leftFinishedBuffer.StartTime;
                leftPoleEnd = _leftFinishedBuffer.GapStartTime;

                var forceData = _leftFinishedBuffer.ForceData.OrderBy(t => t.Key).Where(
                                    d => d.Key >= leftPoleStart && d.Key <= leftPoleEnd).ToList();

                // Timestamps are treated as milliseconds, so the key difference divided by 1000
                // gives seconds.
                var seconds = ((forceData.Last().Key - forceData.First().Key) / 1000.0f);
                for (int i = 1; i < forceData.Count; i++)
                {
                    leftResult += forceData[i].Value;
                }
                // Force-time value is the sum of the samples from the second one onward, divided
                // by the total count, times the duration. For example, values 10, 20, 30, 20, 10
                // at 0, 10, 20, 30 and 40 give a sum of 80, divided by 5 that is 16, times 0.04 s
                // that is 0.64. That is below 7, so such a push is rejected.
                leftResult = (leftResult / forceData.Count) * seconds;
            }

            // Defined for scope
            int rightPoleStart = 0, rightPoleEnd = 0;
            if (calculateRight)
            {
                rightPoleStart = _rightFinishedBuffer.StartTime;
                rightPoleEnd = _rightFinishedBuffer.GapStartTime;

                var forceData = _rightFinishedBuffer.ForceData.OrderBy(t => t.Key).Where(
                                    d => d.Key >= rightPoleStart && d.Key <= rightPoleEnd).ToList();
                var seconds = ((forceData.Last().Key - forceData.First().Key) / 1000.0f);
                for (int i = 1; i < forceData.Count; i++)
                {
                    rightResult += forceData[i].Value;
                }
                rightResult = (rightResult / forceData.Count) * seconds;
            }


            // In GetMostOfData mode, each side is checked alone and a short side is just dropped
            // from the result. The cycle is discarded only when neither side passes.
            if (GetMostOfData)
            {
                if (calculateLeft && leftResult < minPoleDuration)
                    calculateLeft = false;
                if (calculateRight && rightResult < minPoleDuration)
                    calculateRight = false;  
                if (calculateLeft == false && calculateRight == false)
                {
                    _leftFinishedBuffer = null;
                    _rightFinishedBuffer = null;
                    _leftFinished = false;
                    _rightFinished = false;
                    _leftReadyToCalc = false;
                    _rightReadyToCalc = false;
                    _number = n;

                    return;
                }
            }
            else
            {
                // In paired mode both sides must pass, or both pushes are discarded together.
                if (leftResult < minPoleDuration || rightResult < minPoleDuration)
                {
                    // The poling cycle was too short to be accepted as valid. Clean variables
                    // for obtaining new values.
                    _leftFinishedBuffer = null;
                    _rightFinishedBuffer = null;
                    _leftFinished = false;
                    _rightFinished = false;
                    _leftReadyToCalc = false;
                    _rightReadyToCalc = false;
                    _number = n;

                    return;
                }
            }



            // Calculate the Ff Index
            float leftFfIndex = 0, rightFfIndex = 0;
            float leftAvgForce = 0, rightAvgForce = 0;
            float leftMaxForce = 0, rightMaxForce = 0;

            KeyValuePair<int, float> leftKlaster = new KeyValuePair<int, float>(),
                                     rightKlaster = new KeyValuePair<int, float>();
            if (calculateLeft)
            {
                // Forward force uses the same window and formula as force, but over FforceData.
                var forceData = _leftFinishedBuffer.FforceData.Where(
                                    t => t.Key >= leftPoleStart && t.Key <= leftPoleEnd).OrderBy(t => t.Key).ToList();

                var seconds = ((forceData.Last().Key - forceData.First().Key) / 1000.0f);
                for (int i = 1; i < forceData.Count; i++)
                {
                    leftFResult += forceData[i].Value;
                }
                leftFResult = (leftFResult / forceData.Count) * seconds;

                // The index is forward force as a percentage of force. For example, 40 over 50
                // gives 80.
                leftFfIndex = leftFResult / leftResult * 100.0f;
                // Average of the raw samples in the window, with no time weighting. This differs
                // from the force-time value above.
                leftAvgForce = _leftFinishedBuffer.ForceData.Where(d => d.Key >= leftPoleStart && d.Key <= leftPoleEnd).Average(d => d.Value);

                // Peak search covers the whole buffer, gap samples included. It keeps the earliest
                // sample with the highest value, and time to peak is measured from the push start.
                foreach (var d in _leftFinishedBuffer.ForceData)
                {
                    if (d.Value > leftKlaster.Value)
                    {
                        leftKlaster = new KeyValuePair<int, float>(d.Key, d.Value);
                    }
                }
                leftMaxForce = leftKlaster.Value;
            }
            if (calculateRight)
            {
                var forceData = _rightFinishedBuffer.FforceData.Where(
                                                t => t.Key >= rightPoleStart && t.Key <= rightPoleEnd).OrderBy(t => t.Key).ToList();
                var seconds = ((forceData.Last().Key - forceData.First().Key) / 1000.0f);
                for (int i = 1; i < forceData.Count; i++)
                {
                    rightFResult += forceData[i].Value;
                }
                rightFResult = (rightFResult / forceData.Count) * seconds;

                rightFfIndex = rightFResult / rightResult * 100.0f;
                rightAvgForce = _rightFinishedBuffer.ForceData.Where(d => d.Key >= rightPoleStart && d.Key <= rightPoleEnd).Average(d => d.Value);

                foreach (var d in _rightFinishedBuffer.ForceData)
                {
                    if (d.Value > rightKlaster.Value)
                    {
                        rightKlaster = new KeyValuePair<int, float>(d.Key, d.Value);
                    }
                }
                rightMaxForce = rightKlaster.Value;
            }

            #region Calculate Start/End times
            int start = 0, end = 0;
            // A result with only one side takes its span from that side alone. A paired result
            // runs from the earlier start to the later end of the two pushes.
            if (GetMostOfData && (!calculateLeft || !calculateRight))
            {
                if (calculateLeft && !calculateRight)
                {
                    start = _leftFinishedBuffer.StartTime;
                    end = _leftFinishedBuffer.EndTime;
                }
                else if (!calculateLeft && calculateRight)
                {
                    start = _rightFinishedBuffer.StartTime;
                    end = _rightFinishedBuffer.EndTime;
                }
            }
            else
            {
                // Calculate the start and end times for test result.
                start = _leftFinishedBuffer.StartTime <= _rightFinishedBuffer.StartTime
                    ? _leftFinishedBuffer.StartTime
                    : _rightFinishedBuffer.StartTime;
                end = _leftFinishedBuffer.EndTime >= _rightFinishedBuffer.EndTime
                    ? _leftFinishedBuffer.EndTime
                    : _rightFinishedBuffer.EndTime;
            }

            // The first result of a test, or of a recalculation after Results was cleared, sets
            // TimestampOffset. From then on, result times are relative to that start, so the first
            // result always starts at 0.
            if (!Results.Any())
                TimestampOffset = start;

            start = start - TimestampOffset;
            end = end - TimestampOffset;

            DateTime taken;
            // Taken is the wall-clock time at which the earlier of the used pushes began
            // collecting.
            if (GetMostOfData)
            {
                if (!calculateLeft || !calculateRight)
                {
                    if (!calculateRight)
                    {
                        taken = _leftFinishedBuffer.Taken;
                    }
                    else if (!calculateLeft)
                    {
                        taken = _rightFinishedBuffer.Taken;
                    }
                    else
                        taken = new DateTime();
                }
                else
                {
                    taken = _leftFinishedBuffer.Taken.CompareTo(_rightFinishedBuffer.Taken) <= 0
                    ? _leftFinishedBuffer.Taken
                    : _rightFinishedBuffer.Taken;
                }
            }
            else
            {
                taken = _leftFinishedBuffer.Taken.CompareTo(_rightFinishedBuffer.Taken) <= 0
                    ? _leftFinishedBuffer.Taken
                    : _rightFinishedBuffer.Taken;
            }
            #endregion

            // Number is the incremented counter. Push-off durations are 0 for a side that was not
            // calculated, because its start and end stay 0. Load and cycle times remain absolute,
            // while Start and End are relative to the offset.
            _result = new PolingTestResult(this)
            {
                Number = _number,
                ForceLeft = leftResult,
                ForceRight = rightResult,

                ForwardForceLeft = leftFResult,
                ForwardForceRight = rightFResult,

                FfIndexLeft = leftFfIndex,
                FfIndexRight = rightFfIndex,

                ForceLeftAvg = leftAvgForce,
                ForceRightAvg = rightAvgForce,

                ForceLeftPeak = leftMaxForce,
                ForceRightPeak = rightMaxForce,

                ForceLeftTimeToPeak = calculateLeft == true ? leftKlaster.Key - _leftFinishedBuffer.StartTime : 0,
                ForceRightTimeToPeak = calculateRight == true ? rightKlaster.Key - _rightFinishedBuffer.StartTime : 0,

                PushOffDurationLeft = leftPoleEnd - leftPoleStart,
                PushOffDurationRight = rightPoleEnd - rightPoleStart,

                Start = start,
                End = end,

                LoadStartLeft = calculateLeft == true ? _leftFinishedBuffer.StartTime : 0,
                LoadEndLeft = calculateLeft == true ? _leftFinishedBuffer.LoadTimeEnd : 0,

                LoadStartRight = calculateRight == true ? _rightFinishedBuffer.StartTime : 0,
                LoadEndRight = calculateRight == true ? _rightFinishedBuffer.LoadTimeEnd : 0,

                CycleEndTimeLeft = calculateLeft == true ? _leftFinishedBuffer.EndTime : 0,
                CycleEndTimeRight = calculateRight == true ? _rightFinishedBuffer.EndTime : 0,
                Side = TestSide.Both,
                Velocity = Velocity,
                PoleLength = PoleLength,
                Incline = Incline,
                Taken = taken
            };

            // Clean variables for obtaining new values.
            _leftFinishedBuffer = null;
            // The pending pushes are cleared after the result is built, so the next pair starts
            // fresh.
            _rightFinishedBuffer = null;
            _leftFinished = false;
            _rightFinished = false;
            _leftReadyToCalc = false;
            _rightReadyToCalc = false;

            // In case we are recalculating, associate proper values:
            if (_tempResultsCollection != null && _tempResultsCollection.Any())
            {
                // Tolerance, in timestamp units, for matching a new result to an old one.
                const int threshold = 20;

                // Before the first match, the fallback values come from the first old result.
                if (!Results.Any())
                {
                    var firstElement = _tempResultsCollection.First();
                    _tempVelocity = firstElement.Velocity;
                    _tempPoleLength = firstElement.PoleLength;
                    _tempIncline = firstElement.Incline;
                }

                // An old result matches when both its start and its end lie within 20 of the new
                // result's. For example, an old result from 1000 to 2500 matches a new one from
                // 1010 to 2490. Matched values also become the fallback for later unmatched
                // results.
                var testResult = _tempResultsCollection.FirstOrDefault(
                   t => t.Start >= _result.Start - threshold && t.Start <= _result.Start + threshold &&
                   t.End >= _result.End - threshold && t.End <= _result.End + threshold);

                if (testResult != null)
                {
                    _result.Velocity = testResult.Velocity;
                    _result.PoleLength = testResult.PoleLength;
                    _result.Incline = testResult.Incline;

                    _tempVelocity = testResult.Velocity;
                    _tempPoleLength = testResult.PoleLength;
                    _tempIncline = testResult.Incline;
                }
                else
                {
                    _result.Velocity = _tempVelocity;
                    _result.PoleLength = _tempPoleLength;
                    _result.Incline = _tempIncline;
                }
            }

            // In live mode the result is also published through OnDataAvailable. During offline
            // recalculation it is only added to the collection.
            Results.Add(_result);

            // Send data available event to plot the result dot.
            if (!Offline)
            {
                OnDataAvailable(sensor, new object[] { 7, _result }, templateUnit);
            }
        }



        private void CompleteResultsData()
        {
            if (_result == null)
            {
                _leftFinishedBuffer = null;
                _rightFinishedBuffer = null;
                _leftFinished = false;
                _rightFinished = false;
                return;
            }

            // Update the end time.
            var end = _leftFinishedBuffer.EndTime >= _rightFinishedBuffer.EndTime
                ? _leftFinishedBuffer.EndTime
                : _rightFinishedBuffer.EndTime;
            end = end - TimestampOffset;
            _result.End = end;
            _result.CycleEndTimeLeft = _leftFinishedBuffer.EndTime;
            _result.CycleEndTimeRight = _rightFinishedBuffer.EndTime;

            // Clean variables for obtaining new values.
            _leftFinishedBuffer = null;
            _rightFinishedBuffer = null;
            _leftFinished = false;
            _rightFinished = false;
        }

        /// <summary>
        /// Normalize force data. This means that we are going to find the most frequent force value
        /// and substract it from all the rows; rows below it are set to zero.
        /// </summary>
        /// <returns>Normalized succeeded or not.</returns>
        private bool NormalizeForceData()
        {

            // Picks the force-bar data that belongs to a primary combined unit and has raw rows.
            // MultiTestData objects are left out, so the merged pole data is not normalized twice.
            var dataObjects = Data.Where(t => !(t is MultiTestData) && t.TemplateUnit.IsPrimary &&
                                              t.TemplateUnit.ThePartOfCombinedUnit &&
                                              t.TemplateUnit.UnitTypeMseId == (uint)UnitTypes.ForceCellLoadBar &&
                                              t.RawData.Any()).ToList();

            foreach (var data in dataObjects)
            {
                var tempRows = data.RawData.OrderBy(r => r.Key).ToList();

                // We only want to normalize data that represents force (in X axis).
                float minValue = 0;
                // The most frequent force value in column 1 is used as the baseline. For values 2,
                // 2, 2, 5, 1 the baseline is 2, so 5 becomes 3, and 1 and 2 both become 0.
                minValue = (float)tempRows.GroupBy(x => (float)x.Value[1]).
                                          MaxBy(x => x.Count()).First().
                                          Value[1];


                // Rows are changed in place, which means the later merge and push detection see
                // forces measured from the baseline.
                foreach (var r in data.RawData)
                {
                    if ((float)r.Value[1] < minValue)
                        r.Value[1] = 0f;
                    else
                        r.Value[1] = (float)r.Value[1] - minValue;
                }

                // Writes the normalized rows back, so normalization applies once per run and is
                // stored.
                data.SaveAll(false);
            }

            return true;
        }

        #region ITest Members


        /// <summary>
        /// Only a full clear reaches the base class. Any other clear type leaves the test
        /// unchanged.
        /// </summary>
        public override void Clear(ClearDataType clearData, List<ITestResult> items)
        {
            if (clearData == ClearDataType.RemoveAll)
                base.Clear(clearData, items);
        }

        /// <summary>
        /// Whatever the caller passes, a poling test always records with custom recording. In
        /// offline mode nothing is started and NoError is returned.
        /// </summary>
        public override TestStartResult Start(bool customRecording = false, Recording recording = Recording.Off)
        {
            recording = Recording.On;
            customRecording = true;

            // Setup user interface
            if (!Offline)
            {
                // Primary wireless units are switched to full transfer rate with recording on, so
                // that the whole stream is available for push detection.
                var wirelessUnits = ProtocolStep.Template.UnitTypes.Where(t => t.IsPrimary && t.PreferredUnit.IsWireless);
                foreach (var unit in wirelessUnits.Select(t => t.PreferredUnit).ToList())
                {
                    unit.DefaultTransferRate = TransferRate.Full;
                    unit.DefaultRecording = recording;
                }

                OnDataAvailable(null, new object[] { 3, 0 }, null);

                _online = true;
                return base.Start(customRecording, recording);
            }

            return TestStartResult.NoError;
        }

        /// <summary>
        /// The Started status is set before the base start runs.
        /// </summary>
        public override TestStartResult StartTest()
        {
            ChangeTestStatus(TestStatuses.Started);

            return base.StartTest();
        }

        /// <summary>
        /// The status becomes Finished and Running is cleared only after the base stop has
        /// completed.
        /// </summary>
        public override async Task Stop(bool silentStop = false)
        {
            await base.Stop(silentStop);
            ChangeTestStatus(TestStatuses.Finished);
            Running = false;
        }


        /// <summary>
        /// Save all the data related to current test.
        /// </summary>
        public override bool SaveAll(bool overrideDal = false)
        {
            // Saves in a fixed order: the test, then the trimmed raw data, then a recalculation,
            // then the results, then the template. The first failure stops later steps and is
            // logged with its reason.
            bool result = true, ok = true; string failureReason = "";
            if (!IoC.Get<IAppDataManager>().Persist(this))
            {
                ok = false;
                failureReason = "Polling test template failed to save.";
            }
            else
            {


                // Define start-stop interval.
                var start = Results.Any() ? Results.Min(t => (t as PolingTestResult).Start) + TimestampOffset - 500 : int.MinValue;
                // Results hold times relative to TimestampOffset, so the offset is added back to
                // compare them with raw keys. There are 500 of margin on each side. Without
                // results no push bounds the window, and all raw data is kept.
                var end = Results.Any() ? Results.Max(t => (t as PolingTestResult).End) + TimestampOffset + 500 : int.MaxValue;

                // Save data concerning this test.
                foreach (var d in Data.Where(t => t.RawData.Count > 0))
                {
                    // Delete data that is not acquired because of the offset.
                    foreach (var row in d.RawData.ToList().Where(kvp => kvp.Key < start || kvp.Key > end))
                        d.RawData.Remove(row.Key);

                    // Raw rows outside the window are removed from the in-memory data before it is
                    // saved.
                    if (!d.SaveAll(false))
                    {
                        ok = false;
                        failureReason = "Polling test data failed to save.";
                        break;
                    }
                }

                if (ok)
                {
                    // Rebuilds the results from the trimmed data before they are persisted.
                    Recalculate();


                    // Save results concerning this test.
                    foreach (var r in Results)
                    {
                        if (!IoC.Get<IAppDataManager>().Persist(r))
                        {
                            ok = false;
                            failureReason = "Polling test result failed to save.";
                            break;
                        }
                    }
                }

                if (ok)
                {
                    // Marks the template as having tests and persists it, but only after all
                    // results have been saved.
                    ProtocolStep.Template.HasTests = true;
                    if (!IoC.Get<IAppDataManager>().Persist(ProtocolStep.Template))
                    {
                        ok = false;
                        failureReason = "Polling test template failed to save.";
                    }
                }
            }

            if (!ok)
            {
                IoC.Get<ILogger>().Warn("Test save doesn't succeed. " + failureReason);
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Delete data related to this test.
        /// </summary>
        public override void Delete()
        {
            // The database matches the test reference as a UUID, so TestId is converted to a Guid
            // first.
            var converter = new LittleEndianGuidConverter();
            var guid = (Guid)converter.Convert(TestId, null, null, null);

            using (var session = NHibernateHelper.GetSession())
            {
                using (var transaction = session.BeginTransaction())
                {
                    // Deletes all results of this test in one transaction, before the base class
                    // removes the test itself.
                    string sql = $"DELETE FROM PolingTestResult WHERE TEST=CHAR_TO_UUID('{guid}')";
                    var q = session.CreateSQLQuery(sql);
                    q.ExecuteUpdate();

                    transaction.Commit();
                }
                session.Close();
            }
            base.Delete();
        }


        /// <summary>
        /// Adds a single segment covering all results with 500 of margin, in absolute timestamps.
        /// This expects at least one result.
        /// </summary>
        public override void CalculateTimeSegments()
        {
            var start = Results.Min(t => t.Start) + TimestampOffset - 500;
            var end = Results.Max(t => t.End) + TimestampOffset + 500;

            TimestampSegments.Add(new[] { start, end });
        }

        /// <summary>
        /// Full offline rebuild. It prepares one data container per side, replays both through
        /// ProcessOfflineData, and persists the test and its new results on success. It returns
        /// early when setup fails, when there is no raw data, or when either side's container is
        /// missing.
        /// </summary>
        public void Recalculate()
        {
            if (!InitRecalculation())
                return;

            // Offline is set before replay, so CalculateVariables does not publish results for
            // plotting.
            Offline = true;
            _tempResultsList = new List<ITestResult>();

            // Check if we have any data to recalculate.
            if (Data.All(t => t.RawData.Count == 0))
                return;

            // Prepare data for recalculation.
            foreach (var singleData in Data.Where(t => t is MultiTestData && (t as MultiTestData).CombinedTemplateUnit.IsPrimary).Cast<MultiTestData>().ToList())
            {
                // Create fake sensor if it doesn't exist.
                var sensor = singleData.CombinedTemplateUnit.PreferredSensor;
                // A unit without a preferred sensor gets one created by reflection from its
                // combined unit type. The unit is skipped if that type's instance is not a
                // ForcePoleSensor.
                if (sensor == null)
                {
                    var fullName = singleData.CombinedTemplateUnit.CombinedUnitType.FullName;
                    var unitType = Type.GetType(fullName);
                    if (unitType != null)
                    {

                        var constr = unitType.GetConstructor(Type.EmptyTypes);
                        if (constr != null)
                        {
                            sensor = constr.Invoke(new object[] { }) as ForcePoleSensor;
                            if (sensor == null)
                                continue;

                            singleData.CombinedTemplateUnit.PreferredSensor = sensor;
                        }
                    }
                }



                // The IMU data and force-bar data for this side are the primary members of this
                // combined unit. Either lookup is null when no such entry exists.
                var side = singleData.CombinedTemplateUnit.Side;
                var imuData = Data.Select(singleData1 => new { singleData = singleData1, tu = singleData1.TemplateUnit })
                            .Where(a => a.tu != null)
                            .Where(a => a.tu.IsPrimary)
                            .Where(a => a.tu.ThePartOfCombinedUnit)
                            .Where(a => a.tu.UnitTypeMseId == (uint)UnitTypes.ImuSensor)
                            .Select(a => new { a, cu = a.tu.CombinedTempUnit as CombinedTemplateUnit })
                            .Where(a => a.cu.CombinedTemplateUnitId == singleData.CombinedTemplateUnit.Id)
                            .Select(x => x.a.singleData).FirstOrDefault();

                var fcwData = Data.Select(singleData1 => new { singleData = singleData1, tu = singleData1.TemplateUnit })
                            .Where(a => a.tu != null)
                            .Where(a => a.tu.IsPrimary)
                            .Where(a => a.tu.ThePartOfCombinedUnit)
                            .Where(a => a.tu.UnitTypeMseId == (uint)UnitTypes.ForceCellLoadBar)
                            .Select(a => new { a, cu = a.tu.CombinedTempUnit as CombinedTemplateUnit })
                            .Where(a => a.cu.CombinedTemplateUnitId == singleData.CombinedTemplateUnit.Id)
                            .Select(x => x.a.singleData).FirstOrDefault();

                var dc = new RecalcDataContainer { Side = (TestSide)side, ImuData = imuData, FcwData = fcwData, FpsData = singleData };
                // Smoothing is turned off while the status is Recalculating.
                if (TestStatus == TestStatuses.Recalculating)
                {
                    dc.CanSmoothData = false;
                }

                // Makes sure the container holds the pole, IMU and force sensors before
                // CalculateFpsData uses them.
                dc.CreateVirtualSensors();

                // Map data containers.
                switch (side)
                {
                    case BodySide.Left:
                        _leftDataContainer = dc;
                        break;

                    case BodySide.Right:
                        _rightDataContainer = dc;
                        break;
                }
            }

            // Ok if we don't have left or right containers then we have a problem.
            if (_leftDataContainer == null || _rightDataContainer == null)
            {
                // Both sides are required. When only one side is present, its container is
                // released and nothing is recalculated.
                _leftDataContainer?.Dispose();
                _rightDataContainer?.Dispose();
                return;
            }

            var args = new OfflineDataReceivedEventArgs
            {
                Data = null,
                Sensor = null,
                ShouldPlot = true,
                ShouldSave = false,
                ShouldRecalculate = true
            };
            // Results are persisted only when the replay finished without an exception.
            if (ProcessOfflineData(args, this, null, null))
            {
                // Save result.
                IoC.Get<IAppDataManager>().Persist(this);
                foreach (var r in Results)
                    IoC.Get<IAppDataManager>().Persist(r);
            }
        }

        /// <summary>
        /// Indicates the current cycle status.
        /// </summary>
        enum CycleStatus
        {
            Idle,
            Started,
            GettingTheRest,
            /// <summary>
            /// The pole is lifted, and the state machine is waiting to see whether the gap is long
            /// enough to end the push.
            /// </summary>
            Finished
        }

        #endregion

        #region Structures

        /// <summary>
        /// Holds one side's IMU data, force-bar data and merged pole data during a recalculation,
        /// together with the sensors that process them. Its lifetime ends with Dispose in
        /// ProcessOfflineData.
        /// </summary>
        [Serializable]
        class RecalcDataContainer : IDisposable
        {
            /// <summary>
            /// Indicates the body side from which data is gathered.
            /// </summary>
            public TestSide Side { get; set; }
            /// <summary>
            /// Imu data unit.
            /// </summary>
            public ITestData ImuData { get; set; }
            /// <summary>
            /// Force data unit.
            /// </summary>
            public ITestData FcwData { get; set; }
            /// <summary>
            /// Combined data from Fcw and Imu data units.
            /// </summary>
            public List<KeyValuePair<int, object[]>> FpsDataList { get; set; }
            /// <summary>
            /// Combined data unit.
            /// </summary>
            public MultiTestData FpsData { get; set; }
            /// <summary>
            /// Indicates whether data can be smoothed or not.
            /// </summary>
            public bool CanSmoothData { get; set; }
            /// <summary>
            /// Sensors chosen by CreateVirtualSensors. The IMU sensor must be set before
            /// CalculateFpsData calls ExtendCollection on it.
            /// </summary>
            ForcePoleSensor _fpSensor;
            ISensor _imuSensor;
            ISensor _fcwSensor;
            public ForcePoleSensor FpSensor
            {
                get { return _fpSensor; }
            }

            public RecalcDataContainer()
            {
                CanSmoothData = true;
            }

            /// <summary>
            /// Picks the pole sensor of the combined unit, creating it by reflection when missing.
            /// It then collects the IMU and force sensors of the member template units.
            /// </summary>
            public void CreateVirtualSensors()
            {
                var tus = FpsData.CombinedTemplateUnit.TemplateUnits.ToList();
                var fpsUnit = FpsData.CombinedTemplateUnit;

                // Choose force pole sensor for the combined unit.
                if (fpsUnit.PreferredSensor == null)
                {
                    var fullName = fpsUnit.CombinedUnitType.FullName;
                    var unitType = Type.GetType(fullName);
                    if (unitType != null)
                    {
                        var constr = unitType.GetConstructor(Type.EmptyTypes);
                        if (constr != null)
                        {
                            var singleSensor = constr.Invoke(new object[] { }) as SoftSensor;
                            fpsUnit.PreferredSensor = singleSensor;


                            var fp = singleSensor as ForcePoleSensor;
                            if (fp != null)
                            {
                                _fpSensor = fp;
                            }
                        }
                    }
                }
                else
                    _fpSensor = (ForcePoleSensor)fpsUnit.PreferredSensor;


                // Create sensors.
                foreach (var tu in tus)
                {
                    // A member that already has both a sensor and a unit reuses that sensor.
                    // Otherwise a unit is built from its type name, and its first sensor is
                    // attached to the template unit.
                    if (tu.PreferredSensor != null && tu.PreferredUnit != null)
                    {
                        var localSensor = tu.PreferredSensor;
                        if (localSensor is ImuSensor)
                        {
                            _imuSensor = localSensor;
                        }
                        else if (localSensor is ForceSensor)
                        {
                            _fcwSensor = localSensor;
                        }

                        continue;
                    }



                    // Otherwise create the unit and use its sensor.
                    var fullName = tu.UnitType.FullName;
                    var unitType = Type.GetType(fullName);
                    if (unitType != null)
                    {
                        var constr = unitType.GetConstructor(Type.EmptyTypes);
                        if (constr != null)
                        {
                            var singleUnit = constr.Invoke(new object[] { }) as Unit;
                            if (singleUnit != null)
                            {
                                // Unit has been created, but won't be persisted.
                                var singleSensor = singleUnit.Sensors[0];
                                // The created unit and its sensor are attached to the template
                                // unit, so later lookups of PreferredSensor find them.
                                tu.PreferredUnit = singleUnit;
                                tu.PreferredSensor = singleSensor;

                                if (singleSensor is ImuSensor)
                                {
                                    _imuSensor = singleSensor;
                                }
                                else if (singleSensor is ForceSensor)
                                {
                                    _fcwSensor = singleSensor;
                                }
                            }
                        }
                    }
                }
            }

            public void CalculateFpsData()
            {
                // The merged rows are rebuilt from scratch on every call.
                FpsData.RawData.Clear();


                // Osiguranje da li je data collection prosiren, da bi imali sve kolone pri obradi, ali da originalni podaci budu zapisani u svom maksimalnom obimu.
                var extendedData = ImuData.RawData.IsExtended;
                ObjectArrayDictionary2 imuOad = ImuData.RawData;
                // Extends the IMU rows through the sensor, so all columns are available for the
                // angle lookup below. The extended flag read above is used at the end.
                _imuSensor.ExtendCollection(ref imuOad);

                // Get distinct timestamps from both data buffers.
                var listOfTimestamps = new List<int>();
                // Collects the sorted union of timestamps from both sources, so that every force
                // sample gets a merged row even without a matching IMU row.
                listOfTimestamps.AddRange(new List<ITestData>() { ImuData, FcwData }.SelectMany(t => t.RawData).Select(t => t.Key).Distinct().ToList());
                listOfTimestamps.Sort();

                var offset = FpsData.Test.TimestampOffset;

                // Working on force data for improving later work with data.
                var tempData = FcwData.RawData.OrderBy(t => t.Key).ToList();
                // When smoothing is allowed, the force column is smoothed with a Savitzky–Golay
                // filter, and the filtered values are written back row by row in key order.
                if (CanSmoothData)
                {
                    // Savitzky-Golay filter.
                    var g = new Dew.Math.Matrix(0, 0);
                    var h = new Dew.Math.Matrix(0, 0);
                    SignalUtils.SavGolayImpulse(g, h, 15, 2);

                    var tempVector = (Vector)tempData.Select(t => (float)t.Value[1]).ToArray();
                    SignalUtils.SavGolayFilter(tempVector, g);
                    int cnt2 = 0;
                    foreach (var dataRow in tempData)
                    {
                        dataRow.Value[1] = (float)tempVector[cnt2];
                        cnt2++;
                    }
                }


                // Combine data and add it to this unit.
                foreach (var timestamp in listOfTimestamps)
                {
                    // Check if timestamps are available from both instruments.
                    var row1 = tempData.FirstOrDefault(t => t.Key == timestamp).Value;
                    var row2 = ImuData.RawData.FirstOrDefault(t => t.Key == timestamp).Value;

                    // Timestamps without a force sample are skipped. Rows with force but no IMU
                    // row keep forward force and ratio at 0.
                    if (row1 == null)
                        continue;

                    float forwardForce = 0, force = 0, fforce = 0;
                    force = (float)row1[1];
                    if (row2 != null)
                    {
                        // The IMU value at index 11 is an angle in degrees, and the multiplier
                        // turns it into radians. Forward force is force times the cosine of that
                        // angle. For example, force 100 at 60 degrees gives 50, and the ratio is
                        // then 0.5.
                        forwardForce = (float)(Math.Cos(((float)row2[11]) * Constants.Deg2Rad)) * force;
                        // With zero force, forward force is also 0, so the small divisor gives a
                        // ratio of 0 instead of a division by zero.
                        fforce = (force == 0) ? forwardForce / 0.000001f : forwardForce / force;
                    }



                    // The row layout is timestamp, force, forward force, ratio.
                    // ProcessForcePoleData reads column 2 into its fforce, so forward force is
                    // what fills FforceData.
                    var rowValue = new object[] { timestamp, force, forwardForce, fforce };
                    FpsData.RawData.Add(timestamp, rowValue);
                }

                // The merged rows are saved before the flags below are set on them.
                FpsData.SaveAll(false);

                if (extendedData)
                {
                    FpsData.RawData.IsExtended = true;
                    FpsData.CombinedTemplateUnit.TimestampAdjusted = true;
                }
            }

            /// <summary>
            /// Drops the sensor and data references. The container cannot be used again
            /// afterwards.
            /// </summary>
            public void Dispose()
            {
                _imuSensor = null;
                _fcwSensor = null;

                ImuData = null;

                FcwData = null;

                FpsData = null;
            }
        }

        /// <summary>
        /// One push on one side: force and forward-force samples keyed by timestamp, together with
        /// the timing marks set by the state machine.
        /// </summary>
        [Serializable]
        class DataBuffer
        {
            public int SegmentCounter { get; set; }
            public List<KeyValuePair<int, float>> ForceData { get; set; }
            public List<KeyValuePair<int, float>> FforceData { get; set; }
            /// <summary>
            /// StartTime is the first loaded sample. GapStartTime is the first low sample after
            /// loading, and it ends the push-off window. EndTime is the sample that closed the
            /// cycle.
            /// </summary>
            public int StartTime { get; set; }
            public int EndTime { get; set; }
            public int GapStartTime { get; set; }
            public int LoadTimeEnd { get; set; }
            /// <summary>
            /// Wall-clock time at which collection of this push began.
            /// </summary>
            public DateTime Taken { get; set; }


            public DataBuffer()
            {
                ForceData = new List<KeyValuePair<int, float>>();
                FforceData = new List<KeyValuePair<int, float>>();
                SegmentCounter = 1;
                StartTime = 0;
                EndTime = 0;
                GapStartTime = 0;
            }

            /// <summary>
            /// Empties both sample lists and clears the start and gap marks. EndTime and Taken keep
            /// their values.
            /// </summary>
            public void Reset()
            {
                ForceData = new List<KeyValuePair<int, float>>();
                FforceData = new List<KeyValuePair<int, float>>();
                StartTime = 0;
                GapStartTime = 0;
                SegmentCounter = 1;
            }
        }
        #endregion
    }


}
