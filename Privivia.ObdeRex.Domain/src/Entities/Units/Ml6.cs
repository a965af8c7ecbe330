/*
 * Implements the shared behaviour of one family of measurement units on top of Unit: building
 * outgoing command payloads, interpreting incoming packets, and tracking online, recording, range,
 * collision and battery state. RequestData builds the byte payloads that go out as command 7. A
 * wireless unit whose current TransmitMode is not AutoSend first asks the port's Basic unit to
 * switch over, and sends only when its own TransmitMode property changes to AutoSend. Interpret
 * passes single status (0x85), multi-unit status (0x8A) and data (0xB7) packets to UpdateStatus,
 * UpdateStatuses and a double-buffered ProcessData loop. Register and UpdateStatus read fixed
 * offsets of a frame and send an acknowledgement when bit 0 of byte 2 is set. Each sent command is
 * tracked by a CommandFollower, which SetWirelessMode disposes when the matching acknowledgement
 * arrives.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Castle.Core.Logging;
using Caliburn.Micro;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Messages;
using Privivia.ObdeRex.Domain.Entities.Net.MlNet;
using Privivia.ObdeRex.Domain.Entities.Shared;
using Privivia.ObdeRex.Domain.Interfaces.Net.MlNet;
using Privivia.ObdeRex.Domain.Interfaces.Repository;
using Privivia.ObdeRex.Domain.Interfaces.Shared;
using Privivia.ObdeRex.Domain.Interfaces.Units;

namespace Privivia.ObdeRex.Domain.Entities.Units
{
    [Serializable]
    public abstract class Ml6 : Unit
    {
        #region Enums

        internal enum TypesOfData
        {
            AccGyro = 0,
            Data = 0,
            SystemMagnetometer = 1,

            AckFromWireless = 3,
            AccOnly = 4,
            Gps = 5
        }

        #endregion
        #region Properties

        /// <summary>
        /// Zeroed in Reset together with SampleCount; nothing else in this class writes it.
        /// </summary>
        public uint PacketCount { get; set; }

        protected ulong SampleCount;
        private int _firstBlockTimestamp;

        /// <summary>
        /// Zeroed when a wireless Start is requested. Set from the start acknowledgement, and from
        /// the stop acknowledgement on every mainboard except 41.
        /// </summary>
        public int FirstBlockTimestamp { get { return _firstBlockTimestamp; } set { _firstBlockTimestamp = value; } }

        public bool CanUpdateBufferSize { get; set; } // when 'true'  - can update buffer size when GOT_BUFFER_SIZE ACK is received
                                                      // when 'false' - can't update buffer size when GOT_BUFFER_SIZE ACK is received

        #endregion
        #region Fields

        internal bool DoNotUpdateSampleRate;
        /// <summary>
        /// True while a worker in Interpret is draining data packets. While it is set, new 0xB7
        /// packets are queued instead of starting a second worker.
        /// </summary>
        protected bool ProcessingData;
        
        /// <summary>
        /// Two queues used in turn. Switch 0 sends arriving packets to IncomingDataList1 and any
        /// other value sends them to IncomingDataList2. GetUnprocessedData flips Switch each time
        /// it takes a list, so one list fills while the other is processed.
        /// </summary>
        protected List<byte[]> IncomingDataList1 = new List<byte[]>();
        protected List<byte[]> IncomingDataList2 = new List<byte[]>();
        /// <summary>
        /// In this class, this list is only ever cleared, by ClearIncomingDataBuffers.
        /// </summary>
        protected List<byte[]> IncomingDataList = new List<byte[]>();
        protected object DataListLock = new object();
        /// <summary>
        /// Selects the list that receives queued packets: 0 for IncomingDataList1, anything else
        /// for IncomingDataList2. ClearIncomingDataBuffers sets it to 2 briefly, and the other
        /// methods treat that like 1.
        /// </summary>
        protected int Switch;
        private int _counter;
        [NonSerialized]
        private Dictionary<string, PropertyChangedEventHandler> _pendingHandlers;

        #endregion Fields

        #region Constructor

        protected Ml6() { }

        /// <summary>
        /// Wired units keep the base defaults. A wireless unit starts with an unknown (null) buffer
        /// size until a buffer-size or stop acknowledgement fills it in SetWirelessMode.
        /// </summary>
        protected Ml6(IMlSocket mlSocket)
            : base(mlSocket)
        {
            if (!IsWireless) return;

            // To be set _afterwards_ above so as not to trigger property changed events
            BufferSize = null;
            TransferRate = DefaultTransferRate;
            CanUpdateBufferSize = true;
        }
        #endregion Constructor

        #region Methods

        /// <summary>
        /// Clears this class's counters first, then runs the base reset.
        /// </summary>
        public override void Reset()
        {
            PacketCount = 0;
            SampleCount = 0;
            base.Reset();
        }

        public override void RequestData(           TransmitMode          transmitMode,
                                                    WirelessMode          wirelessMode,
                                                    TransferRate          transmissionRate,
                                                    Recording             recording,
                                                    DataPackageMode packageMode       = DataPackageMode.Standard,
                                                    RequestedDataType dataType        = RequestedDataType.CalcData,
                                                    FileActionCommand fileActionCommand = FileActionCommand.UseStandardFileName,
                                                    CommandToUnit commandToUnit       = CommandToUnit.NotUsed,
                                                    Int32 fromTimestamp               = 0, 
                                                    Int32 toTimestamp                 = 0,
                                                    Byte seekMode                     = 0,
                                                    Object[] miscParameters           = null,
                                                    RequestDataOptions[] requestDataoptions = null)
        {
            // A unit not flagged Online gets nothing sent and no state changed, not even
            // TransferRate or Recording.
            if (!Status.HasFlag(UnitStatus.Online)) return;

            // Wired units hand the request to the base with seekMode forced to 0 and
            // miscParameters dropped; none of the payload building below applies to them.
            if ( !IsWireless )
            {
                base.RequestData(transmitMode, wirelessMode, transmissionRate, recording, packageMode, dataType, fileActionCommand, commandToUnit, fromTimestamp, toTimestamp, 0, null, requestDataoptions);
                return;
            }
            
            // A new wireless start forgets the previous first-block timestamp. The start
            // acknowledgement handled in SetWirelessMode supplies the new one.
            if (wirelessMode == WirelessMode.Start) FirstBlockTimestamp = 0;
            BeforeRequestData(transmitMode, wirelessMode, transmissionRate, recording, null);
            

            #region Set data bytes
            // Bytes 0 to 2 stay zero in this method. Byte 3 carries the transmit mode and byte 4
            // the wireless mode, and each case below fills or grows the rest. Modes without a
            // case, such as Stop or BufferSize, go out as these 12 bytes with bytes 5 to 11 zero.
            var data = new byte[12];

            data[3] = (byte) transmitMode;
            data[4] = (byte) wirelessMode;

            switch (wirelessMode)
            {
                // Start uses byte 5 for the rate, byte 7 for recording and byte 11 for the package
                // mode; bytes 6 and 8 to 10 stay zero.
                case WirelessMode.Start :
                    var transRate           = (byte) transmissionRate;
                    data[5]                 = transRate;
                    data[7]                 = (byte) recording;

                    data[11]                = (byte) packageMode;
                    
                    break;

                case WirelessMode.Send :
                    // Send grows the payload to 14 bytes: fromTimestamp in bytes 5 to 8,
                    // toTimestamp in 9 to 12 (in BitConverter's machine byte order), and the seek
                    // mode in 13. For example, fromTimestamp 256 on a little-endian machine gives
                    // bytes 5 to 8 of 00 01 00 00.
                    Array.Resize(ref data, 14);
                    Array.Copy(BitConverter.GetBytes(fromTimestamp), 0, data, 5, 4);
                    Array.Copy(BitConverter.GetBytes(toTimestamp), 0, data, 9, 4);
                    data[13]                = seekMode;
                    
                    break;

                case WirelessMode.SendSetup:
                    // SendSetup sends at least 15 bytes. Calc and raw requests use only byte 5,
                    // and the magnetometer request uses bytes 5 and 6. A dataType with no case
                    // leaves byte 5 zero.
                    Array.Resize(ref data, 15);
                    switch (dataType)
                    {
                        case RequestedDataType.CalcData:
                            data[5] = 0x1F; // data calced
                            break;
                        case RequestedDataType.RawData:
                            data[5] = 0x1E; // data raw
                            break;
                        case RequestedDataType.UseMagnetometer:
                            data[5] = 0x14;
                            // Byte 6 is 0 while MagnetometerIsOn is true and 1 while it is false.
                            data[6] = (byte) (MagnetometerIsOn ? 0 : 1);
                            break;
                        case RequestedDataType.PhotocellLed:
                            // Exactly five parameters are required. With any other count the
                            // method returns here, after BeforeRequestData has run, so nothing is
                            // sent and TransferRate, Recording and RequestedTransmitMode keep
                            // their old values. The casts below unbox, so elements 0 to 2 must be
                            // boxed bytes and 3 and 4 boxed ints, or an InvalidCastException is
                            // thrown.
                            if (miscParameters == null || miscParameters.Length != 5) return;
                            // The photocell payload is 16 bytes: three single-byte settings in 5
                            // to 7, then the ON and OFF times as 4-byte ints in 8 to 11 and 12 to
                            // 15.
                            Array.Resize(ref data, 16);
                            data[5] = (byte)miscParameters[0];   // 1 - SPT ON, 2 - SPT OFF
                            data[6] = (byte)miscParameters[1];   // 1 - LED ON, 2 - LED OFF, 3 - LED AUTO, 4 - LED PULSE
                            data[7] = (byte) miscParameters[2];  // Number of electrical test pulse
                            Array.Copy(BitConverter.GetBytes((int) miscParameters[3]), 0, data, 8, 4);  // ON time
                            Array.Copy(BitConverter.GetBytes((int) miscParameters[4]), 0, data, 12, 4); // OFF time
                            break;
                    }
                    break;

                case WirelessMode.DataFileAction:
                    // Byte 5 selects the file action: 0 standard name, 1 custom name, 2 delete
                    // custom, 3 delete all. The two custom-name actions grow the payload to 14
                    // bytes, and this method leaves bytes 6 to 13 zero.
                    switch (fileActionCommand)
                    {
                        case FileActionCommand.UseStandardFileName:
                            data[5] = 0;
                            break;

                        case FileActionCommand.UseCustomFileName:
                            Array.Resize(ref data, 14);
                            data[5] = 1;
                            break;

                        case FileActionCommand.DeleteFileWithCustomName:
                            Array.Resize(ref data, 14);
                            data[5] = 2;
                            break;

                        case FileActionCommand.DeleteAllFiles:
                            data[5] = 3;
                            break;
                    }
                    break;

                case WirelessMode.CommandToUnit:
                    // Byte 5 codes are 0 switch off, 1 calibrate and 2 set clock. A command with
                    // no case also leaves 0 there.
                    switch (commandToUnit)
                    {
                        case CommandToUnit.SwitchOffUnit:
                            data[5] = 0;
                            break;

                        case CommandToUnit.Calibrate:
                            data[5] = 1;
                            break;

                        case CommandToUnit.SetClock:
                            data[5] = 2;
                            break;
                    }
                    break;
            }

            #endregion

            // These are stored after the payload is built and before any send. They therefore
            // reflect this request even when sending is deferred below, or dropped because no
            // Basic unit is found.
            TransferRate = transmissionRate;
            Recording    = recording;

            RequestedTransmitMode = transmitMode;

            // The unit's current TransmitMode, not the requested one, decides the path. A unit not
            // yet in AutoSend does not send now; it waits for its own TransmitMode to become
            // AutoSend.
            if (TransmitMode != TransmitMode.AutoSend) // sending data through dsu
            {
                var pendingKey = BitConverter.ToString(data);
                PropertyChangedEventHandler handler = null;
                // One-shot handler. It ignores every property change except TransmitMode becoming
                // AutoSend, then detaches itself, marks the unit Busy and sends the payload
                // captured from above.
                handler = (s, e) =>
                {
                    if (e.PropertyName != "TransmitMode" || TransmitMode != TransmitMode.AutoSend) return;
                    
                    PropertyChanged -= handler;
                    _pendingHandlers?.Remove(pendingKey);
                    Status.SetFlag(UnitStatus.Busy);
                    // On this deferred path the follower is kept in this unit's own collection.
                    // The direct path below files it with the Basic unit instead.
                    var commandFollower = new CommandFollower { Number = ++FollowerNumber, Command = (int)Command.SetRecording, Data = data, UnitToSendData = this,
                        SendDataAction = Send, UnitWithCollection = this };
                    
                    var dataLength = data.Length;
                    Boolean CfSent = false;

                    Caliburn.Micro.IoC.Get<ILogger>().Info("[CF TEST-1] [" + Name + "] --> Sending command");
                    // A follower with the same length and identical bytes counts as already
                    // pending. The payload is then resent without adding a second follower, so the
                    // collection holds at most one entry per distinct payload.
                    if (CommandFollowers.Any(cf => cf.Data.Length == dataLength))
                    {
                        CfSent = CommandFollowers.Where(cf => cf.Data.Length == dataLength).Any(cf => cf.Data.SequenceEqual(data));
                    }

                    if (CfSent)
                        Send((int)Command.SetRecording, data);
                    else
                    {
                        CommandFollowers.Add(commandFollower);
                        commandFollower.Activate();
                        Send((int)Command.SetRecording, data);
                    }
                };

                _pendingHandlers ??= new Dictionary<string, PropertyChangedEventHandler>();
                if (_pendingHandlers.TryGetValue(pendingKey, out var previousHandler))
                    PropertyChanged -= previousHandler;
                _pendingHandlers[pendingKey] = handler;
                PropertyChanged += handler;

                // SingleOrDefault expects at most one non-Dsu Basic unit on this port; two or more
                // throw InvalidOperationException, and none leaves Value null.
                var dsuKeyValue = MlSocket.Units.SingleOrDefault(t => (t.Value is Basic  && !(t.Value is Dsu) && t.Value.Port == Port ));
                // Without such a unit nothing here can switch this unit to AutoSend, so the
                // handler is removed and the request ends unsent.
                if (dsuKeyValue.Value == null)
                {
                    PropertyChanged -= handler;
                    _pendingHandlers.Remove(pendingKey);
                    return;
                }

                // Asks the Basic unit to switch to AutoSend with WirelessMode.Skip. The payload
                // built above goes out only when the handler sees this unit's TransmitMode change
                // to AutoSend.
                dsuKeyValue.Value.RequestData(TransmitMode.AutoSend, WirelessMode.Skip, TransferRate.None, Recording.Off, DataPackageMode.Standard, dataType, fileActionCommand, commandToUnit, fromTimestamp, toTimestamp);

                return;
            }
            // Direct path for a unit already in AutoSend. Unlike the deferred path, Dsu units are
            // not excluded, and FirstOrDefault takes the first match.
            var dsuKeyValuePair = MlSocket.Units.FirstOrDefault(u => (u.Value is Basic && u.Value.Port == Port));
            // With no Basic unit on the port, the payload is still sent at the end, but without
            // any follower.
            if (dsuKeyValuePair.Value is Basic basic)
            {
                var commandFollower = new CommandFollower { Number = ++FollowerNumber, Command = (int)Command.SetRecording, Data = data, UnitToSendData = this,
                    SendDataAction = Send };

                var dataLength = data.Length;
                Boolean CfSent = false;

                Caliburn.Micro.IoC.Get<ILogger>().Info("[CF TEST] [" + Name + "] --> Sending command");
                if (basic.CommandFollowers.Any(cf => cf.Data.Length == dataLength))
                {
                    CfSent = basic.CommandFollowers.Where(cf => cf.Data.Length == dataLength).Any(cf => cf.Data.SequenceEqual(data));
                }

                // A payload that is already pending is resent without registering a new follower.
                if (CfSent)
                {
                    Send((int)Command.SetRecording, data);
                    return;
                }

                // The follower is stored in the Basic unit's collection but sends through this
                // unit's Send.
                commandFollower.UnitWithCollection = basic;
                basic.CommandFollowers.Add(commandFollower);
                commandFollower.Activate();
            }
            Send((int)Command.SetRecording, data);
        }
        
        /// <summary>
        /// Wireless units route the request through the port's single non-Dsu Basic unit, and wired
        /// units call RequestData on themselves. Either way the request is AutoSend with
        /// WirelessMode.Skip, full transfer rate and recording off. A wireless unit with no such
        /// Basic unit does nothing.
        /// </summary>
        public override void OpenTheGate()
        {
            var shouldContinue = true;

            Interfaces.Units.IUnit unitID = null;

            if (IsWireless)
            {
                unitID = MlSocket.Units.SingleOrDefault(t => t.Value is Basic && !(t.Value is Dsu) && t.Value.Port == Port).Value;

                if (unitID == null)
                    shouldContinue = false;
                else
                {
                    // A stopped wireless unit is restarted through its own RequestData, using its
                    // default transfer rate with recording off, instead of asking the Basic unit.
                    if (WirelessMode == WirelessMode.Stop)
                    {
                        // recording got stopped, need to restart recording, which will open the gate
                        RequestData(TransmitMode.AutoSend, WirelessMode.Start, DefaultTransferRate, Recording.Off);
                        return;
                    }
                }
            }
            else
                unitID = this;

            if (shouldContinue && unitID != null)
                unitID.RequestData(TransmitMode.AutoSend, WirelessMode.Skip, TransferRate.Full, Recording.Off);
        }

        /// <summary>
        /// Only wireless units are switched off; wired units ignore the call. The fixed six-byte
        /// payload follows the same two paths as RequestData: it is sent at once in AutoSend, or
        /// held until TransmitMode becomes AutoSend after the port's Basic unit has been asked to
        /// switch. No CommandFollower is created for it.
        /// </summary>
        public override void TurnOff()
        {
            if (!IsWireless) return;

            var data = new byte[6];
            data[3] = 5;
            data[4] = 10;
            data[5] = 0;

            if (TransmitMode != TransmitMode.AutoSend) // sending data through dsu
            {
                PropertyChangedEventHandler handler = null;
                handler = (s, e) =>
                {
                    if (e.PropertyName != "TransmitMode" || TransmitMode != TransmitMode.AutoSend) return;
                    
                    PropertyChanged -= handler;
                    Status.SetFlag(UnitStatus.Busy);
                    Send((int)Command.SetRecording, data);
                };

                PropertyChanged -= handler;
                PropertyChanged += handler;

                var dsuKeyValue = MlSocket.Units.SingleOrDefault(t => (t.Value is Basic && !(t.Value is Dsu) && t.Value.Port == Port));
                // With no Basic unit on the port, the handler is removed and the switch-off is
                // never sent.
                if (dsuKeyValue.Value == null)
                {
                    PropertyChanged -= handler;
                    return;
                }

                dsuKeyValue.Value.RequestData(TransmitMode.AutoSend, WirelessMode.Skip, TransferRate.None, Recording.Off);
                
                return;
            }
            Send((int)Command.SetRecording, data);
        }

        /// <summary>
        /// Acts only when the unit's default recording is On. The request carries
        /// TransmitMode.Stop, but RequestData still picks its path from the current TransmitMode.
        /// </summary>
        public override void StopRec()
        {
            if (DefaultRecording != Recording.On) return;

            RequestData(TransmitMode.Stop, WirelessMode.Stop, TransferRate.None, Recording.Off);
        }

        /// <summary>
        /// Changes local state only; nothing is sent to the unit.
        /// </summary>
        public void SetWirelessStopMode()
        {
            if (!IsWireless) return;
            
            WirelessMode = WirelessMode.Stop;
        }

        /// <summary>
        /// BufferSize is cleared first, so null means the answer is still awaited. A buffer-size
        /// (0x04) or stop (0x01) acknowledgement in SetWirelessMode fills it back in.
        /// </summary>
        public override void RequestBufferSize()
        {
            if (!IsWireless) return;

            BufferSize = null;
            RequestData(TransmitMode.DoNotChange, WirelessMode.BufferSize, TransferRate.None, Recording.Off);
            base.RequestBufferSize();
        }

        /// <summary>
        /// Wireless units take the defaults from their unit type. Register does the same for every
        /// unit, then overrides them from a stored record when one exists.
        /// </summary>
        public override void SetDefaultSettings()
        {
            if (!IsWireless) return;
            
            DefaultRecording = UnitType.DefaultRecording;
            DefaultTransferRate = UnitType.DefaultTransferRate;
        }

        /// <summary>
        /// Compares firmwareVersion with a minimum chosen by UnitType.MainboardId, adds a fixed set
        /// of versions that always need updating, and for some boards checks the Winc version as
        /// well. The result is true if either the firmware or the Winc check asks for an update.
        /// </summary>
        public override Boolean NeedFirmwareUpdate(ushort firmwareVersion, Boolean noWinc = true)
        {
            Byte mainboardId = UnitType.MainboardId;

            // A minVersion of 0 means no minimum, so a mainboard with no case below is judged only
            // by the 202 to 204 rule.
            Int32 minVersion = 0;
            // The only Winc version that matches, in the six-digit major, minor, build form built
            // below.
            Int32 currentWincVersion = Constants.WINC_VERSION;
            bool includeWinc = false;

            // Bootloader instances always need an update, even for versions below 100, because
            // this test comes first.
            if (this is Bootloader) return true;

            // Versions below 100 never need an update, whatever the mainboard.
            if (firmwareVersion < 100) return false;

            // includeWinc becomes true only for boards 4 and 46. For boards 32 and 33 on a Basic
            // unit, WincUpToDate is also set to true here as a side effect.
            switch (mainboardId)
            {
                case 4 : // W-M40-71F2-S2
                                minVersion = 207;
                                includeWinc = true;
                                break;
                
                case 2 : // W-M40-71F2-S2
                                minVersion = 207;
                                break;
                
                case 32: // M-413-119-00
                                minVersion = 195;
                                if (this is Basic)
                                {
                                    includeWinc = false;
                                    WincUpToDate = true;
                                }
                                break;
                
                case 33 : // M-411-151-S1
                                minVersion = 206;
                                if (this is Basic)
                                {
                                    includeWinc = false;
                                    WincUpToDate = true;
                                }
                                break;
                
                case 8 :  // M-75-1340-000A
                case 6 :  // M-75-1330-000A
                                minVersion = 208;
                                break;
                
                case 23 : // M-75-1540-001A
                                minVersion = 184;
                                break;
                
                case 10 : // M-75-1530-001A
                                minVersion = 212;
                                break;
                
                case 12 : // M-75-1550-001A
                                minVersion = 207;
                                break;
                
                case 20 : // M-75-1540-000B
                                minVersion = 208;
                                break;
                
                case 21 : // W-M75-1540-000B
                                minVersion = 184;
                                break;
                
                case 7 : // M-75-1340-000B
                case 14 : // M-75-1330-000B
                                minVersion = 208;
                                break;
                
                case 24 : // W-M75-1530-000C
                                minVersion = 205;
                                break;
                
                case 25 : // W-M75-1540-000C
                                minVersion = 205;
                                break;
                
                case 26 : // W-M75-1550-000C
                                minVersion = 205;
                                break;
                
                case 16 : // W-M75-1540-000D
                                minVersion = 184;
                                break;
                
                case 40 : // W-M75-1540-000E
                                minVersion = 198;
                                break;
                
                case 41 :  // W-M40-71F2-S2
                                // On board 41, version 191 becomes its own minimum, so the minimum
                                // rule asks for no update, and the main view is told to show its
                                // no-update message. Every other version on that board needs 208.
                                if (firmwareVersion == 191)
                                {
                                    minVersion = firmwareVersion;
                                    IoC.Get<IEventAggregator>().PublishOnUIThreadAsync(new MessageForMainView(MessageActions.ShowNoUpdate, new object[] { this }));
                                }
                                else
                                    minVersion = 208;
                                break;
                
                case 17 :// M-75-1540-000E_
                                minVersion = 184;
                                // For boards 17, 13, 15 and 27, versions 190 to 195 raise the
                                // minimum to 212. For example, on board 17: 193 needs an update,
                                // 189 does not (it is above 184), and 196 does not.
                                if (firmwareVersion >= 190 && firmwareVersion <= 195) minVersion = 212;
                                break;
                
                case 13 :// M-75-1340-000E
                                minVersion = 198;
                                if (firmwareVersion >= 190 && firmwareVersion <= 195) minVersion = 212;
                                break;
                
                case 15 :// M-75-1330-000E
                                minVersion = 198;
                                if (firmwareVersion >= 190 && firmwareVersion <= 195) minVersion = 212;
                                break;
                
                case 27 :// W-M75-1540-000E
                                minVersion = 184;
                                if (firmwareVersion >= 190 && firmwareVersion <= 195) minVersion = 212;
                                break;
                
                case 3 :// M-411-110-S2
                                minVersion = 199;
                                break;
                
                case 29 :// M-411-140-S1
                                minVersion = 199;
                                break;
                
                case 30 :// M-411-140-S2
                                minVersion = 191;
                                break;
                
                case 31 :// M-411-151-S2
                                minVersion = 191;
                                break;
                
                case 1 :// M-413-119-00
                                minVersion = 195;
                                break;
                
                case 11 :// M-75-1540-001A-Intel
                                minVersion = 184;
                                break;
                
                case 22 :// M-75-1540-001B
                                minVersion = 184;
                                break;
                
                case 18 :// M-411-200-S1
                                minVersion = 210;
                                break;
                
                case 9 :// M-75-1540-000B-Intel
                                minVersion = 184;
                                break;
                
                case 46 :// M-411-140-S3
                                minVersion = 207;
                                includeWinc = true;
                                break;
                
                case 5 :// M-411-110-S3
                                minVersion = 199;
                                break;
                
                case 44 :// M-411-110-S4-x
                                minVersion = 207;
                                break;

                case 48 :// W-M75-1540-000H
                                minVersion = 208;
                                break;

                case 49 :// W-M75-1540-000F
                                minVersion = 198;
                                break;
            }
            // Versions 202, 203 and 204 need an update on every board, even one with no minimum or
            // with a minimum below them. For example, board 10 (minimum 212) with 210 gives true,
            // and 204 on a board with no case also gives true.
            var needUpdate = ((minVersion != 0 && firmwareVersion < minVersion) || 
                              (new[] { 202, 203, 204 }.Contains(firmwareVersion)));

            // Boards 48 and 49 never need an update below version 207. Board 49 (minimum 198) with
            // 197 or 203 gives false. For board 48 (minimum 208), only version 207 gives true.
            if (needUpdate)
            {
                if ((mainboardId == Constants.MB_TPC02_24_L || mainboardId == Constants.MB_TPC02_24_WOL)
                                && firmwareVersion < 207) needUpdate = false;
            }

            // The Winc check runs only for boards 4 and 46, and only when the caller passes noWinc
            // as false. Otherwise WincUpToDate keeps whatever it had, apart from the boards 32 and
            // 33 case above.
            if (!includeWinc)
                return needUpdate;

            if (noWinc)
                return needUpdate;

            var mismatch = false;
            try
            {
                // Each part is padded to at least two digits. For example, 19.6.1 gives 190601,
                // which equals currentWincVersion, so there is no mismatch. 19.0.0 gives 190000,
                // which is also accepted as no mismatch. 20.1.0 gives 200100, which is a mismatch.
                var major = WincVersion.Major.ToString("00");
                var minor = WincVersion.Minor.ToString("00");
                var build = WincVersion.Build.ToString("00");

                var versionString = major + minor + build;
                var currentVersion = 0;

                // A part of three or more digits makes the string longer than six characters.
                // currentVersion then stays 0, so the comparison below also yields a mismatch. A
                // string that does not parse returns needUpdate at once and leaves WincUpToDate
                // untouched.
                if (versionString.Length > 6)
                {
                    WincUpToDate = false;
                    mismatch = true;
                }
                else if (!int.TryParse(versionString, out currentVersion))
                    return needUpdate;

                if (currentVersion == 190000)
                    mismatch = false;
                else
                    mismatch =  currentVersion != currentWincVersion;
            }
            catch (Exception) { }

            // Any exception thrown above leaves mismatch false, so WincUpToDate becomes true.
            WincUpToDate = !mismatch;

            return needUpdate || mismatch;
        }

        public virtual void UpdateSignal() { }

        /// <summary>
        /// Wireless only. Byte 5 uses the same raw (30, 0x1E) and calc (31, 0x1F) codes as the
        /// SendSetup branch of RequestData. Here the payload is sent at once, with no follower and
        /// no wait for AutoSend.
        /// </summary>
        public override void RequestRawData(Boolean rawData)
        {
            if (!IsWireless) return;

            if (rawData)
                Send((int)Command.SetRecording, new byte[] { 0, 0, 0, 5, 5, 30 });
            else
                Send((int)Command.SetRecording, new byte[] { 0, 0, 0, 5, 5, 31 });
        }
        #endregion Methods

        #region Virtual methods

        /// <summary>
        /// Builds the lookup properties from fixed frame offsets: lot number bytes 22 to 27, wafer
        /// byte 28, X from 29 and 30, Y from 31 and 32. The search itself is done by the overload
        /// that takes a property list.
        /// </summary>
        protected override Unit Find(Interfaces.Units.IUnitType unitType, byte[] data)
        {
            var unitProperties = new List<IUnitProperty>
            {
                new UnitProperty { Name = "LotNumber0", Value = data[22] },
                new UnitProperty { Name = "LotNumber1", Value = data[23] },
                new UnitProperty { Name = "LotNumber2", Value = data[24] },
                new UnitProperty { Name = "LotNumber3", Value = data[25] },
                new UnitProperty { Name = "LotNumber4", Value = data[26] },
                new UnitProperty { Name = "LotNumber5", Value = data[27] },
                new UnitProperty { Name = "WaferNumber", Value = data[28]},
                new UnitProperty { Name = "CoordinateX", Value = BitConverter.ToUInt16(data, 29)},
                new UnitProperty { Name = "CoordinateY", Value = BitConverter.ToUInt16(data, 31)}
            };

            return Find(unitType, unitProperties);
        }

        protected internal override async Task<bool> Interpret(int command, byte[] data, Boolean raw)
        {
            
            // The base gets the first chance. Only commands it leaves unhandled reach the switch,
            // and false tells the caller this class did not handle the command either.
            if (await base.Interpret(command, data, raw)) return true;

            switch (command)
            {
                case Constants.CMD_REP_STATUS:
					// UpdateStatus always returns true, so a 0x85 packet is always reported as
					// handled.
					var ret = UpdateStatus(data);
					StatusReceived = true;
					return ret;

                case Constants.CMD_REP_INFOSTATUS:
                    // Multi-unit status runs on a thread-pool thread. Because the task is awaited,
                    // an exception from UpdateStatuses reaches the caller of Interpret.
                    await Task.Run(() =>
                    {
                        UpdateStatuses(data);
                    });
                    return true;

                case Constants.CMD_REP_SETADDRESS:
                    // Hold is also zeroed by Register, UpdateStatus's callers and SetWirelessMode;
                    // a 0x86 packet does nothing else.
                    Hold = 0;
					return true;
                
                case Constants.CMD_REP_DATA:
                       // If true, then this is a Move unit (probably) which is working correctly
                       // User has selected data win transmit mode to be raw (not calc)
                       // and then when the transmit mode is sent to the unit it will respond with
                       // auto send calc data, only one time. We need to correct this behavior and
                       // go back auto send raw.
                    if (raw)
                        TransmitMode = TransmitMode.AutoSendRaw;

					// While a worker is running, the packet joins the list chosen by Switch and is
					// reported handled at once. The running worker picks it up through a later
					// GetUnprocessedData call.
					if (ProcessingData)
					{
                        lock (DataListLock)
                        {
                            if (Switch == 0)
                            {
                                IncomingDataList1.Add(data);
                            }
                            else
                            {
                                IncomingDataList2.Add(data);
                            }
                        }
                        

                        return true;
					}
					
					// Set before the worker starts, so packets arriving meanwhile take the queue
					// path above.
					ProcessingData = true;

					// Exceptions from processing are caught, and the finally block clears
					// ProcessingData so the next data packet starts a new worker.
					try
					{
						// The worker processes this packet, then drains the lists in turn. Trace:
						// packets A and B arrive while this one is processed and go to list 1
						// (Switch 0). The first call flips Switch to 1 and returns A and B, while
						// newer arrivals go to list 2. The next call flips back to 0 and returns
						// those. The loop stops at the first call that returns an empty list.
						await Task.Run(() =>
						{
							try { ProcessData(data); }
							catch (Exception ex) { IoC.Get<ILogger>().Warn(ex.Message); }

							var iDataList = new List<byte[]>();

							// GetUnprocessedData returns its argument when the chosen list is
							// empty. That is why an empty list is passed in and cleared before
							// each later call.
							iDataList = GetUnprocessedData(iDataList);

							while (iDataList.Any())
							{
								foreach(var buffer in iDataList)
								{
                                    if (buffer != null) // recording may have been stopped
                                    {
                                        try { ProcessData(buffer); }
                                        catch (Exception ex) { IoC.Get<ILogger>().Warn(ex.Message); }
                                    }
								}

								iDataList.Clear();
								iDataList = GetUnprocessedData(iDataList);
                            }
                        });
					}
					catch (Exception ex) { IoC.Get<ILogger>().Warn(ex.Message); }
					finally { ProcessingData = false; }

					return true;

                default :
                    return false;
            }
        }

        /// <summary>
        /// Reads a registration frame: address from byte 4, firmware from bytes 7 and 8, serial
        /// from 16 to 19, and chip properties from 22 to 32. When Find locates a stored record,
        /// this unit takes its id, properties, name and defaults and the record is persisted.
        /// Otherwise the properties are written onto this unit, which is persisted instead. Returns
        /// true on success; an exception is rethrown after the acknowledgement is sent.
        /// </summary>
        protected internal override Boolean Register(byte[] data)
        {
            // Ends as 1 on success or 2 on failure; the finally block sends it.
            byte ack = 0;
            try
            {
                Address = data[4];

                // Unit-type defaults come first and are overridden by the stored record's defaults
                // when one is found.
                DefaultTransferRate = UnitType.DefaultTransferRate;
                DefaultRecording = UnitType.DefaultRecording;

                // A unit with address 0 is sent an address through SetAddress, which also takes it
                // as this unit's Address.
                if (Address == 0) SetAddress();

                var unit = Find(UnitType, data);

                if (IsWireless)
                {
                    // The host number is the high nibble of byte 2 plus 1, and channels above 5
                    // are counted again from 0. For example, byte 2 = 0x21 with Channel 7 gives
                    // host 3, chan 1, and the name "H3 - CH2".
                    var hostNumber = (data[2] >> 4) + 1;
                    var chan = Channel;
                    if (Channel > 5) chan -= 6;
                    Name = string.Format("H{0} - CH{1}", hostNumber, chan + 1);
                } 
                else
                {
                    if (this is Basic)
                    {
                        // Port 0 leaves out the number, so the name ends with a space after the
                        // type name.
                        Name = string.Format("{0} {1}", UnitType.Name, Port == 0 ? "" : Port.ToString());
                    }
                }

                if (unit != null)
                {
                    // The stored record takes the current channel and port before it is persisted.
                    unit.Channel = Channel;
                    unit.Port = Port;

                    UnitId = unit.UnitId;
                    Properties = unit.Properties;

                    SerialNumber = BitConverter.ToUInt32(data, 16);
                   
                    // Only wired non-Basic units adopt the stored name, and only when it is not a
                    // standard one. Wireless units keep their H/CH name, and Basic units keep the
                    // type-and-port name.
                    if (!IsWireless && this is not Basic && !IsStandardName(unit))
                        Name = unit.Name;

                    // An empty name becomes type and port. A name starting with "Unnamed" is
                    // rebuilt as "Unnamed" plus type and port.
                    if (string.IsNullOrEmpty(Name)) Name = $"{UnitType.Name} on port {Port}";
                    if (Name.StartsWith("Unnamed")) Name = $"Unnamed {UnitType.Name} on port {Port}";

                    // For MseId 9, channel 0 gets an "In: " prefix and channel 1 an "Out: "
                    // prefix, each added only once; other channels are left as they are.
                    if (UnitType.MseId == 9)    // RF
                    {
                        if (Channel == 0 && !Name.StartsWith("In:"))
                            Name = "In: " + Name;
                        else if (Channel == 1 && !Name.StartsWith("Out:"))
                            Name = "Out: " + Name;
                    }                
                    DefaultTransferRate = unit.DefaultTransferRate;
                    DefaultRecording = unit.DefaultRecording;

                    // The firmware version is stored on the persisted record, not on this
                    // instance.
                    FindOrAdd(unit, "FirmwareVersion", BitConverter.ToUInt16(data, 7), true);

                    IoC.Get<IAppDataManager>().Persist(unit);
                }
                else
                {				
                    // No stored record exists, so the same values Find searched with are stored on
                    // this unit, along with firmware and serial.
                    FindOrAdd(this, "LotNumber0", data[22], true);
                    FindOrAdd(this, "LotNumber1", data[23], true);
                    FindOrAdd(this, "LotNumber2", data[24], true);
                    FindOrAdd(this, "LotNumber3", data[25], true);
                    FindOrAdd(this, "LotNumber4", data[26], true);
                    FindOrAdd(this, "LotNumber5", data[27], true);
                    FindOrAdd(this, "WaferNumber", data[28], true);

                    FindOrAdd(this, "CoordinateX", BitConverter.ToUInt16(data, 29), true);
                    FindOrAdd(this, "CoordinateY", BitConverter.ToUInt16(data, 31), true);
                    FindOrAdd(this, "FirmwareVersion", BitConverter.ToUInt16(data, 7), true);
                    SerialNumber = BitConverter.ToUInt32(data, 16);

                    if (string.IsNullOrEmpty(Name))
                        Name = $"{UnitType.Name} on port {Port}";

                    if (UnitType.MseId == 9)
                    {
                        if (Channel == 0 && !Name.StartsWith("In:"))
                            Name = "In: " + Name;
                        else if (Channel == 1 && !Name.StartsWith("Out:"))
                            Name = "Out: " + Name;
                    }

                    IoC.Get<IAppDataManager>().Persist(this);
                }

                // Reached only when every step above succeeded.
                Status.SetFlag(UnitStatus.Online);

                LastSeen = DateTime.Now;

                ack = 1;

                Hold = 0;


                return true;
            }
            catch
            {
                ack = 2;
                throw;
            }
            finally
            {
                // Bit 0 of byte 2 asks for an acknowledgement. Because this is a finally block,
                // the device gets 1 after success or 2 before the exception is rethrown. Register
                // always answers on channel 0, while UpdateStatus answers on the unit's Channel.
                if ((data[2] & 1) == 1)
                {
                    var dataBlock = new DataBlock((int)Command.StatusRequest)
                    {
                        Channel = 0,
                        Data = new[] { ack, (byte)0 },
                        MseId = Constants.MSE_BASIC
                    };

                    // The jump level is offset by the port, as in every packet this class builds.
                    var packet = new DataPacket { Address = Address, JumpLevel = (byte)(JumpLevel + Port) };

                    packet.DataBlocks.Add(dataBlock);
                    MlSocket.Write(packet);
                }
            }
        }

        internal virtual bool ProcessUnitLevelData(byte[] data, int index) { return false; }

        #endregion Virtual methods

        #region Protected methods
        /// <summary>
        /// Flips Switch before copying, so new arrivals go to the other list, then takes a copy of
        /// the chosen list and clears it. Returns the argument unchanged when the chosen list is
        /// empty. A Switch of 2 follows the second branch, like 1.
        /// </summary>
        protected List<byte[]> GetUnprocessedData(List<byte[]> dataList)
        {
            lock (DataListLock)
            {
                if (Switch == 0)
                {
                    Switch = 1;
                    if (IncomingDataList1.Any())
                    {
                        dataList = IncomingDataList1.ToList();
                        IncomingDataList1.Clear();
                    }
                }
                else
                {
                    Switch = 0;
                    if (IncomingDataList2.Any())
                    {
                        dataList = IncomingDataList2.ToList();
                        IncomingDataList2.Clear();
                    }
                }
            }
            return dataList;
        }


        /// <summary>
        /// Handles a wireless-mode acknowledgement at data[index]. index+1 is the acknowledgement
        /// type; where used, index+2 to index+5 hold a uint and index+6 to index+9 an int. Wired
        /// units ignore it. Every acknowledgement, known or not, clears Busy and Delayed, sets
        /// Online, closes the oldest pending command-7 follower and resets Hold.
        /// </summary>
        protected void SetWirelessMode(byte[] data, int index)
        {
            if (!IsWireless) return;

            Status.ClearFlag(UnitStatus.Busy);
            Status.ClearFlag(UnitStatus.Delayed);
            Status.SetFlag(UnitStatus.Online);

            // Takes the lowest Number, so acknowledgements close followers in the order they were
            // created. Only this unit's own collection is searched.
            var follower = CommandFollowers.OrderBy(a => a.Number).FirstOrDefault(a => a.Command == (int)Command.SetRecording);

            if (follower != null)
            {
                follower.Dispose();
                CommandFollowers.Remove(follower);
            }

            var commandType = data[index + 1];

            switch (commandType)
            {
                case 0x01:
                    WirelessMode = WirelessMode.Stop;
                    IoC.Get<ILogger>().Info($"----------> Can update buffer size for {UnitType.Name}/{Name} is {CanUpdateBufferSize}");
                    // The stop acknowledgement carries the buffer size, which is stored whatever
                    // CanUpdateBufferSize says; that flag is only logged here.
                    BufferSize = BitConverter.ToUInt32(data, index + 2);
                    IoC.Get<ILogger>().Info($"----------> Buffer size for {UnitType.Name}/{Name} is {BufferSize}");

                    if (Status.HasFlag(UnitStatus.Recording))
                    {
                        var blockCount = BitConverter.ToUInt32(data, index + 2);

                        IoC.Get<ILogger>().Info($"----------> Number of blocks recorded for {UnitType.Name}/{Name} is {blockCount}");
                    }

                    var timestamp = BitConverter.ToInt32(data, index + 6);

                    // Mainboard 41 keeps the timestamp from its start acknowledgement; its stop
                    // value is only logged.
                    if (UnitType.MainboardId != Constants.MB_LDU02_24)
                    {
                        FirstBlockTimestamp = timestamp;
                        IoC.Get<ILogger>().Info($"----------> FirstBlockTimestamp on STOP for {UnitType.Name}/{Name} is {timestamp}");
                    }
                    else
                        IoC.Get<ILogger>().Info($"----------> FirstBlockTimestamp on STOP for {UnitType.Name}/{Name} skipped >> {timestamp}");
                    // The Recording flag is cleared on stop only when recording was requested off;
                    // otherwise it stays set.
                    if (Recording == Recording.Off) Status.ClearFlag(UnitStatus.Recording);
                    

                    var msg = new MessageForTestDebugger(MessageActions.TestDebug, new object[]{$"{DateTime.Now.ToLongTimeString()}: {Name} Stopped"});
                    
                    EventAggregator.PublishOnUIThreadAsync(msg);
                    break;

                case 0x02:

                    WirelessMode = WirelessMode.Start;
                    // A negative first-block timestamp keeps the Recording flag clear even when
                    // recording was requested.
                    FirstBlockTimestamp = BitConverter.ToInt32(data, index + 6);
                    IoC.Get<ILogger>().Info($"----------> Recording started for {UnitType.Name}/{Name}");
                    IoC.Get<ILogger>().Info($"----------> FirstBlockTimestamp on Start for {UnitType.Name}/{Name} is {FirstBlockTimestamp}");
                    IoC.Get<ILogger>().Info($"----------> Recording on Start for {UnitType.Name}/{Name} is {Recording}");

                    if (Recording == Recording.On || Recording == Recording.OnWithAppend)
                    {
                        if (FirstBlockTimestamp >= 0)
                            Status.SetFlag(UnitStatus.Recording);
                        else
                            Status.ClearFlag(UnitStatus.Recording);
                    }
                    else
                        Status.ClearFlag(UnitStatus.Recording);
                    IoC.Get<ILogger>().Info($"----------> FirstBlockTimestamp on START for {UnitType.Name}/{Name} is {FirstBlockTimestamp}");
                    break;

                case 0x03:

                    WirelessMode = WirelessMode.Send;
                    break;

                case 0x04:

                    WirelessMode = WirelessMode.BufferSize;
                    BufferSize = BitConverter.ToUInt32(data, index + 2);
                    break;

                case 0x05 :

                    // The acknowledgement advances calibration: awaiting-on becomes On,
                    // awaiting-off becomes Off, and awaiting calibration data sets Calibrated and
                    // then Off. Any other state ignores it.
                    if (Calibrating == Calibrating.AwaitingAckForOn) StartStopCalibration(Calibrating.On);
                    else if (Calibrating == Calibrating.AwaitingAckForOff) StartStopCalibration(Calibrating.Off);
                    else if (Calibrating == Calibrating.AwaitingAckForSentCalData)
                    {
                        Calibrated = true;
                        StartStopCalibration(Calibrating.Off);
                    }

                    break;

                case 0x0A:
                    //Only for wifi units like the R+
                    if (Calibrating == Calibrating.AwaitingAckForSentCalData)
                    {
                        Calibrated = true;
                        StartStopCalibration(Calibrating.Off);
                    }

                    break;

                // The unit has gone away. A collision reported earlier is removed from the main
                // view by serial number, all status flags and device statuses are cleared,
                // recording is switched off, and UpdateCounter becomes -1.
                case 0x10:
                    WirelessMode = WirelessMode.Stop;
				
                    if (Status.HasFlag(UnitStatus.Collision))
                    {
                        var message = new MessageForMainView(MessageActions.UnitCollision, new object[] { null, SerialNumber, "Remove" });
                        EventAggregator.PublishOnUIThreadAsync(message);
                    }

                    WasOffline = true;
                    Status.ClearFlags();
                    DevStat1 = 0;
                    DevStat2 = 0;
                    DevStatus = 0;
                    Connected = false;
                    Recording = Recording.Off;
                    IsSynced = false;

                    UpdateCounter = -1;

                    if (!IsWireless)
                    {
                        var message = new MessageForNetProxy(MessageActions.UnsubscribeUnit, new object[] { this });
                        EventAggregator.PublishOnUIThreadAsync(message);
                    }

                    break;

                // Types 6 to 9 need nothing beyond the common steps done before and after the
                // switch.
                case 0x06:
                    break;

                case 0x07:
                    break;

                case 0x08:
                    break;

                case 0x09:
                    break;
            }

            Hold = 0;
        }

        protected virtual bool ProcessData(byte[] data) { return false; }
        
        /// <summary>
        /// Walks 10-byte records: 0 MSE id, 1 flags (bit 7 wireless, bits 0 to 6 used in the key),
        /// 2 and 3 battery in hundredths, 4 temperature, 5 device status, 6 and 7 signed stats, 8
        /// update counter, 9 RF status. The data is taken to be whole records. Records with id 0
        /// are skipped, and the matched unit may be this one.
        /// </summary>
        protected virtual bool UpdateStatuses(byte[] data)
        {
            for (var i = 0; i < data.Length; i += 10)
            {
                if (data[i] == 0) continue;

                var unitId = data[i + 0]; // MSE ID
                var unitFlags = data[i + 1];
                // On a little-endian machine, bytes 0x72 0x01 give 370, which is 3.7 and above the
                // 3.5 threshold; 340 gives 3.4, which sets LowBattery.
                var battery = (float)BitConverter.ToUInt16(data, i + 2) / 100;
                var temperature = data[i + 4];
                var devStatus = data[i + 5];
                var devStat1 = (sbyte)data[i + 6];
                var devStat2 = (sbyte)data[i + 7];
                var updateCounter = data[i + 8];
                var rfStatus = data[i + 9];

                var jumpLevel = JumpLevel | 0x80;
                if (unitId == 0) continue;

                // Check for wireless transmission
                bool wireless = Convert.ToBoolean(unitFlags & 0x80);

                // The key packs, from lowest byte to highest: jump level with bit 7 set plus port,
                // then address, MSE id, and flag bits 0 to 6. For example, JumpLevel 1, Port 2,
                // Address 5, id 9 and flags 0x81 give bytes 0x83, 0x05, 0x09, 0x01, so the key is
                // 0x01090583.
                var myKey = (uint)((byte)(jumpLevel + Port) + (Address << 8) + (unitId << 16) + ((unitFlags & 0x7f) << 24));

                Interfaces.Units.IUnit targetUnit;

                if (myKey == Key)
                    targetUnit = this;
                else if (!MlSocket.Units.TryGetValue(myKey, out targetUnit))
                {
                    // For an unknown key, a fixed command-7 block is written back and the record
                    // is skipped without updating any unit.
                    var response = new byte[] { 1, 0, 0, 5, 0, 0, 0, 0, 0, 0, 0 };

                    var req = new DataPacket
                    {
                        Address = Address,
                        JumpLevel = (byte)(JumpLevel + Port)
                    };

                    var dataBlock = new DataBlock((int)Command.SetRecording)
                    {
                        Data = response,
                        MseId = Constants.MSE_BASIC
                    };
                    req.DataBlocks.Add(dataBlock);

                    MlSocket.Write(req);
                    continue;
                }

                // An RfHost makes every unit it reports carry the host's own serial number as its
                // pairing address.
                if (this is RfHost && targetUnit.DevicePairingAddress != SerialNumber)
                    targetUnit.DevicePairingAddress = SerialNumber;

                targetUnit.DevStatus = devStatus;
                targetUnit.DevStat1 = devStat1;
                targetUnit.DevStat2 = devStat2;
                targetUnit.LastSeen = DateTime.Now;

                if (ConfirmationRequested)
                {
                    ConfirmationRequested = false;
                    IoC.Get<ILogger>().Info($"[ ML6 ] > {targetUnit.Name}: Confirmation received");
                }

                // Both update counters are copied only in Quick running mode.
                if (IoC.Get<INetProxy>().RunningMode == NetProxyMode.Quick)
                    targetUnit.IncomingUpdateCounter = updateCounter; 

                // The wireless bit turns a non-DynaSpeed unit wireless and is never cleared here.
                // For a wired DynaSpeedUnit, the reporting unit (this one) is marked WifiPresent
                // instead.
                if (wireless && !targetUnit.IsWireless && targetUnit is not DynaSpeedUnit)
                {
                    targetUnit.IsWireless = true;
                }
                else if (!targetUnit.IsWireless && wireless && targetUnit is DynaSpeedUnit)
                {
                    WifiPresent = true;
                }

                // Wired Basic units go Online directly. Other wired units go through
                // UpdateOnlineStatus, which may ask to subscribe them.
                if (!targetUnit.IsWireless)
                {
                    if (targetUnit is Basic) targetUnit.Status.SetFlag(UnitStatus.Online);
                    if (targetUnit is not Basic) (targetUnit as Ml6)?.UpdateOnlineStatus();
                }


                // In case of Dsu when using timing option (0xB2 data), we need UDC to be updated timely (each time a value is read),
                // without this we risk timing collapsing of sorts, for hence UDC will always lag behind.
                if (IoC.Get<INetProxy>().RunningMode == NetProxyMode.Quick)
                    targetUnit.UpdateCounter = updateCounter;
                
                targetUnit.RfStatus = rfStatus;

                if (targetUnit.UnitType.MainboardId == Constants.MB_LDU02_89 && targetUnit is not Basic) // M75-1540-000E may not report over/under battery
                {
                    targetUnit.Battery = battery;     // battery warning
                    if (targetUnit.Battery < (float) 3.5)
                        targetUnit.Status.SetFlag(UnitStatus.LowBattery);
                    else
                        targetUnit.Status.ClearFlag(UnitStatus.LowBattery);
                }

                if (targetUnit.IsWireless)
                {
                    // RF status 0 means out of range. Status 1 means in range, and only then are
                    // battery, temperature and Connected taken from the record, apart from the
                    // board 40 case above. Status 3 means a collision: Online is cleared and the
                    // main view is told the serial number. Any other value sets Online.
                    switch (rfStatus)
                    {
                        case 0:
                            {
                                targetUnit.Status.SetFlag(UnitStatus.OutOfRange);
                                targetUnit.Status.ClearFlag(UnitStatus.Collision);
                            }
                            break;

                        case 1:
                            {
                                targetUnit.Status.ClearFlag(UnitStatus.OutOfRange);
                                targetUnit.Status.ClearFlag(UnitStatus.Collision); // This one should not be necessary
                                targetUnit.Status.SetFlag(UnitStatus.Online);

                                targetUnit.Battery = battery;
                                targetUnit.Temperature = temperature;
                                targetUnit.Connected = true;
                            }
                            break;

                        case 3:
                            {
                                targetUnit.Status.SetFlag(UnitStatus.Collision);
                                targetUnit.Status.ClearFlag(UnitStatus.Online);  // This one is necessary so that status doesn't remain "Online"" for a unit with a collision
                                var message = new MessageForMainView(MessageActions.UnitCollision, 
                                    new object[] { $"{targetUnit.UnitType.Name} unit serial no.: {targetUnit.SerialNumber} sharing the same channel with another unit. These two units can't be used until they paired on different channels.", targetUnit.SerialNumber, "Add" });
                                EventAggregator.PublishOnUIThreadAsync(message);
                            }
                            break;

                        default:
                            {
                                targetUnit.Status.SetFlag(UnitStatus.Online);
                            }
                            break;
                    }

                    // A battery of 0 or below is treated as no reading and leaves LowBattery
                    // unchanged. Otherwise values below 3.5 set LowBattery and others clear it.
                    if (!(targetUnit.Battery <= 0))
                    {
                        if (targetUnit.Battery < (float) 3.5)
                            targetUnit.Status.SetFlag(UnitStatus.LowBattery);
                        else
                            targetUnit.Status.ClearFlag(UnitStatus.LowBattery);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Returns true only for a subscribed unit not yet flagged Online; it then sets Connected
        /// and, for a wireless unit, raises a Status change, but does not set Online itself. An
        /// unsubscribed unit asks to be subscribed and is flagged Online at once, so the second
        /// test fails and it returns false.
        /// </summary>
        protected virtual bool UpdateOnlineStatus()
        {
            var isChanged = false;

            if (!IsSubscribed)
            {
                IoC.Get<IEventAggregator>()
                    .PublishOnUIThreadAsync(new MessageForNetProxy(MessageActions.SubscribeUnit, new object[] { this }));

                Status.SetFlag(UnitStatus.Online);
            }

            if (!Status.HasFlag(UnitStatus.Online))
            {
                Connected = true;
                isChanged = true;
                if (IsWireless) NotifyOnPropertyChanged(nameof(Status));
            }

            return isChanged;
        }

        protected virtual void UpdateProperties(byte[] data)
        {
            // Uses the same offsets as Register. Frames shorter than 32 bytes leave the properties
            // untouched.
            if (data.Length < 32) return;
            
            FindOrAdd(this, "LotNumber0", data[22], false);
            FindOrAdd(this, "LotNumber1", data[23], false);
            FindOrAdd(this, "LotNumber2", data[24], false);
            FindOrAdd(this, "LotNumber3", data[25], false);
            FindOrAdd(this, "LotNumber4", data[26], false);
            FindOrAdd(this, "LotNumber5", data[27], false);
            FindOrAdd(this, "WaferNumber", data[28], false);

            FindOrAdd(this, "CoordinateX", BitConverter.ToUInt16(data, 29), false);
            FindOrAdd(this, "CoordinateY", BitConverter.ToUInt16(data, 31), false);
            FindOrAdd(this, "FirmwareVersion", BitConverter.ToUInt16(data, 7), false);
        }

        /// <summary>
        /// Clears all three lists of the given unit. Meanwhile this instance's Switch is 2, which
        /// Interpret and GetUnprocessedData treat like 1. Switch is reset to 0 afterwards, so the
        /// next queued packets go to list 1. Exceptions are logged as warnings.
        /// </summary>
        protected virtual void ClearIncomingDataBuffers(Interfaces.Units.IUnit unit)
        {
            if (unit is Ml6 device)
            {
                IoC.Get<ILogger>().Info($"Clearing incoming data buffers for {device.Name}");
                try
                {
                    Switch = 2;
                    device.IncomingDataList.Clear();
                    device.IncomingDataList1.Clear();
                    device.IncomingDataList2.Clear();
                }
                catch (Exception ex)
                {
                    IoC.Get<ILogger>().Warn(ex.Message);
                }
                finally { Switch = 0; }
            }
        }
        #endregion Protected methods

        #region Private methods

        private int CompareByteArrays(byte[] a, byte[] b)
        {
            var iResult = 0;
            var lowerBound = Math.Min(a.Length, b.Length);

            for (var i = 0; i < lowerBound; i++)
            {
                iResult = a[i].CompareTo(b[i]);

                if (iResult != 0) return iResult;
            }
            return a.Length.CompareTo(b.Length);
        }

        /// <summary>
        /// Sends command 6 with 0 and one above the highest address among units sharing this MseId
        /// and port, or 1 when there are none. For example, addresses 2 and 4 give the payload 0, 5.
        /// </summary>
        private void SetAddress()
        {
            var units = MlSocket.Units.Values.Where(t => t.UnitType.MseId == UnitType.MseId && t.Port == Port).ToList();

            var data = new byte[2];

            var highestAddress = units.Any() ? (byte) (units.Max(t => t.Address) + 1) : (byte) 1;

            data[0] = 0;
            data[1] = highestAddress;

            Send((int)Command.Address, data);
            Address = highestAddress;
        }

        #endregion Private methods

        /// <summary>
        /// Reads a status frame: byte 3 mainboard id, byte 4 address, bytes 7 and 8 firmware, byte
        /// 14 programming, bytes 16 to 19 serial. Programming 0 sets the Bootloader flag and any
        /// other value clears it. Chip properties are read again only when UpdateOnlineStatus
        /// reports a change.
        /// </summary>
        private bool UpdateStatus(byte[] data)
        {
            var mseId = data[3];

            Address = data[4];
            LastSeen = DateTime.Now;
            Programming = data[14];

            SerialNumber = BitConverter.ToUInt32(data, 16);

            if (ConfirmationRequested)
                ConfirmationRequested = false;

            if (Programming == 0)
                Status.SetFlag(UnitStatus.Bootloader);
            else if (Status.HasFlag(UnitStatus.Bootloader))
                Status.ClearFlag(UnitStatus.Bootloader);

            if (this is Bootloader bootloader)
                bootloader.MainBoardId = mseId;
            // Recomputed on every status from whether mseId is in
            // Constants.MbIdsComChangeRequired.
            ShouldChangeCom = Constants.MbIdsComChangeRequired.Contains(mseId);
            FindOrAdd(this, "FirmwareVersion", BitConverter.ToUInt16(data, 7), false);

            // Update online status
            if (UpdateOnlineStatus())
                UpdateProperties(data);

            IoC.Get<ILogger>().Info($"------------ UPDATING STATUS FOR {Name}");

            // Bit 0 of byte 2 asks for an acknowledgement. The reply is sent on this unit's
            // Channel with data 1, 0, and the method still returns true.
            if ((data[2] & 1) != 1) return true;

            var dataBlock = new DataBlock((int)Command.StatusRequest)
            {
                Channel = Channel,
                Data = new byte[] { 1, 0 },
                MseId = Constants.MSE_BASIC
            };

            var packet = new DataPacket { Address = Address, JumpLevel = (byte)(JumpLevel + Port) };

            packet.DataBlocks.Add(dataBlock);
            MlSocket.Write(packet);

            IoC.Get<ILogger>().Info($"------------ UPDATING SINGLE STATUS, KEY {Key}");
            return true;
        }
    }
}
