/*
 * Commands that write a unit's flash (Constants CMD_FLASH_*).
 */
using Privivia.ObdeRex.Domain.Entities.Shared;

namespace Privivia.ObdeRex.Domain.Logic.MlMessages
{
    public enum WritableMlCommands
    {
        ErasePage = Constants.CMD_FLASH_ERASE,
        ProgramPage = Constants.CMD_FLASH_PROG
    }
}
