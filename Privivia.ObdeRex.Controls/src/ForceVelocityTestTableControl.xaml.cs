using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Caliburn.Micro;
using Castle.Components.DictionaryAdapter;
using Privivia.ObdeRex.Domain.Entities.Interception;
using Privivia.ObdeRex.Domain.Entities.Converters;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Controls.Tables;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Messages;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Interfaces.Repository;
using Privivia.ObdeRex.Domain.Interfaces.Template;
using Privivia.ObdeRex.Domain.Interfaces.TestResults;
using Privivia.ObdeRex.Domain.Interfaces.Tests;
using Privivia.ObdeRex.Domain.Services.Calc;
using Privivia.ObdeRex.Domain.Services.Tools;
using Telerik.Windows.Controls;
using WPFLocalizeExtension.Engine;
using Color = System.Windows.Media.Color;

namespace Privivia.ObdeRex.Controls
{
    /// <summary>
    /// Interaction logic for ForceVelocityTestTableControl.xaml
    /// </summary>
    public partial class ForceVelocityTestTableControl : TestTableControlBase, INotifyPropertyChanged
    {
        private int _toggleStartCounter;
        private DataTable dataTable;

        private readonly IEventAggregator _eventAggrigator = IoC.Get<IEventAggregator>();

        private TestSide _testSide;

        private bool _isForceVelocity;

        public bool IsForceVelocity
        {
            get { return _isForceVelocity; }
            set
            {
                _isForceVelocity = value;
                NotifyOnPropertyChanged("IsForceVelocity");
            }
        }

        private List<DynamicStrengthTestResult> _testResults;

        public List<DynamicStrengthTestResult> TestResults
        {
            get { return _testResults; }
            private set { _testResults = value; }
        }

        public ITemplate Template { get; private set; }

        public ForceVelocityTestTableControl(ITestBase data, TestSide testSide)
        {
            InitializeComponent();
            DataGridTable = DynamicStrengthTestTable;
            Data = data;
            DynamicStrengthTestTable.DataContext = this;
            SingleTestSuperHeader.DataContext = this;
            _testSide = testSide;

            var test = data as TestBase;

            if (test != null)
            {
                // This count covers all sides. FillInData sets it again.
                _toggleStartCounter = test.Results.Cast<DynamicStrengthTestResult>().Count(t => t.Valid);
            }

            LocalizeDictionary.Instance.PropertyChanged += OnCultureChanged;
        }

        /// <summary>
        /// Translated labels are stored as plain strings in the summary rows, so a culture change
        /// rebuilds the table. Before the first fill there are no columns and nothing to rebuild.
        /// </summary>
        private void OnCultureChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == "Culture" && dataTable != null && dataTable.Columns.Count > 0)
            {
                RebuildTable(Data);
            }
        }
        
        private void EnableGraph()
        {
            var hasData = false;
            if (TestResults != null)
            {


                // The graph menu is enabled only when some side has two or more valid results.
                hasData = TestResults
                .Where(result => result.Valid)
                .GroupBy(result => result.Side, result => result)
                .ToDictionary(g => g.Key, g => g.ToList()).Any(g => g.Value.Count >= 2);
            }

            EventAggregator.PublishOnUIThreadAsync(new MessForGenericTestDataReport(MessageActions.LoadGraphSideMenu, this, hasData, _testSide));
        }

        private void ToggleSelection(object sender, RoutedEventArgs e)
        {
            if (TestResults == null)
            {
                if (!TryGetResults()) return;
            }

            // With no results there is nothing to recalculate.
            if (!TestResults.Any()) return;

            // The first toggle events after a fill are swallowed, one per valid result counted in
            // _toggleStartCounter. When the grid binds, each checkbox whose row is already Valid
            // raises Checked, and those events must not persist anything or trigger a
            // recalculation.
            if (_toggleStartCounter > 0)
            {
                _toggleStartCounter--;
                return;
            }

            // We cannot check the value sent from the click earlier, because we need to check the state of ALL checked radiobuttons.

            // Update the saved row if the radiobutton toggled.
            var toggleButton = sender as ToggleButton;
            if (toggleButton != null)
            {
                var rowview = toggleButton.DataContext as DataRowView;
                if (rowview == null) return;
                var row = rowview.Row;
                if (row != null)
                {
                    if (row.RowState != DataRowState.Detached)
                    {
                        // Summary and separator rows hold null at index 0. A toggle on them saves
                        // nothing and skips the recalculation.
                        if ((row.ItemArray[0] as DynamicStrengthTestResult) == null)
                        {
                            return; // New empty line, nothing to save
                        }

                        // First update the selection in the dbase.
                        var toggleResult = (DynamicStrengthTestResult) row.ItemArray[0];
                        IoC.Get<IAppDataManager>().Persist(toggleResult);
                    }
                    else
                        return;
                }
            }

            var tst = Data as DynamicStrengthTest;

            // Recalculate Force, velocity and 1RM
            if (tst.TestType.TestTypeId == TypeOfTest.Max && tst.ProtocolStep.Template.LoadType == TestLoadType.ForceVelocity)
            {
                var bw = tst.UsedWeight;
                var bwi = tst.ProtocolStep.Template.BodyWeightIncluded;

                var mass = new MassConverter();
                mass.Convert(tst.ExternalLoad, null, null, null);

                var vf = new List<Point>();
                var vl = new List<Point>();

                // Only valid repetitions of this control's side feed the fit.
                foreach (var o in TestResults.Where(t => t.Valid && t.Side == _testSide))
                {
                    vf.Add(new Point(o.ConcentricVelocityAverage, o.ConcentricForceAverage));
                    vl.Add(new Point(o.ConcentricVelocityAverage, o.ConcentricLoadAverage));
                }

                double[] f, l;
                double slopef;

                double vf0 = ForceVelocity.CalculateCoeffsF(vf, out f, out slopef);
                double correlation = f[3];

                // The load fit gets an extra point at velocity vf0 with zero load. It is removed
                // afterwards so vl again holds only measured repetitions.
                vl.Insert(0, new Point(vf0, 0));
                ForceVelocity.CalculateCoeffsL(vl, out l);
                vl.RemoveAt(0);

                double fatm0, loadm0, load, force, power;
                ForceVelocity.OneRepMax(f, l, vf0, out loadm0, out fatm0, bw, bwi, out load, out force, out power);

                var values = new double[]
                {
                    correlation, slopef,
                    load, force, fatm0, loadm0, power
                };

                // The seven summary rows sit at the bottom of the table, so they are walked upward
                // from the last row. The values array must list them bottom-up: CorrelationCoeff,
                // StrengthSpeedFactor, 1RM at total load, 1RM at external load, atTotalLoad,
                // atExternalLoad, MaxPower.
                var count = dataTable.Rows.Count-1; // Last index
                var i = 0;
                for (int row = count; row > count - 7; row--)
                {
                    var r = dataTable.Rows[row];
                    // A NaN result is written as 0 rather than shown as NaN.
                    if (double.IsNaN(values[i]))
                        values[i] = 0;

                    // Index 2 is the value cell of each summary row, with the label in 1 and the
                    // unit in 3. Correlation gets 4 decimals. The speed factor, both 1RM rows and
                    // MaxPower get 1. The rows at count-4 and count-5 get 0.
                    if(row == count)
                        r[2] = Math.Round(values[i],4);
                    else if (row == count-1 || row == count-2 || row == count-3 || row == count -6 )
                        r[2] = Math.Round(values[i], 1);
                    else 
                        r[2] = Math.Round(values[i], 0);
                    i++;
                }

                // The message carries the valid results of both sides, unlike the fit above.
                var message = new GenericMessage(MessageActions.RecalculateData, Data, TestResults.Where(t => t.Valid).Cast<ITestResult>().ToArray());

                _eventAggrigator.PublishOnUIThreadAsync(message);

                // Publish the results data done here...
                EnableGraph();
                return;
            }

            // Recalculate the test Muscle Endurance main values
            if (Condition == TestConditionCode.MuscleFunction)
            {
                // The results are recalculated before their values are read below.
                tst.CalculateResults();

                // The order here must match the summary rows read bottom-up. The first three
                // values fill the Frequency row, the next three fill the TotalPower row, and the
                // last four fill one row each. MaxDisplacement, TotalTime and NumberOfReps are not
                // guarded against NaN.
                var col = new[]
                {
                    double.IsNaN(tst.Frequency)?0:tst.Frequency,
                    double.IsNaN(tst.FatigueWRep)?0:tst.FatigueWRep,
                    double.IsNaN(tst.FatiguePRep)?0:tst.FatiguePRep,
                    double.IsNaN(tst.TotalPower)?0:tst.TotalPower,
                    double.IsNaN(tst.FatigueWs)?0:tst.FatigueWs,
                    double.IsNaN(tst.FatiguePs)?0:tst.FatiguePs,

                    double.IsNaN(tst.TotalWork)?0:tst.TotalWork,
                    tst.MaxDisplacement,
                    tst.TotalTime,
                    tst.NumberOfReps
                };

                var count = dataTable.Rows.Count-1; // Last index
                
                var k = 0;
                var l = 0;
                // This rewrites the six bottom rows of the endurance summary, from Frequency
                // upward to NumberOfReps. Column 13 holds each row's value and columns 25 and 28
                // hold the fatigue figures. So the bottom two rows take three entries of col each,
                // and the others take one.
                for (int row = count; row > count - 6; row--)
                { 
                    var r = dataTable.Rows[row];
                    if (row == count)
                    {
                        r[13] = Math.Round((double) col[k],2);
                        k++;
                        r[25] = Math.Round((double)col[k],1);
                        k++;

                        r[28] = Math.Round((double)col[k],1);
                    }
                    else if (row == count - 1)
                    {
                        r[13] = Math.Round((double)col[k],1);
                        k++;
                        r[25] = Math.Round((double)col[k],1);
                        k++;
                        r[28] = Math.Round((double)col[k],1);
                    }
                    else
                    {
                        // Here l sets the decimals as well as stepping through the rows. TotalWork
                        // gets 0, MaxDisplacement 1, TotalTime 2 and NumberOfReps 3, matching col
                        // entries 6 to 9.
                        r[13] = Math.Round((double) col[k],l);
                        l++;
                    }
                    // Every row advances k once more. The bottom row therefore consumes col[0..2],
                    // the next row col[3..5], and each row after that one entry from col[6]
                    // onward.
                    k++;
                }

                // averages (last ten).
                var averages = dataTable.Rows[count - 7];
                averages[16] = Math.Round(tst.AvgAPcon, 0);
                averages[17] = Math.Round(tst.AvgAFcon, 0);
                averages[18] = Math.Round(tst.AvgAVcon, 2);
                averages[19] = Math.Round(tst.AvgAecon, 1);
                averages[20] = Math.Round(tst.AvgpVcon, 2);
                averages[21] = Math.Round(tst.AvgtpVcon, 0);
                averages[22] = Math.Round(tst.AvgPp, 0);
                averages[23] = Math.Round(tst.AvgtPp, 0);
                averages[24] = Math.Round(tst.AvgAprVcon, 2);
                averages[25] = Math.Round(tst.AvgDcon, 1);
                averages[26] = Math.Round(tst.Avgtcon, 2);
                averages[27] = Math.Round(tst.AvgAPecc, 0);
                averages[28] = Math.Round(tst.AvgAFecc, 0);
                averages[29] = Math.Round(tst.AvgAVecc, 2);
                averages[30] = Math.Round(tst.AvgDecc, 1);
                averages[31] = Math.Round(tst.Avgtecc, 2);


                var message = new GenericMessage(MessageActions.SaveFatigue, Data);
                _eventAggrigator.PublishOnUIThreadAsync(message);
            }
        }

        private bool TryGetResults()
        {
            if (TestResults == null)
            {
                TestResults = new EditableList<DynamicStrengthTestResult>();
            }

            // Find all checked rows.
            foreach (var row in dataTable.Rows.Cast<DataRow>().Where(t => t["Select"] is DynamicStrengthTestResult))
            {
                // Found checked row.
                var res = (DynamicStrengthTestResult) row["Select"];

                TestResults.Add(res);

                // When the control has no Data, it is taken from the first result found.
                if (Data == null)
                    Data = res.Test;

            }
            return TestResults.Any();
        }

        protected override void Initialize(Object sender, RoutedEventArgs routedEventArgs)
        {
            
            // Once the table has columns it is not filled again here; later refreshes go through
            // UpdateTableData.
            if (dataTable != null && dataTable.Columns.Count > 0) return;
            var stopwatch = new Stopwatch();
            stopwatch.Start();
            if (sender != null)
            {
                Initialize();
            }

            FillInData();
            stopwatch.Stop();
            IoC.Get<LoggingInterceptor>().Logger.InfoFormat("DST table filled inn. It took {0} sec.", stopwatch.Elapsed.Milliseconds);
            
        }

        protected void FillInData()
        {
            var testToShow = Data as DynamicStrengthTest;
            if (testToShow == null) return;
            Template = testToShow.ProtocolStep.Template;
            // With no results, the grid keeps its previous source and TestResults stays as it was.
            if (!testToShow.Results.Any()) return;

            // The counter is reset on every fill, because the checkboxes of the new view bind
            // afresh.
            _toggleStartCounter = testToShow.Results.Cast<DynamicStrengthTestResult>().Count(t => t.Valid && t.Side == _testSide);

            TestResults = new List<DynamicStrengthTestResult>();

            IsForceVelocity = testToShow.ProtocolStep.Template.LoadType == TestLoadType.ForceVelocity;

            var bw = testToShow.UsedWeight;
            // firstStart is the earliest start over both sides, so times on each side count from
            // the first repetition of the whole test.
            var firstStart = testToShow.Results.Cast<DynamicStrengthTestResult>().ToList().OrderBy(t => t.Start).ToList().First().Start;

            // Force–velocity rows are ordered by external load and all others by start time. In
            // force–velocity tests the Rep numbers therefore follow load, not chronology.
            var results = Template.LoadType == TestLoadType.ForceVelocity
                              ? testToShow.Results.Cast<DynamicStrengthTestResult>().Where(
                                  t => t.Side == _testSide).OrderBy(t => t.ExternalLoad).ToList()
                              : testToShow.Results.Cast<DynamicStrengthTestResult>().Where(
                                  t => t.Side == _testSide).OrderBy(t => t.Start).ToList();

            dataTable = new DataTable();
            AddCommonColumns(ref dataTable);
            dataTable.Columns.Add("Rep", typeof(string));

            dataTable.Columns.Add("Time", typeof(string));
            dataTable.Columns.Add("TotLoad", typeof(string));
            dataTable.Columns.Add("ExtLoad", typeof(string));

            dataTable.Columns.Add("CPA", typeof(string));
            dataTable.Columns.Add("CFA", typeof(string));
            dataTable.Columns.Add("CVA", typeof(string));
            dataTable.Columns.Add("CEA", typeof(string));
            dataTable.Columns.Add("CPV", typeof(string));
            dataTable.Columns.Add("CTPV", typeof(string));

            dataTable.Columns.Add("CPP", typeof(string));
            dataTable.Columns.Add("CTPP", typeof(string));

            dataTable.Columns.Add("CAPRV", typeof(string));
            dataTable.Columns.Add("CD", typeof(string));

            dataTable.Columns.Add("CT", typeof(string));

            dataTable.Columns.Add("EPA", typeof(string));
            dataTable.Columns.Add("EFA", typeof(string));
            dataTable.Columns.Add("EVA", typeof(string));
            dataTable.Columns.Add("ED", typeof(string));
            dataTable.Columns.Add("ET", typeof(string));
           

            dataTable.Columns.Add("RawData", typeof(DynamicStrengthTestResult));
            dataTable.Columns.Add("RowId", typeof(string));


            for (int i = 0; i < results.Count; i++)
            {
                var res = results[i];
                TestResults.Add(res);
                // Example: Start 3500 with firstStart 1000 gives 2.5, shown as "2.50".
                var time = (res.Start - (double) firstStart)/1000;
                // BodyWeightIncluded acts as a percentage of body weight. A body weight of 80 with
                // 50 and an external load of 20 gives 40 + 20 = 60.
                var load = (bw*testToShow.ProtocolStep.Template.BodyWeightIncluded)/100 + res.ExternalLoad;
                Side = res.Side.ToString();
                var row = dataTable.NewRow();
                dataTable.Rows.Add(row);

                // FillCommonColumns returns the last index it filled. Each ++index below must
                // follow the Columns.Add order above.
                var index = FillCommonColumns(ref row, res, true);

                row[++index] = (i + 1);
                row[++index] = time.ToString("F2");
                row[++index] = load.ToString();
                row[++index] = res.ExternalLoad.ToString("F2");

                row[++index] = res.ConcentricPowerAverage.ToString("F0");
                row[++index] = res.ConcentricForceAverage.ToString("F0");
                row[++index] = res.ConcentricVelocityAverage.ToString("F2");
                row[++index] = res.ConcentricExplosiveAcceleration.ToString("F1");
                row[++index] = res.ConcentricVelocityPeak.ToString("F2");
                row[++index] = res.ConcentricTimeToPeakVelocity.ToString();

                row[++index] = res.PeakPower.ToString("F0");
                row[++index] = res.TimeToPeakPower.ToString();
                row[++index] = res.ConcentricMeanPropulsiveVelocity.ToString("F2");
                row[++index] = res.ConcentricDisplacement.ToString("F1");
                row[++index] = res.ConcentricTime.ToString("F2");

                row[++index] = res.EccentricPowerAverage.ToString("F0");
                row[++index] = res.EccentricForceAverage.ToString("F0");
                row[++index] = res.EccentricVelocityAverage.ToString("F2");
                row[++index] = res.EccentricDisplacement.ToString("F1");
                row[++index] = res.EccentricTime.ToString("F2");

                row[++index] = res;

                row[++index] = res.DynamicStrengthTestResultId.ToString();

                row.AcceptChanges();
            }

            DataGrid gridToFill = null;

            if(Condition == TestConditionCode.MuscleFunction)
            {
                gridToFill = MuscleEnduranceTestTable;

                SingleTestSuperHeader.Visibility = Visibility.Collapsed;
                DynamicStrengthTestTable.Visibility = Visibility.Collapsed;

                testToShow.CalculateResults();


                // In the averages row the label goes at index 12 and CPA starts at 16.
                // ToggleSelection finds this row at count-7 and writes indices 16 to 31 by
                // position, so these cells and the rows below must keep their order.
                dataTable.Rows.Add(new object[] // Averages...
                {
                    null,
                    "", "", "", "", "", "", "", "", "", "", "", // waste
                     Translation.TranslateString("Averages"), "", "", "", // waste
                    Math.Round(testToShow.AvgAPcon, 0), // CPA
                    Math.Round(testToShow.AvgAFcon, 0),// CFA
                    Math.Round(testToShow.AvgAVcon, 2), // CVA
                    Math.Round(testToShow.AvgAecon, 1), // CEA
                    Math.Round(testToShow.AvgpVcon, 2), //CPV
                    Math.Round(testToShow.AvgtpVcon, 0), //CTPV
                    Math.Round(testToShow.AvgPp, 0), //CPP
                    Math.Round(testToShow.AvgtPp, 0),// CTPP
                    Math.Round(testToShow.AvgAprVcon, 2), //CAPRV
                    Math.Round(testToShow.AvgDcon, 1),//CD
                    Math.Round(testToShow.Avgtcon, 2),
                    Math.Round(testToShow.AvgAPecc, 0), // EPA
                    Math.Round(testToShow.AvgAFecc, 0),// EFA
                    Math.Round(testToShow.AvgAVecc, 2), // EVA
                    Math.Round(testToShow.AvgDecc, 1),// ED
                    Math.Round(testToShow.Avgtecc, 2),// ET
                    null, 0
                })
                ;

                // Blank separator row. ToggleSelection rewrites the six rows after it bottom-up,
                // with the value in column 13 and the fatigue figures in 25 and 28.
                dataTable.Rows.Add(new object[] { null, "", "", "", "", "", "", "", "", "", "", // waste
                     "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", null, null});

                dataTable.Rows.Add(new object[] { null, "", "", "", "", "", "", "", "", "", "", "", // waste
                     Translation.TranslateString("NumberOfReps"), testToShow.NumberOfReps, "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", null, null});

                dataTable.Rows.Add(new object[] { null, "", "", "", "", "", "", "", "", "", "", "", // waste
                     Translation.TranslateString("TotalTime"), Math.Round(testToShow.TotalTime,2), "s", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", null, null});

                dataTable.Rows.Add(new object[] { null, "", "", "", "", "", "", "", "", "", "", "", // waste
                     Translation.TranslateString("MaxDisplacement"), Math.Round(testToShow.MaxDisplacement,1),"cm", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", null, null});

                // This row also carries the Fatigue heading at index 25, above the two fatigue
                // rows that follow.
                dataTable.Rows.Add(new object[] { null, "", "", "", "", "", "", "", "", "", "", "", // waste
                     Translation.TranslateString("TotalWork"), Math.Round(testToShow.TotalWork, 0), "Joule", "", "", "", "", "", "", "", "", "", "", Translation.TranslateString("Fatigue"), "", "", "", "", null, null});

                dataTable.Rows.Add(new object[] { null, "", "", "", "", "", "", "", "", "", "", "", // waste
                     Translation.TranslateString("TotalPower"), Math.Round(testToShow.TotalPower, 0), "Watt", "", "", "", "", "", "", "", "", "", "", Math.Round(testToShow.FatigueWs,1), "Watt/s","",  Math.Round(testToShow.FatiguePs,1), "%/s", null, null});

                dataTable.Rows.Add(new object[] { null, "", "", "", "", "", "", "", "", "", "", "", // waste
                     Translation.TranslateString("Frequency"), Math.Round(testToShow.Frequency, 2), "Hz", "", "", "", "", "", "", "", "", "", "", Math.Round(testToShow.FatigueWRep,1), "Watt/Rep","",  Math.Round(testToShow.FatiguePRep,1), "%/Rep", null, null});

            }
            else if (testToShow.TestType.TestTypeId == TypeOfTest.Max && testToShow.ProtocolStep.Template.LoadType == TestLoadType.ForceVelocity)
            {
                var bodyWeightIncluded = testToShow.ProtocolStep.Template.BodyWeightIncluded;

                var mass = new MassConverter();
                mass.Convert(testToShow.ExternalLoad, null, null, null);

                var vf = new List<Point>();
                var vl = new List<Point>();

                foreach (var drs in results.Where(t => t.Valid))
                {
                    vf.Add(new Point(drs.ConcentricVelocityAverage, drs.ConcentricForceAverage));
                    vl.Add(new Point(drs.ConcentricVelocityAverage, drs.ConcentricLoadAverage));
                }

                double[] f, l;
                double slopef;

                double vf0 = ForceVelocity.CalculateCoeffsF(vf, out f, out slopef);
                double correlation = f[3];

                vl.Insert(0, new Point(vf0, 0));
                ForceVelocity.CalculateCoeffsL(vl, out l);
                vl.RemoveAt(0);

                double fatm0, loadm0;
                double load, force, power;
                ForceVelocity.OneRepMax(f, l, vf0, out loadm0, out fatm0, bw, bodyWeightIncluded, out load, out force, out power);

                // Blank separator before the seven force–velocity summary rows. In those rows the
                // label goes in column 1, the value in 2 and the unit in 3, which are the cells
                // that Column2 to Column4 of the grid display. DataRowCollection.Add gives default
                // values to any columns beyond the values supplied.
                dataTable.Rows.Add(new object[]
                {
                    null,
                    "", "", "", "", "", "", "", "", "", "", // waste
                    "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", null, null
                });

                dataTable.Rows.Add(new object[]{null, Translation.TranslateString("MaxPower"), Math.Round(power,1),"W", "", "", "", "", "", "", "", "", 
                "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", null, null});

                dataTable.Rows.Add(new object[]{null, Translation.TranslateString("atExternalLoad"), Math.Round(loadm0,1),"Kg", "", "", "", "", "", "", "", "", 
                "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", null, null});

                dataTable.Rows.Add(new object[]{null, Translation.TranslateString("atTotalLoad"), Math.Round(fatm0,1),"Kg", "", "", "", "", "", "", "", "", 
                "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", null, null});

                dataTable.Rows.Add(new object[]{null, "1RM " + Translation.TranslateString("atExternalLoad"), Math.Round(force,1),"Kg", "", "", "", "", "", "", "", "", 
                "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", null, null});

                dataTable.Rows.Add(new object[]{null, "1RM " + Translation.TranslateString("atTotalLoad"), Math.Round(load,1), "Kg", "", "", "", "", "", "", "", "", 
                "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", null, null});

                dataTable.Rows.Add(new object[]{null, Translation.TranslateString("StrengthSpeedFactor"), slopef.ToString("f1"), "", "", "", "", "", "", "", "", "", 
                "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", null, null
                });

                dataTable.Rows.Add(new object[]{null, Translation.TranslateString("CorrelationCoeff"), correlation.ToString("F4"), "", "", "", "", "", "", "", "", "", 
                "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", null, null});


                // Publish the results data done here...
                EnableGraph();
            }

            // Every other condition, including force–velocity tests that are not of the Max type,
            // uses the single-test grid.
            if (Condition != TestConditionCode.MuscleFunction)
            {
                gridToFill = DynamicStrengthTestTable;

                MuscleEnduranceTestTable.Visibility = Visibility.Collapsed;
                EnduranceTestSuperHeader.Visibility = Visibility.Collapsed;
            }

            if (gridToFill.ItemsSource != null)
            {
                gridToFill.ItemsSource = null;
            }
            gridToFill.ItemsSource = dataTable.AsDataView();
        }

        protected override void UpdateTableData(ITestBase data)
        {
            // Update the table to reflect the selected Results.
            FillInData();

            // After the refill, SaveFatigue is published with the data passed in, not with Data.
            var message = new MessForGenericTestDataVm(MessageActions.SaveFatigue, data);
            IoC.Get<IEventAggregator>().PublishOnUIThreadAsync(message);

        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Helper Functions

        protected virtual void NotifyOnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region Control OVerwrites

        protected override void ReloadTest(ITestBase data)
        {
            UpdateTableData(data);
            base.ReloadTest(data);
        }

        protected override Tuple<ITestResult, ITestBase> CheckClickedMenuItem(MenuItem menuItem)
        {
            if (menuItem != null)
            {
                // In endurance tests the menu acts on the test's first result.
                if (Condition == TestConditionCode.MuscleFunction)
                {
                    if(Data != null && Data.Results.Any()) return new Tuple<ITestResult, ITestBase>(Data.Results.First(), Data);
                }
            }

            return base.CheckClickedMenuItem(menuItem);
        }
        #endregion

        public override void Dispose()
        {
            // LocalizeDictionary.Instance outlives this control, so the handler is removed here to
            // release the control.
            LocalizeDictionary.Instance.PropertyChanged -= OnCultureChanged;
            TestResults = null;
            if (dataTable != null)
            {
                dataTable.Dispose();
            }
            base.Dispose();
        }
    }
}
