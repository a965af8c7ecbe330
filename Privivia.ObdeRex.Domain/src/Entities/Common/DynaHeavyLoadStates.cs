/*
 * Four states, numbered 0 to 3: None, WarningActivated, Accepted and Rejected.
 */
namespace Privivia.ObdeRex.Domain.Entities.Common
{
    public enum DynaHeavyLoadStates
    {
        None,
        WarningActivated,
        Accepted,
        Rejected,
        Exceeded,
        Ongoing
    }
}
