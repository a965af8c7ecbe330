/*
 * Sensor variants with explicit values 0 to 3, so reordering the members keeps their numbers.
 */
namespace Privivia.ObdeRex.Domain.Entities.Enums;

public enum SensorVariant
{
    Undefined=0,
    Single=1,
    SingleExtended=2,
    Combined=3,
    Loadcell,
    ForceTimeCurve,
    RealTimeReport,
    SensorL,
    SensorsLR,
    SensorA
}
