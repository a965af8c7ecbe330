/*
 * Pairs a TcpClient with its MlSocket for an asynchronous receive and stamps the local time of
 * creation or of the last refresh, so the age of the pairing can be measured.
 */
using System;
using System.Net.Sockets;

namespace Privivia.Net.MlNet
{
    /// <summary>
    /// Used with the async TCP receive method.
    /// </summary>
    internal class StateObject
    {

        public DateTime TimeStamp { get; private set; }

        public TcpClient TcpClient { get; internal set; }

        public MlSocket MlSocket { get; private set; }

        public StateObject(TcpClient tcpClient, MlSocket mlSocket)
        {
            TcpClient = tcpClient;
            MlSocket = mlSocket;
            TimeStamp = DateTime.Now;

        }
        /// <summary>
        /// Resets TimeStamp using the same local clock as the constructor.
        /// </summary>
        public void Update()
        {
            TimeStamp = DateTime.Now;
        }
    }
}
