/*
 * Sender-plus-args callback whose WpfMessageBoxEventArgs describe a message box.
 */
using Privivia.ObdeRex.Domain.Entities.Events.EventArgs;
using static Privivia.ObdeRex.Domain.Entities.Shared.CommonStructures;

namespace Privivia.ObdeRex.Domain.Entities.Events.EventHandlers
{
    public delegate void WpfMessageBoxEventHandler(object sender, WpfMessageBoxEventArgs wpfMessageBoxEventArgs);
}
