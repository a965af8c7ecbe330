/*
 * Sender-plus-args callback raised when a filter changes.
 */
using Privivia.ObdeRex.Domain.Entities.Events.EventArgs;

namespace Privivia.ObdeRex.Domain.Entities.Events.EventHandlers
{
    public delegate void FilterChangedEventHandler(object sender, FilterChangedEventArgs eventArgs);
}
