/*
 * Summarises a set of repeated jumps into session-wide figures and flags the best jumps on the
 * individual results. CalculateResults first resets the accumulators, then returns with zeros if
 * no result is valid. Otherwise it averages the valid jumps and builds time series of height and
 * contact time. It then fits trends to those series for the fatigue figures, and picks up to five
 * top jumps each by HcIndex and by Dri. The chosen results are marked with IsBestRsi or IsBestDri,
 * so the call changes the Results items as well as this test.
 */
using System.Collections.Generic;
using System.Linq;
using Privivia.ObdeRex.Domain.Entities.Shared;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Interfaces.TestResults;
using Privivia.ObdeRex.Domain.Services.Calc;

namespace Privivia.ObdeRex.Domain.Entities.Tests
{
    public sealed partial class JumpTest : TestBase
    {
        #region Public Methods

        /// <summary>
        /// Recomputes every summary property from Results, so it can be called again after validity
        /// flags change. Sums are built in the same properties that later hold the averages, which
        /// is why the reset block must run first.
        /// </summary>
        public override void CalculateResults()
        {
            var contactTimes = new List<global::System.Windows.Point>();
            var heights = new List<global::System.Windows.Point>();
            var startTimeMain = 0;
            NumberOfJumps = 0;
            AverageHcg = 0.0f;
            AverageTc = 0.0f;
            AverageTf = 0.0f;
            AveragePow = 0.0f;
            AverageStiff = 0.0f;
            Rsi = 0.0f;
            Dri = 0.0f;
            AverageRsi = 0.0f;
            AverageDri = 0.0f;
            TotalTime = 0.0f;
            AveragePowRsi = 0.0f;
            AverageTcRsi = 0.0f;
            AverageHcgRsi = 0.0f;
            AverageTfRsi = 0.0f;
            AverageStiffRsi = 0.0f;
            JumpCoefficientRsi = 0.0f;
            AveragePowDri = 0.0f;
            AverageTcDri = 0.0f;
            AverageHcgDri = 0.0f;
            AverageTfDri = 0.0f;
            AverageStiffDri = 0.0f;
            JumpCoefficientDri = 0.0f;
            AverageDropHeightDri = 0.0f;
            foreach (JumpTestResult result in Results.Cast<JumpTestResult>())
            {
                result.IsBestRsi = false;
                result.IsBestDri = false;
            }
            if (!Results.Cast<JumpTestResult>().Any(t => t.Valid)) //Tarkistetaan ettei ole validia tulosta.
            {
                TotalTime = 0.0f;
                Frequency = 0.0f;
                AveragePow = 0.0f;
                AverageTc = 0.0f;
                AverageHcg = 0.0f;
                AverageTf = 0.0f;
                AverageStiff = 0.0f;
                JumpCoefficient = 0.0f;
                AverageRsi = 0.0f;
                AverageDri = 0.0f;
                AverageTop5Rsi = 0.0f;
                AverageTop5Dri = 0.0f;
                Rsi = 0.0f;
                Dri = 0.0f;
                FatigueJumpHeightPs = 0.0f;
                FatigueContactTimePs = 0.0f;
                return;
            }
            // The first valid result in collection order, not the earliest Start, sets the time
            // origin. Points are stored as (seconds since that origin, value). Start -
            // startTimeMain is an int divided by 1000, so x is truncated to whole units, e.g. 2750
            // becomes 2.
            foreach (JumpTestResult result in Results.Cast<JumpTestResult>().Where(t => t.Valid))
            {
                NumberOfJumps += 1;
                if (NumberOfJumps == 1)
                {
                    startTimeMain = result.Start;
                }
                AverageTc += result.ContactTime;
                AveragePow += result.PowerPerKgBw;
                AverageHcg += result.Height;
                AverageTf += result.FlightTime;
                AverageStiff += result.Stiffness;
                heights.Add(new global::System.Windows.Point(((result.Start - startTimeMain) / 1000), result.Height));
                contactTimes.Add(new global::System.Windows.Point(((result.Start - startTimeMain) / 1000), result.ContactTime));
            }
            // The end time comes from the latest Start among all results, valid or not. Example:
            // last Start 9500, contact 200, flight 300 gives TotalTime 10.0; with 10 valid jumps,
            // Frequency is 1.0.
            JumpTestResult jumpResult = Results.Cast<JumpTestResult>().OrderBy(t => t.Start).Last();
            TotalTime = (jumpResult.Start + jumpResult.ContactTime + jumpResult.FlightTime) / 1000.0f;
            Frequency = NumberOfJumps / TotalTime;
            AveragePow /= NumberOfJumps;
            AverageTc /= NumberOfJumps;
            AverageHcg /= NumberOfJumps;
            AverageTf /= NumberOfJumps;
            AverageStiff /= NumberOfJumps;
            // Ratio of mean flight time to mean contact time, e.g. 300 / 200 = 1.5.
            JumpCoefficient = AverageTf / AverageTc;
            float rsiResults = Results.Cast<JumpTestResult>().Where(t => t.Valid).Sum(t => t.HcIndex);
            float driResults = Results.Cast<JumpTestResult>().Where(t => t.Valid).Sum(t => t.Dri);
            AverageRsi = rsiResults / (NumberOfJumps == 0 ? 1 : NumberOfJumps);
            AverageDri = driResults / (NumberOfJumps == 0 ? 1 : NumberOfJumps);
            // The threshold counts all results, including invalid ones. The baselines below take
            // the first three valid results by Start, as the fits take valid jumps only.
            if (Results.Count >= 5)
            {
                //  Fatigue
                float averageStart = Results.Cast<JumpTestResult>().Where(t => t.Valid).OrderBy(t => t.Start).Take(3).Average(t => t.Height);
                float averageTcStart = Results.Cast<JumpTestResult>().Where(t => t.Valid).OrderBy(t => t.Start).Take(3).Average(t => t.ContactTime);
                // Element 1 of the fit over height points is expressed as a percentage of the
                // starting mean height. Example: 0.5 against a baseline of 25 gives 2.
                double fit = CurveFit.BestFit(heights)[1];
                FatigueJumpHeightPs = (float)fit / averageStart * 100.0f;
                // A NaN, for example from 0 divided by 0, is stored as zero so it does not carry
                // into the displayed figures.
                if (float.IsNaN(FatigueJumpHeightPs))
                {
                    FatigueJumpHeightPs = 0.0f;
                }
                fit = CurveFit.BestFit(contactTimes)[1];
                FatigueContactTimePs = (float)fit / averageTcStart * 100.0f;
                if (float.IsNaN(FatigueContactTimePs))
                {
                    FatigueContactTimePs = 0.0f;
                }
            }
            // Both best-jump selections use only valid results, and at least one exists past the
            // early return.
            JumpTestResult bestRsiResult = Results.Cast<JumpTestResult>().Where(t => t.Valid).MaxBy(t => t.HcIndex);
            // Ranks by HcIndex, with ties broken by the higher jump, and keeps at most five. Fewer
            // valid jumps give a shorter list.
            List<JumpTestResult> rsiTopList = Results.Cast<JumpTestResult>().Where(t => t.Valid).OrderByDescending(t => t.HcIndex).ThenByDescending(t => t.Height).Take(5).ToList();
            AverageTop5Rsi = rsiTopList.Average(t => t.HcIndex);
            AverageDriOnTop5Rsi = rsiTopList.Average(t => t.Dri);
            int countRsi = rsiTopList.Count;
            if (countRsi > 0)
            {
                foreach (JumpTestResult result in rsiTopList)
                {
                    // The flags were cleared above, so only the current top five carry them.
                    result.IsBestRsi = true;
                    AveragePowRsi += result.PowerPerKgBw;
                    AverageTcRsi += result.ContactTime;
                    AverageHcgRsi += result.Height;
                    AverageTfRsi += result.FlightTime;
                    AverageStiffRsi += result.Stiffness;
                }
                AveragePowRsi /= countRsi;
                AverageTcRsi /= countRsi;
                AverageHcgRsi /= countRsi;
                AverageTfRsi /= countRsi;
                AverageStiffRsi /= countRsi;
                // Mean top-five height divided by mean contact time scaled by 1000. Example: 30 /
                // (200 / 1000) = 150.
                JumpCoefficientRsi = AverageHcgRsi / (AverageTcRsi / 1000.0f);
            }
            Rsi = bestRsiResult.HcIndex;
            //  Dropjump Top5
            JumpTestResult bestDriResult = Results.Cast<JumpTestResult>().Where(t => t.Valid).MaxBy(t => t.Dri);
            // Same ranking as the HcIndex list, but ordered by Dri; a result can appear in both
            // lists.
            List<JumpTestResult> driTopList = Results.Cast<JumpTestResult>().Where(t => t.Valid).OrderByDescending(t => t.Dri).ThenByDescending(t => t.Height).Take(5).ToList();
            AverageTop5Dri = driTopList.Average(t => t.Dri);
            AverageRsiOnTop5Dri = driTopList.Average(t => t.HcIndex);
            int countDri = driTopList.Count;
            if (countDri > 0)
            {
                foreach (JumpTestResult result in driTopList)
                {
                    result.IsBestDri = true;
                    AveragePowDri += result.PowerPerKgBw;
                    AverageTcDri += result.ContactTime;
                    AverageHcgDri += result.Height;
                    AverageTfDri += result.FlightTime;
                    AverageStiffDri += result.Stiffness;
                    AverageDropHeightDri += result.DropHeight;
                }
                AveragePowDri /= countDri;
                AverageTcDri /= countDri;
                AverageHcgDri /= countDri;
                AverageTfDri /= countDri;
                AverageStiffDri /= countDri;
                AverageDropHeightDri /= countDri;
                // Total fall-plus-rise height divided by standard gravity times the squared scaled
                // contact time. Example: (30 + 40) / (9.80665 × 0.2 × 0.2) ≈ 178.4.
                JumpCoefficientDri = (AverageHcgDri + AverageDropHeightDri) / (Constants.GRAVITY * (AverageTcDri / 1000f) * (AverageTcDri / 1000f));
            }
            // Dri is the single highest Dri among valid results, not the top-five average.
            Dri = bestDriResult.Dri;
        }
        #endregion
    }
}
