/*
 * Five options, JustRemove through ApplyToAll, numbered 0 to 4.
 */
namespace Privivia.ObdeRex.Domain.Entities.Common
{
    /// <summary>
    /// Values run implicitly from 0 in declaration order, so inserting or reordering members
    /// renumbers every member after it.
    /// </summary>
    public enum FvGraphOptions
    {
        JustRemove,
        RemoveAndClose,
        ResultsAdded,
        ResultsRemoved,
        ApplyToAll,
        Both,
        AbsoluteForce,
        RelativeForce,
        DynaTestSelected,
        UpdateFvGraph,
        /// <summary>
        /// As the eleventh member, this one has the value 10.
        /// </summary>
        DeleteResultFromFvGraph
    }
}
