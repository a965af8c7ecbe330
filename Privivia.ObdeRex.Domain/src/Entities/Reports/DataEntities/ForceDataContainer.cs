/*
 * One sample in a force series: an index, a time, and optional readings for both, left and right,
 * any of which may be null.
 */
using Privivia.ObdeRex.Domain.Interfaces.Report;

namespace Privivia.ObdeRex.Domain.Entities.Reports.DataEntities
{
    public class ForceDataContainer : IReportDataContainer
    {
        public int Number { get; set; }
        public float Time { get; set; }
        public float? BothData { get; set; }
        public float? LeftData { get; set; }
        public float? RightData { get; set; }
    }
}
