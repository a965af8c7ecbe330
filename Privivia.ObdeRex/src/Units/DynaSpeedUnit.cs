/*
 * Represents a dynamic speed unit that streams packed speed and status records and accepts table,
 * pull-in and pause commands through RequestData. ProcessData splits each packet into a sensor
 * payload for the single DynaSpeedSensor and a status payload that SetDynaStatus feeds into
 * DynaStatus. The DevStat1 and DevStat2 pair drives firmware-version and boot-mode detection and
 * publishes DynaBootMode messages. Acknowledge reacts to replies for commands 58 and 60, while the
 * timers set ResendCommand or send a delayed pull-in request on their own threads.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Timers;
using Castle.ActiveRecord;
using Castle.Core.Logging;
using Privivia.Net.MlNet;
using Privivia.Common;
using Privivia.System.Extentions;
using Privivia.ObdeRex.Sensors;
using Caliburn.Micro;
using Privivia.ObdeRex.Messages;

namespace Privivia.ObdeRex.Units
{
    /// <summary>
    /// Dynamic speed unit.
    /// </summary>
    [ActiveRecord(DiscriminatorValue = "11")]
    [Serializable]
    public sealed class DynaSpeedUnit : Ml6
    {
        /// <summary>
        /// Stores Table offset value
        /// </summary>
        private float _offset;

        /// <summary>
        /// Stores Dyna Operation mode
        /// </summary>
        private int _opMode;

        /// <summary>
        /// Stores safety distance 
        /// </summary>
        private float _safetyDistance;

        /// <summary>
        /// Stores Table Id
        /// </summary>
        private Guid _tableId;

        /// <summary>
        /// Stores Table Id during the beginning of the table Stroing
        /// </summary>
        private Guid _tempTableId;

        /// <summary>
        /// The _deleting table flag.
        /// </summary>
        private bool _deletingTable;

        /// <summary>
        /// Device Status 1 flag
        /// </summary>
        private byte? _devStat1;

        /// <summary>
        /// Device status 2 value
        /// </summary>
        private byte? _devStat2;

        /// <summary>
        /// The _dyna version checked flag
        /// </summary>
        private bool _dynaVersionChecked;

        /// <summary>
        /// The _dyna boot mode checked.
        /// </summary>
        private bool _dynaBootModeChecked;

        /// <summary>
        /// Stores flag, which represent cicumstances under which we should not be processing any data coming from the dyna
        /// </summary>
        private bool _skipDataProcessing;

        /// <summary>
        /// Stores flag, which determines if dyna unit is currently updating table
        /// </summary>
        private bool _updatingTable;

        /// <summary>
        /// The _handler start.
        /// </summary>
        private PropertyChangedEventHandler _handlerStart;

        /// <summary>
        /// The _declined command.
        /// </summary>
        private Tuple<MpuCommands, MpuActions, object[]> _declinedCommand;

        /// <summary>
        /// Command of table update which was not sent.
        /// </summary>
        private Tuple<MpuCommands, MpuActions, object[]> _notSentTableCommand;

        /// <summary>
        /// The _can update pull in.
        /// </summary>
        private bool _canUpdatePullIn;

        /// <summary>
        /// One-shot two-second acknowledgement timeout. Its handler raises ResendCommand only while
        /// CommandAcknowledged is still false, and Acknowledge stops it on a reply to command 60.
        /// </summary>
        [NonSerialized]
        private Timer _timeoutTimer = new Timer() { Interval = 2000.0, AutoReset = false };

        [NonSerialized]
        private Timer _tableUpdateTimeoutTimer = new Timer() { Interval = 2000.0, AutoReset = false };

        /// <summary>
        /// A 200 ms one-shot timer whose handler sets ResendCommand without checking any
        /// acknowledgement.
        /// </summary>
        [NonSerialized]
        private Timer _tableUpdateNoResponseTimer = new Timer() { Interval = 200.0, AutoReset = false };

        /// <summary>
        /// One-shot 20-second timer that the DevStat2 setter uses to publish DynaBootMode if the
        /// device keeps reporting zero for both status bytes.
        /// </summary>
        [NonSerialized]
        private Timer _raspbarryStatusTimer = new Timer() { Interval = 20000, AutoReset = false };

        /// <summary>
        /// One-shot timer that sends the pull-in speed two seconds after it is started.
        /// </summary>
        [NonSerialized]
        private Timer _delaySetPullInTimer = new Timer() { Interval = 2000.0, AutoReset = false };

        /// <summary>
        /// Pull-in speed sent by the delayed pull-in timer; it starts at 1.
        /// </summary>
        private int _pullinSpeed = 1;

        /// <summary>
        /// The _dyna status.
        /// </summary>
        private DynaSpeedStatus _dynaStatus;

        /// <summary>
        /// The heavy load
        /// </summary>
        private bool _heavyLoad;

        /// <summary>
        /// The heavy load state
        /// </summary>
        private DynaHeavyLoadStates _heavyLoadState;


        /// <summary>Initializes a new instance of the <see cref="T:Privivia.ObdeRex.Units.DynaSpeedUnit" /> class.</summary>
        public DynaSpeedUnit()
        {
            // The parameterless constructor only attaches the sensor; DynaStatus and the timer
            // handlers are set up only by the socket constructor.
            this.Sensors.Add(new DynaSpeedSensor(this, 0) as Sensor);
        }

        /// <summary>Initializes a new instance of the <see cref="T:Privivia.ObdeRex.Units.DynaSpeedUnit" /> class.</summary>
        public DynaSpeedUnit(MlSocket mlSocket)
            : base(mlSocket)
        {
            this.DynaStatus = new DynaSpeedStatus((Unit)this);
            this.Sensors.Add(new DynaSpeedSensor(this, 0) as Sensor);
            this._timeoutTimer.Elapsed += (ElapsedEventHandler)((sender, args) =>
            {
                if (this.CommandAcknowledged)
                    return;
                this.ResendCommand = true;
            });
            this._tableUpdateTimeoutTimer.Elapsed += (ElapsedEventHandler)((sender, args) =>
            {
                if (!this.TableUpdated)
                    return;
                this.TableUpdated = true;
            });
            this._tableUpdateNoResponseTimer.Elapsed += (ElapsedEventHandler)((sender, args) =>
            {
                this.ResendCommand = true;
            });
            // When the delay elapses, pull-in updates are allowed and the current _pullinSpeed is
            // sent with the PulInValue action.
            this._delaySetPullInTimer.Elapsed += (ElapsedEventHandler)((sender, args) =>
            {
                this._canUpdatePullIn = true;
                this.RequestData(MpuCommands.SwitchIn, MpuActions.PulInValue, _pullinSpeed);
            });
        }

        /// <summary>
        /// Forwards subscriptions straight to the base event, so handlers added here receive the
        /// same notifications as base subscribers.
        /// </summary>
        public override event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                base.PropertyChanged += value;
            }
            remove
            {
                base.PropertyChanged -= value;
            }
        }


        /// <summary>
        /// Gets DynaStatus
        /// </summary>
        public DynaSpeedStatus DynaStatus
        {
            get
            {
                return _dynaStatus;
            }

            set
            {
                _dynaStatus = value;
            }
        }

        /// <summary>
        /// Gets or sets device status 1
        /// </summary>
        public override byte? DevStat1
        {
            get
            {
                return _devStat1;
            }

            set
            {
                _devStat1 = value;
            }
        }

        /// <summary>
        /// Gets or sets device status 2, which is used to check the version of the dyna.
        /// </summary>
        public override byte? DevStat2
        {
            get
            {
                return _devStat2;
            }

            set
            {
                _devStat2 = value;
                // A null value is stored but ends the checks, so it neither resets nor triggers
                // version detection.
                if (!_devStat2.HasValue)
                {
                    return;
                }

                // Clearing both flags here lets the next nonzero report run version or boot-mode
                // detection again.
                if (_devStat2 == 0 && _devStat1 == 0)
                {
                    // mb still in timeout, reset old version flag
                    if (_dynaVersionChecked || _dynaBootModeChecked)
                    {
                        _dynaVersionChecked = false;
                        _dynaBootModeChecked = false;
                    }
                }

                // The setter reads _devStat1 as last stored, so DevStat1 must be assigned before
                // DevStat2 for the pair to be judged together. The version check then runs only
                // once until the flags are reset.
                if (_devStat1 == 1 && !_dynaVersionChecked)
                {
                    _dynaVersionChecked = true;
                    this.Status.ClearFlag(UnitStatus.Bootloader);
                    // For example, a version of 27 publishes DynaBootMode with 27, while 29 or
                    // above only sets DynaUpToDate.
                    if (_devStat2 < 29)
                    {
                        // current version < required version
                        DynaUpToDate = false;
                        var message = new MessageForNetProxy(MessageActions.DynaBootMode, new object[] { this, (int)_devStat2.Value });
                        IoC.Get<IEventAggregator>().Publish(message);
                    }
                    else
                    {
                        DynaUpToDate = true;
                    }
                }

                // Dyna mb in boot mode. Updating remote is not possible.
                if (_devStat1 == 0 && _devStat2 > 0 && _dynaVersionChecked)
                {
                    _dynaVersionChecked = false;
                    this.Status.SetFlag(UnitStatus.Bootloader);
                }
                else if (_devStat1 == 0 && _devStat2 > 0 && !_dynaBootModeChecked)
                {
                    DynaUpToDate = false;
                    // _dynaBootModeChecked keeps this message from being published again until
                    // both bytes return to zero.
                    _dynaBootModeChecked = true;
                    this.Status.SetFlag(UnitStatus.Bootloader);

                    var message = new MessageForNetProxy(MessageActions.DynaBootMode, new object[] { this, (int)_devStat2.Value });
                    IoC.Get<IEventAggregator>().Publish(message);
                }

                // When both bytes are zero, no check has run and the timer is idle, a 20-second
                // wait starts. If the bytes are still zero and unchecked when it elapses,
                // DynaBootMode is published with version 0.
                if (_devStat1 == 0 && _devStat2 == 0 && !_dynaBootModeChecked && !_dynaVersionChecked &&
                    !_raspbarryStatusTimer.Enabled)
                {
                    _raspbarryStatusTimer.Elapsed -= OnRaspbarryStatusTimerElapsed;
                    _raspbarryStatusTimer.Elapsed += OnRaspbarryStatusTimerElapsed;

                    _raspbarryStatusTimer.Start();
                }
            }
        }

        private void OnRaspbarryStatusTimerElapsed(object sender, ElapsedEventArgs args)
        {
            if (this._devStat1 == 0 && _devStat2 == 0 && !_dynaBootModeChecked && !_dynaVersionChecked)
            {
                var message = new MessageForNetProxy(MessageActions.DynaBootMode, new object[] { this, (int)_devStat2.Value });
                IoC.Get<IEventAggregator>().Publish(message);
            }
        }

        /// <summary>Gets a value indicating whether dyna is up to date.</summary>
        public bool DynaUpToDate { get; private set; }

        /// <summary>
        /// GetS or sets a value indicating whether command is acknowladged
        /// </summary>
        public bool CommandAcknowledged { get; private set; }

        /// <summary>
        /// Gets or Sets a value indicating whether to resend commmand.
        /// </summary>
        public bool ResendCommand { get; private set; }

        /// <summary>Gets recording sample rate.</summary>
        public override int RecordingSampleRate
        {
            get
            {
                // Fixed at 200 regardless of the SampleRate read from packets.
                return 200;
            }
        }

        /// <summary>Gets Table Id</summary>
        public Guid TableId
        {
            get
            {
                return _tableId;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether heavy load.
        /// </summary>
        public bool HeavyLoad
        {
            get
            {
                return _heavyLoad;
            }

            set
            {
                this._heavyLoad = value;
                NotifyPropertyChanged("HeavyLoad");
            }
        }

        /// <summary>
        /// Gets or sets the heavy load state.
        /// </summary>
        public DynaHeavyLoadStates HeavyLoadState
        {
            get
            {
                return _heavyLoadState;
            }

            set
            {
                this._heavyLoadState = value;
                NotifyPropertyChanged("HeavyLoadState");
            }
        }

        /// <summary>The process data.</summary>
        /// <param name="data">The data.</param>
        protected override bool ProcessData(byte[] data)
        {
            // Byte 6 is a divisor of 10000 and must be nonzero, for example 50 gives a SampleRate
            // of 200.
            this.SampleRate = 10000 / (int)data[6];
            List<byte> numberList1 = new List<byte>();
            List<byte> numberList2 = new List<byte>();
            byte index1 = data[7];
            // The sensor payload starts with header bytes 2 to 7, and the status payload starts
            // with the record count from byte 7.
            numberList1.AddRange((IEnumerable<byte>)data.SubArray<byte>(2, 6));
            numberList2.Add(data[7]);
            // Records are 16 bytes from offset 8: three 4-byte values go to the sensor payload and
            // the last 4 bytes to the status payload. The bound is count times 16, so a count of 2
            // visits offsets 8 and 24.
            for (int index2 = 8; index2 < (int)index1 * 16; index2 += 16)
            {
                numberList1.AddRange((IEnumerable<byte>)data.SubArray<byte>(index2, 4));
                numberList1.AddRange((IEnumerable<byte>)data.SubArray<byte>(index2 + 4, 4));
                numberList1.AddRange((IEnumerable<byte>)data.SubArray<byte>(index2 + 8, 4));
                numberList2.AddRange((IEnumerable<byte>)data.SubArray<byte>(index2 + 12, 4));
            }
            // When processing is skipped the sensor receives nothing, but the status part is still
            // applied.
            if (!this._skipDataProcessing)
                this.Sensors[0].ProcessData(numberList1.ToArray());
            this.SetDynaStatus(numberList2.ToArray());
            return true;
        }

        /// <summary>The acknowledge.</summary>
        /// <param name="data">The data.</param>
        protected override bool Acknowledge(IList<byte> data)
        {
            // Byte 2 is the acknowledged command code and byte 3 the result.
            byte num = data[2];
            switch ((Acknowladge)data[3])
            {
                case Acknowladge.Ok:
                    switch (num)
                    {
                        // An Ok reply to command 58 raises a SetupOk property notification. An Ok
                        // reply to command 60 stops the acknowledgement timer and marks the
                        // command acknowledged.
                        case 58:
                            this.NotifyPropertyChanged("SetupOk");
                            break;
                        case 60:
                            this._timeoutTimer.Stop();
                            this.CommandAcknowledged = true;
                            break;
                    }
                    return true;
                // A page or data block fault on command 60 stops the timer and asks for a resend.
                // After logging, this case still ends in the base class handler.
                case Acknowladge.Pagefault_DataBlockFault:
                    if ((int)num == 60)
                    {
                        this._timeoutTimer.Stop();
                        this.ResendCommand = true;
                    }
                    IoC.Get<ILogger>().InfoFormat("Acknowladge command {0}; result --> PageFault_DataBlockFault", new object[1] { (object)num });
                    break;
                // Out-of-range and unavailable-function replies to command 58 raise SetupFailed.
                // Both results are logged and treated as handled without calling the base class.
                case Acknowladge.ValueOutOfRange:
                    if ((int)num == 58)
                        this.NotifyPropertyChanged("SetupFailed");
                    IoC.Get<ILogger>().InfoFormat("Acknowladge command {0}; result --> ValueOutOfRange", new object[1] { (object)num });
                    return true;
                case Acknowladge.FanctionNotAvailable:
                    if ((int)num == 58)
                        this.NotifyPropertyChanged("SetupFailed");
                    IoC.Get<ILogger>().InfoFormat("Acknowladge command {0}; result --> FanctionNotAvailable", new object[1] { (object)num });
                    return true;
            }
            return base.Acknowledge(data);
        }

        /// <summary>The set dyna status.</summary>
        /// <param name="data">The data.</param>
        internal void SetDynaStatus(byte[] data)
        {
            // Byte 0 is the record count and each record is four status bytes from offset 1,
            // applied in order. With a count of 2 the loop reads offsets 1 and 5.
            byte minLength = data[0];
            for (int index = 1; index < (int)minLength * 4; index += 4)
            {
                this.DynaStatus.SetStatus(DynaSpeedStatus.DynaStatusTypes.Tricky, data[index]);
                this.DynaStatus.SetStatus(DynaSpeedStatus.DynaStatusTypes.ExTricky, data[index + 1]);
                this.DynaStatus.SetStatus(DynaSpeedStatus.DynaStatusTypes.ReadError, data[index + 2]);
                this.DynaStatus.SetStatus(DynaSpeedStatus.DynaStatusTypes.TimeoutError, data[index + 3]);
            }
        }

        /// <summary>The register offset.</summary>
        /// <param name="reset">The reset.</param>
        public override void RegisterOffset(bool reset = false)
        {
            // Returns without effect when there are no sensors or the first one is not a
            // DynaSpeedSensor.
            if (this.Sensors == null || !Enumerable.Any<Sensor>((IEnumerable<Sensor>)this.Sensors))
                return;
            DynaSpeedSensor dynaSpeedSensor = this.Sensors[0] as DynaSpeedSensor;
            if (dynaSpeedSensor == null)
                return;
            // A reset passes -1, -1 and 0 as table parameters; otherwise the sensor zeroes itself.
            if (reset)
                dynaSpeedSensor.SetTableParameters(-1, -1f, 0f);
            else
                dynaSpeedSensor.ZeroSet();
        }

        /// <summary>
        /// Configures pull in speed.
        /// </summary>
        /// <param name="speed">
        /// Speed for pull in.
        /// </param>
        public void SetPullInSpeed(float speed)
        {
            // The float speed is truncated toward zero before sending, so 2.7 is sent as 2.
            this.RequestData(MpuCommands.SwitchIn, MpuActions.PulInValue, (int)speed);
        }

        /// <summary>
        /// Deletes current table and all parameters and data points associated with it
        /// </summary>
        public void DeleteTable()
        {
            // The DynaDelTable request carries a fixed list of 21 values, handed to RequestData in
            // this order.
            List<object> objectList = new List<object>()
      {
        (object) 0,
        (object) 0,
        (object) 1,
        (object) 0.0f,
        (object) 0.0f,
        (object) 0.0f,
        (object) 0,
        (object) 0,
        (object) 0,
        (object) 0.0f,
        (object) 0.0f,
        (object) 0.0f,
        (object) 0.0f,
        (object) 0.0f,
        (object) 0.0f,
        (object) 0.0f,
        (object) 0.0f,
        (object) 0.0f,
        (object) 0.0f,
        (object) 0,
        (object) Guid.Empty
      };
            this.RequestData(MpuCommands.SwitchIn, MpuActions.DynaDelTable, objectList.ToArray());
        }

        public void PauseUnit()
        {
            // Pause and resume use the same SetPauseTable action with two bytes; only the second
            // byte differs, 1 here and 0 in ResumeUnit.
            List<object> objectList = new List<object>()
      {
        (object) (byte) 0,
        (object) (byte) 1
      };
            this.RequestData(MpuCommands.SwitchIn, MpuActions.SetPauseTable, objectList.ToArray());
        }

        public void ResumeUnit()
        {
            List<object> objectList = new List<object>()
      {
        (object) (byte) 0,
        (object) (byte) 0
      };
            this.RequestData(MpuCommands.SwitchIn, MpuActions.SetPauseTable, objectList.ToArray());
        }
    }
}
