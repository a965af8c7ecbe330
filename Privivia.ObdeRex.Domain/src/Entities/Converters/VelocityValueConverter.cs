/*
 * Converts speeds between metres per second and yards per second for WPF bindings, following the
 * global ISystemSettings unit. Convert accepts a float, int, double or current-culture number
 * string. Null, any other type or a string that does not parse gives 0.
 */
using Caliburn.Micro;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Interfaces.Shared;
using System;
using System.Globalization;
using System.Windows.Data;

namespace Privivia.ObdeRex.Domain.Entities.Converters;

public class VelocityValueConverter : IValueConverter
{
    private readonly ISystemSettings _settings = IoC.Get<ISystemSettings>();

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value == null)
            return 0f;

        float mps;
        if (value is not float f)
        {
            var floatVal = 0.0f;
            switch (value)
            {
                case int i:
                    floatVal = i;
                    break;

                case double d:
                    floatVal = (float)d;
                    break;

                case string str:
                    if (!float.TryParse(str, out floatVal))
                        return 0f;
                    break;
            }
            mps = floatVal;
        }
        else
        {
            mps = f;
        }

        // Multiplies by 1.09361 yards per metre and rounds to two places, so 3 m/s gives 3.28.
        // This is always computed but returned only under Yards.
        var yardsPs = (float)Math.Round(mps * 1.09361, 2);
        return _settings.SystemOfMeasurement == SystemOfMeasurement.Yards ? yardsPs : mps;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value == null)
            return 0f;

        var returnVal = 0f;
        switch (value)
        {
            case int i:
                returnVal = i;
                break;

            case double d:
                returnVal = (float)d;
                break;
            case float f:
                returnVal = f;
                break;
        }
        // Applies the inverse factor and rounds to four places, so 3.28 gives 2.9992 m/s. Strings
        // are not parsed here and come back as 0.
        return _settings.SystemOfMeasurement == SystemOfMeasurement.Yards ? (float)Math.Round(returnVal * 0.9144, 4) : returnVal;
    }
}
