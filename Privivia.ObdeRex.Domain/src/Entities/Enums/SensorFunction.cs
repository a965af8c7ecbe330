/*
 * What a unit measures in a sprint test: distance or the moving force.
 */
namespace Privivia.ObdeRex.Domain.Entities.Enums
{
    public enum SensorFunction
    {
        None,
        Distance,
        MovingForce
    }
}
