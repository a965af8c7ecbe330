/*
 * Tracks which columns of an isometric result table are shown, as bits in one int. Each named
 * field is a distinct bit, and the parameterless constructor turns on all nine, giving 0x1FF.
 */
namespace Privivia.ObdeRex.Reports.ReportTemplates.ReportObjects
{
    public class IsoTableFieldsStates
    {
        public static int None = 0x0000;
        public static int Time = 0x0001;
        public static int Side = 0x0002;
        public static int MaxForce = 0x0004;
        public static int TimeToMax = 0x0008;
        public static int Rfd = 0x0010;
        public static int RfdType = 0x0020;
        public static int Window = 0x0040;
        public static int Percent = 0x0080;
        public static int TotalTime = 0x0100;

        private int _flags;
        public int Flags
        {
            get => _flags;
            set => _flags = value;
        }

        public IsoTableFieldsStates()
            => _flags = Time | Side | MaxForce | TimeToMax | Rfd | RfdType | Window | Percent | TotalTime;

        /// <summary>
        /// True only when every bit of the mask is set, so a combined mask needs all its bits and 0
        /// always gives true. SetFlag and ClearFlag act only when this test allows it.
        /// </summary>
        public bool HasFlag(int flag) => (_flags & flag) == flag;

        public void SetFlag(int flag)
        {
            if (!HasFlag(flag) && flag > 0)
                Flags |= flag;
        }

        public void ClearFlag(int flag)
        {
            if (HasFlag(flag) && flag > 0)
                Flags = _flags & ~flag;
        }

        public void ClearFlags()
        {
            if (_flags > 0)
                Flags = 0;
        }
    }
}
