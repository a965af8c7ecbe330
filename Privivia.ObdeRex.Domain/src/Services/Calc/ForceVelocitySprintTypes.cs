/*
 * Enums naming force-velocity test variants and the two sprint measurement kinds.
 */
namespace Privivia.ObdeRex.Domain.Services.Calc
{
    public enum ForceVelocityTypes
    {
        DynamicStrength,
        FV,
        LePoints,
        HalfSquat,
        Total,
    }

    public enum ForceVelocitySprintTypes
    {
        PhotoCell,
        Laser
    }
}
