// Stand-in for the measuring units' wire format: builds and reads MlNet frames with its own CRC8.
using System;
using System.Collections.Generic;

namespace UnitSimulator
{
    /// <summary>One block of a frame: command, MseId, channel and payload.</summary>
    public sealed class MlBlock
    {
        public byte Command;
        public byte MseId;
        public byte Channel;
        public byte[] Payload;
    }

    /// <summary>
    /// SOH | address | jump level | unit address | length (2) | header CRC | blocks | sequence | data CRC | EOT;
    /// block = command | length (2, MseId + channel + payload) | MseId | channel | payload.
    /// </summary>
    public static class MlFrame
    {
        public const byte Soh = 0x01;
        public const byte Eot = 0x04;
        public const byte PcAddress = 0xFF;

        public static byte Crc8(IList<byte> bytes, int start, int end)
        {
            byte crc = 0;
            for (var i = start; i < end; i++)
            {
                crc ^= bytes[i];
                for (var bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 0x80) != 0 ? (byte)((crc << 1) ^ 0x07) : (byte)(crc << 1);
                }
            }

            return crc;
        }

        public static byte[] Build(byte jumpLevel, byte address, byte sequence, params MlBlock[] blocks)
        {
            var frame = new List<byte> { Soh, PcAddress, jumpLevel, address, 0, 0, 0 };
            foreach (var block in blocks)
            {
                var length = block.Payload.Length + 2;
                frame.AddRange(new[] { block.Command, (byte)length, (byte)(length >> 8), block.MseId, block.Channel });
                frame.AddRange(block.Payload);
            }

            var counted = frame.Count - 2 + 3;
            frame[4] = (byte)counted;
            frame[5] = (byte)(counted >> 8);
            frame[6] = Crc8(frame, 2, 6);
            frame.Add(sequence);
            frame.Add(Crc8(frame, 2, frame.Count));
            frame.Add(Eot);
            return frame.ToArray();
        }

        /// <summary>
        /// Takes whole frames off the front of the buffer; bytes before a start of header and
        /// frames with a bad CRC are dropped.
        /// </summary>
        public static IEnumerable<(byte JumpLevel, byte Address, List<MlBlock> Blocks)> Take(List<byte> buffer)
        {
            while (true)
            {
                var soh = buffer.IndexOf(Soh);
                if (soh < 0)
                {
                    buffer.Clear();
                    yield break;
                }

                buffer.RemoveRange(0, soh);
                if (buffer.Count < 7)
                {
                    yield break;
                }

                var length = buffer[4] | (buffer[5] << 8);
                if (length < 8 || Crc8(buffer, 2, 6) != buffer[6])
                {
                    buffer.RemoveAt(0);
                    continue;
                }

                if (buffer.Count < length + 2)
                {
                    yield break;
                }

                var frame = buffer.GetRange(0, length + 2);
                buffer.RemoveRange(0, length + 2);
                if (frame[^1] != Eot || Crc8(frame, 2, frame.Count - 2) != frame[^2])
                {
                    continue;
                }

                var blocks = new List<MlBlock>();
                var pos = 7;
                while (pos + 5 <= frame.Count - 3)
                {
                    var blockLength = frame[pos + 1] | (frame[pos + 2] << 8);
                    blocks.Add(new MlBlock
                    {
                        Command = frame[pos],
                        MseId = frame[pos + 3],
                        Channel = frame[pos + 4],
                        Payload = frame.GetRange(pos + 5, blockLength - 2).ToArray()
                    });
                    pos += 3 + blockLength;
                }

                yield return (frame[2], frame[3], blocks);
            }
        }
    }
}
