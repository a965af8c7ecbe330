/*
 * Keeps the last four status bytes reported by the drive controller (status word, error code,
 * board status and safety-input status) and turns each change into per-bit events. SetStatus
 * compares an incoming byte with the stored one and stores it, which raises PropertyChanged. It
 * then XORs the old and new bytes to find the flipped bits and raises StatusChanged once per
 * flipped bit, carrying the group, the bit name, the new bit value and a text. Some bits also act
 * on the owning Unit: the pause bit updates Paused, the LED and standstill bits toggle offset
 * registration, and emergency stop and drive fail clear the unit's Ready and Updating flags.
 * GetStatus, HasAnyDfxError and SignalStatus only read the stored bytes, and ClearStatus resets a
 * byte to zero so the next update reports every set bit again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Privivia.ObdeRex.Domain.Entities.Events;
using Privivia.ObdeRex.Domain.Entities.Events.EventArgs;
using Privivia.ObdeRex.Domain.Properties;
using Caliburn.Micro;
using Castle.Core.Logging;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Privivia.ObdeRex.Domain.Entities.Units
{
    /// <summary>
    /// Marked serializable. The two events are kept out of serialization through NonSerialized
    /// backing fields, so a deserialized instance starts with no subscribers.
    /// </summary>
    [Serializable]
    public class DfgStatus : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Lookup table for GetStatusDescription, nested as status group, then bit position, then
        /// bit value (0 or 1), then text. It is built once by the constructor. Each outer entry
        /// holds a single bit position, so lookups flatten every entry of the matching group.
        /// </summary>
        private List<KeyValuePair<DfgStatusType, List<KeyValuePair<int, List<KeyValuePair<byte, string>>>>>> _statusDescriptions;
        /// <summary>
        /// Selects which of the four stored bytes an operation works on.
        /// </summary>
        public enum DfgStatusType
        {
            StatusWord = 0,
            ErrorCode = 1,
            RaspberryStatus = 2,
            DfxStatus = 3,
            RaspberryHeader = 4,
            RaspberryCommand = 5
        }

        /// <summary>
        /// Reason returned by HasAnyDfxError; None is paired with a false result.
        /// </summary>
        public enum DfgErrorReason
        {
            None = 0,
            DriveError = 1,
            EmgStop = 2,
            LidOpen = 3,
        }

        /// <summary>
        /// Each member's value is the bit position (0 = least significant) of that flag within the
        /// status-word byte. SetStatus and GetStatus cast between the member and its position.
        /// </summary>
        public enum StatusWord
        {
            ReadyToSwitchOn = 0,
            SwitchedOn = 1,
            OperationEnabled = 2,
            Fault = 3,
            VoltageEnabled = 4,
            QuickStop = 5,
            SwitchOnDisable = 6,
            Warning = 7
        }

        /// <summary>
        /// Bit positions within the RaspberryStatus byte. SetStatus handles bits 0 to 5 in
        /// ascending order, then bit 7 before bit 6.
        /// </summary>
        public enum Raspberry
        {
            AllTypesOfWarnings = 0,
            OverloadWarning = 1,
            Standstill = 2,
            Pause = 3,
            HeavyLoadMode = 4,
            RedLed = 5,
            BlueLed = 6,
            TestStopedByDfg = 7,
            SpeedTargetReached = 8,
            TableFinished = 9,
            lowBattery = 10,
            mediumBattery = 11,
            hiBattery = 12,
            DynaWarning = 13,
            TableRepeats = 14
        }

        /// <summary>
        /// Bit positions within the DfxStatus byte. HasAnyDfxError reads DriveFail, EmgStop and Lid
        /// from here.
        /// </summary>
        public enum Dfx
        {
            Lid = 0,
            Button1 = 1,
            Button2 = 2,
            EmgStop = 3,
            EndSwitch0 = 4,
            EndSwitch1 = 5,
            DriveFail = 6,
            TableOk = 7,
            XilinxLocked = 8,
            DfgOnline = 9,
            BootWarning = 10,
            SignalError = 11,
            CanError = 12
        }

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raised by SetStatus once per changed bit, or once per changed error code, and on demand
        /// by SignalStatus.
        /// </summary>
        [field: NonSerialized]
        public event Events.EventHandlers.DynaStatusChangedEventHandler StatusChanged;

        /// <summary>
        /// Last value received for each status group. Each is zero after construction or
        /// ClearStatus, which makes the next SetStatus treat every set bit as changed.
        /// </summary>
        private byte _status, _errorCode, _raspberryStatus, _dfxStatus;
        /// <summary>
        /// Backing field for Paused. Apart from the public setter, only a flip of RaspberryStatus
        /// bit 3 changes it.
        /// </summary>
        private bool _paused;

        /// <summary>
        /// The setter is private, so the status word changes only through SetStatus or ClearStatus.
        /// The other bytes have public setters that skip change detection and raise only
        /// PropertyChanged.
        /// </summary>
        public byte Status
        {
            get => _status;
            private set
            {
                _status = value;
                OnPropertyChanged();
            }
        }
        public byte ErrorCode
        {
            get => _errorCode;
            set
            {
                _errorCode = value;
                OnPropertyChanged();
            }
        }

        public byte RaspberryStatus
        {
            get => _raspberryStatus;
            set
            {
                _raspberryStatus = value;
                OnPropertyChanged();
            }
        }

        public byte DfxStatus
        {
            get => _dfxStatus;
            set
            {
                _dfxStatus = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Owning unit. SetStatus calls into it for the standstill, LED, stop and fail bits, and
        /// Dispose sets it to null.
        /// </summary>
        public Unit Unit { get; private set; }
        /// <summary>
        /// Mirrors the pause bit (RaspberryStatus bit 3) and is set by SetStatus when that bit
        /// flips.
        /// </summary>
        public bool Paused
        {
            get => _paused;
            set
            {
                _paused = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The description table is built here, so GetStatusDescription works right after
        /// construction.
        /// </summary>
        public DfgStatus(Unit unit)
        {
            Unit = unit;
            GenerateStatusDescriptions();
        }

        /// <summary>
        /// Entry point for a new byte from the controller. In every group the stored byte is
        /// updated before any event fires, so handlers that call GetStatus already see the new
        /// value. Example for the safety inputs: stored 0x01 and incoming 0x48 give XOR 0x49. Bits
        /// 0, 3 and 6 are then reported in that order: bit 0 with value 0 (Lid closed), and bits 3
        /// and 6 with value 1.
        /// </summary>
        public void SetStatus(DfgStatusType statusType, byte statusValue)
        {
            // Shared by every branch. The board and safety-input loops reset it per bit, so a bit
            // whose case sets no text reports an empty string rather than the previous bit's text.
            var statusDesc = string.Empty;

            switch (statusType) {
                case DfgStatusType.StatusWord:
                    // A zero status word and a repeated value are both ignored, so the status word
                    // can only return to zero through ClearStatus. Example: stored 0x03 and
                    // incoming 0x07 give XOR 0x04, so only bit 2 is reported, as OperationEnabled
                    // with value 1.
                    if (statusValue != _status && statusValue > 0) {
                        var newStatus = (byte)(_status ^ statusValue);
                        Status = statusValue;
                        // Unlike the other groups, the text here names the flag only and does not
                        // change with the bit's new value; the value travels in the event instead.
                        for (var i = 0; i < 8; i++) {
                            if (IsBitSet(newStatus, i)) {
                                var pinValue = GetBitValue(statusValue, i);
                                switch (i) {
                                    case 0:
                                        statusDesc = "Ready to switch on";
                                        break;
                                    case 1:
                                        statusDesc = "Switched on";
                                        break;
                                    case 2:
                                        statusDesc = "Operation enabled";
                                        break;
                                    case 3:
                                        statusDesc = "Fault";
                                        break;
                                    case 4:
                                        statusDesc = "Voltage enabled";
                                        break;
                                    case 5:
                                        statusDesc = "Quick stop";
                                        break;
                                    case 6:
                                        statusDesc = "Switch on disabled";
                                        break;
                                    case 7:
                                        statusDesc = "Warning";
                                        break;
                                }
                                // The bit name comes from casting the loop index to StatusWord, so
                                // those enum values must stay equal to the bit positions.
                                var dsa = new DynaStatusEventArgs(DfgStatusType.StatusWord.ToString(), ((StatusWord)i).ToString(), pinValue, statusDesc);
                                OnStatusChanged(dsa);
                            }
                        }
                    }
                    break;

                case DfgStatusType.ErrorCode:
                    // Any different value is reported, including zero. The whole byte is passed as
                    // the event value, with an empty bit name.
                    if (statusValue != _errorCode) {
                        // Values from 0xA0 up are worded as warnings and lower ones as errors;
                        // both print the byte as two hex digits after FF. Example: 0xA3 gives
                        // FFA3: Warning A3, and 0x12 gives FF12: Error main number 12.
                        if (statusValue >= 0xa0) {
                            statusDesc = $"FF{statusValue:X2}: Warning {statusValue:X2}";
                        } else {
                            statusDesc = $"FF{statusValue:X2}: Error main number {statusValue:X2}";
                        }
                        var dsa = new DynaStatusEventArgs(DfgStatusType.ErrorCode.ToString(), "", statusValue, statusDesc);
                        // Stored before the event is raised so handlers see the new code.
                        ErrorCode = statusValue;
                        OnStatusChanged(dsa);
                    }
                    break;

                case DfgStatusType.RaspberryStatus:
                    if (statusValue != _raspberryStatus) {
                        // Changed bits of the board status byte. Bits 0 to 5 are walked upward
                        // here, and bits 7 and 6 in the second loop below.
                        var newStatus = (byte)(_raspberryStatus ^ statusValue);
                        RaspberryStatus = statusValue;
                        for (var i = 0x0; i < 0x6; i++) {
                            if (IsBitSet(newStatus, i)) {
                                statusDesc = string.Empty;
                                var pinValue = GetBitValue(statusValue, i);
                                switch (i) {
                                    case 0x0:
                                        statusDesc = pinValue == 1 ? "Output by all types of warning" : "No warning";
                                        break;

                                    case 0x1:
                                        statusDesc = pinValue == 1 ? "Overload warning" : "No overload";
                                        break;

                                    case 0x2:
                                        if (pinValue == 1) {
                                            // RaspberryStatus was already updated above, so this
                                            // reads the blue LED bit of the incoming byte, not the
                                            // previous one. If standstill and bit 6 both rise in
                                            // one update, RegisterOffset(false) is called here and
                                            // again in the second loop. This assumes Unit is still
                                            // set.
                                            if (GetStatus(DfgStatusType.RaspberryStatus, Raspberry.BlueLed) == 1) {
                                                Unit.RegisterOffset(false);
                                            }
                                            statusDesc = "Standstill";
                                        } else {
                                            statusDesc = "Running";
                                        }
                                        break;

                                    case 0x3:
                                        statusDesc = pinValue == 1 ? "Paused" : "Resumed";
                                        // Paused follows the bit directly. The logger is resolved
                                        // from Caliburn.Micro's IoC container on every flip of
                                        // this bit.
                                        Paused = pinValue == 1;
                                        var statusDebug = Paused ? "Paused" : "Running";
                                        IoC.Get<ILogger>().Info($"dynaSpeed is {statusDebug}");
                                        break;

                                    case 0x4:
                                        statusDesc = pinValue == 1 ? "Waiting heavy load confirmation" : "Run";
                                        break;

                                    case 0x5:
                                        statusDesc = pinValue == 1 ? "Red LED on or blinking" : "Red LED off";
                                        break;
                                }                                
                                var dsa = new DynaStatusEventArgs(DfgStatusType.RaspberryStatus.ToString(), ((Raspberry)i).ToString(), pinValue, statusDesc);
                                OnStatusChanged(dsa);
                            }
                        }

                        // Counts down, so the stop bit 7 is handled before the blue LED bit 6 when
                        // both flip in one update.
                        for (var i = 0x7; i > 0x5; i--) {
                            if (IsBitSet(newStatus, i)) {
                                statusDesc = string.Empty;
                                var pinValue = GetBitValue(statusValue, i);
                                switch (i) {
                                    case 0x6:
                                        // A steady blue LED calls RegisterOffset(false). Clearing
                                        // the bit, described as blinking, calls
                                        // RegisterOffset(true). Both calls assume Unit is still
                                        // set, that is, Dispose has not run.
                                        if (pinValue == 1) {
                                            Unit.RegisterOffset(false);
                                            statusDesc = "Blue LED on";
                                        } else {
                                            Unit.RegisterOffset(true);
                                            statusDesc = "Blue LED blinking";
                                        }
                                        break;

                                    case 0x7:
                                        statusDesc = pinValue == 1 ? "Test stopped by DFG" : "Test ok";
                                        // Only this branch checks Unit for null. The table is
                                        // deleted only when the stop bit rises while the unit is
                                        // online, is a DynaSpeedUnit, and reports
                                        // ShouldDeleteTable.
                                        if (pinValue == 1 && Unit != null && Unit.Status.HasFlag(UnitStatus.Online) && Unit is DynaSpeedUnit dynaSpeedUnit && 
                                            dynaSpeedUnit.ShouldDeleteTable) {
                                            dynaSpeedUnit.DeleteTable();
                                        }
                                        break;
                                }
                                
                                var dsa = new DynaStatusEventArgs(DfgStatusType.RaspberryStatus.ToString(), ((Raspberry)i).ToString(), pinValue, statusDesc);
                                OnStatusChanged(dsa);
                            }
                        }
                    }
                    break;

                case DfgStatusType.DfxStatus:
                    if (statusValue != _dfxStatus) {
                        // Changed safety-input bits, walked from 0 to 7.
                        var newStatus = (byte)(_dfxStatus ^ statusValue);
                        DfxStatus = statusValue;
                        for (var i = 0; i < 8; i++) {
                            if (IsBitSet(newStatus, i)) {
                                statusDesc = string.Empty;
                                var pinValue = GetBitValue(statusValue, i);
                                switch (i) {
                                    case 0:
                                        statusDesc = pinValue == 1 ? "Lid open" : "Lid closed";
                                        break;

                                    case 1:
                                        statusDesc = pinValue == 1 ? "Button 1 pressed" : "Button 1 unpressed";
                                        break;

                                    case 2:
                                        statusDesc = pinValue == 1 ? "Button 2 pressed" : "Button 2 unpressed";
                                        break;

                                    case 3:
                                        // Only a rising emergency stop gets text and side effects.
                                        // When the bit falls, the event still fires, with an empty
                                        // description.
                                        if (pinValue == 1) {
                                            statusDesc = "Emergency stop";
                                            // Ready and Updating are cleared on the unit's status
                                            // flags. Nothing in this class sets them again when
                                            // the bit falls.
                                            Unit.Status.ClearFlag(UnitStatus.Ready);
                                            Unit.Status.ClearFlag(UnitStatus.Updating);
                                        }
                                        break;

                                    case 4:
                                        statusDesc = pinValue == 1 ? "End switch 0 activated" : "End switch 0 deactivated";
                                        break;

                                    case 5:
                                        statusDesc = pinValue == 1 ? "End switch 1 activated" : "End switch 1 deactivated";
                                        break;

                                    case 6:
                                        // Same flag clearing as the emergency stop, but a falling
                                        // bit does get the text Drive ok.
                                        if (pinValue == 1) {
                                            Unit.Status.ClearFlag(UnitStatus.Ready);
                                            Unit.Status.ClearFlag(UnitStatus.Updating);
                                        }
                                        statusDesc = pinValue == 1 ? "Drive fail" : "Drive ok";
                                        break;

                                    case 7:
                                        statusDesc = pinValue == 1 ? "Table Ok" : "Table error";
                                        break;
                                }

                                // The bit name comes from casting the index to Dfx, so those enum
                                // values must match the bit positions.
                                var dsa = new DynaStatusEventArgs(DfgStatusType.DfxStatus.ToString(), ((Dfx)i).ToString(), pinValue, statusDesc);
                                OnStatusChanged(dsa);
                            }
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Returns the bit (0 or 1) named by status in the stored byte of the chosen group; status
        /// is unboxed to that group's enum. If anything in the try throws, the result is -1, which
        /// callers comparing with 1 treat as not set. The ErrorCode group has no case and always
        /// yields 0.
        /// </summary>
        public int GetStatus(DfgStatusType mainStatus, object status)
        {
            var result = 0;

            try {
                switch (mainStatus) {
                    case DfgStatusType.StatusWord:
                        var statusKey = (int)(StatusWord)status;
                        result = GetBitValue(_status, statusKey);
                        break;

                    case DfgStatusType.RaspberryStatus:
                        var rasPiStatus = (int)(Raspberry)status;
                        result = GetBitValue(_raspberryStatus, rasPiStatus);
                        break;

                    case DfgStatusType.DfxStatus:
                        var dfxStatus = (int)(Dfx)status;
                        result = GetBitValue(_dfxStatus, dfxStatus);
                        break;
                }
            }
            catch {
                // Any exception ends here, not only a failed cast.
                result = -1;
            }
            return result;
        }

        /// <summary>
        /// Looks up the text for a bit value in the table built by GenerateStatusDescriptions. Only
        /// the safety-input group queries the table. The status word and board groups compute a
        /// position but return an empty string, and ErrorCode also returns an empty string.
        /// </summary>
        public string GetStatusDescription(DfgStatusType statusType, object status, byte statusValue)
        {
            int pos;
            var result = "";

            switch (statusType) {
                case DfgStatusType.StatusWord:
                    pos = (int)(StatusWord)status;
                    break;

                case DfgStatusType.RaspberryStatus:
                    pos = (int)(Raspberry)status;
                    break;

                case DfgStatusType.DfxStatus:
                    pos = (int)(Dfx)status;
                    // Single needs exactly one match, so statusValue must be 0 or 1; any other
                    // value makes it throw. Example: Dfx.EmgStop with 1 returns Emergency stop
                    // pressed. The table wording can differ from the SetStatus texts, for example
                    // released versus unpressed for the buttons.
                    result = _statusDescriptions
                        .Where(dynaStatus => dynaStatus.Key == DfgStatusType.DfxStatus)
                        .SelectMany(_ => _.Value)
                        .Where(statusPosition => statusPosition.Key == pos)
                        .SelectMany(_ => _.Value)
                        .Where(description => description.Key == statusValue)
                        .Select(_ => _.Value)
                        .Single();
                    break;
            }

            return result;
        }

        /// <summary>
        /// Resets one stored byte to zero through its property, which raises PropertyChanged but
        /// never StatusChanged; Paused is left as is. Because change detection compares against the
        /// stored byte, calling SetStatus(DfxStatus, 0x41) after clearing reports both bit 0 and
        /// bit 6 as changed.
        /// </summary>
        public void ClearStatus(DfgStatusType statusType)
        {
            switch (statusType) {
                case DfgStatusType.StatusWord:
                    Status = 0;
                    break;
                case DfgStatusType.ErrorCode:
                    ErrorCode = 0;
                    break;
                case DfgStatusType.RaspberryStatus:
                    RaspberryStatus = 0;
                    break;
                case DfgStatusType.DfxStatus:
                    DfxStatus = 0;
                    break;
            }
        }

        /// <summary>
        /// Clears all four groups in turn, and each clear raises its own PropertyChanged.
        /// </summary>
        public void ClearAllStatuses()
        {
            ClearStatus(DfgStatusType.DfxStatus);
            ClearStatus(DfgStatusType.StatusWord);
            ClearStatus(DfgStatusType.ErrorCode);
            ClearStatus(DfgStatusType.RaspberryStatus);
        }

        /// <summary>
        /// Checks the stored safety inputs in a fixed priority: drive fail, then emergency stop,
        /// then lid. Example: a stored 0x49 has bits 0, 3 and 6 set and returns (true, DriveError),
        /// which hides the other two.
        /// </summary>
        public (bool result, DfgErrorReason reason) HasAnyDfxError()
        {
            if (GetStatus(DfgStatusType.DfxStatus, Dfx.DriveFail) == 1) {
                return (true, DfgErrorReason.DriveError);
            }
            if (GetStatus(DfgStatusType.DfxStatus, Dfx.EmgStop) == 1) {
                return (true, DfgErrorReason.EmgStop);
            }
            if (GetStatus(DfgStatusType.DfxStatus, Dfx.Lid) == 1) {
                return (true, DfgErrorReason.LidOpen);
            }
            return (false, DfgErrorReason.None);
        }

        /// <summary>
        /// Raises StatusChanged for the current pause or heavy-load bit from the stored byte, even
        /// though nothing changed. The texts match those SetStatus uses for the same bits. Any
        /// other member raises nothing.
        /// </summary>
        public void SignalStatus(Raspberry statusToSignal)
        {
            DynaStatusEventArgs dsa = null;

            switch (statusToSignal) {
                case Raspberry.Pause:
                    var paused = GetStatus(DfgStatusType.RaspberryStatus, Raspberry.Pause);
                    string statusDesc = paused == 1 ? "Paused" : "Resumed";
                    dsa = new DynaStatusEventArgs(DfgStatusType.RaspberryStatus.ToString(),
                        Raspberry.Pause.ToString(), paused, statusDesc);
                    break;
                case Raspberry.HeavyLoadMode:
                    var heavyLoadMode = GetStatus(DfgStatusType.RaspberryStatus, Raspberry.HeavyLoadMode);
                    string statusDescHeavy = heavyLoadMode == 1 ? "Waiting heavy load confirmation" : "Run";
                    dsa = new DynaStatusEventArgs(DfgStatusType.RaspberryStatus.ToString(),
                        Raspberry.HeavyLoadMode.ToString(), heavyLoadMode, statusDescHeavy);
                    break;
            }

            if (dsa != null) {
                OnStatusChanged(dsa);
            }
        }

        /// <summary>
        /// True when StatusChanged has no subscribers. In that case SetStatus still updates state
        /// and runs side effects, but its events reach no one.
        /// </summary>
        public bool MissingStatusChangedHandler()
        {
            return StatusChanged == null;
        }

        /// <summary>
        /// Only drops the Unit reference; subscribers and stored bytes are kept.
        /// </summary>
        public void Dispose()
        {
            Unit = null;
        }

        /// <summary>
        /// pos is 0 to 7 for a byte; shifting 1 left by pos selects that bit.
        /// </summary>
        private bool IsBitSet(byte b, int pos)
        {
            return (b & (1 << pos)) != 0;
        }

        /// <summary>
        /// Same test as IsBitSet, returned as 1 or 0 so it can serve as the event value and be
        /// compared with 1 by callers.
        /// </summary>
        private int GetBitValue(byte b, int pos)
        {
            return (b & (1 << pos)) != 0 ? 1 : 0;
        }

        /// <summary>
        /// Builds the description table. Each outer entry pairs a group with a single bit position
        /// and its texts for 0 and 1. Safety-input entries come from the initializer and board
        /// entries are appended after it. Several outer entries share a key, so lookups must
        /// flatten them rather than find one entry.
        /// </summary>
        private void GenerateStatusDescriptions()
        {
            _statusDescriptions = new List<KeyValuePair<DfgStatusType, List<KeyValuePair<int, List<KeyValuePair<byte, string>>>>>> {
                new KeyValuePair<DfgStatusType, List<KeyValuePair<int, List<KeyValuePair<byte, string>>>>>(DfgStatusType.DfxStatus, new List<KeyValuePair<int, List<KeyValuePair<byte, string>>>> {
                    new KeyValuePair<int, List<KeyValuePair<byte, string>>>(0, new List<KeyValuePair<byte, string>>
                    {
                        new KeyValuePair<byte, string>(0, "Lid closed"),
                        new KeyValuePair<byte, string>(1, "Lid open")
                    })
                }),
                new KeyValuePair<DfgStatusType, List<KeyValuePair<int, List<KeyValuePair<byte, string>>>>>(DfgStatusType.DfxStatus, new List<KeyValuePair<int, List<KeyValuePair<byte, string>>>> {
                    new KeyValuePair<int, List<KeyValuePair<byte, string>>>(1, new List<KeyValuePair<byte, string>>
                    {
                        new KeyValuePair<byte, string>(0, "Button 1 released"),
                        new KeyValuePair<byte, string>(1, "Button 1 pressed")
                    })
                }),
                new KeyValuePair<DfgStatusType, List<KeyValuePair<int, List<KeyValuePair<byte, string>>>>>(DfgStatusType.DfxStatus, new List<KeyValuePair<int, List<KeyValuePair<byte, string>>>> {
                    new KeyValuePair<int, List<KeyValuePair<byte, string>>>(2, new List<KeyValuePair<byte, string>>
                    {
                        new KeyValuePair<byte, string>(0, "Button 2 released"),
                        new KeyValuePair<byte, string>(1, "Button 2 pressed")
                    })
                }),
                new KeyValuePair<DfgStatusType, List<KeyValuePair<int, List<KeyValuePair<byte, string>>>>>(DfgStatusType.DfxStatus, new List<KeyValuePair<int, List<KeyValuePair<byte, string>>>> {
                    new KeyValuePair<int, List<KeyValuePair<byte, string>>>(3, new List<KeyValuePair<byte, string>>
                    {
                        new KeyValuePair<byte, string>(0, "Emergency stop released"),
                        new KeyValuePair<byte, string>(1, "Emergency stop pressed")
                    })
                }),
                new KeyValuePair<DfgStatusType, List<KeyValuePair<int, List<KeyValuePair<byte, string>>>>>(DfgStatusType.DfxStatus, new List<KeyValuePair<int, List<KeyValuePair<byte, string>>>> {
                    new KeyValuePair<int, List<KeyValuePair<byte, string>>>(4, new List<KeyValuePair<byte, string>>
                    {
                        new KeyValuePair<byte, string>(0, "End switch 0 deactivated"),
                        new KeyValuePair<byte, string>(1, "End switch 0 activated")
                    })
                }),
                new KeyValuePair<DfgStatusType, List<KeyValuePair<int, List<KeyValuePair<byte, string>>>>>(DfgStatusType.DfxStatus, new List<KeyValuePair<int, List<KeyValuePair<byte, string>>>> {
                    new KeyValuePair<int, List<KeyValuePair<byte, string>>>(5, new List<KeyValuePair<byte, string>>
                    {
                        new KeyValuePair<byte, string>(0, "End switch 1 deactivated"),
                        new KeyValuePair<byte, string>(1, "End switch 1 activated")
                    })
                }),
                new KeyValuePair<DfgStatusType, List<KeyValuePair<int, List<KeyValuePair<byte, string>>>>>(DfgStatusType.DfxStatus, new List<KeyValuePair<int, List<KeyValuePair<byte, string>>>> {
                    new KeyValuePair<int, List<KeyValuePair<byte, string>>>(6, new List<KeyValuePair<byte, string>>
                    {
                        new KeyValuePair<byte, string>(0, "Drive ok"),
                        new KeyValuePair<byte, string>(1, "Drive fail")
                    })
                }),
                new KeyValuePair<DfgStatusType, List<KeyValuePair<int, List<KeyValuePair<byte, string>>>>>(DfgStatusType.DfxStatus, new List<KeyValuePair<int, List<KeyValuePair<byte, string>>>> {
                    new KeyValuePair<int, List<KeyValuePair<byte, string>>>(7, new List<KeyValuePair<byte, string>>
                    {
                        new KeyValuePair<byte, string>(0, "Table error"),
                        new KeyValuePair<byte, string>(1, "Table Ok")
                    })
                })
            };

            _statusDescriptions.Add(new KeyValuePair<DfgStatusType, List<KeyValuePair<int, List<KeyValuePair<byte, string>>>>>(DfgStatusType.RaspberryStatus, new List<KeyValuePair<int, List<KeyValuePair<byte, string>>>> {
                new KeyValuePair<int, List<KeyValuePair<byte, string>>>(0, new List<KeyValuePair<byte, string>>
                {
                    new KeyValuePair<byte, string>(0, "No warnings"),
                    new KeyValuePair<byte, string>(1, "Output by all types of warning"),
                })
            }));

            _statusDescriptions.Add(new KeyValuePair<DfgStatusType, List<KeyValuePair<int, List<KeyValuePair<byte, string>>>>>(DfgStatusType.RaspberryStatus, new List<KeyValuePair<int, List<KeyValuePair<byte, string>>>> {
                new KeyValuePair<int, List<KeyValuePair<byte, string>>>(1, new List<KeyValuePair<byte, string>>
                {
                    new KeyValuePair<byte, string>(0, "No Overload"),
                    new KeyValuePair<byte, string>(1, "Overload warning")
                })
            }));

            _statusDescriptions.Add(new KeyValuePair<DfgStatusType, List<KeyValuePair<int, List<KeyValuePair<byte, string>>>>>(DfgStatusType.RaspberryStatus, new List<KeyValuePair<int, List<KeyValuePair<byte, string>>>> {
                new KeyValuePair<int, List<KeyValuePair<byte, string>>>(2, new List<KeyValuePair<byte, string>>
                {
                    new KeyValuePair<byte, string>(0, "Running"),
                    new KeyValuePair<byte, string>(1, "Standing still")
                })
            }));

            _statusDescriptions.Add(new KeyValuePair<DfgStatusType, List<KeyValuePair<int, List<KeyValuePair<byte, string>>>>>(DfgStatusType.RaspberryStatus, new List<KeyValuePair<int, List<KeyValuePair<byte, string>>>> {
                new KeyValuePair<int, List<KeyValuePair<byte, string>>>(3, new List<KeyValuePair<byte, string>>
                {
                    new KeyValuePair<byte, string>(0, "Resumed"),
                    new KeyValuePair<byte, string>(1, "Paused")
                })
            }));

            _statusDescriptions.Add(new KeyValuePair<DfgStatusType, List<KeyValuePair<int, List<KeyValuePair<byte, string>>>>>(DfgStatusType.RaspberryStatus, new List<KeyValuePair<int, List<KeyValuePair<byte, string>>>> {
                new KeyValuePair<int, List<KeyValuePair<byte, string>>>(4, new List<KeyValuePair<byte, string>>
                {
                    new KeyValuePair<byte, string>(0, "Can run"),
                    new KeyValuePair<byte, string>(1, "Waiting heavy load confirmation")
                })
            }));

            _statusDescriptions.Add(new KeyValuePair<DfgStatusType, List<KeyValuePair<int, List<KeyValuePair<byte, string>>>>>(DfgStatusType.RaspberryStatus, new List<KeyValuePair<int, List<KeyValuePair<byte, string>>>> {
                new KeyValuePair<int, List<KeyValuePair<byte, string>>>(5, new List<KeyValuePair<byte, string>>
                {
                    new KeyValuePair<byte, string>(0, "Red LED off"),
                    new KeyValuePair<byte, string>(1, "Red LED on or blinking")
                })
            }));

            _statusDescriptions.Add(new KeyValuePair<DfgStatusType, List<KeyValuePair<int, List<KeyValuePair<byte, string>>>>>(DfgStatusType.RaspberryStatus, new List<KeyValuePair<int, List<KeyValuePair<byte, string>>>> {
                new KeyValuePair<int, List<KeyValuePair<byte, string>>>(6, new List<KeyValuePair<byte, string>>
                {
                    new KeyValuePair<byte, string>(0, "Blue LED blinking"),
                    new KeyValuePair<byte, string>(1, "Blue LED on")
                })
            }));

            _statusDescriptions.Add(new KeyValuePair<DfgStatusType, List<KeyValuePair<int, List<KeyValuePair<byte, string>>>>>(DfgStatusType.RaspberryStatus, new List<KeyValuePair<int, List<KeyValuePair<byte, string>>>> {
                new KeyValuePair<int, List<KeyValuePair<byte, string>>>(7, new List<KeyValuePair<byte, string>>
                {
                    new KeyValuePair<byte, string>(0, "Test ok"),
                    new KeyValuePair<byte, string>(1, "Test stopped by DFG")
                })
            }));
        }

        /// <summary>
        /// Null-conditional invoke, so raising with no subscribers does nothing. It is virtual, so
        /// subclasses can intercept it.
        /// </summary>
        protected virtual void OnStatusChanged(DynaStatusEventArgs args)
        {
            StatusChanged?.Invoke(this, args);
        }

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so each setter raises the right
        /// property without passing it.
        /// </summary>
        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
