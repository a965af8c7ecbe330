using System;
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
    /// Interaction logic for ManualTestTableControl.xaml
    /// </summary>
    public partial class ManualTestTableControl : INotifyPropertyChanged
    {
        #region Properties

        private string _scoreHeaderText;
        public string ScoreHeaderText
        {
            get { return _scoreHeaderText; }
            set
            {
                _scoreHeaderText = value;
                NotifyOnPropertyChanged("ScoreHeaderText");
            }
        }


        #endregion

        public ManualTestTableControl(ITestBase data)
        {
            InitializeComponent();
            DataGridTable = ManualTestTable;

            Data = data;
        }

        public override void Dispose()
        {
            ResultsTable?.Dispose();

            base.Dispose();
        }

        public new event PropertyChangedEventHandler PropertyChanged;

        protected virtual void NotifyOnPropertyChanged(string propertyName = null)
        {
            var onPropertyChanged = PropertyChanged;
            if (onPropertyChanged != null)
                onPropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        protected override void Initialize(object sender, RoutedEventArgs routedEventArgs)
        {
            // Builds the table only once; a later Loaded event, e.g. after the control is re-added
            // to the visual tree, keeps the existing rows.
            if (ResultsTable != null && ResultsTable.Columns.Count > 0) return;
            Initialize();

            var manualTest = Data as ManualTest;
            // With no manual test or no results, ResultsTable stays as it was (null on the first call), so
            // the guard above lets a later call try again.
            if (manualTest == null || manualTest.Results.Count == 0) return;

            var weight = manualTest.UsedWeight;
            // Age counts whole years, taking month and day into account.
            Age = manualTest.Person.Age.ToString(CultureInfo.InvariantCulture);
            PersonName = manualTest.Person.Name;
            Gender = manualTest.Person.Gender;
            BodyWeight = weight.ToString("F2");
            Exercise = manualTest.Description;
            Side = manualTest.TestSide.ToString();
            // The short date follows the current culture; the time below is invariant, e.g.
            // "14:05:09".
            Date = manualTest.Taken.ToShortDateString().ToString(CultureInfo.InvariantCulture);
            ExecTime = manualTest.Taken.ToString("T", CultureInfo.InvariantCulture);

            // Throws InvalidCastException if any result is not a ManualTestResult.
            var results = manualTest.Results.Cast<ManualTestResult>().ToList();

            #region Creating Data Grid Columns



            // Column order must match the argument order of Rows.Add below.
            ResultsTable = new DataTable();

            ResultsTable.Columns.Add("PersonName", typeof(string));
            ResultsTable.Columns.Add("Gender", typeof(string));
            ResultsTable.Columns.Add("Age", typeof(string));
            ResultsTable.Columns.Add("BodyWeight", typeof(string));
            ResultsTable.Columns.Add("Exercise", typeof(string));
            ResultsTable.Columns.Add("Condition", typeof(string));
            ResultsTable.Columns.Add("Side", typeof(string));
            ResultsTable.Columns.Add("Date", typeof(string));
            ResultsTable.Columns.Add("ExecTime", typeof(string));
            ResultsTable.Columns.Add("Score", typeof(string));
            ResultsTable.Columns.Add("Duration", typeof(string));
            ResultsTable.Columns.Add("Distance", typeof(string));
            ResultsTable.Columns.Add("NumberOfTimes", typeof(string));

            #endregion

            // Needs at least one manual score in the template, otherwise this throws; only the
            // first one names the score column.
            var prop = manualTest.ProtocolStep.Template.ManualScores.FirstOrDefault().ManualProperty;
            var scoreDispName = prop.ToString();
            // Other property names are shown as written, e.g. "Score - Distance".
            if (scoreDispName == "NumberOfTimes") scoreDispName = "Number Of Times";
            ScoreHeaderText = "Score - " + scoreDispName;

            var distance = string.Empty;
            var numberOfTimes = string.Empty;
            var duration = string.Empty;

            // A repeated property overwrites the earlier value; any other property throws
            // ArgumentOutOfRangeException and no rows are added.
            foreach (var manualProperty in manualTest.ProtocolStep.Template.ManualConditions)
            {
                prop = manualProperty.ManualProperty;
                switch (prop)
                {
                    case Privivia.ObdeRex.Domain.Entities.Common.ManualProperty.NumberOfTimes:
                        numberOfTimes = manualProperty.PropValue.ToString(CultureInfo.InvariantCulture);
                        break;
                    case Privivia.ObdeRex.Domain.Entities.Common.ManualProperty.Distance:
                        distance = manualProperty.PropValue.ToString(CultureInfo.InvariantCulture);
                        break;
                    case Privivia.ObdeRex.Domain.Entities.Common.ManualProperty.Duration:
                        duration = manualProperty.PropValue.ToString(CultureInfo.InvariantCulture);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            foreach (var manualTestResult in results)
            {
                // Side ends up holding the last result's side.
                Side = manualTestResult.Side.ToString();

                var result = string.Empty;
                // Cycles wins over Distance, Distance over Duration; with all three null the score
                // cell is empty.
                if (manualTestResult.Cycles != null)
                    result = manualTestResult.Cycles.ToString();
                else if (manualTestResult.Distance != null)
                    result = manualTestResult.Distance.ToString();
                else if (manualTestResult.Duration != null)
                    result = manualTestResult.Duration.ToString();

                // Condition is not set here; the row takes whatever the property already holds.
                ResultsTable.Rows.Add(PersonName, Gender, Age, BodyWeight, Exercise, Condition, Side, Date, ExecTime, result,
                    duration, distance, numberOfTimes);
            }


            ManualTestTable.ItemsSource = ResultsTable.AsDataView();
        }
    }
}
