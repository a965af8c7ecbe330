using System.Collections.Generic;
using System.Linq;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Person;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Entities.Units;
using Xunit;

namespace Privivia.ObdeRex.Tests.Calc
{
    /// <summary>
    /// Concentric lifts of 50 kg on a linear encoder (1 kHz, [timestamp, position m, velocity]).
    /// </summary>
    public class DynamicStrengthTests
    {
        private static DynamicStrengthTest StoredLift(int rise = 400)
        {
            Lab.Services();
            var encoder = Lab.Unit(1, nameof(EncoderUnit));
            var test = new DynamicStrengthTest(Lab.Type(TypeOfTest.DynamicStregthTest),
                Lab.Step(TypeOfTest.DynamicStregthTest, TestConditionCode.Con, "CON", TriggerType.Manual, encoder));
            Lab.Set(test, nameof(TestBase.TestId), 7);
            test.Person = new Person(1);
            test.TimestampOffset = 1000;
            // Still for 10 ms, up at 1.25 m/s for the rise (0.5 m in 400 ms), still for 20 ms.
            var rows = new List<object[]>();
            for (var t = 1000; t < 1030 + rise; t++)
                rows.Add(t < 1010 ? new object[] { t, 0f, 0f } : new object[] { t, (System.Math.Min(t, 1009 + rise) - 1009) * 0.00125f, t < 1010 + rise ? 0.00125f : 0f });
            Lab.Stored(test, encoder, rows);
            return test;
        }

        [Fact]
        public void LiftGivesDisplacementVelocityAndPowerAndTheSetItsFatigue()
        {
            var test = StoredLift();
            foreach (var (start, power) in new[] { (0, 800), (1000, 700), (2000, 600) })
                Lab.StoredResults.Add(new DynamicStrengthTestResult(test) { Start = start, End = start + 1000, ConcentricTime = 1, ConcentricPowerAverage = power, ExternalLoad = 50 });
            test.Recalculate(test.Results[0]);

            var lift = Assert.IsType<DynamicStrengthTestResult>(test.RecalculatedResult);
            Assert.Equal(49.75, lift.ConcentricDisplacement, 2);
            Assert.Equal(1.25, lift.ConcentricVelocityAverage, 2);
            Assert.Equal(50 * (9.80665 + 1.25 / 0.398) * 1.25, lift.ConcentricPowerAverage, 1);

            test.CalculateResults();
            Assert.Equal(3, test.NumberOfReps);
            Assert.Equal(-100, test.FatigueWs, 3);
            Assert.Equal(-100 / 9f, test.FatiguePs, 3);
        }

        [Fact]
        public void TwitchOfUnderTwentySamplesIsNoLift()
        {
            var test = StoredLift(rise: 15);
            Lab.StoredResults.Add(new DynamicStrengthTestResult(test) { Start = 0, End = 1000, ExternalLoad = 50 });
            test.Recalculate(test.Results[0]);

            Assert.Null(test.RecalculatedResult);
        }
    }
}
