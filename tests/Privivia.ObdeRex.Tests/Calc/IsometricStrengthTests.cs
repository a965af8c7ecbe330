/*
 * Stores an isometric test with a synthetic force trace, recalculates its single result after one
 * application restart and checks the result read back from the data manager after a second
 * restart. Both tests share Recalculated and differ only in the force curve they pass.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Template;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Interfaces.Repository;
using Xunit;

namespace Privivia.ObdeRex.Tests.Calc
{
    /// <summary>
    /// A pull on a force unit (1 kHz, [timestamp, force]) stored under the seeded TRH condition
    /// with a 100 N threshold, its result recalculated after a restart and read back after another;
    /// RFD is fitted between 20 % and 80 % of the peak.
    /// </summary>
    public class IsometricStrengthTests
    {
        private static async Task<IsometricStrengthTestResult> Recalculated(Func<int, float> force)
        {
            await new AppBootstrapper().Start();
            var step = Lab.SeededStep(TypeOfTest.IsometricStregthTest, TestConditionCode.Trh, TriggerType.Manual, (2, 0));
            step.Template.SetProperty("IsoThreshold", "100");
            step.Template.Rfd = "Fixed";
            step.Template.SetProperty("RfdFrom", "20");
            step.Template.SetProperty("RfdTo", "80");
            // The threshold and RFD settings are saved with the template so they are still in
            // effect after the restarts.
            IoC.Get<IAppDataManager>().TemplateSave(step.Template);
            var test = new IsometricStrengthTest((TestType)step.Template.TestType, step) { Person = Lab.Athlete(), Taken = DateTime.Now };
            var data = new TestData(test, step.Template.UnitTypes[0]) { SampleRate = 1000 };
            foreach (var t in Enumerable.Range(1000, 1000))
                data.RawData[t] = new object[] { t, force(t) };
            test.Data.Add(data);
            // A placeholder result over all the samples, its MaximumForce -1 so that an unchanged
            // value is recognisable.
            test.Results.Add(new IsometricStrengthTestResult(test) { Start = 1000, End = 2000, MaximumForce = -1, Side = TestSide.Left });
            Assert.True(test.SaveAll());

            var stored = await Lab.Restarted(test);
            stored.Recalculate(Assert.Single(stored.Results));

            // Reading after another restart checks that the recalculated values were stored, not
            // only held in memory.
            stored = await Lab.Restarted(test);
            return Assert.IsType<IsometricStrengthTestResult>(Assert.Single(IoC.Get<IAppDataManager>().GetTestResults(stored)));
        }

        [Fact]
        public async Task PullGivesPeakForceAndRfd()
        {
            // Zero until t = 1100, then 5 N per ms up to 2000 N at t = 1500. The 0.38 s to peak
            // runs from the 100 N threshold at t = 1120; the 20 % to 80 % band, 400 to 1600 N,
            // lies on the ramp, giving 5000.
            var pull = await Recalculated(t => Math.Min(2000, Math.Max(0, (t - 1100) * 5f)));

            Assert.Equal(2000, pull.MaximumForce);
            Assert.Equal(0.38, pull.TimeToMaximumForce);
            Assert.Equal(5000, pull.Rfd);
        }

        [Fact]
        public async Task PullUnderTheThresholdGivesNothing()
        {
            var pull = await Recalculated(t => 50);

            // Below the 100 N threshold the stored result keeps its -1 placeholder.
            Assert.Equal(-1, pull.MaximumForce);
        }
    }
}
