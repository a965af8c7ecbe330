/*
 * Contract for a named muscle group that holds its muscles as a list, the other end of
 * IMuscle.MuscleGroup.
 */
using System.Collections.Generic;

namespace Privivia.ObdeRex.Domain.Interfaces.Common
{
    public interface IMuscleGroup
    {
        int MuscleGroupId { get; set; }
        string Name { get; set; }
        IList<IMuscle> Muscles { get; set; }
    }
}
