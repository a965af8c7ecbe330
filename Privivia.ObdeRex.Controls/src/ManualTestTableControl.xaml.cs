using System;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Interfaces.Tests;

namespace Privivia.ObdeRex.Controls
{
    public partial class ManualTestTableControl : INotifyPropertyChanged
    {
        #region Event handling

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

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

        public ManualTestTableControl(ITestBase data)
        {
            InitializeComponent();

            Data = data;
        }

        /// <summary>
        /// Releases the table before the base class disposes.
        /// </summary>
        public override void Dispose()
        {
            if (dj != null)
                dj.Dispose();

            base.Dispose();
        }

        protected virtual void NotifyOnPropertyChanged(string propertyName = null)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        protected override void Initialize(object sender, RoutedEventArgs routedEventArgs)
        {
            // The table is built only once; later calls return while it still has columns.
            if (dj != null && dj.Columns.Count > 0)
                return;

            Initialize();

            var data = Data as ManualTest;

            // With no ManualTest or no results, the grid stays empty and the person and test
            // fields stay unset.
            if (data == null || data.Results.Count == 0)
                return;

            var bw = data.UsedWeight;

            // Age counts whole years; it goes up only once this year's birthday has been reached.
            Age = data.Person.Age.ToString(CultureInfo.InvariantCulture);
            PersonName = data.Person.Name;
            Gender = data.Person.Gender;
            BodyWeight = bw.ToString("F2");
            Exercise = data.Description;
            Side = data.TestSide.ToString();
            // The date uses the current culture's short format. The time uses the invariant
            // long-time pattern, e.g. 14:05:09.
            Date = data.Taken.ToShortDateString().ToString(CultureInfo.InvariantCulture);
            ExecTime = data.Taken.ToString("T", CultureInfo.InvariantCulture);

            var result = data.Results.Cast<ManualTestResult>().ToList();

            dj = new DataTable();
            dj.Columns.Add("PersonName", typeof(string));
            dj.Columns.Add("Gender", typeof(string));
            dj.Columns.Add("Age", typeof(string));
            dj.Columns.Add("BodyWeight", typeof(string));
            dj.Columns.Add("Exercise", typeof(string));
            dj.Columns.Add("Condition", typeof(string));
            dj.Columns.Add("Side", typeof(string));
            dj.Columns.Add("Date", typeof(string));
            dj.Columns.Add("ExecTime", typeof(string));
            dj.Columns.Add("Score", typeof(string));
            dj.Columns.Add("Duration", typeof(string));
            dj.Columns.Add("Distance", typeof(string));
            dj.Columns.Add("NumberOfTimes", typeof(string));


            // Requires at least one manual score; FirstOrDefault on an empty list yields null, and
            // this line then throws.
            var p = data.ProtocolStep.Template.ManualScores.FirstOrDefault().ManualProperty.ToString();

            // Only NumberOfTimes gets a spaced label; other properties use the enum name as is.
            if (p == ManualProperty.NumberOfTimes.ToString())
                p = "Number Of Times";

            ScoreHeaderText = "Score - " + p;

            var dur = string.Empty;
            var dist = string.Empty;
            var numt = string.Empty;

            // If a property appears twice, the last value wins. Any property other than these
            // three throws.
            foreach (var condition in data.ProtocolStep.Template.ManualConditions)
            {
                switch (condition.ManualProperty)
                {
                    case ManualProperty.Distance:
                        dist = condition.PropValue.ToString(CultureInfo.InvariantCulture);
                        break;
                    case ManualProperty.Duration:
                        dur = condition.PropValue.ToString(CultureInfo.InvariantCulture);
                        break;
                    case ManualProperty.NumberOfTimes:
                        numt = condition.PropValue.ToString(CultureInfo.InvariantCulture);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            foreach (var r in result)
            {
                // Overwrites Side for each row, so the property ends holding the last result's
                // side.
                Side = r.Side.ToString();

                string score = string.Empty;

                // Score priority is Cycles, then Distance, then Duration. If all are null, the
                // score is an empty string.
                if (r.Cycles != null)
                    score = r.Cycles.ToString();
                else if (r.Distance != null)
                    score = r.Distance.ToString();
                else if (r.Duration != null)
                    score = r.Duration.ToString();

                // Values must follow the column order added above.
                dj.Rows.Add(PersonName, Gender, Age, BodyWeight, Exercise, Condition, Side, Date, ExecTime, score, dur, dist, numt);
            }

            ManualTestTable.ItemsSource = dj.AsDataView();
        }
    }
}
