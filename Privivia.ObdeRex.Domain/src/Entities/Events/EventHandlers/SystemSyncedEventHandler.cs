/*
 * Parameterless callback signalling that the system has synchronised.
 */
namespace Privivia.ObdeRex.Domain.Entities.Events.EventHandlers
{
    public delegate void SystemSyncedEventHandler();

}
