/*
 * Names the operations that can be requested on a chart, from adding series to clearing values.
 */
namespace Privivia.ObdeRex.Domain.Entities.Enums;

public enum SciChartCommands
{
    AddSeries,
    RemoveSeries,
    DeleteAllSeries,
    Clear,
    ChangeYAxisAlignment,
    UpdatePointMaker,
    AddValue,
    RemoveValue,
    UpdateValue,
    ClearAll,
    ClearSeries,
}
