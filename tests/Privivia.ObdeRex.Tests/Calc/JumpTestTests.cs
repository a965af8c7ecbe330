using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Privivia.ObdeRex.Domain.Interfaces.Repository;
using Privivia.ObdeRex.Domain.Interfaces.Tests;
using Privivia.ObdeRex.Tests.Net;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Entities.Units;
using Xunit;

namespace Privivia.ObdeRex.Tests.Calc
{
    /// <summary>
    /// Jumps on a contact mat: a stored test is recalculated from the mat's edges as the trigger
    /// unit delivered them ([timestamp, 1 = contact / 0 = take-off]).
    /// </summary>
    public class JumpTestTests
    {
        [Fact]
        public async Task DropJumpOnTheMatGivesContactFlightAndHeightAndATooLongContactIsSkipped()
        {
            using var link = await MatLink();
            // Standing on the mat, take-off 250 ms later, landing after 500 ms of flight; then a
            // second drop whose 700 ms contact is too long for a drop jump.
            var test = await LiveOnTheMat(link, TestConditionCode.Dj, (1000, 1), (1250, 0), (1750, 1), (3000, 1), (3700, 0), (4200, 1));

            var jump = Assert.IsType<JumpTestResult>(Assert.Single(test.Results));
            Assert.Equal(250, jump.ContactTime);
            Assert.Equal(500, jump.FlightTime);
            Assert.Equal(30.6f, jump.Height, 1);
        }

        [Fact]
        public async Task RepeatedJumpsOnTheMatAreScoredAfterTheFirst()
        {
            using var link = await MatLink();
            // Standing, then landings after 400, 350 and 300 ms flights with 200 ms contacts; live,
            // the first jump starts the series and is not scored.
            var test = await LiveOnTheMat(link, TestConditionCode.Rj, (1000, 1), (1200, 0), (1600, 1), (1800, 0), (2150, 1), (2350, 0), (2650, 1));

            Assert.Equal(new[] { 350f, 300f }, test.Results.Cast<JumpTestResult>().OrderBy(j => j.Start).Select(j => j.FlightTime));
        }

        [Fact]
        public async Task AJumpMarkedInvalidIsNoLongerABestJumpWhenTheSummaryIsRecalculated()
        {
            using var link = await MatLink();
            var test = await LiveOnTheMat(link, TestConditionCode.Rj, (1000, 1), (1200, 0), (1600, 1), (1800, 0), (2150, 1), (2350, 0), (2650, 1));
            var first = test.Results.Cast<JumpTestResult>().OrderBy(j => j.Start).First();
            first.Valid = false;
            test.CalculateResults();
            Assert.False(first.IsBestRsi || first.IsBestDri);
        }

        [Fact]
        public async Task FatigueIsMeasuredAgainstTheFirstThreeValidJumps()
        {
            await new AppBootstrapper().Start();
            var step = Lab.SeededStep(TypeOfTest.JumpTest, TestConditionCode.H, TriggerType.Manual, (UnitLink.MatMseId, UnitLink.MatMainboard));
            var test = new JumpTest((TestType)step.Template.TestType, step) { Person = Lab.Athlete(), Taken = DateTime.Now };
            // An invalid first jump, then valid jumps a second apart losing 1 cm each.
            test.Results.Add(new JumpTestResult(test) { Start = 0, Height = 50, ContactTime = 100, FlightTime = 300, Valid = false });
            for (var i = 0; i < 5; i++)
                test.Results.Add(new JumpTestResult(test) { Start = 1000 * (i + 1), Height = 30 - i, ContactTime = 200, FlightTime = 300 });

            test.CalculateResults();

            Assert.Equal(-100f / 29, test.FatigueJumpHeightPs, 3);
        }

        /// <summary> Mat records as the unit sends them: a count, then [?, edge, timestamp(4)] each. </summary>
        internal static byte[] Edges(params (int Timestamp, byte Edge)[] edges)
        {
            var bytes = new List<byte> { (byte)edges.Length };
            foreach (var (timestamp, edge) in edges)
            {
                bytes.Add(0);
                bytes.Add(edge);
                bytes.AddRange(BitConverter.GetBytes(timestamp));
            }

            return bytes.ToArray();
        }

        /// <summary> The program started with the simulated mat connected; the mat sends no edges of its own. </summary>
        internal static async Task<UnitLink> MatLink()
        {
            var link = new UnitLink();
            link.Simulator.DataRecord = (unit, sample) => new byte[] { 0 };
            return await link.StartAsync();
        }

        /// <summary>
        /// A jump test taken live on the simulated contact mat (the program started, the mat
        /// connected and chosen for the seeded template's unit), its edges fed to the mat's sensor,
        /// then stopped and saved.
        /// </summary>
        internal static async Task<JumpTest> LiveOnTheMat(UnitLink link, TestConditionCode condition, params (int Timestamp, byte Edge)[] edges)
        {
            Assert.True(await link.AllStored());
            var step = Lab.SeededStep(TypeOfTest.JumpTest, condition, TriggerType.Automatic, (UnitLink.MatMseId, UnitLink.MatMainboard));
            return await Lab.Live(step, link.Unit<IrMatUnit>(), (type, s) => new JumpTest(type, s), sensor => sensor.ProcessData(Edges(edges)));
        }

        [Fact]
        public async Task AStoredCounterMovementJumpRecalculatesToTheLiveJumpsAfterARestart()
        {
            ITestBase test;
            using (var link = await MatLink())
            {
                // Standing on the mat, then two jumps of 400 and 600 ms flight: the test keeps its
                // samples from the first take-off on.
                test = await LiveOnTheMat(link, TestConditionCode.Cmj, (1000, 1), (3000, 0), (3400, 1), (5000, 0), (5600, 1));
            }

            // A second recording of the mat, stored without samples, is passed over.
            var stored = await Lab.Restarted(test);
            Assert.True(IoC.Get<IAppDataManager>().Persist(new TestData(stored, stored.Data[0].TemplateUnit) { SampleRate = 1000 }));
            stored = await Lab.Restarted(test);
            stored.Recalculate();
            var recalculated = stored.Results.Cast<JumpTestResult>().Select(j => j.JumpTestResultId).ToList();

            stored = await Lab.Restarted(test);
            Assert.Equal(2, Jumps(test).Length);
            Assert.Equal(Jumps(test), Jumps(stored));
            Assert.Equal(recalculated, stored.Results.Cast<JumpTestResult>().OrderBy(j => j.Start).Select(j => j.JumpTestResultId));
            Assert.DoesNotContain(test.Results.Cast<JumpTestResult>().First().JumpTestResultId, recalculated);
        }

        internal static object[] Jumps(ITestBase test) =>
            test.Results.Cast<JumpTestResult>().OrderBy(j => j.Start).Select(j => (object)(j.Start, j.End, j.ContactTime, j.FlightTime, j.Height)).ToArray();
    }
}
