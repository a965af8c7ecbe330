/*
 * The 8-bit checksum that guards the header and the data of every MlNet packet (polynomial 0x07,
 * start value 0, no reflection, no final xor). Write puts it after the header and after the
 * sequence byte; ParseBytes recomputes both and drops the packet on a mismatch.
 */
namespace Privivia.ObdeRex.Domain.Entities.Net.MlNet
{
    public sealed class CRC8
    {
        private const byte Polynomial = 0x07;

        private static readonly byte[] Table = CreateTable();

        public static CRC8 Instance { get; } = new CRC8();

        private CRC8()
        {
        }

        /// <summary>
        /// Checksum of all bytes.
        /// </summary>
        public byte Checksum(params byte[] bytes)
        {
            return Checksum(0, bytes);
        }

        /// <summary>
        /// Checksum of the bytes from start to the end of the array.
        /// </summary>
        public byte Checksum(int start, byte[] bytes)
        {
            byte crc = 0;
            for (var i = start; i < bytes.Length; i++)
            {
                crc = Table[crc ^ bytes[i]];
            }

            return crc;
        }

        private static byte[] CreateTable()
        {
            var table = new byte[256];
            for (var i = 0; i < 256; i++)
            {
                var crc = (byte)i;
                for (var bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 0x80) != 0 ? (byte)((crc << 1) ^ Polynomial) : (byte)(crc << 1);
                }

                table[i] = crc;
            }

            return table;
        }
    }
}
