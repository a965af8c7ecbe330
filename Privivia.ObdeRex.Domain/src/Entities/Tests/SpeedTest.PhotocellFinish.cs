/*
 * Finishes a photocell sprint run and turns its cell crossings into results. When the finish timer
 * fires, FinishTimerOnElapsed waits until enough distinct cells have reported, or gives up after
 * five retries. It then sorts the crossings by time and calls ValidateSprintResults, which cleans
 * and renumbers them and hands each cell index group to ParseSprintResults. ParseSprintResults
 * picks one crossing per cell, fills Results or _recalculatedResults with per-interval timing, and rebuilds
 * _motionDataBuffer. RunningOnUi then generates results and, unless recalculating, marks the test
 * finished. _sprintCells, _totalTime and the timestamp offset are shared state, so this call order
 * matters.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Timers;
using System.Windows;
using Caliburn.Micro;
using Castle.Components.DictionaryAdapter;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Sensors;
using Privivia.ObdeRex.Domain.Entities.Sensors.SoftSensors;
using Privivia.ObdeRex.Domain.Entities.Template;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Entities.Units;
using Privivia.ObdeRex.Domain.Interfaces.Sensors;
using Privivia.ObdeRex.Domain.Interfaces.Template;
using Privivia.ObdeRex.Domain.Interfaces.TestResults;

using static Privivia.ObdeRex.Domain.Entities.Tests.RunningEconomyTest;

namespace Privivia.ObdeRex.Domain.Entities.Tests
{
    public partial class SpeedTest : TestBase
    {
        /// <summary>
        /// Detaches sensors only for a live run. It resets _totalTime, cleans _sprintCells for
        /// single-run (Sst) or lap (Lps) mode, and sets Validated from ParseSprintResults.
        /// </summary>
        private void ValidateSprintResults()
        {
            ChangeCustomStatus("Validating results", null, TestViewLedColors.Blue);

            // A recalculation works on stored cells, so sensors stay attached. A live run stops
            // listening here so no crossing arrives while the list is being edited.
            if (TestStatus != TestStatuses.Recalculating)
            {
                foreach (var sensor in Sensors)
                {
                    Detach(sensor);
                    if (sensor is SoftSensor)
                        ((SoftSensor)sensor).Detach();
                }
            }
            // ParseSprintResults adds each interval to _totalTime, so it must start at zero. In
            // lap mode it is not reset between laps and keeps growing across them.
            _totalTime = 0;

            if (_conditionId == TestConditionCode.Sst)
            {
                var itemsToRemove = new List<SprintCell>();
                var lastCellIndex = _sprintCells.Count - 1;

                IEnumerable<IGrouping<float, SprintCell>> groupList;
                // With a release start, the offset becomes the first index-0 release (Edge 0) that
                // sits directly before an index-1 crossing in list order. CanChangeOffset is
                // opened only around that one assignment.
                if (_startMode == StartModes.ContactGridRelease)
                {
                    foreach (var sprintCell in _sprintCells.OrderBy(k => k.Index))
                    {
                        if (sprintCell.Index == 0 && sprintCell.Edge == 0)
                        {
                            var itemIndex = _sprintCells.IndexOf(sprintCell);
                            if (lastCellIndex > itemIndex && _sprintCells[itemIndex + 1].Index == 1)
                            {
                                CanChangeOffset = true;
                                TimestampOffset = sprintCell.Timestamp;
                                CanChangeOffset = false;
                                break;
                            }
                        }
                    }
                }

                if (_legacyPhotocells)
                {
                    // Legacy start cell: cells are walked newest first. Any Edge 1 that directly
                    // follows a kept Edge 1 is removed, so a run of repeated hits keeps only the
                    // latest. For example, hits at 900, 950 and 1000 leave only 1000.
                    var statuses = _sprintCells.Where(k => k.Index == 0).OrderByDescending(k => k.Timestamp).ToList();
                    // With no index-0 cell, as in a first-cell start or when no start crossing was
                    // recorded, there is nothing to walk here.
                    var prev = statuses.FirstOrDefault();
                    for (var i = 1; i < statuses.Count; i++)
                    {
                        var status = statuses[i];
                        if (prev.Edge == 1 && status.Edge == 1)
                        {
                            _sprintCells.Remove(status);
                            continue;
                        }

                        prev = status;
                    }

                    // For cells past the start, the index is rebuilt from timing. prev is the
                    // crossing that opened the current cell.
                    statuses = _sprintCells.Where(k => k.Index > 0).OrderBy(k => k.Timestamp).ToList();
                    prev = statuses.FirstOrDefault();

                    for (var i = 1; i < statuses.Count; i++)
                    {
                        var status = statuses[i];
                        // A release always belongs to the cell opened by prev, whatever index it
                        // carried.
                        if (status.Edge == 0 && status.Index != prev.Index)
                        {
                            status.Index = prev.Index;
                            status.Dist = prev.Dist;
                            continue;
                        }

                        if (status.Edge == 1)
                        {
                            // A hit more than 500 after the cell opener starts the next cell. For
                            // example, opener index 1 at 1000, then hit at 1300 stays index 1, and
                            // hit at 1800 becomes index 2. Its distance comes from the template
                            // property CD plus the new index, or 0 if that does not parse.
                            if (status.Timestamp - prev.Timestamp > 500)
                            {
                                status.Index = prev.Index + 1;
                                int.TryParse(_template.GetProperty($"CD{status.Index}"), out var dist);
                                status.Dist = dist;
                                prev = status;
                                continue;
                            }

                            // A hit within 500 of the opener is merged into the opener's cell
                            // without moving prev.
                            status.Index = prev.Index;
                            status.Dist = prev.Dist;
                        }
                    }
                }

                // j is the highest index accepted so far, in list order. Cells equal to j are
                // kept. Cells that go back below j or exceed _lastCellIndex are dropped, and
                // forward jumps are allowed. The list is sorted by timestamp before this runs.
                var j = 0;
                foreach (var sprintCell in _sprintCells)
                {
                    if (j == sprintCell.Index) continue;
                    if (j > sprintCell.Index || sprintCell.Index > _lastCellIndex)
                    {
                        itemsToRemove.Add(sprintCell);
                        continue;
                    }

                    // Crossings before the start offset are discarded, except for index 0 or the
                    // index currently equal to j.
                    if (sprintCell.Index > 0 && sprintCell.Timestamp < TimestampOffset)
                    {
                        itemsToRemove.Add(sprintCell);
                        continue;
                    }

                    j = sprintCell.Index;
                }
                if (itemsToRemove.Any())
                {
                    foreach (var sprintCell in itemsToRemove)
                    {
                        _sprintCells.Remove(sprintCell);
                    }
                }

                // GroupBy keeps the order in which each index first appears, and
                // ParseSprintResults relies on that order.
                groupList = _sprintCells.GroupBy<SprintCell, float>(k => k.Index);
                Validated = ParseSprintResults(groupList);
            }
            else if (_conditionId == TestConditionCode.Lps)
            {
                // Each lap is cleaned on its own. lastIndex is that lap's own maximum, so only
                // cells going back in index are removed.
                foreach (var lap in _sprintCells.GroupBy(k => k.LapNumber))
                {
                    var lastIndex = lap.Max(k => k.Index);
                    var j = 0;
                    var itemsToRemove = new List<SprintCell>();

                    foreach (var sprintCell in lap.OrderBy(k => k.Timestamp))
                    {
                        if (j == sprintCell.Index) continue;
                        if (j > sprintCell.Index || sprintCell.Index > lastIndex)
                        {
                            itemsToRemove.Add(sprintCell);
                            continue;
                        }

                        j = sprintCell.Index;
                    }
                    if (itemsToRemove.Any())
                    {
                        foreach (var sprintCell in itemsToRemove)
                        {
                            _sprintCells.Remove(sprintCell);
                        }
                    }

                    // The lap is regrouped from _sprintCells after removal, so parsing sees only
                    // the kept cells.
                    var lapCells = _sprintCells.GroupBy(k => k.LapNumber).FirstOrDefault(g => g.Key == lap.Key);
                    if (lapCells != null)
                    {
                        var lapGroupList = lapCells.GroupBy<SprintCell, float>(k => k.Index);
                        // dontClear makes each lap replace results at matching distances instead
                        // of wiping results from earlier laps. One successful lap is enough to set
                        // Validated.
                        if (ParseSprintResults(lapGroupList, true))
                            Validated = true;
                    }
                }

                if (Validated)
                {
                    // Interleaved lap results are reordered by distance into a new collection.
                    var sortedResults = Results.Cast<SpeedTestResult>().OrderBy(t => t.Distance).ToList();
                    _results = new BindableCollection<ITestResult>(sortedResults);
                }
            }

            var res = Validated;
        }

        /// <summary>
        /// Each group holds the crossings of one cell index. Picks one representative crossing per
        /// group, then computes interval results. With dontClear it merges results by distance
        /// instead of clearing them. Returns true and rebuilds the motion buffer only when a
        /// crossing at the start index was found.
        /// </summary>
        private bool ParseSprintResults(IEnumerable<IGrouping<float, SprintCell>> groupList, bool dontClear = false)
        {
            var res = false;
            var lastSprintCellList = new List<SprintCell>();
            // With a first-cell-hit start, timing begins at cell 1 and crossings of index 0 are
            // left out, so the chosen list begins with the start cell.
            var startIndex = _startMode == StartModes.FirstCellHit ? 1 : 0;

            //Select only complete transitions (enter and leave cell)
            foreach (var groupedCellSet in groupList)
            {
                if (groupedCellSet.Key < startIndex)
                    continue;

                var hit = false;
                var release = false;
                SprintCell r = null;
                SprintCell l = null;
                SprintCell current = null;
                // max holds the longest hit-to-release duration seen in this group. It starts at
                // 0, so only a pair longer than zero is chosen by it.
                var max = 0;

                //When to zero cell, choose last HIT_OUT (contact grid on the floor) or last RELEASED_OUT (contact grid in the air)
                if (groupedCellSet.Key == 0 && _startMode != StartModes.FirstCellHit && _startMode != StartModes.FirstCellRelease)
                {
                    // Other start modes that reach this switch leave current null, so no start
                    // cell is added.
                    switch (_startMode)
                    {
                        case StartModes.ContactGridHit:
                            current = groupedCellSet.OrderBy(t => t.Timestamp).FirstOrDefault();
                            break;
                        case StartModes.ContactGridRelease:
                            // For a release start, the last release at or after the offset marks
                            // the moment the athlete left the grid.
                            current = groupedCellSet.Where(g => g.Timestamp >= TimestampOffset && g.Edge == 0).OrderBy(t => t.Timestamp).LastOrDefault();
                            break;
                    }
                    if (current != null)
                        lastSprintCellList.Add(current);
                    continue;
                }

                // Hits and releases pair up in group order. r tracks the latest hit before a
                // release, so repeated hits move r forward.
                foreach (var sprintCell in groupedCellSet)
                {
                    if (sprintCell.Edge == 1 && !hit)
                    {
                        hit = true;
                        r = sprintCell;
                        continue;
                    }

                    if (sprintCell.Edge == 1 & hit)
                    {
                        r = sprintCell;
                        continue;
                    }

                    if (sprintCell.Edge == 0 & hit)
                    {
                        l = sprintCell;
                        release = true;
                    }

                    if (!(hit & release))
                        continue;

                    // The hit of the longest hit-to-release pair wins. For example, 1000 to 1020
                    // (20) and 1500 to 1600 (100) picks the hit at 1500.
                    if (l.Timestamp - r.Timestamp > max)
                    {
                        current = r;
                        max = l.Timestamp - r.Timestamp;
                    }
                    hit = false;
                    release = false;
                }
                // With no complete pair, the last hit in the group is used.
                if (current == null && r != null)
                    current = r;

                if (current != null)
                    lastSprintCellList.Add(current);
            }

            // Results are written only if the start cell survived selection. Otherwise the old
            // results stay untouched and false is returned.
            if (lastSprintCellList.Any() && lastSprintCellList.Any(k => k.Index == startIndex))
            {
                if (!dontClear)
                {
                    if (TestStatus == TestStatuses.Recalculating)
                        _recalculatedResults.Clear();
                    else
                        Results.Clear();
                }

                var startDist = 0f;
                var before = 0;
                SpeedTestResult intervalResult = null;

                foreach (var sprintCell in lastSprintCellList)
                {
                    // The start cell opens the first interval and sets its start time and
                    // distance. intervalResult is created only here, so the list must begin with the start
                    // cell.
                    if (sprintCell.Index == startIndex)
                    {
                        // here we put synchronization with photo cell (at zero cell)
                        if (_conditionId != TestConditionCode.Lps || (_conditionId == TestConditionCode.Lps && sprintCell.LapNumber == 1 && sprintCell.Dist == 0))
                        {
                            // The offset is moved onto the chosen start crossing. In lap mode only
                            // lap 1's zero-distance start does this, so later laps keep lap 1's
                            // time base.
                            _timestampOffset = sprintCell.Timestamp;
                        }
                        before = sprintCell.Timestamp - _timestampOffset;
                        startDist = sprintCell.Dist;
                        intervalResult = new SpeedTestResult(this)
                        {
                            Start = before,
                            Side = TestSide,
                            IntervalResult = true
                        };
                        continue;
                    }

                    // Times are relative to the offset, and the interval is converted to seconds.
                    // For example, start at offset gives before 0. A cell at +1500 with distance
                    // 10 gives interval 1.5 and interval speed 6.67. A next cell at +2700 with
                    // distance 20 gives interval 1.2, interval speed 8.33, total 2.7 and average
                    // 20/2.7 = 7.41.
                    var current = sprintCell.Timestamp - _timestampOffset;
                    var intervalTime = (current - before) / 1000.0;
                    _totalTime += intervalTime;
                    var intervalVelocity = (sprintCell.Dist - startDist) / intervalTime;
                    // Average speed uses the cell's absolute distance, not the distance from the
                    // start cell.
                    var averageVelocity = sprintCell.Dist / _totalTime;

                    intervalResult.End = current;
                    intervalResult.Distance = sprintCell.Dist;
                    intervalResult.AverageVelocity = averageVelocity;
                    intervalResult.IntervalVelocity = intervalVelocity;
                    intervalResult.IntervalTime = intervalTime;
                    intervalResult.RunTime = _totalTime;

                    if (!dontClear)
                    {
                        if (TestStatus == TestStatuses.Recalculating)
                            _recalculatedResults.Add(intervalResult);
                        else
                            Results.Add(intervalResult);
                    }
                    else
                    {
                        // In lap mode an earlier result at the same distance is replaced, in the
                        // collection the new result goes to.
                        var testResult = (TestStatus == TestStatuses.Recalculating ? _recalculatedResults : Results.AsEnumerable()).Cast<SpeedTestResult>().FirstOrDefault(t => t.Distance == sprintCell.Dist);
                        if (testResult != null)
                        {
                            if (TestStatus == TestStatuses.Recalculating)
                                _recalculatedResults.Remove(testResult);
                            else
                                Results.Remove(testResult);
                        }
                        if (TestStatus == TestStatuses.Recalculating)
                            _recalculatedResults.Add(intervalResult);
                        else
                            Results.Add(intervalResult);
                    }

                    // Each cell closes the current interval and opens the next, starting at its
                    // own time and distance.
                    startDist = sprintCell.Dist;
                    before = current;
                    intervalResult = new SpeedTestResult(this)
                    {
                        Start = before,
                        Side = TestSide,
                        IntervalResult = true
                    };
                }
                res = true;
            }

            if (res)
            {
                // Motion data is rebuilt from the chosen crossings on raw timestamps. The first
                // point is the first crossing with speed 0.
                var motionDataList = new List<(int timestamp, double dist, double velocity)>();
                for (var i = 1; i < lastSprintCellList.Count; i++)
                {
                    if (i == 1)
                    {
                        motionDataList.Add((lastSprintCellList[i - 1].Timestamp, lastSprintCellList[i - 1].Dist, 0));
                    }
                    var timestampStart = lastSprintCellList[i - 1].Timestamp;
                    var timestampEnd = lastSprintCellList[i].Timestamp;
                    double distStart = lastSprintCellList[i - 1].Dist;
                    double distEnd = lastSprintCellList[i].Dist;

                    // Steps of 5 are taken from each crossing to the next. The last step is
                    // clamped to the end crossing and its distance. Distance is linear between
                    // crossings, so the speed of every point equals that segment's average. For
                    // example, 1000 to 2000 with distance 0 to 10: at 1005 the distance is 0.05
                    // and the speed is 0.05/0.005 = 10.
                    for (var l = timestampStart; l <= timestampEnd; l += 5)
                    {
                        var timestamp = l + 5;
                        double dist;
                        if (timestamp >= timestampEnd)
                        {
                            timestamp = timestampEnd;
                            dist = distEnd;
                        }
                        else
                            dist = distStart + (timestamp - timestampStart) * (distEnd - distStart) / (timestampEnd - timestampStart);
                        var intervalTime = (timestamp - timestampStart) / 1000.0f;
                        var intervalVelocity = (float)(dist - distStart) / intervalTime;
                        motionDataList.Add((timestamp, dist, intervalVelocity));
                    }
                }
                // The buffer is replaced, not appended to. Each entry is keyed by timestamp and
                // holds the timestamp, the distance and the speed as floats.
                _motionDataBuffer = new EditableList<KeyValuePair<int, object[]>>();
                foreach ((int timestamp, double dist, double velocity) in motionDataList)
                {
                    var husk = new KeyValuePair<int, object[]>(timestamp, new object[] { timestamp, (float)dist, (float)velocity });
                    _motionDataBuffer.Add(husk);
                }
            }

            return res;
        }

        /// <summary>
        /// The cell lists are always renewed. A recalculation returns before the finish counter and
        /// timer handler are touched.
        /// </summary>
        private void InitSprint()
        {
            _sprintCells = new List<SprintCell>();
            _tempSprintCells = new List<SprintCell>();
            if (TestStatus == TestStatuses.Recalculating)
            {
                return;
            }
            _finishCounter = 0;
            // Removing the handler before adding it keeps a repeated init from subscribing it
            // twice.
            _finishTimer.Elapsed -= FinishTimerOnElapsed;
            _finishTimer.Elapsed += FinishTimerOnElapsed;
        }

        /// <summary>
        /// Runs on a timer thread as async void. It compares the distinct cells reported with the
        /// cells expected and restarts the timer to wait for late data, up to five times. After
        /// that it validates with whatever arrived.
        /// </summary>
        public async void FinishTimerOnElapsed(object o, ElapsedEventArgs elapsedEventArgs)
        {
            int cells = 0;
            var number = 1;
            if (_conditionId == TestConditionCode.Lps)
            {
                var lapsNumber = _sprintCells.GroupBy(t => t.LapNumber).Count();
                // Lap mode expects the largest distinct-cell count of any lap times the lap count.
                // For example, laps with 3 and 2 distinct indices expect 6, count 5, and keep
                // waiting.
                number = _sprintCells.GroupBy(t => t.LapNumber).Select(laps => new { laps, lap = laps.GroupBy(t => t.Index) }).Select(a => new { a, cellsNumber = a.lap.Count() }).Max(a => a.cellsNumber) * lapsNumber;
                cells = _sprintCells.GroupBy(t => t.LapNumber).Sum(lap => lap.GroupBy(t => t.Index).Count());
            }

            if (_conditionId == TestConditionCode.Sst)
            {
                var groups = _sprintCells.GroupBy(t => t.Index);
                // Single-run mode counts distinct indices except 0 and expects _lastCellIndex of
                // them. For example, indices 0 to 3 with _lastCellIndex 4 gives 3 against 4.
                cells = _sprintCells.GroupBy(t => t.Index).Count();
                if (groups.Any())
                {
                    if (groups.Any(g => g.Key == 0))
                        cells--;
                }
                number = _lastCellIndex;
            }

            // _finishCounter caps the waits at five timer periods. Each wait restarts the timer
            // explicitly.
            if (cells < number && _finishCounter < 5)
            {
                ChangeCustomStatus("Waiting cells data", null, TestViewLedColors.Blue, null);
                _finishCounter++;
                _finishTimer.Start();
                return;
            }
            // Still short after the waits: activities are stopped. Primary units of type 13 whose
            // preferred unit is online but that have no data at or after the offset are collected.
            if (cells < number)
            {
                await StopAllActivities(false);
                var notOkTemplatePropertyList = new List<ITemplateUnit>();
                foreach (var data in Data.Where(a => a.TemplateUnit.IsPrimary && (a.TemplateUnit.UnitTypeMseId == 13)))
                {
                    if (!data.RawData.Any() || data.RawData.All(a => a.Key < TimestampOffset))
                    {
                        var unit = data.TemplateUnit;
                        if (unit.PreferredUnit != null && unit.PreferredUnit.Status.HasFlag(UnitStatus.Online))
                        {
                            notOkTemplatePropertyList.Add(unit);
                        }
                    }
                }

                // Only the first collected unit's preferred sensor receives the recalculation
                // request, together with the whole list.
                if (notOkTemplatePropertyList.Any() && !Offline)
                {
                    var notOkSensor = notOkTemplatePropertyList.First().PreferredSensor;
                    var sourceDataParams = new List<object>
                    {
                        (int)Functions.RecalculateOldMeasurements,
                        notOkTemplatePropertyList
                    };

                    OnDataAvailable(notOkSensor, sourceDataParams.ToArray());
                }
            }
            // The cleanup in ValidateSprintResults walks the list in order, so the cells are
            // sorted by timestamp first.
            _sprintCells = new List<SprintCell>(_sprintCells.OrderBy(k => k.Timestamp));

            ValidateSprintResults();
            if (!Offline)
            {
                // Invoke blocks until RunningOnUi finishes on the UI thread, because results and
                // status are bound to the UI.
                Application.Current.Dispatcher.Invoke(RunningOnUi);
            }
            else
            {
                RunningOnUi();
            }
        }

        /// <summary>
        /// Generates results, signals that the job is done, and for a live run marks the test
        /// finished and turns the photocells off.
        /// </summary>
        private void RunningOnUi()
        {
            // Offline, the status field is set directly. After generation it is put back to
            // Recalculating.
            if (Offline)
            {
                TestStatusses = TestStatuses.CalculatingResults;
            }
            else
            {
                ChangeTestStatus(TestStatuses.CalculatingResults);
            }
            GenerateTestResults(null);
            if (Offline)
            {
                TestStatusses = TestStatuses.Recalculating;
            }
            var husk = new object[] { (int)Functions.FunctionJobDone };
            OnDataAvailable(new TriggerSensor(new PhotocellUnit(), 0), husk);
            // Recalculation stops after job-done, so no beep, status change or finish event
            // happens.
            if (TestStatus == TestStatuses.Recalculating)
            {
                return;
            }

            // The displayed time is the sum of the interval times, in seconds since timestamps are
            // divided by 1000.
            _totalTime = Results.Cast<SpeedTestResult>().Sum(t => t.IntervalTime);
            ChangeCustomStatus($"Finished    Time: {_totalTime} sec", "Press SAVE or RESET to continue", TestViewLedColors.Blue);
            ChangeTestStatus(TestStatuses.Finished);

            OnDataAvailable(_finishSensor,
                new object[] { (int)Functions.Beep },
                _finishTemplateUnit);

            OnDataAvailable(new TriggerSensor(new PhotocellUnit(), 0),
                        new object[]
                        {
                        (int)HardFunctions.Off,
                        (int)Functions.Beep
                        });

            NotifyOnTestFinished();
            Finished = true;
            CalculateVariables();
        }

        /// <summary>
        /// Only Takeoff is checked: the time since _prevLandingTime must be between 50 and 500
        /// inclusive. For example, landing at 1000 and takeoff at 1040 fails, and at 1200 it
        /// passes. Every other state returns true.
        /// </summary>
        private bool ValidateState(RunningStates state, int currentTimestamp)
        {
            var res = true;
            switch (state)
            {
                case RunningStates.Takeoff:
                    var interval = currentTimestamp - _prevLandingTime;
                    if (interval < 50 || interval > 500)
                        res = false;
                    break;
            }
            return res;
        }
    }
}
