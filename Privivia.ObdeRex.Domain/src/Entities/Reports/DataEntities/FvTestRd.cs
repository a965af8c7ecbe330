/*
 * Summary row of a force-velocity test, with a caption for each column: maximum power with its
 * external and total load, power ratio, one-repetition maximums for external and total load, load
 * ratio, SSFactor and a correlation coefficient.
 */
using System.ComponentModel;
using Privivia.ObdeRex.Domain.Interfaces.Report;

namespace Privivia.ObdeRex.Domain.Entities.Reports.DataEntities
{
    public class FvTestRd : IReportDataContainer
    {
        [Description("MaxP,W")]
        public double MaxPower { get; set; }

        [Description("ExtLoadMaxP,Kg")]
        public double MaxPowExtLoad { get; set; }

        [Description("TotLoadMaxP,Kg")]
        public double MaxPowTotLoad { get; set; }

        [Description("PowRat,WperKgBw")]
        public double PowRatio { get; set; }

        [Description("OneRepMaxExtLoad,Kg")]
        public double OneRepMaxExtLoad { get; set; }

        [Description("OneRepMaxTotLoad,Kg")]
        public double OneRepMaxTotLoad { get; set; }

        [Description("LoadRat,KgperKgBw")]
        public double LoadRatio { get; set; }

        [Description("SSF")]
        public double SSFactor { get; set; }

        [Description("CorrelCoeff")]
        public double CorrelCoeff { get; set; }
    }
}
