/*
 * Mutable, serializable unit of a device packet: a command code, the MseId and channel it
 * concerns, a payload, a timestamp and a retry count.
 */
using System;
using Privivia.ObdeRex.Domain.Interfaces.Net.MlNet;

namespace Privivia.ObdeRex.Domain.Entities.Net.MlNet
{
    [Serializable]
    public class DataBlock : IDataBlock
    {
        public int Command { get; set; }
        public byte MseId { get; set; }
        public byte Channel { get; set; }
        public byte[] Data { get; set; }

        public DataBlock()
        {
        }

        public DataBlock(int command)
            : this()
        {
            Command = command;
        }

        public DateTime Timestamp { get; set; }
        public int RetryCount { get; set; }
    }
}
