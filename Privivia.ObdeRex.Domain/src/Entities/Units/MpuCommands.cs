/*
 * Two command codes whose member names match their decimal values, 58 and 60.
 */
namespace Privivia.ObdeRex.Domain.Entities.Units
{
    public enum MpuCommands
    {
        Command58 = 58,
        Command60 = 60,
        SetDynaLoad24BitReg
    }
}
