/*
 * Framing values of an MlNet packet: SOH | address | jump level | address | length | header CRC |
 * blocks | sequence | data CRC | EOT. The bytes come from Constants (MLNET_SOH, MLNET_EOT, MB_PC,
 * JL_*); a jump level carries the direction in bit 7, the zone in bits 4-6 and the port in bits 0-3.
 */
using Privivia.ObdeRex.Domain.Entities.Shared;

namespace Privivia.ObdeRex.Domain.Entities.Net.MlNet
{
    public static class SocketConstants
    {
        public const byte StartOfHeader = Constants.MLNET_SOH;
        public const byte EndOfText = Constants.MLNET_EOT;

        // The PC is the source of every packet it writes and the destination of every packet it reads.
        public const byte HeaderSourceAddress = Constants.MB_PC;
        public const byte HeaderDestinationAddress = Constants.MB_PC;

        // Direction and zone bits of a unit-to-host jump level; the MPU and the DSU answer with these.
        public const byte JumpLevelMask = 0xF0;
        public const byte DefaultAddress = Constants.JL_MPU_HOST;
        public const byte BroadcastAddress = Constants.JL_DSU_HOST;

        public const byte CommandZone_Mask = 0x70;
        public const byte CommandPort_Mask = 0x0F;

        // Command, then the two length bytes, in front of every block.
        public const int FixedCommandBlockLength = 3;

        // Fewer bytes can never hold a packet (SOH, address and the 8 counted bytes).
        public const int BytesBeforeParsing = 9;

        // Setup payload of the registration request (action command, unit-type block).
        public const byte CommandSetup = 1;
        public const byte CommandBlockUnitType = 5;
    }
}
