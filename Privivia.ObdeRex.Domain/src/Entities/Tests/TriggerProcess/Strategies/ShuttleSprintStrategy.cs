/*
 * Turns photocell gate events into shuttle sprint run results on the shared SpeedTest. The entry
 * point ignores non-photocell units, runs the shared preserve/lap-finish step, finds the
 * PhotocellObj for the unit and picks the single-gate or dual-gate handler from Test.Gates. Both
 * handlers keep their state on Test and on each cell's CellState/PrevCellState pair. The first
 * valid event starts the clock and run 1, a Start-state cell opens a run, and a Stop-state cell
 * closes it, writes a SpeedTestResult and flips back to Start. The test finishes when a run closes
 * with CurrentRun equal to ShuttleRuns.
 */
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Common.Extensions;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Entities.Units;
using Privivia.ObdeRex.Domain.Interfaces.Sensors;
using Privivia.ObdeRex.Domain.Interfaces.Template;
using Privivia.ObdeRex.Domain.Entities.Tests;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Privivia.ObdeRex.Domain.Entities.Tests.TriggerProcess.Strategies
{
    /// <summary>
    /// Strategy for the Shuttle Sprint test.
    ///
    /// Operates on the same photocell infrastructure as the Long Distance Running strategy
    /// (multi-gate, direction reversal). Reaching ShuttleRuns on a gate arrival ends the test.
    ///
    /// Does NOT write LapNumber / SpeedTestResult.LastCell.
    /// </summary>
    public sealed class ShuttleSprintStrategy : TestConditionStrategyBase
    {
        public ShuttleSprintStrategy(SpeedTest test) : base(test) { }

        public override TestConditionCode ConditionCode => TestConditionCode.Shs;

        // ================================================================
        // Entry point
        // ================================================================

        protected override Task<bool> ProcessConditionAsync(TriggerProcessingContext ctx)
        {
            // Only photocell units drive this strategy; any other preferred unit returns false
            // before any test state is touched.
            if (ctx.TemplateUnit.PreferredUnit is not PhotocellUnit) return Task.FromResult(false);

            // Runs before the cell lookup, so it happens even when the unit has no matching
            // PhotocellObj.
            ApplyPreserveAndLapFinish(ctx, BuildCell(ctx));

            // Cells are matched to the triggering template unit by equality; with no match the
            // event is dropped.
            var cellObj = Test.PhotocellCollection.FirstOrDefault(d => d.TempUnit == ctx.TemplateUnit);
            if (cellObj == null) return Task.FromResult(false);

            // Any Gates value other than 1, including 0, takes the dual-gate path.
            return Task.FromResult(Test.Gates != 1
                ? ProcessDualGate(ctx, cellObj)
                : ProcessSingleGate(ctx, cellObj));
        }

        // ================================================================
        // SINGLE GATE
        // ================================================================

        private bool ProcessSingleGate(TriggerProcessingContext ctx, PhotocellObj cellObj)
        {
            byte edge = ctx.Edge;
            int index = ctx.Index;
            float distance = ctx.Dist;
            ISensor sensor = ctx.Sensor;
            var unit = ctx.TemplateUnit;

            // An edge of 0 is ignored; only nonzero edges move the state machine.
            if (edge == 0) return false;

            // Before the test has started, only a cell in Start state can begin it; a Stop-state
            // cell is dropped until then.
            if (!Test.TestStarted)
            {
                if (cellObj.CellState != CellStates.Start)
                    return false;

                Test.OnDataAvailable(sensor, new object[] { 1 }, unit);
                Test.TestStarted = true;
                Test.CurrentRun = 1;
                cellObj.PrevCellState = cellObj.CellState;
                cellObj.CellState = CellStates.Stop;
                Test.ChangeCustomStatus("Sprinting", null, TestViewLedColors.Blue);
                Test.Started = true;
                // With more than one cell the expected index moves up by one; with a single cell
                // it stays 0 and the gate-order check below does not apply.
                Test.NextCellIndex = Test.PhotocellCollection.Count > 1 ? Test.NextCellIndex + 1 : 0;
                Test.PrevDistance = distance;
                // TimestampOffset is the first event's timestamp, so Startt here is always 0 and
                // every later Start/End is in milliseconds since the first trigger.
                Test.TimestampOffset = ctx.Timestamp;
                Test.Startt = ctx.Timestamp - Test.TimestampOffset;
                Test.PrevTimestamp = ctx.Timestamp;
                Test.Taken = DateTime.Now;
                Test.Result = new SpeedTestResult(Test) { Start = Test.Startt, Side = Test.TestSide, RestTime = 0, Taken = Test.Taken, RunNumber = Test.CurrentRun };
                return true;
            }

            // After the start, a Start-state cell opens a new run. The run counter only advances
            // when PrevCellState differs from CellState, which is the case right after an arrival
            // flipped the cell from Stop. A repeated Start event restarts timing without counting
            // a run.
            if (cellObj.CellState == CellStates.Start)
            {
                Test.ChangeCustomStatus("Sprinting", null, TestViewLedColors.Blue);
                if (cellObj.PrevCellState != cellObj.CellState)
                {
                    cellObj.PrevCellState = cellObj.CellState;
                    Test.CurrentRun++;
                    Test.OnDataAvailable(sensor, new object[] { 5 }, unit);
                }
                cellObj.PrevCellState = cellObj.CellState;
                cellObj.CellState = CellStates.Stop;
                Test.Startt = ctx.Timestamp - Test.TimestampOffset;
                Test.PrevTimestamp = ctx.Timestamp;
                // Rest time is the gap since the last arrival in seconds, so an arrival at 12000
                // ms and a restart at 15500 ms give 3.5. Run 1 has no earlier arrival and reports
                // 0.
                Test.RestTimeUsed = Test.CurrentRun == 1 ? 0 : (ctx.Timestamp - Test.RestTimeStart) / 1000F;
                Test.Result = new SpeedTestResult(Test) { Start = Test.Startt, Side = Test.TestSide, RestTime = Test.RestTimeUsed, Taken = DateTime.Now, RunNumber = Test.CurrentRun };
                return true;
            }

            // Cell just fired Stop on the run. Honour the "must reach all gates in order" rule
            // before counting the run.
            if (Test.PhotocellCollection.Count > 1 && index < Test.NextCellIndex)
                return false;

            // On arrival the cell flips back to Start so that its next event opens a run; reaching
            // ShuttleRuns ends the test, otherwise the run simply closes.
            if (cellObj.CellState == CellStates.Stop)
            {
                cellObj.PrevCellState = cellObj.CellState;
                cellObj.CellState = CellStates.Start;

                if (Test.CurrentRun == Test.ShuttleRuns)
                {
                    Test.OnDataAvailable(sensor, new object[] { 0 }, unit);
                    Test.ChangeCustomStatus("Finished", null, TestViewLedColors.Blue);
                    Test.TestFinished = true;
                    Test.Finished = true;
                }
                else
                {
                    Test.OnDataAvailable(sensor, new object[] { 4 }, unit);
                }
            }

            // RestTimeStart marks this arrival for the next run's rest time. IntervalTime is this
            // run's duration in seconds and TotalTime adds it up across runs, so Startt 4000 and
            // End 9250 add 5.25 s.
            Test.End = ctx.Timestamp - Test.TimestampOffset;
            Test.RestTimeStart = ctx.Timestamp;
            Test.IntervalTime = (Test.End - Test.Startt) / 1000d;
            Test.TotalTime += Test.IntervalTime;

            double intervalVelocity, averageVelocity;
            // When both the previous and the current distance are 0, ShuttleLapLength is the run
            // distance. For example, 20 m in 4 s gives an interval speed of 5 m/s, and 3 runs
            // totalling 12 s give an average of 60/12 = 5 m/s.
            if (Test.PrevDistance == distance && distance == 0)
            {
                intervalVelocity = Test.ShuttleLapLength / Test.IntervalTime;
                averageVelocity = Test.ShuttleLapLength * Test.CurrentRun / Test.TotalTime;
                Test.Result.Distance = Test.ShuttleLapLength;
            }
            else
            {
                // Otherwise the run distance is the absolute gap between the two distances, and
                // the average assumes that every run covered that same gap.
                intervalVelocity = Math.Abs(distance - Test.PrevDistance) / Test.IntervalTime;
                averageVelocity = Math.Abs(distance - Test.PrevDistance) * Test.CurrentRun / Test.TotalTime;
                Test.Result.Distance = Math.Abs(distance - Test.PrevDistance);
            }

            Test.Result.End = Test.End;
            Test.Result.AverageVelocity = averageVelocity;
            Test.Result.IntervalVelocity = intervalVelocity;
            Test.Result.IntervalTime = Test.IntervalTime;
            Test.Result.RunTime = Test.TotalTime;

            // Online, the result is stored and published; offline, only the latest result is kept
            // in RecalculatedResult.
            if (!Test.Offline)
            {
                Test.Results.Add(Test.Result);
                Test.OnDataAvailable(sensor, new object[] { Test.Result }, unit);
            }
            else
                Test.RecalculatedResult = Test.Result;

            // A finished test appends the total time, truncated to three decimals, to the status.
            // An unfinished one starts the next result at this run's End with the current distance
            // as its base.
            if (Test.TestFinished)
            {
                Test.LedColor = TestViewLedColors.Blue;
                Test.Status += "    Time: " + (Test.TotalTime).TruncateDouble(3) + " sec";
                Test.NotifyOnTestFinished();
            }
            else
            {
                Test.PrevDistance = distance;
                Test.Startt = Test.End;
                Test.Result = new SpeedTestResult(Test) { Start = Test.Startt, Side = Test.TestSide };
            }

            // This method never changes Direction, so the expected index is one step from the cell
            // that fired.
            Test.NextCellIndex = Test.Direction == SprintDirections.Forwards ? index + 1 : index - 1;

            // Arrivals return false, while the start events above return true.
            return false;
        }

        // ================================================================
        // DUAL GATE
        // ================================================================

        private bool ProcessDualGate(TriggerProcessingContext ctx, PhotocellObj cellObj)
        {
            int timestamp = ctx.Timestamp;
            byte edge = ctx.Edge;
            int index = ctx.Index;
            float distance = ctx.Dist;
            ISensor sensor = ctx.Sensor;
            var unit = ctx.TemplateUnit;

            if (edge == 0) return false;

            // ----------------------------------------------------------
            // TestStarted == false: expects FIRST valid Shuttle sprint event.
            // Valid first events: a cell in Start or Stop state.
            // ----------------------------------------------------------
            if (!Test.TestStarted)
            {
                if (cellObj.CellState != CellStates.Start && cellObj.CellState != CellStates.Stop)
                    return false;

                Test.OnDataAvailable(sensor, new object[] { 1 }, unit);
                Test.TestStarted = true;
                Test.Started = true;
                Test.CurrentRun = 1;
                // The first cell's state sets the direction: a Start cell means Forward and a Stop
                // cell means Backwards.
                Test.Direction = cellObj.CellState == CellStates.Start ? SprintDirections.Forwards : SprintDirections.Backwards;
                cellObj.PrevCellState = cellObj.CellState;
                Test.ChangeCustomStatus("Sprinting", null, TestViewLedColors.Blue);

                // For a backwards start, the first collection cell becomes the Stop target. The
                // triggering cell is set to Start with a matching PrevCellState, so its next Start
                // event does not count a second run.
                if (cellObj.CellState == CellStates.Stop)
                {
                    Test.PhotocellCollection.First().CellState = CellStates.Stop;
                    cellObj.CellState = CellStates.Start;
                    cellObj.PrevCellState = CellStates.Start;
                }

                Test.PrevDistance = distance;
                // The expected next index is one above the triggering index for Forward and one
                // below for Backwards, so a backwards start at index 3 expects index 2.
                Test.NextCellIndex = Test.Direction == SprintDirections.Forwards ? index + 1 : index - 1;

                Test.TimestampOffset = timestamp;
                Test.Startt = 0;
                // CycleStart keeps the raw timestamp rather than the offset one, because CycleTime
                // is taken from raw timestamps.
                Test.CycleStart = timestamp;
                Test.PrevTimestamp = timestamp;
                Test.Taken = DateTime.Now;
                Test.Result = new SpeedTestResult(Test)
                {
                    Start = Test.Startt,
                    Side = Test.TestSide,
                    RestTime = 0,
                    Taken = Test.Taken,
                    RunNumber = Test.CurrentRun
                };
                return true;
            }

            // ----------------------------------------------------------
            // Cell is Start: sprinter has just LEFT the gate on this run.
            // ----------------------------------------------------------
            if (cellObj.CellState == CellStates.Start)
            {
                // On run 1 with a zero distance, the start notification is sent again. On run 1 the
                // rest time is forced to 0 below.
                if (Test.CurrentRun == 1 && distance == 0)
                {
                    Test.OnDataAvailable(sensor, new object[] { 1 }, unit);
                }

                Test.ChangeCustomStatus("Sprinting", null, TestViewLedColors.Blue);

                // A run is counted only when the cell was just flipped from Stop and more than 500
                // ms have passed since the last arrival (CycleEnd). A trigger within half a second
                // of an arrival restarts timing without adding a run.
                if (cellObj.PrevCellState != cellObj.CellState && timestamp - Test.CycleEnd > 500)
                {
                    cellObj.PrevCellState = cellObj.CellState;
                    Test.CurrentRun++;
                    Test.OnDataAvailable(sensor, new object[] { 5 }, unit);
                }

                Test.Startt = timestamp - Test.TimestampOffset;
                Test.CycleStart = timestamp;
                Test.PrevTimestamp = timestamp;

                if (Test.CurrentRun == 1)
                {
                    Test.RestTimeUsed = 0;
                }
                else
                {
                    // Seconds since the last arrival, as in the single-gate path.
                    Test.RestTimeUsed = (timestamp - Test.RestTimeStart) / 1000F;
                }
                Test.Result = new SpeedTestResult(Test)
                {
                    Start = Test.Startt,
                    Side = Test.TestSide,
                    RestTime = Test.RestTimeUsed,
                    Taken = DateTime.Now,
                    RunNumber = Test.CurrentRun
                };
                return true;
            }

            // ----------------------------------------------------------
            // Cell is Stop: sprinter has just ARRIVED at this gate.
            // ----------------------------------------------------------
            //
            // First, eliminate cells that aren't the expected target for this sprint event.
            if (Test.Direction == SprintDirections.Forwards && index < Test.NextCellIndex)
                return false;
            // Cells past the expected index in the travel direction get through this filter and
            // are treated as skipped gates below.
            if (Test.Direction == SprintDirections.Backwards && index > Test.NextCellIndex)
                return false;

            // Set when the arriving cell is not the expected one; it forces the split-result
            // branch below.
            bool selection = false;

            if (cellObj.CellState == CellStates.Stop)
            {
                // A forward arrival needs the first cell's CellState to equal its PrevCellState,
                // otherwise the event is dropped; the first cell is then held at Stop. The
                // backwards check below does the same with the last cell.
                if (Test.Direction == SprintDirections.Forwards)
                {
                    PhotocellObj firstCell = Test.PhotocellCollection.FirstOrDefault();
                    if (firstCell.CellState != firstCell.PrevCellState)
                        return false;
                    firstCell.PrevCellState = firstCell.CellState;
                    firstCell.CellState = CellStates.Stop;
                }

                if (Test.Direction == SprintDirections.Backwards)
                {
                    PhotocellObj lastCell = Test.PhotocellCollection.LastOrDefault();
                    if (lastCell.CellState != lastCell.PrevCellState)
                        return false;
                    lastCell.PrevCellState = lastCell.CellState;
                    lastCell.CellState = CellStates.Stop;
                }

                cellObj.PrevCellState = cellObj.CellState;
                cellObj.CellState = CellStates.Start;
                // The direction reverses on every accepted arrival, so the checks from here on see
                // the new direction.
                Test.Direction = Test.Direction != SprintDirections.Forwards ? SprintDirections.Forwards : SprintDirections.Backwards;

                if (Test.CurrentRun == Test.ShuttleRuns)
                {
                    Test.OnDataAvailable(sensor, new object[] { 0 }, unit);
                    Test.ChangeCustomStatus("Finished", null, TestViewLedColors.Blue);
                    Test.TestFinished = true;
                    Test.Finished = true;
                }
                else
                {
                    Test.OnDataAvailable(sensor, new object[] { 4 }, unit);
                }

                // CycleTime runs from the last Start event, or from the test start, to this
                // arrival, in seconds.
                Test.CycleEnd = timestamp;
                Test.Result.CycleTime = (Test.CycleEnd - Test.CycleStart) / 1000d;
                if (index != Test.NextCellIndex)
                    selection = true;
            }

            // ----------------------------------------------------------
            // Cycle / Speed / Recalc
            // ----------------------------------------------------------
            Test.End = timestamp - Test.TimestampOffset;
            Test.RestTimeStart = timestamp;
            Test.IntervalTime = (Test.End - Test.Startt) / 1000d;
            Test.TotalTime += Test.IntervalTime;

            // The interval speed uses only this run's distance gap. The average adds the distances
            // of all stored results, so 40 m stored plus a 20 m gap over a 12 s total gives 5 m/s.
            double intervalVelocity = Math.Abs(distance - Test.PrevDistance) / Test.IntervalTime;
            float sum = 0f;
            if (Test.Results.Any())
            {
                sum = Test.Results.Cast<SpeedTestResult>().Sum(a => a.Distance);
            }
            double averageVelocity = (Math.Abs(distance - Test.PrevDistance) + sum) / Test.TotalTime;

            Test.Result.End = Test.End;

            // When the arrival index is past NextCellIndex for the current Direction, or selection
            // is set, the run is split at the skipped gate. The first part is the distance up to
            // that gate and the second is the distance from it to this cell, both with speeds and
            // times zeroed.
            if (((Test.Direction == SprintDirections.Forwards && index > Test.NextCellIndex)
                 || (Test.Direction == SprintDirections.Backwards && index < Test.NextCellIndex))
                || selection)
            {
                // The skipped gate is found among the primary template units by an Index property
                // equal to NextCellIndex. If none matches, no split is written and the current
                // Result is stored without distance or speed values from this step.
                ITemplateUnit helper = Test.Template.UnitTypes
                    .Where(x => x.IsPrimary)
                    .FirstOrDefault(x => x.GetProperty("Index") == Test.NextCellIndex.ToString());

                if (helper != null)
                {
                    string cellDistance = helper.GetProperty("CellDistance");
                    int tempVariable = 0;
                    // A missing or non-integer CellDistance leaves the first part's distance unset
                    // and tempVariable at 0, so the second part's distance becomes the absolute
                    // value of the current distance.
                    if (!cellDistance.IsNullOrEmpty() && int.TryParse(cellDistance, out tempVariable))
                    {
                        Test.Result.Distance = Math.Abs(tempVariable - Test.PrevDistance);
                    }
                    Test.Result.AverageVelocity = 0;
                    Test.Result.IntervalVelocity = 0;
                    Test.Result.IntervalTime = 0;
                    Test.Result.RunTime = 0;
                    Test.Result.CycleTime = null;
                    if (!Test.Offline)
                    {
                        Test.Results.Add(Test.Result);
                        Test.OnDataAvailable(sensor, new object[] { Test.Result }, unit);
                    }
                    // The second part starts at this arrival's End and carries the total and cycle
                    // times only when selection is set. The common step below stores it too, so an
                    // online split adds two results.
                    Test.Result = new SpeedTestResult(Test)
                    {
                        Start = Test.End,
                        Side = Test.TestSide,
                        RunNumber = Test.CurrentRun,
                        Distance = Math.Abs(tempVariable - distance),
                        AverageVelocity = 0,
                        IntervalVelocity = 0,
                        IntervalTime = 0,
                        RunTime = selection ? Test.TotalTime : 0,
                        CycleTime = selection ? (double?)(Test.CycleEnd - Test.CycleStart) / 1000 : null
                    };
                }
            }
            else
            {
                // Normal arrival at the expected gate: the run gets its distance gap, both speeds,
                // the interval time and the running total.
                Test.Result.Distance = Math.Abs(distance - Test.PrevDistance);
                Test.Result.AverageVelocity = averageVelocity;
                Test.Result.IntervalVelocity = intervalVelocity;
                Test.Result.IntervalTime = Test.IntervalTime;
                Test.Result.RunTime = Test.TotalTime;
            }

            if (!Test.Offline)
            {
                Test.Results.Add(Test.Result);
                Test.OnDataAvailable(sensor, new object[] { Test.Result }, unit);
            }
            else
                Test.RecalculatedResult = Test.Result;

            if (Test.TestFinished)
            {
                Test.LedColor = TestViewLedColors.Blue;
                Test.Status += "    Time: " + (Test.TotalTime).TruncateDouble(3) + " sec";
                Test.NotifyOnTestFinished();
            }
            else
            {
                Test.PrevDistance = distance;
                Test.Startt = Test.End;
                Test.Result = new SpeedTestResult(Test) { Start = Test.Startt, Side = Test.TestSide, RunNumber = Test.CurrentRun };
            }

            // Taken from the already reversed direction, so the next expected gate lies back
            // toward where the runner came from.
            Test.NextCellIndex = Test.Direction == SprintDirections.Forwards ? index + 1 : index - 1;

            // For Forward, NextCellIndex is index + 1, so an unfinished event returns false here.
            // For Backwards, and for a finishing event, the method returns true.
            if (Test.TestStarted && ctx.TemplateUnit.PreferredUnit is PhotocellUnit
                && index < Test.NextCellIndex && !Test.TestFinished)
                return false;
            return true;
        }
    }
}
