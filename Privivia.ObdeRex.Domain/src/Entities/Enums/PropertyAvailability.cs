/*
 * Where a property is available: key metrics, report, spreadsheet or cloud, with None at 0.
 */
namespace Privivia.ObdeRex.Domain.Entities.Enums
{
    public enum PropertyAvailability
    {
        None,
        KeyMetrics,
        Report,
        Spreadsheet,
        Cloud
    }
}
