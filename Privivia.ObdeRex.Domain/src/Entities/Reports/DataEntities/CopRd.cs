/*
 * One centre-of-pressure point, X and Y, as a report data row.
 */
using Privivia.ObdeRex.Domain.Interfaces.Report;

namespace Privivia.ObdeRex.Domain.Entities.Reports.DataEntities
{
    public class CopRd : IReportDataContainer
    {
        public double CopX { get; set; }
        public double CopY { get; set; }
    }
}
