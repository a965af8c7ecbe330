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
    /// A 30 m straight sprint (SST) over four photocells at 0, 10, 20 and 30 m, started by breaking
    /// the first cell, recalculated from each cell's stored edges ([timestamp, 1 = beam broken /
    /// 0 = free again]).
    /// </summary>
    public class PhotocellSprintTests
    {
        [Fact]
        public void SprintGivesSplitTimesAndVelocitiesAndAnArmAheadOfTheBodyIsNotTimed()
        {
            Lab.Services();
            var cells = new[] { 0, 10, 20, 30 }.Select((distance, i) =>
            {
                var cell = Lab.Unit(13, nameof(PhotocellUnit));
                cell.SetProperty("Index", (i + 1).ToString());
                cell.SetProperty("CellDistance", distance.ToString());
                return cell;
            }).ToArray();
            var step = Lab.Step(TypeOfTest.SingleSprintTest, TestConditionCode.Sst, "SST", TriggerType.Automatic, cells);
            step.Template.SetProperty("StartMode", ((int)StartModes.FirstCellHit).ToString());
            step.Template.SetProperty("TotalDistance", "30");
            var test = new SpeedTest(Lab.Type(TypeOfTest.SingleSprintTest), step);
            Lab.Set(test, nameof(TestBase.TestId), 7);
            test.Person = new Person(1);
            // An arm swings through the 10 m cell 50 ms ahead of the body: the body breaks the
            // beam longer, and that is the crossing timed.
            Lab.Stored(test, cells[0], new[] { Edge(10000, 1), Edge(10060, 0) });
            Lab.Stored(test, cells[1], new[] { Edge(11750, 1), Edge(11770, 0), Edge(11800, 1), Edge(11880, 0) });
            Lab.Stored(test, cells[2], new[] { Edge(13200, 1), Edge(13270, 0) });
            Lab.Stored(test, cells[3], new[] { Edge(14500, 1), Edge(14560, 0) });
            // The run's stored result: offline the whole-run result takes its start from it.
            Lab.StoredResults.Add(new SpeedTestResult(test) { Start = 0, End = 4500, Basic = true });

            test.Recalculate();

            var splits = test.Results.Cast<SpeedTestResult>().Where(r => r.IntervalResult).OrderBy(r => r.Distance).ToList();
            Assert.Equal(new[] { 10f, 20f, 30f }, splits.Select(s => s.Distance));
            Assert.Equal(new[] { 1.8, 1.4, 1.3 }, splits.Select(s => Math.Round(s.IntervalTime, 3)));
            Assert.Equal(new[] { 5.56, 7.14, 7.69 }, splits.Select(s => Math.Round(s.IntervalVelocity, 2)));
            Assert.Equal(4.5, test.Results.Cast<SpeedTestResult>().Single(r => r.Basic).RunTime, 3);
        }

        private static object[] Edge(int timestamp, byte edge) => new object[] { timestamp, edge };
    }
}
