using Privivia.ObdeRex.Domain.Interfaces.Units;

namespace Privivia.ObdeRex.Domain.Entities.Events.EventHandlers
{
    /// <summary>
    ///     E.g. lost connection, disabled...
    /// </summary>
    public delegate void UnitDisconnectedEventHandler(IUnit unit);
}
