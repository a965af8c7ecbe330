/*
 * Rate codes with explicit values; a cast also lets an unnamed number act as a TransferRate.
 */
namespace Privivia.ObdeRex.Domain.Entities.Units
{
    public enum TransferRate
    {
        None = 0x00,
        Full = 0x01,
        Slow200Hz = 0x05,
        Slow50Hz = 0x14,
        Slow100Hz = 0x0A //can be anything from 1-20
    }
}
