/*
 * Opens a serial port and streams its incoming bytes into a GlobalDataExchangeHub buffer, which is
 * registered under a fresh id at construction and removed in Dispose. StartCommunicator configures
 * and opens the port, then starts two loops: a timer that asks the MlSocket to read every
 * ReceiveInterval milliseconds, and a background thread that drains the port into the hub buffer.
 * Stop ends both loops by clearing _stillAlive and disposing the timer, while Suspend and Resume
 * pause and restart only the timer. An open that fails with an IOException is retried recursively
 * up to a fixed count, and the static ListDevices methods find ports by USB vendor and product
 * ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using Privivia.ObdeRex.Domain.Entities.Events.EventHandlers;
using Privivia.ObdeRex.Domain.Entities.Net.MlNet;
using Privivia.ObdeRex.Domain.Entities.System.IO.Ports;
using Privivia.ObdeRex.Domain.Interfaces.Net.MlNet;
using IoC = Caliburn.Micro.IoC;
using SerialPort = Privivia.ObdeRex.Domain.Entities.System.IO.Ports.SerialPort;
using Castle.Core.Logging;

namespace Privivia.ObdeRex.Domain.Entities.Net
{
    [Serializable]
    public class ComClient : ICommunicator, IDisposable
    {
        #region constants

        /// <summary>
        /// Each IOException adds one to _tryCount, which starts at 1, before this check, so at most
        /// 9 opens are tried in total. _tryCount is never reset, so the count carries over to later
        /// StartCommunicator calls.
        /// </summary>
        private const int MaxRetries = 10;

        #endregion

        #region fields

        private readonly IMlSocket _mlSocket;
        [NonSerialized]
        private SerialPort _serialPort;

        [NonSerialized]
        private Timer _timer;
        /// <summary>
        /// Keeps RunBufferUpdater looping; Stop clears it from another thread.
        /// </summary>
        private bool _stillAlive;
        private Guid _dataBufferId;
        private int _tryCount = 1;
        private Guid _id;
        #endregion

        #region properties

        public IPAddress IPAddress { get; set; }

        public IDictionary<string, object> Attributes { get; private set; }

        public string FileName { get; set; }

        public string AdapterId { get; set; }

        public object Port { get; set; }

        /// <summary>
        /// 1 while the port is open, otherwise 0.
        /// </summary>
        public int Connections => (_serialPort == null || !_serialPort.IsOpen) ? 0 : 1;

        public int ReadBufferSize { get; set; }

        public bool Listening { get; private set; }

        public double Datarate => _serialPort.BaudRate;

        public Guid DataBufferId => _dataBufferId;

        #endregion

        #region events

        [field: NonSerialized]
        public event StatusChangedEventHandler StatusChanged;

        [field: NonSerialized]
        public event ExceptionEventHandler ExceptionThrown;

        [field: NonSerialized]
        public event ClientConnectedEventHandler ClientConnected;

        [field: NonSerialized]
        public event ClientDisconnectedEventHandler ClientDisconnected;
        #endregion

        #region constructors

        /// <summary>
        /// Registers the hub buffer under a new id before creating the socket, and passes
        /// additional to MlSocket unchanged.
        /// </summary>
        public ComClient(bool additional = false)
        {
            _id = Guid.NewGuid();
            Attributes = new Dictionary<string, object>();
            IPAddress = Dns.GetHostEntry("localhost").AddressList[0];
            _dataBufferId = Guid.NewGuid();
            GlobalDataExchangeHub.AddBuffer(_dataBufferId);
            _mlSocket = new MlSocket(this, additional);
        }

        #endregion

        #region methods

        public bool StartCommunicator()
        {
            var state = false;
            try
            {
                if (_serialPort == null)
                    _serialPort = new SerialPort();
                _serialPort.PortName = Port.ToString();
                // ReadBufferSize becomes the receive queue size. The receive interval of 5 also
                // sets the timer period below.
                _serialPort.RxQueue = (uint) ReadBufferSize;
                _serialPort.ReceiveInterval = 5;
                // EnableDtr has to be stored as a bool, because the value is cast directly.
                if (Attributes.ContainsKey("EnableDtr") && (bool)Attributes["EnableDtr"])
                    _serialPort.UseDtr = System.IO.Ports.HsOutput.Online;
                // Closing first lets a repeated start reopen the same port.
                if (_serialPort.IsOpen)
                    _serialPort.Close();
                _serialPort.Open();
                // A failed discard is reported but does not stop the start.
                try
                {
                    _serialPort.DiscardInBuffer();
                }
                catch (Exception e)
                {
                    ExceptionThrown?.Invoke(e, _tryCount);
                }

                // Started is raised even when the port did not open; in that case false is
                // returned and no further events follow.
                StatusChanged?.Invoke(CommunicatorState.Started);
                if (!_serialPort.IsOpen) return state;
                Listening = true;
                // The handlers are copied to locals, so an unsubscribe between the null check and
                // the call cannot leave them null.
                var statusChanged = StatusChanged;
                var connected = ClientConnected;
                // Fires first after one interval and then every interval, each time calling
                // Elapsed, which asks the MlSocket to read.
                _timer?.Dispose();
                _timer = new Timer(Elapsed, null, _serialPort.ReceiveInterval, _serialPort.ReceiveInterval);
                statusChanged?.Invoke(CommunicatorState.Listening);
                connected?.Invoke(_mlSocket);
                var wasAlive = _stillAlive;
                _stillAlive = true;

                // Runs as a background thread, so it does not keep the process alive; it ends when
                // Stop clears _stillAlive.
                if (!wasAlive)
                    new Thread(RunBufferUpdater) {IsBackground = true, Name="ComClient"}.Start();

                state= true;
            }
            catch (Exception e)
            {
                // Only an IOException raises the try count and can lead to a retry; any other
                // exception is reported and false is returned. The port is closed and disposed
                // before the recursive retry.
                var et = ExceptionThrown;
                if (e is global::System.IO.IOException)
                    _tryCount++;
                et?.Invoke(e, _tryCount);
                if (_serialPort != null)
                {
                    if (_serialPort.IsOpen)
                        _serialPort.Close();
                    _serialPort.Dispose();
                    _serialPort = null;
                }

                if (e is global::System.IO.IOException && _tryCount < MaxRetries)
                    state = StartCommunicator();
            }

            return state;
        }

        /// <summary>
        /// Suspend and Resume both need a started communicator, since they use the timer and port
        /// created in StartCommunicator. A value of -1 is Timeout.Infinite, which halts the timer
        /// without disposing it.
        /// </summary>
        public void Suspend()
        {
            _timer.Change(-1, -1);
        }

        public void Resume()
        {
            _timer.Change(_serialPort.ReceiveInterval, _serialPort.ReceiveInterval);
        }

        /// <summary>
        /// Clears the loop flag first so the buffer thread exits, disposes the timer, and brackets
        /// the port close with the Stopping and Stopped events. The hub buffer stays registered
        /// until Dispose.
        /// </summary>
        public void Stop()
        {
            Listening = false;
            _stillAlive = false;
            if (_timer != null)
            {
                _timer.Change(-1, -1);
                _timer.Dispose();
                _timer = null;
            }

            var sc = StatusChanged;
            sc?.Invoke(CommunicatorState.Stopping);
            if (_serialPort != null && _serialPort.IsOpen)
                _serialPort.Close();
            sc?.Invoke(CommunicatorState.Stopped);
        }

        public void Send(byte[] data, MlSocket recipient)
        {
            try
            {
                // Writes only while the port is open; write errors go to ExceptionThrown with the
                // current try count.
                if (_serialPort != null && _serialPort.IsOpen)
                    _serialPort.Write(data, 0, data.Length);
            }
            catch (Exception e)
            {
                ExceptionThrown?.Invoke(e, _tryCount);
            }
        }

        public void GetFileData()
        {
        }

        public bool CompareMlSocket(IMlSocket mlSocket)
        {
            return (_mlSocket == mlSocket);
        }

        public IMlSocket GetMlSocket()
        {
            return _mlSocket;
        }

        /// <summary>
        /// Removes the hub buffer only; it does not stop the loops or close the port, which is done
        /// by Stop.
        /// </summary>
        public void Dispose()
        {
            GlobalDataExchangeHub.RemoveBuffer(_dataBufferId);
        }
        #endregion

        #region private methods

        private void Elapsed(object state)
        {
            _mlSocket.Read(true);
        }

        /// <summary>
        /// Reads as many bytes as Length reports waiting and repeats until it reports none, so data
        /// arriving during reading joins the same single write to the hub. For example, 40 waiting
        /// bytes followed by 8 more produce one 48-byte write. The thread sleeps 5 ms only after a
        /// write, and exceptions are logged while the loop goes on.
        /// </summary>
        private void RunBufferUpdater()
        {
            while (_stillAlive)
            {
                try
                {
                    var stream = _serialPort;
                    if (stream != null)
                    {
                        long dataLeft = stream.Length;
                        var fullBuffer = new List<byte>();
                        while (dataLeft > 0)
                        {
                            var buffer = new byte[dataLeft];
                            var readChars = stream.Read(buffer, 0, (int) dataLeft);
                            dataLeft = stream.Length;
                            if (readChars == 0) continue;
                            fullBuffer.AddRange(buffer.Take(readChars));
                        }

                        if (!fullBuffer.Any()) continue;
                        GlobalDataExchangeHub.WriteAllData(_dataBufferId, fullBuffer.ToArray());
                        Thread.Sleep(5);
                    }
                }
                catch (Exception e)
                {
                    IoC.Get<ILogger>().Warn("Com-Client while loop error");
                    IoC.Get<ILogger>().Warn(e.Message);
                }
            }

            _stillAlive = false;
            IoC.Get<ILogger>().Info("[ComClient] - We are finished. See you later.");
            
        }
        /// <summary>
        /// Matches "VID_" plus the vendor id anywhere in the hardware id, ignoring case. The second
        /// overload also requires the product id; for example, vid "abcd" and pid "12ef" search for
        /// "VID_ABCD&amp;PID_12EF".
        /// </summary>
        public static List<DeviceInfo> ListDevices(string vid)
        {
            return Win32DeviceMgmt.GetAllComPorts().Where(t => t.HardwareId.ToUpper().Contains("VID_" + vid.ToUpper())).ToList();
        }

        public static List<DeviceInfo> ListDevices(string vid, string pid)
        {
            var query = $"VID_{vid}&PID_{pid}".ToUpper();
            return Win32DeviceMgmt.GetAllComPorts().Where(t => t.HardwareId.ToUpper().Contains(query)).ToList();
        }

        #endregion
    }
}
