using System;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Sensors;
using Privivia.ObdeRex.Domain.Entities.Sensors.SoftSensors;
using Privivia.ObdeRex.Domain.Entities.Template;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Entities.Units;
using Privivia.ObdeRex.Domain.Interfaces.Repository;
using Privivia.ObdeRex.Domain.Interfaces.Tests;
using Privivia.ObdeRex.Tests.Net;
using Xunit;

namespace Privivia.ObdeRex.Tests.Calc
{
    /// <summary>
    /// Double poling on force poles: each pole is the seeded force-pole unit type of the poling test
    /// type, made of a force unit and an IMU; the pole sensor takes their samples (200 Hz).
    /// </summary>
    public class PolingTests
    {
        [Fact]
        public async Task PushesOnBothPolesGiveTheirForcesAndDurations()
        {
            await new AppBootstrapper().Start();
            var dataManager = IoC.Get<IAppDataManager>();
            var step = Lab.SeededStep(TypeOfTest.PolingTest, TestConditionCode.InclinedSkiing, TriggerType.Manual);
            var poles = new[] { BodySide.Left, BodySide.Right }.Select(side =>
            {
                var pole = new CombinedTemplateUnit
                {
                    CombinedUnitType = ((TestType)step.Template.TestType).CombinedUnitTypes.Single(),
                    IsPrimary = true, Side = side, Template = step.Template,
                };
                foreach (var (mseId, unit) in new (byte, Unit)[] { (14, new FcwUnit()), (4, new ImuUnit()) })
                {
                    unit.UnitType = dataManager.GetUnitType(mseId, 0);
                    pole.TemplateUnits.Add(new TemplateUnit { UnitType = unit.UnitType, PreferredUnit = unit, Template = step.Template });
                }
                pole.CreateSensor();
                step.Template.CombinedUnitTypes.Add(pole);
                return pole;
            }).ToList();
            var test = new PolingTest((TestType)step.Template.TestType, step) { Person = Lab.Athlete() };
            test.UnitTypesList = poles.SelectMany(p => p.TemplateUnits).ToList();
            Assert.Equal(TestStartResult.NoError, test.Start());
            Assert.True(await UnitLink.Until(() => poles.All(p => Lab.Attached((Sensor)p.PreferredSensor))));

            // Three pushes a second apart: a half sine of 300 ms to 200 N on the left and 150 N on
            // the right, the IMU upright and still.
            for (var t = 1000; t < 4600; t += 5)
                foreach (var (pole, peak) in poles.Zip(new[] { 200f, 150f }))
                {
                    var sensor = (ForcePoleSensor)pole.PreferredSensor;
                    var phase = (t - 1000) % 1000;
                    sensor.ProcessSensorData(new object[] { t, phase < 300 ? peak * (float)Math.Sin(Math.PI * phase / 300) : 0f }, (Sensor)pole.TemplateUnits[0].PreferredSensor);
                    sensor.ProcessSensorData(new object[] { t, 0f, 0f, 1f, 0f, 0f, 0f }, (Sensor)pole.TemplateUnits[1].PreferredSensor);
                }
            await test.Stop();

            // Each push from its first sample over 10 N to its first below: peak, mean (2/π of the
            // peak), impulse (mean × duration, N·s), forward force as the force (pole upright).
            var pushes = test.Results.Cast<PolingTestResult>().ToList();
            Assert.Equal(new[] { 1, 2, 3 }, pushes.Select(p => p.Number));
            Assert.All(pushes, p =>
            {
                Assert.Equal((200f, 295, 127.3, 37.5), (p.ForceLeftPeak, p.PushOffDurationLeft, Math.Round(p.ForceLeftAvg, 1), Math.Round(p.ForceLeft, 1)));
                Assert.Equal((150f, 285, 98.6, 28.0), (p.ForceRightPeak, p.PushOffDurationRight, Math.Round(p.ForceRightAvg, 1), Math.Round(p.ForceRight, 1)));
                Assert.Equal(100, p.FfIndexLeft);
            });
        }
    }
}
