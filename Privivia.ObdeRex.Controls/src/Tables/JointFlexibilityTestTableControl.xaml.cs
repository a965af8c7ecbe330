/*
 * Builds the grid's rows from a joint flexibility test once: base setup, the common columns, then
 * three angle columns filled per result and shown through a DataView.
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
    /// Table of a joint flexibility test: the common columns and, per result in the order of its
    /// start, the smallest and largest angle and the range between them.
    /// </summary>
    public partial class JointFlexibilityTestTableControl : TestTableControlBase
    {
        public JointFlexibilityTestTableControl(ITestBase data)
        {
            InitializeComponent();
            DataGridTable = JointFlexibilityTestTable;
            Data = data;
        }

        protected override void Initialize(object sender, RoutedEventArgs routedEventArgs)
        {
            // A table that already has columns was built by an earlier call, so repeat calls leave
            // it and its binding alone.
            if (ResultsTable != null && ResultsTable.Columns.Count > 0) return;
            Initialize();

            var test = Data as JointFlexibilityTest;
            // Another test type, or a test without results, returns before any table exists, so
            // ItemsSource is not set here.
            if (test == null || test.Results.Count == 0) return;

            ResultsTable = new DataTable();
            AddCommonColumns(ref ResultsTable);
            ResultsTable.Columns.Add("MinAngle", typeof(string));
            ResultsTable.Columns.Add("MaxAngle", typeof(string));
            ResultsTable.Columns.Add("Range", typeof(string));

            foreach (var result in test.Results.Cast<JointFlexibilityTestResult>().OrderBy(t => t.Start))
            {
                var row = ResultsTable.NewRow();
                ResultsTable.Rows.Add(row);
                // The ++ix writes take the returned value as the index of the last common column,
                // so the angle columns land right after it.
                var ix = FillCommonColumns(ref row, result, true, false, false, TestSide.NotSet);
                row[++ix] = result.MinAngle.ToString();
                row[++ix] = result.MaxAngle.ToString();
                // Range is max minus min, e.g. min 12 and max 97 give "85".
                row[++ix] = (result.MaxAngle - result.MinAngle).ToString();
            }

            JointFlexibilityTestTable.ItemsSource = ResultsTable.AsDataView();
        }
    }
}
