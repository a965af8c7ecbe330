/*
 * An empty type that counts as report data but carries no values.
 */
using Privivia.ObdeRex.Domain.Interfaces.Report;

namespace Privivia.ObdeRex.Domain.Entities.Reports.DataEntities
{
    public class IsometricDataContainer : IReportDataContainer
    {
    }
}
