/*
 * Models a speed-controlled test unit on an ML network socket. Incoming frames are split into
 * sensor samples and device status, and acknowledgements become property-change notifications.
 * Outgoing commands are built as byte payloads and sent through the base Send. The devStat pair
 * reported by the device drives a version and boot-mode check, which sets the Bootloader flag and
 * publishes update requests through the event aggregator. A table upload (Command58/Action15) is
 * stateful: _updatingTable blocks overlapping uploads, a one-shot PropertyChanged handler waits
 * for the outcome notification, and timers retry or abandon the upload. InitializeUnit must run
 * before use, because it wires the timer handlers and creates DynaStatus.
 */
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Common.Extensions;
using Privivia.ObdeRex.Domain.Entities.Messages;
using Privivia.ObdeRex.Domain.Entities.Net.MlNet;
using Privivia.ObdeRex.Domain.Entities.Sensors;
using Privivia.ObdeRex.Domain.Entities.Shared;
using Privivia.ObdeRex.Domain.Interfaces.Net.MlNet;
using Privivia.ObdeRex.Domain.Interfaces.Units;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Controls.Primitives;
using Caliburn.Micro;
using Castle.Core.Logging;

namespace Privivia.ObdeRex.Domain.Entities.Units
{
	[Serializable]
	public sealed class DynaSpeedUnit : Ml6
	{
		public override SensorFunction Function => SensorFunction.MovingForce;

		/// <summary>
		/// Captured when a table is sent and handed to the sensor only once the device confirms
		/// that table.
		/// </summary>
		private int _opMode;
		private float _safetyDistance;
		/// <summary>
		/// Id of the table the device last confirmed; Guid.Empty means none is registered.
		/// </summary>
		private Guid _tableId;
		/// <summary>
		/// Id of the table in flight, promoted to _tableId only by a DataTableImplemented outcome.
		/// </summary>
		private Guid _tempTableId;
		/// <summary>
		/// Name of the setup or data-table outcome last raised through PropertyChanged.
		/// </summary>
		private string _lastOutcome;
		public bool SetupOk => _lastOutcome == nameof(SetupOk);
		public bool SetupFailed => _lastOutcome == nameof(SetupFailed);
		public bool DefaultDataTable => _lastOutcome == nameof(DefaultDataTable);
		public bool DataTableImplemented => _lastOutcome == nameof(DataTableImplemented);
		/// <summary>
		/// True when the table request in flight has deleteTable == 1; it decides whether
		/// DefaultDataTable or SetupFailed is treated as a deletion outcome.
		/// </summary>
		private bool _deletingTable;
		private int? _devStat1;
		private int? _devStat2;
		/// <summary>
		/// Make each DevStat2 reaction fire once per device state; a 0/0 report re-arms both.
		/// </summary>
		private bool _dynaVersionChecked;
		private bool _dynaBootModeChecked;
		/// <summary>
		/// Started after Command60 Action42/44; if no 0x3C acknowledgement stops it within 2 s,
		/// ResendCommand is raised.
		/// </summary>
		[NonSerialized] private Timer _timeoutTimer = new Timer
		{
			Interval = 2000,
			AutoReset = false
		};
		/// <summary>
		/// When true, ProcessData still updates DynaStatus but does not pass samples to the sensor.
		/// </summary>
		private bool _skipDataProcessing;
		/// <summary>
		/// On elapse abandons any table update still in progress.
		/// </summary>
		[NonSerialized] private Timer _tableUpdateTimeoutTimer = new Timer
		{
			Interval = 4000,
			AutoReset = false
		};
		/// <summary>
		/// Started after the first send of a table; on elapse it resends the stored command if the
		/// confirmed id still differs.
		/// </summary>
		[NonSerialized] private Timer _tableUpdateNoResponseTimer = new Timer
		{
			Interval = 3000,
			AutoReset = false
		};
		/// <summary>
		/// True from a table send until the outcome handler or a timer clears it; while set, new
		/// table sends are parked and Action11 continue requests are dropped.
		/// </summary>
		private bool _updatingTable;
		/// <summary>
		/// Started on a 0/0 report when no check has run, so an update request is still published
		/// if the device stays at 0/0 for 60 s.
		/// </summary>
		[NonSerialized] private Timer _raspbarryStatusTimer = new Timer
		{
			Interval = 60000,
			AutoReset = false
		};
		/// <summary>
		/// Kept in a field so a newer send or a timer can detach the pending outcome handler.
		/// </summary>
		[NonSerialized] private PropertyChangedEventHandler _handlerStart;
		/// <summary>
		/// Only the latest table command received during an upload is kept; later ones overwrite
		/// it.
		/// </summary>
		[NonSerialized] private Tuple<MpuCommands, MpuActions, object[]> _declinedCommand;
		/// <summary>
		/// Toggles on each table send: stored when empty, cleared when already set, so the timer's
		/// resend clears it and no second retry is scheduled.
		/// </summary>
		[NonSerialized] private Tuple<MpuCommands, MpuActions, object[]> _notSentTableCommand;
		/// <summary>
		/// Holds back a pull-in write until _canUpdatePullIn allows it, then sends the latest
		/// requested speed.
		/// </summary>
		[NonSerialized] private Timer _delaySetPullInTimer = new Timer
		{
			Interval = 2000,
			AutoReset = false
		};
		/// <summary>
		/// Set by a 0x3A Ok acknowledgement or by the delay timer, and cleared by each pull-in
		/// send.
		/// </summary>
		private bool _canUpdatePullIn;
		private bool _canRequestPullIn;
		/// <summary>
		/// Pending pull-in speed; clamped to at least 2 on request and set back to 2 after each
		/// send.
		/// </summary>
		private int _pullinSpeed = 1;
		/// <summary>
		/// Started when PullInSpeed receives an out-of-range value, to read the value from the
		/// device again.
		/// </summary>
		[NonSerialized] private Timer _pullInRequestTimer = new Timer(1000) { AutoReset = false };
		[NonSerialized] private Timer _reqProdDataTimer = new Timer(2000) { AutoReset = false };
		/// <summary>
		/// Recreated by InitializeUnit; SetDynaStatus requires it to exist.
		/// </summary>
		[NonSerialized] private DfgStatus _dynaStatus;
		private bool _heavyLoad;
		private DynaHeavyLoadStates _heavyLoadState;
		private bool _dynaUpToDate;
		private byte _pullInSpeed;
		private byte _rfStatus;

		public DfgStatus DynaStatus
		{
			get { return _dynaStatus; }
			set { _dynaStatus = value; }
		}

		public override int? DevStat1
		{
			get { return _devStat1; }
			set
			{
				// Only logs and stores; the checks run in DevStat2, which reads this field, so a
				// new pair is evaluated only when DevStat2 is assigned after DevStat1.
				if (_devStat1 == value)
					return;

				IoC.Get<ILogger>().Info($"Changing dynaSpeed devStat1 from {_devStat1} to {value}");

				_devStat1 = value;
			}
		}

		public override int? DevStat2
		{
			get { return _devStat2; }
			set
			{
				if (_devStat2 == value)
					return;

				IoC.Get<ILogger>().Info($"Changing dynaSpeed devStat2 from {_devStat2} to {value}");

				_devStat2 = value;

				NotifyOnPropertyChanged();

				// Clearing to null skips every check.
				if (_devStat2 == null)
					return;

				// A 0/0 report re-arms both checks, so the next report is evaluated again.
				if (_devStat1 == 0)
				{
					if (_devStat2 == 0)
					{
						//memory test after firstsection or switching to raspberry status
						if (_dynaVersionChecked || _dynaBootModeChecked)
						{
							_dynaVersionChecked = false;
							_dynaBootModeChecked = false;
						}
					}
				}

				// devStat1 == 1 carries the version in devStat2. Example: 42 is below 50, so
				// DynaUpToDate is false and RequiredUpdate is published with 42. 55 counts as up
				// to date, but if FwUpdateRequired was set, RequiredUpdate is published once and
				// the flag is cleared.
				if (_devStat1 == 1 && !_dynaVersionChecked)
				{
					_dynaVersionChecked = true;
					Status.ClearFlag(UnitStatus.Bootloader);

					if (_devStat2 < 50) //this is an indication that version is below 50
					{
						DynaUpToDate = false;
						var msg = new MessageForNetProxy(MessageActions.RequiredUpdate, this, _devStat2.Value);
						IoC.Get<IEventAggregator>().PublishOnUIThreadAsync(msg);
					}
					else
					{
						DynaUpToDate = true;
						if (FwUpdateRequired)
						{
							IoC.Get<ILogger>().Info("[dynaSpeed Unit] - Raspberry updated but, needs firmware update");

							FwUpdateRequired = false;

							var msg = new MessageForNetProxy(MessageActions.RequiredUpdate, this, _devStat2.Value);
							IoC.Get<IEventAggregator>().PublishOnUIThreadAsync(msg);
						}
					}
					AwaitingStatusUpdate = false;
				}
				else if (_devStat1 == 0 && _devStat2 > 0 && _dynaVersionChecked)
				{
					// A (0, >0) report after a version check means the device is in boot mode; the
					// version check is re-armed for its return.
					_dynaVersionChecked = false;
					Status.SetFlag(UnitStatus.Bootloader);
				}
				else if (_devStat1 == 0 && _devStat2 > 0 && !_dynaBootModeChecked)
				{
					// On a first (0, >0) report, wait 5 s and re-read the fields, so that a
					// passing state does not trigger an update. Only if the state holds is the
					// device marked out of date, flagged Bootloader and asked to update, once.
					Task.Run(async () =>
					{
						IoC.Get<ILogger>().Info("---------- 1");

						await Task.Delay(5000);

						IoC.Get<ILogger>().Info("---------- 2");

						if (_devStat1 == 0 && _devStat2 > 0 && !_dynaBootModeChecked)
						{
							DynaUpToDate = false;
							_dynaBootModeChecked = true;
							Status.SetFlag(UnitStatus.Bootloader);
							var msg = new MessageForNetProxy(MessageActions.RequiredUpdate, this, _devStat2.Value);
							await IoC.Get<IEventAggregator>().PublishOnUIThreadAsync(msg);
						}

						AwaitingStatusUpdate = false;
					});
				}

				// The Raspberry goes to boot mode in quite a few situations, without sending a devStat= 0 0
				// for instance, when the .bat for unit file copy is used.
				// Since we can't know when the raspberry is going to restart because of this, when we receive the status code of 
				// the raspberry, we start this timer, to check back anyway for the devStats of the unit.
				if (_devStat1 == 0 && _devStat2 == 0 && !_dynaBootModeChecked && !_dynaVersionChecked && !_raspbarryStatusTimer.Enabled)
				{
					// On elapse, publishes RequiredUpdate only if the device still reports 0/0 and
					// no check has run since; AwaitingStatusUpdate is cleared either way. The
					// Enabled guard keeps a pending run from being restarted.
					ElapsedEventHandler raspbarryStatusHandler = null;
					raspbarryStatusHandler = (sender, args) =>
					{
						_raspbarryStatusTimer.Elapsed -= raspbarryStatusHandler;
						if (_devStat1 == 0 && _devStat2 == 0 && !_dynaBootModeChecked && !_dynaVersionChecked)
						{
							var msg = new MessageForNetProxy(MessageActions.RequiredUpdate, this, _devStat2.Value);
							IoC.Get<IEventAggregator>().PublishOnUIThreadAsync(msg);
						}

						AwaitingStatusUpdate = false;
					};
					_raspbarryStatusTimer.Elapsed += raspbarryStatusHandler;
					_raspbarryStatusTimer.Start();
				}
			}
		}

		public bool DynaUpToDate
		{
			get { return _dynaUpToDate; }
			private set
			{
				_dynaUpToDate = value;
			}
		}

		public bool CommandAcknowledged { get; private set; }
		public bool ResendCommand { get; private set; }

		public override int RecordingSampleRate
		{
			get { return 200; }
		}

		public Guid TableId
		{
			get
			{
				return _tableId;
			}
		}

		public bool HeavyLoad
		{
			get
			{
				return _heavyLoad;
			}
			set
			{
				_heavyLoad = value;

				NotifyOnPropertyChanged();
			}
		}

		public DynaHeavyLoadStates HeavyLoadState
		{
			get
			{
				return _heavyLoadState;
			}
			set
			{
				_heavyLoadState = value;

				NotifyOnPropertyChanged();
			}
		}

		public byte PullInSpeed
		{
			get
			{
				return _pullInSpeed;
			}
			set
			{
				// Valid range is 2 to 8. For example, 0 is not stored; it starts the 1 s timer
				// that requests the value from the device again.
				if (value < 2 || value > 8)
				{
					_pullInRequestTimer.Start();

					return;
				}

				if (_pullInSpeed != value)
				{
					_pullInSpeed = value;

					NotifyOnPropertyChanged();
				}
			}
		}

		public override byte RfStatus
		{
			get
			{
				return _rfStatus;
			}
			set
			{
				if (_rfStatus != value)
				{
					_rfStatus = value;
				}
			}
		}

		/// <summary>
		/// True only when RfStatus is exactly 1.
		/// </summary>
		public bool RaspberryStarted => _rfStatus == 1;

		public bool FwUpdateRequired { get; set; }

		public bool HomeSensorActive { get; set; }

		public bool EndSensorActive { get; set; }

		public bool LidSensorActive { get; set; }

		public bool ShouldDeleteTable { get; private set; }

		public DynaSpeedUnit()
		{
			// Sensors[0] is cast to DynaSpeedSensor throughout the class, so it must stay at index
			// 0.
			Sensors.Add(new DynaSpeedSensor(this, 0));
		}

		public DynaSpeedUnit(MlSocket mlSocket)
			: base(mlSocket)
		{
			// Cleared later by the devStat handling paths.
			AwaitingStatusUpdate = true;
			Sensors.Add(new DynaSpeedSensor(this, 0));
		}

		protected override bool ProcessData(byte[] data)
		{
			// Frame layout: byte 6 is a rate divisor and byte 7 a section count. The header bytes
			// go to the samples, and each 16-byte block from offset 8 gives 12 sample bytes and 4
			// status bytes.
			if (data == null || data.Length < 8)
				return false;

			// Rate is 10000 divided by byte 6; for example, 50 gives 200. A zero divisor leaves
			// SampleRate unchanged.
			if (data[6] != 0)
				SampleRate = 10000 / data[6];

			var samples = new List<byte>();
			var dynaState = new List<byte>();

			if (data[6] != 0 && SampleRate == 0)
				SampleRate = 10000 / data[6];

			byte sections = data[7];
			samples.AddRange(data.SubArray(2, 6));
			dynaState.Add(data[7]);

			// Reads exactly `sections` blocks; for example, sections = 3 gives i = 8, 24, 40. The
			// length check stops at the last complete block of a short frame.
			for (int i = 8; i < (sections * 16) && i + 16 <= data.Length; i += 16)
			{
				samples.AddRange(data.SubArray(i, 4));
				samples.AddRange(data.SubArray(i + 4, 4));
				samples.AddRange(data.SubArray(i + 8, 4));
				dynaState.AddRange(data.SubArray(i + 12, 4));
			}

			if (!_skipDataProcessing)
				Sensors[0].ProcessData(samples.ToArray());

			// dynaState starts with the section count followed by 4 bytes per block, the layout
			// SetDynaStatus expects.
			SetDynaStatus(dynaState.ToArray());

			return true;
		}

		protected override bool Acknowledge(IList<byte> data)
		{
			// Byte 2 is the acknowledged command and byte 3 the result code; cases not handled
			// here fall through to the base class.
			var command = data[2];
			var result = (Acknowledge)data[3];

			switch (result)
			{
				case Common.Acknowledge.Ok:
					switch (command)
					{
						// Allows the next pull-in write and raises SetupOk, which a pending table
						// handler treats as an outcome.
						case Constants.CMD_SND_SETUP:
							if (!_canUpdatePullIn)
							{
								_canUpdatePullIn = true;
							}
							IoC.Get<ILogger>().Info("Ack OK received -SetupOk-");

							_lastOutcome = nameof(SetupOk); NotifyOnPropertyChanged(nameof(SetupOk));
							break;
						// Stopping the timer and marking the acknowledgement keeps
						// TimeoutTimerOnElapsed from raising ResendCommand.
						case Constants.CMD_SND_COMMAND:
							_timeoutTimer.Stop();
							CommandAcknowledged = true;
							break;
						default:
							return base.Acknowledge(data);
					}
					break;
				case Common.Acknowledge.PageFault_DataBlockFault:
					if (command == Constants.CMD_SND_COMMAND)
					{
						// A 0x3C page fault asks for a resend at once instead of waiting for the
						// timeout.
						_timeoutTimer.Stop();
						ResendCommand = true;
					}
					else
					{//Unsufficient data
						return base.Acknowledge(data);
					}

					IoC.Get<ILogger>().Warn($"Acknowledge command {command}; result --> {nameof(Common.Acknowledge.PageFault_DataBlockFault)}");

					break;
				case Common.Acknowledge.CompareFault:

					IoC.Get<ILogger>().Warn($"Acknowledge command {command}; result --> Compare_Fault");

					break;
				case Common.Acknowledge.ValueOutOfRange:
					// A 0x3A rejection raises SetupFailed, which ends a pending table upload as
					// failed.
					if (command == Constants.CMD_SND_SETUP)
					{//0x3A by unsufficient data
						_lastOutcome = nameof(SetupFailed); NotifyOnPropertyChanged(nameof(SetupFailed));
					}
					else
					{
						return base.Acknowledge(data);
					}

					IoC.Get<ILogger>().Warn($"Acknowledge command {command}; result --> {nameof(Common.Acknowledge.ValueOutOfRange)}");

					break;
				case Common.Acknowledge.FunctionNotAvailable:
					// Same as the out-of-range case: a 0x3A rejection ends the upload as failed.
					if (command == Constants.CMD_SND_SETUP)
					{
						_lastOutcome = nameof(SetupFailed); NotifyOnPropertyChanged(nameof(SetupFailed));
					}
					else
					{
						return base.Acknowledge(data);
					}

					IoC.Get<ILogger>().Warn($"Acknowledge command {command}; result --> {nameof(Common.Acknowledge.FunctionNotAvailable)}");

					break;
				case Common.Acknowledge.DataTableDefault:
					// Table outcomes are raised for any command byte; the table handler decides
					// what they mean.
					IoC.Get<ILogger>().Info("Default table implemented");
					_lastOutcome = nameof(DefaultDataTable); NotifyOnPropertyChanged(nameof(DefaultDataTable));

					break;
				case Common.Acknowledge.DataTableImplement:

					IoC.Get<ILogger>().Info("Data table implemented");

					_lastOutcome = nameof(DataTableImplemented); NotifyOnPropertyChanged(nameof(DataTableImplemented));

					break;
				default:
					return base.Acknowledge(data);
			}

			return true;
		}

		internal void SetDynaStatus(byte[] data)
		{
			// data[0] is the section count, followed by 4-byte groups. Each group overwrites the
			// previous values, so the last complete group wins; for example, 2 sections read i = 1
			// and 5.
			byte sectionCount = data[0];

			for (int i = 1; i < (sectionCount * 4) && i + 3 < data.Length; i += 4)
			{
				DynaStatus.SetStatus(DfgStatus.DfgStatusType.StatusWord, data[i]);
				DynaStatus.SetStatus(DfgStatus.DfgStatusType.ErrorCode, data[i + 1]);
				DynaStatus.SetStatus(DfgStatus.DfgStatusType.RaspberryStatus, data[i + 2]);
				DynaStatus.SetStatus(DfgStatus.DfgStatusType.DfxStatus, data[i + 3]);
			}
		}

		public override void InitializeUnit()
		{
			IoC.Get<ILogger>().InfoFormat("Initializing dynaSpeed Unit");

			// Disposes the previous status object before replacing it, so a re-initialised unit
			// keeps only one.
			DynaStatus?.Dispose();
			DynaStatus = new DfgStatus(this);

			// Detaching before attaching leaves exactly one handler per timer when InitializeUnit
			// runs again.
			_pullInRequestTimer.Elapsed -= PullInRequestTimerOnElapsed;
			_pullInRequestTimer.Elapsed += PullInRequestTimerOnElapsed;
			_timeoutTimer.Elapsed -= TimeoutTimerOnElapsed;
			_timeoutTimer.Elapsed += TimeoutTimerOnElapsed;
			_tableUpdateTimeoutTimer.Elapsed -= TableUpdateTimeoutTimerOnElapsed;
			_tableUpdateTimeoutTimer.Elapsed += TableUpdateTimeoutTimerOnElapsed;
			_tableUpdateNoResponseTimer.Elapsed -= TableUpdateNoResponseTimerOnElapsed;
			_tableUpdateNoResponseTimer.Elapsed += TableUpdateNoResponseTimerOnElapsed;
			_delaySetPullInTimer.Elapsed -= DelaySetPullInTimerOnElapsed;
			_delaySetPullInTimer.Elapsed += DelaySetPullInTimerOnElapsed;
			_reqProdDataTimer.Elapsed -= ReqProdDataTimerOnElapsed;
			_reqProdDataTimer.Elapsed += ReqProdDataTimerOnElapsed;
			_reqProdDataTimer.Reset();
			HomeSensorActive = false;
			EndSensorActive = false;
			// These defaults feed the bit mask ToggleSensor builds: lid on, home and end off.
			LidSensorActive = true;
			base.InitializeUnit();
		}

		public override async void RequestData(MpuCommands command, MpuActions action, params object[] data)
		{
			// Every payload begins with the action byte and is sent under the command byte; the
			// method is async void, so callers cannot await it.
			var samples = new List<byte>();
			switch (command)
			{
				case MpuCommands.Command58:
					switch (action)
					{
						case MpuActions.Action0F:
							var option2 = (byte)data[0];
							samples = new List<byte> { (byte)action, option2 };
							break;
						case MpuActions.Action10: // pause unit
							var option3 =  (byte)data[0];
							samples = new List<byte> { (byte)action, option3 };
							break;
						case MpuActions.Action11: // continue unit
							if (_updatingTable) // avoid continuing during test, better solution would be send action11 after action15 has returned correctly but with this small hack at least test is not corrupted
								return;
							var table = (byte)data[0];
							var stopUnit = (byte)data[1];
							samples = new List<byte> {(byte)action, table, stopUnit };

							// Only table 1 with stopUnit 1 marks the heavy load as accepted;
							// PauseUnit and ResumeUnit send table 0.
							if (table == 1 && stopUnit == 1)
							{
								HeavyLoadState = DynaHeavyLoadStates.Accepted;
							}

							break;
						case MpuActions.Action13: // PullIn speed
							// Speeds below 2 are clamped: 1 becomes 2, and 5 stays 5. Without
							// permission, the first call starts the delay timer and later calls
							// reset it, and the latest speed waits in _pullinSpeed.
							_pullinSpeed = (int) data[0] < 2 ? 2 : (int)data[0];
							
							if (!_delaySetPullInTimer.Enabled && !_canUpdatePullIn)
							{
								_delaySetPullInTimer.Start();
								IoC.Get<ILogger>().InfoFormat("1. Delay pullin timer {0}, can update pullin {1}", _delaySetPullInTimer.Enabled, _canUpdatePullIn);
								return;
							}
							if (_delaySetPullInTimer.Enabled && !_canUpdatePullIn)
							{
								_delaySetPullInTimer.Reset();
								IoC.Get<ILogger>().InfoFormat("2. Delay pullin timer {0}, can update pullin {1}", _delaySetPullInTimer.Enabled, _canUpdatePullIn);
								return;
							}

							// Each send uses up the permission; the next write needs a new 0x3A
							// acknowledgement or the delay timer.
							_canUpdatePullIn = false;

							samples = new List<byte> { (byte)action, (byte)_pullinSpeed};
							_pullinSpeed = 2;
							IoC.Get<ILogger>().InfoFormat("Sending pullin");
						
							break;
						case MpuActions.Action14: // Continue Distance

							// BitConverter writes the float's 4 bytes in the machine's byte order,
							// as for every float in these payloads.
							var continueDistance = BitConverter.GetBytes((float)data[0]);
							samples = new List<byte> { (byte)action};
							samples.AddRange(continueDistance);

							break;
						case MpuActions.Action15: // Send Table

							// Tables are sent only to an up-to-date device, and a non-empty id
							// equal to the confirmed one is skipped; an empty id, as DeleteTable
							// sends, always passes.
							if (!DynaUpToDate)
								return;

							if (TableId == ((Guid)data[data.Length - 1]) && ((Guid)data[data.Length - 1] != Guid.Empty))
							{
								IoC.Get<ILogger>().Info($"Skipping sending the same table");
								return;
							}

							// A second upload while one is pending is parked and replayed by the
							// outcome handler.
							if (_updatingTable)
							{
								_declinedCommand = new Tuple<MpuCommands, MpuActions, object[]>(command, action, data);
								return;
							}

							if (_notSentTableCommand == null)
							{
								_notSentTableCommand = new Tuple<MpuCommands, MpuActions, object[]>(command, action, data);
							}
							else
							{
								_notSentTableCommand = null;
							}

							_updatingTable = true;

							// Sensor data sending stays off until the outcome handler turns it
							// back on.
							if (Sensors.Count > 0)
							{
								((DynaSpeedSensor) Sensors[0]).SkipDataSending = true;
								IoC.Get<ILogger>().Info("Setting SKIPDATASENDING to TRUE");
							}
							
							ShouldDeleteTable = false;

							// Layout: indexes 0 to 18 are fixed fields, 19 is the point count,
							// then value pairs, and the last element is the table Guid. Each
							// element must be boxed as exactly the type it is unboxed to here (int
							// or float), or the cast throws.
							var opmode = (byte)(int)data[0];
							var factor = (byte)(int)data[1];
							var deleteTable = (byte)(int)data[2];

							var resForce = BitConverter.GetBytes((float)data[3]);
							var force = BitConverter.GetBytes((float)data[4]);
							var distance = BitConverter.GetBytes((float)data[5]);

							var spindle = (byte)(int)data[6];
							var axialLimit = (byte)(int)data[7];
							var unUsed3 = (byte)(int)data[8];

							_deletingTable = deleteTable == 1;


							var v1 = BitConverter.GetBytes((float)data[9]);
							var v2 = BitConverter.GetBytes((float)data[10]);
							var v3 = BitConverter.GetBytes((float)data[11]);
							var v4 = BitConverter.GetBytes((float)data[12]);
							var v5 = BitConverter.GetBytes((float)data[13]);
							var v6 = BitConverter.GetBytes((float)data[14]);
							var v7 = BitConverter.GetBytes((float)data[15]);
							var v8 = BitConverter.GetBytes((float)data[16]);
							var v9 = BitConverter.GetBytes((float)data[17]);
							var v10 = BitConverter.GetBytes((float)data[18]);

							samples = new List<byte> { (byte)action, opmode, factor, deleteTable };
							samples.AddRange(resForce);
							samples.AddRange(force);
							samples.AddRange(distance);
							samples.Add(spindle);
							samples.Add(axialLimit);
							samples.Add(unUsed3);

							samples.AddRange(v1);
							samples.AddRange(v2);
							samples.AddRange(v3);
							samples.AddRange(v4);
							samples.AddRange(v5);
							samples.AddRange(v6);
							samples.AddRange(v7);
							samples.AddRange(v8);
							samples.AddRange(v9);
							samples.AddRange(v10);

							byte pointsCount = (byte)(int)data[19];
							// Example: pointsCount 3 gives maxIndex 25, so index takes 20, 22, 24
							// and reads elements 20 to 25, with the Guid at 26.
							var maxIndex = pointsCount * 2 + 19;

							samples.Add(pointsCount);

							for (int index = 20; index < maxIndex; index += 2)
							{
								var tempDispVal = BitConverter.GetBytes((float)data[index]);
								// The second value of each pair is scaled by standard gravity,
								// 9.80665.
								var tempGravity = BitConverter.GetBytes(((float)data[index + 1] * Constants.GRAVITY));
								samples.AddRange(tempDispVal);
								samples.AddRange(tempGravity);
							}

							IoC.Get<ILogger>().Info($"DSUnit ---> DYNA TABLE data converted ; ID is {(Guid)data[data.Length - 1]}");

							// Ready stays cleared and Updating stays set until the handler sees an
							// outcome.
							Status.ClearFlag(UnitStatus.Ready);
							Status.SetFlag(UnitStatus.Updating);

							//distance to actual unit
							_opMode = (int)data[0];
							_safetyDistance = (float)data[5];
							_tempTableId = (Guid)data[data.Length - 1];
							// Only one outcome handler may wait at a time, so the previous one is
							// detached first.
							if (_handlerStart != null)
							{
								PropertyChanged -= _handlerStart;
							}

							_handlerStart = null;
							_handlerStart = new PropertyChangedEventHandler((s, ex) =>
							{
								IoC.Get<ILogger>().Info("ENTERING HANDLER ; Prop name is " + ex.PropertyName);

								// Other properties are ignored; the first outcome notification
								// detaches the handler, so it handles exactly one outcome.
								if (!ex.PropertyName.Equals("SetupOk") && !ex.PropertyName.Equals("SetupFailed") && !ex.PropertyName.Equals("DefaultDataTable") && !ex.PropertyName.Equals("DataTableImplemented"))
									return;

								PropertyChanged -= _handlerStart;

								// A parked command is replayed after SetupOk or SetupFailed. After
								// a table notification it is replayed only if its id differs from
								// the table just sent. A replay returns early and leaves this
								// outcome's status to the new send.
								if (_declinedCommand != null)
								{
									var accept = true;

									if (ex.PropertyName.Equals("DataTableImplemented") || ex.PropertyName.Equals("DefaultDataTable"))
									{
										var nTableId = (Guid)_declinedCommand.Item3[_declinedCommand.Item3.Length - 1];

										if (nTableId == _tempTableId)
										{
											accept = false;
										}
									}

									if (accept)
									{
										_updatingTable = false;

										var tempCommand = _declinedCommand.Item1;
										var tempAction = _declinedCommand.Item2;
										var tempData = _declinedCommand.Item3;

										_declinedCommand = null;
										RequestData(tempCommand, tempAction, tempData);

										IoC.Get<ILogger>().Info("Processing canceled command");

										return;
									}
								}

								// Success: commit the id, stop the retry, pass opmode and safety
								// distance to the sensor, and mark the unit Ready.
								if (ex.PropertyName.Equals("DataTableImplemented"))
								{
									_tableId = _tempTableId;

									_tableUpdateNoResponseTimer.Stop();
									_notSentTableCommand = null;

									if (Sensors.Count > 0)
									{
										((DynaSpeedSensor) Sensors[0]).SetTableParameters(_opMode, _safetyDistance, 0);
									}

									Status.ClearFlag(UnitStatus.Updating);
									Status.SetFlag(UnitStatus.Ready);

									IoC.Get<ILogger>().Info($"NEW TABLE Registered {_tableId}");
								}
								else if (_deletingTable && ex.PropertyName.Equals("DefaultDataTable"))
								{
									//DefaultDataTable
									_tableId = Guid.Empty;

									// A confirmed deletion clears the registered id and leaves the
									// unit neither Updating nor Ready.
									_tableUpdateNoResponseTimer.Stop();
									_notSentTableCommand = null;

									Status.ClearFlag(UnitStatus.Updating);
									Status.ClearFlag(UnitStatus.Ready);

									IoC.Get<ILogger>().Info("Default table implemented");
								}
								else if (ex.PropertyName == "SetupFailed")
								{
									// Failure clears the registered table and the sensor
									// parameters, using the same -1 markers as
									// RegisterOffset(true); for a delete request it sets
									// ShouldDeleteTable.
									_tableUpdateNoResponseTimer.Stop();
									_notSentTableCommand = null;

									Status.ClearFlag(UnitStatus.Updating);
									_tableId = Guid.Empty;

									if (Sensors.Count > 0)
									{
										((DynaSpeedSensor) Sensors[0]).SetTableParameters(-1, -1f, 0);
									}

									if (_deletingTable)
									{
										ShouldDeleteTable = true;
									}
								}

								_skipDataProcessing = false;
								_updatingTable = false;

								if (Sensors.Count > 0)
								{
									((DynaSpeedSensor)Sensors[0]).SkipDataSending = false;
									IoC.Get<ILogger>().Info("Setting SKIPDATASENDING to FALSE -2-");
								}

								// The message reports whether the outcome was SetupOk and whether
								// a table is now registered.
								var msg = new MessageForTestView(MessageActions.DynaStatusRecived, ex.PropertyName == "SetupOk", _tableId != Guid.Empty);
								IoC.Get<IEventAggregator>().PublishOnUIThreadAsync(msg);
							});
							// Detaching first keeps repeated sends from attaching the handler
							// twice.
							PropertyChanged -= _handlerStart;
							PropertyChanged += _handlerStart;

							IoC.Get<ILogger>().Info("Attached to dyna PropertyChanged event");

							_tableUpdateTimeoutTimer.Stop();
							_tableUpdateTimeoutTimer.Start();

							// The no-response retry is scheduled only when this send stored a
							// copy, that is, on a first attempt.
							if (_notSentTableCommand != null)
							{
								_tableUpdateNoResponseTimer.Start();
							}
							break;
					}
					break;
				case MpuCommands.Command60:
					switch (action)
					{
						case MpuActions.Action40:
							byte control = 1;
							samples = new List<byte> { (byte)action, control };
							break;
						case MpuActions.Action42:
							// The password bytes follow the action byte; the 2 s timer then waits
							// for the 0x3C acknowledgement.
							var password = (byte[])data[0];
							samples = new List<byte> { (byte)action };
							samples.AddRange(password);
							_timeoutTimer.Start();
							break;
						case MpuActions.Action44:
							var pswdChar = (byte)data[0];
							samples = new List<byte> { (byte)action, pswdChar };
							// pswdChar 0 carries the firmware image, prefixed with its length as a
							// 2-byte short.
							if (pswdChar == 0)
							{
								var firmware = (byte[]) data[1];
								var length = BitConverter.GetBytes((short) firmware.Length);
								samples.AddRange(length);
								samples.AddRange(firmware);
							}
							_timeoutTimer.Start();
							break;
					}
					break;
			}

			Send((byte)command, samples.ToArray());

			if (command == MpuCommands.Command58 && action == MpuActions.Action15)
			{
				IoC.Get<ILogger>().Info("DSUnit ---> DYNA TABLE sent");
			}

			if (command == MpuCommands.Command58 && action == MpuActions.Action13)
			{
				// After a pull-in write, waits 200 ms and reads the speed back from the device.
				await Task.Run(async () =>
				{
					await Task.Delay(200);
					RequestProductionData(ProductionBlockIdentifier.PullinSpeed);
				});
			}

			// Flags reset after every send so that only a later acknowledgement sets them; for
			// Action13 this runs after the awaited read-back.
			CommandAcknowledged = false;
			ResendCommand = false;
		}

		public override void RegisterOffset(bool reset = false)
		{
			// With no sensors there is nothing to zero.
			if (Sensors == null || !Sensors.Any())
			{
				return;
			}

			//zeroset only dyna sensor
			var dSensor = Sensors[0] as DynaSpeedSensor;

			if (dSensor != null)
			{
				// A reset clears the table parameters with -1 markers; otherwise the sensor's
				// current reading becomes its zero.
				if (reset)
				{
					dSensor.SetTableParameters(-1, -1f, 0f);
				}
				else
				{
					dSensor.ZeroSet();
				}
			}
		}

		public void SetPullInSpeed(float speed)
		{
			// The float is truncated to int, so 3.7 becomes 3 before RequestData clamps it.
			RequestData(MpuCommands.Command58, MpuActions.Action13, new object[] { (int)speed });
		}

		public void GetPullInSpeed()
		{
			RequestProductionData(ProductionBlockIdentifier.PullinSpeed);
		}

		public void DeleteTable()
		{
			// A full table with deleteTable 1, zero points and Guid.Empty. Each element is boxed
			// as the type RequestData unboxes, and the empty id keeps the same-table skip from
			// applying.
			var data = new List<object>
			{
				0,	//opmode
				0,	//factor
				1,	//deleteTable

				0f, //resulting force
				0f,	//force
				0f,	//distance

				0,	//spindle
				0,	//axialLimit
				0,	//unUsed3

				0f, //vector[0]
				0f, //vector[1]
				0f, //vector[2]
				0f, //vector[3]
				0f, //vector[4]
				0f, //vector[5]
				0f, //vector[6]
				0f, //vector[7]
				0f, //vector[8]
				0f, //vector[9]

				0, //ptCounter

				Guid.Empty
			};
			RequestData(MpuCommands.Command58, MpuActions.Action15, data.ToArray());
		}

		public void PauseUnit()
		{
			// Table 0 with stopUnit 1; ResumeUnit sends stopUnit 0.
			var data = new List<object>() { (byte)0, (byte)1 };

			RequestData(MpuCommands.Command58, MpuActions.Action11, data.ToArray());
		}

		public void ResumeUnit()
		{
			var data = new List<object>() { (byte)0, (byte)0 };

			RequestData(MpuCommands.Command58, MpuActions.Action11, data.ToArray());
		}

		public override void ResetUnitSettings()
		{
			// Writes the fields directly, bypassing the DevStat setters, so nothing is logged or
			// checked and the next pair is evaluated from scratch.
			_devStat1 = null;
			_devStat2 = null;
			_dynaVersionChecked = false;
			_dynaBootModeChecked = false;
			_dynaUpToDate = false;

			_tableId = Guid.Empty;

			base.ResetUnitSettings();
		}

		public void ToggleSensor(object source)
		{
			if (source == null)
				return;

			var toggle = source as ToggleButton;

			if (toggle == null)
				return;

			if (toggle.Tag == null)
				return;

			var tag = toggle.Tag as string;

			if (tag == null)
				return;

			// The upper five bits stay set; bit 0 is home, bit 1 end and bit 2 lid. The toggled
			// sensor's bit comes from the button, the others from the stored flags. Example: end
			// checked with lid active gives 0xf8 | 2 | 4 = 0xfe. An unknown tag or a null
			// IsChecked sends 0xf8 alone.
			byte ctrl = 0xf8;

			switch (tag.ToLower())
			{
				case "hometogglebutton":
					if (toggle.IsChecked != null)
					{
						if (toggle.IsChecked.Value)
							ctrl |= 1;

						if (EndSensorActive)
							ctrl |= 2;

						if (LidSensorActive)
							ctrl |= 4;
					}
					break;
				case "endtogglebutton":
					if (toggle.IsChecked != null)
					{
						if (toggle.IsChecked.Value)
							ctrl |= 2;

						if (HomeSensorActive)
							ctrl |= 1;

						if (LidSensorActive)
							ctrl |= 4;
					}
					break;
				case "lidtogglebutton":
					if (toggle.IsChecked != null)
					{
						if (toggle.IsChecked.Value)
							ctrl |= 4;

						if (HomeSensorActive)
							ctrl |= 1;

						if (EndSensorActive)
							ctrl |= 2;
					}
					break;
			}

			var data = new List<object>() { ctrl };

			RequestData(MpuCommands.Command58, MpuActions.Action0F, data.ToArray());
		}

		public void SetGearToDefault()
		{
			// Cast throws InvalidCastException if any sensor is not a DynaSpeedSensor.
			foreach (var sensor in Sensors.Cast<DynaSpeedSensor>())
			{
				sensor.Dyna2Gear = false;
			}
		}

		public void GearUp()
		{
			foreach (var sensor in Sensors.Cast<DynaSpeedSensor>())
			{
				sensor.Dyna2Gear = true;
			}
		} 

		private void DelaySetPullInTimerOnElapsed(object sender, ElapsedEventArgs e)
		{
			// Permission is set first, so RequestData sends the pending speed instead of deferring
			// it again.
			_canUpdatePullIn = true;
			RequestData(MpuCommands.Command58, MpuActions.Action13, new object[] { _pullinSpeed });
			IoC.Get<ILogger>().InfoFormat("Delay Timer  -  Sending pull in");
		}

		private void ReqProdDataTimerOnElapsed(object sender, ElapsedEventArgs e)
		{
			RequestProductionData(ProductionBlockIdentifier.PullinSpeed);
			IoC.Get<ILogger>().InfoFormat("Requesting pull in");
		}

		private void TableUpdateTimeoutTimerOnElapsed(object sender, ElapsedEventArgs e)
		{
			// Abandons the pending upload: the handler is detached and the unit is left neither
			// Updating nor Ready, and the parked command is dropped.
			if (Status.HasFlag(UnitStatus.Updating))
			{
				PropertyChanged -= _handlerStart;

				Status.ClearFlag(UnitStatus.Updating);
				Status.ClearFlag(UnitStatus.Ready);
			}

			_updatingTable = false;
			_skipDataProcessing = false;
			_declinedCommand = null;
		}

		private void TimeoutTimerOnElapsed(object sender, ElapsedEventArgs e)
		{
			// Raises ResendCommand only if no acknowledgement arrived within the 2 s.
			if (!CommandAcknowledged)
			{
				ResendCommand = true;
			}
		}

		private void PullInRequestTimerOnElapsed(object sender, ElapsedEventArgs e)
		{
			RequestProductionData(ProductionBlockIdentifier.PullinSpeed);
			IoC.Get<ILogger>().InfoFormat("Requesting pull in from pull in timer");
		}

		private void TableUpdateNoResponseTimerOnElapsed(object sender, ElapsedEventArgs e)
		{
			// Nothing stored means there is nothing to retry, so the upload lock is simply
			// released.
			if (_notSentTableCommand == null)
			{
				_updatingTable = false;
				return;
			}

			var compareId = (Guid)_notSentTableCommand.Item3[_notSentTableCommand.Item3.Length - 1];

			// Resends only if the device has not yet confirmed the stored table. The handler is
			// cleared and the lock released so the resend attaches a fresh handler and is not
			// parked.
			if (compareId != _tableId)
			{
				PropertyChanged -= _handlerStart;

				_handlerStart = null;
				_updatingTable = false;

				IoC.Get<ILogger>().Info($"[dynaSpeed Unit] > Resending DYNA TABLE");
				RequestData(_notSentTableCommand.Item1, _notSentTableCommand.Item2, _notSentTableCommand.Item3);
			}
		}

		private void RequestProductionData(ProductionBlockIdentifier productionBlockIdentifier)
		{
			// Production data is requested through the Basic unit on the same socket with the same
			// serial number and mainboard id; if none matches, nothing is sent.
			var dynaSpeedUnit = MlSocket.Units
				.FirstOrDefault(u => u.Value.SerialNumber == this.SerialNumber 
                    && u.Value.UnitType.MainboardId == this.UnitType.MainboardId
					&& u.Value is Basic)
				.Value;

			dynaSpeedUnit?.Send(Constants.CMD_REQ_PROD_DATA, new byte[] { (byte)productionBlockIdentifier });
		}
	}
}
