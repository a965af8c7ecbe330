/*
 * Action codes whose names give their value in hex: Action0F is 15, Action10 is 16, and so on up
 * to Action44 at 68.
 */
namespace Privivia.ObdeRex.Domain.Entities.Units
{
    public enum MpuActions
    {
        Action0F = 15,
        Action10 = 16,
        Action11 = 17,
        Action12 = 18,
        Action13 = 19,
        Action14 = 20,
        Action15 = 21,
        Action40 = 64,
        Action42 = 66,
        Action44 = 68,
        Write
    }
}
