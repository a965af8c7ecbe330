/*
 * Turns an identifier such as "StandingStart30M" into words: "Standing Start 30 M", or with a true
 * parameter "Standing start 30 m", where only the first word keeps its capital.
 */
using System;
using System.Globalization;
using System.Text;

namespace Privivia.ObdeRex.Domain.Entities.Converters
{
    public class CamelCaseToHumanReadableConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var text = value?.ToString() ?? string.Empty;
            var lowerFollowing = parameter is true;
            var result = new StringBuilder();
            for (var i = 0; i < text.Length; i++)
            {
                var c = text[i];
                var startsWord = i > 0 && (char.IsUpper(c) && !char.IsUpper(text[i - 1])
                                           || char.IsDigit(c) != char.IsDigit(text[i - 1]));
                if (startsWord)
                    result.Append(' ');
                result.Append(lowerFollowing && result.Length > 1 ? char.ToLowerInvariant(c) : c);
            }

            return result.ToString();
        }
    }
}
