/*
 * Builds a force–velocity report chart from grouped dynamic strength test results, or shows a
 * prepared image of such a chart together with its legend entries. The list-based constructor
 * stores the groups, configures the chart in Initialize and feeds each group to AddResults.
 * AddResults splits a group by side and gives each side that has enough points a free palette
 * colour, a legend entry and three series keyed by one id. The image-based constructor builds a
 * bare chart, switches visibility to the image and copies the given legend.
 */
using Privivia.ObdeRex.Domain.Entities.Reports;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Interfaces.TestResults;
using Privivia.ObdeRex.Domain.Interfaces.Tests;
using Privivia.ObdeRex.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SciChart.Charting.Visuals.Axes;
using Privivia.ObdeRex.Domain.Services.Calc;
using Point = System.Windows.Point;
using System.Windows.Media.Imaging;

namespace Privivia.ObdeRex.Reports
{

    public partial class ForceVelocityGraphReport : UserControl
    {
        public SciChartXyPlotChartControl Chart { get; set; }
        public List<TestLegend> TestLegendCollection { get; set; }
        public Visibility ChartIsVisible { get; set; }
        public Visibility ChartImageIsVisible { get; set; }
        public BitmapSource GraphImage { get; set; }

        /// <summary>
        /// Six colours, matching the six legend slots AddResults allows across all groups.
        /// </summary>
        readonly Color[] _chartsColors = { (Colors.SteelBlue), Colors.Orange, Colors.Green, Colors.Red, Colors.Black, Colors.SaddleBrown };
        /// <summary>
        /// Maps each series id to the colour it took, so a colour is not reused and the next id is
        /// the current count.
        /// </summary>
        private Dictionary<int, Color> _colorsUsed = new Dictionary<int, Color>();

        readonly List<List<ITestResult>> _resultsCollection = new List<List<ITestResult>>();

        public ForceVelocityGraphReport(List<List<ITestResult>> resultsCollection)
        {
            // The groups are copied before Initialize, which reads this list to plot them.
            _resultsCollection.AddRange(resultsCollection);
            Initialize();
            InitializeComponent();
        }

        public ForceVelocityGraphReport(BitmapSource graphImage, List<TestLegend> testLegendCollection)
        {
            Chart = new SciChartXyPlotChartControl("FVChart", Colors.White, defaultXyTheme: "Chrome");
            // Hides the chart and shows the supplied image in its place.
            EnableChart(false);
            TestLegendCollection = new List<TestLegend>();
            TestLegendCollection.AddRange(testLegendCollection);
            GraphImage = graphImage;
            InitializeComponent();
        }

        private void InitializePrintReport()
        {
        }

        private void Initialize()
        {
            TestLegendCollection = new List<TestLegend>();
            Chart = new SciChartXyPlotChartControl("FvGraphReport", Colors.White, defaultXyTheme: "Chrome");
            Chart.HideT1T2Annotations(true);
            Chart.XAutoRange(AutoRange.Always);
            Chart.YAutoRange(AutoRange.Always);
            Chart.AxisXTitle = "Velocity[m/s]";
            Chart.AxisYTitle = "Force[N] & Power[W]";
            Chart.SetAxisTitle();
            Chart.LegendVisibility = true;

            foreach (List<ITestResult> results in _resultsCollection)
                AddResults(results);
        }

        private void EnableChart(bool isEnabled)
        {
            if (isEnabled == true)
            {
                ChartIsVisible = Visibility.Visible;
                ChartImageIsVisible = Visibility.Collapsed;
            }
            else
            {
                ChartIsVisible = Visibility.Collapsed;
                ChartImageIsVisible = Visibility.Visible;
            }
        }

        /// <summary>
        /// Every element is cast to DynamicStrengthTestResult. An empty group adds nothing.
        /// </summary>
        private void AddResults(IEnumerable<ITestResult> resultsCollection)
        {
            List<DynamicStrengthTestResult> results = resultsCollection.ToList().Cast<DynamicStrengthTestResult>().ToList();
            if (results.Count == 0)
                return;

            // Test settings are read from the first result only and applied to every side of the
            // group.
            ITestBase test = results[0].Test;
            float wgt = test.UsedWeight;
            int bodyWeightIncluded = test.ProtocolStep.Template.BodyWeightIncluded;

            // Groups results by side, each ordered by ascending external load.
            Dictionary<TestSide, IOrderedEnumerable<DynamicStrengthTestResult>> resultsSideCollection = resultsCollection
                .GroupBy(t => t.Side).ToDictionary(g => g.Key, g => g.ToList().Cast<DynamicStrengthTestResult>().OrderBy(t => t.ExternalLoad));

            // Counts the legend slots left out of six. For example, with four entries from earlier
            // groups, at most two sides of this group are plotted.
            int statusbarResultsCount = 6 - TestLegendCollection.Count(); // keep same result-sides combination in all graphs

            if (statusbarResultsCount == 0)
                return;

            if (resultsSideCollection.Count > statusbarResultsCount)
            {
                int i = 1;
                // Enumerates a copy so sides beyond the remaining slots can be removed from the
                // original while looping; which sides stay follows the dictionary's enumeration
                // order.
                foreach (KeyValuePair<TestSide, IOrderedEnumerable<DynamicStrengthTestResult>> group in resultsSideCollection.ToDictionary(g => g.Key, g => g.Value))
                {
                    if (i > statusbarResultsCount)
                        resultsSideCollection.Remove(group.Key);
                    i++;
                }
            }

            if (resultsSideCollection.Count == 0)
                return;

            foreach (var side in resultsSideCollection)
            {
                // A side with fewer than two results gets no curve, legend entry or colour.
                if (side.Value.Count() < 2)
                    continue;

                // Takes the first palette colour no earlier series has used.
                Color chartColor = _chartsColors.FirstOrDefault(t => _colorsUsed.All(g => g.Value != t));
                // Packs the colour as opaque ARGB, so Orange (255, 165, 0) becomes 0xFFFFA500.
                int color = (255 << 24) + (chartColor.R << 16) + (chartColor.G << 8) + chartColor.B;

                TestLegend legend = new TestLegend()
                {
                    LegendColor = new SolidColorBrush(chartColor),
                    FirstName = test.Person.FirstName,
                    LastName = test.Person.LastName,
                    Date = test.Taken.ToShortDateString(),
                    TestCondition = (test.ProtocolStep.Template.Condition.Code == "ECC") ? "ECC CON" : "CON",
                    Side = side.Key,
                    Test = test
                };

                TestLegendCollection.Add(legend);

                List<Point> pointsP = new List<Point>();
                List<Point> pointsL = new List<Point>();
                // Ids run 0, 1, 2… because each plotted side adds exactly one entry to the colour
                // map.
                int testId = _colorsUsed.Count;

                // Keyed by a per-series id, so each side of the same test gets its own key.
                _colorsUsed.Add(testId, chartColor);

                // All three series share this side's id, so each side of one test is added under
                // its own id.
                Chart.AddSeries("Results", color, SeriesType.ScatterSeries, null, testId, 1);
                Chart.AddSeries("Force", color, SeriesType.FastLineSeries, null, testId, 2);
                Chart.AddSeries("Power", color, SeriesType.FastLineSeries, null, testId, 2);


                foreach (DynamicStrengthTestResult result in side.Value)
                {
                    // Adds the given percentage of the used weight to the external load. For
                    // example, weight 80 with 50 percent included gives 40, and an external load
                    // of 20 becomes a TotalLoad of 60, written back onto the result.
                    float bw = (wgt / 100) * bodyWeightIncluded;
                    float load = result.ExternalLoad + bw;
                    result.TotalLoad = load;
                    // Force points are average concentric velocity against average concentric
                    // force. Load points use the average concentric load instead.
                    pointsP.Add(new Point(result.ConcentricVelocityAverage, result.ConcentricForceAverage));
                    pointsL.Add(new Point(result.ConcentricVelocityAverage, result.ConcentricLoadAverage));
                }

                var c = ForceVelocity.CalculateCoeffsF(pointsP, out var calcCoeffsF, out var initialVelocity);
                // The value returned by the force fit is added as an extra load point with Y 0 at
                // X c, before the load fit runs.
                pointsL.Insert(0, new Point(c, 0));

                ForceVelocity.CalculateCoeffsL(pointsL, out var calcCoeffsL);

                // Removes that extra point again, so pointsL is left holding only the measured
                // values.
                pointsL.RemoveAt(0);

                // Both the force curve and the power curve are computed from the force
                // coefficients and c.
                var calcPoints = ForceVelocity.CalculatePoints(calcCoeffsF, c);
                var calcPointsL = ForceVelocity.CalculatePointsP(calcCoeffsF, c);

                foreach (Point pointP in pointsP)
                {
                    // The measured force points are drawn as the scatter series.
                    Chart.AddValue("Results", pointP.X, pointP.Y, testId);
                }

                // create curve-fit-through-points-line - force
                foreach (Point p in calcPoints)
                {
                    Chart.AddValue("Force", p.X, p.Y, testId);
                }

                foreach (Point p in calcPointsL)
                {
                    Chart.AddValue("Power", p.X, p.Y, testId);
                }
            }
        }

        public void AddSlice()
        {
            // Slice handling is passed on to the chart control.
            Chart.CreateSlice();
        }
        public void DeleteSlice()
        {
            Chart.DeleteSelectedSlice();
        }
    }
}
