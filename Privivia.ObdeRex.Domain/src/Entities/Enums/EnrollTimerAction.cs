/*
 * Enroll timer actions: None, Start, Stop or Reset, with None at 0.
 */
namespace Privivia.ObdeRex.Domain.Entities.Enums
{
    public enum EnrollTimerAction
    {
        None,
        Start,
        Stop,
        Reset
    }
}
