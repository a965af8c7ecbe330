/*
 * Turns a running economy test into report figures: an average and a spread for each gait metric.
 * The constructor runs one calculation over the test's results. The results are cast, sorted by
 * Stride and trimmed at both ends. Each metric is then reduced for the left side, the right side
 * and all strides together. Properties are set only during construction, so an instance stays a
 * fixed snapshot of the test, and with no results every value stays zero.
 */
using System;
using System.Linq;
using Privivia.ObdeRex.Domain;
using Privivia.ObdeRex.Domain.Entities.Common.Extensions;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Entities.Enums;

namespace Privivia.ObdeRex.Reports.ReportTemplates
{
    /// <summary>
    /// Properties come in Avg/Std pairs named by metric and by Left, Right or Tot, where Tot covers
    /// every stride left after the trim, whatever its side.
    /// </summary>
    public class RunningEconomyDataObject
    {
        #region Properties

        /// <summary>
        /// Velocity has only a Tot pair and is never split by side.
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
        /// Asymmetry is also Tot only and is built from the absolute Imbalance of each stride
        /// rather than its signed value.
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

        #endregion

        /// <summary>
        /// All work happens during construction; if Results holds any item that is not a
        /// RunningEconomyTestResult, the cast in Calculate throws and no instance is created.
        /// </summary>
        public RunningEconomyDataObject(TestBase test)
        {
            Calculate(test);
        }

        private void Calculate(TestBase test)
        {
            // Cast throws InvalidCastException on the first result of another type. Sorting by
            // Stride makes the trim below drop the results with the lowest and highest Stride
            // values.
            var results = test.Results.Cast<RunningEconomyTestResult>().OrderBy(t=>t.Stride).ToList();
            // Returning early leaves every property at its default of zero; without it the plain
            // Tot averages below would throw on an empty sequence.
            if (!results.Any()) return;

            // The trim count per end is 10 percent of the result count, rounded with Math.Round's
            // default to-even rule: 20 results give 2, 25 give 2.5 which rounds to 2, 15 give 1.5
            // which rounds to 2, and 4 give 0.4 which rounds to 0, so nothing is trimmed.
            var cutIndex = Math.Round(test.Results.Count * 10.0 / 100.0, 0);
            // Each pass drops one result from each end, so twice cutIndex results go in total;
            // with 20 results, 4 are removed and 16 remain, and rounding keeps at least one result
            // for any non-empty input.
            for (var i = 0; i < cutIndex; i++)
            {
                // Removing index 0 first shifts the list, so Count - 1 is read after that removal
                // and still points at the current last item.
                results.RemoveAt(0);
                results.RemoveAt(results.Count - 1);
            }             

            // Tot values read the whole trimmed list, which the early return and the trim size
            // keep non-empty, so these plain Average calls cannot meet an empty sequence.
            VelocityTotAvg = results.Average(o => o.Velocity);
            VelocityTotStd = results.Select(o => o.Velocity).StdDev();

            // A side with no stride left after the trim averages to zero.
            TcLeftAvg = results.Where(t => t.Side == TestSide.Left).Select(o => o.ContactTime).DefaultIfEmpty().Average();
            // ContactTime and FlightTime are converted to double before the spread is taken, while
            // the later metrics are passed to StdDev as they are.
            TcLeftStd = results.Where(t => t.Side == TestSide.Left).Select(t => (double)t.ContactTime).StdDev();
            TcRightAvg = results.Where(t => t.Side == TestSide.Right).Select(o => o.ContactTime).DefaultIfEmpty().Average();
            TcRightStd = results.Where(t => t.Side == TestSide.Right).Select(t => (double)t.ContactTime).StdDev();
            // Results whose Side is neither Left nor Right still count here, so a Tot average need
            // not lie between the Left and Right averages.
            TcTotAvg = results.Average(o => o.ContactTime);
            TcTotStd = results.Select(t => (double)t.ContactTime).StdDev();
            TfLeftAvg = results.Where(t => t.Side == TestSide.Left).Select(o => o.FlightTime).DefaultIfEmpty().Average();
            TfLeftStd = results.Where(t => t.Side == TestSide.Left).Select(t => (double)t.FlightTime).StdDev();
            TfRightAvg = results.Where(t => t.Side == TestSide.Right).Select(o => o.FlightTime).DefaultIfEmpty().Average();
            TfRightStd = results.Where(t => t.Side == TestSide.Right).Select(t => (double)t.FlightTime).StdDev();
            TfTotAvg = results.Average(o => o.FlightTime);
            TfTotStd = results.Select(t => (double)t.FlightTime).StdDev();
            StepLenLeftAvg = results.Where(t => t.Side == TestSide.Left).Select(o => o.StepLen).DefaultIfEmpty().Average();
            StepLenLeftStd = results.Where(t => t.Side == TestSide.Left).Select(t => t.StepLen).StdDev();
            StepLenRightAvg = results.Where(t => t.Side == TestSide.Right).Select(o => o.StepLen).DefaultIfEmpty().Average();
            StepLenRightStd = results.Where(t => t.Side == TestSide.Right).Select(t => t.StepLen).StdDev();
            StepLenTotAvg = results.Average(o => o.StepLen);
            StepLenTotStd = results.Select(t => t.StepLen).StdDev();
            StepFreqLeftAvg = results.Where(t => t.Side == TestSide.Left).Select(o => o.StepFreq).DefaultIfEmpty().Average();
            StepFreqLeftStd = results.Where(t => t.Side == TestSide.Left).Select(t => t.StepFreq).StdDev();
            StepFreqRightAvg = results.Where(t => t.Side == TestSide.Right).Select(o => o.StepFreq).DefaultIfEmpty().Average();
            StepFreqRightStd = results.Where(t => t.Side == TestSide.Right).Select(t => t.StepFreq).StdDev();
            StepFreqTotAvg = results.Average(o => o.StepFreq);
            StepFreqTotStd = results.Select(t => t.StepFreq).StdDev();
            // Taking Math.Abs before averaging stops imbalances of opposite sign from cancelling:
            // two strides at +4 and -4 give an average of 4, not 0.
            AssymetryTotAvg = results.Average(o => Math.Abs(o.Imbalance));
            AssymetryTotStd = results.Select(t => Math.Abs(t.Imbalance)).StdDev();
            LegStiffLeftAvg = results.Where(t => t.Side == TestSide.Left).Select(o => o.LegStiffness).DefaultIfEmpty().Average();
            LegStiffLeftStd = results.Where(t => t.Side == TestSide.Left).Select(t => t.LegStiffness).StdDev();
            LegStiffRightAvg = results.Where(t => t.Side == TestSide.Right).Select(o => o.LegStiffness).DefaultIfEmpty().Average();
            LegStiffRightStd = results.Where(t => t.Side == TestSide.Right).Select(t => t.LegStiffness).StdDev();
            LegStiffTotAvg = results.Average(o => o.LegStiffness);
            LegStiffTotStd = results.Select(t => t.LegStiffness).StdDev();
            // Stiffness, stride angle and vertical oscillation repeat the same six-value pattern,
            // each query filtering the trimmed list again rather than reusing a stored side split.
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
            VertOscLeftAvg = results.Where(t => t.Side == TestSide.Left).Select(o => o.VerticalOscillation).DefaultIfEmpty().Average();
            VertOscLeftStd = results.Where(t => t.Side == TestSide.Left).Select(t => t.VerticalOscillation).StdDev();
            VertOscRightAvg = results.Where(t => t.Side == TestSide.Right).Select(o => o.VerticalOscillation).DefaultIfEmpty().Average();
            VertOscRightStd = results.Where(t => t.Side == TestSide.Right).Select(t => t.VerticalOscillation).StdDev();
            // The last Tot pair closes the calculation; nothing is cached between queries, so
            // every value reflects the list exactly as the trim left it.
            VertOscTotAvg = results.Average(o => o.VerticalOscillation);
            VertOscTotStd = results.Select(t => t.VerticalOscillation).StdDev();
        }
    }
}
