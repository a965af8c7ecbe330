/*
 * Draws force and power against velocity for dynamic strength results, or shows a supplied graph
 * image with its legend instead. Initialize sets up the chart and passes each result group to
 * AddResults. AddResults splits a group by side and gives each side with at least two results a
 * legend entry, a colour and three series. The legend list, the colours in use and the chart are
 * shared, and the cap of six series is counted from the legend list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Reports;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Interfaces.TestResults;
using Privivia.ObdeRex.Domain.Services.Calc;
using Brushes = System.Windows.Media.Brushes;
using Color = System.Windows.Media.Color;
using Point = System.Windows.Point;
using Privivia.ObdeRex.Controls.Charts;
using System.Windows.Media.Imaging;

namespace Privivia.ObdeRex.Reports
{
    /// <summary>
    /// Interaction logic for ForceVelocityGraphReport.xaml
    /// </summary>
    public partial class ForceVelocityGraphReport : UserControl
    {
        #region Properties and variables
        /// <summary>
        /// Six colours, one per side drawn, matching the cap of six legend entries in AddResults.
        /// </summary>
        private readonly Color[] _chartsColors = {
                                                     Colors.SteelBlue,
                                                     Colors.Orange,
                                                     Colors.Green,
                                                     Colors.Red,
                                                     Colors.Black,
                                                     Colors.SaddleBrown
                                                 };
        /// <summary>
        /// Colours given to the sides drawn so far; a palette colour is free while the list lacks it.
        /// </summary>
        private List<Color> _colorsUsed = new List<Color>();

        /// <summary>
        /// Groups are handed to AddResults in list order, so earlier groups take colours and legend
        /// slots first.
        /// </summary>
        private readonly List<List<ITestResult>> _resultsCollection = new List<List<ITestResult>>();
        public SciChartXyPlotChartControl Chart { get; set; }
        public List<TestLegend> TestLegendCollection { get; set; }
        /// <summary>
        /// EnableChart sets this and ChartImageIsVisible as an opposite pair.
        /// </summary>
        public Visibility ChartIsVisible { get; set; }
        public Visibility ChartImageIsVisible { get; set; }
        public BitmapSource GraphImage { get; set; }
        #endregion

        #region Construct
        /// <summary>
        /// The groups are copied into the field first because Initialize reads them from there.
        /// </summary>
        public ForceVelocityGraphReport(List<List<ITestResult>> resultsCollection)
        {
            _resultsCollection.AddRange(resultsCollection);
            Initialize();
            InitializeComponent();
        }


        /// <summary>
        /// The chart is built but collapsed, and the legend entries come from the caller rather
        /// than from results.
        /// </summary>
        public ForceVelocityGraphReport(BitmapSource graphImage, List<TestLegend> testLegendCollection)
        {
            Chart = new SciChartXyPlotChartControl("FVChart", Colors.White, "Chrome", false);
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
            Chart = new SciChartXyPlotChartControl("FvGraphReport", Colors.White, "Chrome", false);

            Chart.HideT1T2Annotations(true);

            // Both axes rescale to the data, so curves from different tests share one range.
            Chart.XAutoRange(SciChart.Charting.Visuals.Axes.AutoRange.Always);
            Chart.YAutoRange(SciChart.Charting.Visuals.Axes.AutoRange.Always);

            Chart.AxisXTitle = "Velocity[m/s]";
            Chart.AxisYTitle = "Force[N] & Power[W]";

            Chart.SetAxisTitle();
            Chart.LegendVisibility = true;

            // Once six legend entries exist, AddResults returns early for every remaining group.
            foreach (var grouping in _resultsCollection)
            {
                AddResults(grouping);
            }

        }
        #endregion

        #region Method
        private void EnableChart(bool isEnabled)
        {
            if (isEnabled)
            {
                ChartIsVisible = Visibility.Visible;
                ChartImageIsVisible = Visibility.Collapsed;
                return;
            }

            ChartIsVisible = Visibility.Collapsed;
            ChartImageIsVisible = Visibility.Visible;

        }

        private void AddResults(IEnumerable<ITestResult> resultsCollection)
        {
            // Cast throws if any item is not a DynamicStrengthTestResult, so a group must hold
            // only that type.
            var dynStrengthResults =
                resultsCollection.ToList().Cast<DynamicStrengthTestResult>().ToList();

            if (dynStrengthResults.Count == 0)
                return;

            // Test, used weight and body-weight value are read from the first result and applied
            // to every side in the group.
            var test = dynStrengthResults[0].Test;
            var percentageExternalLoad = test.UsedWeight;
            var bodyWeight = test.ProtocolStep.Template.BodyWeightIncluded;

            // Each side's results are sorted by rising external load, so points reach the chart in
            // load order.
            var dictionarySide = resultsCollection.GroupBy(t => t.Side)
                                               .ToDictionary(g => g.Key, g => g.ToList().Cast<DynamicStrengthTestResult>().OrderBy(t => t.ExternalLoad));

            // Slots left under the cap; each side drawn adds one legend entry.
            var allowedOfAddingGraphs = 6 - TestLegendCollection.Count();

            if (allowedOfAddingGraphs == 0)
                return;

            // Keeps the first sides in enumeration order: with four entries already, two slots
            // remain, so a third side is dropped. Looping over a copy lets Remove change the
            // original.
            if (dictionarySide.Count > allowedOfAddingGraphs)
            {
                var index = 1;
                foreach (var keyValuePair in dictionarySide.ToDictionary(g => g.Key, g => g.Value))
                {
                    if (index > allowedOfAddingGraphs)
                    {
                        dictionarySide.Remove(keyValuePair.Key);
                    }

                    index++;
                }
            }

            if (dictionarySide.Count == 0)
                return;

            foreach (var resultsGrouping in dictionarySide)
            {
                // A side with fewer than two results gets no legend, colour or series, though it
                // still counted in the trimming above.
                if (resultsGrouping.Value.Count() >= 2)
                {
                    // Takes the first palette colour no test holds yet; the cap of six keeps the
                    // palette from running out.
                    var color = _chartsColors.FirstOrDefault(t => !_colorsUsed.Contains(t));
                    // Packs the colour as opaque ARGB with alpha 0xFF, so Orange (255,165,0)
                    // becomes 0xFFFFA500.
                    var intColor = (-16777216 | (color.R << 16) | (color.G << 8) | color.B);
                    // TestCondition reads "ECC CON" only for template condition code ECC,
                    // otherwise "CON".
                    var testLegend = new TestLegend
                    {
                        LegendColor = new SolidColorBrush(color),

                        FirstName = test.Person.FirstName,
                        LastName = test.Person.LastName,
                        Date = test.Taken.ToShortDateString(),
                        TestCondition = (test.ProtocolStep.Template.Condition.Code == "ECC") ? "ECC CON" : "CON",
                        Side = resultsGrouping.Key,
                        Test = test
                    };
                    TestLegendCollection.Add(testLegend);

                    var pointCollectionFv = new List<Point>();
                    var pointCollectionLv = new List<Point>();

                    var sortedList = resultsGrouping.Value.ToList();

                    var testId = test.TestId;

                    _colorsUsed.Add(color);

                    // The three series share one colour and test id; values are later added by
                    // series name and test id.
                    Chart.AddSeries("Results", intColor, SeriesType.Scatter, null, testId, 1);
                    Chart.AddSeries("Force", intColor, SeriesType.Line, null, testId, 2);
                    Chart.AddSeries("Power", intColor, SeriesType.Line, null, testId, 2);

                    foreach (var result in resultsGrouping.Value)
                    {
                        // The body-weight load is the used-weight percentage of the body-weight
                        // value, and each result stores its total load.
                        var kgWeight = percentageExternalLoad / 100 * bodyWeight;
                        var totalLoad = result.ExternalLoad + kgWeight;
                        result.TotalLoad = totalLoad;

                        pointCollectionFv.Add(new Point(result.ConcentricVelocityAverage, result.ConcentricForceAverage));
                        pointCollectionLv.Add(new Point(result.ConcentricVelocityAverage, result.ConcentricLoadAverage));
                    }

                    double[] coefficientsFv;
                    double rsqr;
                    // The zero crossing returned by the force fit also bounds the force and power
                    // curves below.
                    double zeroCrossing = ForceVelocity.CalculateCoeffsF(pointCollectionFv, out coefficientsFv, out rsqr);

                    // The load fit is anchored at (zero crossing, 0), and that point is removed
                    // afterwards so the list holds only measured points.
                    pointCollectionLv.Insert(0, new Point(zeroCrossing, 0));

                    double[] coefficientsLv;
                    ForceVelocity.CalculateCoeffsL(pointCollectionLv, out coefficientsLv);
                    pointCollectionLv.RemoveAt(0);

                    // Both plotted curves come from the force coefficients.
                    var pointsF = ForceVelocity.CalculatePoints(coefficientsFv, zeroCrossing);
                    var pointsP = ForceVelocity.CalculatePointsP(coefficientsFv, zeroCrossing);

                    // The scatter series shows the measured points, not the fitted ones.
                    foreach (var point in pointCollectionFv)
                    {
                        Chart.AddValue("Results", point.X, point.Y, test.TestId);

                    }

                    foreach (var point in pointsF)
                    {
                        Chart.AddValue("Force", point.X, point.Y, testId);
                    }

                    foreach (var point in pointsP)
                    {
                        Chart.AddValue("Power", point.X, point.Y, testId);
                    }

                }
            }


        }

        public void AddSlice()
        {
            Chart.CreateSlice();
        }

        public void DeleteSlice()
        {
            Chart.DeleteSelectedSlice();
        }

        #endregion
    }
}
