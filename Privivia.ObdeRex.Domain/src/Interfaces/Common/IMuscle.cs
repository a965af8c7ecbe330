/*
 * Contract for one muscle on a given body side, placed by X and Y coordinates and linked back to
 * its muscle group.
 */
namespace Privivia.ObdeRex.Domain.Interfaces.Common
{
    using Privivia.ObdeRex.Domain.Entities.Enums;

    public interface IMuscle
    {
        int MuscleId { get; set; }
        string Name { get; set; }
        BodySide Side { get; set; }
        double XCoordinate { get; set; }
        double YCoordinate { get; set; }
        IMuscleGroup MuscleGroup { get; set; }
    }
}
