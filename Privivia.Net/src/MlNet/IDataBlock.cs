/*
 * Contract for one block of unit data: its command, MseId and channel, payload bytes, timestamp
 * and a retry count.
 */
using System;

namespace Privivia.Net.MlNet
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
