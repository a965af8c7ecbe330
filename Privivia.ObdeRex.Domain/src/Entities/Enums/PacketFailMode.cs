/*
 * How a wireless unit treats failed packets.
 */
namespace Privivia.ObdeRex.Domain.Entities.Enums
{
    public enum PacketFailMode
    {
        Conditional,
        Unconditional
    }
}
