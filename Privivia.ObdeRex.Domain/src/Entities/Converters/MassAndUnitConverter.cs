/*
 * Turns a kilogram mass into text with its unit. It shows pounds with " lbs" when the system of
 * measurement is yards, or when the parameter is exactly "Imperial", and " kg" otherwise. It
 * decides by SystemOfMeasurement, not UnitOfMass. A missing settings service or an empty parameter
 * returns the value untouched.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows.Data;
using Caliburn.Micro;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Common.Extensions;
using Privivia.ObdeRex.Domain.Interfaces.Shared;

namespace Privivia.ObdeRex.Domain.Entities.Converters
{
    [ExcludeFromCodeCoverage]
    public class MassAndUnitConverter : IValueConverter
    {
        /// <summary>
        /// Resolved once from the IoC container and shared by every instance.
        /// </summary>
        private static readonly ISystemSettings Settings = IoC.Get<ISystemSettings>();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (Settings == null)
            {
                return value;
            }

            if (parameter == null)
            {
                if (Settings.SystemOfMeasurement == SystemOfMeasurement.Yards)
                {
                    // System.Convert.ToSingle needs a numeric value or numeric text. An input of
                    // 10 gives roughly 22.046 followed by " lbs", with no rounding.
                    var primitive = global::System.Convert.ToSingle(value);
                    return $"{primitive * 2.2046225f} lbs";
                }

                return $"{value} kg";
            }

            var paramstr = (string)parameter;
            if (paramstr.IsNullOrEmpty())
            {
                return value;
            }

            // The comparison is case-sensitive, so "imperial" falls through to the kg branch.
            if (paramstr.Equals("Imperial"))
            {
                var primitive = global::System.Convert.ToSingle(value);
                return $"{primitive * 2.2046225f} lbs";
            }

            return $"{value} kg";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // ConvertBack keeps the same guards and branch order as Convert, but multiplies by
            // 0.45359236 on the pound branches.
            if (Settings == null)
            {
                return value;
            }

            if (parameter == null)
            {
                if (Settings.SystemOfMeasurement == SystemOfMeasurement.Yards)
                {
                    var primitive = global::System.Convert.ToSingle(value);
                    return $"{primitive * 0.45359236f} lbs";
                }

                return $"{value} kg";
            }

            var paramstr = (string)parameter;
            if (paramstr.IsNullOrEmpty())
            {
                return value;
            }

            if (paramstr.Equals("Imperial"))
            {
                var primitive = global::System.Convert.ToSingle(value);
                return $"{primitive * 0.45359236f} lbs";
            }

            return $"{value} kg";
        }
    }
}
