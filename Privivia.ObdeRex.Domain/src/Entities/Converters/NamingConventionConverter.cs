/*
 * Turns a person into the text shown for it, in the order its NamingConvention gives: "Ann Berg"
 * (first name first) or "Berg, Ann" (last name first).
 */
using System;
using System.Globalization;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Interfaces.Person;

namespace Privivia.ObdeRex.Domain.Entities.Converters
{
    public class NamingConventionConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is not IPerson person)
                return value?.ToString();
            return person.NamingConvention == NamingConvention.LastNameFirst
                ? $"{person.LastName}, {person.FirstName}"
                : $"{person.FirstName} {person.LastName}";
        }
    }
}
