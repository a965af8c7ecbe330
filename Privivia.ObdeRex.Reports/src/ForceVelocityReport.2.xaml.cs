/*
 * Builds a force-velocity report for one side of a dynamic strength test. AddResult takes the
 * test's results for that side and fills the results table and the chart, fits curves through
 * ForceVelocity, and writes the estimated loads and power as text. The constructor runs Initialize
 * after InitializeComponent, which binds an empty Results collection and sets the default axes
 * before any result is added. Mass values pass through MassConverter and are labelled with the
 * description of the UnitOfMass chosen by the system settings. Selecting a row updates
 * SelectedFvResult and raises ResultSelected.
 */
using Privivia.ObdeRex.Controls;
using Privivia.ObdeRex.Controls.Converters;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Interfaces.Shared;
using Privivia.ObdeRex.Domain.Interfaces.Tests;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Caliburn.Micro;
using Privivia.ObdeRex.Domain.Entities.ReportEntities;
using Privivia.ObdeRex.Domain.Services.Calc;

namespace Privivia.ObdeRex.Reports
{
    /// <summary>
    /// Interaction logic for ForceVelocityReport.xaml
    /// </summary>
    public partial class ForceVelocityReport : UserControl
    {
        /// <summary>
        /// Resolved from the IoC container once, when the type is first used, so the container must
        /// be configured before any report is created.
        /// </summary>
        private static readonly ISystemSettings Settings = IoC.Get<ISystemSettings>();

        private string _unitOfMassText;
        private string UnitOfMassText
        {
            get
            {
                // Only a non-empty description is kept, so when there is no attribute or its text
                // is empty the reflection lookup runs again on every read.
                if (string.IsNullOrEmpty(_unitOfMassText))
                {
                    // Meters maps to Kilogram and every other system to Pound.
                    var unit = Settings.SystemOfMeasurement == SystemOfMeasurement.Meters ? UnitOfMass.Kilogram : UnitOfMass.Pound;
                    var info = typeof(UnitOfMass).GetField(unit.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), true);
                    if (info.Length == 0)
                    {
                        return "";
                    }
                    else
                    {
                        var attribute = info[0] as DescriptionAttribute;
                        _unitOfMassText = attribute == null ? "" : attribute.Description;
                    }
                }
                return _unitOfMassText;
            }
        }

        public BindableCollection<DynamicStrengthTestResult> Results { get; private set; }

        public DynamicStrengthTestResult SelectedFvResult { get; private set; }

        public delegate void ResultSelectedEventHandler(DynamicStrengthTestResult result);
#pragma warning disable 67
        public event ResultSelectedEventHandler ResultSelected;
#pragma warning restore 67

        public System.Collections.IList SelectedItems => _resultsTable.SelectedItems;

        public string Title { get { return _title.Text; } set { _title.Text = value; } }

        public string SubTitle { get { return _subTitle.Text; } set { _subTitle.Text = value; } }

        /// <summary>
        /// The setter copies each item of the given sequence into the list after clearing it,
        /// rather than replacing the collection.
        /// </summary>
        public ItemCollection Comments { get { return _comments.Items; } set { _comments.Items.Clear(); foreach (var comment in value) _comments.Items.Add(comment); } }

        public TestBase Test{ get; set; }

        public TestSide Side { get; set; }

        public ForceVelocityReport()
        {
            InitializeComponent();
            Initialize();
        }

        public void AddResult(DynamicStrengthTest test, TestSide side)
        {
            Test = test;
            Side = side;
            var converter = new MassConverter();

            // This colour is kept for any side other than Left or Right.
            var color = 12835003;
            switch (side)
            {
                case TestSide.Left:
                    color = 15564081;
                    break;
                case TestSide.Right:
                    color = 12240098;
                    break;
            }
            // Series indexes follow the order they are added here: 0 is the measured points, 1 is
            // the fitted force line and 3 is the power curve. The AddValue calls below depend on
            // this order.
            _chart.AddSeries("Left_Test", "XYPlot", color);
            _chart.AddSeries("Left_ForceVelocity", "Line", color);
            _chart.AddSeries("Left_ForceVelocity", "Line", 13158600);
            _chart.AddSeries("Left_Power", "Line", 13158600);

            var externalWeight = test.UsedWeight;
            var bodyWeightIncluded = test.ProtocolStep.Template.BodyWeightIncluded;
            // Displayed as the body weight: UsedWeight converted for display, then rounded to one
            // decimal below.
            var bodyWeight = (double)converter.Convert((double)externalWeight, null, null, CultureInfo.InvariantCulture);
            _title.Text = test.Description;
            _subTitle.Text = $"{test.TestType.Name}, {test.ProtocolStep.Template.Condition.Name}";

            _comments.Items.Clear();
            _comments.Items.Add(new KeyValuePair<string, string>("Side", side.ToString()));
            _comments.Items.Add(new KeyValuePair<string, string>("Body weight", $"{System.Math.Round(bodyWeight,1)}{UnitOfMassText} ({bodyWeightIncluded}% included in total load)"));

            var fv = new List<Point>();
            var pu = new List<Point>();
            // Points are collected in ascending ExternalLoad order for the curve fits; the table
            // order is set separately below.
            foreach (var result in test.Results.Cast<DynamicStrengthTestResult>().Where(t => t.Side == side).OrderBy(t => t.ExternalLoad))
            {
                // The included share of UsedWeight, for example UsedWeight 80 with
                // BodyWeightIncluded 50 gives 80 / 100 * 50 = 40, so an ExternalLoad of 20 gets a
                // TotalLoad of 60.
                var weight = ((float)externalWeight / 100f) * bodyWeightIncluded;
                var totalLoad = result.ExternalLoad + weight;
                result.TotalLoad = totalLoad;
                fv.Add(new Point(result.ConcentricVelocityAverage, result.ConcentricForceAverage));
                pu.Add(new Point(result.ConcentricVelocityAverage, result.ConcentricLoadAverage));
                // Appends to the current collection, so results from earlier calls remain in the
                // table.
                Results.Add(result);
            }
            // A new collection sorted by Start replaces the old one, so the table must be bound to
            // it again.
            Results = new BindableCollection<DynamicStrengthTestResult>(Results.OrderBy(t => t.Start));
            _resultsTable.ItemsSource = Results;

            double[] coeffsF;
            double alfaInterception;
            var maxSpeed = ForceVelocity.CalculateCoeffsF(fv, out coeffsF, out alfaInterception);
            // The load fit gets an extra point of zero load at the velocity where the force fit
            // reaches maxSpeed; it is removed again after CalculateCoeffsL so pu holds only
            // measured points.
            pu.Insert(0, new Point(maxSpeed, 0));
            double[] coeffsP;
            ForceVelocity.CalculateCoeffsL(pu, out coeffsP);
            pu.RemoveAt(0);

            var fvPoints = ForceVelocity.CalculatePoints(coeffsF, maxSpeed);
            var puPoints = ForceVelocity.CalculatePointsP(coeffsF, maxSpeed);
            // Replaces the default limit of 3.0 from Initialize so the axis ends at the fitted
            // maximum velocity.
            _chart.MaxX = maxSpeed;
           
            foreach (var point in fv)
            {
                _chart.AddValue(0, point.X, point.Y);
            }
            foreach (var point in fvPoints)
            {
                _chart.AddValue(1, point.X, point.Y);
            }
            foreach (var point in puPoints)
            {
                _chart.AddValue(3, point.X, point.Y);
            }
         
            double maxLoad, maxExtLoad, maxOrm, maxOme, maxPower;

            // coeffsF and coeffsP come from the two fits above; the load results come back before
            // display conversion and are converted next.
            ForceVelocity.OneRepMax(coeffsF, coeffsP, maxSpeed, out maxExtLoad, out maxLoad, externalWeight, bodyWeightIncluded, out maxOrm, out maxOme, out maxPower);
            maxOrm = (double)converter.Convert(maxOrm, null, null, CultureInfo.InvariantCulture);
            maxOme = (double)converter.Convert(maxOme, null, null, CultureInfo.InvariantCulture);
            maxExtLoad = (double)converter.Convert(maxExtLoad, null, null, CultureInfo.InvariantCulture);
            // maxPower is not converted because it is shown in watts.
            maxLoad = (double)converter.Convert(maxLoad, null, null, CultureInfo.InvariantCulture);
                
            _estimatedOrm.Text = $"{System.Math.Round(maxOrm,2)} {UnitOfMassText}";
            _estimatedOme.Text = $"{System.Math.Round(maxOme, 2)} {UnitOfMassText}";
            _maxAvgPower.Text = $"{System.Math.Round(maxPower, 2)} W";
            _maxPowerExtLoad.Text = $"{System.Math.Round(maxExtLoad, 2)} {UnitOfMassText}";
            _maxPowerTotalLoad.Text = $"{System.Math.Round(maxLoad, 2)} {UnitOfMassText}";
        }

        public void Delete(IEnumerable<ITestBase> tests)
        {
            // The given tests are not used; only a message is shown.
            Privivia.ObdeRex.Controls.MessageBox.Show("Not implemented", "This function is not yet implemented");
        }

        private void Initialize()
        {
            // Must run after InitializeComponent, because _resultsTable and _chart are created
            // there.
            Results = new BindableCollection<DynamicStrengthTestResult>();
            _resultsTable.ItemsSource = Results;
            _chart.AxisXTitle = "Velocity (m/s)";
            _chart.AxisYTitle = "Force (N) & Power (W)";
            _chart.MinX = 0;
            // Initial X range only; AddResult resets MaxX to the fitted maximum speed.
            _chart.MaxX = 3.0;

            _chart.MinY = 0;
            _chart.HideMarkers();
            _chart.HideLegend();
        }

        private void OnSelected(object sender, SelectionChangedEventArgs e)
        {
            var list = sender as ListView;
            if (list != null)
            {
                // A null result here means nothing is selected or the item is not a
                // DynamicStrengthTestResult.
                SelectedFvResult = list.SelectedItem as DynamicStrengthTestResult;
            }
            // Raised even when the sender is not a ListView, with the previously selected result.
            OnResultSelected(SelectedFvResult);
        }

        protected virtual void OnResultSelected(DynamicStrengthTestResult result)
        {
            // The handler is copied to a local so that an unsubscribe between the null check and
            // the call cannot make the call fail.
            ResultSelectedEventHandler handler = ResultSelected;
            if (handler != null) handler(result);
        }
    }
}
