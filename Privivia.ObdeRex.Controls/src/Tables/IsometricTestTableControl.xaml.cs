using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using Privivia.ObdeRex.Domain.Entities;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Interfaces.Tests;

namespace Privivia.ObdeRex.Controls.Tables
{
    public partial class IsometricTestTableControl : TestTableControlBase, INotifyPropertyChanged
    {

        private DataTable DataTable;

        public event PropertyChangedEventHandler PropertyChanged;
        public string RfdType { get; set; }
        public string Window { get; set; }
        public string Percent { get; set; }

        public IsometricTestTableControl(ITestBase data)
        {
            InitializeComponent();
            DataGridTable = IsometricTestTable;
            Data = data;
        }

        /// <summary>
        /// A table that already has columns means it has been built, so repeated Initialize calls
        /// do nothing.
        /// </summary>
        protected override void Initialize(object sender, RoutedEventArgs routedEventArgs)
        {
            if (DataTable != null && DataTable.Columns.Count > 0)
            {
                //Table already made
                return;
            }

            base.Initialize();

            BuildTable();
        }

        private void BuildTable()
        {
            var test = Data as IsometricStrengthTest;
            if (test == null)
            {return;}

            if (test.Results.Count == 0)
            {return;}

            // The RFD type decides which setting is shown. "Fixed" fills Percent, so a from value
            // of 20 and a to value of 80 give "20 - 80". "Max" fills Window. Any other type sets
            // neither.
            RfdType = test.ProtocolStep.Template.Rfd;
            var results = test.Results.Cast<IsometricStrengthTestResult>().ToList();
            switch (RfdType)
            {
                case "Fixed":
                    string from = test.ProtocolStep.Template.GetProperty("RfdFrom");
                    string to = test.ProtocolStep.Template.GetProperty("RfdTo");
                    Percent = from + " - " + to;
                    break;
                case "Max":
                    Window = test.ProtocolStep.Template.GetProperty("RfdWindow");
                    break;
                default:
                    break;
            }
            //Build DataTable from results
            DataTable = new DataTable();
            // Common columns come first. The columns added below must stay in the same order as
            // the indexed writes in the loop.
            AddCommonColumns(ref DataTable);

            DataTable.Columns.Add("Threshold", typeof(string));
            DataTable.Columns.Add("MaxForce", typeof(string));
            DataTable.Columns.Add("TimeToMax", typeof(string));
            DataTable.Columns.Add("TotalTime", typeof(string));
            DataTable.Columns.Add("RFD", typeof(string));
            DataTable.Columns.Add("RfdType", typeof(string));
            DataTable.Columns.Add("Window", typeof(string));
            DataTable.Columns.Add("Percent", typeof(string));


            for (var rep = 0; rep < results.Count; rep++)
            {
                var result = results[rep];

                var row = DataTable.NewRow();
                // The row is added before it is filled. Values set afterwards still land in the
                // table.
                DataTable.Rows.Add(row);

                // FillCommonColumns returns the index of the last column it filled, so each ++ix
                // writes the next column.
                var ix = FillCommonColumns(ref row, result, true, false, false, TestSide.NotSet, "", false);
                row[++ix] = test.ProtocolStep.Template.GetProperty("IsoThreshold"); ;//Threshold
                // Force shows one decimal and times show three.
                row[++ix] = result.MaximumForce.ToString("0.0");
                row[++ix] = result.TimeToMaximumForce.ToString("0.000");
                row[++ix] = result.TimeToFailure.ToString("0.000");
                row[++ix] = result.Rfd;//RFD
                row[++ix] = RfdType;
                row[++ix] = Window;
                row[++ix] = Percent;
            }

            IsometricTestTable.ItemsSource = DataTable.AsDataView();
        }

        /// <summary>
        /// The argument is not used. The table is rebuilt from the current Data.
        /// </summary>
        protected override void UpdateTableData(ITestBase data)
        {
            if (DataTable != null)
            {
                DataTable.Clear();
            }
            BuildTable();
        }

        protected virtual void NotifyOnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The grid is detached from the view before its table is disposed.
        /// </summary>
        public override void Dispose()
        {
            if (IsometricTestTable.ItemsSource != null)
            {
                IsometricTestTable.ItemsSource = null;
            }
            if (DataTable != null)
            {
                DataTable.Dispose();
            }
            base.Dispose();
        }
    }
}
