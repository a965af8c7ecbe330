using System;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Entities.Units;
using Privivia.ObdeRex.Domain.Interfaces.Repository;
using Privivia.ObdeRex.Tests.Net;
using Xunit;

namespace Privivia.ObdeRex.Tests.Calc
{
    /// <summary>
    /// Contacts on the simulated contact mat under the seeded CT condition, taken live
    /// ([timestamp, 1 = falling (contact) / 0 = rising (release)]), then recalculated from the
    /// stored edges after a restart; the recalculated results stay stored.
    /// </summary>
    public class ContactTimeTests
    {
        [Fact]
        public async Task ContactsGiveTimesFrequencyAndAverageAndAContactUnderTheMinimumIsDropped()
        {
            ContactTimeTest test;
            using (var link = await JumpTestTests.MatLink())
            {
                var step = Lab.SeededStep(TypeOfTest.ContactTimeTest, TestConditionCode.Ct, TriggerType.Automatic, (UnitLink.MatMseId, UnitLink.MatMainboard));
                step.Template.SetProperty("MinContactTime", "50");
                test = await Lab.Live(step, link.Unit<IrMatUnit>(), (type, s) => new ContactTimeTest(type, s), mat =>
                    mat.ProcessData(JumpTestTests.Edges((1000, 1), (1200, 0), (1500, 1), (1530, 0), (2000, 1), (2250, 0))));
                test.CalculateResults();
                Scored(test);
            }

            // Stored, read back after a restart and recalculated from the mat's edges.
            var stored = (ContactTimeTest)await Lab.Restarted(test);
            stored.Recalculate();
            stored.CalculateResults();
            Scored(stored);
            var recalculated = Ids(stored);
            Assert.DoesNotContain(((ContactTimeTestResult)test.Results[0]).ContactTimeTestResultId, recalculated);

            // A test taken next in the same program session is stored too.
            var manualStep = Lab.SeededStep(TypeOfTest.ManualTest, TestConditionCode.MuscleFunction, TriggerType.Manual);
            var manual = new ManualTest((TestType)manualStep.Template.TestType, manualStep) { Person = Lab.Athlete() };
            manual.Start();
            await manual.Stop();
            manual.SaveAll();

            // After another restart the recalculated results are the stored ones.
            var again = (ContactTimeTest)await Lab.Restarted(test);
            again.CalculateResults();
            Scored(again);
            Assert.Equal(recalculated, Ids(again));
            Assert.Single(IoC.Get<IAppDataManager>().GetTestResults(IoC.Get<IAppDataManager>().GetTest(manual.TestId)));
        }

        private static int[] Ids(ContactTimeTest test) =>
            test.Results.Cast<ContactTimeTestResult>().Select(c => c.ContactTimeTestResultId).OrderBy(i => i).ToArray();

        private static void Scored(ContactTimeTest test)
        {
            var contacts = test.Results.Cast<ContactTimeTestResult>().OrderBy(c => c.RunningNumber).ToList();
            Assert.Equal(new[] { 200, 250 }, contacts.Select(c => c.ContactTime));
            Assert.Equal(new[] { 0, 1000 }, contacts.Select(c => c.Time));
            Assert.Equal(1.25, test.TotalTime, 3);
            Assert.Equal(1.6, test.Frequency, 3);
            Assert.Equal(225, test.AverageContactTime);
        }
    }
}
