/*
 * The six quantities a conversion can target, from Weight to Distance.
 */
namespace Privivia.ObdeRex.Domain.Entities.Common
{
    public enum ConvertTo
    {
        Weight,
        Power,
        Time,
        Force,
        Velocity,
        Distance
    }
}
