/*
 * Callback signature that hands a handler the arguments describing one receipt of data.
 */
using Privivia.ObdeRex.Domain.Entities.Events.EventArgs;
using Privivia.ObdeRex.Domain.Interfaces.Net.MlNet;

namespace Privivia.ObdeRex.Domain.Entities.Events.EventHandlers
{
    public delegate void DataReceivedEventHandler(DataReceivedEventArgs dataReceivedEventArgs);
}
