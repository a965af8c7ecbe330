/*
 * A shorter list of sensor kinds. None is 0, the value an unset field of this type holds.
 */
namespace Privivia.ObdeRex.Domain.Entities.Enums;

public enum SensorType
{
    None,
    Encoder,
    Trigger
}
