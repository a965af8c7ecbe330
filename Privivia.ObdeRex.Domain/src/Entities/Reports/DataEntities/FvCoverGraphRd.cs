/*
 * One named series for a force-velocity graph: a legend text and its points, which start as an
 * empty list.
 */
using System.Collections.Generic;
using MathNet.Numerics.Statistics;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Interfaces.Report;

namespace Privivia.ObdeRex.Domain.Entities.Reports.DataEntities
{
    public class FvCoverGraphRd : IReportDataContainer
    {
        public string Legend { get; set; }
        public List<FvGraphRd> DataPoints { get; set; } = new List<FvGraphRd>();
    }
}
