/*
 * Lifecycle states of a test, from Idle (0, the default) through recording, calculation and saving
 * to termination and data transfer; NoChange is last at 19, and inserting a member shifts every
 * later value.
 */
namespace Privivia.ObdeRex.Domain.Entities.Enums
{
    public enum TestStatuses
    {
        Idle,
        Recording,
        Paused,
        Started,
        CalculatingResults,
        Finished,
        Saved,
        ForcedTermination,
        NotAvailable,
        Initializing,
        OnHold,
        Custom,
        PartiallyFinished,
        Recalculating,
        Ready,
        GettingReady,
        DataTransfer,
        ManualMode,
        InMotion,
        NoChange
    }
}
