/*
 * Internal port state, idle, reading or writing, with Idle as the default.
 */
namespace Privivia.ObdeRex.Domain.Entities.System.IO.Ports
{
    internal enum PortState
    {
        Idle,
        Reading,
        Writing
    }
}
