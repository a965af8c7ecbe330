using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Caliburn.Micro;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Messages;
using Privivia.ObdeRex.Domain.Interfaces.Shared;
using Privivia.ObdeRex.Domain.Interfaces.Units;
using Privivia.ObdeRex.Infrastructure.MlNetwork;
using UnitSimulator;

namespace Privivia.ObdeRex.Tests.Net
{
    /// <summary>
    /// The program as AppBootstrapper starts it on this run's database, the settings entity it loaded
    /// pointed at the simulated Dsu with a contact mat on port 1. What the shell (not in the tree) would
    /// add is done here: the data manager may write the queued units (PersistAwaitingObjs), and, the
    /// WLAN stand-in's network named, ConnectOnStartUp runs again (the start's own run finds no Wi-Fi
    /// named, so it opens no link).
    /// </summary>
    internal sealed class UnitLink : IDisposable
    {
        public const byte MatMseId = 7, MatMainboard = 21;

        public UnitSimulatorHost Simulator { get; } = new UnitSimulatorHost();
        public SimulatedUnit SimDsu { get; }
        public SimulatedUnit SimMat { get; }
        public AppBootstrapper Bootstrapper { get; } = new AppBootstrapper();
        public ICommunicationSettings Settings { get; private set; }
        public ConcurrentBag<IUnit> Connected { get; } = new ConcurrentBag<IUnit>();
        public NetProxy NetProxy { get; private set; }

        public UnitLink(ushort matFirmware = 212)
        {
            SimDsu = Simulator.AddDsu();
            SimMat = Simulator.AddUnit("Contact mat", MatMseId, MatMainboard, 1, matFirmware);
            Simulator.DataRecord = (unit, sample) => new byte[] { 1, 0, 1, (byte)sample, (byte)(sample >> 8), 0, 0 };
            Simulator.Start();

            Environment.SetEnvironmentVariable("WLAN_INTERFACE_GUID", "6b29fc40-ca47-1067-b31d-00dd010662da");
            Environment.SetEnvironmentVariable("WLAN_SSID", "DSU_Sim");
        }

        public async Task<UnitLink> StartAsync()
        {
            await Bootstrapper.Start();
            Settings = IoC.Get<ICommunicationSettings>();
            Settings.TcpAddress = IPAddress.Loopback;
            Settings.TcpPort = Simulator.Port;
            NetProxy = (NetProxy)IoC.Get<INetProxy>();
            await IoC.Get<IEventAggregator>().PublishOnBackgroundThreadAsync(new MessageForDataRepository(MessageActions.PersistAwaitingObjs));
            return this;
        }

        public async Task<UnitLink> ConnectAsync()
        {
            if (NetProxy == null)
            {
                await StartAsync();
            }

            NetProxy.UnitConnected += unit => Connected.Add(unit);
            NetProxy.WifiInterfaceId = Environment.GetEnvironmentVariable("WLAN_INTERFACE_GUID");
            NetProxy.LastUsedSsid = Environment.GetEnvironmentVariable("WLAN_SSID");
            await NetProxy.ConnectOnStartUp();
            return this;
        }

        public T Unit<T>() where T : class, IUnit => Connected.OfType<T>().FirstOrDefault();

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
            Bootstrapper.Stop();
            Simulator.Dispose();
        }
    }
}
