/*
 * A named group of report properties (label to value) shown on the left or right of the report.
 */
using System.Collections.Generic;
using Privivia.ObdeRex.Reports.Enums;

namespace Privivia.ObdeRex.Reports.Model.Property;

public class PropertySet
{
    public PropertyType PropertyType { get; set; }
    public PropertyPlacement Placement { get; set; }
    public Dictionary<string, string> Properties { get; set; } = new Dictionary<string, string>();
}
