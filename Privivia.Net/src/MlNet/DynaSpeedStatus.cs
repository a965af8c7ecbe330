/*
 * Keeps the last known value of four status bytes reported by a device: a status word, an error
 * code, a Raspberry status byte and a Dfx status byte. SetStatus compares each new byte with the
 * stored one using XOR, stores the new byte first, and then raises a StatusChanged event for every
 * bit that differs, with a readable description. Along the way it updates Paused, registers
 * offsets on the Unit and clears its Ready and Updating flags. GetStatus, HasAnyDfxError and
 * SignalStatus read single bits back from the stored bytes. GetStatusDescription looks up Dfx
 * texts in a table that the constructor builds once.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Privivia.Common.Annotations;

namespace Privivia.Net.MlNet
{
    /// <summary>
    /// Marked serializable; the two events use field-targeted NonSerialized, so their handlers are
    /// left out of binary serialization and a deserialized instance starts with no subscribers.
    /// </summary>
    [Serializable]
    public class DynaSpeedStatus : INotifyPropertyChanged
    {
        /// <summary>
        /// Selects which stored byte SetStatus, GetStatus, GetStatusDescription and ClearStatus
        /// work on.
        /// </summary>
        public enum DynaStatusTypes
        {
            StatusWord,
            ErrorCode,
            RaspberryStatus,
            DfxStatus
        }

        /// <summary>
        /// Each member's numeric value is used as its bit index in DfxStatus, so Lid is bit 0 and
        /// TableOk is bit 7. Reordering the members changes which bit every lookup and event name
        /// refers to.
        /// </summary>
        public enum Dfx
        {
            Lid,
            Button1,
            Button2,
            EmgStop,
            EndSwitch0,
            EndSwitch1,
            DriveFail,
            TableOk
        }

        /// <summary>
        /// The member order gives the bit index in RaspberryStatus, from AllTypesOfWarnings at bit
        /// 0 to TestStopedByDfg at bit 7. SetStatus casts the loop index to this enum to name the
        /// bit in each event.
        /// </summary>
        public enum Raspberry
        {
            AllTypesOfWarnings,
            OverloadWarning,
            Standstill,
            Pause,
            HeavyLoadMode,
            RedLed,
            BlueLed,
            TestStopedByDfg
        }

        /// <summary>
        /// The member order gives the bit index in the status word; SetStatus turns the changed bit
        /// index i into the event's name with (StatusWord)i.
        /// </summary>
        public enum StatusWord
        {
            ReadyToSwitchOn,
            SwitchedOn,
            OperationEnabled,
            Fault,
            VoltageEnabled,
            QuickStop,
            SwitchOnDisable,
            Warning
        }
        
        /// <summary>
        /// A three-level table: status type, then bit position, then bit value (0 or 1), then text.
        /// Each outer entry holds a single bit, so the same status type appears as the key many
        /// times. Only the DfxStatus entries are ever read, by GetStatusDescription.
        /// </summary>
        private List<KeyValuePair<DynaStatusTypes, List<KeyValuePair<int, List<KeyValuePair<byte, string>>>>>> _statusDescriptions;
        /// <summary>
        /// These backing fields hold the last byte stored for each status type. SetStatus compares
        /// against them directly to find changed bits. All of them start at 0, so the first report
        /// of 0 raises nothing.
        /// </summary>
        private byte _status;
        private byte _errorCode;
        private byte _raspberryStatus;
        private byte _dfxStatus;
        private bool _paused;

        /// <summary>
        /// The setter is private, so this byte changes only through SetStatus and ClearStatus. Each
        /// change raises PropertyChanged.
        /// </summary>
        public byte Status
        {
            get { return _status; }
            private set
            {
                _status = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The setter is public; a value written here directly becomes the baseline for SetStatus,
        /// which then raises no event when the device reports that same code.
        /// </summary>
        public byte ErrorCode
        {
            get { return _errorCode; }
            set
            {
                _errorCode = value;
                OnPropertyChanged();
            }
        }

        public byte RaspberryStatus
        {
            get { return _raspberryStatus; }
            set
            {
                _raspberryStatus = value;
                OnPropertyChanged();
            }
        }

        public byte DfxStatus
        {
            get { return _dfxStatus; }
            set
            {
                _dfxStatus = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The unit whose offset registration and status flags SetStatus updates in reaction to
        /// Raspberry and Dfx bits.
        /// </summary>
        public Unit Unit { get; private set; }
        
        /// <summary>
        /// SetStatus sets this from Raspberry bit 3 only when that bit changes. Writing it directly
        /// does not touch the stored Raspberry byte.
        /// </summary>
        public bool Paused
        {
            get { return _paused; }
            set
            {
                _paused = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The unit is not checked for null; a null unit fails only once SetStatus reaches a branch
        /// that calls Unit.
        /// </summary>
        public DynaSpeedStatus(Unit unit)
        {
            Unit = unit;
            GenerateStatusDescriptions();
        }

        /// <summary>
        /// Entry point for new device bytes. For bit-field types it raises one StatusChanged per
        /// changed bit, in bit order, except for Raspberry bits 6 and 7, which come last in the
        /// order 7 then 6. For ErrorCode it raises a single event for the whole byte. A value equal
        /// to the stored one raises nothing, and handlers run synchronously inside this call.
        /// </summary>
        public void SetStatus(DynaStatusTypes statusType, byte statusValue)
        {
            // Shared by every bit in the loops; the Raspberry and Dfx loops reset it per bit,
            // while the StatusWord switch assigns it for every index 0 to 7.
            var desc = string.Empty;
            DynaStatusEventArgs args = null;

            switch (statusType)
            {
                case DynaStatusTypes.StatusWord:
                    // Skipping identical values keeps repeated reports of an unchanged byte from
                    // producing events.
                    if (statusValue != _status)
                    {
                        // Get different status and compare them.
                        var sum = (byte)(_status ^ statusValue);
                        // Stored before any event is raised, so handlers that read Status or call
                        // GetStatus already see the new byte. Example of the XOR above: old 0x05
                        // and new 0x06 give 0x03, so bits 0 and 1 are reported, bit 0 with value 0
                        // and bit 1 with value 1.
                        Status = statusValue;

                        // Raise event foreach different bit status.
                        for (var i = 0; i < 8; i++)
                        {
                            var bitChanged = IsBitSet(sum, i);

                            if (bitChanged)
                            {
                                // This is the bit's new value. The descriptions below do not
                                // depend on it, so the event's value field is what tells
                                // subscribers whether the bit turned on or off.
                                var status = GetBitValue(statusValue, i);

                                switch (i)
                                {
                                    case 0:
                                        desc = "Ready to switch on";
                                        break;
                                    case 1:
                                        desc = "Switched on";
                                        break;
                                    case 2:
                                        desc = "Operation enabled";
                                        break;
                                    case 3:
                                        desc = "Fault";
                                        break;
                                    case 4:
                                        desc = "Voltage enabled";
                                        break;
                                    case 5:
                                        desc = "Quick stop";
                                        break;
                                    case 6:
                                        desc = "Switch on disabled";
                                        break;
                                    case 7:
                                        desc = "Warning";
                                        break;
                                }

                                // The bit name comes from casting the index to StatusWord, which
                                // relies on the enum order matching the bit layout.
                                args = new DynaStatusEventArgs(DynaStatusTypes.StatusWord.ToString(), ((StatusWord)i).ToString(), status, desc);
                                OnStatusChanged(args);
                            }
                        }
                    }
                    break;

                case DynaStatusTypes.ErrorCode:
                    if (statusValue != _errorCode)
                    {
                        // 160 is 0xA0, so codes A0 to FF are formatted as warnings and lower codes
                        // as errors. Example: 0xA3 gives "FFA3: Warning A3" and 0x21 gives "FF21:
                        // Error main number 21".
                        if (statusValue >= 160)
                            desc = $"FF{statusValue:X2}: Warning {statusValue:X2}";
                        else
                            desc = $"FF{statusValue:X2}: Error main number {statusValue:X2}";

                        // The error code has no bit breakdown, so the bit name is empty and the
                        // value carried is the whole byte.
                        args = new DynaStatusEventArgs(DynaStatusTypes.ErrorCode.ToString(), "", statusValue, desc);

                        // Stored before the event is raised, matching the order of the bit-field
                        // cases.
                        ErrorCode = statusValue;
                        OnStatusChanged(args);
                    }
                    break;

                case DynaStatusTypes.RaspberryStatus:
                    if (statusValue != _raspberryStatus)
                    {
                        // Get different status and compare them.
                        var sum = (byte) (_raspberryStatus ^ statusValue);

                        // Must happen before the loops, because the Standstill branch calls
                        // GetStatus for BlueLed, and that reads the stored byte. This way it sees
                        // bit 6 of the new value.
                        RaspberryStatus = statusValue;

                        // Raise event foreach different bit status.
                        for (var i = 0; i < 6; i++)
                        {
                            var bitChanged = IsBitSet(sum, i);

                            if (bitChanged)
                            {
                                // Reset per bit so that a case assigning no text cannot carry over
                                // the previous bit's description.
                                desc = string.Empty;
                                var value = GetBitValue(statusValue, i);
                                switch (i)
                                {
                                    case 0:
                                        desc = value == 1 ? "Output by all types of warning" : "No warning";
                                        break;
                                    case 1:
                                        desc = value == 1 ? "Overload warning" : "No overload";
                                        break;
                                    case 2:
                                        if (value == 1)
                                        {
                                            // Reads BlueLed from the already updated byte.
                                            // Example: going from 0x00 to 0x44 sets Standstill and
                                            // BlueLed together, so RegisterOffset(false) runs here
                                            // and again for bit 6 in the second loop.
                                            if (GetStatus(DynaStatusTypes.RaspberryStatus, Raspberry.BlueLed) == 1)
                                                Unit.RegisterOffset(false);
                                            desc = "Standstill";
                                        }
                                        else
                                        {
                                            desc = "Running";
                                        }
                                        break;
                                    case 3:
                                        desc = value == 1 ? "Paused" : "Resumed";
                                        // Paused is updated, and its PropertyChanged raised,
                                        // before the StatusChanged event for this bit.
                                        Paused = value == 1;
                                        break;
                                    case 4:
                                        desc = value == 1 ? "Waiting heavy load confirmation" : "Run";
                                        break;
                                    case 5:
                                        desc = value == 1 ? "Red LED on or blinking" : "Red LED off";
                                        break;
                                }

                                args = new DynaStatusEventArgs(DynaStatusTypes.RaspberryStatus.ToString(), ((Raspberry)i).ToString(), value, desc);
                                OnStatusChanged(args);
                            }
                        }

                        // Walks down from bit 7 to bit 6, so the TestStopedByDfg event is raised
                        // before the BlueLed event.
                        for (var i = 7; i > 5; i--)
                        {
                            var bitChanged = IsBitSet(sum, i);

                            if (bitChanged)
                            {
                                desc = string.Empty;
                                var value = GetBitValue(statusValue, i);
                                switch (i)
                                {
                                    case 6:
                                        // Every change of bit 6 registers an offset: false when it
                                        // turns on, true when it turns off.
                                        if (value == 1)
                                        {
                                            Unit.RegisterOffset(false); // Not Blue bling
                                            desc = "Blue LED on";
                                        }
                                        else
                                        {
                                            Unit.RegisterOffset(true); // Blue bling
                                            desc = "Blue LED blinking";
                                        }
                                        break;
                                    case 7:
                                        desc = value == 1 ? "Test stopped by DFG" : "Test ok";
                                        break;
                                }

                                // The enum cast again depends on the Raspberry member order for
                                // bits 6 and 7.
                                args = new DynaStatusEventArgs(DynaStatusTypes.RaspberryStatus.ToString(), ((Raspberry)i).ToString(), value, desc);
                                OnStatusChanged(args);
                            }
                        }

                    }
                    break;

                case DynaStatusTypes.DfxStatus:
                    if (statusValue != _dfxStatus)
                    {
                        // Get different status and compare them.
                        var sum = (byte)(_dfxStatus ^ statusValue);

                        // Stored before the events, so handlers calling HasAnyDfxError get the new
                        // state.
                        DfxStatus = statusValue;

                        // Raise event foreach different bit status.
                        for (var i = 0; i < 8; i++)
                        {
                            var bitChanged = IsBitSet(sum, i);

                            if (bitChanged)
                            {
                                desc = string.Empty;
                                var value = GetBitValue(statusValue, i);
                                switch (i)
                                {
                                    case 0:
                                        desc = value == 1 ? "Lid open" : "Lid closed";
                                        break;
                                    case 1:
                                        desc = value == 1 ? "Button 1 pressed" : "Button 1 unpressed";
                                        break;
                                    case 2:
                                        desc = value == 1 ? "Button 2 pressed" : "Button 2 unpressed";
                                        break;
                                    // Only the set case assigns a text. When the emergency stop
                                    // bit goes to 0, desc stays empty from the reset above, and
                                    // the event is still raised.
                                    case 3:
                                        if (value == 1)
                                        {
                                            desc = "Emergency stop";
                                            // Ready and Updating are only cleared here; nothing in
                                            // this class sets them back when the bit returns to 0.
                                            Unit.Status.ClearFlag(UnitStatus.Ready);
                                            Unit.Status.ClearFlag(UnitStatus.Updating);
                                        }
                                        break;
                                    case 4:
                                        desc = value == 1 ? "End switch 0 activated" : "End switch 0 deactivated";
                                        break;
                                    case 5:
                                        desc = value == 1 ? "End switch 1 activated" : "End switch 1 deactivated";
                                        break;
                                    case 6:
                                        // A drive fail clears the same two unit flags as the
                                        // emergency stop before its event is raised.
                                        if (value == 1)
                                        {
                                            Unit.Status.ClearFlag(UnitStatus.Ready);
                                            Unit.Status.ClearFlag(UnitStatus.Updating);
                                        }
                                        desc = value == 1 ? "Drive fail" : "Drive ok";
                                        break;
                                    case 7:
                                        desc = value == 1 ? "Table Ok" : "Table error";
                                        break;
                                }

                                // Uses the same pattern as the other types: the type name, the Dfx
                                // member name taken from the bit index, the new bit value and the
                                // text.
                                args = new DynaStatusEventArgs(DynaStatusTypes.DfxStatus.ToString(), ((Dfx)i).ToString(), value, desc);
                                OnStatusChanged(args);
                            }
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Get value (0 or 1) of status.
        /// </summary>
        /// <param name="mainStatus">Main status type.</param>
        /// <param name="status">Status object.</param>
        /// <returns>Status value (0 or 1). If method can't find the respective status return -1.</returns>
        public int GetStatus(DynaStatusTypes mainStatus, object status)
        {
            // Stays 0 when mainStatus is ErrorCode or not handled by the switch, so those types
            // return 0 rather than -1.
            var statusValue = 0;
            var statusPos = 0;

            // Unboxing status as the wrong enum type, for example a Raspberry value with
            // DfxStatus, throws InvalidCastException. A null status also throws. Either way the
            // catch turns it into -1.
            try
            {
                switch (mainStatus)
                {
                    case DynaStatusTypes.StatusWord:
                        statusPos = (int)(StatusWord)status;
                        statusValue = GetBitValue(_status, statusPos);
                        break;

                    case DynaStatusTypes.RaspberryStatus:
                        statusPos = (int)(Raspberry)status;
                        statusValue = GetBitValue(_raspberryStatus, statusPos);
                        break;

                    case DynaStatusTypes.DfxStatus:
                        statusPos = (int)(Dfx)status;
                        statusValue = GetBitValue(_dfxStatus, statusPos);
                        break;
                }
            }
            catch
            {
                return -1;
            }

            return statusValue;
        }

        /// <summary>
        /// Only DfxStatus produces text. For StatusWord and RaspberryStatus the position is
        /// computed but the result stays empty, and ErrorCode also returns empty. The texts come
        /// from the table, not from the switches in SetStatus, so changing one does not change the
        /// other.
        /// </summary>
        public string GetStatusDescription(DynaStatusTypes statusType, object status, byte statusValue)
        {
            var desc = "";
            var pos = 0;

            switch (statusType)
            {
                case DynaStatusTypes.StatusWord:
                    // Casting a boxed value of a different enum type throws InvalidCastException,
                    // which this method does not catch.
                    pos = (int) (StatusWord) status;
                    break;
                case DynaStatusTypes.RaspberryStatus:
                    pos = (int) (Raspberry) status;
                    break;
                case DynaStatusTypes.DfxStatus:
                    pos = (int) (Dfx) status;

                    // Filters the outer entries to DfxStatus, flattens their bit entries, keeps
                    // the one at pos, flattens its value entries and keeps the one equal to
                    // statusValue. Example: (DfxStatus, Dfx.Button1, 1) gives pos 1 and then
                    // "Button 1 pressed".
                    var dynaStatusDescription =
                        _statusDescriptions
                            .Where(dynaStatus => dynaStatus.Key == DynaStatusTypes.DfxStatus)
                            .SelectMany(dynaStatus => dynaStatus.Value)
                            .Where(b => b.Key == pos)
                            .SelectMany(b => b.Value)
                            .Where(description => description.Key == statusValue);

                    // Single throws InvalidOperationException when nothing matches, for example a
                    // statusValue of 2. It also throws when two table entries share the same bit
                    // and value.
                    desc = dynaStatusDescription.Select(description => description.Value).Single();
                    break;
            }

            return desc;
        }

        /// <summary>
        /// Zeroes the stored byte through its property, so PropertyChanged is raised but no
        /// StatusChanged events are. Paused and the Unit are left as they are. Afterwards the next
        /// SetStatus compares against 0, so every set bit in the next report is treated as changed.
        /// </summary>
        public void ClearStatus(DynaStatusTypes statusType)
        {
            switch (statusType)
            {
                case DynaStatusTypes.StatusWord:
                    Status = 0;
                    break;
                case DynaStatusTypes.ErrorCode:
                    ErrorCode = 0;
                    break;
                case DynaStatusTypes.RaspberryStatus:
                    RaspberryStatus = 0;
                    break;
                case DynaStatusTypes.DfxStatus:
                    DfxStatus = 0;
                    break;
            }
        }

        /// <summary>
        /// PropertyChanged notifications follow this order: Dfx, StatusWord, ErrorCode, then
        /// Raspberry.
        /// </summary>
        public void ClearAllStatuses()
        {
            ClearStatus(DynaStatusTypes.DfxStatus);
            ClearStatus(DynaStatusTypes.StatusWord);
            ClearStatus(DynaStatusTypes.ErrorCode);
            ClearStatus(DynaStatusTypes.RaspberryStatus);

        }

        /// <summary>
        /// Reads only the stored Dfx byte, so it reflects the last SetStatus or ClearStatus. It
        /// returns true if the drive fail, emergency stop or lid bit is 1. End switches, buttons
        /// and TableOk are not considered.
        /// </summary>
        public bool HasAnyDfxError()
        {
            // Check if some error
            if (GetStatus(DynaStatusTypes.DfxStatus, Dfx.DriveFail) == 1)
                return true;
            if (GetStatus(DynaStatusTypes.DfxStatus, Dfx.EmgStop) == 1)
                return true;
            if (GetStatus(DynaStatusTypes.DfxStatus, Dfx.Lid) == 1)
                return true;
            return false;
        }

        /// <summary>
        /// Raises a StatusChanged event for the current Pause or HeavyLoadMode bit from the stored
        /// byte, whether or not the bit has changed. Its text matches SetStatus. Every other member
        /// falls through with args still null, so nothing is raised for it.
        /// </summary>
        public void SignalStatus(Raspberry statusToSignal)
        {
            DynaStatusEventArgs args = null;

            switch (statusToSignal)
            {
                case Raspberry.Pause:
                    var pauseStatus = GetStatus(DynaStatusTypes.RaspberryStatus, Raspberry.Pause);

                    var pauseDesc = pauseStatus == 1 ? "Paused" : "Resumed";

                    args = new DynaStatusEventArgs(DynaStatusTypes.RaspberryStatus.ToString(), Raspberry.Pause.ToString(), pauseStatus, pauseDesc);
                    break;
                case Raspberry.HeavyLoadMode:
                    var loadModeStatus = GetStatus(DynaStatusTypes.RaspberryStatus, Raspberry.HeavyLoadMode);

                    var loadModeDesc = loadModeStatus == 1 ? "Waiting heavy load confirmation" : "Run";

                    args = new DynaStatusEventArgs(DynaStatusTypes.RaspberryStatus.ToString(), Raspberry.HeavyLoadMode.ToString(), loadModeStatus, loadModeDesc);
                    break;
                case Raspberry.AllTypesOfWarnings:
                    break;
                case Raspberry.OverloadWarning:
                    break;
                case Raspberry.Standstill:
                    break;
                case Raspberry.RedLed:
                    break;
                case Raspberry.BlueLed:
                    break;
                case Raspberry.TestStopedByDfg:
                    break;
                default:
                    break;
            }

            if (args != null)
            {
                OnStatusChanged(args);
            }
        }

        /// <summary>
        /// The field target puts NonSerialized on the compiler-generated delegate field, since the
        /// attribute cannot be applied to the event itself.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// True when no StatusChanged handler is attached, in which case SetStatus still updates
        /// state but its events go nowhere.
        /// </summary>
        public bool MissingStatusChangedHadler()
        {
            return StatusChanged == null;
        }

        [field: NonSerialized]
        public event DynaStatusChangedEventHandler StatusChanged;

        /// <summary>
        /// Builds a mask with 1 shifted left by pos. For a byte, only positions 0 to 7 can be set.
        /// Example: b = 0x44 and pos 6 give mask 0x40, so the result is true.
        /// </summary>
        private bool IsBitSet(byte b, int pos)
        {
            return (b & (1 << pos)) != 0;
        }

        /// <summary>
        /// Same mask test as IsBitSet, but returned as 0 or 1 so it can be stored directly as the
        /// event value and compared with 1.
        /// </summary>
        private int GetBitValue(byte b, int pos)
        {
            return (b & (1 << pos)) == 0 ? 0 : 1;
        }

        /// <summary>
        /// Called once from the constructor. Each entry pairs a status type with one bit and its
        /// two texts. The Dfx entries are the only ones GetStatusDescription reads, and because its
        /// query flattens all entries of a type, a second entry with the same type, bit and value
        /// would make that lookup throw.
        /// </summary>
        private void GenerateStatusDescriptions()
        {
            _statusDescriptions = new List<KeyValuePair<DynaStatusTypes, List<KeyValuePair<int, List<KeyValuePair<byte, string>>>>>>
            {
                new KeyValuePair<DynaStatusTypes, List<KeyValuePair<int, List<KeyValuePair<byte, string>>>>>(
                    DynaStatusTypes.DfxStatus, new List<KeyValuePair<int, List<KeyValuePair<byte, string>>>>
                    {
                        new KeyValuePair<int, List<KeyValuePair<byte, string>>>((int)Dfx.Lid, new List<KeyValuePair<byte, string>>
                        {
                            new KeyValuePair<byte, string>(0, "Lid closed"),
                            new KeyValuePair<byte, string>(1, "Lid open"),
                        }),
                    }),
                new KeyValuePair<DynaStatusTypes, List<KeyValuePair<int, List<KeyValuePair<byte, string>>>>>(
                    DynaStatusTypes.DfxStatus, new List<KeyValuePair<int, List<KeyValuePair<byte, string>>>>
                    {
                        new KeyValuePair<int, List<KeyValuePair<byte, string>>>((int)Dfx.Button1, new List<KeyValuePair<byte, string>>
                        {
                            new KeyValuePair<byte, string>(0, "Button 1 released"),
                            new KeyValuePair<byte, string>(1, "Button 1 pressed"),
                        }),
                    }),
                new KeyValuePair<DynaStatusTypes, List<KeyValuePair<int, List<KeyValuePair<byte, string>>>>>(
                    DynaStatusTypes.DfxStatus, new List<KeyValuePair<int, List<KeyValuePair<byte, string>>>>
                    {
                        new KeyValuePair<int, List<KeyValuePair<byte, string>>>((int)Dfx.Button2, new List<KeyValuePair<byte, string>>
                        {
                            new KeyValuePair<byte, string>(0, "Button 2 released"),
                            new KeyValuePair<byte, string>(1, "Button 2 pressed"),
                        }),
                    }),
                new KeyValuePair<DynaStatusTypes, List<KeyValuePair<int, List<KeyValuePair<byte, string>>>>>(
                    DynaStatusTypes.DfxStatus, new List<KeyValuePair<int, List<KeyValuePair<byte, string>>>>
                    {
                        new KeyValuePair<int, List<KeyValuePair<byte, string>>>((int)Dfx.EmgStop, new List<KeyValuePair<byte, string>>
                        {
                            new KeyValuePair<byte, string>(0, "Emergency stop released"),
                            new KeyValuePair<byte, string>(1, "Emergency stop pressed"),
                        }),
                    }),
                new KeyValuePair<DynaStatusTypes, List<KeyValuePair<int, List<KeyValuePair<byte, string>>>>>(
                    DynaStatusTypes.DfxStatus, new List<KeyValuePair<int, List<KeyValuePair<byte, string>>>>
                    {
                        new KeyValuePair<int, List<KeyValuePair<byte, string>>>((int)Dfx.EndSwitch0, new List<KeyValuePair<byte, string>>
                        {
                            new KeyValuePair<byte, string>(0, "End switch 0 deactivated"),
                            new KeyValuePair<byte, string>(1, "End switch 0 activated"),
                        }),
                    }),
                new KeyValuePair<DynaStatusTypes, List<KeyValuePair<int, List<KeyValuePair<byte, string>>>>>(
                    DynaStatusTypes.DfxStatus, new List<KeyValuePair<int, List<KeyValuePair<byte, string>>>>
                    {
                        new KeyValuePair<int, List<KeyValuePair<byte, string>>>((int)Dfx.EndSwitch1, new List<KeyValuePair<byte, string>>
                        {
                            new KeyValuePair<byte, string>(0, "End switch 1 deactivated"),
                            new KeyValuePair<byte, string>(1, "End switch 1 activated"),
                        }),
                    }),
                new KeyValuePair<DynaStatusTypes, List<KeyValuePair<int, List<KeyValuePair<byte, string>>>>>(
                    DynaStatusTypes.DfxStatus, new List<KeyValuePair<int, List<KeyValuePair<byte, string>>>>
                    {
                        new KeyValuePair<int, List<KeyValuePair<byte, string>>>((int)Dfx.DriveFail, new List<KeyValuePair<byte, string>>
                        {
                            new KeyValuePair<byte, string>(0, "Drive ok"),
                            new KeyValuePair<byte, string>(1, "Drive fail"),
                        }),
                    }),
                new KeyValuePair<DynaStatusTypes, List<KeyValuePair<int, List<KeyValuePair<byte, string>>>>>(
                    DynaStatusTypes.DfxStatus, new List<KeyValuePair<int, List<KeyValuePair<byte, string>>>>
                    {
                        new KeyValuePair<int, List<KeyValuePair<byte, string>>>((int)Dfx.TableOk, new List<KeyValuePair<byte, string>>
                        {
                            new KeyValuePair<byte, string>(0, "Table error"),
                            new KeyValuePair<byte, string>(1, "Table Ok"),
                        }),
                    }),
            };

            // Raspberry entries are added after the initializer in the same shape, one bit per
            // entry. The Raspberry branch of GetStatusDescription does not query them.
            _statusDescriptions.Add(new KeyValuePair<DynaStatusTypes, List<KeyValuePair<int, List<KeyValuePair<byte, string>>>>>(
                    DynaStatusTypes.RaspberryStatus, new List<KeyValuePair<int, List<KeyValuePair<byte, string>>>>
                    {
                        new KeyValuePair<int, List<KeyValuePair<byte, string>>>((int)Raspberry.AllTypesOfWarnings, new List<KeyValuePair<byte, string>>
                        {
                            new KeyValuePair<byte, string>(0, "No warnings"),
                            new KeyValuePair<byte, string>(1, "Output by all types of warning"),
                        }),
                    }));

            _statusDescriptions.Add(new KeyValuePair<DynaStatusTypes, List<KeyValuePair<int, List<KeyValuePair<byte, string>>>>>(
                    DynaStatusTypes.RaspberryStatus, new List<KeyValuePair<int, List<KeyValuePair<byte, string>>>>
                    {
                        new KeyValuePair<int, List<KeyValuePair<byte, string>>>((int)Raspberry.OverloadWarning, new List<KeyValuePair<byte, string>>
                        {
                            new KeyValuePair<byte, string>(0, "No Overload"),
                            new KeyValuePair<byte, string>(1, "Overload warning"),
                        }),
                    }));

            _statusDescriptions.Add(new KeyValuePair<DynaStatusTypes, List<KeyValuePair<int, List<KeyValuePair<byte, string>>>>>(
                    DynaStatusTypes.RaspberryStatus, new List<KeyValuePair<int, List<KeyValuePair<byte, string>>>>
                    {
                        new KeyValuePair<int, List<KeyValuePair<byte, string>>>((int)Raspberry.Standstill, new List<KeyValuePair<byte, string>>
                        {
                            new KeyValuePair<byte, string>(0, "Running"),
                            new KeyValuePair<byte, string>(1, "Standing still"),
                        }),
                    }));

            _statusDescriptions.Add(new KeyValuePair<DynaStatusTypes, List<KeyValuePair<int, List<KeyValuePair<byte, string>>>>>(
                    DynaStatusTypes.RaspberryStatus, new List<KeyValuePair<int, List<KeyValuePair<byte, string>>>>
                    {
                        new KeyValuePair<int, List<KeyValuePair<byte, string>>>((int)Raspberry.Pause, new List<KeyValuePair<byte, string>>
                        {
                            new KeyValuePair<byte, string>(0, "Resumed"),
                            new KeyValuePair<byte, string>(1, "Paused"),
                        }),
                    }));

            _statusDescriptions.Add(new KeyValuePair<DynaStatusTypes, List<KeyValuePair<int, List<KeyValuePair<byte, string>>>>>(
                    DynaStatusTypes.RaspberryStatus,  new List<KeyValuePair<int, List<KeyValuePair<byte, string>>>>
                    {
                        new KeyValuePair<int, List<KeyValuePair<byte, string>>>((int)Raspberry.HeavyLoadMode, new List<KeyValuePair<byte, string>>
                        {
                            new KeyValuePair<byte, string>(0, "Can run"),
                            new KeyValuePair<byte, string>(1, "Waiting heavy load confirmation"),
                        }),
                    }));

            _statusDescriptions.Add(new KeyValuePair<DynaStatusTypes, List<KeyValuePair<int, List<KeyValuePair<byte, string>>>>>(
                    DynaStatusTypes.RaspberryStatus, new List<KeyValuePair<int, List<KeyValuePair<byte, string>>>>
                    {
                        new KeyValuePair<int, List<KeyValuePair<byte, string>>>((int)Raspberry.RedLed, new List<KeyValuePair<byte, string>>
                        {
                            new KeyValuePair<byte, string>(0, "Red LED off"),
                            new KeyValuePair<byte, string>(1, "Red LED on or blinking"),
                        }),
                    }));

            _statusDescriptions.Add(new KeyValuePair<DynaStatusTypes, List<KeyValuePair<int, List<KeyValuePair<byte, string>>>>>(
                    DynaStatusTypes.RaspberryStatus,  new List<KeyValuePair<int, List<KeyValuePair<byte, string>>>>
                    {
                        new KeyValuePair<int, List<KeyValuePair<byte, string>>>((int)Raspberry.BlueLed, new List<KeyValuePair<byte, string>>
                        {
                            new KeyValuePair<byte, string>(0, "Blue LED blinking"),
                            new KeyValuePair<byte, string>(1, "Blue LED on"),
                        }),
                    }));

            _statusDescriptions.Add(new KeyValuePair<DynaStatusTypes, List<KeyValuePair<int, List<KeyValuePair<byte, string>>>>>(
                DynaStatusTypes.RaspberryStatus, new List<KeyValuePair<int, List<KeyValuePair<byte, string>>>>
                    {
                        new KeyValuePair<int, List<KeyValuePair<byte, string>>>((int)Raspberry.TestStopedByDfg, new List<KeyValuePair<byte, string>>
                        {
                            new KeyValuePair<byte, string>(0, "Test ok"),
                            new KeyValuePair<byte, string>(1, "Test stopped by DFG"),
                        }),
                    }));
        }

        /// <summary>
        /// Invoked synchronously from SetStatus and SignalStatus after the stored byte has been
        /// updated. The null-conditional call makes having no subscribers harmless.
        /// </summary>
        protected virtual void OnStatusChanged(DynaStatusEventArgs args)
        {
            StatusChanged?.Invoke(this, args);
        }

        /// <summary>
        /// CallerMemberName fills in the name of the calling property, so each setter raises
        /// PropertyChanged with its own name without passing it.
        /// </summary>
        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
