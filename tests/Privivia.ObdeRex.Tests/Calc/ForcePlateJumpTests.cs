using System;
using System.Collections.Generic;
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
    /// Repeated jumps on a force plate (1 kHz, [timestamp, four channel forces]) stored under the
    /// seeded RJ condition, recalculated after a restart and read back after another: each contact
    /// is scored from its time and net impulse.
    /// </summary>
    public class ForcePlateJumpTests
    {
        [Fact]
        public async Task StoredRepeatedJumpsRecalculateToContactTimeAndHeightAndATooLowHopIsNotScored()
        {
            await new AppBootstrapper().Start();
            var step = Lab.SeededStep(TypeOfTest.JumpTest, TestConditionCode.Rj, TriggerType.Manual, (3, 0));
            var test = new JumpTest((TestType)step.Template.TestType, step) { Person = Lab.Athlete(), Taken = DateTime.Now };
            var weight = 75 * 9.80665f;
            // In the air, then 200 ms contacts at 2.5, 2.0 and 1.4 body weights, 400 ms flights
            // between them; the last push is too weak to lift the athlete 2 cm.
            var data = new TestData(test, step.Template.UnitTypes[0]) { SampleRate = 1000 };
            foreach (var (contact, load) in new[] { (1100, 2.5f), (1700, 2.0f), (2300, 1.4f) })
                for (var t = contact - 400; t < contact + 200; t++)
                    data.RawData[t] = Row(t, t < contact ? 0 : load * weight);
            foreach (var t in Enumerable.Range(2500, 200))
                data.RawData[t] = Row(t, 0);
            test.Data.Add(data);
            // The recording as the live run left it: one series over the whole of it.
            test.Results.Add(new JumpTestResult(test) { Start = 0, End = 2699 });
            Assert.True(test.SaveAll());

            await new AppBootstrapper().Start();
            IoC.Get<IAppDataManager>().GetTest(test.TestId).Recalculate();

            await new AppBootstrapper().Start();
            var jumps = IoC.Get<IAppDataManager>().GetTest(test.TestId).Results.Cast<JumpTestResult>().OrderBy(j => j.Start).ToList();
            Assert.Equal(2, jumps.Count);
            // Offline the stored test's time offset (0) stays, so starts are the samples' own times.
            Assert.Equal(new[] { 1099, 1699 }, jumps.Select(j => j.Start));
            Assert.All(jumps, j => Assert.Equal(201, j.ContactTime));
            Assert.Equal(11.0f, jumps[0].Height, 1);
            Assert.Equal(299, jumps[0].FlightTime);
            Assert.Equal(4.9f, jumps[1].Height, 1);
        }

        private static object[] Row(int timestamp, float force) =>
            new object[] { timestamp, force / 4, force / 4, force / 4, force / 4 };
    }
}
