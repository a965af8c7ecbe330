using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Caliburn.Micro;
using Privivia.ObdeRex.Domain.Entities;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Interfaces.Tests;
using Privivia.ObdeRex.Domain.Interfaces.TestResults;
using Telerik.Windows.Controls;

namespace Privivia.ObdeRex.Controls.Tables
{

    /// <summary>
    /// Interaction logic for GaitPhaseTableControl.xaml
    /// </summary>
    public partial class GaitPhaseTableControl : TestTableControlBase, System.ComponentModel.INotifyPropertyChanged
    {
        private const double Deg2Rad = 0.0174532925;
        private readonly IEventAggregator _eventAggregator = IoC.Get<IEventAggregator>();

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private DataTable _temporalResultsTable;
        private DataTable _symmetryResultsTable;
        private DataTable _comleteLisTable;
        
        private Dictionary<int, List<GaitPhase>> _gaitPhaseCollection;
        
        private Domain.Services.Calc.GaitPhaseLeft _leftGatePhase;
        private Domain.Services.Calc.GaitPhaseRight _rightGatePhase;
        
        private List<GaitCycle> _gaitCycleCollection;

        public RadGridView SymmetryDataGridTable { get; internal set; }
        public RadGridView CompleteListDataGridTable { get; internal set; }

        public GaitPhaseTableControl(ITestBase data)
        {
            InitializeComponent();
            DataGridTable = GaitPhasesTestTable;
            SymmetryDataGridTable = GaitSymmetryTable;
            CompleteListDataGridTable = CompleteGaitListTable;
            Data = data;
        }

        /// <summary>
        /// Runs once per load. If the temporal table already has columns, the grids are built and
        /// nothing is redone. RebuildTable clears those columns so this check lets a rebuild
        /// through.
        /// </summary>
        private void Initialize(object sender, RoutedEventArgs routedEventArgs)
        {
            if (_temporalResultsTable != null && _temporalResultsTable.Columns.Count > 0)
            {
                return;
            }

            Initialize();

            // Any data other than a GaitPhasesTest leaves the base initialised and all three grids
            // empty.
            if (!(Data is GaitPhasesTest))
            {
                return;
            }

            FillInData();
        }

        /// <summary>
        /// Fills all three grids from the first result only. It returns early, leaving the grids
        /// untouched, when there is no test or no result. The cast throws if the first result is
        /// not a GaitPhasesTestResult.
        /// </summary>
        private void FillInData()
        {
            var test = Data as GaitPhasesTest;
            GaitPhasesTestResult testResult = null;
            if (test != null)
            {
                if (test.Results.Count > 0)
                {
                    testResult = (GaitPhasesTestResult)test.Results[0];
                }
                if (testResult == null)
                {
                    return;
                }
            }
            else
            {
                return;
            }

            //PersonInfo
            float bodyWeight = test.UsedWeight;
            // Age counts whole years, one less until this year's birthday has passed.
            Age = test.Person.Age.ToString(System.Globalization.CultureInfo.InvariantCulture);
            PersonName = test.Person.Name;
            Gender = test.Person.Gender;
            BodyWeight = bodyWeight.ToString("F2");
            Exercise = test.Description;
            Side = test.TestSide.ToString();
            // The date and time text follow the current culture's short formats.
            Date = test.Taken.ToShortDateString().ToString(System.Globalization.CultureInfo.InvariantCulture);
            ExecTime = test.Taken.ToShortTimeString().ToString(System.Globalization.CultureInfo.InvariantCulture);


            _temporalResultsTable = new DataTable();
            _temporalResultsTable.Columns.Add("Measures", typeof(string));
            _temporalResultsTable.Columns.Add("Unit", typeof(string));
            _temporalResultsTable.Columns.Add("Value", typeof(string));
            _temporalResultsTable.Columns.Add("StdDev", typeof(string));
            _temporalResultsTable.Columns.Add("Description", typeof(string));

            // The view is bound before the rows are added. A DataView reflects rows added later,
            // so this order is harmless.
            GaitPhasesTestTable.ItemsSource = _temporalResultsTable.AsDataView();

            // Row order here is display order. Steps is a count, so it has no decimals and no
            // standard deviation.
            _temporalResultsTable.Rows.Add("Steps", "Steps", testResult.Steps.ToString(), "", "Number of steps");
            _temporalResultsTable.Rows.Add("Velocity", "meters/second", testResult.Velocity.ToString("F2"), testResult.VelocityStdDev.ToString("F2"), "Velocity of a complete gait cycle");
            _temporalResultsTable.Rows.Add("Cadence", "Steps/minute", testResult.Cadence.ToString("F2"), testResult.CadenceStdDev.ToString("F2"), "Stepping rate");
            _temporalResultsTable.Rows.Add("Gait Cycle Time", "Time(seconds)", testResult.GaitCycleTime.ToString("F2"), testResult.GaitCycleTimeStdDev.ToString("F2"), "Duration of a complete gait cycle");
            _temporalResultsTable.Rows.Add("Double Support", "% of GCT", testResult.DoubleSupportTime.ToString("F2"), testResult.DoubleSupportTimeStdDev.ToString("F2"), "Percentage of a gait cycle that both feet are on the ground");
            _temporalResultsTable.Rows.Add("Swing", "% of GCT", testResult.SwingTime.ToString("F2"), testResult.SwingTimeStdDev.ToString("F2"), "Average % of a gait cycle that either foot is off the ground");
            _temporalResultsTable.Rows.Add("Stance", "% of GCT", testResult.StanceTime.ToString("F2"), testResult.StanceTimeStdDev.ToString("F2"), "Average % of a gait cycle that either foot is on the ground");
            _temporalResultsTable.Rows.Add("Pre Swing", "% of GCT", testResult.PreSwingTime.ToString("F2"), testResult.PreSwingTimeStdDev.ToString("F2"), "Average % of a gait cycle that either foot is in pre swing phase");
            _temporalResultsTable.Rows.Add("Flat Foot", "% of GCT", testResult.FlatFootTime.ToString("F2"), testResult.FlatFootTimeStdDev.ToString("F2"), "Average % of a gait cycle that either foot is in flat foot phase");
            _temporalResultsTable.Rows.Add("Load Response", "% of GCT", testResult.LoadResponseTime.ToString("F2"), testResult.LoadResponseTimeStdDev.ToString("F2"), "Average % of a gate cycle that either foot is in load response phase");

            // One row per phase, holding the left and right mean and SD plus the Ga value in the
            // MeanAsym column.
            _symmetryResultsTable = new DataTable();
            _symmetryResultsTable.Columns.Add("Measures", typeof(string));
            _symmetryResultsTable.Columns.Add("MeanLeft", typeof(string));
            _symmetryResultsTable.Columns.Add("SdLeft", typeof(string));
            _symmetryResultsTable.Columns.Add("MeanRight", typeof(string));
            _symmetryResultsTable.Columns.Add("SdRight", typeof(string));
            _symmetryResultsTable.Columns.Add("MeanAsym", typeof(string));

            GaitSymmetryTable.ItemsSource = _symmetryResultsTable.AsDataView();
            _symmetryResultsTable.Rows.Add("Swing", testResult.SwingLeftTime.ToString("F2"), testResult.SwingLeftTimeSd.ToString("F2"), testResult.SwingRightTime.ToString("F2"), testResult.SwingRightTimeSd.ToString("F2"), testResult.SwingGa.ToString("F2"));
            _symmetryResultsTable.Rows.Add("Stance", testResult.StanceLeftTime.ToString("F2"), testResult.StanceLeftTimeSd.ToString("F2"), testResult.StanceRightTime.ToString("F2"), testResult.StanceRightTimeSd.ToString("F2"), testResult.StanceGa.ToString("F2"));
            _symmetryResultsTable.Rows.Add("Pre Swing", testResult.PreSwingLeftTime.ToString("F2"), testResult.PreSwingLeftTimeSd.ToString("F2"), testResult.PreSwingRightTime.ToString("F2"), testResult.PreSwingRightTimeSd.ToString("F2"), testResult.PreSwingGa.ToString("F2"));
            _symmetryResultsTable.Rows.Add("Flat Foot", testResult.FlatFootLeftTime.ToString("F2"), testResult.FlatFootLeftTimeSd.ToString("F2"), testResult.FlatFootRightTime.ToString("F2"), testResult.FlatFootRightTimeSd.ToString("F2"), testResult.FlatFootGa.ToString("F2"));
            _symmetryResultsTable.Rows.Add("Load Response", testResult.LoadResponseLeftTime.ToString("F2"), testResult.LoadResponseLeftTimeSd.ToString("F2"), testResult.LoadResponseRightTime.ToString("F2"), testResult.LoadResponseRightTimeSd.ToString("F2"), testResult.LoadResponseGa.ToString("F2"));

            _comleteLisTable = new DataTable();
            _comleteLisTable.Columns.Add("LoadResponseLeft", typeof(string));
            _comleteLisTable.Columns.Add("FlatFootLeft", typeof(string));
            _comleteLisTable.Columns.Add("PreSwingLeft", typeof(string));
            _comleteLisTable.Columns.Add("SwingLeft", typeof(string));
            _comleteLisTable.Columns.Add("LoadResponseRight", typeof(string));
            _comleteLisTable.Columns.Add("FlatFootRight", typeof(string));
            _comleteLisTable.Columns.Add("PreSwingRight", typeof(string));
            _comleteLisTable.Columns.Add("SwingRight", typeof(string));

            CompleteGaitListTable.ItemsSource = _comleteLisTable.AsDataView();

            var gaitCycles = test.GetAllGaitCycles();
            bool leftDone = false, rightDone = false;
            DataRow nrow = null;
            // A null cycle list leaves only the per-cycle grid empty; the two summary grids are
            // already filled.
            if (gaitCycles == null) return;

            // Pairs cycles into rows of one left and one right. A row starts when neither side is
            // pending. Extra cycles of an already filled side are skipped, and an unpaired last
            // cycle is never added. For example, L1 L2 R1 R2 L3 gives rows (L1,R1) and (L3,R2),
            // and L2 is dropped.
            foreach (var gaitCycle in gaitCycles)
            {
                var side = gaitCycle.Side;
                if (!leftDone && !rightDone)
                    nrow = _comleteLisTable.NewRow();
                if (side == TestSide.Left && !leftDone)
                {
                    nrow["LoadResponseLeft"] = gaitCycle.LoadResponse.ToString("F2");
                    nrow["FlatFootLeft"] = gaitCycle.FlatFoot.ToString("F2");
                    nrow["PreSwingLeft"] = gaitCycle.PreSwing.ToString("F2");
                    nrow["SwingLeft"] = gaitCycle.Swing.ToString("F2");
                    leftDone = true;
                }
                if (side == TestSide.Right && !rightDone)
                {
                    nrow["LoadResponseRight"] = gaitCycle.LoadResponse.ToString("F2");
                    nrow["FlatFootRight"] = gaitCycle.FlatFoot.ToString("F2");
                    nrow["PreSwingRight"] = gaitCycle.PreSwing.ToString("F2");
                    nrow["SwingRight"] = gaitCycle.Swing.ToString("F2");
                    rightDone = true;
                }
                if (leftDone && rightDone)
                {
                    _comleteLisTable.Rows.Add(nrow);
                    leftDone = false;
                    rightDone = false;
                }
            }
        }

        /// <summary>
        /// Updates for another collection are ignored. FillInData creates new tables and rebinds
        /// all three grids.
        /// </summary>
        protected override void UpdateTableData(ITestBase data)
        {
            if (Data.CollectionId != data.CollectionId)
            {return;}

            Data = data;

            FillInData();
        }

        /// <summary>
        /// Clearing the columns as well as the rows is what lets the guard in Initialize run the
        /// build again. The sender and args are not used.
        /// </summary>
        protected override void RebuildTable(ITestBase data)
        {
            if (_temporalResultsTable != null)
            {
                _temporalResultsTable.Clear();
                _temporalResultsTable.Columns.Clear();
            }
            if (_symmetryResultsTable != null)
            {
                _symmetryResultsTable.Clear();
                _symmetryResultsTable.Columns.Clear();
            }
            if (_comleteLisTable != null)
            {
                _comleteLisTable.Clear();
                _comleteLisTable.Columns.Clear();
            }
            Initialize(new object(), new RoutedEventArgs());
        }

        protected virtual void NotifyOnPropertyChanged(string propertyName = null)
        {
            if (PropertyChanged != null) PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Both Export and Copy in every grid pass the first result with the whole test. The base
        /// handles the case of no data or no results.
        /// </summary>
        protected override Tuple<ITestResult, ITestBase> CheckClickedMenuItem(MenuItem menuItem)
        {
            if (menuItem != null && Data != null && Data.Results.Any())
            {
                return new Tuple<ITestResult, ITestBase>(Data.Results.First(), Data);
            }
            return base.CheckClickedMenuItem(menuItem);
        }

        /// <summary>
        /// Disposes the three tables built by FillInData before the base cleanup.
        /// </summary>
        public override void Dispose()
        {
            if (_temporalResultsTable != null)
            {
                _temporalResultsTable.Dispose();
            }
            if (_symmetryResultsTable != null)
            {
                _symmetryResultsTable.Dispose();
            }
            if (_comleteLisTable != null)
            {
                _comleteLisTable.Dispose();
            }
            base.Dispose();
        }
    }
}
