using System;
using System.Collections.Generic;
using System.Linq;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Person;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Entities.Units;
using Xunit;

namespace Privivia.ObdeRex.Tests.Calc
{
    /// <summary>
    /// Repeated jumps on a force plate (1 kHz, [timestamp, four channel forces]) recalculated from
    /// the stored samples: each contact is scored from its time and net impulse.
    /// </summary>
    public class ForcePlateJumpTests
    {
        [Fact]
        public void RepeatedJumpsGiveContactTimeAndHeightAndATooLowHopIsNotScored()
        {
            Lab.Services();
            var plate = Lab.Unit(3, nameof(ForcePlateUnit));
            var test = new JumpTest(Lab.Type(TypeOfTest.JumpTest), Lab.Step(TypeOfTest.JumpTest, TestConditionCode.Rj, "RJ", TriggerType.Automatic, plate));
            Lab.Set(test, nameof(TestBase.TestId), 7);
            test.Person = new Person(1);
            test.Person.Biometrics.Add(new Biometrics { DateAndTime = new DateTime(2026, 1, 1), Weight = 75 });
            var weight = 75 * 9.80665f;
            // In the air, then 200 ms contacts at 2.5, 2.0 and 1.4 body weights, 400 ms flights
            // between them; the last push is too weak to lift the athlete 2 cm.
            var samples = new List<object[]>();
            foreach (var (contact, load) in new[] { (1100, 2.5f), (1700, 2.0f), (2300, 1.4f) })
                for (var t = contact - 400; t < contact + 200; t++)
                    samples.Add(Row(t, t < contact ? 0 : load * weight));
            samples.AddRange(Enumerable.Range(2500, 200).Select(t => Row(t, 0)));
            Lab.Stored(test, plate, samples);

            test.Recalculate();

            var jumps = test.Results.Cast<JumpTestResult>().OrderBy(j => j.Start).ToList();
            Assert.Equal(2, jumps.Count);
            // Offline the stored test's time offset (0) stays, so starts are the samples' own times.
            Assert.Equal(new[] { 1099, 1699 }, jumps.Select(j => j.Start));
            Assert.All(jumps, j => Assert.Equal(201, j.ContactTime));
            Assert.Equal(11.0f, jumps[0].Height, 1);
            Assert.Equal(299, jumps[0].FlightTime);
            Assert.Equal(4.9f, jumps[1].Height, 1);
        }

        private static object[] Row(int timestamp, float force) =>
            new object[] { timestamp, force / 4, force / 4, force / 4, force / 4 };
    }
}
