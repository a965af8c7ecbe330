namespace Privivia.ObdeRex.Controls.Charts
{
  /// <summary>
  /// None is first, so default(GraphModifiers) is None; inserting a member shifts later values.
  /// </summary>
  public enum GraphModifiers
  {
    None,
    All,
    RubberBandXyZoom,
    XAxisDrag,
    YAxisDrag,
    ZoomExtents,
    MouseWheelZoom,
    VerticalSlice,
    Legend,
    Rollover,
    ZoomPan
  }
}
