using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Services.Tools;

namespace Privivia.ObdeRex.Controls.Filters
{
  /// <summary>
  /// Like GenderFilter, it updates the summary text before raising the Side change.
  /// </summary>
  public class SideFilter : FilterBase
  {
    private TestSide _side;

    #region Public Properties

    public TestSide Side
    {
      get { return _side; }
      set
      {
        _side = value;
        AppliedFilterString = GenerateSideString();
        OnPropertyChanged(nameof(Side));
      }
    }

    #endregion

    #region Constructors

    /// <summary>
    /// Defaults to Both through the setter, so the summary text exists at once.
    /// </summary>
    public SideFilter()
    {
      FilterType = FilterTypes.Side;
      Side = TestSide.Both;
    }

    #endregion

    #region Private methods

    private string GenerateSideString()
    {
      return Translation.TranslateString("Side") + ": " + Translation.TranslateString(_side.ToString());
    }

    #endregion
  }
}
