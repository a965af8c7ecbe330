/*
 * Gives each test kind an explicit number from 1 to 18 with no member at 4, so reordering members
 * changes nothing, while default(TypeOfTest) is 0 and matches no member; any new kind needs its
 * own explicit number.
 */
namespace Privivia.ObdeRex.Domain.Entities.Enums
{
    public enum TypeOfTest
    {
        RawDataTest = 1,
        DynamicStregthTest = 2,
        IsometricStregthTest = 3,
        TappingTest = 5,
        JumpTest = 6,
        ManualTest = 7,
        PvmTest = 8,
        SingleSprintTest = 9,
        JointFlexibilityTest = 10,
        RunningEconomyTest = 11,
        GaitPhasesTest = 12,
        PosturalSwayTest = 13,
        RunUpSprintTest = 14,
        PolingTest = 15,
        AgilityTest = 16,
        LapsSprintTest = 17,
        ContactTimeTest = 18,
    }
}
