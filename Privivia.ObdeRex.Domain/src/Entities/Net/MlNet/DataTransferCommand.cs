/*
 * Commands of the blocks a recorded data file holds: data blocks (as received, Constants
 * CMD_REP_DATA) and, inside them, the command records that mark a treatment's start and end.
 */
using Privivia.ObdeRex.Domain.Entities.Shared;

namespace Privivia.ObdeRex.Domain.Entities.Net.MlNet
{
    public enum DataTransferCommand
    {
        CommandDATAtransmission = Constants.CMD_SND_COMMAND,
        BlockTrainingData = Constants.CMD_REP_DATA
    }
}
