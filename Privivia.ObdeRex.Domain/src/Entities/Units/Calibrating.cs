/*
 * Calibration states with explicit values 0 to 4: on and off, plus three states that wait for an
 * acknowledgement; because the values are explicit, reordering members keeps their numbers.
 */
namespace Privivia.ObdeRex.Domain.Entities.Units
{
    /// <summary>
    ///     Calibration values sent by the USB Rf Host when receiving a command from the data acquisition software
    /// </summary>
    public enum Calibrating
    {
        Off = 0,
        On = 1,
        AwaitingAckForOn = 2,
        AwaitingAckForOff = 3,
        AwaitingAckForSentCalData = 4
    }
}
