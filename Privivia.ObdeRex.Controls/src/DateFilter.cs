using System;
using Privivia.ObdeRex.Domain.Entities.Enums;
using SciChart.Core.Extensions;

namespace Privivia.ObdeRex.Controls
{
    /// <summary>
    /// Holds an optional start and end date. Either may be null, giving an open-ended range.
    /// </summary>
    public class DateFilter : FilterBase
    {
        private DateTime? _dateFrom;
        private DateTime? _dateTo;
        private string _dateString;
        public DateTime? DateFrom
        {
            get { return _dateFrom; }
            set
            {
                _dateFrom = value;
                OnPropertyChanged("DateFrom");
                // Recomputed on every change so the range text always matches both dates.
                AppliedFilterString = GenerateDateString();
            }
        }

        public DateTime? DateTo
        {
            get { return _dateTo; }
            set
            {
                _dateTo = value;
                OnPropertyChanged("DateTo");
                AppliedFilterString = GenerateDateString();
            }

        }
        /// <summary>
        /// Neither DateFrom nor DateTo updates this; it is set separately.
        /// </summary>
        public string DateString
        {
            get { return _dateString; }
            set
            {
                _dateString = value;
                OnPropertyChanged("DateString");
            }
        }

        public DateFilter()
        {
            FilterType = FilterTypes.Date;
        }

        /// <summary>
        /// Uses the current culture's "d" short-date pattern. Both dates null gives "". With one
        /// date null the dash stays, e.g. "1/5/2020 - " or " - 1/5/2020".
        /// </summary>
        private string GenerateDateString()
        {
            var result = string.Empty;

            if (_dateFrom != null && _dateTo != null)
            {
                result = string.Format("{0} - {1}", _dateFrom.ToDateTime().ToString("d"), _dateTo.ToDateTime().ToString("d"));
            }
            else if (_dateFrom != null && _dateTo == null)
            {
                result = string.Format("{0} - ", _dateFrom.ToDateTime().ToString("d"));
            }
            else if (_dateFrom == null && _dateTo != null)
            {
                result = string.Format(" - {0}", _dateTo.ToDateTime().ToString("d"));
            }

            return result;
        }
    }
}
