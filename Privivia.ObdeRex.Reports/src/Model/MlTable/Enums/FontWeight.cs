/*
 * Table font weights, each valued as its numeric weight from 100 to 1000 in steps of 100.
 */
namespace Privivia.ObdeRex.Reports.Model.MlTable.Enums;

public enum FontWeight
{
    Thin = 100,
    ExtraLight = 200,
    Light = 300,
    Normal = 400,
    Medium = 500,
    SemiBold = 600,
    Bold = 700,
    ExtraBold = 800,
    Black = 900,
    ExtraBlack = 1000
}
