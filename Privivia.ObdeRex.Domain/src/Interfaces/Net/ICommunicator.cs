/*
 * Contracts for a communicator that runs a receiver on a port or network address, reports
 * connects, disconnects, state changes and exceptions through events, and sends bytes to a socket.
 * StartAsync returns void, so callers cannot await it and learn of its outcome through the events.
 * This ICommunicator and CommunicatorState are separate types from the same-named ones in the
 * MlNet namespace, so an implementer of one does not implement the other.
 */
using System.Collections.Generic;
using System.Net;
using Privivia.ObdeRex.Domain.Entities.Events.EventHandlers;
using Privivia.ObdeRex.Domain.Interfaces.Net.MlNet;

namespace Privivia.ObdeRex.Domain.Interfaces.Net
{
    /// <summary>
    /// States numbered 0 to 5 in declared order, with Idle as the default.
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
        /// <summary>
        /// StatusChangedEventHandler takes the MlNet CommunicatorState, so this event reports that
        /// enum and not the one declared above; converting between the two needs a cast.
        /// </summary>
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

        // <summary>
        //     Start the communicator.
        // </summary>
        void StartAsync();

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
        void Send(byte[] data, IMlSocket recipient);
        /// <summary>
        /// GetFileData takes and returns nothing, so whatever it reads must surface through state
        /// or events.
        /// </summary>
        void GetFileData();

        /// <summary>
        /// Returns the same IMlSocket type that Send takes as its recipient.
        /// </summary>
        IMlSocket GetMlSocket();
    }
}
