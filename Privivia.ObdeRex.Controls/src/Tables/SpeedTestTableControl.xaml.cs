/*
 * Builds the grid's rows from a speed test once: base setup, the common columns, then distance,
 * run time and average velocity per result, written as text and shown through a DataView.
 */
using System.Data;
using System.Linq;
using System.Windows;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Interfaces.Tests;

namespace Privivia.ObdeRex.Controls.Tables
{
    /// <summary>
    /// Table of a speed test: the common columns and, per result in the order of its start, the
    /// distance, run time and average velocity.
    /// </summary>
    public partial class SpeedTestTableControl : TestTableControlBase
    {
        public SpeedTestTableControl(ITestBase data)
        {
            InitializeComponent();
            DataGridTable = SpeedTestTable;
            Data = data;
        }

        protected override void Initialize(object sender, RoutedEventArgs routedEventArgs)
        {
            // Columns already present mean the table was built before, so repeat calls leave it as
            // it is.
            if (ResultsTable != null && ResultsTable.Columns.Count > 0) return;
            Initialize();

            var test = Data as SpeedTest;
            // A non-speed test, or one without results, returns before any table exists, so
            // ItemsSource is not set here.
            if (test == null || test.Results.Count == 0) return;

            ResultsTable = new DataTable();
            AddCommonColumns(ref ResultsTable);
            ResultsTable.Columns.Add("Distance", typeof(string));
            ResultsTable.Columns.Add("RunTime", typeof(string));
            ResultsTable.Columns.Add("AverageVelocity", typeof(string));

            foreach (var result in test.Results.Cast<SpeedTestResult>().OrderBy(t => t.Start))
            {
                var row = ResultsTable.NewRow();
                ResultsTable.Rows.Add(row);
                var ix = FillCommonColumns(ref row, result, true, false, false, TestSide.NotSet);
                row[++ix] = result.Distance.ToString("0.00");
                // Values become text in the current culture: run time 3.4567 gives "3.457" and
                // distance 20 gives "20.00", with the culture's decimal separator.
                row[++ix] = result.RunTime.ToString("0.000");
                row[++ix] = result.AverageVelocity.ToString("0.00");
            }

            SpeedTestTable.ItemsSource = ResultsTable.AsDataView();
        }
    }
}
