/*
 * Condition ids of the sprint and DynaSpeed templates (CONDITIONS.CONDITION_ID 37, 27, 39, 41, 43).
 */
namespace Privivia.ObdeRex.Domain.Entities.Enums
{
    public enum Condition
    {
        Sprint10M = 37,
        Sprint20M = 27,
        Sprint35M = 39,
        DynaspeedTest = 41,
        DynaspeedDescentTest = 43
    }
}
