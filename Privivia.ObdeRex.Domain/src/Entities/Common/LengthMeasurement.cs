/*
 * Two length units, each tagged with a Description naming its system: Metric or Imperial.
 */
using System.ComponentModel;

namespace Privivia.ObdeRex.Domain.Entities.Common
{
    public enum LengthMeasurement
    {
        [Description("Metric")]
        Centimeter,

        [Description("Imperial")]
        Inch
    }
}
