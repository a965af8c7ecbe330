using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Person;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Entities.Units;
using Privivia.ObdeRex.Tests.Net;
using Xunit;

namespace Privivia.ObdeRex.Tests.Calc
{
    /// <summary>
    /// A 30 m sprint profile (LFV) through LaserCalc and ForceVelocitySprint from the laser's
    /// samples (100 Hz, [timestamp, distance in mm, velocity, force]): taken live on the simulated
    /// laser under the seeded LFV condition and recalculated after a restart, or recalculated from
    /// stored samples, which also serve acceleration-deceleration (ADA) and approach (RUS) runs.
    /// </summary>
    public class LaserSprintTests
    {
        private static SpeedTest Recalculated(Func<double, double> metresAfterStart, TestConditionCode condition = TestConditionCode.Lfv,
            int samples = 600, int interval = 10)
        {
            Lab.Services();
            var laser = Lab.Unit(12, nameof(LaserUnit));
            var step = Lab.Step(TypeOfTest.SingleSprintTest, condition, condition.ToString().ToUpper(), TriggerType.Automatic, laser);
            step.Template.SetProperty("TotalDistance", "30");
            var test = new SpeedTest(Lab.Type(TypeOfTest.SingleSprintTest), step);
            Lab.Set(test, nameof(TestBase.TestId), 7);
            test.Person = new Person(1);
            test.Person.Biometrics.Add(new Biometrics { DateAndTime = new DateTime(2026, 1, 1), Weight = 75, Height = 180 });
            // Standing on the start line (the laser's offset taken off) for a second, then running off
            // at 11000.
            Lab.Stored(test, laser, Enumerable.Range(0, samples).Select(i => 10000 + i * interval).Select(t =>
                new object[] { t, (int)Math.Round(1000 * metresAfterStart(Math.Max(0, t - 11000) / 1000.0)), 0f, 0f }), 100);
            test.Recalculate();
            return test;
        }

        [Fact]
        public async Task SprintGivesPeakVelocityTimeOverThirtyMetresAndTheModelsTopSpeed()
        {
            SpeedTest test;
            using (var link = await JumpTestTests.MatLink())
            {
                var step = Lab.SeededStep(TypeOfTest.SingleSprintTest, TestConditionCode.Lfv, TriggerType.Automatic, (UnitLink.LaserMseId, UnitLink.LaserMainboard));
                step.Template.SetProperty("TotalDistance", "30");
                step.Template.SetProperty("StartMode", ((int)StartModes.SprintStartBasic).ToString());
                test = await Lab.Live(step, link.Unit<LaserUnit>(), (type, s) => new SpeedTest(type, s), sensor =>
                {
                    // Standing on the start line for a second, then running off at 11000 on the
                    // usual sprint model: top speed 9 m/s, reached with a time constant of 1.2 s.
                    // 20 readings a packet, as the laser sends them: a count, then
                    // [timestamp(4), distance(4)] each.
                    for (var first = 10000; first < 16000; first += 200)
                    {
                        var packet = new List<byte> { 20 };
                        for (var t = first; t < first + 200; t += 10)
                        {
                            var run = Math.Max(0, t - 11000) / 1000.0;
                            packet.AddRange(BitConverter.GetBytes(t));
                            packet.AddRange(BitConverter.GetBytes((int)Math.Round(9000 * (run - 1.2 * (1 - Math.Exp(-run / 1.2))))));
                        }

                        sensor.ProcessData(packet.ToArray());
                    }
                });

                Scored(test);
            }

            // Stored, read back after a restart and recalculated from the laser's samples.
            var stored = (SpeedTest)await Lab.Restarted(test);
            stored.Recalculate();
            Scored(stored);
            Assert.NotEqual(Basic(test).SpeedTestResultId, Basic(stored).SpeedTestResultId);
        }

        private static SpeedTestResult Basic(SpeedTest test) => Assert.Single(test.Results.Cast<SpeedTestResult>().Where(r => r.Basic));

        private static void Scored(SpeedTest test)
        {
            // 30 m are reached 4.51 s after the start; the start is found 40 ms early, where the
            // smoothed velocity first rises.
            Assert.Equal(8.8, Basic(test).PeakVelocity, 1);
            Assert.Equal(4.55, Basic(test).RunTime, 2);
            Assert.InRange(test.ForceVelocitySprint.MaxV, 8.8, 9.0);
        }

        [Fact]
        public void StandingStillGivesNoSprint()
        {
            var test = Recalculated(t => 0);

            var sprint = Assert.Single(test.Results.Cast<SpeedTestResult>());
            Assert.Equal(0, sprint.PeakVelocity);
            Assert.Null(test.ForceVelocitySprint);
        }

        [Fact]
        public void AccelerationDecelerationRunTimeIsTheRunFromItsStart()
        {
            // Up to 9 m/s over four seconds, then braking to a stop.
            var test = Recalculated(t => t < 4 ? 9 * t * t / 8 : 18 + 9 * (t - 4) - 4.5 * (t - 4) * (t - 4), TestConditionCode.Ada);

            // From the start found near 11000 to the last reading at 15990.
            Assert.InRange(Basic(test).RunTime, 4.9, 5.0);
        }

        [Fact]
        public void ApproachTooShortToCalculateIsTimedFromTheBoardToThirtyMetres()
        {
            // 19 readings, too few for the calculation: from 18 m before the board at 30 m/s, on
            // the board 0.6 s after setting off and 30 m past it a second later.
            var test = Recalculated(t => t * 30 - 18, TestConditionCode.Rus, 19, 200);

            var run = Basic(test);
            Assert.Equal(1000, run.End - run.Start);
        }
    }
}
