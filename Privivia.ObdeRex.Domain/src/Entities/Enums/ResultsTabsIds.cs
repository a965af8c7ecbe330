/*
 * Identifies the three result views, numbered 0 to 2 in declared order.
 */
namespace Privivia.ObdeRex.Domain.Entities.Enums;

public enum ResultsTabsIds
{
    Reports,
    TestData,
    RawData,
}
