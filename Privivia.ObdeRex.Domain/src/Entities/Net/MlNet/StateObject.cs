/*
 * Holds one autodetect connection attempt: the TcpClient, the MlSocket it was started for, and the
 * time it was created or last refreshed. TcpClient can be replaced within the assembly, while
 * TimeStamp changes only through the constructor and Update.
 */
using System;
using System.Net.Sockets;
using Privivia.ObdeRex.Domain.Entities.Net;

namespace Privivia.ObdeRex.Domain.Entities.Net.MlNet
{
    internal class StateObject
    {
        /// <summary>
        /// TcpClient of the autodetect connection created by <see cref="AutoDetectProcedure.connectToHost"/>.
        /// </summary>
        public TcpClient TcpClient { get; internal set; }

        /// <summary>
        /// The time when the given <see cref="TcpClient"/> of the autodetect connection was created.
        /// </summary>
        public DateTime TimeStamp { get; private set; }
        
        /// <summary>
        /// MlSocket for which the autodetect procedure was started.
        /// </summary>
        public MlSocket MlSocket { get; private set; }

        /// <summary>
        /// Creates a new instance of the <see cref="StateObject"/>.
        /// </summary>
        /// <param name="tcpClient">The given <see cref="TcpClient"/> of the autodetect connection.</param>
        /// <param name="mlSocket">The given <see cref="MlSocket"/> for which the autodetect is run.</param>
        public StateObject(TcpClient tcpClient, MlSocket mlSocket)
        {
            TcpClient = tcpClient;
            MlSocket = mlSocket;
            // Uses local time rather than UTC, so any age check against this value must also use
            // DateTime.Now.
            TimeStamp = DateTime.Now;
        }

        /// <summary>
        /// Resets TimeStamp to now and leaves the client and socket untouched, so an age computed
        /// from TimeStamp starts again from this call.
        /// </summary>
        public void Update()
        {
            TimeStamp = DateTime.Now;
        }
    }
}
