/*
 * Turns a finished or replayed sprint recording into SpeedTestResult entries. Distance-sample
 * recordings go through LaserCalc, motorised-sensor buffers go through DynaSpeedCalc, and gate
 * runs build a ForceVelocitySprint from the results already held. Every path reuses
 * CalculatedDataObject when it is set, so a recording is computed once. Every path also shares
 * TimestampOffset, which makes result times relative to the detected start. Live runs append to
 * Results and raise OnResultDataAvailable; offline runs put results in _recalculatedResults and keep the original
 * Taken time. Per-step results get their stride number in CreateNewResult and are later completed
 * by RefineAnalysisResults.
 */
#region

using Caliburn.Micro;
using CircularStack;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Common.Extensions;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Sensors;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Entities.Template;
using Privivia.ObdeRex.Domain.Interfaces.TestResults;
using Privivia.ObdeRex.Domain.Services.Calc;
using Privivia.ObdeRex.Domain.Services.Filters;
using Privivia.ObdeRex.Domain.Services.Tools;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

#endregion

namespace Privivia.ObdeRex.Domain.Entities.Tests;

public partial class SpeedTest : TestBase
{
    /// <summary>
    /// Each entry's value array holds the time at index 1 and the raw distance at index 2; the key
    /// gives the sample order. The test condition decides which calculation runs.
    /// </summary>
    private void CalculateVariables(List<KeyValuePair<int, object[]>> calculationData = null)
    {
        // A null or empty recording leaves all state unchanged.
        if (calculationData == null || !calculationData.Any())
            return;
        var lastMotionReadingTimestamp = calculationData.Max(t => (int)t.Value[0]); 
        // A trigger mark presets the offset. In the Lfv branch it is overwritten by the calculated
        // start when the laser calculation result is applied.
        if (StartTimeMark > 0)
        {
            TimestampOffset = StartTimeMark;
        }

        switch (ProtocolStep.Template.Condition.TestConditionId)
        {
            case TestConditionCode.Lfv:
                // Lfv is evaluated only once the registered distance has reached the total
                // distance, or while a stored recording is being recalculated.
                if (_registeredDistance >= _totalDistance || TestStatus == TestStatuses.Recalculating)
                {
                    var dataList = calculationData.OrderBy(t => t.Key).Select(t => t.Value).ToList();
                    CalcBase calc;

                    if (CalculatedDataObject == null)
                    {
                        // Raw distances are divided by 10 before calculation, so a raw 123 becomes
                        // 12.3.
                        var distArray = Array.ConvertAll(dataList.Select(t => (int)t[2]).ToArray(), t => t / 10f);
                        var timeArray = dataList.Select(t => (int)t[1]).ToArray(); 

                        // UseMaxDistance limits the calculation to the configured total distance.
                        calc = new LaserCalc
                        {
                            MaxDistance = _totalDistance,
                            UseMaxDistance = true
                        };

                        var calcParameters = new CalcParameters()
                        {
                            Time = timeArray,
                            Distance = distArray,
                            BodyWeight = UsedWeight,
                            Height = UsedHeight,
                            Condition = _conditionId,
                            TriggerStart = StartTimeMark,
                            SprintStartThreshold = _startThreshold
                        };

                        // The offset, _start, the cached calc and ForceVelocitySprint are set only
                        // when CalculateLaserData returns false.
                        if (!((LaserCalc)calc).CalculateLaserData(calcParameters))
                        {
                            TimestampOffset = calc.TimeStampAtStart;
                            _start = calc.TimeStampAtStart;

                            CalculatedDataObject = calc;
                            ForceVelocitySprint = new ForceVelocitySprint(calc.TimeDist, calc.TimeVel, calc.PeakVelocity, UsedWeight, UsedHeight);
                        }
                    }
                    else
                    {
                        // A cached calculation is reused as is, so recalculating skips the laser
                        // step.
                        calc = (CalcBase)CalculatedDataObject;
                    }

                    // The smoothed curve is rebuilt only live. Each row holds the timestamp, the
                    // distance shifted by StartDistanceOffset and the filtered velocity.
                    switch (Offline)
                    {
                        case false:
                            RusSmoothData = new List<object[]>();
                            for (var i = 0; i < calc.TimeStampAry.Length; i++)
                                RusSmoothData.Add(new object[]
                                {
                                    calc.TimeStampAry[i],
                                    calc.DistanceAry[i] + calc.StartDistanceOffset,
                                    calc.VelocityFilteredAry[i]
                                });
                            break;
                    }
                    // Start and End are made relative to the offset. When the offset came from the
                    // calculated start, Start is 0. RunTime divides the raw span by 1000, so a
                    // span of 4200 gives 4.2.
                    _result = new SpeedTestResult(this)
                    {
                        Start = _start - TimestampOffset,
                        End = _timestamp - TimestampOffset,
                        Distance = _totalDistance,
                        TimestampOffset = TimestampOffset,
                        TestNumber = TestNumber,
                        PeakVelocity = calc.PeakVelocity,
                        TimeToPeakVel = calc.TimeToPeakvelocity,

                        DistToPeakVel = calc.DistanceToPeakvelocity,
                        PeakForcePrKgBw = calc.PeakForcePrKgBw,
                        PeakPowerPrKgBw = calc.PeakPowerPrKgBw,
                        AvgPowerPrKgBw = calc.AveragePowerPrKgBw,
                        RunTime = (_timestamp - _start) / 1000f
                    };

                    // Reaction time is the gap from the go signal to the trigger mark. For
                    // example, go at 1000 and mark at 1180 gives 180. It is left unset when no go
                    // timestamp was recorded.
                    if (_goTimestamp > 0)
                    {
                        _result.ReactionTime = StartTimeMark - _goTimestamp;
                    }

                    // Live results are stamped now and published. Offline results copy the Taken
                    // time of the first stored result, or the test's own Taken time if there is
                    // none, and go to _recalculatedResults so Results stays untouched.
                    switch (Offline)
                    {
                        case false:
                            _result.Taken = DateTime.Now;
                            Results.Add(_result);
                            OnResultDataAvailable();
                            break;
                        default:
                            var first = Results.FirstOrDefault();
                            if (first == null)
                            {
                                _result.Taken = Taken;
                            }
                            else
                            {
                                _result.Taken = first.Taken;
                            }
                            _recalculatedResults.Add(_result);
                            break;
                    }
                }

                break;

            // Rus is evaluated on every call, with no distance check, and uses no trigger start.
            case TestConditionCode.Rus:
                {
                    var dataList = calculationData.OrderBy(t => t.Key).Select(t => t.Value).ToList();
                    CalcBase calc;
                    float min;

                    if (CalculatedDataObject == null)
                    {
                        var distArray = Array.ConvertAll(dataList.Select(t => (int)t[2]).ToArray(), t => t / 10f);
                        var timeArray = dataList.Select(t => (int)t[1]).ToArray();

                        // The lowest distance shows how far before the reference point the
                        // recording reaches. It is taken after the division by 10.
                        min = distArray.Min();
                        calc = new LaserCalc();

                        var calcParameters = new CalcParameters()
                        {
                            Time = timeArray,
                            Distance = distArray,
                            BodyWeight = UsedWeight,
                            Height = UsedHeight,
                            Condition = _conditionId,
                            SprintStartThreshold = _startThreshold
                        };

                        ((LaserCalc)calc).CalculateLaserData(calcParameters);

                        // Velocities at points the recording never reached are zeroed. For
                        // example, a minimum of -8000 passes the first check, so it keeps the -5
                        // value and zeroes the -10 and -15 values.
                        if (min > -5000f)
                        {
                            calc.VelocityAtMinus5M = 0f;
                            calc.VelocityAtMinus10M = 0f;
                            calc.VelocityAtMinus15M = 0f;
                        }
                        else if (min > -10000f)
                        {
                            calc.VelocityAtMinus10M = 0f;
                            calc.VelocityAtMinus15M = 0f;
                        }
                        else if (min > -15000f)
                        {
                            calc.VelocityAtMinus15M = 0f;
                        }
                    }
                    else
                    {
                        calc = (CalcBase)CalculatedDataObject;
                    }

                    switch (Offline)
                    {
                        case false:
                            // Unlike Lfv, these rows keep the distance without a start offset.
                            RusSmoothData = new List<object[]>();
                            for (var i = 0; i < calc.TimeStampAry.Length; i++)
                                RusSmoothData.Add(new object[]
                                {
                                    calc.TimeStampAry[i],
                                    calc.DistanceAry[i],
                                    calc.VelocityFilteredAry[i]
                                });
                            break;
                    }
                    // Rus times are made relative to _timestampOffset rather than to the
                    // calculated start.
                    TimestampOffset = _timestampOffset;
                    _result = new SpeedTestResult(this)
                    {
                        Start = _start - _timestampOffset,
                        End = _end - _timestampOffset,
                        Distance = _totalDistance,
                        TimestampOffset = TimestampOffset,
                        TestNumber = TestNumber,
                        PeakVelocity = calc.PeakVelocity,
                        DistToPeakVel = calc.DistanceToPeakvelocity,
                        VelocityAtMinus15M = calc.VelocityAtMinus15M,
                        VelocityAtMinus10M = calc.VelocityAtMinus10M,
                        VelocityAtMinus5M = calc.VelocityAtMinus5M,
                        VelocityAtTakeOff = calc.VelocityAtTakeOff
                    };

                    switch (Offline)
                    {
                        case false:
                            _result.Taken = DateTime.Now;
                            Results.Add(_result);
                            OnResultDataAvailable();
                            break;
                        default:
                            var first = Results.FirstOrDefault();
                            if (first == null)
                            {
                                _result.Taken = Taken;
                            }
                            else
                            {
                                _result.Taken = first.Taken;
                            }
                            _recalculatedResults.Add(_result);
                            break;
                    }
                    break;
                }

            case TestConditionCode.Sst:

                // Gate evaluation needs a total distance of at least 30 and enough gates. Signal
                // and gate starts need at least 6 gates, and TFaccel starts need at least 5. Any
                // other start mode passes on distance alone.
                if (_totalDistance < 30f) return;

                switch (_startMode)
                {
                    case StartModes.Signal_DC:
                    case StartModes.Gate:
                        if (_gates < 6)
                        {
                            return;
                        }

                        break;
                    case StartModes.TFaccel:
                    case StartModes.TFaccelTurn:
                        {
                            if (_gates < 5)
                            {
                                return;
                            }

                            break;
                        }
                }

                // Each existing result supplies one point of distance and time for the
                // force–velocity fit.
                var list = Results.Cast<SpeedTestResult>().Select(t => new Point(t.Distance, t.Time)).ToList();
                ForceVelocitySprint = new ForceVelocitySprint(list, _totalDistance, UsedWeight, UsedHeight);
                OnResultDataAvailable();
                break;
        }
    }

    /// <summary>
    /// Evaluates a motorised-sensor buffer. Each value array holds the time at index 0, velocity at
    /// 1, distance at 3 and force at 4.
    /// </summary>
    private void CalculateVariables(Sensor sensor, TemplateUnit tu)
    {
        if (_motionDataBuffer == null || !_motionDataBuffer.Any())
            return;
        // A sample rate of 0 is treated as 1, which keeps the division below from failing.
        var sampleRateInMs = sensor.Unit.SampleRate == 0 ? 1 : sensor.Unit.SampleRate;
        // Live runs drop the tail of the buffer. With a sample rate of 2, the cut is 5000 / 2 =
        // 2500 before _timestamp, and integer division truncates the result. Offline runs keep
        // everything up to _timestamp.
        var lastTimeStamp = Offline ? _timestamp : _timestamp - 5000 / sampleRateInMs;

        CalcBase calc;

        if (CalculatedDataObject == null)
        {
            // Only samples up to the cut-off enter the calculation, sorted by key so the arrays
            // stay aligned index by index.
            var newMotionDataBuffer = _motionDataBuffer.Where(t => (int)t.Value[0] <= lastTimeStamp).OrderBy(t => t.Key);
            var timeStampArr = newMotionDataBuffer.OrderBy(t => t.Key).Select(kvp => (int)kvp.Value[0]).ToArray();
            var distArr = newMotionDataBuffer.OrderBy(t => t.Key).Select(kvp => (float)kvp.Value[3]).ToArray();
            var velArr = newMotionDataBuffer.OrderBy(t => t.Key).Select(kvp => (float)kvp.Value[1]).ToArray();
            var forcArr = newMotionDataBuffer.OrderBy(t => t.Key).Select(kvp => (float)kvp.Value[4]).ToArray();

            calc = new DynaSpeedCalc();

            var calcParameters = new CalcParameters()
            {
                Time = timeStampArr,
                Distance = distArr,
                Velocity = velArr,
                DynaForce = forcArr,
                BodyWeight = UsedWeight,
                Height = UsedHeight,
                Condition = _conditionId,
                TriggerStart = StartTimeMark, 
                SprintStartThreshold = _startThreshold
            };

            var calcState = ((DynaSpeedCalc)calc).CalculateSprint(calcParameters);

            // When CalculateSprint returns false, both offsets are logged. The offset moves to the
            // calculated start only if that start is positive.
            if (!calcState)
            {
                IoC.Get<Castle.Core.Logging.ILogger>().InfoFormat("Kai timestamp: {0}  - Per timestamp: {1}", TimestampOffset, calc.TimeStampAtStart);
                if (calc.TimeStampAtStart > 0)
                {
                    TimestampOffset = calc.TimeStampAtStart;
                }
            }
        }
        else
        {
            calc = (CalcBase)CalculatedDataObject;
        }

        // This summary result is flagged Basic. It always starts at 0 and ends at the cut-off
        // relative to the offset.
        var result = new SpeedTestResult(this)
        {
            Taken = DateTime.Now,
            Basic = true,
            Start = 0,
            End = lastTimeStamp - TimestampOffset,
            Distance = _distance,
            PeakVelocity = calc.PeakVelocity,
            TimeToPeakVel = calc.TimeToPeakvelocity,
            DistToPeakVel = calc.DistanceToPeakvelocity,
            PeakForcePrKgBw = calc.PeakForcePrKgBw,
            PeakPowerPrKgBw = calc.PeakPowerPrKgBw,
            AvgPowerPrKgBw = calc.AveragePowerPrKgBw
        };

        // For Res and Ovr, per-step results from AnalyzeSprintData are taken over by this test,
        // filtered and added before the summary, to Results live and to the recalculated results
        // offline. The summary therefore follows the steps.
        if (_conditionId == TestConditionCode.Res || _conditionId == TestConditionCode.Ovr)
        {
            if (calc != null)
            {
                var stepResults = AnalyzeSprintData(typeof(SpeedTestResult));

                stepResults.ForEach(r => r.ChangeOwner(this));

                var filteredResult = stepResults.FilterResults().ToList();

                if (Offline)
                    _recalculatedResults.AddRange(filteredResult);
                else
                    Results.AddRange(filteredResult);
            }
            else if (calc == null)
            {
                Results.Clear();
            }
        }

        // OnResultDataAvailable is not raised here for Res and Ovr.
        switch (Offline)
        {
            case false:
                Results.Add(result);
                if (_conditionId != TestConditionCode.Res && _conditionId != TestConditionCode.Ovr)
                {
                    OnResultDataAvailable();
                }
                break;
            default:
                var first = Results.FirstOrDefault();
                if (first == null)
                {
                    result.Taken = Taken;
                }
                else
                {
                    result.Taken = first.Taken;
                }
                // Offline, the summary goes to _recalculatedResults after any step results added above.
                _recalculatedResults.Add(result);
                break;
        }
    }

    /// <summary>
    /// Fills each stored step result from the sample list. It needs the results' Start, End and
    /// ContactTime still in raw timestamps, because they are shifted by the offset at the end of
    /// each step.
    /// </summary>
    private void RefineAnalysisResults(List<(int Timestamp, float Velocity, float Force, float Power, float Distance)> dataList)
    {
        // Step length is measured from the previous step's start distance, so the chain restarts
        // at 0 on every call.
        _prevDist = 0f;
        SpeedTestResult prevResult = null;
        foreach (var result in Results.Cast<SpeedTestResult>())
        {
            var start = result.Start;
            var end = result.End;
            float tc = result.ContactTime;

            // A result is skipped when any of its windows holds no samples. A skipped result gets
            // no values and does not become the previous step.
            var timeStamps = dataList.Where(t => t.Timestamp >= start && t.Timestamp <= end).Select(t => t.Velocity).ToList();
            if (!timeStamps.Any()) continue;

            var meanSpeed = timeStamps.Average();

            // Speed during ground contact averages only the window from start to start plus
            // contact time.
            var contactTimeStamps = dataList.Where(t => t.Timestamp >= start && t.Timestamp <= start + tc).Select(t => t.Velocity).ToList();
            if (!contactTimeStamps.Any()) continue;

            var speed = contactTimeStamps.Average();

            var forceTimeStamps = dataList.Where(t => t.Timestamp >= start && t.Timestamp <= end).Select(t => t.Force).ToList();
            if (!forceTimeStamps.Any()) continue;

            var force = forceTimeStamps.Average();

            var powerTimeStamps = dataList.Where(t => t.Timestamp >= start && t.Timestamp <= end).Select(t => t.Power).ToList();
            if (!powerTimeStamps.Any()) continue;

            var power = powerTimeStamps.Average();

            // A sample at or after start is sure to exist here because the window checks passed,
            // so this never falls back to the default distance of 0.
            var diff = dataList.FirstOrDefault(t => t.Timestamp >= start).Distance;

            // Contact time is divided by 1000 and multiplied by speed. For example, 120 and speed
            // 8 give 0.96.
            var sl = tc / 1000f * speed;
            // The distance covered since the previous step's start is stored as StepLength. The
            // first step counts from 0.
            var cl = diff - _prevDist;
            _prevDist = diff;
            result.StepLength = cl;
            // Steps per second from this step's start to its end: a 500 ms step gives 2.
            result.StepFreq = 1000d / (end - start);
            result.ContactLength = sl;
            result.Velocity = meanSpeed;
            result.AvgForceNPrKgBw = force;
            result.AvgPowerPrKgBw = power;
            result.Distance = diff;
            // The shift to relative times must come after all window lookups, which compare raw
            // timestamps.
            result.Start = start - TimestampOffset;
            result.End = end - TimestampOffset;
            result.IsSelected = true;

            if (prevResult != null)
            {
                // The previous result is the last one that received values; skipped results lie
                // between them in Results.
                double val1, val2;
                // The left step always goes in the numerator. A left step of 2.0 after a right
                // step of 1.8 gives ln(2.0/1.8)·100 ≈ 10.5; the reverse order gives the same
                // positive sign.
                if (result.Side == TestSide.Left)
                {
                    val1 = cl;
                    val2 = prevResult.StepLength;
                }
                else
                {
                    val1 = prevResult.StepLength;
                    val2 = cl;
                }

                result.Imbalance = Math.Log(val1 / val2) * 100d;
            }
            else
            {
                // The first step has no partner, so its imbalance is 0.
                result.Imbalance = 0d;
            }
            prevResult = result;
        }
    }

    /// <summary>
    /// Opens a new step result when a landing is accepted. The stride number grows only live, so
    /// offline replays keep the stride numbers already assigned.
    /// </summary>
    private void CreateNewResult()
    {
        if (!Offline)
        {
            _strideNumber++;
        }
        _result = new SpeedTestResult(this) { Taken = DateTime.Now };
        // Contact time runs from the valid landing to the previous takeoff. For example, a landing
        // at 1000 and a takeoff at 1120 give 120. Flight time runs from that takeoff to the
        // previous landing.
        _contactTime = _prevTakeoffTime - _validLandingTime;
        var flightTime = _prevLandingTime - _prevTakeoffTime;
        // Start holds the raw landing timestamp; RefineAnalysisResults later makes it relative.
        _result.Start = _validLandingTime;
        _result.FlightTime = flightTime;
        _result.Side = TestSide;
        _result.Stride = _strideNumber;
    }
}
