/*
 * Defines the measurement system, with None = -1 as undefined, and the unit of mass; Description
 * attributes hold display text such as Metric or Lbs.
 */
using System.ComponentModel;

namespace Privivia.ObdeRex.Domain.Entities.Common
{
    public enum SystemOfMeasurement
    {
        [Description("Undefined")]
        None = -1,
        [Description("Metric")]
        Meters = 0,
        [Description("Imperial")]
        Yards = 1,
    }
    [Description("Unit of Mass")]
    public enum UnitOfMass
    {
        [Description("Kg")]
        Kilogram = 0,
        [Description("Lbs")]
        Pound = 1,
    }
}
