/*
 * Unit type ids of template units (UnitTypeMseId); a force plate is 3.
 */
namespace Privivia.ObdeRex.Domain.Entities.Enums
{
    public enum UnitTypes
    {
        ForcePlate = 3,
        Patient,
        Standing,
        ObdeRex,
        ForceCellLoadBar = 14,
        ImuSensor = 4,
        MseRecorderFoot = 9,
        MseRecorderBand,
        CenterOfBalance,
        /// <summary> The IMU units on the feet a gait-phases test reads (ImuUnit, MseId 4). </summary>
        Gait = 4,
        Hcg = 13,
        Control,
        IntervalResults,
        VelocitySmoothed
    }
}
