/*
 * Callback reporting a unit together with whether it is now connected.
 */
using Privivia.ObdeRex.Domain.Interfaces.Units;

namespace Privivia.ObdeRex.Domain.Entities.Events.EventHandlers
{
    public delegate void RfHostConnectionsChangedEventHandler(IUnit unit, bool connected);
}
