using System;
using System.Globalization;
using System.Windows.Data;

namespace Privivia.ObdeRex.Controls.Converters
{
    /// <summary>
    /// Turns a resource key into its text in the current UI culture (Translation.TranslateString).
    /// </summary>
    public class TranslationConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Translation.TranslateString(value as string);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
