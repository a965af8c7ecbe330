/*
 * Drives a single-sensor laser unit on top of Ml6. Registration runs either a cable or a radio
 * start-up sequence. RequestData adjusts streaming requests and adds the 0x3C commands a cable
 * link gets. ProcessData sends byte 6 of each message to CheckStatus, which sets BeamIsOn from bit
 * 7, and passes the blocks in the message to the sensor. DevStatus decodes memory card state from
 * its own bits. Both constructors put the LaserSensor at index 0, where ProcessData and Reset read
 * it.
 */
using Privivia.ObdeRex.Domain.Entities.Common.Extensions;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Net.MlNet;
using Privivia.ObdeRex.Domain.Entities.Sensors;
using Privivia.ObdeRex.Domain.Entities.Shared;
using Privivia.ObdeRex.Domain.Interfaces.Net.MlNet;
using System.Collections.Generic;

namespace Privivia.ObdeRex.Domain.Entities.Units
{
    [global::System.Serializable]
    public sealed class LaserUnit : Ml6
    {
        public override SensorFunction Function => SensorFunction.Distance;

        /// <summary>
        /// Fixed at 20, separate from SampleRate, which ProcessData sets to 10 when a 10-byte block
        /// arrives.
        /// </summary>
        public override int RecordingSampleRate => 20;

        private bool _beamIsOn;
        public bool BeamIsOn
        {
            get { return _beamIsOn; }
            set
            {
                // Notification fires only on a real change, so repeated status bytes with the same
                // bit 7 raise no events.
                if (_beamIsOn != value)
                {
                    _beamIsOn = value;
                    NotifyOnPropertyChanged("BeamIsOn");
                }
            }
        }
        #region Properties - Device status

        /// <summary>
        /// Device status
        /// Bit 0 = Sd card ok, mounted
        /// Bit 1 = Sd card ready
        /// </summary>
        public override byte? DevStatus
        {
            get { return adc; }
            set
            {
                // Runs on every set, before the change check. The first assignment on a unit with
                // mainboard id 41 marks the card present and turns DefaultRecording on. Later sets
                // skip this because _hasSdCard stays true.
                if ((UnitType?.MainboardId == Constants.MB_LDU02_24) && (!_hasSdCard))
                {
                    _hasSdCard = true;
                    NotifyOnPropertyChanged("HasSdCard");
                    DefaultRecording = Recording.On;
                }

                //Has devstatus changed since last time?
                if ((adc != null ? (int) adc : -1) == (value != null ? (int) value : -1)) return;
                // Reached only when the value differs. The check above maps null to -1, so null to
                // null or 3 to 3 returns early, while null to 0 carries on.
                adc = value;
                NotifyOnPropertyChanged("DevStatus");

                // Setting null keeps the previous SdCardMounted and SdCardReady values, because
                // the bit checks below are skipped.
                if (adc == null) return;

                //SD Card mounted?
                var mounted = adc.Value.IsBitSet(0);
                // A status of 3 has bits 0 and 1 set, so mounted and ready both become true. A
                // status of 1 makes mounted true and ready false.
                if (_sdCardMounted != mounted)
                {
                    _sdCardMounted = mounted;
                    NotifyOnPropertyChanged("SdCardMounted");
                }

                //SD Card-Ready?
                var ready = adc.Value.IsBitSet(1);
                if (_sdCardReady == ready) return;

                _sdCardReady = ready;
                NotifyOnPropertyChanged("SdCardReady");
            }
        }
        #endregion

        /// <remarks>Used in wilcoxon warnings</remarks>
        public bool Warned { get; set; }

        /// <summary>
        /// Emtpy Constructor
        /// </summary>
        public LaserUnit()
        {
            // The sensor must sit at index 0, because ProcessData and Reset both read Sensors[0].
            Sensors.Add(new LaserSensor(this, 0));
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <remarks>ml rehab + net</remarks>
        /// <param name="mlSocket">rehab net socket</param>
        public LaserUnit(MlSocket mlSocket) : base(mlSocket)
        {
            Sensors.Add(new LaserSensor(this, 0));
        }


        /// <summary>
        /// Do actions when unit has been successfully registered,
        /// we are ready for data reception and transmission (+ Gen2 configuration)
        /// </summary>
        /// <returns>true</returns>
        protected internal override bool Register(byte[] data)
        {
            // The base result is not passed on; this method returns true in every path.
            base.Register(data);

            // A radio unit is acknowledged and put straight into auto-send at the default transfer
            // rate with recording off. A cable unit instead gets two 0x3C commands, the second
            // being the same {1, 1} payload RequestData sends after an auto-send.
            if (IsWireless)
            {
                //Ack
                Send((int)Command.SetRecording, new byte[] { 0, 0, 0x32, 5, 5, 0, 0 });
                RequestData(TransmitMode.AutoSend, WirelessMode.Start, DefaultTransferRate, Recording.Off);
            }
            else
            {
                byte[] d = { 2, 0 };
                Send(Constants.CMD_SND_COMMAND, d);
                d = new byte[] { 1, 1 };
                Send(Constants.CMD_SND_COMMAND, d);
            }
            SkipRecording = false;
            return true;
        }

        /// <summary>
        /// Do actions when unit has been successfully registered,
        /// we are ready for data reception and transmission (+ Gen2 configuration)
        /// </summary>
        /// <returns>true</returns>
        protected internal override bool RegisterAddOn()
        {
            // Same steps as Register, but no registration bytes are passed to the base.
            base.RegisterAddOn();

            if (IsWireless)
            {
                //Ack
                Send((int)Command.SetRecording, new byte[] { 0, 0, 0x32, 5, 5, 0, 0 });
                RequestData(TransmitMode.AutoSend, WirelessMode.Start, DefaultTransferRate, Recording.Off);
            }
            else
            {
                byte[] d = { 2, 0 };
                Send(Constants.CMD_SND_COMMAND, d);
                d = new byte[] { 1, 1 };
                Send(Constants.CMD_SND_COMMAND, d);
            }
            SkipRecording = false;
            return true;
        }

        /// <summary>
        /// Process a command from the data block scan from the main unit
        /// </summary>
        /// <param name="data">data</param>
        /// <param name="index">command index</param>
        /// <returns>True if block has been process, otherwise False</returns>
        internal override bool ProcessUnitLevelData(byte[] data, int index)
        {
            // Command byte 0x03 at the given index is handled as a wireless-mode update; any other
            // command goes to the base.
            if (data[index] == 0x03)
            {
                SetWirelessMode(data, index);
                return (true);
            }
            return (base.ProcessUnitLevelData(data, index));
        }


        /// <summary>
        /// Ensures running, build up the request
        /// </summary>
        /// <param name="transmitMode"></param>
        /// <param name="wirelessMode"></param> 
        /// <param name="recording">recording preferences</param>
        /// <param name="transmissionRate">transmission rate</param>
        /// <param name="fileActionCommand">file action command</param>
        /// <param name="commandToUnit">Command to unit</param>
        /// <param name="seekMode">Seek mode</param>
        /// <param name="fromTimestamp">From timestamp</param>
        /// <param name="toTimestamp">To timestamp</param>
        /// <param name="packageMode">Package mode</param>
        /// <param name="dataType">Data type</param>
        public override void RequestData(TransmitMode transmitMode, WirelessMode wirelessMode, TransferRate transmissionRate, Recording recording,
            DataPackageMode packageMode = DataPackageMode.Standard, RequestedDataType dataType = RequestedDataType.CalcData,
           FileActionCommand fileActionCommand = FileActionCommand.UseStandardFileName, CommandToUnit commandToUnit = CommandToUnit.NotUsed,
           int fromTimestamp = 0, int toTimestamp = 0, byte seekMode = 0, object[] miscParameters = null,
            RequestDataOptions[] requestDataoptions = null)
        {
            // A cable unit's request is rewritten to skip the wireless mode, use no transfer rate
            // and turn recording off, whatever the caller passed.
            if (!IsWireless)
            {
                wirelessMode = WirelessMode.Skip;
                transmissionRate = TransferRate.None;
                recording = Recording.Off;
            }

            switch (transmitMode)
            {
                case TransmitMode.AutoSend:
                case TransmitMode.AutoSendRaw:
                    base.RequestData(transmitMode,
                                    wirelessMode,
                                    transmissionRate,
                                    recording,
                                    packageMode, dataType, fileActionCommand,
                                    commandToUnit, fromTimestamp, toTimestamp,
                                    seekMode);

                    // On a cable link the 0x3C {1, 1} command follows the base auto-send request.
                    if (!IsWireless)
                    {
                        byte[] d = { 1, 1 };
                        Send(Constants.CMD_SND_COMMAND, d);
                    }
                    break;
                case TransmitMode.Stop:
                    // Here the 0x3C {1, 0} command goes before the base stop request, the reverse
                    // of the auto-send order.
                    if (!IsWireless)
                    {
                        byte[] d = { 1, 0 };
                        Send(Constants.CMD_SND_COMMAND, d);
                    }
                    base.RequestData(transmitMode,
                                    wirelessMode,
                                    transmissionRate,
                                    recording,
                                    packageMode, dataType, fileActionCommand,
                                    commandToUnit, fromTimestamp, toTimestamp,
                                    seekMode);
                    break;
                // These modes, and any value without a case, send nothing and never reach the
                // base.
                case TransmitMode.StopRaw:
                case TransmitMode.AutoSendFast:
                    break;
            }
        }


        /// <summary>
        /// Reset error codes to their default state
        /// NOTE: To be overridden by each 
        /// unit with their own ErrStatus bit mask.
        /// ml350, wsp2_mini...
        /// etc.
        /// </summary>
        public override void Reset()
        {
            (this.Sensors[0] as LaserSensor).Reset(new List<SensorResetTypes> { SensorResetTypes.All });
        }

        /// <summary>
        /// Process Data from the data block scan from the main unit
        /// </summary>
        /// <param name="data">data</param>
        /// <returns>True if block has been processed, otherwise False</returns>
        protected override bool ProcessData(byte[] data)
        {
            // CheckStatus runs only when byte 6 differs from the stored _status, and CheckStatus
            // then updates _status.
            if (_status != data[6])
                CheckStatus(data[6]);

            //one or more data blocks may inside the sent data.
            var blocks = GetBlocksFromData(data);
            foreach (var block in blocks)
            {
                // A 10-byte block goes whole to the sensor and sets SampleRate to 10. The method
                // then returns at once, so later blocks in the same data are not processed.
                if (block.Length == 10)
                {
                    //multidata
                    SampleRate = 10;
                    Sensors[0].ProcessData(block);
                    return true;
                }
                else
                {
                    // Otherwise the first byte selects the block type. AccGyro payloads reach the
                    // sensor without that byte, wireless acks update the mode from offset 0, and
                    // other types are ignored.
                    var typeOfData = (TypesOfData)block[0];
                    switch (typeOfData)
                    {
                        case TypesOfData.AccGyro:
                            Sensors[0].ProcessData(block.SubArray(1, block.Length - 1));
                            break;
                        case TypesOfData.AckFromWireless:
                            SetWirelessMode(block, 0);
                            break;
                    }
                }
            }
            return true;
        }


        /// <summary>
        /// Aknowledge message
        /// </summary>
        /// <param name="data">ACK blocks</param>
        /// <returns>True for successful acknowledge, otherwise False</returns>
        protected override bool Acknowledge(IList<byte> data)
        {
            // Byte 2 holds the acknowledged command and byte 3 its result. Only a zero result for
            // 0x3C is handled here, by raising SendCommand; every other case goes to the base.
            var cmd = data[2];
            var result = data[3];

            if (result == 0)
            {
                switch (cmd)
                {
                    case Constants.CMD_SND_COMMAND:
                        NotifyOnPropertyChanged("SendCommand");
                        break;
                    default:
                        return base.Acknowledge(data);
                }
            }
            else
            {
                return base.Acknowledge(data);
            }
            return true;
        }


        /// <summary>
        /// Process and stores "status" from the main unit
        /// </summary>
        /// <param name="status">status variables</param>
        protected override void CheckStatus(byte status)
        {
            _status = status;
            // Bit 7 sets the beam flag. For 0x80, (0x80 >> 7) & 1 = 1, so BeamIsOn is true; for
            // 0x7F the result is 0, so it is false.
            BeamIsOn = ((_status >> 7) & 0x01) == 1;
        }
    }
}
