using System.Threading.Tasks;
using Caliburn.Micro;
using Castle.Core.Logging;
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

            bootstrapper.Stop();
        }
    }
}
