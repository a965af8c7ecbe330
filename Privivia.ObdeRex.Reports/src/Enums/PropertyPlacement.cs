/*
 * Selects which side of a report layout the property column sits on.
 */
namespace Privivia.ObdeRex.Reports.Enums;

public enum PropertyPlacement
{
    Left,       // Property column appears on the left
    Right       // Property column appears on the right
}
