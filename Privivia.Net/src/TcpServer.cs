/*
 * Accepts TCP clients and sends byte data to them by endpoint. StartAsync opens the listener and
 * starts a background thread that repeatedly begins an asynchronous accept, then waits on the
 * manual reset event until the accept callback fires. Each callback then stays on its pool thread,
 * reading from its client through the MlSocket until the connection drops. Accepted clients are
 * kept in _connectedSockets, guarded by locking the list, and _socketCount is kept beside it
 * through Interlocked. Stop unblocks the pending accept with a loopback connection, waits briefly
 * on the auto reset event and aborts the thread, while a timer prunes closed entries every five
 * seconds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Privivia.ObdeRex.Messages;
using Privivia.Net.MlNet;

namespace Privivia.Net
{
    public partial class TcpServer : ICommunicator
    {
        #region Private Constants

        /// <summary>
        /// Milliseconds. This is both the socket-check timer period and the longest time Stop waits
        /// for the listen thread to signal.
        /// </summary>
        private const int LostTimeOut = 5000;

        #endregion

        #region Public Events

        public event StatusChangedEventHandler StatusChanged;

        public event ExceptionEventHandler ExceptionThrown;

        public event ClientConnectedEventHandler ClientConnected;

        public event ClientDisconnectedEventHandler ClientDisconnected;

        #endregion

        #region Fields

        /// <summary>
        /// The listener of this TcpServer instance. StartAsync stops whatever listener is already
        /// there before creating its own.
        /// </summary>
        private TcpListener _listener;
        /// <summary>
        /// Signalled by AcceptClient so that the listen loop in Start can begin the next accept.
        /// </summary>
        private readonly ManualResetEvent _manualResetEvent;
        /// <summary>
        /// Set when the listen thread ends, or by Stop itself if the thread is already dead, so
        /// that Stop's wait can return before its timeout.
        /// </summary>
        private readonly AutoResetEvent _autoResetEvent;

        private readonly List<StateObject> _connectedSockets;
        /// <summary>
        /// Read by RemoveSocket as a ring of client-to-next-client links.
        /// </summary>
        private readonly Hashtable _connectedTable;
        private Thread _serverTread;
        private Timer _lostTimer;
        private int _socketCount;
        private bool _started;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the IP address.
        /// </summary>
        /// <value>The IP address.</value>
        public IPAddress IPAddress { get; set; }

        public IDictionary<string, object> Attributes { get; private set; }

        public string FileName { get; set; }

        /// <summary>
        /// Held as object but unboxed with (int) in StartAsync and Stop, so it must hold a boxed
        /// int or those casts throw InvalidCastException.
        /// </summary>
        public object Port { get; set; }

        public int ReadBufferSize { get; set; }

        public int Connections
        {
            // Incremented in AcceptClient and decremented in RemoveSocket, both through
            // Interlocked.
            get { return _socketCount;  }
        }

        public bool Listening { get; private set; }

        public bool UseDtr { get; set; }

        public double Datarate
        {
            get { return 0; }
        }

        #endregion

        /// <summary>
        /// Controller constructor
        /// </summary>
        public TcpServer() : this(Dns.GetHostEntry("localhost").AddressList[0], 3620)
        { 
            
        }

        /// <summary>
        /// Binds to whichever address the resolver lists first for "localhost". The parameterless
        /// constructor does the same with port 3620.
        /// </summary>
        public TcpServer(int port) : this(Dns.GetHostEntry("localhost").AddressList[0], port)
        {

        }

        /// <summary>
        /// Controller constructor
        /// </summary>
        /// <param name="ipAddress">IP address</param>
        /// <param name="port">Port</param>
        public TcpServer(IPAddress ipAddress, int port)
        {
            Port = port;
            Attributes=new Dictionary<string, object>();
            IPAddress = ipAddress;
            _manualResetEvent = new ManualResetEvent(false);
            _autoResetEvent = new AutoResetEvent(false);
            _connectedSockets = new List<StateObject>();
            _connectedTable = new Hashtable();

            StatusChanged?.Invoke(CommunicatorState.Idle);
        }

        /// <summary>
        /// Public method for starting the server
        /// </summary>
        public void StartAsync()
        {
            // A running session is stopped first, so StartAsync may be called again to restart.
            if (Listening)
            {
                Stop();
            }
            if (_listener != null)
            {
                _listener.Stop();
            }
            _listener = new TcpListener(IPAddress, (int)Port);
            _listener.Start();
            Listening = true;
            _started = true;
            StatusChanged?.Invoke(CommunicatorState.Listening);

            // Runs as a background thread, so the accept loop does not keep the process alive.
            _serverTread = new Thread(Start);
            _serverTread.IsBackground = true;
            _serverTread.Start();

            // The first check runs after LostTimeOut ms and then repeats at that interval. Stop
            // disposes this timer and reads _serverTread, so Stop requires StartAsync to have run.
            _lostTimer = new Timer(CheckSockets, null, LostTimeOut, LostTimeOut);
            StatusChanged?.Invoke(CommunicatorState.Started);
        }

        public void Suspend()
        {

        }

        public void Resume()
        {

        }

        /// <summary>
        /// Public method for stopping the server
        /// </summary>
        public void Stop()
        {
            StatusChanged?.Invoke(CommunicatorState.Stopping);

            _lostTimer.Dispose();
            _lostTimer = null;

            if (!_serverTread.IsAlive)
            {
                _autoResetEvent.Set();
            }
            // Cleared before the loopback connect so that, when the pending accept completes, the
            // listen loop sees false and exits instead of starting another accept.
            Listening = false;
            
            // Cancel listening
            var address = IPAddress.Any.Equals(IPAddress) ? IPAddress.Loopback
                : IPAddress.IPv6Any.Equals(IPAddress) ? IPAddress.IPv6Loopback : IPAddress;
            var tcpEndPoint = new IPEndPoint(address, (int)Port);
            var tcpClient = new TcpClient(address.AddressFamily);
            // Connecting to the server's own port completes the pending BeginAcceptTcpClient. Its
            // callback sets the manual reset event and releases the waiting listen thread.
            tcpClient.Connect(tcpEndPoint);
            tcpClient.Client.Shutdown(SocketShutdown.Both);
            tcpClient.Client.Close();
            tcpClient.Close();
            // Waits at most LostTimeOut ms. The result is ignored and the thread is aborted either
            // way.
            _autoResetEvent.WaitOne(LostTimeOut, false);
            _started = false;
            _serverTread.Abort();
            _listener.Stop();
            List<StateObject> sockets;
            lock (_connectedSockets)
            {
                sockets = _connectedSockets.ToList();
            }
            foreach (var state in sockets)
            {
                RemoveSocket(state);
            }
            StatusChanged?.Invoke(CommunicatorState.Stopped);
        }

        public void Send(byte[] data, MlSocket recipient)
        {
            // _started is set in StartAsync and cleared in Stop, so sending before starting or
            // after stopping throws.
            if (!_started)
            {
                throw new Exception("Server is not running");
            }

            TcpClient client = null;
            // Matches on address text and port. If several states match, the loop leaves the last
            // one in client.
            lock (_connectedSockets)
            {
                foreach (var t in _connectedSockets.Select(connectedSocket => new
                {
                    connectedSocket,
                    endPoint = (((IPEndPoint)(connectedSocket.TcpClient.Client.RemoteEndPoint)))
                })
                .Where(t => t.endPoint.Address.ToString() == recipient.IPEndPoint.Address.ToString())
                .Where(t => t.endPoint.Port == recipient.IPEndPoint.Port)
                .Select(t => t.connectedSocket))
                {
                    client = t.TcpClient;
                }
            }
            if (client == null || !client.Connected)
            {
                throw new Exception("The intended recipient is not connected");
            }
            // Write failures of the listed kinds, such as a stream already closed, are caught, so
            // Send then returns without any signal to the caller.
            try
            {
                client.GetStream().Write(data, 0, data.Length);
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
            catch (System.IO.IOException)
            {

            }
        }

        #region Private Methods

        /// <summary>
        /// The thread method for listening for and accepting clients
        /// </summary>
        private void Start()
        {
            try
            {
                while (Listening)
                {
                    // Reset before each accept so that WaitOne below blocks until this accept's
                    // callback sets it.
                    _manualResetEvent.Reset();

                    // Begin to asynchronously accept a client
                    _listener.BeginAcceptTcpClient(AcceptClient, _listener);

                    // Blocks until AcceptClient runs, after which the loop checks Listening again.
                    _manualResetEvent.WaitOne();
                }
                _autoResetEvent.Set();
            }
            catch (Exception e)
            {
                // Releases Stop's wait and reports the exception with a counter of 0, after which
                // the thread ends.
                _autoResetEvent.Set();
                ExceptionThrown?.Invoke(e, 0);
            }
        }

        /// <summary>
        /// Called by BeginAcceptTcpClient when a client is available. 
        /// 
        /// The EndAcceptTcpClient method is called to obtain a check the socket
        /// and check it implements IP6, IP4 or other addresses.
        /// The client is used to create a MlSocket and the event ClientConnected 
        /// is triggered passing the MlSocket as the argument.
        /// </summary>
        /// <param name="ar"></param>
        private void AcceptClient(IAsyncResult ar)
        {
            // Signalled first so the listen thread starts the next accept at once, because this
            // callback keeps its thread until the client disconnects.
            _manualResetEvent.Set();
            var listener = (TcpListener) ar.AsyncState;
            var client = listener.EndAcceptTcpClient(ar);

            var endPoint = (IPEndPoint) client.Client.RemoteEndPoint;
            var mlSocket = new MlSocket(endPoint, this);

            // Subscribers see the MlSocket before the client is added to _connectedSockets, so a
            // Send issued from inside the handler does not yet find this recipient.
            ClientConnected?.Invoke(mlSocket);

            var state = new StateObject(client, mlSocket);
            try
            {
                Interlocked.Increment(ref _socketCount);
                
                lock (_connectedSockets)
                {
                    _connectedSockets.Add(state);
                }

                // Reads repeatedly until the TcpClient reports that it is disconnected. How much
                // each Read consumes is up to MlSocket.
                while (client.Connected)
                {
                    mlSocket.Read(client.GetStream());
                }
            }
            catch (Exception e)
            {
                // Any read failure is reported with a counter of 0.
                ExceptionThrown?.Invoke(e, 0);
            }
            finally
            {
                // The client is removed and closed however the read loop ends.
                RemoveSocket(state);
            }
        }

        private void CheckSockets(object eventState)
        {
            // Stops the timer while this pass runs so a slow pass cannot overlap the next tick.
            // The finally block re-arms it.
            var timer = _lostTimer;
            if (!TryChangeTimer(timer, Timeout.Infinite)) return;
            try
            {
                // States whose TcpClient is no longer connected or already set to null are removed here.
                List<StateObject> sockets;
                lock (_connectedSockets)
                {
                    sockets = _connectedSockets.Where(state => !(state.TcpClient?.Connected ?? false)).ToList();
                }
                foreach (var socket in sockets)
                {
                    RemoveSocket(socket);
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

        private void RemoveSocket(StateObject state)
        {
            var tcpClient = state.TcpClient;
            // Removal, the count decrement and ClientDisconnected happen only if the state is
            // still listed. A second call for the same state therefore neither decrements twice
            // nor raises the event again.
            lock (_connectedSockets)
            {
                if (_connectedSockets.Contains(state))
                {
                    _connectedSockets.Remove(state);
                    Interlocked.Decrement(ref _socketCount);
                    ClientDisconnected?.Invoke(state.MlSocket);
                }
            }

            lock (_connectedTable)
            {
                if (tcpClient != null && _connectedTable.ContainsKey(tcpClient))
                {
                    // Walks the ring to splice tcpClient out. With A→B and B→A, removing A deletes
                    // both keys. With A→B, B→C and C→A, removing A walks from B to C, finds C
                    // pointing at A and repoints C to B, leaving B→C→B.
                    var next = _connectedTable[tcpClient];

                    if (_connectedTable.ContainsKey(next))
                    {
                        var firstNext = _connectedTable[next];

                        if (_connectedTable.ContainsKey(firstNext))
                        {
                            _connectedTable.Remove(tcpClient);

                            if (tcpClient.Equals(_connectedTable[next]))
                            {
                                _connectedTable.Remove(next);
                            }
                            else
                            {
                                var nextNext = next;

                                while (true)
                                {
                                    var nextnextnext = _connectedTable[nextNext];

                                    if (tcpClient.Equals(nextnextnext))
                                    {
                                        _connectedTable[nextNext] = next;
                                        break;
                                    }
                                    if (!_connectedTable.ContainsKey(nextnextnext))
                                    {
                                        break;
                                    }
                                    nextNext = nextnextnext;
                                }
                            }
                        }
                        else
                        {
                            // Reached when the entry two links past tcpClient is not itself a key.
                            throw new Exception("Socket is not in the connected hash table");
                        }
                    }
                }
            }

            // Close connection
            if (tcpClient == null) return;

            try
            {
                // The stream is closed only while the client is connected. An
                // InvalidOperationException from either close is ignored.
                if (tcpClient.Connected)
                {
                    tcpClient.GetStream().Close();
                }

                tcpClient.Close();
            }
            catch (InvalidOperationException)
            {
            }

            // Marks the state as closed. A later call for the same state reads a null client and
            // returns before closing anything.
            state.TcpClient = null;
        }

        #endregion
    }
}
