/*
 * Keeps a bit mask of which jump table columns show, with one bit per column from Time through
 * CalculatedDropHeight. A new instance turns all twenty-one bits on; SetFlag, ClearFlag and
 * ClearFlags change the mask, and HasFlag answers for each column. The isometric mask class uses
 * the same bit values for different columns: 0x4 is MaxForce there and Height here, so a mask from
 * one class means nothing to the other.
 */
using System;

namespace Privivia.ObdeRex.Domain.Entities.Reports.DataEntities
{
    public class JumpTableFieldsStates
    {
        private int _flags;
        public static int None = 0;
        public static int Time = Convert.ToInt32(0x00000001);
        public static int Side = Convert.ToInt32(0x00000002);
        public static int Height = Convert.ToInt32(0x00000004);
        public static int FlightTime = Convert.ToInt32(0x00000008);
        public static int ContactTime = Convert.ToInt32(0x00000010);
        public static int PowerWkg = Convert.ToInt32(0x00000020);
        public static int Rsi = Convert.ToInt32(0x00000040);
        public static int PeakForceWkg = Convert.ToInt32(0x00000080);
        public static int DropHeight = Convert.ToInt32(0x00000100);
        public static int MovementTime = Convert.ToInt32(0x00000200);
        public static int EccentricTime = Convert.ToInt32(0x00000400);
        public static int ConcentricTime = Convert.ToInt32(0x00000800);
        public static int MaxVel = Convert.ToInt32(0x00001000);
        public static int MinVel = Convert.ToInt32(0x00002000);
        public static int Stiffness = Convert.ToInt32(0x00004000);
        public static int ForceAtOnsetCon = Convert.ToInt32(0x00008000);
        public static int NiEcc = Convert.ToInt32(0x00010000);
        public static int NiCon = Convert.ToInt32(0x00020000);
        public static int Rfd = Convert.ToInt32(0x00040000);
        public static int PeakLandingForcePerBw = Convert.ToInt32(0x00080000);
        public static int CalculatedDropHeight = Convert.ToInt32(0x00100000);

        public int Flags
        {
            get { return _flags; }
            set { _flags = value; }
        }

        public JumpTableFieldsStates()
        {
            // Together, the bits from 0x1 to 0x100000 give 0x1FFFFF.
            _flags = (Time | Side | Height | FlightTime | ContactTime | PowerWkg | Rsi |
                      PeakForceWkg | DropHeight | MovementTime | EccentricTime | ConcentricTime | MaxVel | MinVel |
                      Stiffness | ForceAtOnsetCon | NiEcc | NiCon | Rfd | PeakLandingForcePerBw | CalculatedDropHeight);
        }

        public bool HasFlag(int flag)
        {
            // A combined flag is true only when all of its bits are set, and None always tests
            // true.
            return (_flags & flag) == flag;
        }

        public void SetFlag(int flag)
        {
            // Values of zero or less are ignored, so None sets nothing.
            if (!HasFlag(flag) && flag > 0)
            {
                this.Flags |= flag;
            }
        }

        public void ClearFlag(int flag)
        {
            if (HasFlag(flag) && flag > 0)
            {
                // The XOR removes the bits already set and the AND keeps the rest; for example,
                // 0x1FFFFF less Rsi 0x40 gives 0x1FFFBF.
                this.Flags = _flags & (_flags ^ flag);
            }
        }
        public void ClearFlags()
        {
            // A mask that is already zero is left as it is.
            if (_flags > 0)
            {
                this.Flags = 0;
            }
        }
    }
}
