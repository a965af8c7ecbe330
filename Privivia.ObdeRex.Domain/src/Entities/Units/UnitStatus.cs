/*
 * Holds a unit's status as a bit set, in which each public static field names one bit.
 * PropertyChanged is raised for Flags on every assignment, even when the value stays the same.
 */
using System;
using System.ComponentModel;

namespace Privivia.ObdeRex.Domain.Entities.Units
{
    [Serializable]
    public class UnitStatus : INotifyPropertyChanged
    {
        private static readonly PropertyChangedEventArgs FlagsChangedEventArgs =
            new PropertyChangedEventArgs(nameof(Flags));

        private int _flags;


        public static int Offline = 0;
        public static int Online = 1;
        public static int LowBattery = 1 << 1; // 2
        public static int Missing = 1 << 2; // 4
        public static int Busy = 1 << 3;       // 8
        public static int Recording = 1 << 4; // 16
        public static int Charging = 1 << 5; // 32
        public static int OutOfRange = 1 << 6; // 64
        public static int Syncing = 1 << 7; // 128
        public static int Delayed = 1 << 8;  // 256
        public static int Bootloader = 1 << 9; // 512
        public static int Collision = 1 << 11; // 2048
        public static int Ready = 1 << 12; // 4096
        public static int Updating = 1 << 13; // 8192
        public static int Paused = 1 << 14; // 16384

        public int Flags
        {
            get => _flags;
            set
            {
                _flags = value;
                PropertyChanged?.Invoke(this, FlagsChangedEventArgs);
            }
        }

        public bool HasFlag(int flag)
        {
            // Returns true only when every bit of flag is set, so a flag of 0 always counts as
            // present.
            return (_flags & flag) == flag;
        }

        public void SetFlag(int flag)
        {
            // Flags that are zero or negative, or already set, are ignored, so no notification is
            // raised for them.
            if (!HasFlag(flag) && flag > 0)
            {
                Flags |= flag;
            }
        }

        public void ClearFlag(int flag)
        {
            if (HasFlag(flag) && flag > 0)
            {
                // This removes the flag's bits: flags 11 and flag 2 give 11 ^ 2 = 9, and 11 & 9 =
                // 9.
                Flags = _flags & (_flags ^ flag);
            }
        }

        public void ClearFlags()
        {
            if (_flags > 0)
            {
                // Clearing raises two notifications: the usual Flags one from the setter and then
                // FlagsCleared. A status that is not above zero raises neither.
                Flags = 0;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Flags) + "Cleared"));
            }
        }

        /// <summary>
        /// Subscribers are left out of serialization.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
