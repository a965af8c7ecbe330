/*
 * Shows one isometric strength test for a single side as a report page. AddResult sets the title,
 * subtitle and comment rows from the test and fills the results table with that side's results,
 * ordered by start time. The constructor binds an empty Results collection to the table and labels
 * the chart axes. The mass unit shown next to the weight is chosen from the system settings, and
 * its display text is read from the DescriptionAttribute on the matching UnitOfMass value.
 */
using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Caliburn.Micro;
using Privivia.ObdeRex.Domain.Entities.Converters;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Interfaces.Shared;

namespace Privivia.ObdeRex.Reports
{
    /// <summary>
    /// Interaction logic for IsometricTestReport.xaml
    /// </summary>
    public partial class IsometricTestReport
    {
        /// <summary>
        /// Resolved once from the Caliburn.Micro IoC container when the type is first initialized,
        /// so the container must be configured before any IsometricTestReport is created.
        /// </summary>
        private static readonly ISystemSettings Settings = IoC.Get<ISystemSettings>();
        private string _unitOfMassText;

        public IsometricTestReport()
        {
            InitializeComponent();
            Initialize();
        }

        public BindableCollection<IsometricStrengthTestResult> Results { get; private set; }

        /// <summary>
        /// The text is cached after the first successful lookup, so a later change of
        /// SystemOfMeasurement is not reflected. When the enum field carries no
        /// DescriptionAttribute, an empty string is returned and nothing is cached, so the
        /// reflection lookup repeats on the next read.
        /// </summary>
        private string UnitOfMassText
        {
            get
            {
                if (string.IsNullOrEmpty(_unitOfMassText))
                {
                    // Meters selects Kilogram, and any other setting selects Pound.
                    var unit = Settings.SystemOfMeasurement == SystemOfMeasurement.Meters
                        ? UnitOfMass.Kilogram
                        : UnitOfMass.Pound;

                    object[] attrs =
                        typeof (UnitOfMass).GetField(unit.ToString()).GetCustomAttributes(
                            typeof (DescriptionAttribute),
                            true);

                    if (attrs.Length == 0)
                        return "";

                    var description = attrs[0] as DescriptionAttribute;
                    _unitOfMassText = description == null ? "" : description.Description;
                }

                return _unitOfMassText;
            }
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

        public ItemCollection  Comments
        {
            get { return _comments.Items; }
            // Clears the list and copies the given items into it, rather than replacing the
            // control's own collection.
            set
            {
                _comments.Items.Clear();
                foreach (var item in value)
                {
                    _comments.Items.Add(item);
                }
            }
        }

        public TestBase Test { get; set; }
        public TestSide Side { get; set; }

        private void Initialize()
        {
            Results = new BindableCollection<IsometricStrengthTestResult>();
    
            // The table is bound to this instance, so when AddResult replaces Results it must
            // rebind ItemsSource.
            _resultsTable.ItemsSource = Results;
   
            _chart.AxisXTitle = "Time (ms)";
            _chart.AxisYTitle = "Force (N)";
        }

        private void OnSelected(object sender, SelectionChangedEventArgs e)
        {
        }

        public void AddResult(IsometricStrengthTest test, TestSide side)
        {
            Test = test;
            Side = side;


            var converter = new MassConverter();
            var maxForce = test.UsedWeight; 


            var bodyWeightIncluded = test.ProtocolStep.Template.BodyWeightIncluded;

            // Only for viewing and printing. The test forces are kept as kg
            double maxForceMass = (double) converter.Convert((double) maxForce, null, null, System.Globalization.CultureInfo.InvariantCulture);

            _title.Text = test.Description;
            _subTitle.Text = $"{test.TestType.Name}, {test.ProtocolStep.Template.Condition.Name}";

            _comments.Items.Clear();
            _comments.Items.Add(new KeyValuePair<string, string>("Side", side.ToString()));
            // The value returned by MassConverter for UsedWeight is shown in the Body weight row,
            // rounded to one decimal: 72.46 becomes 72.5.
            _comments.Items.Add(new KeyValuePair<string, string>($"Body weight", $"{Math.Round(maxForceMass, 1) }{UnitOfMassText} ({bodyWeightIncluded}% included in total load)" ));


            // Cast throws InvalidCastException if any entry in test.Results is not an
            // IsometricStrengthTestResult, and results for the other side are skipped. New results
            // are appended to what Results already holds, so repeated calls accumulate entries.
            foreach (var res in test.Results.Cast<IsometricStrengthTestResult>().Where(t => t.Side == side))
            {
                Results.Add(res);
            }

            // Sorting creates a new collection ordered by Start, so ItemsSource has to be
            // reassigned; otherwise the table would keep showing the old, unsorted instance.
            Results = new BindableCollection<IsometricStrengthTestResult>(Results.OrderBy(t => t.Start));
            _resultsTable.ItemsSource = Results;
        }
    }
}
