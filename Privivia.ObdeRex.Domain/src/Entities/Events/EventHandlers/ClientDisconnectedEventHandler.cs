/*
 * Callback for a client disconnect; the socket parameter defaults to null, so handlers must cope
 * without it.
 */
using Privivia.ObdeRex.Domain.Interfaces.Net.MlNet;


namespace Privivia.ObdeRex.Domain.Entities.Events.EventHandlers
{
    public delegate void ClientDisconnectedEventHandler(IMlSocket mlSocket = null);
}
