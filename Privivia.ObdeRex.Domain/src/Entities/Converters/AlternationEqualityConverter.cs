/*
 * Multi-value converter that returns true when the first bound int is exactly one more than the
 * second: 3 and 2 give true, while 2 and 2 give false.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Privivia.ObdeRex.Domain.Entities.Converters
{
    public class AlternationEqualityConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values != null && values.Length == 2 && values[0] is int && values[1] is int)
            {
                return Equals((int)values[0], (int)values[1] + 1);
            }
            // Any other input count or type yields UnsetValue rather than false.
            return DependencyProperty.UnsetValue;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
