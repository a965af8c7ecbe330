// Stand-in for ManagedWifi.WlanClient: one adapter (WLAN_INTERFACE_GUID) connected to one CCMP network with a profile (WLAN_SSID), listed with and without it; none when they are not set.
using System;
using System.Text;
using static ManagedWifi.Wlan;

namespace ManagedWifi
{
    public class WlanClient : IDisposable
    {
        public WlanClient()
        {
            var guid = Environment.GetEnvironmentVariable("WLAN_INTERFACE_GUID");
            var ssid = Environment.GetEnvironmentVariable("WLAN_SSID");
            Interfaces = Guid.TryParse(guid, out var id) && !string.IsNullOrEmpty(ssid)
                ? new[] { new WlanInterface(id, ssid) }
                : Array.Empty<WlanInterface>();
        }

        public WlanInterface[] Interfaces { get; }

        public void Dispose()
        {
        }

        public class WlanInterface
        {
            public delegate void WlanNotificationEventHandler(WlanNotificationData notifyData);

            public delegate void WlanConnectionNotificationEventHandler(WlanNotificationData notifyData, WlanConnectionNotificationData connNotifyData);

            private readonly string _ssid;

            internal WlanInterface(Guid interfaceGuid, string ssid)
            {
                InterfaceGuid = interfaceGuid;
                _ssid = ssid;
            }

            public event WlanNotificationEventHandler WlanNotification;

            public event WlanConnectionNotificationEventHandler WlanConnectionNotification;

            public Guid InterfaceGuid { get; }

            public string InterfaceDescription => "WLAN " + InterfaceGuid;

            /// <summary>The scan ends at once: the one network is always in range.</summary>
            public void Scan()
            {
                WlanNotification?.Invoke(Notification(WlanNotificationCodeAcm.ScanComplete));
            }

            /// <summary>As wlanapi lists a network that has a profile: once with its profile (connected), once without.</summary>
            public WlanAvailableNetwork[] GetAvailableNetworkList(int flags)
            {
                var ssid = new Dot11Ssid { SSID = Encoding.ASCII.GetBytes(_ssid), SSIDLength = (uint)_ssid.Length };
                return new[]
                {
                    new WlanAvailableNetwork
                    {
                        profileName = _ssid,
                        dot11Ssid = ssid,
                        dot11DefaultCipherAlgorithm = Dot11CipherAlgorithm.CCMP,
                        flags = WlanAvailableNetworkFlags.Connected | WlanAvailableNetworkFlags.HasProfile
                    },
                    new WlanAvailableNetwork
                    {
                        profileName = "",
                        dot11Ssid = ssid,
                        dot11DefaultCipherAlgorithm = Dot11CipherAlgorithm.CCMP
                    }
                };
            }

            /// <summary>Connects to the profile of that name: the one network succeeds, any other fails.</summary>
            public void Connect(string profile)
            {
                var code = profile == _ssid ? WlanNotificationCodeAcm.Connected : WlanNotificationCodeAcm.ConnectionAttemptFail;
                WlanConnectionNotification?.Invoke(Notification(code), new WlanConnectionNotificationData { profileName = profile });
            }

            private WlanNotificationData Notification(WlanNotificationCodeAcm code)
            {
                return new WlanNotificationData { notificationSource = WlanNotificationSource.ACM, notificationCode = (int)code, interfaceGuid = InterfaceGuid };
            }
        }
    }
}
