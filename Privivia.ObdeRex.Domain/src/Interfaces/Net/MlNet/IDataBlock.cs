/*
 * Contract for one data block: a settable command, a read-only MseId and channel, a byte payload,
 * a timestamp and a retry count.
 */
using System;

namespace Privivia.ObdeRex.Domain.Interfaces.Net.MlNet
{
    public interface IDataBlock
    {
        int Command { get; set; }
        byte MseId { get; }
        byte Channel { get; }
        byte[] Data { get; set; }
        DateTime Timestamp { get; set; }
        int RetryCount { get; set; }
    }
}
