/*
 * Value kinds a service datum can hold: boolean, integer, float or double, numbered 0 to 3.
 */
namespace Privivia.ObdeRex.Domain.Entities.Enums
{
    /// <summary>
    /// Describes Value type of service data
    /// </summary>
    public enum ValueTypesOfService
    {
        Boolean,
        Integer,
        Float,
        Double
    }
}
