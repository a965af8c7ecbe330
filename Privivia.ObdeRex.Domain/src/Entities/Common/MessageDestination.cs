/*
 * Names where a message goes: None, All or Report, numbered 0 to 2.
 */
namespace Privivia.ObdeRex.Domain.Entities.Common
{
    public enum MessageDestination
    {
        None,
        All,
        Report
    }
}
