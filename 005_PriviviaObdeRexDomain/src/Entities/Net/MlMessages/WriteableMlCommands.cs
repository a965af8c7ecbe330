/*
 * Commands that restart a running mainboard (Constants CMD_REQ_MPU_REBOOT).
 */
using Privivia.ObdeRex.Domain.Entities.Shared;

namespace Privivia.ObdeRex.Domain.Logic.MlMessages
{
    public enum WriteableMlCommands
    {
        Reboot = Constants.CMD_REQ_MPU_REBOOT
    }
}
