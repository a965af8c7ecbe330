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
        ForceCellLoadBar,
        ImuSensor,
        MseRecorderFoot,
        MseRecorderBand,
        CenterOfBalance,
        Gait,
        Hcg,
        Control,
        IntervalResults,
        VelocitySmoothed
    }
}
