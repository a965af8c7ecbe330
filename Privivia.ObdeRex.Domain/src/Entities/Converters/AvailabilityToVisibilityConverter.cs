/*
 * Shows a sensor only when it can be used: soft sensors are always visible, and other sensors only
 * while their unit reports the Online flag.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Privivia.ObdeRex.Domain.Entities.Sensors;
using Privivia.ObdeRex.Domain.Entities.Sensors.SoftSensors;
using Privivia.ObdeRex.Domain.Entities.Units;
using Privivia.ObdeRex.Domain.Interfaces.Sensors;

namespace Privivia.ObdeRex.Domain.Entities.Converters
{
	public class AvailabilityToVisibilityConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
            // Null and non-Sensor values collapse the element.
            if (value == null || !(value is Sensor))
                return Visibility.Collapsed;

            // This is checked before the unit is read, so a soft sensor is shown without needing a
            // Unit.
            if (value is SoftSensor)
                return Visibility.Visible;

            return (value as Sensor).Unit.Status.HasFlag(UnitStatus.Online) ? Visibility.Visible : Visibility.Collapsed;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
