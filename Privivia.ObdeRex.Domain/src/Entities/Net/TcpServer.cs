/*
 * Runs a TCP listener on a background thread that accepts device connections one at a time. It
 * wraps each connection in an MlSocket and a StateObject and keeps them in a locked list, so Send
 * can find a recipient by remote address and port. StartCommunicator must run first: it creates
 * the listener, the accept thread and a timer that every LostTimeOut milliseconds drops entries
 * whose TcpClient was cleared or is no longer connected. Each accept callback stays in a read loop
 * for its client, and however that loop ends it goes through RemoveSocket, which closes the client
 * and raises ClientDisconnected. Stop clears Listening, signals the events the accept thread waits
 * on, then stops the listener and closes the clients.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Privivia.ObdeRex.Domain.Entities.Events.EventHandlers;
using Privivia.ObdeRex.Domain.Entities.Net.MlNet;
using Privivia.ObdeRex.Domain.Interfaces.Net.MlNet;

namespace Privivia.ObdeRex.Domain.Entities.Net
{
    public partial class TcpServer : ICommunicator
    {
        /// <summary>
        /// Milliseconds; used both as the period of the cleanup timer and as the longest time Stop
        /// waits on _autoResetEvent.
        /// </summary>
        private const int LostTimeOut = 5000;
        /// <summary>
        /// The listener of this TcpServer instance; StartCommunicator stops whatever listener is
        /// already there before replacing it.
        /// </summary>
        private TcpListener _listener;
        /// <summary>
        /// Gate for the accept loop: reset before each BeginAcceptTcpClient and set by
        /// AcceptClient, so only one accept is pending at a time; Stop also sets it to release the
        /// loop.
        /// </summary>
        private readonly ManualResetEvent _manualResetEvent;
        /// <summary>
        /// Set by the accept thread when its loop ends, and by Stop; Stop waits on it for up to
        /// LostTimeOut.
        /// </summary>
        private readonly AutoResetEvent _autoResetEvent;
        /// <summary>
        /// Accepted clients; additions and removals are made while holding this list's monitor.
        /// </summary>
        private readonly List<StateObject> _connectedSockets;
        /// <summary>
        /// Maps clients to partner clients; RemoveSocket unlinks a client from these chains while
        /// holding the table's monitor.
        /// </summary>
        private readonly Hashtable _connectedTable;
        private Thread _serverTread;
        private Timer _lostTimer;
        /// <summary>
        /// Kept in step with _connectedSockets through Interlocked calls and exposed as
        /// Connections.
        /// </summary>
        private int _socketCount;
        /// <summary>
        /// True from StartCommunicator until near the end of Stop; Send refuses to write while it
        /// is false.
        /// </summary>
        private bool _started; 

        #region ICommunicator Implementation

        public event StatusChangedEventHandler StatusChanged;
        public event ExceptionEventHandler ExceptionThrown;
        public event ClientConnectedEventHandler ClientConnected;
        public event ClientDisconnectedEventHandler ClientDisconnected;

        public IPAddress IPAddress
        {
            get;
            set;
        }

        public IDictionary<string, object> Attributes
        {
            get;
            private set;
        }

        public string FileName
        {
            get;
            set;
        }

        public string AdapterId
        {
            get;
            set;
        }

        public object Port
        {
            get;
            set;
        }

        public int ReadBufferSize
        {
            get;
            set;
        }

        public int Connections
        {
            get { return _socketCount; }
        }

        public bool Listening
        {
            get;
            private set;
        }

        public bool UseDtr
        {
            get;
            set;
        }

        /// <summary>
        /// Always reports 0; no rate is measured here.
        /// </summary>
        public double Datarate
        {
            get { return 0; }
        }

        #endregion

        #region Construction

        /// <summary>
        /// Uses the first address the resolver returns for localhost, with port 3620.
        /// </summary>
        public TcpServer() : this(Dns.GetHostEntry("localhost").AddressList[0], 3620)
        {
        }

        public TcpServer(int port) : this(Dns.GetHostEntry("localhost").AddressList[0], port)
        {
        }

        /// <summary>
        /// Port is stored as an object, so StartCommunicator casts it back to int; a non-int value
        /// assigned later fails that cast.
        /// </summary>
        public TcpServer(IPAddress ipAddress, int port)
        {
            Port = port;
            Attributes = new Dictionary<string, object>();
            IPAddress = ipAddress;

            _manualResetEvent = new ManualResetEvent(false);
            _autoResetEvent = new AutoResetEvent(false);
            _connectedSockets = new List<StateObject>();
            _connectedTable = new Hashtable();

            if (StatusChanged != null)
            {
                StatusChanged(CommunicatorState.Idle);
            }
        }

        #endregion

        #region ICommunicator Members

        public Guid DataBufferId { get; }

        /// <summary>
        /// Calling it twice restarts: a running server is stopped and any previous listener is
        /// closed before a new one is bound. Status goes Listening, then Started, and the method
        /// always returns true, so a bind failure comes out as an exception rather than as false.
        /// </summary>
        public bool StartCommunicator()
        {
            if (Listening)
            {
                Stop();
            }

            if (_listener != null)
            {
                _listener.Stop();
            }
            
            _listener = new TcpListener(new IPEndPoint(IPAddress, (int)Port) );
            _listener.Start();

            Listening = true;
            _started = true;
        
            if (StatusChanged != null)
            {
                StatusChanged(CommunicatorState.Listening);
            }

            // Background thread, so it does not keep the process alive if Stop is never called.
            _serverTread = new Thread(Start) { IsBackground = true };
            _serverTread.Start();

            // The first check fires after LostTimeOut ms and then every LostTimeOut ms.
            _lostTimer = new Timer(CheckSockets, null, LostTimeOut, LostTimeOut);

            if (StatusChanged != null)
            {
                StatusChanged(CommunicatorState.Started);
            }

            return true;
        }

        public void Suspend()
        {
        }

        public void Resume()
        {
        }

        /// <summary>
        /// Raises Stopping, disposes the cleanup timer, then shuts down the accept loop, stops the
        /// listener, closes the clients and raises Stopped.
        /// </summary>
        public void Stop()
        {
            if (StatusChanged != null)
            {
                StatusChanged(CommunicatorState.Stopping);
            }

            if (_lostTimer != null)
            {
                _lostTimer.Dispose();
            }

            _lostTimer = null;

            if (_serverTread != null && !_serverTread.IsAlive)
            {
                // try to stop listening just in case the server thread is holding on to the 
                // _autoResetEvent. AutoReset event will no wait if it has already been set, and will then continue.
                _autoResetEvent.Set();
            }

            // Cleared before the accept thread is woken below, so its while test fails and the
            // loop ends.
            Listening = false;

            if (_serverTread != null)
            {
                // wake the server thread so that it leaves its accept loop
                _manualResetEvent.Set();
            }

            // Returns once the accept thread has left its loop, or at once if the branch above
            // set _autoResetEvent; otherwise Stop blocks for up to LostTimeOut ms.
            _autoResetEvent.WaitOne(LostTimeOut, false);

            _started = false;

            _listener?.Stop();
            List<StateObject> sockets;
            lock (_connectedSockets)
            {
                sockets = _connectedSockets.ToList();
            }
            foreach (var state in sockets)
            {
                RemoveSocket(state);
            }
            
            if (StatusChanged != null)
            {
                StatusChanged(CommunicatorState.Stopped);
            }
        }

        /// <summary>
        /// Matches the recipient against every connected client by the string form of the remote
        /// address and by port; if several match, the last one wins. It throws when the server is
        /// not started or no connected match exists, but write failures (disposed or closed stream,
        /// I/O errors) are swallowed, so returning normally does not show that the bytes arrived.
        /// </summary>
        public void Send(byte[] data, MlSocket recipient)
        {
            // Ensure the server has started already
            if (!_started)
            {
                throw new Exception("Server is not running");
            }

            // Find a TcpClient that matches the intended recipient
            TcpClient recipientClient = null;
            lock (_connectedSockets)
            {
                foreach (StateObject stateObject in (from connectedSocket in _connectedSockets
                                                     select new { connectedSocket, endPoint = (IPEndPoint)connectedSocket.TcpClient.Client.RemoteEndPoint }).Where(a => a.endPoint.Address.ToString() == recipient.IPEndPoint.Address.ToString()).Where(a => a.endPoint.Port == recipient.IPEndPoint.Port).Select(a => a.connectedSocket)) {
                    recipientClient = stateObject.TcpClient;
                }
            }

            // If we didn't find a match, exit
            if (recipientClient == null || !recipientClient.Connected)
            {
                throw new Exception("The intended recipient is not connected");
            }

            // Write the data to the recipient client's stream
            try
            {
                recipientClient.GetStream().Write(data, 0, data.Length);
            }
            catch (ObjectDisposedException)
            {
            }
            catch (InvalidOperationException)
            {
            }
            catch (ArgumentNullException)
            {
            }
            catch (ArgumentOutOfRangeException)
            {
            }
            catch (global::System.IO.IOException)
            {
            }
            
        }

        #endregion

        #region Server Logic

        /// <summary>
        /// Accept loop on the server thread: each pass resets the gate, starts one asynchronous
        /// accept and blocks until AcceptClient or Stop sets the gate, so accepts never overlap.
        /// Its end sets _autoResetEvent so a waiting Stop is released; an exception is then
        /// reported through ExceptionThrown with 0.
        /// </summary>
        private void Start()
        {
            try
            {
                while (Listening)
                {
                    _manualResetEvent.Reset();
                    _listener.BeginAcceptTcpClient(AcceptClient, _listener);
                    _manualResetEvent.WaitOne();
                }
                _autoResetEvent.Set();
            }
            catch (Exception e)
            {
                _autoResetEvent.Set();
                ExceptionThrown(e, 0);
            }
        }

        /// <summary>
        /// Runs on an I/O callback thread. The gate is set first so the accept loop can post the
        /// next accept, because this callback stays busy reading its client for the whole
        /// connection.
        /// </summary>
        private void AcceptClient(IAsyncResult ar)
        {
            _manualResetEvent.Set();

            // Get the TcpClient
            var listener = (TcpListener)ar.AsyncState;
            TcpClient tcpClient;
            try
            {
                tcpClient = listener.EndAcceptTcpClient(ar);
            }
            catch (Exception e) when (e is SocketException || e is ObjectDisposedException)
            {
                // Stop stops the listener while an accept is still pending, which ends it here.
                return;
            }

            // Get the socket
            var mlSocket = new MlSocket((IPEndPoint)tcpClient.Client.RemoteEndPoint, this, false);

            // Trigger the event handler
            if (ClientConnected != null)
            {
                ClientConnected(mlSocket);
            }
            
            // Read from the socket until it gets shut down
            var state = new StateObject(tcpClient, mlSocket);
            
            try
            {
                // Count and list are updated together; the list lock is held only for the Add.
                Interlocked.Increment(ref _socketCount);
                Monitor.Enter(_connectedSockets);
                _connectedSockets.Add(state);
                Monitor.Exit(_connectedSockets);

                // Each Read call consumes from the client's stream; the loop ends once Connected
                // turns false.
                while (tcpClient.Connected)
                {   
                    // Read the data
                    mlSocket.Read(tcpClient.GetStream());
                }
            }
            catch (Exception e)
            {
                // A failed read is reported through ExceptionThrown with 0.
                ExceptionThrown?.Invoke(e, 0);
            }
            finally
            {
                // However the read loop ends, the client is removed and closed, raising
                // ClientDisconnected.
                RemoveSocket(state);
            }
        }

        /// <summary>
        /// Timer callback: the timer is paused first so a slow pass cannot overlap the next tick,
        /// and the finally block restores the period even if removal throws. A tick after Stop
        /// disposed the timer does nothing. Entries whose TcpClient is null or no longer connected
        /// are passed to RemoveSocket.
        /// </summary>
        private void CheckSockets(object eventState)
        {
            var timer = _lostTimer;
            if (!TryChangeTimer(timer, -1)) return;
            try
            {
                List<StateObject> sockets;
                lock (_connectedSockets)
                {
                    sockets = _connectedSockets.Where(state => !(state.TcpClient?.Connected ?? false)).ToList();
                }
                foreach (StateObject state in sockets) {
                    RemoveSocket(state);
                }
            }
            finally
            {
                TryChangeTimer(timer, LostTimeOut);
            }
        }

        private static bool TryChangeTimer(Timer timer, int period)
        {
            try
            {
                return timer != null && timer.Change(period, period);
            }
            catch (ObjectDisposedException)
            {
                return false;
            }
        }

        /// <summary>
        /// The Contains check means the count is decremented and ClientDisconnected is raised only
        /// once per state. Afterwards the client is unlinked from _connectedTable, its stream and
        /// connection are closed, and the state's TcpClient is set to null.
        /// </summary>
        private void RemoveSocket(StateObject state)
        {
            var tcpClient = state.TcpClient;

            Monitor.Enter(_connectedSockets);
            if (_connectedSockets.Contains(state))
            {
                _connectedSockets.Remove(state);
                Interlocked.Decrement(ref _socketCount);

                if (ClientDisconnected != null)
                {
                    ClientDisconnected(state.MlSocket);
                }
            }
            Monitor.Exit(_connectedSockets);

            // Treats the table as chains of key to value. If the partner points back at the client
            // (A→B, B→A), both entries go. Otherwise the code follows the chain from the partner
            // until it finds the key pointing at the client and repoints it at the partner: with
            // A→B, B→C, C→A, removing A leaves B→C, C→B. The walk stops when a value is not itself
            // a key, and nothing is removed if the partner is not a key.
            Monitor.Enter(_connectedTable);
            if (tcpClient != null && _connectedTable.ContainsKey(tcpClient))
            {
                // put the partner socket into a local here, since this method is re-entrant.
                var partner = _connectedTable[tcpClient];

                if (_connectedTable.ContainsKey(partner))
                {
                    if (_connectedTable.ContainsKey(_connectedTable[partner]))
                    {
                        _connectedTable.Remove(tcpClient);
                        if (tcpClient.Equals(_connectedTable[partner])) // self-loop
                        {
                            _connectedTable.Remove(partner);
                        }
                        else // not a self-loop, find the one pointing to client, and make it point at partner
                        {
                            var k = partner;
                            while (true)
                            {
                                var v = _connectedTable[k];
                                if (tcpClient.Equals(v))
                                {
                                    _connectedTable[k] = partner;
                                    break;
                                }

                                if (!_connectedTable.ContainsKey(v))
                                {
                                    break;
                                }

                                k = v;
                            }
                        }
                    }
                    else
                    {
                        throw new Exception("Socket is not in the connected hash table");
                    }
                }
            }
            Monitor.Exit(_connectedTable);

            if (tcpClient == null)
                return;

            try
            {
                // The stream is closed only while the client is still connected; an
                // InvalidOperationException from either close is ignored, so the state's TcpClient
                // is still set to null.
                if (tcpClient.Connected)
                {
                    tcpClient.GetStream().Close();
                }

                tcpClient.Close();
            }
            catch (InvalidOperationException)
            {
            }

            state.TcpClient = null;
        }

        #endregion
    }
}
