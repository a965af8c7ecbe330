/*
 * Callback naming the sensor whose wireless transmission has finished.
 */
using Privivia.ObdeRex.Domain.Interfaces.Sensors;

namespace Privivia.ObdeRex.Domain.Entities.Events.EventHandlers
{
    public delegate void WirelessTxFinishedEventHandler(ISensor sensor);
}
