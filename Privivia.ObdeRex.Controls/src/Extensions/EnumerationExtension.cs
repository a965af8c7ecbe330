using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Markup;

namespace Privivia.ObdeRex.Controls.Extensions
{
    /// <summary>
    /// Yields one value/description pair per enum value, for binding as an ItemsSource in XAML.
    /// </summary>
    public class EnumerationExtension : MarkupExtension
    {
        Type _enumType;

        public EnumerationExtension(Type enumType)
        {
            if (enumType == null)
                throw new ArgumentNullException("enumType");

            EnumType = enumType;
        }

        public Type EnumType
        {
            get { return _enumType; }
            private set
            {
                if (_enumType == value)
                    return;

                // A nullable enum passes validation through its underlying type, and the
                // underlying type is what gets stored.
                Type enumType = Nullable.GetUnderlyingType(value) ?? value;

                if (enumType.IsEnum == false)
                    throw new ArgumentException("Type must be an Enum.");

                _enumType = enumType;
            }
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return Enum.GetValues(EnumType)
                .Cast<object>()
                .Select(enumValue => new EnumerationMember()
                {
                    Value = enumValue,
                    Description = GetDescription(enumValue)
                }).ToArray();
        }

        /// <summary>
        /// Falls back to the member name when there is no DescriptionAttribute. Values come from
        /// Enum.GetValues, so each maps to a declared field.
        /// </summary>
        string GetDescription(object enumValue)
        {
            var returnVal = EnumType.GetField(enumValue.ToString())
                .GetCustomAttributes(typeof(DescriptionAttribute), false)
                .FirstOrDefault() as DescriptionAttribute;

            if (returnVal == null)
                return enumValue.ToString();

            return returnVal.Description;
        }

        public class EnumerationMember
        {
            public string Description { get; set; }
            public object Value { get; set; }
        }
   }
}
