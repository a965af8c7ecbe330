/*
 * Declares the delegate types and state values that communicators use. It also defines the
 * ICommunicator contract that TcpServer implements: lifecycle calls, sending to an MlSocket, and
 * connection and status events.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Privivia.ObdeRex.Messages;
using Privivia.Net.MlNet;

namespace Privivia.Net
{
    public delegate void StatusChangedEventHandler(CommunicatorState status);
    public delegate void DynaStatusChangedEventHandler(object sender, DynaStatusEventArgs args);
    public delegate void UnitStatusChangedEventHandler(int status);
    public delegate void DataReceivedEventHandler(DataReceivedEventArgs dataReceivedEventArgs);
    public delegate void OfflineDataReceivedEventHandler(OfflineDataReceivedEventArgs offlineDataReceivedEventArgs);
    /// <summary>
    /// TcpServer's listen thread reports its failures with a counter of 0.
    /// </summary>
    public delegate void ExceptionEventHandler(Exception exception, int counter);
    public delegate void UnitConnectedEventHandler(Net.MlNet.Unit unit);
    public delegate void ClientConnectedEventHandler(MlSocket mlSocket);
    /// <summary>
    /// The default argument lets handlers be invoked without a socket.
    /// </summary>
    public delegate void ClientDisconnectedEventHandler(MlSocket mlSocket = null);
    // ReSharper disable InconsistentNaming
    public enum CommunicatorState
    {
        /// <summary>
        /// TcpServer raises Stopping then Stopped from Stop, and Listening then Started from
        /// StartAsync.
        /// </summary>
        Idle,
        Stopped,
        Stopping,
        Starting,
        Started,
        Listening
    }
    // ReSharper restore InconsistentNaming
    
    public interface ICommunicator
    {
        event ClientConnectedEventHandler ClientConnected;
        event ClientDisconnectedEventHandler ClientDisconnected;

        event StatusChangedEventHandler StatusChanged;
        event ExceptionEventHandler ExceptionThrown;

        /// <summary>
        /// Typed as object, but TcpServer requires a boxed int here.
        /// </summary>
        object Port { get; set; }
        int Connections { get; }
        int ReadBufferSize { get; set; }
        bool Listening { get; }

        double Datarate { get; }
        IPAddress IPAddress { get; set; }
        IDictionary<string, object> Attributes { get; }

        string FileName { get; set; }

        void StartAsync();
        void Stop();
        void Suspend();
        void Resume();

        void Send(byte[] data, MlSocket recipient);
        void GetFileData();

        MlSocket GetMlSocket();
    }
}
