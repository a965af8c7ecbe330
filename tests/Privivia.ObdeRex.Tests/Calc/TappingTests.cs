/*
 * Starts a tapping test on two simulated pads and feeds each pad's sensor hand-built packets of
 * alternating touches and lifts, including one extra touch on the same pad. After stopping, it
 * computes the results and checks each cycle's flight and total times, the count of correct cycles
 * and the mean movement time. Each template unit is tied to a pad before the start, which is what
 * lets the test attach to both pad sensors.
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
using Privivia.ObdeRex.Tests.Net;
using Xunit;

namespace Privivia.ObdeRex.Tests.Calc
{
    /// <summary>
    /// Two pads tapped in turn (WC1), taken live on two simulated pads under the seeded condition.
    /// Each pad's sensor decodes its packet (timestamp, state 1 = touch / 0 = lift, source, x, y,
    /// active).
    /// </summary>
    public class TappingTests
    {
        [Fact]
        public async Task AlternateTouchesGiveCyclesWithFlightTimesAndATouchOnTheWrongPadIsDropped()
        {
            using var link = new UnitLink();
            link.Simulator.AddUnit("Pad A", 10, 0, 3);
            link.Simulator.AddUnit("Pad B", 10, 0, 4);
            link.Simulator.DataRecord = (unit, sample) => new byte[] { 0 };
            await link.StartAsync();
            var step = Lab.SeededStep(TypeOfTest.TappingTest, TestConditionCode.Wc1, TriggerType.Manual, (10, 0), (10, 0));
            var pads = link.NetProxy.Units.OfType<TappingPadUnit>().ToList();
            // Pairs template units with pads in list order. Zip stops at the shorter of the two
            // lists.
            foreach (var (unit, pad) in step.Template.UnitTypes.Cast<TemplateUnit>().Zip(pads))
                unit.PreferredUnit = pad;
            var test = new TappingTest((TestType)step.Template.TestType, step) { Person = Lab.Athlete(), Taken = DateTime.Now };
            test.UnitTypesList = step.Template.UnitTypes;
            var (padA, padB) = ((Sensor)pads[0].Sensors[0], (Sensor)pads[1].Sensors[0]);

            Assert.Equal(TestStartResult.NoError, test.Start());
            Assert.True(SpinWait.SpinUntil(() => Lab.Attached(padA) && Lab.Attached(padB), 5000));
            // A packet is the timestamp's four bytes in the machine's byte order, then the touch
            // state, then the same fixed trailing bytes for every tap.
            void Tap(Sensor pad, int timestamp, byte state) =>
                pad.ProcessData(BitConverter.GetBytes(timestamp).Concat(new byte[] { state, 0, 100, 0, 200, 0, 1 }).ToArray());
            Tap(padA, 1000, 1); Tap(padA, 1100, 0);
            Tap(padB, 1400, 1); Tap(padB, 1500, 0);
            // This is a second touch on pad B before pad A is touched again, which makes it the
            // touch on the wrong pad that gets dropped.
            Tap(padB, 1600, 1); Tap(padB, 1650, 0);
            Tap(padA, 1900, 1);
            await test.Stop();
            test.CalculateResults();

            var cycles = test.Results.Cast<TappingTestResult>().ToList();
            // Flight times are 300 = 1400 − 1100 and 250 = 1900 − 1650. Totals are 400 = 1400 −
            // 1000 and 900 = 1900 − 1000. The mean movement time 275 is (300 + 250) / 2.
            Assert.Equal(new[] { 300, 250 }, cycles.Select(c => c.FlightTime));
            Assert.Equal(new[] { 400, 900 }, cycles.Select(c => c.TotalTime));
            Assert.Equal(new[] { 10, 10 }, cycles.Select(c => c.PositionX));
            Assert.Equal(2, test.CorrectCycles);
            Assert.Equal(275, test.MeanMovementTime);
        }
    }
}
