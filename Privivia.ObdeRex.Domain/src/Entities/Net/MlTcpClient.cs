/*
 * Connects to the measuring device over TCP once a wireless adapter is found joined to one of the
 * device's networks. Two loops then run: a 10 ms timer that asks the socket wrapper to read, and a
 * background thread that copies every byte arriving on the stream into this instance's buffer in
 * GlobalDataExchangeHub. The constructor registers that buffer under a new Guid and Dispose
 * unregisters it, so the buffer lasts as long as the object, not just one connection. Stop tears
 * down the timer, stream and client. If the tracked wireless adapter goes down, seen through
 * NetworkChange, the link is stopped and ClientDisconnected is raised.
 */
namespace Privivia.ObdeRex.Domain.Entities.Net
{
    using System;
    using global::System.Collections.Generic;
    using global::System.Linq;
    using global::System.Net;
    using global::System.Net.NetworkInformation;
    using global::System.Net.Sockets;
    using global::System.Text;
    using global::System.Threading;

    using Caliburn.Micro;

    using Castle.Core.Logging;

    using Common.Extensions;

    using Events.EventHandlers;

    using Interfaces.Net.MlNet;
    using Interfaces.Shared;

    using ManagedWifi;

    using MlNet;

    /// <summary>The ml tcp client socket.</summary>
    public class MlTcpClient : ICommunicator, IDisposable
    {
        /// <summary>The socket.</summary>
        private readonly IMlSocket _mlSocket;

        /// <summary>The client.</summary>
        private TcpClient _client;

        /// <summary>The _stream.</summary>
        private NetworkStream _netStream;

        /// <summary>The _timer.</summary>
        private Timer _timer;

        /// <summary>The ip address.</summary>
        private IPAddress _ipAddress;

        /// <summary>The _port.</summary>
        private int _port;
        /// <summary>
        /// Static, so every instance shares it: it keeps RunBufferUpdater looping, and a Stop on
        /// any instance ends the loops of all of them.
        /// </summary>
        internal static bool _stillAlive;

        /// <summary>The client connected.</summary>
        public event ClientConnectedEventHandler ClientConnected;

        /// <summary>The client disconnected.</summary>
        public event ClientDisconnectedEventHandler ClientDisconnected;

        /// <summary>The status changed.</summary>
        public event StatusChangedEventHandler StatusChanged;

        /// <summary>The exception thrown.</summary>
        public event ExceptionEventHandler ExceptionThrown;

        /// <summary>Gets or sets the port.</summary>
        public object Port { get; set; }

        /// <summary>Gets the connections.</summary>
        public int Connections => _client != null ? 1 : 0;

        /// <summary>Gets or sets the read buffer size.</summary>
        public int ReadBufferSize { get; set; }

        /// <summary>Gets a value indicating whether listening.</summary>
        public bool Listening { get; private set; }

        /// <summary>Gets the datarate.</summary>
        public double Datarate { get; }

        /// <summary>Gets or sets the ip address.</summary>
        public IPAddress IPAddress { get; set; }

        /// <summary>Gets the attributes.</summary>
        public IDictionary<string, object> Attributes { get; }

        /// <summary>Gets or sets the file name.</summary>
        public string FileName { get; set; }

        /// <summary>Gets or sets the adapter id.</summary>
        public string AdapterId { get; set; }

        /// <summary>Gets the data buffer id.</summary>
        public Guid DataBufferId => _dataBufferId;

        /// <summary>The data buffer id.</summary>
        private Guid _dataBufferId;

        /// <summary>The _receive interval.</summary>
        private int _receiveInterval = 10;

        /// <summary>Initializes a new instance of the <see cref="MlTcpClient"/> class.</summary>
        public MlTcpClient()
        {
            // The settings service is resolved through IoC, so the container must be set up before
            // an instance is constructed.
            _ipAddress = IoC.Get<ICommunicationSettings>().TcpAddress;
            _port = IoC.Get<ICommunicationSettings>().TcpPort;

            // Each instance gets a fresh id and therefore its own hub buffer; DataBufferId exposes
            // the id so readers can drain that same buffer.
            _dataBufferId = Guid.NewGuid();

            GlobalDataExchangeHub.AddBuffer(_dataBufferId);

            _mlSocket = new MlSocket(this);
        }

        /// <summary>The start.</summary>
        public bool StartCommunicator()
        {
            bool result = false;

            bool caughtConnectAttempt = false;

            // If no adapter is joined to a device network, no connection is attempted and the else
            // branch reports NetworkDown instead.
            AdapterId = GetConnectedAdapterId();

            if (!AdapterId.IsNullOrEmpty())
            {
                caughtConnectAttempt = true;
            }

            if (caughtConnectAttempt)
            {
                bool caughtException = false;

                try
                {
                    // If a StatusChanged subscriber throws, the exception goes to ExceptionThrown,
                    // no connection is made and the method returns false.
                    StatusChanged?.Invoke(CommunicatorState.Started);
                    Listening = true;
                }
                catch (Exception ex)
                {
                    ExceptionThrown?.Invoke(ex, 0);
                    caughtException = true;
                }

                if (!caughtException)
                {
                    TcpClient newClient = null;

                    try
                    {
                        newClient = new TcpClient(AddressFamily.InterNetwork);
                        // The 5,000,000-byte receive buffer and TCP keep-alive are set before
                        // Connect, so both apply to this connection.
                        newClient.ReceiveBufferSize = 5_000_000;
                        newClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true);
                        newClient.Connect(IPAddress ?? _ipAddress, Port as int? ?? _port);
                    }
                    catch (Exception ex)
                    {
                        // A failed connect is only logged as a warning; result becomes false and
                        // any client from an earlier start stays in place.
                        IoC.Get<ILogger>().Warn(ex.Message);
                        caughtException = true;
                    }

                    if (!caughtException)
                    {
                        // A client left from an earlier start is closed and disposed before it is
                        // replaced, so only one connection is held at a time; its timer goes too,
                        // and its updater thread and handler stay on for the new stream.
                        var running = _client != null;

                        if (running)
                        {
                            _timer?.Dispose();
                            _netStream?.Close();
                            _netStream?.Dispose();
                            _client?.Close();
                            _client?.Dispose();

                            _netStream = null;
                            _client = null;
                        }

                        _client = newClient;
                        _netStream = newClient.GetStream();
                        IoC.Get<ILogger>().Info("We are good to go!");

                        // The stream is assigned before the timer starts and before the thread is
                        // created, because both use it as soon as they run; the timer first fires
                        // after 10 ms and then every 10 ms.
                        _timer = new Timer(Elapsed, null, _receiveInterval, _receiveInterval);
                        StatusChanged?.Invoke(CommunicatorState.Listening);
                        ClientConnected?.Invoke(_mlSocket);

                        // _stillAlive must be true before the thread starts, otherwise
                        // RunBufferUpdater would exit at once.
                        _stillAlive = true;

                        if (!running)
                        {
                            var th = new Thread(RunBufferUpdater) { IsBackground = true, Name = "Ml_TPC" };
                            th.Start();

                            // The handler is subscribed only after a successful connect, and it
                            // unsubscribes itself when the adapter goes down.
                            NetworkChange.NetworkAddressChanged += NetworkChangeOnNetworkAddressChanged;
                        }
                    }

                    result = !caughtException;
                }
            }
            else
            {
                // The failure is raised through ExceptionThrown instead of being thrown, and the
                // method returns false.
                var ex = new SocketException((int)SocketError.NetworkDown);
                ExceptionThrown?.Invoke(ex, 0);
            }

            return result;
        }

        /// <summary>The request callback.</summary>
        /// <param name="ar">The ar.</param>
        private void RequestCallback(IAsyncResult ar)
        {
        }

        /// <summary>The stop.</summary>
        public void Stop()
        {
            Listening = false;
            // Clearing _stillAlive lets RunBufferUpdater leave its loop after the current pass.
            _stillAlive = false;

            StatusChanged?.Invoke(CommunicatorState.Stopping);

            if (_timer != null)
            {
                // The timer is halted before it is disposed, so no further Elapsed calls are
                // scheduled.
                _timer.Change(Timeout.Infinite, Timeout.Infinite);
                _timer.Dispose();
                _timer = null;
            }

            // Disconnect(false) shuts the socket without allowing reuse; the stream and client are
            // then disposed and set to null, and RunBufferUpdater's null check relies on that.
            _client?.Client.Disconnect(false);
            _netStream?.Dispose();
            _netStream = null;
            _client?.Close();
            _client?.Dispose();
            _client = null;

            // The hub buffer is kept, so bytes already received can still be read after Stop.
            _mlSocket.ResetList();

            StatusChanged?.Invoke(CommunicatorState.Stopped);
            IoC.Get<ILogger>().Info("Communication stopped.");
        }

        /// <summary>The suspend.</summary>
        public void Suspend()
        {
            // Only the read timer pauses; the updater thread keeps filling the hub buffer. _timer
            // is null before a successful start and after Stop, so Suspend and Resume need a
            // running connection.
            _timer.Change(Timeout.Infinite, Timeout.Infinite);
        }

        /// <summary>The resume.</summary>
        public void Resume()
        {
            _timer.Change(_receiveInterval, _receiveInterval);
        }

        /// <summary>The send.</summary>
        /// <param name="data">The data.</param>
        /// <param name="recipient">The recipient.</param>
        public void Send(byte[] data, MlSocket recipient)
        {
            try
            {
                // With no stream, nothing is sent and data is not touched at all; write errors go
                // to ExceptionThrown and are not rethrown.
                _netStream?.Write(data, 0, data.Length);
            }
            catch (Exception ex)
            {
                ExceptionThrown?.Invoke(ex, 0);
            }
        }

        /// <summary>The get file data.</summary>
        public void GetFileData()
        {
        }

        /// <summary>The get ml socket.</summary>
        public IMlSocket GetMlSocket()
        {
            return _mlSocket;
        }

        /// <summary>The get connected adapter id.</summary>
        /// <returns>The <see cref="string"/>.</returns>
        public static string GetConnectedAdapterId()
        {
            // Keeps only networks that use the CCMP cipher, whose SSID (the first SSIDLength bytes
            // read as ASCII) starts with one of the device prefixes, and that have a saved profile
            // and are currently connected; the query yields the GUIDs of the adapters on those
            // networks.
            var connectedAdapterIds =
                from adapter in new WlanClient().Interfaces
                let networks = adapter.GetAvailableNetworkList(0)
                from network in networks
                where network.dot11DefaultCipherAlgorithm == Wlan.Dot11CipherAlgorithm.CCMP
                let ssid = Encoding.ASCII.GetString(network.dot11Ssid.SSID, 0, (int)network.dot11Ssid.SSIDLength)
                where ssid.StartsWith("dynaSpeed_") || ssid.StartsWith("DSU_") || ssid.StartsWith("DSU Lite_")
                where (network.flags & Wlan.WlanAvailableNetworkFlags.HasProfile) != 0
                where (network.flags & Wlan.WlanAvailableNetworkFlags.Connected) != 0
                select adapter.InterfaceGuid;

            if (connectedAdapterIds.Any())
            {
                // The query is lazy, so Any and FirstOrDefault each run the WLAN scan again. The
                // GUID is formatted lowercase and without braces, which is the form
                // NetworkChangeOnNetworkAddressChanged compares against.
                return connectedAdapterIds.FirstOrDefault().ToString().ToLower();
            }

            return null;
        }

        /// <summary>The get wlan interface.</summary>
        /// <param name="interfaceId">The interface id.</param>
        /// <returns>The <see cref="WlanClient.WlanInterface"/>.</returns>
        public static WlanClient.WlanInterface GetWlanInterface(string interfaceId)
        {
            var client = new WlanClient();
            // The string must parse as a Guid, such as the value from GetConnectedAdapterId, or
            // the Guid constructor throws; the method returns null when no interface has that id.
            var id = new Guid(interfaceId);
            return client.Interfaces.FirstOrDefault(i => i.InterfaceGuid == id);
        }

        /// <summary>
        /// Dispose method
        /// </summary>
        public void Dispose()
        {
            // The connection is not closed here; only Stop does that.
            GlobalDataExchangeHub.RemoveBuffer(_dataBufferId);
        }

        /// <summary>The run buffer updater.</summary>
        private void RunBufferUpdater()
        {
            while (_stillAlive)
            {
                try
                {
                    // The stream is checked again on every pass because Stop sets it to null.
                    if (_netStream != null)
                    {
                        var cache = new List<byte>();

                        // Bytes are read one at a time while any are waiting, then handed to the
                        // hub as one batch.
                        while (_netStream.DataAvailable)
                        {
                            var value = (byte)_netStream.ReadByte();
                            cache.Add(value);
                        }

                        if (cache.Any())
                        {
                            GlobalDataExchangeHub.WriteAllData(_dataBufferId, cache.ToArray());
                            // The thread pauses only after a batch was written; when no data has
                            // arrived, the loop checks again right away.
                            Thread.Sleep(5);
                        }
                    }
                }
                catch (Exception ae)
                {
                    // Errors are logged and the loop carries on for as long as _stillAlive stays
                    // true.
                    IoC.Get<ILogger>().Warn("Ml-TCP-Client while loop error");
                    IoC.Get<ILogger>().Warn(ae.Message ?? "");
                }
            }

            _stillAlive = false;
            IoC.Get<ILogger>().Info("[MlTcp-Client] - We are finished. See you later.");
        }

        /// <summary>The network change on network address changed.</summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void NetworkChangeOnNetworkAddressChanged(object sender, EventArgs e)
        {
            // Before a successful start, or after a drop has been handled, no adapter is tracked,
            // so the event is ignored.
            if (AdapterId.IsNullOrEmpty())
            {
                return;
            }

            foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
            {
                char[] charsToTrim = { '{', '}' };
                // NetworkInterface ids carry braces and may be uppercase, so they are lowercased
                // and trimmed to match AdapterId: {6B29FC40-CA47-1067-B31D-00DD010662DA} becomes
                // 6b29fc40-ca47-1067-b31d-00dd010662da.
                if (ni.Id.ToLower().Trim(charsToTrim).Equals(AdapterId))
                {
                    Console.WriteLine("   {0} is {1}", ni.Name, ni.OperationalStatus);
                    // Teardown happens only when the tracked adapter is a Wi-Fi interface that is
                    // Down; any other address change leaves the link open.
                    if (ni.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 && ni.OperationalStatus == OperationalStatus.Down)
                    {
                        Stop();
                        // AdapterId is cleared and the handler removed after Stop, so later
                        // address events do nothing; ClientDisconnected is raised last.
                        AdapterId = null;
                        NetworkChange.NetworkAddressChanged -= NetworkChangeOnNetworkAddressChanged;
                        ClientDisconnected?.Invoke(_mlSocket);
                    }
                }
            }
        }

        /// <summary>The network change on network availability changed.</summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void NetworkChangeOnNetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {
        }

        /// <summary>The elapsed.</summary>
        /// <param name="state">The state.</param>
        private void Elapsed(object state)
        {
            // Runs on a thread-pool thread every 10 ms while the timer is active.
            _mlSocket.Read(true);
        }

        /// <summary>The update buffer on elapsed.</summary>
        /// <param name="state">The state.</param>
        private void UpdateBufferOnElapsed(object state)
        {
            // Each byte is written on its own, so the hub's list and buffer locks are taken once
            // per byte.
            while (_netStream != null && _netStream.DataAvailable)
            {
                var value = (byte)_netStream.ReadByte();
                GlobalDataExchangeHub.WriteSingleData(_dataBufferId, value);
            }
        }
    }
}
