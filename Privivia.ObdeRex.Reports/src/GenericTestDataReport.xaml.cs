/*
 * Shows one recorded test as a header line above a table control chosen by the test's type, and
 * turns header-button clicks into exports, print requests and messages on the shared event
 * aggregator. The constructor builds the table control, places it in DataTableStack and routes its
 * TestTableAvailable event into RawDataAvailable. UpdateHeader builds the header text from the
 * person and the template, and for speed tests the constructor then rewrites or extends it.
 * ExecuteCommand gathers the current control's grids and dispatches on the clicked button's Tag;
 * the Excel branch writes detail cells and each grid into a Telerik workbook through
 * ExportTableToSheet, AddGroupRow and AddDataRows. Handle applies aggregator messages about the
 * force-velocity graph and header refreshes only when they match this report's test and side, and
 * Dispose detaches handlers and the aggregator and clears Data.
 */
namespace Privivia.ObdeRex.Reports
{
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
  using Controls;
  using Controls.Tables;
  using Domain.Entities;
  using Domain.Entities.Common;
  using Domain.Entities.Common.Extensions;
  using Domain.Entities.Enums;
  using Domain.Entities.Events.EventArgs;
  using Domain.Entities.Interception;
  using Domain.Entities.Messages;
  using Domain.Entities.Shared;
  using Domain.Entities.TestResults;
  using Domain.Entities.Tests;
  using Domain.Interfaces.LicenseManager;
  using Domain.Interfaces.Person;
  using Domain.Interfaces.Template;
  using Domain.Interfaces.TestResults;
  using Domain.Interfaces.Tests;
  using Domain.Services.Tools;
  using Microsoft.Win32;
  using Telerik.Windows.Controls;
  using Telerik.Windows.Data;
  using Telerik.Windows.Documents.Spreadsheet.Model;
  using Telerik.Windows.Documents.Spreadsheet.FormatProviders.OpenXml.Xlsx;

  public partial class GenericTestDataReport : IDisposable, INotifyPropertyChanged, IHandle<MessForGenericTestDataReport>
  {
    /// <summary>
    /// Signature of RawDataAvailable; the argument carries the result and the test that a listener
    /// should show raw data for.
    /// </summary>
    public delegate void RawDataAvailableHandler(TestDataTableEventArgs testDataEventArgs);

    // [protected]
    protected virtual void OnRawDataAvailable(TestDataTableEventArgs testdataeventargs)
    {
      // Every table control's TestTableAvailable event is attached to this method in the
      // constructor, and the RawData command calls it directly, so RawDataAvailable listeners
      // receive both kinds of request. When nothing is attached, the null-conditional call does
      // nothing.
      this.RawDataAvailable?.Invoke(testdataeventargs);
    }
    // [protected]
    protected virtual void NotifyOnPropertyChanged(string propertyName)
    {
      // Called by the property setters and also used to re-raise property changes forwarded from a
      // ForceVelocityTestTableControl under their original names.
      this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    #region Fields

    /// <summary>
    /// Table control created in the constructor for the test type. It stays null when the test type
    /// matches no branch, and Dispose sets it back to null.
    /// </summary>
    private TestTableControlBase _testTableControl;
    /// <summary>
    /// Side passed to the constructor. It is compared with the side carried by LoadGraphSideMenu and
    /// SwitchGraphView messages so that only the report for the same test and side reacts.
    /// </summary>
    private TestSide _testSide;

    /// <summary>
    /// Test shown by this report. UpdateHeader reads its CollectionId, so it must be assigned
    /// before the first header update. Dispose sets it to null, and the RawData, FvGraph and Close
    /// commands and the LoadGraphSideMenu check test for that.
    /// </summary>
    public ITestBase Data;

    private bool _fvGraphEnabled;

    /// <summary>
    /// Backing field for FvGraphVisible, which the XAML binds through ElementName to the visibility
    /// of the FvGraphIcon border.
    /// </summary>
    private Visibility _fvGraphVisible;

    /// <summary>
    /// True when the absolute-force graph option is selected and false for relative force.
    /// SwitchGraphView messages set it, and the FvGraph command and Dispose read it.
    /// </summary>
    private bool _fvGraphSelected;

    private bool _testEditVisible;

    /// <summary>
    /// Field initialisers run before the constructor body, so the aggregator is already resolved
    /// from the IoC container when the constructor subscribes.
    /// </summary>
    private IEventAggregator _eventAggregator = IoC.Get<IEventAggregator>();
    private ILicenseChecker _licenseChecker = IoC.Get<ILicenseChecker>();
    private ILogger _log = IoC.Get<LoggingInterceptor>().Logger;

    #endregion

    #region Events

    public event PropertyChangedEventHandler PropertyChanged;

    public event RawDataAvailableHandler RawDataAvailable;

    #endregion

    #region Properties

    /// <summary>
    /// ExecuteCommand and the Excel export read the grids and the person, side, load and comment
    /// values through this property.
    /// </summary>
    public TestTableControlBase TestTableControl => this._testTableControl;

    public bool FvGraphEnabled
    {
      get => this._fvGraphEnabled;
      // Only LoadGraphSideMenu messages that match this report's test and side assign this property. Like
      // the other setters here, it notifies on every assignment without comparing against the old
      // value.
      set
      {
        this._fvGraphEnabled = value;
        this.NotifyOnPropertyChanged(nameof(FvGraphEnabled));
      }
    }

    public Visibility FvGraphVisible
    {
      get => this._fvGraphVisible;
      set
      {
        // Notifying here lets the ElementName binding in the XAML show or hide the graph icon.
        this._fvGraphVisible = value;
        this.NotifyOnPropertyChanged(nameof(FvGraphVisible));
      }
    }

    public bool FvGraphSelected
    {
      get => this._fvGraphSelected;
      set
      {
        this._fvGraphSelected = value;
        this.NotifyOnPropertyChanged(nameof(FvGraphSelected));
      }
    }

    public bool TestEditVisible
    {
      get => this._testEditVisible;
      set
      {
        this._testEditVisible = value;
        this.NotifyOnPropertyChanged(nameof(TestEditVisible));
      }
    }

    #endregion

    #region Constructors

    /// <summary>
    /// testSide defaults to TestSide.NoValue. It is passed only to the jump, force-velocity and
    /// contact-time controls, and it is also stored for matching graph messages.
    /// </summary>
    public GenericTestDataReport(ITestBase data, TestSide testSide = TestSide.NoValue)
    {
      // InitializeComponent has to run first, because the named XAML elements used below (Pdf,
      // CSV, ReportHeader, DataTableStack) are null until it does.
      this.InitializeComponent();
      // Subscribing registers this instance for MessForGenericTestDataReport messages; Dispose
      // removes the subscription.
      this._eventAggregator.SubscribeOnUIThread(this);

      // The graph icon starts hidden, and only the dynamic-strength branch can show it.
      this.FvGraphVisible = Visibility.Collapsed;

      // Data must be set before UpdateHeader runs, because UpdateHeader compares
      // this.Data.CollectionId with the test it receives.
      this.Data = data;
      this._testSide = testSide;

      // The PDF and CSV buttons are hidden for every test type; the later collapses in the sway
      // and gait branches repeat this.
      this.Pdf.Visibility = Visibility.Collapsed;
      this.CSV.Visibility = Visibility.Collapsed;

      // Builds the default header text, which the speed-test branch below may replace or extend.
      this.UpdateHeader(data);

      // Each branch creates the table control for one test type, hooks its TestTableAvailable to
      // OnRawDataAvailable and replaces the panel's content with it. When no branch matches, no
      // control is created and TestTableControl stays null.
      if (data is JumpTest)
      {
        this._testTableControl = new JumpTestTableControl(data, testSide);
        (this._testTableControl as JumpTestTableControl).TestTableAvailable += this.OnRawDataAvailable;
        var jumpTest = data as JumpTest;
        var conditionCode = jumpTest.ProtocolStep.Template.Condition.Code;
        this.DataTableStack.Children.Clear();
        this.DataTableStack.Children.Add(this.TestTableControl);
      }
      else if (data is DynamicStrengthTest)
      {
        // The graph icon is shown only for templates whose load type combines body weight with an
        // external load.
        if ((data as TestBase).ProtocolStep.Template.LoadType == TestLoadType.ExternalAndBodyWeight)
        {
          this.FvGraphVisible = Visibility.Visible;
        }
        // For force-velocity tables, the control's PropertyChanged events are also re-raised from
        // this report under the same property name, so bindings against this report see changes
        // made inside the table control.
        this._testTableControl = new ForceVelocityTestTableControl(data, testSide);
        (this._testTableControl as ForceVelocityTestTableControl).TestTableAvailable += this.OnRawDataAvailable;
        (this._testTableControl as ForceVelocityTestTableControl).PropertyChanged += (sender, args) => { this.NotifyOnPropertyChanged(args.PropertyName); };
        var singleArmTest = data as DynamicStrengthTest;
        this.DataTableStack.Children.Clear();
        this.DataTableStack.Children.Add(this.TestTableControl);

        var conditionCode = singleArmTest.ProtocolStep.Template.Condition.Code;
      }
      else if (data is SpeedTest)
      {
        // Speed tests finish their header here because it depends on template flags and stored
        // test properties that UpdateHeader does not read.
        this._testTableControl = new SpeedTestTableControl(data);
        (this._testTableControl as SpeedTestTableControl).TestTableAvailable += this.OnRawDataAvailable;

        var speedTest = data as SpeedTest;
        var template = speedTest.ProtocolStep.Template;
        var conditionCode = template.Condition.TestConditionId;

        // For every condition except Crun and Rev, the text from UpdateHeader is replaced by name,
        // description and long date, which drops the PID and FID parts. Crun and Rev keep the text
        // that UpdateHeader built.
        if (conditionCode != TestConditionCode.Crun && conditionCode != TestConditionCode.Rev)
        {
          this.ReportHeader.Text = speedTest.Person.Name + " | " + speedTest.Description + " | " + speedTest.Taken.ToLongDateString();
        }

        // The four Dyna conditions rebuild the header from the name and description, then append
        // optional segments. Each segment is added only when its stored property is non-empty.
        if (conditionCode == TestConditionCode.DynaSprint || conditionCode == TestConditionCode.DynaSpeedSprint ||
            conditionCode == TestConditionCode.DynaRunning || conditionCode == TestConditionCode.DynaSpeedRunning)
        {
          this.ReportHeader.Text = speedTest.Person.Name + " | " + speedTest.Description;

          // dyna is true only for the two DynaSpeed conditions. Together with the template flags
          // it decides which segments appear.
          bool dyna = conditionCode == TestConditionCode.DynaSpeedSprint || conditionCode == TestConditionCode.DynaSpeedRunning;

          var selectableLoad = template.DynaSelectableLoad;
          var velocityControl = template.DynaVelocityControl;

          // Example: a DynaSprint template with DynaVelocityControl set and MaxVelocity stored as
          // 9.1 appends " | Personal max velocity: 9.1 m/s".
          if (dyna || velocityControl)
          {
            var maxVelocity = speedTest.GetProperty("MaxVelocity");
            if (!string.IsNullOrEmpty(maxVelocity))
            {
              this.ReportHeader.Text += $" | Personal max velocity: {maxVelocity} m/s";
            }
          }

          // The stored kg and percent-of-body-weight strings are shown as they are. Only the kg
          // value is checked for emptiness, so an empty percent still prints the segment.
          if (velocityControl || selectableLoad)
          {
            var load = speedTest.GetProperty("StartLoadK");
            var padLoad = speedTest.GetProperty("StartLoadP");
            if (!string.IsNullOrEmpty(load))
            {
              this.ReportHeader.Text += " | Load: " + load + " kg = " + padLoad + " % of BW";
            }
          }

          // Only templates with velocity control add the load reached at maximum velocity.
          if (velocityControl)
          {
            var load = speedTest.GetProperty("MaxVelLoadK");
            var padLoad = speedTest.GetProperty("MaxVelLoadP");

            if (!string.IsNullOrEmpty(load))
            {
              this.ReportHeader.Text += " | Load at max velocity: " + load + " kg = " + padLoad + " % of BW";
            }
          }

          // For Dyna conditions the date is always the last segment.
          this.ReportHeader.Text += $" | {speedTest.Taken.ToLongDateString()}";
        }
        else
        {
          var pullingLoad = speedTest.GetProperty("PullingLoad");
          if (!string.IsNullOrEmpty(pullingLoad))
          {
            if (pullingLoad != "0")
            {
              this.ReportHeader.Text += $" | Pulling load: {pullingLoad} kg";
            }
          }
        }
        this.DataTableStack.Children.Clear();
        this.DataTableStack.Children.Add(this.TestTableControl);
        
      }
      else if (data is ManualTest)
      {
        this._testTableControl = new ManualTestTableControl(data);
        (this._testTableControl as ManualTestTableControl).TestTableAvailable += this.OnRawDataAvailable;
        this.DataTableStack.Children.Clear();
        this.DataTableStack.Children.Add(this.TestTableControl);
      }
      else if (data is PosturalSwayTest)
      {
        this._testTableControl = new PosturalSwayTestTableControl(data, false);
        (this._testTableControl as PosturalSwayTestTableControl).TestTableAvailable += this.OnRawDataAvailable;
        this.DataTableStack.Children.Clear();
        this.DataTableStack.Children.Add(this.TestTableControl);
        this.CSV.Visibility = Visibility.Collapsed;
        this.Pdf.Visibility = Visibility.Collapsed;
      }
      else if (data is RunningEconomyTest)
      {
        this._testTableControl = new RunningEconomyTestTableControl(data);
        (this._testTableControl as RunningEconomyTestTableControl).TestTableAvailable += this.OnRawDataAvailable;
        this.DataTableStack.Children.Clear();
        this.DataTableStack.Children.Add(this.TestTableControl);
      }
      else if (data is GaitPhasesTest)
      {
        this._testTableControl = new GaitPhaseTableControl(data);
        (this._testTableControl as GaitPhaseTableControl).TestTableAvailable += this.OnRawDataAvailable;
        this.DataTableStack.Children.Clear();
        this.DataTableStack.Children.Add(this.TestTableControl);
        this.CSV.Visibility = Visibility.Collapsed;
        this.Pdf.Visibility = Visibility.Collapsed;
      }
      else if (data is TappingTest)
      {
        this._testTableControl = new TappingTestTableControl(data);
        (this._testTableControl as TappingTestTableControl).TestTableAvailable += this.OnRawDataAvailable;
        this.DataTableStack.Children.Clear();
        this.DataTableStack.Children.Add(this.TestTableControl);
      }
      else if (data is IsometricStrengthTest)
      {
        this._testTableControl = new IsometricTestTableControl(data);
        (this._testTableControl as IsometricTestTableControl).TestTableAvailable += this.OnRawDataAvailable;
        this.DataTableStack.Children.Clear();
        this.DataTableStack.Children.Add(this.TestTableControl);
      }
      else if (data is PolingTest)
      {
        this._testTableControl = new PolingTestTableControl(data);
        (this._testTableControl as PolingTestTableControl).TestTableAvailable += this.OnRawDataAvailable;
        this.DataTableStack.Children.Clear();
        this.DataTableStack.Children.Add(this.TestTableControl);
      }
      else if (data is JointFlexibilityTest)
      {
        this._testTableControl = new JointFlexibilityTestTableControl(data);
        (this._testTableControl as JointFlexibilityTestTableControl).TestTableAvailable += this.OnRawDataAvailable;
        this.DataTableStack.Children.Clear();
        this.DataTableStack.Children.Add(this.TestTableControl);
      }             
      else if (data is ContactTimeTest)
      {
        this._testTableControl = new ContactTimeTestTableControl(data, testSide);
        (this._testTableControl as ContactTimeTestTableControl).TestTableAvailable += this.OnRawDataAvailable;
        this.DataTableStack.Children.Clear();
        this.DataTableStack.Children.Add(this.TestTableControl);
      }
    }

    #endregion Constructors

    #region Methods
    /// <summary>
    /// Shared Click handler for all header buttons, where the button's Tag names the command. It
    /// first gathers the grids of the current table control, because the Excel and CSV branches
    /// read them and the method returns early when none are found.
    /// </summary>
    private void ExecuteCommand(object sender, RoutedEventArgs e)
    {
      if (sender == null)
      {
        return;
      }

      // The handler expects a Button sender; Tag holds the command name set in the XAML.
      var tag = (sender as Button).Tag;

      // Grid order matters: index 0 is always the main table, and the sway and gait exports rely
      // on indices 1 and 2.
      List<RadGridView> dataGridTables = new List<RadGridView>();

      if (this.TestTableControl is JumpTestTableControl)
      {
        var control = this.TestTableControl as JumpTestTableControl;
        dataGridTables.Add(control.DataGridTable);
      }
      else if (this.TestTableControl is ForceVelocityTestTableControl)
      {
        var control = this.TestTableControl as ForceVelocityTestTableControl;
        dataGridTables.Add(control.DataGridTable);
      }
      else if (this.TestTableControl is TappingTestTableControl)
      {
        var control = this.TestTableControl as TappingTestTableControl;
        dataGridTables.Add(control.DataGridTable);
      }
      else if (this.TestTableControl is IsometricTestTableControl)
      {
        var control = this.TestTableControl as IsometricTestTableControl;
        dataGridTables.Add(control.DataGridTable);
      }
      else if (this.TestTableControl is SpeedTestTableControl)
      {
        var control = this.TestTableControl as SpeedTestTableControl;
        dataGridTables.Add(control.DataGridTable);
      }
      else if (this.TestTableControl is RunningEconomyTestTableControl)
      {
        var control = this.TestTableControl as RunningEconomyTestTableControl;
        dataGridTables.Add(control.DataGridTable);
      }
      else if (this.TestTableControl is PolingTestTableControl)
      {
        var control = this.TestTableControl as PolingTestTableControl;
        dataGridTables.Add(control.DataGridTable);
      }
      else if (this.TestTableControl is PosturalSwayTestTableControl)
      {
        // Postural sway exposes three grids, exported in this order under the two-dimensional,
        // one-dimensional and frequency-domain titles.
        var control = this.TestTableControl as PosturalSwayTestTableControl;
        dataGridTables.Add(control.DataGridTable);
        dataGridTables.Add(control.OneDimDataGridTable);
        dataGridTables.Add(control.FftDomainDataGridTable);
      }
      else if (this.TestTableControl is GaitPhaseTableControl)
      {
        // Gait phases also exposes three grids: temporal measures, symmetry measures and the
        // complete phase list.
        var control = this.TestTableControl as GaitPhaseTableControl;
        dataGridTables.Add(control.DataGridTable);
        dataGridTables.Add(control.SymmetryDataGridTable);
        dataGridTables.Add(control.CompleteListDataGridTable);
      }
      else if (this.TestTableControl is ManualTestTableControl)
      {
        var control = this.TestTableControl as ManualTestTableControl;
        dataGridTables.Add(control.DataGridTable);
      }
      else if (this.TestTableControl is JointFlexibilityTestTableControl)
      {
        var control = this.TestTableControl as JointFlexibilityTestTableControl;
        dataGridTables.Add(control.DataGridTable);
      }
      else if (this.TestTableControl is ContactTimeTestTableControl)
      {
        var control = this.TestTableControl as ContactTimeTestTableControl;
        dataGridTables.Add(control.DataGridTable);
      }

      // When the current control matches none of the branches above, the list is empty and every
      // command is skipped, Close included.
      if (!dataGridTables.Any())
      {
        return;
      }

      switch (tag as string)
      {
        case "Print":
        {
          // Print is handled only for gait-phase and postural-sway tests, by publishing a request
          // to the view model; for other test types it does nothing here.
          if (this.Data is GaitPhasesTest)
          {
            this._eventAggregator.PublishOnUIThreadAsync(new MessForGenericTestDataVm(MessageActions.PrintGaitPhases, new object[] { this.Data }));
          }
          else if (this.Data is PosturalSwayTest)
          {
            this._eventAggregator.PublishOnUIThreadAsync(new MessForGenericTestDataVm(MessageActions.PrintPosturalSway, new object[] { this.Data }));
          }
          break;
        }
        case "Excel":
        {
          // The main grid supplies the first exported table and its visible columns.
          var mainGrid = dataGridTables[0];
          var conditionCode = (this.Data as TestBase).ProtocolStep.Template.Condition.Code;
          var workbook = new Workbook();
          var worksheet = workbook.Worksheets.Add();
          // Undo history is turned off so the many cell writes below are not recorded.
          workbook.History.IsEnabled = false;
          // The sheet is named after the test's short time with colons replaced; for example, a
          // time shown as 14:05 gives the sheet name 14_05. The exact text follows the current
          // culture.
          var sheetName = this.Data.Taken.ToShortTimeString();
          sheetName = sheetName.Replace(":", "_");
          worksheet.Name = sheetName;

          // Lists visible bound columns in on-screen order, so columns the user reordered keep
          // their displayed position. Only bound columns are taken because AddDataRows reads
          // values through GetValueForItem.
          Func<RadGridView, IList<GridViewBoundColumnBase>> getVisibleColumns = grid => grid.Columns
            .OfType<GridViewBoundColumnBase>()
            .Where(c => c.IsVisible)
            .OrderBy(c => c.DisplayIndex)
            .ToList();

          // ToList makes a new list, so the RemoveAt calls below trim only the exported columns
          // and leave the grid untouched.
          var columns = getVisibleColumns(mainGrid);
          // rowIndex is the next free sheet row and advances through every block written below.
          var rowIndex = 0;

          // Series conditions get a seven-row person block on rows 0 to 6; all other conditions
          // get only name and body weight on rows 0 and 1.
          if (Domain.Entities.Shared.Constants.SeriesTestConditions.Contains(conditionCode))
          {
            worksheet.Cells[0, 0].SetValue("Name: ");
            worksheet.Cells[1, 0].SetValue("Gender: ");
            worksheet.Cells[2, 0].SetValue("Age: ");
            worksheet.Cells[3, 0].SetValue("Body weight: ");
            worksheet.Cells[4, 0].SetValue("Exercise: ");
            worksheet.Cells[5, 0].SetValue("Condition: ");
            worksheet.Cells[6, 0].SetValue("Date/Time: ");
            worksheet.Cells[0, 1].SetValue(this.TestTableControl.PersonName);
            worksheet.Cells[1, 1].SetValue(this.TestTableControl.Gender.ToString());
            worksheet.Cells[2, 1].SetValue(this.TestTableControl.Age);
            worksheet.Cells[3, 1].SetValue(this.TestTableControl.BodyWeight);
            worksheet.Cells[3, 2].SetValue("Kg");
            worksheet.Cells[4, 1].SetValue(this.TestTableControl.Exercise);
            worksheet.Cells[5, 1].SetValue(this.TestTableControl.ConditionString);
            worksheet.Cells[6, 1].SetValue($"{this.TestTableControl.Date}   {this.TestTableControl.ExecTime}");
            // Only the value column is left-aligned, so numbers such as age and body weight line
            // up with the text values.
            worksheet.Cells[0, 1, 6, 1].SetHorizontalAlignment(RadHorizontalAlignment.Left);
            rowIndex += 7;
          }
          else
          {
            worksheet.Cells[0, 0].SetValue("Name: ");
            worksheet.Cells[1, 0].SetValue("Body weight: ");
            worksheet.Cells[0, 1].SetValue(this.TestTableControl.PersonName);
            worksheet.Cells[1, 1].SetValue(this.TestTableControl.BodyWeight);
            worksheet.Cells[1, 2].SetValue("Kg");
            worksheet.Cells[0, 1, 1, 1].SetHorizontalAlignment(RadHorizontalAlignment.Left);
            rowIndex += 2;
          }

          // One thin DodgerBlue border is used for the four outer edges and both inner grid-line
          // directions of each exported table, with no diagonals.
          var borderColor = new ThemableColor(Colors.DodgerBlue);
          var tableBorder = new CellBorder(CellBorderStyle.Thin, borderColor);
          var tableBorders = new CellBorders(tableBorder, tableBorder, tableBorder, tableBorder, tableBorder, tableBorder, null, null);

          // Dynamic-strength layout: five detail rows, one blank row, then the table.
          if (this.Data is DynamicStrengthTest)
          {
            worksheet.Cells[rowIndex, 0].SetValue("Side: ");
            worksheet.Cells[rowIndex + 1, 0].SetValue("Percentage of body weight: ");
            worksheet.Cells[rowIndex + 2, 0].SetValue("Total load: ");
            worksheet.Cells[rowIndex + 3, 0].SetValue("External load: ");
            worksheet.Cells[rowIndex + 4, 0].SetValue("Comment: ");
            worksheet.Cells[rowIndex, 1].SetValue(this.TestTableControl.Side);
            // Missing percentage or load values are written as "0".
            worksheet.Cells[rowIndex + 1, 1].SetValue(this.TestTableControl.PercentOfBw ?? "0");
            worksheet.Cells[rowIndex + 2, 1].SetValue(this.TestTableControl.TotalLoad ?? "0");
            worksheet.Cells[rowIndex + 3, 1].SetValue(this.TestTableControl.ExternalLoad ?? "0");
            worksheet.Cells[rowIndex + 4, 1].SetValue(this.TestTableControl.Comment);
            worksheet.Cells[rowIndex, 1, rowIndex + 4, 1].SetHorizontalAlignment(RadHorizontalAlignment.Left);
            rowIndex += 6;
            // The first visible column is never exported here, and unless the condition code is
            // END the last two are dropped as well. For example, eight visible columns become
            // five.
            columns.RemoveAt(0);
            if (conditionCode != "END")
            {
              columns.RemoveAt(columns.Count - 1);
              columns.RemoveAt(columns.Count - 1);
            }

            var tableStart = rowIndex;
            // These flags are set on the displayed grid itself, so they stay on after the export.
            // ShowColumnHeaders is what makes ExportTableToSheet write the header row.
            mainGrid.ShowColumnFooters = true;
            mainGrid.ShowColumnHeaders = true;
            rowIndex = this.ExportTableToSheet(worksheet, mainGrid, columns, rowIndex);
            // The border runs from the header row to the last data row. ExportTableToSheet returns
            // the first free row, hence rowIndex - 1.
            worksheet.Cells[tableStart, 0, rowIndex - 1, columns.Count - 1].SetBorders(tableBorders);
            // Auto-fitting starts at column 0, so the label column of the detail block is sized as
            // well.
            worksheet.Columns[0, columns.Count - 1].AutoFitWidth();
          }
          else if (this.Data is JumpTest)
          {
            worksheet.Cells[rowIndex, 0].SetValue("Side: ");
            worksheet.Cells[rowIndex + 1, 0].SetValue("Comment: ");
            worksheet.Cells[rowIndex, 1].SetValue(this.TestTableControl.Side);
            worksheet.Cells[rowIndex + 1, 1].SetValue(this.TestTableControl.Comment);
            rowIndex += 3;
            // RJ and H jump conditions drop the first column; all other jump conditions drop the
            // last two.
            if (conditionCode != "RJ" && conditionCode != "H")
            {
              columns.RemoveAt(columns.Count - 1);
              columns.RemoveAt(columns.Count - 1);
            }
            else
            {
              columns.RemoveAt(0);
            }

            var tableStart = rowIndex;
            // Invalid jump results are left out by copying the remaining rows into a separate
            // grid; rows whose Select cell is not a JumpTestResult are always kept. The cast
            // requires the main grid's items to be DataRow objects.
            var validRowsGrid = new RadGridView();
            foreach (var row in mainGrid.Items.Cast<DataRow>().Where(r => !(r["Select"] is JumpTestResult result) || result.Valid))
            {
              validRowsGrid.Items.Add(row);
            }

            validRowsGrid.ShowColumnFooters = true;
            validRowsGrid.ShowColumnHeaders = true;
            // The column definitions come from the main grid, but GetValueForItem reads each value
            // from the copied rows.
            rowIndex = this.ExportTableToSheet(worksheet, validRowsGrid, columns, rowIndex);
            worksheet.Cells[tableStart, 0, rowIndex - 1, columns.Count - 1].SetBorders(tableBorders);
            worksheet.Columns[0, columns.Count - 1].AutoFitWidth();
          }
          else if (this.Data is IsometricStrengthTest)
          {
            worksheet.Cells[rowIndex, 0].SetValue("Side: ");
            worksheet.Cells[rowIndex + 1, 0].SetValue("Comment: ");
            worksheet.Cells[rowIndex, 1].SetValue(this.TestTableControl.Side);
            worksheet.Cells[rowIndex + 1, 1].SetValue(this.TestTableControl.Comment);
            rowIndex += 3;
            // Isometric export always drops the last two visible columns.
            columns.RemoveAt(columns.Count - 1);
            columns.RemoveAt(columns.Count - 1);

            var tableStart = rowIndex;
            rowIndex = this.ExportTableToSheet(worksheet, mainGrid, columns, rowIndex);
            worksheet.Cells[tableStart, 0, rowIndex - 1, columns.Count - 1].SetBorders(tableBorders);
            worksheet.Columns[0, columns.Count - 1].AutoFitWidth();
          }
          else if (this.Data is RunningEconomyTest)
          {
            worksheet.Cells[rowIndex, 0].SetValue("Comment: ");
            worksheet.Cells[rowIndex, 1].SetValue(this.TestTableControl.Comment);
            rowIndex += 2;

            var tableStart = rowIndex;
            rowIndex = this.ExportTableToSheet(worksheet, mainGrid, columns, rowIndex);
            worksheet.Cells[tableStart, 0, rowIndex - 1, columns.Count - 1].SetBorders(tableBorders);
            worksheet.Columns[0, columns.Count - 1].AutoFitWidth();
          }
          else if (this.Data is GaitPhasesTest)
          {
            // Writes three titled tables one below another, each preceded by a blank row.
            // maxColumns tracks the widest table so the final AutoFitWidth covers every used
            // column.
            var symmetryGrid = dataGridTables[1];
            var completeListGrid = dataGridTables[2];
            var maxColumns = columns.Count;

            worksheet.Cells[rowIndex, 0].SetValue("Comment: ");
            worksheet.Cells[rowIndex, 1].SetValue(this.TestTableControl.Comment);
            rowIndex += 2;
            worksheet.Cells[rowIndex, 0].SetValue("Temporal Gait Measures");
            rowIndex++;
            var tableStart = rowIndex;
            rowIndex = this.ExportTableToSheet(worksheet, mainGrid, columns, rowIndex);
            worksheet.Cells[tableStart, 0, rowIndex - 1, columns.Count - 1].SetBorders(tableBorders);

            // columns is replaced by the next grid's own visible columns, and each table's border
            // uses that table's column count.
            columns = getVisibleColumns(symmetryGrid);
            if (maxColumns < columns.Count)
            {
              maxColumns = columns.Count;
            }
            rowIndex++;
            worksheet.Cells[rowIndex, 0].SetValue("Gait Symmetry Measures");
            rowIndex++;
            tableStart = rowIndex;
            rowIndex = this.ExportTableToSheet(worksheet, symmetryGrid, columns, rowIndex);
            worksheet.Cells[tableStart, 0, rowIndex - 1, columns.Count - 1].SetBorders(tableBorders);

            columns = getVisibleColumns(completeListGrid);
            if (maxColumns < columns.Count)
            {
              maxColumns = columns.Count;
            }
            rowIndex++;
            worksheet.Cells[rowIndex, 0].SetValue("Complete List Of Gait Phases");
            rowIndex++;
            tableStart = rowIndex;
            rowIndex = this.ExportTableToSheet(worksheet, completeListGrid, columns, rowIndex);
            worksheet.Cells[tableStart, 0, rowIndex - 1, columns.Count - 1].SetBorders(tableBorders);
            worksheet.Columns[0, maxColumns - 1].AutoFitWidth();
          }
          else if (this.Data is PosturalSwayTest)
          {
            // Same three-table layout as the gait export, using the one-dimensional and
            // frequency-domain grids.
            var oneDimGrid = dataGridTables[1];
            var fftDomainGrid = dataGridTables[2];
            var maxColumns = columns.Count;

            worksheet.Cells[rowIndex, 0].SetValue("Comment: ");
            worksheet.Cells[rowIndex, 1].SetValue(this.TestTableControl.Comment);
            rowIndex += 2;
            worksheet.Cells[rowIndex, 0].SetValue("2-Dimentional parameters");
            rowIndex++;
            var tableStart = rowIndex;
            rowIndex = this.ExportTableToSheet(worksheet, mainGrid, columns, rowIndex);
            worksheet.Cells[tableStart, 0, rowIndex - 1, columns.Count - 1].SetBorders(tableBorders);

            columns = getVisibleColumns(oneDimGrid);
            if (maxColumns < columns.Count)
            {
              maxColumns = columns.Count;
            }
            rowIndex++;
            worksheet.Cells[rowIndex, 0].SetValue("1-Dimentional parameters");
            rowIndex++;
            tableStart = rowIndex;
            rowIndex = this.ExportTableToSheet(worksheet, oneDimGrid, columns, rowIndex);
            worksheet.Cells[tableStart, 0, rowIndex - 1, columns.Count - 1].SetBorders(tableBorders);

            columns = getVisibleColumns(fftDomainGrid);
            if (maxColumns < columns.Count)
            {
              maxColumns = columns.Count;
            }
            rowIndex++;
            worksheet.Cells[rowIndex, 0].SetValue("Frequency domain parameters");
            rowIndex++;
            tableStart = rowIndex;
            rowIndex = this.ExportTableToSheet(worksheet, fftDomainGrid, columns, rowIndex);
            worksheet.Cells[tableStart, 0, rowIndex - 1, columns.Count - 1].SetBorders(tableBorders);
            worksheet.Columns[0, maxColumns - 1].AutoFitWidth();
          }
          else if (this.Data is SpeedTest)
          {
            // Repeats the header logic as labelled rows. It reads the StartLoad and MaxVelLoad
            // properties, not the kg and percent properties the on-screen header uses.
            var speedTest = this.Data as SpeedTest;
            var template = speedTest.ProtocolStep.Template;
            var speedCondition = template.Condition.TestConditionId;

            if (speedCondition == TestConditionCode.DynaSprint || speedCondition == TestConditionCode.DynaSpeedSprint ||
                speedCondition == TestConditionCode.DynaRunning || speedCondition == TestConditionCode.DynaSpeedRunning)
            {
              bool dyna = speedCondition == TestConditionCode.DynaSpeedSprint || speedCondition == TestConditionCode.DynaSpeedRunning;
              var selectableLoad = template.DynaSelectableLoad;
              var velocityControl = template.DynaVelocityControl;
              // propertiesStart records where the optional rows begin, so alignment is applied
              // only when at least one of them was written.
              var propertiesStart = rowIndex;

              if (dyna || velocityControl)
              {
                var maxVelocity = speedTest.GetProperty("MaxVelocity");
                if (!string.IsNullOrEmpty(maxVelocity))
                {
                  worksheet.Cells[rowIndex, 0].SetValue("Personal max velocity:");
                  worksheet.Cells[rowIndex, 1].SetValue(maxVelocity);
                  worksheet.Cells[rowIndex, 2].SetValue("m/s");
                  rowIndex++;
                }
              }

              if (velocityControl || selectableLoad)
              {
                var load = speedTest.GetProperty("StartLoad");
                if (!string.IsNullOrEmpty(load))
                {
                  worksheet.Cells[rowIndex, 0].SetValue("Load:");
                  worksheet.Cells[rowIndex, 1].SetValue(load);
                  worksheet.Cells[rowIndex, 2].SetValue("Kg");
                  rowIndex++;
                }
              }

              if (velocityControl)
              {
                var maxVelocityLoad = speedTest.GetProperty("MaxVelLoad");
                if (!string.IsNullOrEmpty(maxVelocityLoad))
                {
                  worksheet.Cells[rowIndex, 0].SetValue("Load on max velocity:");
                  worksheet.Cells[rowIndex, 1].SetValue(maxVelocityLoad);
                  worksheet.Cells[rowIndex, 2].SetValue("Kg");
                  rowIndex++;
                }
              }

              // When no optional row was written, the range would be empty, so alignment is
              // skipped.
              if (propertiesStart != rowIndex)
              {
                worksheet.Cells[propertiesStart, 1, rowIndex - 1, 1].SetHorizontalAlignment(RadHorizontalAlignment.Left);
              }
            }
            else
            {
              // Non-Dyna speed tests may carry a pulling load.
              var pullingLoad = speedTest.GetProperty("PullingLoad");
              if (!string.IsNullOrEmpty(pullingLoad))
              {
                // AllowDecimalPoint with the invariant culture accepts a value such as "12.7" but
                // not a sign or thousands separator. A failed parse leaves 0, and the row is then
                // skipped.
                float.TryParse(pullingLoad, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out var pullingLoadValue);
                if (pullingLoadValue > 0)
                {
                  worksheet.Cells[rowIndex, 0].SetValue("Pulling load:");
                  // The value is truncated to whole kilograms before it is written: 12.7 becomes
                  // 12.
                  worksheet.Cells[rowIndex, 1].SetValue((int)pullingLoadValue);
                  worksheet.Cells[rowIndex, 2].SetValue("Kg");
                  rowIndex++;
                }
              }
            }

            worksheet.Cells[rowIndex, 0].SetValue("Comment: ");
            worksheet.Cells[rowIndex, 1].SetValue(this.TestTableControl.Comment);
            rowIndex += 2;

            var tableStart = rowIndex;
            rowIndex = this.ExportTableToSheet(worksheet, mainGrid, columns, rowIndex);
            worksheet.Cells[tableStart, 0, rowIndex - 1, columns.Count - 1].SetBorders(tableBorders);
            worksheet.Columns[0, columns.Count - 1].AutoFitWidth();
          }
          else if (this.Data is TappingTest || this.Data is ManualTest)
          {
            // Tapping and manual tests: a comment row, one blank row, then the main table.
            worksheet.Cells[rowIndex, 0].SetValue("Comment: ");
            worksheet.Cells[rowIndex, 1].SetValue(this.TestTableControl.Comment);
            rowIndex += 2;

            var tableStart = rowIndex;
            rowIndex = this.ExportTableToSheet(worksheet, mainGrid, columns, rowIndex);
            worksheet.Cells[tableStart, 0, rowIndex - 1, columns.Count - 1].SetBorders(tableBorders);
            worksheet.Columns[0, columns.Count - 1].AutoFitWidth();
          }

          // The workbook is fully built before the user is asked for a file name, and cancelling
          // the dialog discards it.
          var formatProvider = new XlsxFormatProvider();
          // The filter offers the provider's first supported extension plus All files.
          var saveFileDialog = new SaveFileDialog
          {
            Filter = string.Format("{0} files|*{1}|All files (*.*)|*.*", "Xlsx", formatProvider.SupportedExtensions.First())
          };

          if (!saveFileDialog.ShowDialog().GetValueOrDefault())
          {
            break;
          }

          // The using block closes the stream before the file can be opened in Excel.
          using (var stream = saveFileDialog.OpenFile())
          {
            formatProvider.Export(workbook, stream);
          }

          // Process.Start with a file name opens the file in the program associated with its
          // extension.
          if (Controls.MessageBox.Show("Open file", "Do you want to open file in excel?", Controls.MessageBoxButtons.YesNo, 0) == Controls.MessageBoxResult.Yes)
          {
            Process.Start(saveFileDialog.FileName);
          }
          break;
        }
        case "CSV":
        {
          try
          {
            // CSV export covers only the main grid. Any exception it throws is shown to the user
            // instead of leaving the handler.
            dataGridTables[0].ToCsv();
          }
          catch (Exception exception)
          {
            Controls.MessageBox.Show(exception.Message);
          }
          break;
        }
        case "RawData":
        {
          // After Dispose, Data is null and the command is ignored.
          if (this.Data == null)
          {
            break;
          }

          var testBase = this.Data as TestBase;
          // The request names the first stored result, or null when the test has none, and carries
          // the whole test in Data.
          ITestResult firstResult = testBase.Results.Any() ? testBase.Results[0] : null;
          this.OnRawDataAvailable(new TestDataTableEventArgs(firstResult) { Data = this.Data });
          break;
        }
        case "FvGraph":
        {
          if (this.Data == null)
          {
            break;
          }

          // Only valid results are sent, together with the inverse of the current selection. This
          // branch expects the table control to be a ForceVelocityTestTableControl.
          var validResults = (this.TestTableControl as ForceVelocityTestTableControl).TestResults.Where(t => t.Valid).ToList();
          this._eventAggregator.PublishOnUIThreadAsync(new MessForGenericTestDataVm(MessageActions.ClearFvRelativeData, new object[]
          {
            validResults,
            !this.FvGraphSelected
          }));
          break;
        }
        case "TestEdit":
        {
          // Editing is handled entirely by the table control.
          this.TestTableControl.EditSequentialTest();
          break;
        }
        case "CloudExport":
        {
          // Cloud export takes a list of tests, so the single test is wrapped in a one-item list.
          this._eventAggregator.PublishOnUIThreadAsync(new GenericMessage(MessageActions.CloudExport, new object[] { new List<ITestBase> { this.Data } }));
          break;
        }
        case "Close":
        {
          if (this.Data == null)
          {
            break;
          }

          // Closing is only requested through the aggregator; this control does not remove itself.
          this._eventAggregator.PublishOnUIThreadAsync(new GenericMessage(MessageActions.CloseTestReport, new object[] { this.Data }));
          break;
        }
      }
    }

    /// <summary>
    /// Every subscribed report receives every message, so each case checks that the message
    /// concerns this report's test before changing any state.
    /// </summary>
    public async Task HandleAsync(MessForGenericTestDataReport message, CancellationToken cancellationToken)
    {
      switch (message.Action)
      {
        case MessageActions.LoadGraphSideMenu:
          // LoadGraphSideMenu parameters are the table control, the enabled flag and the test side.
          // Messages whose control is not a force-velocity table are ignored.
          var control = message.Parameters[0];
          var graphEnabled = (bool)message.Parameters[1];
          if (control is ForceVelocityTestTableControl)
          {
            var testTableControl = control as ForceVelocityTestTableControl;
            var data = testTableControl.Data;
            var testside = (TestSide)message.Parameters[2];
            // The message applies only while this report still has data and both the test id and
            // the side match. For example, the left-side report ignores a message for the right
            // side of the same test.
            if (this.Data == null || (data as TestBase)?.TestId != (this.Data as TestBase)?.TestId || this._testSide != testside)
            {
              break;
            }

            this.FvGraphEnabled = graphEnabled;
          }
          break;
        case MessageActions.SwitchGraphView:
          var test = message.Parameters[0] as ITestBase;
          var options = message.Parameters[1] as FvGraphOptions[];
          // When any option is Both, the test and side check is skipped and every report applies
          // the message.
          if (options.All(t => t != FvGraphOptions.Both))
          {
            var testSide = (TestSide)message.Parameters[2];
            if ((test as TestBase)?.TestId != (this.Data as TestBase)?.TestId || this._testSide != testSide)
            {
              break;
            }
          }

          // The first absolute or relative option decides the selection. When neither is present,
          // FirstOrDefault yields the enum's default value, and FvGraphSelected changes only if
          // that value is one of the two cases.
          switch (options.FirstOrDefault(t => t == FvGraphOptions.AbsoluteForce || t == FvGraphOptions.RelativeForce))
          {
            case FvGraphOptions.AbsoluteForce:
              this.FvGraphSelected = true;
              break;
            case FvGraphOptions.RelativeForce:
              this.FvGraphSelected = false;
              break;
          }

          break;
        case MessageActions.UpdateTestLocal:
          var dataContext = message.Parameters[0] as ITestBase;
          // The header is refreshed only when the message carries the same test instance, because
          // the comparison is by reference.
          if (this.Data == dataContext)
          {
            this.UpdateHeader(dataContext);
          }
          break;
      }
    }

    /// <summary>
    /// Detaches this report from its table control and from the aggregator. The force-velocity
    /// branch must run before the fields are cleared, because it reads TestResults and
    /// FvGraphSelected.
    /// </summary>
    public void Dispose()
    {
      if (this.TestTableControl is ForceVelocityTestTableControl)
      {
        (this.TestTableControl as ForceVelocityTestTableControl).TestTableAvailable -= this.OnRawDataAvailable;
        // If the absolute-force graph is selected when the report goes away, the valid results are
        // published with false, the same message the FvGraph command sends in that state.
        var list = (this.TestTableControl as ForceVelocityTestTableControl).TestResults;
        if (list != null)
        {
          List<DynamicStrengthTestResult> list2 = list.Where(t => t.Valid).ToList<DynamicStrengthTestResult>();
          if (FvGraphSelected)
          {
            this._eventAggregator.PublishOnUIThreadAsync(new MessForGenericTestDataVm(MessageActions.ClearFvRelativeData, new object[]
            {
                list2,
                false
            }));
          }
        }
      }
      else if (this.TestTableControl is IsometricTestTableControl)
      {
        (this.TestTableControl as IsometricTestTableControl).TestTableAvailable -= this.OnRawDataAvailable;
      }
      else if (this.TestTableControl is SpeedTestTableControl)
      {
        (this.TestTableControl as SpeedTestTableControl).TestTableAvailable -= this.OnRawDataAvailable;
      }
      else if (this.TestTableControl is JumpTestTableControl)
      {
        (this.TestTableControl as JumpTestTableControl).TestTableAvailable -= this.OnRawDataAvailable;
      }
      else if (this.TestTableControl is TappingTestTableControl)
      {
        (this.TestTableControl as TappingTestTableControl).TestTableAvailable -= this.OnRawDataAvailable;
      }
      else if (this.TestTableControl is RunningEconomyTestTableControl)
      {
        (this.TestTableControl as RunningEconomyTestTableControl).TestTableAvailable -= this.OnRawDataAvailable;
      }
      else if (this.TestTableControl is PosturalSwayTestTableControl)
      {
        (this.TestTableControl as PosturalSwayTestTableControl).TestTableAvailable -= this.OnRawDataAvailable;
      }

      // Once Data is cleared, the RawData, FvGraph and Close commands and the LoadGraphSideMenu check
      // ignore later calls.
      this.Data = null;
      this._testTableControl = null;

      // Handlers are removed again from any table controls still in the panel. Removing a delegate
      // that is not attached has no effect, so repeating the removal changes nothing.
      foreach (var element in this.DataTableStack.Children)
      {
        if (element is ForceVelocityTestTableControl)
        {
          (element as ForceVelocityTestTableControl).TestTableAvailable -= this.OnRawDataAvailable;
        }
        else if (element is JumpTestTableControl)
        {
          (element as JumpTestTableControl).TestTableAvailable -= this.OnRawDataAvailable;
        }
        else if (element is SpeedTestTableControl)
        {
          (element as SpeedTestTableControl).TestTableAvailable -= this.OnRawDataAvailable;
        }
        else if (element is IsometricTestTableControl)
        {
          (element as IsometricTestTableControl).TestTableAvailable -= this.OnRawDataAvailable;
        }
        else if (element is TappingTestTableControl)
        {
          (element as TappingTestTableControl).TestTableAvailable -= this.OnRawDataAvailable;
        }
        else if (element is RunningEconomyTestTableControl)
        {
          (element as RunningEconomyTestTableControl).TestTableAvailable -= this.OnRawDataAvailable;
        }
        else if (element is PosturalSwayTestTableControl)
        {
          (element as PosturalSwayTestTableControl).TestTableAvailable -= this.OnRawDataAvailable;
        }
      }
      // Clearing the panel removes the table control from the visual tree.
      DataTableStack.Children.Clear();
      // The null check lets Dispose run more than once: a second call finds no table control, an
      // empty panel and no aggregator.
      if(this._eventAggregator != null)
      {
        this._eventAggregator.Unsubscribe(this);
        this._eventAggregator = null;
      }
      
      this._licenseChecker = null;
      this._log = null;
    }
    #endregion

    /// <summary>
    /// Writes one grid starting at rowIndex and returns the first row after it: an optional header
    /// row, then either grouped output or plain rows. Example: headers shown, no groups and three
    /// items starting at row 9 put the header on row 9 and the data on rows 10 to 12, and return
    /// 13.
    /// </summary>
    private int ExportTableToSheet(Worksheet worksheet, RadGridView mainRadGrid,
      IList<GridViewBoundColumnBase> columns, int rowIndex)
    {
      if (mainRadGrid.ShowColumnHeaders)
      {
        this.AddHeaderRow(worksheet, mainRadGrid.GroupDescriptors.Count, rowIndex, columns);
        rowIndex++;
      }

      // A null Groups collection selects flat output. Otherwise each top-level group is written
      // recursively and advances rowIndex by its own height.
      if (mainRadGrid.Items.Groups != null)
      {
        for (var i = 0; i < mainRadGrid.Items.Groups.Count; i++)
        {
          var @group = (QueryableCollectionViewGroup)mainRadGrid.Items.Groups[i];
          rowIndex = this.AddGroupRow(worksheet, rowIndex, mainRadGrid.GroupDescriptors.Count, group, columns);
        }
      }
      else
      {
        // Flat rows start in column 0, so no indent column is left even when the header row was
        // shifted by group descriptors.
        this.AddDataRows(worksheet, rowIndex, 0, mainRadGrid.Items, columns);
        rowIndex += mainRadGrid.Items.Count;
      }
      return rowIndex;
    }

    /// <summary>
    /// Header cells start after one blank column per group descriptor, so they line up with grouped
    /// data.
    /// </summary>
    void AddHeaderRow(Worksheet worksheet, int numberOfGroupDescriptors, int rowIndex,
      IList<GridViewBoundColumnBase> columns)
    {
      var columnOffset = numberOfGroupDescriptors;
      for (var columnIndex = 0; columnIndex < columns.Count; columnIndex++)
      {
        string header;

        // Headers given as a TextBlock contribute their Text; any other header object is written
        // through ToString.
        if (columns[columnIndex].Header is TextBlock)
        {
          header = (columns[columnIndex].Header as TextBlock).Text;
        }
        else
        {
          header = columns[columnIndex].Header.ToString();
        }

        worksheet.Cells[rowIndex, columnOffset + columnIndex].SetValue(header);
      }
      // The fill starts at column 0 and also covers the indent columns. For example, two group
      // descriptors and four columns fill columns 0 through 5.
      IFill headerFill = new PatternFill(PatternType.Solid, Colors.LightSkyBlue, Colors.Transparent);
      worksheet.Cells[rowIndex, 0, rowIndex, numberOfGroupDescriptors + columns.Count - 1].SetFill(headerFill);
    }

    /// <summary>
    /// Writes one group caption row, then either its subgroups (recursively) or its items, and
    /// returns the next free row.
    /// </summary>
    int AddGroupRow(Worksheet worksheet, int rowIndex, int numberOfIndentCells,
      QueryableCollectionViewGroup group, IList<GridViewBoundColumnBase> columns)
    {
      // The caption starts at the group's nesting depth, so a top-level group starts in column 0
      // and its child in column 1. The caption merges through the last data column.
      var indentCount = this.GetGroupLevel(group);
      var cellSelection = worksheet.Cells[rowIndex, indentCount, rowIndex,
        numberOfIndentCells + columns.Count - 1];
      cellSelection.Merge();
      IFill headerFill = new PatternFill(PatternType.Solid, Colors.LightSkyBlue, Colors.Transparent);
      cellSelection.SetFill(headerFill);
      // A null group key gives an empty caption.
      var groupValue = group.Key != null ? group.Key.ToString() : string.Empty;
      cellSelection.SetValue(groupValue);
      cellSelection.SetHorizontalAlignment(RadHorizontalAlignment.Left);
      rowIndex++;
      // Items are indented one column past their group's caption.
      indentCount++;

      if (group.HasSubgroups)
      {
        foreach (var group1 in group.Subgroups)
        {
          rowIndex = this.AddGroupRow(worksheet, rowIndex, numberOfIndentCells,
            group1 as QueryableCollectionViewGroup, columns);
        }
      }
      else
      {
        // Example: a top-level group with three items and its caption on row 5 puts the items on
        // rows 6 to 8 starting in column 1, and 9 is returned.
        this.AddDataRows(worksheet, rowIndex, indentCount, group.Items, columns);
        rowIndex += group.Items.Count;
      }

      return rowIndex;
    }

    /// <summary>
    /// Writes the items row by row from startRowIndex, one cell per column from startColumnIndex,
    /// reading each value through its column's binding. Each value is passed as its ToString text,
    /// and null becomes an empty string.
    /// </summary>
    void AddDataRows(Worksheet worksheet, int startRowIndex, int startColumnIndex,
      IList items, IList<GridViewBoundColumnBase> columns)
    {
      for (var itemIndex = 0; itemIndex < items.Count; itemIndex++)
      {
        for (var columnIndex = 0; columnIndex < columns.Count; columnIndex++)
        {
          var dataContext = columns[columnIndex].GetValueForItem(items[itemIndex]);
          var rowIndex = startRowIndex + itemIndex;
          var columnIndex2 = startColumnIndex + columnIndex;
          worksheet.Cells[rowIndex, columnIndex2].SetValue(dataContext == null
            ? string.Empty
            : dataContext.ToString());
        }
      }

      // The white fill runs from column 0 to the last written column, so it also covers any indent
      // columns to the left of the data.
      IFill fill = new PatternFill(PatternType.Solid, Colors.White, Colors.Transparent);
      worksheet.Cells[startRowIndex, 0, startRowIndex + items.Count - 1, startColumnIndex + columns.Count - 1]
        .SetFill(fill);
    }

    /// <summary>
    /// Counts a group's ancestors: 0 for a top-level group and 1 for its child.
    /// </summary>
    int GetGroupLevel(IGroup group)
    {
      var count = 0;
      var parentGroup = group.ParentGroup;
      while (parentGroup != null)
      {
        count++;
        parentGroup = parentGroup.ParentGroup;
      }

      return count;
    }

    /// <summary>
    /// Builds the header from the person's identifiers plus condition-specific test details. It
    /// runs at construction and for matching UpdateTestLocal messages, and it ignores a test from
    /// another collection.
    /// </summary>
    private void UpdateHeader(ITestBase test)
    {
      if (this.Data.CollectionId != test.CollectionId)
      {
        return;
      }

      var template = test.ProtocolStep.Template;
      var conditionCode = template.Condition.TestConditionId;
      var person = test.Person;
      var personData = string.Empty;

      // Name, PID and FID are joined with " | ". When no earlier part exists, the identifier gets
      // a leading space instead; for example, a PID of 42 alone gives " PID: 42".
      if (!person.Name.IsNullOrEmpty())
      {
        personData = person.Name ?? "";
      }

      if (!person.Pid.IsNullOrEmpty())
      {
        if (!personData.IsNullOrEmpty())
        {
          personData += " | PID: " + person.Pid;
        }
        else
        {
          personData += " PID: " + person.Pid;
        }
      }

      if (!person.Fid.IsNullOrEmpty())
      {
        if (!personData.IsNullOrEmpty())
        {
          personData += " | FID: " + person.Fid;
        }
        else
        {
          personData += " FID: " + person.Fid;
        }
      }

      // RJ and H jump tests also show the test side.
      if (test is JumpTest && (conditionCode == TestConditionCode.Rj || conditionCode == TestConditionCode.H))
      {
        personData += " | " + test.Description + " | " + test.TestSide.ToString() + " | " + test.Taken.ToLongDateString();
      }
      else if (conditionCode == TestConditionCode.DS)
      {
        // Total load is the included share of the used body weight plus the external load. For
        // example, 80 kg used weight, 50% included and 20 kg external give 60 kg.
        var weight = template.BodyWeightPercentage;
        var bodyWeight = test.UsedWeight;
        var externalLoad = test.ExternalLoad;
        var bwValue = bodyWeight * weight / 100;
        var bodyWeightIncluded = template.BodyWeightIncluded;
        var resistance = bodyWeight * bodyWeightIncluded / 100 + externalLoad;

        personData += $" | {test.Description} | {test.TestSide.ToString()} | External load: {externalLoad}kg | Perc. of bw inc.: {bodyWeightIncluded}% | Total load: {resistance}kg | {test.Taken.ToLongDateString()}";
      }
      else if (conditionCode == TestConditionCode.Crun)
      {
        // Shuttle-run settings come from template properties, and any value that fails to parse is
        // taken as 0.
        int gates;
        int.TryParse(template.GetProperty("Gates"), out gates);
        int restTimeInt;
        int.TryParse(template.GetProperty("RestTime"), out restTimeInt);
        int inRow;
        int.TryParse(template.GetProperty("ShuttleRuns"), out inRow);
        var totalDistanceVal = 0f;
        var gatesString = "";

        // With a single gate, distance is lap length times number of runs; for example, 20 m laps
        // and 5 runs give 100 m. With dual gates, the stored total distance is used. Any other
        // gate count leaves the gates text empty and the distance at 0.
        switch (gates)
        {
          case 1:
            gatesString = "Gates: Single";
            int.TryParse(template.GetProperty("ShuttleLapLength"), out var distanceStep);
            totalDistanceVal = distanceStep * inRow;
            break;
          case 2:
            gatesString = "Gates: Dual";
            float.TryParse(template.GetProperty("TotalDistance"), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out var totalDistance);

            totalDistanceVal = totalDistance;
            break;
        }

        var restTimeString = string.Format($"Rest Time: {restTimeInt}sec");
        var numRuns = string.Format($"Number of Runs: {inRow}");
        var totalDistStr = string.Format($"Total Distance: {totalDistanceVal}m");

        // The total sums the interval times of all results, and the cast expects every result to
        // be a SpeedTestResult. The total is shown only when it is greater than zero.
        var timeForAllRuns = test.Results.Cast<SpeedTestResult>().Sum(t => t.IntervalTime);

        personData += $" | {test.Description} | {gatesString} | {restTimeString} | {numRuns} | {totalDistStr}";

        if (timeForAllRuns > 0)
        {
          // The invariant culture writes the time with a decimal point whatever the user's locale.
          var totalTime = $"Total Time: {timeForAllRuns.ToString(CultureInfo.InvariantCulture)}sec";
          personData += $" | {totalTime}";
        }

        personData += $" | {test.Taken.ToLongDateString()}";
      }
      else if (conditionCode == TestConditionCode.Rev)
      {
        // For Rev tests the test side is labelled as the turn leg.
        personData += " | " + "Turn leg: " + test.TestSide.ToString();

        personData += " | " + test.Description + " | " + test.Taken.ToLongDateString();
      }
      else
      {
        personData += " | " + test.Description + " | " + test.Taken.ToLongDateString();
      }

      // The finished text replaces the header; for speed tests, the constructor may overwrite it
      // afterwards.
      this.ReportHeader.Text = personData;
    }
  }
}
