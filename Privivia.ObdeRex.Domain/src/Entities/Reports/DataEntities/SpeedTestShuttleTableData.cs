/*
 * Turns the results of one shuttle sprint test into report rows. The table builder picks its
 * formula by the test condition, which is read once from the step's template, and the graph
 * builder gives one interval velocity per run. For the Shs condition, results are grouped by run
 * number and each run's velocity is compared with the first run's. For A180, each result is its
 * own row, ordered by time taken. Only the A180 path writes back: a changed fatigue value is
 * stored on the result and persisted through the IoC-resolved data manager. Any other condition
 * yields an empty list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Common.Extensions;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Interfaces.Report;
using Caliburn.Micro;
using Privivia.ObdeRex.Domain.Interfaces.Repository;

namespace Privivia.ObdeRex.Domain.Entities.Reports.DataEntities
{
    /// <summary>
    /// Each Description value pairs a short label with a unit name, separated by a comma; Fatigue
    /// has no unit part and Leg has no Description.
    /// </summary>
    public class SpeedTestShuttleTableData : IReportDataContainer
    {
        [Description("reT,Sec")]
        public double RestTime {get; set;}

        [Description("d,Meter")]
        public double Distance {get; set;}

        [Description("IntD,Meter")]
        public double AltDistance {get; set;}

        [Description("IntT,Sec")]
        public double IntervalTime {get; set;}

        [Description("t,Sec")]
        public double Time {get; set;}

        [Description("AV,MperSec")]
        public double AverageVelocity{ get; set; }

        [Description("IntV,MperSec")]
        public double IntervalVelocity { get; set; }

        [Description("Fatigue")]
        public double Fatigue { get; set; }

        public int Leg { get; set; }
    }

    public class SpeedTestShuttleTableDataGenerator (SpeedTest test)
    {
        private readonly SpeedTest _test = test;
        /// <summary>
        /// Read once when the generator is created, so the test must already have a step, a
        /// template and a condition, and a later condition change is not seen.
        /// </summary>
        private readonly TestConditionCode _condition = test.ProtocolStep.Template.Condition.TestConditionId;

        public List<IReportDataContainer> GenerateTableData()
        {
            var reportDataLines = new List<IReportDataContainer>();

            // GroupBy keeps groups in the order their first result appears in Results, so Shs rows
            // follow that order rather than sorted run numbers.
            var results = _test.Results.Cast<SpeedTestResult>().GroupBy(t => t.RunNumber);

            // These running values are shared by all groups in one call; baseVelocity stays zero
            // until the first non-zero velocity sets it.
            var baseVelocity = 0f;
            var totalRunTime = 0f;
            var totalDistance = 0f;

            switch (_condition)
            {
                case TestConditionCode.Shs:
                    {
                        foreach (var result in results)
                        {
                            // A run with exactly one result takes its stored velocities and times
                            // as they are.
                            if (result.Count() == 1)
                            {
                                var item = result.FirstOrDefault();
                                if (baseVelocity == 0)
                                {
                                    baseVelocity = (float)item.IntervalVelocity;
                                }

                                // Fatigue here is a percentage of the first run's velocity: a base
                                // of 5.0 and a run of 4.0 give 80, so 100 means no drop.
                                var f = item.IntervalVelocity / baseVelocity * 100;

                                var data = new SpeedTestShuttleTableData
                                {
                                    AltDistance = result.Key,
                                    RestTime = item.RestTime,
                                    Distance = item.Distance,
                                    Time = item.RunTime.TruncateDouble(3),
                                    IntervalTime = item.IntervalTime,
                                    IntervalVelocity = item.IntervalVelocity,
                                    AverageVelocity = item.AverageVelocity,
                                    Fatigue = f,
                                    Leg = result.Key,


                                };
                                reportDataLines.Add(data);
                            }
                            else
                            {
                                var distance = result.Sum(t => t.Distance);
                                // Max over an empty sequence throws, so every multi-result run
                                // needs at least one result with a CycleTime.
                                var intervalTime = result.Where(t => t.CycleTime.HasValue).Max(t => t.CycleTime.Value);
                                var v = distance / intervalTime;
                                var restTime = result.Max(t => t.RestTime);
                                // totalRunTime collects the summed run velocities and
                                // totalDistance the summed cycle times. The row's Time is that
                                // running cycle-time total, and AverageVelocity divides the
                                // velocity total by the run number: velocities 5 and 4 at run 2
                                // give 4.5.
                                totalRunTime += (float)v;
                                totalDistance += (float)intervalTime;
                                var averageVelTest = totalRunTime / result.Key;

                                if (baseVelocity == 0)
                                {
                                    baseVelocity = (float)v;
                                }

                                var f = v / baseVelocity * 100;

                                var data = new SpeedTestShuttleTableData
                                {
                                    RestTime = restTime.TruncateDouble(3),
                                    Distance = distance,
                                    AltDistance = result.Key,
                                    IntervalTime = Math.Round((double)(float)intervalTime, 3),
                                    IntervalVelocity = v,
                                    Time = totalDistance.TruncateFloatDoubleOut(3),
                                    AverageVelocity = averageVelTest,
                                    Fatigue = f,
                                    Leg = result.Key
                                };

                                reportDataLines.Add(data);
                            }
                        }

                        break;
                    }

                case TestConditionCode.A180:
                    {
                        var runResults = _test.Results.Cast<SpeedTestResult>().OrderBy(a => a.Taken).ToList();

                        if (runResults.Any())
                        {
                            // The earliest result's interval velocity is the base for every A180
                            // row.
                            baseVelocity = (float)runResults.First().IntervalVelocity;

                            var n = 0;
                            foreach (var result in runResults)
                            {
                                // Distance becomes the cumulative distance, with each result's
                                // distance truncated to a whole number: 20 and 20 give rows at 20
                                // and 40.
                                n += (int)result.Distance;

                                // Fatigue here is the percentage lost against the base, floored at
                                // zero: a base of 5.0 and an average of 4.0 give 20.
                                var f = 100 - (result.AverageVelocity / baseVelocity * 100);
                                if (f < 0)
                                {
                                    f = 0;
                                }

                                // Only a changed value is stored and persisted, so rebuilding the
                                // table for unchanged results causes no writes.
                                if (result.Fatigue != f)
                                {
                                    result.Fatigue = f;
                                    IoC.Get<IAppDataManager>().Persist(result);
                                }

                                var data = new SpeedTestShuttleTableData
                                {
                                    Distance = n,
                                    AltDistance = result.Distance,
                                    IntervalTime = result.IntervalTime.TruncateDouble(3),
                                    IntervalVelocity = result.IntervalVelocity.TruncateDouble(2),
                                    Time = result.RunTime.TruncateDouble(3),
                                    AverageVelocity = result.AverageVelocity.TruncateDouble(2),
                                    Fatigue = result.Fatigue
                                };

                                reportDataLines.Add(data);
                            }
                        }

                        break;
                    }
            }

            return reportDataLines;
        }

        public List<IReportDataContainer> GenerateGraphData()
        {
            var reportDataLines = new List<IReportDataContainer>();

            var results = _test.Results.Cast<SpeedTestResult>().GroupBy(t => t.RunNumber);

            foreach (var result in results)
            {
                // Uses the same per-run velocity as the Shs multi-result branch, but for every run
                // including single-result ones, so each run needs a result with a CycleTime.
                var distance = result.Sum(t => t.Distance);
                var intervalTime = result.Where(t => t.CycleTime.HasValue).Max(t => t.CycleTime.Value);
                var intervalVelocity = distance / intervalTime;
                var data = new SpeedTestShuttleTableData
                {
                    Leg = result.Key,
                    IntervalVelocity = intervalVelocity,
                };
                reportDataLines.Add(data);
            }

            return reportDataLines;
        }
    }
}
