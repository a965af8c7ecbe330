/*
 * Drives one family of lab units over the MlNet socket: it registers a unit from its announcement
 * bytes, keeps its status current from status replies, and builds command packets for wireless
 * units. Interpret is the entry point for incoming commands. It sends status replies to
 * UpdateStatus, per-device status tables to UpdateStatuses and data blocks to ProcessData.
 * Register matches the unit against a saved ActiveRecord unit through Find and FindOrAdd, names it
 * and persists it. Outgoing requests from RequestData and TurnOff may first wait until
 * TransmitMode reports Separated, and SetWirelessMode later clears the Busy flag they set.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Privivia.Common;
using Privivia.Interception;
using Privivia.ObdeRex.Messages;
using Privivia.Net.MlNet;
using Privivia.Shared;
using Caliburn.Micro;
using Castle.ActiveRecord;
using Castle.Core.Logging;
using MoreLinq;

namespace Privivia.ObdeRex.Units
{
    /// <summary>
    /// Abstract base for these units: the wired and wireless paths are chosen at run time by
    /// IsWireless, and subclasses supply ProcessData and UpdateSignal.
    /// </summary>
    [Serializable]
    public abstract class Ml6 : Unit
    {
        /// <summary>
        /// Marked NonSerialized, so after deserialization the field initializer does not run and
        /// this logger stays null.
        /// </summary>
        [NonSerialized]
        readonly ILogger _logger = IoC.Get<LoggingInterceptor>().Logger;

        /// <summary>
        /// Also NonSerialized and also null after deserialization; it is used to publish sharing
        /// and configuration messages to the UI and the net proxy.
        /// </summary>
        [NonSerialized]
        private readonly IEventAggregator _eventAggregator = IoC.Get<IEventAggregator>();

        /// <summary>
        /// PacketCount and SampleCount are zeroed by Reset before the base reset runs.
        /// </summary>
        public uint PacketCount;
        protected ulong SampleCount;
        /// <summary>
        /// Set from the Stop and Play replies in SetWirelessMode, and zeroed whenever Play is
        /// requested, so a new stream never reuses the previous stream's start.
        /// </summary>
        public int FirstBlockTimestamp;
        /// <summary>
        /// When false, a Stop reply leaves BufferSize untouched, while a ReadBuffer reply still
        /// sets it.
        /// </summary>
        public bool CanUpdateBufferSize;
        /// <summary>
        /// Parameterless constructor; only the field initializers run.
        /// </summary>
        protected Ml6()
        {
        }

        protected Ml6(MlSocket mlSocket)
            : base(mlSocket)
        {
            // Wired units keep the base defaults; only wireless units get the stream-related
            // defaults below.
            if (!IsWireless) 
                return;

            _logger = IoC.Get<LoggingInterceptor>().Logger;
            _eventAggregator = IoC.Get<IEventAggregator>();
            // A null BufferSize means no buffer size has been reported yet.
            BufferSize = null;
            TransferRate = DefaultTransferRate;
            CanUpdateBufferSize = true;
        }

        public override void Reset()
        {
            PacketCount = 0;
            SampleCount = 0;
            base.Reset();
        }

        public override void RequestData(TransmitMode transmitMode, WirelessMode wirelessMode, TransferRate transmissionRate, Recording recording, DataPackageMode packageMode = DataPackageMode.AllDataInPackage, RequestedDataType dataType = RequestedDataType.Display, FileActionCommand fileActionCommand = FileActionCommand.Info, int fromTimestamp = 0, int toTimestamp = 0, byte seekMode = 0)
        {
            // Wired units use the base request unchanged, and the wireless payload below is never
            // built for them.
            if (!IsWireless)
            {
                base.RequestData(transmitMode, wirelessMode, transmissionRate, recording, packageMode, dataType, fileActionCommand, fromTimestamp, toTimestamp);
                return;
            }

            if (wirelessMode == WirelessMode.Play)
            {
                FirstBlockTimestamp = 0;
            }

            // The firmware version is read from the unit's stored properties and defaults to 124
            // when that property is missing, so the newest packet layout is assumed.
            var firmwareVersionProperty = Properties.FirstOrDefault(t => t.Name == "FirmwareVersion");
            ushort fwVerion = 124;
            if (firmwareVersionProperty != null) fwVerion = Convert.ToUInt16(firmwareVersionProperty.Value);

            BeforeRequestData(transmitMode, wirelessMode, transmissionRate, recording);

            // Payload bytes 3 and 4 hold transmit and wireless mode. Each case below may enlarge
            // the array, and Array.Resize keeps the existing bytes and zero-fills the new ones.
            // Modes without a case, such as ReadBuffer, send only these two bytes in the 11-byte
            // buffer.
            var data = new byte[11];
            data[3] = (byte) transmitMode;
            data[4] = (byte) wirelessMode;

            switch (wirelessMode)
            {
                case WirelessMode.Play:
                    var transfer = (byte) transmissionRate;
                    // Firmware older than 124 supports only the two unscaled rates, so any other
                    // rate is sent as 2. For example, firmware 120 asked for a scaled rate gets
                    // byte 2, while firmware 124 gets the enum value itself.
                    if (fwVerion < 124 && transmissionRate != TransferRate.ScaleBy1 && transmissionRate != TransferRate.NoScale)
                        transfer = 2;
                    data[5] = transfer;
                    data[7] = (byte) recording;
                    // Only firmware 124 or newer gets a twelfth byte carrying the package mode.
                    if (fwVerion >= 124)
                    {
                        Array.Resize(ref data, 12);
                        data[11] = (byte)packageMode;
                    }
                    break;

                case WirelessMode.Seek:
                    // Seek payload is 14 bytes: the from-timestamp goes in bytes 5 to 8 and the
                    // to-timestamp in bytes 9 to 12, both in the machine byte order of
                    // BitConverter, with the seek mode in byte 13.
                    Array.Resize(ref data, 14);
                    var fromTimeStampBytes = BitConverter.GetBytes(fromTimestamp);
                    Array.Copy(fromTimeStampBytes, 0, data, 5, 4);

                    var toTimeStampBytes = BitConverter.GetBytes(toTimestamp);
                    Array.Copy(toTimeStampBytes, 0, data, 9, 4);

                    data[13] = seekMode;
                    break;

                case WirelessMode.Legacy:
                    // Legacy payload is 15 bytes. Byte 5 selects display or recording data, and
                    // any other data type leaves it 0.
                    Array.Resize(ref data, 15);
                    if (dataType == RequestedDataType.Display)
                        data[5] = 31;
                    else if (dataType == RequestedDataType.Recording)
                        data[5] = 30;

                    break;

                case WirelessMode.FileAction:
                    // Byte 5 carries the file command. Delete and Append enlarge the payload to 14
                    // bytes, while Info and EraseMem keep 11 bytes.
                    switch (fileActionCommand)
                    {
                        case FileActionCommand.Info:
                            data[5] = 0;
                            break;

                        case FileActionCommand.Delete:
                            Array.Resize(ref data, 14);
                            data[5] = 1;
                            break;

                        case FileActionCommand.Append:
                            Array.Resize(ref data, 14);
                            data[5] = 2;
                            break;

                        case FileActionCommand.EraseMem:
                            data[5] = 3;
                            break;
                    }
                    break;
            }

            // The requested rate and recording state are stored before sending, so the Play reply
            // in SetWirelessMode can set the Recording flag from them.
            TransferRate = transmissionRate;
            Recording = recording;

            // Unless this unit is already in Separated mode, the packet is held back until this
            // unit's own TransmitMode changes to Separated.
            if (TransmitMode != TransmitMode.Separated)
            {
                
                // The handler is subscribed before the companion unit is asked to switch, so a
                // TransmitMode change raised during that call is not missed.
                PropertyChanged += Handler;
            
            
                // It fires once: it unsubscribes itself, marks the unit Busy and sends the
                // captured payload. SetWirelessMode clears Busy when the reply arrives.
                void Handler(object s, System.ComponentModel.PropertyChangedEventArgs e)
                {
                    // Any other property change, or a TransmitMode change to a value other than
                    // Separated, keeps the handler waiting.
                    if (e.PropertyName != "TransmitMode" || TransmitMode != TransmitMode.Separated)
                        return;

                    PropertyChanged -= Handler;

                    Status.SetFlag(UnitStatus.Busy);
                    Send(7, data);
                }

                // The companion is the single Basic unit (a Dsu does not count) on the same port.
                // SingleOrDefault throws if more than one unit matches.
                var rf1 = MlSocket.Units.SingleOrDefault(t => t.Value is Basic && !(t.Value is Dsu) && t.Value.Port == Port);
                // With no companion the handler is removed and nothing is sent.
                if (rf1.Value == null)
                {
                    PropertyChanged -= Handler;
                    return;
                }

                // The companion is asked for Separated mode with zero wireless mode, rate,
                // recording and package mode, while the data type, file command and timestamps are
                // passed on.
                rf1.Value.RequestData(TransmitMode.Separated, 0, 0, 0, 0, dataType, fileActionCommand, fromTimestamp, toTimestamp);
            }
            else
                Send(7, data);


            
        }

        /// <summary>
        /// Wired units ignore this call.
        /// </summary>
        public override void TurnOff()
        {
            if (!IsWireless)
                return;

            // A fixed 6-byte payload sent with command 7. It uses the same wait-for-Separated
            // handshake as RequestData, written here with a lambda handler.
            var data = new byte[6];

            data[3] = 5;
            data[4] = 10;
            data[5] = 0;

            if (TransmitMode != TransmitMode.Separated)
            {
                PropertyChangedEventHandler handler = null;
                // The handler variable is assigned null first so the lambda can refer to itself
                // when it unsubscribes.
                handler = (s, e) =>
                          {
                              if (e.PropertyName != "TransmitMode" || TransmitMode != TransmitMode.Separated)
                                  return;

                              PropertyChanged -= handler;

                              Status.SetFlag(UnitStatus.Busy);
                              Send(7, data);
                          };
                PropertyChanged += handler;
                // Same companion lookup as in RequestData; without a companion the command is
                // dropped.
                var rf1 = MlSocket.Units.SingleOrDefault(t => t.Value is Basic && !(t.Value is Dsu) && t.Value.Port == Port);
                if (rf1.Value == null)
                {
                    PropertyChanged -= handler;
                    return;
                }

                rf1.Value.RequestData(TransmitMode.Separated, 0, 0, 0, 0, RequestedDataType.Display, FileActionCommand.Info);
            }
            else
                Send(7, data);
        }

        /// <summary>
        /// This only changes the local WirelessMode and sends nothing to the unit.
        /// </summary>
        public void SetWirelessStopMode()
        {
            if (!IsWireless)
                return;

            WirelessMode = WirelessMode.Stop;
        }

        public override void RequestBufferSize()
        {
            if (!IsWireless)
                return;

            // Clearing BufferSize first lets a ReadBuffer reply be told apart from a stale value,
            // because SetWirelessMode fills it again.
            BufferSize = null;

            // This goes through RequestData with ReadBuffer mode, which has no case of its own, so
            // only the transmit and wireless mode bytes are set.
            RequestData(TransmitMode.Parallel, WirelessMode.ReadBuffer, 0, 0, 0, RequestedDataType.Display, FileActionCommand.Info);

            base.RequestBufferSize();
        }

        public override void SetDefaultSettings()
        {
            // Only wireless units take their defaults from the unit type; wired units keep their
            // current defaults.
            if (!IsWireless) return;
            DefaultRecording = UnitType.DefaultRecording;
            DefaultTransferRate = UnitType.DefaultTransferRate;
        }

        /// <summary>
        /// A Bootloader always needs an update. Other units compare against a per-mainboard
        /// threshold, and a mainboard not listed here leaves the threshold at 0, so it is never
        /// flagged.
        /// </summary>
        public override bool NeedFirmwareUpdate(ushort firmwareVersion)
        {
            var mainBoardId = UnitType.MainboardId;

            int firmwareVersionToCompare = 0;
            if (this is Bootloader)
                return true;

            switch (mainBoardId)
            {
                case 31:
                case 30:
                case 29:
                case 3:
                case 15:
                case 13:
                case 17:
                case 18:
                case 22:
                case 11:
                case 1:
                case 26:
                case 25:
                case 24:
                case 14:
                case 5:
                case 7:
                case 21:
                case 20:
                case 12:
                case 10:
                case 23:
                case 6:
                case 8:
                case 34:
                case 33:
                case 32:
                case 2:
                case 4:
                    // For example, mainboard 3 with firmware 153 needs an update, while 154 or
                    // later does not.
                    firmwareVersionToCompare = 154;
                    break;
                case 16:
                    firmwareVersionToCompare = 155;
                    break;
            }


            // Mainboard 16 needs at least 155, so firmware 154 on it still returns true.
            if (firmwareVersionToCompare == 0 || firmwareVersion >= firmwareVersionToCompare)
                return false;
            return true;
        }

        /// <summary>
        /// Builds the identity properties (lot bytes, wafer number and die coordinates from fixed
        /// offsets in the announcement) that the base Find uses to look up a saved unit. Register
        /// stores the same offsets through FindOrAdd.
        /// </summary>
        internal override Unit Find(UnitType unitType, byte[] data)
        {
            var properties = new List<UnitProperty>
                             {
                                 new UnitProperty
                                 {
                                     Name = "LotNumber0",
                                     Value = data[22]
                                 },
                                 new UnitProperty
                                 {
                                     Name = "LotNumber1",
                                     Value = data[23]
                                 },
                                 new UnitProperty
                                 {
                                     Name = "LotNumber2",
                                     Value = data[24]
                                 },
                                 new UnitProperty
                                 {
                                     Name = "LotNumber3",
                                     Value = data[25]
                                 },
                                 new UnitProperty
                                 {
                                     Name = "LotNumber4",
                                     Value = data[26]
                                 },
                                 new UnitProperty
                                 {
                                     Name = "LotNumber5",
                                     Value = data[27]
                                 },
                                 new UnitProperty
                                 {
                                     Name = "WaferNumber",
                                     Value = data[28]
                                 },
                                 new UnitProperty
                                 {
                                     Name = "CoordinateX",
                                     Value = BitConverter.ToUInt16(data, 29)
                                 },
                                 new UnitProperty
                                 {
                                     Name = "CoordinateY",
                                     Value = BitConverter.ToUInt16(data, 31)
                                 }
                             };
            // The result may be null; Register treats null as a unit seen for the first time.
            return base.Find(unitType, properties);
        }

        internal override async Task<bool> Interpret(int command, byte[] data, bool raw)
        {
            // Base handling wins, so these command codes are only reached when the base does not
            // claim the packet.
            if (await base.Interpret(command, data, raw))
                return true;

            var status = false;
            switch (command)
            {
                // Single status reply: it updates this unit, acknowledges if asked and marks that
                // a status has arrived.
                case 0x85:
                    var processed = UpdateStatus(data);
                    StatusReceived = true;
                    return processed;

                case 0x8a:
                    {
                        status = false;
                        // The per-device status table is parsed on a thread-pool thread, and the
                        // result tells the caller whether the packet was handled.
                        status = await Task.Run(() => UpdateStatuses(data));
                        return status;
                    }

                case 0x86:
                    {
                        // Clearing Hold after this reply matches what Register, SetWirelessMode
                        // and UpdateStatus do after their replies.
                        Hold = 0;
                        return true;
                    }

                case 0xb7:
                    {
                        // A raw flag switches the unit to Raw transmit mode before the data is
                        // parsed.
                        if (raw)
                            TransmitMode = TransmitMode.Raw;

                        var isWireless = IsWireless;
                        // ProcessData returns false in this class, so data is reported as
                        // unhandled unless a subclass overrides it.
                        return ProcessData(data);
                    }
            }
            return false;
        }

        /// <summary>
        /// Registers the unit from its announcement. Offsets used: 2 holds flags, 4 the address, 7
        /// the firmware version (2 bytes), 16 the serial number (4 bytes) and 22 to 32 the identity
        /// bytes. The caller must pass at least 33 bytes.
        /// </summary>
        internal override bool Register(byte[] data)
        {
            byte result = 0;
            try
            {
                Address = data[4];
                DefaultTransferRate = UnitType.DefaultTransferRate;
                DefaultRecording = UnitType.DefaultRecording;

                // Address 0 means none has been given yet, so one is sent to the unit.
                if (Address == 0)
                    SetAddress();

                var savedUnit = Find(UnitType, data);
                if (IsWireless)
                {
                    // The high nibble of byte 2 gives the graph number and channels above 5 wrap
                    // back by 6. For example, byte 2 = 0x21 with Channel 7 gives "H3 - CH2".
                    int graph = (int)(data[2] >> 4) + 1;
                    byte devChannel = Channel;
                    if (Channel > 5)
                        devChannel = (byte)(devChannel - 6);

                    Name = $"H{graph} - CH{devChannel + 1}";
                }
                else if (this is Basic)
                    Name = string.Format("{0} {1}", UnitType.Name, Port == 0 ? "" : Port.ToString());
             
                // A saved unit gives its id, properties and stored defaults to this instance, and
                // the saved record is updated with the current channel and port.
                if (savedUnit != null)
                {
                    savedUnit.Channel = Channel;
                    savedUnit.Port = Port;
                    UnitId = savedUnit.UnitId;
                    Properties = savedUnit.Properties;
                    SerialNumber = BitConverter.ToUInt32(data, 16);
                    
                    // Only wired non-Basic units keep a custom saved name; a saved name in the
                    // standard "type on port N" form is replaced by the name already set.
                    if (!IsWireless && !(this is Basic) && !IsStandardName(savedUnit))
                        Name = savedUnit.Name;
                    if (string.IsNullOrEmpty(Name))
                        Name = string.Format("{0} on port {1}", UnitType.Name, Port);
                    // Names starting with "Unnamed" are also replaced by the standard name.
                    if (Name.StartsWith("Unnamed"))    
                        Name = string.Format("{0} on port {1}", UnitType.Name, Port);
                    // Units with MseId 9 get an "In: " prefix on channel 0 and "Out: " on channel
                    // 1, and an existing prefix is not added twice.
                    if (UnitType.MseId == 9)
                    {
                        if (Channel == 0 && !Name.StartsWith("In:"))
                            Name = "In: " + Name;
                        else if (Channel == 1 && !Name.StartsWith("Out:"))
                            Name = "Out: " + Name;
                    }
                    DefaultTransferRate = savedUnit.DefaultTransferRate;
                    DefaultRecording = savedUnit.DefaultRecording;
                    // The firmware version is refreshed on the saved record, and that record is
                    // flushed, not this instance.
                    FindOrAdd(savedUnit, "FirmwareVersion", BitConverter.ToUInt16(data, 7));
                    ActiveRecordMediator.SaveAndFlush(savedUnit);
                }
                else
                {
                    // A new unit stores its identity bytes as properties so Find can match it on a
                    // later registration.
                    FindOrAdd(this, "LotNumber0", (data[22]));
                    FindOrAdd(this, "LotNumber1", (data[23]));
                    FindOrAdd(this, "LotNumber2", (data[24]));
                    FindOrAdd(this, "LotNumber3", (data[25]));
                    FindOrAdd(this, "LotNumber4", (data[26]));
                    FindOrAdd(this, "LotNumber5", (data[27]));
                    FindOrAdd(this, "WaferNumber", (data[28]));
                    FindOrAdd(this, "CoordinateX", (BitConverter.ToUInt16(data, 29)));
                    FindOrAdd(this, "CoordinateY", BitConverter.ToUInt16(data, 31));
                    FindOrAdd(this, "FirmwareVersion", (BitConverter.ToUInt16(data, 7)));
                    SerialNumber = BitConverter.ToUInt32(data, 16);

                    if (string.IsNullOrEmpty(Name))
                        Name = string.Format("{0} on port {1}", UnitType.Name, Port);

                    if (UnitType.MseId == 9)
                    {
                        if (Channel == 0 && !Name.StartsWith("In:"))
                            Name = "In: " + Name;
                        else if (Channel == 1 && !Name.StartsWith("Out:"))
                            Name = "Out: " + Name;
                    }
                    ActiveRecordMediator.SaveAndFlush(this);
                }

                // Reaching this point marks the unit Online and clears Hold. Any exception above
                // is rethrown after the acknowledgement.
                Status.SetFlag(UnitStatus.Online);
                LastSeen = DateTime.Now;
                result = 1;

                Hold = 0;
                return true;
            }
            catch
            {
                result = 2;
                throw;
            }
            finally
            {
                // Bit 0 of byte 2 asks for an acknowledgement. It is sent from finally, so the
                // unit gets result 1 on success and 2 when registration threw.
                var ack = data[2];
                if ((ack & 1) == 1)
                {
                    var block = new DataBlock(5)
                                {
                                    Channel = 0,
                                    Data = new byte[] {result, 0},
                                    MseId = 0xfd
                                };
                    var packet = new DataPacket
                                 {
                                     Address = Address,
                                     JumpLevel = (byte) (JumpLevel + Port),
                                     DataBlocks = {block}
                                 };
                    MlSocket.Write(packet);
                }
            }
        }

        #region Helpers

        /// <summary>
        /// Applies a wireless mode reply: byte index+1 is the mode, and for Stop and ReadBuffer a
        /// 4-byte buffer size follows at index+2. For Stop and Play a 4-byte first-block timestamp
        /// is at index+6.
        /// </summary>
        protected void SetWirelessMode(byte[] data, int index)
        {
            if (!IsWireless)
                return;

            // Any mode reply ends the Busy state set when RequestData or TurnOff sent the command.
            Status.ClearFlag(UnitStatus.Busy);
            Status.ClearFlag(UnitStatus.Delayed);
            Status.SetFlag(UnitStatus.Online);

            switch ((WirelessMode)data[index + 1])
            {
                case WirelessMode.Stop:
                    WirelessMode = WirelessMode.Stop;
                    if (CanUpdateBufferSize)
                        BufferSize = BitConverter.ToUInt32(data, index + 2);

                    FirstBlockTimestamp = BitConverter.ToInt32(data, index + 6);
                    // The Recording flag is cleared only if recording was not requested; Play sets
                    // it only if recording was requested.
                    if (Recording == Recording.False) Status.ClearFlag(UnitStatus.Recording);
                    var debuggerMessage = new MessageForTestDebugger(MessageActions.PutTextInDebugger, $"{DateTime.Now.ToLongTimeString()}: {Name} Stopped");
                    EventAggregator.Publish(debuggerMessage);
                    break;

                case WirelessMode.Play:
                    WirelessMode = WirelessMode.Play;
                    if (Recording == Recording.True) Status.SetFlag(UnitStatus.Recording);
                    FirstBlockTimestamp = BitConverter.ToInt32(data, index + 6);
                    break;

                case WirelessMode.Seek:
                    WirelessMode = WirelessMode.Seek;
                    break;

                case WirelessMode.ReadBuffer:
                    WirelessMode = WirelessMode.ReadBuffer;
                    BufferSize = BitConverter.ToUInt32(data, index + 2);
                    break;

                case WirelessMode.DeviceChanged:
                    Calibrated = true;
                    break;

                // Mode value 0x10 has no named member. It stops the unit, removes any sharing
                // message for this serial if a collision was flagged, clears all status flags and
                // device status bytes, and asks the net proxy to update unit configurations.
                case (WirelessMode)0x10:
                    WirelessMode = WirelessMode.Stop;
                    if (Status.HasFlag(UnitStatus.Collision))
                    {
                        var msg = new MessageForMainView(MessageActions.ShowOrHideSharingMessage, null, SerialNumber, "Remove");
                        _eventAggregator.Publish(msg);
                    }
                    Status.ClearFlags();
                    DevStat1 = 0;
                    DevStat2 = 0;
                    DevStatus = 0;

                    var msgTwo = new MessageForNetProxy(MessageActions.UpdateUnitConfigurations, this);
                    _eventAggregator.Publish(msgTwo);
                    break;
            }

            // Hold is cleared for every mode value, including values no case handles.
            Hold = 0;
        }

        /// <summary>
        /// Returns false here, so data blocks stay unhandled unless a subclass overrides this.
        /// </summary>
        protected virtual bool ProcessData(byte[] data)
        {
            return false;
        }

        /// <summary>
        /// Searches properties by name and updates the first match, or creates one linked back to
        /// the unit. Values are overwritten, never appended, so a name is never added twice.
        /// </summary>
        protected static void FindOrAdd(Unit unit, string name, object value)
        {
            var property = unit.Properties.FirstOrDefault(p => p.Name == name);
            if (property == null)
            {
                property = new UnitProperty
                           {
                               Name = name,
                               Unit = unit
                           };
                unit.Properties.Add(property);
            }
            property.Value = value;
        }

        private void SetAddress()
        {
            // Picks one above the highest address among units of the same MseId on this port, or 1
            // when there are none, and sends it with command 6.
            var units = MlSocket.Units.Values.Where(t => t.UnitType.MseId == UnitType.MseId && t.Port == Port).ToList();
            var address = units.Any() ? (byte)(units.Max(t => t.Address) + 1) : (byte)1;
            var data = new byte[2];
            data[0] = 0;
            data[1] = address;
            Send(6, data);
            Address = address;
        }

        /// <summary>
        /// Reads consecutive 10-byte device records. The bytes are: jump, channel, battery in
        /// hundredths of a volt (2 bytes), temperature, three status bytes, an update counter and a
        /// wireless state byte. Records with jump 0 are skipped.
        /// </summary>
        protected virtual bool UpdateStatuses(byte[] data)
        {
            for (var index = 0; index < data.Length; index += 10)
            {
                if (data[index] == 0) continue;
                var jump = data[index];
                var channel = data[index + 1];
                // For example, a raw battery value of 370 becomes 3.7.
                var battery = BitConverter.ToUInt16(data, index + 2) / 100f;
                var temperature = (byte) (data[index + 4]);
                var devStatus = (byte) (data[index + 5]);
                var devStatus1 = (byte) (data[index + 6]);
                var devStatus2 = (byte) (data[index + 7]);
                var updateCounter = (byte) (data[index + 8]);
                var wirelessAddedDev = (byte) (data[index + 9]);
                var jumpLevel = JumpLevel | 128;
                if (jump == 0)
                    continue;

                // The unit key packs four bytes from low to high: (JumpLevel|128)+Port as a byte,
                // Address, jump, and channel without bit 7. For example, JumpLevel 1, Port 2,
                // Address 4, jump 3 and channel 0x81 give 0x01030483.
                var unitId = ((uint) (byte) (jumpLevel + Port)) + ((uint)Address << 8) + ((uint) jump << 16) + ((channel & 127u) << 24);
                if (!MlSocket.Units.TryGetValue(unitId, out Unit unit))
                {
                    // A record for a device not yet in the unit table triggers a request packet to
                    // the unit instead of a status update.
                    var data2 = new byte[11];
                    data2[0] = 1;
                    data2[3] = 5;
                    var packet = new DataPacket
                                 {
                                     Address = Address,
                                     JumpLevel = (byte) (JumpLevel + Port),
                                     DataBlocks =
                                     {
                                         new DataBlock(7)
                                         {
                                             Data = data2,
                                             MseId = 253
                                         }
                                     }
                                 };
                    MlSocket.Write(packet);

                }
                else
                {
                    // When this unit is an RfHost, each device it reports is paired to the host's
                    // serial number.
                    if (this is RfHost && unit.DevicePairingAddress != SerialNumber)
                    {
                        unit.DevicePairingAddress = SerialNumber;
                    }
                    unit.DevStatus = devStatus;
                    unit.DevStat1 = devStatus1;
                    unit.DevStat2 = devStatus2;
                    unit.LastSeen = DateTime.Now;
                    if (!unit.IsWireless)
                        unit.Status.SetFlag(UnitStatus.Online);

                    // A higher non-zero counter marks the device synced. A lower counter, a first
                    // report of 0 when the stored counter is -1, or a wired unsynced device at 0
                    // resets it to unsynced. For example, stored 5 with reported 6 gives synced,
                    // while reported 2 gives unsynced with counter 2.
                    if (unit.CanSync)
                    {
                        if (updateCounter > unit.UpdateCounter && updateCounter > 0)
                        {
                            unit.Synced = true;
                            unit.UpdateCounter = updateCounter;
                        }
                        else if (updateCounter < unit.UpdateCounter || (updateCounter == 0 && unit.UpdateCounter == -1) ||
                                 (updateCounter == 0 && unit.UpdateCounter == 0 && !unit.Synced && !unit.IsWireless))
                        {
                            unit.UpdateCounter = updateCounter;
                            unit.Synced = false;
                        }
                        else if (updateCounter > 0 && updateCounter == unit.UpdateCounter && !unit.Synced) unit.Synced = true;
                    }

                    if (unit.IsWireless)
                    {
                        // Wireless state 0 means out of range, 1 means reachable (only then are
                        // battery and temperature taken), and 3 means a channel collision, which
                        // sets Collision, drops Online and asks the main view to show a sharing
                        // message. Other values only set Online.
                        switch (wirelessAddedDev)
                        {
                            case 0:
                                {
                                    unit.Status.SetFlag(UnitStatus.OutOfRange);
                                    unit.Status.ClearFlag(UnitStatus.Collision);
                                    _logger.DebugFormat("Unit {0} is out of range", unit.Name);
                                    break;
                                }
                            case 1:
                                {
                                    unit.Status.ClearFlag(UnitStatus.OutOfRange);
                                    unit.Status.ClearFlag(UnitStatus.Collision);
                                    unit.Status.SetFlag(UnitStatus.Online);
                                    unit.Battery = battery;
                                    unit.Temperature = temperature;
                                    break;
                                }
                            case 3:
                                {
                                    unit.Status.SetFlag(UnitStatus.Collision);
                                    unit.Status.ClearFlag(UnitStatus.Online);
                                    var message = new MessageForMainView(MessageActions.ShowOrHideSharingMessage,$"{unit.UnitType.Name} unit serial no.: {unit.SerialNumber} sharing " +
                                                            $"the same channel with another unit. These two units can't be used until they paired on different channels.", unit.SerialNumber, "Add");

                                    _eventAggregator.Publish(message);
                                    break;
                                }
                            default:
                                {
                                    unit.Status.SetFlag(UnitStatus.Online);
                                    break;
                                }
                        }

                        // The LowBattery flag changes only for a positive battery reading: below
                        // 3.5 sets it, and 3.5 or more clears it.
                        if (!(unit.Battery <= 0))
                        {
                            if (unit.Battery < 3.5f && unit.Battery != null)
                                unit.Status.SetFlag(UnitStatus.LowBattery);
                            else unit.Status.ClearFlag(UnitStatus.LowBattery);
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Status reply layout: byte 2 is the acknowledgement request, 3 the mainboard id, 4 the
        /// address, 7 the firmware version (2 bytes), 14 the programming state and 16 the serial
        /// number (4 bytes).
        /// </summary>
        private bool UpdateStatus(byte[] data)
        {
            var mainBoardId = data[3];
            Address = data[4];
            LastSeen = DateTime.Now;
            Programming = data[14];
            SerialNumber = BitConverter.ToUInt32(data, 16);

            // A programming state of 0 marks the unit as being in its bootloader.
            if (Programming == 0)
                Status.SetFlag(UnitStatus.Bootloader);
            else
                Status.ClearFlag(UnitStatus.Bootloader);

            if (this is Bootloader)
                (this as Bootloader).MainBoardId = mainBoardId;

            // ShouldChangeCom is true only for mainboard ids in the shared constants list.
            ShouldChangeCom = Constants.MbIdsComChangeRequired.Contains(mainBoardId);

            FindOrAdd(this, "FirmwareVersion", BitConverter.ToUInt16(data, 7));
            Status.SetFlag(UnitStatus.Online);
            
            // Only byte 2 equal to exactly 1 triggers the acknowledgement, unlike Register, which
            // tests bit 0.
            if (data[2] != 1)
                return true;

            var block = new DataBlock(5)
                        {
                            Channel = Channel,
                            Data = new byte[] {1, 0},
                            MseId = 253
                        };
            var packet = new DataPacket
                         {
                             Address = Address,
                             JumpLevel = (byte) (JumpLevel + Port),
                             DataBlocks = {block}
                         };
            MlSocket.Write(packet);

            return true;
        }

        /// <summary>
        /// Subclasses override this; this class does nothing here.
        /// </summary>
        public virtual void UpdateSignal()
        {
            return; // Empty method for virtual methods
        }

        #endregion

        /// <summary>
        /// A name is standard when it has exactly four space-separated parts: the unit type name,
        /// "on", "port" and an integer. A type name that itself contains a space always fails this
        /// test.
        /// </summary>
        private bool IsStandardName(Unit unit)
        {
            var isNameStandard = false;
            var split = unit.Name.Split(' ');
            if (split.Length == 4 && split[0] == unit.UnitType.Name && split[1] == "on" && split[2] == "port")
            {
                var unitPort = 0;
                if (int.TryParse(split[3], out unitPort))
                {
                    isNameStandard = true;
                }
            }
            return isNameStandard;
        }
    }
}
