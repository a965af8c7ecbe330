/*
 * Parameterless callback signalling that a timestamp reset happened.
 */
namespace Privivia.ObdeRex.Domain.Entities.Events.EventHandlers
{
    public delegate void TimestampResetedEventHandler();

}
