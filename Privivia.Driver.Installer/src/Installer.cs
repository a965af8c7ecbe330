/*
 * Installs or uninstalls a driver package from a fixed INF path under the all-users application
 * data folder, using the newdev.dll DiInstallDriver and DiUninstallDriver calls. RunInstall and
 * RunUninstall follow the same steps: get the current Windows identity, build the path, and stop
 * with an error box if the INF is absent. They then call the native function and, on failure, pass
 * the last Win32 error to ShowDriverError to pick a message. When the call reports that a reboot
 * is needed, they offer one, and Reboot asks WMI to run Win32Shutdown on every operating system
 * instance.
 */
using System;
using System.Management;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Windows.Forms;
using System.IO;

namespace Privivia.Driver.Installer
{
    internal class Installer
    {
        /// <summary>
        /// Only RunInstall passes this as the flags argument; RunUninstall passes 0.
        /// </summary>
        public static readonly uint DIIRFLAG_FORCE_INF = 0x00000002;

        /// <summary>
        /// SetLastError = true is what makes Marshal.GetLastWin32Error in the Run methods return
        /// this call's failure code.
        /// </summary>
        [DllImport(@"newdev.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool DiInstallDriver([In] IntPtr hwnd, [In, MarshalAs(UnmanagedType.LPWStr)] string fullInfPath, [In] uint flags, out bool needReboot);

        [DllImport(@"newdev.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool DiUninstallDriver([In] IntPtr hwnd, [In, MarshalAs(UnmanagedType.LPWStr)] string fullInfPath, [In] uint flags, out bool needReboot);

        public void RunInstall()
        {
            var identity = WindowsIdentity.GetCurrent();
            // Without an identity no principal can be built for the administrator check, so the
            // method returns without any message.
            if (identity == null)
            {
                return;
            }

            var principal = new WindowsPrincipal(identity);

            // CommonApplicationData is the shared data folder for all users.
            var commonAppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            // The path is fixed, and RunUninstall rebuilds the same string, so both must change
            // together.
            var fullInfPath = $"{commonAppDataPath}\\Privivia Innovation as\\ObdeRex(x64)\\Driver\\cdcacmpo.inf";

            if (!File.Exists(fullInfPath))
            {
                MessageBox.Show("Driver not found!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            var fOk = DiInstallDriver(IntPtr.Zero, fullInfPath, DIIRFLAG_FORCE_INF, out var rebootRequired);

            //If installation Failed
            if (!fOk)
            {
                // This is read straight after the call, so no later Win32 call can overwrite the
                // last error first.
                var error = Marshal.GetLastWin32Error();
                ShowDriverError(error, principal, "installing");
            }

            if (rebootRequired && MessageBox.Show("The machine must be rebooted; do you want to reboot now?",
                "Reboot required", MessageBoxButtons.YesNo,
                MessageBoxIcon.Question) == DialogResult.Yes)
            {
                Reboot();
            }
        }

        public void RunUninstall()
        {
            var identity = WindowsIdentity.GetCurrent();
            if (identity == null)
            {
                return;
            }
                
            var principal = new WindowsPrincipal(identity);

            var commonAppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            var fullInfPath = $"{commonAppDataPath}\\Privivia Innovation as\\ObdeRex(x64)\\Driver\\cdcacmpo.inf";

            if (!File.Exists(fullInfPath))
            {
                MessageBox.Show("Driver not found!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // Uninstall passes 0 as its flags rather than DIIRFLAG_FORCE_INF.
            var fOk = DiUninstallDriver(IntPtr.Zero, fullInfPath, 0, out var rebootRequired);

            //If uninstallation Failed
            if (!fOk)
            {
                // Same error mapping as install; any other code is shown with its number.
                var error = Marshal.GetLastWin32Error();
                ShowDriverError(error, principal, "uninstalling");
            }

            if (rebootRequired && MessageBox.Show("The machine must be rebooted; do you want to reboot now?", "Reboot required", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                Reboot();
            }
        }

        /// <summary>
        /// Shows the message for a failed driver call's Win32 error; verb ("installing" or
        /// "uninstalling") goes only into the message for an unknown code.
        /// </summary>
        private static void ShowDriverError(int error, WindowsPrincipal principal, string verb)
        {
            //If types does not match (32/64-bit)
            if (error == unchecked((int) 0xE0000235))
            {
                // Any call that fails with this code gets this fixed text, whether it was
                // installing or uninstalling.
                MessageBox.Show("This driver is only suitable for 32-bit machines", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            else if (error == 5 && !principal.IsInRole(WindowsBuiltInRole.Administrator))
            {
                // The message text says installing on the uninstall path too.
                MessageBox.Show("Installing the driver requires administrator privileges", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            else
            {
                // This is reached for every other code, and also for code 5 when the user is an
                // administrator; for example, code 5 as an administrator while installing shows
                // "Error 5 installing driver".
                MessageBox.Show($"Error {error} {verb} driver", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private static void Reboot()
        {
            var wmi = new ManagementClass("Win32_OperatingSystem");
            wmi.Get();
            // EnablePrivileges is set before any instance is fetched, so the connection
            // InvokeMethod uses carries the caller's privileges, which Win32Shutdown needs.
            wmi.Scope.Options.EnablePrivileges = true;
            var requiredParams = wmi.GetMethodParameters("Win32Shutdown");
            requiredParams["Flags"] = "2"; //"2"=reboot,"6"=forced reboot.
            requiredParams["Reserved"] = "0";
            // Every returned instance is sent the same Win32Shutdown request.
            foreach (ManagementBaseObject managedObject in wmi.GetInstances())
            {
                var managementObject = (ManagementObject) managedObject;
                ManagementBaseObject outParams =
                    managementObject.InvokeMethod("Win32Shutdown", requiredParams, null);
            }
        }
    }
}
