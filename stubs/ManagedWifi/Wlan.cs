// Stand-in for ManagedWifi's Wlan class: the WLAN API structures and codes the callers read.
using System;

namespace ManagedWifi
{
    public static class Wlan
    {
        public enum Dot11CipherAlgorithm
        {
            None = 0x00,
            WEP40 = 0x01,
            TKIP = 0x02,
            CCMP = 0x04
        }

        [Flags]
        public enum WlanAvailableNetworkFlags
        {
            Connected = 0x00000001,
            HasProfile = 0x00000002
        }

        public static class AvailableNetworkFlags
        {
            public const WlanAvailableNetworkFlags Connected = WlanAvailableNetworkFlags.Connected;
            public const WlanAvailableNetworkFlags HasProfile = WlanAvailableNetworkFlags.HasProfile;
        }

        public enum WlanNotificationSource
        {
            None = 0,
            ACM = 0x08,
            MSM = 0x10
        }

        public enum WlanNotificationCodeAcm
        {
            ScanComplete = 7,
            ScanFail = 8,
            ConnectionStart = 9,
            ConnectionComplete = 10,
            ConnectionAttemptFail = 11,
            Disconnected = 21,
            ScanList = 26,
            Connected = ConnectionComplete
        }

        public enum WlanNotificationCodeMsm
        {
            Associating = 1,
            Associated = 2,
            Connected = 6,
            Disconnected = 9
        }

        public struct Dot11Ssid
        {
            public uint SSIDLength;
            public byte[] SSID;
        }

        public struct WlanAvailableNetwork
        {
            public string profileName;
            public Dot11Ssid dot11Ssid;
            public Dot11CipherAlgorithm dot11DefaultCipherAlgorithm;
            public WlanAvailableNetworkFlags flags;
        }

        public struct WlanNotificationData
        {
            public WlanNotificationSource notificationSource;
            public int notificationCode;
            public Guid interfaceGuid;

            public object NotificationCode => notificationCode;
        }

        public struct WlanConnectionNotificationData
        {
            public string profileName;
        }
    }
}
