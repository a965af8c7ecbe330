using System;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Interfaces.TestResults;
using Privivia.ObdeRex.Domain.Interfaces.Tests;

namespace Privivia.ObdeRex.Controls.Tables
{
    /// <summary>
    /// Interaction logic for PolingTestTableControl.xaml
    /// </summary>
    public partial class PolingTestTableControl : INotifyPropertyChanged
    {
        public PolingTestTableControl(ITestBase data)
        {
            InitializeComponent();
            DataGridTable = PolingTestTable;

            Data = data;
        }

        public new event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The grid is unbound before ResultsTable is disposed; ResultsTable is null when no table was ever built.
        /// </summary>
        public override void Dispose()
        {
            if (PolingTestTable.ItemsSource != null)
            {
                PolingTestTable.ItemsSource = null;
            }

            ResultsTable?.Dispose();

            base.Dispose();
        }

        /// <summary>
        /// Rebuilds the table on every call, unlike Initialize, and with fewer columns: no average,
        /// peak, time-to-peak or push-off values.
        /// </summary>
        protected override void UpdateTableData(ITestBase data)
        {
            // Data is replaced even when the check below returns early; the grid then keeps
            // showing the earlier rows.
            Data = data;

            var polingTest = Data as PolingTest;
            if (polingTest == null || polingTest.Results.Count == 0) return;

            var weight = polingTest.UsedWeight;
            // Age comes from PersonAge here, not from the birth year.
            Age = polingTest.PersonAge.ToString();
            PersonName = polingTest.Person.Name;
            Gender = polingTest.Person.Gender;
            BodyWeight = weight.ToString("F2");
            Exercise = polingTest.Description;
            Side = polingTest.TestSide.ToString();
            Date = polingTest.Taken.ToShortDateString().ToString(CultureInfo.InvariantCulture);
            // Date and time both follow the current culture.
            ExecTime = polingTest.Taken.ToShortTimeString().ToString(CultureInfo.InvariantCulture);

            // Rows appear in Number order, whatever order Results holds.
            var results = polingTest.Results.Cast<PolingTestResult>().OrderBy(t => t.Number).ToList();

            #region Creating Data Grid Columns

            ResultsTable = new DataTable();

            ResultsTable.Columns.Add("Number", typeof(string));
            ResultsTable.Columns.Add("PoleLength", typeof(string));
            ResultsTable.Columns.Add("Velocity", typeof(string));
            ResultsTable.Columns.Add("Incline", typeof(string));

            ResultsTable.Columns.Add("ForceLeft", typeof(string));
            ResultsTable.Columns.Add("ForceRight", typeof(string));

            ResultsTable.Columns.Add("FForceLeft", typeof(string));
            ResultsTable.Columns.Add("FForceRight", typeof(string));
            ResultsTable.Columns.Add("FIndexLeft", typeof(string));
            ResultsTable.Columns.Add("FIndexRight", typeof(string));

            #endregion

            foreach (var polingTestResult in results)
            {
                Side = polingTestResult.Side.ToString();

                // Number and PoleLength are passed unformatted; the other values get fixed
                // decimals.
                ResultsTable.Rows.Add(polingTestResult.Number, polingTestResult.PoleLength, polingTestResult.Velocity.ToString("F1"), polingTestResult.Incline.ToString("F0"),
                                       polingTestResult.ForceLeft.ToString("F1"), polingTestResult.ForceRight.ToString("F1"),
                                       polingTestResult.ForwardForceLeft.ToString("F1"), polingTestResult.ForwardForceRight.ToString("F1"),
                                       polingTestResult.FfIndexLeft.ToString("F0"), polingTestResult.FfIndexRight.ToString("F0"));
            }

            PolingTestTable.ItemsSource = null;
            PolingTestTable.ItemsSource = ResultsTable.AsDataView();
        }

        protected virtual void NotifyOnPropertyChanged(string propertyName = null)
        {
            // The local copy keeps a handler removed between the check and the call from causing a
            // NullReferenceException.
            var onPropertyChanged = PropertyChanged;
            if (onPropertyChanged != null)
                onPropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Any menu item yields the first result, not the row under the cursor; the base is used
        /// only when there is no menu item, data or result.
        /// </summary>
        protected override Tuple<ITestResult, ITestBase> CheckClickedMenuItem(MenuItem menuItem)
        {
            if (menuItem != null && Data != null && Data.Results.Any())
                return new Tuple<ITestResult, ITestBase>(Data.Results.First(), Data);

            return base.CheckClickedMenuItem(menuItem);
        }

        protected override void Initialize(object sender, RoutedEventArgs routedEventArgs)
        {
            // Also returns when UpdateTableData already built ResultsTable, so its shorter column set stays
            // in place.
            if (ResultsTable != null && ResultsTable.Columns.Count > 0) return;

            // Base setup runs before the data checks, so it happens even when there are no
            // results.
            Initialize();

            var polingTest = Data as PolingTest;
            if (polingTest == null || polingTest.Results.Count == 0) return;

            var weight = polingTest.UsedWeight;
            Age = polingTest.PersonAge.ToString();
            PersonName = polingTest.Person.Name;
            Gender = polingTest.Person.Gender;
            BodyWeight = weight.ToString("F2");
            Exercise = polingTest.Description;
            Side = polingTest.TestSide.ToString();
            Date = polingTest.Taken.ToShortDateString().ToString(CultureInfo.InvariantCulture);
            ExecTime = polingTest.Taken.ToShortTimeString().ToString(CultureInfo.InvariantCulture);

            var results = polingTest.Results.Cast<PolingTestResult>().OrderBy(t => t.Number).ToList();

            #region Creating Data Grid Columns

            // Column order must match the argument order of Rows.Add below.
            ResultsTable = new DataTable();

            ResultsTable.Columns.Add("Number", typeof(string));
            ResultsTable.Columns.Add("PoleLength", typeof(string));
            ResultsTable.Columns.Add("Velocity", typeof(string));
            ResultsTable.Columns.Add("Incline", typeof(string));

            ResultsTable.Columns.Add("ForceLeft", typeof(string));
            ResultsTable.Columns.Add("ForceRight", typeof(string));
            ResultsTable.Columns.Add("ForceLeftAvg", typeof(string));
            ResultsTable.Columns.Add("ForceRightAvg", typeof(string));
            ResultsTable.Columns.Add("ForceLeftPeak", typeof(string));
            ResultsTable.Columns.Add("ForceRightPeak", typeof(string));
            ResultsTable.Columns.Add("ForceLeftTimeToPeak", typeof(string));
            ResultsTable.Columns.Add("ForceRightTimeToPeak", typeof(string));
            ResultsTable.Columns.Add("PushOffDurationLeft", typeof(string));
            ResultsTable.Columns.Add("PushOffDurationRight", typeof(string));

            ResultsTable.Columns.Add("FForceLeft", typeof(string));
            ResultsTable.Columns.Add("FForceRight", typeof(string));
            ResultsTable.Columns.Add("FIndexLeft", typeof(string));
            ResultsTable.Columns.Add("FIndexRight", typeof(string));

            #endregion

            foreach (var polingTestResult in results)
            {
                Side = polingTestResult.Side.ToString();

                // Forces and velocity use one decimal, e.g. 245.67 gives "245.7"; incline, times,
                // durations and indices are whole numbers. Numbers use the current culture.
                ResultsTable.Rows.Add(polingTestResult.Number, polingTestResult.PoleLength, polingTestResult.Velocity.ToString("F1"), polingTestResult.Incline.ToString("F0"),
                    polingTestResult.ForceLeft.ToString("F1"), polingTestResult.ForceRight.ToString("F1"),
                    polingTestResult.ForceLeftAvg.ToString("F1"), polingTestResult.ForceRightAvg.ToString("F1"),
                    polingTestResult.ForceLeftPeak.ToString("F1"), polingTestResult.ForceRightPeak.ToString("F1"),
                    polingTestResult.ForceLeftTimeToPeak.ToString("F0"), polingTestResult.ForceRightTimeToPeak.ToString("F0"),
                    polingTestResult.PushOffDurationLeft.ToString("F0"), polingTestResult.PushOffDurationRight.ToString("F0"),
                    polingTestResult.ForwardForceLeft.ToString("F1"), polingTestResult.ForwardForceRight.ToString("F1"),
                    polingTestResult.FfIndexLeft.ToString("F0"), polingTestResult.FfIndexRight.ToString("F0"));
            }

            PolingTestTable.ItemsSource = ResultsTable.AsDataView();
        }
    }
}
