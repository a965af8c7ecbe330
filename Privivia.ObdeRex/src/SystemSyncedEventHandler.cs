/*
 * Parameterless handler signature for the SystemSynced event of INetProxy.
 */
namespace Privivia.ObdeRex
{
	public delegate void SystemSyncedEventHandler();
}
