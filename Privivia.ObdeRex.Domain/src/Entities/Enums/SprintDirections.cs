/*
 * Direction of a sprint: Forwards is 0, the default for unset fields, and Backwards is 1.
 */
namespace Privivia.ObdeRex.Domain.Entities.Enums;

public enum SprintDirections
{
    Forwards,
    Backwards,
}
