using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Person;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Entities.Sensors;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Entities.Units;
using Xunit;

namespace Privivia.ObdeRex.Tests.Calc
{
    /// <summary>
    /// Jumps on a contact mat: a stored test is recalculated from the mat's edges as the trigger
    /// unit delivered them ([timestamp, 1 = contact / 0 = take-off]).
    /// </summary>
    public class JumpTestTests
    {
        internal static JumpTest StoredJumpTest(TestConditionCode condition, string code, params object[][] edges)
        {
            Lab.Services();
            var mat = Lab.Unit(9, nameof(TriggerUnit));
            var test = new JumpTest(Lab.Type(TypeOfTest.JumpTest), Lab.Step(TypeOfTest.JumpTest, condition, code, TriggerType.Automatic, mat));
            Lab.Set(test, nameof(TestBase.TestId), 7);
            test.Person = new Person(1);
            test.Person.Biometrics.Add(new Biometrics { DateAndTime = new DateTime(2026, 1, 1), Weight = 75 });
            Lab.Stored(test, mat, edges);
            return test;
        }

        [Fact]
        public void DropJumpOnTheMatGivesContactFlightHeightAndRsiAndATooLongContactIsSkipped()
        {
            Lab.Services();
            var mat = Lab.Unit(9, nameof(TriggerUnit));
            var unit = Lab.Connect<TriggerUnit>(mat);
            var step = Lab.Step(TypeOfTest.JumpTest, TestConditionCode.Dj, "DJ", TriggerType.Automatic, mat);
            var test = new JumpTest(Lab.Type(TypeOfTest.JumpTest), step) { Person = new Person(1), DropHeight = 40 };
            test.UnitTypesList = step.Template.UnitTypes;
            var sensor = (TriggerSensor)unit.Sensors[0];

            Assert.Equal(TestStartResult.NoError, test.Start());
            Assert.True(SpinWait.SpinUntil(() => Lab.Attached(sensor), 5000));
            // Standing on the mat, take-off 250 ms later, landing after 500 ms of flight; then a
            // second drop whose 700 ms contact is too long for a drop jump.
            sensor.ProcessData(Edges((1000, 1), (1250, 0), (1750, 1), (3000, 1), (3700, 0), (4200, 1)));

            var jump = Assert.IsType<JumpTestResult>(Assert.Single(test.Results));
            Assert.Equal(250, jump.ContactTime);
            Assert.Equal(500, jump.FlightTime);
            Assert.Equal(30.6f, jump.Height, 1);
            Assert.Equal(40, jump.DropHeight);
            Assert.Equal(122, jump.HcIndex);
        }

        /// <summary> Mat records as the unit sends them: a count, then [?, edge, timestamp(4)] each. </summary>
        private static byte[] Edges(params (int Timestamp, byte Edge)[] edges)
        {
            var bytes = new List<byte> { (byte)edges.Length };
            foreach (var (timestamp, edge) in edges)
            {
                bytes.Add(0);
                bytes.Add(edge);
                bytes.AddRange(BitConverter.GetBytes(timestamp));
            }

            return bytes.ToArray();
        }

        [Fact]
        public void CounterMovementJumpHeightComesFromFlightTimeAndAFlightOverAMetreIsDropped()
        {
            var test = StoredJumpTest(TestConditionCode.Cmj, "CMJ",
                new object[] { 1000, (byte)1 },
                new object[] { 2000, (byte)0 }, new object[] { 2450, (byte)1 },
                new object[] { 4000, (byte)0 }, new object[] { 5000, (byte)1 });
            test.Recalculate();

            var jump = Assert.IsType<JumpTestResult>(Assert.Single(test.Results));
            Assert.Equal(450, jump.FlightTime);
            Assert.Equal(24.8f, jump.Height, 1);
        }
    }
}
