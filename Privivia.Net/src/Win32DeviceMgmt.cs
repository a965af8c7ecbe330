/*
 * Lists the serial ports currently present on the machine through the Windows SetupAPI.
 * GetAllComPorts requests the device set for the COM port interface class and walks it by index
 * until enumeration fails. For each device it reads the description, friendly name and hardware ID
 * with SetupDiGetDeviceRegistryProperty, and the port name from the device's registry key. Only
 * devices that have a hardware ID, a port name and a friendly name are returned, and once the set
 * is obtained it is freed in a finally block.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace Privivia.Net
{
    public partial class DeviceInfo : System.Collections.IEnumerable
    {
        /// <summary>
        /// Filled from the device description (SPDRP_DEVICEDESC). Description below holds the
        /// friendly name, and Port holds the registry PortName value.
        /// </summary>
        public string Name { get; set; }
        public string Description { get; set; }
        public string Port { get; set; }
        public string HardwareId { get; set; }
    }

    [System.Reflection.Obfuscation(Feature = "preserve-name-binding")]
    public class Win32DeviceMgmt
    {
        // API declarations relating to device management (Setup APIs)
        // See http://msdn.microsoft.com/library/en-us/hardware/hh/hardware/ff550897.aspx for constant values.
        private static readonly System.Guid GUID_DEVINTERFACE_COMPORT = new System.Guid("86E0D1E0-8089-11D0-9CE4-08003E301F73");

        /// <summary>
        /// Mirrors the native SP_DEVINFO_DATA layout. The trailing pointer-sized field makes its
        /// marshaled size depend on process bitness, so cbSize is computed with Marshal.SizeOf
        /// rather than fixed.
        /// </summary>
        private struct SP_DEVINFO_DATA 
        {
            public int cbSize;
            public readonly System.Guid ClassGuid;
            private readonly int DevInst;
            private readonly System.UIntPtr Reserved;
        }

        // API function declarations
        [DllImport("setupapi.dll", EntryPoint = "SetupDiDestroyDeviceInfoList")]
        private static extern int SetupDiDestroyDeviceInfoList(System.IntPtr deviceInfoSet);

        [DllImport("setupapi.dll", EntryPoint = "SetupDiEnumDeviceInfo")]
        private static extern bool SetupDiEnumDeviceInfo(System.IntPtr deviceInfoSet, int memberIndex, ref SP_DEVINFO_DATA deviceInterfaceData);

        [DllImport("setupapi.dll", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern bool SetupDiGetDeviceRegistryProperty(System.IntPtr deviceInfoSet, ref SP_DEVINFO_DATA deviceInfoData, uint property, out uint propertyRegDataType, StringBuilder propertyBuffer, uint propertyBufferSize, out uint requiredSize);
        
        [DllImport("setupapi.dll", SetLastError = true)]
        private static extern System.IntPtr SetupDiGetClassDevs([In]ref System.Guid gClass, uint iEnumerator, System.IntPtr hParent, uint nFlags);

        [DllImport("Setupapi", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern System.IntPtr SetupDiOpenDevRegKey(System.IntPtr hDeviceInfoSet, ref SP_DEVINFO_DATA deviceInfoData, uint scope, uint hwProfile, uint parameterRegistryValueKind, uint samDesired);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern int RegQueryValueEx(System.IntPtr hKey, string lpValueName, int lpReserved, out uint lpType, System.Text.StringBuilder lpData, ref uint lpcbData);
        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Ansi, ExactSpelling = true)]
        private static extern int RegCloseKey(System.IntPtr hKey);

        [DllImport("kernel32.dll")]
        private static extern int GetLastError();

        // Win32 constants
        private const uint DIGCF_PRESENT = (0x00000002);
        /// <summary>
        /// Combined with DIGCF_PRESENT in GetAllComPorts so that the GUID is read as a device
        /// interface class and only attached devices are returned.
        /// </summary>
        private const uint DIGCF_DEVICEINTERFACE = (0x00000010);
        private const uint SPDRP_DEVICEDESC = (0x00000000);
        private const uint SPDRP_FRIENDLYNAME = (0x0000000C);
        private const uint SPDRP_HARDWAREID = (0x00000001);
        private const uint DICS_FLAG_GLOBAL = (0x00000001);
        private const uint DIREG_DEV = (0x00000001);
        private const uint KEY_QUERY_VALUE = (0x0001);

        /// <summary>
        /// Gets all com ports.
        /// </summary>
        /// <returns></returns>
        public static List<DeviceInfo> GetAllComPorts()
        {
            var deviceInfoList = new List<DeviceInfo>();

            // Get the device information set for all serial ports
            var gClass = GUID_DEVINTERFACE_COMPORT;
            // No enumerator filter and no parent window are passed.
            var pDevInfoSet = SetupDiGetClassDevs(ref gClass, 0, System.IntPtr.Zero, DIGCF_PRESENT | DIGCF_DEVICEINTERFACE);

            if (pDevInfoSet == System.IntPtr.Zero || pDevInfoSet == new System.IntPtr(-1))
            {
                throw new System.Exception("Failed to get device information set for the COM ports");
            }

            try
            {
                // Enumerate all COM port devices
                uint memberIndex = 0;
                while (true)
                {
                    // Check if this entry is a serial port
                    SP_DEVINFO_DATA deviceInfoData = new SP_DEVINFO_DATA();
                    // cbSize must be set on each new struct before the call, or
                    // SetupDiEnumDeviceInfo rejects the struct.
                    deviceInfoData.cbSize = Marshal.SizeOf(deviceInfoData);
                    // Returns false once memberIndex passes the last device, which ends the loop.
                    // An empty set yields an empty list.
                    if (!SetupDiEnumDeviceInfo(pDevInfoSet, (int)memberIndex, ref deviceInfoData))
                        break;

                    var dInfo = new DeviceInfo()
                    {
                        Name = GetDeviceDescription(pDevInfoSet, deviceInfoData),
                        Port = GetDeviceName(pDevInfoSet, deviceInfoData),
                        Description = GetDeviceFriendlyName(pDevInfoSet, deviceInfoData),
                        HardwareId = GetDeviceHardwareId(pDevInfoSet, deviceInfoData)
                    };

                    // Skips devices that lack a hardware ID, port name or friendly name. Each
                    // reader returns an empty string when its value is absent, except the
                    // description reader, which throws.
                    if (dInfo.HardwareId.Length != 0 && !string.IsNullOrEmpty(dInfo.Port) && !string.IsNullOrEmpty(dInfo.Description))
                    {
                        deviceInfoList.Add(dInfo);
                    }

                    ++memberIndex;
                }
            }
            finally
            {
                // Runs even when a reader throws, so the set is released before the exception
                // leaves.
                SetupDiDestroyDeviceInfoList(pDevInfoSet);
            }
            return deviceInfoList;
        }

        private static string GetDeviceName(System.IntPtr pDevInfoSet, SP_DEVINFO_DATA deviceInfoData)
        {
            // Opens the device's global hardware key for reading. A device without such a key gets
            // an empty port name.
            var hDeviceRegistryKey = SetupDiOpenDevRegKey(pDevInfoSet, ref deviceInfoData, DICS_FLAG_GLOBAL, 0, DIREG_DEV, KEY_QUERY_VALUE);
            if (hDeviceRegistryKey == System.IntPtr.Zero || hDeviceRegistryKey == new System.IntPtr(-1))
            {
                return string.Empty;
            }

            var pPortName = new StringBuilder(256);
            try
            {
                uint dwSize = (uint)pPortName.Capacity, type;

                // The status code is not checked, so a missing PortName value leaves the buffer
                // empty and the method returns an empty string.
                RegQueryValueEx(hDeviceRegistryKey, "PortName", 0, out type, pPortName, ref dwSize);
            }
            finally
            {
                // The key is closed even if the query throws.
                RegCloseKey(hDeviceRegistryKey);
            }

            return pPortName.ToString();
        }

        private static string GetDeviceDescription(System.IntPtr hDeviceInfoSet, SP_DEVINFO_DATA deviceInfoData)
        {
            var descriptionBuffer = new StringBuilder(256);

            uint ignored, requiredLength = (uint)descriptionBuffer.Capacity;
            // On failure, the exception carries the class GUID and the Win32 error code, and it
            // ends the whole GetAllComPorts call.
            if (!SetupDiGetDeviceRegistryProperty(hDeviceInfoSet, ref deviceInfoData, SPDRP_DEVICEDESC, out ignored, descriptionBuffer, requiredLength, out requiredLength))
            {
                throw new System.Exception("Cannot read registry value Description for device " + deviceInfoData.ClassGuid + ", error: " + Marshal.GetLastWin32Error());
            }

            return descriptionBuffer.ToString();
        }

        private static string GetDeviceFriendlyName(System.IntPtr hDeviceInfoSet, SP_DEVINFO_DATA deviceInfoData)
        {

            var friendlyNameBuffer = new StringBuilder(256);

            uint ignored, requiredLength = (uint)friendlyNameBuffer.Capacity;
            // The return value is ignored. A device without a friendly name yields an empty string
            // and is then filtered out by GetAllComPorts.
            SetupDiGetDeviceRegistryProperty(hDeviceInfoSet, ref deviceInfoData, SPDRP_FRIENDLYNAME, out ignored, friendlyNameBuffer, requiredLength, out requiredLength);

            return friendlyNameBuffer.ToString();
        }

        private static string GetDeviceHardwareId(System.IntPtr hDeviceInfoSet, SP_DEVINFO_DATA deviceInfoData)
        {

            // Hardware IDs come as a list of null-separated strings. Marshaling into a
            // StringBuilder keeps text only up to the first terminator, so only the first ID is
            // returned.
            var hardwareIdsBuffer = new StringBuilder(2 * 256);

            uint ignored, requiredLength = (uint)hardwareIdsBuffer.Capacity;
            SetupDiGetDeviceRegistryProperty(hDeviceInfoSet, ref deviceInfoData, SPDRP_HARDWAREID, out ignored, hardwareIdsBuffer, requiredLength, out requiredLength);

            return hardwareIdsBuffer.ToString();
        }
    }
}
