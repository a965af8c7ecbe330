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

namespace Privivia.ObdeRex.Controls
{
    public partial class RunningEconomyTestTableControl : TestTableControlBase, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public RunningEconomyTestTableControl(ITestBase data)
        {
            InitializeComponent();
            Data = data;
        }
        /// <summary>
        /// The grid is detached from the view before the table behind it is disposed.
        /// </summary>
        public override void Dispose()
        {
            if(RunningEconomyTestTable.ItemsSource != null)
                RunningEconomyTestTable.ItemsSource = null;
            dataTable?.Dispose();
            base.Dispose();
        }

        /// <summary>
        /// Rows are rebuilt from Data; the data argument is not read here. BuildTable then replaces
        /// dataTable with a new instance, so the cleared table is discarded.
        /// </summary>
        protected override void UpdateTableData(ITestBase data)
        {
            dataTable?.Clear();
            BuildTable();
        }

        protected virtual void NotifyOnPropertyChanged(string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Any non-null menu item resolves to the first result of Data together with Data. Only a
        /// null item, null Data or an empty result set falls through to the base.
        /// </summary>
        protected override Tuple<ITestResult, ITestBase> CheckClickedMenuItem(MenuItem menuItem)
        {
            if (menuItem != null)
            {
                if (Data != null)
                {
                    if (Data.Results.Any())
                    {
                        return new Tuple<ITestResult, ITestBase>(Data.Results.First(), Data);
                    }
                }
            }
            return base.CheckClickedMenuItem(menuItem);
        }

        /// <summary>
        /// Once the table has columns, a repeated Loaded/Initialize does nothing, so columns are
        /// never added twice.
        /// </summary>
        protected override void Initialize(object sender, RoutedEventArgs routedEventArgs)
        {
            if (dataTable != null)
                if (dataTable.Columns.Count > 0)
                    return;

            Initialize();
            BuildTable();
        }

        private void BuildTable()
        {
            // Only a RunningEconomyTest with at least one result builds a table. Otherwise the
            // table and the person fields keep their previous values.
            if (!(Data is RunningEconomyTest test) 
                || test.Results.Count <= 0)
                return;

            var userWeight = test.UsedWeight;

            Age = test.Person.Age.ToString(CultureInfo.InvariantCulture);
            PersonName = test.Person.Name;
            Gender = test.Person.Gender;
            BodyWeight = userWeight.ToString("F2");
            Exercise = test.Description;
            Comment = test.Comment;
            Side = test.TestSide.ToString();
            Date = test.Taken.ToShortDateString().ToString(CultureInfo.InvariantCulture);
            ExecTime = test.Taken.ToShortTimeString().ToString(CultureInfo.InvariantCulture);

            // Rows appear in ascending Stride order. Cast throws if any result is not a
            // RunningEconomyTestResult.
            var results = test.Results.Cast<RunningEconomyTestResult>().OrderBy(t => t.Stride).ToList();

            // Every column is string-typed. Rows.Add fills columns by position, so the argument
            // order below must match this column order.
            dataTable = new DataTable();
            dataTable.Columns.Add("ExecTime", typeof(string));
            dataTable.Columns.Add("Stride", typeof(string));
            dataTable.Columns.Add("Incline", typeof(string));
            dataTable.Columns.Add("Velocity", typeof(string));
            dataTable.Columns.Add("Distance", typeof(string));
            dataTable.Columns.Add("Side", typeof(string));
            dataTable.Columns.Add("tc", typeof(string));
            dataTable.Columns.Add("tf", typeof(string));
            dataTable.Columns.Add("StepLength", typeof(string));
            dataTable.Columns.Add("StepFreq", typeof(string));
            dataTable.Columns.Add("Imbalance", typeof(string));
            dataTable.Columns.Add("StrideAng", typeof(string));
            dataTable.Columns.Add("LegStiffness", typeof(string));
            dataTable.Columns.Add("VertStiffness", typeof(string));
            dataTable.Columns.Add("VertOsc", typeof(string));
            dataTable.Columns.Add("StrideSide", typeof(string));
            dataTable.Columns.Add("StrideLength", typeof(string));

            foreach (var result in results)
            {
                // After the loop, Side holds the side of the row with the highest Stride.
                Side = result.Side.ToString();
                // Start is divided by 1000 with three decimals (12345 gives "12.345"). StepLength
                // is scaled by 100 and rounded (1.234 gives 123). A NaN leg stiffness is shown as
                // "0". StrideLength is scaled by 100 with two decimals (1.2345 gives "123.45").
                dataTable.Rows.Add((result.Start / 1000.0).ToString("F3"),
                                    result.Stride,
                                    result.Incline,
                                    result.Velocity.ToString("F2"),
                                    result.Distance.ToString("F2"),
                                    result.Side,
                                    result.ContactTime,
                                    result.FlightTime,
                                    Math.Round(result.StepLength * 100.0),
                                    result.StepFreq.ToString("F2"),
                                    result.Imbalance.ToString("F2"),
                                    result.StrideAngle.ToString("F1"),
                                    double.IsNaN(result.LegStiffness) ? "0" : result.LegStiffness.ToString("F1"),
                                    result.VerticalStiffness.ToString("F1"),
                                    result.VerticalOscillation.ToString("F1"),
                                    result.StrideSideString,
                                    (result.StrideLength * 100.0).ToString("F2"));
            }

            // The grid binds to a view of the newly built table.
            RunningEconomyTestTable.ItemsSource = dataTable.AsDataView();
        }
    }
}
