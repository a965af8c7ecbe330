/*
 * Units for manual test values: None, then lengths up to meter, then times up to hour.
 */
namespace Privivia.ObdeRex.Domain.Entities.Common
{
    public enum ManualTestUnit
    {
        None,
        Millimeter,
        Centimeter,
        Meter,
        Millesecond,
        Second,
        Minute,
        Hour
    }
}
