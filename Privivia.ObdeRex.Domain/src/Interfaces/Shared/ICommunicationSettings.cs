/*
 * Holds the link settings for talking to measuring units over TCP or USB serial, along with buffer
 * size, retry count and error counters.
 */
using System.Net;

namespace Privivia.ObdeRex.Domain.Interfaces.Shared
{
    public interface ICommunicationSettings
    {
        bool EnableTcp { get; set; }
        bool AutoStartTcpServer { get; set; }
        int TcpPort { get; set; }
        /// <summary>
        /// TcpAddress is a System.Net.IPAddress and TcpPort is an int. Valid TCP ports run from 0
        /// to 65535.
        /// </summary>
        IPAddress TcpAddress { get; set; }
        bool EnableUsb { get; set; }
        bool EnableDtr { get; set; } // Data terminal ready
        string ComPort { get; set; }
        int ReadBufferSize { get; set; }
        int DataErrors { get; set; }
        int CommunicationErrors { get; set; }
        int CommunicationTryCount { get; set; }
        string ConnectionType { get; set; }
    }
}
