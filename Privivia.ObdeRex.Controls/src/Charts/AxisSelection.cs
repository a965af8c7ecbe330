namespace Privivia.ObdeRex.Controls.Charts
{
  /// <summary>
  /// XAxis is 0, so it is the default value.
  /// </summary>
  public enum AxisSelection
  {
    XAxis,
    YAxis
  }
}
