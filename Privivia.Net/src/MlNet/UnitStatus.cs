/*
 * Holds a unit's status as an integer of bit flags and raises PropertyChanged for Flags on a
 * background task on every assignment. SetFlag, ClearFlag and ClearFlags check the current bits
 * first and assign only when something would change, so they notify only on real changes.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Privivia.Net.MlNet
{
    [Serializable]
    public class UnitStatus : INotifyPropertyChanged
    {
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        [field: NonSerialized]
        private static readonly PropertyChangedEventArgs FlagsChangedEventArgs = new PropertyChangedEventArgs(nameof(Flags));

        private int _flags;

        // Please note:
        //
        //    <<< Never write 'if(SomeFlag == 0)' in the code to test for the absence of flags! >>>
        //
        //    <<< Always use .Equals() to test for the absence of flags! >>>
        //
        public static int Offline      = 0x0000;

        // bit flags
        public static int Online       = 0x0001;
        public static int LowBattery   = 0x0002;
        public static int Missing      = 0x0004;
        public static int Busy         = 0x0008;
        public static int Recording    = 0x0010;
        public static int Charging     = 0x0020;
        public static int OutOfRange   = 0x0040;
        public static int Syncing      = 0x0080;
        public static int Delayed      = 0x0100;
        public static int Bootloader   = 0x0200;
        public static int Collision    = 0x0800;
        public static int Ready        = 0x1000;
        public static int Updating     = 0x2000;
        public static int Paused       = 0x4000;

        public int Flags
        {
            get { return _flags; }
            set
            {
                _flags = value;
                var handler = PropertyChanged;
                if (handler == null) return;
                // Subscribers run on a thread-pool task, not the caller's thread, so quick
                // successive changes may be seen out of order.
                Task.Factory.StartNew(() => handler(this, FlagsChangedEventArgs));
            }
        }

        public bool HasFlag(int flag)
        {
            // True only when every bit of flag is set; for Offline (0) it is always true, hence
            // the note above.
            return (_flags & flag) == flag;
        }

        public void SetFlag(int flag)
        {
            if (!HasFlag(flag) && flag > 0)
            {
                Flags |= flag;
            }
        }

        public void ClearFlag(int flag)
        {
            if (HasFlag(flag) && flag > 0)
            {
                // XOR removes exactly the bits shared with flag, e.g. 0x0013 with flag 0x0011
                // gives 0x0002.
                Flags = _flags^(_flags & flag);
            }
        }

        public void ClearFlags()
        {
            if (_flags > 0)
            {
                Flags = 0;
            }
        }
    }
}
