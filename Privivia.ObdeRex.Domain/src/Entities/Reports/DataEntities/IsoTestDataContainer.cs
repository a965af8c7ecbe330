/*
 * One sample of an isometric force trace: an index, a time, and nullable readings for both, left
 * and right.
 */
using Privivia.ObdeRex.Domain.Interfaces.Report;

namespace Privivia.ObdeRex.Domain.Entities.Reports.DataEntities
{
    public class IsoTestDataContainer : IReportDataContainer
    {

        public int Number { get; set; }
        public float Time { get; set; }
        public float? BothData { get; set; }
        public float? LeftData { get; set; }
        public float? RightData { get; set; }
    }
}
