/*
 * The two combined unit kinds: DualForceSensorUnit and DualForcePlateUnit.
 */
namespace Privivia.ObdeRex.Domain.Entities.Common
{
    public enum CombinedUnitTypes
    {
        DualForceSensorUnit,
        DualForcePlateUnit,
    }
}
