using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Caliburn.Micro;
using Privivia.ObdeRex.Domain.Interfaces.Shared;
using Privivia.ObdeRex.Domain.Interfaces.Units;
using Privivia.ObdeRex.Infrastructure.MlNetwork;
using Privivia.ObdeRex.Tests.Data;
using UnitSimulator;

namespace Privivia.ObdeRex.Tests.Net
{
    /// <summary>
    /// The program as AppBootstrapper starts it on this run's database, with the host set up as a
    /// user has it: the settings row names the simulated Dsu (a contact mat on port 1, a laser on
    /// port 2), and the WLAN stand-in reports the Dsu's network connected.
    /// </summary>
    internal sealed class UnitLink : IDisposable
    {
        public const byte MatMseId = 7, MatMainboard = 21, LaserMseId = 12, LaserMainboard = 40;

        public UnitSimulatorHost Simulator { get; private set; } = new UnitSimulatorHost();
        public SimulatedUnit SimDsu { get; }
        public SimulatedUnit SimMat { get; }
        public AppBootstrapper Bootstrapper { get; private set; }
        public ICommunicationSettings Settings { get; private set; }
        public NetProxy NetProxy { get; private set; }

        public UnitLink(ushort matFirmware = 212)
        {
            SimDsu = Simulator.AddDsu();
            SimMat = Simulator.AddUnit("Contact mat", MatMseId, MatMainboard, 1, matFirmware);
            Simulator.AddUnit("Laser", LaserMseId, LaserMainboard, 2);
            Simulator.DataRecord = (unit, sample) => new byte[] { 1, 0, 1, (byte)sample, (byte)(sample >> 8), 0, 0 };
            Simulator.Start();
        }

        public async Task<UnitLink> StartAsync()
        {
            await TestDatabase.PointSettingsAt(IPAddress.Loopback, Simulator.Port);
            Environment.SetEnvironmentVariable("WLAN_INTERFACE_GUID", "6b29fc40-ca47-1067-b31d-00dd010662da");
            Environment.SetEnvironmentVariable("WLAN_SSID", "DSU_Sim");

            Bootstrapper = new AppBootstrapper();
            await Bootstrapper.Start();
            Settings = IoC.Get<ICommunicationSettings>();
            NetProxy = (NetProxy)IoC.Get<INetProxy>();
            await AllStored();
            return this;
        }

        /// <summary>
        /// A new start of the program; with switchedOff, the Dsu was switched off and on before it
        /// (a new simulator, on a new port, with the same units).
        /// </summary>
        public Task<UnitLink> Restart(bool switchedOff)
        {
            Bootstrapper.Stop();
            if (switchedOff)
            {
                Simulator.Dispose();
                var units = Simulator.Units;
                Simulator = new UnitSimulatorHost { DataRecord = Simulator.DataRecord };
                Simulator.Units.AddRange(units);
                Simulator.Start();
            }

            return StartAsync();
        }

        public T Unit<T>() where T : class, IUnit => NetProxy.Units.OfType<T>().FirstOrDefault();

        /// <summary>
        /// True once every simulated unit is connected and stored: units are written on the data
        /// manager's session, which a test's own queries and saves must not share with them.
        /// </summary>
        public Task<bool> AllStored() =>
            Until(() => NetProxy.Units.Count == Simulator.Units.Count && NetProxy.Units.All(u => u.UnitId != 0));

        public static async Task<bool> Until(Func<bool> condition, int milliseconds = 8000)
        {
            var end = DateTime.Now.AddMilliseconds(milliseconds);
            while (!condition() && DateTime.Now < end)
            {
                await Task.Delay(20);
            }

            return condition();
        }

        public void Dispose()
        {
            Bootstrapper?.Stop();
            Simulator.Dispose();
        }
    }
}
