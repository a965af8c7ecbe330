/*
 * Handler signature that receives the Bootloader reported as connected.
 */
using Privivia.ObdeRex.Units;

namespace Privivia.ObdeRex
{
	public delegate void BootloaderConnectedEventHandler(Bootloader bootloader);
}
