/*
 * Data package modes with explicit values 0, 1 and 4; no member has 2 or 3.
 */
namespace Privivia.ObdeRex.Domain.Entities.Units
{
    public enum DataPackageMode
    {
        Standard = 0,
        Enhanced = 1,
        AccOnly = 4
    }
}
