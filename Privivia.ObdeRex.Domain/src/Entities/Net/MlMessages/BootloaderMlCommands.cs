/*
 * Commands a bootloader takes besides the flash commands (Constants CMD_*_PROD_DATA).
 */
using Privivia.ObdeRex.Domain.Entities.Shared;

namespace Privivia.ObdeRex.Domain.Logic.MlMessages
{
    public enum BootloaderMlCommands
    {
        DataPacket = Constants.CMD_REP_OFFSET - 111,
        WriteProductionRecord = Constants.CMD_SND_PROD_DATA,
        ReadProductionRecord = Constants.CMD_REQ_PROD_DATA
    }
}
