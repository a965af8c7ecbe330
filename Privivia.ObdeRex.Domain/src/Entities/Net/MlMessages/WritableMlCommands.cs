/*
 * Commands that write a unit's flash or restart a running mainboard (Constants CMD_FLASH_*,
 * CMD_REQ_MPU_REBOOT).
 */
using Privivia.ObdeRex.Domain.Entities.Shared;

namespace Privivia.ObdeRex.Domain.Logic.MlMessages
{
    public enum WritableMlCommands
    {
        ErasePage = Constants.CMD_FLASH_ERASE,
        ProgramPage = Constants.CMD_FLASH_PROG,
        Reboot = Constants.CMD_REQ_MPU_REBOOT
    }
}
