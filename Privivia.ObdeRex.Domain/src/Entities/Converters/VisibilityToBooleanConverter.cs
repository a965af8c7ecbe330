/*
 * Maps WPF Visibility to a bool and back. Only Visible is true, and false converts back to
 * Collapsed, so Hidden comes back as Collapsed after a round trip. Null or non-Visibility input
 * throws at the cast.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Privivia.ObdeRex.Domain.Entities.Converters;

public class VisibilityToBooleanConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return (Visibility)value == Visibility.Visible;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if ((bool)value)
        {
            return Visibility.Visible;
        }
        return Visibility.Collapsed;
    }
}
