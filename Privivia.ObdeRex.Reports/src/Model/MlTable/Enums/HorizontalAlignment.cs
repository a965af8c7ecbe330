/*
 * Left, centre or right alignment for report table content.
 */
namespace Privivia.ObdeRex.Reports.Model.MlTable.Enums;

public enum HorizontalAlignment
{
    Left,
    Center,
    Right
}
