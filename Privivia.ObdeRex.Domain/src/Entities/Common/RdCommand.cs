/*
 * Lists commands for chart drawing, timing, results and communication, numbered from None at 0 to
 * StartWirelessTransfer at 14.
 */
namespace Privivia.ObdeRex.Domain.Entities.Common
{
    public enum RdCommand
    {
        None,
        CreateNewChartSeries,
        CanDraw,
        Terminate,
        DeleteLastCurve,
        CanDrawBulk,
        SkipDrawLeft,
        SkipDrawRight,
        Start,
        Stop,
        ResetTimer,
        NewResult,
        TerminateCommunication,
        UpdateKeyValues,
        StartWirelessTransfer
    }
}
