namespace Privivia.ObdeRex.Controls.Charts
{
  /// <summary>
  /// TimeLine is 0 and therefore the default.
  /// </summary>
  public enum GraphType
  {
    TimeLine,
    XyCoordination
  }
}
