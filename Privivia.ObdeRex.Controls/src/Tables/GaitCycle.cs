using Privivia.ObdeRex.Domain.Entities.Enums;

namespace Privivia.ObdeRex.Controls.Tables
{
    /// <summary>
    /// Settable record for one cycle. Nothing here computes or checks the values; they hold
    /// whatever the caller assigns.
    /// </summary>
    public class GaitCycle 
    {
        public bool Started { get; set; }
        /// <summary>
        /// Running number for the calling of gait phases
        /// </summary>
        public int CycleNumber { get; set; }
        public TestSide Side { get; set; }
        public double CycleTime { get; set; }
        public double DoubleSupport { get; set; }
        public double FlatFoot { get; set; }
        public double PreSwing { get; set; }
        public double LoadResponse { get; set; }
        public double Swing { get; set; }
        public double Stance { get; set; }
        public double Cadence { get; set; }
        public double MeanSwing { get; set; }
        public double MeanPreSwing { get; set; }
        public double MeanFlatFoot { get; set; }
        public double MeanLoadResponse { get; set; }
        public double MeanStance { get; set; }
        public double MeanDoubleSupport { get; set; }
       

    }

}
