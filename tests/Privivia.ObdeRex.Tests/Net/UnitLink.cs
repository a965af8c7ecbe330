using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using Castle.Core.Logging;
using Castle.DynamicProxy;
using Privivia.ObdeRex.Domain.Entities.Interception;
using Privivia.ObdeRex.Domain.Entities.LicenseManager;
using Privivia.ObdeRex.Domain.Entities.Net;
using Privivia.ObdeRex.Domain.Entities.Units;
using Privivia.ObdeRex.Domain.Interfaces.LicenseManager;
using Privivia.ObdeRex.Domain.Interfaces.Net.MlNet;
using Privivia.ObdeRex.Domain.Interfaces.Repository;
using Privivia.ObdeRex.Domain.Interfaces.Shared;
using Privivia.ObdeRex.Domain.Interfaces.Units;
using Privivia.ObdeRex.Infrastructure.MlNetwork;
using UnitSimulator;
using MlSettings = Privivia.ObdeRex.Domain.Entities.System.MlSettings;

namespace Privivia.ObdeRex.Tests.Net
{
    /// <summary>
    /// The program's link as its start wires it (IoC, NetProxy, MlTcpClient named "MlTcpClient",
    /// ConnectOnStartUp), over the WLAN stand-in to the simulated Dsu with a contact mat on port 1. The database is an
    /// in-memory IAppDataManager that knows the two unit types and keeps what is persisted.
    /// </summary>
    internal sealed class UnitLink : IDisposable
    {
        public const byte MatMseId = 7, MatMainboard = 21;

        private readonly SimpleContainer _container = new SimpleContainer();

        public UnitSimulatorHost Simulator { get; } = new UnitSimulatorHost();
        public SimulatedUnit SimDsu { get; }
        public SimulatedUnit SimMat { get; }
        public MlSettings Settings { get; } = new MlSettings();
        public ConcurrentBag<object> Persisted { get; } = new ConcurrentBag<object>();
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

            Settings.EnableTcp = true;
            Settings.TcpAddress = IPAddress.Loopback;
            Settings.TcpPort = Simulator.Port;
            Settings.ReadBufferSize = 4096;

            IoC.GetInstance = (service, key) => _container.GetInstance(service, key);
            IoC.GetAllInstances = service => _container.GetAllInstances(service);
            IoC.BuildUp = instance => _container.BuildUp(instance);

            _container.Instance(_container);
            _container.Singleton<IEventAggregator, EventAggregator>();
            _container.Instance<ILogger>(NullLogger.Instance);
            _container.Instance(new LoggingInterceptor());
            _container.Instance<ICommunicationSettings>(Settings);
            _container.Instance<ILicenseChecker>(new LicenseChecker());
            _container.Instance(new ProxyGenerator().CreateInterfaceProxyWithoutTarget<IAppDataManager>(new Database(this)));
            _container.PerRequest<ICommunicator, MlTcpClient>("MlTcpClient");
            _container.PerRequest<ICommunicator, ComClient>("ComClient");
            _container.PerRequest<ICommunicator, FileDataProvider>("FileDataProvider");
            _container.Singleton<INetProxy, NetProxy>();
        }

        public async Task<UnitLink> ConnectAsync()
        {
            NetProxy = (NetProxy)IoC.Get<INetProxy>();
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
            NetProxy?.Disconnect(false, null, true);
            Simulator.Dispose();
        }

        /// <summary>The unit types by (MseId, mainboard) and the units persisted so far.</summary>
        private sealed class Database : IInterceptor
        {
            private readonly UnitLink _link;
            private readonly List<IUnitType> _types;
            private int _lastUnitId;

            public Database(UnitLink link)
            {
                _link = link;
                _types = new List<IUnitType> { Type(253, 4, "Dsu"), Type(MatMseId, MatMainboard, "IrMatUnit") };
            }

            public void Intercept(IInvocation invocation)
            {
                switch (invocation.Method.Name)
                {
                    case "GetUnitType":
                        invocation.ReturnValue = _types.FirstOrDefault(t => t.MseId == (byte)invocation.Arguments[0] && t.MainboardId == (byte)invocation.Arguments[1]);
                        break;
                    case "GetUnits":
                        invocation.ReturnValue = new List<IUnit>();
                        break;
                    case "Persist":
                        // Stored units get their id, as the database gives it.
                        if (invocation.Arguments[0] is IUnit unit && unit.UnitId == 0)
                        {
                            unit.UnitId = Interlocked.Increment(ref _lastUnitId);
                        }

                        _link.Persisted.Add(invocation.Arguments[0]);
                        invocation.ReturnValue = true;
                        break;
                    default:
                        var type = invocation.Method.ReturnType;
                        invocation.ReturnValue = type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
                        break;
                }
            }

            private static IUnitType Type(byte mseId, byte mainboardId, string typeName)
            {
                var unitType = new UnitType { TypeName = typeName, Name = typeName };
                foreach (var (name, value) in new (string, object)[] { ("MseId", mseId), ("MainboardId", mainboardId) })
                {
                    typeof(UnitType).GetProperty(name).GetSetMethod(true).Invoke(unitType, new[] { value });
                }

                return unitType;
            }
        }
    }
}
