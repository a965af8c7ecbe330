/*
 * Turns force-plate samples of a jump test into state and, when a jump ends, into a stored result.
 * Samples go into _forceList and the both, left and right side buffers, and drive one of three
 * state machines chosen by the test condition: drop jump, hopping or repeated jumps, and
 * countermovement, squat or loaded jumps. It must be called once per sample and in order, since
 * every window and index refers to positions in those shared buffers. When a jump ends it decides
 * whether one or both plates carried the athlete, evaluates through CalcJump or CalcCmjShallow and
 * publishes through OnDataAvailable.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;

namespace Privivia.ObdeRex.Domain.Entities.Tests;

using System;
using global::System.Collections.Generic;
using global::System.Linq;
using Common;
using Enums;
using Events.EventArgs;
using Interfaces;
using Services.Calc;
using Castle.Core.Logging;
using Caliburn.Micro;
using Interfaces.Sensors;
using Interfaces.Template;
using Messages;
using Sensors.SoftSensors;
using Services.Tools;
using Shared;
using Template;
using TestResults;
using Point = global::System.Windows.Point;

public sealed partial class JumpTest : TestBase
{
    /// <summary>
    /// Returns false when the sample was only displayed or was dropped. That happens while
    /// _ignoreTime runs, when a baseline window is rejected, when the loaded plates change, or when
    /// the take-off fit gives no usable index. Returns true once the sample has been buffered or
    /// consumed by a state, including per-plate samples that only fill side buffers. For the last
    /// offline sample the method calls itself, so the final state runs without another sample
    /// arriving.
    /// </summary>
    private bool ProcessForcePlatform(DataReceivedEventArgs e, ITemplateUnit t)
    {
        int sampleInterval;
        float sampleIntervalSec;
        // Standard gravity in m/s². Dividing a mean force by it gives the mass used by the drop
        // and countermovement branches, and the hopping branch writes the same value inline.
        const float gravityConstant = 9.80665f;

        // Live samples not flagged for saving only update the display and touch no test state.
        // During an offline replay every sample goes on into the state machines.
        if (!e.ShouldSave && !Offline)
        {
            DisplayData(e, t);
            return false;
        }

        // The test condition picks which of the three branches below handles the sample. A
        // condition matching none of them falls through to the final return true.
        var condition = ProtocolStep.Template.Condition.TestConditionId;

        // Latches _ignoreTestStatusChange on as soon as any sample is processed. Nothing in this
        // method turns it off again.
        if (!IgnoreTestStatusChange)
        {
            _ignoreTestStatusChange = true;
        }

        // Data[0] carries the timestamp. Every window, offset and curve time below is a difference
        // of these integer timestamps.
        var timestamp = (int)e.Data[0];
        float force = 0;

        // A combined soft sensor already delivers the summed force in Data[1]. A single plate
        // delivers four channel values in Data[1] to Data[4], which are added into one force; for
        // example 180 + 190 + 185 + 180 = 735.
        if (e.Sensor is SoftSensor)
        {
            force = (float)e.Data[1];
            // Online, the sample rate is refreshed on every sample: from the force unit of the
            // combined template for a soft sensor, or from the plate's own unit otherwise.
            // Offline, _sampleRate keeps the value it already holds.
            if (!Offline)
            {
                var tu = t as CombinedTemplateUnit;
                var u = tu.TemplateUnits.FirstOrDefault(x => x.UnitType.MseId == (byte)Entities.Units.UnitTypesGroups.ForceSensor).PreferredUnit;
                if (u != null)
                {
                    _sampleRate = u.SampleRate;
                }
            }
        }
        else
        {
            force = (float)e.Data[1] + (float)e.Data[2] + (float)e.Data[3] + (float)e.Data[4];
            if (!Offline)
            {
                _sampleRate = t.PreferredUnit.SampleRate;
            }
        }


        // During recalculation, samples of a combined set arrive both as the soft sensor's sum and
        // as the individual plates. The sum goes to _bothDataBuffer. A left or right plate sample
        // is filed in its side buffer and the method returns at once, so only the summed samples
        // advance the state machines and each instant is counted once.
        if (TestStatus == TestStatuses.Recalculating)
        {
            if (_primarySensorCombined)
            {
                if (e.Sensor is SoftSensor)
                {
                    _bothDataBuffer.Add((timestamp, force));
                    IoC.Get<ILogger>().Info($"[---B---] {timestamp} > {force}");
                }
                else
                {
                    if (t.Side == BodySide.Left)
                    {
                        _leftDataBuffer.Add((timestamp, force));
                        IoC.Get<ILogger>().Info($"[---L---] {timestamp} > {force}");
                        return true;
                    }
                    else if (t.Side == BodySide.Right)
                    {
                        _rightDataBuffer.Add((timestamp, force));
                        IoC.Get<ILogger>().Info($"[---R---] {timestamp} > {force}");
                        return true;
                    }
                }
            }
            else
            {
                // Without a combined primary sensor there is one stream, so every sample goes into
                // _bothDataBuffer.
                _bothDataBuffer.Add((timestamp, force));
            }

        }
        else
        {

            // Returning true marks the plate's own sample as handled without advancing any state.
            // Its value reaches the side buffers through the soft sensor's sample instead.
            if (_primarySensorCombined && t is TemplateUnit)
            {
                // no need to save data from separate sensors (templates)
                return true;
            }

            var s = e.Sensor as SoftSensor;

            // For a live combined sample, SensorDataStrucDictionary maps each member sensor id to
            // the index of its value in e.Data. Each value is filed in the left or right buffer by
            // the side of the template unit that prefers that sensor. Ids with no matching unit,
            // and units of another side, are skipped, while the total always goes to
            // _bothDataBuffer. _canProcessData is false from the end of a drop jump until
            // ResetAll, so nothing is buffered while a result is computed.
            if (_primarySensorCombined && s != null && _canProcessData)
            {
                var template = ProtocolStep.Template;

                foreach (var kvp in s.SensorDataStrucDictionary)
                {
                    var unit = template.UnitTypes.FirstOrDefault(x => x.PreferredSensor.SensorId == kvp.Key);

                    if (unit != null)
                    {
                        var side = unit.Side;
                        var dataStrucValue = (float)e.Data[kvp.Value];

                        switch (side)
                        {
                            case BodySide.Left:
                                _leftDataBuffer.Add((timestamp, dataStrucValue));
                                break;
                            case BodySide.Right:
                                _rightDataBuffer.Add((timestamp, dataStrucValue));
                                break;
                        }
                    }
                }

                _bothDataBuffer.Add((timestamp, force));
            }
            else if (_canProcessData)
            {
                _bothDataBuffer.Add((timestamp, force));
            }
        }

        // Drop jump: the empty plate is zeroed, then the athlete lands, rebounds, lands again and
        // stands still. The states run GettingZeroState, WaitingFirstLanding, WaitingTakeOff,
        // WaitingSecondLanding, Finished and ResetAll, with at most one transition per sample.
        if (condition == TestConditionCode.Dj)
        {
            // Whole milliseconds per sample, by integer division. 1000 Hz gives 1 ms, 500 Hz gives
            // 2 ms, and 300 Hz gives 3 ms with the remainder dropped. A _sampleRate of zero throws
            // here.
            sampleInterval = 1000 / _sampleRate;
            sampleIntervalSec = sampleInterval / 1000f;

            // _ignoreTime holds the milliseconds the last result calculation took, and that much
            // incoming data is skipped, one sample interval per call. For example, a 12 ms
            // calculation at 1000 Hz drops the next 12 samples, and at 500 Hz the next 6.
            if (_ignoreTime > 0)
            {
                _ignoreTime -= sampleInterval;
                return false;
            }

            // Once zeroed, every sample is appended before the state switch. In the states below,
            // _forceList.Count is therefore one past the index of the current sample.
            if (_zeroFound && _canProcessData)
            {
                _forceList.Add(((int)e.Data[0], force));
            }

            switch (_fpJumpState)
            {
                // Zeroing averages a fixed window of unloaded samples: 400 live or 300 in a
                // replay.
                case FpJumpStates.GettingZeroState:

                    if (!_played)
                    {
                        ChangeCustomStatus("Get Ready", "Step off the force plate", TestViewLedColors.Blue, "",
                            false);
                        _played = true;
                    }

                    if (!_zeroFound)
                    {
                        var waitSamples = Offline ? 300 : 400;
                        // The sample that finds the window full only triggers the check and is not
                        // added, so the window is exactly waitSamples long. A mean over 150 means
                        // load is still on the plate, and a standard deviation over 7 means the
                        // signal has not settled. Either case empties all buffers and starts a
                        // fresh window.
                        if (_forceList.Count == waitSamples)
                        {
                            double stdDev = GenericCalc.CalculateStdDev(_forceList.ConvertAll(val => (double)val.Item2));
                            var zeroWeight = (float)_forceList.Average(a => a.Item2);

                            // The measured zero is published to the test debugger for every window
                            // checked, accepted or not.
                            _debugMessage = new MessageForTestDebugger(MessageActions.TestDebug, $"Zero is: {zeroWeight}");
                            _ = EventAggregator.PublishOnUIThreadAsync(_debugMessage);

                            if (zeroWeight > 150 || stdDev > 7)
                            {
                                _forceList.Clear();
                                _bothDataBuffer.Clear();
                                _leftDataBuffer.Clear();
                                _rightDataBuffer.Clear();

                                if (zeroWeight > 150 && !_stepOffWarned)
                                {
                                    _stepOffWarned = true;
                                }
                                return false;
                            }

                            // An accepted zero empties the buffers so the recording starts after
                            // the baseline. _zeroWeight becomes the reference for the 50-unit
                            // contact thresholds of the next two states.
                            _zeroFound = true;
                            _forceList.Clear();
                            _bothDataBuffer.Clear();
                            _leftDataBuffer.Clear();
                            _rightDataBuffer.Clear();
                            _zeroWeight = zeroWeight;
                            _fpJumpState = FpJumpStates.WaitingFirstLanding;
                            _played = false;
                        }
                        else
                        {
                            _forceList.Add((timestamp, force));
                        }
                    }
                    break;
                case FpJumpStates.WaitingFirstLanding:

                    if (!_played)
                    {
                        ChangeCustomStatus("Jump", "", TestViewLedColors.Blue);
                        _played = true;
                    }

                    // First contact is the first sample more than 50 above the zero. _landIdx1
                    // takes the count, which is one past the current sample's index. The start is
                    // placed 0.055 × _sampleRate samples earlier (55 samples at 1000 Hz) and
                    // clamped to 0, so the curve includes the approach.
                    if (force - _zeroWeight > 50)
                    {
                        _fpJumpState = FpJumpStates.WaitingTakeOff;
                        _played = false;
                        _landIdx1 = _forceList.Count;
                        _landIdx2 = 0;
                        _takeoffIdx = 0;

                        var quarterSecond = (int)(0.055f * _sampleRate);
                        _startIdx = _landIdx1 - quarterSecond;
                        if (_startIdx < 0) _startIdx = 0;

                        // Only while Results is empty does first contact set TimestampOffset.
                        // Curves and peaks are later taken from samples at or after it and shifted
                        // so this start reads as zero. The Recording status is set only live.
                        if (!Results.Any())
                        {
                            TimestampOffset = _forceList[_startIdx].Item1;
                            if (!Offline)
                                ChangeTestStatus(TestStatuses.Recording);
                        }

                        // The soft sensor's record of active plates is reset at first contact. It
                        // is read back as DataActiveSensors in Finished to decide which plates
                        // were used.
                        if (_primarySensorCombined)
                        {
                            var softSensor = (SoftSensor)ProtocolStep.Template.CombinedUnitTypes.FirstOrDefault(x => x.UnitType.MseId == (byte)Entities.Units.UnitTypesGroups.ForceSensor)?.PreferredSensor;
                            softSensor?.ResetDataActiveSensors();
                        }
                    }
                    break;
                case FpJumpStates.WaitingTakeOff:

                    if (!_played)
                    {
                        ChangeCustomStatus("Jumping", "", TestViewLedColors.Blue);
                        _played = true;
                    }

                    // Take-off is the first sample back within 50 of the zero. _waitMilliseconds
                    // is decremented once per sample, so 3 × _sampleRate allows about three
                    // seconds for the second landing; at 1000 Hz that is 3000 samples.
                    if (force - _zeroWeight < 50)
                    {
                        _fpJumpState = FpJumpStates.WaitingSecondLanding;
                        _played = false;
                        _takeoffIdx = _forceList.Count;
                        _waitMilliseconds = 3 * _sampleRate;
                    }
                    break;
                case FpJumpStates.WaitingSecondLanding:

                    // Inside the window, the first sample above 15% of _bodyWeight marks the
                    // second landing at _landIdx2, the current sample's index. It also restarts
                    // the window at two seconds of samples for settling. A later sample above 120%
                    // of _bodyWeight validates the landing and prompts the athlete to stand still.
                    if (_waitMilliseconds > 0)
                    {
                        _waitMilliseconds--;

                        if (_landIdx2 == 0)
                        {
                            if (force > _bodyWeight * 0.15)
                            {
                                _landingValidated = false;
                                _landIdx2 = _forceList.Count - 1;
                                _waitMilliseconds = 2 * _sampleRate;

                                // During recalculation the settle window is trimmed so it ends
                                // before _lastDataIndex. For example, a count of 9000, a window of
                                // 2000 and _lastDataIndex 10000 give 11000 > 10000, so the window
                                // becomes 10000 - 9000 - 1 = 999 samples.
                                if (TestStatus == TestStatuses.Recalculating)
                                {
                                    if (_forceList.Count + _waitMilliseconds > _lastDataIndex)
                                    {
                                        _waitMilliseconds = _lastDataIndex - _forceList.Count - 1;
                                    }
                                }
                            }
                        }
                        else
                        {
                            if (force > _bodyWeight * 1.2 && !_landingValidated)
                            {
                                _landingValidated = true;
                                if (!_played)
                                {
                                    ChangeCustomStatus("Stand Still", "", TestViewLedColors.Blue);
                                    _played = true;
                                }
                            }
                        }

                    }
                    else
                    {
                        // When the window runs out, an unvalidated landing clears _landIdx2, which
                        // makes Finished discard the attempt. Buffering stops and _endIdx marks
                        // the last buffered sample. Finished runs on the next sample.
                        if (!_landingValidated)
                        {
                            _landIdx2 = 0;
                        }

                        _canProcessData = false;
                        _fpJumpState = FpJumpStates.Finished;
                        _played = false;
                        _endIdx = _forceList.Count - 1;
                    }
                    break;
                case FpJumpStates.Finished:
                    try
                    {
                        // The stopwatch times the whole result calculation. That time later
                        // becomes _ignoreTime.
                        Stopwatch stopWatch = new();
                        stopWatch.Start();

                        var massInNewton = 0f;
                        var massInKg = 0f;
                        // The attempt is discarded unless the last second of samples is steady
                        // (standard deviation at most 20) and a validated second landing exists.
                        // Either failure goes to ResetAll on the next sample without a result.
                        var tmpForceList = _forceList.TakeLast(_sampleRate).ToList();

                        if (GenericCalc.CalculateStdDev(tmpForceList.ConvertAll(x => (double)x.Item2)) > 20 || _landIdx2 == 0)
                        {
                            stopWatch.Stop();
                            _fpJumpState = FpJumpStates.ResetAll;
                            return false;
                        }

                        // Live, mass is the mean of the last second of standing force divided by
                        // g, for example 735 / 9.80665 = 74.95, and it becomes UsedWeight.
                        // Offline, a mass already in _mass is kept and turned back into force.
                        // Only a zero _mass is measured from the data.
                        if (!Offline)
                        {
                            massInNewton = _forceList.TakeLast(_sampleRate).Average(x => x.Item2);
                            massInKg = massInNewton / gravityConstant;
                            _mass = massInKg;
                            UsedWeight = _mass;
                        }
                        else
                        {
                            if (_mass == 0)
                            {
                                massInNewton = _forceList.TakeLast(_sampleRate).Average(x => x.Item2);
                                _mass = massInNewton / gravityConstant;
                            }
                            else
                            {
                                massInNewton = _mass * gravityConstant;
                            }
                        }


                        if (!_played)
                        {
                            _played = true;
                        }

                        if (!Offline)
                        {
                            // A result is built only when ValidateResultStart accepts the
                            // timestamp of the start sample. Otherwise the attempt still ends with
                            // the timing and the Finished status below.
                            if (ValidateResultStart(_forceList[_startIdx].Item1))
                            {
                                var activeSensors = new List<ISensor>();
                                var sensorsCount = 1;

                                if (_primarySensorCombined)
                                {
                                    // The soft sensor lists the plates that carried load since its
                                    // record was reset at first contact. When there are two, the
                                    // side averages decide whether one of them only picked up a
                                    // trace.
                                    if (e.Sensor is SoftSensor softSensor)
                                    {
                                        activeSensors = softSensor.DataActiveSensors.Select(s => s.Value).ToList();
                                        sensorsCount = activeSensors.Count;

                                        if (sensorsCount == 2)
                                        {
                                            var averageLeft = _leftDataBuffer.Where(d => d.Item1 >= TimestampOffset)
                                                .Average(t => t.Item2);
                                            var averageRight = _rightDataBuffer.Where(d => d.Item1 >= TimestampOffset)
                                                .Average(t => t.Item2);

                                            // Compares the average left and right load from the
                                            // test start onward. Left 20 and right 700 give 100 -
                                            // 2.86 = 97.1, which is at least 95, so the left plate
                                            // is dropped and the jump counts as right only. Left
                                            // 700 and right 20 give -3400, outside 0 to 100, so
                                            // the reversed ratio 97.1 drops the right plate.
                                            // Balanced loads such as 350 and 360 give 2.8, and
                                            // both plates stay.
                                            var sensorsPercentageCoupling = 100f - (Math.Abs(averageLeft) / averageRight) * 100f;
                                            if (sensorsPercentageCoupling < 100 && sensorsPercentageCoupling >= 0)
                                            {
                                                if (sensorsPercentageCoupling >= 95f)
                                                {
                                                    var leftSensor = ProtocolStep.Template.UnitTypes.FirstOrDefault(x => x.Side == BodySide.Left)
                                                        .PreferredSensor;
                                                    if (leftSensor != null)
                                                    {
                                                        activeSensors.Remove(leftSensor);
                                                        sensorsCount = 1;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                sensorsPercentageCoupling = 100f - (averageRight / averageLeft) * 100f;
                                                if (sensorsPercentageCoupling >= 95f)
                                                {
                                                    var rightSensor = ProtocolStep.Template.UnitTypes.FirstOrDefault(x => x.Side == BodySide.Right)
                                                        .PreferredSensor;
                                                    if (rightSensor != null)
                                                    {
                                                        activeSensors.Remove(rightSensor);
                                                        sensorsCount = 1;
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    // With both plates in use, CalcJump runs on the summed curve
                                    // and on each side, sharing the sample interval and force
                                    // passed by reference. The result is then marked Both and
                                    // given the overall and per-side peaks from the test start
                                    // onward.
                                    if (sensorsCount == 2)
                                    {
                                        CalcJump(_bothDataBuffer, TestSide.Both, sensorsCount, ref sampleInterval,
                                            ref sampleIntervalSec, ref massInNewton);
                                        CalcJump(_leftDataBuffer, TestSide.Left, sensorsCount, ref sampleInterval,
                                            ref sampleIntervalSec, ref massInNewton);
                                        CalcJump(_rightDataBuffer, TestSide.Right, sensorsCount, ref sampleInterval,
                                            ref sampleIntervalSec, ref massInNewton);

                                        _result.Side = TestSide.Both;


                                        // PEAK FORCE
                                        var peakForce = _bothDataBuffer.Where(d => d.Item1 >= TimestampOffset).Max(t => t.Item2);
                                        var peakForceLeft = _leftDataBuffer.Where(d => d.Item1 >= TimestampOffset).Max(t => t.Item2);
                                        var peakForceRight = _rightDataBuffer.Where(d => d.Item1 >= TimestampOffset).Max(t => t.Item2);

                                        _result.PeakForce = peakForce;
                                        _result.PeakForceLeft = peakForceLeft;
                                        _result.PeakForceRight = peakForceRight;
                                    }
                                    else
                                    {
                                        // With one plate, the template unit that prefers that
                                        // sensor decides which side buffer supplies the peak and
                                        // the CalcJump pass. The result takes that side. If no
                                        // unit matches, nothing is evaluated here.
                                        var sensor = activeSensors.FirstOrDefault();
                                        if (sensor != null)
                                        {
                                            var stu = ProtocolStep.Template.UnitTypes.FirstOrDefault(u => u.PreferredSensor?.SensorId == sensor.SensorId);

                                            if (stu != null)
                                            {
                                                var peakForce = 0f;

                                                // PEAK FORCE LEFT
                                                if (stu.Side == BodySide.Left)
                                                {
                                                    peakForce = _leftDataBuffer.Where(d => d.Item1 >= TimestampOffset).Max(t => t.Item2);

                                                    CalcJump(_leftDataBuffer, TestSide.Left, 1, ref sampleInterval,
                                                        ref sampleIntervalSec, ref massInNewton);
                                                }
                                                else if (stu.Side == BodySide.Right)
                                                {
                                                    // PEAK FORCE RIGHT
                                                    peakForce = _rightDataBuffer.Where(d => d.Item1 >= TimestampOffset).Max(t => t.Item2);

                                                    CalcJump(_rightDataBuffer, TestSide.Right, 1, ref sampleInterval,
                                                        ref sampleIntervalSec, ref massInNewton);

                                                }

                                                _result.Side = (TestSide)stu.Side;
                                                _result.PeakForce = peakForce;
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Without a combined sensor, the single _forceList curve
                                    // supplies the peak and the jump evaluation, with the test's
                                    // configured side.
                                    var peakForce = _forceList.Where(d => d.Item1 >= TimestampOffset).Max(t => t.Item2);

                                    CalcJump(_forceList, TestSide, 1, ref sampleInterval, ref sampleIntervalSec,
                                        ref massInNewton);
                                    _result.PeakForce = peakForce;
                                }

                                // The result is stored before the height and curves are published.
                                // Each curve is taken from TimestampOffset onward and shifted by
                                // it, so time zero is the start of the first jump. The 0x02 event
                                // carries the height, and each 0x01 event carries a curve with its
                                // side.
                                Results.Add(_result);

                                OnDataAvailable(e.Sensor, new object[] { (byte)0x02, (double)_result.Height }, t);

                                if (_primarySensorCombined)
                                {
                                    if (sensorsCount == 2)
                                    {
                                        var bothData = _bothDataBuffer.Where(d => d.Item1 >= TimestampOffset)
                                            .Select(d => (d.Item1 - TimestampOffset, d.Item2)).ToList();

                                        OnDataAvailable(e.Sensor, new object[] { (byte)0x01, bothData, BodySide.Both }, t);

                                        var leftData = _leftDataBuffer.Where(d => d.Item1 >= TimestampOffset)
                                            .Select(d => (d.Item1 - TimestampOffset, d.Item2)).ToList();

                                        OnDataAvailable(e.Sensor, new object[] { (byte)0x01, leftData, BodySide.Left }, t);

                                        var rightData = _rightDataBuffer.Where(d => d.Item1 >= TimestampOffset)
                                            .Select(d => (d.Item1 - TimestampOffset, d.Item2)).ToList();

                                        OnDataAvailable(e.Sensor, new object[] { (byte)0x01, rightData, BodySide.Right }, t);
                                    }
                                    else
                                    {
                                        var sensor = activeSensors.FirstOrDefault();
                                        if (sensor != null)
                                        {
                                            var stu = ProtocolStep.Template.UnitTypes.FirstOrDefault(u => u.PreferredSensor?.SensorId == sensor.SensorId);

                                            if (stu != null)
                                            {
                                                switch (stu.Side)
                                                {
                                                    case BodySide.Left:
                                                        {
                                                            var leftData = _leftDataBuffer.Where(d => d.Item1 >= TimestampOffset)
                                                                .Select(d => (d.Item1 - TimestampOffset, d.Item2)).ToList();

                                                            OnDataAvailable(e.Sensor, new object[] { (byte)0x01, leftData, BodySide.Left }, t);
                                                        }
                                                        break;
                                                    case BodySide.Right:
                                                        {
                                                            var rightData = _rightDataBuffer.Where(d => d.Item1 >= TimestampOffset)
                                                                .Select(d => (d.Item1 - TimestampOffset, d.Item2)).ToList();

                                                            OnDataAvailable(e.Sensor, new object[] { (byte)0x01, rightData, BodySide.Right }, t);
                                                        }
                                                        break;
                                                }
                                            }
                                        }
                                    }

                                }
                                else
                                {
                                    var preData = _bothDataBuffer.Where(d => d.Item1 >= TimestampOffset)
                                        .Select(d => (d.Item1 - TimestampOffset, d.Item2)).ToList();

                                    OnDataAvailable(e.Sensor, new object[] { (byte)0x01, preData, (BodySide)TestSide }, t);
                                }
                            }
                        }
                        else if (ValidateResultStart(_forceList[_startIdx].Item1))
                        {
                            if (_primarySensorCombined)
                            {
                                // sensor count and side bravura
                                var sensorsCount = 2;
                                var activeSensors = new List<ISensor>();
                                var activeSensor = Data.FirstOrDefault(x => x.SensorId[0] == 0x01)?.TemplateUnit.PreferredSensor;
                                var inactiveSensor = Data.FirstOrDefault(x => x.SensorId[0] == 0x02)?.TemplateUnit.PreferredSensor;

                                if (activeSensor != null)
                                    activeSensors.Add(activeSensor);

                                if (inactiveSensor != null)
                                    activeSensors.Add(inactiveSensor);

                                if (e.Sensor is SoftSensor)
                                {
                                    var averageLeft = _leftDataBuffer.Where(d => d.Item1 >= TimestampOffset).Average(t => t.Item2);
                                    var averageRight = _rightDataBuffer.Where(d => d.Item1 >= TimestampOffset).Average(t => t.Item2);

                                    // Same ratio as live but without Math.Abs. Left -5 and right
                                    // 600 give 100.8, outside the range. The reversed ratio 100 -
                                    // (600 / -5) × 100 = 12100 is above 100, and the negative left
                                    // average removes the 0x01 sensor.
                                    var sensorsPercentageCoupling = 100f - (averageLeft / averageRight) * 100f;
                                    if (sensorsPercentageCoupling >= 0f && sensorsPercentageCoupling <= 100f)
                                    {
                                        if (sensorsPercentageCoupling >= 95f)
                                        {
                                            if (activeSensor != null)
                                            {
                                                activeSensors.Remove(activeSensor);
                                                sensorsCount = 1;
                                            }
                                        }
                                    }
                                    else
                                    {

                                        sensorsPercentageCoupling = 100f - (averageRight / averageLeft) * 100f;
                                        if (sensorsPercentageCoupling >= 95f && sensorsPercentageCoupling <= 100f)
                                        {
                                            if (inactiveSensor != null)
                                            {
                                                activeSensors.Remove(inactiveSensor);
                                                sensorsCount = 1;
                                            }
                                        }
                                        else if (sensorsPercentageCoupling > 100f)
                                        {
                                            if (averageLeft < 0)
                                            {
                                                if (activeSensor != null)
                                                {
                                                    activeSensors.Remove(activeSensor);
                                                    sensorsCount = 1;
                                                }
                                            }
                                            else if (averageRight < 0)
                                            {
                                                if (inactiveSensor != null)
                                                {
                                                    activeSensors.Remove(inactiveSensor);
                                                    sensorsCount = 1;
                                                }
                                            }
                                        }
                                    }
                                }


                                // Offline, two plates get the same three CalcJump passes without
                                // peak forces. A single plate gets one pass plus a peak per
                                // kilogram.
                                if (sensorsCount == 2)
                                {
                                    CalcJump(_bothDataBuffer, TestSide.Both, sensorsCount, ref sampleInterval,
                                        ref sampleIntervalSec, ref massInNewton);
                                    CalcJump(_leftDataBuffer, TestSide.Left, sensorsCount, ref sampleInterval,
                                        ref sampleIntervalSec, ref massInNewton);
                                    CalcJump(_rightDataBuffer, TestSide.Right, sensorsCount, ref sampleInterval,
                                        ref sampleIntervalSec, ref massInNewton);
                                }
                                else
                                {
                                    var sensor = activeSensors.FirstOrDefault();

                                    if (sensor != null)
                                    {
                                        var testData = Data.FirstOrDefault(s =>
                                            s.TemplateUnit.PreferredSensor?.SensorId == sensor.SensorId);

                                        var stu = testData?.TemplateUnit;

                                        if (stu != null)
                                        {
                                            var peakForcePerKgBw = 0f;

                                            switch (stu.Side)
                                            {
                                                case BodySide.Left:
                                                    CalcJump(_leftDataBuffer, TestSide.Left, 1, ref sampleInterval,
                                                        ref sampleIntervalSec, ref massInNewton);
                                                    peakForcePerKgBw = _leftDataBuffer.Where(d => d.Item1 >= TimestampOffset)
                                                        .Max(t => t.Item2);
                                                    break;
                                                case BodySide.Right:
                                                    CalcJump(_rightDataBuffer, TestSide.Right, 1, ref sampleInterval,
                                                        ref sampleIntervalSec, ref massInNewton);
                                                    peakForcePerKgBw = _rightDataBuffer.Where(d => d.Item1 >= TimestampOffset)
                                                        .Max(t => t.Item2);
                                                    break;
                                            }

                                            _result.Side = (TestSide)stu.Side;
                                            // Peak force per kilogram is the side's peak from the
                                            // test start divided by _mass, for example 1800 /
                                            // 74.95 = 24.0.
                                            _result.PeakForcePerKgBw = peakForcePerKgBw / _mass;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                CalcJump(_forceList, TestSide, 1, ref sampleInterval, ref sampleIntervalSec,
                                    ref massInNewton);
                            }

                            // Offline results go into _recalculatedResults, whereas live ones went
                            // into Results above.
                            _recalculatedResults.Add(_result);
                        }

                        // The calculation time becomes _ignoreTime, so that many milliseconds of
                        // incoming samples are skipped before ResetAll runs.
                        stopWatch.Stop();
                        _ignoreTime = stopWatch.ElapsedMilliseconds;

                        ChangeCustomStatus("Finished", "You can Save, Reset or try again.", TestViewLedColors.Blue);
                    }
                    catch (Exception ex)
                    {
                        // Any failure is reported as a calculation error and logged; for example,
                        // an empty side buffer makes Average or Max throw.
                        ChangeCustomStatus("Test error", "Calculation of results failed.", TestViewLedColors.Red);
                        IoC.Get<ILogger>().Warn(ex.Message);
                    }
                    finally
                    {
                        // Always moves to ResetAll, so the next processed sample clears everything
                        // whether or not a result was made.
                        _fpJumpState = FpJumpStates.ResetAll;
                    }

                    break;
                // Empties every buffer and index, re-enables buffering and returns to
                // GettingZeroState, so each drop jump needs a new unloaded baseline.
                case FpJumpStates.ResetAll:
                    _forceList.Clear();
                    _bothDataBuffer.Clear();
                    _leftDataBuffer.Clear();
                    _rightDataBuffer.Clear();
                    _zeroFound = false;
                    _stepOffWarned = false;
                    _canProcessData = true;
                    _landIdx1 = 0;
                    _landIdx2 = 0;
                    _takeoffIdx = 0;
                    _endIdx = 0;
                    _fpJumpState = FpJumpStates.GettingZeroState;
                    break;
            }

            return true;
        }

        // Hopping and repeated jumps: the weight is taken once, then every contact followed by a
        // take-off is scored from its contact time and impulse. _stateH runs 0 weighing, 1 waiting
        // for contact, 2 on the plate waiting for take-off, and 3 scoring. Every sample is
        // appended to _forceList before the switch.
        if (condition is TestConditionCode.H or TestConditionCode.Rj)
        {
            var sampleIntervalMs = 1000 / _sampleRate;

            _forceList.Add((timestamp, force));


            switch (_stateH)
            {
                case 0:
                    if (!Offline)
                    {
                        if (!_played)
                        {
                            _played = true;
                            ChangeCustomStatus(Translation.TranslateString("GetReady"), "Stand on force plate(s)",
                                TestViewLedColors.Blue, "", false);
                        }

                        // Weighing needs one second of samples. A mean under 150 means the plate
                        // is unloaded and a standard deviation over 7 means the body is not still;
                        // both empty the list for a fresh window. For example, 1000 samples
                        // averaging 735 with deviation 3 give _bWN 735 and _bWkg 74.95.
                        if (_forceList.Count >= _sampleRate)
                        {
                            double stdDev = GenericCalc.CalculateStdDev(_forceList.ConvertAll(val => (double)val.Item2));

                            var bodyWeight = _forceList.Average(a => a.Item2);

                            if (bodyWeight < 150)
                            {
                                _forceList.Clear();
                            }
                            else if (stdDev > 7)
                            {
                                if (!_stepOffWarned)
                                {
                                    _stepOffWarned = true;
                                }

                                _forceList.Clear();
                            }
                            else
                            {
                                _bWN = bodyWeight;
                                _bWkg = _bWN / Constants.GRAVITY;


                                UsedWeight = _bWkg;
                                ChangeCustomStatus("Jump Now", "", TestViewLedColors.Blue);

                                _forceList.Clear();

                                _stateH = 1;

                                if (_primarySensorCombined)
                                {
                                    var softSensor = (SoftSensor)ProtocolStep.Template.CombinedUnitTypes.FirstOrDefault(x => x.UnitType.MseId == (byte)Entities.Units.UnitTypesGroups.ForceSensor)?.PreferredSensor;
                                    softSensor?.ResetDataActiveSensors();
                                }
                            }
                        }
                    }
                    else
                    {
                        // Offline the weighing is not repeated, so _bWN must already hold a value.
                        // The replay starts waiting for contact at the first sample under 15% of
                        // it.
                        if (force < _bWN * 0.15)
                        {
                            _stateH = 1;
                        }
                    }
                    break;
                case 1:

                    // A contact counts only when force exceeds 130% of _bWN, which is above 955.5
                    // for 735. Its start is found by searching back for the last sample under 15%
                    // of _bWN, so contact time includes the rising edge. If none is found, the
                    // start is 0.
                    if (force > _bWN * 1.3)
                    {
                        _stateH = 2;
                        _activeSensorsChecked = false;
                        _landIdx1 = _forceList.FindLastIndex(x => x.Item2 < _bWN * 0.15f);
                        _landIdx1 = _landIdx1 < 0 ? 0 : _landIdx1;
                        _startIdx = _landIdx1;


                        // While _jumpNumber is 0, a contact only primes the sequence. The contact
                        // scored as jump 1 fixes TimestampOffset and the start time. From then on
                        // each contact gets a result object with Start relative to the offset.
                        if (_jumpNumber == 1)
                        {
                            TestStartTime = DateTime.Now;
                            TimestampOffset = _forceList[_startIdx].Item1;
                            _testIsRunning = true;
                            IoC.Get<ILogger>().InfoFormat("Timestamp offset is {0}", TimestampOffset);
                        }

                        if (_jumpNumber > 0)
                        {

                            _result = new JumpTestResult(this)
                            {
                                Start = _forceList[_startIdx].Item1 - TimestampOffset,
                                Side = TestSide,
                                Taken = DateTime.Now
                            };
                        }
                    }

                    break;
                case 2:

                    #region side


                    // Plate checks run while the athlete is on the plate. For the first scored
                    // jump, DataActiveSensors goes through the same 95% coupling rule as the drop
                    // jump, and the survivors are kept in _activeSensors. Later jumps must show
                    // the same plates: a one-plate test that sees another count or plate abandons
                    // the contact by returning to state 1. A two-plate test that sees a different
                    // count drops the sample.
                    if (!_activeSensorsChecked && !Offline)
                    {
                        if (_result != null && _primarySensorCombined)
                        {
                            if (!Results.Any())
                            {
                                _activeSensorsChecked = true;
                                _activeSensors = new List<ISensor>();
                                var sensorsCount = 1;

                                if (e.Sensor is SoftSensor s)
                                {
                                    _activeSensors = s.DataActiveSensors.Select(x => x.Value).ToList();
                                    sensorsCount = _activeSensors.Count;
                                }

                                if (sensorsCount == 2)
                                {
                                    var averageLeft = _leftDataBuffer.Where(d => d.Item1 >= TimestampOffset)
                                        .Average(t => t.Item2);
                                    var averageRight = _rightDataBuffer.Where(d => d.Item1 >= TimestampOffset)
                                        .Average(t => t.Item2);

                                    var sensorsPercentageCoupling = 100f - (Math.Abs(averageLeft) / averageRight) * 100f;
                                    if (sensorsPercentageCoupling < 100 && sensorsPercentageCoupling >= 0)
                                    {
                                        if (sensorsPercentageCoupling >= 95f)
                                        {
                                            var leftSensor = ProtocolStep.Template.UnitTypes.FirstOrDefault(x => x.Side == BodySide.Left)
                                                .PreferredSensor;
                                            if (leftSensor != null)
                                            {
                                                _activeSensors.Remove(leftSensor);
                                                sensorsCount = 1;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        sensorsPercentageCoupling = 100f - (averageRight / averageLeft) * 100f;
                                        if (sensorsPercentageCoupling >= 95f)
                                        {
                                            var rightSensor = ProtocolStep.Template.UnitTypes.FirstOrDefault(x => x.Side == BodySide.Right)
                                                .PreferredSensor;
                                            if (rightSensor != null)
                                            {
                                                _activeSensors.Remove(rightSensor);
                                                sensorsCount = 1;
                                            }
                                        }
                                    }
                                }

                                if (sensorsCount == 2)
                                {
                                    _result.Side = TestSide.Both;
                                }
                                else
                                {
                                    var sensor = _activeSensors.FirstOrDefault();
                                    if (sensor != null)
                                    {
                                        var stu = ProtocolStep.Template.UnitTypes.FirstOrDefault(u => u.PreferredSensor?.SensorId == sensor.SensorId);

                                        if (stu != null)
                                        {
                                            _result.Side = (TestSide)stu.Side;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // This branch never sets _activeSensorsChecked, so it repeats on
                                // every contact sample. While a two-plate test sees a different
                                // count, each sample returns before the take-off check below.
                                if (e.Sensor is SoftSensor s)
                                {
                                    var sensorsCount = _activeSensors.Count;
                                    if (sensorsCount == 1)
                                    {
                                        if (s.DataActiveSensors.Count != 1)
                                        {
                                            _stateH = 1;
                                            return false;
                                        }

                                        if (s.DataActiveSensors.Select(x => x.Value).First() !=
                                            _activeSensors.First())
                                        {
                                            _stateH = 1;
                                            return false;
                                        }

                                        var sensor = _activeSensors.FirstOrDefault();
                                        if (sensor != null)
                                        {
                                            var stu = ProtocolStep.Template.UnitTypes.FirstOrDefault(u =>
                                                u.PreferredSensor?.SensorId == sensor.SensorId);

                                            if (stu != null)
                                            {
                                                _result.Side = (TestSide)stu.Side;
                                            }
                                        }
                                    }
                                    else if (sensorsCount == 2)
                                    {
                                        if (s.DataActiveSensors.Count != 2)
                                        {
                                            return false;
                                        }

                                        _result.Side = TestSide.Both;
                                    }
                                }
                            }
                        }
                    }


                    #endregion

                    // Take-off is the first contact sample under 5% of _bWN. On the last sample of
                    // a replay the method re-enters with the same sample, so state 3 scores this
                    // contact at once. That call appends the sample to _forceList a second time.
                    if (force < _bWN * 0.05f)
                    {
                        _stateH = 3;
                        _takeoffIdx = _forceList.Count - 1;

                        if (Offline && e.LastValue)
                        {
                            ProcessForcePlatform(e, t);
                        }
                    }

                    break;
                // Scoring runs on the sample after take-off and always returns to state 1 for the
                // next contact. Contact time is the sample count times the interval, for example
                // 250 samples at 1 ms = 250 ms.
                case 3:
                    _stateH = 1;
                    var tflms = (_takeoffIdx - _landIdx1) * sampleIntervalMs;
                    var tfs = tflms / 1000f;

                    // Copies the contact force samples from _landIdx1 up to, but excluding,
                    // _takeoffIdx so they can be averaged.
                    var arr = new float[_takeoffIdx - _landIdx1];
                    _forceList.Select(x => x.Item2).ToList().CopyTo(_landIdx1, arr, 0, _takeoffIdx - _landIdx1);
                    // Mean net force times contact time over mass is the velocity gained on the
                    // plate, and half of it is used as the take-off velocity. 100 · v² / 19.6133,
                    // where 19.6133 = 2 × 9.80665, turns it into centimetres. For example, 0.25 s,
                    // mean 1935, _bWN 735 and _bWkg 74.95 give v = 0.25 × 1200 / 2 / 74.95 = 2.00
                    // and a height of 20.4 cm.
                    var hcg = (tflms / 1000f) * (arr.Average() - _bWN) / 2f / _bWkg;
                    var _jumpHeight = 100f * (hcg * hcg) / 19.6133f;


                    // Only contacts after the priming one that reach more than 2.0 cm are scored.
                    // Lower ones leave _jumpNumber unchanged.
                    if (_jumpNumber > 0 && _jumpHeight > 2.0f)
                    {
                        _result.End = _forceList[_takeoffIdx].Item1 - TimestampOffset;
                        _result.Height = _jumpHeight;
                        _result.ContactTime = tflms;

                        // previous C# method used math.round (1123.04 >> 1123 ili 1123.71 >> 1124), new int(1123.04) would leave 1123)
                        _result.FlightTime = (float)Math.Round(Math.Sqrt(8 * _jumpHeight / 100 / Constants.GRAVITY) * 1000);
                        // Scales tf × (tc + tf) / (4 × tc), in seconds, by 96.17039. A 408 ms
                        // flight and 250 ms contact give 96.17 × 0.408 × 0.658 / 1.0 = 25.8.
                        _result.PowerPerKgBw = 96.17039f * _result.FlightTime / 1000 * (_result.ContactTime / 1000 + _result.FlightTime / 1000) / (4 * _result.ContactTime / 1000);
                        // CalcHoppingStiffness receives _bodyWeight and the contact and flight
                        // times in seconds, and its value is divided by 1000.
                        _result.Stiffness = (float)JumpCalc.CalcHoppingStiffness(_bodyWeight, tfs, _result.FlightTime / 1000) / 1000f;
                        // HcIndex is height per second of contact, 20.4 / 0.25 = 81.6. Dri and
                        // DropHeight use the previous scored hop's height, after which
                        // _previousHcg takes this hop's height. The first scored hop uses whatever
                        // _previousHcg already held.
                        _result.HcIndex = _jumpHeight / (tflms / 1000f);
                        _result.Dri = (_jumpHeight + _previousHcg) / (gravityConstant * tfs * tfs);
                        _result.DropHeight = _previousHcg;
                        _previousHcg = _jumpHeight;

                        // Live, the result is stored and the height published only if
                        // ValidateResultStart accepts the contact start. _jumpNumber still
                        // advances either way, so rejected hops count.
                        if (!Offline)
                        {
                            if (ValidateResultStart(_forceList[_startIdx].Item1))
                            {
                                Results.Add(_result);
                                OnDataAvailable(e.Sensor, new object[] { (byte)0x02, (double)_result.Height }, t);
                            }

                            if (Results.Count == 1)
                            {
                                ChangeCustomStatus("Jumping", "", TestViewLedColors.Blue);
                            }
                        }
                        else if (ValidateResultStart(_forceList[_startIdx].Item1))
                        {
                            _recalculatedResults.Add(_result);
                        }

                        _jumpNumber++;
                    }

                    // After the priming contact, a 0x03 event is raised once and the counter moves
                    // to 1, so the next qualifying contact is scored.
                    if (_jumpNumber == 0)
                    {
                        OnDataAvailable(e.Sensor, new object[] { (byte)0x03 }, t);
                        _jumpNumber++;
                    }

                    break;
            }

            return true;
        }

        // Countermovement, squat and loaded jumps: the athlete stands still to be weighed, jumps,
        // lands and stands again, and the movement is evaluated by integrating net force. The
        // states run GetReadytState, WaitingMovementStart, WaitingFirstLanding, AccumulateJumpData
        // and Finished.
        if (condition is TestConditionCode.Cmj or TestConditionCode.Sj or TestConditionCode.Lj)
        {
            sampleInterval = 1000 / _sampleRate;
            sampleIntervalSec = sampleInterval / 1000f;

            // Skips samples after a calculation, the same way as the drop jump.
            if (_ignoreTime > 0)
            {
                _ignoreTime -= sampleInterval;
                return false;
            }

            // Raw samples enter _forceList only after the weighing is accepted. Before that,
            // GetReadytState fills the list with the sensor's moving-average values.
            if (_readyToJump)
            {
                _forceList.Add((timestamp, force));
            }

            var sensorSource = e.Sensor;
            _movAvgForce = sensorSource.MovAvgForce;

            switch (_fpJumpState)
            {
                case FpJumpStates.GetReadytState:

                    if (!_played)
                    {
                        _played = true;
                        ChangeCustomStatus(Translation.TranslateString("GetReady"), "Stand on force plate(s)",
                            TestViewLedColors.Blue, "", false);
                    }

                    if (!_readyToJump)
                    {
                        // Weighing needs exactly one second of samples, and the sample that
                        // completes the window triggers the check. A mean under 150 or a standard
                        // deviation over 8 rejects the window and clears the list. A deviation
                        // over 3 also latches _stepOffWarned, and the soft sensor's plate record
                        // is reset for the next window.
                        if (_forceList.Count == _sampleRate)
                        {
                            double stdDev = GenericCalc.CalculateStdDev(_forceList.ConvertAll(val => (double)val.Item2));

                            var detectedWeight = (float)_forceList.Average(a => a.Item2);

                            if (detectedWeight < 150 || stdDev > 8)
                            {
                                _forceList.Clear();

                                if (stdDev > 3 && !_stepOffWarned)
                                {
                                    _stepOffWarned = true;
                                }

                                if (_primarySensorCombined)
                                {
                                    var softSensor = (SoftSensor)ProtocolStep.Template.CombinedUnitTypes.FirstOrDefault(x => x.UnitType.MseId == (byte)Entities.Units.UnitTypesGroups.ForceSensor)?.PreferredSensor;
                                    softSensor?.ResetDataActiveSensors();
                                }

                                return false;
                            }

                            // An accepted window sets body weight and mass (735 / 9.80665 = 74.95
                            // kg), clears every buffer for the jump recording and arms
                            // _readyToJump. The plates loaded now are kept in _activeSensors as
                            // the stance reference before the soft sensor's record is reset.
                            _detectedWeight = detectedWeight;
                            _bodyWeight = _detectedWeight;
                            _mass = _bodyWeight / Constants.GRAVITY;

                            _fpJumpState = FpJumpStates.WaitingMovementStart;
                            _startIdx = 0;
                            _waitMilliseconds = 0;
                            _landingValidated = false;
                            _stepOffWarned = false;
                            _readyToJump = true;
                            _played = false;
                            _jumped = false;
                            _forceList.Clear();
                            _bothDataBuffer.Clear();
                            _leftDataBuffer.Clear();
                            _rightDataBuffer.Clear();
                            _takeoffValidating = false;

                            if (e.Sensor is SoftSensor s)
                            {
                                _activeSensors = s.DataActiveSensors.Select(x => x.Value).ToList();
                            }

                            if (_primarySensorCombined)
                            {
                                var softSensor = (SoftSensor)ProtocolStep.Template.CombinedUnitTypes.FirstOrDefault(x => x.UnitType.MseId == (byte)Entities.Units.UnitTypesGroups.ForceSensor)?.PreferredSensor;
                                softSensor?.ResetDataActiveSensors();
                            }
                        }
                        else
                        {
                            // Until the window is full, the smoothed force is collected rather
                            // than the raw sample.
                            _forceList.Add((_movAvgTimestamp, _movAvgForce));

                            // protection from overload
                            if (_forceList.Count > _sampleRate)
                            {
                                _forceList.Clear();
                                _bothDataBuffer.Clear();
                                _leftDataBuffer.Clear();
                                _rightDataBuffer.Clear();
                            }
                        }
                    }

                    break;
                case FpJumpStates.WaitingMovementStart:

                    if (!_played)
                    {
                        ChangeCustomStatus(Translation.TranslateString("Jump"), "", TestViewLedColors.Blue);
                        _played = true;
                    }

                    // A sample above 120% of body weight marks the push-off as started. Until
                    // then, a live soft sensor that reports a plate outside the stance reference
                    // sends the test back to weighing. An empty plate list only drops the sample,
                    // which is already in _forceList.
                    if (force > _bodyWeight * 1.2)
                    {
                        _jumped = true;
                    }
                    else
                    {
                        if (e.Sensor is SoftSensor s && !_jumped && !Offline)
                        {
                            var x = s.DataActiveSensors.ToList();
                            if (x.Count == 0)
                            {
                                return false;
                            }
                            foreach (var c in x.Select(x => x.Value))
                            {
                                if (!_activeSensors.Contains(c))
                                {
                                    _fpJumpState = FpJumpStates.GetReadytState;
                                    _played = false;
                                    _readyToJump = false;
                                    _forceList.Clear();
                                    _bothDataBuffer.Clear();
                                    _leftDataBuffer.Clear();
                                    _rightDataBuffer.Clear();
                                    return false;
                                }
                            }
                        }
                    }

                    // Every sample above 15% of body weight refills the countdown to 1000, so it
                    // runs out only after about a second continuously below that level. Leaving
                    // the plate that long without a confirmed take-off restarts the weighing.
                    if (force > _bodyWeight * 0.15)
                    {
                        _waitMilliseconds = 1000;
                    }

                    _waitMilliseconds -= sampleInterval;

                    if (_waitMilliseconds <= 0)
                    {
                        _fpJumpState = FpJumpStates.GetReadytState;
                        _played = false;
                        _readyToJump = false;
                        _forceList.Clear();
                        _bothDataBuffer.Clear();
                        _leftDataBuffer.Clear();
                        _rightDataBuffer.Clear();
                    }

                    // A take-off candidate is the first sample under 10 after push-off. It keeps
                    // its index, the peak force so far and a fresh 1000 ms landing window, and
                    // sets Recording unless recalculating. _tmpTimeStamp starts the confirmation
                    // below.
                    if (force < 10 && _jumped && !_takeoffValidating)
                    {
                        _takeoffIdx = _forceList.Count - 1;
                        _peakForce = _forceList.Max(x => x.Item2);
                        _waitMilliseconds = 1000;
                        _landIdx1 = 0;
                        _played = false;

                        if (TestStatusses != TestStatuses.Recalculating)
                        {
                            TestStatusses = TestStatuses.Recording;
                        }

                        _takeoffValidating = true;
                        _tmpTimeStamp = timestamp;
                    }

                    // More than 100 timestamp units after the candidate, a force above 20 means
                    // contact came back, so the candidate is dropped and a later dip can start a
                    // new one. Otherwise take-off is confirmed. The landing window has kept
                    // counting since the candidate, so about 900 ms remain at 1 ms per sample.
                    if (_takeoffValidating && timestamp - _tmpTimeStamp > 100)
                    {
                        if (force > 20)
                        {
                            _takeoffValidating = false;
                        }
                        else
                        {
                            _fpJumpState = FpJumpStates.WaitingFirstLanding;
                        }
                    }


                    break;
                case FpJumpStates.WaitingFirstLanding:

                    // Landing is searched within what is left of the window. The first sample
                    // above 15% of body weight sets _landIdx1 to its own index, and a later sample
                    // above 120% validates it and asks the athlete to stand still.
                    if (_waitMilliseconds > 0)
                    {
                        _waitMilliseconds -= sampleInterval;

                        if (_landIdx1 == 0)
                        {
                            if (force > _bodyWeight * 0.15)
                            {
                                _landingValidated = false;
                                _landIdx1 = _forceList.Count - 1;
                            }
                        }
                        else
                        {
                            if (force > _bodyWeight * 1.2 && !_landingValidated)
                            {
                                _landingValidated = true;
                                if (!_played)
                                {
                                    ChangeCustomStatus(Translation.TranslateString("StandStill"), null,
                                        TestViewLedColors.Blue);
                                    _played = true;
                                }
                            }
                        }
                    }
                    else
                    {
                        // After the window, a validated landing is checked live against the stance
                        // plates. A different plate count, or a plate not loaded at stance,
                        // finishes with _landIdx1 cleared and a logged error. A good landing
                        // collects 100 ms more data, and an unvalidated one finishes at once.
                        if (_landingValidated)
                        {
                            if (e.Sensor is SoftSensor s && !Offline)
                            {
                                var currentActiveSensors = s.DataActiveSensors.ToList();
                                if (_activeSensors.Count != currentActiveSensors.Count)
                                {
                                    _landIdx1 = 0;
                                    _endIdx = _forceList.Count - 1;
                                    _fpJumpState = FpJumpStates.Finished;
                                    IoC.Get<ILogger>().Info("Landing error; count mismatch");
                                    return true;
                                }
                                else
                                {
                                    foreach (var add in currentActiveSensors.Select(x => x.Value))
                                    {
                                        if (!_activeSensors.Contains(add))
                                        {
                                            _landIdx1 = 0;
                                            _endIdx = _forceList.Count - 1;
                                            _fpJumpState = FpJumpStates.Finished;
                                            IoC.Get<ILogger>().Info("Landing error; sensor mismatch");
                                            return true;
                                        }
                                    }
                                }
                            }

                            _waitMilliseconds = 100;
                            _fpJumpState = FpJumpStates.AccumulateJumpData;
                        }
                        else
                        {
                            _landIdx1 = 0;
                            _endIdx = _forceList.Count - 1;
                            _fpJumpState = FpJumpStates.Finished;
                        }
                    }

                    break;

                case FpJumpStates.AccumulateJumpData:
                    // Live, 100 ms of samples after landing are still collected, then Finished
                    // runs on the following sample. Offline, only the replay's last value ends the
                    // collection, and the method re-enters so Finished computes without waiting
                    // for another sample.
                    if (!Offline)
                    {
                        if (_waitMilliseconds > 0)
                        {
                            _waitMilliseconds -= sampleInterval;
                        }
                        else
                        {
                            _waitMilliseconds = 0;
                            _played = false;
                            _endIdx = _forceList.Count - 1;
                            _fpJumpState = FpJumpStates.Finished;
                        }
                    }
                    else
                    {
                        if (e.LastValue)
                        {
                            _waitMilliseconds = 0;
                            _played = false;
                            _endIdx = _forceList.Count - 1;
                            _fpJumpState = FpJumpStates.Finished;
                            ProcessForcePlatform(e, t);
                        }

                    }

                    break;
                case FpJumpStates.Finished:
                    // New data is blocked while the result is computed. The finally block releases
                    // it whether or not the calculation succeeds.
                    CanAddNewData = false;
                    try
                    {
                        // Sorted by timestamp, because every index search and integration below
                        // assumes time order.
                        _forceList = _forceList.OrderBy(d => d.Item1).ToList();

                        var firstItem = _forceList.First();
                        var lastItem = _forceList.Last();

                        if (!Offline)
                        {
                            IoC.Get<ILogger>()
                                .Info($"Online force list range is {firstItem.Item1} - {lastItem.Item1}");
                        }
                        else
                        {
                            IoC.Get<ILogger>()
                                .Info($"Offline force list range is {firstItem.Item1} - {lastItem.Item1}");
                        }

                        Stopwatch stopWatch = new();
                        stopWatch.Start();

                        // The state returns to weighing before any early exit, so the curve-fit
                        // exits below also restart with a new weighing on the next sample.
                        _readyToJump = false;
                        _fpJumpState = FpJumpStates.GetReadytState;
                        _played = false;
                        _mass = _bodyWeight / gravityConstant;

                        // For a loaded jump, ExternalLoad is subtracted from the measured mass to
                        // give UsedWeight, for example 95 - 20 = 75. Other conditions use the
                        // measured mass.
                        UsedWeight = condition == TestConditionCode.Lj ? _mass - ExternalLoad : _mass;

                        // One tenth of the rate by integer division (100 samples at 1000 Hz, 25 at
                        // 256 Hz). It is both the moving-average window and the look-back applied
                        // once movement is found.
                        var oneTenthSecond = _sampleRate / 10;
                        var mavgFilter = new MovingAverage(oneTenthSecond);

                        _startIdx = 0;
                        _conEndIdx = 0;

                        // The search starts at the first sample at least 1200 timestamp units
                        // before take-off, found by walking back. If the recording is shorter,
                        // _startIdx stays 0.
                        var currentTimestamp = _forceList[_takeoffIdx].Item1;

                        for (var i = _takeoffIdx; i > 0; i--)
                        {
                            if (currentTimestamp - _forceList[i].Item1 >= 1200)
                            {
                                _startIdx = i;
                                break;
                            }
                        }



                        // Movement onset is the first sample, after at least one full averaging
                        // window, where the smoothed force leaves body weight by more than a
                        // fiftieth of it (14.7 for 735). The start moves one window earlier so the
                        // onset is included. If no sample qualifies, the start stays at the 1200
                        // look-back.
                        for (var i = _startIdx; i < _takeoffIdx; i++)
                        {
                            var forceValue = mavgFilter.UpdateMovingAverage(_forceList[i].Item2);

                            if (i - _startIdx >= oneTenthSecond && Math.Abs(forceValue - _bodyWeight) > _bodyWeight / 50)
                            {
                                _startIdx = i - oneTenthSecond;
                                break;
                            }
                        }

                        var forceCurve = new List<float>();
                        var velocityCurve = new List<float>();
                        var distanceCurve = new List<float>();
                        var accel = 0f;
                        var velo = 0f;
                        var disp = 0f;
                        var oldVelocity = 0f;
                        var minVelocity = 1000f;
                        var maxVelocity = -1000f;
                        var minDisplacement = 1000f;

                        // Net acceleration, (force - body weight) / mass, is integrated step by
                        // step into velocity and displacement from the start to take-off. The loop
                        // keeps the indices of the highest and lowest velocity and of the lowest
                        // displacement. For example, a force of 1200 at 735 and 74.95 kg gives 6.2
                        // m/s², adding 0.0062 m/s per 1 ms sample.
                        for (var i = _startIdx; i <= _takeoffIdx; i++)
                        {
                            accel = (_forceList[i].Item2 - _bodyWeight) / _mass;
                            velo += accel * sampleIntervalSec - oldVelocity;
                            disp += velo * sampleIntervalSec;

                            forceCurve.Add(accel);
                            velocityCurve.Add(velo);
                            distanceCurve.Add(disp);

                            if (velo > maxVelocity)
                            {
                                maxVelocity = velo;
                                _maxVelIdx = i;
                            }

                            if (velo < minVelocity)
                            {
                                minVelocity = velo;
                                _minVelIdx = i;
                            }

                            if (disp < minDisplacement)
                            {
                                minDisplacement = disp;
                                _minDisplIdx = i;
                            }
                        }

                        // TrueHeight is the largest displacement of that integration, in
                        // centimetres.
                        var trueHeight = distanceCurve.Max() * 100;
                        var m = new MessageForTestDebugger(MessageActions.TestDebug);
                        var eventAggregator = IoC.Get<IEventAggregator>();

                        // Every buffered sample is published to the test debugger as text before
                        // the fit.
                        m.Parameters = new object[] { string.Join(Environment.NewLine, _forceList.Select(item => item.ToString())) };
                        _ = eventAggregator.PublishOnUIThreadAsync(m);

                        // The four samples just before take-off, with their index as x and force
                        // as y, go to CurveFit.BestFit. With fewer than four samples before
                        // take-off the index goes negative, and the exception is caught below.
                        var polypoints = new Collection<Point>();
                        for (var i = _takeoffIdx - 4; i < _takeoffIdx; i++)
                        {
                            polypoints.Add(new Point(i, _forceList[i].Item2));
                        }

                        var coefficients = CurveFit.BestFit(polypoints);
                        // A zero first coefficient, or a ratio below 1, ends the calculation
                        // without a result and without updating _ignoreTime. On the next sample,
                        // weighing finds more than one second of samples left in _forceList, and
                        // its overload check clears all buffers.
                        if (coefficients[0] == 0)
                        {
                            return false;
                        }

                        // The negated ratio of the two coefficients, rounded to one decimal, is
                        // used as the last index of the take-off integration. It is clamped to the
                        // last buffered sample.
                        var crossZeroTime = -1 * Math.Round(coefficients[0] / coefficients[1], 1);

                        if (crossZeroTime < 1)
                        {
                            return false;
                        }

                        if (crossZeroTime > _forceList.Count - 1)
                        {
                            crossZeroTime = _forceList.Count - 1;
                        }

                        double takeoffVelocity = 0;

                        var possibleJumpStartedTimeStamp = 0;

                        // Summing net acceleration times the interval from the start up to that
                        // index gives the take-off velocity. The loop also leaves
                        // possibleJumpStartedTimeStamp at the timestamp of the last index it
                        // visits. While Results is empty, TimestampOffset takes the start sample's
                        // timestamp.
                        for (var i = _startIdx; i <= crossZeroTime; i++)
                        {
                            takeoffVelocity += sampleIntervalSec * (_forceList[i].Item2 - _bodyWeight) / _mass;

                            possibleJumpStartedTimeStamp = _forceList[i].Item1;

                            if (Results.Count == 0 && i == _startIdx)
                            {
                                TimestampOffset = _forceList[i].Item1;
                            }
                        }

                        // Height is v²/(2g) in centimetres and flight time is 2v/g in
                        // milliseconds. A take-off velocity of 2.5 m/s gives 6.25 / 19.6133 × 100
                        // = 31.9 cm and 2000 × 2.5 / 9.80665 = 509.8 ms.
                        var hcg = takeoffVelocity * takeoffVelocity / (gravityConstant * 2) * 100;
                        var flightTime = 2000 * takeoffVelocity / gravityConstant;
                        // Walking back from take-off, each step's velocity change is subtracted
                        // from the take-off velocity. The first index where no more than 0.001
                        // remains becomes _eccConIdx, and rsi holds the time from there to
                        // take-off (300 samples at 1 ms = 300 ms). The walk then continues to the
                        // first sample at or under body weight, and the index after it becomes
                        // _eccStartIdx.
                        var timeWork = takeoffVelocity;
                        var rsi = 0f;

                        _eccConIdx = 0;
                        for (var i = _takeoffIdx; i >= _startIdx; i--)
                        {
                            accel = (_forceList[i].Item2 - _bodyWeight) / _mass;
                            timeWork -= accel * sampleIntervalSec;
                            if (timeWork <= 0.001 && _eccConIdx < 1)
                            {
                                rsi = (_takeoffIdx - i) * sampleInterval;
                                _eccConIdx = i;
                            }

                            if (_eccConIdx > 0 && _forceList[i].Item2 <= _bodyWeight)
                            {
                                _eccStartIdx = i + 1;
                                break;
                            }

                        }

                        // Integrates again from _eccConIdx to take-off, and cmj is the span of
                        // that displacement. The power value divides body weight times the span by
                        // rsi in seconds and by mass: 735 × 0.4 / 0.3 / 74.95 = 13.1.
                        accel = 0;
                        velo = 0;
                        disp = 0;

                        forceCurve.Clear();
                        velocityCurve.Clear();
                        distanceCurve.Clear();
                        for (var i = _eccConIdx; i <= _takeoffIdx; i++)
                        {
                            accel = (_forceList[i].Item2 - _bodyWeight) / _mass;
                            velo += accel * sampleIntervalSec;
                            disp += velo * sampleIntervalSec;

                            forceCurve.Add(accel);
                            velocityCurve.Add(velo);
                            distanceCurve.Add(disp);
                        }

                        var cmj = distanceCurve.Max() - distanceCurve.Min();
                        var peakPower = _bodyWeight * cmj / (rsi / 1000) / _mass;

                        // sideTargetTime is the jump's start plus its flight time. A result is
                        // made only when the start is at least 2000 timestamp units after the
                        // previous result's sideTargetTime and the height exceeds 1 cm.
                        var sideTargetTime = possibleJumpStartedTimeStamp + (int)flightTime;
                        var endTimeStamp = _forceList[_endIdx].Item1;

                        if (possibleJumpStartedTimeStamp - _lastFallTimestamp >= 2000 && hcg > 1d)
                        {
                            _result = new JumpTestResult(this)
                            {
                                Start = possibleJumpStartedTimeStamp - TimestampOffset,
                                End = endTimeStamp - TimestampOffset,
                                Height = (float)hcg,
                                FlightTime = (float)flightTime,
                                TrueHeight = trueHeight,
                                UserWeight = UsedWeight,
                                PowerPerKgBw = peakPower,
                                Side = TestSide,
                                Taken = DateTime.Now,
                                LinkId = Guid.NewGuid(),
                                ExternalLoad = ExternalLoad
                            };

                            // Velocity extremes come from the first integration, and the take-off
                            // timestamp is stored unshifted.
                            _result.MaxVel = maxVelocity;
                            _result.MinVel = minVelocity;
                            _result.TimeStampAtTakeoff = _forceList[_takeoffIdx].Item1;
                            _result.ForceZeroOffset = _zeroWeight;

                            if (!Offline)
                            {
                                if (ValidateResultStart(_forceList[_startIdx].Item1))
                                {

                                    // Live, plates are judged from _activeSensors, captured at
                                    // weighing, using the coupling ratio with the extra case for
                                    // negative averages. Two plates get three CalcCmjShallow
                                    // passes with overall and per-side peaks. One plate gets a
                                    // single pass on its side buffer.
                                    var activeSensors = new List<ISensor>();
                                    var sensorsCount = 1;
                                    if (_primarySensorCombined)
                                    {
                                        if (e.Sensor is SoftSensor)
                                        {
                                            activeSensors = _activeSensors.ToList();
                                            sensorsCount = activeSensors.Count;

                                            if (sensorsCount == 2)
                                            {
                                                var averageLeft = _leftDataBuffer.Where(d => d.Item1 >= TimestampOffset)
                                                    .Average(t => t.Item2);
                                                var averageRight = _rightDataBuffer.Where(d => d.Item1 >= TimestampOffset)
                                                    .Average(t => t.Item2);

                                                // Left -8 and right 740 give 101.1, outside the
                                                // range. The reversed ratio 100 - (740 / -8) × 100 =
                                                // 9350 exceeds 100, and the negative left average
                                                // drops the left plate.
                                                var sensorsPercentageCoupling = 100f - (averageLeft / averageRight) * 100f;
                                                if (sensorsPercentageCoupling is >= 0f and <= 100f)
                                                {
                                                    if (sensorsPercentageCoupling >= 95f)
                                                    {
                                                        var leftSensor = ProtocolStep.Template.UnitTypes
                                                            .FirstOrDefault(x => x.Side == BodySide.Left).PreferredSensor;
                                                        if (leftSensor != null)
                                                        {
                                                            activeSensors.Remove(leftSensor);
                                                            sensorsCount = 1;
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    sensorsPercentageCoupling = 100f - (averageRight / averageLeft) * 100f;
                                                    if (sensorsPercentageCoupling >= 95f &&
                                                        sensorsPercentageCoupling <= 100f)
                                                    {
                                                        var rightSensor = ProtocolStep.Template.UnitTypes
                                                            .FirstOrDefault(x => x.Side == BodySide.Right).PreferredSensor;
                                                        if (rightSensor != null)
                                                        {
                                                            activeSensors.Remove(rightSensor);
                                                            sensorsCount = 1;
                                                        }
                                                    }
                                                    else if (sensorsPercentageCoupling > 100f)
                                                    {
                                                        if (averageLeft < 0)
                                                        {
                                                            var leftSensor = ProtocolStep.Template.UnitTypes
                                                                .FirstOrDefault(x => x.Side == BodySide.Left)
                                                                .PreferredSensor;
                                                            if (leftSensor != null)
                                                            {
                                                                activeSensors.Remove(leftSensor);
                                                                sensorsCount = 1;
                                                            }
                                                        }
                                                        else if (averageRight < 0)
                                                        {
                                                            var rightSensor = ProtocolStep.Template.UnitTypes
                                                                .FirstOrDefault(x => x.Side == BodySide.Right)
                                                                .PreferredSensor;
                                                            if (rightSensor != null)
                                                            {
                                                                activeSensors.Remove(rightSensor);
                                                                sensorsCount = 1;
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }

                                        if (sensorsCount == 2)
                                        {
                                            _result.Side = TestSide.Both;


                                            // PEAK FORCE
                                            var peakForce = _bothDataBuffer.Where(d => d.Item1 >= TimestampOffset)
                                                .Max(t => t.Item2);
                                            var peakForceLeft = _leftDataBuffer.Where(d => d.Item1 >= TimestampOffset)
                                                .Max(t => t.Item2);
                                            var peakForceRight = _rightDataBuffer.Where(d => d.Item1 >= TimestampOffset)
                                                .Max(t => t.Item2);

                                            CalcCmjShallow(_bothDataBuffer, TestSide.Both, sensorsCount, ref sampleIntervalSec,
                                                ref minDisplacement, ref coefficients, ref hcg);
                                            CalcCmjShallow(_leftDataBuffer, TestSide.Left, sensorsCount, ref sampleIntervalSec,
                                                ref minDisplacement, ref coefficients, ref hcg);
                                            CalcCmjShallow(_rightDataBuffer, TestSide.Right, sensorsCount, ref sampleIntervalSec,
                                                ref minDisplacement, ref coefficients, ref hcg);

                                            _result.PeakForce = peakForce;
                                            _result.PeakForceLeft = peakForceLeft;
                                            _result.PeakForceRight = peakForceRight;
                                        }
                                        else
                                        {
                                            var sensor = activeSensors.FirstOrDefault();
                                            if (sensor != null)
                                            {
                                                var stu = ProtocolStep.Template.UnitTypes.FirstOrDefault(u =>
                                                    u.PreferredSensor?.SensorId == sensor.SensorId);

                                                if (stu != null)
                                                {
                                                    _result.Side = (TestSide)stu.Side;

                                                    var peakForce = 0f;

                                                    // PEAK FORCE LEFT
                                                    if (stu.Side == BodySide.Left)
                                                    {
                                                        peakForce = _leftDataBuffer.Where(d => d.Item1 >= TimestampOffset)
                                                            .Max(t => t.Item2);

                                                        CalcCmjShallow(_leftDataBuffer, TestSide.Left, 1, ref sampleIntervalSec,
                                                            ref minDisplacement, ref coefficients, ref hcg);
                                                    }
                                                    else if (stu.Side == BodySide.Right)
                                                    {
                                                        // PEAK FORCE RIGHT
                                                        peakForce = _rightDataBuffer.Where(d => d.Item1 >= TimestampOffset)
                                                            .Max(t => t.Item2);

                                                        CalcCmjShallow(_rightDataBuffer, TestSide.Right, 1, ref sampleIntervalSec,
                                                            ref minDisplacement, ref coefficients, ref hcg);
                                                    }

                                                    _result.PeakForce = peakForce;
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Without a combined sensor, the single stream is
                                        // evaluated with the configured side and no peak force is
                                        // set.
                                        CalcCmjShallow(_forceList, TestSide, 1, ref sampleIntervalSec,
                                            ref minDisplacement, ref coefficients, ref hcg);
                                    }

                                    Results.Add(_result);
                                    // The 0x02 event carries hcg as a double. Each following 0x01
                                    // event carries a curve from TimestampOffset onward, shifted
                                    // to start at zero, together with its side.
                                    OnDataAvailable(e.Sensor, new object[] { (byte)0x02, hcg }, t);

                                    List<(int, float)> effort;

                                    if (_primarySensorCombined)
                                    {
                                        if (sensorsCount == 2)
                                        {
                                            effort = _bothDataBuffer.Where(d => d.Item1 >= TimestampOffset)
                                                .Select(d => (d.Item1 - TimestampOffset, d.Item2)).ToList();

                                            OnDataAvailable(e.Sensor, new object[] { (byte)0x01, effort, BodySide.Both }, t);

                                            effort = _leftDataBuffer.Where(d => d.Item1 >= TimestampOffset)
                                                .Select(d => (d.Item1 - TimestampOffset, d.Item2)).ToList();

                                            OnDataAvailable(e.Sensor, new object[] { (byte)0x01, effort, BodySide.Left }, t);

                                            effort = _rightDataBuffer.Where(d => d.Item1 >= TimestampOffset)
                                                .Select(d => (d.Item1 - TimestampOffset, d.Item2)).ToList();

                                            OnDataAvailable(e.Sensor, new object[] { (byte)0x01, effort, BodySide.Right }, t);
                                        }
                                        else
                                        {
                                            var sensor = activeSensors.FirstOrDefault();
                                            if (sensor != null)
                                            {
                                                var tsi = ProtocolStep.Template.UnitTypes.FirstOrDefault(u =>
                                                    u.PreferredSensor?.SensorId == sensor.SensorId);

                                                if (tsi != null)
                                                {
                                                    switch (tsi.Side)
                                                    {
                                                        case BodySide.Left:
                                                            effort = _leftDataBuffer.Where(d => d.Item1 >= TimestampOffset)
                                                                .Select(d => (d.Item1 - TimestampOffset, d.Item2)).ToList();

                                                            OnDataAvailable(e.Sensor, new object[] { (byte)0x01, effort, BodySide.Left }, t);
                                                            break;
                                                        case BodySide.Right:
                                                            effort = _rightDataBuffer.Where(d => d.Item1 >= TimestampOffset)
                                                                .Select(d => (d.Item1 - TimestampOffset, d.Item2)).ToList();

                                                            OnDataAvailable(e.Sensor, new object[] { (byte)0x01, effort, BodySide.Right }, t);
                                                            break;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        effort = _bothDataBuffer.Where(d => d.Item1 >= TimestampOffset)
                                            .Select(d => (d.Item1 - TimestampOffset, d.Item2)).ToList();

                                        OnDataAvailable(e.Sensor, new object[] { (byte)0x01, effort, (BodySide)TestSide }, t);
                                    }
                                }
                            }
                            else
                            {
                                // Offline mirrors the live evaluation, with three differences. The
                                // two candidate plates come from the stored Data entries whose
                                // SensorId starts with 0x01 and 0x02. A single plate's side comes
                                // from its stored template unit. No curves are published, and the
                                // result goes to _recalculatedResults.
                                if (ValidateResultStart(_forceList[_startIdx].Item1))
                                {
                                    if (_primarySensorCombined)
                                    {
                                        // sensor count and side bravura
                                        var sensorsCount = 2;
                                        var activeSensors = new List<ISensor>();
                                        var activeSensor = Data.FirstOrDefault(x => x.SensorId[0] == 0x01)?.TemplateUnit
                                            .PreferredSensor;
                                        var inactiveSensor = Data.FirstOrDefault(x => x.SensorId[0] == 0x02)?.TemplateUnit
                                            .PreferredSensor;

                                        if (activeSensor != null)
                                            activeSensors.Add(activeSensor);

                                        if (inactiveSensor != null)
                                            activeSensors.Add(inactiveSensor);

                                        if (e.Sensor is SoftSensor)
                                        {
                                            var averageLeft = _leftDataBuffer.Where(d => d.Item1 >= TimestampOffset)
                                                .Average(t => t.Item2);
                                            var averageRight = _rightDataBuffer.Where(d => d.Item1 >= TimestampOffset)
                                                .Average(t => t.Item2);

                                            var sensorsPercentageCoupling = 100f - (averageLeft / averageRight) * 100f;
                                            if (sensorsPercentageCoupling is >= 0f and <= 100f)
                                            {
                                                if (sensorsPercentageCoupling >= 95f)
                                                {
                                                    if (activeSensor != null)
                                                    {
                                                        activeSensors.Remove(activeSensor);
                                                        sensorsCount = 1;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                sensorsPercentageCoupling = 100f - (averageRight / averageLeft) * 100f;
                                                if (sensorsPercentageCoupling >= 95f && sensorsPercentageCoupling <= 100f)
                                                {
                                                    if (inactiveSensor != null)
                                                    {
                                                        activeSensors.Remove(inactiveSensor);
                                                        sensorsCount = 1;
                                                    }
                                                }
                                                else if (sensorsPercentageCoupling > 100f)
                                                {
                                                    if (averageLeft < 0)
                                                    {
                                                        if (activeSensor != null)
                                                        {
                                                            activeSensors.Remove(activeSensor);
                                                            sensorsCount = 1;
                                                        }
                                                    }
                                                    else if (averageRight < 0)
                                                    {
                                                        if (inactiveSensor != null)
                                                        {
                                                            activeSensors.Remove(inactiveSensor);
                                                            sensorsCount = 1;
                                                        }
                                                    }
                                                }
                                            }
                                        }

                                        if (sensorsCount == 2)
                                        {
                                            _result.Side = TestSide.Both;

                                            // PEAK FORCE
                                            var peakForce = _bothDataBuffer.Where(d => d.Item1 >= TimestampOffset)
                                                .Max(t => t.Item2);
                                            var peakForceLeft = _leftDataBuffer.Where(d => d.Item1 >= TimestampOffset)
                                                .Max(t => t.Item2);
                                            var peakForceRight = _rightDataBuffer.Where(d => d.Item1 >= TimestampOffset)
                                                .Max(t => t.Item2);

                                            CalcCmjShallow(_bothDataBuffer, TestSide.Both, sensorsCount, ref sampleIntervalSec,
                                                ref minDisplacement, ref coefficients, ref hcg);
                                            CalcCmjShallow(_leftDataBuffer, TestSide.Left, sensorsCount, ref sampleIntervalSec,
                                                ref minDisplacement, ref coefficients, ref hcg);
                                            CalcCmjShallow(_rightDataBuffer, TestSide.Right, sensorsCount, ref sampleIntervalSec,
                                                ref minDisplacement, ref coefficients, ref hcg);

                                            _result.PeakForce = peakForce;
                                            _result.PeakForceLeft = peakForceLeft;
                                            _result.PeakForceRight = peakForceRight;
                                        }
                                        else
                                        {
                                            var sensor = activeSensors.FirstOrDefault();

                                            if (sensor != null)
                                            {
                                                var stu = Data.FirstOrDefault(s =>
                                                        s.TemplateUnit.PreferredSensor?.SensorId == sensor.SensorId)
                                                    ?.TemplateUnit;
                                                if (stu != null)
                                                {
                                                    _result.Side = (TestSide)stu.Side;
                                                    var peakForce = 0f;

                                                    // PEAK FORCE LEFT
                                                    if (stu.Side == BodySide.Left)
                                                    {
                                                        peakForce =
                                                            _leftDataBuffer.Where(d => d.Item1 >= TimestampOffset)
                                                                .Max(t => t.Item2);
                                                        CalcCmjShallow(_leftDataBuffer, TestSide.Left, 1, ref sampleIntervalSec,
                                                            ref minDisplacement, ref coefficients, ref hcg);
                                                    }
                                                    else if (stu.Side == BodySide.Right)
                                                    {
                                                        // PEAK FORCE RIGHT
                                                        peakForce = _rightDataBuffer
                                                            .Where(d => d.Item1 >= TimestampOffset).Max(t => t.Item2);
                                                        CalcCmjShallow(_rightDataBuffer, TestSide.Right, 1, ref sampleIntervalSec,
                                                            ref minDisplacement, ref coefficients, ref hcg);
                                                    }

                                                    _result.PeakForce = peakForce;
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Here the peak comes from _bothDataBuffer, while the
                                        // evaluation uses _forceList.
                                        var peakForce = _bothDataBuffer.Where(d => d.Item1 >= TimestampOffset)
                                            .Max(t => t.Item2);

                                        CalcCmjShallow(_forceList, TestSide, 1, ref sampleIntervalSec,
                                            ref minDisplacement, ref coefficients, ref hcg);
                                        _result.PeakForce = peakForce;
                                    }

                                    _recalculatedResults.Add(_result);
                                }
                            }

                            // _lastFallTimestamp moves only when a result was created, so the
                            // 2000-unit spacing counts from the last accepted jump.
                            _lastFallTimestamp = sideTargetTime;
                        }

                        // Clears all buffers and indices for the next jump, and the calculation
                        // time becomes _ignoreTime.
                        _forceList.Clear();
                        _bothDataBuffer.Clear();
                        _leftDataBuffer.Clear();
                        _rightDataBuffer.Clear();
                        _landingValidated = false;
                        _readyToJump = false;
                        _landIdx1 = 0;
                        _landIdx2 = 0;
                        _takeoffIdx = 0;
                        _endIdx = 0;

                        stopWatch.Stop();
                        _ignoreTime = stopWatch.ElapsedMilliseconds;
                    }
                    catch (Exception ex)
                    {
                        // Failures are reported as a calculation error and logged, and the test
                        // returns to weighing with empty buffers.
                        ChangeCustomStatus("Test error", "Calculation of results failed.", TestViewLedColors.Red);
                        IoC.Get<ILogger>().Warn(ex.Message);
                        _readyToJump = false;
                        _fpJumpState = FpJumpStates.GetReadytState;
                        _forceList.Clear();
                        _bothDataBuffer.Clear();
                        _leftDataBuffer.Clear();
                        _rightDataBuffer.Clear();
                    }
                    finally
                    {
                        // Releases the block on new data that was set on entry to Finished.
                        CanAddNewData = true;
                    }

                    break;
            }

            return true;
        }

        // Other conditions accept the sample without processing it.
        return true;
    }
}
