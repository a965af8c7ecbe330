namespace Privivia.ObdeRex.Controls.Charts
{
  /// <summary>
  /// The numbers are explicit; changing them changes any stored or cast axis id.
  /// </summary>
  public enum AxisIds
  {
    RightAxisId = 0,
    LeftAxisId = 1
  }
}
