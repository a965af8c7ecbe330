using System.Threading.Tasks;
using Caliburn.Micro;
using Castle.Core.Logging;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Interception;
using Privivia.ObdeRex.Domain.Entities.LicenseManager;
using Privivia.ObdeRex.Domain.Entities.System;
using Privivia.ObdeRex.Domain.Interfaces.LicenseManager;
using Privivia.ObdeRex.Domain.Interfaces.Repository;
using Privivia.ObdeRex.Domain.Interfaces.Shared;
using Privivia.ObdeRex.Infrastructure.DataRepository;
using Privivia.ObdeRex.Infrastructure.MlNetwork;
using Privivia.ObdeRex.Domain.Services.Tools;
using Xunit;

namespace Privivia.ObdeRex.Tests.Start
{
    public class AppBootstrapperTest
    {
        [Fact]
        public async Task StartRegistersTheRealServices()
        {
            var bootstrapper = new AppBootstrapper();
            await bootstrapper.Start();

            Assert.IsType<EventAggregator>(IoC.Get<IEventAggregator>());
            Assert.IsType<TraceLogger>(IoC.Get<ILogger>());
            Assert.Same(IoC.Get<ILogger>(), IoC.Get<LoggingInterceptor>().Logger);
            Assert.IsType<NetProxy>(IoC.Get<INetProxy>());
            var dataManager = Assert.IsType<AppDataManager>(IoC.Get<IAppDataManager>());
            Assert.IsAssignableFrom<MlSettings>(IoC.Get<ISystemSettings>());
            Assert.Same(IoC.Get<ISystemSettings>(), IoC.Get<ICommunicationSettings>());
            Assert.Equal("My activities", Translation.TranslateString("My_activities"));

            // The licence library's stand-in refuses: the program runs as the Demo edition.
            var licenseChecker = Assert.IsType<LicenseChecker>(IoC.Get<ILicenseChecker>());
            Assert.False(licenseChecker.HaveRights());
            Assert.Equal(SoftwareEditions.Demo, licenseChecker.Edition);
            Assert.True(licenseChecker.Features.HasFlag(AppFeatures.Demo));
            Assert.False(licenseChecker.Features.HasFlag(AppFeatures.RawData));
            Assert.NotEqual(0, licenseChecker.Validate("any code"));

            bootstrapper.Stop();
            Assert.False(dataManager.DefaultSessionActive);
        }
    }
}
