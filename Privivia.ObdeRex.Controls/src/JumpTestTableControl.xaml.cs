using System;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Collections.Generic;
using Privivia.ObdeRex.Domain.Entities;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Controls.Tables;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Messages;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Interfaces.Repository;
using Privivia.ObdeRex.Domain.Interfaces.Template;
using Privivia.ObdeRex.Domain.Interfaces.Tests;
using System.ComponentModel;
using Privivia.ObdeRex.Domain.Interfaces.TestResults;
using Privivia.ObdeRex.Domain.Services;
using Privivia.ObdeRex.Domain.Services.Calc;
using Caliburn.Micro;

namespace Privivia.ObdeRex.Controls
{
    /// <summary>
    /// Interaction logic for JumpTestTableControl.xaml
    /// </summary>
    public partial class JumpTestTableControl : TestTableControlBase, INotifyPropertyChanged
    {
        /// <summary>
        /// Number of Checked events to ignore after a fill. There is one per valid row, raised as
        /// the series grid binds each toggle to RawData.Valid. FillInData sets it.
        /// </summary>
        private int _toggleStartCounter;
        private TestSide _testSide;
        private DataTable _jumpsTable;

        private readonly IEventAggregator _eventAggrigator = IoC.Get<IEventAggregator>();

        public bool IsLoadJump
        {
            get 
            { 
                return _isLoadJump;
            }
            private set 
            {
                if (value.Equals(_isLoadJump))
                {
                    return;
                }
                _isLoadJump = value;
                OnPropertyChanged("IsLoadJump");
            }
        }

        public bool IsDropJump
        {
            get { return _isDropJump; }
            set
            {
                _isDropJump = value;
                OnPropertyChanged("IsDropJump");
            }
        }
        public bool JumpOnForcePlate
        {
            get { return _jumpOnForcePlate; }
            set
            {
                _jumpOnForcePlate = value;
                OnPropertyChanged("JumpOnForcePlate");
            }
        }

        public bool FastSwitchIsVisible
        {
            get { return _fastSwitchIsVisible; }
            set
            {
                _fastSwitchIsVisible = value;
                OnPropertyChanged("FastSwitchIsVisible");
            }
        }

        public bool ShowPower
        {
            get
            {
                return _showPower;
            }
            set
            {
                _showPower = value;
                OnPropertyChanged("ShowPower");
            }
        }

        private bool _isLoadJump;
        private bool _isDropJump;
        private bool _jumpOnForcePlate;
        private bool _fastSwitchIsVisible;
        private bool _showPower;

        public JumpTestTableControl(ITestBase data, TestSide testSide = TestSide.Both)
        {
            // This is set before InitializeComponent so the XAML bindings to this control's flags
            // resolve on first load.
            DataContext = this;
            Data = data;
            _testSide = testSide;

            // The flags are set here as well as in FillInData so they are already right before the
            // first fill runs.
            if (Condition == TestConditionCode.Load)
            {
                IsLoadJump = true;
            }
            if (Condition == TestConditionCode.Drop)
            {
                IsDropJump = true;
            }
            InitializeComponent();
            DataGridTable = JumpTestTable;
        }

        protected override void Initialize(object sender, RoutedEventArgs routedEventArgs)
        {
            // The table is built once. Later calls find columns already present and keep the
            // existing grid and rows; UpdateTableData is the path that rebuilds.
            if (_jumpsTable != null && _jumpsTable.Columns.Count > 0)
            {
                return;
            }

            Initialize();

            FillInData();
        }

        /// <summary>
        /// Process testData file and adds rows to the table.
        /// </summary>
        private void FillInData()
        {
            // FillInData runs again through UpdateTableData, so these flags are reset before being
            // derived from this test.
            IsLoadJump = false;
            FastSwitchIsVisible = false;
            var jumpTest = Data as JumpTest;

            // Check if we should display a table at all
            if (jumpTest == null)
                return;
            // With no results the grids and _jumpsTable are left as they were.
            if (jumpTest.Results.Count == 0)
                return;

            // Only the primary unit type decides whether the jumps count as force-plate jumps.
            if (jumpTest.ProtocolStep.Template.UnitTypes.FirstOrDefault(t => t.IsPrimary).UnitTypeMseId ==
                (int) UnitTypes.ForcePlate)
            {
                JumpOnForcePlate = true;
            }

            // check if the test is done with external loads
            var usedWeight = jumpTest.UsedWeight;

            // This stays 0 unless the person has both a CMJ and an SJ test on the date of this
            // test. Every row shows the same value.
            var ft = 0;

            if (Condition == TestConditionCode.Cmj || Condition == TestConditionCode.Sj)
            {
                FastSwitchIsVisible = true;

                var dateOfTest = jumpTest.Taken.Date;
                // This loads every jump test of this person; the condition and date filters below
                // run in memory.
                var jumpTests = IoC.Get<IAppDataManager>().GetAllTests(RepAccessOptions.ByPerson, new List<object> { jumpTest.Person }).OfType<JumpTest>();

                var testsCmj =
                    jumpTests.Where(t => t.ProtocolStep.Template.Condition.Code == "CMJ").ToList();
                var testsSj =
                    jumpTests.Where(t => t.ProtocolStep.Template.Condition.Code == "SJ").ToList();

                var todaysCmj =
                    testsCmj.Where(t => t.Taken.Date == dateOfTest).ToList();
                var todaysSj =
                    testsSj.Where(t => t.Taken.Date == dateOfTest).ToList();

                if (todaysCmj.Any() && todaysSj.Any())
                {
                    var birthDate = jumpTest.Person.BirthDate;
                    var gender = (int) jumpTest.Person.Gender;
                    var isSprint = jumpTest.Person.Sprint;

                    var maxCmj = 0f;
                    foreach (var test in todaysCmj)
                    {
                        foreach (var result in test.Results.Cast<JumpTestResult>())
                        {
                            if (result.Height > maxCmj)
                                maxCmj = result.Height;
                        }
                    }

                    var maxSj = 0f;
                    foreach (var test in todaysSj)
                    {
                        foreach (var result in test.Results.Cast<JumpTestResult>())
                        {
                            if (result.Height > maxSj)
                                maxSj = result.Height;
                        }
                    }
                    // The cast truncates, e.g. 47.8 becomes 47.
                    ft = (int) JumpCalc.CalcFT(maxSj, maxCmj, birthDate, gender, isSprint);
                }
            }

            if (Condition == TestConditionCode.Load)
            {
                IsLoadJump = true;
            }
            if (Condition == TestConditionCode.Drop)
            {
                IsDropJump = true;
            }
            // The power column applies to drop jumps and force-plate jumps only.
            ShowPower = IsDropJump || JumpOnForcePlate;

            var externalLoad = jumpTest.ProtocolStep.Template.ExternalLoad;

            // Invariant culture, so the decimal separator is always a dot.
            ExternalLoad = externalLoad.ToString(CultureInfo.InvariantCulture);

            // Only results for this control's side are kept, oldest first. The jump number follows
            // this order.
            var rows = jumpTest.Results.Cast<JumpTestResult>().Where(t => t.Side == _testSide).OrderBy(t => t.Taken).ToList();
            _toggleStartCounter = rows.Count(t => t.Valid);

            _jumpsTable = new DataTable();

            // The summary rows below are added by position, and ToggleSelection rewrites them by
            // index: 12 for the labelled values, 21 for fatigue, 15 to 21 for the averages.
            // Adding, removing or reordering any column shifts all of them.
            AddCommonColumns(ref _jumpsTable);

            // add columns
            _jumpsTable.Columns.Add("JumpNo", typeof(string));
            _jumpsTable.Columns.Add("DropHeight", typeof(string));
            _jumpsTable.Columns.Add("ExtLoad", typeof(string));
            _jumpsTable.Columns.Add("hcg", typeof(string));
            _jumpsTable.Columns.Add("thcg", typeof(string));
            _jumpsTable.Columns.Add("tc", typeof(string));
            _jumpsTable.Columns.Add("tf", typeof(string));
            _jumpsTable.Columns.Add("ap", typeof(string));
            _jumpsTable.Columns.Add("stiffness", typeof(string));
            _jumpsTable.Columns.Add("hcIndex", typeof(string));
            _jumpsTable.Columns.Add("ft", typeof(string));
            // Add column containing the test data, needed
            // in order to have it when test is recalculated
            _jumpsTable.Columns.Add("RawData", typeof(JumpTestResult));

            // add rows
            for (var j = 0; j < rows.Count; j++)
            {
                var row = rows[j];
                var dataRow = _jumpsTable.NewRow();
                _jumpsTable.Rows.Add(dataRow);

                // A condition outside this switch leaves i at 0, so the values below would start
                // at column 1.
                var i = 0;

                // Depending on condition available data in dataset differs
                switch (Condition)
                {
                    case TestConditionCode.Cmj:
                    case TestConditionCode.Sj:
                    case TestConditionCode.Load:
                    case TestConditionCode.Drop:
                        i = FillCommonColumns(ref dataRow, row, true, false, false);
                        break;
                    case TestConditionCode.SeriesSj:
                    case TestConditionCode.SeriesCmj:
                        i = FillCommonColumns(ref dataRow, row, true, true, true);
                        break;
                }
                // This is the 1-based position in time order, e.g. the third-earliest result shows
                // 3.
                dataRow[++i] = (j + 1).ToString(CultureInfo.CurrentCulture);
                dataRow[++i] = row.DropHeight;
                dataRow[++i] = row.ExternalLoad.ToString(CultureInfo.InvariantCulture);
                dataRow[++i] = row.Height.ToString("F1");
                dataRow[++i] = row.TrueHeight.ToString("F1");
                dataRow[++i] = row.ContactTime.ToString("F0");
                dataRow[++i] = row.FlightTime.ToString("F0");
                dataRow[++i] = row.PowerPerKgBw.ToString("F2");
                dataRow[++i] = row.Stiffness.ToString("F2");
                dataRow[++i] = row.HcIndex.ToString("F0");
                dataRow[++i] = ft;
                // The result object stays in the row because the toggle binds to RawData.Valid and
                // recalculation needs it.
                dataRow[++i] = row;
            }

            DataGrid dg = null;
            // depending on jump condition - hide/show appropriate datagrid
            if (Condition == TestConditionCode.SeriesCmj || Condition == TestConditionCode.SeriesSj)
            {
                // Calculates current active result to make sure everything is up to date
                jumpTest.CalculateResults();

                dg = SeriesJumpsTestTable;
                JumpTestTable.Visibility = Visibility.Collapsed;

                // add rows with averages etc for series jumps
                switch (Condition)
                {
                    case TestConditionCode.SeriesSj:
                    case TestConditionCode.SeriesCmj:
                        // Seven summary rows follow the jumps, top to bottom: averages, blank,
                        // jump count, total time, frequency with contact-time fatigue, tf/tc with
                        // height fatigue, and RSI. ToggleSelection finds them by counting back
                        // from the last row, so their order and count must not change.
                        _jumpsTable.Rows.Add(null,
                       "", "", "", "", "", "", "", "", "", "", "Averages:", "", "", "",
                       Math.Round(jumpTest.AverageHcg, 2),
                       "",
                       Math.Round(jumpTest.AverageTc, 2),
                       Math.Round(jumpTest.AverageTf, 2),
                       Math.Round(jumpTest.AveragePow, 2),
                       Math.Round(jumpTest.AverageStiff, 2),
                       Math.Round(jumpTest.AverageRsi, 0),
                       "",
                       null
                       );
                        _jumpsTable.Rows.Add(null,
                        "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "",
                        null
                        );
                        _jumpsTable.Rows.Add(null, "", "", "", "", "", "", "", "", "", "", "Number of jumps:", jumpTest.NumberOfJumps, "", "", "", "", "", "", "", "", "", "",
                        null
                        );
                        _jumpsTable.Rows.Add(null, "", "", "", "", "", "", "", "", "", "", "Total time:",
                            Math.Round(jumpTest.TotalTime, 2), "", "", "", "", "", "", "", "", "", "", null);
                        _jumpsTable.Rows.Add(null, "", "", "", "", "", "", "", "", "", "", "Frequency:", Math.Round(jumpTest.Frequency, 2), "", "", "", "", "", "", "", "Fatigue tc[%/s]",
                            Math.Round(jumpTest.FatigueContactTimePs, 2), "", null);
                        _jumpsTable.Rows.Add(null, "", "", "", "", "", "", "", "", "", "", "Jump tf/tc:",
                            Math.Round(jumpTest.JumpCoefficient, 2), "", "", "", "", "", "", "", "Fatigue hcg[%/s]", 
                            Math.Round(jumpTest.FatigueJumpHeightPs, 2), "", null);
                        _jumpsTable.Rows.Add(null, "", "", "", "", "", "", "", "", "", "", "RSI hcg/tc:", 
                            Math.Round(jumpTest.AverageRsi, 0), "", "", "", "", "", "", "", "", "", "", null);
                        break;
                }
            }
            else
            {
                dg = JumpTestTable;
                SeriesJumpsTestTable.Visibility = Visibility.Collapsed;
            }

            // The grid shows a view over _jumpsTable, so the cell writes in ToggleSelection appear without
            // rebinding.
            dg.ItemsSource = _jumpsTable.AsDataView();
        }

        /// <summary>
        /// Includes jump into calculation 
        /// </summary>
        private void ToggleSelection(object sender, RoutedEventArgs e)
        {
            // stop execution until everything is initialized
            if (_toggleStartCounter > 0)
            {
                // This skips the binding-time events counted in FillInData. A click made before
                // they are all used up is skipped too.
                _toggleStartCounter--;
                return;
            }

            var toggleButton = sender as ToggleButton;

            if (toggleButton != null)
            {
                var row = toggleButton.DataContext as DataRow;

                if (row != null)
                {
                    // A detached row is not part of _jumpsTable, so the event is ignored and nothing is
                    // recalculated.
                    if (row.RowState != DataRowState.Detached)
                    {
                        var jumpResult = (JumpTestResult)row.ItemArray[0];

                        var appDataManager = IoC.Get<IAppDataManager>();
                        // The changed result is stored before the test is recalculated.
                        appDataManager.Persist(jumpResult);
                    }
                    else // if row row wasnt loaded from grid, don't react on it
                    {
                        return;
                    }
                }
            }

            // Rebuild result and update datasource so UI displays up to date data
            var jumpTest = Data as JumpTest;
            jumpTest?.CalculateResults();

            // Only the series grid hosts toggles, so the summary rows exist. The order matches the
            // bottom-up walk below: each row takes the next entry for column 12, and the two
            // fatigue rows take one more for column 21.
            var extraData = new[]
            {
                Math.Round(jumpTest.Rsi,2).ToString(),
                Math.Round(jumpTest.JumpCoefficient,2).ToString(),
                Math.Round(jumpTest.FatigueJumpHeightPs,2).ToString(),
                Math.Round(jumpTest.Frequency,2).ToString(),
                Math.Round(jumpTest.FatigueContactTimePs,2).ToString(),
                Math.Round(jumpTest.TotalTime,2).ToString(),
                jumpTest.NumberOfJumps.ToString()
            };

            // Count back from end of table until we find all extra data 
            // and fill it in with new values
            var index = _jumpsTable.Rows.Count - 1;

            var rowCount = 0;
            // This walk covers the last five rows: RSI, tf/tc, frequency, total time and jump
            // count. The blank row and the averages above it are handled afterwards.
            for (int i = index; i > index - 5; i--)
            {
                var nextRow = _jumpsTable.Rows[i];

                if (i == index - 1)
                {
                    nextRow[12] = extraData[rowCount];
                    rowCount++;
                    nextRow[21] = extraData[rowCount];
                }
                else if (i == index - 2)
                {
                    nextRow[12] = extraData[rowCount];
                    rowCount++;
                    nextRow[21] = extraData[rowCount];
                }
                else
                    nextRow[12] = extraData[rowCount];

                rowCount++;
            }
            // The averages row sits six rows above the last one, past the blank separator row.
            var averagesRow = _jumpsTable.Rows[index - 6];
            averagesRow[15] = Math.Round(jumpTest.AverageHcg, 2);
            averagesRow[17] = Math.Round(jumpTest.AverageTc, 2);
            averagesRow[18] = Math.Round(jumpTest.AverageTf, 2);
            averagesRow[19] = Math.Round(jumpTest.AveragePow, 2);
            averagesRow[20] = jumpTest.AverageStiff.ToString("F2");
            averagesRow[21] = jumpTest.AverageRsi.ToString("F0");

            // This lets other views pick up the recalculated results.
            var generic = new GenericMessage(MessageActions.TestCalculatedResults, new object[] { Data });
            _eventAggrigator.PublishOnUIThreadAsync(generic);

        }

        protected override void UpdateTableData(ITestBase data)
        {
            FillInData();
        }

        protected override Tuple<ITestResult, ITestBase> CheckClickedMenuItem(MenuItem menuItem)
        {
            if (menuItem != null)
            {
                // If we are dealing with a series test we only have one result so we kan simply return it
                if (Condition == TestConditionCode.SeriesCmj || Condition == TestConditionCode.SeriesSj)
                {
                    if (Data != null && Data.Results.Any())
                        return new Tuple<ITestResult, ITestBase>(Data.Results.First(), Data);
                }

            }

            return base.CheckClickedMenuItem(menuItem);
        }

        public override void Dispose()
        {
            // The grids are detached before disposing the table their views come from.
            if (JumpTestTable.ItemsSource != null)
            {
                JumpTestTable.ItemsSource = null;
            }
            if (SeriesJumpsTestTable.ItemsSource != null)
            {
                SeriesJumpsTestTable.ItemsSource = null;
            }
            if (_jumpsTable != null)
            {
                _jumpsTable.Dispose();
            }
            base.Dispose();
        }
    }
}
