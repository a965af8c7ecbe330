using System;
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
using Xunit;

namespace Privivia.ObdeRex.Tests.Calc
{
    /// <summary>
    /// A 30 m straight sprint (SST) over four photocells at 0, 10, 20 and 30 m, started by breaking
    /// the first cell, stored with each cell's edges ([timestamp, 1 = beam broken / 0 = free
    /// again]) and the run's result, then recalculated after a restart (a live run finishes on the
    /// WPF dispatcher).
    /// </summary>
    public class PhotocellSprintTests
    {
        /// <summary>
        /// A sprint on seeded photocells, one a cell every 10 m from the first index, started at
        /// the first cell's hit: each cell's edges stored, with the run's result a live run leaves
        /// (its times from the first cell's hit) when runEnd is given, read back after a restart
        /// and recalculated.
        /// </summary>
        private static async Task<TestBase> RecalculatedSprint(int firstIndex, int totalDistance, int? runEnd, params (int, int)[][] edges)
        {
            await new AppBootstrapper().Start();
            var step = Lab.SeededStep(TypeOfTest.SingleSprintTest, TestConditionCode.Sst, TriggerType.Automatic,
                Enumerable.Repeat(((byte)13, (byte)0), edges.Length).ToArray());
            var cells = step.Template.UnitTypes.Cast<TemplateUnit>().ToArray();
            for (var i = 0; i < cells.Length; i++)
            {
                cells[i].SetProperty("Index", (i + firstIndex).ToString());
                cells[i].SetProperty("CellDistance", (i * 10).ToString());
            }

            step.Template.SetProperty("StartMode", ((int)StartModes.FirstCellHit).ToString());
            step.Template.SetProperty("TotalDistance", totalDistance.ToString());
            IoC.Get<IAppDataManager>().TemplateSave(step.Template);
            var test = new SpeedTest((TestType)step.Template.TestType, step) { Person = Lab.Athlete(), Taken = DateTime.Now };
            for (var i = 0; i < cells.Length; i++)
            {
                var data = new TestData(test, cells[i]) { SampleRate = 1000 };
                foreach (var (timestamp, edge) in edges[i])
                    data.RawData[timestamp] = new object[] { timestamp, (byte)edge };
                test.Data.Add(data);
            }

            test.TimestampOffset = 10000;
            if (runEnd != null)
                test.Results.Add(new SpeedTestResult(test) { Start = 0, End = runEnd.Value, Basic = true });
            Assert.True(test.SaveAll());

            var stored = await Lab.Restarted(test);
            stored.Recalculate();
            return stored;
        }

        [Fact]
        public async Task SprintGivesSplitTimesAndVelocitiesAndAnArmAheadOfTheBodyIsNotTimed()
        {
            // An arm swings through the 10 m cell 50 ms ahead of the body: the body breaks the
            // beam longer, and that is the crossing timed.
            var stored = await RecalculatedSprint(1, 30, 4500,
                new[] { (10000, 1), (10060, 0) },
                new[] { (11750, 1), (11770, 0), (11800, 1), (11880, 0) },
                new[] { (13200, 1), (13270, 0) },
                new[] { (14500, 1), (14560, 0) });

            var splits = stored.Results.Cast<SpeedTestResult>().Where(r => r.IntervalResult).OrderBy(r => r.Distance).ToList();
            Assert.Equal(new[] { 10f, 20f, 30f }, splits.Select(s => s.Distance));
            Assert.Equal(new[] { 1.8, 1.4, 1.3 }, splits.Select(s => Math.Round(s.IntervalTime, 3)));
            Assert.Equal(new[] { 5.56, 7.14, 7.69 }, splits.Select(s => Math.Round(s.IntervalVelocity, 2)));
            Assert.Equal(4.5, stored.Results.Cast<SpeedTestResult>().Single(r => r.Basic).RunTime, 3);
        }

        [Fact]
        public async Task SprintStartedAtTheFirstCellWithACellZeroBeforeItIsTimedFromTheFirstCell()
        {
            // A cell 0 stands 10 m ahead of cell 1, which starts the run, and of cell 2 10 m on.
            var stored = await RecalculatedSprint(0, 20, 1750,
                new[] { (9500, 1), (9560, 0) }, new[] { (10000, 1), (10060, 0) }, new[] { (11750, 1), (11830, 0) });

            var split = Assert.Single(stored.Results.Cast<SpeedTestResult>().Where(r => r.IntervalResult));
            Assert.Equal(1.75, split.IntervalTime, 3);
        }

        [Fact]
        public async Task SprintSavedWithoutAResultGetsItsWholeRunOnRecalculation()
        {
            var stored = await RecalculatedSprint(1, 10, null, new[] { (10000, 1), (10060, 0) }, new[] { (11800, 1), (11880, 0) });

            var run = Assert.Single(stored.Results.Cast<SpeedTestResult>(), r => r.Basic);
            Assert.Equal(0, run.Start);
            Assert.Equal(1.8, run.RunTime, 3);
        }

        [Fact]
        public async Task SprintOnLegacyCellsStartedAtTheFirstCellIsTimed()
        {
            await new AppBootstrapper().Start();
            // One legacy unit reports every cell's passes in turn; cell 1 starts the run and cell
            // 2 stands 10 m on.
            var step = Lab.SeededStep(TypeOfTest.SingleSprintTest, TestConditionCode.Sst, TriggerType.Automatic, ((byte)8, (byte)0));
            step.Template.SetProperty("LegacyPhotocells", "True");
            step.Template.SetProperty("LastIndex", "2");
            step.Template.SetProperty("CD1", "0");
            step.Template.SetProperty("CD2", "10");
            step.Template.SetProperty("StartMode", ((int)StartModes.FirstCellHit).ToString());
            step.Template.SetProperty("TotalDistance", "10");
            IoC.Get<IAppDataManager>().TemplateSave(step.Template);
            var test = new SpeedTest((TestType)step.Template.TestType, step) { Person = Lab.Athlete(), Taken = DateTime.Now };
            var data = new TestData(test, step.Template.UnitTypes[0]) { SampleRate = 1000 };
            foreach (var (timestamp, edge) in new[] { (10000, 1), (10060, 0), (11800, 1), (11880, 0) })
                data.RawData[timestamp] = new object[] { timestamp, (byte)edge };
            test.Data.Add(data);
            test.TimestampOffset = 10000;
            test.Results.Add(new SpeedTestResult(test) { Start = 0, End = 1800, Basic = true });
            Assert.True(test.SaveAll());

            var stored = await Lab.Restarted(test);
            stored.Recalculate();

            var split = Assert.Single(stored.Results.Cast<SpeedTestResult>(), r => r.IntervalResult);
            Assert.Equal(1.8, split.IntervalTime, 3);
        }

        [Fact]
        public async Task SprintSavedBeforeAnyResultKeepsTheCellsEdges()
        {
            await new AppBootstrapper().Start();
            var step = Lab.SeededStep(TypeOfTest.SingleSprintTest, TestConditionCode.Sst, TriggerType.Automatic, ((byte)13, (byte)0));
            var test = new SpeedTest((TestType)step.Template.TestType, step) { Person = Lab.Athlete(), Taken = DateTime.Now };
            // The first cell is broken once, and the test is saved before any run was timed.
            var data = new TestData(test, step.Template.UnitTypes[0]) { SampleRate = 1000 };
            data.RawData[10000] = new object[] { 10000, (byte)1 };
            data.RawData[10060] = new object[] { 10060, (byte)0 };
            test.Data.Add(data);
            Assert.True(test.SaveAll());

            var stored = await Lab.Restarted(test);
            Assert.Equal(2, Assert.Single(IoC.Get<IAppDataManager>().GetTestData(stored)).RawData.Count);
        }

        [Fact]
        public void StrongCellsShowAFullLinkNotMore()
        {
            Lab.Services();
            // Both readings above 69, the top of the scale, with no floor received yet.
            var cell = new PhotocellUnit { DevStat1 = 80, DevStat2 = 75 };
            Assert.Equal((byte)100, cell.Rssi);
        }
    }
}
