using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Template;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Entities.Units;
using Privivia.ObdeRex.Domain.Interfaces.Repository;
using Privivia.ObdeRex.Tests.Net;
using Xunit;

namespace Privivia.ObdeRex.Tests.Calc
{
    /// <summary>
    /// Postural sway on a force plate: a stored test is recalculated from the plate's four cell
    /// forces [timestamp, f1, f2, f3, f4] at 200 Hz.
    /// </summary>
    public class PosturalSwayTests
    {
        /// <summary> The program started with a simulated force plate on port 3. </summary>
        private static async Task<UnitLink> PlateLink()
        {
            var link = new UnitLink();
            link.Simulator.AddUnit("Force plate", 3, 0, 3);
            link.Simulator.DataRecord = (unit, sample) => new byte[] { 0 };
            return await link.StartAsync();
        }

        /// <summary>
        /// Sway tests of the given lengths stored on a seeded template while the plate stood
        /// connected (the centre of pressure circles 40 mm around the middle of the plate once
        /// every 2 s, and the athlete steps off after 6 s), read back after a restart and
        /// recalculated on the plate the user picks.
        /// </summary>
        private static async Task<PosturalSwayTest[]> RecalculatedSways(params int[] lengths)
        {
            var ids = new List<int>();
            using (var link = await PlateLink())
            {
                var plate = link.Unit<ForcePlateUnit>();
                foreach (var samples in lengths)
                {
                    var step = Lab.SeededStep(TypeOfTest.PosturalSwayTest, TestConditionCode.QuietStandingEyesOpen30S, TriggerType.Manual, (3, 0));
                    var test = new PosturalSwayTest((TestType)step.Template.TestType, step) { Person = Lab.Athlete(), Taken = DateTime.Now };
                    var data = new TestData(test, step.Template.UnitTypes[0]) { SampleRate = 200 };
                    for (var i = 0; i < samples; i++)
                    {
                        var u = 40.0 / plate.Length * Math.Cos(Math.PI * i / 200);
                        var v = 40.0 / plate.Width * Math.Sin(Math.PI * i / 200);
                        var load = i < 1200 ? 700 : 0;
                        data.RawData[1000 + i * 5] = new object[] { 1000 + i * 5 }.Concat(new[] { 0.25 + (u + v) / 2, 0.25 + (v - u) / 2,
                            0.25 - (u + v) / 2, 0.25 + (u - v) / 2 }.Select(f => (object)(float)(load * f))).ToArray();
                    }
                    test.Data.Add(data);
                    Assert.True(test.SaveAll());
                    ids.Add(test.TestId);
                }
            }

            using var again = await PlateLink();
            return ids.Select(id =>
            {
                var stored = (PosturalSwayTest)IoC.Get<IAppDataManager>().GetTest(id);
                ((TemplateUnit)stored.Data.Single().TemplateUnit).PreferredUnit = again.Unit<ForcePlateUnit>();
                stored.Recalculate();
                return stored;
            }).ToArray();
        }

        [Fact]
        public async Task CopPathAreaAndVelocityFollowTheSwayAndTooShortARecordingGivesNoResult()
        {
            var tests = await RecalculatedSways(1200, 900, 1250);

            // The samples after stepping off have no centre of pressure and change nothing.
            foreach (var test in new[] { tests[0], tests[2] })
            {
                var sway = Assert.IsType<PosturalSwayTestResult>(test.RecalculatedResult);
                Assert.Equal(80, sway.RangeMl, 80 * 0.05);
                Assert.Equal(80, sway.RangeAp, 80 * 0.05);
                Assert.Equal(3 * 2 * Math.PI * 40, sway.PathLength, 3 * 2 * Math.PI * 40 * 0.05);
                Assert.Equal(Math.PI * 40 * 40, sway.Area, Math.PI * 40 * 40 * 0.1);
                // 2π·40 mm every 2 s.
                Assert.Equal(Math.PI * 40, sway.MeanPathVelocity, Math.PI * 40 * 0.05);
            }

            Assert.Null(tests[1].RecalculatedResult);
        }
    }
}
