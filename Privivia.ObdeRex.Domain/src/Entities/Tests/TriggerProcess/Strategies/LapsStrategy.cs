/*
 * Counts laps around a photocell circuit. Triggers must arrive in cell order, wrapping from
 * LastCellIndex back to 1. The first hit or release matching StartMode on the expected cell starts
 * the test. Each trigger then passes several filters: an out-of-order check, the running-state
 * handling of cell 1, and a 300 ms debounce. Only after these is an interval recorded for that
 * cell. Cell-1 passes more than 500 ms apart mark a lap and set TotalDistance, and such a pass
 * while CurrentLap equals TotalLaps finishes the test.
 */
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Sensors;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Entities.Units;

namespace Privivia.ObdeRex.Domain.Entities.Tests.TriggerProcess.Strategies;

public sealed class LapsStrategy : TestConditionStrategyBase
{
    public LapsStrategy(SpeedTest test) : base(test) { }

    public override TestConditionCode ConditionCode => TestConditionCode.Lps;

    protected override Task<bool> ProcessConditionAsync(TriggerProcessingContext ctx)
    {
        var index = ctx.Index;
        var edge = ctx.Edge;
        var dist = ctx.Dist;
        var sensor = ctx.Sensor;
        var templateUnit = ctx.TemplateUnit;

        ApplyPreserveAndLapFinish(ctx, BuildCell(ctx));

        // The order filter is skipped once the test has finished, so late triggers still reach the
        // remaining steps.
        if (templateUnit.PreferredUnit is PhotocellUnit && !Test.TestFinished)
        {
            if (!IsValidPassage(ctx))
                return Task.FromResult(false);
        }

        if (Test.TestStarted)
        {
            if (!HandleRunning(ctx))
                return Task.FromResult(false);
        }

        // HandleRunning may have reset the test to idle, so this check runs again on its own. The
        // same trigger can then start a new run.
        if (!Test.TestStarted)
        {
            if (!HandleStart(ctx))
                return Task.FromResult(false);

            InitResultOnStart(ctx);
            return Task.FromResult(true);
        }

        // This debounce measures from the last accepted or dropped trigger. For example, triggers
        // at 1000 and 1250 ms drop the second one and move PrevTimestamp to 1250.
        if (ctx.Timestamp - Test.PrevTimestamp <= 300)
        {
            Test.PrevTimestamp = ctx.Timestamp;
            return Task.FromResult(false);
        }

        // lap pass
        if (Test.FiveSecTimer.Enabled)
        {
            Test.FiveSecTimer.Stop();
            Test.OnDataAvailable(
                new TriggerSensor(new PhotocellUnit(), 0), [2, 1], null);
        }

        // Every accepted cell, not only cell 1, closes an interval. TotalDistance is whatever
        // HandleRunning last set.
        RecordIntervalResult(ctx, Test.TotalDistance, true);

        if (Test.TestFinished)
        {
            Test.FinishSensor = sensor;
            Test.FinishTemplateUnit = templateUnit;
            Test.FinishTimer.Start();
        }
        else
        {
            Test.PrevDistance = dist;
            Test.PrevTimestamp = ctx.Timestamp;
            Test.Startt = Test.End;
            Test.Result = new SpeedTestResult(Test)
            {
                Start = Test.Startt,
                Side = Test.TestSide,
                Taken = DateTime.Now,
                IntervalResult = true
            };

            // The expected cell wraps around the circuit. For example, with LastCellIndex 4, a
            // pass at cell 4 makes cell 1 the next expected cell.
            Test.NextCellIndex = index + 1;
            Test.LegacyCellIndex = index + 1;
            if (Test.NextCellIndex > Test.LastCellIndex) Test.NextCellIndex = 1;
            if (Test.LegacyCellIndex > Test.LastCellIndex) Test.LegacyCellIndex = 1;
        }

        // A recorded lap still returns false. Only the starting trigger returns true.
        return Task.FromResult(false);
    }

    private bool IsValidPassage(TriggerProcessingContext ctx)
    {
        var index = ctx.Index;

        // A trigger is out of order when it is below the expected cell, or above it while cell 1
        // is expected.
        if (index < Test.NextCellIndex ||
            (index > Test.NextCellIndex && Test.NextCellIndex == 1))
        {
            // An out-of-order cell 1 more than 500 ms after the previous trigger is accepted. This
            // lets a lap restart at the start cell.
            if (index == 1)
            {
                if (ctx.Timestamp - Test.PrevTimestamp <= 500)
                {
                    Test.PrevTimestamp = ctx.Timestamp;
                    return false;
                }
            }
            else
            {
                if (ctx.Timestamp - Test.PrevTimestamp > 500)
                {
                    // After a gap of more than 500 ms, the newest SprintCells entry is removed.
                    // The cell is rejected either way.
                    var sc = Test.SprintCells
                        .OrderBy(k => k.Timestamp).LastOrDefault();
                    if (sc != null) Test.SprintCells.Remove(sc);
                }
                Test.PrevTimestamp = ctx.Timestamp;
                return false;
            }
        }

        return true;
    }

    private bool HandleRunning(TriggerProcessingContext ctx)
    {
        var templateUnit = ctx.TemplateUnit;
        var index = ctx.Index;
        var edge = ctx.Edge;

        // Non-photocell units and start modes other than first-cell hit or release pass through
        // without cell-1 handling.
        if (templateUnit.PreferredUnit is not PhotocellUnit &&
            templateUnit.PreferredUnit is not PhotocellLegacyUnit)
            return true;

        if (Test.StartMode != StartModes.FirstCellHit &&
            Test.StartMode != StartModes.FirstCellRelease)
            return true;

        if (edge == 0) return false;

        if (index != 1) return true;

        // While FiveSecTimer runs, a cell-1 pass more than 500 ms after FirstCellPassingTime
        // abandons the run and returns to idle.
        if (Test.FiveSecTimer.Enabled)
        {
            if (ctx.Timestamp - Test.FirstCellPassingTime > 500)
                ResetToIdle(ctx);
            return true;
        }

        // A cell-1 pass on the final lap finishes the test. TotalDistance becomes LapLength times
        // CurrentLap, for example 400 × 3 = 1200.
        if (Test.CurrentLap == Test.TotalLaps &&
            ctx.Timestamp - Test.PrevTimestamp > 500)
        {
            Test.OnDataAvailable(ctx.Sensor, [0], templateUnit);
            Test.ChangeTestStatus(TestStatuses.Finished);
            Test.TotalDistance = Test.LapLength * Test.CurrentLap;
            Test.TestFinished = true;
            Test.LapFinished = true;
            Test.Finished = true;
            return true;
        }

        if (ctx.Timestamp - Test.PrevTimestamp > 500)
        {
            Test.TotalDistance = Test.LapLength * Test.CurrentLap;
            Test.LapFinished = true;
            return true;
        }

        return true;
    }

    private void ResetToIdle(TriggerProcessingContext ctx)
    {
        // This needs at least one SprintCells entry, because Last throws on an empty sequence.
        // Only the newest entry is kept.
        var lastCell = Test.SprintCells
            .OrderBy(k => k.Timestamp).Last();
        Test.SprintCells.Clear();
        Test.SprintCells.Add(lastCell);

        Test.FiveSecTimer.Stop();
        Test.TestStarted = false;
        Test.NextCellIndex = 1;
        Test.LegacyCellIndex = 1;
        Test.Started = false;
        Test.ChangeTestStatus(TestStatuses.Idle);
        Test.ChangeCustomStatus("Ready", null, TestViewLedColors.Blue);
    }

    private bool HandleStart(TriggerProcessingContext ctx)
    {
        var templateUnit = ctx.TemplateUnit;
        var edge = ctx.Edge;
        var index = ctx.Index;
        var sensor = ctx.Sensor;

        var isFirstCellHitMode = Test.StartMode == StartModes.FirstCellHit;
        var isFirstCellReleaseMode = Test.StartMode == StartModes.FirstCellRelease;

        if (!isFirstCellHitMode && !isFirstCellReleaseMode)
            return false;

        if (isFirstCellHitMode && edge == 0) return false;
        if (isFirstCellReleaseMode && edge == 1) return false;

        if (templateUnit.PreferredUnit is not PhotocellUnit &&
            templateUnit.PreferredUnit is not PhotocellLegacyUnit)
            return false;

        // The index must equal NextCellIndex.
        if (index != Test.NextCellIndex) return false;

        // FirstCellHit needs edge 1 and FirstCellRelease needs edge 0.
        var expectedEdge = isFirstCellHitMode ? 1 : 0;
        if ((isFirstCellHitMode ? edge != 1 : edge != 0))
            return false;
        if (expectedEdge != edge) return false;

        Test.TestStarted = true;
        Test.Started = true;
        Test.TotalDistance = 0;
        Test.ChangeTestStatus(TestStatuses.Started);
        Test.OnDataAvailable(sensor, [1], templateUnit);
        Test.ChangeCustomStatus("Sprinting", null, TestViewLedColors.Blue);
        Test.FiveSecTimer.Start();
        Test.PrevDistance = 0;
        Test.NextCellIndex++;
        Test.LegacyCellIndex++;
        if (Test.NextCellIndex > Test.LastCellIndex) Test.NextCellIndex = 1;
        if (Test.LegacyCellIndex > Test.LastCellIndex) Test.LegacyCellIndex = 1;

        // The previous lap count is saved before CurrentLap restarts at 1.
        Test.PrevLapNumber = Test.CurrentLap;
        Test.CurrentLap = 1;

        return true;
    }

    private void InitResultOnStart(TriggerProcessingContext ctx)
    {
        // The starting trigger becomes time zero. Setting PrevTimestamp here makes the 300 ms and
        // 500 ms gaps count from the start.
        Test.TimestampOffset = ctx.Timestamp;
        Test.Startt = ctx.Timestamp - Test.TimestampOffset;
        Test.Taken = DateTime.Now;
        Test.PrevTimestamp = ctx.Timestamp;

        Test.Result = new SpeedTestResult(Test)
        {
            Start = Test.Startt,
            Side = Test.TestSide,
            Taken = Test.Taken,
            IntervalResult = true
        };
    }
}
