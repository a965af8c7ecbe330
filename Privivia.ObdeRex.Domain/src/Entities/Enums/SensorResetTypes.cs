/*
 * Kinds of sensor reset, with All = 0 ahead of the data and offset variants.
 */
namespace Privivia.ObdeRex.Domain.Entities.Enums;

public enum SensorResetTypes
{
    All,
    SensorData,
    SensorOffset,
    SoftSensorData,
    SoftSensorOffset,
    None
}
