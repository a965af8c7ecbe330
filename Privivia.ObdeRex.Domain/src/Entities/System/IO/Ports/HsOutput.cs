/*
 * Handshake output settings with explicit values, None 0 through Gate 3, declared out of numeric
 * order.
 */
namespace Privivia.ObdeRex.Domain.Entities.System.IO.Ports
{
    public enum HsOutput
    {
        Handshake = 2,
        Gate = 3,
        Online = 1,
        None = 0
    }
}
