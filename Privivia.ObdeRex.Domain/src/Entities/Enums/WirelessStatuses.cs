/*
 * Wireless link states for a test, with None as the default and start/stop transitions between.
 */
namespace Privivia.ObdeRex.Domain.Entities.Enums
{
    public enum WirelessStatuses
    {
        None,
        Ignore,
        Starting,
        Started,
        Error,
        Stopped,
        Stopping
    }
}
