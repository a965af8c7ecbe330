/*
 * Times an A180 shuttle sprint over photocells. The first trigger on a start or stop cell starts
 * the test and fixes the direction. Later triggers on the expected cell close an interval, and a
 * trigger on the stop cell finishes the test. All progress lives on the shared SpeedTest
 * (NextCellIndex, PrevDistance, Startt, NestedLoopStatus, Result), so each call builds on the
 * state the previous call left. A cell can be passed again as nested paths, each adding
 * NestedPathLength to the distance. Each closed interval is stored and published unless the test
 * is offline, and a fresh result is then prepared for the next interval.
 */
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Common.Extensions;
using Privivia.ObdeRex.Domain.Entities.Enums;
using static Privivia.ObdeRex.Domain.Entities.Shared.CommonStructures;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Entities.Units;

namespace Privivia.ObdeRex.Domain.Entities.Tests.TriggerProcess.Strategies;

public sealed class A180Strategy : TestConditionStrategyBase
{
    public A180Strategy(SpeedTest test) : base(test) { }

    public override TestConditionCode ConditionCode => TestConditionCode.A180;

    protected override Task<bool> ProcessConditionAsync(TriggerProcessingContext ctx)
    {
        var timestamp = ctx.Timestamp;
        var edge = ctx.Edge;
        var index = ctx.Index;
        var dist = ctx.Dist;
        var sensor = ctx.Sensor;
        var templateUnit = ctx.TemplateUnit;

        // Only photocell template units are timed here; any other unit returns false before the
        // test state is touched.
        if (templateUnit.PreferredUnit is not PhotocellUnit)
            return Task.FromResult(false);

        // This runs before the cell lookup and the edge check, so it runs for every photocell
        // trigger, including edges that are ignored afterwards.
        ApplyPreserveAndLapFinish(ctx, BuildCell(ctx));

        var cell = Test.PhotocellCollection
            .FirstOrDefault(p => p.TempUnit == templateUnit);

        if (cell == null)
            return Task.FromResult(false);

        // Only non-zero edges move the test forward. An edge of 0 ends here, after the shared
        // bookkeeping above.
        if (edge == 0)
            return Task.FromResult(false);

        // Wait for start
        if (!Test.TestStarted)
        {
            // A test can only begin from a cell marked Start or Stop. Triggers on intermediate
            // cells are ignored until then.
            if (cell.CellState is not (CellStates.Start or CellStates.Stop))
                return Task.FromResult(false);

            var rd = new RoutingDataContainer
            {
                SensorType = SensorType.Trigger,
                TestCondition = ConditionCode
            };
            rd.LogicalCommands.Add(RdCommand.Start, true);
            Test.OnDataAvailable(null, [rd], null);

            Test.Started = true;
            Test.TestStarted = true;
            Test.CurrentRun = 1;
            // Starting from the Stop cell means the athlete runs the course in reverse.
            // NextCellIndex then counts down instead of up.
            Test.Direction = cell.CellState == CellStates.Start
                ? SprintDirections.Forwards
                : SprintDirections.Backwards;
            cell.PrevCellState = cell.CellState;
            Test.PrevDistance = dist;
            Test.NextCellIndex = Test.Direction == SprintDirections.Forwards
                ? index + 1
                : index - 1;
            // The first trigger becomes time zero, so Startt is 0 and every later End is measured
            // from it. For example, an offset of 12000 and a later timestamp of 14500 give End
            // 2500.
            Test.TimestampOffset = timestamp;
            Test.Startt = timestamp - Test.TimestampOffset;
            Test.CycleStart = timestamp;
            Test.PrevTimestamp = timestamp;
            Test.Taken = DateTime.Now;
            Test.CurrentNestedPath = 0;
            Test.NestedLoopStatus = (0, false);

            Test.Result = new SpeedTestResult(Test)
            {
                Start = Test.Startt,
                Side = Test.TestSide,
                RestTime = 0,
                Taken = Test.Taken,
                RunNumber = Test.CurrentRun,
                IntervalResult = true
            };

            Test.ChangeCustomStatus("Sprinting", null, TestViewLedColors.Blue);

            // When the run is backwards, the roles swap: the first cell in the collection becomes
            // the finish and the triggering cell becomes the start.
            if (Test.Direction == SprintDirections.Backwards)
            {
                Test.PhotocellCollection.First().CellState = CellStates.Stop;
                cell.CellState = CellStates.Start;
            }

            return Task.FromResult(true);
        }

        // Interval start
        if (cell.CellState == CellStates.Start)
        {
            // A Start cell passed on run 1 at distance 0 announces the start again. Other
            // Start-cell passes only reset the interval clock.
            if (Test.CurrentRun == 1 && dist == 0)
            {
                var rd = new RoutingDataContainer
                {
                    SensorType = SensorType.Trigger,
                    TestCondition = ConditionCode
                };
                rd.LogicalCommands.Add(RdCommand.Start, true);
                Test.OnDataAvailable(null, [rd], null);
            }

            Test.ChangeCustomStatus("Sprinting", null, TestViewLedColors.Blue);
            Test.Startt = timestamp - Test.TimestampOffset;
            Test.CycleStart = timestamp;
            Test.PrevTimestamp = timestamp;

            var now = DateTime.Now;
            // The pending result is reused when one exists, so a restart at the Start cell
            // overwrites its start time, rest time and run number.
            if (Test.Result != null)
            {
                Test.Result.Start = Test.Startt;
                Test.Result.Side = Test.TestSide;
                Test.Result.RestTime = Test.RestTimeUsed;
                Test.Result.Taken = now;
                Test.Result.RunNumber = Test.CurrentRun;
            }
            else
            {
                Test.Result = new SpeedTestResult(Test)
                {
                    Start = Test.Startt,
                    Side = Test.TestSide,
                    RestTime = Test.RestTimeUsed,
                    Taken = now,
                    RunNumber = Test.CurrentRun,
                    IntervalResult = true
                };
            }

            Test.Taken = now;
            return Task.FromResult(true);
        }

        // Lap pass
        if (Test.Direction switch
        {
            SprintDirections.Forwards => index < Test.NextCellIndex,
            SprintDirections.Backwards => index > Test.NextCellIndex,
            _ => false
        })
        {
            // This is reached when the cell lies before NextCellIndex in the running direction.
            // For example, running forwards with NextCellIndex 3, a trigger from cell 2 is
            // dropped, while cell 3 or any later cell is accepted.
            return Task.FromResult(false);
        }

        // The absolute value keeps the lap distance positive when running backwards, where dist
        // decreases.
        double lapDistance = Math.Abs(dist - Test.PrevDistance);
        Test.End = timestamp - Test.TimestampOffset;

        // Timestamps are in milliseconds. For example, End 2500 and Startt 0 give IntervalTime 2.5
        // s, which is also added to TotalTime.
        Test.IntervalTime = (Test.End - Test.Startt) / 1000.0;
        Test.TotalTime += Test.IntervalTime;

        double intervalVelocity = 0.0;
        double averageVelocity = 0.0;

        if (cell.CellState != CellStates.Stop)
        {
            // Once nested paths have begun, triggers within 300 ms of the previous one are
            // dropped. PrevTimestamp still moves forward, so continuous chatter keeps being
            // dropped.
            if (Test.CurrentNestedPath > 0 && timestamp - Test.PrevTimestamp <= 300)
            {
                Test.PrevTimestamp = timestamp;
                return Task.FromResult(false);
            }

            Test.PrevTimestamp = timestamp;

            // A repeat pass beyond the recorded path count counts as a full nested path. For
            // example, NestedPathLength 10, IntervalTime 2.5, dist 20 and CurrentNestedPath 2 give
            // 4 m/s and Distance 40.
            if (Test.CurrentNestedPath > 0 &&
                Test.CurrentNestedPath > Test.NestedLoopStatus.numberOfPaths)
            {
                Test.NestedLoopStatus = (Test.CurrentNestedPath, true);
                intervalVelocity = Test.NestedPathLength / Test.IntervalTime;
                averageVelocity = (dist + Test.NestedPathLength * Test.CurrentNestedPath) / Test.TotalTime;
                Test.Result.IntervalDistance = Test.NestedPathLength;
                Test.Result.Distance = dist + Test.NestedPathLength * Test.CurrentNestedPath;
            }
            else
            {
                intervalVelocity = lapDistance / Test.IntervalTime;
                averageVelocity = (dist + Test.NestedPathLength * Test.CurrentNestedPath) / Test.TotalTime;
                Test.Result.IntervalDistance = lapDistance;
                Test.Result.Distance = dist + Test.NestedPathLength * Test.CurrentNestedPath;
            }

            Test.CurrentNestedPath++;

            // Trace with NumberOfNestedPaths 1. The first pass at cell i leaves the status at
            // (0,false), so NextCellIndex stays i. The second pass records (1,true), which matches
            // the setting, so NextCellIndex moves to i+1. With InfiniteNestedPaths set, the index
            // never advances.
            Test.NextCellIndex = Test.InfiniteNestedPaths
                ? index
                : Test.NestedLoopStatus.numberOfPaths == Test.NumberOfNestedPaths &&
                  Test.NestedLoopStatus.allNestedPathsCompleted
                    ? (Test.Direction == SprintDirections.Forwards ? index + 1 : index - 1)
                    : index;
        }
        else
        {
            // Unless nested paths are infinite, the stop cell only finishes the test after exactly
            // NumberOfNestedPaths paths are recorded and, when any are required, marked completed.
            // Otherwise the trigger is ignored.
            if (!Test.InfiniteNestedPaths)
            {
                var expected = Test.NumberOfNestedPaths == 0
                    ? 0
                    : Test.NumberOfNestedPaths;
                if (Test.NestedLoopStatus.numberOfPaths != expected ||
                    (expected > 0 && !Test.NestedLoopStatus.allNestedPathsCompleted))
                {
                    return Task.FromResult(false);
                }
            }

            intervalVelocity = lapDistance / Test.IntervalTime;
            // An uncompleted last path is not counted. For example, dist 30, NestedPathLength 10
            // and status (2,true) give Distance 50; with (2,false) the distance is 40.
            var nestedCount = Test.NestedLoopStatus.numberOfPaths > 0
                ? (Test.NestedLoopStatus.allNestedPathsCompleted
                    ? Test.NestedLoopStatus.numberOfPaths
                    : Test.NestedLoopStatus.numberOfPaths - 1)
                : 0;
            averageVelocity = (dist + Test.NestedPathLength * nestedCount) / Test.TotalTime;
            Test.Result.IntervalDistance = lapDistance;
            Test.Result.Distance = dist + Test.NestedPathLength * nestedCount;

            Test.CycleEnd = timestamp;
            // CycleTime runs from the last Start-cell pass, or from the test start, to this
            // finish, in seconds.
            Test.Result.CycleTime = (Test.CycleEnd - Test.CycleStart) / 1000.0;

            var stopRd = new RoutingDataContainer
            {
                SensorType = SensorType.Trigger,
                TestCondition = ConditionCode
            };
            stopRd.LogicalCommands.Add(RdCommand.Stop, true);
            Test.OnDataAvailable(null, [stopRd], null);

            Test.ChangeCustomStatus("Finished", null, TestViewLedColors.Blue);
            Test.TestFinished = true;
            Test.Finished = true;
        }

        Test.Result.End = Test.End;
        Test.Result.AverageVelocity = averageVelocity;
        Test.Result.IntervalVelocity = intervalVelocity;
        Test.Result.IntervalTime = Test.IntervalTime;
        Test.Result.RunTime = Test.TotalTime;

        // Offline tests still fill Test.Result but do not append it to Results or publish a
        // NewResult.
        if (!Test.Offline)
        {
            Test.Results.Add(Test.Result);
            var rd = new RoutingDataContainer
            {
                SensorType = SensorType.Trigger,
                TestCondition = ConditionCode,
                TestResult = Test.Result
            };
            rd.LogicalCommands.Add(RdCommand.NewResult, true);
            Test.OnDataAvailable(null, [rd], null);
        }

        if (Test.TestFinished)
        {
            Test.LedColor = TestViewLedColors.Blue;
            // The total time is cut to three decimals, not rounded, before it is appended to the
            // status text.
            Test.Status += $"    Time: {Test.TotalTime.TruncateDouble(3)} sec";
            Test.NotifyOnTestFinished();
        }
        else
        {
            // The next interval begins at this interval's End and distance, so consecutive
            // intervals share their boundary with no gap.
            Test.PrevDistance = dist;
            Test.Startt = Test.End;
            Test.Result = new SpeedTestResult(Test)
            {
                Start = Test.Startt,
                Side = Test.TestSide,
                RunNumber = Test.CurrentRun,
                Taken = DateTime.Now,
                RestTime = 0,
                IntervalResult = true
            };
        }

        return Task.FromResult(true);
    }
}
