/*
 * Callback carrying the new state; through the using, CommunicatorState here resolves to the enum
 * in the MlNet namespace.
 */
using Privivia.ObdeRex.Domain.Interfaces.Net.MlNet;

namespace Privivia.ObdeRex.Domain.Entities.Events.EventHandlers
{
    public delegate void StatusChangedEventHandler(CommunicatorState status);
}
