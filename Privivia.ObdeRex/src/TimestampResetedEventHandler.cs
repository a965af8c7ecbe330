/*
 * Parameterless handler signature for the TimestampReseted event of INetProxy.
 */
namespace Privivia.ObdeRex
{
	public delegate void TimestampResetedEventHandler();
}
