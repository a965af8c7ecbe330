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
using Telerik.Windows.Controls;

namespace Privivia.ObdeRex.Controls.Tables
{
    /// <summary>
    /// Interaction logic for PosturalSwayTestTableControl.xaml
    /// </summary>
    public partial class PosturalSwayTestTableControl : INotifyPropertyChanged
    {
        #region Properties

        private bool _printVersion;
        public RadGridView OneDimDataGridTable { get; internal set; }
        public RadGridView FftDomainDataGridTable { get; internal set; }

        public bool PrintVersion
        {
            get { return _printVersion; }
            set
            {
                _printVersion = value;
                NotifyOnPropertyChanged("PrintVersion");
            }
        }

        #endregion

        public PosturalSwayTestTableControl(ITestBase data, bool printVersion)
        {
            InitializeComponent();
            DataGridTable = TwoDimentionalParametersTable;
            OneDimDataGridTable = OneDimentionalParametersTable;
            FftDomainDataGridTable = FrequencyDomainTable;

            Data = data;
            // PrintVersion stores the negation of the argument: passing true makes it false.
            PrintVersion = !printVersion;
        }

        public new event PropertyChangedEventHandler PropertyChanged;

        protected virtual void NotifyOnPropertyChanged(string propertyName = null)
        {
            // The local copy keeps a handler removed between the check and the call from causing a
            // NullReferenceException.
            var onPropertyChanged = PropertyChanged;
            if (onPropertyChanged != null)
                onPropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Any menu item on any of the three grids yields the first result, not the row under the
        /// cursor; the base is used only when there is no menu item, data or result.
        /// </summary>
        protected override Tuple<ITestResult, ITestBase> CheckClickedMenuItem(MenuItem menuItem)
        {
            // Any() is checked first so First() cannot throw on an empty list.
            if (menuItem != null && Data != null && Data.Results.Any())
                return new Tuple<ITestResult, ITestBase>(Data.Results.First(), Data);

            return base.CheckClickedMenuItem(menuItem);
        }

        protected override void Initialize(object sender, RoutedEventArgs routedEventArgs)
        {
            // Builds the table only once; later Loaded events keep the existing rows.
            if (ResultsTable != null && ResultsTable.Columns.Count > 0) return;
            Initialize();

            var posturalSwayTest = Data as PosturalSwayTest;
            if (posturalSwayTest == null || posturalSwayTest.Results.Count == 0) return;

            var weight = posturalSwayTest.UsedWeight;
            // Age counts full years, taking month and day into account.
            Age = posturalSwayTest.Person.Age.ToString(CultureInfo.InvariantCulture);
            PersonName = posturalSwayTest.Person.Name;
            Gender = posturalSwayTest.Person.Gender;
            BodyWeight = weight.ToString("F2");
            Exercise = posturalSwayTest.Description;
            Side = posturalSwayTest.TestSide.ToString();
            Date = posturalSwayTest.Taken.ToShortDateString().ToString(CultureInfo.InvariantCulture);
            ExecTime = posturalSwayTest.Taken.ToString("T", CultureInfo.InvariantCulture);

            // Throws InvalidCastException if any result is not a PosturalSwayTestResult.
            var results = posturalSwayTest.Results.Cast<PosturalSwayTestResult>().ToList();

            #region Creating Data Grid Columns

            ResultsTable = new DataTable();

            ResultsTable.Columns.Add("TestDate", typeof(string));
            ResultsTable.Columns.Add("TestTime", typeof(string));
            ResultsTable.Columns.Add("Side", typeof(string));
            ResultsTable.Columns.Add("Area", typeof(string));
            ResultsTable.Columns.Add("Alignment", typeof(string));

            ResultsTable.Columns.Add("PathLength", typeof(string));
            ResultsTable.Columns.Add("MeanCopDist", typeof(string));
            ResultsTable.Columns.Add("StdCopDist", typeof(string));
            ResultsTable.Columns.Add("MeanPathVel", typeof(string));

            ResultsTable.Columns.Add("PathAp", typeof(string));
            ResultsTable.Columns.Add("PathMl", typeof(string));
            ResultsTable.Columns.Add("MeanPathVelAp", typeof(string));
            ResultsTable.Columns.Add("MeanPathVelMl", typeof(string));
            ResultsTable.Columns.Add("RangeAp", typeof(string));
            ResultsTable.Columns.Add("RangeMl", typeof(string));
            ResultsTable.Columns.Add("FftPathAp", typeof(string));
            ResultsTable.Columns.Add("FftPathMl", typeof(string));

            // Keeps the result entity itself on each row, after the formatted columns.
            ResultsTable.Columns.Add("Result", typeof(PosturalSwayTestResult));

            #endregion

            foreach (var posturalSwayTestResult in results)
            {
                // Arguments follow the column order above; the formats set the shown precision,
                // e.g. Area 123.6 gives "124" and StdCopDist 1.234 gives "1.23". Numbers use the
                // current culture.
                ResultsTable.Rows.Add(posturalSwayTestResult.Taken.ToShortDateString().ToString(CultureInfo.InvariantCulture), posturalSwayTestResult.Taken.ToString("T", CultureInfo.InvariantCulture),
                                       posturalSwayTestResult.Side,
                                       posturalSwayTestResult.Area.ToString("F0"), posturalSwayTestResult.Alignment.ToString("F1"),
                                       posturalSwayTestResult.PathLength.ToString("F0"), posturalSwayTestResult.MeanCopDistance.ToString("F1"),
                                       posturalSwayTestResult.StdCopDistance.ToString("F2"), posturalSwayTestResult.MeanPathVelocity.ToString("F1"),
                                       posturalSwayTestResult.PathAp.ToString("F0"), posturalSwayTestResult.PathMl.ToString("F0"),
                                       posturalSwayTestResult.MeanPathVelocityAp.ToString("F1"), posturalSwayTestResult.MeanPathVelocityMl.ToString("F1"),
                                       posturalSwayTestResult.RangeAp.ToString("F0"), posturalSwayTestResult.RangeMl.ToString("F0"),
                                       posturalSwayTestResult.FftPathAp.ToString("F2"), posturalSwayTestResult.FftPathMl.ToString("F2"), posturalSwayTestResult);
            }

            // All three grids share one table, but each AsDataView call makes its own view, so
            // sorting one grid leaves the others alone.
            TwoDimentionalParametersTable.ItemsSource = ResultsTable.AsDataView();
            OneDimentionalParametersTable.ItemsSource = ResultsTable.AsDataView();
            FrequencyDomainTable.ItemsSource = ResultsTable.AsDataView();
        }

        public override void Dispose()
        {
            // The two parameter grids are unbound before ResultsTable is disposed.
            if (OneDimentionalParametersTable.ItemsSource != null)
            {
                OneDimentionalParametersTable.ItemsSource = null;
            }

            if (TwoDimentionalParametersTable.ItemsSource != null)
            {
                TwoDimentionalParametersTable.ItemsSource = null;
            }

            ResultsTable?.Dispose();

            base.Dispose();
        }
    }
}
