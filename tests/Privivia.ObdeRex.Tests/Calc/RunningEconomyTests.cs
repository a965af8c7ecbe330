/*
 * Runs a treadmill test live on the simulated contact mat by feeding landing edges through the
 * grid's trigger sensor. It checks the strides computed on stop, saves the test, reloads it after
 * a restart and checks that recalculation gives the same strides. The template's contact-grid
 * property and its preferred unit are set before the test starts, because the sensor the test
 * attaches to comes from that preferred unit.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Sensors;
using Privivia.ObdeRex.Domain.Entities.Template;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Entities.Units;
using Privivia.ObdeRex.Domain.Interfaces.Tests;
using Privivia.ObdeRex.Tests.Net;
using Xunit;

namespace Privivia.ObdeRex.Tests.Calc
{
    /// <summary>
    /// Running on a treadmill at 12 km/h over the contact grid (the simulated mat, chosen in the
    /// template as the grid in use): eight landings 400 ms apart with 250 ms contact.
    /// </summary>
    public class RunningEconomyTests
    {
        [Fact]
        public async Task TreadmillRunKeepsItsStridesAfterStopAndAfterARestartsRecalculation()
        {
            RunningEconomyTest test;
            using (var link = new UnitLink())
            {
                link.Simulator.DataRecord = (unit, sample) => new byte[] { 0 };
                await link.StartAsync();
                // The seeded step refers to the mat's unit type, so the test goes on only once the
                // link reports every unit stored.
                Assert.True(await link.AllStored());
                var step = Lab.SeededStep(TypeOfTest.RunningEconomyTest, TestConditionCode.Tma, TriggerType.Manual, (UnitLink.MatMseId, UnitLink.MatMainboard));
                step.Template.SetProperty("ContactGridInUse", "True");
                var grid = (TemplateUnit)step.Template.UnitTypes[0];
                grid.PreferredUnit = link.Unit<IrMatUnit>();
                test = new RunningEconomyTest((TestType)step.Template.TestType, step) { Person = Lab.Athlete(), Taken = DateTime.Now, Velocity = 12 };
                test.UnitTypesList = step.Template.UnitTypes;
                var sensor = (TriggerSensor)grid.PreferredSensor;

                Assert.Equal(TestStartResult.NoError, test.Start());
                Assert.True(SpinWait.SpinUntil(() => Lab.Attached(sensor), 5000));
                // These are the edges of eight contacts, rising at 1000 + 400·i ms and falling 250
                // ms later. Eight landings bound seven strides.
                sensor.ProcessData(JumpTestTests.Edges(Enumerable.Range(0, 8)
                    .SelectMany(i => new[] { (1000 + 400 * i, (byte)1), (1250 + 400 * i, (byte)0) }).ToArray()));
                await test.Stop();
                Assert.Equal(Expected, Strides(test));
                Assert.True(test.SaveAll());
            }

            var stored = await Lab.Restarted(test);
            stored.Recalculate();
            Assert.Equal(Expected, Strides(stored));
        }

        /// <summary> Seven strides, 400 ms apart: 250 ms contact, 150 ms flight, 1.333 m at 3.333 m/s. </summary>
        private static readonly object[] Expected = Enumerable.Range(0, 7).Select(i => (object)(400 * i, 250f, 150f, 1.333, 3.333)).ToArray();

        /// <summary>
        /// Each stride becomes a boxed tuple with step length and velocity rounded to three
        /// decimals, ordered by start, so it compares equal to Expected. For example, 12 km/h is
        /// 3.333 m/s, and 3.333 m/s × 0.4 s gives 1.333 m.
        /// </summary>
        private static object[] Strides(ITestBase test) => test.Results.Cast<RunningEconomyTestResult>().OrderBy(r => r.Start)
            .Select(r => (object)(r.Start, r.ContactTime, r.FlightTime, Math.Round(r.StepLength, 3), Math.Round(r.Velocity, 3))).ToArray();
    }
}
