/*
 * Marks the sensors that report trigger edges (trigger and sprint-start sensors), which tests
 * route apart from the sampled sensors.
 */
namespace Privivia.ObdeRex.Domain.Entities.Sensors
{
    public interface ITriggerSensor
    {
    }
}
