/*
 * One gait cycle's row for a report: the cycle number and, for the left foot and then the right,
 * the load response, flat foot, pre-swing and swing times, each with a caption for its column.
 */
using System.ComponentModel;
using Privivia.ObdeRex.Domain.Interfaces.Report;

namespace Privivia.ObdeRex.Domain.Entities.Reports.DataEntities
{
    public class GaitPhaseRd : IReportDataContainer
    {
        [Description("GaitNum")] 
        public int GaitNumber { get; set; }

        [Description("LRLTime,Sec")] 
        public double LoadResponseLeft { get; set; }

        [Description("FFLTime,Sec")] 
        public double FlatFootLeft { get; set; }

        [Description("PsLTime,Sec")] 
        public double PreSwingLeft { get; set; }

        [Description("SwgLTime,Sec")] 
        public double SwingLeft { get; set; }

        [Description("LRRTime,Sec")] 
        public double LoadResponseRight { get; set; }

        [Description("FFRTime,Sec")] 
        public double FlatFootRight { get; set; }

        [Description("PsRTime,Sec")] 
        public double PreSwingRight { get; set; }

        [Description("SwgRTime,Sec")] 
        public double SwingRight { get; set; }
    }
}
