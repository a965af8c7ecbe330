/*
 * Runs one isometric trial from sensor events to saved results. Display events are queued and
 * drained by a 5 ms one-shot timer into DisplayData, which turns each sample into
 * RoutingDataContainer commands for the chart. Saving events go to ProcessForceSensor, which
 * stores force per timestamp for the left, right and both sides, fixes the start offset, tracks
 * the end point and sends Terminate when force drops below a share of its running peak. Stop then
 * runs CalculateVariables per side to build results, and ResetControlParameters clears the
 * once-per-trial flags, so Start and Stop must bracket every trial. Recalculate replays stored raw
 * data through the same path, and SaveAll trims each unit's raw data to the result windows before
 * persisting data, results and template.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Caliburn.Micro;
using Castle.Core.Logging;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Common.Extensions;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Events.EventArgs;
using Privivia.ObdeRex.Domain.Entities.Sensors;
using Privivia.ObdeRex.Domain.Entities.Sensors.SoftSensors;
using static Privivia.ObdeRex.Domain.Entities.Shared.CommonStructures;
using Privivia.ObdeRex.Domain.Entities.Template;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Entities.Units;
using Privivia.ObdeRex.Domain.Entities.System;
using Privivia.ObdeRex.Domain.Entities.System.Collections.Generic;
using Privivia.ObdeRex.Domain.Interfaces.Repository;
using Privivia.ObdeRex.Domain.Interfaces.Sensors;
using Privivia.ObdeRex.Domain.Interfaces.Template;
using Privivia.ObdeRex.Domain.Interfaces.TestResults;
using Privivia.ObdeRex.Domain.Interfaces.Tests;
using Privivia.ObdeRex.Domain.Interfaces.Units;
using Privivia.ObdeRex.Domain.Services.Calc;
using Convert = System.Convert;
using Privivia.ObdeRex.Domain.Services.Tools;

namespace Privivia.ObdeRex.Domain.Entities.Tests;

[Serializable]
public class IsometricStrengthTest : TestBase
{
    [NonSerialized] private readonly QueuedLock _ergoLock = new();
    /// <summary>
    /// One-shot timer with a 5 ms interval. AutoReset is false, so it fires once per Start call,
    /// and its Elapsed handler restarts it only while new samples are still arriving.
    /// </summary>
    [NonSerialized] private global::System.Timers.Timer _displayDataTimer = new(5.0) { AutoReset = false };

    /// <summary>
    /// Display samples waiting for the timer. ProcessForceSensor appends to this list, and the
    /// timer handler snapshots it, sorts the snapshot, clears the list and replays the snapshot
    /// through DisplayData.
    /// </summary>
    [NonSerialized]
    private List<(DataReceivedEventArgs EventArgs, ITemplateUnit Unit)> _displayData = [];

    /// <summary>
    /// Stored force keyed by timestamp for the left side. In the Single variant all force ends up
    /// here. TryAdd keeps the first value for a timestamp, so a later sample with the same key is
    /// dropped.
    /// </summary>
    private readonly ConcurrentDictionary<int, float> _dataLeft = new();
    /// <summary>
    /// Stored force keyed by timestamp for the right side. It is filled by the extended and
    /// combined variants.
    /// </summary>
    private readonly ConcurrentDictionary<int, float> _dataRight = new();
    /// <summary>
    /// Stored total force keyed by timestamp. Only samples collected under BodySide.Both run the
    /// live termination check.
    /// </summary>
    private readonly ConcurrentDictionary<int, float> _dataBoth = new();

    /// <summary>
    /// Chart containers held back in the Combined variant while only one sensor is data-active.
    /// They are sent as one bulk container once the matching sensor becomes drawable.
    /// </summary>
    [NonSerialized] private List<(object[] DataContainers, ITemplateUnit Unit)> _bothDataBuffer = [];
    [NonSerialized] private List<(object[] DataContainers, ITemplateUnit Unit)> _leftDataBuffer = [];
    [NonSerialized] private List<(object[] DataContainers, ITemplateUnit Unit)> _rightDataBuffer = [];

    /// <summary>
    /// Data-active sensors of the soft sensor, captured when the Both-side force reaches a new
    /// maximum. Stop uses their count to choose which side's offset to apply.
    /// </summary>
    private List<ISensor> _activeSensors = [];

    /// <summary>
    /// While set, incoming display samples are dropped. The termination path in CollectSideData
    /// clears it.
    /// </summary>
    private bool _stopDisplayingData;

    /// <summary>
    /// Result window copied by CalculateVariables from the per-side values below. Stop sets every
    /// per-side end from _actualEnd.
    /// </summary>
    private int _start;
    private int _end;
    private int _startLeft;
    private int _endLeft;
    private int _startRight;
    private int _endRight;
    private int _startBoth;
    private int _endBoth;

    /// <summary>
    /// Termination level as a percentage of the running peak, read from IsoTerminationAt. At 0 the
    /// drop check can never pass, because the ratio of an absolute force is never below 0.
    /// </summary>
    private int _terminateAt;
    /// <summary>
    /// Timestamp of the first live sample since the last termination. Termination may only fire
    /// once at least 500 timestamps have passed since it.
    /// </summary>
    private int _delayTimeStart;
    private float _previous;
    /// <summary>
    /// Running peak of the absolute force during a live trial. Start resets it to 0, and the first
    /// sample then sets it.
    /// </summary>
    private float _maxForce;

    /// <summary>
    /// Once-per-trial start flags. ResetControlParameters clears them, so the next trial registers
    /// its own start timestamps.
    /// </summary>
    private bool _startTestLeft;
    private bool _startTestRight;
    private bool _startTestBoth;
    private bool _timeoffsetRegistered;
    /// <summary>
    /// Set once per trial, after TestNumber has been raised above the highest stored result number.
    /// </summary>
    private bool _testNumberUpdated;
    /// <summary>
    /// True when the template has a primary combined unit type. In that case every method treats
    /// the trial as the Combined variant.
    /// </summary>
    private bool _primarySensorCombined;
    private bool _primaryDualForcePlate;
    /// <summary>
    /// Raised after a live result is added to Results. Recalculated results do not raise it.
    /// </summary>
    [field: NonSerialized] public event EventHandler ResultDataAvailable;

    private static object _locker = new object();

    #region Fields

    private int _testCounter;

    /// <summary>
    /// Body side of the current sample. During recalculation it comes from TestSide; otherwise it
    /// comes from the template unit.
    /// </summary>
    private BodySide _side;

    /// <summary>
    /// Last result built by CalculateVariables. Stop uses its Start and End to find unit data gaps.
    /// </summary>
    private IsometricStrengthTestResult _result;

    private IsometricStrengthTestResult _recalculatedResult;

    /// <summary>
    /// Created only when a primary combined unit type has CombinedUnitTypeId 2; in every other case
    /// these filters stay null.
    /// </summary>
    private MovingAverage _averageFilterBoth;
    private MovingAverage _averageFilterLeft;
    private MovingAverage _averageFilterRight;

    /// <summary>
    /// Timestamp of the sample being stored, read from Data[0].
    /// </summary>
    private int _timestamp;

    /// <summary>
    /// Timestamp of the first drawable display sample. Chart X values are sent relative to it.
    /// </summary>
    private int _displayTimestampOffset;
    /// <summary>
    /// Per-side start offsets set by CollectSideData when a side first passes the threshold gate.
    /// In the Combined variant, Stop copies one of them into TimestampOffset.
    /// </summary>
    private int _rightOffset;
    private int _bothOffset;
    private int _leftOffset;
    /// <summary>
    /// Live duration from _delayTimeStart to the termination sample.
    /// </summary>
    private int _timeToFailure;
    private float _threshold;
    private bool _displayTimeoffsetRegistered;
    private bool _displayStartTestBoth;
    private bool _displayStartTestLeft;
    private bool _displayStartTestRight;
    /// <summary>
    /// Cleared while CalculateVariables runs and set again at each of its exits. While it is false,
    /// stored-sample processing is skipped unless the test is recalculating.
    /// </summary>
    private bool _canProcessData;
    /// <summary>
    /// Whether the chart line may be drawn. Under TRH it follows each sample against Threshold;
    /// otherwise it is always true.
    /// </summary>
    private bool _canDrawLine;
    private bool _leftOffsetRegistered;
    private bool _bothOffsetRegistered;
    private bool _rightOffsetRegistered;
    /// <summary>
    /// Last displayed timestamp, advanced only after the display offset exists. Display samples
    /// older than it are dropped.
    /// </summary>
    private int _prevDispTime;
    /// <summary>
    /// Re-entrancy guard for the timer handler.
    /// </summary>
    private bool _displaying;
    /// <summary>
    /// Set when a timer pass finds no new samples queued. The Terminate command waits for it, so
    /// the chart has drawn every pending sample first.
    /// </summary>
    private bool _displayedAllData;
    /// <summary>
    /// Under TRH, set at the first sample below Threshold and cleared when force rises above it
    /// again. This way _actualEnd marks the start of the final drop.
    /// </summary>
    private bool _actualEndRegistered;
    private int _actualEnd;
    /// <summary>
    /// Once set, _actualEnd stays at the sample where the drop below _terminateAt was first seen.
    /// </summary>
    private bool _terminateAtRegistered;
    /// <summary>
    /// ResetControlParameters sets this to All. A value other than All overrides the sensor's own
    /// active side in the extended display path.
    /// </summary>
    private TestSide _activeSide;

    #endregion

    #region Properties

    /// <summary>
    /// Non-zero only under the TRH condition.
    /// </summary>
    public float Threshold
    {
        get
        {
            if (ProtocolStep.Template.Condition.Code != "TRH")
                return 0;

            // IsoThreshold is parsed with invariant culture and only a decimal point allowed. For
            // example, "12.5" gives 12.5, while "-3" or "1,000" fail and give 0.
            return float.TryParse(ProtocolStep.Template.GetProperty("IsoThreshold"), NumberStyles.AllowDecimalPoint,
                CultureInfo.InvariantCulture, out var th)
                ? th
                : 0;
        }
    }

    /// <summary>
    /// Under TRH, the first stored timestamp whose force reaches Threshold (or TimestampOffset in
    /// the Combined variant). CalculateVariables uses it as the result start.
    /// </summary>
    private int _thresholdTs;
    /// <summary>
    /// Test counter plus one Guid per chart series (both, left, right). DisplayData replaces a
    /// side's Guid when it opens that side's series, and CalculateVariables stores it as the
    /// result's LinkId.
    /// </summary>
    [field: NonSerialized]
    public (int TestCounter, Guid BothSide, Guid LeftSide, Guid RightSide) TestNumber { get; set; }

    #endregion

    /// <summary>
    /// Extra data exists only when a positive TRH threshold applies.
    /// </summary>
    public override bool HasExtraData => Threshold > 0;

    public override ObservableCollection<ITestResult> Results
    {
        get
        {
            // Loaded lazily. While the cached collection is null and the test has a stored id, the
            // results are queried from IAppDataManager.
            if (_results == null)
            {
                if (TestId != 0)
                {
                    var iAppDataManager = IoC.Get<IAppDataManager>();
                    _results = new ObservableCollection<ITestResult>(iAppDataManager.GetTestResults(this));
                }

                // An unsaved test, or a query that yields nothing, leaves an empty collection
                // rather than null.
                _results ??= [];
            }

            return _results;
        }
    }

    /// <summary>
    /// Does no setup at all, so an object created through it has no timer handler, no filters and
    /// no termination level.
    /// </summary>
    private IsometricStrengthTest()
    {
    }

    public IsometricStrengthTest(TestType type, TemplateProtocolStep protocolStep, bool setInitialStatus = true) : base(
        type, protocolStep, setInitialStatus)
    {
        // Sets the combined-sensor flags from the template before any data arrives. Every variant
        // choice later depends on them.
        var combinedTemplateUnitType = protocolStep.Template.CombinedUnitTypes;
        if (combinedTemplateUnitType.Any(t => t.IsPrimary))
        {
            _primarySensorCombined = true;
            if (combinedTemplateUnitType.Any(t => t.IsPrimary && t.CombinedUnitTypeId == 2))
            {
                _primaryDualForcePlate = true;
                _averageFilterBoth = new MovingAverage(20);
                _averageFilterLeft = new MovingAverage(20);
                _averageFilterRight = new MovingAverage(20);
            }
        }

        DataSdSeekMode = 1;
        TestNumber = (0, Guid.Empty, Guid.Empty, Guid.Empty);

        // If IsoTerminationAt is missing or not an integer, _terminateAt stays 0 and live
        // termination never fires.
        if (int.TryParse(protocolStep.Template.GetProperty("IsoTerminationAt"), out var termAt))
            _terminateAt = termAt;

        _displayDataTimer.Elapsed += (sender, args) =>
        {
            // Skips a tick while a previous pass is still replaying samples.
            if (_displaying)
                return;

            try
            {
                _displaying = true;
                // Takes a snapshot sorted by the timestamp in Data[0] and drops entries without
                // data or unit. DisplayData rejects timestamps older than the last one shown, so
                // unsorted input would lose samples.
                List<(DataReceivedEventArgs EventArgs, ITemplateUnit Unit)> orderedDataToDisplay;
                lock (_locker)
                {
                    orderedDataToDisplay = _displayData.Where(a => a.EventArgs.Data != null && a.Unit != null)
                        .OrderBy(d =>
                            (int) d.EventArgs.Data[0]).ToList(); // Ensure the dataToDisplay is sorted by timestamp

                    // Samples queued while the loop below runs are kept in the list for the next pass.
                    _displayData.Clear();
                }

                foreach (var (e, t) in orderedDataToDisplay)
                {
                    try
                    {
                        // A sample that throws is logged and skipped, so the rest of the batch is
                        // still drawn.
                        DisplayData(e, t);
                    }
                    catch (Exception exception)
                    {
                        Logger.Warn(exception.Message);
                    }
                }

                // An empty queue after the loop means the chart has caught up. This lets the
                // termination command go out.
                if (!_displayData.Any())
                {
                    _displayedAllData = true; 
                    return;
                }

                // reset the display timer
                if (!_displayDataTimer.Enabled) _displayDataTimer.Start();
            }
            finally
            {
                // Released in finally, so a throw cannot leave the handler blocked for good.
                _displaying = false;
            }
        };
    }

    protected override bool ProcessData(DataReceivedEventArgs e, ITestBase t, ITemplateUnit u)
    {
        // Only the primary, non-partial unit drives the test. Events from every other unit return
        // false.
        if (!u.IsPrimary || u.PartialUnit) return false;

        // In offline mode the base class handles data. Offline replays reach this class through
        // ProcessOfflineData instead.
        if (Offline)
        {
            return base.ProcessData(e, t, u);
        }

        switch (e.Sensor)
        {
            case EncoderSensor:
                return ProcessLinearEncoder(e, (TemplateUnit)u);

            case ForcePlateSensor:
            case ForceSensor:
            case DualForceSensor:
            case FingerStrengthSensor:
                // Force sensors always report the event as handled, even when ProcessForceSensor
                // returns false for a queued or gated sample.
                ProcessForceSensor(e, u);
                return true;

            default:
                return base.ProcessData(e, t, u);
        }
    }

    public override List<IUnit> GetUnitsForDataTransfer()
    {
        var result = base.GetUnitsForDataTransfer();

        // Finds the primary wireless unit. Stop requests that unit's transfer itself, so it is
        // taken out of the general transfer list.
        var primaryUnit =
            ProtocolStep.Template.UnitTypes.FirstOrDefault(tu => tu.IsPrimary && !tu.PartialUnit && tu.PreferredUnit.IsWireless);

        if (primaryUnit == null) return result;

        if (result.Contains(primaryUnit.PreferredUnit)) result.Remove(primaryUnit.PreferredUnit);

        return result;
    }

    protected override bool ProcessOfflineData(OfflineDataReceivedEventArgs eventArgs, ITestBase test,
        TemplateUnit templateUnit, CombinedTemplateUnit combinedTemplateUnit)
    {
        // Only a recalculation replays data here. Every other offline event goes to the base
        // class.
        if (eventArgs.ShouldRecalculate)
        {
            switch (eventArgs.Sensor)
            {
                case EncoderSensor:
                    // Encoder samples are wrapped as display-only events with ShouldSave false.
                    foreach (var args in eventArgs.Data.Select(d => new DataReceivedEventArgs
                             {
                                 Data = d,
                                 Sensor = eventArgs.Sensor,
                                 ShouldPlot = true,
                                 ShouldSave = false
                             }))
                    {
                        ProcessLinearEncoder(args, templateUnit);
                    }
                    break;
                case ForceSensor:
                case DualForceSensor:
                    var dataArray = eventArgs.Data;

                    for (var i = 0; i < dataArray.Count; i++)
                    {
                        // Only the last replayed sample has LastValue set. That makes
                        // ProcessForceSensor call Stop and run the calculation after the final
                        // value.
                        var isLast = i == dataArray.Count - 1;
                        var args = new DataReceivedEventArgs
                        {
                            Data = dataArray[i],
                            Sensor = eventArgs.Sensor,
                            ShouldPlot = true,
                            ShouldSave = false,
                            LastValue = isLast
                        };

                        ProcessForceSensor(args, templateUnit);
                    }

                    break;
            }

            // Returns true for any sensor once ShouldRecalculate is set, including sensor types
            // with no replay branch here.
            return true;
        }

        return base.ProcessOfflineData(eventArgs, test, templateUnit, combinedTemplateUnit);
    }

    protected virtual void OnResultDataAvailable()
    {
        ResultDataAvailable?.Invoke(this, EventArgs.Empty);
    }

    protected override void FinalizeRecalculation(ITestResult result)
    {
        // The way we recalculate the IsometricStrengthTest is by overriding the results
        // rather than adding new results to the list of results.
        if (result != null)
        {
            // Nothing is copied when recalculation produced no result. The early return also skips
            // resetting Skip and persisting the test.
            if (_recalculatedResults == null || !_recalculatedResults.Any()) return;

            // Only the first recalculated result overwrites the stored one, and the stored result
            // is then persisted in place.
            result.Update(_recalculatedResults[0]);

            var iAppDataManager = IoC.Get<IAppDataManager>();
            iAppDataManager.Persist(result);
        }

        Skip = false;

        // The test itself is persisted only while its status is still Recalculating.
        if (TestStatus == TestStatuses.Recalculating)
        {
            var iAppDataManager = IoC.Get<IAppDataManager>();
            iAppDataManager.Persist(this);
        }
    }

    protected override void TransferDataBeforeCalc()
    {
        base.TransferDataBeforeCalc();
    }

    #region UnitTestMethods

    private bool ProcessLinearEncoder(  DataReceivedEventArgs e, TemplateUnit t)
    {
        return true;
    }
    
    private bool ProcessForceSensor(DataReceivedEventArgs e, ITemplateUnit t)
    {
        // During a live run, display events (ShouldSave false) are only queued for the timer and
        // never stored. The method returns false for them.
        if (!e.ShouldSave && !Offline)
        {
            if (_stopDisplayingData) return false;

            _displayedAllData = false;
            
            lock (_locker)
                _displayData.Add((e, t));

            if (!_displayDataTimer.Enabled)
                _displayDataTimer.Start();
            
            return false;
        }

        // Stored samples are ignored while CalculateVariables is running, except during
        // recalculation.
        if (TestStatus != TestStatuses.Recalculating &&
            _canProcessData == false) return false;

        var sen = e.Sensor;
        // Data[0] carries the timestamp for every sensor type.
        _timestamp = (int) e.Data[0];

        float force = 0;

        // Each sensor type puts force at a different index. Any other sensor type leaves force at
        // 0.
        switch (sen)
        {
            case ForceSensor:
            case DualForceSensor:
                force = (float) e.Data[1];
                break;
            case ForcePlateSensor:
                // A force plate's four channels are summed; for example, 100 + 120 + 90 + 110
                // gives 420.
                force = (float) e.Data[1] + (float) e.Data[2] + (float) e.Data[3] + (float) e.Data[4];
                break;
            case FingerStrengthSensor:
                force = (float)e.Data[5];
                break;
            default:
                break;
        }

        if (TestStatus == TestStatuses.Recalculating)
        {
            // Recalculation takes the side from TestSide, which Recalculate copies from the result
            // being redone.
            _side = (BodySide) TestSide;
        }
        else
        {
            _side = t?.Side ?? BodySide.Both;
        }

        if (Offline)
        {
            // In an offline replay the last sample is not stored; Stop runs at once and calculates
            // from what was collected.
            if (e.LastValue)
            {
                Stop(false);
                return false;
            }
        }

        // Done once per trial, on the first stored sample.
        if (!_testNumberUpdated)
        {
            _testNumberUpdated = true;
            var prev = 0;

            if (Results is {Count: > 0} && Results.Any())
            {
                // The new number is one above the highest stored one. For example, results
                // numbered 1, 2, 2 give 3.
                prev = Results.Max(r => ((IsometricStrengthTestResult) r).TestNumber);
            }

            Logger.Info($"Updating test number from {TestNumber.TestCounter} to {prev + 1}");

            TestNumber = (prev + 1, Guid.Empty, Guid.Empty, Guid.Empty);
        }

        // The variant comes from the combined flag first, then from the template unit's
        // UnitTypeMbId of 44.
        var sensorVariant = SensorVariant.Single;

        if (_primarySensorCombined) 
            sensorVariant = SensorVariant.Combined;
        else if (t.UnitTypeMbId == 44)
        {
            sensorVariant = SensorVariant.SingleExtended;
        }

        switch (sensorVariant)
        {
            case SensorVariant.Single:
                // In the Single variant the test offset is fixed at the first sample that may
                // start the trial: the first sample at or above Threshold under TRH, or the very
                // first sample otherwise.
                if (!_timeoffsetRegistered)
                {
                    bool canProceed;
                    if (ProtocolStep.Template.Condition.Code == "TRH")
                    {
                        canProceed = force >= Threshold;
                    }
                    else
                        canProceed = true;

                    // Samples below Threshold before the start are dropped entirely, so the stored
                    // curve begins at the threshold crossing.
                    if (!canProceed) return false;

                    _timeoffsetRegistered = true;

                    // Lets the base accept a new TimestampOffset while recalculating.
                    if (TestStatus == TestStatuses.Recalculating)
                        CanChangeOffset = true;

                    TimestampOffset = _timestamp;
                }

                // Tracks the end point under TRH. With Threshold 50: 60 at 100 sets the end to
                // 100; 40 at 105 sets it to 105 and marks the drop; 30 at 110 leaves 105; 70 at
                // 115 moves it to 115 and clears the mark. A value exactly at Threshold changes
                // nothing.
                if (ProtocolStep.Template.Condition.Code == "TRH" && !_terminateAtRegistered)
                {
                    if (force < Threshold && !_actualEndRegistered)
                    {
                        _actualEndRegistered = true;
                        _actualEnd = _timestamp;
                    }
                    else if (force > Threshold)
                    {
                        _actualEndRegistered = false;
                        _actualEnd = _timestamp;
                    }
                }
                else if (!_terminateAtRegistered)
                {
                    // Without TRH every sample moves the end point forward until termination
                    // freezes it.
                    _actualEndRegistered = true;
                    _actualEnd = _timestamp;
                }

                if (!_startTestLeft)
                {
                    _startTestLeft = true;
                    _startLeft = _timestamp;
                }

                // Stored after the start and end checks, so the sample that triggers termination
                // is still part of the curve.
                _dataLeft.TryAdd(_timestamp, force);

                // Live termination check. Offline replays never terminate here.
                if (!Offline)
                {
                    if (_delayTimeStart == 0)
                        _delayTimeStart = _timestamp;

                    var f = Math.Abs(force);
                    if (_maxForce > 0)
                    {
                        // Fires when force falls below _terminateAt percent of the peak after a
                        // 500-timestamp wait. For example, with 50 and a peak of 400, any value
                        // under 200 qualifies.
                        if ((f / _maxForce) * 100 < _terminateAt &&
                            _timestamp - _delayTimeStart >= 500)
                        {
                            if (!_terminateAtRegistered)
                            {
                                _terminateAtRegistered = true;
                                _actualEnd = _timestamp;
                            }

                            // While the chart still has queued samples, the Terminate command
                            // waits. This sample stays stored, and the next qualifying sample
                            // tries again because _delayTimeStart is unchanged on this path.
                            if (!_displayedAllData)
                                return false;

                            var routingContainer = new RoutingDataContainer
                            {
                                SensorVariant = sensorVariant
                            };

                            // A container with no sensor and no unit carries only commands: stop
                            // drawing and terminate the trial.
                            routingContainer.LogicalCommands.Add(RdCommand.CanDraw, false);
                            routingContainer.LogicalCommands.Add(RdCommand.Terminate, true);

                            OnDataAvailable(null, [routingContainer], null);

                            // Resetting _delayTimeStart to 0 makes the next live sample restart
                            // the 500-timestamp wait.
                            _timeToFailure = _timestamp - _delayTimeStart;
                            _delayTimeStart = 0;
                        }

                        // The peak is raised only after the drop check, so the current sample is
                        // compared against the previous peak.
                        if (_maxForce < f)
                            _maxForce = f;
                    }
                    else
                        _maxForce = f;
                }

                break;
            case SensorVariant.SingleExtended:
            {
                // The extended payload carries the left and right channels at Data[6] and Data[7],
                // next to the total in Data[1].
                var leftForce = (float) e.Data[6];
                var rightForce = (float) e.Data[7];

                if (ProtocolStep.Template.Condition.Code == "TRH" && !_terminateAtRegistered)
                {
                    if (force < Threshold && !_actualEndRegistered)
                    {
                        _actualEndRegistered = true;
                        _actualEnd = _timestamp;
                    }
                    else if (force > Threshold)
                    {
                        _actualEndRegistered = false;
                        _actualEnd = _timestamp;
                    }
                }
                else if (!_terminateAtRegistered)
                {
                    _actualEndRegistered = true;
                    _actualEnd = _timestamp;
                }

                // The total is collected as Both and the channels as Left and Right. Only the Both
                // call runs the termination check.
                CollectSideData(force, BodySide.Both, SensorVariant.SingleExtended, sen);
                CollectSideData(leftForce, BodySide.Left, SensorVariant.SingleExtended, sen);
                CollectSideData(rightForce, BodySide.Right, SensorVariant.SingleExtended, sen);
                break;
            }
            case SensorVariant.Combined:
            {
                // The combined unit's soft sensor describes where each linked unit's force sits in
                // e.Data. Without that description the sample is ignored.
                var combinedUnit = ProtocolStep.Template.CombinedUnitTypes.FirstOrDefault(d => d.IsPrimary);
                var softSensor = combinedUnit.PreferredSensor as SoftSensor;
                var dataStructure = softSensor?.GetDataStructure();

                if (dataStructure == null)
                    return false;

                if (ProtocolStep.Template.Condition.Code == "TRH" && !_terminateAtRegistered)
                {
                    if (force < Threshold && !_actualEndRegistered)
                    {
                        _actualEndRegistered = true;
                        _actualEnd = _timestamp;
                    }
                    else if (force > Threshold)
                    {
                        _actualEndRegistered = false;
                        _actualEnd = _timestamp;
                    }
                }
                else if (!_terminateAtRegistered)
                {
                    _actualEndRegistered = true;
                    _actualEnd = _timestamp;
                }

                // The total goes to the sample's side first. Then each linked unit's channel goes
                // to that unit's own side.
                CollectSideData(force, _side, SensorVariant.Combined, softSensor);

                // Each entry pairs a template unit Id with the index of its force in e.Data. Ids
                // with no matching unit are skipped.
                foreach (var (linkId, index) in dataStructure)
                {
                    var unit = combinedUnit.TemplateUnits.FirstOrDefault(tu => tu.Id == linkId);

                    if (unit != null)
                        CollectSideData((float) e.Data[index], unit.Side, SensorVariant.Combined, softSensor);
                }

                break;
            }
        }
        
        // In a replay the last stored sample ends the trial and starts the calculation.
        if (e.LastValue)
        {
            Stop(false);
        }

        return true;

        // Stores one force value for one side. It also handles the per-side start gate and, for
        // Both, the live termination check.
        void CollectSideData(float newton, BodySide side, SensorVariant senType, ISensor theSensor = null)
        {
            // The start gate applies only when the collected side matches the template unit's own
            // side. Other sides are stored from their first sample.
            if (side == BodySide.Both && t.Side == BodySide.Both && !_bothOffsetRegistered)
            {
                bool canProceed;
                if (ProtocolStep.Template.Condition.Code == "TRH")
                    canProceed = newton >= Threshold;
                else
                    canProceed = true;

                // Returning here drops the sample, so under TRH this side's data starts at the
                // first reading at or above Threshold.
                if (!canProceed) return;

                _bothOffsetRegistered = true;
                _bothOffset = _timestamp;

                // In the Combined variant the Both crossing also sets the left and right offsets,
                // so Stop has an offset for whichever single side stays active.
                if (sensorVariant == SensorVariant.Combined)
                {
                    _leftOffset = _timestamp;
                    _rightOffset = _timestamp;
                }

                Logger.Info($"Registering offset for both side. Offset is {_bothOffset}");
            }

            if (side == BodySide.Left && t.Side == BodySide.Left && !_leftOffsetRegistered)
            {
                bool canProceed;
                if (ProtocolStep.Template.Condition.Code == "TRH")
                    canProceed = newton >= Threshold;
                else
                    canProceed = true;

                if (!canProceed) return;

                _leftOffsetRegistered = true;
                _leftOffset = _timestamp;
                Logger.Info($"Registering offset for left side. Offset is {_leftOffset}");
            }

            if (side == BodySide.Right && t.Side == BodySide.Right && !_rightOffsetRegistered)
            {
                bool canProceed;
                if (ProtocolStep.Template.Condition.Code == "TRH")
                    canProceed = newton >= Threshold;
                else
                    canProceed = true;

                if (!canProceed) return;

                _rightOffsetRegistered = true;
                _rightOffset = _timestamp;
                Logger.Info($"Registering offset for right side. Offset is {_rightOffset}");
            }

            // Set on the first stored sample that passes the gates during recalculation.
            if (TestStatus == TestStatuses.Recalculating && !CanChangeOffset)
                CanChangeOffset = true;

            switch (side)
            {
                case BodySide.Both:
                    if (!_startTestBoth)
                    {
                        _startTestBoth = true;
                        _startBoth = _timestamp;
                        Logger.Info($"Registering both side start. ---> {_startBoth}");
                    }

                    // The first Both sample also fixes _startBoth, which CalculateVariables uses
                    // as the start when TRH does not apply.
                    _dataBoth.TryAdd(_timestamp, newton);

                    if (!Offline)
                    {
                        if (_delayTimeStart == 0)
                            _delayTimeStart = _timestamp;

                        var absForce = Math.Abs(newton);
                        if (_maxForce > 0)
                        {
                            if ((absForce / _maxForce) * 100 < _terminateAt &&
                                _timestamp - _delayTimeStart >= 500)
                            {
                                if (!_terminateAtRegistered)
                                {
                                    _terminateAtRegistered = true;
                                    _actualEnd = _timestamp;
                                }

                                // Same as the Single path: termination waits until the display
                                // queue has been drawn.
                                if (!_displayedAllData)
                                    return;

                                var routingContainer = new RoutingDataContainer
                                {
                                    SensorVariant = sensorVariant
                                };

                                routingContainer.LogicalCommands.Add(RdCommand.CanDraw, false);
                                routingContainer.LogicalCommands.Add(RdCommand.Terminate, true);

                                OnDataAvailable(null, [routingContainer], null);

                                _timeToFailure = _timestamp - _delayTimeStart;
                                _delayTimeStart = 0;
                                // Both display flags are cleared after Terminate, so display
                                // samples are accepted again and the next pass must drain the
                                // queue anew.
                                _stopDisplayingData = false;
                                _displayedAllData = false;
                            }

                            if (_maxForce < absForce)
                            {
                                _maxForce = absForce;

                                // On a new peak from a soft sensor, its data-active sensors are
                                // recorded and the method returns. Stop later uses how many were
                                // active.
                                if (theSensor is SoftSensor activeSoftSensor)
                                {
                                    _activeSensors = activeSoftSensor.DataActiveSensors.Select(c => c.Value).ToList();
                                    return;
                                }

                                // Any other sensor records its own active side at the new peak.
                                _activeSide = theSensor.DataActiveSide;
                            }
                        }
                        else
                            _maxForce = absForce;
                    }

                    break;
                case BodySide.Left:
                    if (!_startTestLeft)
                    {
                        _startTestLeft = true;
                        _startLeft = _timestamp;
                        Logger.Info($"Registering left side start. ---> {_startLeft}");
                    }

                    // Left and right samples are only stored. Their start timestamps are set once
                    // per trial.
                    _dataLeft.TryAdd(_timestamp, newton);
                    break;
                case BodySide.Right:
                    if (!_startTestRight)
                    {
                        _startTestRight = true;
                        _startRight = _timestamp;
                        Logger.Info($"Registering right side start. ---> {_startRight}");
                    }

                    _dataRight.TryAdd(_timestamp, newton);
                    break;
            }
        }
    }

    private void DisplayData(DataReceivedEventArgs e, ITemplateUnit t)
    {
        var sen = e.Sensor;

        // In Combined mode only the soft sensor's merged samples are drawn. Raw events from member
        // sensors are ignored.
        if (_primarySensorCombined && !(sen is SoftSensor))
            return;

        var timestamp = (int)e.Data[0];

        // Older samples are dropped once a later one has been shown. The timer sorts each batch so
        // that within a batch nothing is lost.
        if (timestamp < _prevDispTime)
        {
            return;
        }

        // Nothing is drawn while the test is on hold.
        if (TestStatus == TestStatuses.OnHold)
        {
            return;
        }

        // _prevDispTime advances only after the display offset is registered, so samples before it
        // are never rejected as old.
        if (_displayTimeoffsetRegistered) _prevDispTime = timestamp;

        float force;

        // Every sensor type takes the displayed force from Data[1].
        switch (sen)
        {
            default:
                force = (float)e.Data[1];
                break;
        }

        if (TestStatus == TestStatuses.Recalculating)
        {
            _side = (BodySide)TestSide;
        }
        else
        {
            _side = (BodySide)(_primarySensorCombined ? TestSide.Both : TestSide);
        }

        // Under TRH, _canDrawLine follows each sample, so the line stops again if force falls
        // below Threshold. In Combined mode only soft-sensor samples decide it.
        if (ProtocolStep.Template.Condition.TestConditionId == TestConditionCode.Trh)
        {
            if (_primarySensorCombined && sen is SoftSensor || !_primarySensorCombined && !(sen is SoftSensor))
            {
                _canDrawLine = force >= Threshold;
            }
        }
        else
        {
            _canDrawLine = true;
        }
        
        var shouldProceed = !_primarySensorCombined || sen is SoftSensor;
        // The offset is fixed once, at the first drawable sample from the deciding sensor. Chart X
        // values are measured from it.
        if (!_displayTimeoffsetRegistered & shouldProceed & _canDrawLine)
        {
            _displayTimeoffsetRegistered = true;
            _displayTimestampOffset = timestamp;
            Logger.Info($"Display offset registered by {sen.Name}");
        }

        // Here SingleExtended is chosen when the event comes from a FingerStrengthSensor.
        var sensorVariant = SensorVariant.Single;

        if (_primarySensorCombined) 
            sensorVariant = SensorVariant.Combined;
        else if (e.Sensor is FingerStrengthSensor)
        {
            sensorVariant = SensorVariant.SingleExtended;
        }
        
        switch (sensorVariant)
        {
            default:
                return;
            
            case SensorVariant.Single:

                // X is relative to the display offset. For example, with the offset at 2000, a
                // sample at 2350 is drawn at 350.
                var rdServiceData = new RoutingDataContainer
                {
                    SensorVariant = sensorVariant,
                    Side = TestSide,
                    Timestamp = timestamp - _displayTimestampOffset,
                    ForceTotal = force
                };

                #region chart series

                rdServiceData.LogicalCommands.Add(RdCommand.CanDraw, _canDrawLine);

                // The first drawable sample opens a new chart series and a new left Guid, which
                // later becomes the result's LinkId.
                if (!_displayStartTestLeft &&
                    _displayTimeoffsetRegistered)
                {
                    _displayStartTestLeft = true;
                    Logger.Info("New test number generated!");

                    TestNumber = (TestNumber.TestCounter, TestNumber.BothSide, Guid.NewGuid(), TestNumber.RightSide);
                    rdServiceData.LogicalCommands.Add(RdCommand.CreateNewChartSeries, true);
                }
                else if (!_displayStartTestLeft)
                {
                    // Before the display offset exists, samples are sent but not drawn.
                    rdServiceData.LogicalCommands[RdCommand.CanDraw] = false;
                }

                #endregion

                OnDataAvailable(e.Sensor, [rdServiceData], t);
                break;

            case SensorVariant.SingleExtended:

                // The extended display payload carries the left and right channels at Data[2] and
                // Data[3].
                var leftForce = (float)e.Data[2];
                var rightForce = (float)e.Data[3];

                var side = sen.DataActiveSide;

                // A side fixed during processing takes precedence over the sensor's current active
                // side.
                if (_activeSide != TestSide.All)
                {
                    side = _activeSide;
                }

                var routingContainerExtended = new RoutingDataContainer
                {
                    SensorVariant = sensorVariant,
                    Side = side,
                    Timestamp = timestamp - _displayTimestampOffset,
                    ForceTotal = force,
                    ForceLeft = leftForce,
                    ForceRight = rightForce
                };

                #region chart series

                routingContainerExtended.LogicalCommands.Add(RdCommand.CanDraw, _canDrawLine);

                // The first drawable sample opens the series and replaces all three Guids, because
                // one extended trial yields results for every side.
                if (!_displayStartTestBoth &&
                    _displayTimeoffsetRegistered)
                {
                    _displayStartTestBoth = true;
                    routingContainerExtended.LogicalCommands.Add(RdCommand.CreateNewChartSeries, true);
                    Logger.Info("New test number generated!");

                    TestNumber = (TestNumber.TestCounter, Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid());
                    OnDataAvailable(e.Sensor, [routingContainerExtended], t);
                    return;
                }

                #endregion

                routingContainerExtended.LogicalCommands.Add(RdCommand.CreateNewChartSeries, false);

                // After the series is open, every sample is sent with CreateNewChartSeries false.
                if (_displayStartTestBoth)
                {    
                    OnDataAvailable(e.Sensor, [routingContainerExtended], t);
                    return;
                }

                // CanDraw already exists from the earlier Add, so the indexer branch is taken.
                // Drawing stays off until the first series is open.
                if (routingContainerExtended.LogicalCommands.ContainsKey(RdCommand.CanDraw))
                    routingContainerExtended.LogicalCommands[RdCommand.CanDraw] = false;
                else
                    routingContainerExtended.LogicalCommands.Add(RdCommand.CanDraw, false);

                OnDataAvailable(e.Sensor, [routingContainerExtended], t);
                return;

            case SensorVariant.Combined:

                // Data-active sensors of the primary soft sensor. Their count decides whether
                // samples are drawn now or buffered.
                var otherTempUnits =
                    ((SoftSensor)ProtocolStep.Template.CombinedUnitTypes.FirstOrDefault(d => d.IsPrimary)
                        .PreferredSensor).DataActiveSensors.Select(a => a.Value).ToList();

                var sensorCount = otherTempUnits.Count;

                var data = new List<(ISensor Sensor, float Data)>();
                // Data[2] to Data[5] hold two (sensor, force) pairs. They are matched later
                // against the left and right template units' sensors.
                data.Add(((ISensor)e.Data[2], (float)e.Data[3]));
                data.Add(((ISensor)e.Data[4], (float)e.Data[5]));

                var combinedRdContainer = new RoutingDataContainer
                {
                    SensorVariant = sensorVariant,
                    Timestamp = timestamp - _displayTimestampOffset,
                    ForceTotal = force
                };

                if (_canDrawLine)
                {
                    if (!_displayStartTestBoth)
                    {
                        // The first drawable combined sample opens the Both series and gives it a
                        // new Guid.
                        _displayStartTestBoth = true;

                        TestNumber = (TestNumber.TestCounter, Guid.NewGuid(), TestNumber.LeftSide, TestNumber.RightSide);
                        combinedRdContainer.LogicalCommands.Add(RdCommand.CreateNewChartSeries, true);

                        combinedRdContainer.Side = TestSide.Both;

                        // start collecting data in the buffer in order to merge with left side data.
                        if (_displayTimeoffsetRegistered)
                        {
                            // With both sensors active the sample is drawn at once; with one, it
                            // is held in _bothDataBuffer.
                            if (sensorCount == 2)
                            {
                                combinedRdContainer.LogicalCommands.Add(RdCommand.CanDraw, _canDrawLine);
                                OnDataAvailable(sen, [combinedRdContainer], t);
                            }
                            else
                                _bothDataBuffer.Add(([combinedRdContainer], t));
                        }
                    }
                    else if (_displayTimeoffsetRegistered)
                    {
                        if (sensorCount == 2)
                        {
                            // Flush both buffer data first
                            if (_bothDataBuffer.Any())
                            {
                                var bufferRdContainer = new RoutingDataContainer();
                                bufferRdContainer.LogicalCommands.TryAdd(RdCommand.CanDraw, true);
                                bufferRdContainer.LogicalCommands.TryAdd(RdCommand.CanDrawBulk, true);

                                // The bulk container carries buffered timestamps as X and total
                                // forces as Y, in buffer order.
                                bufferRdContainer.XDoubles =
                                    new List<double>(_bothDataBuffer.Select(a =>
                                        Convert.ToDouble(((RoutingDataContainer)a.DataContainers[0]).Timestamp)));
                                bufferRdContainer.YDoubles =
                                    new List<double>(_bothDataBuffer.Select(a =>
                                        Convert.ToDouble(((RoutingDataContainer)a.DataContainers[0]).ForceTotal)));

                                foreach (var x in bufferRdContainer.XDoubles)
                                {
                                    Logger.Info($"{x} | BothData 7");
                                }

                                var bothData = _bothDataBuffer.FirstOrDefault();
                                var both = bothData.Unit.PreferredSensor;
                                bufferRdContainer.SensorVariant =
                                    ((RoutingDataContainer)bothData.DataContainers[0]).SensorVariant;

                                bufferRdContainer.Side = TestSide.Both;

                                // The bulk container opens a new series when any buffered sample
                                // had asked for one.
                                if (_bothDataBuffer.Any(a =>
                                        ((RoutingDataContainer)a.DataContainers[0]).LogicalCommands.Any(lc =>
                                            lc.Key == RdCommand.CreateNewChartSeries)))
                                {
                                    bufferRdContainer.LogicalCommands.TryAdd(RdCommand.CreateNewChartSeries, true);
                                }

                                OnDataAvailable(both, [bufferRdContainer],
                                    bothData.Unit);

                                // The buffer is cleared once sent, so later passes send single
                                // samples only.
                                _bothDataBuffer.Clear();
                            }

                            // Continue sending single arc data
                            combinedRdContainer.LogicalCommands.TryAdd(RdCommand.CanDraw, _canDrawLine);
                            OnDataAvailable(e.Sensor, [combinedRdContainer], t);
                        }
                        else
                        {
                            combinedRdContainer.Side = TestSide.Both;
                            _bothDataBuffer.Add(([combinedRdContainer], t));
                        }
                    }
                }
                else
                {
                    // Samples that may not be drawn yet are still buffered once the offset exists,
                    // so they can be flushed later.
                    if (_displayTimeoffsetRegistered)
                    {
                        combinedRdContainer.Side = TestSide.Both;
                        _bothDataBuffer.Add(([combinedRdContainer], t));
                    }
                }

                #region Left Side

                // The left container starts from CopyContainer of the combined one and gets an
                // empty command set, so no Both command carries over.
                var leftRdContainer = combinedRdContainer.CopyContainer();
                leftRdContainer.LogicalCommands = new Dictionary<RdCommand, bool>();
                leftRdContainer.Side = TestSide.Left;

                var ltu = ProtocolStep.Template.UnitTypes.FirstOrDefault(d =>
                    d.PreferredSensor != null && d.Side == BodySide.Left);

                // Returning here also skips the right-side block for this sample.
                if (ltu == null) return;

                var leftData = data.FirstOrDefault(data => data.Sensor == ltu.PreferredSensor);
                // No left sample is sent when neither pair belongs to the left unit's sensor.
                if (leftData.IsDefault())
                    return;

                force = leftData.Data;
                leftRdContainer.ForceTotal = force;

                var dataProceeded = false;

                if (_canDrawLine)
                {
                    if (!_displayStartTestLeft)
                    {
                        _displayStartTestLeft = true;

                        TestNumber = (TestNumber.TestCounter, TestNumber.BothSide, Guid.NewGuid(), TestNumber.RightSide);
                        leftRdContainer.LogicalCommands.Add(RdCommand.CreateNewChartSeries, true);

                        switch (sensorCount)
                        {
                            // A single active sensor counts as drawable for the left side when it
                            // is the left unit's sensor. Otherwise the left sample is buffered.
                            case 1 when otherTempUnits.Any(s => s == ltu.PreferredSensor):
                            case 2:
                                leftRdContainer.LogicalCommands.Add(RdCommand.CanDraw, _canDrawLine);
                                OnDataAvailable(sen, [leftRdContainer], ltu);
                                dataProceeded = true;
                                break;
                            case 1:
                                _leftDataBuffer.Add(([leftRdContainer], ltu));
                                break;
                        }
                    }
                    else
                    {
                        switch (sensorCount)
                        {
                            case 1 when otherTempUnits.Any(s => s == ltu.PreferredSensor):
                            case 2:
                                if (_leftDataBuffer.Any())
                                {
                                    var bufferRdContainer = new RoutingDataContainer();
                                    bufferRdContainer.LogicalCommands.TryAdd(RdCommand.CanDraw, true);
                                    bufferRdContainer.LogicalCommands.TryAdd(RdCommand.CanDrawBulk, true);

                                    // Unlike the Both flush, the left buffer is sorted by
                                    // timestamp and the current sample is appended as the last
                                    // point, instead of being sent on its own.
                                    var bufferContainersLeft =
                                        _leftDataBuffer.Select(a => a.DataContainers[0])
                                            .Cast<RoutingDataContainer>().OrderBy(c => c.Timestamp).ToList();

                                    var ldXs =
                                        new List<double>(bufferContainersLeft.Select(a =>
                                            Convert.ToDouble(a.Timestamp)));
                                    var ldYs =
                                        new List<double>(bufferContainersLeft.Select(a =>
                                            Convert.ToDouble(a.ForceTotal)));

                                    ldXs.Add(leftRdContainer.Timestamp);
                                    ldYs.Add(leftRdContainer.ForceTotal);

                                    bufferRdContainer.XDoubles = new List<double>(ldXs);
                                    bufferRdContainer.YDoubles = new List<double>(ldYs);

                                    var bufferedLeft = _leftDataBuffer.FirstOrDefault();
                                    var left = bufferedLeft.Unit.PreferredSensor;
                                    bufferRdContainer.SensorVariant =
                                        ((RoutingDataContainer)bufferedLeft.DataContainers[0]).SensorVariant;

                                    bufferRdContainer.Side = TestSide.Left;

                                    if (_leftDataBuffer.Any(a =>
                                            ((RoutingDataContainer)a.DataContainers[0]).LogicalCommands.Any(lc =>
                                                lc.Key == RdCommand.CreateNewChartSeries)))
                                    {
                                        bufferRdContainer.LogicalCommands.TryAdd(RdCommand.CreateNewChartSeries,
                                            true);
                                    }

                                    OnDataAvailable(left, [bufferRdContainer], ltu);
                                    _leftDataBuffer.Clear();
                                }
                                else
                                {
                                    leftRdContainer.LogicalCommands.TryAdd(RdCommand.CanDraw, _canDrawLine);
                                    OnDataAvailable(sen, [leftRdContainer], ltu);
                                }

                                dataProceeded = true;
                                break;
                            case 1:
                                _leftDataBuffer.Add(([leftRdContainer], ltu));
                                break;
                        }
                    }
                }
                else
                {
                    if (_displayTimeoffsetRegistered)
                        _leftDataBuffer.Add(([leftRdContainer], ltu));
                }

                // A left sample that was neither drawn nor flushed is still sent, flagged
                // SkipDrawLeft so it is not drawn.
                if (!dataProceeded)
                {
                    leftRdContainer.LogicalCommands.TryAdd(RdCommand.SkipDrawLeft, true);
                    OnDataAvailable(sen, [leftRdContainer], ltu);
                }

                #endregion

                #region Right Side

                // The right side mirrors the left, using its own buffer, Guid and SkipDrawRight
                // flag.
                var rightRdContainer = combinedRdContainer.CopyContainer();
                rightRdContainer.LogicalCommands = new Dictionary<RdCommand, bool>();
                rightRdContainer.Side = TestSide.Right;

                var rtu = ProtocolStep.Template.UnitTypes.FirstOrDefault(d =>
                    d.PreferredSensor != null && d.Side == BodySide.Right);

                // Without a right template unit that has a sensor, nothing is sent for the right
                // side.
                if (rtu == null) return;

                var rightData = data.FirstOrDefault(data => data.Sensor == rtu.PreferredSensor);
                if (rightData.IsDefault())
                    return;

                force = rightData.Data;
                rightRdContainer.ForceTotal = force;

                dataProceeded = false;

                if (_canDrawLine)
                {
                    if (!_displayStartTestRight)
                    {
                        _displayStartTestRight = true;

                        TestNumber = (TestNumber.TestCounter, TestNumber.BothSide, TestNumber.LeftSide, Guid.NewGuid());

                        rightRdContainer.LogicalCommands.Add(RdCommand.CreateNewChartSeries, true);

                        switch (sensorCount)
                        {
                            // As on the left, one active sensor counts as drawable when it is the
                            // right unit's sensor.
                            case 1 when otherTempUnits.Any(s => s == rtu.PreferredSensor):
                            case 2:
                                rightRdContainer.LogicalCommands.Add(RdCommand.CanDraw, _canDrawLine);
                                OnDataAvailable(sen, [rightRdContainer], rtu);
                                dataProceeded = true;
                                break;
                            case 1:
                                _rightDataBuffer.Add(([rightRdContainer], rtu));
                                break;
                        }
                    }
                    else
                    {
                        switch (sensorCount)
                        {
                            case 1 when otherTempUnits.Any(s => s == rtu.PreferredSensor):
                            case 2:
                                if (_rightDataBuffer.Any())
                                {
                                    var bufferRdContainer = new RoutingDataContainer();
                                    bufferRdContainer.LogicalCommands.TryAdd(RdCommand.CanDraw, true);
                                    bufferRdContainer.LogicalCommands.TryAdd(RdCommand.CanDrawBulk, true);

                                    // Buffered right samples are sorted, and the current one
                                    // becomes the last point of the bulk curve.
                                    var bufferContainersRight =
                                        _rightDataBuffer.Select(a => a.DataContainers[0])
                                            .Cast<RoutingDataContainer>().OrderBy(c => c.Timestamp).ToList();

                                    var ldXs =
                                        new List<double>(bufferContainersRight.Select(a =>
                                            Convert.ToDouble(a.Timestamp)));
                                    var ldYs =
                                        new List<double>(bufferContainersRight.Select(a =>
                                            Convert.ToDouble(a.ForceTotal)));

                                    ldXs.Add(rightRdContainer.Timestamp);
                                    ldYs.Add(rightRdContainer.ForceTotal);

                                    bufferRdContainer.XDoubles = new List<double>(ldXs);
                                    bufferRdContainer.YDoubles = new List<double>(ldYs);

                                    var bufferedRight = _rightDataBuffer.FirstOrDefault();
                                    var right = bufferedRight.Unit.PreferredSensor;
                                    bufferRdContainer.SensorVariant =
                                        ((RoutingDataContainer)bufferedRight.DataContainers[0]).SensorVariant;

                                    bufferRdContainer.Side = TestSide.Right;

                                    if (_rightDataBuffer.Any(a =>
                                            ((RoutingDataContainer)a.DataContainers[0]).LogicalCommands.Any(lc =>
                                                lc.Key == RdCommand.CreateNewChartSeries)))
                                    {
                                        bufferRdContainer.LogicalCommands.TryAdd(RdCommand.CreateNewChartSeries,
                                            true);
                                    }

                                    OnDataAvailable(right, [bufferRdContainer], rtu);

                                    _rightDataBuffer.Clear();
                                }
                                else
                                {
                                    rightRdContainer.LogicalCommands.TryAdd(RdCommand.CanDraw, _canDrawLine);
                                    OnDataAvailable(sen, [rightRdContainer], rtu);
                                }

                                dataProceeded = true;
                                break;
                            case 1:
                                _rightDataBuffer.Add(([rightRdContainer], rtu));
                                break;
                        }
                    }
                }
                else
                {
                    if (_displayTimeoffsetRegistered)
                        _rightDataBuffer.Add(([rightRdContainer], rtu));
                }

                // An undrawn right sample is still sent, flagged SkipDrawRight.
                if (!dataProceeded)
                {
                    rightRdContainer.LogicalCommands.TryAdd(RdCommand.SkipDrawRight, true);
                    OnDataAvailable(sen, [rightRdContainer], rtu);
                }

                #endregion
                break;
        }
    }

    /// <summary>
    /// Builds one result from one side's stored curve and returns whether a result was produced.
    /// Stop calls it per side and uses the return value to decide on gap checks and on the Both
    /// calculation.
    /// </summary>
    private bool CalculateVariables(ConcurrentDictionary<int, float> calculationData, TestSide side,
        bool isSoftSensor = false)
    {
        // Blocks stored-sample processing until every exit below sets the flag back.
        _canProcessData = false;

        // An empty or null curve yields no result and nothing is sent to the chart.
        if (calculationData == null || calculationData.Count == 0)
        {
            _canProcessData = true;
            return false;
        }

        var sensorVariant = SensorVariant.Single;

        if (_primarySensorCombined)
            sensorVariant = SensorVariant.Combined;
        else
        {
            // Outside Combined mode, the primary template unit's UnitTypeMbId of 44 selects the
            // extended variant.
            var tu = ProtocolStep.Template.UnitTypes.FirstOrDefault(ut => ut.IsPrimary);

            if (tu is { UnitTypeMbId: 44 })
            {
                sensorVariant = SensorVariant.SingleExtended;
            }
        }

        var dataForProcessing = calculationData;

        var isTrh = ProtocolStep.Template.Condition.Code == "TRH";
        var calcData = new List<KeyValuePair<int, float>>();

        try
        {
            if (isTrh)
            {
                if (sensorVariant != SensorVariant.Combined)
                {
                    // The earliest timestamp whose force reaches Threshold becomes both
                    // _thresholdTs and the test's offset field.
                    var res = dataForProcessing.OrderBy(t => t.Key).FirstOrDefault(t => t.Value >= Threshold);
                    _thresholdTs = res.Key;
                    _timestampOffset = _thresholdTs;
                }
                else
                {
                    _thresholdTs = TimestampOffset;
                }

                // Under TRH only samples from TimestampOffset onward are analysed, sorted by time.
                calcData = dataForProcessing.Where(t => t.Key >= TimestampOffset).OrderBy(t => t.Key).ToList();
            }
            else
            {
                calcData = dataForProcessing.OrderBy(t => t.Key).ToList();
            }
        }
        catch (Exception e)
        {
            IoC.Get<ILogger>().Warn(e.Message);
        }

        var linkId = Guid.Empty;

        // The start is the threshold timestamp under TRH, otherwise the side's first stored
        // timestamp. The LinkId ties the result to its chart series.
        switch (side)
        {
            case TestSide.Both:
                _start = isTrh ? _thresholdTs : _startBoth;
                _end = _endBoth;
                linkId = TestNumber.BothSide;
                break;
            case TestSide.Left:
                _start = isTrh ? _thresholdTs : _startLeft;
                _end = _endLeft;
                linkId = TestNumber.LeftSide;
                break;
            case TestSide.Right:
                _start = isTrh ? _thresholdTs : _startRight;
                _end = _endRight;
                linkId = TestNumber.RightSide;
                break;
        }

        var template = ProtocolStep.Template;
        var method = template.Rfd;

        float resultPeakForce = 0;
        var resultTimeToMax = 0;

        double resultMaxDf = 0;

        // MaxBy keeps the first of several equal maxima, so on a plateau the earliest timestamp
        // counts as the time of peak.
        var peakData = calcData.MaxBy(d => d.Value);

        resultPeakForce = peakData.Value;
        resultTimeToMax = peakData.Key;

        // Samples up to the peak in reverse time order, so both RFD searches walk backward from
        // the peak.
        var dataToTtM = calcData.Where(t => t.Key <= resultTimeToMax).OrderByDescending(t => t.Key).ToList();

        var rdServiceData =
            new RoutingDataContainer
            {
                SensorVariant = sensorVariant
            };

        // Sent whenever no result is produced: stop drawing and delete the curve just drawn.
        rdServiceData.LogicalCommands.Add(RdCommand.CanDraw, false);
        rdServiceData.LogicalCommands.Add(RdCommand.DeleteLastCurve, true);

        // Fewer than 10 samples from the start up to the peak are too few for a result.
        if (dataToTtM.Count < 10)
        {
            _canProcessData = true;
            OnDataAvailable(null, [rdServiceData], null);
            return false;
        }

        switch (method)
        {
            case "Fixed":
                // Fixed RFD fits the rise between two percentages of the peak. If RfdFrom or RfdTo
                // is missing, the percentage is 0.
                int.TryParse(template.GetProperty("RfdFrom"), out var arcSmallerThan);
                int.TryParse(template.GetProperty("RfdTo"), out var arlargerThan);

                var minValue = resultPeakForce * arcSmallerThan / 100.0;
                var maxValue = resultPeakForce * arlargerThan / 100.0;

                // Walking back from the peak: with a peak of 1000 and bounds 20 and 80,
                // maxTimestamp is the latest sample at or below 800 and minTimestamp the latest at
                // or below 200.
                var minTimestamp = dataToTtM.FirstOrDefault(t => t.Value <= minValue).Key;
                var maxTimestamp = dataToTtM.FirstOrDefault(t => t.Value <= maxValue).Key;

                var dataToExamine = calcData.Where(t => t.Key >= minTimestamp && t.Key <= maxTimestamp)
                    .OrderBy(t => t.Key).ToList();

                if (!dataToExamine.Any())
                {
                    _canProcessData = true;
                    OnDataAvailable(null, [rdServiceData], null);
                    return false;
                }

                // X values are shifted so that the first examined sample sits at 0 before the fit.
                var selectedX = dataToExamine[0].Key;
                var data = CurveFit.BestFit(dataToExamine.Select(kvp => new Point(kvp.Key - selectedX, kvp.Value))
                    .ToList());
                // The second coefficient returned by CurveFit.BestFit is kept as the raw RFD
                // value.
                resultMaxDf = data[1];
                break;

            case "Max":
                // Max RFD slides a window of rfdWindow timestamps over the trial and keeps the
                // largest fitted coefficient.
                int.TryParse(template.GetProperty("rfdWindow"), out var testWindow);

                // check if we could've collected enough measurements for the analysis
                if (_end - _start < testWindow)
                {
                    _canProcessData = true;
                    OnDataAvailable(null, [rdServiceData], null);
                    return false;
                }

                var windowStart = _start;
                var windowEnd = windowStart + testWindow;

                // Starting from 0 means a window with a negative fitted coefficient never replaces
                // the maximum.
                var maxSlope = 0.0;
                // Windows advance by 5. For example, with _start 1000, _end 1100 and a window of
                // 50, the starts run 1000, 1005, up to 1050, giving 11 windows.
                while (windowStart < _end && windowEnd <= _end)
                {
                    dataToExamine = calcData
                        .Where(t => t.Key >= windowStart && t.Key <= windowEnd)
                        .ToList();

                    if (!dataToExamine.Any()) break;

                    selectedX = dataToExamine[0].Key;
                    data = CurveFit.BestFit(dataToExamine.Select(kvp => new Point(kvp.Key - selectedX, kvp.Value))
                        .ToList());

                    if (maxSlope < data[1])
                        maxSlope = data[1];

                    windowStart += 5; // 5 timestamps between windows
                    windowEnd = windowStart + testWindow; // end is offset by the testWindow size
                }

                resultMaxDf = maxSlope;
                break;
            default:
                break;
        }

        // Rfd is the raw coefficient times 1000, truncated to one decimal. Time to peak is
        // measured from TimestampOffset: a peak at 2750 with offset 1500 gives 1.25.
        _result = new IsometricStrengthTestResult(this)
        {
            Taken = DateTime.Now,
            Start = _start,
            End = _end,
            TimestampOffset = TimestampOffset,
            Rfd = (resultMaxDf * 1000).TruncateDouble(1),
            Side = sensorVariant == SensorVariant.SingleExtended ? side :
                _primarySensorCombined ? side : TestSide,
            TestNumber = TestNumber.TestCounter,
            MaximumForce = resultPeakForce.TruncateFloatDoubleOut(1),
            TimeToMaximumForce = ((resultTimeToMax - TimestampOffset) / 1000.0).TruncateDouble(3),
            TimeToFailure = (_end - _start) / 1000.0,
            SoftSensor = isSoftSensor,
            LinkId = linkId
        };

        // During recalculation the result goes to _recalculatedResults for FinalizeRecalculation.
        // Otherwise it joins Results and raises ResultDataAvailable.
        if (TestStatus == TestStatuses.Recalculating)
            _recalculatedResults.Add(_result);
        else
        {
            Results.Add(_result);
            OnResultDataAvailable();
        }

        _canProcessData = true;
        return true;
    }

    #endregion

    #region Control methods

    public override void Clear(ClearDataType clearData, List<ITestResult> items)
    {
        switch (clearData)
        {
            // RemoveAll resets the test number and every start and display flag, so the next trial
            // starts from a clean chart.
            case ClearDataType.RemoveAll:
                base.Clear(clearData, null);
                _result = null;
                TestNumber = (0, Guid.Empty, Guid.Empty, Guid.Empty);
                _startTestBoth = false;
                _startTestLeft = false;
                _startTestRight = false;
                _displayStartTestLeft = false;
                _displayStartTestRight = false;
                _displayStartTestBoth = false;
                _canDrawLine = false;
                _timeoffsetRegistered = false;
                _displayTimeoffsetRegistered = false;
                break;
            case ClearDataType.SelectedItems:
            case ClearDataType.LastItem:
                base.Clear(clearData, items);

                // After a partial clear, the trial flags are reset only when no results remain.
                if (!Results.Any())
                {
                    _startTestBoth = false;
                    _startTestLeft = false;
                    _startTestRight = false;
                    _displayStartTestLeft = false;
                    _displayStartTestRight = false;
                    _displayStartTestBoth = false;
                    _canDrawLine = false;
                    _timeoffsetRegistered = false;
                    _displayTimeoffsetRegistered = false;
                }

                _result = null;
                break;
        }

        // Unit data gaps are pruned against the remaining results after every kind of clear.
        UpdateUnitDataGaps();
    }

    public override TestStartResult Start(bool customRecording = false, Recording recording = Recording.Off)
    {
        // Recalculation must run again when the test restarts, so the processing gate is opened
        // before the flags are reset.
        _canProcessData = true; // when test is being restarted, we need to force data calculation again
        ResetControlParameters();
        _maxForce = 0;

        var combinedUnitType =
            ProtocolStep.Template.CombinedUnitTypes.FirstOrDefault(t => t.IsPrimary);
        ((SoftSensor)combinedUnitType?.PreferredSensor)?.ResetDataActiveSensors();

        // Always starts custom recording with append, whatever arguments the caller passed.
        return base.Start(true, Recording.OnWithAppend);
    }

    public override TestStartResult StartTest()
    {
        // The status becomes Started before the base start runs.
        ChangeTestStatus(TestStatuses.Started);
        return base.StartTest();
    }

    /// <summary>
    /// Returns the largest value not above target across all arrays, skipping null arrays. For
    /// example, target 10 with [3, 12] and [9] gives 9; no match gives null.
    /// </summary>
    private int? FindNearestLessOrEqual(int target, params int[][] arrays)
    {
        int? closest = null;
        foreach (var array in arrays)
        {
            if (array == null) continue;
            foreach (var value in array)
            {
                if (value > target) continue;
                if (closest == null || value > closest)
                    closest = value;
            }
        }

        return closest;
    }

    public override async Task Stop(bool silentStop = false)
    {
        // Flags are reset first, so samples arriving after Stop go through start and offset
        // detection again.
        var activeSide = _activeSide;
        ResetControlParameters();

        Running = false;

        var sensorVariant = SensorVariant.Single;

        if (_primarySensorCombined)
            sensorVariant = SensorVariant.Combined;
        else if (ProtocolStep.Template.UnitTypes.FirstOrDefault(tu => tu.IsPrimary && tu.UnitTypeMseId == 16) != null)
        {
            sensorVariant = SensorVariant.SingleExtended;
        }

        // Single needs left data. The other variants need data on at least one of the three sides.
        var hasData = true;

        switch (sensorVariant)
        {
            case SensorVariant.Single:
                if (_dataLeft is null || _dataLeft.Count == 0)
                    hasData = false;
                break;
            case SensorVariant.SingleExtended:
            case SensorVariant.Combined:
                if ((_dataLeft is null || _dataLeft.Count == 0) &&
                    (_dataRight is null || _dataRight.Count == 0) &&
                    (_dataBoth is null || _dataBoth.Count == 0))
                {
                    hasData = false;
                    break;
                }

                #region offset

                if (sensorVariant == SensorVariant.Combined &&
                    ProtocolStep.Template.Condition.Code == "TRH")
                {
                    // In Combined mode under TRH, the offset moves to the first Both sample at or
                    // above Threshold, if any exists.
                    if (_dataBoth.OrderBy(t => t.Key).ToList().Any(a => a.Value >= Threshold))
                        TimestampOffset = _dataBoth
                                           .OrderBy(t => t.Key)
                                           .FirstOrDefault(t => t.Value >= Threshold)
                                           .Key;
                }

                #endregion
                break;
        }

        if (hasData)
        {
            #region offset

            // Every side ends at the single _actualEnd tracked during the trial.
            _endLeft = _actualEnd;
            _endBoth = _actualEnd;
            _endRight = _actualEnd;

            #endregion

            var isSoftSensor = false;

            switch (sensorVariant)
            {
                case SensorVariant.Single:
                    IUnit fcw = null;
                    // For a live trial with a wireless primary unit, its recorded data is fetched
                    // and merged before the calculation.
                    if (!Offline && ProtocolStep.Template.UnitTypes.Any(tu => tu.IsPrimary && !tu.PartialUnit && tu.PreferredUnit.IsWireless))
                    {
                        var leftTempUnit =
                            ProtocolStep.Template.UnitTypes.FirstOrDefault(tu =>
                                tu.IsPrimary && !tu.PartialUnit && tu.PreferredUnit.IsWireless);

                        var leftSensor = leftTempUnit.PreferredSensor;

                        var leftTempUnits = new List<ITemplateUnit>() {leftTempUnit};

                        var unitDataRange = GetUnitDataRange();

                        // Earlier gap records for this unit are removed before gaps are computed
                        // again over its data range.
                        if (UnitTimeGaps != null)
                        {
                            var records =
                                UnitTimeGaps.Where(t => t.Key == leftTempUnit.PreferredUnit)
                                    .ToList();
                            
                            if (records.Any())
                            {
                                foreach (var unit in records)
                                {
                                    UnitTimeGaps.Remove(unit);
                                }
                            }
                        }

                        FindUnitDataGaps(unitDataRange, [leftTempUnit.PreferredUnit]);

                        var transferContainer = new RoutingDataContainer
                        {
                            SensorVariant = SensorVariant.Undefined,
                            TemplateUnits = [..leftTempUnits]
                        };
                        
                        // Tells the chart side that a wireless transfer has started for this
                        // template unit, then asks the unit to send its data.
                        transferContainer.LogicalCommands.Add(RdCommand.StartWirelessTransfer, true);
                        
                        OnDataAvailable(leftSensor, [transferContainer], null);
                        var wirelessUnit = leftSensor.Unit;
                        wirelessUnit.RequestData(TransmitMode.AutoSend, WirelessMode.Start, wirelessUnit.DefaultTransferRate,
                            wirelessUnit.DefaultRecording);

                        var testData = Data.FirstOrDefault(d => d.TemplateUnit == leftTempUnit);
                        if (testData != null)
                        {
                            // The live curve is non-empty here, so Min is defined. Recorded
                            // samples from its first timestamp onward are merged in.
                            var start = _dataLeft.Min(d => d.Key);
                            foreach (var entry in testData.RawData.Where(d => d.Key >= start))
                            {
                                var ts = entry.Key;
                                var force = (float) entry.Value[1];
                                // TryAdd keeps the live value where a recorded timestamp is
                                // already present.
                                _dataLeft.TryAdd(ts, force);
                            }
                        }

                        fcw = wirelessUnit;
                    }

                    // Gap checks run only for a new live result, never during recalculation.
                    if (CalculateVariables(_dataLeft, TestSide.Left, false) &&
                        TestStatus != TestStatuses.Recalculating)
                    {
                        FindUnitDataGaps([_result.Start, _result.End]);

                        // The wireless unit's own gap entry is removed after the gap search over
                        // the result window.
                        if (fcw != null && UnitTimeGaps.Any(u => u.Key == fcw))
                        {
                            UnitTimeGaps.Remove(UnitTimeGaps
                                .First(u => u.Key == fcw));
                        }
                    }

                    break;
                case SensorVariant.SingleExtended:
                    // Branches on the active side captured before the reset. Each case computes
                    // only the sides it names.
                    switch (activeSide)
                    {
                        case TestSide.Both:

                            isSoftSensor = true;

                            var leftFinished = CalculateVariables(_dataLeft, TestSide.Left, isSoftSensor);
                            var rightFinished = CalculateVariables(_dataRight, TestSide.Right, isSoftSensor);

                            // The Both result is computed only when left and right succeeded, so
                            // the gap search uses the Both window.
                            if (leftFinished && rightFinished &&
                                CalculateVariables(_dataBoth, TestSide.Both, isSoftSensor) &&
                                TestStatus != TestStatuses.Recalculating)
                            {
                                FindUnitDataGaps([_result.Start, _result.End]);
                            }
                            
                            break;
                        
                        case TestSide.Left:
                            
                            if (CalculateVariables(_dataLeft, TestSide.Left, false))
                            {
                                if (TestStatus != TestStatuses.Recalculating)
                                {
                                    FindUnitDataGaps([_result.Start, _result.End]);
                                }
                            }

                            break;
                        case TestSide.Right:
                            
                            if (CalculateVariables(_dataRight, TestSide.Right, false))
                            {
                                if (TestStatus != TestStatuses.Recalculating)
                                {
                                    FindUnitDataGaps([_result.Start, _result.End]);
                                }
                            }

                            break;
                    }

                    break;
                case SensorVariant.Combined:
                    bool leftProceeded = false;
                    bool rightProceeded = false;

                    if (ProtocolStep.Template.CombinedUnitTypes.FirstOrDefault(t => t.IsPrimary) is CombinedTemplateUnit combinedUnit)
                    {
                        var sensor = combinedUnit.PreferredSensor;
                        
                        // With two active sensors the Both offset applies. With one, the offset of
                        // that sensor's side applies and the other sides' data is discarded.
                        if (_activeSensors.Count == 2)
                        {
                            TimestampOffset = _bothOffset;
                            isSoftSensor = true;
                            
                            Logger.Info($"Using offset from both side. Offset is {TimestampOffset}");
                        }
                        else
                        {
                            var activeSensor = _activeSensors.FirstOrDefault();

                            if (activeSensor != null)
                            {
                                Logger.Info($"Active sensor is {activeSensor.Name}");
                                var template = combinedUnit.TemplateUnits.Where(t => t.PreferredSensor != null).FirstOrDefault(t => t.PreferredSensor == activeSensor);

                                if (template != null) 
                                {
                                    Logger.Info($"Active sensor tu name is {template.Name}, side is {template.Side}");
                                    switch (template.Side)
                                    {
                                        case BodySide.Left:
                                            TimestampOffset = _leftOffset;
                                            Logger.Info($"Using offset from left side. Offset is {TimestampOffset}");
                                            // Clearing the unused sides makes their calculations
                                            // return false, so no Both result follows.
                                            _dataBoth.Clear();
                                            _dataRight.Clear();
                                            break;
                                        case BodySide.Right:
                                            TimestampOffset = _rightOffset;
                                            Logger.Info($"Using offset from right side. Offset is {TimestampOffset}");
                                            _dataBoth.Clear();
                                            _dataLeft.Clear();
                                            break;
                                    }
                                }
                            }
                        }
                        
                        ((SoftSensor) sensor)?.ResetDataActiveSensors();
                    }
                    
                    // Left is calculated before right. Each success triggers a gap search over
                    // that result's window.
                    leftProceeded = CalculateVariables(_dataLeft, TestSide.Left, isSoftSensor);
                    if (leftProceeded && TestStatus != TestStatuses.Recalculating)
                    {
                        FindUnitDataGaps([_result.Start, _result.End]);
                    }

                    rightProceeded = CalculateVariables(_dataRight, TestSide.Right, isSoftSensor);
                    if (rightProceeded && TestStatus != TestStatuses.Recalculating)
                    {
                        FindUnitDataGaps([_result.Start, _result.End]);
                    }

                    // A Both result requires both single-side results.
                    if (leftProceeded && rightProceeded)
                        CalculateVariables(_dataBoth, TestSide.Both, isSoftSensor);

                    break;
            }
        }

        Logger.Info("Resetting iso test parameters");

        // The per-trial curves are always cleared, whether or not a result was produced.
        _dataBoth.Clear();
        _dataLeft.Clear();
        _dataRight.Clear();

        _canDrawLine = false;

        _activeSensors = [];

        // Outside recalculation the test goes on hold, and that status is remembered as the
        // previous one.
        if (TestStatus != TestStatuses.Recalculating)
        {
            ChangeTestStatus(TestStatuses.OnHold);
            this._previouseStatus = TestStatus;
        }
    }

    /// <summary>
    /// Clears the chart buffers and once-per-trial flags. The data curves, _maxForce and TestNumber
    /// are left to Start, Stop and Clear.
    /// </summary>
    private void ResetControlParameters()
    {
        _bothDataBuffer.Clear();
        _rightDataBuffer.Clear();
        _leftDataBuffer.Clear();

        _startTestLeft = false;
        _startTestRight = false;
        _startTestBoth = false;
        _displayStartTestLeft = false;
        _displayStartTestRight = false;
        _displayStartTestBoth = false;
        _timeoffsetRegistered = false;
        _testNumberUpdated = false;
        _displayTimeoffsetRegistered = false;
        _leftOffsetRegistered = false;
        _bothOffsetRegistered = false;
        _rightOffsetRegistered = false;
        _actualEndRegistered = false;
        _terminateAtRegistered = false;
        // All means no side has been fixed during the trial.
        _activeSide = TestSide.All;
    }

    #endregion

    public override bool SaveAll(bool overrideDal = false)
    {
        var main = true;
        var pass = true;
        var fail = "";

        // The test is marked Finished and stopped before anything is saved.
        ChangeTestStatus(TestStatuses.Finished);
        base.Stop();

        // An emergency save resets TestId to 0 before saving through NHibernateHelper; that path
        // never marks the save as failed.
        if (overrideDal)
        {
            TestId = 0;
            NHibernateHelper.EmergencySave(this);
        }
        else if (!IoC.Get<IAppDataManager>().Persist(this))
        {
            pass = false;
            fail = "Isometric test failed to save.";
        }

        // SaveTestContent returns null on success, otherwise the first failure message.
        if (pass)
        {
            fail = SaveTestContent(overrideDal);
            pass = fail == null;
        }

        if (!pass)
        {
            Logger.Warn("Test save doesn't succeed. " + fail);
            main = false;
        }

        return main;
    }

    private string SaveTestContent(bool overrideDal)
    {
        // Results sharing a test number belong to one trial and are trimmed with one window.
        var grouped = Results.Cast<IsometricStrengthTestResult>().GroupBy(t => t.TestNumber);

        var stamps = new List<int>();

        Dictionary<ITestData, List<int>> tsEntriesToRemove = new();

        foreach (var result in grouped)
        {
            // For a multi-side trial the Both result's window, widened by 500 timestamps before
            // its start, applies to every unit that has raw data.
            if (result.Count() > 1)
            {
                var bothResult = result.FirstOrDefault(t => t.Side == TestSide.Both);
                
                if (bothResult != null)
                {
                    var startTimestamp = bothResult.Start - 500;
                    var endTimestamp = bothResult.End;

                    try
                    {
                        foreach (var d in Data)
                        {
                            var unitName = d.TemplateUnit.Name;
                            var dataPoints = d.RawData.Count();
                            IoC.Get<ILogger>().Info($"Saving test data for unit: {unitName}");
                            IoC.Get<ILogger>().Info($"Data points for unit {unitName}: {dataPoints}");
                        }
                        
                        var dataToExamine = Data.Where(a => a.RawData.Any()).ToList();
                        
                        foreach (var unitData in dataToExamine)
                        {
                            if (unitData == null)
                                continue;

                            if (!tsEntriesToRemove.ContainsKey(unitData))
                                tsEntriesToRemove.Add(unitData, [
                                    startTimestamp,
                                    endTimestamp
                                ]);
                            else
                            {
                                tsEntriesToRemove[unitData].Add(startTimestamp);
                                tsEntriesToRemove[unitData].Add(endTimestamp);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.Warn(e.Message ?? "");
                    }
                }
            }
            else
            {
                var resultItem = result.First();
                var startTimestamp = resultItem.Start - 500;
                var endTimestamp = resultItem.End;

                // A single result's start may be replaced by a timestamp from GetSyncRelatedTs
                // when that call says to proceed.
                var (shouldProceed, resultTs) = GetSyncRelatedTs(resultItem.Start);

                if (shouldProceed)
                    startTimestamp = resultTs;
                
                // For a combined primary unit, the trimmed streams are the primary partial units,
                // the primary combined stream and all non-primary full units.
                if (ProtocolStep.Template.CombinedUnitTypes.Any(t => t.IsPrimary))
                {
                    var unitStreams = Data.Where(d => d.TemplateUnit is {PartialUnit: true, IsPrimary: true})
                        .ToList();
                    var multiTestData = Data.FirstOrDefault(d => d is MultiTestData && ((MultiTestData) d).CombinedTemplateUnit.IsPrimary);

                    if (multiTestData != null)
                    {
                        unitStreams.Add(multiTestData);
                    }

                    var others = Data.Where(d => d.TemplateUnit is {PartialUnit: false, IsPrimary: false}).ToList();
                    unitStreams.AddRange(others);

                    foreach (var unitData in unitStreams)
                    {
                        if (unitData == null)
                            continue;

                        if (!tsEntriesToRemove.ContainsKey(unitData))
                            tsEntriesToRemove.Add(unitData, [
                                startTimestamp,
                                endTimestamp
                            ]);
                        else
                        {
                            tsEntriesToRemove[unitData].Add(startTimestamp);
                            tsEntriesToRemove[unitData].Add(endTimestamp);
                        }
                    }
                }
                else
                {
                    // Otherwise every stream with a template unit is trimmed to the window.
                    var dataToExamine = Data.Where(d => d.TemplateUnit != null).ToList();
                    
                    foreach (var d in dataToExamine)
                    {
                        var unitName = d.TemplateUnit.Name;
                        var dataPoints = d.RawData.Count();
                        IoC.Get<ILogger>().Info($"Saving test data for unit: {unitName}");
                        IoC.Get<ILogger>().Info($"Data points for unit {unitName}: {dataPoints}");
                    }
                    
                    foreach (var unitData in dataToExamine)
                    {
                        if (unitData == null)
                            continue;

                        if (!tsEntriesToRemove.ContainsKey(unitData))
                            tsEntriesToRemove.Add(unitData, [
                                startTimestamp,
                                endTimestamp
                            ]);
                        else
                        {
                            tsEntriesToRemove[unitData].Add(startTimestamp);
                            tsEntriesToRemove[unitData].Add(endTimestamp);
                        }
                    }
                }
            }
        }

        if (tsEntriesToRemove.Any())
        {
            foreach (var testData in tsEntriesToRemove)
            {
                // Every unit's windows are stored as start/end pairs, so stamps always has an even
                // count.
                var allEntries = testData.Key.RawData.Select(t => t.Key).ToList();
                
                stamps = testData.Value;

                var entriesToDiscard = new List<int>();

                for (var i = 0; i < stamps.Count; i += 2)
                {
                    var start = stamps[i];
                    var end = stamps[i + 1];
                    
                    // Despite its name, entriesToDiscard collects the keys inside any window, and
                    // those are the ones kept.
                    entriesToDiscard.AddRange(allEntries.Where(key =>
                        key >= start && key <= end));
                }
                
                // For example, with windows 1500–4000 and 9500–12000, key 2000 stays and key 5000
                // is removed from RawData.
                var keysToRemove = allEntries.Except(entriesToDiscard).ToList();
                foreach (var key in keysToRemove)
                {
                    testData.Key.RawData.Remove(key);
                }

                // Each trimmed unit is saved right away. A normal save stops at the first failure.
                if (overrideDal)
                    testData.Key.SaveAll(overrideDal);
                else if (!testData.Key.SaveAll())
                    return "Isometric test data failed to save.";
            }
        }

        // Results are saved after the data, then the template is flagged as having tests and saved
        // last.
        foreach (var tr in Results)
        {
            if (overrideDal)
                NHibernateHelper.EmergencySave(tr);
            else if (!IoC.Get<IAppDataManager>().Persist(tr))
                return "Isometric test result failed to save.";
        }

        ProtocolStep.Template.HasTests = true;

        if (overrideDal)
            NHibernateHelper.EmergencySave(ProtocolStep.Template);
        else if (!IoC.Get<IAppDataManager>().Persist(ProtocolStep.Template))
            return "Isometric test template failed to save.";

        return null;
    }

    public override void Recalculate(object result = null)
    {
        // Read dynamically, so Side, Start and End are resolved on whatever result object is
        // passed.
        dynamic recalcResult = result;

        if (recalcResult == null)
            return;

        // Tests with a primary combined unit are not recalculated.
        if (Data.Any(a => a.CommonTempUnit is CombinedTemplateUnit && a.CommonTempUnit.IsPrimary))
            return;

        if (!InitRecalculation(recalcResult))
            return;

        // ProcessForceSensor reads this side during recalculation.
        TestSide = recalcResult.Side;

        foreach (var data in Data.Where(t => t.TemplateUnit.IsPrimary))
        {
            var templateUnit = (TemplateUnit) data.TemplateUnit;
            if (templateUnit.PreferredSensor == null)
            {
                // A primary unit without a sensor gets one built from its unit type's
                // parameterless constructor. The first sensor of that instance is used.
                var unitType = Type.GetType(templateUnit.UnitType.FullName);
                if (unitType != null)
                {
                    var constructor = unitType.GetConstructor(Type.EmptyTypes);
                    if (constructor != null)
                    {
                        // If the instance is not a Unit, the whole recalculation stops before
                        // anything is replayed.
                        if (constructor.Invoke([]) is not Unit fcw)
                        {
                            return;
                        }

                        ISensor sensor = fcw.Sensors[0];

                        // Kept as the template unit's offline sensor: the built unit is never
                        // saved, so it must not become the stored PreferredUnit.
                        templateUnit.AssignOfflineSensor(sensor);
                    }
                }
            }

            var rawData = data.RawData;
            
            // An empty stream stops the recalculation without finalizing it.
            if (rawData.Count == 0) return;
            
            int start = recalcResult.Start;
            int end = recalcResult.End;

            // Only raw samples inside the result's window are replayed, sorted by timestamp, as
            // value arrays.
            var convertedData = rawData
                                .Where(t => t.Key >= start && t.Key <= end)
                                .ToDictionary(t => t.Key, t => t.Value)
                                .OrderBy(t => t.Key)
                                .Select(measurement => measurement.Value).ToList();

            OfflineDataReceivedEventArgs e = new()
            {
                Data = convertedData,
                DataSampleRate = data.SampleRate,
                Sensor = templateUnit.PreferredSensor,
                ShouldPlot = true,
                ShouldSave = false,
                ShouldRecalculate = true
            };

            // Combined streams pass their combined template unit along. Plain streams pass null.
            if (data is MultiTestData tt)
            {
                var tempUnitType = (TemplateUnit)tt.TemplateUnit;

                ProcessOfflineData(e, this, tempUnitType, (CombinedTemplateUnit) tt.CombinedTemplateUnit);
            }
            else
                ProcessOfflineData(e, this, templateUnit, null);
        }

        // Applies the first recalculated result to the passed one and persists both.
        FinalizeRecalculation(recalcResult);
    }

    public override void Delete()
    {
        var converter = new LittleEndianGuidConverter();
        // The integer TestId is converted to the Guid form stored in the result table.
        var testId = (Guid)converter.Convert(TestId, null, null, null);

        using (var session = NHibernateHelper.GetSession())
        {
            using (var tx = session.BeginTransaction())
            {
                // Results are deleted by SQL in their own transaction before the base deletes the
                // test.
                var command = "DELETE FROM IsometricStrengthTestResult WHERE TEST=CHAR_TO_UUID(:testId)";

                session.CreateSQLQuery(command)
                    .SetParameter("testId", testId.ToString())
                    .ExecuteUpdate();
                tx.Commit();
            }

            session.Close();
        }

        base.Delete();
    }


    public override int FilterResultsBySide(TestSide filterSide, bool clear = false)
    {
        // Clearing drops the cache, so the next Results access reloads every stored result.
        if (clear)
        {
            _results = null;
            AppliedFilters.Remove(FilterTypes.Side);

            return 0;
        }

        // Filters the current collection, so a second filter narrows an already filtered set.
        var filteredResults = Results.Where(t => t.Side == filterSide).ToList();

        _results = new ObservableCollection<ITestResult>(filteredResults);
        AppliedFilters.Add(FilterTypes.Side);
        // Returns how many results passed the filter.
        return Results.Count;
    }

    public override void Attach(ISensor sensor)
    {
        if (sensor == null) return;

        // The handler is removed before it is added, so repeated Attach calls leave one
        // subscription. During data transfer the calculated-data event is not used.
        if (TestStatus != TestStatuses.DataTransfer)
        {
            sensor.CalcDataReceived -= DataReceived;
            sensor.CalcDataReceived += DataReceived;
        }

        base.Attach(sensor);
    }

    public override void Detach(ISensor sensor)
    {
        // Detach mirrors Attach and leaves the event alone during data transfer.
        if (TestStatus != TestStatuses.DataTransfer)
        {
            sensor.CalcDataReceived -= DataReceived;
        }

        base.Detach(sensor);
    }

    /// <summary>
    /// Re-enumerate ITestResults - primarily used when 
    /// a result has been deleted.
    /// </summary>
    public void ReEnumerateResults()
    {
        if (Results == null || !Results.Any())
        {
            // With no results the counter and Guids start from zero again.
            TestNumber = (0, Guid.Empty, Guid.Empty, Guid.Empty);
            return;
        }

        var testNumberCounter = 1;

        // Groups are renumbered in order of first appearance. For example, numbers 1, 3, 3, 7
        // become 1, 2, 2, 3, and the counter ends at 3.
        foreach (var group in Results.Cast<IsometricStrengthTestResult>()
                     .GroupBy(r => r.TestNumber))
        {
            foreach (var result in group)
            {
                result.TestNumber = testNumberCounter;
            }

            testNumberCounter++;
        }

        TestNumber = (testNumberCounter - 1, Guid.Empty, Guid.Empty, Guid.Empty);
    }

    public override void Destroy()
    {
        // Chart buffers are released before the base tears the test down.
        _bothDataBuffer.Clear();
        _leftDataBuffer.Clear();
        _rightDataBuffer.Clear();

        base.Destroy();
    }

    public override void UpdateUnitDataGaps()
    {
        // Without results no gap can matter, so every recorded gap is dropped.
        if (!Results.Any())
        {
            UnitTimeGaps?.Clear();
            return;
        }

        var ranges = new List<(int Start, int End)>();
        foreach (var r in Results)
        {
            ranges.Add(new(r.Start, r.End));
        }

        var itemsToRemove = new List<KeyValuePair<IUnit, int[]>>();
        
        foreach (var gap in UnitTimeGaps)
        {
            // A gap is kept only when it lies entirely inside some result. For example, with a
            // result 1000–5000, a gap 1200–1300 stays and a gap 4900–5100 goes.
            if (!ranges.Any(k => gap.Value[0] >= k.Start && gap.Value[1] <= k.End))
                itemsToRemove.Add(gap);
        }

        // Removal happens after the scan, so UnitTimeGaps is not changed while it is being
        // enumerated.
        foreach (var item in itemsToRemove)
        {
            UnitTimeGaps.Remove(item);
        }

    }
}
