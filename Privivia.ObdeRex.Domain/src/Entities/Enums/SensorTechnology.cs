/*
 * Lists sensor kinds. None = 0 is the value an unset field of this type holds, and the rest number
 * upward in declared order.
 */
namespace Privivia.ObdeRex.Domain.Entities.Enums;

public enum SensorTechnology
{
    None,
    Encoder,
    ForceSensor,
    SingleForcePlate,
    Imu,
    Electromyography,
    Goniometer,
    ContactGrid,
    Photocell,
    Trigger,
    TappingPad,
    dynaSpeed,
    Laser,
    DualForcePlate,
    DualForceSensor,
    Camera,
    DistanceSensorRadar
}
