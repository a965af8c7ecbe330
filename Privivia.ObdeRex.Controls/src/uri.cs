using System;
using System.Globalization;
using System.Windows.Data;

namespace Privivia.ObdeRex.Controls
{
    [ValueConversion(typeof(string), typeof(Uri))]
    public class uri : IMultiValueConverter
    {
        /// <summary>
        /// Values are joined in binding order with no separator, so "base/" and "page" give
        /// "base/page". The result must form an absolute URI or the Uri constructor throws.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            return new Uri(string.Join(string.Empty, values));
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
