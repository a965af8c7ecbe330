/*
 * Callback signature that receives the bootloader which has just connected.
 */
using Privivia.ObdeRex.Domain.Interfaces.Units;

namespace Privivia.ObdeRex.Domain.Entities.Events.EventHandlers
{
    public delegate void BootloaderConnectedEventHandler(IBootloader bootloader);
}
