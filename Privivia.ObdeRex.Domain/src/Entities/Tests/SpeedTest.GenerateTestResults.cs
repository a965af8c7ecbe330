/*
 * Computes the results of a speed test by branching on `_conditionId` to the matching calculator:
 * `LaserCalc` for `Lfv` and `Rus`, `AccelerationDecelerationCalc` for `Ada`, and `DynaSpeedCalc`
 * for `Res` and `Ovr`. A finished calculator is stored in `CalculatedDataObject`, and later calls
 * reuse it, reading its `CalcError` instead of computing again. When a calculation succeeds, its
 * start timestamp becomes `TimestampOffset`, and every result time is shifted to be relative to
 * that offset. Each branch builds one basic `SpeedTestResult` and, where the calculation
 * succeeded, adds the filtered split results from `AnalyzeSprintData`. Live runs add to `Results`
 * and raise `OnResultDataAvailable`; offline runs add to `_recalculatedResults` and copy `Taken` from an
 * existing result. `_motionDataBuffer`, `_start`, `_end` and `_result` are fields, so they carry
 * values from one call to the next.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using AutoMapper;
using Caliburn.Micro;
using Castle.Core.Logging;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Common.Extensions;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Sensors;
using Privivia.ObdeRex.Domain.Entities.Shared;
using Privivia.ObdeRex.Domain.Entities.Template;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Interfaces.Sensors;
using Privivia.ObdeRex.Domain.Interfaces.Template;
using Privivia.ObdeRex.Domain.Interfaces.Tests;
using Privivia.ObdeRex.Domain.Interfaces.TestResults;
using Privivia.ObdeRex.Domain.Interfaces.Units;
using Privivia.ObdeRex.Domain.Properties;
using Privivia.ObdeRex.Domain.Services;
using Privivia.ObdeRex.Domain.Services.Calc;
using Privivia.ObdeRex.Domain.Services.Filters;
using TestStatuses = Privivia.ObdeRex.Domain.Entities.Enums.TestStatuses;

#endregion

namespace Privivia.ObdeRex.Domain.Entities.Tests
{
    /// <summary> The concrete class for handling Speed tests </summary>
    public partial class SpeedTest : TestBase
    {
        /// <summary>
        /// Fills `RusSmoothData`, `_result` and the results collections for the current test
        /// condition. Only the `Res` and `Ovr` branches read or overwrite `sensor`; they replace it
        /// with the preferred sensor of the moving-force data. `Dpl`, `Rbas`, `Obas` and `Gfm`
        /// produce nothing.
        /// </summary>
        private void GenerateTestResults(ISensor sensor = null)
        {
            List<KeyValuePair<int, object[]>> ary = null;
            // The status is set before any work, so it shows `CalculatingResults` even when a
            // branch returns early.
            if (TestStatus != TestStatuses.CalculatingResults)
            {
                ChangeTestStatus(TestStatuses.CalculatingResults);
            }
            // These defaults remain for branches that never fill them; `ssfactor` stays 0 unless a
            // force-velocity fit succeeds.
            var timeAry = new int[] { };
            var distAry = new float[] { };
            var velShortAry = new float[] { };
            CalcBase fw = null;
            var ssfactor = 0.0f;

            // A positive trigger mark becomes the starting offset. A calculator may replace it
            // later. Every write of `TimestampOffset` in this method is wrapped in raising and
            // lowering `CanChangeOffset`.
            if (StartTimeMark > 0)
            {
                CanChangeOffset = true;
                TimestampOffset = StartTimeMark;
                CanChangeOffset = false;
            }
            switch (_conditionId)
            {
                case TestConditionCode.Lfv:
                {
                    // A live laser run first fetches any laser samples still missing from the unit
                    // before calculating.
                    if (!Offline)
                    {
                        var laserUnit = Data.FirstOrDefault(unit => unit.TemplateUnit.PreferredUnit.UnitType.MseId == 12)?.TemplateUnit;
                        if (laserUnit != null)
                        {
                            // The range is widened at the start by the recording sample rate and
                            // cut at the end. With a rate of 100, 1000 / 100 * 2 = 20 is taken off
                            // `_lastTimestamp`.
                            var needed = GetUnitDataRange();
                            needed[0] -= laserUnit.PreferredUnit.RecordingSampleRate;
                            needed[1] = _lastTimestamp - 1000 / laserUnit.PreferredUnit.RecordingSampleRate * 2;
                            IoC.Get<ILogger>().Info($"[SpeedTest] - Laser range to download: {needed[0]} - {needed[1]}");
                            // The request passed on to `OnDataAvailable` carries this laser unit
                            // as its only entry.
                            var request = new List<object> { 14, new List<ITemplateUnit> { laserUnit } };
                            // `FirstOrDefault` returns a default pair when no gap is stored for
                            // the unit, and `IsDefault` detects that. An old gap entry is dropped
                            // so that `FindUnitDataGaps` records only the gaps in the new range.
                            var laserGap = UnitTimeGaps.FirstOrDefault(item => item.Key == laserUnit.PreferredUnit);
                            if (!laserGap.IsDefault())
                                UnitTimeGaps.Remove(laserGap);
                            FindUnitDataGaps(needed, new List<IUnit> { laserUnit.PreferredUnit });
                            // Data is requested only when a gap was found. The unit is still
                            // marked fully transferred afterwards, whether or not a request was
                            // made.
                            if (UnitTimeGaps.Any(item => item.Key == laserUnit.PreferredUnit))
                                OnDataAvailable(laserUnit.PreferredSensor, request.ToArray(), null);
                            laserUnit.DataFullyTransferred = true;
                            // The data request may change the status, so it is set again before
                            // calculating.
                            if (TestStatus != TestStatuses.CalculatingResults)
                            {
                                ChangeTestStatus(TestStatuses.CalculatingResults);
                            }
                        }
                    }

                    // The method returns only when a distance data set exists but is empty.
                    var dataObject = Data.FirstOrDefault(d => d.TemplateUnit.PreferredSensor.Unit.Function == SensorFunction.Distance);
                    if (dataObject == null)
                        ary = null;
                    else
                        ary = dataObject.RawData.OrderBy(x => x.Key).ToList();

                    if (ary != null && !ary.Any())
                    {
                        return;
                    }

                    // The sorted raw samples become the shared motion buffer that the end-time
                    // search below reads.
                    _motionDataBuffer = ary;

                    // `res` is handled like `CalcError`: false means success. It starts true, so
                    // an exception before the calculation runs leaves the run marked as failed.
                    var res = true;
                    try
                    {
                        IoC.Get<ILogger>().Info("Generating results> Original timestamp offset is> " + TimestampOffset);
                        // After a calculator has been cached, the stored one is reused and its
                        // `CalcError` stands in for a new calculation.
                        if (CalculatedDataObject == null)
                        {
                            timeAry = _motionDataBuffer.Select(z => z.Key).ToArray();
                            distAry = Array.ConvertAll(
                                _motionDataBuffer.Select(z => (int)z.Value[1]).ToArray(),
                                t => (float)t);
                            // Allows the calculator one more unit of distance than the test
                            // distance.
                            fw = new LaserCalc()
                            {
                                MaxDistance = _totalDistance + 1,
                                UseMaxDistance = true
                            };
                            var calcData = new CalcParameters()
                            {
                                Time = timeAry,
                                Distance = distAry,
                                BodyWeight = UsedWeight,
                                Height = UsedHeight,
                                Condition = _conditionId,
                                TriggerStart = StartTimeMark,
                                SprintStartThreshold = this._startThreshold,
                            };
                            res = ((LaserCalc)fw).CalculateLaserData(calcData);

                            // On success, the calculator's start timestamp becomes both the offset
                            // and `_start`, and the calculator is cached.
                            if (!res)
                            {
                                CanChangeOffset = true;
                                TimestampOffset = fw.TimeStampAtStart;
                                IoC.Get<ILogger>().Info("Generating results> Getting timestamp offset from laser calc> " + TimestampOffset);
                                _start = fw.TimeStampAtStart;

                                CalculatedDataObject = fw;

                                // The force-velocity fit is built from the laser calculator's
                                // time-distance and time-velocity data, its peak velocity, and the
                                // person's weight and height.
                                ForceVelocitySprint = new ForceVelocitySprint(
                                    fw.TimeDist,
                                    fw.TimeVel,
                                    fw.PeakVelocity,
                                    UsedWeight,
                                    UsedHeight);

                                if (!ForceVelocitySprint.CalcError)
                                {
                                    this.AddCalcObject(this.ForceVelocitySprint);

                                    IoC.Get<ILogger>().Info("Generating results> Getting timestamp offset from FV calc> " + TimestampOffset);

                                    // The sprint is computed again using the fitted start, `MaxV`
                                    // and `Tau`. If that succeeds, the calculator is cached again.
                                    res = ((LaserCalc)fw).RecalculateSprint(
                                        this.ForceVelocitySprint.TimeStampAtStart,
                                        this.ForceVelocitySprint.MaxV,
                                        this.ForceVelocitySprint.Tau);
                                    if (!res)
                                    {
                                        this.CalculatedDataObject = fw;
                                    }

                                    ssfactor = this.ForceVelocitySprint.SSFactor;
                                }

                                CanChangeOffset = false;
                                // The fourth 5 m interval velocity (index 3) is stored as the
                                // person's `MaxVelOn20M`. This happens only when at least four
                                // intervals exist.
                                if (fw.VelocityAt5mIntervals.Any())
                                {
                                    if (fw.VelocityAt5mIntervals.Length >= 4)
                                        this.Person.MaxVelOn20M = fw.VelocityAt5mIntervals[3];
                                }
                            }

                            // `_start` always equals the offset here, so the basic result below
                            // gets `Start` = 0.
                            this._start = TimestampOffset;
                        }
                        else
                        {
                            fw = (CalcBase)CalculatedDataObject;
                            res = fw.CalcError;
                        }
                    }
                    catch (Exception e)
                    {
                        IoC.Get<ILogger>().Warn("[SpeedTest] > Exception in GenerateTestResults: " + e.Message);
                    }

                    // The smoothed curve is filled only for a successful live run. It starts at
                    // the sample equal to `TimestampOffset`, or at index 0 when no sample matches.
                    // Each row holds timestamp, distance and filtered velocity.
                    RusSmoothData = new List<object[]>();
                    if (!Offline && !res)
                    {
                        var tsoIndex = Array.IndexOf(fw.TimeStampAry, TimestampOffset);
                        var x = tsoIndex == -1 ? 0 : tsoIndex;
                        for (; x < fw.TimeStampAry.Length; ++x)
                        {
                            RusSmoothData.Add(new object[] { fw.TimeStampAry[x], fw.DistanceAry[x], fw.VelocityFilteredAry[x] });
                        }
                    }

                    // `_totalDistance` is scaled by 1000 to compare with the raw `Value[1]`
                    // readings; for example, 30 becomes 30000.
                    var totalDistance = _totalDistance * 1000f;
                    if (!res)
                    {
                        // `Item1` values must be distinct, because `ToDictionary` throws on a
                        // repeated key.
                        var resultCollection = ((LaserCalc)fw).GetResultCollection().ToDictionary(r => r.Item1, r => r.Item2);
                        // The first calculated entry that reaches the test distance is used; if
                        // none reaches it, the last entry is used.
                        var closest = resultCollection.FirstOrDefault(r => r.Value >= totalDistance);
                        if (closest.IsDefault())
                            closest = resultCollection.Last();
                        var lastEntry = _motionDataBuffer.Last();
                        // The end comes from whichever of the two is nearer the test distance: the
                        // last raw reading or the calculated entry. With a target of 30000, a raw
                        // reading of 29500 and a calculated value of 30010, the calculated key is
                        // used because 500 > 10.
                        if (Math.Abs((int)lastEntry.Value[1] - totalDistance) > Math.Abs(closest.Value - totalDistance))
                            _end = closest.Key - TimestampOffset;
                        else
                            _end = _motionDataBuffer.Last().Key - TimestampOffset;
                    }
                    else
                    {
                        // After a failed calculation, the end falls back to the first raw sample
                        // that reaches the distance, or to the last sample.
                        var endEntry = _motionDataBuffer.FirstOrDefault(m => (int)m.Value[1] >= totalDistance);
                        if (endEntry.IsDefault())
                            endEntry = _motionDataBuffer.Last();
                        _end = endEntry.Key - TimestampOffset;
                    }

                    // `RunTime` converts the relative span to seconds. With offset 1200 and end
                    // key 5700, `_end` = 4500, `Start` = 0, and `RunTime` = 4.5.
                    _result = new SpeedTestResult(this)
                    {
                        Start = _start - TimestampOffset,
                        End = _end,
                        Basic = true,
                        Distance = _totalDistance,
                        TimestampOffset = TimestampOffset,
                        TestNumber = TestNumber,
                        PeakVelocity = fw.PeakVelocity,
                        TimeToPeakVel = fw.TimeToPeakvelocity,
                        DistToPeakVel = fw.DistanceToPeakvelocity,
                        PeakForcePrKgBw = fw.PeakForcePrKgBw,
                        PeakPowerPrKgBw = fw.PeakPowerPrKgBw,
                        AvgPowerPrKgBw = fw.AveragePowerPrKgBw,
                        StrengthSpeedFactor = ssfactor,
                        RunTime = (_end - (_start - TimestampOffset)) / 1000f
                    };

                    // Reaction time is the trigger mark minus the go signal; for example, 1180 −
                    // 1000 = 180. It is set only when a go timestamp was recorded.
                    if (_goTimestamp > 0)
                    {
                        _result.ReactionTime = this.StartTimeMark - _goTimestamp;
                    }

                    // Split results are analysed only after a successful calculation. A failure
                    // clears the live `Results` collection instead.
                    if (fw != null && !res)
                    {
                        var allResults = AnalyzeSprintData(typeof(SpeedTestResult));

                        allResults.ForEach(entry => entry.Start = entry.Start);

                        foreach (var entry in allResults.FilterResults().ToList())
                        {
                            ((SpeedTestResult)entry).IsSelected = true;

                            // The analysed splits use absolute timestamps, so they are shifted by
                            // the offset to match the basic result.
                            entry.Start = entry.Start - TimestampOffset;
                            entry.End = entry.End - TimestampOffset;

                            if (!Offline)
                                Results.Add(entry);
                            else
                                _recalculatedResults.Add(entry);
                        }
                    }
                    else
                    {
                        Results.Clear();
                    }

                    // The basic result is added after the splits. Live runs stamp it with the
                    // current time and notify listeners.
                    if (!Offline)
                    {
                        _result.Taken = DateTime.Now;
                        Results.Add(_result);
                        OnResultDataAvailable();
                    }
                    else
                    {
                        // Offline results keep the `Taken` time of the earlier `SpeedTestResult`
                        // in `Results`, or the test's own `Taken` when there is none.
                        var existing = Results.FirstOrDefault(r => r is SpeedTestResult);
                        _result.Taken = existing?.Taken ?? Taken;
                        _recalculatedResults.Add(_result);
                    }

                    break;
                }
                case TestConditionCode.Ada:
                {
                    // A laser in the template's unit types selects laser processing; otherwise the
                    // samples are treated as radar data.
                    _laserIsPrimary = this._template.UnitTypes.Any(unit => unit.UnitType.MseId == 12);
                    var data = Data.FirstOrDefault(d => d.TemplateUnit.PreferredSensor.Unit.Function == SensorFunction.Distance);
                    ary = data.RawData.OrderBy(o => o.Key).ToList();
                    if (!ary.Any())
                    {
                        return;
                    }

                    _motionDataBuffer = new List<KeyValuePair<int, object[]>>();

                    var res = true;
                    try
                    {
                        IoC.Get<ILogger>().Info("Generating results> Original timestamp offset is> " + TimestampOffset);
                        if (CalculatedDataObject == null)
                        {
                            // Laser rows are copied unchanged. Other rows are reordered to
                            // elements 0, 3, 1 and 4, the same layout the `Res` and `Ovr` branches
                            // build.
                            if (_laserIsPrimary)
                            {
                                _motionDataBuffer.AddRange(ary.Select(p => new KeyValuePair<int, object[]>(p.Key, p.Value)));
                            }
                            else
                            {
                                _motionDataBuffer.AddRange(ary.Select(p => new KeyValuePair<int, object[]>(p.Key, new object[] { p.Value[0], p.Value[3], p.Value[1], p.Value[4] })));
                            }

                            fw = new AccelerationDecelerationCalc();
                            var calculationDataContainer = new CalcDataContainer
                            {
                                MotionDataList = _motionDataBuffer.ToList(),
                                SensorTechnology = _laserIsPrimary ? SensorTechnology.Laser : SensorTechnology.DistanceSensorRadar,
                                TestCondition = _conditionId,
                                PersonBodyWeight = UsedWeight,
                                PersonHeight = UsedHeight,
                                MaxVelOn20M = PersonVelOn20M
                            };

                            res = ((AccelerationDecelerationCalc)fw).CalculateAda(calculationDataContainer);
                            if (!res)
                            {
                                CanChangeOffset = true;
                                TimestampOffset = fw.TimeStampAtStart;
                                IoC.Get<ILogger>().Info("Generating results> Getting timestamp offset from laser calc> " + TimestampOffset);
                                _start = fw.TimeStampAtStart;
                                CanChangeOffset = false;
                            }

                            // Unlike the `Lfv` branch, the calculator is cached even when it
                            // fails, so later calls reuse it and read its `CalcError`.
                            CalculatedDataObject = fw;
                            this._start = TimestampOffset;
                        }
                        else
                        {
                            fw = (CalcBase)CalculatedDataObject;
                            res = fw.CalcError;
                        }
                    }
                    catch (Exception e)
                    {
                        IoC.Get<ILogger>().Warn("[SpeedTest] > Exception in GenerateTestResults: " + e.Message);
                    }

                    RusSmoothData = new List<object[]>();
                    // The smoothed distance adds `StartDistanceOffset` to `DistanceAryD`, and the
                    // rows start from index 0 rather than from the offset sample.
                    if (!Offline && !res)
                    {
                        for (var x = 0; x < fw.TimeStampAry.Length; x++)
                        {
                            RusSmoothData.Add(new object[] { fw.TimeStampAry[x], fw.DistanceAryD[x] + fw.StartDistanceOffset, fw.VelocityFilteredAry[x] });
                        }
                    }

                    // The end is the last recorded timestamp, made relative to the offset; the
                    // buffer is filled only when the calculator is not cached yet.
                    _end = ary.Last().Key - TimestampOffset;

                    // This branch adds no split results; `Results` is cleared so that only the new
                    // basic result is added to it.
                    Results.Clear();

                    if (fw != null)
                    {
                        _result = new SpeedTestResult(this)
                        {
                            Start = _start - TimestampOffset,
                            End = _end,
                            Basic = true,
                            Distance = _totalDistance,
                            TimestampOffset = TimestampOffset,
                            TestNumber = TestNumber,
                            AccPowerPrKgBw = fw.AccPowerPrKgBw,
                            DecPowerPrKgBw = fw.DecPowerPrKgBw,
                            DecAccIndex = fw.DecAccPowerIndex,
                            PeakVelocity = fw.PeakVelocity,
                            DecForcePrKgBw = fw.DecForcePrKgBw,
                            DecImpulsePrKgBw = fw.DecMomentImpulsePrKgBw,
                            AvgDeceleration = fw.AvgDeceleration,
                            EarlyDeceleration = fw.EarlyDeceleration,
                            LateDeceleration = fw.LateDeceleration,
                            DecelerationRatio = fw.DecelerationRatio,
                            DecelAccelRatio = fw.DecelAccelRatio,
                            DistanceToStop = fw.DistanceToStop,
                            TimeToStop = fw.TimeToStop,
                            RunTime = (_end - (_start - TimestampOffset)) / 1000f
                        };
                        // Add External load from Dyna or other sensor technology - stored in template as load specs:
                        if (!_laserIsPrimary)
                        {
                            // `OutwardsForce` is divided by standard gravity (9.80665) to convert
                            // newtons to kilogram-force; for example, 490.3325 gives 50. A value
                            // that cannot be parsed leaves the external load at 0.
                            var parsEl = GetProperty("OutwardsForce");
                            var extLoadKp = 0f;
                            if (double.TryParse(parsEl, out var elKp))
                                extLoadKp = (float)(elKp / Constants.GRAVITY);
                            _result.ExternalLoad = extLoadKp;
                        }
                    }
                    if (_result != null)
                    {
                        if (!Offline)
                        {
                            _result.Taken = DateTime.Now;
                            Results.Add(_result);
                            OnResultDataAvailable();
                        }
                        else
                        {
                            var existing = Results.FirstOrDefault(r => r is SpeedTestResult);
                            _result.Taken = existing?.Taken ?? Taken;
                            _recalculatedResults.Add(_result);
                        }
                    }

                    break;
                }

                case TestConditionCode.Res:
                case TestConditionCode.Ovr:
                    SpeedTestResult resultX = null;
                    try
                    {
                        // `break` here leaves the whole switch, so a missing or empty force data
                        // set produces no result.
                        var data1 = Data.FirstOrDefault(d => d.TemplateUnit.PreferredSensor.Unit.Function == SensorFunction.MovingForce);
                        if (data1 == null)
                        {
                            break;
                        }

                        // Only samples whose element 5 is a `double` are kept.
                        ary = data1.RawData.OrderBy(o => o.Key).Where(x => x.Value[5] is double && x.Value[5] is double).ToList();
                        if (!ary.Any())
                        {
                            break;
                        }

                        sensor = data1.TemplateUnit.PreferredSensor;

                        // A missing sensor or a zero sample rate falls back to 1, which keeps the
                        // division below from dividing by zero.
                        var sensorSampleRate = sensor == null || sensor.Unit.SampleRate == 0 ? 1 : sensor.Unit.SampleRate;

                        // Offline runs use every sample. Live runs stop 5000 / rate before
                        // `_timestamp`; for example, at a rate of 100 they stop 50 earlier.
                        var lastTimeStamp = Offline
                            ? ary.Last().Key
                            : _timestamp - 5000 / sensorSampleRate;

                        _motionDataBuffer = new List<KeyValuePair<int, object[]>>();
                        foreach (var entry in ary.Where(x => x.Key <= lastTimeStamp))
                        {
                            // Each row is rebuilt from elements 0, 3, 1 and 4. The calculator
                            // input below therefore reads the original element 1 as velocity (new
                            // index 2) and the original element 4 as force (new index 3).
                            var returnEntry = new KeyValuePair<int, object[]>(entry.Key, new[] { entry.Value[0], entry.Value[3], entry.Value[1], entry.Value[4] });
                            _motionDataBuffer.Add(returnEntry);
                        }

                        if (CalculatedDataObject == null)
                        {
                            timeAry = _motionDataBuffer.Select(z => z.Key).ToArray();
                            distAry = _motionDataBuffer.Select(z => (float)z.Value[0]).ToArray();
                            velShortAry = _motionDataBuffer.Select(z => (float)z.Value[2]).ToArray();
                            var forceAry = _motionDataBuffer.Select(z => (float)z.Value[3]).ToArray();

                            fw = new DynaSpeedCalc();
                            var calculationContainer = new CalcParameters()
                            {
                                Time = timeAry,
                                Distance = distAry,
                                Velocity = velShortAry,
                                DynaForce = forceAry,
                                BodyWeight = UsedWeight,
                                Height = UsedHeight,
                                Condition = _conditionId,
                                TriggerStart = StartTimeMark,
                                SprintStartThreshold = this._startThreshold
                            };

                            var calculationData = ((DynaSpeedCalc)fw).CalculateSprint(calculationContainer);
                            // On success, the offset is replaced only by a positive calculator
                            // start, and the calculator is cached. On failure it is not cached,
                            // but the failed calculator still supplies the basic result.
                            if (!calculationData)
                            {
                                CanChangeOffset = true;
                                if (fw.TimeStampAtStart > 0)
                                {
                                    TimestampOffset = fw.TimeStampAtStart;
                                }

                                CalculatedDataObject = fw;

                                // The force-velocity fit here also uses the template's dyna
                                // pulling force and the test condition. It runs only when
                                // `CanForceVelocity` allows it.
                                if (CanForceVelocity())
                                {
                                    ForceVelocitySprint = new ForceVelocitySprint(
                                        fw.TimeDist,
                                        fw.TimeVel,
                                        UsedWeight,
                                        UsedHeight,
                                        Entities.Template.Template.GetDynaPullingForce(this),
                                        _conditionId);

                                    if (!ForceVelocitySprint.CalcError)
                                    {
                                        this.AddCalcObject(this.ForceVelocitySprint);
                                        ssfactor = this.ForceVelocitySprint.SSFactor;
                                    }
                                }

                                CanChangeOffset = false;

                                // Each buffered row gets the matching `PowerDynaAry` value
                                // appended, growing from four to five elements. `PowerDynaAry`
                                // must be at least as long as the buffer, or the exception handler
                                // below takes over.
                                var z = 0;
                                var newDataBuffer = new List<KeyValuePair<int, object[]>>();
                                foreach (var ary1 in _motionDataBuffer)
                                {
                                    var aryExt = ary1.Value.ToArray();
                                    var len = aryExt.Length + 1;
                                    Array.Resize(ref aryExt, len);
                                    aryExt[len - 1] = fw.PowerDynaAry[z];

                                    var entry = new KeyValuePair<int, object[]>(ary1.Key, aryExt);
                                    newDataBuffer.Add(entry);
                                    z++;
                                }

                                _motionDataBuffer = new List<KeyValuePair<int, object[]>>(newDataBuffer);
                            }
                        }
                        else
                        {
                            fw = (CalcBase)CalculatedDataObject;
                        }

                        // The basic result spans from 0 to the last used sample. With
                        // `lastTimeStamp` 8200 and offset 1200, `End` = 7000 and `RunTime` = 7.0.
                        resultX = new SpeedTestResult(this)
                        {
                            Taken = DateTime.Now,
                            Basic = true,
                            Start = 0,
                            End = lastTimeStamp - TimestampOffset,
                            RunTime = (lastTimeStamp - TimestampOffset) / 1000f,

                            // Add some SpeedTest results
                            Distance = _distance,
                            PeakVelocity = fw.PeakVelocity,
                            TimeToPeakVel = fw.TimeToPeakvelocity,
                            DistToPeakVel = fw.DistanceToPeakvelocity,
                            PeakForcePrKgBw = fw.PeakForcePrKgBw,
                            PeakPowerPrKgBw = fw.PeakPowerPrKgBw,
                            AvgPowerPrKgBw = fw.AveragePowerPrKgBw,
                            StrengthSpeedFactor = ssfactor
                        };

                        if (_goTimestamp > 0)
                        {
                            resultX.ReactionTime = this.StartTimeMark - this._goTimestamp;
                        }

                        if ((_conditionId == TestConditionCode.Res || _conditionId == TestConditionCode.Ovr) && fw != null)
                        {
                            // These splits are shifted to the offset like in the other branches,
                            // and are also handed to this test through `ChangeOwner`.
                            var results = AnalyzeSprintData(typeof(SpeedTestResult));

                            results.ForEach(entry => entry.Start = entry.Start);

                            foreach (var entry in results.FilterResults().ToList())
                            {
                                entry.Start = entry.Start - TimestampOffset;
                                entry.End = entry.End - TimestampOffset;
                                ((SpeedTestResult)entry).IsSelected = true;
                                entry.ChangeOwner(this);

                                if (!Offline)
                                    Results.Add(entry);
                                else
                                    _recalculatedResults.Add(entry);
                            }
                        }
                        else if (_conditionId == TestConditionCode.Res || _conditionId == TestConditionCode.Ovr)
                        {
                            if (fw == null)
                            {
                                Results.Clear();
                            }
                        }

                        if (!Offline)
                        {
                            Results.Add(resultX);
                            IoC.Get<ILogger>().Info("Speed test results collection updated by BASIC result");
                            OnResultDataAvailable();
                        }
                        else
                        {
                            // Offline, the basic result takes `Taken` from an existing
                            // `SpeedTestResult` in `Results`, or the test's own `Taken` when there
                            // is none.
                            var existing = Results.FirstOrDefault(r => r is SpeedTestResult);
                            if (existing == null)
                                resultX.Taken = Taken;
                            else
                                resultX.Taken = existing.Taken;
                            _recalculatedResults.Add(resultX);
                        }


                    }
                    catch (Exception e)
                    {
                        IoC.Get<ILogger>().Warn("[SpeedTest] > Exception in GenerateTestResults: " + e.Message);
                        // A basic result already built is still published when a later step
                        // throws; offline it is added without adjusting `Taken`.
                        if (resultX != null)
                        {
                            if (!Offline)
                            {
                                Results.Add(resultX);
                                IoC.Get<ILogger>().Info("Speed test results collection updated by BASIC result");
                                OnResultDataAvailable();
                            }
                            else
                            {
                                _recalculatedResults.Add(resultX);
                            }
                        }
                    }

                    break;

                case TestConditionCode.Rus:
                    // Approach runs use the distance data set. An empty set ends the method before
                    // any result is built.
                    ary = Data.FirstOrDefault(d => d.TemplateUnit.PreferredSensor.Unit.Function == SensorFunction.Distance).RawData.OrderBy(o => o.Key).ToList();
                    if (!ary.Any())
                    {
                        return;
                    }

                    _motionDataBuffer = ary;
                    var calcSuccess = true;

                    if (CalculatedDataObject == null)
                    {
                        // Convert to laser speed test (timeAry and distAry):
                        timeAry = _motionDataBuffer.Select(z => z.Key).ToArray();
                        distAry = Array.ConvertAll(
                            _motionDataBuffer.Select(z => (int)z.Value[1]).ToArray(),
                            t => (float)t);
                        // `minDist` is the smallest value in `distAry` and decides which approach
                        // velocities can be kept.
                        var minDist = distAry.Min();
                        fw = new LaserCalc();
                        var calcData = new CalcParameters()
                        {
                            Time = timeAry,
                            Distance = distAry,
                            BodyWeight = UsedWeight,
                            Height = UsedHeight,
                            Condition = _conditionId,
                            SprintStartThreshold = this._startThreshold
                        };
                        calcSuccess = ((LaserCalc)fw).CalculateLaserData(calcData);
                        if (!calcSuccess)
                        {
                            CalculatedDataObject = fw;
                        }

                        // Velocities before distances that the recording never reached back to are
                        // zeroed. With `minDist` = -8000, the -5 value is kept and the -10 and -15
                        // values are zeroed.
                        if (minDist > 5000 * -1)
                        {
                            fw.VelocityAtMinus5M = 0;
                            fw.VelocityAtMinus10M = 0;
                            fw.VelocityAtMinus15M = 0;
                        }
                        else if (minDist > 10000 * -1)
                        {
                            fw.VelocityAtMinus10M = 0;
                            fw.VelocityAtMinus15M = 0;
                        }
                        else if (minDist > 15000 * -1)
                        {
                            fw.VelocityAtMinus15M = 0;
                        }
                    }
                    else
                    {
                        fw = (CalcBase)CalculatedDataObject;
                        calcSuccess = fw.CalcError;
                    }

                    // The buffer is rebuilt with element 1 unboxed as an `int` and divided by
                    // 1000; for example, 12500 becomes 12.5.
                    _motionDataBuffer = new List<KeyValuePair<int, object[]>>();
                    foreach (var lData in ary)
                    {
                        var distVal = (int)lData.Value[1] / 1000f;
                        var o = new KeyValuePair<int, object[]>(lData.Key, new[] { lData.Value[0], distVal, lData.Value[2] });
                        _motionDataBuffer.Add(o);
                    }

                    // `RusSmoothData` is replaced only on a live, error-free calculation;
                    // otherwise it keeps its previous contents.
                    if (!Offline && !fw.CalcError)
                    {
                        RusSmoothData = new List<object[]>();
                        for (var t = 0; t < fw.TimeStampAry.Length; t++)
                        {
                            RusSmoothData.Add(new object[] { fw.TimeStampAry[t], fw.DistanceAry[t], fw.VelocityFilteredAry[t] });
                        }
                    }

                    // `_start` and `_end` are worked out again only while recalculating; at any
                    // other time, the values from earlier calls are used.
                    if (TestStatus == TestStatuses.Recalculating)
                    {
                        if (!calcSuccess)
                        {
                            CanChangeOffset = true;
                            TimestampOffset = fw.TimeStampAtStart;
                            // The start is the first sample whose filtered velocity magnitude
                            // reaches 0.25. The end is the first sample whose calculated distance
                            // reaches 30, or the last sample when none does.
                            var s = Array.IndexOf(fw.VelocityFilteredAry,
                                fw.VelocityFilteredAry.FirstOrDefault(v => Math.Abs(v) >= 0.25));
                            var end = Array.IndexOf(fw.DistanceAry, fw.DistanceAry.FirstOrDefault(d => d >= 30));
                            _start = fw.TimeStampAry[s];
                            if (end == -1)
                            {
                                _end = fw.TimeStampAry.Last();
                            }
                            else
                            {
                                _end = fw.TimeStampAry[end];
                            }
                            CanChangeOffset = false;
                        }
                        else
                        {
                            // After a failed calculation, both ends are read from element 0 of the
                            // rebuilt buffer rows that match the distance tests.
                            _start = (int)_motionDataBuffer.FirstOrDefault(x => (float)x.Value[1] == 0.0f).Value[0];
                            _end = (int)_motionDataBuffer.FirstOrDefault(x => (float)x.Value[1] >= 30).Value[0];
                        }
                    }

                    // Start and end are made relative through the `_timestampOffset` field rather
                    // than the property.
                    _result = new SpeedTestResult(this)
                    {
                        Start = _start - _timestampOffset,
                        End = _end - _timestampOffset,
                        Basic = true,
                        Distance = _totalDistance,
                        TimestampOffset = TimestampOffset,
                        TestNumber = TestNumber,
                        PeakVelocity = fw.PeakVelocity,
                        DistToPeakVel = fw.DistanceToPeakvelocity,
                        VelocityAtMinus15M = fw.VelocityAtMinus15M,
                        VelocityAtMinus10M = fw.VelocityAtMinus10M,
                        VelocityAtMinus5M = fw.VelocityAtMinus5M,
                        VelocityAtTakeOff = fw.VelocityAtTakeOff
                    };

                    // On success, the filtered splits are marked as selected, shifted to the
                    // offset and added to the collection for the run mode. On failure, the live
                    // `Results` collection is cleared.
                    if (fw != null && !calcSuccess)
                    {
                        var allResults = AnalyzeSprintData(typeof(SpeedTestResult));

                        allResults.ForEach(result => result.Start = result.Start);
                        var selectedResults = allResults.FilterResults().ToList();
                        IoC.Get<ILogger>().Info($"******* SPEED TEST TS-Offset> " + TimestampOffset);
                        foreach (var entry in selectedResults)
                        {
                            ((SpeedTestResult)entry).IsSelected = true;

                            entry.Start = entry.Start - TimestampOffset;
                            entry.End = entry.End - TimestampOffset;

                            if (!Offline)
                                Results.Add(entry);
                            else
                                _recalculatedResults.Add(entry);
                        }
                    }
                    else
                    {
                        Results.Clear();
                    }

                    if (!Offline)
                    {
                        _result.Taken = DateTime.Now;
                        Results.Add(_result);
                        OnResultDataAvailable();
                    }
                    else
                    {
                        var existing = Results.FirstOrDefault(r => r is SpeedTestResult);
                        _result.Taken = existing?.Taken ?? Taken;
                        _recalculatedResults.Add(_result);
                    }


                    break;

                case TestConditionCode.Sst:
                    // The basic result is taken from the existing result with the highest
                    // `PeakVelocity`. Live runs read `Results`, and offline runs read `_recalculatedResults`.
                    var tmpResult = !Offline ?
                        Results.ToList().Cast<SpeedTestResult>().OrderBy(r => r.PeakVelocity).LastOrDefault() :
                        _recalculatedResults.Cast<SpeedTestResult>().OrderBy(r => r.PeakVelocity).LastOrDefault();
                    if (tmpResult != null)
                    {
                        var result = new SpeedTestResult(this)
                        {
                            Basic = true,
                            RunTime = tmpResult.RunTime,
                            Start = !Offline ? Results.Min(r => r.Start) : _recalculatedResults.Min(r => r.Start),
                            End = tmpResult.End
                        };

                        if (_goTimestamp > 0)
                        {
                            result.ReactionTime = this.StartTimeMark - this._goTimestamp;
                        }

                        if (!Offline)
                            Results.Add(result);
                        else
                            _recalculatedResults.Add(result);

                    }

                    // `Sst` never fills `_motionDataBuffer` itself, so split analysis runs only if
                    // an earlier call left the buffer filled.
                    if (_motionDataBuffer == null || !_motionDataBuffer.Any())
                    {
                        return;
                    }

                    var analyzedResults = AnalyzeSprintData(typeof(SpeedTestResult));

                    analyzedResults.ForEach(entry => entry.Start = entry.Start);

                    foreach (var entry in analyzedResults.FilterResults().ToList())
                    {
                        ((SpeedTestResult)entry).IsSelected = true;

                        entry.Start = entry.Start - TimestampOffset;
                        entry.End = entry.End - TimestampOffset;
                        if (!Offline)
                            Results.Add(entry);
                        else
                            _recalculatedResults.Add(entry);

                    }
                    break;

                // These conditions fall through to an empty `break` and produce no results.
                case TestConditionCode.Dpl:
                case TestConditionCode.Rbas:
                case TestConditionCode.Obas:
                case TestConditionCode.Gfm:

                    break;


            }
        }
    }
}
