/*
 * Contract for one measuring unit, wired or wireless: identity and addressing, live readings, link
 * and storage state, calibration data and the commands a host can send. It extends
 * INotifyPropertyChanged, so views can bind to its many settable status properties. Almost every
 * command returns void, so any outcome has to be read back from these properties; only
 * NeedFirmwareUpdate and GetProperty return a value. The current transmit, wireless, transfer and
 * recording modes are read-only here and match the first four arguments of the long RequestData
 * overload.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Units;
using Privivia.ObdeRex.Domain.Interfaces.Net.MlNet;
using Privivia.ObdeRex.Domain.Interfaces.Person;
using Privivia.ObdeRex.Domain.Interfaces.Sensors;
using Privivia.ObdeRex.Domain.Interfaces.Template;

namespace Privivia.ObdeRex.Domain.Interfaces.Units;

public interface IUnit : INotifyPropertyChanged
{
    public Guid CreationId { get; } // to avoid clashes between the units without a unique key

    public int UnitId { get; set; }
    public IUnitType UnitType { get; set; }
    public byte JumpLevel { get; set; }
    public byte Channel { get; set; }

    /// <summary>
    /// Nullable readings: a unit may hold no temperature or battery value, so consumers must check
    /// HasValue before using them.
    /// </summary>
    public byte? Temperature { get; set; }
    public float? Battery { get; set; }

    /// <summary>
    /// Also nullable, unlike Mode1 and Channel, which always carry a byte.
    /// </summary>
    public byte? DevStatus { get; set; }
    public int? DevStat1 { get; set; }
    public int? DevStat2 { get; set; }


    public byte Mode1 { get; set; }

    public bool IsWireless { get; set; }
    public PacketFailMode PacketFailMode { get; set; }
    /// <summary> The unit type's MseId. </summary>
    public byte MseId { get; }
    /// <summary> What a sprint test reads from the unit: distance (laser) or moving force (DynaSpeed). </summary>
    public SensorFunction Function { get; }

    public bool IsWirelessUsbConnected { get; }

    public uint Key { get; set; }

    public byte Address { get; set; }

    public uint SerialNumber { get; set; }

    public byte Port { get; set; }

    public string Name { get; set; }

    public BodySide LinkedToSide { get; set; }

    public IPerson Person { get; }

    public uint? BufferSize { get; set; }

    public IList<IUnitProperty> OnlineProperties { get; set; }

    /// <summary>
    /// Only a getter, so the list reference is not swapped through this contract; AddProperty and
    /// RemoveProperty are the declared way to change its content, while OnlineProperties above can
    /// be replaced outright.
    /// </summary>
    public IList<IUnitProperty> Properties { get; }

    public IList<ISensor> Sensors { get; }

    public bool Connected { get; set; }

    public bool Calibrated { get; set; }

    public int Timestamp { get; set; }

    public UnitStatus Status { get; set; }

    public int SampleRate { get; set; }

    public int RecordingSampleRate { get; set; }

    public int PlotRate { get; set; }

    public int Sequence { get; set; }

    public DateTime LastSeen { get; set; }

    public TransmitMode TransmitMode { get; }

    public WirelessMode WirelessMode { get; }

    public TransferRate TransferRate { get; }

    public Recording Recording { get; }

    public Calibrating Calibrating { get; }

    /// <summary>
    /// Settable, unlike the current TransferRate and Recording above, which this contract only
    /// exposes for reading.
    /// </summary>
    public TransferRate DefaultTransferRate { get; set; }

    public Recording DefaultRecording { get; set; }

    public string SetupProperties { get; }

    public IMlSocket MlSocket { get; }

    public int Programming { get; set; }

    public bool StatusReceived { get; set; }

    public bool SerialNumberReceived { get; set; }

    public bool CableConnected { get; set; }

    public bool CableLegal { get; set; }

    public CableType CableType { get; set; }

    public bool IsSynced { get; set; }

    public int IncomingUpdateCounter { get; set; }

    public int UpdateCounter { get; set; }

    public bool InUse { get; set; }

    public bool DoubleRfHost { get; set; }

    public bool ShouldChangeCom { get; set; }

    public uint DevicePairingAddress { get; set; }

    public bool CanSync { get; set; }
    public int SensorsUsedInTest { get;  set; }
    public bool SkipFirstLag { get; set; }

    public bool IsDebugging { get; }
    public bool IsBootloader { get; }
    public bool WasOffline { get; set; }
    public bool LinkedToPerson { get; }
    public bool IsWearable { get; }
    public byte RfStatus { get; set; }
    public bool HasSdCard { get; }
    public bool SdCardMounted { get; }
    public bool SdCardReady { get; }
    public bool GpsReady { get; set; }
    public bool GpsStatus { get; set; }
    public int SatellitesNumber { get; set; }
    public bool MayForceWincUpdate { get; }
    public Version WincVersion { get; }
    public bool WincVersionUpdated { get; }
    public bool WincUpToDate { get; }
    public bool WifiPresent { get; }
    public bool UntransferredDataIsAvailable { get; set; }
    public bool AwaitingStatusUpdate { get; }
    public bool ConfirmationRequested { get; set; }
    public bool GotEnrolled { get; }

    /// <summary>
    /// One outer entry per sensorPosition, each holding a list of readings; type chars can repeat
    /// within a position, so lookups must filter by type rather than assume one reading per sensor.
    /// </summary>
    public List<(byte sensorPosition, List<(char type, //a = acc, g = gyro, e = emg, s = soft, h = hard
        float value, // actual result
        ushort rawResult, // raw result
        uint timestamp, // timestamp in ms
        DateTime storedTime)>)> CalibrationData { get; } // calibration date time

    /// <summary>
    /// Pairs use the same type char and sensorPosition keys as CalibrationData.
    /// </summary>
    public List<(char type, byte sensorPosition)> CurrentPointer { get; }

    /// <summary>
    /// A flag that tells you whether the CalibratioData was updated since it have been last requested.
    /// </summary>
    public bool CalibrationDataUpdated { get; }

    /// <summary>
    /// This flag is used to detect issues with the device early - on the wireless, when sending command
    /// SKIP_RECORDING, an exception callback will immediately call back
    /// and the exception propagates to the host, and the library goes to the exception state
    /// </summary>
    public bool SkipRecording { get; set; }

    /// <summary>
    /// Tells whether the current unit is subscribed to receive events from any person.
    /// </summary>
    public bool IsSubscribed { get; set; }

    public bool IsAutoNamed { get; }

    public void Save();
    
    public void GoToBootloader();

    public void ExitBootloader();

    public void RequestStatus();

    /// <summary>
    /// Only the first four arguments are required; the rest default, with toTimestamp, toTimestamp1
    /// and seekMode at zero and both arrays at null, so implementations must accept null for
    /// miscParameters and requestDataoptions.
    /// </summary>
    public void RequestData(TransmitMode transmitMode, WirelessMode wirelessMode,
        TransferRate transmissionRate,
        Recording recording, DataPackageMode packageMode = DataPackageMode.Standard,
        RequestedDataType dataType = RequestedDataType.CalcData,
        FileActionCommand
            fileActionCommand = FileActionCommand.UseStandardFileName,
        CommandToUnit commandToUnit = CommandToUnit.NotUsed, int toTimestamp = 0, int toTimestamp1 = 0,
        byte seekMode = 0, object[] miscParameters = null, RequestDataOptions[] requestDataoptions = null);

    public void OpenTheGate();

    public void RequestData(bool sdCard);

    public void RequestData(MpuCommands command, MpuActions action, params object[] data);
    

    public void TurnOff();

    public void Reboot();
    
    public void RequestBufferSize();
    
    public void Reset();

    public void RegisterOffset(bool reset = false);


    public void RequestRawData(bool rawData);

    public void Calibrate(short[] offsets, int[] gains);

    public void StartStopCalibration(Privivia.ObdeRex.Domain.Entities.Units.Calibrating calibrate);

    public void NetProxyOnTimestampReset();
    
    /// <summary>
    /// Declared directly rather than through IDisposable, so a variable typed as IUnit cannot
    /// appear in a using statement and must be disposed by an explicit call.
    /// </summary>
    public void Dispose();

    public void SetDefaultSettings();

    /// <summary>
    /// noWinc defaults to true when only the firmware version is passed.
    /// </summary>
    public bool NeedFirmwareUpdate(ushort firmwareVersion, bool noWinc = true);

    /// <summary>
    /// Low-level command with an integer code; data may be omitted and is then null.
    /// </summary>
    public void Send(int command, byte[] data = null);

    public void InitializeUnit();

    public void AddProperty(IUnitProperty property);

    public void RemoveProperty(IUnitProperty property);

    public void ToggleResendCommand(bool enableIt);

    public void StopRec();

    /// <summary>
    /// Person and LinkedToPerson have no setters, so linking goes through this method and
    /// UnLinkPerson.
    /// </summary>
    public void LinkToPerson(IPerson person, ITemplateUnit templateUnit);

    public void UnLinkPerson();

    public void RequestWincVersion();

    public void RequestCalibrationData();

    public void ResetUnitSettings();

    public void AddSensor();

    public void SendDummyCommand();

    /// <summary>
    /// Keys and values are plain strings, so any typed value must be converted by the caller.
    /// </summary>
    public string GetProperty(string key);

    public void SetProperty(string key, string value);

    public void ChangeEnrollTimerAction(Privivia.ObdeRex.Domain.Entities.Enums.EnrollTimerAction action);

    public void SetSampleRate(int sampleRate);

    public void UpdateCustomName(string name);
}
