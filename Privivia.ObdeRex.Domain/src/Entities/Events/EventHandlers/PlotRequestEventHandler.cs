/*
 * Callback asking for a plot for one sensor, with data as a single object array and the template
 * unit passed as the ITemplateUnit interface.
 */
using Privivia.ObdeRex.Domain.Interfaces.Sensors;
using Privivia.ObdeRex.Domain.Interfaces.Template;
using Privivia.ObdeRex.Domain.Interfaces.Tests;

namespace Privivia.ObdeRex.Domain.Entities.Events.EventHandlers
{
    public delegate void PlotRequestEventHandler(ISensor sensor, object[] data, ITestBase test, ITemplateUnit templateUnit);
}
