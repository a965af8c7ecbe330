using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Entities.Units;
using Privivia.ObdeRex.Domain.Interfaces.Tests;
using Privivia.ObdeRex.Tests.Net;
using Xunit;

namespace Privivia.ObdeRex.Tests.Calc
{
    /// <summary>
    /// Repeated jumps on a force plate (200 Hz, four corner readings a sample) taken live under the
    /// seeded RJ condition, then recalculated from the stored samples after a restart: each
    /// contact is scored from its time and net impulse.
    /// </summary>
    public class ForcePlateJumpTests
    {
        [Fact]
        public async Task LiveRepeatedJumpsAreScoredAfterTheFirstAndRecalculateToTheSameJumpsAfterARestart()
        {
            ITestBase test;
            using (var link = new UnitLink())
            {
                link.Simulator.AddUnit("Force plate", 3, 0, 3);
                link.Simulator.DataRecord = (unit, sample) => new byte[] { 0 };
                await link.StartAsync();
                var step = Lab.SeededStep(TypeOfTest.JumpTest, TestConditionCode.Rj, TriggerType.Manual, (3, 0));
                // Standing still (75 kg) to be weighed, a push that only starts the series, then
                // 200 ms contacts at 2.5, 2.0 and 1.4 body weights after 400 ms flights; the last
                // push is too weak to lift the athlete 2 cm. Then standing again.
                var weight = 75 * 9.80665f;
                var phases = new[] { (1200, 1f), (200, 2.5f), (400, 0f), (200, 2.5f), (400, 0f), (200, 2.0f), (400, 0f), (200, 1.4f), (400, 0f), (400, 1f) };
                var forces = phases.SelectMany(p => Enumerable.Repeat(p.Item2 * weight, p.Item1 / 5)).ToList();
                test = await Lab.Live(step, link.Unit<ForcePlateUnit>(), (type, s) => new JumpTest(type, s), sensor =>
                {
                    for (var i = 0; i < forces.Count; i += 20)
                        sensor.ProcessData(Packet(i * 5, forces.Skip(i).Take(20)));
                });
            }

            var live = JumpTestTests.Jumps(test);
            Assert.Equal(2, live.Length);
            var first = test.Results.Cast<JumpTestResult>().OrderBy(j => j.Start).First();
            Assert.Equal(205, first.ContactTime);
            Assert.Equal(10.7f, first.Height, 1);

            (await Lab.Restarted(test)).Recalculate();

            var stored = await Lab.Restarted(test);
            Assert.Equal(live, JumpTestTests.Jumps(stored));
            Assert.DoesNotContain(first.JumpTestResultId, stored.Results.Cast<JumpTestResult>().Select(j => j.JumpTestResultId));
        }

        /// <summary> A 200 Hz plate packet: timestamp, interval x 10, count, then four corner readings (N x 10000) a sample. </summary>
        private static byte[] Packet(int timestamp, IEnumerable<float> forces)
        {
            var samples = forces.ToList();
            var bytes = new List<byte>(BitConverter.GetBytes(timestamp)) { 50, (byte)samples.Count };
            foreach (var force in samples)
                for (var corner = 0; corner < 4; corner++)
                    bytes.AddRange(BitConverter.GetBytes((int)(force / 4 * 10000)));
            return bytes.ToArray();
        }
    }
}
