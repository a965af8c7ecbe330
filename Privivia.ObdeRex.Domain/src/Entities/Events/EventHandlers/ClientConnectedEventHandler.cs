/*
 * Callback signature that receives the socket of a newly connected client.
 */
using Privivia.ObdeRex.Domain.Interfaces.Net.MlNet;

namespace Privivia.ObdeRex.Domain.Entities.Events.EventHandlers
{
    public delegate void ClientConnectedEventHandler(IMlSocket mlSocket);
}
