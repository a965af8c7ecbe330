/*
 * One repetition's row in a report: the repetition number, displacement and two average power
 * values, each with a caption for its column.
 */
using System.ComponentModel;
using Privivia.ObdeRex.Domain.Interfaces.Report;

namespace Privivia.ObdeRex.Domain.Entities.Reports.DataEntities
{
    public class DstResultDataContainer : IReportDataContainer
    {
        [Description("Rep")] 
        public int Repetition { get; set; }

        [Description("Disp,cm")]
        public double Displacement { get; set; }

        [Description("APEcc,W")]
        public double AveragePowerEcon { get; set; }

        [Description("APCon,W")]
        public double AveragePowerCon { get; set; }
    }
}
