/*
 * Tracks which of the 21 jump table columns are shown, one bit each in an int, with the same set,
 * clear and test rules as the isometric column flags.
 */
namespace Privivia.ObdeRex.Reports.ReportTemplates.ReportObjects
{
    public class JumpTableFieldsStates
    {
        public static int None = 0x0000;
        public static int Time = 0x0001;
        public static int Side = 0x0002;
        public static int Height = 0x0004;
        public static int FlightTime = 0x0008;
        public static int ContactTime = 0x0010;
        public static int PowerWkg = 0x0020;
        public static int Rsi = 0x0040;
        public static int PeakForceWkg = 0x0080;
        public static int DropHeight = 0x0100;
        public static int MovementTime = 0x0200;
        public static int EccentricTime = 0x0400;
        public static int ConcentricTime = 0x0800;
        public static int MaxVel = 0x1000;
        public static int MinVel = 0x2000;
        public static int Stiffness = 0x4000;
        public static int ForceAtOnsetCon = 0x8000;
        /// <summary>
        /// The bits continue past 0x8000 up to 0x10_0000, which is bit 20 and still fits inside a
        /// signed int.
        /// </summary>
        public static int NiEcc = 0x1_0000;
        public static int NiCon = 0x2_0000;
        public static int Rfd = 0x4_0000;
        public static int PeakLandingForcePerBw = 0x8_0000;
        public static int CalculatedDropHeight = 0x10_0000;

        private int _flags;
        public int Flags
        {
            get => _flags;
            set => _flags = value;
        }

        /// <summary>
        /// Turns on every named column, setting bits 0 to 20 and giving 0x1F_FFFF. The order of the
        /// OR expression does not matter.
        /// </summary>
        public JumpTableFieldsStates() => _flags = Time | Side | Height | FlightTime | ContactTime | PowerWkg | Rsi | PeakForceWkg | DropHeight | MovementTime | EccentricTime | ConcentricTime | CalculatedDropHeight |  MaxVel | MinVel | Stiffness | ForceAtOnsetCon | NiEcc | NiCon | Rfd | PeakLandingForcePerBw;

        public bool HasFlag(int flag) => (_flags & flag) == flag;

        public void SetFlag(int flag)
        {
            if (!HasFlag(flag) && flag > 0)
                Flags |= flag;
        }

        /// <summary>
        /// Clears only when all bits of the mask are set: if Flags equals Time, ClearFlag(Time |
        /// Side) leaves Time set.
        /// </summary>
        public void ClearFlag(int flag)
        {
            if (HasFlag(flag) && flag > 0)
                Flags = _flags & (~flag);
        }

        public void ClearFlags()
        {
            if (_flags > 0)
                Flags = 0;
        }
    }
}
