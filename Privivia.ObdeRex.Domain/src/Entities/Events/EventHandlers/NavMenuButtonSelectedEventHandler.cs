/*
 * Sender-plus-args callback carrying NavMenuButtonPressedEventArgs for a navigation menu
 * selection.
 */
using Privivia.ObdeRex.Domain.Entities.Events.EventArgs;

namespace Privivia.ObdeRex.Domain.Entities.Events.EventHandlers
{
    public delegate void NavMenuButtonSelectedEventHandler(object sender, NavMenuButtonPressedEventArgs args);
}
