using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Person;
using Privivia.ObdeRex.Domain.Entities.Template;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Interfaces.Repository;
using Xunit;

namespace Privivia.ObdeRex.Tests.Calc
{
    /// <summary>
    /// A gait-phases test on two IMU units, one on each foot, analysed through the gait-phase
    /// libraries (stubs/Gph, loaded through stubs/kernel32 here).
    /// </summary>
    public class GaitPhasesTests
    {
        private const int Rate = 200, Cycle = 200;

        [Fact]
        public async Task WalkingGivesGaitCyclesAndAStandingRecordingNone()
        {
            await new AppBootstrapper().Start();
            var dataManager = IoC.Get<IAppDataManager>();
            var template = new Template(0)
            {
                Name = "Gait",
                TestType = dataManager.GetTestType((int)TypeOfTest.GaitPhasesTest),
                Condition = dataManager.GetTestCondition((int)TestConditionCode.Gait),
                Trigger = new TestTrigger { TriggerType = TriggerType.Manual },
            };
            var feet = new[] { "Left foot", "Right foot" }.Select(name =>
                new TemplateUnit { UnitType = dataManager.GetUnitType(4, 0), Name = name, IsPrimary = true, Template = template }).ToList();
            feet.ForEach(template.AddTemplateUnit);
            dataManager.TemplateSave(template);
            var step = dataManager.GetProtocol(1).Steps.Cast<TemplateProtocolStep>().Single(s => s.Template == template);
            var person = new Person(0) { FirstName = "Eva", LastName = "Moen" };
            person.Save();

            GaitPhasesTest Recorded(int steps)
            {
                var test = new GaitPhasesTest((TestType)template.TestType, step) { Person = person, Taken = DateTime.Now };
                for (var foot = 0; foot < 2; foot++)
                {
                    var data = new TestData(test, feet[foot]) { SampleRate = Rate };
                    for (var i = 0; i < 300 + steps * Cycle; i++)
                        data.RawData[i] = Sample(i, i - 200 - foot * Cycle / 2, steps);
                    test.Data.Add(data);
                }
                return test;
            }

            // Six steps a foot, 1 s each, the right foot half a cycle behind the left.
            var walk = Recorded(6);
            Assert.True(walk.SaveAll());
            var cycles = walk.GetAllGaitCycles();
            var result = Assert.IsType<GaitPhasesTestResult>(Assert.Single(walk.Results));

            // The first step of each foot comes before the analysis starts and the last ones
            // after its end; a cycle counts the samples that repeat the phase before them (196).
            Assert.Equal(6, cycles.Count);
            Assert.Equal(3, cycles.Count(c => c.Side == TestSide.Left));
            Assert.All(cycles, c =>
            {
                Assert.Equal(0.98, c.CycleTime, 6);
                Assert.InRange(c.MeanSwing, 35, 40);
                Assert.Equal(100, c.MeanSwing + c.MeanStance, 6);
                Assert.InRange(c.MeanDoubleSupport, 10, 30);
                Assert.True(c.SwingDistance > 0);
            });
            Assert.Equal(6, result.Steps);
            Assert.Equal(6 / (6 * 0.98) * 60, result.Cadence, 6);
            Assert.Equal(cycles.Average(c => c.MeanSwing), result.SwingTime, 6);
            Assert.Equal(0, result.SwingGa, 6);
            Assert.True(result.Velocity > 0);

            // Standing still: no foot leaves its flat phase, so there is no cycle; the result
            // divides by no cycles.
            var standing = Recorded(0);
            Assert.Empty(standing.GetAllGaitCycles());
            Assert.True(standing.SaveAll());
            var none = Assert.IsType<GaitPhasesTestResult>(Assert.Single(standing.Results));
            Assert.Equal(0, none.Steps);
            Assert.True(double.IsNaN(none.SwingTime));
        }

        /// <summary>
        /// A foot's IMU row (index, acceleration m/s², rate °/s as ImuSensor stores them) at sample
        /// t of its walk, t 0 being the heel strike ending a step: the foot rolls onto its sole
        /// (0-8 % of the cycle), stays flat, lifts its heel (40-60 %) and swings forward with the
        /// body (60-100 %), pitching about y; before its first heel lift and after its last heel
        /// strike it stands still.
        /// </summary>
        private static object[] Sample(int index, int t, int steps)
        {
            var u = (t % Cycle + Cycle) % Cycle / (double)Cycle;
            var moving = t >= 0.4 * Cycle - Cycle && t < 0.08 * Cycle + (steps - 1) * Cycle && steps > 0;
            double pitch = 0, forward = 0;
            if (moving && u < 0.08)
                pitch = -120 * Math.Sin(Math.PI * u / 0.08);
            else if (moving && u >= 0.4 && u < 0.6)
                pitch = -200 * Math.Sin(Math.PI * (u - 0.4) / 0.2);
            else if (moving && u >= 0.6)
            {
                pitch = 350 * Math.Sin(Math.PI * (u - 0.6) / 0.4);
                forward = 15 * Math.Sin(2 * Math.PI * (u - 0.6) / 0.4);
            }

            return new object[] { index, (float)forward, 0f, 9.81f, 0f, (float)pitch, 0f };
        }
    }
}
