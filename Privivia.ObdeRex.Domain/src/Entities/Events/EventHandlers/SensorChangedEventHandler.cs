/*
 * Sender-plus-args callback raised when a sensor changes.
 */
using Privivia.ObdeRex.Domain.Entities.Events.EventArgs;

namespace Privivia.ObdeRex.Domain.Entities.Events.EventHandlers
{
    public delegate void SensorChangedEventHandler(object sender, SensorChangedEventArgs eventArgs);
}
