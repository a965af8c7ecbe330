using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace Privivia.Windows.Tests
{
    /// <summary>UninstallPrevious against Mono's registry, kept in a folder of its own.</summary>
    public class UninstallPreviousTests
    {
        private static readonly string Folder = Path.Combine(Path.GetTempPath(), "uninstall-previous-" + Guid.NewGuid().ToString("N"));

        static UninstallPreviousTests()
        {
            Directory.CreateDirectory(Folder);
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Folder, "registry"));
        }

        [Theory]
        [InlineData("ObdeRex Ver 10.19.4", "/silent")]
        [InlineData("ObdeRex Ver 10.20.0", null)]
        public void RunsTheUninstallerOfVersion1019AndWaitsForIt(string displayName, string expected)
        {
            var uninstaller = Path.Combine(Folder, "unins000");
            var ran = uninstaller + ".ran";
            File.Delete(ran);
            // The uninstaller writes its arguments only after a second, so they are there only if
            // UninstallPrevious waited for it.
            File.WriteAllText(uninstaller, $"#!/bin/sh\nsleep 1\necho \"$@\" > '{ran}'\n");
            Mono.Run("chmod", $"+x \"{uninstaller}\"");

            const string uninstall = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
            using (var key = Registry.LocalMachine.CreateSubKey(uninstall + @"\{4C1B2F0E}_is1"))
            {
                key.SetValue("DisplayName", displayName);
                key.SetValue("UnInstallString", $"\"{uninstaller}\"");
                key.Flush();
            }
            try
            {
                using (var program = Mono.StartProgram("UninstallPrevious.exe", "",
                    new Dictionary<string, string> { ["MONO_REGISTRY_PATH"] = Path.Combine(Folder, "registry") }))
                {
                    Mono.Exits(program);
                    Assert.Equal(0, program.ExitCode);
                }
                Assert.Equal(expected, File.Exists(ran) ? File.ReadAllText(ran).Trim() : null);
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(uninstall + @"\{4C1B2F0E}_is1");
            }
        }
    }
}
