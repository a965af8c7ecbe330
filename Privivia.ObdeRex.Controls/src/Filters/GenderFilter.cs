using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Services.Tools;

namespace Privivia.ObdeRex.Controls.Filters
{
  public class GenderFilter : FilterBase
  {
    /// <summary>
    /// The setter refreshes the summary text before raising the change, so listeners see both
    /// values agree.
    /// </summary>
    private Gender _gender;

    #region Public Properties

    public Gender Gender
    {
      get { return _gender; }
      set
      {
        _gender = value;
        AppliedFilterString = GenerateGenderString();
        OnPropertyChanged(nameof(Gender));
      }
    }

    #endregion

    #region Constructors

    /// <summary>
    /// Male is set through the setter so that AppliedFilterString is filled from the start.
    /// </summary>
    public GenderFilter()
    {
      FilterType = FilterTypes.Gender;
      Gender = Gender.Male;
    }

    #endregion

    #region Private methods

    private string GenerateGenderString()
    {
      return Translation.TranslateString("Gender") + ": " + Translation.TranslateString(_gender.ToString());
    }

    #endregion
  }
}
