/*
 * Finds the device networks among the PC's wireless adapters and drives a connection to one of
 * them through to an open device link. A scan asks every adapter to scan and waits for each
 * adapter's completion notice. It then rebuilds AvailableNetworks from a single chosen adapter,
 * keeping only CCMP networks whose NetworkContainer marks them as device networks. Connection
 * notices from that adapter move matching entries through Connecting, ObtainingIp, FailedToConnect
 * or Disconnected. A system address-change event then starts the IPv4 polling that opens the
 * INetProxy link and raises ConnectionCompleted.
 */
using ManagedWifi;
using static ManagedWifi.Wlan;
using Privivia.ObdeRex.Domain.Interfaces.Shared;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Timers;
using Caliburn.Micro;
using Castle.Core.Logging;

namespace Privivia.ObdeRex.Infrastructure.MlNetwork
{
	public class MlWifiManager : IDisposable
	{
		/// <summary>
		/// Static, so every instance shares it; it guards the per-scan interface dictionary between
		/// the scan tasks and the notification callback.
		/// </summary>
		private static readonly object Locker = new object();

		private WlanClient _client;
		/// <summary>
		/// Adapters that already have WlanIfaceOnWlanConnectionNotification attached, so each is
		/// subscribed only once and Dispose can detach them all.
		/// </summary>
		private readonly List<WlanClient.WlanInterface> _interfacesList;
		private readonly List<NetworkContainer> _availableNetworks;
		private int _ipCheckRunning;

		public enum WifiManagerCommands
		{
			None,
			ScanStarted,
			ScanCompleted,
			ObtainingIpAddress,
			ConnectionCompleted
		}

		/// <summary>
		/// data is null except for ConnectionCompleted, which passes connection success first and
		/// IPv4 success second.
		/// </summary>
		public delegate void NewWifiCommandEventHandler(WifiManagerCommands command, object[] data = null);
		public event NewWifiCommandEventHandler NewWifiCommand;

		public List<NetworkContainer> AvailableNetworks => _availableNetworks;

		public MlWifiManager()
		{
			_client = new WlanClient();
			_interfacesList = new List<WlanClient.WlanInterface>();
			_availableNetworks = new List<NetworkContainer>();

			NetworkChange.NetworkAddressChanged += NetworkChangeOnNetworkAddressChanged;
		}

		/// <summary>
		/// Each adapter gets its own task, which registers the adapter as false, calls Scan and
		/// polls every 200 ms until the notification callback flips the entry to true. The outer
		/// Task.Run waits for all of them, so the network list is refreshed only after every
		/// adapter has finished or failed.
		/// </summary>
		private async Task ScanNetwork()
		{
			var scanningInterfaceList = new Dictionary<WlanClient.WlanInterface, bool>();

			await Task.Run(() =>
			{
				var scanTasks = new List<Task>();

				var interfaceList = _client.Interfaces.ToList<WlanClient.WlanInterface>();
				if (interfaceList.Any<WlanClient.WlanInterface>())
				{
					foreach (var wlanIface in interfaceList)
					{

						try
						{
							scanTasks.Add(Task.Run(() =>
							{
								// The handler is attached before Scan runs, so a completion notice
								// that comes at once is not lost. It is detached once the wait
								// ends.
								wlanIface.WlanNotification += WlanIfaceOnWlanNotification;

								lock (Locker)
								scanningInterfaceList.Add(wlanIface, false);

								var iface = wlanIface;
								var stopCond = false;
								try
								{
									wlanIface.Scan();
								}
								catch (Exception ex)
								{
									IoC.Get<ILogger>().Warn("[MlWifiManager] - Couldn't scan " + wlanIface.InterfaceDescription);
									IoC.Get<ILogger>().Warn(ex.Message);
									// A failed Scan will never send a completion notice, so the
									// poll loop is skipped for this adapter.
									stopCond = true;
								}

								while (!stopCond)
								{
									Task.Delay(200).Wait();

									lock (Locker)
									stopCond = scanningInterfaceList[iface];
								}

								lock (Locker)
								scanningInterfaceList.Remove(iface);

								wlanIface.WlanNotification -= WlanIfaceOnWlanNotification;
							}
							));
						}
						catch (Exception ex)
						{
							IoC.Get<ILogger>().Warn("Network scan failed!");
							IoC.Get<ILogger>().Warn(ex.Message);
						}
					}

					Task.WaitAll(scanTasks.ToArray());
				}
			});

			RefreshNetworkList();

			void WlanIfaceOnWlanNotification(WlanNotificationData notifydata)
			{
				lock (Locker)
				{
					switch (notifydata.notificationSource)
					{
						case WlanNotificationSource.ACM:
							var acmStatus = (WlanNotificationCodeAcm)notifydata.NotificationCode;
							IoC.Get<ILogger>().Info($"Comm1 ---> {notifydata.notificationSource.ToString()} - {(int) acmStatus} - {acmStatus.ToString()}");
							break;
						case WlanNotificationSource.MSM:
							var msmStatus = (WlanNotificationCodeMsm)notifydata.NotificationCode;
							IoC.Get<ILogger>().Info($"Comm1 ---> {notifydata.notificationSource.ToString()} - {(int)msmStatus} - {msmStatus.ToString()}");
							break;
					}

					// Only ACM notices end a scan; MSM notices are logged and nothing more.
					if (notifydata.notificationSource != WlanNotificationSource.ACM) return;

					var notificationCode = (WlanNotificationCodeAcm)notifydata.NotificationCode;
					var checkIface = scanningInterfaceList.FirstOrDefault(i => i.Key.InterfaceGuid.Equals(notifydata.interfaceGuid));
					// A default KeyValuePair means the adapter is not waiting on a scan. ScanList
					// is excluded, and only ScanComplete or ScanFail set the flag that ends the
					// poll loop.
					if (!checkIface.Equals(default(KeyValuePair<WlanClient.WlanInterface, bool>)) && notificationCode != WlanNotificationCodeAcm.ScanList)
					{
						switch (notificationCode)
						{
							case WlanNotificationCodeAcm.ScanComplete:
								scanningInterfaceList[checkIface.Key] = true;
								break;
							case WlanNotificationCodeAcm.ScanFail:
								scanningInterfaceList[checkIface.Key] = true;
								break;
							default:
								break;
						}
					}
				}
			}
		}

		/// <summary>
		/// The list is cleared first, so it stays empty when there are no adapters or none can be
		/// chosen.
		/// </summary>
		private void RefreshNetworkList()
		{
			lock (_availableNetworks) RefreshNetworkListLocked();
		}

		private void RefreshNetworkListLocked()
		{
			foreach (var listed in _availableNetworks) listed.Dispose();
			_availableNetworks.Clear();

			var mlAvailableNetworks = new List<NetworkContainer>();

			var interfacesCount = _client.Interfaces.Length;

			if (interfacesCount == 0)
			{
				return;
			}

			// With one adapter it is used directly; null means several adapters, and one must then
			// be chosen below.
			var wlanIface = interfacesCount == 1 ? _client.Interfaces.First<WlanClient.WlanInterface>() : null;

			if (wlanIface == null)
			{
				var interfaceAvailableNetworks = new Dictionary<WlanClient.WlanInterface, List<NetworkContainer>>();

				foreach (var iface in _client.Interfaces)
				{
					var availableNetworkList = new WlanAvailableNetwork[0];
					try
					{
						availableNetworkList = iface.GetAvailableNetworkList(0);
					}
					catch (Exception ex)
					{
						IoC.Get<ILogger>().Warn("[MlWifiManager] - No available network found for " + iface.InterfaceDescription);
						IoC.Get<ILogger>().Warn(ex.Message);
						continue;
					}
					var mlNetworks = new List<NetworkContainer>();
					foreach (var network in availableNetworkList)
					{
						// Only CCMP-encrypted networks are kept here, the same filter used for the
						// final list.
						if (network.dot11DefaultCipherAlgorithm != Dot11CipherAlgorithm.CCMP) continue;

						var sl = new NetworkContainer(network, iface);

						mlNetworks.Add(sl);
					}

					interfaceAvailableNetworks.Add(iface, mlNetworks);
				}

				// If some adapter already carries an internet-connected network that is not a
				// device network, the first other adapter is used, leaving the internet link
				// alone. If that adapter is the only entry, FirstOrDefault yields null and the
				// method returns with an empty list.
				var connectedToInetAdapter = interfaceAvailableNetworks.FirstOrDefault(kvp => kvp.Value.Any(nw => !nw.MlNetwork && nw.NetworkStatus == NetworkContainer.NetworkStatuses.InetConnected)).Key;
				if(connectedToInetAdapter != null) wlanIface = interfaceAvailableNetworks.FirstOrDefault(d => d.Key != connectedToInetAdapter).Key;
				else
				{
					// Otherwise the adapter already connected to any kept network is preferred,
					// then the first adapter whose list could be read.
					wlanIface =
						interfaceAvailableNetworks.FirstOrDefault(d =>
							d.Value.Any(nw => nw.NetworkStatus == NetworkContainer.NetworkStatuses.Connected)).Key;
					if (wlanIface == null && interfaceAvailableNetworks.Any())
						wlanIface = interfaceAvailableNetworks.First().Key;
				}

				foreach (var selectionNetworks in interfaceAvailableNetworks.Values)
					foreach (var selectionNetwork in selectionNetworks) selectionNetwork.Dispose();
			}

			if (wlanIface == null) return;

			try
			{
				foreach (var network in wlanIface.GetAvailableNetworkList(0))
				{
					if (network.dot11DefaultCipherAlgorithm != Dot11CipherAlgorithm.CCMP) continue;

					var sl = new NetworkContainer(network, wlanIface);

					// Entries that are not device networks are disposed at once; device entries
					// are kept and their adapter is subscribed for connection notices.
					if (sl.MlNetwork)
					{
						mlAvailableNetworks.Add(sl);

						if (!_interfacesList.Contains(wlanIface))
						{
							wlanIface.WlanConnectionNotification += WlanIfaceOnWlanConnectionNotification;
							_interfacesList.Add(wlanIface);
						}
					}
					else sl.Dispose();
				}
			}
			catch (Exception ex)
			{
				IoC.Get<ILogger>().Warn("[MlWifiManager] - No available network found for " + wlanIface.InterfaceDescription);
				IoC.Get<ILogger>().Warn(ex.Message);
			}

			if (mlAvailableNetworks.Any())
			{
				// The same SSID can show up once with a saved profile and once without one. Only
				// entries without a profile go into the list. Such an entry is marked Connected
				// when a profile entry before it in the group was connected: for [profile
				// connected, no profile], the second entry is added as Connected. If the order is
				// reversed, it is added unmarked.
				var ssidGroups = mlAvailableNetworks.GroupBy(sl => sl.Ssid);

				foreach (var ssidGroup in ssidGroups)
				{
					var connected = false;
					foreach (var sl in ssidGroup)
					{
						if (!sl.HasProfile)
						{
							if (connected)
							{
								sl.NetworkStatus = NetworkContainer.NetworkStatuses.Connected;
							}

							_availableNetworks.Add(sl);
						}
						else
						{
							connected = sl.ProfileConnected;
							sl.Dispose();
						}
					}
				}
			}
		}

		/// <summary>
		/// Matches on the notice's profile name, so only a connection whose profile name equals a
		/// listed SSID updates an entry.
		/// </summary>
		private void WlanIfaceOnWlanConnectionNotification(WlanNotificationData notifydata, WlanConnectionNotificationData connnotifydata)
		{
			switch (notifydata.notificationSource)
			{
				case WlanNotificationSource.ACM:
					var acmStatus = (WlanNotificationCodeAcm)notifydata.NotificationCode;
					IoC.Get<ILogger>().Info($"Comm ---> {notifydata.notificationSource.ToString()} - {(int)acmStatus} - {acmStatus.ToString()} - {connnotifydata.profileName}");
					break;
				case WlanNotificationSource.MSM:
					var msmStatus = (WlanNotificationCodeMsm)notifydata.NotificationCode;
					IoC.Get<ILogger>().Info($"Comm ---> {notifydata.notificationSource.ToString()} - {(int)msmStatus} - {msmStatus.ToString()} - {connnotifydata.profileName}");
					break;
			}

			if (notifydata.notificationSource != WlanNotificationSource.ACM) return;
			var acmNotificationCode = (WlanNotificationCodeAcm)notifydata.NotificationCode;

			switch (acmNotificationCode)
			{
				case WlanNotificationCodeAcm.Connected:
					var connectedSsid = connnotifydata.profileName;
					if (IsMlNetwork(connectedSsid))
					{
						// Only an entry the caller set to Connecting moves to ObtainingIp, and the
						// UI is told through ObtainingIpAddress.
						var connectedNetwork = AvailableNetworks.FirstOrDefault(n => n.Ssid.Equals(connectedSsid) &&
										   n.NetworkStatus == NetworkContainer.NetworkStatuses.Connecting);
						if (connectedNetwork != null)
						{
							if (connectedNetwork.NetworkStatus == NetworkContainer.NetworkStatuses.ObtainingIp) return;

							connectedNetwork.NetworkStatus = NetworkContainer.NetworkStatuses.ObtainingIp;

							NewWifiCommand?.Invoke(WifiManagerCommands.ObtainingIpAddress);
						}
					}
					break;
				case WlanNotificationCodeAcm.ConnectionAttemptFail:
					var connectionFailedSsid = connnotifydata.profileName;
					if (IsMlNetwork(connectionFailedSsid))
					{
						var network = AvailableNetworks.FirstOrDefault(n => n.Ssid.Equals(connectionFailedSsid) &&
																			n.NetworkStatus == NetworkContainer.NetworkStatuses.Connecting);

						if (network != null)
						{
							network.NetworkStatus = NetworkContainer.NetworkStatuses.FailedToConnect;
						}
					}
					break;
				case WlanNotificationCodeAcm.Disconnected:
					var disconnectedSsid = connnotifydata.profileName;
					if (IsMlNetwork(disconnectedSsid))
					{
						// Only an entry that is Connected is marked Disconnected; entries still
						// connecting are left unchanged.
						var network = AvailableNetworks.FirstOrDefault(n => n.Ssid.Equals(disconnectedSsid) && n.NetworkStatus == NetworkContainer.NetworkStatuses.Connected);
						if (network != null)
						{
							network.NetworkStatus = NetworkContainer.NetworkStatuses.Disconnected;
						}
					}
					break;
			}
		}

		private bool IsMlNetwork(string disconnectedSsid)
		{
			// Device networks are recognised only by these three SSID prefixes, which the static
			// helpers below repeat.
			return disconnectedSsid.StartsWith("dynaSpeed_") || disconnectedSsid.StartsWith("DSU_") || disconnectedSsid.StartsWith("DSU Lite_");
		}

		/// <summary>
		/// Raised by the system on any address change, on a thread-pool thread. It acts only when
		/// the selected network is Connecting or ObtainingIp and its adapter is Up.
		/// </summary>
		private void NetworkChangeOnNetworkAddressChanged(object sender, EventArgs e)
		{
			NetworkContainer selectedNetwork;
			lock (_availableNetworks) selectedNetwork = _availableNetworks.FirstOrDefault(nw => nw.Selected);

			if (selectedNetwork?.Interface == null) return;

			if (selectedNetwork.NetworkStatus != NetworkContainer.NetworkStatuses.Connecting && selectedNetwork.NetworkStatus != NetworkContainer.NetworkStatuses.ObtainingIp) return;

			var activeNetInterfaces = NetworkInterface.GetAllNetworkInterfaces();
			if (!activeNetInterfaces.Any()) return;

			var netAdapter = activeNetInterfaces.FirstOrDefault(a => a.Id.ToLower() == selectedNetwork.Interface.InterfaceGuid.ToString());
			var charsToRemove = new[] { '{', '}' };
			// System adapter IDs carry braces around the GUID, so they are lower-cased and trimmed
			// before being compared with the WLAN interface GUID string.
			foreach (var adapter in activeNetInterfaces)
			{
				var inf = adapter.Id.ToLower().Trim(charsToRemove);
				var si = selectedNetwork.Interface.InterfaceGuid.ToString();
				if (inf == si)
				{
					netAdapter = adapter;
					break;
				}
			}

			if (netAdapter == null) return;

			IoC.Get<ILogger>().Info($"{netAdapter.Name} is {netAdapter.OperationalStatus}");

			if (netAdapter.OperationalStatus != OperationalStatus.Up) return;

			if (System.Threading.Interlocked.CompareExchange(ref _ipCheckRunning, 1, 0) != 0) return;

			CheckIpAndConnect(netAdapter);
		}

		/// <summary>
		/// Polls every 200 ms for an IPv4 unicast address until one appears or the 40-second
		/// one-shot timer fires. After a hit it waits another second before opening the device
		/// link. The link is opened only when an address was found. ConnectionCompleted is raised
		/// either way.
		/// </summary>
		private async void CheckIpAndConnect(NetworkInterface adapter)
		{
			bool ipOk = false;
			var elapsedTimer = new Stopwatch();
			elapsedTimer.Start();
			Task.Run(() =>
			{
				// AutoReset false makes Enabled turn false after one 40 s period, which ends the
				// loop.
				var networkConnectionTimer = new Timer(40000) { AutoReset = false };
				networkConnectionTimer.Start();
				while (networkConnectionTimer.Enabled)
				{
					if (!ipOk)
					{
						ipOk = adapter.GetIPProperties().UnicastAddresses.Any(t => t.Address.AddressFamily == AddressFamily.InterNetwork);
					}
					else
					{
						break;
					}

					Task.Delay(200).Wait();
				}

				if (ipOk)
					Task.Delay(1000).Wait();
			}).Wait();

			elapsedTimer.Stop();

			IoC.Get<ILogger>().Info($"Ip address obtained - {ipOk}");
			IoC.Get<ILogger>().Info($"Time elapsed - {elapsedTimer.Elapsed.TotalMilliseconds/1000f}");

			bool connectionSuccess = false;
			if (ipOk)
			{
				var connectTask = IoC.Get<INetProxy>().Connect(false, "", false);
				await connectTask;
				connectionSuccess = connectTask.Result;
			}

			System.Threading.Interlocked.Exchange(ref _ipCheckRunning, 0);

			NewWifiCommand?.Invoke(WifiManagerCommands.ConnectionCompleted, new object[] {connectionSuccess, ipOk});

		}

		public void Refresh()
		{
			RefreshNetworkList();
		}

		public async Task ScanForAvailableNetworks()
		{
			NewWifiCommand?.Invoke(WifiManagerCommands.ScanStarted);
			await ScanNetwork();
			NewWifiCommand?.Invoke(WifiManagerCommands.ScanCompleted);
		}

		/// <summary>
		/// Each call builds a new WlanClient and reads live data, so it does not depend on a scan.
		/// It returns the GUID of the first adapter connected with a saved profile to a CCMP device
		/// network, lower-cased, or null when there is none.
		/// </summary>
		public static string GetMlConnectedAdapterId()
		{
			List<Guid> networks;
			using (var wlanClient = new WlanClient())
			networks = (
				from WlanClient.WlanInterface adapter in wlanClient.Interfaces
				from network in adapter.GetAvailableNetworkList(0)
				where network.dot11DefaultCipherAlgorithm == Dot11CipherAlgorithm.CCMP
				let ssid = Encoding.ASCII.GetString(network.dot11Ssid.SSID, 0, (int)network.dot11Ssid.SSIDLength)
				where ssid.StartsWith("dynaSpeed_") || ssid.StartsWith("DSU_") || ssid.StartsWith("DSU Lite_")
				where (network.flags & AvailableNetworkFlags.Connected) == AvailableNetworkFlags.Connected
				where (network.flags & AvailableNetworkFlags.HasProfile) == AvailableNetworkFlags.HasProfile
				select adapter.InterfaceGuid
				).ToList();

			if (networks.Any()) return networks.FirstOrDefault().ToString().ToLower();
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Same query as GetMlConnectedAdapterId, but returns the connected SSID, or null.
		/// </summary>
		public static string GetConnectedSsid()
		{
			List<string> ssids;
			using (var wlanClient = new WlanClient())
			ssids = (
				from WlanClient.WlanInterface adapter in wlanClient.Interfaces
				from network in adapter.GetAvailableNetworkList(0)
				where network.dot11DefaultCipherAlgorithm == Dot11CipherAlgorithm.CCMP
				let ssid = Encoding.ASCII.GetString(network.dot11Ssid.SSID, 0, (int)network.dot11Ssid.SSIDLength)
				where ssid.StartsWith("dynaSpeed_") || ssid.StartsWith("DSU_") || ssid.StartsWith("DSU Lite_")
				where (network.flags & AvailableNetworkFlags.Connected) == AvailableNetworkFlags.Connected
				where (network.flags & AvailableNetworkFlags.HasProfile) == AvailableNetworkFlags.HasProfile
				select ssid
				).ToList();

			if (!ssids.Any())
			{
				return null;
			}
			else
			{
				return ssids.FirstOrDefault();
			}
		}

		/// <summary>
		/// Detaches every event this instance attached before disposing the client, so no callback
		/// reaches a disposed client.
		/// </summary>
		public void Dispose()
		{
			NetworkChange.NetworkAddressChanged -= NetworkChangeOnNetworkAddressChanged;

			if (_interfacesList != null && _interfacesList.Any())
			{
				foreach (var iface in _interfacesList)
				{
					iface.WlanConnectionNotification -= WlanIfaceOnWlanConnectionNotification;
				}

				_interfacesList.Clear();
			}

			lock (_availableNetworks)
			{
				foreach (var listed in _availableNetworks) listed.Dispose();
				_availableNetworks.Clear();
			}

			_client?.Dispose();
		}
	}
}
