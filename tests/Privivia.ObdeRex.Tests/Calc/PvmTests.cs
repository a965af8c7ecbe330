/*
 * Stores a hand-built PVM recording on a seeded step, restarts the program, recalculates the
 * reloaded test and checks that it still has no results while all of its samples come back from
 * storage. The save must succeed before the restart, since the test that gets recalculated is the
 * one read back from the store.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Template;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Interfaces.Repository;
using Xunit;

namespace Privivia.ObdeRex.Tests.Calc
{
    /// <summary> A PVM recording keeps samples and no results. </summary>
    public class PvmTests
    {
        [Fact]
        public async Task AStoredRecordingRecalculatesAfterARestartAndAnswersNoResults()
        {
            await new AppBootstrapper().Start();
            var step = Lab.SeededStep(TypeOfTest.PvmTest, TestConditionCode.Load, TriggerType.Manual, (248, 0));
            var test = new PvmTest((TestType)step.Template.TestType, step) { Person = Lab.Athlete(), Taken = DateTime.Now };
            // 400 N at 25 Hz for 16 s, as the PVM unit records it: [timestamp, force].
            var data = new TestData(test, step.Template.UnitTypes[0]) { SampleRate = 25 };
            // Timestamps run 1000, 1040, … 16960 ms. Samples 40 ms apart give 25 Hz, and 400 of
            // them span 16 s.
            foreach (var t in Enumerable.Range(0, 400).Select(i => 1000 + 40 * i))
                data.RawData[t] = new object[] { t, 400f };
            test.Data.Add(data);
            Assert.Empty(test.Results);
            Assert.True(test.SaveAll());

            var stored = await Lab.Restarted(test);
            stored.Recalculate();

            // Recalculation adds no results, and the store still returns exactly one data set
            // holding all 400 samples.
            Assert.Empty(stored.Results);
            Assert.Equal(400, Assert.Single(IoC.Get<IAppDataManager>().GetTestData(stored)).RawData.Count);
        }
    }
}
