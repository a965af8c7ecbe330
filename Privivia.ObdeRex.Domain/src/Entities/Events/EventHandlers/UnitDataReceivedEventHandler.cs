/*
 * Callback delivering data received from a unit through its event-args object.
 */
using Privivia.ObdeRex.Domain.Entities.Events.EventArgs;

namespace Privivia.ObdeRex.Domain.Entities.Events.EventHandlers
{
    public delegate void UnitDataReceivedEventHandler(UnitDataReceivedEventArgs unitDataReceivedEventArgs);
}
