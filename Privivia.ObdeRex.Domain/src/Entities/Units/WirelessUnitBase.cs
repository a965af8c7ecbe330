/*
 * Base of the units that stream their samples over the wireless link and need the start retries
 * of TestBase. No unit of this build derives from it yet.
 */
namespace Privivia.ObdeRex.Domain.Entities.Units
{
    public abstract class WirelessUnitBase : Unit
    {
    }
}
