/*
 * Turns a stored centimetre height into a (feet, inches) tuple when the user's system of
 * measurement is yards, and otherwise returns it as (value, 0). A string parameter skips the
 * setting and calls one LengthConverterHelpers method directly. Conversion is one-way only.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Caliburn.Micro;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Interfaces.Shared;

namespace Privivia.ObdeRex.Domain.Entities.Converters
{
    public class HeightValueConverter : IValueConverter
    {
        #region "fields"

        private readonly ISystemSettings _settings = IoC.Get<ISystemSettings>();

        #endregion "fields"

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null shows as an empty string rather than a tuple, so the binding target must accept
            // either type.
            if (value == null)
                return string.Empty;

            if (parameter != null)
            {
                // Parameter matching ignores case because of ToLower, and any other word yields
                // (0, 0) instead of falling back to the setting.
                switch (((string)parameter).ToLower())
                {
                    case "imperial":
                        return LengthConverterHelpers.ConvertCmToFeetAndInches(value);
                    case "metric":
                        return LengthConverterHelpers.ConvertFeetAndInchesToCm(value);
                    default:
                        return new Tuple<float, float>(0, 0);
                }
            }

            var imperial = LengthConverterHelpers.ConvertCmToFeetAndInches(value);
            if (_settings.SystemOfMeasurement == SystemOfMeasurement.Yards)
                return imperial;

            // The metric path unboxes value as float, so the source property must be a float; a
            // boxed int or double makes this cast throw.
            return new Tuple<float, float>((float)value, 0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
