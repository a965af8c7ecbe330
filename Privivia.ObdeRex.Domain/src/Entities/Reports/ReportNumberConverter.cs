/*
 * Writes a report value with a set number of digits in all (five when none is given): the whole
 * part in full and as many decimals as the rest allows, so 12.3456 gives "12.346" and 1234.56
 * gives "1234.6".
 */
using System;
using System.Globalization;

namespace Privivia.ObdeRex.Domain.Entities.Reports
{
    public class ReportNumberConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var length = int.TryParse(parameter?.ToString(), out var l) ? l : 5;
            var number = global::System.Convert.ToDouble(value ?? 0, CultureInfo.InvariantCulture);
            var wholeDigits = Math.Abs(number) < 1 ? 1 : (int)Math.Floor(Math.Log10(Math.Abs(number))) + 1;
            return number.ToString("F" + Math.Max(0, length - wholeDigits), culture ?? CultureInfo.InvariantCulture);
        }
    }
}
