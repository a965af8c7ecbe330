/*
 * Lists the modes a test can start in; the first eight members take 0 to 7 in declared order, and
 * Undefined is pinned at 100.
 */
namespace Privivia.ObdeRex.Domain.Entities.Enums
{
    public enum StartModes
    {
        Auto,
        FirstCellHit,
        FirstCellRelease,
        ContactGridHit,
        ContactGridRelease,
        SprintStartBasic,
        SprintStartOsg,
        SprintStartOg,
        Undefined = 100,
        ContactGridMode,
        ContactGridVoiceMode,
        StartDetectionMode,
        StartDetectionVoiceMode,
        ExternalSwitchMode,
        ExternalSwitchVoiceMode,
        StartByLapMode,
        Signal_DC,
        Gate,
        TFaccel,
        TFaccelTurn,
        Standing,
        Accelerating,
        StandingStart30M,
        StandingStart60M,
        StandingStart100M,
        High100M,
        High200M,
        Flying6,
        Synchronized6,
        Flying5,
        Synchronized5,
        Manual,
        Semiauto,
        AutoLane,
        AutoPedal,
        Flying,
        Starting,
        PushStart,
        ChairStart,
        Running
    }
}
