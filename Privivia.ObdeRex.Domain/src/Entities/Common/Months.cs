/*
 * Names the months starting at January = 1, so each value equals its calendar month number and
 * December is 12.
 */
namespace Privivia.ObdeRex.Domain.Entities.Common
{
    public enum Months
    {
        January = 1,
        February,
        March,
        April,
        May,
        June,
        July,
        August,
        September,
        October,
        November,
        December,
    }
}
