/*
 * Gives every test-condition strategy the same front end for a raw trigger. ProcessAsync reads the
 * timestamp and edge from the data, resolves the cell index and distance, offsets the distance for
 * looping conditions and builds a SprintCell. It then filters legacy bounces and the post-test
 * recalculation signal before calling the subclass's ProcessConditionAsync. Subclasses use
 * ApplyPreserveAndLapFinish to store cells and RecordIntervalResult to compute splits. The context
 * object carries per-trigger values between steps, and all lasting state is read from and written
 * to the shared SpeedTest.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Template;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Entities.Tests.TriggerProcess.Interfaces;
using Privivia.ObdeRex.Domain.Entities.Units;
using Privivia.ObdeRex.Domain.Interfaces.Repository;
using Privivia.ObdeRex.Domain.Interfaces.Sensors;
using Privivia.ObdeRex.Domain.Interfaces.TestResults;
using Caliburn.Micro;

namespace Privivia.ObdeRex.Domain.Entities.Tests.TriggerProcess.Strategies
{
    /// <summary>
    /// Base class for test condition processing strategies.
    /// Contains all shared lifecycle code: validation, filtering, debounce, and cell recalculation.
    /// </summary>
    public abstract class TestConditionStrategyBase : ITestConditionStrategy
    {
        /// <summary>
        /// Shared with the owning test, and each step reads and changes its state, so strategies
        /// hold no state of their own.
        /// </summary>
        protected readonly SpeedTest Test;

        public abstract TestConditionCode ConditionCode { get; }

        protected TestConditionStrategyBase(SpeedTest test)
        {
            Test = test;
        }

        /// <summary>
        /// Shared entry point: validates context, filters rapid triggers, manages recalculation,
        /// then delegates condition-specific handling to <see cref="ProcessConditionAsync"/>.
        /// </summary>
        public async Task<bool> ProcessAsync(TriggerProcessingContext ctx)
        {
            // CanProcessData only gates the sprint-start modes; other modes keep processing when
            // it is false.
            if (!Test.CanProcessData)
            {
                if (Test.StartMode == StartModes.SprintStartBasic ||
                    Test.StartMode == StartModes.SprintStartOsg ||
                    Test.StartMode == StartModes.SprintStartOg)
                    return false;
            }

            // Parse the timestamp and edge from the sensor data
            ctx.Timestamp = (int)ctx.Data[0];
            // Both values are unboxed with exact-type casts, so Data[0] must hold a boxed int and
            // Data[1] a boxed byte, or an InvalidCastException is thrown. Timestamps are in
            // milliseconds, as the 300 ms and 500 ms windows and the division by 1000 assume.
            ctx.Edge = (byte)ctx.Data[1];

            // Resolve template unit and cell index/distance (shared by all photocell conditions)
            ResolveIndexAndDistance(ctx, out var index, out var dist);
            ctx.Index = index;
            ctx.Dist = dist;
            // TempDist starts as the raw distance and may be raised by AdjustTempDist. Dist stays
            // raw for the result calculation.
            ctx.TempDist = dist;

            // Apply lap/run offset for looping conditions
            AdjustTempDist(ctx);

            // Build the sprint cell
            var sprintCell = BuildSprintCell(ctx);

            // Debounce 300ms rapid triggers and handle post-test recalculation.
            // Returns true when processing should stop here.
            if (await HandleDebounceAndRecalculation(ctx, sprintCell))
                return false;

            // Delegate to concrete condition-specific logic
            return await ProcessConditionAsync(ctx);
        }

        /// <summary>
        /// Gets the cell index and raw distance from the template unit.
        /// Legacy units with type id 7 keep index and distance at 0.
        /// </summary>
        private void ResolveIndexAndDistance(TriggerProcessingContext ctx, out int index, out float dist)
        {
            index = 0;
            dist = 0;

            if (Test.LegacyPhotocells)
            {
                EnsureTemplateAssigned(ctx);
                if (ctx.TemplateUnit.UnitTypeMseId != 7)
                {
                    index = Test.LegacyCellIndex;
                    // Legacy cells are numbered in arrival order through LegacyCellIndex. The
                    // distance comes from the template's CD property for that number, e.g. the
                    // third pass reads "CD3". A missing or unparsable value leaves dist at 0.
                    float.TryParse(ctx.TemplateUnit.Template.GetProperty("CD" + index), out dist);
                }
            }
            else
            {
                // Non-legacy units carry their own Index and CellDistance properties, and parse
                // failures leave 0.
                int.TryParse(ctx.TemplateUnit.GetProperty("Index"), out index);
                float.TryParse(ctx.TemplateUnit.GetProperty("CellDistance"), out dist);
            }
        }

        /// <summary>
        /// Ensures the template unit has its Template navigation property populated.
        /// </summary>
        private void EnsureTemplateAssigned(TriggerProcessingContext ctx)
        {
            if (ctx.TemplateUnit.Template == null)
            {
                // The template is taken from the current protocol step and persisted at once, so
                // this unit keeps the link.
                ctx.TemplateUnit.Template = Test.ProtocolStep.Template;
                IoC.Get<IAppDataManager>().Persist(ctx.TemplateUnit);
            }
        }

        /// <summary>
        /// Adjusts the temporary distance by adding lap/run offsets for looping conditions.
        /// </summary>
        private void AdjustTempDist(TriggerProcessingContext ctx)
        {
            // The unit's own TestCondition takes precedence. A value of 0 means unset and falls
            // back to the template's condition.
            var condition = ctx.TemplateUnit.TestCondition != TestConditionCode.None
                ? ctx.TemplateUnit.TestCondition
                : Test.ProtocolStep.Template.Condition.TestConditionId;

            if (ctx.Index == 1)
            {
                var cellOffset = 0;
                if (condition == TestConditionCode.Lps)
                {
                    // Cell 1 counts as a lap boundary only once the run is under way and the
                    // five-second window has closed. PreserveTheCell then makes
                    // ApplyPreserveAndLapFinish keep this cell in TempSprintCells.
                    if (Test is { TestStarted: true, FiveSecTimer.Enabled: false })
                    {
                        cellOffset = Test.CurrentLap;
                        Test.PreserveTheCell = true;
                    }
                    // A cell-1 trigger within 500 ms of the last one gets PrevDistance added;
                    // otherwise whole laps are added. Example: LapLength 20, CurrentLap 3, 2000 ms
                    // since the last trigger and a cell distance of 0 give TempDist 60.
                    ctx.TempDist += (ctx.Timestamp - Test.PrevTimestamp <= 500) ? Test.PrevDistance : Test.LapLength * cellOffset;
                }
                else if (condition == TestConditionCode.Shs)
                {
                    if (Test is { TestStarted: true, FiveSecTimer.Enabled: false })
                    {
                        cellOffset = Test.CurrentRun;
                        Test.PreserveTheCell = true;
                    }
                    // Shs offsets by CurrentRun instead of CurrentLap and has no 500 ms case.
                    ctx.TempDist += Test.LapLength * cellOffset;
                }
            }
            else
            {
                // Other cells get the laps before the current one added. Example: cell distance
                // 10, LapLength 20 and CurrentLap 3 give 50. RearrangeCells is cleared on every
                // such trigger.
                ctx.TempDist += Test.LapLength * (Test.CurrentLap - 1);
                Test.RearrangeCells = false;
            }
        }

        /// <summary>
        /// Creates a SprintCell from the current context.
        /// </summary>
        private SprintCell BuildSprintCell(TriggerProcessingContext ctx)
        {
            // Lap and run numbers of 0 are stored as 1.
            return new SprintCell
            {
                Timestamp = ctx.Timestamp,
                Index = ctx.Index,
                Dist = ctx.TempDist,
                Edge = ctx.Edge,
                LapNumber = Test.CurrentLap == 0 ? 1 : Test.CurrentLap,
                RunNumber = Test.CurrentRun == 0 ? 1 : Test.CurrentRun
            };
        }

        /// <summary>
        /// Filters duplicate triggers within 300ms debounce. On legacy photocells a trigger within 300ms
        /// of the previous one, or the last value, is stored as a cell and stops further processing.
        /// Handles post-test recalculation when the user requests it after a test has finished.
        /// </summary>
        /// <returns>true if processing should stop at this call; false to continue with condition-specific logic.</returns>
        private async Task<bool> HandleDebounceAndRecalculation(TriggerProcessingContext ctx, SprintCell sprintCell)
        {
            // Continues (returns false) unless the trigger is the LastValue signal or a legacy
            // bounce within 300 ms of PrevTimestamp. Example: after a trigger at 10000, a legacy
            // one at 10250 is a bounce, while one at 10400 passes through.
            if (!(ctx.Timestamp - Test.PrevTimestamp <= 300 && Test.LegacyPhotocells) && !ctx.LastValue)
                return false;

            Test.PrevTimestamp = ctx.Timestamp;

            if (!ctx.LastValue)
            {
                // A bounce is stored with the last stored cell's index and distance, so it never
                // advances the sequence.
                sprintCell.Index = Test.SprintCells.Last().Index;
                sprintCell.Dist = Test.SprintCells.Last().Dist;
            }

            Test.SprintCells.Add(sprintCell);

            // Recalculation: user pressed validate/finish after the graph was rendered
            if (ctx.LastValue && Test.TestStatus == TestStatuses.Recalculating)
            {
                Test.FinishSensor = ctx.Sensor;
                Test.FinishTemplateUnit = ctx.TemplateUnit;
                Test.TestFinished = true;
                if (!Test.Offline)
                {
                    // Online, the finish handler runs on a thread-pool thread and is awaited;
                    // offline it runs inline. Both paths wait for it before returning.
                    await Task.Run(() => Test.FinishTimerOnElapsed(null, null));
                }
                else
                {
                    Test.FinishTimerOnElapsed(null, null);
                }
            }

            // Returning true makes ProcessAsync return false without calling the subclass.
            return true;
        }

        /// <summary>
        /// Handles cell preservation and lap-finish recalculation.
        /// </summary>
        protected void ApplyPreserveAndLapFinish(TriggerProcessingContext ctx, SprintCell sprintCell)
        {
            // PreserveTheCell is consumed once, so only the trigger that set it in AdjustTempDist
            // is kept in TempSprintCells.
            if (Test.PreserveTheCell)
            {
                Test.PreserveTheCell = false;
                Test.TempSprintCells.Add(sprintCell);
            }

            if (Test.LapFinished)
            {
                // On a lap finish this trigger isn't stored directly. Unless cells are being
                // rearranged, the latest preserved cell is added instead, and then FinalizeLap
                // runs.
                if (!Test.RearrangeCells && Test.TempSprintCells.Any())
                    Test.SprintCells.Add(Test.TempSprintCells.Last());
                Test.FinalizeLap(Test.RearrangeCells);
            }
            else
            {
                Test.SprintCells.Add(sprintCell);
            }
        }

        /// <summary>
        /// Computes a SpeedTestResult for interval-based conditions (Sst, Sft, Lps, Shs).
        /// </summary>
        protected void RecordIntervalResult(TriggerProcessingContext ctx, float dist, bool addToResults = true)
        {
            // Measures the interval from Startt to this trigger, relative to TimestampOffset, and
            // adds it to TotalTime; both velocities treat dist as the cumulative distance.
            // Example: Startt 1850, End 3250, dist 20 and PrevDistance 10 give 1.4 s and 7.14 m/s;
            // TotalTime 1.85 + 1.4 = 3.25 s gives an average of 6.15 m/s.
            Test.End = ctx.Timestamp - Test.TimestampOffset;
            Test.IntervalTime = (Test.End - Test.Startt) / 1000d;
            Test.TotalTime += Test.IntervalTime;

            var intervalAverageVelocity = (dist - Test.PrevDistance) / Test.IntervalTime;
            var averageVelocity = dist / Test.TotalTime;

            double difference = 0;
            // Fatigue is compared with the first stored result's interval velocity, taken from
            // TempResultsList offline or Results online, and the first interval gets 0. Example:
            // 5.0 m/s first and 4.5 m/s now give 100 - 90 = 10.
            if (Test.Offline ? Test.TempResultsList.Any() : Test.Results.Any())
            {
                var firstVelocity = Test.Offline
                    ? ((SpeedTestResult)Test.TempResultsList.First()).IntervalVelocity
                    : ((SpeedTestResult)Test.Results.First()).IntervalVelocity;
                difference = 100 - intervalAverageVelocity / firstVelocity * 100;
            }

            Test.Result.End = Test.End;
            Test.Result.Distance = dist;
            Test.Result.AverageVelocity = averageVelocity;
            Test.Result.IntervalVelocity = intervalAverageVelocity;
            Test.Result.IntervalTime = Test.IntervalTime;
            Test.Result.RunTime = Test.TotalTime;
            Test.Result.Fatigue = difference;

            // With addToResults false, the current Result is only filled in, not stored or
            // published.
            if (!addToResults)
                return;

            // Online results are stored and published through OnDataAvailable; offline results
            // only collect in TempResultsList.
            if (!Test.Offline)
            {
                Test.Results.Add(Test.Result);
                Test.OnDataAvailable(ctx.Sensor, new object[] { Test.Result }, ctx.TemplateUnit);
            }
            else
            {
                Test.TempResultsList.Add(Test.Result);
            }
        }

        /// <summary>
        /// Builds a SprintCell used in contact-time and multi-cell conditions.
        /// </summary>
        protected SprintCell BuildCell(TriggerProcessingContext ctx)
        {
            // Uses the lap-adjusted TempDist, so stored cells carry cumulative distance while
            // results use the raw Dist.
            return new SprintCell
            {
                Timestamp = ctx.Timestamp,
                Index = ctx.Index,
                Dist = ctx.TempDist,
                Edge = ctx.Edge,
                LapNumber = Test.CurrentLap == 0 ? 1 : Test.CurrentLap,
                RunNumber = Test.CurrentRun == 0 ? 1 : Test.CurrentRun
            };
        }

        /// <summary>
        /// Template-method hook: each strategy implements its condition-specific processing here.
        /// </summary>
        protected abstract Task<bool> ProcessConditionAsync(TriggerProcessingContext ctx);
    }
}
