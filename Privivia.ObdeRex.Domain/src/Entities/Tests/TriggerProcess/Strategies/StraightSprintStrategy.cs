/*
 * Drives a straight sprint test from single trigger signals after the base class has parsed,
 * debounced and placed them. Each trigger is first stored as a cell. Then, depending on the Test's
 * started and finished flags, it either starts the test from the configured start device or is
 * handled as a running event: a start-device cancel, a photocell split or the final gate. Splits
 * go through ProcessInterval, which records the result, opens the next interval's result and
 * advances NextCellIndex. Reaching TotalDistance hands off to the Test's FinishTimer. All state
 * lives on the shared SpeedTest, so the order of these calls decides what each later trigger sees.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Sensors;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Entities.Tests.TriggerProcess.Interfaces;
using Privivia.ObdeRex.Domain.Entities.Units;
using Privivia.ObdeRex.Domain.Interfaces.Sensors;

namespace Privivia.ObdeRex.Domain.Entities.Tests.TriggerProcess.Strategies
{
    /// <summary>
    /// Handles straight_sprint (SST) test condition processing.
    /// </summary>
    public sealed class StraightSprintStrategy : TestConditionStrategyBase
    {
        public StraightSprintStrategy(SpeedTest test) : base(test) { }

        public override TestConditionCode ConditionCode => TestConditionCode.Sst;

        /// <summary>
        /// Returns true only on the trigger that starts the test. Running, finished and rejected
        /// triggers all return false.
        /// </summary>
        protected override Task<bool> ProcessConditionAsync(TriggerProcessingContext ctx)
        {
            var templateUnit = ctx.TemplateUnit;
            var sensor = ctx.Sensor;
            var index = ctx.Index;
            var dist = ctx.Dist;
            var edge = ctx.Edge;

            var cell = BuildCell(ctx);
            // The cell is stored before any check, so triggers rejected below still appear in
            // SprintCells. When LapFinished is set, the lap is finalized instead of this cell
            // being stored.
            ApplyPreserveAndLapFinish(ctx, cell);

            // Test already finished: only handle photocell lap finish
            if (Test.TestFinished)
            {
                // Once the test has finished, a pass of cell 1 only raises LapFinished, and the
                // next call's ApplyPreserveAndLapFinish turns that into a lap finalization.
                if (index == 1)
                    Test.LapFinished = true;
                return Task.FromResult(false);
            }

            // This runs before the start check. In FirstCellRelease the starting release itself is
            // recorded; in FirstCellHit the starting hit is not, because TestStarted is still
            // false then.
            HandleFirstCellPassingTime(ctx);

            if (Test.TestStarted)
                return Task.FromResult(HandleRunning(ctx));

            // Check start conditions
            if (!HandleStart(ctx))
                return Task.FromResult(false);

            // Only the starting trigger reaches this line, and it fixes the time origin used by
            // every later interval.
            InitResultOnStart(ctx);
            return Task.FromResult(true);
        }

        /// <summary>
        /// Handles a trigger after start and always returns false. A signal from a start device
        /// acts as a cancel. A photocell signal that passes the edge and order filters is treated
        /// as a split, which may also finish the test.
        /// </summary>
        private bool HandleRunning(TriggerProcessingContext ctx)
        {
            var templateUnit = ctx.TemplateUnit;
            var edge = ctx.Edge;
            var index = ctx.Index;
            var dist = ctx.Dist;
            var sensor = ctx.Sensor;

            if (templateUnit.PreferredUnit is IrMatUnit || templateUnit.PreferredUnit is StartSprintUnit)
            {
                // A start device is only honoured while NextCellIndex is still 1. Contact-grid and
                // sprint-start modes leave it at 1 until the first photocell split, so a second
                // start-device signal before then cancels the run.
                if (Test.NextCellIndex > 1) return false;
                if (Test.StartMode == StartModes.ContactGridHit && edge == 0) return false;

                Test.OnDataAvailable(sensor, new object[] { 0 }, templateUnit);
                Test.TestStarted = false;
                if (Test.TestStatus != TestStatuses.Recalculating)
                    Test.ChangeTestStatus(TestStatuses.Idle);
                Test.Started = false;

                if (Test.StartMode == StartModes.SprintStartBasic ||
                    Test.StartMode == StartModes.SprintStartOsg ||
                    Test.StartMode == StartModes.SprintStartOg)
                {
                    // With CanProcessData cleared, ProcessAsync discards every later trigger in
                    // the sprint-start modes until something sets it again.
                    Test.CanProcessData = false;
                }
                return false;
            }
            else if (templateUnit.PreferredUnit is PhotocellUnit ||
                templateUnit.PreferredUnit is PhotocellLegacyUnit)
            {
                if (!HandlePhotocellRunning(ctx))
                    return false;
            }

            // Ignore photocell falling-edge (edge == 0) unless in first-cell release mode
            if (edge == 0 &&
                (templateUnit.PreferredUnit is PhotocellUnit || templateUnit.PreferredUnit is PhotocellLegacyUnit) &&
                Test.StartMode != StartModes.FirstCellRelease)
                return false;

            // Skip cells out of sequence
            if (templateUnit.PreferredUnit is PhotocellUnit && index < Test.NextCellIndex && !Test.TestFinished)
                return false;

            // Check for test finish by distance
            HandleTestFinishedOnDistance(ctx);

            // Compute and record the interval result
            ProcessInterval(ctx);

            return false;
        }

        /// <summary>
        /// Applies the photocell-only checks for a running test. It returns false when the trigger
        /// must be dropped; true lets HandleRunning treat it as a split.
        /// </summary>
        private bool HandlePhotocellRunning(TriggerProcessingContext ctx)
        {
            var edge = ctx.Edge;
            var index = ctx.Index;

            bool isHitOrRelease = Test.StartMode == StartModes.FirstCellHit ||
                Test.StartMode == StartModes.FirstCellRelease;

            // First-cell modes ignore falling edge
            if (isHitOrRelease && edge == 0) return false;

            // Reset if the first cell triggers again while the 5s timer is running
            if (isHitOrRelease && Test.FiveSecTimer.Enabled && index == 1 &&
                ctx.Timestamp - Test.FirstCellPassingTime > 500)
            {
                // The 500 ms gap separates a bounce of the same pass from a new pass. Example:
                // with FirstCellPassingTime 12000, a cell-1 trigger at 12400 gives 400 and is
                // processed as a normal running trigger; at 13000 the gap is 1000 and the test
                // returns to waiting for a start.
                ResetAfterFiveSecTimeout(ctx);
                if (Test.StartMode == StartModes.FirstCellRelease)
                    Test.OnDataAvailable(ctx.Sensor, new object[] { 0 }, ctx.TemplateUnit);
                return false;
            }

            // Contact-grid release/hit: send stop pulse on the first cell
            if (Test.StartMode == StartModes.ContactGridRelease ||
                Test.StartMode == StartModes.ContactGridHit)
            {
                if (index == 1)
                {
                    // Legacy photocells drop a cell-1 trigger less than 700 ms after
                    // PrevTimestamp, which suppresses both the pulse and the split for it.
                    if (ctx.TemplateUnit.PreferredUnit is PhotocellLegacyUnit &&
                        ctx.Timestamp - Test.PrevTimestamp < 700)
                        return false;
                    // Sends the same payload, through a new TriggerSensor built on a fresh
                    // PhotocellUnit, that ProcessInterval sends when it stops the five-second
                    // timer.
                    Test.OnDataAvailable(new TriggerSensor(new PhotocellUnit(), 0), new object[] { 2, 1 });
                }
            }

            return true;
        }

        /// <summary>
        /// Keeps only the newest cell by timestamp, which is the trigger just stored by
        /// ApplyPreserveAndLapFinish. Both cell counters return to 1, so the next pass is matched
        /// as the first cell.
        /// </summary>
        private void ResetAfterFiveSecTimeout(TriggerProcessingContext ctx)
        {
            var cell = Test.SprintCells.OrderBy(k => k.Timestamp).Last();
            Test.SprintCells.Clear();
            Test.SprintCells.Add(cell);
            Test.FiveSecTimer.Stop();
            if (Test.TestStatus != TestStatuses.Recalculating)
                Test.ChangeTestStatus(TestStatuses.Ready);
            Test.ChangeCustomStatus("Ready", null, TestViewLedColors.Blue);
            Test.TestStarted = false;
            Test.Started = false;
            Test.FirstCellPassingTime = 0;
            Test.NextCellIndex = 1;
            Test.LegacyCellIndex = 1;
        }

        /// <summary>
        /// Finishes the test only when the trigger's raw cell distance equals TotalDistance
        /// exactly. While recalculating, only the stop signal and the status text are sent and
        /// TestFinished stays unset. Legacy setups also switch the status to Finished here.
        /// </summary>
        private void HandleTestFinishedOnDistance(TriggerProcessingContext ctx)
        {
            if (ctx.Dist != Test.TotalDistance || !Test.TestStarted) return;

            Test.OnDataAvailable(ctx.Sensor, new object[] { 0 }, ctx.TemplateUnit);
            Test.ChangeCustomStatus("Validating results", null, TestViewLedColors.Blue);
            if (Test.TestStatus != TestStatuses.Recalculating)
                Test.TestFinished = true;
            if (Test.LegacyPhotocells && Test.TestStatus != TestStatuses.Recalculating)
                Test.ChangeTestStatus(TestStatuses.Finished);
        }

        /// <summary>
        /// Turns a running trigger into a split. PrevTimestamp is updated first, so the later
        /// debounce and contact-grid checks measure from this pass.
        /// </summary>
        private void ProcessInterval(TriggerProcessingContext ctx)
        {
            Test.PrevTimestamp = ctx.Timestamp;

            // The five-second timer is started only by the first-cell start modes. A split reached
            // while it still runs closes that window: reset is disabled and the timer is stopped.
            if (Test.FiveSecTimer.Enabled)
            {
                Test.CanReset = false;
                Test.FiveSecTimer.Stop();
                Test.OnDataAvailable(new TriggerSensor(new PhotocellUnit(), 0), new object[] { 2, 1 });
            }

            // Result is created by InitResultOnStart, so no interval is recorded before a start.
            // The cell counters still advance below.
            if (Test.Result == null) return;

            // Uses the raw ctx.Dist, not the lap-adjusted TempDist. Example: offset 50000, a
            // trigger at 51850, the start gate at 0 m and this gate at 10 m give End 1850, an
            // interval of 1.85 s and 5.41 m/s.
            RecordIntervalResult(ctx, ctx.Dist);

            if (Test.TestFinished)
            {
                Test.FinishSensor = ctx.Sensor;
                Test.FinishTemplateUnit = ctx.TemplateUnit;
                // Finishing is left to the Test's FinishTimer, which gets this final gate through
                // FinishSensor and FinishTemplateUnit.
                Test.FinishTimer.Start();
            }
            else
            {
                Test.PrevDistance = ctx.Dist;
                // The next interval starts where this one ended, so the new result's Start equals
                // the recorded End, e.g. 1850.
                Test.Startt = Test.End;
                Test.Result = new SpeedTestResult(Test)
                {
                    Start = Test.Startt,
                    Side = Test.TestSide,
                    Taken = DateTime.Now,
                    IntervalResult = true
                };
            }

            // The counter is set from the trigger's own index instead of being incremented, so a
            // missed gate resynchronises the sequence. Example: gate 2 is missed and gate 3
            // arrives, which makes NextCellIndex 4.
            Test.NextCellIndex = ctx.Index + 1;
            Test.LegacyCellIndex = ctx.Index + 1;
        }

        /// <summary>
        /// Decides whether this trigger starts the test under the configured StartMode and returns
        /// true only then. Each mode accepts only its own device type. Release modes treat a rising
        /// edge as getting ready and start on the falling edge; hit modes start on the rising edge.
        /// Most status changes are skipped while the status is Recalculating.
        /// </summary>
        private bool HandleStart(TriggerProcessingContext ctx)
        {
            var templateUnit = ctx.TemplateUnit;
            var edge = ctx.Edge;
            var index = ctx.Index;
            var sensor = ctx.Sensor;

            switch (Test.StartMode)
            {
                case StartModes.FirstCellHit:
                    {
                        if (!(templateUnit.PreferredUnit is PhotocellUnit || templateUnit.PreferredUnit is PhotocellLegacyUnit))
                            return false;
                        // While the first cell is still expected, only cell 1 may start the test,
                        // and other gates are ignored.
                        if (index != Test.NextCellIndex && Test.NextCellIndex == 1) return false;
                        if (edge == 0) return false;

                        Test.TestStarted = true;
                        Test.Started = true;
                        if (Test.TestStatus != TestStatuses.Recalculating)
                        {
                            Test.ChangeTestStatus(TestStatuses.Started);
                            Test.FiveSecTimer.Start();
                        }
                        Test.ChangeCustomStatus("Sprinting", null, TestViewLedColors.Blue);
                        Test.OnDataAvailable(sensor, new object[] { 1 }, templateUnit);
                        // First-cell starts count the start gate as passed. PrevDistance becomes
                        // its distance and NextCellIndex moves to 2, so the first split is
                        // measured from this gate.
                        AdvanceCell(ctx);
                        return true;
                    }

                case StartModes.FirstCellRelease:
                    {
                        if (!(templateUnit.PreferredUnit is PhotocellUnit || templateUnit.PreferredUnit is PhotocellLegacyUnit))
                            return false;
                        if (index != Test.NextCellIndex && Test.NextCellIndex == 1) return false;

                        if (edge == 1)
                        {
                            Test.ChangeTestStatus(TestStatuses.Ready);
                            Test.ChangeCustomStatus("Ready", null, TestViewLedColors.Blue);
                            return false;
                        }

                        Test.TestStarted = true;
                        Test.Started = true;
                        if (Test.TestStatus != TestStatuses.Recalculating)
                            Test.FiveSecTimer.Start();
                        Test.ChangeCustomStatus("Sprinting", null, TestViewLedColors.Blue);
                        Test.OnDataAvailable(sensor, new object[] { 1 }, templateUnit);
                        AdvanceCell(ctx);
                        return true;
                    }

                case StartModes.ContactGridHit:
                    {
                        if (!(templateUnit.PreferredUnit is IrMatUnit)) return false;
                        if (edge == 0) return false;

                        // Contact-grid and sprint-start modes don't advance the cell counter, so
                        // cell 1 becomes the first split.
                        Test.TestStarted = true;
                        Test.Started = true;
                        Test.ChangeCustomStatus("Sprinting", null, TestViewLedColors.Blue);
                        if (Test.TestStatus != TestStatuses.Recalculating)
                            Test.ChangeTestStatus(TestStatuses.Started);
                        Test.OnDataAvailable(sensor, new object[] { 1 }, templateUnit);
                        return true;
                    }

                case StartModes.ContactGridRelease:
                    {
                        if (!(templateUnit.PreferredUnit is IrMatUnit)) return false;

                        if (edge == 1)
                        {
                            Test.ChangeTestStatus(TestStatuses.Ready);
                            Test.ChangeCustomStatus("Ready", null, TestViewLedColors.Blue);
                            return false;
                        }

                        Test.TestStarted = true;
                        Test.Started = true;
                        if (Test.TestStatus != TestStatuses.Recalculating)
                            Test.ChangeCustomStatus("Sprinting", "Press RESET to restart the test", TestViewLedColors.Blue);
                        Test.OnDataAvailable(sensor, new object[] { 1 }, templateUnit);
                        return true;
                    }

                case StartModes.SprintStartBasic:
                case StartModes.SprintStartOsg:
                case StartModes.SprintStartOg:
                    {
                        if (!(templateUnit.PreferredUnit is StartSprintUnit)) return false;

                        if (edge == 1)
                        {
                            Test.ChangeTestStatus(TestStatuses.Ready);
                            Test.ChangeCustomStatus("Ready", null, TestViewLedColors.Blue);
                            return false;
                        }

                        Test.TestStarted = true;
                        Test.Started = true;
                        if (Test.TestStatus != TestStatuses.Recalculating)
                            Test.ChangeTestStatus(TestStatuses.Recording);
                        Test.ChangeCustomStatus("Sprinting", "Press RESET to restart the test", TestViewLedColors.Blue, "STOP", true);
                        Test.OnDataAvailable(sensor, new object[] { 1 }, templateUnit);
                        return true;
                    }

                default:
                    return false;
            }
        }

        private void AdvanceCell(TriggerProcessingContext ctx)
        {
            Test.PrevDistance = ctx.Dist;
            Test.NextCellIndex++;
            Test.LegacyCellIndex++;
        }

        /// <summary>
        /// Uses the start trigger's timestamp as TimestampOffset. Every later End is then
        /// milliseconds since the start, and the first interval's Start is 0.
        /// </summary>
        private void InitResultOnStart(TriggerProcessingContext ctx)
        {
            Test.TimestampOffset = ctx.Timestamp;
            Test.Startt = ctx.Timestamp - Test.TimestampOffset; // = 0
            Test.PrevTimestamp = ctx.Timestamp;
            Test.Taken = DateTime.Now;
            Test.Result = new SpeedTestResult(Test)
            {
                Start = Test.Startt,
                Side = Test.TestSide,
                Taken = Test.Taken,
                IntervalResult = true
            };
        }

        /// <summary>
        /// For photocell modes, track the first cell passing time for 5-second timeout detection.
        /// </summary>
        private void HandleFirstCellPassingTime(TriggerProcessingContext ctx)
        {
            var tu = ctx.TemplateUnit;
            if (!(tu.PreferredUnit is PhotocellUnit || tu.PreferredUnit is PhotocellLegacyUnit)) return;

            if (Test.StartMode == StartModes.FirstCellHit && ctx.Edge == 1 && ctx.Index == 1)
            {
                var t = Test;
                // Only the first cell-1 rising edge after the start is kept. A nonzero value means
                // it is already set, and ResetAfterFiveSecTimeout clears it back to 0.
                if (t != null && t.TestStarted && t.FirstCellPassingTime == 0)
                    Test.FirstCellPassingTime = ctx.Timestamp;
            }
            else if (Test.StartMode == StartModes.FirstCellRelease && ctx.Edge == 0 && ctx.Index == 1)
            {
                var t = Test;
                if (t != null && t.FirstCellPassingTime == 0)
                    Test.FirstCellPassingTime = ctx.Timestamp;
            }
        }
    }
}
