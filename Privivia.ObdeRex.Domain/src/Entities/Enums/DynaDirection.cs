/*
 * Direction of the DynaSpeed rope as seen from the unit: paid out, pulled back in, or still.
 */
namespace Privivia.ObdeRex.Domain.Entities.Enums
{
    public enum DynaDirection
    {
        Outwards,
        Towards,
        Stop
    }
}
