/*
 * Starts the program without any WPF type: wires Caliburn.Micro's IoC to a SimpleContainer,
 * registers the real class of each part in Configure, then sets the parts going in the order the
 * code implies; Stop shuts them down again.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Caliburn.Micro;
using Castle.Core.Logging;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Interception;
using Privivia.ObdeRex.Domain.Entities.LicenseManager;
using Privivia.ObdeRex.Domain.Entities.Messages;
using Privivia.ObdeRex.Domain.Entities.System;
using Privivia.ObdeRex.Domain.Interfaces.Repository;
using Privivia.ObdeRex.Domain.Interfaces.Shared;
using Privivia.ObdeRex.Domain.Services.Tools;
using Privivia.ObdeRex.Infrastructure.DataRepository;
using Privivia.ObdeRex.Infrastructure.MlNetwork;
using Privivia.ObdeRex.Domain.Entities.Net;
using Privivia.ObdeRex.Domain.Interfaces.Net.MlNet;
using Privivia.ObdeRex.Domain.Interfaces.LicenseManager;
using WPFLocalizeExtension.Engine;

namespace Privivia.ObdeRex
{
	public class AppBootstrapper
	{
		private readonly SimpleContainer _container = new SimpleContainer();

		/// <summary>
		/// Registers the services, then starts them in order.
		/// </summary>
		public async Task Start()
		{
			// IoC answers from this container once it holds the services, as Caliburn's own start
			// does: threads of an earlier start keep asking it until then.
			Configure();
			IoC.GetInstance = GetInstance;
			IoC.GetAllInstances = GetAllInstances;
			IoC.BuildUp = BuildUp;

			// Texts looked up by key alone (Translation, the views) are Privivia.Resources': the
			// localisation's default assembly.
			LocalizeDictionary.Instance.DefaultAssembly = "Privivia.Resources";

			// The licence library first: the edition and features it gives are read from here on.
			_container.GetInstance<ILicenseChecker>().Initialize();

			// Then, in this order: open the database session and load the settings entity
			// (ISystemSettings, ICommunicationSettings); SystemGuidUpdater.StartUpdate and the
			// restart it asks for when the data is not yet on GUIDs, UniversalIdUpdate when the keys
			// are not yet the universal ones; the schema update (tables after the maps, seed rows on
			// an empty database); AppDataManager.Initialize, PersistAwaitingObjs, the WLAN's adapter
			// and network, NetProxy.ConnectOnStartUp.
			var dataManager = _container.GetInstance<IAppDataManager>();
			MlSettings settings = null;
			_container.Handler<ISystemSettings>(_ => settings);
			_container.Handler<ICommunicationSettings>(_ => settings);
			// The schema update runs on a database without the maps' tables, after the upgrade of
			// an older release's data (never before it: its foreign keys would refuse the upgrade's
			// key changes) and when the program's version has changed.
			await dataManager.OpenSession();
			var schemaNeedsUpdate = true;
			try
			{
				settings = dataManager.GetSettings();
				schemaNeedsUpdate = !settings.UpdatedToGuid || !settings.UpdatedUniversalId || settings.UpdateVersion();
			}
			catch (NHibernate.ADOException)
			{
				// An empty database has no tables yet, one made from the default schema not all.
				settings = null;
			}
			if (settings != null && !settings.UpdatedToGuid)
			{
				SystemGuidUpdater.StartUpdate();
				// StartUpdate asks for a restart (RestartApplication): the session is opened anew.
				dataManager.CloseSession();
				NHibernateHelper.CloseSessionFactory();
				await dataManager.OpenSession();
				settings = dataManager.GetSettings();
			}
			if (settings != null && !settings.UpdatedUniversalId)
			{
				SystemGuidUpdater.UniversalIdUpdate();
			}
			if (schemaNeedsUpdate)
			{
				dataManager.CloseSession();
				NHibernateHelper.CloseSessionFactory();
				NHibernateHelper.SchemaNeedsUpdate = true;
				await dataManager.OpenSession();
				settings = dataManager.GetSettings();
				settings.UpdateVersion();
				dataManager.SaveOrUpdate(settings);
				dataManager.FlushTheSession();
			}
			await dataManager.Initialize();

			// What the shell would do: let the data manager store the units that enrol, and hand
			// NetProxy the WLAN adapter and network connected now, before it connects.
			await _container.GetInstance<IEventAggregator>().PublishOnBackgroundThreadAsync(new MessageForDataRepository(MessageActions.PersistAwaitingObjs));
			var netProxy = _container.GetInstance<INetProxy>();
			netProxy.WifiInterfaceId = MlWifiManager.GetMlConnectedAdapterId();
			netProxy.LastUsedSsid = MlWifiManager.GetConnectedSsid();
			await netProxy.ConnectOnStartUp();
		}

		/// <summary>
		/// Shuts down what Start set going.
		/// </summary>
		public void Stop()
		{
			_container.GetInstance<INetProxy>().Disconnect();
			_container.GetInstance<IAppDataManager>().CloseSession();
			_container.GetInstance<ILicenseChecker>().CloseLibrary();
		}

		/// <summary>
		/// Every registration of the program, one block per part.
		/// </summary>
		protected virtual void Configure()
		{
			_container.Instance(_container);

			// Caliburn and Castle
			var logger = new TraceLogger("Privivia.ObdeRex", LoggerLevel.Info);
			_container.Singleton<IEventAggregator, EventAggregator>();
			_container.Instance<ILogger>(logger);

			// Privivia.ObdeRex.Domain
			_container.Singleton<ILicenseChecker, LicenseChecker>();
			_container.Instance(new LoggingInterceptor { Logger = logger });

			// Privivia.ObdeRex.Infrastructure persistence: IAppDataManager (the settings entity is registered in Start, once loaded)
			_container.Singleton<IAppDataManager, AppDataManager>();

			// Privivia.ObdeRex.Infrastructure net: INetProxy and the ICommunicators named "MlTcpClient", "ComClient", "FileDataProvider"
			_container.Singleton<INetProxy, NetProxy>();
			_container.PerRequest<ICommunicator, MlTcpClient>("MlTcpClient");
			_container.PerRequest<ICommunicator, ComClient>("ComClient");
			_container.PerRequest<ICommunicator, FileDataProvider>("FileDataProvider");
		}

		private object GetInstance(Type service, string key)
		{
			var instance = _container.GetInstance(service, key);
			if (instance != null)
			{
				return instance;
			}
			throw new InvalidOperationException(string.Format("No instance of {0} ({1}) is registered.", service, key));
		}

		private IEnumerable<object> GetAllInstances(Type service)
		{
			return _container.GetAllInstances(service);
		}

		private void BuildUp(object instance)
		{
			_container.BuildUp(instance);
		}
	}
}
