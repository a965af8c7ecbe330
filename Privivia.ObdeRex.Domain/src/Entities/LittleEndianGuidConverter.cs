/*
 * Turns a numeric key into the Guid the database stores for it after the move to GUID keys: the
 * number's little-endian bytes fill the start of the 16 Guid bytes, the rest stay zero. A Guid
 * passes through unchanged.
 */
using System;
using System.Globalization;

namespace Privivia.ObdeRex.Domain.Entities
{
    public class LittleEndianGuidConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is Guid)
                return value;

            var bytes = new byte[16];
            BitConverter.GetBytes(global::System.Convert.ToInt64(value)).CopyTo(bytes, 0);
            return new Guid(bytes);
        }
    }
}
