/*
 * Asynchronous callback returning a Task, with the unit optional and null by default; invoking a
 * multicast delegate of this type returns only the last handler's Task.
 */
using System.Threading.Tasks;
using Privivia.ObdeRex.Domain.Interfaces.Net.MlNet;
using Privivia.ObdeRex.Domain.Interfaces.Units;

namespace Privivia.ObdeRex.Domain.Entities.Events.EventHandlers
{
    public delegate Task UnitStatusChangedEventHandler(int status, IUnit unit = null);
}
