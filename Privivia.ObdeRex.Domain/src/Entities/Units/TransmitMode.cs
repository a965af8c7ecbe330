/*
 * Transmit modes with explicit values 0x00 to 0x08.
 */
namespace Privivia.ObdeRex.Domain.Entities.Units
{
    public enum TransmitMode
    {
        Stop = 0x00,
        AutoSend = 0x02,
        AutoSendFast = 0x03,
        AutoSendRaw = 0x04,
        DoNotChange = 0x05,
        Single = 0x01,
        InfiniteOnOff = 0x06,
        PullRequest = 0x07,
        StopRaw = 0x08
    }
}
