using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Data;
using Privivia.ObdeRex.Controls.UserControls;
using Privivia.ObdeRex.Domain.Entities.Common.Extensions;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Interfaces;
using Privivia.ObdeRex.Domain.Interfaces.Tests;
using MoreLinq;

namespace Privivia.ObdeRex.Controls.Tables
{
    /// <summary>
    /// Interaction logic for ContactTimeTestTableControl.xaml
    /// </summary>
    public partial class ContactTimeTestTableControl : TestTableControlBase
    {
        private DataTable ResultsDataTable;

        public ContactTimeTestTableControl(ITestBase data,TestSide testSide = TestSide.Both)
        {
            InitializeComponent();
            DataGridTable = ContactTimeTestTable;
            // XAML bindings resolve against the control itself.
            this.DataContext = this;
            Data = data;
        }

        protected override void Initialize(object sender, RoutedEventArgs args)
        {
            // Base setup runs before the table is built.
            Initialize();
            FillInData();
        }

        protected override void UpdateTableData(ITestBase data)
        {
            
        }

        /// <summary>
        /// Adds data to datatable and binds the datatable to itembsource and readonly 
        /// </summary>
        void FillInData()
        {
            var contactTimeData = Data as ContactTimeTest;
            // When Data is not a ContactTimeTest, nothing is built and ItemsSource is left as it
            // was.
            if (contactTimeData != null)
            {
                // Runs before Results, Frequency and AverageContactTime are read below.
                contactTimeData.CalculateResults();
                // Rows are listed by Start, whatever the order of Results.
                var contactTimeTestResults = (contactTimeData.Results.Cast<ContactTimeTestResult>().OrderBy(t => t.Start).ToList());
                ResultsDataTable = new DataTable();
                ResultsDataTable.Columns.Add("RunningNumber", typeof(string));
                ResultsDataTable.Columns.Add("Time", typeof(string));
                ResultsDataTable.Columns.Add("ContactTime", typeof(string));
                 // Summary rows put null here, which separates them from the measured rows.
                 ResultsDataTable.Columns.Add("Result", typeof(ContactTimeTestResult));

                foreach (var contactTimeTestResult in contactTimeTestResults)
                {
                    var testResults = new List<object>()
                    {
                        contactTimeTestResult.RunningNumber,
                        contactTimeTestResult.FormattedTime,
                        contactTimeTestResult.ContactTime,
                        contactTimeTestResult
                    };
                    // required for context menu on rows
                    var rows = ResultsDataTable.NewRow();
                    // ItemArray order must match the column order above.
                    rows.ItemArray = testResults.ToArray();
                    ResultsDataTable.Rows.Add(rows);
                }
                // empty rows
                ResultsDataTable.Rows.Add("", "", "", null);
                // further results
                ResultsDataTable.Rows.Add("Frequency",
                    contactTimeData.Frequency.TruncateDouble(3).ToString("0.000"),
                    "Hz", null);
                // Default formatting with the current culture; no fixed number of decimals.
                ResultsDataTable.Rows.Add("Avg. contact time", contactTimeData.AverageContactTime.ToString(), "ms", null);
                ContactTimeTestTable.ItemsSource = ResultsDataTable.AsDataView();
            }
        }
    }
}
