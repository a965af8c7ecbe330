/*
 * Positions and values in the data of a received block (data[0] MseId, data[1] channel, then the
 * payload): an acknowledgement carries the command and its Acknowledge code, a production record
 * its record type and then the record.
 */
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Shared;

namespace Privivia.ObdeRex.Domain.Logic.MlMessages
{
    public static class MlMessageWriter
    {
        public const int DataStart = 2;
        public const int RecordTypeIndex = DataStart;
        public const int RecrodDataStartIndex = DataStart + 1;

        public const byte MlAcknowledgeOk = (byte)Acknowledge.Ok;
        public const byte MlAcknowledgeTimeout = (byte)Acknowledge.Timeout;
        public const byte MlAcknowledgeWrongCommand = (byte)Acknowledge.UnknownCommand;

        public static class MlUnitTypeConstants
        {
            // The Dsu mainboard carries the WINC Wi-Fi module.
            public const byte MainboardIdWincUnit = Constants.MB_DSU01;
        }
    }
}
