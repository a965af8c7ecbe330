/*
 * Layout of a recorded data block: an 8-byte header whose last byte counts the 10-byte records
 * that follow; a command record carries its timestamp at 1-4 and the transfer marker at 9.
 */
namespace Privivia.ObdeRex.Domain.Entities.Net.MlNet
{
    public static class ThirdPartyConstants
    {
        public const int TrainingDataStart = 8;
        public const int DataCommandByteLength = 10;
        public const byte StartOfDataTransfer = 1;
        public const byte EndOfDataTransfer = 2;
    }
}
