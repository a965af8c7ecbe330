/*
 * Keeps a bit mask of which isometric table columns show, with one bit per column from Time to
 * TotalTime. A new instance starts with all nine bits on, giving 0x1FF. Callers change it with
 * SetFlag, ClearFlag and ClearFlags, and rows read it through HasFlag.
 */
using System;

namespace Privivia.ObdeRex.Domain.Entities.Reports.DataEntities
{
    public class IsoTableFieldsStates
    {
        private int _flags;
        public static int None = 0;
        public static int Time = Convert.ToInt32(0x00000001);
        public static int Side = Convert.ToInt32(0x00000002);
        public static int MaxForce = Convert.ToInt32(0x00000004);
        public static int TimeToMax = Convert.ToInt32(0x00000008);
        public static int Rfd = Convert.ToInt32(0x00000010);
        public static int RfdType = Convert.ToInt32(0x00000020);
        public static int Window = Convert.ToInt32(0x00000040);
        public static int Percent = Convert.ToInt32(0x00000080);
        public static int TotalTime = Convert.ToInt32(0x00000100);

        public int Flags
        {
            get { return _flags; }
            set { _flags = value; }
        }

        public IsoTableFieldsStates()
        {
            _flags = (IsoTableFieldsStates.Time | IsoTableFieldsStates.Side | IsoTableFieldsStates.MaxForce | IsoTableFieldsStates.TimeToMax | IsoTableFieldsStates.Rfd | IsoTableFieldsStates.RfdType | IsoTableFieldsStates.Window | IsoTableFieldsStates.Percent | IsoTableFieldsStates.TotalTime);
        }

        /// <summary>
        /// This is true only when every bit of flag is set, so None (0) always tests true and a
        /// mask such as Time | Side needs both bits.
        /// </summary>
        public bool HasFlag(int flag)
        {
            return (_flags & flag) == flag;
        }

        /// <summary>
        /// Values of zero or less are ignored.
        /// </summary>
        public void SetFlag(int flag)
        {
            if (!HasFlag(flag) && flag > 0)
            {
                this.Flags |= flag;
            }
        }

        public void ClearFlag(int flag)
        {
            if (HasFlag(flag) && flag > 0)
            {
                // Here flag is known to be set, so the XOR clears its bits and the AND keeps the
                // rest; for example, 0x1FF with Rfd 0x10 gives 0x1EF.
                this.Flags = _flags & (_flags ^ flag);
            }
        }
        public void ClearFlags()
        {
            if (_flags > 0)
            {
                this.Flags = 0;
            }
        }
    }
}
