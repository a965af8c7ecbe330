/*
 * Checks the dynamic strength calculations on linear encoder data, once from rows stored directly
 * for a test and once from packets fed live through a simulated unit. StoredLift builds a test and
 * stores its encoder rows through Lab; the fixed-data tests add stored results and call
 * Recalculate, while the live test starts real tests, feeds packet bytes to the sensor and reads
 * the results after Stop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Person;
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
    /// Concentric lifts of 50 kg on a linear encoder (1 kHz, [timestamp, position m, velocity]).
    /// </summary>
    public class DynamicStrengthTests
    {
        /// <summary>
        /// rise is the number of 1 ms samples over which the position climbs 1.25 mm each; the
        /// default 400 gives the 0.5 m lift, and the twitch test passes 15.
        /// </summary>
        private static DynamicStrengthTest StoredLift(int rise = 400)
        {
            Lab.Services();
            var encoder = Lab.Unit(1, nameof(EncoderUnit));
            var test = new DynamicStrengthTest(Lab.Type(TypeOfTest.DynamicStregthTest),
                Lab.Step(TypeOfTest.DynamicStregthTest, TestConditionCode.Con, "CON", TriggerType.Manual, encoder));
            Lab.Set(test, nameof(TestBase.TestId), 7);
            test.Person = new Person(1);
            test.TimestampOffset = 1000;
            // Still for 10 ms, up at 1.25 m/s for the rise (0.5 m in 400 ms), still for 20 ms.
            var rows = new List<object[]>();
            // For rise 400 this writes timestamps 1000 to 1429: position 0 until 1009, then 1.25
            // mm more per sample up to 0.5 m at 1409, held there; the velocity column is nonzero
            // through 1409 only.
            for (var t = 1000; t < 1030 + rise; t++)
                rows.Add(t < 1010 ? new object[] { t, 0f, 0f } : new object[] { t, (System.Math.Min(t, 1009 + rise) - 1009) * 0.00125f, t < 1010 + rise ? 0.00125f : 0f });
            Lab.Stored(test, encoder, rows);
            return test;
        }

        [Fact]
        public void LiftGivesDisplacementVelocityAndPowerAndTheSetItsFatigue()
        {
            var test = StoredLift();
            // Three stored reps 1 s apart, with average powers falling 800, 700, 600; NumberOfReps
            // and the fatigue values asserted below are computed with these.
            foreach (var (start, power) in new[] { (0, 800), (1000, 700), (2000, 600) })
                Lab.StoredResults.Add(new DynamicStrengthTestResult(test) { Start = start, End = start + 1000, ConcentricTime = 1, ConcentricPowerAverage = power, ExternalLoad = 50 });
            test.Recalculate(test.Results[0]);

            var lift = Assert.IsType<DynamicStrengthTestResult>(test.RecalculatedResult);
            // The expected values fit a 398 ms concentric phase: 398 × 1.25 mm = 0.4975 m,
            // asserted as 49.75, and the power 50 × (9.80665 + 1.25 / 0.398) × 1.25 comes to about
            // 809.2.
            Assert.Equal(49.75, lift.ConcentricDisplacement, 2);
            Assert.Equal(1.25, lift.ConcentricVelocityAverage, 2);
            Assert.Equal(50 * (9.80665 + 1.25 / 0.398) * 1.25, lift.ConcentricPowerAverage, 1);

            test.CalculateResults();
            Assert.Equal(3, test.NumberOfReps);
            Assert.Equal(-100, test.FatigueWs, 3);
            Assert.Equal(-100 / 9f, test.FatiguePs, 3);
        }

        /// <summary>
        /// Three lifts of 60 kg on the encoder connected through the simulated Dsu, live, in five
        /// runs: each rises 0.5 m with the velocity of a half sine (peak 1.2, 1.0 and 0.8 m/s),
        /// holds, and is let down. Encoder packets: timestamp, interval (0.1 ms), count, position
        /// deltas (1e-8 m).
        /// </summary>
        [Fact]
        public async Task LiveLiftsGiveTheirPeaksInEveryRun()
        {
            using var link = new UnitLink();
            link.Simulator.AddUnit("Encoder", 1, 0, 3);
            link.Simulator.DataRecord = (unit, sample) => new byte[] { 0, 0, 0, 0, 10, 0 };
            await link.StartAsync();
            Assert.True(await link.AllStored());
            var step = Lab.SeededStep(TypeOfTest.DynamicStregthTest, TestConditionCode.Con, TriggerType.Manual, (1, 0));
            var encoder = (TemplateUnit)step.Template.UnitTypes.Single();
            // Pointing the template unit at the link's encoder makes its PreferredSensor the
            // sensor the packets below are fed to.
            encoder.PreferredUnit = link.Unit<EncoderUnit>();
            var sensor = (EncoderSensor)encoder.PreferredSensor;
            var person = Lab.Athlete();
            for (var run = 0; run < 5; run++)
            {
                var test = new DynamicStrengthTest((TestType)step.Template.TestType, step) { Person = person, ExternalLoad = 60 };
                test.UnitTypesList = step.Template.UnitTypes;
                Assert.Equal(TestStartResult.NoError, test.Start());
                // No packet is sent until the sensor is attached for the started test.
                Assert.True(await UnitLink.Until(() => Lab.Attached(sensor)));
                // Each run starts its timestamps at 100000 × (run + 1), clear of the earlier runs;
                // t, position and deltas are shared by every Move call of the run.
                var (t, position, deltas) = (100000 * (run + 1), 0.0, new List<int>());
                // Packets of ten samples, paced as the unit sends them.
                async Task Move(int ms, Func<int, double> velocity)
                {
                    for (var i = 0; i < ms; i++, t++)
                    {
                        var next = position + velocity(i) / 1000;
                        // Deltas are taken between rounded absolute positions, so their sum always
                        // equals the rounded position and rounding cannot drift over thousands of
                        // samples.
                        deltas.Add((int)Math.Round(next * 1e8) - (int)Math.Round(position * 1e8));
                        position = next;
                        if (deltas.Count < 10) continue;
                        // t starts at a multiple of 10 and a packet goes out every tenth sample,
                        // so t - 9 is the packet's first sample. deltas outlives each Move call,
                        // so a phase whose length is not a multiple of 10 shares a packet with the
                        // next.
                        sensor.ProcessData(BitConverter.GetBytes(t - 9).Concat(new byte[] { 10, 10 }).Concat(deltas.SelectMany(BitConverter.GetBytes)).ToArray());
                        deltas.Clear();
                        // Every fifth packet waits 1 ms, spreading the data over time instead of
                        // sending it in one burst.
                        if (t % 50 == 9) await Task.Delay(1);
                    }
                }
                foreach (var peak in new[] { 1.2, 1.0, 0.8 })
                {
                    // A half sine of peak v over n ms covers 2vn/π mm, so n = 250π / v gives 0.5
                    // m: 654 ms at 1.2 m/s, 785 at 1.0, 982 at 0.8. The 1000 ms let-down at peak
                    // 0.25π m/s also covers 0.5 m, back to 0.
                    var rise = (int)Math.Round(500 * Math.PI / 2 / peak);
                    await Move(300, _ => 0);
                    await Move(rise, i => peak * Math.Sin(Math.PI * i / rise));
                    await Move(300, _ => 0);
                    await Move(1000, i => -0.25 * Math.PI * Math.Sin(Math.PI * i / 1000));
                }
                await Move(500, _ => 0);
                await test.Stop();

                var lifts = test.Results.Cast<DynamicStrengthTestResult>().ToList();
                Assert.Equal(new[] { 1.2, 1.0, 0.8 }, lifts.Select(l => Math.Round(l.ConcentricVelocityPeak, 2)));
                // The peak of 60 kg × v × (g + dv/dt) over each half sine.
                Assert.All(lifts.Zip(new[] { 799.3, 630.3, 485.6 }), l => Assert.InRange(l.First.PeakPower, l.Second - 1.5, l.Second + 1.5));
            }

            // Lifted 0.5 m and reset there: held still, the encoder then reads no velocity.
            byte[] Packet(int t, int delta) => BitConverter.GetBytes(t).Concat(new byte[] { 10, 1 }).Concat(BitConverter.GetBytes(delta)).ToArray();
            // One sample moving 50,000,000 × 1e-8 m = 0.5 m.
            sensor.ProcessData(Packet(900000, 50000000));
            link.Unit<EncoderUnit>().Reset();
            var velocities = new List<float>();
            // Subscribed after the reset, so only the velocity of the following zero-delta sample
            // is captured.
            sensor.DataReceived += e => velocities.Add((float)e.Data[2]);
            sensor.ProcessData(Packet(900001, 0));
            Assert.Equal(new[] { 0f }, velocities);
        }

        [Fact]
        public void TwitchOfUnderTwentySamplesIsNoLift()
        {
            // With rise 15 the position climbs only over samples 1010 to 1024, 18.75 mm in all.
            var test = StoredLift(rise: 15);
            Lab.StoredResults.Add(new DynamicStrengthTestResult(test) { Start = 0, End = 1000, ExternalLoad = 50 });
            test.Recalculate(test.Results[0]);

            Assert.Null(test.RecalculatedResult);
        }
    }
}
