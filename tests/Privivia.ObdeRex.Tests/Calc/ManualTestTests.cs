/*
 * Runs ManualTest on a seeded MuscleFunction template through Start, a real wait, Stop and
 * SaveAll, and checks the stored ManualTestResult. Each test begins with a fresh AppBootstrapper
 * start. Other cases check that an oversized comment makes SaveAll report failure, and that
 * copying a saved test leaves the original result on the original test.
 */
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Interfaces.Repository;
using Xunit;

namespace Privivia.ObdeRex.Tests.Calc
{
    /// <summary>
    /// A manual test is started and stopped by hand; its result is the time it was held.
    /// </summary>
    public class ManualTestTests
    {
        [Fact]
        public async Task HeldTestsGiveTheTimesTheyWereHeldAsResults()
        {
            await new AppBootstrapper().Start();
            var step = Lab.SeededStep(TypeOfTest.ManualTest, TestConditionCode.MuscleFunction, TriggerType.Manual);
            var person = Lab.Athlete();
            // The array's values are not read here; it only yields two tests for one athlete, and
            // the hold times are paired in by the Zip below.
            var tests = new[] { 1300, 2600 }.Select(_ => new ManualTest((TestType)step.Template.TestType, step) { Person = person }).ToList();
            foreach (var (test, held) in tests.Zip(new[] { 1300, 2600 }))
            {
                test.Start();
                await Task.Delay(held);
                await test.Stop();
                test.SaveAll();
            }

            // A second start makes the results below come back through the data manager by TestId,
            // not from the tests held in memory.
            await new AppBootstrapper().Start();
            var times = tests.Select(t => IoC.Get<IAppDataManager>().GetTestResults(IoC.Get<IAppDataManager>().GetTest(t.TestId))
                .Cast<ManualTestResult>().Single().End).ToList();
            // Each range allows up to 150 ms above the delay, e.g. 1300 to 1450, for the time the
            // start, stop and wait add.
            Assert.InRange(times[0], 1300, 1450);
            Assert.InRange(times[1], 2600, 2750);
        }

        [Fact]
        public async Task ATestWhoseRowFailsToSaveIsReportedAsNotSaved()
        {
            await new AppBootstrapper().Start();
            var step = Lab.SeededStep(TypeOfTest.ManualTest, TestConditionCode.MuscleFunction, TriggerType.Manual);
            // A comment longer than the 1500 characters the test row holds.
            var test = new ManualTest((TestType)step.Template.TestType, step) { Person = Lab.Athlete(), Comment = new string('x', 1501) };
            // No wait between Start and Stop; the expected failure comes from the comment's length
            // when saving.
            test.Start();
            await test.Stop();
            // SaveAll reports the refused row by returning false, and the test goes on, so no
            // exception reaches here.
            Assert.False(test.SaveAll());
        }

        [Fact]
        public async Task CopyingAHeldTestLeavesItsResultWithIt()
        {
            await new AppBootstrapper().Start();
            var step = Lab.SeededStep(TypeOfTest.ManualTest, TestConditionCode.MuscleFunction, TriggerType.Manual);
            var test = new ManualTest((TestType)step.Template.TestType, step) { Person = Lab.Athlete() };
            test.Start();
            await Task.Delay(300);
            await test.Stop();
            test.SaveAll();
            var result = (ManualTestResult)test.Results.Single();
            var id = result.ManualTestResultId;

            var copy = test.Copy(new TestCopyContext { Template = step.Template });

            // The original result keeps both its test and its id, while the copy's stored result
            // points at the copy.
            Assert.Same(test, result.Test);
            Assert.Equal(id, result.ManualTestResultId);
            Assert.Same(copy, IoC.Get<IAppDataManager>().GetTestResults(copy).Single().Test);
        }
    }
}
