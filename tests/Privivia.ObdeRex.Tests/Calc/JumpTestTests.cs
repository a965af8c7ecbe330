using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using Privivia.ObdeRex.Domain.Interfaces.Repository;
using Privivia.ObdeRex.Domain.Interfaces.Tests;
using Privivia.ObdeRex.Domain.Entities.Template;
using Privivia.ObdeRex.Tests.Net;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Person;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Entities.Sensors;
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
        internal static JumpTest StoredJumpTest(TestConditionCode condition, string code, params object[][] edges)
        {
            Lab.Services();
            var mat = Lab.Unit(9, nameof(TriggerUnit));
            var test = new JumpTest(Lab.Type(TypeOfTest.JumpTest), Lab.Step(TypeOfTest.JumpTest, condition, code, TriggerType.Automatic, mat));
            Lab.Set(test, nameof(TestBase.TestId), 7);
            test.Person = new Person(1);
            test.Person.Biometrics.Add(new Biometrics { DateAndTime = new DateTime(2026, 1, 1), Weight = 75 });
            Lab.Stored(test, mat, edges);
            return test;
        }

        [Fact]
        public void DropJumpOnTheMatGivesContactFlightHeightAndRsiAndATooLongContactIsSkipped()
        {
            Lab.Services();
            var mat = Lab.Unit(9, nameof(TriggerUnit));
            var unit = Lab.Connect<TriggerUnit>(mat);
            var step = Lab.Step(TypeOfTest.JumpTest, TestConditionCode.Dj, "DJ", TriggerType.Automatic, mat);
            var test = new JumpTest(Lab.Type(TypeOfTest.JumpTest), step) { Person = new Person(1), DropHeight = 40 };
            test.UnitTypesList = step.Template.UnitTypes;
            var sensor = (TriggerSensor)unit.Sensors[0];

            Assert.Equal(TestStartResult.NoError, test.Start());
            Assert.True(SpinWait.SpinUntil(() => Lab.Attached(sensor), 5000));
            // Standing on the mat, take-off 250 ms later, landing after 500 ms of flight; then a
            // second drop whose 700 ms contact is too long for a drop jump.
            sensor.ProcessData(Edges((1000, 1), (1250, 0), (1750, 1), (3000, 1), (3700, 0), (4200, 1)));

            var jump = Assert.IsType<JumpTestResult>(Assert.Single(test.Results));
            Assert.Equal(250, jump.ContactTime);
            Assert.Equal(500, jump.FlightTime);
            Assert.Equal(30.6f, jump.Height, 1);
            Assert.Equal(40, jump.DropHeight);
            Assert.Equal(122, jump.HcIndex);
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

        /// <summary>
        /// A jump test taken live on the simulated contact mat (the program started, the mat
        /// connected and chosen for the seeded template's unit), its edges fed to the mat's sensor,
        /// then stopped and saved.
        /// </summary>
        internal static async Task<JumpTest> LiveOnTheMat(UnitLink link, TestConditionCode condition, params (int Timestamp, byte Edge)[] edges)
        {
            Assert.True(await UnitLink.Until(() => link.Unit<IrMatUnit>() != null));
            var step = Lab.SeededStep(TypeOfTest.JumpTest, condition, TriggerType.Automatic, (UnitLink.MatMseId, UnitLink.MatMainboard));
            var mat = (TemplateUnit)step.Template.UnitTypes[0];
            mat.PreferredUnit = link.Unit<IrMatUnit>();
            var test = new JumpTest((TestType)step.Template.TestType, step) { Person = Lab.Athlete(), Taken = DateTime.Now };
            test.UnitTypesList = step.Template.UnitTypes;
            var sensor = (TriggerSensor)mat.PreferredSensor;

            Assert.Equal(TestStartResult.NoError, test.Start());
            Assert.True(SpinWait.SpinUntil(() => Lab.Attached(sensor), 5000));
            sensor.ProcessData(Edges(edges));
            await test.Stop();
            Assert.True(test.SaveAll());
            return test;
        }

        [Fact]
        public async Task AStoredCounterMovementJumpRecalculatesToTheLiveJumpsAfterARestart()
        {
            ITestBase test;
            using (var link = new UnitLink())
            {
                // The mat sends no edges of its own.
                link.Simulator.DataRecord = (unit, sample) => new byte[] { 0 };
                await link.StartAsync();
                // Standing on the mat, then two jumps of 450 and 400 ms flight: the test keeps its
                // samples from the first take-off on.
                test = await LiveOnTheMat(link, TestConditionCode.Cmj, (1000, 1), (3000, 0), (3450, 1), (5000, 0), (5400, 1));
            }

            await new AppBootstrapper().Start();
            var stored = IoC.Get<IAppDataManager>().GetTest(test.TestId);
            stored.Recalculate();
            var recalculated = stored.Results.Cast<JumpTestResult>().Select(j => j.JumpTestResultId).ToList();

            await new AppBootstrapper().Start();
            stored = IoC.Get<IAppDataManager>().GetTest(test.TestId);
            Assert.Equal(2, Jumps(test).Length);
            Assert.Equal(Jumps(test), Jumps(stored));
            Assert.Equal(recalculated, stored.Results.Cast<JumpTestResult>().OrderBy(j => j.Start).Select(j => j.JumpTestResultId));
            Assert.DoesNotContain(test.Results.Cast<JumpTestResult>().First().JumpTestResultId, recalculated);
        }

        private static object[] Jumps(ITestBase test) =>
            test.Results.Cast<JumpTestResult>().OrderBy(j => j.Start).Select(j => (object)(j.Start, j.FlightTime, j.Height)).ToArray();
    }
}
