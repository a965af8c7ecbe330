/*
 * One Wi-Fi network an adapter sees, as MlWifiManager lists it: its SSID, whether it is a device
 * network (dynaSpeed_, DSU_ or DSU Lite_), whether a profile exists and is connected, and the
 * state of the connection the program asks for. TryToConnect starts the connection through the
 * adapter; its outcome arrives as the adapter's connection notification, so it returns null.
 */
using System;
using System.Text;
using ManagedWifi;
using static ManagedWifi.Wlan;

namespace Privivia.ObdeRex.Infrastructure.MlNetwork
{
    public class NetworkContainer : IDisposable
    {
        public enum NetworkStatuses
        {
            Available,
            Connecting,
            ObtainingIp,
            Connected,
            InetConnected,
            FailedToConnect,
            FailedToObtainIp,
            Disconnected
        }

        public NetworkContainer(WlanAvailableNetwork network, WlanClient.WlanInterface wlanInterface)
        {
            Interface = wlanInterface;
            Ssid = Encoding.ASCII.GetString(network.dot11Ssid.SSID, 0, (int)network.dot11Ssid.SSIDLength);
            MlNetwork = Ssid.StartsWith("dynaSpeed_") || Ssid.StartsWith("DSU_") || Ssid.StartsWith("DSU Lite_");
            HasProfile = (network.flags & AvailableNetworkFlags.HasProfile) == AvailableNetworkFlags.HasProfile;
            ProfileConnected = HasProfile && (network.flags & AvailableNetworkFlags.Connected) == AvailableNetworkFlags.Connected;

            if ((network.flags & AvailableNetworkFlags.Connected) == AvailableNetworkFlags.Connected)
            {
                NetworkStatus = MlNetwork ? NetworkStatuses.Connected : NetworkStatuses.InetConnected;
            }
        }

        public WlanClient.WlanInterface Interface { get; private set; }

        public string InterfaceId => Interface?.InterfaceGuid.ToString().ToLower();

        public string Ssid { get; }

        public bool MlNetwork { get; }

        public bool HasProfile { get; }

        public bool ProfileConnected { get; }

        public bool Selected { get; set; }

        public NetworkStatuses NetworkStatus { get; set; }

        /// <summary>
        /// False when the adapter is gone; otherwise the network is Connecting and null is
        /// returned, the result following as a connection notification.
        /// </summary>
        public bool? TryToConnect(bool selected)
        {
            if (Interface == null)
            {
                return false;
            }

            Selected = selected;
            NetworkStatus = NetworkStatuses.Connecting;
            Interface.Connect(Ssid);
            return null;
        }

        public void Dispose()
        {
            Interface = null;
        }
    }
}
