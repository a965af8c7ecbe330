/*
 * Functions a unit is asked to run (sent as int), and its hardware functions.
 */
namespace Privivia.ObdeRex.Domain.Entities.Enums
{
    public enum Functions
    {
        Off,
        Beep,
        RecalculateOldMeasurements,
        FunctionJobDone
    }

    public enum HardFunctions
    {
        Off
    }
}
