using System;
using Privivia.ObdeRex.Domain.Entities.Enums;
using SciChart.Core.Extensions;

namespace Privivia.ObdeRex.Controls.Filters
{
  public class DateFilter : FilterBase
  {
    private DateTime? _dateFrom;
    private DateTime? _dateTo;
    private string _dateString;

    #region Public Properties

    public DateTime? DateFrom
    {
      get { return _dateFrom; }
      set
      {
        // Either bound may be null, which leaves that end of the range open.
        _dateFrom = value;
        OnPropertyChanged(nameof(DateFrom));
        AppliedFilterString = GenerateDateString();
      }
    }

    public DateTime? DateTo
    {
      get { return _dateTo; }
      set
      {
        _dateTo = value;
        OnPropertyChanged(nameof(DateTo));
        AppliedFilterString = GenerateDateString();
      }
    }

    public string DateString
    {
      get { return _dateString; }
      set
      {
        _dateString = value;
        OnPropertyChanged(nameof(DateString));
      }
    }

    #endregion

    #region Constructors

    /// <summary>
    /// Both nulls go through the setters, so AppliedFilterString becomes an empty string rather
    /// than null.
    /// </summary>
    public DateFilter()
    {
      FilterType = FilterTypes.Date;
      DateFrom = null;
      DateTo = null;
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Gives "from - to", "from - ", " - to", or an empty string when neither is set, using the
    /// current culture's short date.
    /// </summary>
    private string GenerateDateString()
    {
      var result = string.Empty;

      if (_dateFrom.HasValue && _dateTo.HasValue)
      {
        result = string.Format("{0} - {1}", _dateFrom.ToDateTime().ToString("d"), _dateTo.ToDateTime().ToString("d"));
      }
      else if (_dateFrom.HasValue && !_dateTo.HasValue)
      {
        result = string.Format("{0} - ", _dateFrom.ToDateTime().ToString("d"));
      }
      else if (!_dateFrom.HasValue && _dateTo.HasValue)
      {
        result = string.Format(" - {0}", _dateTo.ToDateTime().ToString("d"));
      }
      return result;
    }

    #endregion
  }
}
