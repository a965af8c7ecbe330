/*
 * Turns each incoming sample into sprint-test progress. Non-COD samples drive a state machine held
 * in _dynaSpeedState, while COD samples and trigger bytes go to separate handlers. The device
 * status bits decide readiness and motion, and every transition goes through UpdateDynaSpeedState
 * followed by DumpStateToDebugger(). A run moves through TakingPosition, Ready, Started, Finished and DummyState,
 * and Restart clears per-run state and returns to Ready. Fields such as _testStarted,
 * _offsetchanged, _motionDataBuffer and the laser registration flags persist across calls, so the
 * points where they are reset decide when a new run can begin.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Common.Extensions;
using Privivia.ObdeRex.Domain.Entities.Converters;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Events.EventArgs;
using Privivia.ObdeRex.Domain.Entities.Messages;
using Privivia.ObdeRex.Domain.Entities.Sensors;
using Privivia.ObdeRex.Domain.Entities.Template;
using Privivia.ObdeRex.Domain.Entities.Units;
using static Privivia.ObdeRex.Domain.Entities.Units.DfgStatus;
using Privivia.ObdeRex.Domain.Interfaces.Common;
using Privivia.ObdeRex.Domain.Interfaces.Messages;
using Privivia.ObdeRex.Domain.Interfaces.Sensors;
using Privivia.ObdeRex.Domain.Interfaces.Template;
using Privivia.ObdeRex.Domain.Interfaces.Units;
using Caliburn.Micro;
using NHibernate.Linq;
using Action = System.Action;
using ILogger = Castle.Core.Logging.ILogger;
using Math = System.Math;
using Timer = System.Timers.Timer;

using static Privivia.ObdeRex.Domain.Entities.Tests.RunningEconomyTest;

namespace Privivia.ObdeRex.Domain.Entities.Tests
{
    public partial class SpeedTest : TestBase
    {
        /// <summary>
        /// Handles one sample. It returns false only when a run is discarded as too short or when
        /// the Restart state is processed, and returns true in every other case, including the
        /// early exit from TakingPosition and any COD sample.
        /// </summary>
        private bool ProcessDynaSpeedData(DataReceivedEventArgs e, TemplateUnit t)
        {
            // This is a hard cast, so a sample from any other sensor type throws
            // InvalidCastException before any condition is checked.
            var sensor = (DynaSpeedSensor)e.Sensor;

            if (_conditionId != TestConditionCode.Cod)
            {
                // The sample layout is fixed by position: 0 is the timestamp, 1 is the velocity, 3
                // is the signed distance from the start and 4 is the force. The buffer and laser
                // code below read the same indexes.
                var timestamp = (int)e.Data[0];
                var velocity = (float)e.Data[1];
                var absDistance = (float)e.Data[2];
                var distance = (float)e.Data[3];
                var force = (float)e.Data[4];
                bool inMotion = false;
                bool testReady;

                var dynaStatus = (e.Sensor.Unit as DynaSpeedUnit)?.DynaStatus;

                #region Refresh test ready

                if (!Offline)
                {
                    // A zero TestStopedByDfg bit means the device is ready for a run, and a zero
                    // Standstill bit means it is moving.
                    var varTestReady = dynaStatus.GetStatus(DfgStatusType.RaspberryStatus, Raspberry.TestStopedByDfg);
                    testReady = varTestReady == 0;

                    inMotion = dynaStatus.GetStatus(DfgStatusType.RaspberryStatus, Raspberry.Standstill) == 0;

                    if (testReady)
                    {
                        if (TestStatus == TestStatuses.Idle) ChangeTestStatus(TestStatuses.Ready);
                        // While the device reports ready, the sensor's offset updates are frozen.
                        // They are re-enabled below only when the device is not ready, not moving
                        // and no run has started.
                        sensor.DisableOffsetUpdate = true;
                    }
                    else
                    {
                        // Not ready but moving switches the status to InMotion once. DummyState is
                        // excluded so that a run that has already finished does not have its
                        // status replaced.
                        if (!testReady && inMotion && TestStatus != TestStatuses.InMotion && _dynaSpeedState != DynaSpeedStates.DummyState)
                        {
                            if (_inMotionTimer.Enabled) _inMotionTimer.Stop();
                            ChangeTestStatus(TestStatuses.InMotion);
                            IoC.Get<ILogger>().Info($"Changing test status to {TestStatus}");
                            
                        }
                        else if (!testReady && !inMotion && TestStatus == TestStatuses.InMotion)
                        {
                            // The device is standing still while the status still says InMotion.
                            // The status is left unchanged here and only _inMotionTimer is reset.
                            _inMotionTimer.Reset();
                        }
                        else if (!_testStarted && !inMotion)
                        {
                            sensor.DisableOffsetUpdate = false;
                        }
                    }
                }
                else
                {
                    // Offline replays have no status bits, so every sample counts as ready and
                    // inMotion stays false.
                    testReady = true;
                }
                #endregion

                // Samples are buffered only while the device reports ready (always when offline).
                // The Idle state also turns buffering off.
                var recordMotion = testReady;
                var power = 0f;

                if (!Offline)
                {
                    #region Calculate power

                    var deltaT = 1f / sensor.Unit.SampleRate;

                    var force1 = force + (Math.Abs(velocity - _velocity) / deltaT * UsedWeight);

                    power = force1 * velocity;

                    #endregion
                }

                // Keeps this sample's velocity so that the next call's acceleration term uses the
                // change between consecutive samples. It is updated both online and offline.
                _velocity = velocity;

                var saveRaw = true;

                #region Restart if test ready and next distance < 0f

                // A negative distance while a run is marked started and the device is ready means
                // the athlete went back behind the start. Because the state changes before the
                // switch below, the Restart branch runs in this same call.
                if (distance < 0 && _testStarted && testReady)
                {
                    IoC.Get<ILogger>().Info($"Restarting: Test status -> {TestStatus}");
                    UpdateDynaSpeedState(DynaSpeedStates.Restart);
                    DumpStateToDebugger();
                }
                #endregion

                #region Update DynaSpeedState

                // _prevDynaSpeedState is used only to log each transition once, the first time a
                // sample is seen in the new state.
                if (_dynaSpeedState != _prevDynaSpeedState)
                {
                    IoC.Get<ILogger>().Info($"-----> Dyna state changed from {_prevDynaSpeedState} to {_dynaSpeedState}");
                    _prevDynaSpeedState = _dynaSpeedState;
                }

                #endregion

                #region Process data for each dynaSpeedState

                // Res, Ovr and Ada share one state machine. Other non-COD conditions match no
                // case, so they neither buffer nor chart the sample and simply return true.
                switch (_conditionId)
                {
                    case TestConditionCode.Res:
                    case TestConditionCode.Ovr:
                    case TestConditionCode.Ada:

                        switch (_dynaSpeedState)
                        {
                            case DynaSpeedStates.Idle:

                                recordMotion = false;

                                break;
                            case DynaSpeedStates.TakingPosition:
                                // This runs only online. If the blue LED bit is set at or behind
                                // the start, the run moves to Ready. If it is not set, a standing
                                // device that is not already Idle is set to Idle.
                                if (distance <= 0 && !Offline)
                                {
                                    var sensorLed = (e.Sensor.Unit as DynaSpeedUnit).DynaStatus.GetStatus(DfgStatusType.RaspberryStatus, Raspberry.BlueLed);
                                    if (sensorLed == 1)
                                    {
                                        UpdateDynaSpeedState(DynaSpeedStates.Ready);
                                        DumpStateToDebugger();
                                    }
                                    else
                                    {
                                        if (!inMotion && TestStatus != TestStatuses.Idle)
                                        {
                                            ChangeTestStatus(TestStatuses.Idle);
                                        }
                                    }
                                }
                                // If the blue LED bit is set past the start line, the state also
                                // moves to Ready. The sample is dropped without being buffered or
                                // charted.
                                if (distance > 0 && !Offline)
                                {
                                    var sensorLed = (e.Sensor.Unit as DynaSpeedUnit).DynaStatus.GetStatus(DfgStatusType.RaspberryStatus, Raspberry.BlueLed);
                                    if (sensorLed == 1)
                                    {
                                        UpdateDynaSpeedState(DynaSpeedStates.Ready);
                                        DumpStateToDebugger();

                                        // Interrupting data processing, current data is no longer relevant, the next will be
                                        // Otherwise DynaSpeed UI will not be reset
                                        return true; // Terminar execução de processamento dos dados atuais.
                                    }
                                }
                                break;
                            case DynaSpeedStates.Ready:

                                // The first sample at or past the start line while ready starts
                                // the run. This sample is not charted, and the timestamp offset is
                                // provisionally set to its own timestamp. The Started branch may
                                // later move that offset back to the real start of motion.
                                if (distance >= 0 && testReady)
                                {
                                    saveRaw = false;

                                    UpdateDynaSpeedState(DynaSpeedStates.Started);
                                    DumpStateToDebugger();

                                    ChangeTestStatus(TestStatuses.Started);

                                    TimestampOffset = timestamp;
                                    IoC.Get<ILogger>().InfoFormat("Reset ts: Distance is {0} and timestamp offset is {1}", distance,
                                        TimestampOffset);

                                    // These per-run values must be cleared here because Started
                                    // accumulates into them. _lastMaxDistance in particular
                                    // decides whether the run is later discarded.
                                    _testStarted = true;
                                    _negativeVelCounter = 0;
                                    _distance = 0f;
                                    _lastMaxDistance = 0f;

                                    OnDataAvailable(e.Sensor, new object[] { 1 }, t);
                                }
                                // No velocity has been generated but the Res test has stopped by test manager.
                                else if (distance < 0 && !testReady)
                                {
                                    // The device is not ready and the athlete is behind the line
                                    // without moving. The run falls back to TakingPosition, so the
                                    // LED has to be seen again before the next start.
                                    if (TestStatus != TestStatuses.Idle && !inMotion)
                                    {
                                        ChangeTestStatus(TestStatuses.Idle);
                                        UpdateDynaSpeedState(DynaSpeedStates.TakingPosition);
                                        DumpStateToDebugger();
                                    }
                                }
                                else if (TestStatus != TestStatuses.Idle && TestStatus != TestStatuses.InMotion && !testReady)
                                {
                                    // Not ready in any other situation sets Idle, unless the
                                    // device is moving, in which case the InMotion status set
                                    // above is kept.
                                    ChangeTestStatus(TestStatuses.Idle);
                                }
                                break;
                            case DynaSpeedStates.Started:

                                // This is set on every Started sample. The assignment to Finished
                                // further down does not change the status in this call.
                                ChangeTestStatus(TestStatuses.Recording);

                                // --------------------------------------------------------------------------------------
                                // Delete junk from start (that oscillations often produce as first entries)
                                // --------------------------------------------------------------------------------------

                                #region Update timestamp offset for Res, R100, R200 & Ovr

                                if (velocity >= 1.5f && !_offsetchanged)
                                {
                                    // The first sample reaching 1.5 velocity fixes the start of
                                    // the run once per run. The _offsetchanged flag is cleared
                                    // only by Restart.
                                    Taken = DateTime.Now;

                                    KeyValuePair<int, object[]> startvelocityDataPoint = default(KeyValuePair<int, object[]>);
                                    var hadStartvelocityDataPoint = false;

                                    if (_motionDataBuffer.Any())
                                    {
                                        // Only buffered samples at or past the start line are
                                        // considered. Scanning backwards finds the last one whose
                                        // velocity is still at most 0.01, which is the moment just
                                        // before motion began.
                                        var positiveMotionDatas = _motionDataBuffer.Where(d => (float)d.Value[3] >= 0).ToList();

                                        if (positiveMotionDatas.Any())
                                        {
                                            // Example: buffer entries (ts 100, v 0.0, d 0.0), (ts
                                            // 110, v 0.3, d 0.02) and (ts 120, v 1.2, d 0.4). The
                                            // backward scan stops at ts 100, so the offset becomes
                                            // 100.
                                            for (var i = positiveMotionDatas.Count - 1; i >= 0; i--)
                                            {
                                                if ((float)positiveMotionDatas[i].Value[1] <= 0.01)
                                                {
                                                    startvelocityDataPoint = positiveMotionDatas[i];
                                                    hadStartvelocityDataPoint = true;
                                                    break;
                                                }
                                            }

                                            if (!hadStartvelocityDataPoint)
                                            {
                                                // If no sample near zero velocity is found, the
                                                // earliest sample at or past the start line is used
                                                // instead.
                                                startvelocityDataPoint = positiveMotionDatas[0];
                                                hadStartvelocityDataPoint = true;
                                            }
                                        }
                                    }

                                    // If the buffer holds no sample at or past the start line, the
                                    // current sample's own timestamp becomes the offset.
                                    TimestampOffset = hadStartvelocityDataPoint ? startvelocityDataPoint.Key : timestamp;
                                    _offsetchanged = true;

                                    IoC.Get<ILogger>().InfoFormat("Reset ts: Velocity is {0} and timestamp offset is {1}",
                                        velocity, TimestampOffset);
                                }

                                #endregion

                                // --------------------------------------------------------------------------------------
                                // Get distance for all tests (also OVR & R100 & R200)
                                // --------------------------------------------------------------------------------------

                                #region Update _distance

                                if (testReady)
                                {
                                    // Distance and peak distance are only taken while the device
                                    // is ready, so the samples after the device stops the run
                                    // cannot change the recorded peak.
                                    _distance = distance;
                                }

                                if (distance > _lastMaxDistance && testReady)
                                    _lastMaxDistance = distance;

                                #endregion

                                // Once the run passes 3 distance units, _canUpdateStartTimeMark is
                                // cleared. Only Restart sets it again.
                                if (distance >= 3f && _canUpdateStartTimeMark)
                                {
                                    _canUpdateStartTimeMark = false;
                                }

                                #region Stop moving for Res, R100, R200 & Ovr

                                // The device leaving the ready state during a run marks the end of
                                // the sprint. The ending sample is not charted.
                                if (!testReady)
                                {
                                    saveRaw = false;

                                    #region Test ended because of sprint too short, discard!

                                    // The peak distance is compared with the configured minimum.
                                    // For example, a peak of 4.4 against a minimum of 5 discards
                                    // the run. The state becomes Restart, and that branch runs on
                                    // the next sample because this call returns immediately.
                                    if (_lastMaxDistance < _sprintMinDistance)
                                    {
                                        UpdateDynaSpeedState(DynaSpeedStates.Restart);
                                        DumpStateToDebugger();

                                        var meterValue = _lastMaxDistance.TruncateFloatDoubleOut(1).ToString(CultureInfo.InvariantCulture) + " m";
                                        var minDistValue = _sprintMinDistance.TruncateFloatDoubleOut(1).ToString(CultureInfo.InvariantCulture) + " m";
                                        // When imperial units are selected, both figures in the
                                        // message are formatted in yards by DistanceConverter
                                        // instead of metres.
                                        if (!_distanceInM)
                                        {
                                            DistanceConverter distConvert = new DistanceConverter();
                                            meterValue = (string)distConvert.Convert(_lastMaxDistance, null, "decimals*1|customunits*yards|withunits|spaced", null);
                                            minDistValue = (string)distConvert.Convert(_sprintMinDistance, null, "decimals*1|customunits*yards|withunits|spaced", null);
                                        }

                                        var m = new GenericMessage(MessageActions.MinDistNotification,
                                             $"Test was discarded. Running distance ({meterValue}) was less than minimum defined distance ({minDistValue}).");
                                        EventAggregator.PublishOnUIThreadAsync(m);
                                        return false;
                                    }

                                    #endregion

                                    // A run that reached the minimum moves to Finished. Results
                                    // are produced on the next sample, and the laser code below
                                    // still runs for this one.
                                    UpdateDynaSpeedState(DynaSpeedStates.Finished);
                                    DumpStateToDebugger();
                                }

                                #endregion

                                #region Res & Ovr only: take Velocity & Force & Power + Distance from each laser

                                if (_conditionId == TestConditionCode.Res ||  _conditionId == TestConditionCode.Ovr)
                                {
                                    // With no pending laser mark, the current time and distance
                                    // are stored. When a distance mark arrives, it is then
                                    // averaged with the sample just before it.
                                    if (_registerLaser == RegisterLaser.None)
                                    {
                                        _prevTime = (int)e.Data[0];
                                        _prevDist = (float)e.Data[3];
                                    }
                                    else
                                    {
                                        #region Take velocity

                                        if ((_registerLaser == RegisterLaser.Velocity) || (_registerLaser == RegisterLaser.All))
                                        {
                                            // Velocity marks are consumed in rotation: the first
                                            // mark gives vel1, the next gives take-off and the
                                            // next gives vel2. Each mark fills only one slot.
                                            if (_vel1Registered == false)
                                            {
                                                _vel1 = velocity;
                                                _force1 = force;
                                                _vel1Registered = true;

                                            }

                                            else if (_velTakeOffRegistered == false)
                                            {
                                                _velTakeOff = velocity;
                                                _forceTakeOff = force;
                                                // _contactVelocity is the plain mean of the vel1 and
                                                // take-off velocities.
                                                _contactVelocity = (_vel1 + _velTakeOff) / 2f;
                                                _velTakeOffRegistered = true;
                                            }

                                            else if (_vel2Registered == false)
                                            {
                                                _vel2 = velocity;
                                                _force2 = force;
                                                _vel2Registered = true;
                                            }

                                            if ((_vel1Registered == true) && (_vel2Registered == true))
                                            {
                                                // The vel1/take-off mean is averaged with vel2.
                                                // Example: vel1 4, take-off 5 and vel2 6 give (4.5 +
                                                // 6) / 2 = 5.25. Force uses the same formula, and
                                                // Power is their product.
                                                Velocity = ((_vel1 + _velTakeOff) / 2f + _vel2) / 2f;
                                                Force = ((_force1 + _forceTakeOff) / 2f + _force2) / 2f;
                                                Power = Force * (float)Velocity;

                                                _prevVel1 = _vel1;
                                                _prevForce1 = _force1;
                                                // vel2 becomes the next vel1, so after the first
                                                // full triple every further two marks (take-off,
                                                // then vel2) produce a new result.
                                                _vel1 = _vel2;
                                                _force1 = _force2;
                                                _vel1Registered = true;
                                                _vel2Registered = false;
                                                _velTakeOffRegistered = false;
                                            }
                                        }

                                        #endregion

                                        #region Take distance

                                        if ((_registerLaser == RegisterLaser.Distance) || (_registerLaser == RegisterLaser.All))
                                        {
                                            var currentTime = (int)e.Data[0];
                                            var currentDist = (float)e.Data[3];

                                            if (Offline)
                                            {
                                                if (_prevTime == 0)
                                                {
                                                    _prevTime = currentTime;
                                                }
                                            }

                                            // The distance at the mark is the midpoint between the
                                            // previous sample and this one. For example, 9.8 and
                                            // 10.2 give 10.0.
                                            _distance = (_prevDist + currentDist) / 2f;
                                        }

                                        #endregion

                                        // Each laser mark is consumed by exactly one sample.
                                        // Registration stays idle until _registerLaser is set
                                        // again.
                                        _registerLaser = RegisterLaser.None;
                                    }
                                }

                                #endregion

                                break;

                            case DynaSpeedStates.Finished:

                                // Finished is handled exactly once. DummyState then ignores
                                // samples until a negative distance while ready triggers Restart,
                                // which is possible because _testStarted is not cleared here.
                                UpdateDynaSpeedState(DynaSpeedStates.DummyState);
                                DumpStateToDebugger();

                                saveRaw = false;

                                // The finishing sample's timestamp is kept for the result
                                // calculation. The notifications carrying 12 and then 8 are raised
                                // in this order, around the switch to CalculatingResults.
                                _timestamp = timestamp;

                                OnDataAvailable(e.Sensor, new object[] { 12 }, t);

                                ChangeTestStatus(TestStatuses.CalculatingResults);
                                OnDataAvailable(e.Sensor, new object[] { 8 }, t);

                                break;

                            case DynaSpeedStates.DummyState:
                                saveRaw = false;
                                break;

                            case DynaSpeedStates.Restart:

                                ChangeTestStatus(TestStatuses.Idle);

                                UpdateDynaSpeedState(DynaSpeedStates.Ready);
                                DumpStateToDebugger();

                                // Restart clears every per-run flag and the motion buffer, so the
                                // next start searches only new samples for its offset. Returning
                                // false keeps this sample out of the new buffer.
                                _testStarted = false;
                                _offsetchanged = false;
                                StartTimeMark = 0;
                                _canUpdateStartTimeMark = true;
                                _motionDataBuffer.Clear();

                                OnDataAvailable(e.Sensor, new object[] { 2 }, t);

                                return false;
                        }

                        // Update motion data buffer
                        if (recordMotion)
                        {
                            // The buffer is created lazily. Each entry is keyed by the sample's
                            // timestamp and holds the sample's data array.
                            if (_motionDataBuffer == null)
                                _motionDataBuffer = new List<KeyValuePair<int, object[]>>();
                            _motionDataBuffer.Add(new KeyValuePair<int, object[]>(timestamp, e.Data));
                        }

                        // Charting happens only for live data and runs on a background task, so
                        // this handler does not wait for the UI update.
                        if (saveRaw && !Offline)
                        {
                            // Raise event to show records in UI' chart

                            void raiseData() => OnDataAvailable(e.Sensor, e.Data, t);
                            Task.Factory.StartNew(raiseData);
                        }

                        break;
                }

                #endregion
            }
            else if (_conditionId == TestConditionCode.Cod)
            {
                SortOutCodData(e, t);
            }

            return true;
        }

        /// <summary>
        /// Repeating the current state is a no-op. This means _canDumpData is raised only on a real
        /// transition, and the DumpStateToDebugger() calls that always follow have something to act on only after
        /// a change.
        /// </summary>
        private void UpdateDynaSpeedState(DynaSpeedStates newState)
        {
            if (_dynaSpeedState == newState)
                return;

            IoC.Get<ILogger>().Info($"Changing dynaSpeedState from {_dynaSpeedState} to {newState}");
            _dynaSpeedState = newState;
            _canDumpData = true;
        }

        /// <summary>
        /// After a state change, sends the new state and the number of buffered samples to the
        /// test debugger once.
        /// </summary>
        private void DumpStateToDebugger()
        {
            if (!_canDumpData)
                return;

            _canDumpData = false;
            EventAggregator.PublishOnUIThreadAsync(new MessageForTestDebugger(MessageActions.TestDebug,
                $"DynaSpeed state> {_dynaSpeedState}, buffered samples> {_motionDataBuffer?.Count ?? 0}"));
        }

        /// <summary>
        /// Decides whether a COD sample belongs to an active run. If it does, the sample is passed
        /// to ProcessCodData. If not, the stop calculation runs when a run was started, and the
        /// stand-still position is recorded for the next start.
        /// </summary>
        private void SortOutCodData(DataReceivedEventArgs e, TemplateUnit t)
        {
            // Check status, if Test is with Marking or Finished and sensor is Ready
            // set _sensorReady to true.
            if (e.Sensor is DynaSpeedSensor dynaSensor)
            {
                // For the unit, readiness comes from the same TestStopedByDfg bit as the sprint
                // path. Offline replays count as ready until the last value, which forces
                // not-ready so that the stop path runs.
                var dynaStatus = (dynaSensor.Unit as DynaSpeedUnit)?.DynaStatus;

                if (!Offline)
                {
                    var testReady = dynaStatus.GetStatus(DfgStatusType.RaspberryStatus, Raspberry.TestStopedByDfg);
                    _sensorReady = testReady == 0;
                }
                else
                {
                    _sensorReady = true;
                }

                if (Offline && e.LastValue)
                {
                    _sensorReady = false;
                }
            }
            else if (e.Sensor is LaserSensor)
            {
                // A laser sample can only switch readiness on before a run starts. It never
                // switches readiness off during a live run.
                if (!_testStarted && !_sensorReady)
                {
                    _sensorReady = true;
                }

                if (Offline && e.LastValue)
                {
                    _sensorReady = false;
                }
            }

            if (_sensorReady)
            {
                ProcessCodData(e, t);
            }
            else
            {
                // This runs whenever a non-ready sample arrives while _testStarted is set. Live
                // runs additionally raise the notification carrying 8.
                if (_testStarted)
                {
                    // Calculate cod time when test done (sprint with: 1, 2, 5, 10, 20 or 30 m distance)
                    CalculateCodDataOnStop();
                    IoC.Get<ILogger>().Info("-1. TEST STOPPED");

                    if (!Offline)
                        OnDataAvailable(e.Sensor, new object[] { 8 }, t);
                }

                // Update _previousPosition
                if (_laserIsPrimary)
                {
                    // With the laser as primary source, its integer reading in field 1 is divided
                    // by 1000. For example, 2500 becomes 2.5. The result is truncated to 6
                    // decimals.
                    _previousPosition = (((int)e.Data[1]) / 1000f).TruncateFloat(6);
                }
                else if (e.Sensor is DynaSpeedSensor sensorDyna)
                {
                    // When the unit is the source, offset updates are re-enabled while it waits,
                    // and its distance field 3 is kept as the previous position.
                    sensorDyna.DisableOffsetUpdate = false;
                    _previousPosition = ((float)e.Data[3]).TruncateFloat(6);
                }
            }
        }

        /// <summary>
        /// Trigger bytes are only accepted once a run has started and registration is enabled. The
        /// return value tells whether this trigger was recorded.
        /// </summary>
        private bool ProcessCodTriggerData(DataReceivedEventArgs e, TemplateUnit t)
        {
            if (!_testStarted)
                return false;

            if (!_canRegisterCodTrigger)
                return false;

            var data = e.Data;
            var timeStamp = (int)data[0];
            var trigger = (byte)data[1];

            // Triggers are appended in arrival order with their timestamp, and repeated trigger
            // values are kept as separate entries.
            _codTriggerDataList.Add(new(timeStamp, trigger));

            return true;
        }
    }
}
