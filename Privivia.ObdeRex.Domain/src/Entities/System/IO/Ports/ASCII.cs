/*
 * ASCII control characters the serial port uses as XON/XOFF flow-control characters.
 */
namespace Privivia.ObdeRex.Domain.Entities.System.IO.Ports
{
    public enum ASCII : byte
    {
        DC1 = 0x11,
        DC3 = 0x13
    }
}
