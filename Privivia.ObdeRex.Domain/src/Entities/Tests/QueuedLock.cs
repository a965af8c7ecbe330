/*
 * A lock that lets waiting threads in strictly in the order they asked for it, so bursts of sensor
 * data handled on pool threads are processed in arrival order.
 */
using System.Threading;

namespace Privivia.ObdeRex.Domain.Entities.Tests
{
    public sealed class QueuedLock
    {
        private readonly object _innerLock = new object();
        private int _ticketsCount;
        private int _ticketToRide = 1;

        public void Enter()
        {
            int myTicket = Interlocked.Increment(ref _ticketsCount);
            Monitor.Enter(_innerLock);
            while (myTicket != Volatile.Read(ref _ticketToRide))
                Monitor.Wait(_innerLock);
        }

        public void Exit()
        {
            Interlocked.Increment(ref _ticketToRide);
            Monitor.PulseAll(_innerLock);
            Monitor.Exit(_innerLock);
        }
    }
}
