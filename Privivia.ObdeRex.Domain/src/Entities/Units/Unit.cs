/*
 * Models one measurement unit: it keeps observable state that raises PropertyChanged, a string of
 * setup properties, and a socket through which it sends commands. Outgoing commands are wrapped in
 * a DataBlock inside a DataPacket and written to the MlSocket. Incoming payloads go into
 * DataBuffer through AddNewData, which raises a private event; the handler dequeues each item on a
 * task and passes it to Interpret. Interpret sends acknowledgements, production data and WINC
 * version replies to their handlers. The static Register, Find and CompareUnits members match a
 * unit against stored units and persist it. GetBlocksFromData splits a data payload into
 * per-channel blocks whose layout depends on the unit's mainboard type.
 */
#region

using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Common.Extensions;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Messages;
using Privivia.ObdeRex.Domain.Entities.Net.MlNet;
using Privivia.ObdeRex.Domain.Entities.Shared;
using Privivia.ObdeRex.Domain.Interfaces.Net.MlNet;
using Privivia.ObdeRex.Domain.Interfaces.Person;
using Privivia.ObdeRex.Domain.Interfaces.Repository;
using Privivia.ObdeRex.Domain.Interfaces.Sensors;
using Privivia.ObdeRex.Domain.Interfaces.Shared;
using Privivia.ObdeRex.Domain.Interfaces.Template;
using Privivia.ObdeRex.Domain.Interfaces.Units;
using Privivia.ObdeRex.Domain.Properties;
using Castle.Core.Logging;
using Dew;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Caliburn.Micro;

#endregion

namespace Privivia.ObdeRex.Domain.Entities.Units
{
    /// <summary>
    /// Members marked NonSerialized (socket, logger, event aggregator, timers, DataBuffer,
    /// LastCommands) are not restored by serialization; InitializeUnit re-resolves only the logger
    /// and event aggregator.
    /// </summary>
    [Serializable]
    public class Unit : IUnit, INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Separators of the SetupProperties string, whose form is "key=value|key=value";
        /// GetProperty and SetProperty both parse that form.
        /// </summary>
        private const char KeySeparator = '|';
        private const char ValueSeparator = '=';
        /// <summary>
        /// Takes no arguments because the handler reads the next item from DataBuffer rather than
        /// from the event.
        /// </summary>
        private delegate void NewDataEventHandler();

        private float? _battery;
        private byte? _temperature;
        protected int _timestamp;
        protected byte _status;
        private WirelessMode _wirelessMode;
        [NonSerialized] protected IEventAggregator EventAggregator;
        [NonSerialized] protected ILogger Logger;
        protected TransmitMode _transmitMode;
        private int? _devStat1;
        private int? _devStat2;

        /// <summary>
        /// Backing field of DevStatus.
        /// </summary>
        protected byte? adc;
        private byte _mode1;
        private UnitStatus _unitStatus;
        private string _name;
        private bool _synced;
        private bool _connected;
        private bool _magnetometerIsOn;
        private int _sampleRate;
        private DateTime _lastSeen;
        private bool _isWireless;
        protected bool _disableLastCommandResend;
        protected int _recordingSampleRate;
        protected int _testEndTimestamp;
        private uint? _bufferSize;
        private int _sensorsUsedInTest;

        private Recording _recording;
        private IPerson _person;
        private ITemplateUnit _linkedTemplateUnit;
        private int _linkedChannel;

        /// <summary>
        /// One-shot 2000 ms timer; AutoReset false means it fires once per Start.
        /// </summary>
        [NonSerialized] protected global::System.Timers.Timer WirelessCommandTimeOutTimer;
        protected bool _hasSdCard;
        protected bool _sdCardMounted;
        protected bool _sdCardReady;
        protected bool _gpsReady;
        private bool _wifiPresent;
        private bool _mayForceWincUpdate;
        protected bool _awaitingStatusUpdate;
        private bool _canSync;
        private string _setupProperties;
        private IUnitType _unitType;
        private bool _skipRecording;
        /// <summary>
        /// Incremented before each CommandFollower is created in RequestData, so follower numbers
        /// grow from 1; Acknowledge removes the lowest-numbered follower that matches an
        /// acknowledged command.
        /// </summary>
        protected int FollowerNumber = 0;
        private bool _gpsStatus;
        private int _satellitesNumber;
        private bool _isSynced;
        private bool _isAutoNamed;

        /// <summary>
        /// Field initializers (EnrollTimer, LastCommands, CommandFollowers, _sensors) run before
        /// this body, so the EnrollTimer subscription below always has a timer. Setting
        /// _updateCounter to -1 marks "no counter received yet", which the wireless branch of
        /// UpdateCounter treats specially.
        /// </summary>
        protected Unit()
        {
            DataBuffer = new Queue<Tuple<byte, byte[], bool>>();
            WirelessCommandTimeOutTimer = new global::System.Timers.Timer(2000) { AutoReset = false, };
            NewDataReceived += OnNewDataReceived;
            BufferSize = 0;
            _updateCounter = -1;
            Status = new UnitStatus();
            Properties = new List<IUnitProperty>();
            OnlineProperties = new List<IUnitProperty>();
            Sensors = new List<ISensor>();
            InUse = false;
            SensorsUsedInTest = 2;
            // Flags are cleared before the handler below is attached, so this first clear does not
            // remove the unit from the socket or publish anything.
            Status.ClearFlags();
            // Reacts only to the FlagsCleared notification. A Basic unit or a wired unit is then
            // taken out of MlSocket.Units, and a RemoveUnit message is published to the UI thread
            // only if the removal succeeded. Every Status notification is forwarded as a change of
            // Status.
            Status.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "FlagsCleared")
                {
                    if ((this is Basic || !IsWireless) && MlSocket.Units.TryRemove(Key, out IUnit unit))
                    {
                        IoC.Get<IEventAggregator>().PublishOnUIThreadAsync(new MessageForNetProxy(MessageActions.RemoveUnit, unit));
                    }
                }

                NotifyOnPropertyChanged("Status");
            };
            WirelessCommandTimeOutTimer.Elapsed += (sender, args) => { };

            // When the 2 s enroll timer runs out without being stopped, the socket terminates this
            // unit's registration; ChangeEnrollTimerAction starts, stops or resets it.
            EnrollTimer.Elapsed += (sender, args) => { MlSocket.TerminateRegistration(this); };
        }

        /// <summary>
        /// Runs the parameterless constructor first, so buffers and timers exist before the
        /// services and socket are assigned. In single-sensor mode the unit starts as synced.
        /// </summary>
        protected Unit(IMlSocket mlSocket) : this()
        {
            if (IoC.Get<INetProxy>().RunningMode == ApplicationRunningMode.SingleSensorMode)
            {
                IsSynced = true;
            }
            EventAggregator = IoC.Get<IEventAggregator>();
            Logger = IoC.Get<ILogger>();
            MlSocket = mlSocket;
            CableType = CableType.Double;
        }

        [field: NonSerialized] public virtual event PropertyChangedEventHandler PropertyChanged;

        [field: NonSerialized] private event NewDataEventHandler NewDataReceived;

        public virtual bool EnrollAccepted { get; set; }

        /// <summary>
        /// Read only in the default branch of Interpret, where a positive Hold makes every command
        /// other than Hold itself and Ack count as handled.
        /// </summary>
        protected int? Hold { get; set; }
        [Obfuscation] public virtual int UnitId { get; set; }

        public virtual IUnitType UnitType
        {
            get { return _unitType; }
            set { _unitType = value; }
        }

        public virtual byte JumpLevel { get; set; }
        public virtual byte Channel { get; set; }

        /// <summary>
        /// The setters of this and most of the following properties raise PropertyChanged only when
        /// the value actually changes; DevStat1, DevStat2, Mode1 and the other setters without a
        /// comparison notify on every assignment.
        /// </summary>
        public virtual byte? Temperature
        {
            get => _temperature;
            set
            {
                if (_temperature != value)
                {
                    _temperature = value;
                    NotifyOnPropertyChanged("Temperature");
                }
            }
        }

        public virtual float? Battery
        {
            get => _battery;
            set
            {
                if (_battery != value)
                {
                    _battery = value;
                    NotifyOnPropertyChanged("Battery");
                }
            }
        }

        public virtual byte? DevStatus
        {
            get => adc;
            set
            {
                if (adc != value)
                {
                    adc = value;
                    NotifyOnPropertyChanged("DevStatus");
                }
            }
        }

        public virtual int? DevStat1
        {
            get => _devStat1;
            set
            {
                _devStat1 = value;
                NotifyOnPropertyChanged("DevStat1");
            }
        }

        public virtual int? DevStat2
        {
            get => _devStat2;
            set
            {
                _devStat2 = value;
                NotifyOnPropertyChanged("DevStat2");
            }
        }

        public virtual byte Mode1
        {
            get { return _mode1; }
            set
            {
                _mode1 = value;
                NotifyOnPropertyChanged("Mode1");
            }
        }

        public virtual bool IsWireless
        {
            get { return _isWireless; }
            set
            {
                if (_isWireless != value)
                {
                    _isWireless = value;
                    NotifyOnPropertyChanged("IsWireless");
                }
            }
        }

        public virtual PacketFailMode PacketFailMode { get; set; }

        public virtual byte MseId => UnitType.MseId;

        public virtual SensorFunction Function => SensorFunction.None;

        /// <summary>
        /// True only for a wired unit on port 0 whose type is not the Dummy mainboard, and only
        /// outside single-sensor mode; UnitType must be set.
        /// </summary>
        public virtual bool IsWirelessUsbConnected =>
            Port == 0 && UnitType.MseId != (int)MainboardId.Dummy && !IsWireless &&
            IoC.Get<INetProxy>().RunningMode != ApplicationRunningMode.SingleSensorMode;

        public virtual uint Key { get; set; }
        public virtual byte Address { get; set; }
        protected int _serialNumber { get; set; }

        /// <summary>
        /// Stored as int; the casts reinterpret the bits in the default unchecked context, so
        /// 4294967295 is held as -1 and read back unchanged.
        /// </summary>
        public virtual uint SerialNumber
        {
            get => (uint)_serialNumber;
            set => _serialNumber = (int)value;
        }

        public virtual byte Port { get; set; }

        /// <summary>
        /// A real change also tells every sensor about it. AutoNameUnit writes _name directly, so
        /// automatic names raise no notification and reach no sensor.
        /// </summary>
        public virtual string Name
        {
            get { return _name; }
            set
            {
                if (_name == value) return;
                _name = value;
                NotifyOnPropertyChanged("Name");
                SensorsNotifyNameChange();
            }
        }

        private void SensorsNotifyNameChange()
        {
            foreach (ISensor sensor in _sensors)
            {
                sensor.NotifyNameChange();
            }
        }

        public virtual BodySide LinkedToSide { get; set; }

        /// <summary>
        /// Compares references, and also notifies LinkedToPerson because that property is derived
        /// from Person.
        /// </summary>
        public virtual IPerson Person
        {
            get { return _person; }
            set
            {
                if (!ReferenceEquals(_person, value))
                {
                    _person = value;
                    NotifyOnPropertyChanged("Person");
                    NotifyOnPropertyChanged(nameof(LinkedToPerson));
                }
            }
        }


        public virtual uint? BufferSize
        {
            get { return _bufferSize; }
            set { _bufferSize = value; }
        }

        public virtual IList<IUnitProperty> OnlineProperties { get; set; }
        public virtual IList<IUnitProperty> Properties { get; protected set; }

        public virtual IList<ISensor> Sensors
        {
            get => _sensors;
            protected set
            {
                _sensors = value;
                NotifyOnPropertyChanged("Sensors");
            }
        }

        public virtual bool Connected
        {
            get { return _connected; }
            set
            {
                if (_connected != value)
                {
                    _connected = value;
                    IoC.Get<ILogger>().InfoFormat("{0} connected {1}", Name, value);
                    NotifyOnPropertyChanged("Connected");
                }
            }
        }

        public virtual bool Calibrated { get; set; }

        public virtual int Timestamp
        {
            get { return _timestamp; }
            set { _timestamp = value; }
        }

        public virtual int TestEndTimestamp
        {
            get => _testEndTimestamp;
            set
            {
                _testEndTimestamp = value;
                NotifyOnPropertyChanged("TestEndTimestamp");
            }
        }

        /// <summary>
        /// The FlagsCleared handler attached in the constructor belongs to the UnitStatus created
        /// there; an instance assigned here does not carry that handler.
        /// </summary>
        public virtual UnitStatus Status
        {
            get { return _unitStatus; }
            set
            {
                _unitStatus = value;
                NotifyOnPropertyChanged("Status");
            }
        }

        public virtual int SampleRate
        {
            get { return _sampleRate; }
            set
            {
                if (_sampleRate == value) return;
                _sampleRate = value;
                NotifyOnPropertyChanged("SampleRate");
            }
        }

        public virtual int RecordingSampleRate { get; set; }
        public virtual int PlotRate { get; set; }
        public virtual int Sequence { get; set; }

        public virtual DateTime LastSeen
        {
            get { return _lastSeen; }
            set
            {
                _lastSeen = value;
                NotifyOnPropertyChanged("LastSeen");
            }
        }

        public virtual TransmitMode TransmitMode
        {
            get => _transmitMode;
            protected set
            {
                _transmitMode = value;
                NotifyOnPropertyChanged("TransmitMode");
            }
        }

        public virtual WirelessMode WirelessMode
        {
            get => _wirelessMode;
            protected set
            {
                _wirelessMode = value;
                NotifyOnPropertyChanged("WirelessMode");
            }
        }

        public virtual TransferRate TransferRate { get; protected set; }

        public virtual Recording Recording
        {
            get { return _recording; }
            protected set
            {
                if (_recording != value)
                {
                    _recording = value;
                    NotifyOnPropertyChanged("Recording");
                }
            }
        }

        public virtual Calibrating Calibrating { get; protected set; }
        private TransferRate _defaultTransferRate { get; set; }

        public virtual TransferRate DefaultTransferRate
        {
            get => _defaultTransferRate;
            set
            {
                _defaultTransferRate = value;
                NotifyOnPropertyChanged("DefaultTransferRate");
            }
        }

        protected Recording _defaultRecording { get; set; }

        public virtual Recording DefaultRecording
        {
            get { return _defaultRecording; }
            set
            {
                if (_defaultRecording != value)
                {
                    _defaultRecording = value;
                    NotifyOnPropertyChanged("DefaultRecording");
                }
            }
        }

        /// <summary>
        /// ParseProperties runs only on the first non-empty assignment, when the previous value was
        /// null. Assigning "a=1" after null parses; assigning "a=2" later does not. SetProperty
        /// writes the backing field and never triggers parsing.
        /// </summary>
        public virtual string SetupProperties
        {
            get { return _setupProperties; }
            protected set
            {
                bool parseProp = _setupProperties == null && !value.IsNullOrEmpty();

                _setupProperties = value;

                if (parseProp)
                    ParseProperties();
            }
        }

        [field: NonSerialized] public virtual IMlSocket MlSocket { get; protected set; }
        public virtual TransmitMode RequestedTransmitMode { get; set; }
        public virtual int Programming { get; set; }
        public virtual bool StatusReceived { get; set; }
        public virtual bool SerialNumberReceived { get; set; }
        public virtual bool CableConnected { get; set; }
        public virtual bool CableLegal { get; set; }
        public virtual CableType CableType { get; set; }

        /// <summary>
        /// In single-sensor mode this always reports true, whatever was stored.
        /// </summary>
        public virtual bool IsSynced
        {
            get
            {
                if (IoC.Get<INetProxy>().RunningMode == ApplicationRunningMode.SingleSensorMode)
                {
                    return true;
                }

                return _isSynced;
            }
            set
            {
                _isSynced = value;
            }
        }

        public virtual int IncomingUpdateCounter { get; set; }

        /// <summary>
        /// Changes the sync state only when the value actually changes. Wireless: the first value
        /// received while the counter is still -1 is just stored, so -1 to 5 does not sync and 5 to
        /// 6 sets IsSynced. Wired: a nonzero value syncs only while CanSync is armed (see
        /// NetProxyOnTimestampReset), and it disarms CanSync, so 0 to 3 syncs and 3 to 4 then
        /// changes nothing. A zero value never syncs.
        /// </summary>
        public virtual int UpdateCounter
        {
            get => _updateCounter;
            set
            {
                if (_updateCounter == value) return;

                IoC.Get<ILogger>().Info($"Update counter for {Name} changed from: {_updateCounter} to: {value}");

                if (IsWireless)
                {
                    if (_updateCounter < 0)
                    {
                        _updateCounter = value;
                        return;
                    }

                    _updateCounter = value;
                    if (value == 0) return;
                    IsSynced = true;
                }
                else
                {
                    _updateCounter = value;
                    if (value == 0) return;
                    if (CanSync)
                    {
                        CanSync = false;
                        IsSynced = true;
                    }
                }
            }
        }

        public virtual bool InUse { get; set; }
        public virtual bool DoubleRfHost { get; set; }
        public virtual bool ShouldChangeCom { get; set; }
        /// <summary>
        /// Items are (command, payload, raw flag); AddNewData enqueues them and OnNewDataReceived
        /// dequeues them.
        /// </summary>
        [field: NonSerialized] public virtual Queue<Tuple<byte, byte[], bool>> DataBuffer { get; set; }
        public virtual uint DevicePairingAddress { get; set; }

        public virtual bool CanSync
        {
            get => _canSync;
            set
            {
                IoC.Get<ILogger>().Info($"CanSync for {Name} is: {value}");
                _canSync = value;
            }
        }

        public virtual int SensorsUsedInTest
        {
            get => _sensorsUsedInTest;
            set => _sensorsUsedInTest = value;
        }

        public virtual bool MagnetometerIsOn
        {
            get => _magnetometerIsOn;
            set
            {
                _magnetometerIsOn = value;
                NotifyOnPropertyChanged(nameof(MagnetometerIsOn));
            }
        }

        public virtual bool SkipFirstLag { get; set; }
        public virtual bool IsDebugging => global::System.Diagnostics.Debugger.IsAttached;

        /// <summary>
        /// True only when UnitType is known, its MainboardId is 0 and its MseId is the Dummy
        /// mainboard.
        /// </summary>
        public virtual bool IsBootloader
        {
            get
            {
                bool retVal = false;

                if (UnitType != null)
                {
                    if (UnitType.MainboardId == 0 && UnitType.MseId == (int)MainboardId.Dummy)
                    {
                        retVal = true;
                    }
                }

                return retVal;
            }
        }

        public virtual bool WasOffline { get; set; }
        public virtual bool LinkedToPerson => Person != null;

        public virtual bool IsWearable
        {
            get
            {
                return UnitType.MseId == (int)MainboardId.Ecu || UnitType.MseId == (int)MainboardId.Ergosensor ||
                       UnitType.MseId == (int)MainboardId.Ergoswitch;
            }
        }

        public virtual byte RfStatus { get; set; }
        public virtual bool HasSdCard => _hasSdCard;
        public virtual bool SdCardMounted => _sdCardMounted;
        public virtual bool SdCardReady => _sdCardReady;

        public virtual bool GpsReady
        {
            get => _gpsReady;
            set
            {
                if (_gpsReady == value) return;
                _gpsReady = value;
                NotifyOnPropertyChanged("GpsReady");
            }
        }

        public virtual bool GpsStatus
        {
            get => _gpsStatus;
            set
            {
                if (value == _gpsStatus) return;
                _gpsStatus = value;
                NotifyOnPropertyChanged("GpsStatus");
            }
        }

        public virtual int SatellitesNumber
        {
            get => _satellitesNumber;
            set
            {
                if (value == _satellitesNumber) return;
                _satellitesNumber = value;
                NotifyOnPropertyChanged("SatellitesNumber");
            }
        }

        public virtual bool MayForceWincUpdate
        {
            get => _mayForceWincUpdate;
            protected set
            {
                if (_mayForceWincUpdate == value) return;
                _mayForceWincUpdate = value;
                NotifyOnPropertyChanged("MayForceWincUpdate");
            }
        }

        /// <summary>
        /// While WincError is true, assignments are ignored and the last value stays.
        /// </summary>
        public virtual bool WifiPresent
        {
            get => _wifiPresent;
            protected set
            {
                if (_wifiPresent == value || WincError) return;
                _wifiPresent = value;
                NotifyOnPropertyChanged("WifiPresent");
            }
        }

        public virtual bool UntransferredDataIsAvailable { get; set; }

        /// <summary>
        /// Every incoming value is logged before the equality check, so repeated identical
        /// assignments still show in the log.
        /// </summary>
        public virtual bool AwaitingStatusUpdate
        {
            get => _awaitingStatusUpdate;
            protected internal set
            {
                IoC.Get<ILogger>().Info($"Dyna await status incoming value is {value}, KEY {Key}");
                if (_awaitingStatusUpdate == value) return;
                IoC.Get<ILogger>().Info($"Dyna await status changed from {_awaitingStatusUpdate} -to- {value}, KEY {Key}");
                _awaitingStatusUpdate = value;
                NotifyOnPropertyChanged("AwaitingStatusUpdate");
            }
        }

        public virtual bool ConfirmationRequested { get; set; }
        public virtual bool GotEnrolled => EnrollAccepted;
        public virtual List<(byte, List<(char, float, ushort, uint, DateTime)>)> CalibrationData { get; protected set; }
        public virtual List<(char, byte)> CurrentPointer { get; protected set; }
        public virtual bool CalibrationDataUpdated { get; protected set; }

        public virtual bool SkipRecording
        {
            get => _skipRecording;
            set => _skipRecording = value;
        }

        public virtual bool IsSubscribed { get; set; }
        public virtual byte ProgramStarts { get; set; }
        public virtual byte RestartStatus { get; set; }
        public virtual bool IsAutoNamed => _isAutoNamed;
        public virtual bool NoCommandFollowers => !CommandFollowers.Any();

        /// <summary>
        /// Declared async without awaits, so an exception thrown here, including one from
        /// Acknowledge, is stored in the returned Task and is not raised at the call. Unlisted
        /// commands return true only when Hold is positive and the command is neither Hold nor Ack.
        /// </summary>
        protected internal virtual async Task<bool> Interpret(int command, byte[] data, bool raw)
        {
            switch (command)
            {
                case (int)Command.Ack: return Acknowledge(data);
                case (int)Command.Unknown:
                    throw new Exception(string.Format("Command {0} is an unknown command for {1}", command, Name));
                case (int)Command.ProductionData: return ParseProductionData(data);
                // Version bytes are read from payload indices 2 to 4 as major, minor and patch.
                // MayForceWincUpdate is set only for version 0.0.0 with no WiFi present: bytes
                // 0,0,0 with WifiPresent false give true, and 1,2,3 give false.
                case (int)Command.SeeWincVersion:
                    byte majorVersion = data[2];
                    byte minorVersion = data[3];
                    byte patchVersion = data[4];

                    WincVersion = new Version(majorVersion, minorVersion, patchVersion);
                    WincVersionUpdated = true;

                    if (WincVersion.CompareTo(new Version(0, 0, 0)) == 0 && !WifiPresent)
                        MayForceWincUpdate = true;
                    else
                        MayForceWincUpdate = false;

                    return true;
                default:
                    return Hold.HasValue && Hold.Value > 0 && command != Hold.Value && command != (int)Command.Ack;
            }
        }

        /// <summary>
        /// The data argument is not read. With an empty property list no property can differ, so
        /// every unit of the type on this Channel matches, and the last one from GetUnits is
        /// returned with its Properties cleared.
        /// </summary>
        protected virtual Unit Find(IUnitType unitType, byte[] data)
        {
            return Find(unitType, new List<IUnitProperty>());
        }


        /// <summary>
        /// Builds identity properties from bytes 22 to 32 of the registration data (six lot bytes,
        /// wafer, then X and Y as 16-bit values in machine byte order), so data must hold at least
        /// 33 bytes. Returns null when no stored unit exists for the type and channel.
        /// </summary>
        internal static Unit FindDbUnit(IUnitType unitType, byte[] data, int channel)
        {
           Unit retVal = null;
           List<IUnitProperty> properties = new List<IUnitProperty>
            {
                new UnitProperty {Name = "LotNumber0", Value = data[22]},
                new UnitProperty {Name = "LotNumber1", Value = data[23]},
                new UnitProperty {Name = "LotNumber2", Value = data[24]},
                new UnitProperty {Name = "LotNumber3", Value = data[25]},
                new UnitProperty {Name = "LotNumber4", Value = data[26]},
                new UnitProperty {Name = "LotNumber5", Value = data[27]},
                new UnitProperty {Name = "WaferNumber", Value = data[28]},
                new UnitProperty {Name = "CoordinateX", Value = BitConverter.ToUInt16(data, 29)},
                new UnitProperty {Name = "CoordinateY", Value = BitConverter.ToUInt16(data, 31)}
            };
            List<IUnit> units = IoC.Get<IAppDataManager>().GetUnits(unitType, channel);
            if (units == null || !units.Any()) return null;
            int count = 0;
            try
            {
                // A stored unit matches unless some property with the same name has a different
                // value; properties present on only one side are ignored. When several units
                // match, the last one wins.
                foreach (var u in units)
                {
                    var equal = true;
                    foreach (var p in u.Properties)
                    {
                        foreach (var p1 in properties)
                        {
                            if ((p.Name == p1.Name) && !Compare(p.Value, p1.Value))
                            {
                                equal = false;
                            }

                            if (!equal)
                            {
                                break;
                            }
                        }

                        if (!equal)
                        {
                            break;
                        }
                    }

                    if (equal)
                    {
                        retVal = (Unit) u;
                    }

                    count++;
                }
            }
            catch (Exception)
            {
                IUnit unitToDelete = units[count];
                IoC.Get<IAppDataManager>().Delete(unitToDelete);
            }

            return retVal;
        }

        /// <summary>
        /// Base behaviour only stamps LastSeen and reports false; derived units interpret the
        /// registration data.
        /// </summary>
        protected internal virtual bool Register(byte[] data)
        {
            LastSeen = DateTime.Now;
            return false;
        }

        protected internal virtual bool RegisterAddOn()
        {
            LastSeen = DateTime.Now;
            return false;
        }

        /// <summary>
        /// Address assignment happens only when byte 4 of the data is zero. After that the settings
        /// are reset and the logger and event aggregator are resolved again before the unit is
        /// persisted.
        /// </summary>
        internal static (bool Ok, byte RegistrationPackageVersion) Register(ref Unit unit, byte[] data)
        {
            var retVal = 0;

            try
            {
                if (data[4] == 0)
                {
                    SetAddress(unit);
                }

                unit.ResetUnitSettings();
                unit.InitializeUnit();

                // On port 0 only Ecu, Ergobike and Flexibench units are persisted. On any other
                // port the unit is always persisted, and a Basic mainboard is also flagged Online.
                if (unit.Port == 0)
                {
                    if (((MainboardId)unit.UnitType.MainboardId == MainboardId.Ecu) ||
                        ((MainboardId)unit.UnitType.MainboardId == MainboardId.Ergobike) ||
                        ((MainboardId)unit.UnitType.MainboardId == MainboardId.Flexibench))
                    {
                        IoC.Get<IAppDataManager>().Persist(unit);
                    }
                }
                else
                {
                    IoC.Get<IAppDataManager>().Persist(unit);

                    if ((MainboardId)unit.UnitType.MainboardId == MainboardId.Basic)
                    {
                        unit.Status.SetFlag(UnitStatus.Online);
                    }
                }

                unit.LastSeen = DateTime.Now;
                unit.RegisterAddOn();
                retVal = 1;
            }
            catch (Exception)
            {
                retVal = 2;
                throw;
            }

            return (true, (byte) retVal);
        }

        /// <summary>
        /// The follower is disposed before it leaves the list, the same order Acknowledge uses.
        /// </summary>
        protected internal virtual void RemoveCommandFollower(CommandFollower commandFollower)
        {
            commandFollower.Dispose();
            CommandFollowers.Remove(commandFollower);
        }

        /// <summary>
        /// Writes _name directly, so no PropertyChanged is raised and sensors are not told. Wired:
        /// "Type on USB" for port 0, or "Type on port 3". Lactat units get "In: " on channel 0 or
        /// "Out: " on channel 1 unless the prefix is already there. Wireless names replace all of
        /// this, and a Basic unit is named "Type 3", or "Type " on port 0.
        /// </summary>
        protected internal virtual void AutoNameUnit(byte[] data)
        {
            if (IoC.Get<INetProxy>().RunningMode == ApplicationRunningMode.SingleSensorMode)
            {
                _name = UnitType.Name;
            }
            else
            {
                string port = Port == 0 ? "USB" : "port " + Port;
                _name = UnitType.Name + " on " + port;
            }


            if (UnitType.MseId == (int)MainboardId.Lactat)
            {
                if (Channel == 0 && !_name.StartsWith("In:"))
                {
                    _name = "In: " + _name;
                }
                else if (Channel == 1 && !_name.StartsWith("Out:"))
                {
                    _name = "Out: " + _name;
                }
            }

            // The dongle number is the high nibble of data[2] plus one, so 0x15 gives "2". With
            // channel 8 this yields "H2 - CH3". Without at least three data bytes the dongle shows
            // as "x".
            if (IsWireless)
            {
                string dongleName = "x";
                if (data != null && data.Length >= 3)
                {
                    dongleName = ((data[2] >> 4) + 1).ToString();
                }

                byte tmpChannel = Channel;
                if (Channel > 5)
                {
                    //for some reason for second dongle channels are 6-11 which is fixed to 0-5
                    tmpChannel -= 6;
                }

                _name = $"H{dongleName} - CH{tmpChannel + 1}";
            }
            else if (this is Basic)
            {
                _name = UnitType.Name + " " + (Port == 0 ? "" : Port.ToString());
            }

            _isAutoNamed = true;
        }

        /// <summary>
        /// Uses the same matching rule as FindDbUnit, on this unit's Channel. Every matching unit
        /// has its Properties replaced by the given list, added through AddProperty, so each
        /// property's Unit reference is set to it. The last match is returned, or null.
        /// </summary>
        protected Unit Find(IUnitType unitType, List<IUnitProperty> properties)
        {
            List<IUnit> units = IoC.Get<IAppDataManager>().GetUnits(unitType, Channel);
            Unit retVal = null;
            foreach (var u in units)
            {
                var equal = true;
                foreach (var p in u.Properties)
                {
                    foreach (var p1 in properties)
                    {
                        if ((p.Name == p1.Name) && !Compare(p.Value, p1.Value))
                        {
                            equal = false;
                        }

                        if (!equal)
                        {
                            break;
                        }
                    }

                    if (!equal)
                    {
                        break;
                    }
                }

                if (equal)
                {
                    retVal = (Unit) u;
                    retVal.Properties.Clear();
                    properties.ForEach(retVal.AddProperty);
                }
            }

            return retVal;
        }

        /// <summary>
        /// Duplicate entries under one name are removed through RemoveProperty, so after this call
        /// at most one property carries the name. The lookup covers Properties, and for a
        /// non-persistable property then OnlineProperties, where it is registered, so a later call
        /// with the same name updates it.
        /// </summary>
        public static void FindOrAdd(Unit unit, string name, object value, bool persistable = false)
        {
            if (unit.Properties.Count(p => p.Name.Equals(name)) > 1)
            {
                foreach (var property in unit.Properties.Where(p => p.Name.Equals(name)).ToList())
                {
                    unit.RemoveProperty(property);
                }
            }

            var prop = unit.Properties.FirstOrDefault(p => p.Name == name)
                       ?? (persistable ? null : unit.OnlineProperties.FirstOrDefault(p => p.Name == name));

            if (prop == null)
            {
                prop = new UnitProperty {Name = name};
                RegisterProperty(unit, prop, persistable);
            }

            prop.Value = value;
        }

        /// <summary>
        /// Persistable properties go through AddProperty, which sets their Unit back reference; the
        /// others are only appended to OnlineProperties.
        /// </summary>
        protected static void RegisterProperty(IUnit unit, IUnitProperty property, bool persistable = false)
        {
            if (persistable)
            {
                unit.AddProperty(property);
            }
            else
            {
                unit.OnlineProperties.Add(property);
            }
        }

        /// <summary>
        /// JumpLevel plus Port and the pre-incremented Sequence are cast to byte and wrap, so a
        /// Sequence going from 255 to 256 is sent as 0 while the property keeps counting. Only a
        /// concrete MlSocket is written to. Any exception, such as a missing UnitType, is logged
        /// and swallowed, so callers get no failure signal.
        /// </summary>
        public virtual void Send(int command, byte[] data = null)
        {
            try
            {
                data ??= Array.Empty<byte>();

                var newPacket = new DataPacket {JumpLevel = (byte)(JumpLevel + Port), Address = Address, Sequence = (byte)++Sequence};
                 var dataBlock = new DataBlock(command) { Data = data, Channel = Channel, MseId = UnitType.MseId, Timestamp = DateTime.Now};
                newPacket.DataBlocks.Add(dataBlock);

                if (MlSocket is MlSocket socket)
                {
                    socket.Write(newPacket);
                }
            }
            catch (Exception ex)
            {
                IoC.Get<ILogger>().Warn("[Unit] > Error sending data");
                IoC.Get<ILogger>().Warn(ex.Message);
            }
        }

        /// <summary>
        /// Identical to Send except the block carries MseId 253 instead of the unit type's id;
        /// RequestData uses it as the send action of its CommandFollower.
        /// </summary>
        public virtual void SendToBasic(int command, byte[] data = null)
        {
            try
            {
                data ??= Array.Empty<byte>();

                var newPacket = new DataPacket { JumpLevel = (byte)(JumpLevel + Port), Address = Address, Sequence = (byte)++Sequence };
                var dataBlock = new DataBlock(command) { Data = data, Channel = Channel, MseId = Constants.MSE_BASIC, Timestamp = DateTime.Now };
                newPacket.DataBlocks.Add(dataBlock);

                if (MlSocket is MlSocket socket)
                {
                    socket.Write(newPacket);
                }
            }
            catch (Exception ex)
            {
                IoC.Get<ILogger>().Warn("[Unit] > Error sending data");
                IoC.Get<ILogger>().Warn(ex.Message);
            }
        }

        public virtual void SendData(Action<int, byte[]> sendDataAction, int command, byte[] data)
        {
            sendDataAction(command, data);
        }

        /// <summary>
        /// Byte 2 of the payload echoes the acknowledged command and byte 3 holds the result code.
        /// Ok and the informational codes return true; error codes throw, a timeout as
        /// TimeoutException.
        /// </summary>
        protected virtual bool Acknowledge(IList<byte> data)
        {
            var command = data[2];
            var ack = (Acknowledge) data[3];

            switch (ack)
            {
                case Common.Acknowledge.Ok:

                    switch (command)
                    {
                        // The requested transmit mode becomes active only when the unit
                        // acknowledges it. It is applied to every unit sharing this Port and
                        // Address, their Busy flag is cleared, and the oldest follower for this
                        // command is removed from this unit's list.
                        case (int)Command.SetRecording:
                            IoC.Get<ILogger>().Info("[CF TEST] [" + Name + "] --> Ack received");
                            TransmitMode = RequestedTransmitMode;

                            var linkedUnits = MlSocket.Units.Where(t => t.Value.Port == Port && t.Value.Address == Address)
                                .Select(t => t.Value);

                            foreach (Unit linkedUnit in linkedUnits.Cast<Unit>())
                            {
                                linkedUnit.TransmitMode = RequestedTransmitMode;
                                linkedUnit.Status.ClearFlag(UnitStatus.Busy);
                            }


                            var commandFollowerActual = CommandFollowers.OrderBy(a=>a.Number).FirstOrDefault(a => a.Command == command);

                            if (commandFollowerActual != null)
                            {
                                commandFollowerActual.Dispose();
                                CommandFollowers.Remove(commandFollowerActual);
                            }
                            break;
                        // Registration finishes on the first status acknowledgement while not
                        // enrolled. After enrollment it finishes again only for a Basic unit that
                        // has children.
                        case (int)Command.StatusRequest:
                            IoC.Get<ILogger>().Info($"REQ STATUS Acknowledge OK, KEY {Key}");

                            if (!EnrollAccepted)
                            {
                                MlSocket.FinishRegistration(this);
                            }
                            else
                            {
                                var basic = this as Basic;

                                if (basic != null && basic.Children.Any())
                                {
                                    MlSocket.FinishRegistration(this);
                                }
                            }

                            break;
                        case (int) Command.Calibrate:
                            Calibrated = true;
                            break;
                        case (int) Command.Align:
                            IsSynced = true;
                            break;
                        case (int)Command.KeepAlive:
                            IoC.Get<ILogger>().Info("[Unit] > KeepAliveToMpu accepted");
                            break;
                        case 4: break;
                        case (int)Command.Address: break;
                        case (int)Command.GotoBootloader:
                            break;
                        default:
                            break;
                    }

                    return true;
                case Common.Acknowledge.CompareFault:
                    if (command == (int)Command.GotoBootloader)
                    {
                        IoC.Get<ILogger>().Warn("Compare Fault on Goto Bootloader command");
                    }

                    return true;
                case Common.Acknowledge.Timeout:
                    throw new TimeoutException($"Timeout waiting for acknowledge for command {command} for {Name}");
                case Common.Acknowledge.ValueOutOfRange:
                    throw new Exception($"Value out of range. Command {command}, unit {Name}");
                case Common.Acknowledge.ValueNotAvailable:
                    throw new Exception($"Value not available. Command {command}, unit {Name}");
                case Common.Acknowledge.FunctionNotAvailable:
                    throw new Exception($"Function not available. Command {command}, unit {Name}");
                case Common.Acknowledge.IndexOutOfRange:
                    throw new Exception($"Index out of range. Command {command}, unit {Name}");
                case Common.Acknowledge.MseOutOfRange:
                    throw new Exception($"MSE out of range. Command {command}, unit {Name}");
                case Common.Acknowledge.GeneralFail:
                    throw new Exception($"General fault. Command {command}, unit {Name}");
                // Command 3 answered with UnknownCommand is still logged as accepted and returns
                // true; any other command throws.
                case Common.Acknowledge.UnknownCommand:
                    if (command == (int)Command.KeepAlive)
                    {
                        IoC.Get<ILogger>().Info("[Unit] > KeepAliveToMpu accepted");
                    }
                    else
                    {
                        throw new Exception($"Unknown command. Command {command}, unit {Name}");
                    }

                    return true;
                case Common.Acknowledge.DelayedStatus:
                    IoC.Get<ILogger>().Info("Acknowledge ---> DelayedStatus");
                    return true;
                // Clears Busy and sets Delayed, so the answer is expected in a later packet.
                case Common.Acknowledge.DelayedAnswerInSeparatePackage:
                    Status.ClearFlag(UnitStatus.Busy);
                    Status.SetFlag(UnitStatus.Delayed);
                    return true;
                default:
                    throw new Exception($"Error {ack} trying to acknowledge command {command} for {Name}");
            }
        }

        /// <summary>
        /// Hook that runs before a SetRecording payload is built, both for a single unit and for
        /// each unit in the static RequestData, which passes no options.
        /// </summary>
        protected virtual void BeforeRequestData(TransmitMode transmitMode, WirelessMode wirelessMode,
            TransferRate transmissionRate, Recording recording, RequestDataOptions[] requestDataoptions = null)
        {
        }

        protected virtual void CheckStatus(byte status)
        {
        }

        /// <summary>
        /// Byte 2 selects the production block and the value starts at byte 3. Unknown identifiers
        /// return false, so Interpret reports the command as unhandled.
        /// </summary>
        protected virtual bool ParseProductionData(byte[] data)
        {
            var productionBlockId = (ProductionBlockIdentifier) data[2];

            switch (productionBlockId)
            {
                case ProductionBlockIdentifier.SerialNumber:
                    // Four bytes from index 3, in machine byte order.
                    SerialNumber = BitConverter.ToUInt32(data, 3);
                    SerialNumberReceived = true;
                    break;
                case ProductionBlockIdentifier.Mode1:
                    Mode1 = data[3];
                    break;
                case ProductionBlockIdentifier.PullinSpeed:
                    // Units is a dictionary, so FirstOrDefault yields a default pair whose Value
                    // is null when nothing matches; the null check relies on that. A match is a
                    // non-Basic unit with this SerialNumber and is cast to DynaSpeedUnit.
                    IUnit dyna = MlSocket.Units
                        .FirstOrDefault(u =>
                        {
                            return u.Value.SerialNumber == this.SerialNumber &&
                                   u.Value is not Basic;
                        }).Value;
                    if(dyna != null)
                    {
                        ((DynaSpeedUnit)dyna).PullInSpeed = data[3];
                        IoC.Get<ILogger>().Info($"Dyna pull in speed received: {data[3]}");
                    }

                    IoC.Get<ILogger>().Info($"2. Dyna pull in speed received: {data[3]}");


                    break;
                default:
                    return false;
            }

            return true;
        }

        private static object queueLock = new object();

        /// <summary>
        /// While resending is disabled the queue is emptied instead of extended, so no command is
        /// kept for a later resend.
        /// </summary>
        protected void AddLastCommand(LastCommandData command)
        {
            if (!_disableLastCommandResend)
            {
                LastCommands.Enqueue(command);
            }
            else
            {
                LastCommands.Clear();
            }
        }

        /// <summary>
        /// A new GUID per instance, assigned at construction.
        /// </summary>
        public virtual Guid CreationId { get; protected set; } = Guid.NewGuid();

        public virtual void Save()
        {
            IoC.Get<IAppDataManager>().Persist(this);
        }

        public virtual void GoToBootloader()
        {
            var data = new byte[] { 0xA5 };
            Send((int)Command.GotoBootloader, data);
            IoC.Get<ILogger>().Info("Goto BOOTLOADER command sendt.");

        }

        /// <summary>
        /// This is to force boot loader since there is no classes for mse5 4 1
        /// </summary>
        /// <param name="mlSocket">MlSocket to use for communication</param>
        /// <param name="mseId"></param>
        public static void GoToBootloader(IMlSocket mlSocket, byte mseId)
        {
            const int command = 15;
            byte[] data = { 0, 0xA5 };
            const byte jumpLevel = 0;
            const int go = 0;
            const byte address = 1;
            byte sequence = 0;
            const byte channel = 0;

            var newPacket = new DataPacket {JumpLevel = jumpLevel + go, Address = address, Sequence = ++sequence };
            var dataBlock = new DataBlock(command) {Data = data, Channel = channel, MseId = mseId, Timestamp = DateTime.Now};
            newPacket.DataBlocks.Add(dataBlock);

            if (mlSocket is MlSocket socket)
            {
                socket.Write(newPacket);
            }
        }

        public virtual void ExitBootloader()
        {
            Send((int) Command.ExitBootloader);
        }

        /// <summary>
        /// StatusReceived is cleared first so a later status reply can be told apart from an
        /// earlier one; the acknowledgement is handled in Acknowledge under StatusRequest.
        /// </summary>
        public virtual void RequestStatus()
        {
            StatusReceived = false;
            Send((int) Command.StatusRequest, new byte[2]);
        }

        public virtual void RequestData(TransmitMode transmitMode, WirelessMode wirelessMode,
            TransferRate transmissionRate,
            Recording recording, DataPackageMode packageMode = DataPackageMode.Standard,
            RequestedDataType dataType = RequestedDataType.CalcData,
            FileActionCommand fileActionCommand = FileActionCommand.UseStandardFileName,
            CommandToUnit commandToUnit = CommandToUnit.NotUsed, int toTimestamp = 0, int toTimestamp1 = 0,
            byte seekMode = 0, object[] miscParameters = null, RequestDataOptions[] requestDataoptions = null)
        {
            BeforeRequestData(transmitMode, wirelessMode, transmissionRate, recording, requestDataoptions);

            // Eleven-byte SetRecording payload; only byte 3, the transmit mode, is filled here.
            byte[] data = new byte[11];

            for (int i = 0; i < 11; i++)
            {
                data[i] = 0x00;
            }

            data[3] = (byte)transmitMode;

            byte command = (int)Command.SetRecording;
            
            CommandFollower commandFollower = new CommandFollower
            { Number = ++FollowerNumber, Command = command, Data = data, UnitToSendData = this, SendDataAction = SendToBasic, UnitWithCollection = this};


            int dataLength = data.Length;
            bool exist = false;

            IoC.Get<ILogger>().Info("[CF TEST-1] [" + Name + "] --> Sending command");

            // The follower is attached to the Basic unit on the same Port, if there is one. The
            // duplicate test runs only when that Basic unit already holds a follower with an
            // 11-byte payload, and it then compares against this unit's own CommandFollowers. A
            // new follower is added and activated before the send; the command itself is sent in
            // every branch.
            var baseUnit = MlSocket.Units.FirstOrDefault(u => u.Value is Basic && u.Value.Port == Port).Value;
            if (baseUnit is Basic basicUnit)
            {
                if (basicUnit.CommandFollowers.Any(cf => cf.Data.Length == dataLength))
                {
                    exist = CommandFollowers.Where(cf => cf.Data.Length == dataLength)
                        .Any(cf => cf.Data.SequenceEqual(data));
                }

                if (!exist)
                {
                    basicUnit.CommandFollowers.Add(commandFollower);
                    commandFollower.Activate();
                    SendToBasic((int)Command.SetRecording, data);
                }
                else
                {
                    SendToBasic((int)Command.SetRecording, data);
                }
            }
            else
            {
                SendToBasic((int)Command.SetRecording, data);
            }

            // Records the requested mode on every unit sharing Port and Address; Acknowledge
            // applies it once the SetRecording acknowledgement arrives.
            var linkedUnits = MlSocket.Units.Where(t => t.Value.Port == Port && t.Value.Address == Address).Select(t => t.Value);

            foreach (IUnit linkedUnit in linkedUnits)
            {
                if (linkedUnit is Unit unit)
                {
                    unit.RequestedTransmitMode = transmitMode;
                }
            }
        }


        public virtual void OpenTheGate()
        {
        }

        /// <summary>
        /// Flag 0x02 is sent when sdCard is true, otherwise 0x00.
        /// </summary>
        public virtual void RequestData(bool sdCard)
        {
            byte flags = 0x00;

            if (sdCard)
                flags = 0x02;

            Send((int) Command.RequestData, new[] {flags});
        }

        public virtual void RequestData(MpuCommands command, MpuActions action, params object[] data)
        {
        }

        public virtual void TurnOff()
        {
        }

        public virtual void Reboot()
        {
        }

        public virtual void RequestBufferSize()
        {
        }

        public virtual void Reset()
        {
        }

        public virtual void RegisterOffset(bool reset = false)
        {
        }

        /// <summary>
        /// Wired units are always included, and wireless units only when flagged Online. Units are
        /// grouped by Port into one packet per port with one block per unit. Only wireless units
        /// get transmit mode, wireless mode, rate and recording in bytes 3, 4, 5 and 7; wired units
        /// get an all-zero payload.
        /// </summary>
        public static void RequestData(IEnumerable<IUnit> units, TransmitMode transmitMode, WirelessMode wirelessMode,
            TransferRate transmissionRate, Recording recording)
        {
            IMlSocket socket = null;

            foreach (var unitGroup in units
                         .Where(t => !t.IsWireless || (t.IsWireless && t.Status.HasFlag(UnitStatus.Online)))
                         .GroupBy(t => t.Port))
            {
                var packet = new DataPacket();

                foreach (var unit in unitGroup)
                {
                    if (unit is Unit u)
                    {
                        u.BeforeRequestData(transmitMode, wirelessMode, transmissionRate, recording);

                        // JumpLevel and Address are overwritten for each unit, so a packet carries
                        // the values of the last unit in its group.
                        packet.JumpLevel = (byte) (u.JumpLevel + u.Port);
                        packet.Address = u.Address;
                        byte[] data = new byte[11];

                        for (int i = 0; i < data.Length; i++)
                        {
                            data[i] = 0x00;
                        }

                        if (u.IsWireless)
                        {
                            data[3] = (byte) transmitMode;
                            data[4] = (byte) wirelessMode;
                            data[5] = (byte) transmissionRate;
                            data[7] = (byte) recording;
                        }

                        var dataBlock = new DataBlock((int) Command.SetRecording)
                        {
                            Channel = u.Channel, Data = data, MseId = Constants.MSE_BASIC, Timestamp = DateTime.Now
                        };

                        packet.DataBlocks.Add(dataBlock);

                        // The socket is kept from the last Unit seen and is not reset between
                        // groups, so a group with no Unit instance is written through the socket
                        // of the previous group.
                        socket = u.MlSocket;
                        u.RequestedTransmitMode = transmitMode;
                        var copy = u;

                        var linkedUnits = socket.Units.Where(t => t.Value.Port == copy.Port && t.Value.Address == copy.Address)
                            .Select(t => t.Value);

                        foreach (var linkedUnit in linkedUnits)
                        {
                            if (linkedUnit is Unit linked)
                            {
                                linked.RequestedTransmitMode = transmitMode;
                            }
                        }
                    }
                }

                if (socket != null)
                {
                    if (socket is MlSocket mlSocket)
                    {
                        mlSocket.Write(packet);
                    }
                }
            }
        }

        /// <summary>
        /// First sends a status request to jump level 0x20. If a Dsu is known on this socket, the
        /// same packet object is then reused with payload 0,0 for each jump level below
        /// LastPortNumber, its Sequence incremented each time: LastPortNumber 4 sends to levels 0
        /// to 3 with sequences 1 to 4.
        /// </summary>
        public static void Probe(IMlSocket mlSocket)
        {
            var newPacket = new DataPacket {Address = 0x01, JumpLevel = 0x20, Sequence = 0x00};

            var dataBlock = new DataBlock((int) Command.StatusRequest)
                {Data = new byte[] {0x00, 0x01}, MseId = Constants.MSE_BASIC};

            newPacket.DataBlocks.Add(dataBlock);
            mlSocket.Write(newPacket);

            IUnit dsu = mlSocket.Units?.FirstOrDefault(u => u.Value is Dsu).Value;

            if (dsu == null)
                return;

            int numberOfPorts = ((Dsu) dsu).LastPortNumber;

            //This task.delay is supposed to help with differentiate the messages between the entries in the queue on MLS.
            for (byte jumpLevel = 0x00; jumpLevel < numberOfPorts; jumpLevel++)
            {
                Task.Delay(50);
                newPacket.DataBlocks[0].Command = (int) Command.StatusRequest;
                newPacket.DataBlocks[0].Data = new byte[] {0x00, 0x00};
                newPacket.JumpLevel = jumpLevel;
                newPacket.Sequence++;
                mlSocket.Write(newPacket);

            }
        }

        /// <summary>
        /// Sends a single status request with payload 0,0 to the given port, used as the jump
        /// level.
        /// </summary>
        public static void Probe(IMlSocket mlSocket, int port)
        {
            var newPacket = new DataPacket {Address = 0x01, JumpLevel = (byte) port, Sequence = 0x00};

            var dataBlock = new DataBlock((int) Command.StatusRequest)
                {Data = new byte[] {0x00, 0x00}, MseId = Constants.MSE_BASIC};

            newPacket.DataBlocks.Add(dataBlock);
            mlSocket.Write(newPacket);
        }

        /// <summary>
        /// Sends a fixed 11-byte SetRecording payload, the same size as in RequestData, to the
        /// given port with MseId 253.
        /// </summary>
        public static void NewEnroll(IMlSocket mlSocket, int port)
        {
            var newPacket = new DataPacket {Address = 0x01, JumpLevel = (byte) port, Sequence = 0x00};

            var dataBlock = new DataBlock((int)Command.SetRecording)
                {Data = new byte[] { 0x01, 0x00, 0x32, 0x05, 0x00, 0x00, 0x01, 0x00, 0x00, 0x00, 0x01 }, MseId = Constants.MSE_BASIC};

            newPacket.DataBlocks.Add(dataBlock);
            mlSocket.Write(newPacket);
        }

        /// <summary>
        /// Runs on a background task and returns at once, with no task handed back. For every port
        /// below the Dsu's LastPortNumber it sends NewEnroll; without a Dsu nothing is sent.
        /// </summary>
        public static void NewEnrollAll(IMlSocket mlSocket)
        {
            Task.Run((() => {

                IUnit dsu = mlSocket.Units?.FirstOrDefault(u => u.Value is Dsu).Value;

                if (dsu == null)
                    return;

                if (dsu is Dsu dsunit)
                {
                    int numberOfPorts = dsunit.LastPortNumber;

                    //This task.delay is supposed to help with differentiate the messages between the entries in the queue on MLS.
                    for (byte jumpLevel = 0x00; jumpLevel < numberOfPorts; jumpLevel++)
                    {
                        NewEnroll(mlSocket, jumpLevel);
                        Task.Delay(100);
                    }
                }
            }));
        }

        public virtual void RequestRawData(bool rawData)
        {
        }

        public virtual void Calibrate(short[] offsets, int[] gains)
        {
        }

        /// <summary>
        /// Only records the calibration state in the base class.
        /// </summary>
        public virtual void StartStopCalibration(Calibrating calibrate)
        {
            Calibrating = calibrate;
        }

        /// <summary>
        /// Arms CanSync, which the next nonzero UpdateCounter change consumes on a wired unit.
        /// </summary>
        public virtual void NetProxyOnTimestampReset()
        {
            CanSync = true;
        }

        public virtual void Dispose()
        {
        }

        public virtual void SetDefaultSettings()
        {
        }

        public virtual bool NeedFirmwareUpdate(ushort firmwareVersion, bool noWinc = true)
        {
            return false;
        }

        /// <summary>
        /// Each call raises one event, and its handler dequeues one item on its own task, so
        /// enqueues and dequeues stay one to one. Items are interpreted on separate tasks whose
        /// completion order is not fixed.
        /// </summary>
        public virtual void AddNewData(byte command, byte[] data, bool raw)
        {
            lock (queueLock)
            {
                DataBuffer.Enqueue(new Tuple<byte, byte[], bool>(command, data, raw));
            }
            NewDataReceived?.Invoke();
        }

        /// <summary>
        /// The other unit is left unchanged when this unit has no socket.
        /// </summary>
        public virtual void ShareSocket(Unit unit)
        {
            if (MlSocket == null)
                return;
            unit.MlSocket = MlSocket;
        }

        /// <summary>
        /// Called from the static Register, so units restored without these NonSerialized services
        /// get them again before use.
        /// </summary>
        public virtual void InitializeUnit()
        {
            EventAggregator = IoC.Get<IEventAggregator>();
            Logger = IoC.Get<ILogger>();
        }

        /// <summary>
        /// Returns false when unitOne is null, when there is nothing to compare against, or when
        /// unitOne has no properties. The reference set is unitTwo's properties, or the supplied
        /// list when unitTwo has none. FirmwareVersion and Calibration are ignored unless includeFw
        /// is true.
        /// </summary>
        public static bool CompareUnits(IUnit unitOne, IUnit unitTwo, List<IUnitProperty> properties,
            bool includeFw = false)
        {
            if (unitOne == null || (unitTwo == null && properties == null)) return false;
            if (!unitOne.Properties.Any() || (unitTwo != null && !unitTwo.Properties.Any() && properties != null && !properties.Any())) return false;
            var newProps = unitTwo == null || !unitTwo.Properties.Any() ? properties.ToList() : unitTwo.Properties.ToList();
            var retVal = true;
            var copy = true;

            var copyProps = includeFw ? unitOne.Properties.ToList() : unitOne.Properties.Where(p => p.Name != "FirmwareVersion" && p.Name != "Calibration").ToList();
            var newWithFw = includeFw ? newProps.ToList() : newProps.Where(p => p.Name != "FirmwareVersion" && p.Name != "Calibration").ToList();

            // Counts must be equal. After that only same-named pairs are compared, so {A=1, B=2}
            // against {A=1, C=2} returns true, while A=1 against A=2 returns false. Values of
            // other types than byte, ushort or string never compare equal.
            if (copyProps.Count == newWithFw.Count)
            {
                foreach (var p in copyProps)
                {
                    foreach (var p1 in newWithFw)
                    {
                        if (p.Name == p1.Name && !Compare(p.Value, p1.Value))
                        {
                            copy = false;
                        }
                        else if (p.Name == p1.Name && Compare(p1.Value, p.Value))
                        {
                            break;
                        }

                        if (!copy)
                            break;
                    }

                    if (!copy)
                    {
                        break;
                    }
                }
            }
            else
            {
                copy = false;
            }

            if (!copy)
            {
                retVal = false;
            }

            return retVal;
        }

        /// <summary>
        /// The back reference is set before the property is added and cleared after it is removed,
        /// so a property in Properties points to its unit; null is ignored.
        /// </summary>
        public virtual void AddProperty(IUnitProperty property)
        {
            if (property == null) return;
            property.Unit = this;
            Properties.Add(property);
        }

        public virtual void RemoveProperty(IUnitProperty property)
        {
            if (property == null) return;
            Properties.Remove(property);
            property.Unit = null;
        }

        /// <summary>
        /// Disabling resend also drops any queued commands at once.
        /// </summary>
        public virtual void ToggleResendCommand(bool enableIt)
        {
            _disableLastCommandResend = !enableIt;

            if (!enableIt)
                LastCommands.Clear();
        }

        public virtual void StopRec()
        {
        }

        /// <summary>
        /// Links both ways and takes the side from the template unit; the person is persisted, not
        /// the unit.
        /// </summary>
        public virtual void LinkToPerson(IPerson person, ITemplateUnit templateUnit)
        {
            Person = person;
            person.LinkedUnits.Add(this);
            LinkedToSide = templateUnit.Side;
            IoC.Get<IAppDataManager>().Persist(person);
        }

        /// <summary>
        /// Clears the link on the unit side only and persists the unit; the person's LinkedUnits
        /// list is not changed here.
        /// </summary>
        public virtual void UnLinkPerson()
        {
            Person = null;
            LinkedToSide = BodySide.Na;
            IoC.Get<IAppDataManager>().Persist(this);
        }

        public virtual bool WincVersionUpdated { get; protected set; }
        public virtual bool WincUpToDate { get; protected set; }
        public virtual bool WincError { get; protected set; }

        public virtual Version WincVersion { get; protected set; }

        /// <summary>
        /// WincVersionUpdated is cleared first; the SeeWincVersion branch of Interpret sets it
        /// again when a version reply arrives.
        /// </summary>
        public virtual void RequestWincVersion()
        {
            WincVersionUpdated = false;
            Send(Constants.CMD_REQ_WINC_FLASHVER);
        }

        /// <summary>
        /// CalibrationDataUpdated is cleared before the request so a later update can be told apart
        /// from stale data.
        /// </summary>
        public virtual void RequestCalibrationData()
        {
            CalibrationDataUpdated = false;
            Send((int) Command.RequestCalibrationData);
        }

        public virtual void SendDummyCommand()
        {
            byte command = (int) Command.KeepAlive;
            var data = new List<byte> {0x00, 0xAA};
            Send(command, data.ToArray());

            IoC.Get<ILogger>().Info("[Unit] > KeepAliveToMpu forwarded");
        }

        public virtual void ResetUnitSettings()
        {
            ConfirmationRequested = false;
            IsSubscribed = false;
        }

        public virtual void AddSensor()
        {
        }

        /// <summary>
        /// Keys match without regard to case; the first match wins, and segments without '=' are
        /// skipped. "Name=Dyna|Rate=100" with key "rate" gives "100". A value that itself contains
        /// '=' is returned only up to that character. An empty string is returned when the key is
        /// absent or nothing is stored.
        /// </summary>
        public virtual string GetProperty(string key)
        {
            if (string.IsNullOrEmpty(SetupProperties))
                return "";

            var pairs = SetupProperties.Split(KeySeparator, StringSplitOptions.None)
                .Select(kvp => kvp.Split(ValueSeparator, StringSplitOptions.None));

            // Cycle trough all pairs
            foreach (var pair in pairs.Where(pair => pair.Length > 1 && pair[0].ToLower() == key.ToLower()))
            {
                return pair[1];
            }

            return string.Empty;
        }

        /// <summary>
        /// Writes the backing field directly, so ParseProperties is not triggered. An empty store
        /// starts with no leading '|'. The key is found as a whole key, ignoring case.
        /// </summary>
        public virtual void SetProperty(string key, string value)
        {
            string makeKVPair = ValueSeparator.ToString(CultureInfo.InvariantCulture);
            string breakKVPair = KeySeparator.ToString(CultureInfo.InvariantCulture);
            int startIndex;

            // If there are no properties create a new string with the names
            if (string.IsNullOrEmpty(SetupProperties))
            {
                _setupProperties = String.Empty;
                breakKVPair = String.Empty;
            }


            // Find the index of the key
            startIndex = (breakKVPair + _setupProperties).IndexOf(breakKVPair + key + makeKVPair, StringComparison.CurrentCultureIgnoreCase);

            // Key was not found therefore append to the list. Ex, the [Name] was added after doing remote
            if (startIndex == -1)
            {
                _setupProperties += $"{breakKVPair}{key}{makeKVPair}{value}";
            }
            else
            {
                // Remove the old value for this key

                // index of '=' after the key starting from where the property is contained in the string
                int startValue = _setupProperties.IndexOf(makeKVPair, startIndex, StringComparison.CurrentCulture) + 1;
                // Find the next '|' character
                int endValue = _setupProperties.IndexOf(breakKVPair, startIndex, StringComparison.CurrentCulture);

                // If there are no '|' then delete everything from the startVal to the end of the string. This should
                // be the only condition.
                if (endValue == -1)
                    endValue = _setupProperties.Length;

                // Remove the old string
                _setupProperties = _setupProperties.Remove(startValue, endValue - startValue);
                _setupProperties = _setupProperties.Insert(startValue, value);
            }
        }

        /// <summary>
        /// Start arms the one-shot 2 s timer; if it is not stopped in time, the handler wired in
        /// the constructor terminates registration.
        /// </summary>
        public virtual void ChangeEnrollTimerAction(EnrollTimerAction action)
        {
            switch (action)
            {
                case EnrollTimerAction.Start:
                    EnrollTimer.Start();
                    break;
                case EnrollTimerAction.Stop:
                    EnrollTimer.Stop();
                    break;
                case EnrollTimerAction.Reset:
                    EnrollTimer.Reset();
                    break;
                case EnrollTimerAction.None: break; //just to get rid of the warning
            }
        }

        public virtual void SetSampleRate(int sampleRate)
        {
        }

        /// <summary>
        /// The auto-named flag is cleared only when the name really changes; the Name setter then
        /// notifies listeners and sensors.
        /// </summary>
        public virtual void UpdateCustomName(string name)
        {
            if (_name != name)
            {
                _isAutoNamed = false;
            }
            Name = name;
        }

        /// <summary>
        /// Hook called by the SetupProperties setter on its first non-empty assignment.
        /// </summary>
        protected virtual void ParseProperties()
        {
        }

        protected int _updateCounter = -1;
        [NonSerialized]
        protected Queue<LastCommandData> LastCommands = new Queue<LastCommandData>();
        [NonSerialized] private global::System.Timers.Timer EnrollTimer = new global::System.Timers.Timer(2000) {AutoReset = false};
        /// <summary>
        /// Unlike the queue and timer above, this list is not marked NonSerialized.
        /// </summary>
        protected List<CommandFollower> CommandFollowers = new List<CommandFollower>();
        private IList<ISensor> _sensors = new List<ISensor>();

        /// <summary>
        /// Section and block size depend on the mainboard type; NewMethod does the actual split.
        /// </summary>
        protected virtual List<byte[]> GetBlocksFromData(byte[] data)
        {
            var retVal = new List<byte[]>();
            var (section, blockSize) = GetSectionAndBlockSize(data);

            return NewMethod(data, section, blockSize);
        }

        /// <summary>
        /// Section 1 means the whole payload forms one block. Section 2 means fixed-size
        /// per-channel blocks after an 8-byte header, with the channel count in byte 7. Section 3
        /// means records after a 3-byte header, with the count in byte 2. Types not listed return
        /// (0, 0), which yields no blocks.
        /// </summary>
        protected virtual (int section, int blockSize) GetSectionAndBlockSize(byte[] data)
        {
            var blockSize = 0;
            var section = 0;

            switch ((MainboardId)UnitType.MseId)
            {
                case MainboardId.Ergobike:
                case MainboardId.Lactat:
                case MainboardId.Rom:
                case MainboardId.Pico:
                case MainboardId.Average:
                case MainboardId.Dsu:
                case MainboardId.Flexibench:
                    section = 1;
                    break;
                case MainboardId.Ecu:
                    blockSize = 17;
                    section = 2;
                    break;
                case MainboardId.Ergosensor:
                    blockSize = 25;
                    section = 2;
                    break;
                case MainboardId.Ergoswitch:
                    blockSize = 13;
                    section = 2;
                    break;
                case MainboardId.Logiclink:
                    blockSize = 13;
                    section = 2;
                    break;
                // If 10-byte channel blocks would not fit, the whole payload is taken as one
                // block: 4 channels need 48 bytes, so a 40-byte packet becomes section 1.
                // Otherwise 82-byte blocks are used, and 4 channels then need 336 bytes.
                case MainboardId.Emg:
                    if (data[7] * 10 + 8 > data.Length)
                    {
                        blockSize = 10;
                        section = 1;
                    }
                    else
                    {
                        blockSize = 82;
                        section = 2;
                    }

                    break;
                case MainboardId.Ballistic:
                    blockSize = 26;
                    section = 2;
                    break;
                case MainboardId.PlacementController:
                    blockSize = 13;
                    section = 2;
                    break;
                case MainboardId.IonDrive:
                    blockSize = 6;
                    section = 3;
                    break;
            }

            return (section, blockSize);
        }

        /// <summary>
        /// Section 1 copies everything after the first two bytes, so 20 bytes give one 18-byte
        /// block. Section 2 cuts block i from offset 8 + i * blockSize; Ecu with 3 channels needs
        /// at least 59 bytes. Section 3 starts at offset 3; IonDrive with 5 records needs 33 bytes.
        /// Any other section returns an empty list.
        /// </summary>
        protected static List<byte[]> NewMethod(byte[] data, int section, int blockSize)
        {
            var retVal = new List<byte[]>();
            switch (section)
            {
                case 1:
                    var numBytes = data.Length - 2;
                    byte[] sectionBytes = new byte[numBytes];
                    Buffer.BlockCopy(data, 2, sectionBytes, 0, numBytes);
                    retVal.Add(sectionBytes);
                    break;
                case 2:

                    byte channels = data[7];
                    var inBytes = new byte[data.Length - 8];
                    Buffer.BlockCopy(data, 8, inBytes, 0, data.Length - 8);

                    for (int i = 0; i < channels; i++)
                    {
                        var chanData = new byte[blockSize];
                        int startIndex = i * blockSize;
                        // BlockCopy throws ArgumentException when the payload is shorter than the
                        // header plus channels times blockSize, so the channel count and length
                        // must agree.
                        Buffer.BlockCopy(inBytes, startIndex, chanData, 0, blockSize);
                        retVal.Add(chanData);
                    }

                    break;
                case 3:
                    byte packetCounter = data[2];
                    var positionArray = new byte[data.Length - 3];
                    Buffer.BlockCopy(data, 3, positionArray, 0, data.Length - 3);
                    for (int i = 0; i < packetCounter; i++)
                    {
                        var singlePosition = new byte[blockSize];
                        int startIndex = i * blockSize;
                        Buffer.BlockCopy(positionArray, startIndex, singlePosition, 0, blockSize);
                        retVal.Add(singlePosition);
                    }

                    break;
            }

            return retVal;
        }

        /// <summary>
        /// Values are equal only when both are bytes, both are ushorts, or both are strings with
        /// the same content. Mixed types, nulls and other numeric types compare unequal, so (byte)5
        /// and (ushort)5 differ.
        /// </summary>
        private static bool Compare(object val1, object val2)
        {
            if (val1 is byte b1 && val2 is byte b2)
            {
                return b1 == b2;
            }

            if (val1 is ushort us1 && val2 is ushort us2)
            {
                return us1 == us2;
            }

            return val1 is string s1 && val2 is string s2 && s1 == s2;
        }

        /// <summary>
        /// Callers in this class pass the name explicitly; CallerMemberName fills it in only when a
        /// caller omits it.
        /// </summary>
        [NotifyPropertyChangedInvocator]
        protected virtual void NotifyOnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// True only for the exact form "TypeName on USB" on port 0, the name AutoNameUnit gives a
        /// wired USB unit outside single-sensor mode. "Ecu on USB" on port 0 passes; a type name
        /// that contains a space splits into more than three parts and fails.
        /// </summary>
        internal static bool IsStandardName(Unit unit)
        {
            var retVal = false;
            var name = unit.Name.Split(' ');
            if (name.Length == 3 && name[0] == unit.UnitType.Name && name[1] == "on" && name[2] == "USB")
            {
                retVal = unit.Port == 0;
            }

            return retVal;
        }

        /// <summary>
        /// Considers units on the same socket with the same MseId and Port. One above the highest
        /// Address among them is sent (addresses 1 and 3 give 4), or 1 when there are none. The
        /// command goes out through the unit's own Send with payload 0 and the address.
        /// </summary>
        private static void SetAddress(Unit unit)
        {
            IList<IUnit> units = unit.MlSocket.Units.Values
                .Where(t => t.UnitType.MseId == unit.UnitType.MseId && t.Port == unit.Port).ToList();

            var address = new byte[2];
            byte newAddress = units.Any() ? (byte) (units.Max(t => t.Address) + 1) : (byte) 0x01;
            address[0] = 0x00;
            address[1] = newAddress;
            unit.Send((int) Command.Address, address);
            unit.Address = newAddress;
        }

        /// <summary>
        /// Each event schedules one task that dequeues one item and starts Interpret. The returned
        /// Task is not awaited, so its result and any exception are not observed here.
        /// </summary>
        private void OnNewDataReceived()
        {
            Task.Factory.StartNew(() =>
            {
                Tuple<byte, byte[], bool> data;
                lock (queueLock)
                {
                    data = DataBuffer.Dequeue();
                }
                if (data != null)
                {
                    Interpret(data.Item1, data.Item2, data.Item3);
                }
            });
        }

        protected delegate void ResetTimestampDelegate();

        public delegate void SyncEventHandler(bool sync);
    }
}
