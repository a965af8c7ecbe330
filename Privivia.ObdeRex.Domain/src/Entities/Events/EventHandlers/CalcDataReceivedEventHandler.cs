/*
 * Has the same signature as DataReceivedEventHandler but is a separate delegate type, so a
 * delegate of one cannot be assigned to the other.
 */
namespace Privivia.ObdeRex.Domain.Entities.Events.EventHandlers
{
    public delegate void CalcDataReceivedEventHandler(EventArgs.DataReceivedEventArgs dataReceivedEventArgs);
}
