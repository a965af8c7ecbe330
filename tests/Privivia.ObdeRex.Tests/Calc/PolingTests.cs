using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Caliburn.Micro;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Events.EventArgs;
using Privivia.ObdeRex.Domain.Entities.Events.EventHandlers;
using Privivia.ObdeRex.Domain.Entities.Sensors;
using Privivia.ObdeRex.Domain.Entities.Template;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Entities.Units;
using Privivia.ObdeRex.Domain.Interfaces.Repository;
using Privivia.ObdeRex.Domain.Interfaces.Sensors;
using Privivia.ObdeRex.Domain.Interfaces.Template;
using Privivia.ObdeRex.Domain.Interfaces.Tests;
using Privivia.ObdeRex.Domain.Interfaces.Units;
using Privivia.ObdeRex.Tests.Net;
using Xunit;

namespace Privivia.ObdeRex.Tests.Calc
{
    /// <summary>
    /// Double poling on force poles: each pole is the seeded force-pole unit type of the poling test
    /// type, made of an enrolled force unit and IMU; the pole sensor takes their samples (200 Hz).
    /// The template is saved with its poles, and the test stored, read back after a restart and
    /// recalculated from the stored samples of the units.
    /// </summary>
    public class PolingTests
    {
        [Theory, InlineData(false), InlineData(true)]
        public async Task PushesOnTheForcePolesOfASavedTemplateAreStoredReadBackAndRecalculatedAfterARestart(bool lastLeftPushUnpaired)
        {
            PolingTest test;
            (BodySide, string)[] poleUnits;
            using (var link = new UnitLink())
            {
                for (byte port = 3; port < 7; port++)
                    link.Simulator.AddUnit("Pole", port % 2 == 1 ? (byte)14 : (byte)4, 0, port);
                link.Simulator.DataRecord = (unit, sample) => new byte[] { 0 };
                await link.StartAsync();
                var step = Lab.SeededStep(TypeOfTest.PolingTest, TestConditionCode.InclinedSkiing, TriggerType.Manual);
                var units = new IUnit[][] { link.NetProxy.Units.OfType<FcwUnit>().ToArray(), link.NetProxy.Units.OfType<ImuUnit>().ToArray() };
                var poles = new[] { BodySide.Left, BodySide.Right }.Select(side =>
                {
                    var pole = new CombinedTemplateUnit
                    {
                        CombinedUnitType = ((TestType)step.Template.TestType).CombinedUnitTypes.Single(),
                        IsPrimary = true, Side = side, Template = step.Template,
                    };
                    foreach (var unit in units)
                        pole.TemplateUnits.Add(new TemplateUnit { UnitType = unit[0].UnitType, CombinedTempUnit = pole, PartialUnit = true, IsPrimary = true });
                    pole.CreateSensor();
                    step.Template.CombinedUnitTypes.Add(pole);
                    return pole;
                }).ToList();
                IoC.Get<IAppDataManager>().TemplateSave(step.Template);
                // The user picks a force unit and an IMU for each pole of the saved template.
                foreach (var (pole, i) in poles.Select((p, i) => (p, i)))
                    foreach (var (templateUnit, unit) in pole.TemplateUnits.Cast<TemplateUnit>().Zip(units))
                        templateUnit.PreferredUnit = unit[i];
                poleUnits = PoleUnits(poles);
                test = new PolingTest((TestType)step.Template.TestType, step) { Person = Lab.Athlete(), Taken = DateTime.Now };
                test.UnitTypesList = step.Template.UnitTypes;
                Assert.Equal(TestStartResult.NoError, test.Start());
                Assert.True(await UnitLink.Until(() => poles.All(p => Lab.Attached((Sensor)p.PreferredSensor))));

                // Four pushes a second apart, as the units' sensors give them: a half sine of 250 ms
                // to 240 N on the left and 180 N on the right, the IMU upright and still; maybe a
                // fifth push on the left pole alone, left unpaired when the test stops.
                for (var t = 1000; t < (lastLeftPushUnpaired ? 5600 : 4600); t += 5)
                    foreach (var (pole, peak) in poles.Zip(new[] { 240f, t < 4600 ? 180f : 0f }))
                    {
                        var phase = (t - 1000) % 1000;
                        Raise(pole.TemplateUnits[0].PreferredSensor, t, phase < 250 ? peak * (float)Math.Sin(Math.PI * phase / 250) : 0f);
                        Raise(pole.TemplateUnits[1].PreferredSensor, t, 0f, 0f, 1f, 0f, 0f, 0f);
                    }
                await test.Stop();
                Assert.True(test.SaveAll());
            }

            // Each push from its first sample over 10 N to its first below: peak, duration, mean,
            // impulse (mean × duration, N·s), forward force as the force (pole upright).
            var live = Pushes(test);
            Assert.Equal(new[] { 1, 2, 3, 4 }, live.Select(p => p.Number));
            Assert.All(live, p => Assert.Equal((240f, 245, 152.74, 37.35, 180f, 245, 114.55, 28.01),
                (p.ForceLeftPeak, p.PushOffDurationLeft, p.LeftAvg, p.Left, p.ForceRightPeak, p.PushOffDurationRight, p.RightAvg, p.Right)));

            var stored = (PolingTest)await Lab.Restarted(test);
            Assert.Equal(poleUnits, PoleUnits(stored.ProtocolStep.Template.CombinedUnitTypes));
            Assert.Equal(live, Pushes(stored));

            // Recalculated from the stored samples: the same pushes, as new results that are stored.
            var ids = Ids(stored);
            stored.Recalculate();
            Assert.Equal(live, Pushes(stored));
            Assert.Empty(Ids(stored).Intersect(ids));
            var again = (PolingTest)await Lab.Restarted(test);
            Assert.Equal(live, Pushes(again));
            Assert.Equal(Ids(stored), Ids(again));
        }

        [Fact]
        public async Task ATestWithoutPushesIsSaved()
        {
            await new AppBootstrapper().Start();
            var step = Lab.SeededStep(TypeOfTest.PolingTest, TestConditionCode.InclinedSkiing, TriggerType.Manual);
            var test = new PolingTest((TestType)step.Template.TestType, step) { Person = Lab.Athlete(), Taken = DateTime.Now };

            Assert.True(test.SaveAll());
            Assert.NotNull(await Lab.Restarted(test));
        }

        [Fact]
        public async Task CopyingATestPutsTheNewIdsOfItsPoleUnitsIntoItsDataStructureOnce()
        {
            await new AppBootstrapper().Start();
            var dataManager = IoC.Get<IAppDataManager>();
            var step = Lab.SeededStep(TypeOfTest.PolingTest, TestConditionCode.InclinedSkiing, TriggerType.Manual);
            var pole = new CombinedTemplateUnit
            {
                CombinedUnitType = ((TestType)step.Template.TestType).CombinedUnitTypes.Single(), IsPrimary = true, Side = BodySide.Left, Template = step.Template,
            };
            foreach (var mseId in new byte[] { 14, 4 })
                pole.TemplateUnits.Add(new TemplateUnit { UnitType = dataManager.GetUnitType(mseId, 0), CombinedTempUnit = pole, PartialUnit = true, IsPrimary = true });
            step.Template.CombinedUnitTypes.Add(pole);
            dataManager.TemplateSave(step.Template);
            // The pole's units are copies of units 5 and 55 of the template the test was taken on.
            var (force, imu) = (pole.TemplateUnits.Cast<TemplateUnit>().First(), pole.TemplateUnits.Cast<TemplateUnit>().Last());
            (force.OldId, imu.OldId) = (5, 55);
            var test = new PolingTest((TestType)step.Template.TestType, step) { Person = Lab.Athlete(), Taken = DateTime.Now };
            test.Data.Add(new MultiTestData(test, pole) { DataStructure = "5_0_1,55_0_2" });

            var copy = test.Copy(new TestCopyContext { Template = step.Template });

            Assert.Equal($"{force.Id}_0_1,{imu.Id}_0_2", copy.Data.Single().DataStructure);
        }

        /// <summary> A sample of a unit's sensor, raised to the test and the pole sensor listening to it. </summary>
        private static void Raise(ISensor sensor, params object[] sample) =>
            ((DataReceivedEventHandler)typeof(Sensor).GetField("DataReceived", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(sensor))(
                new DataReceivedEventArgs { Data = sample, Sensor = sensor, ShouldPlot = true, ShouldSave = true });

        private static int[] Ids(PolingTest test) => test.Results.Cast<PolingTestResult>().Select(p => p.PolingTestResultId).OrderBy(i => i).ToArray();

        /// <summary> Each pole's side with the ids of its units, left first. </summary>
        private static (BodySide, string)[] PoleUnits(IEnumerable<ITemplateUnit> poles) =>
            poles.OrderBy(p => p.Side).Select(p => (p.Side, string.Join(",", p.TemplateUnits.Select(u => u.PreferredUnit.UnitId)))).ToArray();

        private static (int Number, float ForceLeftPeak, int PushOffDurationLeft, double LeftAvg, double Left, float ForceRightPeak, int PushOffDurationRight, double RightAvg, double Right)[] Pushes(PolingTest test) =>
            test.Results.Cast<PolingTestResult>().OrderBy(p => p.Number).Select(p => (p.Number, p.ForceLeftPeak, p.PushOffDurationLeft,
                Math.Round(p.ForceLeftAvg, 2), Math.Round(p.ForceLeft, 2), p.ForceRightPeak, p.PushOffDurationRight, Math.Round(p.ForceRightAvg, 2), Math.Round(p.ForceRight, 2))).ToArray();
    }
}
