using Privivia.ObdeRex.Domain.Annotations;
using Privivia.ObdeRex.Domain.Entities.Enums;

namespace Privivia.ObdeRex.Controls
{
    /// <summary>
    /// Plain data holder: nothing here computes or checks the timings, so keeping them consistent
    /// is up to whoever fills it.
    /// </summary>
    public class GaitCycle
    {
        public bool Started { get; set; }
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

        /// <summary>
        /// Mean values are set independently of the per-cycle values above.
        /// </summary>
        public double MeanSwing { get; set; }
        public double MeanPreSwing { get; set; }
        public double MeanFlatFoot { get; set; }
        public double MeanLoadResponse { get; set; }
        public double MeanStance { get; set; }
        public double MeanDoubleSupport { get; set; }
    }
}
