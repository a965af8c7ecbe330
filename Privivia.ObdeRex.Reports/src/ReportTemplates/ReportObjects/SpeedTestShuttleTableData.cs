/*
 * Builds report rows from a speed test's results, choosing the calculation from the template's
 * condition code, which is read once at construction. For shuttle tests, results are grouped by
 * run number and each run becomes one row with distance, interval time, velocity, cumulative time,
 * running average and fatigue relative to the first run. For relay tests, results ordered by time
 * taken become one row per split with cumulative distance. A separate method gives only per-run
 * velocity for charting, and any other condition gives an empty table.
 */
using System;
using System.Linq;
using System.CodeDom.Compiler;
using Privivia.ObdeRex.Domain.Entities.Common.Extensions;
using Privivia.ObdeRex.Reports.Properties;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Entities.Common;
using System.Collections.Generic;


#pragma warning disable 1591

namespace Privivia.ObdeRex.Reports.ReportTemplates.ReportObjects
{

    public class SpeedTestShuttleTableData
    {
        public double RestTime { get; set; }
        public double Distance { get; set; }
        /// <summary>
        /// Shuttle rows store the run number here; relay rows store the split's own distance.
        /// </summary>
        public double AltDistance { get; set; }
        public double IntervalTime { get; set; }
        public double Time { get; set; }
        public double AverageVelocity { get; set; }
        public double IntervalVelocity { get; set; }
        public double Fatigue { get; set; }
        /// <summary>
        /// Shuttle rows store the run number; relay rows store the cumulative distance, so it rises
        /// with each split.
        /// </summary>
        public int Leg { get; set; }
    }

    public class SpeedTestShuttleTableDataGenerator
    {
        private SpeedTest _test;
        private readonly TestConditionCode _condition;

        public SpeedTestShuttleTableDataGenerator(SpeedTest test)
        {
            _test = test;
            var template = _test.ProtocolStep.Template;
            _condition = template.Condition.TestConditionId;
        }

        public List<SpeedTestShuttleTableData> GenerateTableData()
        {
            var list = new List<SpeedTestShuttleTableData>();
            // GroupBy keeps the order in which each run number first appears in Results, and that
            // order decides which run sets the fatigue reference.
            var resultsByRunNumber = _test.Results.Cast<SpeedTestResult>().GroupBy(t => t.RunNumber);
            // Set from the first run processed rather than from a maximum; for example, a first
            // run at 8 m/s and a later run at 6 m/s give fatigue 75.
            float maxIntervalVelocity = 0;
            // These are running totals across multi-result runs only; single-result runs do not
            // add to them.
            float totalIntervalVelocity = 0;
            float totalIntervalTime = 0;

            switch (_condition)
            {
                case TestConditionCode.SPEEDSHUTTLE:
                    {
                        foreach (var run in resultsByRunNumber)
                        {
                            if (run.Count() == 1)
                            {
                                var result = run.FirstOrDefault();
                                if (maxIntervalVelocity == 0)
                                {
                                    maxIntervalVelocity = (float)result.IntervalVelocity;
                                }
                                var fatigue = result.IntervalVelocity / maxIntervalVelocity * 100;
                                var row = new SpeedTestShuttleTableData
                                {
                                    RestTime = result.RestTime,
                                    Distance = result.Distance,
                                    AltDistance = run.Key,
                                    IntervalTime = result.IntervalTime,
                                    IntervalVelocity = result.IntervalVelocity,
                                    Time = result.RunTime.TruncateDouble(3),
                                    AverageVelocity = result.AverageVelocity,
                                    Fatigue = fatigue,
                                    Leg = run.Key,
                                };
                                list.Add(row);
                            }
                            else
                            {
                                var distance = run.Sum(t => t.Distance);
                                // The interval time is the largest non-null CycleTime in the run,
                                // and a run with none makes .Value throw
                                // InvalidOperationException. For example, legs of 20 m and 20 m
                                // with a largest cycle time of 8 s give 40 / 8 = 5 m/s.
                                var intervalTime = run.Where(t => t.CycleTime != null).Max(t => t.CycleTime);
                                var intervalVelocity = distance / intervalTime.Value;
                                var restorationTime = run.Max(t => t.RestTime);
                                totalIntervalVelocity += (float)intervalVelocity;
                                totalIntervalTime += (float)intervalTime.Value;
                                // This divides by the run number, so it equals the mean of the
                                // runs so far only when run numbers start at 1 with no gaps; for
                                // example, runs 1 and 2 at 7 and 6 m/s give 13 / 2 = 6.5.
                                var avg = totalIntervalVelocity / run.Key;

                                if (maxIntervalVelocity == 0)
                                {
                                    maxIntervalVelocity = (float)intervalVelocity;
                                }

                                var fatigue = intervalVelocity / maxIntervalVelocity * 100;
                                // Time holds the cumulative interval time of the multi-result runs
                                // so far, not this run's own time.
                                var row = new SpeedTestShuttleTableData()
                                {
                                    RestTime = restorationTime.TruncateDouble(3),
                                    Distance = distance,
                                    AltDistance = run.Key,
                                    IntervalTime = Math.Round((float)intervalTime.Value, 3),
                                    IntervalVelocity = intervalVelocity,
                                    Time = totalIntervalTime.TruncateFloatDoubleOut(3),
                                    AverageVelocity = avg,
                                    Fatigue = fatigue,
                                    Leg = run.Key,
                                };
                                list.Add(row);
                            }
                        }
                        break;
                    }
                case TestConditionCode.STAFETA:
                    {
                        var query = _test.Results.Cast<SpeedTestResult>().OrderBy(c => c.Taken);
                        var results = query.ToList();
                        if (results.Any())
                        {
                            // The reference is the first split's interval velocity, and fatigue is
                            // the percentage drop of each split's average velocity from it; for
                            // example, a reference of 8 and an average of 6 give 100 - 75 = 25.
                            maxIntervalVelocity = (float)results.First().IntervalVelocity;
                            var totalDistance = 0;
                            foreach (var time in results)
                            {
                                // Each split's distance is truncated to an integer before it is
                                // added, so fractional distances are dropped from the running
                                // total.
                                totalDistance += (int)time.Distance;
                                var fatigue = 100 - time.AverageVelocity / maxIntervalVelocity * 100;
                                var row = new SpeedTestShuttleTableData
                                {
                                    Distance = totalDistance,
                                    AltDistance = time.Distance,
                                    IntervalTime = time.IntervalTime.TruncateDouble(3),
                                    IntervalVelocity = time.IntervalVelocity.TruncateDouble(2),
                                    Time = time.RunTime.TruncateDouble(3),
                                    AverageVelocity = time.AverageVelocity.TruncateDouble(2),
                                    Fatigue = fatigue,
                                    Leg = totalDistance
                                };
                                list.Add(row);
                            }
                        }
                        break;
                    }
            }

            return list;
        }

        /// <summary>
        /// Produces one chart point per run with only Leg and IntervalVelocity set, using the
        /// grouped formula for every run whatever the condition. Each run, including a
        /// single-result one, needs at least one non-null CycleTime.
        /// </summary>
        public List<SpeedTestShuttleTableData> GenerateGraphData()
        {
            var list = new List<SpeedTestShuttleTableData>();
            var resultsByRunNumber = _test.Results.Cast<SpeedTestResult>().GroupBy(t => t.RunNumber);
            foreach (var run in resultsByRunNumber)
            {

                var distance = run.Sum(t => t.Distance);
                var intervalTime = run.Where(t => t.CycleTime != null).Max(t => t.CycleTime);
                var intervalVelocity = distance / intervalTime.Value;
                var details = new SpeedTestShuttleTableData();
                details.Leg = run.Key;
                details.IntervalVelocity = intervalVelocity;
                list.Add(details);
            }
            return list;
        }


    }



}
