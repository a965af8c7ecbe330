/*
 * Keeps one main connection (a TCP server and/or a serial client, picked by USB vendor and product
 * id) and any number of extra serial clients, and tracks the units of each MlSocket they produce.
 * Two WMI watchers started by the constructor react to devices being plugged in or removed: they
 * call Connect, or tear clients down. Socket callbacks then register units, check their firmware
 * and raise this class's events. A shared 1001 ms timer marks units offline when they have not
 * been seen for over 3003 ms. ResetTimestamp, a sync-check timer and a delay timer drive timestamp
 * synchronisation and the optional ask-before-reset prompt, which goes to views through the event
 * aggregator. In the Test edition none of this starts, and the proxy only listens for aggregator
 * messages.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Management;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using Caliburn.Micro;
using Castle.Core.Logging;
using Privivia.Common;
using Privivia.Interception;
using Privivia.ObdeRex.Units;
using Privivia.Net;
using Privivia.Net.MlNet;
using NHibernate.Criterion;
using MessageActions = Privivia.Common.MessageActions;
using Timer = System.Timers.Timer;

namespace Privivia.ObdeRex
{
    /// <summary>
    /// Receives MessageForNetProxy through the event aggregator, subscribed at the end of the
    /// constructor, and talks back to views with MessageForMainView, MessageForTestView and
    /// MessageForUpdateView.
    /// </summary>
    public class NetProxy : INetProxy, IHandle<MessageForNetProxy>
    {
        #region Events

        public event UnitConnectedEventHandler UnitConnected;
        public event UnitDisconnectedEventHandler UnitDisconnected;
        /// <summary>
        /// Handlers receive an int that is either AggregateUnitStatus, a single unit's own flags,
        /// or the literal 0 or 1 sent by the connect and disconnect paths.
        /// </summary>
        public event UnitStatusChangedEventHandler UnitStatusChanged;
        public event UnitUpdateRequiredEventHandler UnitUpdateRequired;
        /// <summary>
        /// Raised by ResetTimestamp just before the sync request goes to the Dsu. The main socket
        /// and each main-socket unit subscribe. Units are unsubscribed again when they time out,
        /// disconnect or a RemoveTimestampReset message names them.
        /// </summary>
        public event TimestampResetedEventHandler TimestampReseted;
        public event BootloaderConnectedEventHandler BootloaderConnected;
        /// <summary>
        /// Raised when no online sync candidate is left unsynced, and also straight away when no
        /// main socket exists yet.
        /// </summary>
        public event SystemSyncedEventHandler SystemSynced;
        #endregion

        #region Properties

        /// <summary>
        /// Null until ClientConnected has stored a main socket; after that it is the value
        /// collection of that socket's unit dictionary, so it follows later additions and removals.
        /// </summary>
        public ICollection<Unit> Units
        {
            get => _mlSocket?.Units.Values;
        }

        /// <summary>
        /// Flattens the units of every extra socket into a new list. With no extra socket it
        /// returns null rather than an empty list, so callers test for null before using it.
        /// </summary>
        public ICollection<Unit> AdditionalUnits
        {
            get
            {
                lock (_additionalMlSockets)
                {
                    if (_additionalMlSockets.Any())
                    {
                        var otherUnits = _additionalMlSockets.SelectMany(t => t.Units.Values).ToList();

                        return otherUnits;
                    }

                    return null;
                }
            }
        }

        /// <summary>
        /// Merges main and extra units with a fixed priority: any LowBattery wins, then any Busy,
        /// then Offline if no unit is Online, otherwise Online. For example, one unit
        /// Online|LowBattery and another Online|Busy give LowBattery. With no units at all the
        /// result is Offline.
        /// </summary>
        public int AggregateUnitStatus
        {
            get
            {
                var units = new List<Unit>();

                if (Units != null)
                    units.AddRange(Units);

                if (AdditionalUnits != null)
                    units.AddRange(AdditionalUnits);

                if (!units.Any())
                    return UnitStatus.Offline;

                if (units.Any(t => t.Status.HasFlag(UnitStatus.LowBattery)))
                    return UnitStatus.LowBattery;

                if (units.Any(t => t.Status.HasFlag(UnitStatus.Busy)))
                    return UnitStatus.Busy;

                if (!units.Any(t => t.Status.HasFlag(UnitStatus.Online)))
                    return UnitStatus.Offline;

                return UnitStatus.Online;
            }
        }

        /// <summary>
        /// Switches the 1001 ms status poll on or off. That timer is created only when the first
        /// client of either kind connects.
        /// </summary>
        public bool Polling
        {
            get
            {
                return _timer.Enabled;
            }
            set
            {
                _timer.Enabled = value;
            }
        }

        public bool Testing { get; set; }

        public bool ShouldAskBeforeReset { get; set; }

        /// <summary>
        /// While true, connecting main-socket units do not restart the delay timer, so no reset
        /// prompt or ResetNotAsked is raised during start-up.
        /// </summary>
        public bool StartingUp { get; set; }

        /// <summary>
        /// Asked marks that the reset question is showing in a view. ResetFlag is set when the user
        /// declines, or when another reset request arrives while the question is open. While
        /// ResetFlag is set, the delay timer and ResetNotAsked handling stay silent until a
        /// positive answer clears it.
        /// </summary>
        public bool Asked { get; set; }

        public bool ResetFlag { get; set; }

        public bool Synchronizing { get; set; }
        #endregion

        #region Fields

        /// <summary>
        /// Resolved from IoC by name. Each stays null when its setting is off, and all three stay
        /// null in the Test edition.
        /// </summary>
        private readonly ICommunicator _comClient;
        private readonly ICommunicator _tcpServer;
        private readonly ICommunicator _fileDataProvider;

        /// <summary>
        /// Shared status-poll timer. It is created on the first connect of either kind and stopped
        /// when the last connection goes away.
        /// </summary>
        private Timer _timer;
        private Timer _resetTimestampTimer;
        /// <summary>
        /// All four are single-shot timers. _syncCheckTimer re-arms itself from its own handler.
        /// _delayTimer is restarted for every connecting unit, so it fires only once a burst of
        /// connections has settled.
        /// </summary>
        private Timer _syncCheckTimer;
        private Timer _delayTimer;
        private readonly Timer _jumpMatCheckTimer;
        /// <summary>
        /// Port of the latest extra device that matched product 101A. _jumpMatCheckTimer reads it
        /// two seconds after it was seen.
        /// </summary>
        private string _jumpMatPort;

        /// <summary>
        /// Set once the sync check finds nothing left to wait for. It is cleared again whenever
        /// ResetTimestamp arms the check timer.
        /// </summary>
        private bool _stopSyncCheck;
        private bool _stopResetTimer;

        private MlSocket _mlSocket;

        private ManagementEventWatcher _watcher;
        private ManagementEventWatcher _extraDeviceWatcher;

        private bool _canReset;
        /// <summary>
        /// True while a device-removal teardown of extra sockets is running. Device-arrival
        /// handling for extra devices waits until it drops back to false.
        /// </summary>
        private bool _closingComClient;
        /// <summary>
        /// Counts sync-check ticks since the counter was last cleared. It goes back to 0 when it
        /// reaches 7 and on every all-synced ResetTimestamp.
        /// </summary>
        private int _syncCheckRetries;

        private readonly ICommunicationSettings _communicationSettings;
        [NonSerialized]
        private readonly IEventAggregator _eventAggregator;
        private readonly SoftwareEditions _edition;

        /// <summary>
        /// Main-socket units that connected and still need a timestamp reset.
        /// MlSocketOnUnitConnected keeps at most one entry per UnitId.
        /// </summary>
        private List<Unit> _waitingResetList;
        private List<ComClient> _additionalClients;
        private List<MlSocket> _additionalMlSockets;
        /// <summary>
        /// Ports of extra devices with product id 1000. AdditionalClientConnected removes each
        /// entry once the socket for that port has connected.
        /// </summary>
        private List<string> _bootloaderPorts;

        private bool _statusCheckDisabled;
        #endregion

        /// <summary>
        /// Edition, settings and communicators are resolved first. Handlers are attached and timers
        /// built next. Only after that are Connect and Watch called, because their callbacks use
        /// all of these.
        /// </summary>
        public NetProxy()
        {
            _eventAggregator = IoC.Get<IEventAggregator>();
            _edition = IoC.Get<ILicenseChecker>().Edition;
            _waitingResetList = new List<Unit>();
            _additionalClients = new List<ComClient>();
            _additionalMlSockets = new List<MlSocket>();
            _bootloaderPorts = new List<string>();

            if (_edition != SoftwareEditions.Test)
            {
                _communicationSettings = IoC.Get<ICommunicationSettings>();

                if (_communicationSettings.EnableTcp)
                {
                    _tcpServer = IoC.Get<ICommunicator>("TcpServer");

                    // Communicators come from the container and may already be listening. They are
                    // stopped before handlers are attached, and Connect starts them again.
                    if (_tcpServer.Listening)
                    {
                        _tcpServer.Stop();
                    }

                    _tcpServer.ExceptionThrown += HandleException;
                    _tcpServer.ClientConnected += ClientConnected;
                    _tcpServer.ClientDisconnected += ClientDisconnected;
                }

                if (_communicationSettings.EnableUsb)
                {
                    _comClient = IoC.Get<ICommunicator>("ComClient");

                    if (_comClient.Listening)
                    {
                        _comClient.Stop();
                    }

                    _comClient.ExceptionThrown += HandleException;
                    _comClient.ClientConnected += ClientConnected;
                    _comClient.ClientDisconnected += ClientDisconnected;
                    _comClient.StatusChanged += StatusChanged;
                }

                _fileDataProvider = IoC.Get<ICommunicator>("FileDataProvider");

                // Checks once a second whether every sync candidate reports Synced, and re-arms
                // itself until that is true or no candidate is left.
                _syncCheckTimer = new Timer
                {
                    Interval = 1000,
                    AutoReset = false
                };

                _syncCheckTimer.Elapsed += (s, a) =>
                {
                    if (_stopSyncCheck)
                        return;

                    // Sync candidates are online, not OutOfRange, not a Bootloader and not on
                    // mainboard 2 or 4. ResetTimestamp uses the same filter.
                    var sUnits = Units
                        .Where(t =>
                            t.UnitType.MainboardId != 2 &&
                            t.UnitType.MainboardId != 4 &&
                            t.Status.HasFlag(UnitStatus.Online) &&
                            !t.Status.HasFlag(UnitStatus.OutOfRange) &&
                            !(t is Bootloader))
                        .ToList();

                    var sUnitCheck = sUnits.All(t => t.Synced);

                    // ResetTimestamp then takes its all-synced path, which raises SystemSynced
                    // after 500 ms and prunes the waiting list.
                    if (sUnitCheck || !sUnits.Any())
                    {
                        _stopSyncCheck = true;
                        ResetTimestamp();
                        return;
                    }

                    // Starting with the counter at 0, ticks one to seven raise it to 7. The eighth
                    // tick, about eight seconds after the request, clears it and sends the sync
                    // request again.
                    if (_syncCheckRetries == 7)
                    {
                        _syncCheckRetries = 0;
                        ResetTimestamp();
                    }

                    _syncCheckTimer.Start();
                    _syncCheckRetries++;
                };

                // Each connecting main-socket unit restarts this timer, so after a burst of
                // connections it fires once, 500 ms after the last one.
                _delayTimer = new Timer
                {
                    AutoReset = false,
                    Interval = 500,
                };

                _delayTimer.Elapsed += (sender, args) =>
                {
                    // Follows the same rules as the ResetNotAsked case in Handle. When asking is
                    // enabled it shows the question once in the test view and then stays quiet
                    // while it is open. Otherwise it tells the main view directly, passing the
                    // first waiting unit.
                    if (ResetFlag)
                        return;

                    if (ShouldAskBeforeReset && Asked == false)
                    {
                        Asked = true;

                        Task.Factory.StartNew(() =>
                        {
                            _eventAggregator.Publish(new MessageForTestView(MessageActions.SetResetUIVisibility));
                        });

                        return;
                    }

                    if (ShouldAskBeforeReset)
                        return;

                    // FirstOrDefault passes null when the waiting list is empty.
                    _eventAggregator.Publish(new MessageForMainView(MessageActions.ResetNotAsked, _waitingResetList.FirstOrDefault()));
                };

                // Checks a freshly plugged product-101A device two seconds after its port was
                // seen, so its socket has had time to enumerate units.
                _jumpMatCheckTimer = new Timer
                {
                    AutoReset = false,
                    Interval = 2000
                };

                _jumpMatCheckTimer.Elapsed += (sender, args) =>
                {
                    var mlSocket = _additionalClients.FirstOrDefault(t => (string)t.Port == _jumpMatPort).GetMlSocket();

                    if (mlSocket == null)
                        return;

                    // A socket that has enumerated no units in that time is switched into
                    // bootloader mode, and the main view is told the user must run a firmware
                    // update.
                    if (mlSocket.Units == null || !mlSocket.Units.Any())
                    {
                        Unit.GoToBootloader(mlSocket, 7);

                        const string text = "The contact mat you just plugged in, has an old firmware version, and therefore it was set into bootloader mode. To use it further, you have to open sensors panel and select Firmware update.";

                        var m = new MessageForMainView(MessageActions.FirmwareMatsUnsupported, text);
                        _eventAggregator.Publish(m);
                    }
                };

                // The main connection comes first, then every extra vendor device present at
                // start-up. Only then do the watchers start handling later plug and unplug events.
                Connect();
                Connect(true);

                Watch();
            }

            _eventAggregator.Subscribe(this);
        }

        /// <summary>
        /// With extraDevice false, this restarts the main TCP server and serial client and never
        /// reads port. With extraDevice true, it creates one ComClient per extra port: either the
        /// given port, or every vendor-266D device except the three main products.
        /// </summary>
        public void Connect(bool extraDevice = false, string port = "")
        {
            if (!extraDevice)
            {
                // Units of the previous main socket are dropped before reconnecting, so stale
                // units do not stay in Units.
                _mlSocket?.Units.Clear();

                if (_communicationSettings.EnableTcp)
                {
                    _tcpServer.IPAddress = _communicationSettings.TcpAddress;
                    _tcpServer.Port = _communicationSettings.TcpPort;

                    _tcpServer.StartAsync();
                    _tcpServer.ExceptionThrown -= HandleException;
                    _tcpServer.ExceptionThrown += HandleException;
                }

                if (_communicationSettings.EnableUsb)
                {
                    _comClient.IPAddress = _communicationSettings.TcpAddress;
                    _comClient.Port = _communicationSettings.ComPort;
                    _comClient.ReadBufferSize = _communicationSettings.ReadBufferSize;

                    // DTR is passed through the client's Attributes dictionary. The key is set to
                    // true when enabled and removed otherwise, so a missing key means off.
                    if (_communicationSettings.EnableDtr)
                    {
                        if (((IDictionary<string, object>)_comClient.Attributes).ContainsKey("EnableDtr"))
                        {
                            ((IDictionary<string, object>)_comClient.Attributes)["EnableDtr"] = true;
                        }
                        else
                        {
                            ((IDictionary<string, object>)_comClient.Attributes).Add("EnableDtr", true);
                        }
                    }
                    else
                    {
                        if (((IDictionary<string, object>)_comClient.Attributes).ContainsKey("EnableDtr"))
                        {
                            ((IDictionary<string, object>)_comClient.Attributes).Remove("EnableDtr");
                        }
                    }

                    // A connected device with product 1004 is preferred, then 103E, then 1001.
                    // When none is present, the port from the settings stays in use.
                    var testDevice = ComClient.ListDevices("266D", "1004").FirstOrDefault() ?? ComClient.ListDevices("266D", "103E").FirstOrDefault() ?? ComClient.ListDevices("266D", "1001").FirstOrDefault();
                    if (testDevice != null)
                    {
                        _comClient.Port = testDevice.Port;
                    }

                    var portNames = SerialPort.GetPortNames();
                    // The client starts only if its port exists on the system right now. In that
                    // case the chosen port is written back to the settings and the try count goes
                    // back to 1.
                    if (portNames.Contains(_comClient.Port))
                    {
                        _communicationSettings.CommunicationTryCount = 1;
                        _communicationSettings.ComPort = _comClient.Port.ToString();

                        _comClient.ExceptionThrown -= HandleException;
                        _comClient.ExceptionThrown += HandleException;

                        _comClient.StartAsync();

                        IoC.Get<LoggingInterceptor>().Logger.Info($"Connected via serial port {_comClient.Port}");
                    }
                }
            }
            else
            {
                var comPorts = new List<string>();

                if (String.IsNullOrEmpty(port))
                {
                    // Without a port, every vendor device except the three main products becomes
                    // an extra client. Product 1000 devices are still connected, but they are also
                    // recorded as bootloader ports so AdditionalClientConnected handles them
                    // differently.
                    var ergoComPorts = ComClient.ListDevices("266D");
                    if (ergoComPorts.Any())
                    {
                        comPorts.AddRange(ergoComPorts.Where(t => !t.HardwareId.Contains("PID_1004") && !t.HardwareId.Contains("PID_1001") && !t.HardwareId.Contains("PID_103E")).Select(t => t.Port).ToList());
                        _bootloaderPorts.AddRange(ergoComPorts.Where(t => t.HardwareId.Contains("PID_1000")).Select(t => t.Port).ToList());
                    }
                }
                else
                {
                    comPorts.Add(port);

                    var bootloaderDevices = ComClient.ListDevices("266D", "1000");
                    // A given port is first checked against product 1000 (bootloader), then
                    // against product 101A, which arms the two-second firmware check. Any other
                    // port is simply connected.
                    if (bootloaderDevices.Any(t => t.Port.Equals(port)))
                    {
                        _bootloaderPorts.Add(port);
                    }
                    else
                    {
                        var jumpMatDevices = ComClient.ListDevices("266D", "101A");
                        if (jumpMatDevices.Any(t => t.Port.Equals(port)))
                        {
                            _jumpMatPort = port;
                            _jumpMatCheckTimer.Start();
                        }
                    }
                }

                // Each client is stored in _additionalClients so the removal watcher can later
                // find it by socket, stop it and detach its handlers.
                foreach (var p in comPorts)
                {
                    var client = new ComClient
                    {
                        Port = p,
                        ReadBufferSize = _communicationSettings.ReadBufferSize
                    };

                    client.ExceptionThrown += HandleException;
                    client.ClientConnected += AdditionalClientConnected;
                    client.StatusChanged += StatusChanged;

                    _additionalClients.Add(client);

                    client.StartAsync();
                }
            }
        }

        /// <summary>
        /// Stops the poll and tells main-socket units to stop transmitting and recording. It then
        /// stops both watchers and whichever main communicators are enabled.
        /// </summary>
        public void Disconnect()
        {
            if (_timer != null)
            {
                _timer.Elapsed -= Elapsed;
                _timer.Stop();
            }

            if (Units != null)
            {
                Unit.RequestData(Units, TransmitMode.Off, WirelessMode.NoWireless, 0, Recording.StopRecording);
            }

            if (_watcher != null)
            {
                _watcher.Stop();
            }

            if (_extraDeviceWatcher != null)
            {
                _extraDeviceWatcher.Stop();
            }
            
            if (_communicationSettings.EnableTcp)
            {
                _tcpServer.Stop();
            }

            if (_communicationSettings.EnableUsb)
            {
                _comClient.Stop();
            }
        }

        /// <summary>
        /// Starting point of timestamp synchronisation. When nothing needs syncing it raises
        /// SystemSynced. Otherwise it arms the sync-check timer and, if a Dsu is present, sends the
        /// sync request through it.
        /// </summary>
        public void ResetTimestamp()
        {
            if (Units == null)
            {
                SystemSynced?.Invoke();

                return;
            }

            var sUnits = Units.Where(t => t.UnitType.MainboardId != 2 && t.UnitType.MainboardId != 4 && t.Status.HasFlag(UnitStatus.Online) && !t.Status.HasFlag(UnitStatus.OutOfRange) && !(t is Bootloader)).ToList();
            var sUnitCheck = sUnits.All(t => t.Synced);

            // With no candidates, All returns true, so an empty set counts as synced.
            if (sUnitCheck || !sUnits.Any())
            {
                // After 500 ms on a pool thread, units that are current candidates are removed
                // from the waiting list, and then SystemSynced is raised.
                Task.Factory.StartNew(() =>
                {
                    Thread.Sleep(500);

                    lock (_waitingResetList)
                    {
                        var waitingUnitsRemoveList = new List<Unit>();

                        foreach (var unit in _waitingResetList)
                        {
                            if (sUnits.Any(t => t.UnitId == unit.UnitId))
                            {
                                waitingUnitsRemoveList.Add(unit);
                            }
                        }

                        if (waitingUnitsRemoveList.Any())
                        {
                            foreach (var unit in waitingUnitsRemoveList)
                            {
                                _waitingResetList.Remove(unit);
                            }
                        }
                    }

                    SystemSynced?.Invoke();
                });
                
                _syncCheckRetries = 0;
                return;
            }

            // SingleOrDefault throws if the main socket holds more than one Dsu.
            var dsu = Units.SingleOrDefault(t => t is Dsu);
            var unit1 = dsu as Dsu;

            // Without a Dsu only the check timer is armed. On its eighth tick it calls
            // ResetTimestamp again, so syncing resumes once a Dsu has connected.
            if (unit1 == null)
            {
                if (Units.Any() && !_syncCheckTimer.Enabled)
                {
                    _syncCheckTimer.Start();

                    _stopSyncCheck = false;
                }

                return;
            }

            // The check timer is armed before the request goes out, so a unit reporting Synced is
            // noticed within a second.
            if (!_syncCheckTimer.Enabled)
            {
                _syncCheckTimer.Start();

                _stopSyncCheck = false;
            }

            // Event handlers run synchronously, so subscribed units and the socket handle the
            // reset before the Dsu is asked for its status. The candidates are then flagged with
            // CanSync.
            TimestampReseted?.Invoke();

            unit1.GetStatus(false, true);

            foreach (var unit in sUnits)
            {
                unit.CanSync = true;
            }

            IoC.Get<LoggingInterceptor>().Logger.InfoFormat("Sync command sendt");
        }

        /// <summary>
        /// Removes a unit by key from the main socket. TryRemove's out parameter replaces unit with
        /// the instance that was actually stored.
        /// </summary>
        public void Remove(Unit unit)
        {
            if (_mlSocket != null && _mlSocket.Units.ContainsKey(unit.Key))
            {
                if (_mlSocket.Units.TryRemove(unit.Key, out unit))
                {
                    if (Units.Contains(unit))
                    {
                        Units.Remove(unit);
                    }
                }
            }
        }

        /// <summary>
        /// With a null collection, every online non-Basic main unit must be synced. Otherwise only
        /// those whose UnitId appears in the collection are checked. An empty selection returns
        /// true.
        /// </summary>
        public bool UnitsSynced(IEnumerable<Unit> unitCollection)
        {
            bool retValue;

            if (unitCollection == null)
            {
                retValue = Units.Where(t => !(t is Basic) && t.Status.HasFlag(UnitStatus.Online)).All(t => t.Synced);

                return retValue;
            }

            var units = unitCollection.ToList();

            var unitCheck = Units.Where(t => !(t is Basic) && t.Status.HasFlag(UnitStatus.Online) && units.Any(x => x.UnitId == t.UnitId)).ToList();

            return unitCheck.All(t => t.Synced);
        }

        /// <summary>
        /// Counts errors in the shared settings. An InvalidDataException adds a data error. A
        /// Privivia IOException adds a communication error and stores counter as the try count.
        /// Error code 2 also clears every main unit's flags and marks it unsynced, which drops its
        /// Online flag.
        /// </summary>
        public void HandleException(Exception exception, int counter)
        {
            if (exception is InvalidDataException)
            {
                _communicationSettings.DataErrors += 1;
            }

            if (exception is Privivia.IO.IOException)
            {
                _communicationSettings.CommunicationErrors += 1;
                _communicationSettings.CommunicationTryCount = counter;

                if ((exception as Privivia.IO.IOException).ErrorCode == 2 && Units != null)
                {
                    foreach (var u in Units)
                    {
                        u.Status.ClearFlags();
                        u.Synced = false;
                    }
                }
            }
        }

        /// <summary>
        /// Handles four view requests: a reset request, the user's answer to the reset question,
        /// removal of a unit's TimestampReseted handler, and a firmware-update request.
        /// </summary>
        public void Handle(MessageForNetProxy message)
        {
            var action = message.Action;

            switch (action)
            {
                case MessageActions.ResetNotAsked:
                    if (ResetFlag)
                        return;

                    // Parameters holding a unit make a reset request for that unit. An empty array
                    // runs ResetTimestamp at once.
                    if (((object[])message.Parameters).Any())
                    {
                        // The first request while asking is enabled shows the question in both the
                        // test view and the update view. Another request while it is open only
                        // sets ResetFlag, which the answer handler reads later.
                        if (ShouldAskBeforeReset && Asked == false)
                        {
                            IMessage m = new MessageForTestView(MessageActions.SetResetUIVisibility);
                            _eventAggregator.Publish(m);

                            m = new MessageForUpdateView(MessageActions.SetResetUIVisibility);
                            _eventAggregator.Publish(m);

                            Asked = true;
                            return;
                        }

                        if (ShouldAskBeforeReset && Asked)
                        {
                            ResetFlag = true;
                            return;
                        }

                        var unit = (Unit)((object[])message.Parameters)[0];
                        var m2 = new MessageForMainView(MessageActions.ResetNotAsked, unit);
                        _eventAggregator.Publish(m2);
                    }
                    else
                    {
                        ResetTimestamp();
                    }
                    break;

                // Parameters[0] is the answer. An optional Parameters[1] asks for a final bare
                // ResetNotAsked even when no unit is waiting.
                case MessageActions.ResetAnswearReceived:
                    var v = (bool) ((object[]) message.Parameters)[0];

                    if (v)
                    {
                        // The flags are cleared through the INetProxy registered in IoC. The
                        // earlier ResetFlag is copied first, because it decides whether the final
                        // message is sent.
                        IoC.Get<INetProxy>().Asked = false;
                        var resetFlagCopy = IoC.Get<INetProxy>().ResetFlag;

                        IoC.Get<INetProxy>().ResetFlag = false;

                        // After 500 ms, units that went offline or are already synced are dropped.
                        // Every remaining online unsynced unit outside mainboard 2 gets its own
                        // ResetNotAsked. If none remains, one bare ResetNotAsked is sent when
                        // Parameters[1] or the copied flag asks for it. The waiting list is then
                        // always emptied.
                        Task.Factory.StartNew(() =>
                        {
                            Thread.Sleep(500);

                            if (_waitingResetList.HasAny())
                            {
                                var synced = _waitingResetList.Where(t => !t.Status.HasFlag(UnitStatus.Online) || t.Synced).ToList();

                                if (synced.Any())
                                {
                                    foreach (var unit in synced)
                                    {
                                        _waitingResetList.Remove(unit);
                                    }
                                }
                            }

                            if (_waitingResetList.HasAny())
                            {
                                var unsynced = _waitingResetList.Where(t => t.UnitType.MainboardId != 2 && t.Status.HasFlag(UnitStatus.Online) && !t.Synced).ToList();

                                if (unsynced.Any())
                                {
                                    foreach (var unit in unsynced)
                                    {
                                        _eventAggregator.Publish(new MessageForMainView(MessageActions.ResetNotAsked, unit));
                                    }
                                }
                            }
                            else
                            {
                                var msg = false;

                                if (((object[])message.Parameters).Length > 1)
                                    msg = (bool)((object[])message.Parameters)[1];


                                if (msg || resetFlagCopy)
                                {
                                    _eventAggregator.Publish(new MessageForMainView(MessageActions.ResetNotAsked));
                                }
                            }

                            _waitingResetList.Clear();
                        });
                    }
                    else
                    {
                        // A negative answer sets ResetFlag. The delay timer and later
                        // ResetNotAsked requests then do nothing until a positive answer clears
                        // it.
                        IoC.Get<INetProxy>().Asked = false;

                        IoC.Get<INetProxy>().ResetFlag = true;
                    }
                    break;

                case MessageActions.RemoveTimestampReset:
                    var unit1 = (Unit)((object[])message.Parameters)[0];
                    TimestampReseted -= unit1.TimestampReseted;
                    break;

                case MessageActions.FirmwareUpdate:
                    var unit2 = (Unit)((object[])message.Parameters)[0];
                    var firmwareVersion = (int)((object[])message.Parameters)[1];
                    // Passes a view's firmware request on to UnitUpdateRequired with 29 as the
                    // third argument; ClientCheckFirmware passes 155 in that place.
                    UnitUpdateRequired?.Invoke(unit2, firmwareVersion, 29);
                    break;
            }
        }

        /// <summary>
        /// Logs the name and UpdateCounter of each online, in-range, unsynced main unit outside
        /// mainboards 2 and 4, and returns whether any exists. Unlike the sync-candidate filter,
        /// this one does not exclude Bootloader units.
        /// </summary>
        public bool AnyUnsyncedUnits()
        {
            var b = false;

            b = Units.Any(t => t.UnitType.MainboardId != 2 && t.UnitType.MainboardId != 4 && t.Status.HasFlag(UnitStatus.Online) && !t.Status.HasFlag(UnitStatus.OutOfRange) && !t.Synced);

            var test = Units.Where(t => t.UnitType.MainboardId != 2 && t.UnitType.MainboardId != 4 && t.Status.HasFlag(UnitStatus.Online) && !t.Status.HasFlag(UnitStatus.OutOfRange) && !t.Synced).ToList();

            foreach (var unit in test)
            {
                IoC.Get<ILogger>().InfoFormat("{0} unsynced. Counter {1}", unit.Name, unit.UpdateCounter);
            }

            return b;
        }

        /// <summary>
        /// Probes the main socket again so its units announce themselves. Does nothing before a
        /// main socket exists.
        /// </summary>
        public void WhoAreYou()
        {
            if (_mlSocket != null)
            {
                Unit.Probe(_mlSocket);
            }
        }

        /// <summary>
        /// LastSeen of every main unit is set to now before checking resumes, so the 3003 ms rule
        /// in Elapsed does not time them out for the paused period. Extra-socket units are not
        /// refreshed.
        /// </summary>
        public void EnableStatusCheck()
        {
            if (Units != null)
            {
                foreach (var unit in Units)
                {
                    unit.LastSeen = DateTime.Now;
                }
            }

            _statusCheckDisabled = false;
        }

        public void DisableStatusCheck()
        {
            _statusCheckDisabled = true;
        }

        /// <summary>
        /// Two WMI watchers poll USB controller events once a second. The first matches the three
        /// main product ids; the second matches every other device of vendor 266D.
        /// __InstanceOperationEvent includes creation, deletion and modification, and the handlers
        /// act only on the first two, chosen by class name.
        /// </summary>
        private void Watch()
        {
            var portQuery = new WqlEventQuery("SELECT * FROM __InstanceOperationEvent WITHIN 1 WHERE TargetInstance ISA 'Win32_USBControllerDevice' AND (TargetInstance.__RELPATH LIKE '%DeviceId=%VID_266D&PID_1004%' OR TargetInstance.__RELPATH LIKE '%DeviceId=%VID_266D&PID_103E%' OR TargetInstance.__RELPATH LIKE '%DeviceId=%VID_266D&PID_1001%')");
            var extraDevicePortQuery = new WqlEventQuery("SELECT * FROM __InstanceOperationEvent WITHIN 1 WHERE TargetInstance ISA 'Win32_USBControllerDevice' AND TargetInstance.__RELPATH LIKE '%DeviceId=%VID_266D%' AND NOT TargetInstance.__RELPATH  LIKE '%DeviceId=%VID_266D%PID_1004%' AND NOT TargetInstance.__RELPATH  LIKE '%DeviceId=%VID_266D%PID_103E%' AND NOT TargetInstance.__RELPATH  LIKE '%DeviceId=%VID_266D%PID_1001%'");

            _watcher = new ManagementEventWatcher(portQuery);
            _watcher.EventArrived += WatcherEventArrived;
            _watcher.Start();

            _extraDeviceWatcher = new ManagementEventWatcher(extraDevicePortQuery);
            _extraDeviceWatcher.EventArrived += ExtraDeviceWatcherEventArrived;
            _extraDeviceWatcher.Start();
        }

        /// <summary>
        /// Handles plug and unplug of a main device. On arrival it reconnects the main connection;
        /// on removal it shuts that connection down once its port has disappeared.
        /// </summary>
        private async void WatcherEventArrived(object sender, EventArrivedEventArgs e)
        {
            IoC.Get<ILogger>().InfoFormat("NetProxy ---> Captured new DSU");
            ManagementBaseObject i = e.NewEvent["TargetInstance"] as ManagementBaseObject;

            if (i == null)
                return;

            var portNames = SerialPort.GetPortNames();
            string className = e.NewEvent.ClassPath.ClassName;

            // The USB device id is the text after the last backslash of the Dependent path, minus
            // its final character. For a path ending in \ABC" this gives ABC.
            string dependent = i["Dependent"].ToString();

            int pos = dependent.LastIndexOf("\\", StringComparison.Ordinal);
            string usbDeviceId = dependent.Substring(pos + 1, dependent.Length - pos - 2);

            var searcher = new ManagementObjectSearcher(@"root\CIMV2", "SELECT * FROM Win32_PnPEntity WHERE deviceID LIKE '%" + usbDeviceId + "%'");
            ManagementObjectCollection devices = searcher.Get();

            // Port names are taken from the PnP captions, between the first '(' and the last ')'.
            // A caption "USB Serial Device (COM5)" gives COM5, and captions without both brackets
            // are skipped.
            var ports = devices
                .Cast<ManagementObject>()
                .Select(obj => obj["Caption"])
                .Select(caption => new { caption, sindex = caption.ToString().IndexOf('(') })
                .Select(a => new { a, eindex = a.caption.ToString().LastIndexOf(')') })
                .Where(a => a.a.sindex > -1)
                .Where(a => a.eindex > -1)
                .Select(a => a.a.caption.ToString().Substring(a.a.sindex + 1, a.eindex - a.a.sindex - 1));

            switch (className)
            {
                case "__InstanceCreationEvent":
                    foreach (var port in ports)
                    {
                        // While the main client holds a connection, an arrival on a different port
                        // ends the handler, so the current device stays in use.
                        if (_comClient?.Connections > 0)
                        {
                            if (((object)_comClient.Port).ToString() != port)
                                return;
                        }

                        // The serial port may show up later than the USB event. The list is polled
                        // every 100 ms for up to 3 s; on timeout portNames stays empty and nothing
                        // is connected.
                        if (!portNames.Any())
                        {
                            var cts = new CancellationTokenSource();
                            var ct = cts.Token;
                            cts.CancelAfter(TimeSpan.FromMilliseconds(3000));

                            await Task.Run(async () =>
                            {
                                try
                                {
                                    while (!portNames.Any())
                                    {
                                        portNames = SerialPort.GetPortNames();
                                        ct.ThrowIfCancellationRequested();
                                        await Task.Delay(100);
                                    }
                                }
                                catch (OperationCanceledException)
                                {
                                }
                            }, ct);
                        }

                        if (portNames.Contains(port))
                        {
                            // Connect with extraDevice false never reads port, so this runs its
                            // own device search again.
                            Connect(port: port);
                        }
                    }
                    break;
                case "__InstanceDeletionEvent":
                    // Removal is acted on only if the main client is connected and its port is no
                    // longer listed. The poll timer is stopped only when no extra sockets remain.
                    if (_comClient?.Connections > 0)
                    {
                        if (!portNames.Contains(((object)_comClient.Port).ToString()))
                        {
                            if (_timer != null && !_additionalMlSockets.Any())
                            {
                                _timer.Elapsed -= Elapsed;
                                _timer.Stop();
                            }

                            _comClient.Stop();
                            ClientDisconnected(_mlSocket);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Parses the event the same way as WatcherEventArrived, but for all other vendor devices.
        /// Both branches run on the thread pool so the WMI callback returns at once.
        /// </summary>
        private void ExtraDeviceWatcherEventArrived(object sender, EventArrivedEventArgs e)
        {
            ManagementBaseObject i = e.NewEvent["TargetInstance"] as ManagementBaseObject;

            if (i == null)
                return;

            var portNames = SerialPort.GetPortNames();
            string className = e.NewEvent.ClassPath.ClassName;

            string dependent = i["Dependent"].ToString();

            int pos = dependent.LastIndexOf("\\", StringComparison.Ordinal);
            string usbDeviceId = dependent.Substring(pos + 1, dependent.Length - pos - 2);

            var searcher = new ManagementObjectSearcher(@"root\CIMV2", "SELECT * FROM Win32_PnPEntity WHERE deviceID LIKE '%" + usbDeviceId + "%'");
            ManagementObjectCollection devices = searcher.Get();

            var ports = devices
                .Cast<ManagementObject>()
                .Select(obj => obj["Caption"])
                .Select(caption => new { caption, sindex = caption.ToString().IndexOf('(') })
                .Select(a => new { a, eindex = a.caption.ToString().LastIndexOf(')') })
                .Where(a => a.a.sindex > -1)
                .Where(a => a.eindex > -1)
                .Select(a => a.a.caption.ToString().Substring(a.a.sindex + 1, a.eindex - a.a.sindex - 1));

            switch (className)
            {
                case "__InstanceCreationEvent":
                    Task.Run(async () =>
                    {
                        // New extra clients wait until a running teardown has finished, so they
                        // are not added while that teardown is changing _additionalClients and
                        // _additionalMlSockets.
                        while (_closingComClient)
                        {
                            await Task.Delay(100);
                        }

                        foreach (var port in ports)
                        {
                            if (!portNames.Any())
                            {
                                var cts = new CancellationTokenSource();
                                var ct = cts.Token;
                                cts.CancelAfter(TimeSpan.FromMilliseconds(3000));

                                await Task.Run(async () =>
                                {
                                    try
                                    {
                                        while (!portNames.Any())
                                        {
                                            portNames = SerialPort.GetPortNames();
                                            ct.ThrowIfCancellationRequested();
                                            await Task.Delay(100);
                                        }
                                    }
                                    catch (OperationCanceledException)
                                    {
                                    }
                                }, ct);
                            }

                            if (portNames.Contains(port))
                            {
                                Connect(true, port);
                            }
                        }
                    });
                    break;
                case "__InstanceDeletionEvent":
                    Task.Run(async () =>
                    {
                        _closingComClient = true;

                        // The removed port is not matched here. Instead the teardown waits until
                        // at least one extra socket has no online unit, which happens once the
                        // status poll has timed its units out after about 3 s.
                        while (_additionalMlSockets.Any() && _additionalMlSockets.All(t => t.Units.Any(u => u.Value.Status.HasFlag(UnitStatus.Online))))
                        {
                            await Task.Delay(100);
                        }

                        // Every socket whose units are all offline, including one with no units,
                        // is stopped, detached and removed from both lists.
                        var offlineMlSockets = _additionalMlSockets.Where(t => t.Units.All(u => !u.Value.Status.HasFlag(UnitStatus.Online))).ToList();

                        foreach (var mlSocket in offlineMlSockets)
                        {
                            var comClient = _additionalClients.FirstOrDefault(t => t.CompareMlSocket(mlSocket));

                            if (comClient == null)
                                continue;

                            comClient.Stop();
                            comClient.ExceptionThrown -= HandleException;
                            comClient.ClientConnected -= AdditionalClientConnected;
                            comClient.StatusChanged -= StatusChanged;

                            foreach (var unit in mlSocket.Units.Values)
                            {
                                unit.PropertyChanged -= OnPropertyChanged;
                            }

                            mlSocket.Units.Clear();
                            mlSocket.ExceptionThrown -= HandleException;
                            mlSocket.UnitConnected -= MlSocketOnAddUnitConnected;
                            _additionalClients.Remove(comClient);
                            lock (_additionalMlSockets)
                            {
                                _additionalMlSockets.Remove(mlSocket);
                            }
                        }

                        // The poll timer stops only when neither a main socket nor any extra
                        // socket is left.
                        if (_mlSocket == null && !_additionalMlSockets.Any() && _timer != null)
                        {
                            _timer.Elapsed -= Elapsed;
                            _timer.Stop();
                        }

                        _closingComClient = false;
                    });
                    break;
            }
        }

        /// <summary>
        /// Marks the main collection's units from the given socket Offline and raises
        /// UnitDisconnected for each. It reports 0 when no extra clients remain, and 1 when some
        /// remain and a main socket exists. It then empties the main socket's unit dictionary.
        /// </summary>
        private void ClientDisconnected(MlSocket mlSocket)
        {
            // The delegates are copied to locals so a handler removed on another thread between
            // the null check and the call cannot cause a null invoke.
            var unitDisconneced = UnitDisconnected;
            var statusChanged = UnitStatusChanged;

            foreach (var unit in Units.Where(u => u.MlSocket == mlSocket))
            {
                unit.Status.ClearFlags();
                unit.Status.SetFlag(UnitStatus.Offline);
                TimestampReseted -= unit.TimestampReseted;

                unitDisconneced?.Invoke(unit);
            }

            if (!_additionalClients.Any())
            {
                statusChanged?.Invoke(0);
            }

            if (_mlSocket != null)
            {
                // Unit property handlers are detached only when no extra clients remain.
                if (_mlSocket.Units != null && !_additionalClients.Any())
                {
                    foreach (var unit in _mlSocket.Units.Values)
                    {
                        unit.PropertyChanged -= OnPropertyChanged;
                    }
                }

                if (_additionalClients.Any())
                {
                    statusChanged?.Invoke(1);
                }

                _mlSocket.Units.Clear();
            }
        }

        /// <summary>
        /// Runs when a main communicator gains a connection. It makes sure the 1001 ms poll runs,
        /// adopts the socket as the main one and probes it for units.
        /// </summary>
        private void ClientConnected(MlSocket mlSocket)
        {
            if (_timer == null)
            {
                _timer = new Timer(1001);
                _timer.Elapsed += Elapsed;
                _timer.Start();
            }
            else
            {
                // Removing the handler before adding it keeps exactly one Elapsed subscription,
                // however often clients connect.
                _timer.Elapsed -= Elapsed;
                _timer.Elapsed += Elapsed;
                _timer.Reset();
            }

            _mlSocket = mlSocket;
            _mlSocket.ExceptionThrown += HandleException;
            // The same remove-then-add pattern keeps single subscriptions when the same socket
            // reconnects.
            _mlSocket.UnitConnected -= MlSocketOnUnitConnected;
            _mlSocket.UnitConnected += MlSocketOnUnitConnected;

            TimestampReseted -= _mlSocket.SyncTimerReseted;
            TimestampReseted += _mlSocket.SyncTimerReseted;

            SystemSynced -= _mlSocket.SystemSysncedHandler;
            SystemSynced += _mlSocket.SystemSysncedHandler;

            Unit.Probe(_mlSocket);
        }

        /// <summary>
        /// Runs for each extra serial client. It makes sure the poll runs, turns a socket on a
        /// recorded bootloader port into a hand-built Bootloader unit, and registers each socket
        /// only once.
        /// </summary>
        private void AdditionalClientConnected(MlSocket mlSocket)
        {
            if (_timer == null)
            {
                _timer = new Timer(1001);
                _timer.Elapsed += Elapsed;
                _timer.Start();
            }
            else
            {
                _timer.Elapsed -= Elapsed;
                _timer.Elapsed += Elapsed;
                _timer.Reset();
            }

            if (_bootloaderPorts.Any())
            {
                if (_bootloaderPorts.Contains(mlSocket.Port))
                {
                    // Enrolment is switched off and the unit is built from the UnitType row with
                    // MseId 253 and MainboardId 0, rather than waiting for the socket to announce
                    // units.
                    mlSocket.DisableEnroll();

                    const byte powerOff = 0;
                    const uint unitId = 128;
                    const byte channel = 1;
                    const byte mseId = 253;

                    var criteria = DetachedCriteria.For<UnitType>()
                        .Add(Restrictions.Eq("MseId", mseId))
                        .Add(Restrictions.Eq("MainboardId", (byte)0));

                    var unitTypeBootloader = Castle.ActiveRecord.ActiveRecordMediator<UnitType>.FindOne(criteria);

                    // The key packs unitId, channel and mseId into separate bytes: 128 + (1 << 8)
                    // + (253 << 16) = 128 + 256 + 16580608 = 16580992.
                    var unitKey = (uint)(unitId + (channel << 8) + (mseId << 16));

                    var unit = new Bootloader(mlSocket, unitTypeBootloader)
                    {
                        Name = "Bootloader",
                        Address = channel,
                        JumpLevel = powerOff,
                        Key = unitKey,
                        Programming = 1,
                        Connected = true
                    };

                    mlSocket.Units.TryAdd(unit.Key, unit);

                    UnitStatusChanged?.Invoke(1);

                    unit.PropertyChanged += OnPropertyChanged;
                    unit.StartPoolingStatus();

                    // When a BootloaderConnected listener exists, the firmware step is left to it;
                    // otherwise ClientCheckFirmware runs here.
                    var bootloaderConnected = BootloaderConnected;

                    if (bootloaderConnected != null)
                    {
                        bootloaderConnected.Invoke(unit);
                    }
                    else
                    {
                        ClientCheckFirmware(unit);
                    }
                }

                // This socket's port leaves the list either way, so a later connection on that
                // port is treated as an ordinary device.
                _bootloaderPorts.Remove(mlSocket.Port);
            }

            // Handlers are attached only the first time a socket is seen, so repeated connects do
            // not duplicate them.
            if (!_additionalMlSockets.Contains(mlSocket))
            {
                lock (_additionalMlSockets)
                {
                    _additionalMlSockets.Add(mlSocket);
                }

                mlSocket.ExceptionThrown += HandleException;
                mlSocket.UnitConnected += MlSocketOnAddUnitConnected;
            }
        }

        private void AdditionalClientDisconnected(MlSocket mlSocket)
        {
            var unitDisconneced = UnitDisconnected;
            var statusChanged = UnitStatusChanged;

            foreach (var unit in Units.Where(u => u.MlSocket == mlSocket))
            {
                unit.Status.ClearFlags();
                unit.Status.SetFlag(UnitStatus.Offline);
                TimestampReseted -= unit.TimestampReseted;

                unitDisconneced?.Invoke(unit);
            }

            statusChanged?.Invoke(0);

            if (_mlSocket != null)
            {
                _mlSocket.Units.Clear();
            }
        }

        /// <summary>
        /// Main-socket units and units from extra sockets take different paths. A main unit joins
        /// the reset workflow and raises events at once. An extra unit starts streaming, and
        /// UnitConnected is raised after 2 s on a pool thread.
        /// </summary>
        private void MlSocketOnUnitConnected(Unit unit)
        {
            if (unit.MlSocket != _mlSocket)
            {
                unit.PropertyChanged += OnPropertyChanged;
                UnitStatusChanged?.Invoke(1);

                unit.RequestData(TransmitMode.Stream, WirelessMode.NoWireless, TransferRate.TransferRateNormal, Recording.StopRecording, DataPackageMode.NewestData, RequestedDataType.All, FileActionCommand.None, 0, 0);
                ClientCheckFirmware(unit);

                Task.Factory.StartNew(() =>
                {
                    Thread.Sleep(2000);
                    UnitConnected?.Invoke(unit);

                    if (unit is Bootloader)
                        (unit as Bootloader).StartPoolingStatus();
                });
            }
            else
            {
                // Main units get a plot rate of 50 and exactly one TimestampReseted subscription.
                unit.PlotRate = 50;
                unit.PropertyChanged += OnPropertyChanged;
                ClientCheckFirmware(unit);

                TimestampReseted -= unit.TimestampReseted;
                TimestampReseted += unit.TimestampReseted;

                // Units other than a Dsu and mainboard 2 need a timestamp reset. The delay timer
                // is restarted, and any earlier entry with the same UnitId is replaced before the
                // unit joins the waiting list and is asked to stream.
                if (!(unit is Dsu) && unit.UnitType.MainboardId != 2)
                {
                    if (!StartingUp)
                    {
                        _delayTimer.Stop();
                        _delayTimer.Start();
                    }

                    lock (_waitingResetList)
                    {
                        if (_waitingResetList.Any(t => t.UnitId == unit.UnitId))
                        {
                            var removeList = _waitingResetList.Where(t => t.UnitId == unit.UnitId).ToList();

                            foreach (var u in removeList)
                            {
                                _waitingResetList.Remove(u);
                            }
                        }

                        _waitingResetList.Add(unit);
                    }
                    unit.RequestData(TransmitMode.Stream, WirelessMode.NoWireless, TransferRate.TransferRateNormal, Recording.StopRecording, DataPackageMode.NewestData, RequestedDataType.All, FileActionCommand.None, 0, 0);
                }

                if (unit is Bootloader)
                    (unit as Bootloader).StartPoolingStatus();

                var conneced = UnitConnected;
                var statusChanged = UnitStatusChanged;

                conneced?.Invoke(unit);
                // Here UnitStatusChanged carries this unit's own flags, not the aggregate status.
                statusChanged?.Invoke(unit.Status.Flags);
            }
        }

        /// <summary>
        /// Filters units announced by extra sockets. MseId 13 on channel 1 is removed from its
        /// socket and ignored. MseId 253 takes the main path. Any other unit follows a Basic unit
        /// with the same serial number.
        /// </summary>
        private void MlSocketOnAddUnitConnected(Unit unit)
        {
            if (unit.UnitType.MseId != 253)
            {
                if (unit.UnitType.MseId == 13 && unit.Channel == 1)
                {
                    Unit tmpUnit;

                    unit.MlSocket.Units.TryRemove(unit.Key, out tmpUnit);

                    return;
                }

                var basicUnit = unit.MlSocket.Units.FirstOrDefault(u => u.Value is Basic && u.Value.SerialNumber == unit.SerialNumber).Value;

                if (basicUnit != null)
                {
                    // The handler copies the Basic unit's LastSeen to this unit, so the status
                    // poll keeps it alive for as long as the Basic unit is seen.
                    basicUnit.PropertyChanged +=
                        delegate(object sender, PropertyChangedEventArgs args)
                        {
                            if (args.PropertyName != nameof(Unit.LastSeen))
                                return;

                            if (unit.LastSeen != basicUnit.LastSeen)
                            {
                                unit.LastSeen = basicUnit.LastSeen;
                            }
                        };
                }
            }
            else
            {
                MlSocketOnUnitConnected(unit);
            }
        }

        /// <summary>
        /// Raises UnitUpdateRequired, with 155 as the third argument, when the unit's
        /// NeedFirmwareUpdate says the version needs an update. Lix units are never checked.
        /// </summary>
        private void ClientCheckFirmware(Unit unit)
        {
            if (unit is Lix)
                return;

            ushort firmwareVersion = 0;

            // Other units must be in range and must have a FirmwareVersion property; Bootloader
            // units are checked with version 0.
            if (!(unit is Bootloader))
            {
                if (unit.Status.HasFlag(UnitStatus.OutOfRange))
                    return;

                if (unit.Properties.All(t => t.Name != "FirmwareVersion"))
                    return;

                var property = unit.Properties.SingleOrDefault(p => p.Name == "FirmwareVersion");

                if (property == null)
                    return;
                
                firmwareVersion = (ushort)property.Value;
            }

            if (!unit.NeedFirmwareUpdate(firmwareVersion))
                return;

            var unitUpdateRequired = UnitUpdateRequired;

            if (unitUpdateRequired != null)
            {
                unitUpdateRequired.Invoke(unit, firmwareVersion, 155);
                return;
            }

            // Only Bootloaders wait for a listener. A timer sets abort after 5 s while a pool
            // thread checks every 100 ms, and the event is raised once if a listener appeared in
            // time.
            if (!(unit is Bootloader) || UnitUpdateRequired != null)
                return;

            var timer = new Timer { Interval = 5000, AutoReset = false };
            var abort = false;

            timer.Elapsed += (sender, args) => { abort = true; };
            timer.Start();

            Task.Factory.StartNew(() =>
            {
                while (UnitUpdateRequired == null && !abort)
                {
                    Thread.Sleep(100);
                }

                UnitUpdateRequired?.Invoke(unit, firmwareVersion, 155);
            });
        }

        /// <summary>
        /// Any Status change on a watched unit sends out the aggregate status again.
        /// </summary>
        private void OnPropertyChanged(Object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(Unit.Status))
                return;

            var statusChanged = UnitStatusChanged;

            statusChanged?.Invoke(AggregateUnitStatus);
        }

        /// <summary>
        /// Runs every 1001 ms. Units other than a Dsu and mainboard 2 that have not been seen for
        /// over 3003 ms lose their status, unless they are out of range. For example, a unit last
        /// seen 3.5 s ago has deltaTime 3500, so its flags are cleared and it becomes unsynced.
        /// </summary>
        private void Elapsed(Object sender, ElapsedEventArgs e)
        {
            // Skips a tick that was already queued when the timer was stopped.
            if (!_timer.Enabled)
                return;

            var time = DateTime.Now;
            var units = new List<Unit>();

            if (Units != null)
                units.AddRange(Units);

            if (AdditionalUnits != null)
                units.AddRange(AdditionalUnits);

            foreach (var unit in units)
            {
                // Disabling status checks stops the loop at once, even part-way through the units.
                if (_statusCheckDisabled)
                    return;

                var deltaTime = (time - unit.LastSeen).TotalMilliseconds;

                if (!(unit is Dsu || unit.UnitType.MainboardId == 2) && deltaTime > 3003)
                {
                    // Out-of-range units keep the Online and OutOfRange flags instead of having
                    // their flags cleared.
                    if (unit.Status.HasFlag(UnitStatus.OutOfRange))
                    {
                        unit.Status.SetFlag(UnitStatus.Online);
                        unit.Status.SetFlag(UnitStatus.OutOfRange);
                    }
                    else
                    {
                        unit.Status.ClearFlags();
                        if (unit.Synced)
                        {
                            unit.Synced = false;
                        }
                    }

                    // A timed-out unit no longer receives TimestampReseted.
                    TimestampReseted -= unit.TimestampReseted;
                }
            }
        }

        private static void StatusChanged(CommunicatorState status)
        {
        }
    }
}
