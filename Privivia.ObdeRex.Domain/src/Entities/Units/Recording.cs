/*
 * Recording modes, off, on, or on with append, with explicit values 0 to 2.
 */
namespace Privivia.ObdeRex.Domain.Entities.Units
{
    public enum Recording
    {
        Off = 0,
        On = 1,
        OnWithAppend = 2
    }
}
