using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Interfaces.Tests;

namespace Privivia.ObdeRex.Controls.Tables
{
    /// <summary>
    /// Interaction logic for TappingTestTableControl.xaml
    /// </summary>
    public partial class TappingTestTableControl : TestTableControlBase, INotifyPropertyChanged
    {
        #region Implementation of INotifyPropertyChanged

        /// <summary>
        /// Multi-cast event for property change notifications.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Notifies listeners that a property value has changed.
        /// </summary>
        /// <param name="propertyName">Name of the property used to notify listeners.</param>
        protected virtual void NotifyOnPropertyChanged(string propertyName)
        {
            // The local copy keeps a handler removed in between from leaving a null call.
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        #region Private fields

        private DataTable _resultsTable;

        #endregion

        /// <summary>
        /// Constructor
        /// Assigning test data here
        /// </summary>
        public TappingTestTableControl(ITestBase data)
        {
            InitializeComponent();
            DataGridTable = TappingTestTable;
            Data = data;
        }

        /// <summary>
        /// Data for tapping test view building
        /// </summary>
        protected override void Initialize(object sender, RoutedEventArgs routedEventArgs)
        {
            // Skips the rebuild when Initialize runs again after the table already has columns, so
            // rows are never added twice.
            if (_resultsTable != null && _resultsTable.Columns.Count > 0) return;
            Initialize();
            var data = Data as TappingTest;
            if (data == null) return;
            var weight = data.UsedWeight;
            // Age counts whole years, one less until this year's birthday has passed.
            Age = data.Person.Age.ToString(CultureInfo.InvariantCulture);
            PersonName = data.Person.Name;
            Gender = data.Person.Gender;
            BodyWeight = weight.ToString("F2");
            Exercise = data.Description;
            ExternalLoad = data.ProtocolStep.Template.ExternalLoad.ToString(CultureInfo.InvariantCulture);
            // Example: included 0, weight 80, percentage 50, external 10 gives 0 + 40 + 10 = 50.
            TotalLoad =
                (data.ProtocolStep.Template.BodyWeightIncluded +
                 weight*data.ProtocolStep.Template.BodyWeightPercentage/100 +
                 data.ProtocolStep.Template.ExternalLoad).ToString(CultureInfo.InvariantCulture);
            var bodyWeightPercentage = data.ProtocolStep.Template.BodyWeightPercentage;
            var externaBodyWeight = weight * bodyWeightPercentage / 100;
            // With weight 80 and percentage 50 this reads "50% / 40Kg".
            PercentOfBw = bodyWeightPercentage.ToString(CultureInfo.InvariantCulture) + "% / " +
                          externaBodyWeight.ToString(CultureInfo.InvariantCulture) + "Kg";
            Side = data.TestSide.ToString();
            Date = data.Taken.ToShortDateString();
            ExecTime = data.Taken.ToString("T", CultureInfo.CurrentCulture);
            // Cast throws if any result is not a TappingTestResult.
            var resultsList = data.Results.Cast<TappingTestResult>().ToList();
            _resultsTable = new DataTable();
            // Every column is a string so the label rows below can share the cycle columns: the
            // label goes in Cycle and its value in Time.
            _resultsTable.Columns.Add("Cycle", typeof (string));
            _resultsTable.Columns.Add("Time", typeof (string));
            _resultsTable.Columns.Add("PosX", typeof (string));
            _resultsTable.Columns.Add("PosY", typeof (string));
            _resultsTable.Columns.Add("DT", typeof (string));
            _resultsTable.Columns.Add("Pass", typeof (string));
            var actualSize = 0.0;
            var actualAmplitude = 0.0;
            var actualLevelOfDifficulty = 0.0;
            for (var i = 0; i < resultsList.Count; i++)
            {
                var result = resultsList[i];
                // Y is shifted by a fixed offset and rounded to a whole number; X is shown as
                // stored.
                _resultsTable.Rows.Add(result.Cycle, result.TotalTime, result.PositionX, Math.Round(result.PositionY - 66.75), result.FlightTime, result.IsSelected);
                // Size, distance and difficulty keep the last row's values; with no results they
                // stay 0 and show as "0" and "0.00".
                actualSize = result.Size;
                actualAmplitude = result.Amplitude;
                actualLevelOfDifficulty = result.LevelOfDifficulty;
            }
            // Runs before the summary rows below read CorrectCycles, MeanMovementTime and
            // PercentSuccess.
            data.CalculateResults();
            _resultsTable.Rows.Add("", "", "", "", "", "");
            _resultsTable.Rows.Add("Target size:", "" + actualSize.ToString("0"), "", "", "", "");
            _resultsTable.Rows.Add("Target Distance:", "" + actualAmplitude.ToString("0"), "", "", "", "");
            _resultsTable.Rows.Add("Level of difficulty:", "" + actualLevelOfDifficulty.ToString("0.00"), "", "", "", "");
            _resultsTable.Rows.Add("", "", "", "", "", "");
            _resultsTable.Rows.Add("Correct cycles:", "" + data.CorrectCycles, "", "", "", "");
            _resultsTable.Rows.Add("Mean movement time:", "" + data.MeanMovementTime.ToString("0.00"), "", "", "", "");
            _resultsTable.Rows.Add("Percent success:", "" + data.PercentSuccess.ToString("0.0"), "", "", "", "");

            TappingTestTable.ItemsSource = _resultsTable.AsDataView();
        }

        /// <summary>
        /// Check status of clicked menu item 
        /// </summary>
        /// <param name="menuItem"></param>
        /// <returns></returns>
        protected override System.Tuple<Domain.Interfaces.TestResults.ITestResult, Domain.Interfaces.Tests.ITestBase> CheckClickedMenuItem(MenuItem menuItem)
        {
            // Both menu items act on the first result and the whole test; with no menu item, no
            // data or no results the base decides.
            if (menuItem != null && Data != null && Data.Results.Any())
                return new Tuple<Domain.Interfaces.TestResults.ITestResult,
                    Domain.Interfaces.Tests.ITestBase>(Data.Results.First(), Data);
            return base.CheckClickedMenuItem(menuItem);
        }

        /// <summary>
        /// Clean up when the object is about to   be disposed
        /// </summary>
        public override void Dispose()
        {
            // Detaches the grid before its backing table is disposed.
            if (TappingTestTable.ItemsSource != null)
                TappingTestTable.ItemsSource = null;
            _resultsTable?.Dispose();
            base.Dispose();
        }
    }
}
