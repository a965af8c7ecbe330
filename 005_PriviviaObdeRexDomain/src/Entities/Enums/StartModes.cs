/*
 * Lists the modes a test can start in; the first eight members take 0 to 7 in declared order, and
 * Undefined is pinned at 100.
 */
namespace Privivia.ObdeRex.Domain.Entities.Enums
{
    public enum StartModes
    {
        Auto,
        FirstCellHit,
        FirstCellRelease,
        ContactGridHit,
        ContactGridRelease,
        SprintStartBasic,
        SprintStartOsg,
        SprintStartOg,
        Undefined = 100
    }
}
