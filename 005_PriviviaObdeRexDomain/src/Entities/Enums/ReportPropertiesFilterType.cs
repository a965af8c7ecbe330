/*
 * Report table kinds used to filter properties, from BasicTable at 0 to A180 at 24. They cover
 * interval, analysis, jump, endurance, isometric, gait, joint, sway, FV, contact time and other
 * tables.
 */
namespace Privivia.ObdeRex.Domain.Entities.Enums
{
    public enum ReportPropertiesFilterType
    {
        BasicTable,
        IntervalsTable,
        AnalysisTable,
        AnalysisAvgTable,
        JumpFpTable,
        SeriesJumpsSummary,
        JumpCgTable,
        DstEnduranceSummary,
        DstEcc,
        IsometricTable,
        RunEcoTable,
        TemporalGaitTable,
        GaitSymmetryTable,
        GaitPhasesTable,
        JointMinMaxTable,
        Sway2D,
        Sway1D,
        SwayFrequency,
        FvSummary,
        FvResults,
        ContactTimeSummary,
        CodTable,
        AccDecTable,
        LapsTable,
        A180
    }
}
