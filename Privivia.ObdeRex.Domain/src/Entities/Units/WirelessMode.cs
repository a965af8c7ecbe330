/*
 * Wireless mode codes 0x00 to 0x06, then CommandToUnit at 0x0A; WirelessMode.CommandToUnit is a
 * member and distinct from the CommandToUnit enum in the same namespace.
 */
namespace Privivia.ObdeRex.Domain.Entities.Units
{
    public enum WirelessMode
    {
        Skip = 0x00,
        Stop = 0x01,
        Start = 0x02,
        Send = 0x03,
        BufferSize = 0x04,
        SendSetup = 0x05,
        DataFileAction = 0x06,
        CommandToUnit = 0X0A,
        On
    }
}
