/*
 * Outcomes and progress steps reported when a test starts or stops; NoError is 0, followed in
 * declared order by the wireless start, weight, sensor, countdown and wireless stop states.
 */
namespace Privivia.ObdeRex.Domain.Entities.Enums
{
    public enum TestStartResult
    {
        NoError,
        WirelessStartRecordError,
        StartingWireless,
        WirelessStarted,
        WeightError,
        MissingSensors,
        CountingDown,
        NotAvailable,
        StoppingWireless,
        WirelessStopped,
        WirelessStopRecordError
    }
}
