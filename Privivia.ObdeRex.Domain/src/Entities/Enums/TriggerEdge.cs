/*
 * Chooses which signal transition fires a trigger; Rising is 0 and therefore the default when no
 * edge is set.
 */
namespace Privivia.ObdeRex.Domain.Entities.Enums
{
    public enum TriggerEdge
    {
        /// <summary>
        /// Rising edge (0 -> 1)
        /// </summary>
        Rising,
        /// <summary>
        /// Falling edge (1 -> 0)
        /// </summary>
        Falling
    }
}
