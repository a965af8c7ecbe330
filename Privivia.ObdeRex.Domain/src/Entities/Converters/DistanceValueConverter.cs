/*
 * Two-way numeric converter between stored metres and the displayed unit. When the user's setting
 * is yards it scales by 1.0936 on the way out and 0.9144 on the way back, rounding both to four
 * decimals. Otherwise it passes the value through as a float. It takes no parameter and never
 * produces text.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Caliburn.Micro;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Shared;
using Privivia.ObdeRex.Domain.Interfaces.Shared;

namespace Privivia.ObdeRex.Domain.Entities.Converters
{
    public class DistanceValueConverter : IValueConverter
    {
        private readonly ISystemSettings _settings = IoC.Get<ISystemSettings>();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null)
            {
                var oldValue = 0f;
                switch (value)
                {
                    case float floatValue:
                        oldValue = floatValue;
                        break;
                    case int intValue:
                        oldValue = intValue;
                        break;
                    case double doubleValue:
                        oldValue = (float)doubleValue;
                        break;
                    case string s:
                        // An unparsable string returns 0 at once. Types that match no case, such
                        // as decimal or long, fall through with 0 and are still scaled.
                        var success = float.TryParse(
                            s,
                            NumberStyles.AllowDecimalPoint,
                            CultureInfo.InvariantCulture,
                            out var floatOldValue);
                        if (!success)
                            return 0f;

                        oldValue = floatOldValue;
                        break;
                }

                // 10 m becomes 10.936 yd after rounding to four decimals.
                var imperial = (float)Math.Round(oldValue * Constants.MetersToYards, 4);
                return _settings.SystemOfMeasurement == SystemOfMeasurement.Yards ? imperial : oldValue;
            }

            // Null shows as 0 rather than an empty value.
            return 0f;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null)
            {
                var oldValue = 0f;
                // Only numeric types are read here, so a string reaching ConvertBack is treated as
                // 0.
                switch (value)
                {
                    case int intValue:
                        oldValue = intValue;
                        break;
                    case double doubleValue:
                        oldValue = (float)doubleValue;
                        break;
                    case float floatValue:
                        oldValue = floatValue;
                        break;
                }

                // The two factors are not exact inverses: 10.936 yd gives 9.9999, so a round trip
                // from 10 m returns 9.9999.
                return _settings.SystemOfMeasurement == SystemOfMeasurement.Yards 
                    ? (float)Math.Round(oldValue*Constants.YardsToMeters, 4)
                    : oldValue;
            }
            return 0f;

        }
    }
}
