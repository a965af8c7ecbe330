using System;
using System.Linq;
using System.Reflection;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Person;
using Privivia.ObdeRex.Domain.Entities.Sensors;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Entities.Units;
using Xunit;

namespace Privivia.ObdeRex.Tests.Calc
{
    /// <summary>
    /// Two pads tapped in turn (WC1). Each pad's sensor decodes its packet (timestamp, state 1 =
    /// touch / 0 = lift, source, x, y, active) and the sample goes to the test's ProcessData with
    /// the pad's template unit, as TestBase.DataReceived hands it on.
    /// </summary>
    public class TappingTests
    {
        [Fact]
        public void AlternateTouchesGiveCyclesWithFlightTimesAndATouchOnTheWrongPadIsDropped()
        {
            Lab.Services();
            var (unitA, unitB) = (Lab.Unit(10, nameof(TappingPadUnit)), Lab.Unit(10, nameof(TappingPadUnit)));
            var test = new TappingTest(Lab.Type(TypeOfTest.TappingTest),
                Lab.Step(TypeOfTest.TappingTest, TestConditionCode.Wc1, "WC1", TriggerType.Manual, unitA, unitB));
            test.Person = new Person(1);
            test.Person.Biometrics.Add(new Biometrics { DateAndTime = new DateTime(2026, 1, 1), Weight = 75 });
            test.Start();
            var (padA, padB) = ((Sensor)new TappingPadUnit().Sensors[0], (Sensor)new TappingPadUnit().Sensors[0]);
            var processData = typeof(TappingTest).GetMethod("ProcessData", BindingFlags.NonPublic | BindingFlags.Instance);
            padA.DataReceived += e => processData.Invoke(test, new object[] { e, test, unitA });
            padB.DataReceived += e => processData.Invoke(test, new object[] { e, test, unitB });

            void Tap(Sensor pad, int timestamp, byte state) =>
                pad.ProcessData(BitConverter.GetBytes(timestamp).Concat(new byte[] { state, 0, 100, 0, 200, 0, 1 }).ToArray());
            Tap(padA, 1000, 1); Tap(padA, 1100, 0);
            Tap(padB, 1400, 1); Tap(padB, 1500, 0);
            Tap(padB, 1600, 1); Tap(padB, 1650, 0);
            Tap(padA, 1900, 1);
            test.CalculateResults();

            var cycles = test.Results.Cast<TappingTestResult>().ToList();
            Assert.Equal(new[] { 300, 250 }, cycles.Select(c => c.FlightTime));
            Assert.Equal(new[] { 400, 900 }, cycles.Select(c => c.TotalTime));
            Assert.Equal(new[] { 10, 10 }, cycles.Select(c => c.PositionX));
            Assert.Equal(2, test.CorrectCycles);
            Assert.Equal(275, test.MeanMovementTime);
        }
    }
}
