/*
 * Names the four sides; Left, the first member, is the default value.
 */
namespace Privivia.ObdeRex.Reports.Enums;

public enum Edge
{
    Left,
    Right,
    Bottom,
    Top
}
