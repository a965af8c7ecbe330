/*
 * Displays the stored results of one test as a report made of three parts: a header line about the
 * person and the test, a table control chosen by the test's runtime type, and buttons that export,
 * print, edit or close the report. The constructor creates the table control and routes its
 * TestTableAvailable event into RawDataAvailable. ExecuteCommand dispatches button clicks by their
 * Tag. Its Excel branch builds a Telerik workbook through ExportTableToSheet, AddHeaderRow,
 * AddGroupRow and AddDataRows, which hand the next free row index from one call to the next.
 * Messages from the Caliburn event aggregator update the F-V graph flags and the header, and
 * Dispose removes the event subscriptions and publishes a final graph update when needed.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Caliburn.Micro;
using Castle.Core.Internal;
using Castle.Core.Logging;
using Microsoft.Win32;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Data;
using Telerik.Windows.Documents.Spreadsheet.FormatProviders.OpenXml.Xlsx;
using Telerik.Windows.Documents.Spreadsheet.Model;
using Privivia.Interception;
using Privivia.ObdeRex.Controls.Tables;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Net.EventArgs;
using Privivia.ObdeRex.Domain.Interfaces.Template;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Shared;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Interfaces.TestResults;
using Privivia.ObdeRex.Controls;
using Privivia.ObdeRex.Domain.Interfaces.LicenseManager;
using Privivia.ObdeRex.Domain.Interfaces.Tests;
using MessageBox = Privivia.ObdeRex.Controls.MessageBox;
using MessageBoxResult = Privivia.ObdeRex.Controls.MessageBoxResult;

namespace Privivia.ObdeRex.Reports
{
    /// <summary>
    /// Interaction logic for GenericTestDataReport.xaml
    /// </summary>
    public partial class GenericTestDataReport : UserControl, IDisposable, INotifyPropertyChanged, IHandle<MessForGenericTestDataReport>
    {
        /// <summary>
        /// Signature of RawDataAvailable. When the RawData button raises it, the argument carries
        /// the first result of the test and the test itself in its Data property.
        /// </summary>
        public delegate void RawDataAvailableHandler(TestDataTableEventArgs testDataEventArgs);

        /// <summary>
        /// Raised through NotifyOnPropertyChanged by each bindable setter below, and by the lambda
        /// the constructor attaches to a ForceVelocityTestTableControl, which forwards that table's
        /// own property changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised by OnRawDataAvailable, both when a table control fires TestTableAvailable and
        /// when the RawData button is clicked. Nothing happens if no handler is attached.
        /// </summary>
        public event RawDataAvailableHandler RawDataAvailable;

        /// <summary>
        /// Type-specific table created once in the constructor. It stays null when the test matches
        /// none of the handled types, and ExecuteCommand then finds no grid and ignores every
        /// button.
        /// </summary>
        private TestTableControlBase _testTableControl;
        /// <summary>
        /// Side passed to the constructor. HandleAsync compares it with the side carried by F-V
        /// graph messages, so two reports for the same test but different sides react
        /// independently.
        /// </summary>
        private TestSide _testSide;
        /// <summary>
        /// Test shown in this report. The header, the Excel sheet and the published messages all
        /// read it, and Dispose sets it to null.
        /// </summary>
        public ITestBase Data;
        /// <summary>
        /// Changed only when a ChangeFvGraphState message names this report's test and side; the
        /// setter raises PropertyChanged for bindings.
        /// </summary>
        private bool _fvGraphEnabled;
        /// <summary>
        /// Collapsed by the constructor and made visible only for dynamic strength tests whose
        /// template load type is ExternalAndBodyWeight.
        /// </summary>
        private Visibility _fvGraphVisible;
        /// <summary>
        /// Tracks whether this report's results are in the F-V graph. The FvGraph button sends the
        /// negated value, and Dispose uses it to decide whether to withdraw the results.
        /// </summary>
        private bool _fvGraphSelected;
        private bool _testEditVisible = false;
        /// <summary>
        /// The services are resolved from the Caliburn IoC container in field initializers. These
        /// run before the constructor body, so the aggregator is already available for the
        /// subscription on the constructor's first lines.
        /// </summary>
        private IEventAggregator _eventAggregator = IoC.Get<IEventAggregator>();
        private ILicenseChecker _licenseChecker = IoC.Get<ILicenseChecker>();
        private ILogger _log = IoC.Get<LoggingInterceptor>().Logger;

        /// <summary>
        /// Read-only access to the table built in the constructor. ExecuteCommand reads the grids
        /// and the person and test values for the spreadsheet from it.
        /// </summary>
        public TestTableControlBase TestTableControl
        {
            get { return _testTableControl; }
        }

        /// <summary>
        /// Each setter raises PropertyChanged with a literal property name. If a property is
        /// renamed, the string must change with it, or bindings stop refreshing.
        /// </summary>
        public bool FvGraphEnabled
        {
            get { return _fvGraphEnabled; }
            set
            {
                _fvGraphEnabled = value;
                NotifyOnPropertyChanged("FvGraphEnabled");
            }
        }

        public Visibility FvGraphVisible
        {
            get { return _fvGraphVisible; }
            set
            {
                _fvGraphVisible = value;
                NotifyOnPropertyChanged("FvGraphVisible");

            }
        }

        public bool FvGraphSelected
        {
            get { return _fvGraphSelected; }
            set
            {
                _fvGraphSelected = value;
                NotifyOnPropertyChanged("FvGraphSelected");
            }
        }

        public bool TestEditVisible
        {
            get { return _testEditVisible; }
            set
            {
                _testEditVisible = value;
                NotifyOnPropertyChanged("TestEditVisible");
            }
        }

        /// <summary>
        /// Builds the report for one test. It subscribes for messages, hides the PDF and CSV
        /// buttons, writes the generic header, and then tests the runtime type of data in a fixed
        /// order to create the matching table control. testSide defaults to Unknown and is passed
        /// on only to the jump and force-velocity tables.
        /// </summary>
        public GenericTestDataReport(ITestBase data, TestSide testSide = TestSide.Unknown)
        {
            InitializeComponent();
            // Subscribing on the UI thread lets HandleAsync set bound properties and
            // ReportHeader.Text directly, without dispatching.
            _eventAggregator.SubscribeOnUIThread(this);
            FvGraphVisible = Visibility.Collapsed;
            // Data must be assigned before UpdateHeader runs, because UpdateHeader reads
            // Data.CollectionId to compare it with the test passed in.
            Data = data;
            _testSide = testSide;
            // Both buttons start collapsed for every test type, and no branch below makes them
            // visible again.
            Pdf.Visibility = Visibility.Collapsed;
            CSV.Visibility = Visibility.Collapsed;
            // Writes the generic header. The speed test branch below may replace it or add to it.
            UpdateHeader(data);

            // The type checks run in order, so a test class that derives from more than one of
            // these types gets the table of the first match.
            if (data is JumpTest)
            {
                // The table's TestTableAvailable is routed to OnRawDataAvailable, so subscribers
                // of this report receive the table's data through RawDataAvailable. Dispose
                // removes the handler again.
                _testTableControl = new JumpTestTableControl(data, testSide);
                (_testTableControl as JumpTestTableControl).TestTableAvailable += OnRawDataAvailable;

                // Clearing first removes whatever the XAML placed in the stack, so the stack then
                // holds only the new table.
                DataTableStack.Children.Clear();
                DataTableStack.Children.Add(TestTableControl);
            }
            else if (data is DynamicStrengthTest)
            {
                // Show the F-V graph for tests with external load and body weight
                if ((data as TestBase).ProtocolStep.Template.LoadType == TestLoadType.ExternalAndBodyWeight)
                {
                    FvGraphVisible = Visibility.Visible;
                }
                    
                // Force-velocity tables also receive the side, which HandleAsync later compares
                // with the side named in graph messages.
                _testTableControl = new ForceVelocityTestTableControl(data, testSide);
                (_testTableControl as ForceVelocityTestTableControl).TestTableAvailable += OnRawDataAvailable;
                (_testTableControl as ForceVelocityTestTableControl).PropertyChanged += (sender, args) =>
                {
                    // Re-raises each property change of the table under the same name. A binding
                    // on this control to a property with that name therefore refreshes when the
                    // table changes it.
                    NotifyOnPropertyChanged(args.PropertyName);
                };

                DataTableStack.Children.Clear();
                DataTableStack.Children.Add(TestTableControl);
            }
            else if (data is SpeedTest)
            {
                // Speed tables are created without a side; the header below depends on the
                // template's condition.
                _testTableControl = new SpeedTestTableControl(data);
                (_testTableControl as SpeedTestTableControl).TestTableAvailable += OnRawDataAvailable;

                var speedData = data as SpeedTest;
                var template = speedData.ProtocolStep.Template;
                var condition = template.Condition.TestConditionId;

                // For every speed condition except speed gates, the header from UpdateHeader is
                // replaced by name, description and long date. Speed gates keep the detailed gates
                // header built there.
                if (condition != TestConditionCode.SpeedGatesTest)
                {
                    ReportHeader.Text = string.Format("{0} | {1} | {2}", speedData.Person.Name, speedData.Description, speedData.Taken.ToLongDateString());
                }

                // The four Dyna conditions rebuild the header once more, without the date at
                // first. Optional parts are appended and the date is added last. For example, name
                // N, description D and max velocity "2.5" give "N | D | Personal max velocity: 2.5
                // m/s | " followed by the date.
                if (condition == TestConditionCode.DynaMaxSpeed
                    || condition == TestConditionCode.DynaMaxPower
                    || condition == TestConditionCode.DynaTestPower
                    || condition == TestConditionCode.DynaTestSpeed)
                {
                    ReportHeader.Text = string.Format("{0} | {1}", speedData.Person.Name, speedData.Description);
                    // Personal max velocity is shown for the two Dyna test conditions, or whenever
                    // the template uses velocity control.
                    var pullingLoadIsVisible = condition == TestConditionCode.DynaTestPower
                                               || condition == TestConditionCode.DynaTestSpeed;

                    bool selectableLoad = template.DynaSelectableLoad;
                    bool isVelocityControl = template.DynaVelocityControl;

                    if (pullingLoadIsVisible || isVelocityControl)
                    {
                        // GetProperty returns strings. A null or empty value leaves its part out
                        // of the header.
                        var maxVelocity = speedData.GetProperty("MaxVelocity");
                        if (!string.IsNullOrEmpty(maxVelocity))
                        {
                            ReportHeader.Text +=  string.Format(" | Personal max velocity: {0} m/s", maxVelocity);
                        }
                    }
                    
                    if (isVelocityControl || selectableLoad)
                    {
                        var startLoadK = speedData.GetProperty("StartLoadK");
                        var startLoadP = speedData.GetProperty("StartLoadP");
                        if (!string.IsNullOrEmpty(startLoadK))
                        {
                            // Only the kilogram value decides whether the load part is shown, so
                            // an empty percentage still prints as "kg =  % of BW".
                            ReportHeader.Text += " | Load: " + startLoadK + " kg = " + startLoadP + " % of BW";
                        }
                    }
                    
                    if (isVelocityControl)
                    {
                        var maxVelLoadK = speedData.GetProperty("MaxVelLoadK");
                        var maxVelLoadP = speedData.GetProperty("MaxVelLoadP");

                        if (!string.IsNullOrEmpty(maxVelLoadK))
                        {
                            // Shown only for velocity-controlled templates, after the start load
                            // part.
                            ReportHeader.Text += " | Load at max velocity: " + maxVelLoadK + " kg = " + maxVelLoadP + " % of BW";
                        }
                    }
                    // The date closes every Dyna header, whichever optional parts were added
                    // before it.
                    ReportHeader.Text += string.Format(" | {0}",speedData.Taken.ToLongDateString());
                }
                else
                {
                    // Speed tests outside the Dyna group keep the header chosen above and append
                    // the pulling load. It is left out when it is empty or the exact string "0"; a
                    // value such as "0.0" is still shown.
                    var pullingLoad = speedData.GetProperty("PullingLoad");
                    if (!string.IsNullOrEmpty(pullingLoad) && pullingLoad != "0")
                    {
                        ReportHeader.Text += string.Format(" | Pulling load: {0} kg", pullingLoad);
                    }
                }

                DataTableStack.Children.Clear();
                DataTableStack.Children.Add(TestTableControl);
            }
            else if (data is ManualTest)
            {
                _testTableControl = new ManualTestTableControl(data);
                (_testTableControl as ManualTestTableControl).TestTableAvailable += OnRawDataAvailable;
                DataTableStack.Children.Clear();
                DataTableStack.Children.Add(TestTableControl);
            }
            else if (data is PosturalSwayTest)
            {
                _testTableControl = new PosturalSwayTestTableControl(data, false);
                (_testTableControl as PosturalSwayTestTableControl).TestTableAvailable += OnRawDataAvailable;
                DataTableStack.Children.Clear();
                DataTableStack.Children.Add(TestTableControl);
                CSV.Visibility = Visibility.Collapsed;
                Pdf.Visibility = Visibility.Collapsed;
            }
            else if (data is RunningEconomyTest)
            {
                _testTableControl = new RunningEconomyTestTableControl(data);
                (_testTableControl as RunningEconomyTestTableControl).TestTableAvailable += OnRawDataAvailable;
                DataTableStack.Children.Clear();
                DataTableStack.Children.Add(TestTableControl);
            }
            else if (data is GaitPhasesTest)
            {
                _testTableControl = new GaitPhaseTableControl(data);
                (_testTableControl as GaitPhaseTableControl).TestTableAvailable += OnRawDataAvailable;
                DataTableStack.Children.Clear();
                DataTableStack.Children.Add(TestTableControl);
                CSV.Visibility = Visibility.Collapsed;
                Pdf.Visibility = Visibility.Collapsed;
            }
            else if (data is TappingTest)
            {
                _testTableControl = new TappingTestTableControl(data);
                (_testTableControl as TappingTestTableControl).TestTableAvailable += OnRawDataAvailable;
                DataTableStack.Children.Clear();
                DataTableStack.Children.Add(TestTableControl);
            }
            else if (data is IsometricStrengthTest)
            {
                _testTableControl = new IsometricTestTableControl(data);
                (_testTableControl as IsometricTestTableControl).TestTableAvailable += OnRawDataAvailable;
                DataTableStack.Children.Clear();
                DataTableStack.Children.Add(TestTableControl);
            }
            else if (data is PolingTest)
            {
                _testTableControl = new PolingTestTableControl(data);
                (_testTableControl as PolingTestTableControl).TestTableAvailable += OnRawDataAvailable;
                DataTableStack.Children.Clear();
                DataTableStack.Children.Add(TestTableControl);
            }
            else if (data is JointFlexibilityTest)
            {
                _testTableControl = new JointFlexibilityTestTableControl(data);
                (_testTableControl as JointFlexibilityTestTableControl).TestTableAvailable += OnRawDataAvailable;
                DataTableStack.Children.Clear();
                DataTableStack.Children.Add(TestTableControl);
            }
        }

        /// <summary>
        /// Handler for all button clicks in the Test UserControl
        /// </summary>
        private void ExecuteCommand(object sender, RoutedEventArgs e)
        {
            // Ignores a null sender. The button's Tag names the command and is matched against the
            // string cases of the switch below.
            if (sender == null)
                return;
            var type = (sender as Button).Tag;
            // Collects the grids of the current table. Index 0 is always the main grid. Postural
            // sway and gait phase tables add two more grids at indexes 1 and 2, and the Excel
            // branch reads those by position.
            var testList = new List<RadGridView>();

            if (TestTableControl is JumpTestTableControl)
            {
                var jump = TestTableControl as JumpTestTableControl;

                testList.Add(jump.DataGridTable);
            }

            else if (TestTableControl is ForceVelocityTestTableControl)
            {
                var forceVelocity = TestTableControl as ForceVelocityTestTableControl;

                testList.Add(forceVelocity.DataGridTable);
            }
            else if (TestTableControl is TappingTestTableControl)
            {
                var tapping = TestTableControl as TappingTestTableControl;

                testList.Add(tapping.DataGridTable);
            }
            else if (TestTableControl is IsometricTestTableControl)
            {
                var isometric = TestTableControl as IsometricTestTableControl;

                testList.Add(isometric.DataGridTable);
            }                
            else if (TestTableControl is SpeedTestTableControl)
            {
                var speed = TestTableControl as SpeedTestTableControl;

                testList.Add(speed.DataGridTable);
            }
            else if (TestTableControl is RunningEconomyTestTableControl)
            {
                var rnnTest = TestTableControl as RunningEconomyTestTableControl;

                testList.Add(rnnTest.DataGridTable);
            }                
            else if (TestTableControl is PolingTestTableControl)
            {
                var poling = TestTableControl as PolingTestTableControl;

                testList.Add(poling.DataGridTable);
            }
            else if (TestTableControl is PosturalSwayTestTableControl)
            {
                // Order matters here: the Excel branch exports index 1 as the one-dimensional
                // table and index 2 as the frequency-domain table.
                var ps = TestTableControl as PosturalSwayTestTableControl;

                testList.Add(ps.DataGridTable);
                testList.Add(ps.OneDimDataGridTable);
                testList.Add(ps.FftDomainDataGridTable);
            }
            else if (TestTableControl is GaitPhaseTableControl)
            {
                var gpTest = TestTableControl as GaitPhaseTableControl;

                // The symmetry grid must stay at index 1 and the complete list at index 2, to
                // match the titles the Excel branch writes.
                testList.Add(gpTest.DataGridTable);
                testList.Add(gpTest.SymmetryDataGridTable);
                testList.Add(gpTest.CompleteListDataGridTable);
            }
            else if (TestTableControl is ManualTestTableControl)
            {
                var manualTest = TestTableControl as ManualTestTableControl;

                testList.Add(manualTest.DataGridTable);
            }
            else if (TestTableControl is JointFlexibilityTestTableControl)
            {
                var jointFlexibility = TestTableControl as JointFlexibilityTestTableControl;

                testList.Add(jointFlexibility.DataGridTable);
            }

            // With no grid found, every command is ignored, including Close and CloudExport.
            if(!testList.Any())
                return;

            switch (type)
            {
                case "Print":
                    // Print only publishes a request, and only for gait phase and postural sway
                    // tests. For other types this case does nothing.
                    if (Data is GaitPhasesTest)
                    {
                        var ev = new MessForGenericTestDataVm(MessageActions.PrintGaitPhasesTest, Data);
                        _eventAggregator.PublishOnUIThreadAsync(ev);
                    }
                    else if (Data is PosturalSwayTest)
                    {
                        var ev = new MessForGenericTestDataVm(MessageActions.PrintPosturalSwayTest, Data);
                        _eventAggregator.PublishOnUIThreadAsync(ev);
                    }
                    break;

                case "Excel":
                    // Excel export builds a workbook from the main grid plus type-specific label
                    // rows, asks for a file name and writes the file in xlsx format.
                    RadGridView mainRadGrid = testList[0];
                    // condition is the template's Code string. It is compared below with
                    // Constants.SeriesTestConditions and with literals such as "END", "RJ" and
                    // "H".
                    var condition = (Data as TestBase).ProtocolStep.Template.Condition.Code;
                    var workbook = new Workbook();
                    var worksheet = workbook.Worksheets.Add();
                    // Turning off the workbook history avoids recording undo steps for the many
                    // cell writes that follow.
                    workbook.History.IsEnabled = false;
                    // The sheet is named after the test time. Colons are replaced because Excel
                    // does not accept them in sheet names, so "14:05" becomes "14_05". The time
                    // format depends on the current culture.
                    var sheetName = Data.Taken.ToShortTimeString();
                    sheetName = sheetName.Replace(":", "_");
                    worksheet.Name = sheetName;
                    // Only visible bound columns are exported, in their on-screen order. Some
                    // branches below drop columns by position, which assumes enough columns are
                    // left to remove.
                    var columns =
                        mainRadGrid.Columns.OfType<GridViewBoundColumnBase>()
                            .Where(c => c.IsVisible)
                            .OrderBy(c => c.DisplayIndex)
                            .ToList();
                    // currentRow is the next free sheet row. Every block written below advances
                    // it.
                    int currentRow = 0;
                    // Series conditions get a seven-row person block in rows 0 to 6. Other
                    // conditions get a two-row block. In both cases the value column is
                    // left-aligned, and labels are in column 0.
                    if (Constants.SeriesTestConditions.Contains(condition)) // fill header info
                    {
                        worksheet.Cells[0, 0].SetValue("Name: ");
                        worksheet.Cells[1, 0].SetValue("Gender: ");
                        worksheet.Cells[2, 0].SetValue("Age: ");
                        worksheet.Cells[3, 0].SetValue("Body weight: ");
                        worksheet.Cells[4, 0].SetValue("Exercise: ");
                        worksheet.Cells[5, 0].SetValue("Condition: ");
                        worksheet.Cells[6, 0].SetValue("Date/Time: ");
                        worksheet.Cells[0, 1].SetValue(TestTableControl.PersonName);
                        worksheet.Cells[1, 1].SetValue(TestTableControl.Gender.ToString());
                        worksheet.Cells[2, 1].SetValue(TestTableControl.Age);
                        worksheet.Cells[3, 1].SetValue(TestTableControl.BodyWeight);
                        // The unit goes in its own column, so the weight cell holds only the
                        // value.
                        worksheet.Cells[3, 2].SetValue("Kg");
                        worksheet.Cells[4, 1].SetValue(TestTableControl.Exercise);
                        worksheet.Cells[5, 1].SetValue(TestTableControl.ConditionString);
                        worksheet.Cells[6, 1].SetValue(string.Format("{0}   {1}", TestTableControl.Date, TestTableControl.ExecTime));
                        worksheet.Cells[0, 1, 6, 1].SetHorizontalAlignment(RadHorizontalAlignment.Left);
                        currentRow += 7;
                    }
                    else // test conditions
                    {
                        worksheet.Cells[0, 0].SetValue("Name: ");
                        worksheet.Cells[1, 0].SetValue("Body weight: ");
                        worksheet.Cells[0, 1].SetValue(TestTableControl.PersonName);
                        worksheet.Cells[1, 1].SetValue(TestTableControl.BodyWeight);
                        worksheet.Cells[1, 2].SetValue("Kg");
                        worksheet.Cells[0, 1, 1, 1].SetHorizontalAlignment(RadHorizontalAlignment.Left);
                        currentRow += 2;
                    }


                    // Dynamic strength tests get five labelled rows and one blank row, then the
                    // table. Its border block starts at the header row.
                    if (Data is DynamicStrengthTest)
                    {
                        worksheet.Cells[currentRow, 0].SetValue("Side: ");
                        worksheet.Cells[currentRow + 1, 0].SetValue("Percentage of body weight: ");
                        worksheet.Cells[currentRow + 2, 0].SetValue("Total load: ");
                        worksheet.Cells[currentRow + 3, 0].SetValue("External load: ");
                        worksheet.Cells[currentRow + 4, 0].SetValue("Comment: ");
                        worksheet.Cells[currentRow, 1].SetValue(TestTableControl.Side);
                        // Missing load values are written as "0" instead of an empty cell.
                        worksheet.Cells[currentRow + 1, 1].SetValue(TestTableControl.PercentOfBw ?? "0");
                        worksheet.Cells[currentRow + 2, 1].SetValue(TestTableControl.TotalLoad ?? "0");
                        worksheet.Cells[currentRow + 3, 1].SetValue(TestTableControl.ExternalLoad == null ? "0" : TestTableControl.ExternalLoad);
                        worksheet.Cells[currentRow + 4, 1].SetValue(TestTableControl.Comment);
                        worksheet.Cells[currentRow, 1, currentRow + 4, 1].SetHorizontalAlignment(RadHorizontalAlignment.Left);

                        // Five label rows plus one blank row.
                        currentRow += 6;

                        // Always drops the first exported column, and also the last two unless the
                        // condition is "END". With 8 visible columns this leaves 7 for END and 5
                        // otherwise.
                        columns.RemoveAt(0);
                        if (condition != "END")
                        {
                            columns.RemoveAt(columns.Count - 1); columns.RemoveAt(columns.Count - 1);
                        }
                        //BBorder
                        int startCurrentRow = currentRow;
                        // Turns on headers on the live grid, so ExportTableToSheet writes a header
                        // row. The setting stays on the grid shown on screen afterwards.
                        mainRadGrid.ShowColumnFooters = true;
                        mainRadGrid.ShowColumnHeaders = true;
                        // ExportTableToSheet returns the row after the last one written, so
                        // endCurrentRow is the last table row and the border block covers the
                        // header and data rows.
                        currentRow = ExportTableToSheet(worksheet, mainRadGrid, columns, currentRow);
                        int endCurrentRow = currentRow - 1;
                        // Thin DodgerBlue line used for every border of the exported table.
                        var cucabsg =
                            new ThemableColor(Color.FromArgb(Colors.DodgerBlue.A, Colors.DodgerBlue.R,
                                Colors.DodgerBlue.G, Colors.DodgerBlue.B));
                        var cbased = new CellBorder(CellBorderStyle.Thin, cucabsg);

                        // The first six border slots of CellBorders get the line. The last two are
                        // passed as null and are left unset.
                        var cellBorders = new CellBorders(cbased, cbased, cbased, cbased, cbased, cbased, null, null);
                        worksheet.Cells[startCurrentRow, 0, endCurrentRow, columns.Count - 1].SetBorders(cellBorders);
                        // Auto-fits only the columns the table occupies.
                        worksheet.Columns[0, columns.Count - 1].AutoFitWidth();
                    }
                    else if (Data is JumpTest)
                    {
                        worksheet.Cells[currentRow, 0].SetValue("Side: ");
                        worksheet.Cells[currentRow + 1, 0].SetValue("Comment: ");
                        worksheet.Cells[currentRow, 1].SetValue(TestTableControl.Side);
                        worksheet.Cells[currentRow + 1, 1].SetValue(TestTableControl.Comment);
                        // Side and comment rows, then one blank row.
                        currentRow += 3;

                        // For the "RJ" and "H" conditions only the first column is dropped. Every
                        // other jump condition drops the last two columns.
                        if (condition == "RJ"
                            || condition == "H")
                        {
                            columns.RemoveAt(0);
                        }
                        else
                        {
                            columns.RemoveAt(columns.Count - 1); columns.RemoveAt(columns.Count - 1);
                        }

                        //BBorder
                        int startCurrentRow = currentRow;

                        // A temporary grid receives only the rows to export. A row is kept if its
                        // "Select" cell is not a JumpTestResult, or if it is one marked Valid, so
                        // invalid jump results are left out. Every item must be a DataRow, or Cast
                        // throws.
                        var jumpDataSource = new RadGridView();
                        foreach (DataRow dataRow in
                            mainRadGrid.Items.Cast<DataRow>().Where(t => !(t["Select"] is JumpTestResult)
                                                                || ((JumpTestResult)t["Select"]).Valid))
                        {
                            jumpDataSource.Items.Add(dataRow);

                        }
                        // Setting ShowColumnHeaders on the temporary grid makes ExportTableToSheet
                        // write a header row for it.
                        jumpDataSource.ShowColumnFooters = true;
                        jumpDataSource.ShowColumnHeaders = true;
                        currentRow = ExportTableToSheet(worksheet, jumpDataSource, columns, currentRow);

                        int endCurrentRow = currentRow - 1;
                        var cucabsg =
                            new ThemableColor(Color.FromArgb(Colors.DodgerBlue.A, Colors.DodgerBlue.R,
                                Colors.DodgerBlue.G, Colors.DodgerBlue.B));
                        var cbased = new CellBorder(CellBorderStyle.Thin, cucabsg);

                        var cellBorders = new CellBorders(cbased, cbased, cbased, cbased, cbased, cbased, null, null);
                        worksheet.Cells[startCurrentRow, 0, endCurrentRow, columns.Count - 1].SetBorders(cellBorders);
                        worksheet.Columns[0, columns.Count - 1].AutoFitWidth();
                    }
                    else if (Data is IsometricStrengthTest)
                    {
                        worksheet.Cells[currentRow, 0].SetValue("Side: ");
                        worksheet.Cells[currentRow + 1, 0].SetValue("Comment: ");
                        worksheet.Cells[currentRow, 1].SetValue(TestTableControl.Side);
                        worksheet.Cells[currentRow + 1, 1].SetValue(TestTableControl.Comment);
                        currentRow += 3;

                        // Isometric tests always drop the last two columns. The live grid is
                        // exported with its current header setting.
                        columns.RemoveAt(columns.Count - 1); columns.RemoveAt(columns.Count - 1);


                        //BBorder
                        int startCurrentRow = currentRow;

                        currentRow = ExportTableToSheet(worksheet, mainRadGrid, columns, currentRow);
                        int endCurrentRow = currentRow - 1;
                        var cucabsg =
                            new ThemableColor(Color.FromArgb(Colors.DodgerBlue.A, Colors.DodgerBlue.R,
                                Colors.DodgerBlue.G, Colors.DodgerBlue.B));
                        var cbased = new CellBorder(CellBorderStyle.Thin, cucabsg);

                        var cellBorders = new CellBorders(cbased, cbased, cbased, cbased, cbased, cbased, null, null);
                        worksheet.Cells[startCurrentRow, 0, endCurrentRow, columns.Count - 1].SetBorders(cellBorders);
                        worksheet.Columns[0, columns.Count - 1].AutoFitWidth();
                    }
                    else if (Data is RunningEconomyTest)
                    {
                        
                        // Running economy keeps every visible column and exports the live grid
                        // under a comment row.
                        worksheet.Cells[currentRow, 0].SetValue("Comment: ");
                        worksheet.Cells[currentRow, 1].SetValue(TestTableControl.Comment);
                        currentRow += 2;

                        //BBorder
                        int startCurrentRow = currentRow;

                        currentRow = ExportTableToSheet(worksheet, mainRadGrid, columns, currentRow);
                        int endCurrentRow = currentRow - 1;
                        var cucabsg =
                            new ThemableColor(Color.FromArgb(Colors.DodgerBlue.A, Colors.DodgerBlue.R,
                                Colors.DodgerBlue.G, Colors.DodgerBlue.B));
                        var cbased = new CellBorder(CellBorderStyle.Thin, cucabsg);

                        var cellBorders = new CellBorders(cbased, cbased, cbased, cbased, cbased, cbased, null, null);
                        worksheet.Cells[startCurrentRow, 0, endCurrentRow, columns.Count - 1].SetBorders(cellBorders);
                        worksheet.Columns[0, columns.Count - 1].AutoFitWidth();
                    }
                    else if (Data is GaitPhasesTest)
                    {
                        // Gait phase export writes three tables. Each sits under a title row, with
                        // a blank row between tables, and all share one border style.
                        var dataTable1 = testList[1];
                        var dataTable2 = testList[2];
                        // colCount tracks the widest of the three tables, so the final
                        // AutoFitWidth covers every used column. For example, widths of 5, 3 and 7
                        // fit columns 0 to 6.
                        int colCount = columns.Count;
                        worksheet.Cells[currentRow, 0].SetValue("Comment: ");
                        worksheet.Cells[currentRow, 1].SetValue(TestTableControl.Comment);
                        currentRow += 2;
                        //List Column
                        worksheet.Cells[currentRow, 0].SetValue("Temporal Gait Measures");
                        currentRow += 1;
                        int startCurrentRow = currentRow;
                        currentRow = ExportTableToSheet(worksheet, mainRadGrid, columns, currentRow);
                        int endCurrentRow = currentRow - 1;

                        var cucabsg =
                            new ThemableColor(Color.FromArgb(Colors.DodgerBlue.A, Colors.DodgerBlue.R,
                                Colors.DodgerBlue.G, Colors.DodgerBlue.B));
                        var cbased = new CellBorder(CellBorderStyle.Thin, cucabsg);

                        var cellBorders = new CellBorders(cbased, cbased, cbased, cbased, cbased, cbased, null, null);
                        worksheet.Cells[startCurrentRow, 0, endCurrentRow, columns.Count - 1].SetBorders(cellBorders);
                        // The column list is rebuilt from the second grid, so each table is
                        // exported with its own visible columns.
                        columns = dataTable1.Columns.OfType<GridViewBoundColumnBase>().Where(c => c.IsVisible).OrderBy(c => c.DisplayIndex).ToList();
                        //List Column
                        if (colCount < columns.Count)
                        {
                            colCount = columns.Count;
                        }
                        currentRow += 1;
                        worksheet.Cells[currentRow, 0].SetValue("Gait Symmetry Measures");
                        currentRow += 1;
                        startCurrentRow = currentRow;
                        currentRow = ExportTableToSheet(worksheet, dataTable1, columns, currentRow);
                        endCurrentRow = currentRow - 1;
                        worksheet.Cells[startCurrentRow, 0, endCurrentRow, columns.Count - 1].SetBorders(cellBorders);

                        // The third grid's visible columns replace the list in the same way before
                        // its block is written.
                        columns = dataTable2.Columns.OfType<GridViewBoundColumnBase>().Where(c => c.IsVisible).OrderBy(c => c.DisplayIndex).ToList();
                        //List Column
                        if (colCount < columns.Count)
                        {
                            colCount = columns.Count;
                        }
                        currentRow += 1;
                        worksheet.Cells[currentRow, 0].SetValue("Complete List Of Gait Phases");
                        currentRow += 1;
                        startCurrentRow = currentRow;
                        currentRow = ExportTableToSheet(worksheet, dataTable2, columns, currentRow);
                        endCurrentRow = currentRow - 1;
                        worksheet.Cells[startCurrentRow, 0, endCurrentRow, columns.Count - 1].SetBorders(cellBorders);
                        // Fits the widest table's span rather than the last table's width.
                        worksheet.Columns[0, colCount - 1].AutoFitWidth();
                    }
                        
                    else if (Data is PosturalSwayTest)
                    {
                        // Postural sway uses the same three-table layout as gait phases, with its
                        // own section titles and the same shared border.
                        var dataTable1 = testList[1];
                        var dataTable2 = testList[2];
                        int colCount = columns.Count;
                        worksheet.Cells[currentRow, 0].SetValue("Comment: ");
                        worksheet.Cells[currentRow, 1].SetValue(TestTableControl.Comment);
                        currentRow += 2;
                        //List Column
                        worksheet.Cells[currentRow, 0].SetValue("2-Dimentional parameters");
                        currentRow += 1;
                        int startCurrentRow = currentRow;
                        currentRow = ExportTableToSheet(worksheet, mainRadGrid, columns, currentRow);
                        int endCurrentRow = currentRow - 1;
                        var cucabsg =
                            new ThemableColor(Color.FromArgb(Colors.DodgerBlue.A, Colors.DodgerBlue.R,
                                Colors.DodgerBlue.G, Colors.DodgerBlue.B));
                        var cbased = new CellBorder(CellBorderStyle.Thin, cucabsg);

                        var cellBorders = new CellBorders(cbased, cbased, cbased, cbased, cbased, cbased, null, null);
                        worksheet.Cells[startCurrentRow, 0, endCurrentRow, columns.Count - 1].SetBorders(cellBorders);
                        columns = dataTable1.Columns.OfType<GridViewBoundColumnBase>().Where(c => c.IsVisible).OrderBy(c => c.DisplayIndex).ToList();
                        //List Column
                        if (colCount < columns.Count)
                            colCount = columns.Count;
                        currentRow += 1;
                        worksheet.Cells[currentRow, 0].SetValue("1-Dimentional parameters");
                        currentRow += 1;
                        startCurrentRow = currentRow;
                        currentRow = ExportTableToSheet(worksheet, dataTable1, columns, currentRow);
                        endCurrentRow = currentRow - 1;
                        worksheet.Cells[startCurrentRow, 0, endCurrentRow, columns.Count - 1].SetBorders(cellBorders);

                        columns = dataTable2.Columns.OfType<GridViewBoundColumnBase>().Where(c => c.IsVisible).OrderBy(c => c.DisplayIndex).ToList();
                        //List Column
                        if (colCount < columns.Count)
                        {
                            colCount = columns.Count;
                        }
                        currentRow += 1;
                        worksheet.Cells[currentRow, 0].SetValue("Frequency domain parameters");
                        currentRow += 1;
                        startCurrentRow = currentRow;
                        currentRow = ExportTableToSheet(worksheet, dataTable2, columns, currentRow);
                        endCurrentRow = currentRow - 1;
                        worksheet.Cells[startCurrentRow, 0, endCurrentRow, columns.Count - 1].SetBorders(cellBorders);
                        worksheet.Columns[0, colCount - 1].AutoFitWidth();
                    }
                    else if (Data is SpeedTest)
                    {
                        // Speed tests write optional label rows, each as label, value and unit,
                        // before the comment row.
                        var speedTest = Data as SpeedTest;
                        var template = speedTest.ProtocolStep.Template;
                        var testCondition = template.Condition.TestConditionId;

                        // The Dyna conditions follow the same visibility rules as the
                        // constructor's header. Here, though, the code reads the "StartLoad" and
                        // "MaxVelLoad" properties instead of their K and P variants.
                        if (testCondition == TestConditionCode.DynaMaxSpeed
                            || testCondition == TestConditionCode.DynaMaxPower
                            || testCondition == TestConditionCode.DynaTestPower
                            || testCondition == TestConditionCode.DynaTestSpeed)
                        {
                            bool pullingLoadIsVisible = testCondition == TestConditionCode.DynaTestPower
                                                        || testCondition == TestConditionCode.DynaTestSpeed;
                            bool selectableLoad = template.DynaSelectableLoad;
                            bool isVelocityControl = template.DynaVelocityControl;

                            // currRow remembers where these rows start. Alignment is applied only
                            // if at least one row was written; for example, two rows starting at 9
                            // give the range 9 to 10.
                            int currRow = currentRow;

                            if (pullingLoadIsVisible || isVelocityControl)
                            {
                                var maxVelocity = speedTest.GetProperty("MaxVelocity");
                                if (!string.IsNullOrEmpty(maxVelocity))
                                {
                                    worksheet.Cells[currentRow, 0].SetValue("Personal max velocity:");
                                    worksheet.Cells[currentRow, 1].SetValue(maxVelocity);
                                    worksheet.Cells[currentRow, 2].SetValue("m/s");
                                    currentRow++;
                                }
                            }
                            if (isVelocityControl || selectableLoad)
                            {
                                var startLoad = speedTest.GetProperty("StartLoad");
                                if (!string.IsNullOrEmpty(startLoad))
                                {
                                    worksheet.Cells[currentRow, 0].SetValue("Load:");
                                    worksheet.Cells[currentRow, 1].SetValue(startLoad);
                                    worksheet.Cells[currentRow, 2].SetValue("Kg");
                                    currentRow++;
                                }
                            }
                            if (isVelocityControl)
                            {
                                var maxVelLoad = speedTest.GetProperty("MaxVelLoad");

                                if (!string.IsNullOrEmpty(maxVelLoad))
                                {
                                    worksheet.Cells[currentRow, 0].SetValue("Load on max velocity:");
                                    worksheet.Cells[currentRow, 1].SetValue(maxVelLoad);
                                    worksheet.Cells[currentRow, 2].SetValue("Kg");
                                    currentRow++;
                                }
                            }
                            if (currRow != currentRow)
                            {
                                worksheet.Cells[currRow, 1, currentRow - 1, 1].SetHorizontalAlignment(RadHorizontalAlignment.Left);
                            }
                        }
                        else
                        {
                            // PullingLoad is parsed as a float. A value that cannot be parsed
                            // yields 0 and is skipped. A positive value is truncated toward zero,
                            // so "12.7" is written as 12.
                            var pullingLoad = speedTest.GetProperty("PullingLoad");
                            if (!string.IsNullOrEmpty(pullingLoad))
                            {
                                float pullingLoadF;
                                float.TryParse(pullingLoad, out pullingLoadF);

                                if (pullingLoadF > 0)
                                {
                                    worksheet.Cells[currentRow, 0].SetValue("Pulling load:");
                                    worksheet.Cells[currentRow, 1].SetValue((int)pullingLoadF);
                                    worksheet.Cells[currentRow, 2].SetValue("Kg");
                                    currentRow++;
                                }
                            }
                        }
                        // The comment row and one blank row come after the optional rows, so the
                        // table follows directly below.
                        worksheet.Cells[currentRow, 0].SetValue("Comment: ");
                        worksheet.Cells[currentRow, 1].SetValue(TestTableControl.Comment);
                        currentRow += 2;

                        //BBorder
                        int startCurrentRow = currentRow;

                        currentRow = ExportTableToSheet(worksheet, mainRadGrid, columns, currentRow);
                        int endCurrentRow = currentRow - 1;

                        var cucabsg =
                            new ThemableColor(Color.FromArgb(Colors.DodgerBlue.A, Colors.DodgerBlue.R,
                                Colors.DodgerBlue.G, Colors.DodgerBlue.B));
                        var cbased = new CellBorder(CellBorderStyle.Thin, cucabsg);

                        var cellBorders = new CellBorders(cbased, cbased, cbased, cbased, cbased, cbased, null, null);
                        worksheet.Cells[startCurrentRow, 0, endCurrentRow, columns.Count - 1].SetBorders(cellBorders);

                        worksheet.Columns[0, columns.Count - 1].AutoFitWidth();
                    }
                    else if (Data is TappingTest)
                    {

                        // Tapping tests: comment row, blank row, then the main grid with all its
                        // visible columns.
                        worksheet.Cells[currentRow, 0].SetValue("Comment: ");
                        worksheet.Cells[currentRow, 1].SetValue(TestTableControl.Comment);
                        currentRow += 2;

                        //BBorder
                        int startCurrentRow = currentRow;

                        currentRow = ExportTableToSheet(worksheet, mainRadGrid, columns, currentRow);
                        int endCurrentRow = currentRow - 1;
                        var cucabsg =
                            new ThemableColor(Color.FromArgb(Colors.DodgerBlue.A, Colors.DodgerBlue.R,
                                Colors.DodgerBlue.G, Colors.DodgerBlue.B));
                        var cbased = new CellBorder(CellBorderStyle.Thin, cucabsg);

                        var cellBorders = new CellBorders(cbased, cbased, cbased, cbased, cbased, cbased, null, null);
                        worksheet.Cells[startCurrentRow, 0, endCurrentRow, columns.Count - 1].SetBorders(cellBorders);

                        worksheet.Columns[0, columns.Count - 1].AutoFitWidth();
                    }
                    else if (Data is ManualTest)
                    {
                        // Manual tests use the same comment-then-table layout as tapping tests.
                        worksheet.Cells[currentRow, 0].SetValue("Comment: ");
                        worksheet.Cells[currentRow, 1].SetValue(TestTableControl.Comment);
                        currentRow += 2;

                        //BBorder
                        int startCurrentRow = currentRow;

                        currentRow = ExportTableToSheet(worksheet, mainRadGrid, columns, currentRow);

                        int endCurrentRow = currentRow - 1;
                        var cucabsg =
                            new ThemableColor(Color.FromArgb(Colors.DodgerBlue.A, Colors.DodgerBlue.R,
                                Colors.DodgerBlue.G, Colors.DodgerBlue.B));
                        var cbased = new CellBorder(CellBorderStyle.Thin, cucabsg);

                        var cellBorders = new CellBorders(cbased, cbased, cbased, cbased, cbased, cbased, null, null);
                        worksheet.Cells[startCurrentRow, 0, endCurrentRow, columns.Count - 1].SetBorders(cellBorders);
                        worksheet.Columns[0, columns.Count - 1].AutoFitWidth();
                    }
                    // Reached for every test type. Types without a branch above, such as poling or
                    // joint flexibility, get a workbook holding only the person rows.
                    var workbookProvider = new XlsxFormatProvider();
                    if (workbookProvider == null)
                    {
                        return;
                    }

                    // The provider's first supported extension is used to build the dialog filter,
                    // giving for example "Xlsx files|*.xlsx|All files (*.*)|*.*".
                    var ext = workbookProvider.SupportedExtensions.First();
                    var sfd = new SaveFileDialog
                    {
                        Filter = string.Format("{0} files|*{1}|All files (*.*)|*.*", "Xlsx", ext)
                    };

                    // ShowDialog returns a nullable bool. Only an explicit confirmation writes the
                    // file; cancelling drops the workbook.
                    if ( sfd.ShowDialog() == true)
                    {
                        // The stream is disposed before the user is asked about opening the file,
                        // so the file is fully written and no longer held when Excel starts.
                        using (var stream = sfd.OpenFile())
                        {
                            workbookProvider.Export(workbook, stream);
                        }
                        if (MessageBox.Show("Open file", "Do you want to open file in excel?") == MessageBoxResult.Ok)
                        {
                            // Process.Start with a file path opens the file in the program
                            // associated with its extension.
                            Process.Start(sfd.FileName);
                        }

                    }
                    break;

                case "Excel_old":
                {
                    break;
                }
                // Exports the main grid only. Any exception is caught and its message is shown, so
                // it never reaches the button's caller.
                case "CSV":
                    try
                    {
                        testList[0].ToCsv();
                    }
                    catch (Exception exception)
                    {
                        MessageBox.Show(exception.Message.ToString(CultureInfo.InvariantCulture));
                        
                    }
                    break;

                case "Pdf":
                    {
                        break;
                    }
                case "RawData":
                {
                    // Leaves the method early when the report has already been disposed and Data
                    // is null.
                    if(Data == null)
                        return;
                    // Raises RawDataAvailable with the first result, or with null when the test
                    // has no results. The test itself travels in the Data property.
                    var rawData = (Data as TestBase).Results.Any() ? (Data as TestBase).Results[0] : null;
                    OnRawDataAvailable(new TestDataTableEventArgs(rawData) { Data = Data });
                    break;
                }
                case "FvGraph":
                {
                    if(Data == null)
                        return;
                    // Sends the valid results of the force-velocity table with the negated
                    // FvGraphSelected. FvGraphSelected is not changed here; it changes only when
                    // HandleAsync receives UpdateFvGraphTestSelect.
                    var validResults =
                        (TestTableControl as ForceVelocityTestTableControl).TestResults.Where(t => t.Valid).
                            ToList();
                    _eventAggregator.PublishOnUIThreadAsync(new MessForGenericTestDataVm(MessageActions.UpdateFvGraph,
                        new object[] {validResults, !FvGraphSelected}));
                    break;
                }
                case "TestEdit":
                    // Edit is delegated to the table control, whatever its type.
                    TestTableControl.EditSequentialTest();
                    break;
                case "CloudExport":

                    // Cloud export publishes a one-element list holding this report's test.
                    var genMes = new GenericMessage(MessageActions.CloudExportStart, new List<ITestBase> { Data });
                    _eventAggregator.PublishOnUIThreadAsync(genMes);

                    break;
                case "Close":
                    if(Data == null)
                        return;
                    // Publishes a request to remove the test from its collection. This control
                    // does not dispose itself here.
                    _eventAggregator.PublishOnUIThreadAsync(new GenericMessage(MessageActions.CleanDataFromCollection, new object[] { Data }));
                    break;
            }
        }

        /// <summary>
        /// Writes one grid into the sheet starting at rowIndex and returns the next free row. For
        /// example, with headers on and four ungrouped items starting at row 9, the header goes in
        /// row 9, the data in rows 10 to 13, and 14 is returned.
        /// </summary>
        private int ExportTableToSheet(Worksheet worksheet, RadGridView mainRadGrid, IList<GridViewBoundColumnBase> columns, int rowIndex)
        {
            if (mainRadGrid.ShowColumnHeaders)
            {
                // The header is shifted right by the number of group descriptors, so its cells
                // line up with the indented data of grouped rows.
                AddHeaderRow(worksheet, mainRadGrid.GroupDescriptors.Count, rowIndex, columns);
                rowIndex++;
            }

            // A non-null Groups collection means the grid is grouped. Each top-level group is then
            // written recursively, and every call returns the row after its block.
            if (mainRadGrid.Items.Groups != null)
            {
                for (int i = 0; i < mainRadGrid.Items.Groups.Count; i++)
                {
                    var queryableGroup = (QueryableCollectionViewGroup)mainRadGrid.Items.Groups[i];
                    rowIndex = AddGroupRow(worksheet, rowIndex, mainRadGrid.GroupDescriptors.Count, queryableGroup, columns);
                }
            }
            else
            {
                // Ungrouped rows start at column 0, and the row index moves past one row per item.
                AddDataRows(worksheet, rowIndex, 0, mainRadGrid.Items, columns);
                rowIndex += mainRadGrid.Items.Count;
            }
            return rowIndex;
        }

        /// <summary>
        /// Writes column captions starting after the group indent cells and fills the whole row
        /// light blue from column 0. For example, 2 descriptors and 5 columns put text in columns 2
        /// to 6 and fill columns 0 to 6.
        /// </summary>
        private void AddHeaderRow(Worksheet worksheet, int numberOfGroupDescriptors, int rowIndex, IList<GridViewBoundColumnBase> columns)
        {
            int columnIndex = numberOfGroupDescriptors;

            for (int columnIterator = 0; columnIterator < columns.Count; ++columnIterator)
            {
                string value = string.Empty;
                // Headers given as a TextBlock export their Text. Any other header object is
                // written through ToString.
                if (columns[columnIterator].Header is TextBlock)
                {
                    value = (columns[columnIterator].Header as TextBlock).Text;
                }
                else
                {
                    value = columns[columnIterator].Header.ToString();
                }

                worksheet.Cells[rowIndex, columnIndex + columnIterator].SetValue(value);
            }

            var globalFill = new PatternFill(PatternType.Solid, Colors.LightSkyBlue, Colors.Transparent);
            worksheet.Cells[rowIndex, 0, rowIndex, numberOfGroupDescriptors + columns.Count - 1].SetFill(globalFill);
        }

        /// <summary>
        /// Writes one group as a merged caption row at its nesting depth. It then writes its
        /// subgroups recursively, or its items one column further right, and returns the row after
        /// the group.
        /// </summary>
        private int AddGroupRow(Worksheet worksheet, int rowIndex, int numberOfIndentCells, QueryableCollectionViewGroup group, IList<GridViewBoundColumnBase> columns)
        {
            int startColumnIndex = GetGroupLevel(group);

            // The merged caption runs from the group's depth to the same last column as the header
            // row, so nested captions are indented by one cell per level.
            var range = worksheet.Cells[rowIndex, startColumnIndex, rowIndex, numberOfIndentCells + columns.Count - 1];
            range.Merge();

            var backgroundPatternFill = new PatternFill(PatternType.Solid, Colors.LightSkyBlue, Colors.Transparent);
            range.SetFill(backgroundPatternFill);

            // A null group key produces an empty caption rather than failing.
            string value = group.Key == null ? string.Empty : group.Key.ToString();

            range.SetValue(value);

            range.SetHorizontalAlignment(RadHorizontalAlignment.Left);

            rowIndex++;

            // Items of a leaf group start one column right of its caption. With one group
            // descriptor, a top-level caption starts at column 0 and its items at column 1, in
            // line with the header shifted by one.
            startColumnIndex++;

            if (group.HasSubgroups)
            {
                foreach (QueryableCollectionViewGroup subgroup in group.Subgroups)
                {
                    rowIndex = AddGroupRow(worksheet, rowIndex, numberOfIndentCells, subgroup, columns);
                }
            }
            else
            {
                AddDataRows(worksheet, rowIndex, startColumnIndex, group.Items, columns);
                // Moves the row index past all of the leaf group's items.
                rowIndex += group.Items.Count;
            }

            return rowIndex;
        }

        /// <summary>
        /// Writes items row by row from startRowIndex. Each column's GetValueForItem gives the cell
        /// value, converted with ToString, and null becomes an empty string.
        /// </summary>
        private void AddDataRows(Worksheet worksheet, int startRowIndex, int startColumnIndex, IList items, IList<GridViewBoundColumnBase> columns)
        {
            for (int i = 0; i < items.Count; ++i)
            {
                for (int j = 0; j < columns.Count; ++j)
                {
                    var value = columns[j].GetValueForItem(items[i]);
                    var rowIndex = startRowIndex + i;
                    var columnIndex = startColumnIndex + j;

                    worksheet.Cells[rowIndex, columnIndex].SetValue(value == null ? string.Empty : value.ToString());
                }
            }

            // Fills the written block white from column 0, including the indent cells left of
            // grouped data.
            var globalFill = new PatternFill(PatternType.Solid, Colors.White, Colors.Transparent);
            worksheet.Cells[startRowIndex, 0, startRowIndex + items.Count - 1, startColumnIndex + columns.Count - 1].SetFill(globalFill);
        }

        /// <summary>
        /// Counts the ParentGroup links up to the root. A top-level group is level 0 and its
        /// subgroups are level 1.
        /// </summary>
        private int GetGroupLevel(IGroup group)
        {
            int level = 0;
            IGroup currentGroup = group.ParentGroup;

            while (currentGroup != null)
            {
                level++;
                currentGroup = currentGroup.ParentGroup;
            }

            return level;
        }

        /// <summary>
        /// Builds the header text from the person's name, PID and FID, then adds test-specific
        /// parts. A test whose CollectionId differs from Data's is ignored.
        /// </summary>
        private void UpdateHeader(ITestBase test)
        {
            if (Data.CollectionId != test.CollectionId)
                return;

            var template = test.ProtocolStep.Template;
            var condition = template.Condition.TestConditionId;
            var person = test.Person;

            var header = string.Empty;
            if (!person.Name.IsNullOrEmpty())
            {
                header = person.Name + "";
            }

            // Without a name, the PID part begins with a space instead of the separator, giving "
            // PID: 17". The FID part follows the same rule.
            if (!person.Pid.IsNullOrEmpty())
            {
                if (!header.IsNullOrEmpty())
                {
                    header = header + " | PID: " + person.Pid;
                }
                else
                {
                    header = header + " PID: " + person.Pid;
                }
            }

            if (!person.Fid.IsNullOrEmpty())
            {
                if (!header.IsNullOrEmpty())
                {
                    header = header + " | FID: " + person.Fid;
                }
                else
                {
                    header = header + " FID: " + person.Fid;
                }
            }

            // Jump tests with the repetitive jump or height conditions also show the test side
            // between description and date.
            if (test is JumpTest
                && (condition == TestConditionCode.RepetitiveJumpTest || condition == TestConditionCode.HeightTest))
            {
                header = header + " | " + test.Description + " | " + test.TestSide + " | " + test.Taken.ToLongDateString();
            }
            else if (condition == TestConditionCode.StaticStrengthTest)
            {
                var totalLoad = test.UsedWeight;
                var extLoad = test.ExternalLoad;
                var percBwIncl = test.ProtocolStep.Template.BodyWeightIncluded;
                // Total load is UsedWeight times the body weight percentage over 100, plus the
                // external load. For example, 80 at 50 percent plus 20 gives 60 kg.
                var totalL = totalLoad * percBwIncl / 100f + extLoad;
                header = header +
                         String.Format(" | {0} | {1} | External load: {2}kg | Perc. of bw inc.: {3}% | Total load: {4}kg | {5}", test.Description, test.TestSide, extLoad, percBwIncl, totalL, test.Taken.ToLongDateString());
            }
            else if (condition == TestConditionCode.SpeedGatesTest)
            {
                int rateOfGates;
                // If a template property cannot be parsed, TryParse leaves 0 in the variable, so
                // missing values print as 0.
                int.TryParse(template.GetProperty("Gates"), out rateOfGates);
                int restTime;
                int.TryParse(template.GetProperty("RestTime"), out restTime);
                int shuttleRuns;
                int.TryParse(template.GetProperty("ShuttleRuns"), out shuttleRuns);
                int distance = 0;

                string rateOfGateStr = "";

                // With 1 gate, the distance is runs times lap length, so 4 runs of 20 m give 80 m.
                // With 2 gates, TotalDistance is used directly. Any other value leaves the gate
                // text empty and the distance 0.
                switch (rateOfGates)
                {
                    case 1:
                        rateOfGateStr = "Gates: Single";
                        int shuttleLapLength;
                        int.TryParse(template.GetProperty("ShuttleLapLength"), out shuttleLapLength);
                        distance = shuttleRuns * shuttleLapLength;
                        break;
                    case 2: 
                        rateOfGateStr = "Gates: Dual";
                        int totalDistance;
                        int.TryParse(template.GetProperty("TotalDistance"), out totalDistance);
                        distance = totalDistance;
                        break;
                }

                string restTimeText = string.Format("Rest Time: {0}sec", restTime);
                string shuttleRunsNumberText = string.Format("Number of Runs: {0}", shuttleRuns);
                string distanceText = string.Format("Total Distance: {0}m", distance);


                // Total time is the sum of IntervalTime over all results. Cast requires every
                // result to be a SpeedTestResult.
                double execTime = test.Results.Cast<SpeedTestResult>().Sum(t => t.IntervalTime);
                
                header = header + " | " + test.Description + " | " + rateOfGateStr + " | " + restTimeText + " | " + shuttleRunsNumberText + " | " + distanceText;

                // Total time is added only when it is positive. It is formatted with the invariant
                // culture, so the decimal separator is a point, as in "Total Time: 12.5sec".
                if (execTime > 0.0)
                {
                    string execTimeText = "Total Time: " + execTime.ToString(CultureInfo.InvariantCulture) + "sec";
                    header = header + " | " + execTimeText;
                }
                
                header = header + " | " + test.Taken.ToLongDateString();
            }
            else
                header = header + " | " + test.Description + " | " + test.Taken.ToLongDateString();

            // Replaces any earlier header text in full, so the speed test additions made in the
            // constructor are lost when UpdateTest rebuilds it.
            ReportHeader.Text = header;
        }

        protected virtual void OnRawDataAvailable(TestDataTableEventArgs testdataeventargs)
        {
            // Copying the delegate to a local means the null check and the call see the same
            // handler list, even if a handler is removed in between.
            RawDataAvailableHandler handler = RawDataAvailable;
            if (handler != null) handler(testdataeventargs);
        }

        protected virtual void NotifyOnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// message.Parameters is an object array whose layout depends on Action. Each case reads it
        /// by position. The method finishes without awaiting anything.
        /// </summary>
        public async Task HandleAsync(MessForGenericTestDataReport message, CancellationToken cancellationToken)
        {
            ITestBase test;
            switch (message.Action)
            {
                case MessageActions.ChangeFvGraphState:
                    {
                        // ChangeFvGraphState holds the table at [0], the flag at [1] and the side
                        // at [2]. Messages for other table types are dropped before the side is
                        // read. The flag is applied only when test id and side match this report
                        // and Data is not null.
                        var tableControl = ((object[]) message.Parameters)[0];
                        var val = (bool)((object[])message.Parameters)[1];
                        if (!(tableControl is ForceVelocityTestTableControl))
                            break;

                        var testSide = (TestSide) ((object[]) message.Parameters)[2];
                        test = (tableControl as ForceVelocityTestTableControl).Data;

                        if (Data == null || (test as TestBase).TestId != (Data as TestBase).TestId || _testSide != testSide)
                        {
                            break;
                        }
                        FvGraphEnabled = val;
                        break;
                    }
                case MessageActions.UpdateFvGraphTestSelect:
                    {
                        // UpdateFvGraphTestSelect holds the test at [0] and an options array at
                        // [1]. The side at [2] is read only when DynaTestSelected is absent; when
                        // it is present, every open report applies the change without the id and
                        // side check.
                        test = ((object[]) message.Parameters)[0] as ITestBase;
                        var resultOptions = ((object[]) message.Parameters)[1] as FvGraphOptions[];

                        if (resultOptions.All(t => t != FvGraphOptions.DynaTestSelected))
                        {
                            var testSide = (TestSide)((object[])message.Parameters)[2];
                            if ((test as TestBase).TestId != (Data as TestBase).TestId || _testSide != testSide)
                            {
                                break;
                            }
                        }

                        // The first of UpdateFvGraph or DeleteResultFromFvGraph in the array
                        // decides the flag. If neither is present, FirstOrDefault yields the
                        // enum's default value.
                        switch (resultOptions.FirstOrDefault(t => t == FvGraphOptions.UpdateFvGraph
                        || t == FvGraphOptions.DeleteResultFromFvGraph))
                        {
                            case FvGraphOptions.UpdateFvGraph:
                                FvGraphSelected = true;
                                break;
                            case FvGraphOptions.DeleteResultFromFvGraph:
                                FvGraphSelected = false;
                                break;
                        }

                        break;
                    }
                case MessageActions.UpdateTest:
                    // Compares by reference, so only the exact test instance shown here refreshes
                    // the header.
                    test = ((object[])message.Parameters)[0] as ITestBase;
                    if (Data == test)
                        UpdateHeader(test);
                    break;
            }
        }

        /// <summary>
        /// Removes the TestTableAvailable handlers, clears the stack, leaves the aggregator and
        /// drops the service references, after which HandleAsync gets no more messages.
        /// Force-velocity tables whose results are in the graph first publish those valid results
        /// with false.
        /// </summary>
        public void Dispose()
        {
            if (TestTableControl is ForceVelocityTestTableControl)
            {
                (TestTableControl as ForceVelocityTestTableControl).TestTableAvailable -= OnRawDataAvailable;
                if ((TestTableControl as ForceVelocityTestTableControl).TestResults != null)
                {
                    var validResults =
                        (TestTableControl as ForceVelocityTestTableControl).TestResults.Where(t => t.Valid).ToList();
                    // The withdrawal message is sent only when FvGraphSelected is true, so results
                    // never added to the graph trigger no message.
                    if (FvGraphSelected)
                    {
                        _eventAggregator.PublishOnUIThreadAsync(new MessForGenericTestDataVm(MessageActions.UpdateFvGraph,
                            new object[] {validResults, false}));
                    }
                } 
            }
            else if (TestTableControl is IsometricTestTableControl)
            {
                (TestTableControl as IsometricTestTableControl).TestTableAvailable -= OnRawDataAvailable;
            }
            else if (TestTableControl is SpeedTestTableControl)
            {
                (TestTableControl as SpeedTestTableControl).TestTableAvailable -= OnRawDataAvailable;
            }
            else if (TestTableControl is JumpTestTableControl)
            {
                (TestTableControl as JumpTestTableControl).TestTableAvailable -= OnRawDataAvailable;
            }
            else if (TestTableControl is TappingTestTableControl)
            {
                (TestTableControl as TappingTestTableControl).TestTableAvailable -= OnRawDataAvailable;
            }
            else if (TestTableControl is RunningEconomyTestTableControl)
            {
                (TestTableControl as RunningEconomyTestTableControl).TestTableAvailable -= OnRawDataAvailable;
            }
            else if (TestTableControl is PosturalSwayTestTableControl)
            {
                (TestTableControl as PosturalSwayTestTableControl).TestTableAvailable -= OnRawDataAvailable;
            }

            // Data and the table are cleared only after the handlers above are removed, because
            // those checks read TestTableControl.
            Data = null;
            _testTableControl = null;

            // Unsubscribes again for every table type found in the stack. Removing a handler that
            // is not attached has no effect, so a control handled in both passes is unaffected.
            foreach (var child in DataTableStack.Children)
            {
                if (child is ForceVelocityTestTableControl)
                {
                    (child as ForceVelocityTestTableControl).TestTableAvailable -= OnRawDataAvailable;
                }

                else if (child is JumpTestTableControl)
                {
                    (child as JumpTestTableControl).TestTableAvailable -= OnRawDataAvailable;
                }

                else if (child is SpeedTestTableControl)
                {
                    (child as SpeedTestTableControl).TestTableAvailable -= OnRawDataAvailable;
                }

                else if (child is IsometricTestTableControl)
                {
                    (child as IsometricTestTableControl).TestTableAvailable -= OnRawDataAvailable;
                }

                else if (child is TappingTestTableControl)
                {
                    (child as TappingTestTableControl).TestTableAvailable -= OnRawDataAvailable;
                }

                else if (child is RunningEconomyTestTableControl)
                {
                    (child as RunningEconomyTestTableControl).TestTableAvailable -= OnRawDataAvailable;
                }

                else if (child is PosturalSwayTestTableControl)
                {
                    (child as PosturalSwayTestTableControl).TestTableAvailable -= OnRawDataAvailable;
                }
            }

            DataTableStack.Children.Clear();

            // The null check makes a second Dispose call skip Unsubscribe, because the first call
            // already cleared the aggregator reference.
            if (_eventAggregator != null)
            {
                _eventAggregator.Unsubscribe(this);
                _eventAggregator = null;
            }
            _licenseChecker = null;
            _log = null;
        }
    }
}
