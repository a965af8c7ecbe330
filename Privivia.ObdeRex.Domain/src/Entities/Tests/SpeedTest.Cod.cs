/*
 * Turns each incoming sensor sample into a position, a velocity and a direction of travel, then
 * routes it through a small state machine that lives in the class's shared fields. Before the
 * start, samples go into a pre-start stack. The first sample faster than 1.5 starts the test and
 * replays the recent run-up to the display. While the test runs, samples collect in an outwards
 * list or a towards list. At a turn or a slow halt, a list spanning at least 1 m is copied into
 * _codCalculationData and recorded as a time segment. A slow period lasting _codTestStopTime, or 5
 * m covered on the way back in single-cycle mode, ends the test through CalculateCodDataOnStop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using Caliburn.Micro;
using Castle.Core.Logging;
using CircularStack;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Common.Extensions;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Events.EventArgs;
using Privivia.ObdeRex.Domain.Entities.Sensors;
using Privivia.ObdeRex.Domain.Entities.Template;
using Privivia.ObdeRex.Domain.Interfaces.Sensors;

namespace Privivia.ObdeRex.Domain.Entities.Tests
{
    public partial class SpeedTest : TestBase
    {
        /// <summary>
        /// Called once per received packet, and e.Data is read by index with a layout that depends
        /// on _laserIsPrimary. The local functions below capture e and t, so every display packet
        /// they send carries this packet's sensor and template. Any exception is logged and
        /// swallowed; that sample is then missing from every collection and does not update
        /// _previousPosition.
        /// </summary>
        private void ProcessCodData(DataReceivedEventArgs e, TemplateUnit t)
        {
            // Process received pre-start data packages and send them in a list to GUI
            // with reversed position values if direction is towards.
            // We don't calculate these values because they are not going to be used for
            // any calculations nor stored in DB, but only for the graph representation.
            List<object[]> SendPreStartDataToGui(DynaDirection direction)
            {
                // Entries are collected newest first because the buffer is popped, and they are
                // reversed to chronological order before use.
                List<object[]> preStartDataCollection = new List<object[]>();
                // Take data from the buffer in a LIFO manner while direction remains same
                while (!_codPreStartBuffer.IsEmpty)
                {
                    // Each entry is { time, rawPosition, velocity, orientXAxis }, as pushed by the
                    // pre-start branches of the main switch.
                    object[] b = _codPreStartBuffer.Pop();
                    double position = (double)b[1];
                    double velocity = (double)b[2];

                    // With the laser, the run-up is bounded by the sign of velocity, and popping
                    // stops at the first sample of the opposite sign.
                    if (_laserIsPrimary)
                    {
                        if (direction == DynaDirection.Outwards)
                        {
                            // In case of laser-primary configuration position rises when
                            // moving outwards, positive velocity
                            if (velocity >= 0)
                            {
                                preStartDataCollection.Add(b);
                            }
                            else
                            {
                                // The sample whose sign has flipped is still kept as the earliest
                                // point of the run-up before the loop ends.
                                preStartDataCollection.Add(b);
                                break;
                            }
                        }
                        else
                        {
                            // In case of laser-primary configuration position decreases when
                            // moving towards encoder, negative velocity
                            if (velocity <= 0)
                            {
                                preStartDataCollection.Add(b);
                            }
                            else
                            {
                                // As in the outwards branch, the reversing sample is kept and then
                                // popping stops.
                                preStartDataCollection.Add(b);
                                break;
                            }
                        }
                    }
                    else
                    {
                        // Without the laser, the run-up is bounded by the sign of position
                        // instead, and the first sample on the wrong side of zero is dropped
                        // rather than kept.
                        if (direction == DynaDirection.Outwards)
                        {
                            if (position >= 0)
                            {
                                preStartDataCollection.Add(b);
                            }
                            else
                            {
                                break;
                            }
                        }
                        else
                        {
                            if (position <= 0)
                            {
                                preStartDataCollection.Add(b);
                            }
                            else
                            {
                                break;
                            }
                        }
                    }
                }

                // Popping has consumed the returned entries; anything older than the stopping
                // sample stays in the stack.
                if (preStartDataCollection.Any())
                {
                    // Example: popped times 50, 40, 30 become 30, 40, 50, so both the display and
                    // the direction list receive them oldest first.
                    preStartDataCollection.Reverse();
                    SendDataToGui(preStartDataCollection);
                }

                // The caller appends this list to its direction list, so the run-up also counts
                // toward the 1 m span checked by CodDataReady.
                return preStartDataCollection;
            }

            // Sends each sample as its own packet. Only the live-sample call after the switch
            // checks Offline; the run-up replay from RegisterTestStart does not.
            void SendDataToGui(List<object[]> dataCollection)
            {
                if (dataCollection == null || dataCollection.Count == 0)
                {
                    return;
                }

                foreach (var t1 in dataCollection)
                {
                    var convertedPosition = 0.0;
                    // Time is passed on still boxed, exactly as the caller stored it.
                    var time = t1[0];
                    var position = (double)t1[1];
                    var velocity = (double)t1[2];

                    // Inverse position values when the test started towards
                    if (_codStartDirection == DynaDirection.Towards)
                    {
                        // Both branches amount to negation for a towards start: 2.5 becomes -2.5,
                        // -1.2 becomes 1.2, and zero stays zero.
                        if (position > 0)
                        {
                            convertedPosition = position * -1;
                        }
                        else
                        {
                            convertedPosition = Math.Abs(position);
                        }
                    }
                    else
                    {
                        convertedPosition = position;
                    }

                    OnDataAvailable(e.Sensor,
                        new object[]
                        {
                            9, // 9 represents data packet with current position and velocity data
                            time,
                            convertedPosition,
                            velocity
                        }, t);
                }
            }

            // Records the time range of _codCalculationData as a segment; only the very first
            // segment can have its start moved earlier.
            void RegisterNewSegment(DynaDirection direction)
            {
                if (_codCalculationData == null || !_codCalculationData.Any())
                {
                    return;
                }
                // Segment bounds are sample times taken from element 0, not list indexes.
                var elementIndex = _codCalculationData.Min(b => (int)b[0]);
                var end = _codCalculationData.Max(cm => (int)cm[0]);
                if (!_codSegmentsCollection.Any())
                {
                    // Looks the segment's first sample up in the full history so the scan below
                    // can walk back over samples that never entered the segment list.
                    var firstElem = _codAllDataCollection.FirstOrDefault(cs => (int)cs[0] == elementIndex);
                    if (firstElem != null)
                    {
                        var index = _codAllDataCollection.IndexOf(firstElem);
                        var velocity = (double)firstElem[2];
                        var chosenIndex = 0;
                        // Walks backwards while velocity stays non-negative, and every earlier
                        // sample slower than the starting one overwrites chosenIndex, so the
                        // earliest one wins. Example: velocities 0.1, 0.5, 2.0, 1.8 at indexes 3
                        // to 6, with the segment starting at index 6 and a negative value at index
                        // 2, give chosenIndex 3.
                        for (var i = index; i >= 0; i--)
                        {
                            var item = (double)_codAllDataCollection[i][2];
                            if (item < 0)
                                break;
                            if (item < velocity)
                                chosenIndex = i;
                        }

                        // chosenIndex 0 also means "nothing found", so a match at the very first
                        // recorded sample leaves the start unchanged.
                        if (chosenIndex > 0)
                            elementIndex = (int)_codAllDataCollection[chosenIndex][0];
                    }
                }
                // Segments are appended in the order legs close, each as (start time, end time,
                // direction).
                _codSegmentsCollection.Add((elementIndex, end, direction));
            }

            try
            {
                // e.Data[0] must hold a boxed int; any other type throws and ends in the catch
                // below.
                var time = (int)e.Data[0];
                DynaDirection newDirection;
                double position;

                ISensor sensor = e.Sensor;

                // Runs from the first fast Outwards or Towards sample and reads newDirection and
                // position, which are both assigned before the switch calls it.
                void RegisterTestStart()
                {
                    // Offline replays skip the status change and timestamp but still run the rest
                    // of the start.
                    if (!Offline)
                    {
                        ChangeTestStatus(TestStatuses.Started);
                        Taken = DateTime.Now;
                    }
                    _testStarted = true;

                    _codStartDirection = newDirection;
                    _canRegisterCodTrigger = true;

                    // Offset updates on the speed sensor stay disabled from the start until one of
                    // the stop paths enables them again.
                    if (sensor is DynaSpeedSensor dynaSpeedSensor)
                        dynaSpeedSensor.DisableOffsetUpdate = true;

                    // _operatingDirection holds (Direction, MinPosition, MaxPosition). At a start
                    // or turn both numbers are the current position, and later samples in the same
                    // direction turn MinPosition into the distance from the MaxPosition anchor.
                    _operatingDirection = (newDirection, position, position);

                    // Sent before the run-up replay, so the display gets this packet ahead of the
                    // buffered samples.
                    OnDataAvailable(e.Sensor, new object[] { 1 }, t);

                    // The replayed run-up becomes the head of the list for the starting direction;
                    // Stop cannot arrive here because only the Outwards and Towards cases call
                    // RegisterTestStart.
                    if (newDirection == DynaDirection.Outwards)
                    {
                        _codOutwardsData.AddRange(SendPreStartDataToGui(newDirection));
                    }
                    else if (newDirection == DynaDirection.Towards)
                    {
                        _codTowardsData.AddRange(SendPreStartDataToGui(newDirection));
                    }
                    // Setting _codDirection here sends the rest of this same sample down the
                    // no-turn branch further on.
                    _codDirection = newDirection;

                    // Single-cycle tracking begins at Started here and advances through Turned and
                    // RunningBack below.
                    if (_singleCodCycle)
                        _singleCodState = SingleCodState.Started;
                }

                double rawPosition;
                double velocity;
                double absVelocity;
                double orientXAxis = 0;

                if (_laserIsPrimary)
                {
                    // Example: a raw 1234 gives 1.234. The value returned by
                    // TruncateFloatDoubleOut is used only for direction and distance comparisons,
                    // while rawPosition is what gets stored.
                    position = ((int)e.Data[1] / 1000f).TruncateFloatDoubleOut(6); //position in m
                    rawPosition = (int)e.Data[1] / 1000f;
                    velocity = (float)e.Data[2]; // velocity in m/s
                    absVelocity = Math.Abs(velocity);
                    // Samples above 8 in absolute velocity are dropped before being recorded
                    // anywhere, and _previousPosition is left as it was, so the next sample is
                    // compared with the last accepted one.
                    if (absVelocity > 8)
                    {
                        IoC.Get<ILogger>().Info($"Velocity too high: t {time} - d {position} - v {velocity}");
                        return;
                    }
                }
                else
                {
                    // In this layout velocity is element 1, position is element 3 and element 4
                    // feeds orientXAxis, which stays 0 in laser mode.
                    position = ((float)e.Data[3]).TruncateFloatDoubleOut(6); //position in m
                    rawPosition = (float)e.Data[3];
                    velocity = (float)e.Data[1];
                    absVelocity = Math.Abs(velocity);
                    orientXAxis = (float)e.Data[4];
                }

                // Every accepted sample enters the full history, before and after the start, and
                // RegisterNewSegment searches it by time.
                _codAllDataCollection.Add(new object[] { time, rawPosition, velocity, orientXAxis });

                // Direction is only the sign of the change since the previous sample, so two equal
                // positions count as Stop even at speed. The velocity checks below decide whether
                // the athlete has really halted.
                if (position < _previousPosition)
                    newDirection = DynaDirection.Towards;
                else if (position > _previousPosition)
                    newDirection = DynaDirection.Outwards;
                else
                    newDirection = DynaDirection.Stop;

                // Set by every post-start branch that reaches the end of the switch; the pre-start
                // and early-return paths never send the live sample.
                bool sendToGui = false;

                switch (newDirection)
                {
                    case DynaDirection.Stop:
                        {
                            // Before the start, equal positions only feed the run-up buffer.
                            if (!_testStarted)
                            {
                                _codPreStartBuffer.Push(new object[] { time, rawPosition, velocity, orientXAxis });
                                _previousPosition = position;
                                return;
                            }

                            // Stop samples keep collecting until a sample faster than 1.5 clears
                            // them, and ShouldStopTheTest measures their time span.
                            _codStopData.Add(new object[] { time, rawPosition, velocity, orientXAxis });
                            sendToGui = true;

                            // A halt right after movement can close the current leg, but only once
                            // speed is 0.2 or below. Otherwise the break leaves _codDirection
                            // unchanged and skips the stop check, though the sample is still
                            // displayed.
                            if (_codDirection != DynaDirection.Stop)
                            {
                                if (absVelocity <= 0.2)
                                {
                                    // The towards list is checked first, so when both lists hold
                                    // data only the towards list is flushed here.
                                    if (_codTowardsData.Any())
                                    {
                                        if (CodDataReady(false, true, false)) //change direction, send towards data
                                        {
                                            // Conversion must happen before the copy, so the
                                            // calculation sees distance from the turn point and
                                            // flipped velocity.
                                            ConvertTowardsData();
                                            _codCalculationData = _codTowardsData.ToList();
                                            _codTowardsData.Clear();
                                            IoC.Get<ILogger>().Info($"1. Sending to Calc - {time} | {position} | {velocity}");
                                            var minIndex = _codCalculationData.Min(a => (int)a[0]);
                                            var maxIndex = _codCalculationData.Max(a => (int)a[0]);
                                            // Unlike RegisterNewSegment, a leg closed at a halt is
                                            // recorded with its exact time range and no earlier
                                            // start.
                                            _codSegmentsCollection.Add((minIndex, maxIndex, DynaDirection.Towards));
                                            // From now on Towards samples are ignored until an
                                            // Outwards sample clears the flag, so drift after the
                                            // halt cannot start a new towards leg.
                                            _codDirectionToSkip = DynaDirection.Towards;
                                        }
                                    }
                                    else if (_codOutwardsData.Any())
                                    {
                                        if (CodDataReady(false, false, true))
                                        {
                                            _codCalculationData = _codOutwardsData.ToList();
                                            _codOutwardsData.Clear();

                                            IoC.Get<ILogger>().Info($"2. Sending to Calc - {time} | {position} | {velocity}");
                                            var minIndex = _codCalculationData.Min(a => (int)a[0]);
                                            var maxIndex = _codCalculationData.Max(a => (int)a[0]);
                                            _codSegmentsCollection.Add((minIndex, maxIndex, DynaDirection.Outwards));
                                            // Likewise, Outwards samples are ignored until a
                                            // Towards sample clears the flag.
                                            _codDirectionToSkip = DynaDirection.Outwards;
                                        }
                                    }
                                }
                                else
                                {
                                    break;
                                }
                            }

                            // Reached after a genuine halt or when _codDirection was already Stop,
                            // and the test ends once the slow period lasts _codTestStopTime.
                            if (ShouldStopTheTest())
                            {
                                if (sensor is DynaSpeedSensor dynaSpeedSensor)
                                    dynaSpeedSensor.DisableOffsetUpdate = false;

                                IoC.Get<ILogger>().Info("0. TEST STOPPED");
                                CalculateCodDataOnStop();
                                if (!Offline)
                                {
                                    const int STOP_TRIGGER_TYPE = 8;
                                    OnDataAvailable(e.Sensor, new object[] { STOP_TRIGGER_TYPE }, t);
                                }
                            }

                            // Later stop samples skip the leg-closing block above and only
                            // lengthen the slow period.
                            _codDirection = DynaDirection.Stop;

                            break;
                        }
                    case DynaDirection.Outwards:
                        {
                            // Skip next operation after outwards to towards change
                            if (_codDirectionToSkip == DynaDirection.Outwards)
                            {
                                // The sample is not stored, sent or timed; only _previousPosition
                                // advances so that direction detection stays in step.
                                _previousPosition = position;
                                return;
                            }
                            // Outward movement lifts a towards skip set at a halt, and this sample
                            // is then handled normally.
                            if (_codDirectionToSkip == DynaDirection.Towards)
                            {
                                _codDirectionToSkip = DynaDirection.Stop;
                            }

                            // The start check uses signed velocity here, so only outward velocity
                            // above 1.5 counts; the Towards case uses absVelocity.
                            if (!_testStarted && velocity > 1.5)
                            {
                                RegisterTestStart();
                            }
                            else if (_testStarted && velocity < 1.5)
                            {
                                // Slow outward samples count toward the stop period exactly like
                                // equal-position samples.
                                _codStopData.Add(new object[] { time, rawPosition, velocity, orientXAxis });

                                if (ShouldStopTheTest())
                                {
                                    if (sensor is DynaSpeedSensor dynaSpeedSensor)
                                        dynaSpeedSensor.DisableOffsetUpdate = false;

                                    IoC.Get<ILogger>().Info("1. TEST STOPPED");
                                    CalculateCodDataOnStop();
                                    if (!Offline)
                                    {
                                        const int STOP_TRIGGER_TYPE = 8;
                                        OnDataAvailable(e.Sensor, new object[] { STOP_TRIGGER_TYPE }, t);
                                    }
                                    return;
                                }
                                // The standstill timer is used only live with the laser. At or
                                // below 0.2 it gets Reset when it is not running, and above that
                                // it is stopped when it is running.
                                if (_laserIsPrimary && !Offline)
                                {
                                    if (velocity <= 0.2)
                                    {
                                        if (!_standStillTimer.Enabled)
                                            _standStillTimer.Reset();
                                    }
                                    else
                                    {
                                        if (_standStillTimer.Enabled)
                                            _standStillTimer.Stop();
                                    }

                                }
                            }
                            else if (!_testStarted)
                            {
                                // Slow samples before the start are buffered, and only
                                // SendPreStartDataToGui ever sends them to the display.
                                _codPreStartBuffer.Push(new object[] { time, rawPosition, velocity, orientXAxis });
                                _previousPosition = position;
                                return;
                            }

                            sendToGui = true;
                            // A fast sample means the athlete is running again, so any accumulated
                            // stop period is discarded and ShouldStopTheTest always measures from
                            // the last fast sample.
                            if (absVelocity > 1.5)
                            {
                                if (_codStopData.Any())
                                {
                                    IoC.Get<ILogger>().Info("-----Stop Data Cleared-------");
                                    _codStopData.Clear();
                                }

                                if (_standStillTimer.Enabled)
                                    _standStillTimer.Stop();

                                // Single-cycle progress: Started becomes Turned when the first leg
                                // is handed over at a turn, and Turned becomes RunningBack on the
                                // first fast sample after that.
                                if (_singleCodCycle && _singleCodState == SingleCodState.Turned)
                                    _singleCodState = SingleCodState.RunningBack;
                            }

                            // On a change of direction the outwards list, which belongs to an
                            // earlier pass, is discarded. The towards leg that just ended is
                            // handed to calculation if it spans at least 1 m.
                            if (newDirection != _codDirection)
                            {
                                if (_codOutwardsData.Any())
                                {
                                    IoC.Get<ILogger>().Info("-----Outwards Data Cleared-------");
                                    _codOutwardsData.Clear();
                                }

                                if (_codTowardsData.Any())
                                {
                                    if (CodDataReady(false, true, false)) //change direction, send towards data
                                    {
                                        ConvertTowardsData();
                                        _codCalculationData = _codTowardsData.ToList();
                                        _codTowardsData.Clear();
                                        IoC.Get<ILogger>().Info($"3. Sending to Calc - {time} | {position} | {velocity}");
                                        RegisterNewSegment(DynaDirection.Towards);
                                        if (_singleCodCycle && _singleCodState == SingleCodState.Started)
                                        {
                                            _singleCodState = SingleCodState.Turned;
                                        }
                                    }
                                    else if (_operatingDirection.Direction == DynaDirection.Towards) // There was no direction change, keep adding data
                                    {
                                        // A short reversal inside a towards leg is treated as
                                        // noise and the sample joins the towards list. The method
                                        // returns before _previousPosition or _codDirection is
                                        // updated, so the next sample is compared against the
                                        // older position.
                                        _codTowardsData.Add(new object[] { time, rawPosition, velocity, orientXAxis });
                                        return;
                                    }
                                }

                                // The anchor moves only when the operating direction really
                                // changes. Example: a turn at 2.0 m gives (Outwards, 2.0, 2.0).
                                if (_operatingDirection.Direction != newDirection)
                                    _operatingDirection = (newDirection, position, position);

                                _readyToTcCalc = true;
                            }
                            else
                            {
                                // While continuing outwards, MinPosition becomes the distance from
                                // the anchor kept in MaxPosition. Example: anchor 2.0 and position
                                // 7.1 give (Outwards, 5.1, 2.0).
                                var maxPosition = _operatingDirection.MaxPosition;
                                _operatingDirection =
                                    (DynaDirection.Outwards, position - maxPosition, maxPosition);
                            }

                            _codDirection = DynaDirection.Outwards;
                            _codOutwardsData.Add(new object[] { time, rawPosition, velocity, orientXAxis });

                            // In single-cycle mode the test ends on its own once the return run
                            // has covered 5.0 m from the turn anchor, with no stop period needed.
                            if (_singleCodCycle && _singleCodState == SingleCodState.RunningBack && _operatingDirection.MinPosition >= 5.0)
                            {
                                if (sensor is DynaSpeedSensor dynaSpeedSensor)
                                    dynaSpeedSensor.DisableOffsetUpdate = false;

                                CalculateCodDataOnStop();
                                if (!Offline)
                                {
                                    const int STOP_TRIGGER_TYPE = 8;
                                    OnDataAvailable(e.Sensor, new object[] { STOP_TRIGGER_TYPE }, t);
                                }
                                return;
                            }

                            break;
                        }
                    case DynaDirection.Towards:
                        {
                            // Skip next operation after outwards to towards change
                            if (_codDirectionToSkip == DynaDirection.Towards)
                            {
                                // This mirrors the outwards skip: nothing is stored, sent or
                                // timed, and only _previousPosition advances.
                                _previousPosition = position;
                                return;
                            }
                            if (_codDirectionToSkip == DynaDirection.Outwards)
                            {
                                _codDirectionToSkip = DynaDirection.Stop;
                            }

                            // Compared as absolute values because, per the laser comment above,
                            // towards movement carries negative velocity.
                            if (!_testStarted && absVelocity > 1.5)
                            {
                                RegisterTestStart();
                            }
                            else if (_testStarted && absVelocity < 1.5)
                            {
                                _codStopData.Add(new object[] { time, rawPosition, velocity, orientXAxis });

                                if (ShouldStopTheTest())
                                {
                                    if (sensor is DynaSpeedSensor dynaSpeedSensor)
                                        dynaSpeedSensor.DisableOffsetUpdate = false;

                                    IoC.Get<ILogger>().Info("2. TEST STOPPED");
                                    CalculateCodDataOnStop();
                                    if (!Offline)
                                    {
                                        const int STOP_TRIGGER_TYPE = 8;
                                        OnDataAvailable(e.Sensor, new object[] { STOP_TRIGGER_TYPE }, t);
                                    }
                                    return;
                                }
                                if (_laserIsPrimary && !Offline)
                                {
                                    if (absVelocity <= 0.2)
                                    {
                                        if (!_standStillTimer.Enabled)
                                            _standStillTimer.Reset();
                                    }
                                    else
                                    {
                                        if (_standStillTimer.Enabled)
                                            _standStillTimer.Stop();
                                    }
                                }
                            }
                            else if (!_testStarted)
                            {
                                _codPreStartBuffer.Push(new object[] { time, rawPosition, velocity, orientXAxis });
                                _previousPosition = position;
                                return;
                            }

                            sendToGui = true;

                            if (absVelocity > 1.5)
                            {
                                if (_codStopData.Any())
                                {
                                    IoC.Get<ILogger>().Info("-----Stop Data Cleared-------");
                                    _codStopData.Clear();
                                }

                                if (_standStillTimer.Enabled)
                                    _standStillTimer.Stop();

                                if (_singleCodCycle && _singleCodState == SingleCodState.Turned)
                                    _singleCodState = SingleCodState.RunningBack;
                            }

                            if (newDirection != _codDirection)
                            {
                                // This mirrors the outwards branch: the old towards list is
                                // dropped, and the outwards leg that just ended is handed over
                                // without conversion because outward positions already rise.
                                if (_codTowardsData.Any())
                                {
                                    IoC.Get<ILogger>().Info("-----Towards Data Cleared-------");
                                    _codTowardsData.Clear();
                                }

                                if (_codOutwardsData.Any())
                                {
                                    if (CodDataReady(false, false, true)) //change direction, send outwards data
                                    {
                                        _codCalculationData = _codOutwardsData.ToList();
                                        _codOutwardsData.Clear();
                                        IoC.Get<ILogger>().Info($"4. Sending to Calc - {time} | {position} | {velocity}");
                                        RegisterNewSegment(DynaDirection.Outwards);
                                        if (_singleCodCycle && _singleCodState == SingleCodState.Started)
                                        {
                                            _singleCodState = SingleCodState.Turned;
                                        }
                                    }
                                    else if (_operatingDirection.Direction == DynaDirection.Outwards) //There was no direction change, keep adding data
                                    {
                                        // This mirrors the towards noise case: the sample joins
                                        // the outwards list and the method returns before
                                        // _previousPosition is updated.
                                        _codOutwardsData.Add(new object[] { time, rawPosition, velocity, orientXAxis });
                                        return;
                                    }
                                }

                                if (_operatingDirection.Direction != newDirection)
                                    _operatingDirection = (newDirection, position, position);

                                _readyToTcCalc = true;
                            }
                            else
                            {
                                // For towards movement the distance is the anchor minus the
                                // position. Example: anchor 7.0 and position 2.0 give (Towards,
                                // 5.0, 7.0).
                                var maxPosition = _operatingDirection.MaxPosition;
                                _operatingDirection = (newDirection, maxPosition - position, maxPosition);
                            }

                            _codDirection = DynaDirection.Towards;
                            _codTowardsData.Add(new object[] { time, rawPosition, velocity, orientXAxis });

                            // This is the same 5.0 m single-cycle end as the outwards branch,
                            // measured toward the start side.
                            if (_singleCodCycle && _singleCodState == SingleCodState.RunningBack && _operatingDirection.MinPosition >= 5.0)
                            {
                                if (sensor is DynaSpeedSensor dynaSpeedSensor)
                                    dynaSpeedSensor.DisableOffsetUpdate = false;

                                CalculateCodDataOnStop();
                                if (!Offline)
                                {
                                    const int STOP_TRIGGER_TYPE = 8;
                                    OnDataAvailable(e.Sensor, new object[] { STOP_TRIGGER_TYPE }, t);
                                }
                                return;
                            }

                            break;
                        }
                }

                // Only in live mode does the single sample go through the same axis mirroring as
                // the run-up.
                if (sendToGui && !Offline)
                {
                    var dataSet = new List<object[]>();
                    // Built as { time, rawPosition, velocity } without orientXAxis, since
                    // SendDataToGui reads only the first three elements.
                    dataSet.Add(new object[] { time, rawPosition, velocity });

                    SendDataToGui(dataSet);
                }

                // Only samples that reach the end of the switch advance _previousPosition here;
                // the early-return branches that skip or buffer a sample set it themselves.
                _previousPosition = position;
            }
            catch (Exception ex)
            {
                // Only the message is logged, not the stack trace or the failing sample.
                IoC.Get<ILogger>().Info("-----ERROR-------");
                IoC.Get<ILogger>().Info(ex.Message);
            }
        }

        /// <summary>
        /// Flushes whichever leg is still open and then runs the result calculation; every path
        /// that ends the test calls it.
        /// </summary>
        private void CalculateCodDataOnStop()
        {
            ChangeTestStatus(TestStatuses.CalculatingResults);

            // Each list is flushed only if it spans at least 1 m, so a shorter final leg is left
            // out of the segments. When both lists qualify, _codCalculationData ends up holding
            // the outwards copy while both segments are recorded.
            if (CodDataReady(false, true, false)) // Towards only data
            {
                ConvertTowardsData();
                _codCalculationData = _codTowardsData.ToList();
                _codTowardsData.Clear();
                IoC.Get<ILogger>().Info("Sending towards data to Calc - On Stop");
                var min = _codCalculationData.Min(a => (int)a[0]);
                var max = _codCalculationData.Max(a => (int)a[0]);
                _codSegmentsCollection.Add((min, max, DynaDirection.Towards));
            }
            if (CodDataReady(false, false, true)) // Outwards only data
            {
                _codCalculationData = _codOutwardsData.ToList();
                _codOutwardsData.Clear();
                IoC.Get<ILogger>().Info("Sending outwards data to Calc - On Stop");
                var min = _codCalculationData.Min(a => (int)a[0]);
                var max = _codCalculationData.Max(a => (int)a[0]);
                _codSegmentsCollection.Add((min, max, DynaDirection.Outwards));
            }

            // The segments and _codCalculationData have to be complete before these run.
            CalculateCodResults();
            AddTcToResults();

            if (!Offline)
            {
                OnResultDataAvailable();
            }
        }

        /// <summary>
        /// Example: stop samples at times 1200 and 1700 give 500, and with _codTestStopTime of 500
        /// the test stops. The span is the maximum time minus the minimum time, so gaps between
        /// slow samples still count.
        /// </summary>
        private bool ShouldStopTheTest()
        {
            if (!_codStopData.Any())
            {
                return false;
            }

            var stopTime = _codStopData.Max(a => (int)a[0]) -
                           _codStopData.Min(a => (int)a[0]);

            if (stopTime < _codTestStopTime)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The first true flag picks the check. With the default arguments, both lists must be
        /// non-empty and each must span at least 1.0 in position. When all flags are false the
        /// result is false.
        /// </summary>
        private bool CodDataReady(bool toAndOut = true, bool toward = false, bool outward = false)
        {
            if (toAndOut)
            {
                if (!_codOutwardsData.Any()
                    || !_codTowardsData.Any())
                {
                    return false;
                }

                // The span is the maximum minus the minimum of element 1, whatever the order:
                // positions from 2.0 to 2.8 give 0.8 and fail.
                if (_codOutwardsData.Max(a => (double)a[1]) -
                    _codOutwardsData.Min(a => (double)a[1]) < 1.0)
                {
                    return false;
                }

                if (_codTowardsData.Max(a => (double)a[1]) -
                    _codTowardsData.Min(a => (double)a[1]) < 1.0)
                {
                    return false;
                }

                return true;

            }
            else if (toward)
            {
                if (!_codTowardsData.Any())
                {
                    return false;
                }

                if (_codTowardsData.Max(a => (double)a[1]) -
                    _codTowardsData.Min(a => (double)a[1]) < 1.0)
                {
                    return false;
                }

                return true;

            }
            else if (outward)
            {
                if (!_codOutwardsData.Any())
                {
                    return false;
                }

                if (_codOutwardsData.Max(a => (double)a[1]) -
                    _codOutwardsData.Min(a => (double)a[1]) < 1.0)
                {
                    return false;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Rewrites the towards list so that position is measured from its farthest point and
        /// velocity changes sign. Example: positions 6.0, 4.0, 1.5 become 0, 2.0, 4.5, and -3.2
        /// becomes 3.2. Max throws on an empty list, so callers run it only after CodDataReady has
        /// confirmed data.
        /// </summary>
        private void ConvertTowardsData()
        {
            // Copied first because the list is cleared and refilled inside the loop.
            var tempTowardsData = _codTowardsData.ToList();
            _codTowardsData.Clear();
            var max = tempTowardsData.Max(a => (double)a[1]);
            foreach (var t in tempTowardsData)
            {
                var time = (int)t[0];
                double position = (double)t[1];
                double velocity = (double)t[2];
                var orientXAxis = (double)t[3];

                position = (position - max) * -1;
                velocity = velocity * -1;

                var newElement = new object[] { time, position, velocity, orientXAxis };

                _codTowardsData.Add(newElement);
            }
        }

        /// <summary>
        /// Passes only when _codCalculationData holds at least 200 samples whose element 2 averages
        /// above 1.5; the count check already covers the empty case.
        /// </summary>
        private bool CheckCodData()
        {
            if (!_codCalculationData.Any() ||
                _codCalculationData.Count < 200)
            {
                return false;
            }

            var averageVelocity = _codCalculationData.Average(a => (double)a[2]);

            if (averageVelocity <= 1.5)
            {
                return false;
            }

            return true;
        }
    }
}
