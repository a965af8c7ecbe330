/*
 * Lists the serial ports Windows reports by calling SetupAPI. GetAllComPorts asks for the present
 * devices of the COM-port interface class and enumerates them by index until enumeration fails.
 * For each device it reads the description, friendly name, hardware ID and PortName registry value
 * into a DeviceInfo, and returns only devices with a non-empty hardware ID, port name and friendly
 * name. The device information set is destroyed in a finally block, as is each registry key that
 * was opened.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace Privivia.ObdeRex.Domain.Entities.Net
{
    public partial class DeviceInfo : IEnumerable
    {
        /// <summary>
        /// Device description
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Device friendly name
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Port name
        /// </summary>
        public string Port { get; set; }

        /// <summary>
        /// Filled from the device's hardware ID property; GetAllComPorts drops devices where it
        /// comes back empty.
        /// </summary>
        public string HardwareId { get; set; }
    }

    /// <summary>
    /// P/Invoke class that gets the com port list from windows device manager
    /// </summary>
    [global::System.Reflection.Obfuscation(Feature = "preserve-name-binding")]
    public class Win32DeviceMgmt
    {
        /// <summary>
        /// Class GUID passed to SetupDiGetClassDevs together with DIGCF_DEVICEINTERFACE, so the set
        /// holds devices that expose the COM-port interface.
        /// </summary>
        static readonly Guid GUID_DEVINTERFACE_COMPORT = new Guid("86E0D1E0-8089-11D0-9CE4-08003E301F73");

        /// <summary>
        /// DIGCF_PRESENT limits the set to devices that are currently present.
        /// </summary>
        const uint DIGCF_PRESENT = 0x00000002;
        const uint DIGCF_DEVICEINTERFACE = 0x00000010;

        /// <summary>
        /// Must match the native layout; cbSize has to hold the marshalled size before each
        /// enumeration call, and GetAllComPorts sets it for every index.
        /// </summary>
        struct SP_DEVINFO_DATA
        {
            public int cbSize;
            public Guid ClassGuid;
            private int DevInst;
            private UIntPtr Reserved;
        }

        const uint SPDRP_DEVICEDESC = (0x00000000); // DeviceDesc (R/W)
        const uint SPDRP_FRIENDLYNAME = (0x0000000C); // FriendlyName (R/W)
        const uint SPDRP_HARDWAREID = (0x00000001); // HardwareID (R/W)

        /// <summary>
        /// Arguments for SetupDiOpenDevRegKey: global scope, the device's hardware key, opened only
        /// for reading values.
        /// </summary>
        const uint DICS_FLAG_GLOBAL = (0x00000001);
        const uint DIREG_DEV = (0x00000001);
        const uint KEY_QUERY_VALUE = (0x0001);

        [DllImport(@"setupapi.dll", EntryPoint = "SetupDiDestroyDeviceInfoList")]
        static extern int SetupDiDestroyDeviceInfoList(IntPtr deviceInfoSet);


        [DllImport(@"setupapi.dll", EntryPoint = "SetupDiEnumDeviceInfo")]
        static extern bool SetupDiEnumDeviceInfo(
            IntPtr deviceInfoSet,
            int memberIndex,
            ref SP_DEVINFO_DATA deviceInterfaceData);

        [DllImport(@"setupapi.dll", EntryPoint = "SetupDiGetDeviceRegistryProperty", SetLastError = true, CharSet = CharSet.Auto)]
        static extern bool SetupDiGetDeviceRegistryProperty(
            IntPtr deviceInfoSet,
            ref SP_DEVINFO_DATA deviceInfoData,
            uint property,
            out UInt32 propertyRegDataType,
            StringBuilder propertyBuffer,
            uint propertyBufferSize,
            out UInt32 requiredSize);

        [DllImport(@"setupapi.dll", EntryPoint = "SetupDiGetClassDevs", SetLastError = true)]
        static extern IntPtr SetupDiGetClassDevs(
           ref Guid gClass,
           uint iEnumerator,
           IntPtr hParent,
           uint nFlags);

        [DllImport("Setupapi", EntryPoint = "SetupDiOpenDevRegKey", CharSet = CharSet.Auto, SetLastError = true)]
        static extern IntPtr SetupDiOpenDevRegKey(
            IntPtr hDeviceInfoSet,
            ref SP_DEVINFO_DATA deviceInfoData,
            uint scope,
            uint hwProfile,
            uint parameterRegistryValueKind,
            uint samDesired);

        /// <summary>
        /// Wide-character import, so PortName is read as UTF-16 into the StringBuilder, and
        /// lpcbData counts bytes, not characters.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "RegQueryValueExW", CharSet = CharSet.Unicode, SetLastError = true)]
        static extern int RegQueryValueEx(
            IntPtr hKey,
            string lpValueName,
            int lpReserved,
            out uint lpType,
            StringBuilder lpData,
            ref uint lpcbData);

        [DllImport("advapi32.dll", EntryPoint = "RegCloseKey", CharSet = CharSet.Ansi, SetLastError = true, ExactSpelling = true)]
        static extern int RegCloseKey(IntPtr hKey);

        [DllImport("kernel32.dll", EntryPoint = "GetLastError")]
        static extern int GetLastError();

        /// <summary>
        /// Throws if the set cannot be created, and also when any device's description cannot be
        /// read, because GetDeviceDescription throws; the other readers return whatever their
        /// buffer holds.
        /// </summary>
        public static List<DeviceInfo> GetAllComPorts()
        {
            var result = new List<DeviceInfo>();

            Guid guid = GUID_DEVINTERFACE_COMPORT;
            var deviceInfoSet = SetupDiGetClassDevs(ref guid, 0, IntPtr.Zero, DIGCF_PRESENT | DIGCF_DEVICEINTERFACE);
            if (deviceInfoSet == IntPtr.Zero || deviceInfoSet == new IntPtr(-1))
            {
                throw new Exception("Failed to get device information set for the COM ports");
            }

            try
            {
                SP_DEVINFO_DATA deviceInfoData;

                // Index passed to SetupDiEnumDeviceInfo; it goes up by one per device, and the
                // loop ends at the first index that has no device.
                uint i = 0;
                while (true)
                {
                    // A fresh struct on each pass, with cbSize set, as SetupDiEnumDeviceInfo
                    // requires.
                    deviceInfoData = new SP_DEVINFO_DATA();
                    deviceInfoData.cbSize = Marshal.SizeOf(typeof(SP_DEVINFO_DATA));

                    if (!SetupDiEnumDeviceInfo(deviceInfoSet, (int)i, ref deviceInfoData))
                    {
                        // No more devices in the device information set
                        break;
                    }

                    // Name takes the device description and Description takes the friendly name.
                    var comPort = new DeviceInfo
                    {
                        Name = GetDeviceDescription(deviceInfoSet, deviceInfoData),
                        Port = GetDeviceName(deviceInfoSet, deviceInfoData),
                        Description = GetDeviceFriendlyName(deviceInfoSet, deviceInfoData),
                        HardwareId = GetDeviceHardwareId(deviceInfoSet, deviceInfoData),
                    };

                    // HardwareId cannot be null here because the readers return StringBuilder
                    // text, so Length is safe to read; devices with no port name or no friendly
                    // name are skipped.
                    if (comPort.HardwareId.Length > 0 && !string.IsNullOrEmpty(comPort.Port) && !string.IsNullOrEmpty(comPort.Description))
                    {
                        result.Add(comPort);
                    }

                    i++;
                }
            }
            finally
            {
                // Runs on every exit, including when a property read throws.
                SetupDiDestroyDeviceInfoList(deviceInfoSet);
            }

            return result;
        }

        /// <summary>
        /// Opens the device's hardware registry key and reads its PortName value. It returns an
        /// empty string when the key cannot be opened; the read's return code is not used, so the
        /// text is whatever the call left in the buffer.
        /// </summary>
        private static string GetDeviceName(IntPtr pDevInfoSet, SP_DEVINFO_DATA deviceInfoData)
        {
            var hDeviceRegistryKey = SetupDiOpenDevRegKey(pDevInfoSet, ref deviceInfoData, DICS_FLAG_GLOBAL, 0, DIREG_DEV, KEY_QUERY_VALUE);
            if (hDeviceRegistryKey == IntPtr.Zero || hDeviceRegistryKey == new IntPtr(-1))
            {
                return string.Empty;
            }

            var strBuff = new StringBuilder(256);
            try
            {
                uint dwRegType;
                // In bytes for RegQueryValueExW, so a capacity of 256 characters offers 256 bytes,
                // room for 128 UTF-16 characters.
                var dwLength = (uint)strBuff.Capacity;

                RegQueryValueEx(hDeviceRegistryKey, "PortName", 0, out dwRegType, strBuff, ref dwLength);
            }
            finally
            {
                RegCloseKey(hDeviceRegistryKey);
            }

            return strBuff.ToString();
        }

        /// <summary>
        /// Unlike the other readers, a failed description read throws, carrying the device's class
        /// GUID and the Win32 error code; that aborts the whole GetAllComPorts call.
        /// </summary>
        private static string GetDeviceDescription(IntPtr hDeviceInfoSet, SP_DEVINFO_DATA deviceInfoData)
        {
            
            var propertyBuffer = new StringBuilder(256);
            uint propRegDataType;
            var reqBuffSize = (uint)propertyBuffer.Capacity;

            if (!SetupDiGetDeviceRegistryProperty(hDeviceInfoSet, ref deviceInfoData, SPDRP_DEVICEDESC,
                out propRegDataType, propertyBuffer, reqBuffSize, out reqBuffSize))
            {
                throw new Exception("Cannot read registry value Description for device " + deviceInfoData.ClassGuid.ToString() + ", error: " + Marshal.GetLastWin32Error());
            }

            return propertyBuffer.ToString();
        }

        /// <summary>
        /// The call's result is ignored; if the device has no friendly name, the returned text
        /// comes from a buffer the call may not have filled, and GetAllComPorts skips the device
        /// when it is empty.
        /// </summary>
        private static string GetDeviceFriendlyName(IntPtr hDeviceInfoSet, SP_DEVINFO_DATA deviceInfoData)
        {
            var propertyBuffer = new StringBuilder(256);
            uint propRegDataType;
            var reqBuffSize = (uint)propertyBuffer.Capacity;

            SetupDiGetDeviceRegistryProperty(hDeviceInfoSet, ref deviceInfoData, SPDRP_FRIENDLYNAME,
                out propRegDataType, propertyBuffer, reqBuffSize, out reqBuffSize);

            return propertyBuffer.ToString();
        }

        /// <summary>
        /// The hardware ID property is a list of null-separated strings, but the StringBuilder
        /// marshalling keeps text only up to the first null character, so only the first ID comes
        /// back.
        /// </summary>
        private static string GetDeviceHardwareId(global::System.IntPtr hDeviceInfoSet, SP_DEVINFO_DATA deviceInfoData)
        {
            var propertyBuffer = new StringBuilder(512);
            UInt32 propRegDataType;
            var reqBuffSize = (uint)propertyBuffer.Capacity;

            SetupDiGetDeviceRegistryProperty(
                hDeviceInfoSet,
                ref deviceInfoData,
                SPDRP_HARDWAREID,
                out propRegDataType,
                propertyBuffer,
                reqBuffSize,
                out reqBuffSize);

            return propertyBuffer.ToString();
        }
    }
}
