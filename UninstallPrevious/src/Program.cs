using Microsoft.Win32;
using MoreLinq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace UninstallPrevious {
    class Program {
        static void Main(string[] args) {
            // Returns (false, "") when no entry matches or the Uninstall key cannot be opened.
            var (found, uninstallCommand) = FindPreviousInstallation("ObdeRex Ver 10.19");
            if(found) {//if found, executes the command string to run the uninstaller
                //remove " characters
                var cmds = uninstallCommand.Replace("\"", "").Split('\\');

                string dir = string.Join("\\",cmds.SkipLast(1));
                string command = cmds.Last();

                string uninstallFile = Path.Combine(dir, command);

                if(File.Exists(uninstallFile)) {
                    ProcessStartInfo startInfo = new ProcessStartInfo(uninstallFile);
                    startInfo.Arguments = "/silent";
                    startInfo.UseShellExecute = true;
                    // The "runas" verb is only honoured with UseShellExecute true; it asks Windows
                    // to start the uninstaller elevated.
                    startInfo.Verb = "runas";

                    Process proc = new Process();
                    proc.StartInfo = startInfo;
                    proc.Start();
                    // Blocks until the uninstaller exits, so the newer release is installed only
                    // afterwards.
                    proc.WaitForExit();
                }
            }
        }

        private static (bool,string) FindPreviousInstallation(string name) {
            // The 64-bit view lets a 32-bit process read the native Uninstall key instead of being
            // redirected to Wow6432Node.
            RegistryKey localKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
            string[] regKeys = {
                @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall",
            };

            foreach(string key in regKeys) {
                using(RegistryKey rk = localKey.OpenSubKey(key)) {
                    if(rk == null) {
                        continue;
                    }
                    foreach(string subKey in rk.GetSubKeyNames()) {
                        using(RegistryKey sk = rk.OpenSubKey(subKey)) {
                            var displayName = sk.GetValue("DisplayName") as string;
                            // Contains is a case-sensitive substring match; the first matching
                            // entry that has an uninstall string wins.
                            if(displayName != null && displayName.Contains(name)) {
                                // Registry value names are case-insensitive, so this also reads
                                // "UninstallString".
                                string uninstallString = sk.GetValue("UnInstallString") as string;
                                if(uninstallString != null) {
                                    return (true, uninstallString);
                                }

                            }
                        }
                    }

                }
            }
            return (false, "");
            
        }

        public static bool checkInstalled(string c_name) {
            string displayName;
            
            string rootPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
            RegistryKey key = Registry.LocalMachine.OpenSubKey(rootPath);

            if (key != null)
            {
                foreach (RegistryKey kn in key.GetSubKeyNames().Select(keyName => key.OpenSubKey(keyName)))
                {
                    using (kn)
                    {
                        displayName = kn.GetValue("DisplayName") as string;
                        if (displayName != null && displayName.Contains(c_name))
                        {
                            key.Close();
                            return true;
                        }
                    }
                }
                key.Close();
            }

            // On 64-bit Windows, 32-bit programs register here instead.
            rootPath = @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall";
            key = Registry.LocalMachine.OpenSubKey(rootPath);

            if (key != null)
            {
                foreach (RegistryKey kn in key.GetSubKeyNames().Select(keyName => key.OpenSubKey(keyName)))
                {
                    using (kn)
                    {
                        displayName = kn.GetValue("DisplayName") as string;
                        if (displayName != null && displayName.Contains(c_name))
                        {
                            key.Close();
                            return true;
                        }
                    }
                }
                key.Close();
            }

            return false;
        }
        private static void FindInstalls(RegistryKey regKey,List<string> keys, List<string> installed)
        {
            foreach (string key in keys)
            {
                using (RegistryKey rk = regKey.OpenSubKey(key))
                {
                    if (rk == null)
                    {
                        continue;
                    }
                    foreach (string skName in rk.GetSubKeyNames())
                    {
                        using (RegistryKey sk = rk.OpenSubKey(skName))
                        {
                            try
                            {
                                // Convert.ToString turns a missing DisplayName into an empty
                                // string, so such entries are still added.
                                installed.Add(Convert.ToString(sk.GetValue("DisplayName")));
                            }
                            catch (Exception)
                            {
                                continue;
                            }
                        }
                    }
                }
            }
        }
    }
}
