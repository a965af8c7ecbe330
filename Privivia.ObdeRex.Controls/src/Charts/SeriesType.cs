namespace Privivia.ObdeRex.Controls.Charts
{
  /// <summary>
  /// Line is 0 and therefore the default.
  /// </summary>
  public enum SeriesType
  {
    Line,
    Column,
    Scatter,
    StackedColumn,
    ScatterSeries,
    FastLineSeries
  }
}
