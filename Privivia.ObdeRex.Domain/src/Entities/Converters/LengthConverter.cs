/*
 * Converts a stored metre length (a step length) for reports. Its parameter takes the options of
 * the other converters, '|'-separated: customconversion*mtoinch turns metres into inches,
 * withSomCheck converts only when the system of measurement is not metric, ownsom*X names that
 * system instead of the user's setting, decimals*N rounds (or, with truncate, cuts) to N decimals.
 */
using System;
using System.Globalization;
using Caliburn.Micro;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Common.Extensions;
using Privivia.ObdeRex.Domain.Interfaces.Shared;

namespace Privivia.ObdeRex.Domain.Entities.Converters
{
    public class LengthConverter
    {
        private const double InchesPerMetre = 39.3700787;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var length = global::System.Convert.ToDouble(value ?? 0, CultureInfo.InvariantCulture);
            bool toInch = false, somCheck = false, truncate = false;
            int? decimals = null;
            SystemOfMeasurement? som = null;

            foreach (var option in (parameter?.ToString() ?? "").Split('|', StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = option.Split('*');
                switch (parts[0].ToLower())
                {
                    case "customconversion":
                        toInch = parts.Length == 2 && parts[1].ToLower() == "mtoinch";
                        break;
                    case "withsomcheck":
                        somCheck = true;
                        break;
                    case "truncate":
                        truncate = true;
                        break;
                    case "decimals":
                        if (parts.Length == 2 && int.TryParse(parts[1], out var d))
                            decimals = d;
                        break;
                    case "ownsom":
                        if (parts.Length == 2 && Enum.TryParse<SystemOfMeasurement>(parts[1], out var s))
                            som = s;
                        break;
                }
            }

            if (toInch && (!somCheck || (som ?? IoC.Get<ISystemSettings>().SystemOfMeasurement) != SystemOfMeasurement.Meters))
                length *= InchesPerMetre;

            if (decimals.HasValue)
                length = truncate ? length.TruncateDouble(decimals.Value) : Math.Round(length, decimals.Value);

            return length;
        }
    }
}
