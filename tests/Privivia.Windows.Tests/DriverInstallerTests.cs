using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace Privivia.Windows.Tests
{
    /// <summary>An Xvfb display of its own for the installer's message boxes.</summary>
    public sealed class Xvfb : IDisposable
    {
        private readonly Process _server = Mono.Start("Xvfb", "-displayfd 1 -nolisten tcp");

        public string Display { get; }

        public Xvfb()
        {
            Display = ":" + _server.StandardOutput.ReadLine();
        }

        public void Dispose()
        {
            _server.Kill();
            _server.Dispose();
        }
    }

    /// <summary>Privivia.Driver.Installer under Mono and Xvfb, with newdev.dll stood in for by stubs/newdev.</summary>
    public class DriverInstallerTests : IClassFixture<Xvfb>
    {
        private static readonly string Inf = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)
            + @"\Privivia Innovation as\ObdeRex(x64)\Driver\cdcacmpo.inf";
        // The program names the file with backslashes, which MONO_IOMAP=all resolves.
        private static readonly string InfFile = Inf.Replace('\\', '/');
        private readonly string _log = Path.GetTempFileName();
        private readonly Dictionary<string, string> _environment;

        public DriverInstallerTests(Xvfb xvfb)
        {
            File.Delete(_log);
            _environment = new Dictionary<string, string> { ["DISPLAY"] = xvfb.Display, ["MONO_IOMAP"] = "all", ["NEWDEV_LOG"] = _log };
        }

        private Process Start(string arguments) => Mono.StartProgram("Privivia.Driver.Installer.exe", arguments, _environment);

        [Theory]
        [InlineData("", "DiInstallDriver", 2)]
        [InlineData("uninstall", "DiUninstallDriver", 0)]
        public void CallsNewdevWithTheDriverFile(string argument, string call, int flags)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(InfFile));
            File.WriteAllText(InfFile, "[Version]\n");
            try
            {
                using (var program = Start(argument))
                {
                    Mono.Exits(program);
                }
                Assert.Equal($"{call} {Inf} {flags}", File.ReadAllText(_log).Trim());
            }
            finally
            {
                File.Delete(InfFile);
            }
        }

        [Fact]
        public void ShowsDriverNotFoundWithoutTheFile()
        {
            File.Delete(InfFile);
            using (var program = Start(""))
            {
                // The box is copied with Ctrl+C as on Windows, read from the clipboard and closed with Enter.
                var window = Poll(() => Mono.Run("xdotool", "search --name ^Error$", _environment));
                var text = Poll(() =>
                {
                    Mono.Run("xdotool", $"key --window {window} ctrl+c", _environment);
                    return Mono.Run("xclip", "-o -selection clipboard", _environment);
                });
                Mono.Run("xdotool", $"key --window {window} Return", _environment);
                Mono.Exits(program);

                Assert.Contains("Driver not found!", text);
                Assert.False(File.Exists(_log));
            }
        }

        private static string Poll(Func<string> read)
        {
            for (var i = 0; i < 300; i++)
            {
                var value = read();
                if (value != "")
                {
                    return value;
                }
                Thread.Sleep(100);
            }
            throw new TimeoutException("nothing came");
        }
    }
}
