/*
 * Chooses between running with multiple sensors (0) or a single sensor (1).
 */
namespace Privivia.ObdeRex.Domain.Entities.Enums;

public enum ApplicationRunningMode
{
    MultiSensorMode,
    SingleSensorMode,
    Shuttle,
    Dsu,
    Evaluation
}
