/*
 * Filter kinds: none, or by date, side or gender, numbered 0 to 3.
 */
namespace Privivia.ObdeRex.Domain.Entities.Enums
{
    public enum FilterTypes
    {
        None,
        Date,
        Side,
        Gender
    }
}
