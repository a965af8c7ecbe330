/*
 * Combines multi-binding values into one result by returning a shallow copy of the values array;
 * converting back is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Privivia.ObdeRex.Domain.Entities.Converters
{
	public class ArrayMultiValueConverter : IMultiValueConverter
	{
		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
            return values.Clone();
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
