/*
 * Kinds of exported data columns: CommonCalc picks the column layout of a row by this kind.
 */
namespace Privivia.ObdeRex.Domain.Entities.Enums
{
    public enum UnitTypeEnum
    {
        Load,
        Power,
        Joint,
        Speed,
        Distance,
        Force,
        LoadCount,
        PowerCount,
        JointCount,
        SpeedCount,
        DistanceCount,
        Time,
        Vmax
    }
}
