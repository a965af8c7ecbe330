/*
 * Maps a UnitStatus's Flags to a colour string for binding; Color.ToString gives the #AARRGGBB
 * form.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using Privivia.ObdeRex.Domain.Entities.Units;

namespace Privivia.ObdeRex.Domain.Entities.Converters
{
    public class BatteryStatusToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var status = ((UnitStatus)value).Flags;
            
            // Bit 1 takes priority over bit 0: Flags 3 gives Orange, 1 gives LimeGreen, and 0 or 4
            // give Gray.
            if((status & (1<<1)) == (1<<1)) return Colors.Orange.ToString();
            if ((status & (1 << 0)) == (1 << 0)) return Colors.LimeGreen.ToString();

            return Colors.Gray.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

}
