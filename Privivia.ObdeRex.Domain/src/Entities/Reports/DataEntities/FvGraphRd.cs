/*
 * One force-velocity graph point: a velocity, a value and an FVGraphDataType tag for the point.
 */
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Interfaces.Report;

namespace Privivia.ObdeRex.Domain.Entities.Reports.DataEntities
{
    public class FvGraphRd : IReportDataContainer
    {
        public FVGraphDataType DataType { get; set; }
        public double Velocity { get; set; }
        public double Value { get; set; }
    }
}
