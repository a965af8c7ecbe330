using System;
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
    /// A stored pull on a force unit (1 kHz, [timestamp, force]) recalculated into its result
    /// under TRH with a 100 N threshold; RFD is fitted between 20 % and 80 % of the peak.
    /// </summary>
    public class IsometricStrengthTests
    {
        private static (IsometricStrengthTest, IsometricStrengthTestResult) Recalculated(Func<int, float> force)
        {
            Lab.Services();
            var unit = Lab.Unit(2, nameof(ForceUnit));
            var step = Lab.Step(TypeOfTest.IsometricStregthTest, TestConditionCode.Trh, "TRH", TriggerType.Manual, unit);
            step.Template.SetProperty("IsoThreshold", "100");
            step.Template.Rfd = "Fixed";
            step.Template.SetProperty("RfdFrom", "20");
            step.Template.SetProperty("RfdTo", "80");
            var test = new IsometricStrengthTest(Lab.Type(TypeOfTest.IsometricStregthTest), step);
            Lab.Set(test, nameof(TestBase.TestId), 7);
            test.Person = new Person(1);
            Lab.Stored(test, unit, Enumerable.Range(1000, 1000).Select(t => new object[] { t, force(t) }));
            var stored = new IsometricStrengthTestResult(test) { Start = 1000, End = 2000, MaximumForce = -1, Side = TestSide.Left };
            Lab.StoredResults.Add(stored);
            test.Recalculate(stored);
            return (test, stored);
        }

        [Fact]
        public void PullGivesPeakForceAndRfd()
        {
            var (test, pull) = Recalculated(t => Math.Min(2000, Math.Max(0, (t - 1100) * 5f)));

            Assert.Equal(1120, test.TimestampOffset);
            Assert.Equal(2000, pull.MaximumForce);
            Assert.Equal(0.38, pull.TimeToMaximumForce);
            Assert.Equal(5000, pull.Rfd);
        }

        [Fact]
        public void PullUnderTheThresholdGivesNothing()
        {
            var (test, pull) = Recalculated(t => 50);

            Assert.Equal(-1, pull.MaximumForce);
        }
    }
}
