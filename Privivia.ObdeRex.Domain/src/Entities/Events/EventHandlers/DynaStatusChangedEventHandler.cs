/*
 * Sender-plus-args callback reporting a change of dyna status.
 */
using Privivia.ObdeRex.Domain.Entities.Events.EventArgs;

namespace Privivia.ObdeRex.Domain.Entities.Events.EventHandlers
{
    public delegate void DynaStatusChangedEventHandler(object sender, DynaStatusEventArgs args);
}
