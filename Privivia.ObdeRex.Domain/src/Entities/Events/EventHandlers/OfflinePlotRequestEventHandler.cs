/*
 * Callback asking for an offline plot of one sensor, with rows as a list of object arrays plus the
 * test, a concrete TemplateUnit and a combined template unit.
 */
using System.Collections.Generic;
using Privivia.ObdeRex.Domain.Entities.Template;
using Privivia.ObdeRex.Domain.Interfaces.Sensors;
using Privivia.ObdeRex.Domain.Interfaces.Tests;

namespace Privivia.ObdeRex.Domain.Entities.Events.EventHandlers
{
    public delegate void OfflinePlotRequestEventHandler(ISensor sensor, List<object[]> data, ITestBase test, TemplateUnit templateUnit, CombinedTemplateUnit combinedTemplateUnit);
}
