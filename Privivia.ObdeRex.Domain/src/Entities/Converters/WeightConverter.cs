/*
 * Two-way converter that shows a stored kilogram mass in pounds when the user's UnitOfMass is
 * Pound, using the calculation service's KgToPound and PoundToKg. Otherwise it passes values
 * through unchanged. The settings object is resolved once, but UnitOfMass is read on every call,
 * so a unit change applies at the next conversion.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Caliburn.Micro;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Interfaces.Shared;
using Conversion = Privivia.ObdeRex.Domain.Services.Calc.Convert;

namespace Privivia.ObdeRex.Domain.Entities.Converters
{
    public class WeightConverter : IValueConverter
    {
        private static readonly ISystemSettings Settings = IoC.Get<ISystemSettings>();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Settings is used without a null check, so the IoC container must return a settings
            // instance before the first conversion.
            if (Settings.UnitOfMass == UnitOfMass.Pound)
            {
                // System.Convert.ToSingle accepts any numeric value or numeric text, and the
                // converted pound value replaces the original.
                return Conversion.KgToPound(global::System.Convert.ToSingle(value));
            }
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (Settings.UnitOfMass == UnitOfMass.Pound)
            {
                return Conversion.PoundToKg(global::System.Convert.ToSingle(value));
            }
            return value;
        }
    }
}
