/*
 * Leg choice for the weight stack, with Any as 0 so an unset value reads as Any.
 */
namespace Privivia.ObdeRex.Domain.Entities.Enums
{
    /// <summary>
    /// DynaTest: Chooose the leg that manipulates the weight stack
    /// </summary>
    public enum TurnLeg
    {
        Any,
        Left,
        Right
    }
}
