/*
 * Builds summary statistics for a running-economy test from its per-step results. The constructor
 * hands the test to Calculate, which casts every result to RunningEconomyTestResult, sorts a copy
 * by Stride and drops an equal number of entries from each end. It then fills each Avg/Std
 * property pair with the mean and standard deviation of one measure. Per-leg values come from
 * filtering the trimmed list by Side, and totals come from the whole trimmed list. Properties are
 * set only during construction, so an instance is a fixed snapshot.
 */
using System;
using System.Linq;
using Privivia.ObdeRex.Domain.Entities.Common.Extensions;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Entities.Tests;

namespace Privivia.ObdeRex.Domain.Entities.Reports.DataEntities
{
    [Obsolete]
    public class RunningEconomyDataObject
    {
        /// <summary>
        /// Velocity has only an overall pair, taken over every trimmed result regardless of Side.
        /// </summary>
        public double VelocityTotAvg { get; private set; }
        public double VelocityTotStd { get; private set; }

        public double TcLeftAvg { get; private set; }
        public double TcLeftStd { get; private set; }
        public double TcRightAvg { get; private set; }
        public double TcRightStd { get; private set; }
        public double TcTotAvg { get; private set; }
        public double TcTotStd { get; private set; }

        public double TfLeftAvg { get; private set; }
        public double TfLeftStd { get; private set; }
        public double TfRightAvg { get; private set; }
        public double TfRightStd { get; private set; }
        public double TfTotAvg { get; private set; }
        public double TfTotStd { get; private set; }

        public double StepLenLeftAvg { get; private set; }
        public double StepLenLeftStd { get; private set; }
        public double StepLenRightAvg { get; private set; }
        public double StepLenRightStd { get; private set; }
        public double StepLenTotAvg { get; private set; }
        public double StepLenTotStd { get; private set; }

        public double StepFreqLeftAvg { get; private set; }
        public double StepFreqLeftStd { get; private set; }
        public double StepFreqRightAvg { get; private set; }
        public double StepFreqRightStd { get; private set; }
        public double StepFreqTotAvg { get; private set; }
        public double StepFreqTotStd { get; private set; }

        /// <summary>
        /// Only an overall pair exists for asymmetry, because Calculate folds the sign of Imbalance
        /// away before averaging.
        /// </summary>
        public double AssymetryTotAvg { get; private set; }
        public double AssymetryTotStd { get; private set; }

        public double LegStiffLeftAvg { get; private set; }
        public double LegStiffLeftStd { get; private set; }
        public double LegStiffRightAvg { get; private set; }
        public double LegStiffRightStd { get; private set; }
        public double LegStiffTotAvg { get; private set; }
        public double LegStiffTotStd { get; private set; }

        public double VertStiffLeftAvg { get; private set; }
        public double VertStiffLeftStd { get; private set; }
        public double VertStiffRightAvg { get; private set; }
        public double VertStiffRightStd { get; private set; }
        public double VertStiffTotAvg { get; private set; }
        public double VertStiffTotStd { get; private set; }

        public double StrideAngLeftAvg { get; private set; }
        public double StrideAngLeftStd { get; private set; }
        public double StrideAngRightAvg { get; private set; }
        public double StrideAngRightStd { get; private set; }
        public double StrideAngTotAvg { get; private set; }
        public double StrideAngTotStd { get; private set; }

        public double VertOscLeftAvg { get; private set; }
        public double VertOscLeftStd { get; private set; }
        public double VertOscRightAvg { get; private set; }
        public double VertOscRightStd { get; private set; }
        public double VertOscTotAvg { get; private set; }
        public double VertOscTotStd { get; private set; }

        /// <summary>
        /// All work happens here, eagerly. There is no way to recompute after construction because
        /// every setter is private.
        /// </summary>
        public RunningEconomyDataObject(TestBase test) => Calculate(test);

        private void Calculate(TestBase test)
        {
            // Cast throws InvalidCastException if any result is not a RunningEconomyTestResult.
            // ToList makes a private copy, so the removals below never touch test.Results. Sorting
            // by Stride before trimming means the trim drops the lowest and highest stride
            // numbers, not arbitrary entries.
            var results = test.Results.Cast<RunningEconomyTestResult>().OrderBy(t => t.Stride).ToList();
            // With no results, every property keeps its default of zero and nothing else runs.
            if (!results.Any()) return;

            // The trim is ten percent of the count, rounded with Math.Round's default to-even rule
            // on midpoints. For example, 20 results give 2, 25 give 2.5 which rounds to 2, 35 give
            // 3.5 which rounds to 4, and 4 give 0.4 which rounds to 0, so no trimming happens. The
            // count read here is test.Results.Count, which equals results.Count because Cast keeps
            // every element.
            var trimm = Math.Round(test.Results.Count * 10.0 / 100);
            // Each pass removes one entry from each end. For example, 20 sorted results with trimm
            // 2 lose strides at positions 0, 1, 18 and 19, leaving 16.
            for (var i = 0; i < trimm; i++)
            {
                results.RemoveAt(0);
                results.RemoveAt(results.Count - 1);
            }

            VelocityTotAvg = results.Average(o => o.Velocity);
            VelocityTotStd = results.Select(o => o.Velocity).StdDev();

            // Per-leg values filter the trimmed list by Side. If no entry for that side survived
            // trimming, the average for that side is zero.
            TcLeftAvg = results.Where(t => t.Side == TestSide.Left).Select(o => o.ContactTime).DefaultIfEmpty().Average();
            // The double cast feeds the StdDev extension, which takes doubles, while ContactTime
            // is averaged in its own type above.
            TcLeftStd = results.Where(t => t.Side == TestSide.Left).Select(t => (double)t.ContactTime).StdDev();
            TcRightAvg = results.Where(t => t.Side == TestSide.Right).Select(o => o.ContactTime).DefaultIfEmpty().Average();
            TcRightStd = results.Where(t => t.Side == TestSide.Right).Select(t => (double)t.ContactTime).StdDev();
            // Totals use every trimmed result regardless of Side, so they are weighted by how many
            // steps each leg contributed rather than being the mean of the two leg averages.
            TcTotAvg = results.Average(o => o.ContactTime);
            TcTotStd = results.Select(t => (double)t.ContactTime).StdDev();

            // Flight time follows the same left, right and total pattern as contact time,
            // including the double cast for StdDev.
            TfLeftAvg = results.Where(t => t.Side == TestSide.Left).Select(o => o.FlightTime).DefaultIfEmpty().Average();
            TfLeftStd = results.Where(t => t.Side == TestSide.Left).Select(t => (double)t.FlightTime).StdDev();
            TfRightAvg = results.Where(t => t.Side == TestSide.Right).Select(o => o.FlightTime).DefaultIfEmpty().Average();
            TfRightStd = results.Where(t => t.Side == TestSide.Right).Select(t => (double)t.FlightTime).StdDev();
            TfTotAvg = results.Average(o => o.FlightTime);
            TfTotStd = results.Select(t => (double)t.FlightTime).StdDev();

            // Step length is passed to StdDev without a cast, unlike the time measures above.
            StepLenLeftAvg = results.Where(t => t.Side == TestSide.Left).Select(o => o.StepLen).DefaultIfEmpty().Average();
            StepLenLeftStd = results.Where(t => t.Side == TestSide.Left).Select(t => t.StepLen).StdDev();
            StepLenRightAvg = results.Where(t => t.Side == TestSide.Right).Select(o => o.StepLen).DefaultIfEmpty().Average();
            StepLenRightStd = results.Where(t => t.Side == TestSide.Right).Select(t => t.StepLen).StdDev();
            StepLenTotAvg = results.Average(o => o.StepLen);
            StepLenTotStd = results.Select(t => t.StepLen).StdDev();

            // Step frequency is computed per step like the other measures, so the total is a plain
            // mean over all trimmed steps.
            StepFreqLeftAvg = results.Where(t => t.Side == TestSide.Left).Select(o => o.StepFreq).DefaultIfEmpty().Average();
            StepFreqLeftStd = results.Where(t => t.Side == TestSide.Left).Select(t => t.StepFreq).StdDev();
            StepFreqRightAvg = results.Where(t => t.Side == TestSide.Right).Select(o => o.StepFreq).DefaultIfEmpty().Average();
            StepFreqRightStd = results.Where(t => t.Side == TestSide.Right).Select(t => t.StepFreq).StdDev();
            StepFreqTotAvg = results.Average(o => o.StepFreq);
            StepFreqTotStd = results.Select(t => t.StepFreq).StdDev();

            // Taking the absolute value makes a lean to either side count the same. For example,
            // Imbalance values of 3 and -3 average to 3 rather than 0, and their spread is zero.
            AssymetryTotAvg = results.Average(o => Math.Abs(o.Imbalance));
            AssymetryTotStd = results.Select(t => Math.Abs(t.Imbalance)).StdDev();

            // Leg stiffness, vertical stiffness, stride angle and vertical oscillation below
            // repeat the same per-side filter and overall pattern, each with the same empty-side
            // behaviour as contact time.
            LegStiffLeftAvg = results.Where(t => t.Side == TestSide.Left).Select(o => o.LegStiffness).DefaultIfEmpty().Average();
            LegStiffLeftStd = results.Where(t => t.Side == TestSide.Left).Select(t => t.LegStiffness).StdDev();
            LegStiffRightAvg = results.Where(t => t.Side == TestSide.Right).Select(o => o.LegStiffness).DefaultIfEmpty().Average();
            LegStiffRightStd = results.Where(t => t.Side == TestSide.Right).Select(t => t.LegStiffness).StdDev();
            LegStiffTotAvg = results.Average(o => o.LegStiffness);
            LegStiffTotStd = results.Select(t => t.LegStiffness).StdDev();

            VertStiffLeftAvg = results.Where(t => t.Side == TestSide.Left).Select(o => o.VerticalStiffness).DefaultIfEmpty().Average();
            VertStiffLeftStd = results.Where(t => t.Side == TestSide.Left).Select(t => t.VerticalStiffness).StdDev();
            VertStiffRightAvg = results.Where(t => t.Side == TestSide.Right).Select(o => o.VerticalStiffness).DefaultIfEmpty().Average();
            VertStiffRightStd = results.Where(t => t.Side == TestSide.Right).Select(t => t.VerticalStiffness).StdDev();
            VertStiffTotAvg = results.Average(o => o.VerticalStiffness);
            VertStiffTotStd = results.Select(t => t.VerticalStiffness).StdDev();

            StrideAngLeftAvg = results.Where(t => t.Side == TestSide.Left).Select(o => o.StrideAngle).DefaultIfEmpty().Average();
            StrideAngLeftStd = results.Where(t => t.Side == TestSide.Left).Select(t => t.StrideAngle).StdDev();
            StrideAngRightAvg = results.Where(t => t.Side == TestSide.Right).Select(o => o.StrideAngle).DefaultIfEmpty().Average();
            StrideAngRightStd = results.Where(t => t.Side == TestSide.Right).Select(t => t.StrideAngle).StdDev();
            StrideAngTotAvg = results.Average(o => o.StrideAngle);
            StrideAngTotStd = results.Select(t => t.StrideAngle).StdDev();

            // Vertical oscillation is the last measure filled.
            VertOscLeftAvg = results.Where(t => t.Side == TestSide.Left).Select(o => o.VerticalOscillation).DefaultIfEmpty().Average();
            VertOscLeftStd = results.Where(t => t.Side == TestSide.Left).Select(t => t.VerticalOscillation).StdDev();
            VertOscRightAvg = results.Where(t => t.Side == TestSide.Right).Select(o => o.VerticalOscillation).DefaultIfEmpty().Average();
            VertOscRightStd = results.Where(t => t.Side == TestSide.Right).Select(t => t.VerticalOscillation).StdDev();
            VertOscTotAvg = results.Average(o => o.VerticalOscillation);
            VertOscTotStd = results.Select(t => t.VerticalOscillation).StdDev();
        }
    }
}
