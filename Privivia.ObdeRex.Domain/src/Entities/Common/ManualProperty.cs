/*
 * Kinds of manually entered value: None, Distance, Duration or NumberOfTimes.
 */
namespace Privivia.ObdeRex.Domain.Entities.Common
{
    public enum ManualProperty
    {
        None,
        Distance,
        Duration,
        NumberOfTimes
    }
}
