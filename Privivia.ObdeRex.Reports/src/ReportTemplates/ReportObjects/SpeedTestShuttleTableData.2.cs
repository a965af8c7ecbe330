/*
 * Turns a speed test's results into one row per run for a shuttle table and a graph. Both methods
 * cast every result to SpeedTestResult and group by RunNumber, in order of each run's first
 * appearance. A run with one result is copied as it stands. A run with several results becomes one
 * row whose velocity is total distance over the largest cycle time, and the table method carries
 * running totals from run to run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Entities.TestResults;

namespace Privivia.ObdeRex.Reports.ReportTemplates.ReportObjects
{
    public class SpeedTestShuttleTableData
    {
        public double RestTime { get; set; }
        public double Distance { get; set; }
        public double IntervalTime { get; set; }
        public double Time { get; set; }
        public double AverageVelocity { get; set; }
        public double IntervalVelocity { get; set; }
        public double Fatigue { get; set; }
        public int Leg { get; set; }
    }

    public class SpeedTestShuttleTableDataGenerator
    {
        /// <summary>
        /// The generator keeps no state between calls, so the two methods can be called in either
        /// order.
        /// </summary>
        private SpeedTest _test;

        public SpeedTestShuttleTableDataGenerator(SpeedTest test)
        {
            _test = test;
        }

        public List<SpeedTestShuttleTableData> GenerateTableData()
        {
            var result = new List<SpeedTestShuttleTableData>();
            var groupedResults = _test.Results.Cast<SpeedTestResult>().GroupBy(t => t.RunNumber);

            // These carry over between runs: the first nonzero run velocity becomes the 100%
            // baseline for fatigue, and the time and velocity sums only grow from multi-result
            // runs.
            float initialIntervalVelocity = 0;
            float totalTime = 0;
            float intervalVelocitySum = 0;

            foreach (var intervals in groupedResults)
            {
                if (intervals.Count() == 1)
                {
                    var interval = intervals.FirstOrDefault();
                    if (initialIntervalVelocity == 0)
                        initialIntervalVelocity = (float)interval.IntervalVelocity;
                    var fatigue = (interval.IntervalVelocity / initialIntervalVelocity) * 100;
                    var tableData = new SpeedTestShuttleTableData
                    {
                        RestTime = interval.RestTime,
                        Distance = interval.Distance,
                        IntervalTime = interval.IntervalTime,
                        IntervalVelocity = interval.IntervalVelocity,
                        Time = interval.RunTime,
                        AverageVelocity = interval.AverageVelocity,
                        Fatigue = fatigue,
                        Leg = intervals.Key
                    };
                    result.Add(tableData);
                }
                else
                {
                    var totalNumberOfMeters = intervals.Sum(t => t.Distance);
                    var numberOfMSecsOfRun = intervals.Where(t => t.CycleTime != null).Max(t => t.CycleTime);
                    // Velocity is the summed distance over the largest non-null CycleTime among
                    // the run's results, not over the sum of cycle times.
                    var intervalVelocity = totalNumberOfMeters / (double)numberOfMSecsOfRun;
                    var restTime = intervals.Max(t => t.RestTime);
                    intervalVelocitySum += (float)intervalVelocity;
                    // totalTime adds each run's largest cycle time, so the Time column shows
                    // elapsed time so far rather than this run's time.
                    totalTime += (float)numberOfMSecsOfRun;
                    // The running velocity sum is divided by the run number itself. With runs 1
                    // and 2 at velocities 5 and 4, run 2 shows 9 / 2 = 4.5.
                    var averageVelocityTotal = intervalVelocitySum / intervals.Key;
                    if (initialIntervalVelocity == 0)
                        initialIntervalVelocity = (float)intervalVelocity;
                    // Fatigue is this run's velocity as a percentage of the baseline. In the
                    // example above, run 2 shows 4 / 5 * 100 = 80.
                    var fatigue = (intervalVelocity / initialIntervalVelocity) * 100;
                    var tableData = new SpeedTestShuttleTableData
                    {
                        RestTime = Math.Round(restTime, 3),
                        Distance = totalNumberOfMeters,
                        IntervalTime = Math.Round((float)numberOfMSecsOfRun, 3),
                        IntervalVelocity = intervalVelocity,
                        Time = Math.Round(totalTime, 3),
                        AverageVelocity = averageVelocityTotal,
                        Fatigue = fatigue,
                        Leg = intervals.Key
                    };
                    result.Add(tableData);
                }
            }
            return result;
        }

        /// <summary>
        /// Sets only Leg and velocity for each run and uses the multi-result formula for every
        /// group, single-result runs included. It keeps no running totals and computes no fatigue.
        /// </summary>
        public List<SpeedTestShuttleTableData> GenerateGraphData()
        {
            var result = new List<SpeedTestShuttleTableData>();
            var groupedResults = _test.Results.Cast<SpeedTestResult>().GroupBy(t => t.RunNumber);
            foreach (var intervals in groupedResults)
            {
                var totalNumberOfMeters = intervals.Sum(t => t.Distance);
                var numberOfMSecsOfRun = intervals.Where(t => t.CycleTime != null).Max(t => t.CycleTime);

                var intervalVelocity = totalNumberOfMeters / (double)numberOfMSecsOfRun;

                var tableData = new SpeedTestShuttleTableData
                {
                    Leg = intervals.Key,
                    IntervalVelocity = intervalVelocity
                };
                result.Add(tableData);
            }
            return result;
        }
    }

}
