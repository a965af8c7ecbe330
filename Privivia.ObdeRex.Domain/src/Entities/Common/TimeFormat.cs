/*
 * Chooses 24-hour or AM/PM time format, with H24 as the zero default.
 */
namespace Privivia.ObdeRex.Domain.Entities.Common
{
    public enum TimeFormat
    {
        H24,
        AmPm,
    }
}
