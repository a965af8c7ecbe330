/*
 * Cell states Idle, Start and Stop, with Idle as the zero default.
 */
namespace Privivia.ObdeRex.Domain.Entities.Enums
{
    public enum CellStates
    {
        Idle,
        Start,
        Stop
    }
}
