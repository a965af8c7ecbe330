/*
 * Contract for a communicator on a port or network address that signals connects, disconnects,
 * state changes and exceptions through events, sends bytes to a concrete MlSocket and hands out an
 * IMlSocket. StartCommunicator returns a bool, so the caller gets a result at once in addition to
 * the StatusChanged event. AdapterId names the adapter, and DataBufferId is assigned only by the
 * implementation.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using Privivia.ObdeRex.Domain.Entities.Events.EventHandlers;
using Privivia.ObdeRex.Domain.Entities.Net.MlNet;

namespace Privivia.ObdeRex.Domain.Interfaces.Net.MlNet
{
    /// <summary>
    /// States numbered 0 to 5 with Idle as the default; StatusChangedEventHandler passes this enum.
    /// </summary>
    public enum CommunicatorState
    {
        Idle,
        Stopped,
        Stopping,
        Starting,
        Started,
        Listening
    }

    public interface ICommunicator
    {
        event ClientConnectedEventHandler ClientConnected;
        event ClientDisconnectedEventHandler ClientDisconnected;
        event StatusChangedEventHandler StatusChanged;
        /// <summary>
        /// Handlers receive the exception together with an integer counter.
        /// </summary>
        event ExceptionEventHandler ExceptionThrown;

        // Connection port with various port sub-types (serial, usb)
        object Port { get; set; }

        // Number of currently connected connections
        int Connections { get; }

        // Stream read buffer size
        int ReadBufferSize { get; set; }

        // Status of the listening receiver
        bool Listening { get; }

        // Number of bytes received on this second
        double Datarate { get; }

        // Network address for TCP connected media
        IPAddress IPAddress { get; set; }

        // Custom attributes relevant to a single media
        IDictionary<string, object> Attributes { get;  }
        string FileName { get; set; }
        string AdapterId { get; set; }
        /// <summary>
        /// Get-only, so callers can read the buffer's Guid but never reassign it.
        /// </summary>
        Guid DataBufferId { get; }

        // <summary>
        //     Start the communicator.
        // </summary>
        bool StartCommunicator();

        // <summary>
        //     Stop the communicator.
        // </summary>
        void Stop();

        // <summary>
        //     Suspend the receiver and the local socket. 
        //     This hard stop should be done only in an emergency or to use 
        //     the resources of receiving object or local socket.
        // </summary> 
        void Suspend();

        // <summary>
        //     Resume the receiver and the local socket. 
        //     This hard stop should be done only in an emergency or to use 
        //     the resources of receiving object or local socket.
        // </summary>
        void Resume();

        // <summary>
        //     Method to send data.
        // </summary>
        // <param name="data">The data to send to the recipient.</param>
        // <param name="recipient">Recipient of the data.</param>
        void Send(byte[] data, MlSocket recipient);
        /// <summary>
        /// GetFileData takes and returns nothing, so whatever it reads must surface through state
        /// or events.
        /// </summary>
        void GetFileData();

        /// <summary>
        /// This returns the IMlSocket interface while Send takes the concrete MlSocket, so a socket
        /// obtained here needs a cast or type check before it can be passed to Send.
        /// </summary>
        IMlSocket GetMlSocket();
    }
}
