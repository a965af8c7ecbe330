/*
 * Callback delivering the test data once wireless data is ready.
 */
using Privivia.ObdeRex.Domain.Interfaces.Tests;

namespace Privivia.ObdeRex.Domain.Entities.Events.EventHandlers
{
    public delegate void WirelessDataReadyEventHandler(ITestData testData);
}
