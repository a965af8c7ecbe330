/*
 * Feeds recorded data from a file into its MlSocket through the same communicator interface as the
 * live serial link. The start, stop, suspend, resume and send members do nothing, and
 * StartCommunicator always reports failure, so only GetFileData and GetMlSocket carry behaviour. A
 * caller sets FileName and then calls GetFileData to push the file's contents through the socket.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using Privivia.ObdeRex.Domain.Entities.Events.EventHandlers;
using Privivia.ObdeRex.Domain.Entities.Net.MlNet;
using Privivia.ObdeRex.Domain.Interfaces.Net.MlNet;

namespace Privivia.ObdeRex.Domain.Entities.Net
{
    public class FileDataProvider : ICommunicator
    {
        #region fields

        private readonly IMlSocket _mlSocket;
        #endregion

        #region events

        public event ClientConnectedEventHandler ClientConnected;

        public event ClientDisconnectedEventHandler ClientDisconnected;

        public event StatusChangedEventHandler StatusChanged;

        public event ExceptionEventHandler ExceptionThrown;

        #endregion 

        #region properties

        public object Port { get; set; }

        public int Connections { get; private set; }

        public int ReadBufferSize { get; set; }

        public bool Listening { get; private set; }

        public double Datarate { get; private set; }

        public IPAddress IPAddress { get; set; }

        public IDictionary<string, object> Attributes { get; private set; }

        public string FileName { get; set; }

        public string AdapterId { get; set; }

        public Guid DataBufferId { get; }

        #endregion

        #region Constructors

        public FileDataProvider()
        {
            // The socket is given this provider as its communicator, with additional set to false.
            _mlSocket = new MlSocket(this, false);
        }

        #endregion

        #region implemented members

        /// <summary>
        /// Returns false, because no link is opened.
        /// </summary>
        public bool StartCommunicator()
        {
            return false;
        }

        public void Stop()
        {
        }

        public void Suspend()
        {
        }

        public void Resume()
        {
        }

        public void Send(byte[] data, MlSocket recipient)
        {
        }

        #endregion

        #region test members

        public void GetFileData()
        {
            // Returns without reading when FileName is null, empty, or names a file that does not
            // exist.
            if (string.IsNullOrEmpty(FileName) || !File.Exists(FileName)) return;

            // Opened read-only and handed to MlSocket.Read; this method does not close the stream.
            var fs = new FileStream(FileName, FileMode.Open, FileAccess.Read);
            _mlSocket.Read(fs);
        }

        /// <summary>
        /// Get-method required for communication. Returns the MlSocket of the current communicator.
        /// </summary>
        /// <returns></returns>
        public IMlSocket GetMlSocket()
        {
            return _mlSocket;
        }

        #endregion
    }
}
