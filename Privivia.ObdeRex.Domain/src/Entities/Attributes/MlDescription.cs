/*
 * Attribute allowed on properties only; it tags each one with a result name, a measuring unit, an
 * availability value and a Convertible flag that defaults to false.
 */
using Privivia.ObdeRex.Domain.Entities.Enums;

namespace Privivia.ObdeRex.Domain.Entities.Attributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public class MlDescription : Attribute
    {
        public ResultPropertiesNames Abbreviation { get; set; }
        public ResultPropertiesUnits MeasuringUnit { get; set; }
        public bool Convertible { get; set; } = false;
        public PropertyAvailability Availability { get; set; }
    }
}
