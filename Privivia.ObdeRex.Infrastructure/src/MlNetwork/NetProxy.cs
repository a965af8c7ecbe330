/*
 * Connects the application to measurement units over one main link, TCP over Wi-Fi or a USB serial
 * port, plus any number of extra USB serial devices, each with its own ComClient and socket. It
 * exposes their units, an aggregate status and connection, bootloader and sync events. A 1001 ms
 * poll timer, created when a client connects, runs CheckUnitsLastSeen to probe silent units and
 * take overdue ones offline. WMI watchers react to plugging and unplugging. Timestamp resets flow
 * through ResetTimestamp, the sync check timer, TimestampReset and SystemSynced, while aggregator
 * messages drive reset confirmation, unit registration and firmware requests.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Management;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Common.Extensions;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Events;
using Privivia.ObdeRex.Domain.Entities.Events.EventHandlers;
using Privivia.ObdeRex.Domain.Entities.Interception;
using Privivia.ObdeRex.Domain.Entities.Messages;
using Privivia.ObdeRex.Domain.Entities.Net;
using Privivia.ObdeRex.Domain.Entities.Net.MlNet;
using Privivia.ObdeRex.Domain.Entities.Shared;
using Privivia.ObdeRex.Domain.Entities.System.IO;
using Privivia.ObdeRex.Domain.Entities.System.IO.Ports;
using Privivia.ObdeRex.Domain.Entities.Units;
using Privivia.ObdeRex.Domain.Interfaces.LicenseManager;
using Privivia.ObdeRex.Domain.Interfaces.Messages;
using Privivia.ObdeRex.Domain.Interfaces.Net.MlNet;
using Privivia.ObdeRex.Domain.Interfaces.Repository;
using Privivia.ObdeRex.Domain.Interfaces.Shared;
using Privivia.ObdeRex.Domain.Interfaces.Units;
using Privivia.ObdeRex.Domain.Properties;
using Privivia.ObdeRex.Domain.Services.Tools;
using Caliburn.Micro;
using Microsoft.Win32;
using NHibernate.Criterion;
using Castle.Core.Logging;
using JetBrains.Annotations;
using Timer = System.Timers.Timer;

namespace Privivia.ObdeRex.Infrastructure.MlNetwork
{
    /// <summary>
    /// Handles MessageForNetProxy on the UI thread through the event aggregator subscription made
    /// in the constructor, and raises PropertyChanged only for the two offline-prevention flags.
    /// </summary>
    public class NetProxy : INetProxy, IHandle<MessageForNetProxy>, INotifyPropertyChanged
    {
        #region Fields

        [NonSerialized]
        private readonly IEventAggregator _eventAggregator = IoC.Get<IEventAggregator>();

        /// <summary>
        /// Read once at construction; the Mocap value makes the constructor skip all communicator,
        /// settings and timer setup, so those fields stay null for that edition.
        /// </summary>
        private readonly SoftwareEditions _edition = IoC.Get<ILicenseChecker>().Edition;
        private ICommunicator _comClient;
        private ICommunicator _tcpClient;
        private readonly ICommunicator _fileDataProvider;
        /// <summary>
        /// Units whose reset confirmation is pending; the delay timer reports its first entry, and
        /// the AskResetTimestamp handler prunes offline or synced entries before reporting the
        /// rest. OnNothingMoreToSync empties it.
        /// </summary>
        private List<IUnit> _waitingResetList = new List<IUnit>();
        private Timer _timer;
        /// <summary>
        /// ComClient and socket for each extra USB device, kept side by side: a client is added
        /// when Connect opens it, its socket when AdditionalClientConnected fires, and the device
        /// removal task in ExtraDeviceWatcherEventArrived removes both together.
        /// </summary>
        private readonly List<ComClient> _additionalClients = new List<ComClient>();
        private readonly List<IMlSocket> _additionalMlSockets = new List<IMlSocket>();
        private IMlSocket _mlSocket;
        /// <summary>
        /// Ports known to host a bootloader device (product ID 1000); AdditionalClientConnected
        /// builds a Bootloader unit for a socket on one of these ports and then drops the port from
        /// the list.
        /// </summary>
        private readonly List<string> _bootloaderPorts = new List<string>();
        private ManagementEventWatcher _watcher;
        private ManagementEventWatcher _extraDeviceWatcher;
        /// <summary>
        /// Fires only if the NetProxySelfCheck message published at the end of the constructor is
        /// not handled within one second; HandleAsync stops it on receipt.
        /// </summary>
        private Timer _selfCheckTimer = new Timer(1000) { AutoReset = false };
        private Timer _resetTimestampTimer;
        private Timer _syncCheckTimer;
        private Timer _delayTimer;
        private readonly Timer _jumpMatCheckTimer;
        private Timer _wifiPingTimer;
        private string _jumpMatPort;
        /// <summary>
        /// Guard read by the sync check callback; set true at the start of each check and cleared
        /// only when the check reschedules itself or StartSyncCheckTimer starts a new round.
        /// </summary>
        private bool _stopSyncCheck;
        private bool _stopResetTimer;
        private bool _canReset;
        /// <summary>
        /// True while the extra-device removal task is tearing clients down; the device arrival
        /// task waits on it so a new client is not opened mid-teardown.
        /// </summary>
        private bool _closingComClient;
        /// <summary>
        /// Counts rescheduled sync checks; at 7 the callback forces a timestamp reset and starts
        /// counting again from 0.
        /// </summary>
        private int _syncCheckRetries;
        private readonly ICommunicationSettings _communicationSettings;
        /// <summary>
        /// While true, CheckUnitsLastSeen returns at once and no unit is probed or marked offline.
        /// </summary>
        private bool _statusCheckDisabled;
        private bool _preventOfflineStatus;
        private bool _preventUsbOfflineStatus;
        /// <summary>
        /// Re-entrancy guard for the Wi-Fi path: set while CheckAndConnectWifi or the TCP start in
        /// Connect is in progress, and Connect and ConnectOnStartUp return early while it is set.
        /// </summary>
        private bool _connectingWifi;
        private ApplicationRunningMode _runningMode;
        private readonly object _usbConnectionLock = new object();
        private MlConnectionType _mlConnectionType;
        /// <summary>
        /// Time of the previous poll tick, used by Elapsed to measure the gap between ticks; reset
        /// whenever the poll timer is created or restarted so the first gap is not mistaken for
        /// lag.
        /// </summary>
        private DateTime _lastElapsedTime;

        #endregion

        #region Events

        public event UnitConnectedEventHandler UnitConnected;
        public event UnitDisconnectedEventHandler UnitDisconnected;
        public event UnitStatusChangedEventHandler UnitStatusChanged;
        public event UnitUpdateRequiredEventHandler UnitUpdateRequired;
        public event TimestampResetedEventHandler TimestampReset;
        public event BootloaderConnectedEventHandler BootloaderConnected;
        public event SystemSyncedEventHandler SystemSynced;
        public event RfHostConnectionsChangedEventHandler RfHostConnectionsChanged;

        #endregion

        #region Properties

        /// <summary>
        /// Builds a new list from the main socket's dictionary on every read, empty when there is
        /// no socket or it holds no units, so callers get a snapshot and edits to the returned list
        /// do not reach the socket.
        /// </summary>
        public ICollection<IUnit> Units
        {
            get
            {
                List<IUnit> list = new List<IUnit>();
                if (_mlSocket != null)
                {
                    if (_mlSocket.Units != null)
                    {
                        if (_mlSocket.Units.Any())
                        {
                            list = _mlSocket.Units.Values.ToList();
                        }
                    }
                }
                return list;
            }
        }

        /// <summary>
        /// Returns null rather than an empty list when no extra socket exists, so callers must test
        /// for null before enumerating.
        /// </summary>
        public ICollection<IUnit> AdditionalUnits
        {
            get
            {
                lock (_usbConnectionLock)
                {
                    return _additionalMlSockets.Any()
                        ? _additionalMlSockets.SelectMany(t => t.Units.Values).ToList()
                        : null;
                }
            }
        }

        /// <summary>
        /// Reports one status for the whole setup by priority: LowBattery, then Busy, then Online,
        /// else Offline. Only one main unit is considered, a DynaSpeedUnit in Shuttle mode or a Dsu
        /// otherwise, plus every unit on the extra sockets. For example, an online Dsu together
        /// with an extra unit that has LowBattery set yields LowBattery, and no units at all yield
        /// Offline.
        /// </summary>
        public int AggregateUnitStatus
        {
            get
            {
                var unitsToCheck = new List<IUnit>();
                if (Units.Any())
                {
                    //Fetch main unit and ignore rest of units (eg.: DynaSpeed + SDI = MlSynchronizationUnit, we are addressing just DynaSpeed)
                    var mainUnit = RunningMode == ApplicationRunningMode.Shuttle ? Units.FirstOrDefault(a => a is DynaSpeedUnit) : Units.FirstOrDefault(a => a is Dsu);
                    if (mainUnit != null)
                    {
                        unitsToCheck.Add(mainUnit);
                    }
                }
                if (AdditionalUnits != null)
                {
                    unitsToCheck.AddRange(AdditionalUnits);
                }
                if (!unitsToCheck.Any())
                {
                    return UnitStatus.Offline;
                }
                if (unitsToCheck.Any(t => t.Status.HasFlag(UnitStatus.LowBattery)))
                {
                    return UnitStatus.LowBattery;
                }
                if (unitsToCheck.Any(t => t.Status.HasFlag(UnitStatus.Busy)))
                {
                    return UnitStatus.Busy;
                }
                if (unitsToCheck.Any(t => t.Status.HasFlag(UnitStatus.Online)))
                {
                    return UnitStatus.Online;
                }
                return UnitStatus.Offline;
            }
        }

        /// <summary>
        /// Reads and writes the poll timer directly, so it needs _timer to exist, which happens
        /// only once ClientConnected or AdditionalClientConnected has run.
        /// </summary>
        public bool Polling
        {
            get => _timer.Enabled;
            set => _timer.Enabled = value;
        }

        public bool Testing { get; set; }

        public bool ShouldAskBeforeReset { get; set; }

        public bool StartingUp { get; set; }

        private bool _askedTestView;
        public bool AskedTestView
        {
            get => _askedTestView;
            set
            {
                IoC.Get<ILogger>().Info($"AskedTestView changed from: {_askedTestView} to: {value}");
                _askedTestView = value;
            }
        }

        private bool _resetFlag;
        public bool ResetFlag
        {
            get => _resetFlag;
            set { _resetFlag = value; }
        }

        public bool Synchronizing { get; private set; }

        /// <summary>
        /// Setting true also marks every main-socket unit with SkipFirstLag, so the first time
        /// CheckUnitsLastSeen would take such a unit offline it refreshes its LastSeen instead;
        /// units on extra sockets are not marked.
        /// </summary>
        public bool PreventOfflineStatus
        {
            get => _preventOfflineStatus;
            set
            {
                _preventOfflineStatus = value;
                if (value)
                {
                    foreach (var unit in Units)
                    {
                        unit.SkipFirstLag = true;
                    }
                }
                NotifyOnPropertyChanged();
            }
        }

        /// <summary>
        /// Applies the same marking as PreventOfflineStatus; CheckUnitsLastSeen reads this flag
        /// only for units whose socket differs from the main socket.
        /// </summary>
        public bool PreventUsbOfflineStatus
        {
            get => _preventUsbOfflineStatus;
            set
            {
                _preventUsbOfflineStatus = value;
                if (value)
                {
                    foreach (var unit in Units)
                    {
                        unit.SkipFirstLag = true;
                    }
                }
                NotifyOnPropertyChanged();
            }
        }

        public string WifiInterfaceId { get; set; }

        public string LastUsedSsid { get; set; }
        public ApplicationRunningMode RunningMode => _runningMode;
        public MlConnectionType MlConnectionType => _mlConnectionType;

        #endregion

        #region Constructuor

        /// <summary>
        /// Order matters here: timers and handlers are wired first, the aggregator subscription
        /// comes before the self-check message is published, and communicators found already
        /// listening are stopped so the later Connect starts them from scratch.
        /// </summary>
        public NetProxy()
        {
            _selfCheckTimer.Elapsed += (sender, args) =>
                {
                    IoC.Get<ILogger>().Info("SELF CHECK OF NETPROXY - FAILED");
                    _eventAggregator.Unsubscribe(this);
                    _eventAggregator.SubscribeOnUIThread(this);
                };

            // Keep-alive every 60 seconds; it stops itself on the first tick that finds no main
            // socket and is started again only by a successful TCP start in Connect.
            _wifiPingTimer = new Timer(60000);
            _wifiPingTimer.Elapsed += (sender, args) =>
                {
                    if (_mlSocket != null)
                    {
                        KeepAliveToMpu();
                    }
                    else
                    {
                        IoC.Get<ILogger>().Info("[NetProxy] > Stopping WiFi ping timer");
                        _wifiPingTimer.Stop();
                    }
                };

            _eventAggregator.SubscribeOnUIThread(this);

            if (_edition != SoftwareEditions.Mocap)
            {
                _communicationSettings = IoC.Get<ICommunicationSettings>();
                if (_communicationSettings.EnableTcp)
                {
                    _tcpClient = IoC.Get<ICommunicator>("MlTcpClient");
                    if (_tcpClient.Listening)
                    {
                        _tcpClient.Stop();
                    }
                    _tcpClient.ExceptionThrown += HandleException;
                    _tcpClient.ClientConnected += ClientConnected;
                    _tcpClient.ClientDisconnected += ClientDisconnected;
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

                //Check if timestamp has been received from every unit
                _syncCheckTimer = new Timer
                {
                    Interval = 1000,
                    AutoReset = false
                };
                // Each run sets _stopSyncCheck first so an overlapping run bails out. With units
                // still unsynced it reschedules itself one second later; the retry counter goes
                // from 0 to 7 across seven reschedules, and the eighth run, about eight seconds
                // after the start, resets the counter and calls ResetTimestamp without forcing.
                // With no units, or when every candidate is synced, it clears the waiting list and
                // raises SystemSynced.
                _syncCheckTimer.Elapsed += (s, a) =>
                    {
                        if (_stopSyncCheck)
                        {
                            IoC.Get<ILogger>().InfoFormat("_stopSyncCheck is {0}", _stopSyncCheck);
                            return;
                        }
                        _stopSyncCheck = true;

                        IoC.Get<LoggingInterceptor>().Logger.InfoFormat("Checking sync for {0} times", _syncCheckRetries);

                        if (!Units.Any())
                        {
                            IoC.Get<ILogger>().InfoFormat("No units found to check sync");

                            OnNothingMoreToSync();
                            return;
                        }

                        // Candidates are online, in-range units that are neither main units by
                        // mainboard ID nor bootloaders; an empty candidate list counts as fully
                        // synced below.
                        List<IUnit> units =
                            Units.Where(t => !Constants.MainUnitsMbIds.Contains(t.UnitType.MainboardId) &&
                                             t.Status.HasFlag(UnitStatus.Online) &&
                                             !t.Status.HasFlag(UnitStatus.OutOfRange) && !(t is Bootloader))
                                .ToList();

                        if (!units.All(t => t.IsSynced) && units.Any())
                        {
                            if (_syncCheckRetries != 7)
                            {
                                _syncCheckTimer.Start();
                                _syncCheckRetries++;
                                _stopSyncCheck = false;
                            }
                            else //force reset
                            {
                                _syncCheckRetries = 0;
                                ResetTimestamp();
                            }
                        }
                        else
                        {
                            IoC.Get<ILogger>().InfoFormat("Sync check timer says: Everybody synced now");
                            OnNothingMoreToSync();
                        }
                    };

                _delayTimer = new Timer
                {
                    AutoReset = false,
                    Interval = 500
                };

                // Does nothing while a reset is in progress. Otherwise it either asks the test
                // view once, guarded by AskedTestView until HandleAsync clears it on the
                // AskResetTimestamp reply, or reports the first waiting unit to the main view as a
                // failed reset confirmation.
                _delayTimer.Elapsed += (sender, args) =>
                    {
                        IoC.Get<ILogger>().Info($"[---- 1 ----] Reset flag {ResetFlag}");
                        if (!ResetFlag)
                        {
                            IoC.Get<ILogger>().Info($"[---- 2 ----] ShouldAskBeforeReset {ShouldAskBeforeReset}");
                            if (ShouldAskBeforeReset)
                            {
                                IoC.Get<ILogger>().Info($"[---- 3 ----] AskedTestView  {AskedTestView}");
                                if (!AskedTestView)
                                {
                                    AskedTestView = true;
                                    Task.Factory.StartNew(() =>
                                    {
                                        IMessage message = new MessageForTestView(MessageActions.AskResetTimestamp);
                                        _eventAggregator.PublishOnUIThreadAsync(message);
                                    });
                                }
                            }
                            else
                            {
                                IMessage message = new MessageForMainView(MessageActions.ResetConfirmationFailed, _waitingResetList.FirstOrDefault());
                                _eventAggregator.PublishOnUIThreadAsync(message);
                            }
                        }
                    };

                //Jump mat detection timer
                _jumpMatCheckTimer = new Timer
                {
                    AutoReset = false,
                    Interval = 2000
                };
                // Runs two seconds after Connect opened a device with product ID 101A: if its
                // socket still has no units, no status has arrived, so the device is sent to
                // bootloader mode and the main view is told to offer a firmware update.
                _jumpMatCheckTimer.Elapsed += (sender, args) =>
                {
                    var comClient = _additionalClients.FirstOrDefault(t => (string)t.Port == _jumpMatPort);

                    var mlSocket = comClient.GetMlSocket();

                    if (mlSocket == null)
                    {
                        return;
                    }

                    //check if status was not recieved already
                    if (mlSocket.Units == null || !mlSocket.Units.Any())
                    {
                        //Send this jump mat to bootloader
                        Unit.GoToBootloader(mlSocket, 7);

                        string message = "The contact mat you just plugged in, has an old " +
                                         "firmware version, and therefore it was set into bootloader mode. " +
                                         "To use it further, you have to open sensors panel and select Firmware update.";

                        var messageObj = new MessageForMainView(MessageActions.OpenUpdateFromContactMatWarning, message);

                        _eventAggregator.PublishOnUIThreadAsync(messageObj);
                    }
                };

                // After resume from sleep the main link is torn down with cleanup and connected
                // again; Connect is not awaited, so this handler returns before the reconnect
                // finishes.
                SystemEvents.PowerModeChanged += (sender, args) =>
                    {
                        PowerModes state = args.Mode;
                        if (state == PowerModes.Resume)
                        {
                            Disconnect(true, _mlSocket);
                            Connect();
                        }
                    };
            }
            // The message goes to this instance through the aggregator; its arrival in HandleAsync
            // proves the subscription works and stops the self-check timer.
            _selfCheckTimer.Start();
            var selfCheckMessage = new MessageForNetProxy(MessageActions.NetProxySelfCheck, null);
            _eventAggregator.PublishOnUIThreadAsync(selfCheckMessage);
        }

        #endregion

        /// <summary>
        /// Common end of a sync round: empties the waiting list, resets the retry counter and
        /// raises SystemSynced, which also clears ResetFlag and Synchronizing.
        /// </summary>
        private void OnNothingMoreToSync()
        {
            _waitingResetList.Clear();
            _syncCheckRetries = 0;
            OnSystemSynced();
        }

        #region Public

        public void WiFiConnect()
        {
        }

        /// <summary>
        /// Startup sequence: start the WMI watchers, wait 500 ms, bring up Wi-Fi when TCP is
        /// enabled, connect the main link if that worked, then always open extra devices. If a
        /// Wi-Fi attempt is already running it returns at once, skipping both connects. With TCP
        /// disabled the running mode is forced to Dsu.
        /// </summary>
        public async Task ConnectOnStartUp()
        {
            Watch();

            await Task.Delay(500);

            var result = false;
            if (_communicationSettings.EnableTcp)
            {
                if (_connectingWifi)
                {
                    return;
                }


                result = await CheckAndConnectWifi(true);

                if (!result)
                {
                    OnUnitStatusChanged(AggregateUnitStatus);
                }
            }
            else
            {
                result = true;
                _runningMode = ApplicationRunningMode.Dsu;
            }

            if (result)
            {
                await Connect();
            }

            await Connect(true);
        }

        /// <summary>
        /// With extraDevice false, opens the main TCP and/or USB link; port is ignored there, and
        /// selectedPort true keeps the port from settings instead of searching. With extraDevice
        /// true, opens one ComClient per extra device, either the given port or every vendor 266D
        /// device that is not a main unit. Returns false only when the TCP communicator fails to
        /// start or a Wi-Fi attempt is in progress.
        /// </summary>
        public async Task<bool> Connect(bool extraDevice = false, string port = "", bool selectedPort = false)
        {
            var result = true;

            if (!extraDevice)
            {
                // Main units are cleared before reconnecting so stale units from the previous
                // session do not stay in Units.
                _mlSocket?.Units.Clear();

                if (_communicationSettings.EnableTcp)
                {
                    if (_connectingWifi)
                    {
                        IoC.Get<ILogger>().Info("Have to return; connectingWifi is true");

                        return false;
                    }
                    _connectingWifi = true;

                    if (_tcpClient == null)
                    {
                        _tcpClient = IoC.Get<ICommunicator>("MlTcpClient");
                        _tcpClient.ExceptionThrown += HandleException;
                        _tcpClient.ClientConnected += ClientConnected;
                        _tcpClient.ClientDisconnected += ClientDisconnected;
                    }

                    _tcpClient.IPAddress = _communicationSettings.TcpAddress;
                    _tcpClient.Port = _communicationSettings.TcpPort;

                    // The blocking start runs on a pool thread. On failure the handlers are
                    // detached and the client dropped, so the next Connect builds a fresh one from
                    // the container; on success the Wi-Fi keep-alive starts.
                    await Task.Run(() =>
                    {
                        if (!_tcpClient.StartCommunicator())
                        {
                            IoC.Get<ILogger>().Info("[NetProxy] - Failed to start TCP communicator.");
                            result = false;
                            OnUnitStatusChanged(AggregateUnitStatus);
                            _tcpClient.ExceptionThrown -= HandleException;
                            _tcpClient.ClientConnected -= ClientConnected;
                            _tcpClient.ClientDisconnected -= ClientDisconnected;
                            _tcpClient = null;
                            return;
                        }

                        _mlConnectionType = MlConnectionType.Tcp;
                        _wifiPingTimer.Start();
                    });

                    _connectingWifi = false;
                }

                if (_communicationSettings.EnableUsb)
                {
                    // The USB path sets the running mode to Dsu unconditionally, even when TCP was
                    // started above.
                    _runningMode = ApplicationRunningMode.Dsu;

                    if (_comClient == null)
                    {
                        _comClient = IoC.Get<ICommunicator>("ComClient");
                        if (_comClient.Listening)
                        {
                            _comClient.Stop();
                        }
                        // Handlers are removed before being added so a client reused from the
                        // container does not get duplicate subscriptions.
                        _comClient.ExceptionThrown -= HandleException;
                        _comClient.ClientConnected -= ClientConnected;
                        _comClient.ClientDisconnected -= ClientDisconnected;
                        _comClient.ExceptionThrown += HandleException;
                        _comClient.ClientConnected += ClientConnected;
                        _comClient.ClientDisconnected += ClientDisconnected;
                    }

                    _comClient.IPAddress = _communicationSettings.TcpAddress;
                    _comClient.Port = _communicationSettings.ComPort;
                    _comClient.ReadBufferSize = _communicationSettings.ReadBufferSize;

                    // DTR is passed through the communicator's Attributes dictionary: set to true
                    // when enabled, removed entirely when disabled.
                    if (_communicationSettings.EnableDtr)
                    {
                        if (_comClient.Attributes.ContainsKey("EnableDtr"))
                        {
                            _comClient.Attributes["EnableDtr"] = true;
                        }
                        else
                        {
                            _comClient.Attributes.Add("EnableDtr", true);
                        }
                    }
                    else
                    {
                        if (_comClient.Attributes.ContainsKey("EnableDtr"))
                        {
                            _comClient.Attributes.Remove("EnableDtr");
                        }
                    }

                    // Without a user-selected port, the first device found among the listed
                    // product IDs of vendor 266D wins; if none is present, the port from settings
                    // is kept.
                    if (!selectedPort)
                    {
                        //ON STARTUP IS NECESSARY TO FIND PORT TO CONNECT TO

                        //get dsu port
                        var dsu = ComClient.ListDevices("266D", "1004").FirstOrDefault() ??
                        ComClient.ListDevices("266D", "102E").FirstOrDefault() ??
                        ComClient.ListDevices("266D", "103E").FirstOrDefault() ??
                        ComClient.ListDevices("266D", "102E").FirstOrDefault() ??
                        ComClient.ListDevices("266D", "1001").FirstOrDefault();
                        if (dsu != null)
                        {
                            _comClient.Port = dsu.Port;
                        }
                    }
                    //Try to start communicator, only when there is no tcp conn. established

                    if ((_tcpClient == null || _tcpClient.Connections == 0) && SerialPort.GetPortNames().Contains(_comClient.Port))
                    {
                        // Serial is started only when no TCP connection exists and the port is
                        // currently present; the chosen port is then written back to settings, so
                        // a later Connect with selectedPort true reuses it.
                        _communicationSettings.CommunicationTryCount = 1;
                        _communicationSettings.ComPort = _comClient.Port.ToString();
                        _comClient.ExceptionThrown -= HandleException;
                        _comClient.ExceptionThrown += HandleException;
                        _comClient.StartCommunicator();
                        IoC.Get<LoggingInterceptor>().Logger.Info("Connected via serial port " + _comClient.Port);
                        _mlConnectionType = MlConnectionType.Usb;
                    }
                }
            }
            else
            {
                //Get all devices and create new communicators for device, that aren't our dsu or sdi
                var ports = new List<string>();

                // Without a port, every vendor 266D device except the main-unit product IDs is
                // opened; bootloader devices (product ID 1000) are both opened and recorded in
                // _bootloaderPorts so AdditionalClientConnected treats them as bootloaders.
                if (string.IsNullOrEmpty(port))
                {
                    var devices = ComClient.ListDevices("266D");
                    if (devices.Any())
                    {
                        //add all, except known main units
                        ports.AddRange(devices.Where(t =>
                                             !t.HardwareId.Contains("PID_1004") &&
                                             !t.HardwareId.Contains("PID_102E") &&
                                             !t.HardwareId.Contains("PID_1001") &&
                                             !t.HardwareId.Contains("PID_103E"))
                                         .Select(t => t.Port).ToList());

                        _bootloaderPorts.AddRange(devices.Where(t => t.HardwareId.Contains("PID_1000"))
                            .Select(t => t.Port).ToList());
                    }
                }
                else
                {
                    // A single port from the WMI arrival handler is flagged either as a bootloader
                    // or, for product ID 101A, as a jump mat whose status is checked two seconds
                    // later.
                    ports.Add(port);

                    if (ComClient.ListDevices("266D", "1000").Any(t => t.Port.Equals(port)))
                    {
                        _bootloaderPorts.Add(port);
                    }
                    else if (ComClient.ListDevices("266D", "101A").Any(t => t.Port.Equals(port)))
                    {
                        _jumpMatPort = port;
                        _jumpMatCheckTimer.Start();
                    }
                }

                // Each extra client starts immediately; its socket is registered only when the
                // client reports a connection through AdditionalClientConnected.
                foreach (var p in ports)
                {
                    var ccl = new ComClient(extraDevice)
                    {
                        Port = p,
                        ReadBufferSize = _communicationSettings.ReadBufferSize
                    };

                    ccl.ExceptionThrown += HandleException;
                    ccl.ClientConnected += AdditionalClientConnected;
                    ccl.StatusChanged += StatusChanged;

                    _additionalClients.Add(ccl);

                    ccl.StartCommunicator();
                }
            }
            return result;
        }

        /// <summary>
        /// Tears down the main link; mainSocket true substitutes the main socket for mlSocket. The
        /// poll timer keeps running while extra sockets exist, since their units still need checks.
        /// Units are asked to switch to single transmit with wireless on before the communicators
        /// stop, and listeners get status 0. With cleanup and a socket, the units are marked
        /// offline through ClientDisconnected and the WMI watchers are started again.
        /// </summary>
        public void Disconnect(bool cleanup = false, IMlSocket mlSocket = null, bool mainSocket = false)
        {
            if (mainSocket)
            {
                mlSocket = _mlSocket;
            }

            if (_timer != null && !_additionalMlSockets.Any())
            {
                _timer.Elapsed -= Elapsed;
                _timer.Stop();
            }

            if (Units.Any())
            {
                Unit.RequestData(Units, TransmitMode.Single, WirelessMode.On, TransferRate.None, Recording.Off);
            }


            if (_tcpClient != null && _tcpClient.Listening)
            {
                _tcpClient.Stop();
                OnUnitStatusChanged(0);
            }
            if (_mlConnectionType == MlConnectionType.Usb)
            {
                if (_comClient != null)
                {
                    _comClient.Stop();
                }
                OnUnitStatusChanged(0);
            }

            if (cleanup && mlSocket != null)
            {
                ClientDisconnected(mlSocket);
                if (_watcher != null)
                {
                    _watcher.Start();
                }

                if (_extraDeviceWatcher != null)
                {
                    _extraDeviceWatcher.Start();
                }
            }

            _mlConnectionType = MlConnectionType.None;
        }

        /// <summary>
        /// Starts a timestamp resync on the main socket. Without forcing, an already synced socket
        /// just reports SystemSynced after 500 ms. Otherwise recording units are stopped and the
        /// method waits up to 5 s for a Dsu. If one appears, it gets a status request and
        /// TimestampReset is raised with the sync check running; without a Dsu but with units
        /// present, only the sync check runs. Without a socket it returns and raises nothing.
        /// </summary>
        public async Task ResetTimestamp(bool forceReset = false)
        {
            if (_mlSocket == null)
            {
                return;
            }
            if (Units == null)
            {
                    OnSystemSynced();
                return;
            }

            // Wired candidates exclude main units by mainboard ID; wireless candidates do not, so
            // a wireless main unit can also be asked to stop recording.
            var wireUnits = Units.Where(t => !Constants.MainUnitsMbIds.Contains(t.UnitType.MainboardId) &&
                                             t.Status.HasFlag(UnitStatus.Online) &&
                                             !t.Status.HasFlag(UnitStatus.OutOfRange) && !(t is Bootloader) &&
                                             !t.IsWireless).ToList();

            var wirelessUnits = Units.Where(t => t.Status.HasFlag(UnitStatus.Online) &&
                                                 !t.Status.HasFlag(UnitStatus.OutOfRange) && !(t is Bootloader) &&
                                                 t.IsWireless).ToList();

            if (!forceReset && _mlSocket.AllSynced)
            {
                // The outer await returns once the lambda reaches its first await, so the retry
                // counter is cleared before the delayed SystemSynced fires.
                await Task.Factory.StartNew(async () =>
                {
                    await Task.Delay(500);
                    _waitingResetList.Clear();
                    OnSystemSynced();
                    ResetFlag = false;
                });

                _syncCheckRetries = 0;
            }
            else
            {
                var recs = wireUnits.Where(u => u.UnitType.DefaultRecording != Recording.Off).ToList();
                recs.AddRange(wirelessUnits.Where(u => u.UnitType.DefaultRecording != Recording.Off));
                //stop recording for early started units
                await StopUnitsRecording(recs);

                //Wait for network discovery completed
                IUnit mainUnit = null;
                await Task.Run(() =>
                {
                    if (Units == null)
                    {
                        return;
                    }
                    //Wait max. 5sec for dup to ack. any command until dsu unit is addressed
                    mainUnit = Units.SingleOrDefault(t => t is Dsu);
                    // The 5 s timer serves only as a deadline: the loop ends once a Dsu is found,
                    // when the timer's Enabled turns false after it fires, or when the main units
                    // vanish.
                    var timer = new Timer(5000) { AutoReset = false };
                    timer.Start();
                    while (mainUnit == null && timer.Enabled && Units.Any())
                    {
                        Task.Delay(100);
                        if (Units != null) mainUnit = Units.SingleOrDefault(t => t is Dsu);
                    }
                    timer.Stop();
                });

                //Check if main unit is DSU (either standalone or part of synchronization)
                var unit = mainUnit as Dsu;
                // The sync check starts before the status request and TimestampReset so that the
                // replies are checked; registered units receive TimestampReset through
                // NetProxyOnTimestampReset.
                if (unit != null)
                {
                    IoC.Get<LoggingInterceptor>().Logger.InfoFormat(
                        "Started check timer 2");
                    StartSyncCheckTimer();
                    unit.GetStatus(false, true);
                    //register all units to new timestamp
                    OnTimestampReset();
                    IoC.Get<LoggingInterceptor>().Logger.InfoFormat(
                        "Sync command sendt");
                }
                else
                {
                    if (Units.Any())
                    {
                        IoC.Get<LoggingInterceptor>().Logger.InfoFormat(
                        "Started check timer 1");

                    //if there is no dsu, start check timer to check if units are synced.
                    StartSyncCheckTimer();
                    }
                }
            }
        }

        /// <summary>
        /// Leaves a running check alone, so repeated calls within a round do not restart its
        /// one-second interval; clearing _stopSyncCheck lets the next callback run.
        /// </summary>
        private void StartSyncCheckTimer()
        {
            if (_syncCheckTimer.Enabled)
            {
                return;
            }
            _syncCheckTimer.Start();
            _stopSyncCheck = false;
        }

        /// <summary>
        /// Sends a recording-off request to every recorder not already in WirelessMode.On, 200 ms
        /// apart. It then polls every 300 ms for up to 5 s until all report WirelessMode.On without
        /// the Recording flag, and waits another second. When all recorders already have
        /// WirelessMode.On it returns at once.
        /// </summary>
        private async Task StopUnitsRecording(List<IUnit> recorders)
        {
            await Task.Run(async () =>
            {
                if (recorders.Any(rec => rec.WirelessMode != WirelessMode.On))
                {
                    IoC.Get<ILogger>().Info("Stopping units recording...");

                    var runningRec = recorders.Where(rec => rec.WirelessMode != WirelessMode.On).ToList();

                    foreach (var device in runningRec)
                    {
                        device.RequestData(TransmitMode.InfiniteOnOff, WirelessMode.On, device.DefaultTransferRate, Recording.Off);
                        await Task.Delay(200);
                    }

                    var timer = new Timer(5000) { AutoReset = false };

                    timer.Start();
                    bool quit = false;
                    //Waiting for recording to stop (5 sec max)
                    while (!quit && timer.Enabled)
                    {
                        quit = true;
                        if (runningRec.Any(t => t.WirelessMode != WirelessMode.On))
                        {
                            quit = false;
                        }
                        else if (runningRec.Any(t => t.Status.HasFlag(UnitStatus.Recording)))
                        {
                            quit = false;
                        }

                        await Task.Delay(300);
                    }

                    IoC.Get<ILogger>().Info("All units stopped recording.");

                    timer.Stop();

                    IoC.Get<ILogger>().Info("Delay 1 sec");

                    await Task.Delay(1000);
                }
            });
        }

        /// <summary>
        /// Removes the unit from the main socket's dictionary by key; units on extra sockets, and
        /// calls made without a main socket, are ignored.
        /// </summary>
        public void Remove(IUnit unit)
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
        /// True when there is no main socket; a null collection checks the whole socket, otherwise
        /// only the given units are checked.
        /// </summary>
        public bool UnitsSynced(IEnumerable<IUnit> unitCollection)
        {
            if (_mlSocket == null)
            {
                return true;
            }

            return unitCollection == null ? _mlSocket.AllSynced : _mlSocket.CheckSync(unitCollection);
        }

        /// <summary>
        /// Counts data and communication errors in the shared settings and records the
        /// communicator's retry counter. For an I/O error with code 2, every main unit loses all
        /// status flags and its synced state, and wireless units that were online are marked
        /// WasOffline.
        /// </summary>
        public void HandleException(Exception exception, int counter)
        {
            if (exception is System.IO.InvalidDataException)
            {
                _communicationSettings.DataErrors++;
            }

            var type = exception.GetType();

            if (exception is Domain.Entities.System.IO.IOException)
            {
                _communicationSettings.CommunicationErrors++;
                _communicationSettings.CommunicationTryCount = counter;

                var ex = exception as Domain.Entities.System.IO.IOException;
                if (ex.ErrorCode == 2) //The file cannot be found
                {
                    foreach (var unit in Units)
                    {
                        if (unit.IsWireless && unit.Status.HasFlag(UnitStatus.Online))
                        {
                            unit.WasOffline = true;
                        }
                        unit.Status.ClearFlags();
                        unit.IsSynced = false;
                    }
                }
            }
        }

        /// <summary>
        /// Runs on the UI thread through the aggregator. Parameter positions and types are fixed
        /// per action and are cast without checks.
        /// </summary>
        public async Task HandleAsync(MessageForNetProxy message, CancellationToken ct)
        {
            switch (message.Action)
            {
                // Ignored while a reset is already flagged; parameter 0 is the bool forceReset.
                case MessageActions.ResetTimestampRequest:
                    if (ResetFlag)
                    {
                        return;
                    }

                    var forceReset = (bool)message.Parameters[0];
                    await ResetTimestamp(forceReset);
                    break;
                // Parameter 0 says whether the user allowed the reset. If so, after 500 ms the
                // waiting list drops units that went offline or synced meanwhile, and each
                // remaining online unsynced unit with a mainboard ID other than 2 is reported as
                // failed. With none left, a generic failure is shown only when the optional
                // parameter 1 is true and units exist, or when ResetFlag is still set. The outer
                // await returns early, so AskedTestView clears before this runs.
                case MessageActions.AskResetTimestamp:
                    var canReset = (bool)message.Parameters[0];
                    IoC.Get<ILogger>().Info($"[---- 4 ----] canReset {canReset}");
                    if (canReset)
                    {
                        await Task.Factory.StartNew(async () =>
                        {
                            await Task.Delay(500, ct);
                            var units = _waitingResetList.Where(t => !t.Status.HasFlag(UnitStatus.Online) || t.IsSynced).ToList();
                            if (units.Any())
                            {
                                foreach (var u in units)
                                {
                                    _waitingResetList.Remove(u);
                                }
                            }

                            if (_waitingResetList.Any())
                            {
                                var unitsNotSynced =
                                    _waitingResetList.Where(t => t.UnitType.MainboardId != Constants.MB_DSU01_2 &&
                                                                t.Status.HasFlag(UnitStatus.Online) && !t.IsSynced)
                                        .ToList();
                                if (unitsNotSynced.Any())
                                {
                                    foreach (var u in unitsNotSynced)
                                    {
                                        var mainViewMessage = new MessageForMainView(MessageActions.ResetConfirmationFailed, u);
                                        _eventAggregator.PublishOnUIThreadAsync(mainViewMessage, ct);
                                    }
                                }
                            }
                            else
                            {
                                bool showOnly = false;
                                if (message.Parameters.Length > 1)
                                {
                                    showOnly = (bool)message.Parameters[1] && Units.Any();
                                }



                                if (showOnly || ResetFlag)
                                {
                                    var mainViewMessage = new MessageForMainView(MessageActions.ResetConfirmationFailed);
                                    _eventAggregator.PublishOnUIThreadAsync(mainViewMessage, ct);
                                }
                            }
                            _waitingResetList.Clear();
                        }, ct);

                        AskedTestView = false;

                        break;
                    }

                    // A refused reset clears both flags so a later request can ask again.
                    AskedTestView = false;
                    ResetFlag = false;
                    break;
                // Parameter 0 must be a Unit; detaches it from timestamp resets and status
                // tracking.
                case MessageActions.UnregisterNetProxy:
                    var unit1 = (Unit)message.Parameters[0];
                    TimestampReset -= unit1.NetProxyOnTimestampReset;
                    unit1.PropertyChanged -= OnPropertyChanged;
                    unit1.IsSubscribed = false;
                    IoC.Get<ILogger>().Info(unit1.Name + " unsubscribed in NetProxy");

                    break;
                case MessageActions.RegisterNetProxy:
                    var unit2 = (Unit)message.Parameters[0];
                    IoC.Get<ILogger>().Info(unit2.Name + " subscribed in NetProxy");
                    // Removing before adding keeps one handler per unit even when registration
                    // repeats.
                    TimestampReset -= unit2.NetProxyOnTimestampReset;
                    TimestampReset += unit2.NetProxyOnTimestampReset;
                    unit2.PropertyChanged -= OnPropertyChanged;
                    unit2.PropertyChanged += OnPropertyChanged;
                    unit2.IsSubscribed = true;
                    break;
                // Parameters are the Unit and the int firmware version, forwarded unchanged to
                // UnitUpdateRequired subscribers.
                case MessageActions.KmUpdateRequest:
                    {
                        var unit = (Unit)message.Parameters[0];
                        var version = (int)message.Parameters[1];

                        UnitUpdateRequired?.Invoke(unit, version, 155);
                    }

                    break;
                // The self-check passes, and the timer stops before it can resubscribe.
                case MessageActions.NetProxySelfCheck:
                    IoC.Get<ILogger>().Info("SELF CHECK OF NETPROXY - PASSED");
                    _selfCheckTimer.Stop();
                    break;
                case MessageActions.ShouldStopSyncCheck:
                    StopSyncProcess();
                    break;
            }
        }

        /// <summary>
        /// Logs and reports online, in-range, unsynced units that are not main units by mainboard
        /// ID; unlike the sync check, bootloaders and wireless units count too.
        /// </summary>
        public bool AnyUnsyncedUnits()
        {
            var unitCollection =
                Units.Where(t => !Constants.MainUnitsMbIds.Contains(t.UnitType.MainboardId) &&
                                 t.Status.HasFlag(UnitStatus.Online) && !t.Status.HasFlag(UnitStatus.OutOfRange) && !t.IsSynced).ToList();

            foreach (var unit in unitCollection)
            {
                IoC.Get<ILogger>().InfoFormat("{0} unsynced. Counter {1}", unit.Name, unit.UpdateCounter);
            }

            return unitCollection.Any();
        }

        /// <summary>
        /// Ports 0 to 9 probe that port only; any other value, including the default -1, calls
        /// Probe without a port. Nothing happens without a main socket.
        /// </summary>
        public void WhoAreYou(int port = -1)
        {
            if (_mlSocket != null)
            {
                if (port > -1 && port <= 9)
                {
                    Unit.Probe(_mlSocket, port);
                }
                else
                {
                    Unit.Probe(_mlSocket);
                }
            }
        }

        /// <summary>
        /// LastSeen is refreshed before checking resumes so the time spent disabled is not counted
        /// as silence; otherwise every unit would exceed the 1401 ms limit on the next tick.
        /// </summary>
        public void EnableStatusCheck()
        {
            foreach (var unit in Units)
            {
                unit.LastSeen = DateTime.Now;
            }
            _statusCheckDisabled = false;
        }

        public void DisableStatusCheck()
        {
            _statusCheckDisabled = true;
        }

        /// <summary>
        /// Returns only online RfHost units from the main socket.
        /// </summary>
        public List<RfHost> GetAllRfHosts()
        {
            return Units.Where(t => t is RfHost && t.Status.HasFlag(UnitStatus.Online)).Cast<RfHost>().ToList();
        }

        /// <summary>
        /// With TCP enabled, reuses the Wi-Fi search without preferring the last network and
        /// connects on success. Otherwise it lists Plug and Play devices through WMI and collects
        /// vendor 266D devices with product IDs 1004, 102E or 1001 whose caption shows a port.
        /// </summary>
        public async Task SearchAndConnect()
        {
            if (_communicationSettings.EnableTcp)
            {
                if (await CheckAndConnectWifi(false))
                {
                    await Connect();
                }
            }
            else
            {
                //Search for dynaSpeed / Shuttle in MLUsblist
                var usbDevices = new ManagementObjectSearcher("root\\CIMV2",
                    "SELECT * FROM Win32_PnPEntity");
                ManagementObjectCollection collection = usbDevices.Get();

                var devList = new List<KeyValuePair<string, ManagementObject>>();

                foreach (ManagementObject manObj in collection)
                {
                    // A DeviceID segment such as VID_266D&PID_1004 splits on '&' and '_' into
                    // vendor 266D and product 1004; a caption ending in (COM3) yields COM3 as the
                    // device name.
                    var a1 = ((string)manObj["DeviceID"]).Split('\\').FirstOrDefault(t => t.Contains("VID_"));
                    if (a1 != null)
                    {
                        var usbvid = a1.Split('&');
                        var ven = usbvid[0].Split('_')[1];
                        var pid = usbvid[1].Split('_')[1];

                        if (ven == "266D")
                        {
                            if (pid == "1004" || pid == "102E" || pid == "1001")
                            {
                                var caption = (string)manObj["Caption"];
                                var stringIndex = caption.IndexOf('(');
                                var endIndex = caption.LastIndexOf(')');
                                var devName = "";
                                if (stringIndex > -1 && endIndex > -1)
                                {
                                    devName = caption.Substring(stringIndex + 1, endIndex - stringIndex - 1);
                                    devList.Add(new KeyValuePair<string, ManagementObject>(devName, manObj));
                                }
                            }
                        }
                    }
                }
                collection.Dispose();
                usbDevices.Dispose();

                // One device is connected through the normal port search, since the port argument
                // matters only for extra devices. Several devices are sent to the main view to
                // choose from, and the choice comes back through ConnectToSelectedDevice. Connect
                // is not awaited here.
                if (devList.Any())
                {
                    if (devList.Count == 1)
                    {
                        Connect(false, "1234"); //just "random" string to know, lets try to connect to the only one connected device, does not matter which one
                    }
                    else
                    {
                        object[] objs = devList.Select(t => t.Value).Cast<object>().ToArray();
                        var message = new MessageForMainView(MessageActions.ConnectMoreDevices, objs);
                        _eventAggregator.PublishOnUIThreadAsync(message);
                    }
                }
            }
        }

        /// <summary>
        /// Stores the chosen port in settings and connects with selectedPort true, so Connect skips
        /// the device search and takes the port from settings.
        /// </summary>
        public void ConnectToSelectedDevice(string port)
        {
            if (port.IsNullOrEmpty())
            {
                return;
            }

            _communicationSettings.ComPort = port;
            Connect(false, "", true);
        }

        public void UpdateRunningModeOnWiFi()
        {
            WiFiConnected();
        }

        #endregion

        #region Private

        /// <summary>
        /// Two WMI watchers polled every second: the first covers the main-unit product IDs of
        /// vendor 266D, the second every other device of that vendor. Each call creates and starts
        /// a new pair.
        /// </summary>
        private void Watch()
        {
            //open event using wmi watcher to receive information about any detached devices to dynspeed dongle
            WqlEventQuery query = new WqlEventQuery(
                @"SELECT * FROM __InstanceOperationEvent WITHIN 1 WHERE TargetInstance ISA 'Win32_USBControllerDevice' AND (TargetInstance.__RELPATH LIKE '%DeviceId=%VID_266D&PID_1004%' OR TargetInstance.__RELPATH LIKE '%DeviceId=%VID_266D&PID_102E%' OR TargetInstance.__RELPATH LIKE '%DeviceId=%VID_266D&PID_103E%' OR TargetInstance.__RELPATH LIKE '%DeviceId=%VID_266D&PID_1001%')");
            WqlEventQuery extraDeviceQuery = new WqlEventQuery(
                @"SELECT * FROM __InstanceOperationEvent WITHIN 1 WHERE TargetInstance ISA 'Win32_USBControllerDevice' AND TargetInstance.__RELPATH LIKE '%DeviceId=%VID_266D%' AND NOT TargetInstance.__RELPATH  LIKE '%DeviceId=%VID_266D%PID_1004%' AND NOT TargetInstance.__RELPATH  LIKE '%DeviceId=%VID_266D%PID_102E%' AND NOT TargetInstance.__RELPATH  LIKE '%DeviceId=%VID_266D%PID_103E%' AND NOT TargetInstance.__RELPATH  LIKE '%DeviceId=%VID_266D%PID_1001%'");

            _watcher = new ManagementEventWatcher(query);
            _watcher.EventArrived += WatcherEventArrived;
            _watcher.Start();

            _extraDeviceWatcher = new ManagementEventWatcher(extraDeviceQuery);

            _extraDeviceWatcher.EventArrived += ExtraDeviceWatcherEventArrived;
            _extraDeviceWatcher.Start();
        }

        /// <summary>
        /// Handles plugging and unplugging of main units, but only when USB is the configured or
        /// current connection type. The Dependent path of the USB controller event ends with the
        /// device ID. Taking the text after the last backslash and dropping the closing quote gives
        /// the pattern used to find the matching Plug and Play entity, with quotes escaped for WQL.
        /// </summary>
        private async void WatcherEventArrived(object sender, EventArrivedEventArgs e)
        {
            if (IoC.Get<ICommunicationSettings>().ConnectionType != "USB" && MlConnectionType != MlConnectionType.Usb)
                return;

            IoC.Get<ILogger>().InfoFormat("NetProxy ---> Captured new DSU");
            var options = e.NewEvent["TargetInstance"] as ManagementBaseObject;
            if (options == null)
            {
                return;
            }
            string[] ports = global::System.IO.Ports.SerialPort.GetPortNames();
            var type = e.NewEvent.ClassPath.ClassName;
            //inner class is leading to get like 
            //___InstanceOperationEvent.TargetInstance=\\\\.\\root\\cimv2:Win32_USBControllerDevice.Dependent=\"Win32_PnPEntity.DeviceID=\\\\\\\\?\\\\USB#VID_0665&PID_5161#00034000010b#{a5dcbf10-6530-11d2-901f-00c04fb951ed}\"";
            var param = options["Dependent"].ToString();
            int index = param.LastIndexOf("\\", StringComparison.Ordinal);
            string regex = param.Substring(index + 1, param.Length - index - 2);
            using var searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_PnPEntity WHERE deviceID LIKE '%" + regex.Replace("'", "\\'") + "%'");
            using ManagementObjectCollection collection = searcher.Get();
            switch (type)
            {
                // On arrival, waits two seconds, then goes through each port named in the entity
                // captions. It stops if the main serial link is already on another port or TCP is
                // connected. When no port names were listed at event time, it re-reads them every
                // 100 ms for up to 3 s. It then connects the main link if the port is present.
                case "__InstanceCreationEvent":
                    {
                        await Task.Run(() =>
                        {
                            Timer timer = new Timer(2000) { AutoReset = false };
                            timer.Start();
                            //Wait until dsu appears in ports list
                            while (timer.Enabled)
                            {
                                Task.Delay(100);
                            }
                        });

                        foreach (var port in from ManagementObject manObj in collection
                                             select manObj["Caption"]
                            into caption let stringIndex = caption.ToString().IndexOf('(') let endIndex = caption.ToString().LastIndexOf(')') where stringIndex > -1 && endIndex > -1 select caption.ToString().Substring(stringIndex + 1, endIndex - stringIndex - 1))
                        {
                            if ((_comClient != null && _comClient.Connections > 0 && _comClient.Port.ToString() != port) || (_tcpClient != null && _tcpClient.Connections > 0))
                            {
                                return;
                            }

                            if (!ports.Any())
                            {
                                var tokenSource = new CancellationTokenSource();
                                var ct = tokenSource.Token;
                                tokenSource.CancelAfter(TimeSpan.FromMilliseconds(3000));

                                await Task.Run(async () =>
                                {
                                    try
                                    {
                                        while (!ports.Any())
                                        {
                                            ports = SerialPort.GetPortNames();
                                            ct.ThrowIfCancellationRequested();
                                            await Task.Delay(100);
                                        }
                                    }
                                    catch (OperationCanceledException)
                                    {
                                    }
                                }, ct);
                                ports.Any();
                            }

                            if (ports.Contains(port))
                            {
                                Connect();
                            }
                        }
                    }
                    break;
                // On removal, acts only when the main serial link is connected and its port was
                // still listed at event time. The poll timer stops only if no extra sockets
                // remain. The client stops, its units go offline through ClientDisconnected, and
                // then up to 3 s pass while the main units empty.
                case "__InstanceDeletionEvent":
                    {
                        if (_comClient != null && _comClient.Connections > 0 && ports.Contains(_comClient.Port.ToString()))
                        {
                            if (_timer != null && !_additionalMlSockets.Any())
                            {
                                _timer.Elapsed -= Elapsed;
                                _timer.Stop();
                            }

                            _comClient.Stop();
                            ClientDisconnected(_mlSocket);

                            await Task.Run(() =>
                                    {
                                        using (var timer = new Timer(3000) { AutoReset = false })
                                        {
                                            timer.Start();
                                            //Wait until dsu disappears in ports list
                                            while (Units.Any() && timer.Enabled)
                                            {
                                                Task.Delay(100);
                                            }
                                        }
                                    }).ConfigureAwait(false);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Handles extra devices of vendor 266D. Arrival and removal both run in pool tasks that
        /// are not awaited, so this handler returns at once.
        /// </summary>
        private void ExtraDeviceWatcherEventArrived(object sender, EventArrivedEventArgs e)
        {
            IoC.Get<ILogger>().InfoFormat("NetProxy ---> New Device DETECTED");
            var options = e.NewEvent["TargetInstance"] as ManagementBaseObject;
            if (options == null)
            {
                return;
            }
            string[] portNames = SerialPort.GetPortNames();
            var type = e.NewEvent.ClassPath.ClassName;
            var param = options["Dependent"].ToString();
            int index = param.LastIndexOf("\\", StringComparison.Ordinal);
            string regex = param.Substring(index + 1, param.Length - index - 2);
            IoC.Get<ILogger>().Info("NetProxy ---> EVENT TYPE IS " + type);
            switch (type)
            {
                case "__InstanceCreationEvent":
                    {
                        var searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_PnPEntity WHERE deviceID LIKE '%" + regex.Replace("'", "\\'") + "%'");
                        ManagementObjectCollection collection = searcher.Get();
                        try
                        {
                            // After 500 ms the ports are taken from the captions, and the task
                            // first waits while a removal teardown runs. Empty port names at event
                            // time are re-read for up to 3 s. Each listed port gets an extra
                            // client through Connect(true, port), blocking on its result, with one
                            // retry after 4 s when it reports false.
                            Task.Run(async () =>
                            {
                                IoC.Get<ILogger>().InfoFormat("NetProxy ---> Entering connection task");
                                await Task.Delay(500);
                                var ports = from ManagementObject manObj in collection
                                            select manObj["Caption"]
                                                into caption let stringIndex = caption.ToString().IndexOf('(') let endIndex = caption.ToString().LastIndexOf(')') where stringIndex > -1 && endIndex > -1 select caption.ToString().Substring(stringIndex + 1, endIndex - stringIndex - 1);

                                if (_closingComClient)
                                {
                                        IoC.Get<ILogger>().InfoFormat("NetProxy ---> Waiting for com client to be closed");
                                }
                                while (_closingComClient)
                                {
                                        await Task.Delay(100);
                                }
                                if (!ports.Any())
                                {
                                        IoC.Get<ILogger>().InfoFormat("NetProxy ---> PORTS collection is empty");
                                }
                                foreach (var port in ports)
                                {
                                    IoC.Get<ILogger>().InfoFormat("NetProxy ---> Connecting New Device On port {0} ", port);
                                    if (!portNames.Any())
                                    {
                                        IoC.Get<ILogger>().InfoFormat("NetProxy ---> There are no PORTNAMES");
                                        var tokenSource = new CancellationTokenSource();
                                        var ct = tokenSource.Token;
                                        tokenSource.CancelAfter(TimeSpan.FromMilliseconds(3000));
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
                                                             IoC.Get<ILogger>().InfoFormat("NetProxy ---> Token timeout");
                                                         }
                                                     }, ct);
                                        if (!portNames.Any())
                                        {
                                            IoC.Get<ILogger>().InfoFormat("NetProxy ---> Still there are no PORTNAMES");
                                        }
                                        else
                                        {
                                            IoC.Get<ILogger>().InfoFormat("NetProxy ---> PORTNAMES found");
                                        }
                                    }
                                    if (portNames.Contains(port))
                                    {
                                        IoC.Get<ILogger>().InfoFormat("NetProxy ---> Connecting New Device ");
                                        if (!Connect(true, port).Result)
                                        {
                                            IoC.Get<ILogger>().InfoFormat("NetProxy ---> Connection failed ");
                                            await Task.Delay(4000);
                                            Connect(true, port);
                                        }
                                    }
                                }
                                collection.Dispose();
                                searcher.Dispose();
                                IoC.Get<ILogger>().InfoFormat("NetProxy ---> Connection task finished");
                            });
                        }
                        catch (Exception ec)
                        {
                            IoC.Get<ILogger>().Info("NetProxy ---> " + ec.Message);
                        }
                    }
                    break;
                case "__InstanceDeletionEvent":
                    {
                        Task.Run(async () =>
                            {
                                // Teardown waits while every extra socket still has an online
                                // unit, that is, until the poll timer has taken at least one
                                // socket's units offline, which it does within about 3.4 s of
                                // their last data; after 5 s the removed device is taken to be
                                // none of theirs. Sockets with no online unit, including sockets
                                // with no units at all, have their client stopped, handlers
                                // detached and units cleared. Both entries are then
                                // removed and the client disposed. With no sockets left, the poll
                                // timer stops and status 0 is raised.
                                _closingComClient = true;
                                var waited = 0;
                                while (_additionalMlSockets.Any() && _additionalMlSockets.All(t => t.Units.Any(u => u.Value.Status.HasFlag(UnitStatus.Online))) && waited < 5000)
                                {
                                    await Task.Delay(100);
                                    waited += 100;
                                }

                                foreach (var mlSocket in _additionalMlSockets.Where(t => t.Units.All(u => !u.Value.Status.HasFlag(UnitStatus.Online))).ToList())
                                {
                                    var cComClient = _additionalClients.FirstOrDefault(t => t.CompareMlSocket(mlSocket));
                                    if (cComClient == null)
                                    {
                                        continue;
                                    }

                                    cComClient.Stop();
                                    cComClient.ExceptionThrown -= HandleException;
                                    cComClient.ClientConnected -= AdditionalClientConnected;
                                    cComClient.StatusChanged -= StatusChanged;

                                    foreach (var unit in mlSocket.Units.Values)
                                    {
                                        unit.PropertyChanged -= OnPropertyChanged;
                                    }
                                    mlSocket.Units.Clear();

                                    mlSocket.ExceptionThrown -= HandleException;
                                    mlSocket.UnitConnected -= MlSocketOnAddUnitConnected;

                                    lock (_usbConnectionLock)
                                    {
                                        _additionalClients.Remove(cComClient);
                                        _additionalMlSockets.Remove(mlSocket);
                                    }

                                    cComClient.Dispose();
                                }

                                if (_mlSocket == null && !_additionalMlSockets.Any())
                                {
                                    if (_timer != null)
                                    {
                                        _timer.Elapsed -= Elapsed;
                                        _timer.Stop();

                                        UnitStatusChanged?.Invoke(0, null);
                                    }
                                }
                                _closingComClient = false;
                            });
                    }
                    break;
            }
         }

        /// <summary>
        /// Marks every main unit on the given socket offline, detaches it from TimestampReset and
        /// raises UnitDisconnected for it, then raises Offline and empties the main units.
        /// </summary>
        private async void ClientDisconnected(IMlSocket mlSocket)
        {

            var units =           Units.Where(u => u.MlSocket == mlSocket);
            foreach (var unit in units)
            {
                unit.Status.ClearFlags();
                unit.Status.SetFlag(UnitStatus.Offline);
                TimestampReset -= unit.NetProxyOnTimestampReset;
                UnitDisconnected?.Invoke(unit);
            }

            OnUnitStatusChanged(UnitStatus.Offline);

            _mlSocket?.Units.Clear();
        }

        /// <summary>
        /// Creates and starts a fresh poll timer each time the main link connects, with the tick
        /// baseline set so Elapsed does not see the first gap as lag.
        /// </summary>
        private async void ClientConnected(IMlSocket mlSocket)
        {
            if (_timer != null)
            {
                _timer.Elapsed -= Elapsed;
                _timer.Dispose();
            }
            _timer = new Timer(1001);
            _timer.Elapsed += Elapsed;
            _timer.Start();
            _lastElapsedTime = DateTime.Now;

            _mlSocket = mlSocket;
            _mlSocket.ExceptionThrown -= HandleException;
            _mlSocket.ExceptionThrown += HandleException;
            // The same remove-then-add pattern keeps single subscriptions when the same socket
            // reconnects.
            _mlSocket.UnitConnected -= MlSocketOnUnitConnected;
            _mlSocket.UnitConnected += MlSocketOnUnitConnected;

            TimestampReset -= _mlSocket.SyncTimerReseted;
            TimestampReset += _mlSocket.SyncTimerReseted;

            SystemSynced -= _mlSocket.SystemSysncedHandler;
            SystemSynced += _mlSocket.SystemSysncedHandler;

            Unit.Probe(_mlSocket);
        }

        /// <summary>
        /// Registers the socket of a newly opened extra client, at most once thanks to the Contains
        /// check, and makes sure the poll timer runs. The timer is created if missing; otherwise
        /// its Elapsed handler is re-attached, since teardown detaches it, and the timer is
        /// restarted.
        /// </summary>
        private void AdditionalClientConnected(IMlSocket mlSocket)
        {
            void AddASocket(IMlSocket socket)
            {
                if (!_additionalMlSockets.Contains(socket))
                {
                    lock (_usbConnectionLock)
                    {
                        _additionalMlSockets.Add(socket);
                    }
                    socket.ExceptionThrown += HandleException;
                    socket.UnitConnected += MlSocketOnAddUnitConnected;
                }
            }

            if (_timer == null)
            {
                _timer = new Timer(1001);
                _timer.Elapsed += Elapsed;
                _timer.Start();
                _lastElapsedTime = DateTime.Now;
            }
            else
            {
                _timer.Elapsed -= Elapsed;
                _timer.Elapsed += Elapsed;
                _timer.Reset();
                _lastElapsedTime = DateTime.Now;
            }

            // A socket on a recorded bootloader port gets a Bootloader unit built locally, with
            // enrollment disabled and its UnitType read from the database by MseId 253 and
            // mainboard ID 0. The key packs the fields: 128 + (1 << 8) + (253 << 16) = 128 + 256 +
            // 16580608 = 16580992.
            if (_bootloaderPorts.Any() && _bootloaderPorts.Contains(mlSocket.Port))
            {
                mlSocket.DisableEnroll();
                byte jumpLevel = 0;
                uint key = 128;
                byte mse = Constants.MSE_BASIC;
                byte Address = 1;
                byte mb = 0;

                var queryBootloaderType = DetachedCriteria.For<UnitType>()
                    .Add(Restrictions.Eq(nameof(UnitType.MseId), mse))
                    .Add(Restrictions.Eq(nameof(UnitType.MainboardId), mb));

                UnitType result;

                using (var session = NHibernateHelper.GetSession())
                {
                    result = session.CreateCriteria<UnitType>()
                        .Add(Restrictions.Eq(nameof(UnitType.MseId), mse))
                        .Add(Restrictions.Eq(nameof(UnitType.MainboardId), mb))
                        .UniqueResult<UnitType>();
                }

                uint fullkey = (uint) (key + (Address << 8) + (mse << 16));

                var bootloader = new Bootloader(mlSocket, result) { Name = "Bootloader", Address = Address, JumpLevel = jumpLevel, Key = fullkey, Programming = 1, Connected = true };
                mlSocket.Units.TryAdd(bootloader.Key, bootloader);
                OnUnitStatusChanged(1);
                bootloader.PropertyChanged += OnPropertyChanged;
                bootloader.StartPoolingStatus();
                // Only when BootloaderConnected has no subscriber is the socket registered at once
                // and a firmware check started. The port is then dropped from _bootloaderPorts,
                // and the final AddASocket does nothing if the socket is already registered.
                BootloaderConnected?.Invoke(bootloader); //FOR UPDATE FORM
                if (BootloaderConnected == null)
                //CHECK IF IT WASN'T ALREADY WINDOW OPENED OR AUTOUPDATE INVOKED
                {
                    AddASocket(mlSocket); //Add to another list
                    ClientCheckFirmware(bootloader);
                }
            }
            _bootloaderPorts.Remove(mlSocket.Port);

            AddASocket(mlSocket); //Add to another list
        }

        private void AdditionalClientDisconnected(MlSocket mlSocket)
        {
            var evHandl = UnitDisconnected;
            var units = Units.Where(u => u.MlSocket == mlSocket);
            foreach (var unit in units)
            {
                unit.Status.ClearFlags();
                unit.Status.SetFlag(UnitStatus.Offline);
                TimestampReset -= unit.NetProxyOnTimestampReset;
                if (evHandl != null)
                {
                    evHandl(unit);
                }
            }

            OnUnitStatusChanged(0);

            _mlSocket?.Units.Clear();
        }

        /// <summary>
        /// Forwards the unit as UnitConnected and starts status polling for bootloaders;
        /// CheckUnitsLastSeen stops it again when they go silent.
        /// </summary>
        private void MlSocketOnUnitConnected(IUnit unit)
        {
            if (unit.MlSocket == _mlSocket)
            {
                // Main units get a plot rate of 50, a firmware check and exactly one
                // TimestampReset subscription.
                unit.PlotRate = 50;
                unit.PropertyChanged -= OnPropertyChanged;
                unit.PropertyChanged += OnPropertyChanged;
                ClientCheckFirmware(unit);

                TimestampReset -= unit.NetProxyOnTimestampReset;
                TimestampReset += unit.NetProxyOnTimestampReset;

                // Units other than a Dsu and mainboard 2 need a timestamp reset. The delay timer
                // is restarted, and any earlier entry with the same UnitId is replaced before the
                // unit joins the waiting list.
                if (!(unit is Dsu) && unit.UnitType.MainboardId != Constants.MB_DSU01_2)
                {
                    if (!StartingUp)
                    {
                        _delayTimer.Stop();
                        _delayTimer.Start();
                    }

                    _waitingResetList.RemoveAll(t => t.UnitId == unit.UnitId);
                    _waitingResetList.Add(unit);
                }
            }

            OnUnitConnected(unit);
            if (unit is Bootloader)
            {
                ((Bootloader)unit).StartPoolingStatus();
            }
        }

        /// <summary>
        /// Units with MseId 253, the value used for bootloaders in AdditionalClientConnected, pass
        /// straight through. A unit with MseId 13 on channel 1 is dropped from its socket without
        /// any event. Otherwise, if the socket already holds a Basic unit with the same serial
        /// number, the new unit copies that unit's LastSeen whenever it changes, so both stay
        /// online together.
        /// </summary>
        private void MlSocketOnAddUnitConnected(IUnit unit)
        {
            if (unit.UnitType.MseId != Constants.MSE_BASIC)
            {
                //remove useless units
                if (unit.UnitType.MseId == 13 && unit.Channel == 1)
                {
                    unit.MlSocket.Units.TryRemove(unit.Key, out _);
                    return;
                }
                else
                {
                    //find existing unit with same sn
                    var basicUnit =
                        unit.MlSocket.Units.FirstOrDefault(u => (u.Value is Basic) && u.Value.SerialNumber == unit.SerialNumber).Value;
                    if (basicUnit != null)
                    {
                        basicUnit.PropertyChanged += (sender, args) =>
                        {
                            if (args.PropertyName != nameof(unit.LastSeen))
                            {
                                return;
                            }

                            if (unit.LastSeen != basicUnit.LastSeen)
                            {
                                unit.LastSeen = basicUnit.LastSeen;
                            }
                        };
                    }
                }
            }
            MlSocketOnUnitConnected(unit);
        }

        /// <summary>
        /// Decides whether a unit needs new firmware. Lix units are skipped. Other non-bootloaders
        /// must be in range and have a FirmwareVersion property; duplicates of that property are
        /// removed and the unit is persisted. Bootloaders are checked with version 0. The first
        /// matching case wins: flag a DynaSpeedUnit; for RangeSens units with an outdated Wi-Fi
        /// module, flag and reset the DynaSpeedUnit on the same port; raise UnitUpdateRequired; or,
        /// for a bootloader, poll every 100 ms for up to 5 s for a subscriber and then raise it.
        /// </summary>
        private void ClientCheckFirmware(IUnit unit)
        {
            if (unit is Lix)
            {
                return;
            }

            ushort firmwareVersion = 0;

            if (!(unit is Bootloader))
            {
                if (unit.Status.HasFlag(UnitStatus.OutOfRange))
                {
                    return;
                }

                if (unit.Properties.All(t => t.Name != "FirmwareVersion"))
                {
                    return;
                }

                var fwProperty = unit.Properties.Where(p => p.Name == "FirmwareVersion");

                if (fwProperty == null || !fwProperty.Any())
                {
                    return;
                }

                var firmwarePropert = fwProperty.FirstOrDefault();

                if (fwProperty.Count() > 1)
                {
                    foreach (var fwp in fwProperty.Skip(1).ToList())
                    {
                        unit.Properties.Remove(fwp);
                    }
                    IoC.Get<IAppDataManager>().Persist(unit);
                }

                if (firmwarePropert == null)
                {
                    return;
                }

                firmwareVersion = (UInt16)firmwarePropert.Value;
            }

            if (!unit.NeedFirmwareUpdate(firmwareVersion, !unit.WifiPresent))
            {
                return;
            }

            var evHandl = UnitUpdateRequired;

            if (unit is DynaSpeedUnit dsu)
            {
                dsu.FwUpdateRequired = true;
            }
            else if (unit is Basic && !(unit is Bootloader) && (unit.UnitType.MainboardId == (int)MainboardIds.RangeSens1 || unit.UnitType.MainboardId == (int)MainboardIds.RangeSens2))
            {
                if (unit.WifiPresent && !unit.WincUpToDate)
                {
                    var dusInPort = Units.FirstOrDefault(u => u.Port == unit.Port);

                    if (dusInPort != null)
                    {
                        ((DynaSpeedUnit)dusInPort).FwUpdateRequired = true;
                        dusInPort.ResetUnitSettings();
                    }
                }
            }
            else if (evHandl != null)
            {
                evHandl.Invoke(unit, firmwareVersion, 155);
            }
            else if (unit is Bootloader)
            {
                if (UnitUpdateRequired == null)
                {
                    //Further checking when loader window is loaded and subscribed for event
                    System.Timers.Timer controlTmer = new System.Timers.Timer();
                    controlTmer.Interval = 5000;
                    controlTmer.AutoReset = false;
                    var abort = false;
                    controlTmer.Elapsed += (sender, args) =>
                    {
                        abort = true;
                    };
                    controlTmer.Start();

                    Task.Factory.StartNew(() =>
                    {
                        while (UnitUpdateRequired == null && !abort)
                        {
                            Thread.Sleep(100);
                        }

                        UnitUpdateRequired?.Invoke(unit, firmwareVersion, 155);
                    });
                }
            }
        }

        /// <summary>
        /// Only Status changes matter: they raise the aggregate status with the sending unit, and
        /// for an RfHost also the connection change with its current Online flag.
        /// </summary>
        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "Status")
            {
                return;
            }

            var unit = sender as IUnit;

            OnUnitStatusChanged(AggregateUnitStatus, unit);

            if (sender is RfHost)
            {
                var connected = ((IUnit)sender).Status.HasFlag(UnitStatus.Online);
                OnRfHostConnectionsChanged((IUnit)sender, connected);
            }
        }

        /// <summary>
        /// Ticks arriving after Stop are ignored. A gap above 1351 ms since the previous tick, for
        /// example 1500 ms, skips the whole check, since units would look overdue only because the
        /// check itself ran late. The baseline is still updated so the next normal tick runs. Main
        /// units are checked against the main socket, and each extra socket's units against that
        /// socket.
        /// </summary>
        private void Elapsed(object sender, ElapsedEventArgs e)
        {
            if (!_timer.Enabled)
            {
                return;
            }

            var now = DateTime.Now;
            double delay = (now - _lastElapsedTime).TotalMilliseconds;
            _lastElapsedTime = now;

            if (delay > 1351)
            {
                IoC.Get<ILogger>().Info($"Timer lag to big to continue. {delay}");
                return;
            }

            var units = new List<IUnit>();
            if (Units.Any())
            {
                units.AddRange(Units);

                CheckUnitsLastSeen(units, _mlSocket, now);
            }
            if (_additionalMlSockets.Any())
            {
                List<IMlSocket> sockets;
                lock (_usbConnectionLock)
                {
                    sockets = _additionalMlSockets.ToList();
                }
                foreach (var mlSocket in sockets)
                {
                    var unitList = mlSocket.Units.Select(u => u.Value).ToList();

                    CheckUnitsLastSeen(unitList, mlSocket, now, true);
                }
            }
        }

        private void UpdateAllUnitsLastSeen()
        {
            foreach (var unit in Units)
            {
                unit.LastSeen = DateTime.Now;
            }
        }

        /// <summary>
        /// Probes the unit's port once while ConfirmationRequested is false and offline prevention
        /// is off; returns whether a probe was sent.
        /// </summary>
        private bool RequestStatusConfirmation(IUnit unit)
        {
            if (!unit.ConfirmationRequested && !_preventOfflineStatus)
            {
                IoC.Get<ILogger>().InfoFormat("[NetProxy] > Status confirmation requested for {0}", unit.Name);
                unit.ConfirmationRequested = true;
                Unit.Probe(unit.MlSocket, unit.Port);
                return true;
            }

            return false;
        }

        private static void StatusChanged(CommunicatorState status)
        {
        }

        /// <summary>
        /// Sets the running mode from the connected SSID: Shuttle for names starting with
        /// dynaSpeed_, Dsu otherwise. Returns true whenever an ML adapter is connected, even if no
        /// SSID was read.
        /// </summary>
        private bool WiFiConnected()
        {
            var adapterId = MlWifiManager.GetMlConnectedAdapterId();

            if (!adapterId.IsNullOrEmpty())
            {
                var ssid = MlWifiManager.GetConnectedSsid();

                if (!ssid.IsNullOrEmpty())
                {
                    if (ssid.StartsWith("dynaSpeed_"))
                    {
                        _runningMode = ApplicationRunningMode.Shuttle;
                    }
                    else
                    {
                        _runningMode = ApplicationRunningMode.Dsu;
                    }
                }
            }

            return !adapterId.IsNullOrEmpty();
        }

        /// <summary>
        /// Returns true when Wi-Fi is or becomes connected. Both WifiInterfaceId and LastUsedSsid
        /// must be set; otherwise it returns false without scanning. When not connected it scans
        /// and picks the last used network, or, with lastUsed false, the only network found. With
        /// several networks the list and the manager go to the main view, which then owns the
        /// manager, and false is returned.
        /// </summary>
        private async Task<bool> CheckAndConnectWifi(bool lastUsed = true)
        {
            var canConnect = false;

            if (!WifiInterfaceId.IsNullOrEmpty() && !LastUsedSsid.IsNullOrEmpty())
            {
                if (WiFiConnected())
                {
                    canConnect = true;
                }
                else
                {
                    _connectingWifi = true;

                    var manager = new MlWifiManager();

                    NetworkContainer netContainer = null;

                    var canDisposeManager = true;
                    //Connect via wireless
                    try
                    {
                        // Status 4096 is raised before scanning; listeners receive the aggregate
                        // status again when the attempt ends.
                        OnUnitStatusChanged(4096);

                        //Search for available networks
                        await manager.ScanForAvailableNetworks();

                        if (lastUsed)
                        {
                            netContainer = manager.AvailableNetworks
                                .FirstOrDefault(nw => nw.InterfaceId == WifiInterfaceId && nw.Ssid == LastUsedSsid);
                        }
                        else if (manager.AvailableNetworks.Count > 1)
                        {
                            OnUnitStatusChanged(AggregateUnitStatus);
                            _connectingWifi = false;
                            canDisposeManager = false;

                            Task.Run(() =>
                            {
                                var message =
                                    new MessageForMainView(MessageActions.WifiConnectionRequest,
                                        true,
                                        manager.AvailableNetworks.ToList(), manager);
                                _eventAggregator.PublishOnUIThreadAsync(message);
                            });
                        }
                        else if (manager.AvailableNetworks.Any())
                        {
                            netContainer = manager.AvailableNetworks.First();
                        }

                        if (netContainer != null)
                        {
                            //Container found
                            //select this container
                            netContainer.Selected = true;
                            MlWifiManager.NewWifiCommandEventHandler handler = null;
                            // The handler ends the wait. A completed connection sets canConnect
                            // and refreshes the running mode, a failed IP lease raises status
                            // 8192, and any other command aborts with the aggregate status. Each
                            // path clears _connectingWifi and detaches the handler.
                            handler = (command, data) =>
                                {
                                    if (command == MlWifiManager.WifiManagerCommands.ObtainingIpAddress)
                                    {
                                        //just a note through handler, connection will take some more time
                                    }
                                    else if (command == MlWifiManager.WifiManagerCommands.ConnectionCompleted)
                                    {
                                        manager.NewWifiCommand -= handler;

                                        if ((bool)data[1]) //Connection result
                                        {
                                            netContainer.NetworkStatus = NetworkContainer.NetworkStatuses.Connected;
                                            canConnect = true;
                                            WiFiConnected();
                                            _connectingWifi = false;
                                        }
                                        else
                                        {
                                            netContainer.NetworkStatus =
                                                NetworkContainer.NetworkStatuses.FailedToObtainIp;

                                            manager.NewWifiCommand -= handler;
                                            _connectingWifi = false;
                                            OnUnitStatusChanged(8192);
                                        }
                                    }
                                    else
                                    {
                                        manager.NewWifiCommand -= handler;
                                        _connectingWifi = false;
                                        OnUnitStatusChanged(AggregateUnitStatus);
                                    }
                                };

                            manager.NewWifiCommand += handler;

                            // A false result from TryToConnect ends the wait loop at once; true or
                            // null leave it to the handler.
                            bool? connResult = netContainer.TryToConnect(true);

                            IoC.Get<ILogger>().Info("Netproxy --> Waiting connection");

                            await Task.Run(() =>
                            {
                                while (_connectingWifi)
                                {
                                    Task.Delay(100);
                                    if (connResult.HasValue)
                                        if (!connResult.Value)
                                        {
                                            _connectingWifi = false;
                                            OnUnitStatusChanged(AggregateUnitStatus);
                                        }
                                }
                            });

                            IoC.Get<ILogger>().Info("Netproxy --> Connection procedure finished");


                            netContainer.Dispose();
                            _connectingWifi = false;
                        }
                        else
                        {
                            OnUnitStatusChanged(AggregateUnitStatus);
                            _connectingWifi = false;
                        }
                        if (canDisposeManager)
                        {
                            manager.Dispose();
                        }
                    }
                    catch (Exception e)
                    {
                        // Any failure disposes what was created, clears the Wi-Fi guard and
                        // restores the aggregate status, and false is returned.
                        IoC.Get<ILogger>().Warn(e.Message);
                        netContainer?.Dispose();
                        manager?.Dispose();
                        _connectingWifi = false;
                        OnUnitStatusChanged(AggregateUnitStatus);
                    }
                }
            }

            return canConnect;
        }

        /// <summary>
        /// Sends a keep-alive command to the main unit; called by the WiFi ping timer every 60 seconds
        /// </summary>
        private void KeepAliveToMpu()
        {
            IUnit mainUnit = null;

            if (Units == null)
            {
                return;
            }

            // In Dsu mode the single Dsu is pinged, in Shuttle mode the first unit; other modes,
            // or no such unit, send nothing.
            if (RunningMode == ApplicationRunningMode.Dsu)
            {
                mainUnit = Units.SingleOrDefault(t => t is Dsu);
            }
            else if (RunningMode == ApplicationRunningMode.Shuttle)
            {
                mainUnit = Units.FirstOrDefault();
            }

            if (mainUnit == null)
            {
                return;
            }
            mainUnit.SendDummyCommand();
        }

        /// <summary>
        /// Synchronizing is set before the event so handlers already see a sync in progress.
        /// </summary>
        private void OnTimestampReset()
        {
            Synchronizing = true;
            TimestampReset?.Invoke();
        }

        /// <summary>
        /// Ends a sync round on every path: clears Synchronizing and ResetFlag before notifying.
        /// </summary>
        private void OnSystemSynced()
        {
            Synchronizing = false;
            ResetFlag = false;
            SystemSynced?.Invoke();
        }

        /// <summary>
        /// Cancels a running sync round: stops the check timer, marks wired online non-main units
        /// as unable to sync, and reports the system synced so waiting code proceeds.
        /// </summary>
        private void StopSyncProcess()
        {
            _syncCheckTimer.Stop();

            var wireUnits = new List<IUnit>();

            if (Units.Any())
            {
                wireUnits = Units.Where(t => !Constants.MainUnitsMbIds.Contains(t.UnitType.MainboardId) &&
                                                t.Status.HasFlag(UnitStatus.Online) &&
                                                !t.Status.HasFlag(UnitStatus.OutOfRange) && !(t is Bootloader) && !t.IsWireless).ToList();
            }

            foreach (var s in wireUnits)
            {
                s.CanSync = false;
            }

            OnSystemSynced();
        }

        private void OnUnitConnected(IUnit unit)
        {
            UnitConnected?.Invoke(unit);
        }

        /// <summary>
        /// Status is an int: a UnitStatus value, the aggregate, 0, or one of the numeric codes
        /// raised during a Wi-Fi connection.
        /// </summary>
        private void OnUnitStatusChanged(int status, IUnit unit = null)
        {
            UnitStatusChanged?.Invoke(status, unit);
        }

        protected virtual void OnRfHostConnectionsChanged(IUnit unit, bool connected)
        {
            RfHostConnectionsChanged?.Invoke(unit, connected);
        }
        #endregion

        #region NotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name.
        /// </summary>
        [NotifyPropertyChangedInvocator]
        protected virtual void NotifyOnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        #region Unit status labeling misc help methods

        /// <summary>
        /// Offline detection for one socket. The main socket may have a wired sync setup (more than
        /// one main sync unit on a nonzero port) or a lone DynaSpeedUnit. In that case a gap above
        /// 1100 ms since the socket last parsed data means the link itself is quiet. A lone
        /// DynaSpeedUnit then gets all LastSeen values refreshed, and an Sdi or DsuLite main unit
        /// is probed instead, ending this tick when the probe is newly sent.
        /// </summary>
        void CheckUnitsLastSeen(List<IUnit> units, IMlSocket mlSocket, DateTime now, bool additional = false)
        {
            if (_statusCheckDisabled)
            {
                return;
            }

            if (mlSocket != null)
            {
                var delayToPreviousParseTime = (now - mlSocket.LastDataParsingTime).TotalMilliseconds;

                if (!additional && Units.Any())
                {
                    //If this count is more than one, wire connection has been established
                    //(or only dynaspeed certain version connected)
                    if (Units.Count(u => u.Port != 0 && Constants.MainSyncUnitsMbIds.Contains(u.UnitType.MainboardId)) > 1 || 
                        Units.Count == 1 && Units.First() is DynaSpeedUnit)
                    {
                        if (delayToPreviousParseTime > 1100 && !_preventOfflineStatus)
                        {
                            IoC.Get<ILogger>().Info($"ML lag to big to continue. {delayToPreviousParseTime}");

                            //update last seen, when only dsu c certain fw is connected
                            if (Units.Count == 1 && Units.First() is DynaSpeedUnit)
                            {
                                UpdateAllUnitsLastSeen();
                            }
                            else
                            {
                                var dsu = Units.FirstOrDefault(u => u is Dsu);

                                if (dsu != null)
                                {
                                    if (dsu is Sdi || dsu is DsuLite)
                                    {
                                        if (RequestStatusConfirmation(dsu))
                                        {
                                            return;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // A unit not seen for more than 1401 ms is overdue; for example, one last seen 1500 ms
            // ago. Dsu units and mainboard ID 2 are never timed out here.
            foreach (var unit in units)
            {
                var diff = (now - unit.LastSeen).TotalMilliseconds;
                var limit = 1401;

                if (unit is Dsu || unit.UnitType.MainboardId == Constants.MB_DSU01_2)
                {
                    continue;
                }

                if (diff > limit)
                {
                    if (unit.Status.Flags != UnitStatus.Offline)
                    {
                        IoC.Get<ILogger>().InfoFormat("[NetProxy] > {0} Last seen before {1}", unit.Name, diff);
                    }
                    var otherSocket = unit.MlSocket != _mlSocket;

                    // Main-socket units that never enrolled are left alone; units on extra sockets
                    // are processed regardless.
                    if (!unit.GotEnrolled && !additional)
                    {
                        continue;
                    }

                    // The first overdue check of a main-socket unit only probes it; it goes
                    // offline on a later tick if ConfirmationRequested is still set and no data
                    // came.
                    if (!unit.ConfirmationRequested && !additional && !otherSocket && !_preventOfflineStatus)
                    {
                        IoC.Get<ILogger>().InfoFormat("[NetProxy] > Status confirmation requested for {0}", unit.Name);
                        unit.ConfirmationRequested = true;
                        Unit.Probe(unit.MlSocket, unit.Port);
                    }
                    else if (otherSocket || !_preventOfflineStatus)
                    {
                        // Out-of-range units keep Online and OutOfRange set instead of going
                        // offline.
                        if (unit.Status.HasFlag(UnitStatus.OutOfRange))
                        {
                            unit.Status.SetFlag(UnitStatus.Online);
                            unit.Status.SetFlag(UnitStatus.OutOfRange);
                        }
                        else if (unit.Status.Flags != UnitStatus.Offline)
                        {
                            // These returns end the whole check for this tick, leaving the
                            // remaining units for the next one.
                            if (otherSocket && _preventUsbOfflineStatus)
                            {
                                return;
                            }
                            if (!otherSocket && _preventOfflineStatus)
                            {
                                return;
                            }

                            // SkipFirstLag, set by the offline-prevention flags, absorbs one
                            // overdue check by refreshing LastSeen.
                            if (unit.SkipFirstLag)
                            {
                                unit.SkipFirstLag = false;
                                unit.LastSeen = DateTime.Now;

                                return;
                            }

                            if (unit.IsWireless && unit.Status.HasFlag(UnitStatus.Online))
                            {
                                unit.WasOffline = true;
                            }

                            // Going offline clears all flags, the synced state and Connected;
                            // wireless units that were online are flagged WasOffline first.
                            unit.Status.ClearFlags();
                            unit.IsSynced = false;
                            unit.Connected = false;
                            IoC.Get<LoggingInterceptor>().Logger.InfoFormat("[NetProxy] > Removing {0} from session suspended.", unit.Name);
                        }

                        // Silent bootloaders, whatever their flags, stop status polling and are
                        // removed from their socket.
                        if (unit is Bootloader)
                        {
                            ((Bootloader)unit).StopPoolingStatus();
                            unit.MlSocket.Units.TryRemove(unit.Key, out var _);
                        }

                        // Overdue units stop receiving TimestampReset until registered again
                        // through RegisterNetProxy.
                        TimestampReset -= unit.NetProxyOnTimestampReset;
                    }
                }
            }

        }

        #endregion
    }
}
