/*
 * Turns live laser, starter and contact-mat packets into run state and tagged arrays for the rest
 * of the test. Starter events in ProcessStartSprintData set StartTimeMark and turn on
 * _canProcessData, or reset the Lfv run after a false start. ProcessLaserData only forwards
 * readings for display until that flag is set. After that it runs one branch per condition code to
 * detect the start and the finish, switch the status to CalculatingResults and pass tagged arrays
 * to OnDataAvailable. The Lfv and Ada branches hold _ergoLock while they change the run flags they
 * share.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Castle.Core.Logging;
using Caliburn.Micro;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Events.EventArgs;
using static Privivia.ObdeRex.Domain.Entities.Shared.CommonStructures;
using Privivia.ObdeRex.Domain.Entities.Template;
using Privivia.ObdeRex.Domain.Entities.Units;

using static Privivia.ObdeRex.Domain.Entities.Tests.RunningEconomyTest;

namespace Privivia.ObdeRex.Domain.Entities.Tests
{
	public partial class SpeedTest : TestBase
	{
		#region Parsing functions
		/// <summary>
		/// Reads e.Data[0] as the registered timestamp, [1] as the laser timestamp and [2] as the
		/// velocity; the Shs branch also reads [3]. Returns false when a reading is dropped before
		/// or during start detection.
		/// </summary>
		private bool ProcessLaserData(DataReceivedEventArgs e, TemplateUnit t)
		{
			// Until a Leave event sets _canProcessData, a reading is only forwarded with tag 9,
			// shifted by whatever _laserOffset the last started run left behind.
			if (!_canProcessData)
			{
				if (!Offline && TestStatus != TestStatuses.CalculatingResults)
				{
					int laserTimestampForMobile = (int)e.Data[1];
					float velocityForMobile = (float)e.Data[2];
					int laserAlteredTimestampForMobile = laserTimestampForMobile - _laserOffset;
					this.OnDataAvailable(e.Sensor, new object[] { 9, laserAlteredTimestampForMobile, velocityForMobile, laserTimestampForMobile }, t);
				}
				return false;
			}

			int timestampToRegister = (int)e.Data[0];
			int laserTimestamp = (int)e.Data[1];
			float velocity = (float)e.Data[2];
			// Distance comes from the second field divided by 1000, so 12345 gives 12.345.
			float distance = laserTimestamp / 1000.0f;

			_timestamp = timestampToRegister;

			if (this._conditionId == TestConditionCode.Lfv)
			{
				this._ergoLock.Enter();

				// Checked again under the lock because the starter handler can clear
				// _canProcessData between the first check and taking the lock.
				if (!_canProcessData)
				{
					_ergoLock.Exit();
					return false;
				}

				// _registeredDistance only grows. After the start, _laserSprintDist follows it
				// only on jumps of at most 1.0, so 5.2 to 5.9 is taken but 5.2 to 7.0 is not,
				// although _registeredDistance still becomes 7.0.
				if (distance > _registeredDistance)
				{
					if (_startTest && (distance - _registeredDistance) <= 1.0f)
					{
						_laserSprintDist = distance;
					}

					_registeredDistance = distance;
				}

				// Once the distance reaches 3.0, further Leave events in basic mode return false
				// and TestStartedOnMark no longer resets the run.
				if (distance >= 3.0f && _canUpdateStartTimeMark)
				{
					_canUpdateStartTimeMark = false;
				}

				// The first processed reading of a run fixes TimestampOffset and _start and
				// increments TestNumber; a false start clears the flag and decrements TestNumber
				// again.
				if (!_timeoffsetRegistered)
				{
					_timeoffsetRegistered = true;
					TimestampOffset = _timestamp;
					_start = _timestamp;
					TestNumber++;
				}

				float originalVelocity = velocity;
				// A velocity above 14.0 is replaced by the last accepted one, so raw readings 6.1
				// then 25.0 both forward 6.1. originalVelocity keeps the raw value for the stop
				// checks.
				if (velocity > 14.0f)
				{
					velocity = _prevVel1;
				}
				else
				{
					_prevVel1 = velocity;
				}

				int originalLaserTimestamp = laserTimestamp;
				if (_startTest)
				{
					laserTimestamp = laserTimestamp - _laserOffset;
				}

				// Start detection: a _prevDist of zero counts as unset and takes the current
				// distance. The run starts on the first reading that is further than the previous
				// one with a non-negative velocity, for example 2.10 followed by 2.15.
				if (!_startTest && distance < _totalDistance)
				{
					if (_prevDist == 0.0f)
					{
						_prevDist = distance;
					}

					if ((distance <= _prevDist) || velocity < 0)
					{
						_prevDist = distance;
						_ergoLock.Exit();
						return false;
					}

					_startTest = true;
					_canStopTest = true;
					// The offset is taken from this reading, so the start reading goes out with
					// laser time 0 and keeps the raw laser time as the fourth element.
					_laserOffset = laserTimestamp;
					laserTimestamp -= _laserOffset;
					if (!Offline)
					{
						this.OnDataAvailable(e.Sensor, new object[] { 1, laserTimestamp, velocity, originalLaserTimestamp }, t);
					}
				}
				else if (!Offline)
				{
					this.OnDataAvailable(e.Sensor, new object[] { 9, laserTimestamp, velocity, originalLaserTimestamp }, t);
				}

				// A raw speed above 14.0 blocks the stop until a raw speed between 3.0 and 14.0
				// arrives. The run then stops at _totalDistance plus _extraDistance; for example
				// 30 plus 2 needs 32.0.
				if (_startTest)
				{
					IoC.Get<ILogger>().Info($"Sprint distance = {distance}");
					if (global::System.Math.Abs(originalVelocity) > 14.0f)
					{
						_canStopTest = false;
					}

					if (originalVelocity > 3.0f && originalVelocity < 14.0f)
					{
						_canStopTest = true;
					}

					if (distance >= (_totalDistance + _extraDistance) && _canStopTest)
					{
						// With the flag cleared, later readings take the early return path until
						// the next Leave event.
						_canProcessData = false;
						this.ChangeTestStatus(TestStatuses.CalculatingResults);
						if (!Offline)
						{
							this.OnDataAvailable(e.Sensor, new object[] { 8, laserTimestamp, velocity }, t);
						}
					}
				}

				_ergoLock.Exit();
			}

			// Same start detection as Lfv, but without the laser offset. The finish also needs a
			// non-positive raw velocity and no pending skip window, and it ends only after a short
			// countdown.
			if (this._conditionId == TestConditionCode.Ada)
			{
				this._ergoLock.Enter();

				if (!_canProcessData)
				{
					_ergoLock.Exit();
					return false;
				}

				if (distance > _registeredDistance)
				{
					_registeredDistance = distance;
				}

				if (!_timeoffsetRegistered)
				{
					_timeoffsetRegistered = true;
					TimestampOffset = _timestamp;
					_start = _timestamp;
					TestNumber++;
				}

				float originalVelocity = velocity;
				if (velocity > 14.0f)
				{
					velocity = _prevVel1;
				}
				else
				{
					_prevVel1 = velocity;
				}

				if (!_startTest && distance < _totalDistance && !_finishTest)
				{
					if (_prevDist == 0.0f)
					{
						_prevDist = distance;
					}

					if ((distance <= _prevDist) || velocity < 0)
					{
						_prevDist = distance;
						_ergoLock.Exit();
						return false;
					}

					_startTest = true;
					_canStopTest = true;
					if (!Offline)
					{
						this.OnDataAvailable(e.Sensor, new object[] { 1, laserTimestamp, velocity }, t);
					}
				}
				else if (!Offline)
				{
					this.OnDataAvailable(e.Sensor, new object[] { 9, laserTimestamp, velocity }, t);
				}

				if (_startTest)
				{

					IoC.Get<ILogger>().Info($"Distance: {distance} -|- Velocity: {originalVelocity}");

					if (originalVelocity > 3.0f && originalVelocity < 14.0f)
					{
						_canStopTest = true;
					}

					// A raw spike arms a 20-reading window. A later spike does not restart a
					// running window because the counter is only set at zero. With no further
					// spikes, the finish can first be accepted 20 readings after the spike, on the
					// reading that clears _shouldSkip.
					if (global::System.Math.Abs(originalVelocity) > 14.0f)
					{
						_canStopTest = false;
						_shouldSkip = true;
						if (_skipCounter == 0)
						{
							_skipCounter = 20;
						}
					}

					bool velocityIsNotPositive = originalVelocity <= 0.0f;

					if (_skipCounter > 0)
					{
						_skipCounter--;
					}
					else
					{
						if (_shouldSkip && _skipCounter == 0)
						{
							_shouldSkip = false;
						}
					}

					if (distance >= _totalDistance && _canStopTest && velocityIsNotPositive && !_shouldSkip)
					{
						_finishTest = true;
						_startTest = false;
						_skipCounter = 0;
					}
				}
				else
				{
					// The finish zeroed the counter. The next reading sets it to 5, later readings
					// count it down to 1, and the reading that finds 1, the sixth after the
					// finish, ends processing. _finishTest keeps the start detection above from
					// re-arming meanwhile.
					if (_finishTest)
					{
						IoC.Get<ILogger>().Info($"Skipping: {_skipCounter}");
						if (_skipCounter == 0)
						{
							var millisecondsBetweenTwoSeconds = 1000 / t.PreferredUnit.SampleRate;
							_skipCounter = 5;
						}
						else
						{
							if (_skipCounter == 1)
							{
								_canProcessData = false;
								_finishTest = false;
								ChangeTestStatus(TestStatuses.CalculatingResults);

								if (!Offline)
								{
									this.OnDataAvailable(e.Sensor, new object[] { 8, laserTimestamp, velocity }, t);
								}
							}
							else
							{
								_skipCounter--;
							}
						}

					}
				}

				_ergoLock.Exit();
			}

			// Fixes the timestamp offset once, then hands every reading to SortOutCodData.
			if (this._conditionId == TestConditionCode.Cod)
			{
				if (!_timeoffsetRegistered)
				{
					_timeoffsetRegistered = true;
					TimestampOffset = _timestamp;
				}

				this.SortOutCodData(e, t);
			}

			if (this._conditionId == TestConditionCode.Shs)
			{
				// When nothing is requested, the reading only becomes the baseline time and
				// distance from Data[0] and Data[3].
				if (_registerLaser == RegisterLaser.None)
				{
					_prevTime = (int)e.Data[0];
					_prevDist = (float)e.Data[3];
					return true;
				}

				if (_registerLaser == RegisterLaser.Velocity || _registerLaser == RegisterLaser.All)
				{
					if (!_vel1Registered)
					{
						_vel1 = velocity;
						_vel1Registered = true;
					}
					else
					{
						if (!_velTakeOffRegistered)
						{
							_velTakeOff = velocity;

							_contactVelocity = (_vel1 + _velTakeOff) / 2.0f;

							_velTakeOffRegistered = true;
						}
						else
						{
							if (!_vel2Registered)
							{
								_vel2 = velocity;
								_vel2Registered = true;
							}
						}
					}

					// With three samples v1, take-off and v2, Velocity is ((v1+take-off)/2+v2)/2;
					// for example 2, 4 and 6 give 4.5. v2 then becomes the next v1, so consecutive
					// triples share one sample.
					if (_vel1Registered && _vel2Registered)
					{
						this.Velocity = ((((_vel1 + _velTakeOff) / 2) + _vel2) / 2);
						this.Force = ((((_force1 + _forceTakeOff) / 2) + _force2) / 2);
						this.Power = Force * (float)Velocity;
						_prevVel1 = _vel1;
						_prevForce1 = _force1;

						_vel1 = _vel2;
						_force1 = _force2;

						_vel1Registered = true;
						_vel2Registered = false;
						_velTakeOffRegistered = false;

					}
				}

				if (_registerLaser == RegisterLaser.Distance || _registerLaser == RegisterLaser.All)
				{
					int timestamp = (int)e.Data[0];
					float laserdist = (float)e.Data[3];

					if (Offline)
					{
						if (_prevTime == 0)
						{
							_prevTime = timestamp;
						}
						else
						{
							var sub1 = laserdist - _prevDist;
							var sub2 = timestamp - _prevTime;

							var result = sub1 / sub2;
						}
					}
					else
					{
						var tempDist = laserdist - _prevDist;
						var diffTime = timestamp - _prevTime;

						var speedBetweenReads = tempDist / diffTime;
					}

					// The midpoint of the baseline and the current distance, so 1.0 and 1.4 give
					// 1.2.
					_distance = (_prevDist + laserdist) / 2;
				}

				// Reset after every reading, so the next one only sets a new baseline unless
				// something requests registration again.
				_registerLaser = RegisterLaser.None;
			}

			if (_conditionId == TestConditionCode.Rus)
			{
				bool processData = false;

				switch (_laserSprintStates)
				{
					case LaserSprintStates.Idle:
						{
							// Both the current and the previous distance must be negative, such as
							// -0.3 followed by -0.2, before the athlete counts as on position.
							bool distCanStart = distance < _totalDistance && distance < 0;
							bool prevDistCanStart = _prevDist < _totalDistance && _prevDist < 0;

							if (distCanStart && prevDistCanStart)
							{
								_laserSprintStates = LaserSprintStates.OnPosition;
								this.OnDataAvailable(e.Sensor, new object[] { 1, laserTimestamp, velocity }, t);
							}

							_prevDist = distance;
							break;
						}
					case LaserSprintStates.OnPosition:
						{
							// The first velocity of at least 0.5 starts the run. It creates a new
							// data buffer and fixes _start and _timestampOffset at the current
							// timestamp.
							if (velocity >= 0.5)
							{
								_dataBuffer = new List<KeyValuePair<int, object[]>>();
								this.Started = true;
								TestNumber++;
								_start = _timestamp;
								_laserSprintStates = LaserSprintStates.Running;
								_timestampOffset = _timestamp;

								IoC.Get<ILogger>().Info($"******* SPEED TEST REGISTERING TS-Offset> {TimestampOffset}");

								processData = true;
							}
							break;
						}
					case LaserSprintStates.Running:
						{
							// The reading that reaches _totalDistance is still buffered and
							// forwarded with tag 9 after tag 8. Every later reading falls into
							// Finished and is ignored.
							if (distance >= _totalDistance)
							{
								_end = _timestamp;
								_registeredDistance = distance;
								_laserSprintStates = LaserSprintStates.Finished;
								this.ChangeTestStatus(TestStatuses.CalculatingResults);
								this.OnDataAvailable(e.Sensor, new object[] { 8, laserTimestamp, velocity }, t);
							}
							processData = true;
							break;
						}
					case LaserSprintStates.Finished:
						{
							break;
						}
				}

				if (processData)
				{
					this._dataBuffer.Add(new KeyValuePair<int, object[]>(_timestamp, new object[] { _timestamp, laserTimestamp, velocity }));
					this.OnDataAvailable(e.Sensor, new object[] { 9, laserTimestamp, velocity }, t);
				}
			}

			return true;
		}

		/// <summary>
		/// Before any start flag is set, packets go to the temporary buffer keyed by their own
		/// timestamp. The first packet after the start moves only entries at or after
		/// StartTimeMark, so with a mark of 1200 the entry 1150 is dropped and 1250 is kept. If
		/// StartTimeMark is not positive, nothing is moved and the temporary buffer is left
		/// untouched.
		/// </summary>
		private void ProcessIrMatData(DataReceivedEventArgs e, TemplateUnit t)
		{
			int cgPackageTimestamp = (int)e.Data[0];
			if (!_testStarted && !_startTest && !Started)
			{
				//buffer data8 until testStarted
				_contactGridTempBuffer.Add(new KeyValuePair<int, object[]>(cgPackageTimestamp, e.Data));
			}
			else
			{
				//if data8 package ts is greater than start mark in ms
				if (StartTimeMark > 0 && _contactGridTempBuffer.Any())
				{
					//copy from temp buffer to the main one
					_contactGridDataBuffer.AddRange(_contactGridTempBuffer.Where(a => a.Key >= StartTimeMark).ToList());
					// Clearing the buffer makes the move happen once per run.
					_contactGridTempBuffer.Clear();
				}

				//add current read after copying from temp (if the case)
				_contactGridDataBuffer.Add(new KeyValuePair<int, object[]>(cgPackageTimestamp, e.Data));
			}
		}

		/// <summary>
		/// Returns false for an unknown start mode or a rejected Leave event, and true otherwise.
		/// </summary>
		private bool ProcessStartSprintData(DataReceivedEventArgs e, TemplateUnit t)
		{
			#region Interface

			RoutingDataContainer dataReceived = e.DataContainer;
			
			switch (_startMode)
			{
				case StartModes.SprintStartBasic:
					switch (dataReceived.StarterEvent)
					{
						case SprintStarterEvent.Leave:
							// Only the first Leave enables processing and sets StartTimeMark.
							// Later ones are ignored, or return false once the Lfv branch has
							// passed 3.0.
							if (!_canProcessData)
							{
								_canProcessData = true;
								StartTimeMark = dataReceived.Timestamp;
								IoC.Get<ILogger>().Info($"[ SpeedTest ]  Start Time Mark updated with timestamp {StartTimeMark}");
							}
							else
							{
								if (!_canUpdateStartTimeMark)
								{
									return false;
								}
							}
							break;
						case SprintStarterEvent.TestStartedOnMark:
						case SprintStarterEvent.FalseStart:
							// A false start always resets the run, and TestStartedOnMark resets it
							// only while processing is on and before 3.0. Only Lfv resets: it
							// undoes the TestNumber increment and sends the single-element tag 16.
							if (dataReceived.StarterEvent == SprintStarterEvent.FalseStart || (_canProcessData && _canUpdateStartTimeMark))
							{
								if (_conditionId == TestConditionCode.Lfv)
								{
									_canProcessData = false;
									_startTest = false;
									_prevDist = 0.0f;
									if (_timeoffsetRegistered)
									{
										this.TestNumber--;
									}
									_timeoffsetRegistered = false;
									this.OnDataAvailable(e.Sensor, new object[] { 16 }, t);
								}
							}
							break;
					}
					break;
				case StartModes.SprintStartOsg:
					switch (dataReceived.StarterEvent)
					{
						case SprintStarterEvent.Go:
							// The Go timestamp is kept here. A false start clears it again.
							_goTimestamp = dataReceived.Timestamp;
							break;
						case SprintStarterEvent.Leave:
							if (!_canProcessData)
							{
								_canProcessData = true;
								StartTimeMark = dataReceived.Timestamp;
								IoC.Get<ILogger>().Info($"[ SpeedTest ]  Start Time Mark updated with timestamp {StartTimeMark}");
							}
							break;
						case SprintStarterEvent.FalseStart:
							if (_conditionId == TestConditionCode.Lfv)
							{
								_canProcessData = false;
								_startTest = false;
								_prevDist = 0.0f;
								if (_timeoffsetRegistered)
								{
									this.TestNumber--;
								}
								_timeoffsetRegistered = false;
								this.OnDataAvailable(e.Sensor, new object[] { 16 }, t);
							}
							// The Go timestamp is cleared for every condition. The starter is then
							// set to NotInUse after a one-second pause that blocks the calling
							// thread.
							_goTimestamp = 0;
							StartSprintUnit s = e.Sensor.Unit as StartSprintUnit;
							if (s != null)
							{
								Thread.Sleep(1000);
								s.SendSetup(SprintStarterMode.NotInUse);
							}
							break;
					}

					break;
				// Handles the same events as Osg mode. The Lfv reset also clears the Go timestamp.
				case StartModes.SprintStartOg:
					switch (dataReceived.StarterEvent)
					{
						case SprintStarterEvent.Go:
							_goTimestamp = dataReceived.Timestamp;
							break;
						case SprintStarterEvent.Leave:
							if (!_canProcessData)
							{
								_canProcessData = true;
								StartTimeMark = dataReceived.Timestamp;
								IoC.Get<ILogger>().Info($"[ SpeedTest ]  Start Time Mark updated with timestamp {StartTimeMark}");
							}
							break;
						case SprintStarterEvent.FalseStart:
							if (_conditionId == TestConditionCode.Lfv)
							{
								_canProcessData = false;
								_goTimestamp = 0;
								_startTest = false;
								_prevDist = 0.0f;
								if (_timeoffsetRegistered)
								{
									this.TestNumber--;
								}
								_timeoffsetRegistered = false;
								this.OnDataAvailable(e.Sensor, new object[] { 16 }, t);
							}
							_goTimestamp = 0;
							StartSprintUnit s = e.Sensor.Unit as StartSprintUnit;
							if (s != null)
							{
								Thread.Sleep(1000);
								s.SendSetup(SprintStarterMode.NotInUse);
							}
							break;
					}

					break;
				default:
					return false;
			}

			#endregion

			return true;
		}
		#endregion
	}
}
