/*
 * Commands that program the WINC Wi-Fi module (Constants CMD_WINC_*).
 */
using Privivia.ObdeRex.Domain.Entities.Shared;

namespace Privivia.ObdeRex.Domain.Logic.MlMessages
{
    public enum WincMlCommands
    {
        ProgramWifi = Constants.CMD_WINC_ERASE,
        SendPacket = Constants.CMD_WINC_PROG
    }
}
