/*
 * Builds one report row of running-test statistics for a chosen side. The constructor normalises
 * the side text and then runs Calculate once, so every value is fixed when the object is built.
 * Calculate orders the results by stride and trims the same number from each end. Velocity always
 * uses both legs. The other metrics use only the strides for the chosen side. Any value that is
 * not computed stays null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Privivia.ObdeRex.Domain.Entities.Common.Extensions;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Interfaces.Report;

namespace Privivia.ObdeRex.Domain.Entities.Reports.DataEntities
{
    public class RunningEconomyRepD : IReportDataContainer
    {
        /// <summary>
        /// Holds the side as an enum, while Side keeps the normalised text. IsSelectedSide compares
        /// each result against this value.
        /// </summary>
        private TestSide _side;
        public TestSide TestSide => _side;

        [Description("Side")]
        public string Side { get; private set; }
        /// <summary>
        /// Has no Description attribute, unlike the other statistics.
        /// </summary>
        public double? VelocityTotAvg { get; private set; }
        public double? VelocityTotStd { get; private set; }

        [Description("Avg_tc,ms")]
        public double? TcAvg { get; private set; }

        [Description("Std_tc,ms")]
        public double? TcStd { get; private set; }

        [Description("Avg_tf,ms")]
        public double? TfAvg { get; private set; }

        [Description("Std_tf,ms")]
        public double? TfStd { get; private set; }

        [Description("Avg_sl,cm")]
        public double? StepLenAvg { get; private set; }

        [Description("Std_sl,cm")]
        public double? StepLenStd { get; private set; }

        [Description("Avg_sf,stepsperSec")]
        public double? StepFreqAvg { get; private set; }

        [Description("Std_sf,stepsperSec")]
        public double? StepFreqStd { get; private set; }

        [Description("Avg_Asymmetry,percent")]
        public double? AsymmetryTotAvg { get; private set; }

        [Description("Std_Asymmetry,percent")]
        public double? AsymmetryTotStd { get; private set; }

        [Description("Avg_Stiffness,kNperMeter")]
        public double? LegStiffAvg { get; private set; }

        [Description("Std_Stiffness,kNperMeter")]
        public double? LegStiffStd { get; private set; }

        [Description("Avg_VertStiff,kNperMeter")]
        public double? VertStiffAvg { get; private set; }

        [Description("Std_VertStiff,kNperMeter")]
        public double? VertStiffStd { get; private set; }

        [Description("Avg_StrAng,deg")]
        public double? StrideAngAvg { get; private set; }

        [Description("Std_StrAng,deg")]
        public double? StrideAngStd { get; private set; }


        [Description("Avg_VertOsc,cm")]
        public double? VertOscAvg { get; private set; }

        [Description("Std_VertOsc,cm")]
        public double? VertOscStd { get; private set; }

        /// <summary>
        /// The side text goes through FirstLetterToUpperCase and then ToEnum, with TestSide.All
        /// passed as the default argument. The enum value must be set before Calculate, which reads
        /// _side.
        /// </summary>
        public RunningEconomyRepD(TestBase test, string side)
        {
            Side = side.FirstLetterToUpperCase();
            _side = Side.ToEnum<TestSide>(TestSide.All);
            
            Calculate(test);
        }
        
        private void Calculate(TestBase test)
        {
            // Every result is cast to RunningEconomyTestResult. Sorting by Stride makes the
            // trimming below drop the earliest and latest strides. With no results the method
            // returns here and every statistic stays null.
            var tmp = test.Results.Cast<RunningEconomyTestResult>().OrderBy(t => t.Stride).ToList();
            if (!tmp.Any())
                return;
            
            // Remove first and last 10% of data
            double removeCount = Math.Round(test.Results.Count * 10.0 / 100.0, 0);
            for (var i = 0; i < removeCount; i++)
            {
                // Each pass removes one stride from the front and one from the back. With 40
                // strides the loop runs four times and leaves 32.
                tmp.RemoveAt(0);
                tmp.RemoveAt(tmp.Count - 1);
            }

            
            
            List<RunningEconomyTestResult> filteredResults;
            if (_side == TestSide.All)
                filteredResults = tmp;
            else
                filteredResults = tmp.Where(IsSelectedSide).ToList();
            
            // Velocity statistics use the trimmed list from both sides, even when a single side is
            // selected.
            VelocityTotAvg = tmp.Average(o => o.Velocity);
            VelocityTotStd = tmp.Select(o => o.Velocity).StdDev();
            if (!filteredResults.Any())
                return;
            
            TcAvg = filteredResults.Average(o => o.ContactTime);
            TcStd = filteredResults.Select(t => (double)t.ContactTime).StdDev();

            TfAvg = filteredResults.Average(o => o.FlightTime);
            TfStd = filteredResults.Select(t => (double)t.FlightTime).StdDev();
            
            
            StepLenAvg = filteredResults.Average(o => o.StepLen);
            StepLenStd = filteredResults.Select(t => t.StepLen).StdDev();
            
            StepFreqAvg = filteredResults.Average(o => o.StepFreq);
            StepFreqStd = filteredResults.Select(t => t.StepFreq).StdDev();

            LegStiffAvg = filteredResults.Average(o => o.LegStiffness);
            LegStiffStd = filteredResults.Select(t => t.LegStiffness).StdDev();

            
            VertStiffAvg = filteredResults.Average(o => o.VerticalStiffness);
            VertStiffStd = filteredResults.Select(t => t.VerticalStiffness).StdDev();

            StrideAngAvg = filteredResults.Average(o => o.StrideAngle);
            StrideAngStd = filteredResults.Select(t => t.StrideAngle).StdDev();
            
            VertOscAvg = filteredResults.Average(o => o.VerticalOscillation);
            VertOscStd = filteredResults.Select(t => t.VerticalOscillation).StdDev();

            // Asymmetry is computed only when both sides are included. For a single side it stays
            // null. Math.Abs drops the sign, so imbalances of -5 and 5 both count as 5.
            if (_side == TestSide.All)
            {
                AsymmetryTotAvg = filteredResults.Average(o => Math.Abs(o.Imbalance));
                AsymmetryTotStd = filteredResults.Select(t => Math.Abs(t.Imbalance)).StdDev();
            }
        }

        private bool IsSelectedSide(RunningEconomyTestResult t)
        {
            return (t.Side == _side);
        }
    }
}
