using Privivia.ObdeRex.Domain.Interfaces.Units;

namespace Privivia.ObdeRex.Domain.Entities.Events.EventHandlers
{
    /// <summary>
    ///     E.g. new Sync unit is connected, new enroll...
    /// </summary>
    public delegate void UnitConnectedEventHandler(IUnit unit);
}
