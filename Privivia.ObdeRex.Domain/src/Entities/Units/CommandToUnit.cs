/*
 * Commands for a unit with explicit values 0, 1 and 2, and NotUsed set apart at 50.
 */
namespace Privivia.ObdeRex.Domain.Entities.Units
{
    /// <summary>
    ///     Added values are used to control wireless units through the RF host
    /// </summary>
    public enum CommandToUnit
    {
        SwitchOffUnit = 0,
        Calibrate = 1,
        SetClock = 2,
        NotUsed = 50
    }
}
