#region Imports

using System;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Interfaces.Tests;
using Privivia.ObdeRex.Domain.Services.Tools;

#endregion

namespace Privivia.ObdeRex.Controls.Tables
{
  /// <summary>
  /// Interaction logic for RunningEconomyTestTableControl.xaml
  /// </summary>
  public partial class RunningEconomyTestTableControl : TestTableControlBase, INotifyPropertyChanged
  {
    private DataTable _dataTable;

    #region Events

    public event PropertyChangedEventHandler PropertyChanged;

    #endregion

    #region Constructors

    /// <summary>
    /// Data is set after InitializeComponent, so the table is built later by Initialize rather than
    /// here.
    /// </summary>
    public RunningEconomyTestTableControl(ITestBase data)
    {
      InitializeComponent();
      DataGridTable = RunningEconomyTestTable;
      Data = data;
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// The grid drops its view before the table behind it is disposed.
    /// </summary>
    public override void Dispose()
    {
      if (RunningEconomyTestTable.ItemsSource != null)
      {
        RunningEconomyTestTable.ItemsSource = null;
      }
      if (_dataTable != null)
      {
        _dataTable.Dispose();
      }
      base.Dispose();
    }

    #endregion

    #region Protected Methods

    /// <summary>
    /// Rebuilds from Data, not from the argument; BuildTable replaces _dataTable with a new
    /// instance.
    /// </summary>
    protected override void UpdateTableData(ITestBase data)
    {
      _dataTable?.Clear();
      BuildTable();
    }
    protected virtual void NotifyOnPropertyChanged(string propertyName = null)
    {
      PropertyChangedEventHandler handler = PropertyChanged;
      if (handler != null)
        handler(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Any menu item maps to the first result, so both menu entries act on the same result.
    /// </summary>
    protected override Tuple<Domain.Interfaces.TestResults.ITestResult, ITestBase> CheckClickedMenuItem(MenuItem menuItem)
    {
      if (menuItem != null && Data != null && Data.Results.Any())
      {
        return new Tuple<Domain.Interfaces.TestResults.ITestResult, ITestBase>(Data.Results.First(), Data);
      }
      return base.CheckClickedMenuItem(menuItem);
    }

    #endregion
    #region Private Methods
    /// <summary>
    /// Runs as a routed event handler and may fire more than once; once the table has columns, it
    /// is not rebuilt.
    /// </summary>
    protected override void Initialize(object sender, RoutedEventArgs routedEventArgs)
    {
      if (_dataTable != null && _dataTable.Columns.Count > 0)
      {
        return;
      }
      Initialize();
      BuildTable();
    }

    private void BuildTable()
    {
      // If Data is not a RunningEconomyTest or has no results, the header fields and grid keep
      // their previous values.
      var runningEconomTest = Data as RunningEconomyTest;

      // Skip if has no results
      if (runningEconomTest == null ||
          runningEconomTest.Results.Count == 0)
      {
        return;
      }

      var bodyWeight = runningEconomTest.UsedWeight;

      // Age counts full years: birth year taken from the current year, less one if this year's
      // birthday has not yet passed.
      Age = runningEconomTest.Person.Age.ToString(CultureInfo.InvariantCulture);
      PersonName = runningEconomTest.Person.Name;
      Gender = runningEconomTest.Person.Gender;
      BodyWeight = bodyWeight.ToString("F2");
      Exercise = runningEconomTest.Description;
      Comment = runningEconomTest.Comment;
      Side = runningEconomTest.TestSide.ToString();
      Date = runningEconomTest.Taken.ToShortDateString().ToString(CultureInfo.InvariantCulture);
      ExecTime =
        runningEconomTest.Taken.ToShortTimeString().ToString(CultureInfo.InvariantCulture);

      // Every result must be a RunningEconomyTestResult, or the cast throws; rows are sorted by
      // stride.
      var results = runningEconomTest.Results.Cast<RunningEconomyTestResult>().OrderBy(t => t.Stride).ToList();

      // The column order must match the value order in Rows.Add below.
      _dataTable = new DataTable();

      _dataTable.Columns.Add("ExecTime", typeof(string));
      _dataTable.Columns.Add("Stride", typeof(string));
      _dataTable.Columns.Add("Incline", typeof(string));
      _dataTable.Columns.Add("Velocity", typeof(string));
      _dataTable.Columns.Add("Distance", typeof(string));
      _dataTable.Columns.Add("Side", typeof(string));
      _dataTable.Columns.Add("tc", typeof(string));
      _dataTable.Columns.Add("tf", typeof(string));
      _dataTable.Columns.Add("StepLength", typeof(string));
      _dataTable.Columns.Add("StepFreq", typeof(string));
      _dataTable.Columns.Add("Imbalance", typeof(string));
      _dataTable.Columns.Add("StrideAng", typeof(string));
      _dataTable.Columns.Add("LegStiffness", typeof(string));
      _dataTable.Columns.Add("VertStiffness", typeof(string));
      _dataTable.Columns.Add("VertOsc", typeof(string));
      _dataTable.Columns.Add("StrideSide", typeof(string));
      _dataTable.Columns.Add("StrideLength", typeof(string));

      foreach (RunningEconomyTestResult result in results)
      {
        // Overwritten for every row, so after the loop Side holds the last result's side, not the
        // test side set above.
        Side = result.Side.ToString();

        // Start 12345 becomes "12.345"; StepLength 1.234 becomes 123 after scaling by 100; a NaN
        // leg stiffness shows as "0".
        _dataTable.Rows.Add((result.Start / 1000.0).ToString("F3")
          , result.Stride
          , result.Incline
          , result.Velocity.ToString("F2")
          , result.Distance.ToString("F2")
          , result.Side
          , result.ContactTime
          , result.FlightTime
          , Math.Round(result.StepLength * 100.0)
          , result.StepFreq.ToString("F2")
          , result.Imbalance.ToString("F2")
          , result.StrideAngle.ToString("F1")
          , double.IsNaN(result.LegStiffness) ? "0" : result.LegStiffness.ToString("F1")
          , result.VerticalStiffness.ToString("F1")
          , result.VerticalOscillation.ToString("F1")
          , result.StrideSideString
          , Math.Round(result.StrideLength));
      }

      RunningEconomyTestTable.ItemsSource = _dataTable.AsDataView();
    }


    #endregion
  }
}
