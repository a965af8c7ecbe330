using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Person;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Entities.Units;
using Xunit;

namespace Privivia.ObdeRex.Tests.Calc
{
    /// <summary>
    /// Gait phases come from the native Gph_Left/Gph_Right libraries (kernel32 LoadLibrary), so
    /// the analysis itself runs only on Windows; here the test stops before it.
    /// </summary>
    public class GaitPhasesTests
    {
        [Fact]
        public void GaitTestWithNothingRecordedIsNotAnalysed()
        {
            Lab.Services();
            var left = Lab.Unit((byte)UnitTypes.Gait, "GaitUnit");
            var test = new GaitPhasesTest(Lab.Type(TypeOfTest.GaitPhasesTest),
                Lab.Step(TypeOfTest.GaitPhasesTest, TestConditionCode.Gait, "GAIT", TriggerType.Manual, left));
            test.Person = new Person(1);

            test.Recalculate();

            Assert.Equal(TestStatuses.Idle, test.TestStatus);
            Assert.Empty(test.Results);
        }
    }
}
