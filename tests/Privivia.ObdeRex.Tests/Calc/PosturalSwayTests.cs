using System;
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
    /// Postural sway on a force plate: a stored test is recalculated from the plate's four cell
    /// forces [timestamp, f1, f2, f3, f4] at 200 Hz.
    /// </summary>
    public class PosturalSwayTests
    {
        internal static PosturalSwayTest StoredSway(int samples, TestConditionCode condition = TestConditionCode.None)
        {
            Lab.Services();
            var plate = Lab.Unit(3, nameof(ForcePlateUnit));
            var unit = Lab.Connect<ForcePlateUnit>(plate);
            unit.Width = 400;
            unit.Length = 400;
            var test = new PosturalSwayTest(Lab.Type(TypeOfTest.PosturalSwayTest),
                Lab.Step(TypeOfTest.PosturalSwayTest, condition, "PS", TriggerType.Automatic, plate));
            Lab.Set(test, nameof(TestBase.TestId), 7);
            test.Person = new Person(1);
            // The centre of pressure circles 40 mm around the middle of the plate once every 2 s.
            Lab.Stored(test, plate, Enumerable.Range(0, samples).Select(i =>
            {
                var u = 0.1 * Math.Cos(Math.PI * i / 200);
                var v = 0.1 * Math.Sin(Math.PI * i / 200);
                return new object[]
                {
                    1000 + i * 5, (float)(700 * (0.25 + (u + v) / 2)), (float)(700 * (0.25 + (v - u) / 2)),
                    (float)(700 * (0.25 - (u + v) / 2)), (float)(700 * (0.25 + (u - v) / 2)),
                };
            }), 200);
            return test;
        }

        [Fact]
        public void CopPathAreaAndVelocityFollowTheSwayAndTooShortARecordingGivesNoResult()
        {
            var test = StoredSway(1200);
            test.Recalculate();

            var sway = Assert.IsType<PosturalSwayTestResult>(test.RecalculatedResult);
            Assert.Equal(80, sway.RangeMl, 80 * 0.05);
            Assert.Equal(80, sway.RangeAp, 80 * 0.05);
            Assert.Equal(3 * 2 * Math.PI * 40, sway.PathLength, 3 * 2 * Math.PI * 40 * 0.05);
            Assert.Equal(Math.PI * 40 * 40, sway.Area, Math.PI * 40 * 40 * 0.1);
            // 2π·40 mm every 2 s.
            Assert.Equal(Math.PI * 40, sway.MeanPathVelocity, Math.PI * 40 * 0.05);

            var shortTest = StoredSway(900);
            shortTest.Recalculate();
            Assert.Null(shortTest.RecalculatedResult);
        }
    }
}
