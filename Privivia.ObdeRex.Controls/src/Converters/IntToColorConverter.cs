using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace Privivia.ObdeRex.Controls.Converters
{
    /// <summary>
    /// Turns a colour held as an int 0xRRGGBB (as the chart callers pass it) into an opaque
    /// Color, and a Color back into that int.
    /// </summary>
    public class IntToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var color = (int)value;
            return Color.FromRgb((byte)(color >> 16), (byte)(color >> 8), (byte)color);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var color = (Color)value;
            return (color.R << 16) | (color.G << 8) | color.B;
        }
    }
}
