/*
 * Activity at the time of injury: exercise, leisure, work or other, numbered 0 to 3.
 */
namespace Privivia.ObdeRex.Domain.Entities.Enums
{
    public enum InjuredDoing
    {
        Exercise,
        Leisure,
        Work,
        Other
    }
}
