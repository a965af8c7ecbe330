/*
 * Callback naming a unit together with a current and a required integer value.
 */
using Privivia.ObdeRex.Domain.Interfaces.Units;

namespace Privivia.ObdeRex.Domain.Entities.Events.EventHandlers
{
    public delegate void UnitUpdateRequiredEventHandler(IUnit unit, int current, int required);
}
