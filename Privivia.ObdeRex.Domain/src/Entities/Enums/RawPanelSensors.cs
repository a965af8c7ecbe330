/*
 * Raw panel sensors: the left and right force sensors and force plates, numbered 0 to 3.
 */
namespace Privivia.ObdeRex.Domain.Entities.Enums
{
    public enum RawPanelSensors
    {
        LeftForceSensor,
        RightForceSensor,
        LeftForcePlate,
        RightForcePlate
    }
}
