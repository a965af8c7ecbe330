/*
 * Applies a numeric format string, passed as the binding parameter, to a bound value and renders
 * it in the binding's culture. It returns an empty string for null, for a parameter that is not a
 * string, or for a value that does not parse. Converting back is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Caliburn.Micro;
using Castle.Core.Logging;


namespace Privivia.ObdeRex.Domain.Entities.Converters;

public class XamlStringFormat : IValueConverter
{
    #region Public Methods

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value == null)
            return "";

        var result = "";
        try
        {
            if (parameter is string format)
            {
                var valueString = value as string ?? value.ToString();
                // Commas become points, so "1,5" reads as 1.5. "1,234.5" becomes "1.234.5", which
                // fails to parse and gives "".
                valueString = valueString.Replace(',', '.');
                if (double.TryParse(valueString, NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out var dVal))
                {
                    result = dVal.ToString(format, culture);
                }
            }
        }
        catch (Exception ex)
        {
            // Exceptions such as an invalid format string are logged, and the empty result is
            // returned.
            IoC.Get<ILogger>().Warn("[XamlStringFormat] - Converter error");
            IoC.Get<ILogger>().Warn(ex.Message);
        }
        return result;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }

    #endregion Public Methods
}
