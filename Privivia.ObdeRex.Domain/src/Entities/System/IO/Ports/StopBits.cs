/*
 * Stop-bit settings numbered 0 to 2; unlike System.IO.Ports.StopBits, it has no None member and
 * One is 0, so casting between the two by number mismatches.
 */
namespace Privivia.ObdeRex.Domain.Entities.System.IO.Ports
{
    public enum StopBits
    {
        One,
        OnePointFive,
        Two
    }
}
