/*
 * Callback handing offline received data to a handler through its event-args object.
 */
using Privivia.ObdeRex.Domain.Entities.Events.EventArgs;

namespace Privivia.ObdeRex.Domain.Entities.Events.EventHandlers
{
    public delegate void OfflineDataReceivedEventHandler(OfflineDataReceivedEventArgs offlineDataReceivedEventArgs);
}
