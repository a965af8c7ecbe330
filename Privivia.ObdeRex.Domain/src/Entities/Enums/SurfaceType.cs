/*
 * Two surface kinds, Turf as 0 and Grass as 1, so a default-initialised value reads as Turf.
 */
namespace Privivia.ObdeRex.Domain.Entities.Enums
{
    /// <summary>
    /// LapsSprintTest: Surface of the running track
    /// JumpTest: Surface of the landing area / box
    /// </summary>
    public enum SurfaceType
    {
        Turf,
        Grass
    }
}
