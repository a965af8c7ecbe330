/*
 * Callback passing a thrown exception together with an integer counter.
 */
using System;

namespace Privivia.ObdeRex.Domain.Entities.Events.EventHandlers
{
    public delegate void ExceptionEventHandler(Exception exception, int counter);

}
