/*
 * Builds a one-side force-velocity report. AddResult takes a dynamic strength test, works out the
 * total load for each lift, and fits force and load curves with ForceVelocity. It plots the
 * measured and fitted values on the chart and fills the summary fields with mass-converted
 * estimates. The constructor must run Initialize first, because AddResult adds to the Results
 * collection it creates. Picking a row in the results table raises ResultSelected with the chosen
 * result.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Caliburn.Micro;
using Privivia.ObdeRex.Controls;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Converters;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Interfaces.Shared;
using Privivia.ObdeRex.Domain.Services.Calc;

namespace Privivia.ObdeRex.Reports
{
    /// <summary>
    /// Interaction logic for ForceVelocityReport.xaml
    /// </summary>
    public partial class ForceVelocityReport
    {
        public delegate void ResultSelectedEventHandler(DynamicStrengthTestResult result);
        public event ResultSelectedEventHandler ResultSelected;

        /// <summary>
        /// Resolved once for the type through the Caliburn.Micro container, so the container must
        /// be configured before the first report is created.
        /// </summary>
        readonly static ISystemSettings Settings = IoC.Get<ISystemSettings>();

        private string _unitOfMassText;
        /// <summary>
        /// Reads the Description attribute of Kg or Lb, depending on the system of measurement, and
        /// caches it for the life of this instance; a later settings change is not picked up once a
        /// value is cached.
        /// </summary>
        private string UnitOfMassText
        {
            get
            {
                if (string.IsNullOrEmpty(_unitOfMassText))
                {
                    UnitOfMass unitOfMass = Settings.SystemOfMeasurement == SystemOfMeasurement.Meters
                        ? UnitOfMass.Kilogram
                        : UnitOfMass.Pound;

                    Object[] desc = typeof(UnitOfMass).GetField(unitOfMass.ToString())
                            .GetCustomAttributes(typeof(DescriptionAttribute), true);

                    if (desc.Length == 0)
                    {
                        // An empty result is not cached, so the reflection lookup runs again on
                        // every read.
                        return "";
                    }

                    var descriptionAttribute = desc[0] as DescriptionAttribute;
                    _unitOfMassText = descriptionAttribute == null
                        ? ""
                        : descriptionAttribute.Description;
                }
                return _unitOfMassText;
            }
        }

        public BindableCollection<DynamicStrengthTestResult> Results { get; private set; }
        public DynamicStrengthTestResult SelectedFvResult { get; private set; }
        public IList SelectedItems
        {
            // Returns the ListView's own live selection collection, so it changes as the user
            // changes the selection.
            get { return _resultsTable.SelectedItems; }
        }

        public string Title
        {
            get { return _title.Text; }
            set { _title.Text = value; }
        }

        public string SubTitle
        {
            get { return _subTitle.Text; }
            set { _subTitle.Text = value; }
        }

        public ItemCollection Comments
        {
            get { return _comments.Items; }
            // Copies the items into the control's collection one by one; the passed collection is
            // not kept.
            set
            {
                _comments.Items.Clear();
                foreach (var item in value)
                {
                    _comments.Items.Add(item);
                }
            }
        }
        
        public ForceVelocityReport()
        {
            InitializeComponent();
            Initialize();
        }

        public TestBase Test { get; set; }
        public Domain.Entities.Enums.TestSide Side { get; set; }

        /// <summary>
        /// Each call adds four more chart series and appends more rows to Results; AddValue fills the
        /// series at index 0, 1 and 3 (the power curve), not the duplicate force series at 2.
        /// </summary>
        public void AddResult(DynamicStrengthTest test, Domain.Entities.Enums.TestSide side)
        {
            Test = test;
            Side = side;
            var massConverter = new MassConverter();

            // This colour stays for any side other than Left or Right.
            int lineColor = 0xC3D8BB;

            switch (side)
            {
                case Domain.Entities.Enums.TestSide.Left:
                    lineColor = 0xED7D31;
                    break;
                case Domain.Entities.Enums.TestSide.Right:
                    lineColor = 0xBAC4E2;
                    break;
            }

            _chart.AddSeries("Left_Test", "XYPlot", lineColor);
            _chart.AddSeries("Left_ForceVelocity", "Line", lineColor);
            _chart.AddSeries("Left_ForceVelocity", "Line", 0xC8C8C8);
            _chart.AddSeries("Left_Power", "Line", 0xC8C8C8);

#pragma warning disable CS0618 // Type or member is obsolete
            float weight = test.UsedWeight;
            int bodyWeightIncluded = test.ProtocolStep.Template.BodyWeightIncluded;
            // Converted only for display; the raw weight is what goes into the load and 1RM
            // calculations below.
            double weightConv = (double)massConverter.Convert((double)weight, null, null, System.Globalization.CultureInfo.InvariantCulture);

            _title.Text = test.Description;
            _subTitle.Text = test.TestType.Name + ", " + test.ProtocolStep.Template.Condition.Name;

            _comments.Items.Clear();

            _comments.Items.Add(new KeyValuePair<string, string>("Side", side.ToString()));
            _comments.Items.Add(new KeyValuePair<string, string>("Body weight", string.Format("{0}{1} ({2}% included in total load)", Math.Round(weightConv, 1), UnitOfMassText, bodyWeightIncluded)));
#pragma warning restore CS0618 // Type or member is obsolete

            var pointsF = new List<System.Windows.Point>();
            var pointsL = new List<System.Windows.Point>();
            // Only this side's lifts are used, taken in rising external-load order, so the fit
            // points follow load order.
            foreach (var testResult in test.Results.Cast<DynamicStrengthTestResult>()
                .Where(t => t.Side == side)
                .OrderBy(t => t.ExternalLoad))
            {
                // Adds a percentage of body weight to the external load, e.g. weight 80, 50%
                // included: 80 / 100 * 50 = 40, so an external load of 60 gives a total load of
                // 100. The value is the same on every pass.
                float bw = weight / 100 * bodyWeightIncluded;
                var totalLoad = testResult.ExternalLoad + bw;
                testResult.TotalLoad = totalLoad;

                pointsF.Add(new System.Windows.Point(testResult.ConcentricVelocityAverage, testResult.ConcentricForceAverage));
                pointsL.Add(new System.Windows.Point(testResult.ConcentricVelocityAverage, testResult.ConcentricLoadAverage));
                Results.Add(testResult);
            }

            // Rebuilt in Start order, so rows follow lift time rather than the load order used for
            // the fit points.
            Results = new BindableCollection<DynamicStrengthTestResult>(Results.OrderBy(t => t.Start));
            _resultsTable.ItemsSource = Results;

            double[] coeffs;
            double maxY;

            // The returned value sets the right end of the x axis and bounds the fitted curves
            // calculated below.
            var v0 = ForceVelocity.CalculateCoeffsF(pointsF, out coeffs, out maxY);

            // Adds a zero-load point at the returned velocity only for the load fit, then removes
            // it again, so pointsL keeps just the measured lifts.
            pointsL.Insert(0, new System.Windows.Point(v0, 0));
            double[] coeffsL;
            ForceVelocity.CalculateCoeffsL(pointsL, out coeffsL);
            pointsL.RemoveAt(0);


            var calcPoints = ForceVelocity.CalculatePoints(coeffs, v0);
            var calcPointsP = ForceVelocity.CalculatePointsP(coeffs, v0);

            _chart.MaxX = v0;

            // Setup chart data source
            foreach (var pv in pointsF)
            {
                _chart.AddValue(0, pv.X, pv.Y);
            }

            foreach (var pv in calcPoints)
            {
                _chart.AddValue(1, pv.X, pv.Y);
            }

            foreach (var pv in calcPointsP)
            {
                _chart.AddValue(3, pv.X, pv.Y);
            }

            double omrTest, est1Rm, omePq, est1RmPq, maxP;
            // Takes the unconverted body weight and its included percentage; all mass results are
            // converted to the display unit afterwards, while maxP stays in watts.
            ForceVelocity.OneRepMax(coeffs, coeffsL, v0, out omrTest, out est1RmPq, weight, bodyWeightIncluded, out est1Rm, out omePq, out maxP);

            est1Rm = (double)massConverter.Convert(est1Rm, null, null, System.Globalization.CultureInfo.InvariantCulture);
            omePq = (double)massConverter.Convert(omePq, null, null, System.Globalization.CultureInfo.InvariantCulture);
            omrTest = (double)massConverter.Convert(omrTest, null, null, System.Globalization.CultureInfo.InvariantCulture);
            est1RmPq = (double)massConverter.Convert(est1RmPq, null, null, System.Globalization.CultureInfo.InvariantCulture);

#pragma warning disable CS0618 // Type or member is obsolete
            _estimatedOrm.Text = Math.Round(est1Rm, 2) + " " + UnitOfMassText;
            _estimatedOme.Text = Math.Round(omePq, 2) + " " + UnitOfMassText;
            _maxAvgPower.Text = Math.Round(maxP, 2) + " W";
            // omrTest is shown as the external-load value and est1RmPq as the total-load value.
            _maxPowerExtLoad.Text = Math.Round(omrTest, 2) + " " + UnitOfMassText;
            _maxPowerTotalLoad.Text = Math.Round(est1RmPq, 2) + " " + UnitOfMassText;
#pragma warning restore CS0618 // Type or member is obsolete
        }

        public void Delete(IEnumerable<Domain.Interfaces.Tests.ITestBase> tests)
        {
            Controls.MessageBox.Show("Not implemented", "This function is not yet implemented", MessageBoxButtons.OK, 0);
        }

        private void Initialize()
        {
            Results = new BindableCollection<DynamicStrengthTestResult>();
            _resultsTable.ItemsSource = Results;

            _chart.AxisXTitle = "Velocity (m/s)";
            _chart.AxisYTitle = "Force (N) & Power (W)";
            _chart.MinX = 0;
            _chart.MaxX = 3;
            _chart.MinY = 0;
            _chart.HideMarkers();
            _chart.HideLegend();
        }

        /// <summary>
        /// When the selection is cleared, SelectedItem is null, so SelectedFvResult becomes null
        /// and listeners receive null.
        /// </summary>
        private void OnSelected(object sender, SelectionChangedEventArgs e)
        {
            var lv = sender as ListView;
            if (lv != null)
            {
                SelectedFvResult = (DynamicStrengthTestResult)lv.SelectedItem;
            }

            OnResultSelected(SelectedFvResult);
        }

        protected virtual void OnResultSelected(DynamicStrengthTestResult result)
        {
            // Copying the delegate to a local first keeps an unsubscribe between the null check
            // and the call from causing a null reference.
            ResultSelectedEventHandler handler = ResultSelected;
            if (handler != null) handler(result);
        }    
    }
}
