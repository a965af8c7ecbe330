/*
 * Configures a sprint or agility test from its template and routes incoming sensor readings.
 * InitializeTest must run first. It takes the condition code from the primary template unit, then
 * branches into one of three setups: Lfv/Ada/Rus/Cod, Res/Ovr, or every other code (Lps, Sst, Shs,
 * A180). Each setup fills distances, buffers, photocells and timers. ProcessTriggerData hands each
 * trigger event to the strategy registered for its condition. ProcessImuData files IMU samples by
 * timestamp into per-leg buffers. UpdateStartTimeMark records the start timestamp when a trigger
 * matches the configured start mode.
 */
using System.Globalization;
using System.Linq;
using Caliburn.Micro;
using CircularStack;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Events.EventArgs;
using Privivia.ObdeRex.Domain.Entities.Sensors;
using Privivia.ObdeRex.Domain.Entities.Template;
using Privivia.ObdeRex.Domain.Entities.Tests.TriggerProcess;
using Privivia.ObdeRex.Domain.Entities.Tests.TriggerProcess.Interfaces;
using Privivia.ObdeRex.Domain.Entities.Tests.TriggerProcess.Strategies;
using Privivia.ObdeRex.Domain.Entities.Units;
using Privivia.ObdeRex.Domain.Interfaces.Sensors;
using Privivia.ObdeRex.Domain.Interfaces.Template;
using Privivia.ObdeRex.Domain.Interfaces.Units;
using MoreLinq;
using Timer = System.Timers.Timer;
using TriggerSensor = Privivia.ObdeRex.Domain.Entities.Sensors.TriggerSensor;

namespace Privivia.ObdeRex.Domain.Entities.Tests;

/// <summary>
///     ADA and LPS test
/// </summary>
public partial class SpeedTest : TestBase
{
    #region Initialization

    /// <summary>
    /// Everything below branches on _conditionId, so it is resolved first. The registry and buffers
    /// created here are what the processing methods rely on later.
    /// </summary>
    private void InitializeTest()
    {
        // One strategy per test family. Each receives this test so it can read and change the
        // shared fields. Resolve picks among them in ProcessTriggerData.
        _strategyRegistry = new TriggerStrategyRegistry(
        [
            new StraightSprintStrategy(this),
            new LapsStrategy(this),
            new ShuttleSprintStrategy(this),
            new A180Strategy(this)
        ]);

        #region Condition Based Properties

        // If UnitTypes is null or no primary unit carries a condition, primaryUnit is null and
        // _conditionId keeps its previous value.
        ITemplateUnit? primaryUnit = _template.UnitTypes?.FirstOrDefault(tu => tu.IsPrimary && tu.TestCondition != TestConditionCode.None);
        if (primaryUnit != null)
        {
            _conditionId = primaryUnit.TestCondition;
        }

        // A missing or unparsable value counts as false. This flag later decides whether
        // ProcessImuData ignores body side.
        if (!bool.TryParse(_template.GetProperty("ContactGridInUse"), out bool cgInUsePln))
        {
            _cgInUse = false;
        }
        else
        {
            _cgInUse = cgInUsePln;
        }

        // The start threshold is set up for every condition except Sst and Lps.
        if (_conditionId is not (TestConditionCode.Sst or TestConditionCode.Lps))
        {
            if (!Offline)
            {
                if (float.TryParse(_template.GetProperty("StartThreshold"), CultureInfo.InvariantCulture, out float tStartThreshold))
                {
                    // When online, the value is written back in invariant culture, so an offline
                    // run can read it with the invariant parse below. Example: template 0.05 is
                    // stored as "0.05" and yields 0.05f.
                    SetProperty("StartThreshold", (tStartThreshold).ToString(CultureInfo.InvariantCulture));
                    _startThreshold = tStartThreshold;
                }
                else
                {
                    // The 0.01 fallback is stored as well, so offline runs get the same threshold.
                    SetProperty("StartThreshold", "0.01");
                    _startThreshold = 0.01f;
                }
            }
            else
            {
                if (float.TryParse(GetProperty("StartThreshold"), CultureInfo.InvariantCulture, out float tStartThreshold))
                {
                    _startThreshold = tStartThreshold;
                }
                else
                {
                    _startThreshold = 0.01f;
                }
            }
        }

        #endregion

        #region ADA, RUS, LFV Configuration

        // Reset for every condition, so an earlier run's start mark cannot leak into this one.
        // UpdateStartTimeMark refuses to change it unless the flag is true.
        StartTimeMark = 0;
        _canUpdateStartTimeMark = true;

        if (_conditionId is TestConditionCode.Lfv or TestConditionCode.Ada or TestConditionCode.Rus or TestConditionCode.Cod)
        {
            // The integer is cast to StartModes without a range check. If parsing fails,
            // _startMode keeps its previous value.
            if (int.TryParse(_template.GetProperty("StartMode"), out int intStartMode))
            {
                _startMode = (StartModes)intStartMode;
            }

            if (TestStatus == TestStatuses.Recalculating)
            {
                // TryParse sets _totalDistance to 0 when the property is missing or unparsable.
                // Only a decimal point is allowed, so "12.5" parses but "1,000" does not.
                float.TryParse(_template.GetProperty("TotalDistance"), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out _totalDistance);
            }
            else
            {
                float.TryParse(_template.GetProperty("TotalDistance"), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out _totalDistance);
            }

            // SingleCycle is only overwritten when it parses, so an absent property leaves the
            // earlier setting.
            if (bool.TryParse(_template.GetProperty("SingleCycle"), out bool isSingleCycle))
            {
                _singleCodCycle = isSingleCycle;
            }

            // Distance tracking restarts from zero for each initialization.
            _registeredDistance = 0;
            _prevDist = 0;

            if (_conditionId == TestConditionCode.Lfv)
            {
                // The extra distance is 10% of the total, capped at 2. Example: total 15 gives
                // 1.5; total 30 gives 3, which is capped to 2.
                _extraDistance = _totalDistance * 0.1f > 2 ? 2 : _totalDistance * 0.1f;
            }

            if (_conditionId == TestConditionCode.Ada)
            {
                // _laserIsPrimary is true only if a primary unit has UnitTypeMseId 12.
                _laserIsPrimary = _template.UnitTypes.Any(a => a is { IsPrimary: true, UnitTypeMseId: 12 });
            }

            if (_conditionId == TestConditionCode.Cod)
            {
                // Cod starts with every direction, buffer and flag reset, so a new run begins from
                // a stopped state with no collected data.
                _sensorReady = false;
                _laserIsPrimary = _template.UnitTypes.Any(a => a is { IsPrimary: true, UnitTypeMseId: 12 });
                _previousPosition = 0;
                PrevTimestamp = 0;
                _laserSprintDist = 0;
                _codOutwardsData = new List<object[]>();
                _codTowardsData = new List<object[]>();
                _codStopData = new List<object[]>();
                _codCalculationData = new List<object[]>();
                // The stack holds at most 150 entries, so only the most recent pre-start samples
                // are kept.
                _codPreStartBuffer = new CircularStack<object[]>(150); //we keep 150 measurements (1.5s) before start
                _codTriggerDataList = new List<(int, byte)>();
                _codDirection = DynaDirection.Stop;
                _codDirectionToSkip = DynaDirection.Stop;
                _testStarted = false;
                _canProcessData = true;
                _canRegisterCodTrigger = false;
                _readyToTcCalc = false;
                _operatingDirection = default;
                if (_laserIsPrimary)
                {
                    // When the timer elapses, the sensor is marked not ready again. The handler is
                    // added each time this branch runs.
                    _standStillTimer.Elapsed += delegate { _sensorReady = false; };
                }
            }

            // New buffer instances are created so samples from an earlier run are not carried
            // over.
            _motionDataBuffer = new List<KeyValuePair<int, object[]>>();
            _contactGridDataBuffer = new List<KeyValuePair<int, object[]>>();
            _contactGridTempBuffer = new List<KeyValuePair<int, object[]>>();
            _leftLegDataBuffer = new Dictionary<int, object[]>();
            _rightLegDataBuffer = new Dictionary<int, object[]>();

            _singleCodState = SingleCodState.None;
        }

        #endregion

        #region Res, Ovr Configuration

        else if (_conditionId is TestConditionCode.Res or TestConditionCode.Ovr)
        {
            if (int.TryParse(_template.GetProperty("StartMode"), out int intStartMode))
            {
                _startMode = (StartModes)intStartMode;
            }

            // Res/Ovr configuration waits for a trigger and starts from the Idle status.
            WirelessWaitType = WirelessWaitTypes.Trigger;
            // The total distance comes from the "Distance" entry of the last dyna marker, after an
            // int cast. Last throws if there are no markers, and First throws if that marker has
            // no Distance key.
            _totalDistance = (int)_template.GetDynaMarkers().Last().Value.First(t => t.Key == "Distance").Value;
            ChangeTestStatus(TestStatuses.Idle);

            // A missing, unparsable or zero minimum distance falls back to 15.
            float.TryParse(_template.GetProperty("DynaMinDistance"), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out _sprintMinDistance);
            if (_sprintMinDistance == 0)
            {
                _sprintMinDistance = 15;
            }

            // _distanceInM is true only for the Meters system; every other system is treated as
            // not meters.
            _distanceInM = _template.SoM == SystemOfMeasurement.Meters;

            if (_conditionId is TestConditionCode.Ovr or TestConditionCode.Res)
            {
                _motionDataBuffer = new List<KeyValuePair<int, object[]>>();
                _contactGridDataBuffer = new List<KeyValuePair<int, object[]>>();
                _contactGridTempBuffer = new List<KeyValuePair<int, object[]>>();
                _leftLegDataBuffer = new Dictionary<int, object[]>();
                _rightLegDataBuffer = new Dictionary<int, object[]>();
            }
        }

        #endregion

        #region LPS, SST Configuration

        else
        {
            // All remaining conditions land here, including Lps, Sst, Shs and A180.
            if (int.TryParse(_template.GetProperty("StartMode"), out int intStartMode))
            {
                _startMode = (StartModes)intStartMode;
            }

            // Each TryParse below leaves 0 or false when its property is missing or malformed.
            float.TryParse(_template.GetProperty("TotalDistance"), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out _totalDistance);
            int.TryParse(_template.GetProperty("Laps"), out _totalLaps);
            float.TryParse(_template.GetProperty("LapLength"), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out _lapLength);
            float.TryParse(_template.GetProperty("ShuttleLapLength"), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out _shuttleLapLength);
            int.TryParse(_template.GetProperty("ShuttleRuns"), out _shuttleRuns);
            int.TryParse(_template.GetProperty("RestTime"), out _restTime);
            float.TryParse(_template.GetProperty("NestedPathLength"), out _nestedPathLength);
            int.TryParse(_template.GetProperty("NumberOfNestedPaths"), out _numberOfNestedPaths);
            bool.TryParse(_template.GetProperty("Infinite"), out _infiniteNestedPaths);
            _currentNestedPath = 0;

            // A rest time of 0 becomes 1, so there is always at least a one-unit rest.
            _restTime = _restTime == 0 ? 1 : _restTime;
            int.TryParse(_template.GetProperty("Gates"), out _gates);
            // With no Gates property, the gate count is the number of primary units with
            // UnitTypeMseId 13. Example: three such units give three gates.
            if (_gates == 0)
            {
                if (_template.UnitTypes.Any(t => t is { UnitTypeMseId: 13, IsPrimary: true }))
                {
                    _gates = _template.UnitTypes.Count(t => t is { UnitTypeMseId: 13, IsPrimary: true });
                }
            }

            // Thanks to short-circuiting, the legacy path runs only when the property parses and
            // is true. It reads the last index directly and builds no photocell collection.
            if (bool.TryParse(_template.GetProperty("LegacyPhotocells"), out _legacyPhotocells) && _legacyPhotocells)
            {
                int.TryParse(_template.GetProperty("LastIndex"), out _lastCellIndex);
                InitSprint();
            }
            else
            {
                List<ITemplateUnit> sCells = _template.UnitTypes.Where(x => x.IsPrimary && x.UnitTypeMseId == 13).ToList();
                // The last cell is the primary type-13 unit with the largest CellDistance.
                // Example: distances 0, 10 and 20 select the 20 unit. float.Parse throws on a
                // missing distance, and ToDictionary throws on duplicate distances. With no cells,
                // LastOrDefault yields a default pair whose Value is null.
                ITemplateUnit? lCell = sCells.ToDictionary(k => float.Parse(k.GetProperty("CellDistance")), k => k).OrderBy(t => t.Key).LastOrDefault().Value;
                if (lCell != null)
                {
                    int.TryParse(lCell.GetProperty("Index"), out _lastCellIndex);
                }

                if (_conditionId is TestConditionCode.Lps)
                {
                    // Example: a 30 m lap gives 3000 ms. A 5 m lap gives 500, raised to 1000. An
                    // 80 m lap gives 8000, lowered to 5000.
                    float timerInterval = _lapLength / 10f * 1000; //Calculated suspect timer interval (10m/s)
                    _fiveSecTimer.Interval = timerInterval < 1000 ? 1000 : timerInterval > 5000 ? 5000 : timerInterval; //(between 1-5s)
                }
                else if (_conditionId is TestConditionCode.Shs)
                {
                    // For Shs, cells are ordered by Index and the first becomes the start cell.
                    // The last becomes the stop cell only when there are exactly two gates.
                    _photocellCollection = new List<PhotocellObj>();
                    foreach (ITemplateUnit sc in sCells)
                    {
                        PhotocellObj cell = new PhotocellObj { TempUnit = sc as TemplateUnit };
                        int iCell = 0;
                        // A missing or unparsable Index becomes 0, which sorts that cell first.
                        int.TryParse(sc.GetProperty("Index"), out iCell);
                        cell.Index = iCell;
                        _photocellCollection.Add(cell);
                    }

                    _photocellCollection = new List<PhotocellObj>(_photocellCollection.OrderBy(t => t.Index));
                    PhotocellObj? firstCell = _photocellCollection.FirstOrDefault();
                    if (firstCell != null)
                    {
                        firstCell.CellState = CellStates.Start;
                    }

                    if (_gates == 2)
                    {
                        PhotocellObj? lastCell = _photocellCollection.LastOrDefault();
                        if (lastCell != null)
                        {
                            lastCell.CellState = CellStates.Stop;
                        }
                    }
                }
                else if (_conditionId is TestConditionCode.A180)
                {
                    // A180 always marks both ends. With a single cell, first and last are the same
                    // object, so Stop overwrites Start.
                    _photocellCollection = new List<PhotocellObj>();
                    foreach (ITemplateUnit sc in sCells)
                    {
                        PhotocellObj cell = new PhotocellObj { TempUnit = sc as TemplateUnit };
                        int iCell = 0;
                        int.TryParse(sc.GetProperty("Index"), out iCell);
                        cell.Index = iCell;
                        _photocellCollection.Add(cell);
                    }

                    _photocellCollection = new List<PhotocellObj>(_photocellCollection.OrderBy(t => t.Index));
                    PhotocellObj? firstCell = _photocellCollection.FirstOrDefault();
                    if (firstCell != null)
                    {
                        firstCell.CellState = CellStates.Start;
                    }

                    PhotocellObj? lastCell = _photocellCollection.LastOrDefault();
                    if (lastCell != null)
                    {
                        lastCell.CellState = CellStates.Stop;
                    }
                }

                InitSprint();
            }

            // Cell and lap counters start at 1 and total time at 0 for a fresh run.
            _nextCellIndex = 1;
            _legacyCellIndex = 1;
            _currentLap = 1;
            _totalTime = 0;
            _testStarted = false;
            if (_setInitialStatus)
            {
                // With contact grid release, readiness depends on a primary unit whose preferred
                // unit is an IrMatUnit. If there is none, the test shows "Not ready".
                if (_startMode == StartModes.ContactGridRelease)
                {
                    ITemplateUnit? triggerUnit = _template.UnitTypes.FirstOrDefault(d => d != null && d.IsPrimary && d.PreferredUnit is IrMatUnit);
                    if (triggerUnit != null)
                    {
                        // A device status below 128 shows "Ready"; 128 or more shows "Go to
                        // start".
                        if (triggerUnit.PreferredUnit.DevStatus is < 128)
                        {
                            ChangeCustomStatus("Ready", null, TestViewLedColors.Blue);
                        }
                        else
                        {
                            ChangeCustomStatus("Go to start", null, TestViewLedColors.Blue);
                        }
                    }
                    else
                    {
                        ChangeCustomStatus("Not ready", null, TestViewLedColors.Red);
                    }
                }
                else
                {
                    ChangeCustomStatus("Ready", null, TestViewLedColors.Blue);
                }
            }


            // During recalculation, the timer handlers and the synthetic initial event below are
            // skipped.
            if (TestStatus != TestStatuses.Recalculating)
            {
                SaveAutoEnable = false;
                _canReset = true;

                // Each time the timer elapses, and only while _canReset is true, a synthetic
                // photocell reading is fed through the normal data path.
                _fiveSecTimer.Elapsed += (s, e) =>
                {
                    if (_canReset)
                    {
                        OnDataAvailable(new TriggerSensor(new PhotocellUnit(), 0), new object[] { 2, 1 }, null);
                    }
                };
                // A synthetic photocell reading is sent through OnDataAvailable right away, just
                // like real sensor data.
                OnDataAvailable(new TriggerSensor(new PhotocellUnit(), 0), new object[] { 3, 0 }, null);

                // The status falls back to Idle only if it is still InMotion when the timer fires.
                // Any other status is left as it is.
                _inMotionTimer.Elapsed += delegate
                {
                    if (TestStatus == TestStatuses.InMotion)
                    {
                        ChangeTestStatus(TestStatuses.Idle);
                    }
                };
            }
        }

        #endregion
    }

    #endregion

    #region Process Trigger

    /// <summary>
    /// Wraps the event and unit in a context and delegates to a strategy. The Boolean result is the
    /// strategy's own result.
    /// </summary>
    private async Task<bool> ProcessTriggerData(DataReceivedEventArgs e, TemplateUnit t)
    {
        TriggerProcessingContext context = new TriggerProcessingContext
        {
            EventArgs = e,
            TemplateUnit = t
        };

        // A unit's own condition overrides the test's, and None falls back to the test condition.
        // Example: an A180 unit inside an Lps test resolves by A180.
        TestConditionCode conditionId = t.TestCondition == TestConditionCode.None ? _conditionId : t.TestCondition;
        ITestConditionStrategy strategy = _strategyRegistry.Resolve(conditionId);
        return await strategy.ProcessAsync(context);
    }

    #endregion

    #region Process IMU

    /// <summary>
    /// The timestamp in Data[0] is the key, so only the first sample per timestamp is kept and
    /// later duplicates are dropped. The method always returns true.
    /// </summary>
    private bool ProcessImuData(DataReceivedEventArgs e, TemplateUnit u)
    {
        int key = (int)e.Data[0];
        // With the contact grid in use, every sample goes to the left buffer regardless of the
        // unit's side.
        if (_cgInUse)
        {
            if (!_leftLegDataBuffer.ContainsKey(key))
            {
                _leftLegDataBuffer.Add(key, e.Data);
            }
        }
        else
        {
            // Units whose side is neither Left nor Right are not buffered.
            switch (u.Side)
            {
                case BodySide.Left:
                {
                    if (!_leftLegDataBuffer.ContainsKey(key))
                    {
                        _leftLegDataBuffer.Add(key, e.Data);
                    }

                    break;
                }
                case BodySide.Right:
                {
                    if (!_rightLegDataBuffer.ContainsKey(key))
                    {
                        _rightLegDataBuffer.Add(key, e.Data);
                    }

                    break;
                }
            }
        }

        return true;
    }

    #endregion

    #region Update Start Time Mark 

    /// <summary>
    /// Returns false without changes if updates are disabled, the unit type is not 7 or 13, or the
    /// start mode is None.
    /// </summary>
    private bool UpdateStartTimeMark(DataReceivedEventArgs e, TemplateUnit u)
    {
        if (!_canUpdateStartTimeMark)
        {
            return false;
        }
        if (u.UnitTypeMseId is not (7 or 13))
        {
            return false;
        }

        if (_startMode == StartModes.Undefined)
        {
            return false;
        }

        object[] arr = e.Data;
        int timestamp = (int)arr[0];
        byte trigger = (byte)arr[1];
        // Pattern or binds tighter than &&, so hit modes need trigger 1 and release modes need
        // trigger 0. Example: FirstCellHit with trigger 1 at timestamp 5400 sets StartTimeMark to
        // 5400.
        if (_startMode is StartModes.FirstCellHit or StartModes.ContactGridHit && trigger == 1)
        {
            StartTimeMark = timestamp;
            _canProcessData = true;
        }
        else if (_startMode is StartModes.FirstCellRelease or StartModes.ContactGridRelease && trigger == 0)
        {
            StartTimeMark = timestamp;
            _canProcessData = true;
        }

        // The log and the true result also happen when no branch matched. Example: a release mode
        // with trigger 1 logs the unchanged mark.
        IoC.Get<Castle.Core.Logging.ILogger>().Info($"Start Time Mark updated with timestamp {StartTimeMark}");

        return true;
    }

    #endregion
}
