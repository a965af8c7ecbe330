/*
 * Writes one test, or a list of tests, to disk in one of two forms. The first is
 * semicolon-separated text with a timestamp column followed by one column per sensor value. The
 * second is a C3D file whose analog channels are brought to a common rate. The single-test
 * constructors load the sensor panels and the Start/End window, while DirectExport and
 * SaveAsCsvBatch loop over a test list, set _test, _exportData, Start and End for each test and
 * then reuse SaveAsCsv, so those fields are shared state that every export step overwrites. Apart
 * from PVM tests, SaveAsCsv gathers each panel's rows into CsvExportContainer entries, merges
 * their timestamps into one sorted list and writes a row per timestamp, leaving blank cells where
 * a panel has no sample. SaveAsC3D brings every series to a sample rate that is a whole multiple
 * of the frame rate, pads shorter series to the longest one and packs them frame by frame.
 */
using Caliburn.Micro;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Common.Extensions;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Messages;
using Privivia.ObdeRex.Domain.Entities.Sensors;
using Privivia.ObdeRex.Domain.Entities.Shared;
using Privivia.ObdeRex.Domain.Entities.System.Collections.Generic;
using Privivia.ObdeRex.Domain.Entities.Template;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Entities.Units;
using Privivia.ObdeRex.Domain.Interfaces.Messages;
using Privivia.ObdeRex.Domain.Interfaces.Sensors;
using Privivia.ObdeRex.Domain.Interfaces.Tests;
using Privivia.ObdeRex.Domain.Interfaces.TestResults;
using Privivia.ObdeRex.Domain.Services.Tools;
using WPFLocalizeExtension.Engine;
using WPFLocalizeExtension.Extensions;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace Privivia.ObdeRex.Domain.Entities.TestExport
{
    /// <summary>
    /// Holds the state of one export run; Dispose drops the test references, clears the lists and
    /// disposes the C3D table.
    /// </summary>
    public class AdvancedTestExport : IDisposable
    {
        /// <summary>
        /// Test read by SaveAsCsv (PvmTest check and PVM rows), SaveAsC3D and the batch loop;
        /// replaced per test in SaveAsCsvBatch.
        /// </summary>
        private ITestBase _test;
        /// <summary>
        /// Own copy of the list given to the batch constructor, so clearing it never touches the
        /// caller's collection; null when a single-test constructor was used.
        /// </summary>
        private readonly List<ITestBase> _testList;
        /// <summary>
        /// Built by SaveAsC3D with one row per exported series (name, x, y, unit, unit type) and
        /// disposed in Dispose.
        /// </summary>
        private DataTable _exportDataTable;

        /// <summary>
        /// Inclusive timestamp window: only samples with Start &lt;= key &lt;= End are exported.
        /// SaveAsCsv's PVM branch and SaveAsC3D shift both values in place by the test's
        /// TimestampOffset before filtering.
        /// </summary>
        public double Start { get; set; }
        public double End { get; set; }

        /// <summary>
        /// Resolved from the Caliburn.Micro container when the object is created; carries the
        /// progress messages published by DirectExport.
        /// </summary>
        private readonly IEventAggregator _eventAggregator = IoC.Get<IEventAggregator>();

        /// <summary>
        /// Write-only; swaps the test that later SaveAs calls read.
        /// </summary>
        public TestBase Test
        {
            set
            {
                _test = value;
            }
        }

        /// <summary>
        /// Set only by the panel constructor: true when at least one panel has samples and a
        /// DataDescription.
        /// </summary>
        public bool CanExport { get; private set; }

        /// <summary>
        /// Per-panel row sets that SaveAsCsv fills and then reads to build rows; DirectExport and
        /// SaveAsCsvBatch clear it before each file so containers from the previous test don't add
        /// columns.
        /// </summary>
        private List<CsvExportContainer> _csvExportContainers = new List<CsvExportContainer>();
        /// <summary>
        /// Sensor panels written by the non-PVM CSV path; sorted by sensor name in the panel
        /// constructor so column order is stable, and replaced per file in DirectExport and
        /// SaveAsCsvBatch.
        /// </summary>
        private List<IRawDataPanel> _exportData = new List<IRawDataPanel>();

        public AdvancedTestExport(TestBase test)
        {
            _test = test;
        }

        /// <summary>
        /// Batch mode, used by DirectExport and the csvBatch format; a null list becomes empty, so
        /// DirectExport only sends the shutdown message.
        /// </summary>
        public AdvancedTestExport(IEnumerable<ITestBase> testList)
        {
            _testList = testList != null ? testList.ToList() : new List<ITestBase>();
        }

        /// <summary>
        /// Partial sensor panels are appended to the caller's list first, so they are sorted
        /// together with the others by TemplateSensor.Name.
        /// </summary>
        public AdvancedTestExport(TestBase test, List<RawDataPanel> exportData)
        {
            _test = test;
            AddPartialData(exportData);
            _exportData.AddRange(exportData.OrderBy(t => t.TemplateSensor.Name));
            // Panels without samples or without a description would give empty or header-less
            // columns, so only panels with both are kept; when none qualify the list stays
            // unfiltered and CanExport stays false.
            CanExport = _exportData.Any(t => t.Data.Count > 0 && t.DataDescription != null);
            if (CanExport)
            {
                _exportData = new Castle.Components.DictionaryAdapter.EditableList<IRawDataPanel>(_exportData.Where(t => t.Data.Count > 0 && t.DataDescription != null));
            }
        }

        /// <summary>
        /// Saves the test data in the given format.
        /// </summary>
        /// <param name="format">Format of the export (CSV/C3D).</param>
        /// <param name="path">File path.</param>
        /// <param name="parameters">Line by line or sample rate decimation.</param>
        public void SaveAs(string format, string path, IList<object> parameters = null)
        {
            // Unknown formats do nothing. csvBatch ignores parameters and iterates _testList, so
            // it belongs with the list constructor.
            switch (format)
            {
                case "csv":
                    {
                        // For csv, parameters[0] is the target sample rate as an int (0 keeps
                        // native timestamps) and parameters[1] the decimal separator string.
                        SaveAsCsv(path, parameters);
                        break;
                    }
                case "csvBatch":
                    {
                        SaveAsCsvBatch(path, "option");
                        break;
                    }
                case "c3d":
                    {
                        // For c3d, parameters[0] is a bool that enables parameters[1], an int
                        // frame rate replacing the default of 200.
                        SaveAsC3D(path, parameters);
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
        }

        /// <summary>
        /// Writes one CSV per chosen result of every test in _testList into the folder path.
        /// Progress goes through the event aggregator: setup with the test count, an update per
        /// test, then a final update and a finished message.
        /// </summary>
        public async Task DirectExport(string format, string path, IList<object> parameters = null)
        {
            // With no tests only the shutdown message is published and nothing is written.
            if (_testList == null || !_testList.Any())
            {
                IMessage messageFinish = new GenericMessage(MessageActions.ProgressShutdown);
                _eventAggregator.PublishOnUIThreadAsync(messageFinish);
                return;
            }

            var startMessage = "Exporting test(s) to CSV file(s). Do not close the application until export is finished.";
            IMessage startProgressBar = new GenericMessage(MessageActions.ProgressSetup, (double)_testList.Count, startMessage);
            _eventAggregator.PublishOnUIThreadAsync(startProgressBar);
            double count = 0;
            foreach (ITestBase test in _testList)
            {
                // Inside the loop progress stops one short of the total, e.g. with 4 tests the
                // updates are 1, 2, 3, 3; the value equal to the total is sent only after the
                // loop.
                if (++count == _testList.Count)
                {
                    --count;
                }

                IMessage message = new GenericMessage(MessageActions.ProgressUpdate, count);
                _eventAggregator.PublishOnUIThreadAsync(message);

                try
                {
                    // Awaited before Results and Data are read, since both branches below depend
                    // on them.
                    await test.ExtendRawDataAsync();
                    if (test.Results.Any())
                    {
                        List<ITestResult> results = new List<ITestResult>();
                        // For speed tests only results flagged Basic are exported, and if none is
                        // flagged all results are used; the type of the first result decides for
                        // the whole list.
                        if (test.Results.First() is SpeedTestResult)
                        {
                            results = test.Results.Cast<SpeedTestResult>().Where(r => r.Basic).Cast<ITestResult>().ToList();
                            if (!results.Any())
                            {
                                results = test.Results.ToList();
                            }
                        }
                        else
                        {
                            results = test.Results.ToList();
                        }
                        foreach (var result in results)
                        {
                            // FindDataRange gives the sample range for this result (Item1) and a
                            // stop flag (Item2); CreateExportData turns the range into panels plus
                            // the Start and End timestamps used as the export window.
                            var dataRange = CommonMethods.FindDataRange(result);
                            var csvData = dataRange.Item1;
                            var exportData = CommonMethods.CreateExportData(test, csvData);
                            if (exportData.Item1 != null && exportData.Item1.Any())
                            {
                                // Name is built from description, last and first name and Taken as
                                // dd-MM-yyyy_HH-mm-ss, with the result's position appended when each
                                // of several results gets its own file.
                                var fileName = $"{test.Description}_{test.Person.LastName} {test.Person.FirstName}" +
                                               $"_{test.Taken:dd-MM-yyyy}_{test.Taken:HH-mm-ss}" +
                                               (results.Count > 1 && !dataRange.Item2 ? $"_{results.IndexOf(result) + 1}" : "") + ".csv";
                                var filePath = Path.Combine(path, fileName);

                                Start = exportData.Item2;
                                End = exportData.Item3;
                                _exportData = new List<IRawDataPanel>(exportData.Item1.ToList());
                                // Containers from the previous file must go, otherwise their
                                // columns and timestamps would be written again.
                                _csvExportContainers?.Clear();
                                SaveAsCsv(filePath, parameters);

                                // When FindDataRange sets the flag, the remaining results of this
                                // test are skipped.
                                if (dataRange.Item2)
                                {
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Tests without results fall back to the range FindDataRange computes from
                        // the test itself when no result is given.
                        if (test.Data.Any())
                        {
                            int[] triggerDataRange = CommonMethods.FindDataRange(null, test).Item1;
                            var exportData = CommonMethods.CreateExportData(test, triggerDataRange);
                            if (exportData.Item1 != null && exportData.Item1.Any())
                            {
                                var fileName = $"{test.Description}_{test.Person.LastName} {test.Person.FirstName}" +
                                               $"_{test.Taken:dd-MM-yyyy}_{test.Taken:HH-mm-ss}.csv";
                                var filePath = Path.Combine(path, fileName);

                                Start = exportData.Item2;
                                End = exportData.Item3;
                                _exportData = new List<IRawDataPanel>(exportData.Item1.ToList());
                                _csvExportContainers?.Clear();
                                SaveAsCsv(filePath, parameters);
                            }
                        }
                    }
                }
                catch (Exception exception)
                {
                    // A failing test is logged and the loop goes on with the next one, so a single
                    // error doesn't end the batch or skip the final progress messages.
                    IoC.Get<Castle.Core.Logging.ILogger>().Error("[AdvancedTestExport.DirectExport] - Error message bellow.");
                    IoC.Get<Castle.Core.Logging.ILogger>().Error(exception.Message);
                }
            }

            // Final update sets progress to the full count before the finished message.
            IMessage endMessage = new GenericMessage(MessageActions.ProgressUpdate, (double)_testList.Count);
            _eventAggregator.PublishOnUIThreadAsync(endMessage);
            startMessage = "Export to CSV file(s) completed.";
            IMessage finisProgress = new GenericMessage(MessageActions.ProgressFinished, startMessage);
            _eventAggregator.PublishOnUIThreadAsync(finisProgress);
        }

        /// <summary>
        /// Drops the test, clears the owned lists and disposes the C3D table if SaveAsC3D built
        /// one.
        /// </summary>
        public void Dispose()
        {
            _test = null;
            _testList?.Clear();
            _exportDataTable?.Dispose();
            _exportData.Clear();
            _csvExportContainers.Clear();
        }

        /// <summary>
        /// Writes one file: a header row built from the panels' descriptions, then one row per
        /// timestamp in [Start, End]. PVM tests are read from _test.Data directly, all others from
        /// _exportData through CsvExportContainer entries.
        /// </summary>
        private void SaveAsCsv(string path, IList<object> parameters = null)
        {
            List<int> timestamps = new List<int>();
            var sw = new StreamWriter(path);
            var sb = new StringBuilder("timestamp");
            // The thread culture is switched to the installed UI culture for the whole write and
            // restored at the end; the default decimal separator and any culture-dependent
            // formatting below come from it.
            var currentCultureTemp = CultureInfo.CurrentCulture;
            var currentUICulture = CultureInfo.InstalledUICulture;
            Thread.CurrentThread.CurrentCulture = currentUICulture;
            try
            {
            var singleSampleRate = 0;
            var numberDecimalSeparator = Convert.ToString(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);
            // parameters[0] must be a boxed int and parameters[1] a string or the casts throw; a
            // blank separator keeps the culture's one.
            if (parameters != null)
            {
                singleSampleRate = (int)parameters[0];
                var parameterSeparator = ((string)parameters[1]).Trim();
                numberDecimalSeparator = parameterSeparator.IsNullOrEmpty() ? numberDecimalSeparator : parameterSeparator;
            }
            // Header: one column per DataDescription entry after index 0, which is the timestamp
            // written once as "timestamp"; e.g. a description of length 3 adds two columns.
            foreach (var exportDataSet in _exportData.Where(t => t.Data.Count > 0 && t.DataDescription != null))
            {
                var currentDataDescription = exportDataSet.DataDescription;
                // Trigger panels repeat their columns once per trigger key, each prefixed with
                // that key.
                if (exportDataSet.TriggerData.Any())
                {
                    foreach (var element in exportDataSet.TriggerData)
                    {
                        var triggerKey = element.Key;
                        for (int i = 1; i < currentDataDescription.Length; i++)
                        {
                            sb.AppendFormat(";{0}", triggerKey + " " + currentDataDescription[i]);
                        }
                    }
                }
                else
                {
                    for (int i = 1; i < currentDataDescription.Length; i++)
                    {
                        var dataDescription = exportDataSet.TemplateSensor.Name;
                        // For unit type 5 sensors without a custom name the localized side is
                        // appended to the sensor name.
                        if (exportDataSet.SingleUnit && exportDataSet.TemplateSensor.UnitTypeMseId == Constants.MSE_EMG_01 && !exportDataSet.TemplateSensor.CustomName)
                        {
                            var side = Enum.GetName(typeof(TestSide), exportDataSet.TemplateSensor.Side);
                            if (side != null)
                            {
                                new LocExtension(side).ResolveLocalizedValue(out string sideDescription);
                                dataDescription = dataDescription + " " + sideDescription;
                            }
                        }
                        else if (exportDataSet.SingleUnit && exportDataSet.TemplateSensor.UnitTypeMseId == Constants.MSE_CFM_01)
                        {
                            // Unit type 16: columns 1 to 3 get a localized Both, Left or Right
                            // suffix, and any further column keeps the plain name.
                            var kneeSide = "";
                            switch (i)
                            {
                                case 1:
                                    kneeSide = "Both";
                                    break;
                                case 2:
                                    kneeSide = "Left";
                                    break;
                                case 3:
                                    kneeSide = "Right";
                                    break;
                            }
                            if (!kneeSide.IsNullOrEmpty())
                            {
                                new LocExtension(kneeSide).ResolveLocalizedValue(out string kneeSideDescription);
                                dataDescription = dataDescription + " " + kneeSideDescription;
                            }
                        }
                        else if (exportDataSet.SingleUnit && exportDataSet.TemplateSensor.ThePartOfCombinedUnit)
                        {
                            var side = Enum.GetName(typeof(TestSide), exportDataSet.TemplateSensor.Side);
                            if (side != null)
                            {
                                new LocExtension(side).ResolveLocalizedValue(out string sideDescription);
                                dataDescription = dataDescription + " " + sideDescription;
                            }
                        }
                        else if (exportDataSet.CombinedUnit)
                        {
                            var side = Enum.GetName(typeof(TestSide), exportDataSet.TemplateSensor.Side);
                            if (side != null)
                            {
                                new LocExtension(side).ResolveLocalizedValue(out string sideDescription);
                                dataDescription = dataDescription + " " + sideDescription;
                                // Combined unit type 3 also marks column 1 with F and column 2
                                // with fF.
                                if (exportDataSet.TemplateSensor.CombinedUnitTypeId == Constants.ForcePoleSensor)
                                {
                                    if (i == 1)
                                    {
                                        dataDescription += " F";
                                    }
                                    else if (i == 2)
                                    {
                                        dataDescription += " fF";
                                    }
                                }                                
                            }
                        }
                        // Each header cell is "<name with suffixes> <description entry>", preceded
                        // by the separator so the row starts with "timestamp".
                        sb.AppendFormat(";{0}", dataDescription + " " + currentDataDescription[i]);
                    }
                }
            }

            sw.WriteLine(sb.ToString());

            // PVM tests skip the containers: rows come straight from the raw dictionaries of
            // _test.Data, and no resampling or chosen decimal separator is applied.
            if (_test is PvmTest)
            {
                var rawData = new List<ObjectArrayDictionary2>();
                var rawDataA = new ObjectArrayDictionary2();
                var rawDataB = new ObjectArrayDictionary2();
                // Start and End are shifted by TimestampOffset before they are compared with the
                // raw keys.
                Start += _test.TimestampOffset;
                End += _test.TimestampOffset;
                // Sorted by sensor name so the column order is fixed.
                foreach (ITestData testData in _test.Data.OrderBy(data => data.SensorName))
                {
                    if (testData.TemplateUnit.PreferredSensor is PvmSensor)
                    {
                        rawDataA = new ObjectArrayDictionary2();
                        rawDataB = new ObjectArrayDictionary2();
                        foreach (var pair in testData.RawData)
                        {
                            // PVM sensor rows are split by the byte flag at index 1. Flag 0 rows
                            // keep the timestamp plus entries 2 to Length-7, so a 10-entry row
                            // becomes [v0, v2, v3]; other rows keep the timestamp plus entries 2
                            // to the end.
                            if ((byte)pair.Value[1] == 0)
                            {
                                var newData = new object[pair.Value.Length - 7];
                                newData[0] = pair.Value[0];
                                Array.Copy(pair.Value, 2, newData, 1, pair.Value.Length - 8);
                                rawDataA.Add(pair.Key, newData);
                            }
                            else
                            {
                                var newData = new object[pair.Value.Length - 1];
                                newData[0] = pair.Value[0];
                                Array.Copy(pair.Value, 2, newData, 1, pair.Value.Length - 2);
                                // These rows are filed under Key - 1, so they land on the output
                                // row of the preceding timestamp.
                                rawDataB.Add(pair.Key-1, newData);
                            }
                        }
                        rawData.Add(rawDataA);
                        rawData.Add(rawDataB);
                    }
                    else
                    {
                        rawData.Add(testData.RawData);
                    }
                }

                // Collects the keys inside the window from every non-empty dictionary; they are
                // sorted below to give the row order.
                foreach (var timestamp in rawData.Where(t => t.Count > 0).SelectMany(data => data.Keys.Where(t => t >= Start && t <= End), (data, collection) => new { data, collection }).Where(a => !timestamps.Contains(a.collection)).Select(a => a.collection).Distinct().ToList())
                {
                    timestamps.Add(timestamp);
                }

                timestamps.Sort();
                foreach (var timeStamp in timestamps)
                {
                    // Timestamps use the invariant culture, so that column doesn't depend on the
                    // switched thread culture.
                    var sbValue = new StringBuilder(timeStamp.ToString(CultureInfo.InvariantCulture));
                    foreach (var dataRow in rawData.Where(t => t.Count > 0))
                    {
                        var exportDataCurrentRow = dataRow.Where(t => t.Key == timeStamp);

                        var exportDataSets = exportDataCurrentRow as KeyValuePair<int, object[]>[] ?? exportDataCurrentRow.ToArray();
                        // A dictionary without a row at this timestamp adds one empty cell per
                        // value column, i.e. its first row's length minus the timestamp.
                        if (!exportDataSets.Any())
                        {
                            for (int i = 1; i < dataRow.Values.First().Length; i++)
                            {
                                sbValue.Append(";");
                            }
                        }
                        else
                        {
                            // Values are written from index 1 on with AppendFormat, which formats
                            // with the thread culture rather than numberDecimalSeparator.
                            for (int i = 1; i < exportDataSets.First().Value.Length; i++)
                            {
                                sbValue.AppendFormat(";{0}", exportDataSets.First().Value[i]);
                            }
                        }
                    }
                    sw.WriteLine(sbValue.ToString());
                }
            }
            else
            {
                int numberOfRows = 0;
                // Without a target rate every panel keeps its own timestamps.
                if (singleSampleRate == 0)
                {
                    foreach (IRawDataPanel exportDataSet in _exportData.Where(t => t.Data.Count > 0))
                    {
                        int dataDescriptionCount = exportDataSet.DataDescription.Count();
                        // Add all timestamps from triggers to export data.
                        if (exportDataSet.TriggerData.Any())
                        {
                            foreach (var element in exportDataSet.TriggerData)
                            {
                                // Rows are sorted by timestamp and cut to the description's length
                                // so they line up with the header; DataKeys holds the same sorted
                                // timestamps for the binary search in GetIndex.
                                var cec = new CsvExportContainer
                                {
                                    UnitType = exportDataSet.CombinedUnit ? 0 : exportDataSet.TemplateSensor.UnitTypeMseId,
                                    RawData = element.Value.Value.OrderBy(t => (int)t[0]).Select(d => new KeyValuePair<int, object[]>((int)d[0], d.SubArray(0, dataDescriptionCount))).ToList(),
                                    DataKeys = element.Value.Value.OrderBy(t => (int)t[0]).Select(t => (int)t[0]).ToList()
                                };
                                // Must be set before Add: the container is a struct, so the list
                                // stores a copy and later changes to cec wouldn't reach it.
                                cec.IsTrigger = true;
                                _csvExportContainers.Add(cec);
                            }
                        }
                        else
                        {
                            var cec = new CsvExportContainer
                            {
                                UnitType = exportDataSet.CombinedUnit ? 0 : exportDataSet.TemplateSensor.UnitTypeMseId,
                                DataKeys = exportDataSet.Data.OrderBy(t => (int)t[0]).Select(t => (int)t[0]).ToList()
                            };
                            // Unit type 5 panels take one entry fewer from Data; the last
                            // described column comes from a second container built from MrmsData
                            // right after, so the header's column count still matches.
                            if (!exportDataSet.CombinedUnit && exportDataSet.TemplateSensor.UnitTypeMseId == Constants.MSE_EMG_01)
                            {
                                cec.RawData = exportDataSet.Data.OrderBy(t => (int)t[0]).Select(d => new KeyValuePair<int, object[]>((int)d[0],
                                                  d.SubArray(0, exportDataSet.DataDescription.Length - 1))).ToList();
                            }
                            else
                            {
                                cec.RawData = exportDataSet.Data.OrderBy(t => (int)t[0]).Select(d => new KeyValuePair<int, object[]>((int)d[0],
                                                  d.SubArray(0, exportDataSet.DataDescription.Length))).ToList();
                            }
                            
                            _csvExportContainers.Add(cec);
                            if (!exportDataSet.CombinedUnit && exportDataSet.TemplateSensor.UnitTypeMseId == Constants.MSE_EMG_01)
                            {
                                cec = new CsvExportContainer
                                {
                                    UnitType = exportDataSet.CombinedUnit ? 0 : exportDataSet.TemplateSensor.UnitTypeMseId,
                                    RawData = exportDataSet.MrmsData.OrderBy(t => (int)t[0]).Select(d => new KeyValuePair<int, object[]>((int)d[0], d)).ToList(),
                                    DataKeys = exportDataSet.MrmsData.OrderBy(t => (int)t[0]).Select(t => (int)t[0]).ToList()
                                };
                                _csvExportContainers.Add(cec);
                            }
                        }
                    }
                }
                else
                {
                    // With a target rate only panels whose own rate is below it are upsampled;
                    // triggers and unit type 5 panels are copied as in the branch above.
                    foreach (IRawDataPanel exportDataSet in _exportData)
                    {
                        int decimation = 0;
                        int dataDescriptionCount = exportDataSet.DataDescription.Count();
                        if (exportDataSet.TriggerData.Any())
                        {
                            foreach (var element in exportDataSet.TriggerData)
                            {
                                var cec = new CsvExportContainer
                                {
                                    UnitType = exportDataSet.CombinedUnit ? 0 : exportDataSet.TemplateSensor.UnitTypeMseId,
                                    RawData = element.Value.Value.OrderBy(t => (int)t[0]).Select(d => new KeyValuePair<int, object[]>((int)d[0], d.SubArray(0, dataDescriptionCount))).ToList(),
                                    DataKeys = element.Value.Value.OrderBy(t => (int)t[0]).Select(t => (int)t[0]).ToList()
                                };
                                cec.IsTrigger = true;
                                _csvExportContainers.Add(cec);
                            }
                        }
                        else
                        {
                            var cec = new CsvExportContainer
                            {
                                UnitType = exportDataSet.CombinedUnit ? 0 : exportDataSet.TemplateSensor.UnitTypeMseId,
                                DataKeys = exportDataSet.Data.OrderBy(t => (int)t[0]).Select(t => (int)t[0]).ToList()
                            };

                            if (!exportDataSet.CombinedUnit && exportDataSet.TemplateSensor.UnitTypeMseId == Constants.MSE_EMG_01)
                            {
                                cec.RawData = exportDataSet.Data.OrderBy(t => (int)t[0]).Select(d => new KeyValuePair<int, object[]>((int)d[0],
                                                  d.SubArray(0, dataDescriptionCount - 1))).ToList();
                                cec.DataKeys = exportDataSet.Data.OrderBy(t => (int)t[0]).Select(t => (int)t[0]).ToList();
                                _csvExportContainers.Add(cec);                                
                                cec = new CsvExportContainer
                                {
                                    UnitType = exportDataSet.CombinedUnit ? 0 : exportDataSet.TemplateSensor.UnitTypeMseId,
                                    RawData = exportDataSet.MrmsData.OrderBy(t => (int)t[0]).Select(d => new KeyValuePair<int, object[]>((int)d[0], d)).ToList(),
                                    DataKeys = exportDataSet.MrmsData.OrderBy(t => (int)t[0]).Select(t => (int)t[0]).ToList()
                                };
                                _csvExportContainers.Add(cec);
                            }
                            else
                            {
                                decimation = exportDataSet.SampleRate;
                                // Upsampling runs when the panel has a known rate below the
                                // target, e.g. 100 Hz data with a target of 1000.
                                if (decimation != 0 && decimation < singleSampleRate)
                                {
                                    var temp = new HashSet<object[]>();
                                    // x holds the in-window timestamps as floats, and result holds
                                    // the in-window rows cut to the description's length; both use
                                    // the same window, so they have the same count.
                                    var xValues = exportDataSet.Data.Where(t => (int)t[0] >= Start && (int)t[0] <= End).Select(t => (int)t[0]).ToArray();
                                    var xValuesArray = Array.ConvertAll(xValues, element => (float)element);
                                    var yValues = new List<float[]>();
                                    var xValuesNew = new float[] { };
                                    var result = exportDataSet.Data.OrderBy(t => (int)t[0]).Where(t => (int)t[0] >= Start && (int)t[0] <= End).Select(d => d.SubArray(0, exportDataSet.DataDescription.Length)).ToList();
                                    // Interpolation needs at least two points; with fewer the
                                    // panel adds no container.
                                    if (result.Any() && result.Count() >= 2)
                                    {
                                        for (int i = 1; i < result.First().Length; i++)
                                        {
                                            // (float)(dynamic) converts whatever numeric type is
                                            // boxed in the column, where a plain (float) unbox
                                            // would need an exact float.
                                            var yValuesTemp = Array.ConvertAll(result.Select(t => t[i]).ToArray(), element => (float)(dynamic)element);
                                            // Each column is upsampled from decimation to
                                            // singleSampleRate, then CheckArray pads it to a
                                            // multiple of the target rate; xValuesNew ends up
                                            // holding the grid of the last column.
                                            var mat = Services.Calc.GenericCalc.Upsample(xValuesArray, yValuesTemp, decimation, singleSampleRate, ref xValuesNew, false);
                                            mat = CheckArray(xValuesNew, mat, singleSampleRate, ref xValuesNew);
                                            yValues.Add(mat);
                                        }
                                        var begin = true;
                                        int lastTimestamp = 0;
                                        for (int index = 0; index < xValuesNew.Length; index++)
                                        {
                                            // Upsampled times are rounded up to whole timestamps.
                                            // When two land on the same value (10.2 and 10.7 both
                                            // give 11) only the first is kept, so DataKeys stays
                                            // strictly ascending for BinarySearch.
                                            int timestampValue = (int)Math.Ceiling(xValuesNew[index]);
                                            var hashSet = new List<object> { timestampValue };
                                            hashSet.AddRange(yValues.Select(yValues => yValues[index]).Cast<object>());
                                            if (begin)
                                            {
                                                begin = false;
                                                temp.Add(hashSet.ToArray());
                                            }
                                            else if (timestampValue <= lastTimestamp)
                                            {
                                                continue;
                                            }
                                            else
                                            {
                                                temp.Add(hashSet.ToArray());
                                            }
                                            lastTimestamp = timestampValue;
                                        }
                                        // Rows are ordered by timestamp before becoming the
                                        // panel's container.
                                        var cec1 = new CsvExportContainer
                                        {
                                            UnitType = exportDataSet.CombinedUnit ? 0 : exportDataSet.TemplateSensor.UnitTypeMseId,
                                            RawData = temp.OrderBy(t => (int)t[0]).Select(d => new KeyValuePair<int, object[]>((int)d[0], d)).ToList(),
                                            DataKeys = temp.OrderBy(t => (int)t[0]).Select(t => (int)t[0]).ToList()
                                        };
                                        _csvExportContainers.Add(cec1);
                                    }
                                }
                                else
                                {
                                    cec.RawData = exportDataSet.Data.OrderBy(t => (int)t[0]).Select(d => new KeyValuePair<int, object[]>((int)d[0],
                                                      d.SubArray(0, dataDescriptionCount))).ToList();
                                    _csvExportContainers.Add(cec);
                                }
                            }
                        }
                    }
                }

                // All container timestamps inside the window, once each and ascending; these
                // decide which rows are written.
                timestamps.AddRange(_csvExportContainers.SelectMany(t => t.DataKeys).Where(t => t >= Start && t <= End).ToList().Distinct());
                timestamps.Sort();
                // Trigger containers are rebuilt from their own rows, keyed and sorted by the
                // timestamp at index 0, keeping UnitType and IsTrigger.
                if (_csvExportContainers.Any(a => a.IsTrigger))
                {
                    for (var index = 0; index < _csvExportContainers.Count; index++)
                    {
                        if (_csvExportContainers[index].IsTrigger)
                        {
                            List<object[]> arrayTrigger = _csvExportContainers[index].RawData.Select(t => t.Value)
                                .ToList();
                            var triggerStart = (byte)arrayTrigger.First()[1];
                            foreach (var timestamp in timestamps)
                            {
                                var result = arrayTrigger.FirstOrDefault(t => (int)t[0] == timestamp);
                                if (result != null)
                                {
                                    var res = (byte)result[1];
                                }
                            }
                            _csvExportContainers[index] = new CsvExportContainer
                            {
                                UnitType = _csvExportContainers[index].UnitType,
                                RawData = arrayTrigger.OrderBy(t => (int)t[0]).Select(d => new KeyValuePair<int, object[]>((int)d[0], d)).ToList(),
                                DataKeys = arrayTrigger.OrderBy(t => (int)t[0]).Select(t => (int)t[0]).ToList(),
                                IsTrigger = true
                            };
                        }
                    }
                }

                foreach (var timestamp in timestamps)
                {
                    // Same invariant formatting for the timestamp as in the PVM branch.
                    var sbValue = new StringBuilder(timestamp.ToString(CultureInfo.InvariantCulture));
                    foreach (var dataRow in _csvExportContainers)
                    {
                        // A separator is added only when the row doesn't already end in ';'. An
                        // empty block ends with ';', which then serves as the next block's
                        // separator: two missing two-value panels before a value v give
                        // "ts;;;;;v", four empty cells then v.
                        var lastSbChar = sbValue.ToString().Last();
                        // Negative when this container has no row at the timestamp.
                        var rowStart = dataRow.GetIndex(timestamp);
                        if (rowStart < 0)
                        {
                            var length = dataRow.GetDataLength();
                            if (lastSbChar != ';')
                            {
                                sbValue.Append(";");
                            }
                            // Containers of unit type 3 leave length - 6 empty cells instead of
                            // length - 1, e.g. a 10-entry row gives four.
                            if (dataRow.UnitType == 3)
                            {
                                for (int i = 5; i < length - 1; i++)
                                {
                                    sbValue.Append(";");
                                }
                            }
                            else
                            {
                                for (int i = 1; i < length; i++)
                                {
                                    sbValue.Append(";");
                                }
                            }
                        }
                        else
                        {
                            // Numbers use the localization culture with its decimal separator
                            // replaced by the chosen one; it is cloned so the shared culture
                            // object isn't changed.
                            var culture = (CultureInfo)LocalizeDictionary.Instance.Culture.Clone();
                            culture.NumberFormat.NumberDecimalSeparator = numberDecimalSeparator;
                            var result = dataRow.RawData[rowStart].Value;
                            var stringArrayElements = new List<string>();
                            foreach (var element in result)
                            {
                                // Null entries are written as a single space.
                                if (element == null)
                                {
                                    stringArrayElements.Add(" ");
                                }
                                else
                                {
                                    // Floats and doubles get at least five and at most seventeen
                                    // decimals, e.g. 1.5 with separator ',' prints 1,50000;
                                    // integer types use plain ToString under the thread culture.
                                    switch (element.GetType().Name)
                                    {
                                        case "Int16":
                                            stringArrayElements.Add(((Int16)element).ToString());
                                            break;
                                        case "Int32":
                                            stringArrayElements.Add(((Int32)element).ToString());
                                            break;
                                        case "Single":
                                            stringArrayElements.Add(((Single)element).ToString("0.00000############", culture));
                                            break;
                                        case "Double":
                                            stringArrayElements.Add(((Double)element).ToString("0.00000############", culture));
                                            break;
                                        case "UInt16":
                                            stringArrayElements.Add(((UInt16)element).ToString());
                                            break;
                                        case "UInt32":
                                            stringArrayElements.Add(((UInt32)element).ToString());
                                            break;
                                        case "Byte":
                                            stringArrayElements.Add(((Byte)element).ToString());
                                            break;
                                        default:
                                            stringArrayElements.Add(element.ToString());
                                            break;
                                    }
                                }
                            }
                            var elementSanitized = stringArrayElements.ToArray();
                            if (lastSbChar != ';')
                            {
                                sbValue.Append(";");
                            }
                            // Index 0 is the timestamp, already written at the row start, so only
                            // entries from 1 on are joined; a two-entry row gives just entry 1.
                            if (elementSanitized.Length > 0)
                            {
                                sbValue.Append(String.Join(";",
                                    (elementSanitized.Length == 2)
                                        ? elementSanitized.SubArray(1, 1)
                                        : elementSanitized.SubArray(1, elementSanitized.Length - 1)));
                            }
                            else
                            {
                                // A row with no entries still adds a separator.
                                sbValue.Append(";");
                            }
                        }
                    }

                    sw.WriteLine(sbValue.ToString());
                }
            }
            // Flush and Close write the buffered rows; the thread culture is restored only
            // afterwards.
            sw.Flush();
            }
            finally
            {
                sw.Close();
                Thread.CurrentThread.CurrentCulture = currentCultureTemp;
            }
        }

        /// <summary>
        /// Builds one DataTable row per series, each resampled or padded to a rate that is a
        /// multiple of the frame rate, pads all series to the longest one, then writes them as
        /// analog channels frame by frame.
        /// </summary>
        private void SaveAsC3D(string path, IList<object> parameters = null)
        {
            _exportDataTable = new DataTable();
            _exportDataTable.Columns.Add("SensorName", typeof(string));
            _exportDataTable.Columns.Add("Xdata", typeof(float[]));
            _exportDataTable.Columns.Add("Ydata", typeof(float[]));
            _exportDataTable.Columns.Add("Unit", typeof(string));
            _exportDataTable.Columns.Add("UnitType", typeof(UnitType));

            // Default frame rate; parameters[0] true switches to the int in parameters[1].
            int c3dSampleRate = 200;

            if (parameters != null)
            {
                if ((bool)parameters[0])
                {
                    c3dSampleRate = (int)parameters[1];
                }
            }

            // The analog rate must be a whole multiple of the frame rate. A fastest rate above the
            // frame rate is raised to the next multiple; otherwise the analog rate equals the
            // frame rate, one sample per frame.
            var maxSampleRate = _test.Data.Where(t => t.SampleRate > 0).Max(t => t.SampleRate);
            var newSampleRate = c3dSampleRate;

            if (maxSampleRate > c3dSampleRate)
            {
                newSampleRate = FindNewSampleRate(maxSampleRate, c3dSampleRate);
            }
            var lastSample = 0;

            // Window shifted by TimestampOffset before IsInWindow filters the raw keys.
            Start += _test.TimestampOffset;
            End += _test.TimestampOffset;
            // Unit type ids in this list are not resampled: their x is the raw timestamp and their
            // y the byte at index 1, and they are padded with AddTriggerSamples rather than the
            // spline.
            int[] measurementsWithoutX = new int[] { Constants.MSE_TJP_01, Constants.MSE_TPC_01, Constants.MSE_TTG_01, Constants.MSE_TPC_02 };
            foreach (var data in _test.Data.Where(t => t.RawData.Count > 0).OrderBy(t => t.SensorName))
            {
                // Only rows inside [Start, End], in key order.
                var rawData = data.RawData.OrderBy(t => t.Key).Where(IsInWindow).Select(t => t.Value).ToList();
                string[] measurementDescription = new string[] { };
                string[] measurementUnits = new string[] { };

                // Combined-unit data takes descriptions from the combined unit type; only single
                // units provide DataUnit texts.
                if (data is MultiTestData multiData)
                {
                    measurementDescription = multiData.CombinedTemplateUnit.CombinedUnitType.DataDescription;
                }
                else
                {
                    measurementDescription = data.TemplateUnit.UnitType.DataDescription;
                    measurementUnits = data.TemplateUnit.UnitType.DataUnit;
                }

                var sampleRate = data.SampleRate;
                // [0] is the series' own rate and [1] the common target; ManipulateValues compares
                // them.
                var sampleRates = new[] { sampleRate, newSampleRate };

                if (measurementsWithoutX.Contains(data.TemplateUnit.UnitType.UnitTypeId))
                {
                    sampleRate = 0;
                }

                var xValues = new float[] { };
                var yValues = new List<float[]>();
                var units = new List<string>();

                if (sampleRate != 0)
                {
                    HarmonizeData(data, rawData, sampleRates, ref xValues, ref yValues, ref units);
                }
                else
                {
                    xValues = Array.ConvertAll(rawData.Select(t => (int)t[0]).ToArray(), element => (float)element);
                    yValues.Add(Array.ConvertAll(rawData.Select(t => (byte)t[1]).ToArray(), element => (float)element));
                }

                var sensorName = data.SensorName;
                if (data.TemplateUnit != null && ((TemplateUnit)data.TemplateUnit).UnitType.UnitTypeId == 5 && !data.TemplateUnit.CustomName)
                {
                    var side = Enum.GetName(typeof(TestSide), data.TemplateUnit.Side);
                    if (side != null)
                    {
                        new LocExtension(side).ResolveLocalizedValue(out string sideDescription);
                        sensorName = sensorName + " " + sideDescription;
                    }
                }

                // j starts at 1 because index 0 of descriptions and units belongs to the
                // timestamp; each series takes the next description and unit.
                var j = 1;
                var measurementDescriptionToolTip = measurementDescription[j];
                foreach (var yValue in yValues)
                {
                    // lastSample tracks the longest series; all others are padded to it below.
                    if (yValue.Length > lastSample)
                    {
                        lastSample = yValue.Length;
                    }

                    _exportDataTable.Rows.Add(sensorName + " " + measurementDescription[j], xValues, yValue, j < measurementUnits.Length ? measurementUnits[j] : string.Empty, ((TemplateUnit)data.TemplateUnit).UnitType);
                    j++;
                }
            }

            var exportDataTableLength = lastSample;
            foreach (DataRow dr in _exportDataTable.Rows)
            {
                var currentUnitType = dr.Field<UnitType>("UnitType");
                var yValue = dr.Field<float[]>("Ydata");
                // Shorter series are stretched to exportDataTableLength samples, with x and y
                // replaced together.
                if (exportDataTableLength > yValue.Length)
                {
                    var xData = dr.Field<float[]>("Xdata");
                    var xDataNew = new float[] { };
                    var yDataNew = new float[] { };
                    if (!measurementsWithoutX.Contains(currentUnitType.UnitTypeId))
                    {
                        yDataNew = AddSamples(xData, yValue, exportDataTableLength - yValue.Length, ref xDataNew);
                    }
                    else
                    {
                        yDataNew = AddTriggerSamples(xData, yValue, exportDataTableLength - yValue.Length, ref xDataNew);
                    }
                    dr["XData"] = xDataNew;
                    dr["YData"] = yDataNew;
                }
            }

            // Labels and units are read in table row order, which matches the order of analog
            // sample blocks in every frame.
            var newMeasurementDescription = _exportDataTable.AsEnumerable().Select(dr => dr.Field<string>("SensorName")).ToArray();
            var newMeasurementUnits = _exportDataTable.AsEnumerable().Select(dr => dr.Field<string>("Unit")).ToArray();

            var newFile = C3D.C3DFile.Create();
            // Samples per frame = analog rate / frame rate, e.g. 1000 / 200 = 5; the measurement
            // count is channels times that, so 3 channels give 15.
            newFile.Header.AnalogSamplesPerFrame = (ushort)(newSampleRate / c3dSampleRate);
            newFile.Header.AnalogMeasurementCount = (ushort)(newMeasurementDescription.Count() * (newSampleRate / c3dSampleRate));
            newFile.Header.FrameRate = c3dSampleRate;
            newFile.Parameters.SetParameter("ANALOG", "LABELS", newMeasurementDescription);
            newFile.Parameters.SetParameter("ANALOG", "DESCRIPTIONS", newMeasurementDescription);
            newFile.Parameters.SetParameter("ANALOG", "UNITS", newMeasurementUnits);
            // Every channel gets the same offset, unsigned format and a scale of 1.
            var off = new ushort[newMeasurementDescription.Length];
            for (int i = 0; i < newMeasurementDescription.Length; i++)
            {
                off[i] = 32767;
            }
            newFile.Parameters.SetParameter("ANALOG", "OFFSET", off);
            newFile.Parameters.SetParameter("ANALOG", "FORMAT", "UNSIGNED");
            newFile.Parameters.SetParameter("ANALOG", "RATE", (float)newSampleRate);
            newFile.Parameters.SetParameter("ANALOG", "USED", (ushort)newMeasurementDescription.Length);
            newFile.Parameters.SetParameter("ANALOG", "GEN_SCALE", 1.0f);
            var scales = new float[newMeasurementDescription.Length];
            for (int i = 0; i < newMeasurementDescription.Length; i++)
            {
                scales[i] = 1;
            }
            newFile.Parameters.SetParameter("ANALOG", "SCALE", scales);
            var tempCount = (newSampleRate / c3dSampleRate);
            var dataCount = lastSample;
            // Integer division drops a trailing partial frame: 2003 samples at 5 per frame give
            // 400 frames.
            var frameCount = dataCount / tempCount;
            var ind = 0;
            // Each frame holds one sample block per table row, filled with the next tempCount
            // values starting at ind; the guard stops reading at dataCount.
            for (int i = 0; i < frameCount; i++)
            {
                var frame = new C3D.C3DFrame(new C3D.C3DAnalogSamples[_exportDataTable.Rows.Count]);
                var arrayIndex = 0;
                foreach (var dr in _exportDataTable.Rows)
                {
                    var yValue = ((DataRow)dr).Field<float[]>("Ydata");
                    var samples = new C3D.C3DAnalogSamples((ushort)tempCount);
                    for (int j = 0; j < tempCount; j++)
                    {
                        if (j + ind == dataCount)
                        {
                            break;
                        }

                        samples[j] = yValue[j + ind];
                    }

                    frame.AnalogSamples[arrayIndex] = samples;
                    arrayIndex++;
                }
                ind += tempCount;
                ((List<C3D.C3DFrame>)newFile.AllFrames).Add(frame);
            }

            // No point data is written (USED 0); FRAMES and LastFrameIndex follow the analog frame
            // count.
            newFile.Parameters.SetParameter("POINT", "FRAMES", (ushort)newFile.AllFrames.Count());
            newFile.Parameters.SetParameter("POINT", "RATE", (float)c3dSampleRate);
            newFile.Parameters.SetParameter("POINT", "USED", (ushort)0);
            newFile.Header.LastFrameIndex = (ushort)newFile.AllFrames.Count();
            newFile.SaveTo(path);
        }

        /// <summary>
        /// Writes one CSV per test into the folder path, grouped by person and numbered per person
        /// in the order the tests were taken.
        /// </summary>
        private void SaveAsCsvBatch(string path, string option)
        {
            foreach (var firstNameGroup in _testList.GroupBy(t => t.Person.FirstName))
            {
                foreach (var lastNameGroup in firstNameGroup.GroupBy(t => t.Person.LastName))
                {
                    // Tests of one first and last name pair are ordered by Taken.
                    var currentList = lastNameGroup.OrderBy(t => t.Taken).ToList();
                    // Numbering restarts per person; in the file name it is zero-padded to two
                    // digits, 3 giving 03 and 12 staying 12.
                    var counter = 1;
                    foreach (var test in currentList)
                    {
                        // Create new file that will contain current test
                        var name = $"{test.Person.FirstName} {test.Person.LastName}_{((counter < 10) ? "0" + counter : counter.ToString())}.csv";
                        // Folder and name are joined with a backslash.
                        var savePath = path + "\\" + name;
                        counter++;

                        // Set values for test instance
                        foreach (var max in test.Data.Where(rawData => rawData.RawData.Any()).Select(data => data.RawData.Max(t => t.Key)).Where(max => max > End))
                        {
                            // End is raised to the largest raw key above it and Start set to that
                            // key so the min pass below can lower it; e.g. keys 100..5000 with
                            // Start = End = 0 give End 5000 and Start 100.
                            End = max;
                            Start = max;
                        }
                        foreach (var min in test.Data.Where(rawData => rawData.RawData.Any()).Select(data => data.RawData.Min(t => t.Key)).Where(min => min < Start))
                        {
                            Start = min;
                        }
                        // The window is then moved back by TimestampOffset, and the same offset is
                        // stored as TestResultTimeOffset.
                        Start -= test.TimestampOffset;
                        End -= test.TimestampOffset;
                        test.TestResultTimeOffset = test.TimestampOffset;
                        // Without a range CreateExportData keeps every row and moves it back by
                        // the same TimestampOffset, so the panels fit the window above.
                        _exportData = CommonMethods.CreateExportData(test, null).Item1 ?? new List<IRawDataPanel>();
                        _csvExportContainers.Clear();

                        // _test is switched before SaveAsCsv, which reads it for the PvmTest check
                        // and the PVM rows.
                        _test = test; 
                        SaveAsCsv(savePath);
                    }
                }
            }
            // After the batch the list is emptied, so another csvBatch call on this object writes
            // nothing.
            _test = null;
            _testList.Clear();
        }

        /// <summary>
        /// Smallest value &gt;= maxSampleRate that framesPerSecond divides, found by counting up,
        /// e.g. 1100 and 300 give 1200, and 1000 and 200 give 1000.
        /// </summary>
        private int FindNewSampleRate(int maxSampleRate, int framesPerSecond)
        {
            bool found = false;
            int counter = 0;
            while (!found)
            {
                if ((maxSampleRate + counter) % framesPerSecond == 0)
                {
                    found = true;
                }
                else
                {
                    counter++;
                }
            }
            return maxSampleRate + counter;
        }

        /// <summary>
        /// Splits the in-window raw rows into float series by unit MseId, resamples each through
        /// ManipulateValues and appends them to yData; xData receives the resampled x grid.
        /// </summary>
        private List<float[]> HarmonizeData(ITestData data, List<object[]> rawData, int[] sampleRates, ref float[] xData, ref List<float[]> yData, ref List<string> units)
        {
            var returnableData = new List<float[]>();
            // x uses the same window as rawData (both filter with IsInWindow), so x and each y have
            // the same length.
            var x = Array.ConvertAll(data.RawData.OrderBy(t => t.Key).Where(IsInWindow).Select(t => t.Key).ToArray(), element => (float)element);
            var y = new float[] { };
            // Rows with more than one value are split per column according to the unit's MseId;
            // single-value rows go through the switch below.
            if (rawData.First().Length > 2)
            {
                var unitType = ((TemplateUnit)data.TemplateUnit).UnitType.MseId;
                switch (unitType)
                {
                    case Constants.MSE_ENC_01:
                        {
                            for (int i = 1; i < rawData.First().Length; i++)
                            {
                                switch (i)
                                {
                                    case 1:
                                        {
                                            // units collects one text per column for MseId 1;
                                            // other ids add one or none.
                                            units.Add("cm");
                                            break;
                                        }
                                    case 2:
                                        {
                                            units.Add("m/s");
                                            break;
                                        }
                                    case 3:
                                        {
                                            units.Add("N");
                                            break;
                                        }
                                    case 4:
                                        {
                                            units.Add("W");
                                            break;
                                        }
                                }
                                if (i == 1 || i == 2)
                                {
                                    // These casts unbox, so each column must hold exactly the
                                    // boxed type named: float for columns 1 and 2, double for 3
                                    // and 4.
                                    y = rawData.Select(t => (float)t[i]).ToArray();
                                }
                                else
                                {
                                    y = Array.ConvertAll(rawData.Select(t => (double)t[i]).ToArray(), element => (float)element);
                                }
                                var newData = ManipulateValues(x, y, sampleRates, ref xData);
                                returnableData.Add(newData);
                            }
                            break;
                        }
                    case Constants.MSE_IMU_01:
                        {
                            for (int i = 1; i < rawData.First().Length; i++)
                            {
                                // MseId 4: columns 7 to 9 hold ints, the rest floats.
                                if (i >= 7 && i <= 9)
                                {
                                    y = Array.ConvertAll(rawData.Select(t => (int)t[i]).ToArray(), element => (float)element);
                                }
                                else
                                {
                                    y = rawData.Select(t => (float)t[i]).ToArray();
                                }
                                var newData = ManipulateValues(x, y, sampleRates, ref xData);
                                returnableData.Add(newData);
                            }
                            break;
                        }
                    case Constants.MSE_FPL_01:
                        {
                            for (int i = 1; i < rawData.First().Length; i++)
                            {
                                // MseId 3: only columns 5 to 7 are exported.
                                if (i >= 5 && i <= 7)
                                {
                                    y = rawData.Select(t => (float)t[i]).ToArray();
                                    var newData = ManipulateValues(x, y, sampleRates, ref xData);
                                    returnableData.Add(newData);
                                }
                            }
                            break;
                        }
                    case Constants.MSE_LAZ_01:
                        {
                            for (int i = 1; i < rawData.First().Length; i++)
                            {
                                // MseId 12: column 1 holds an int, the rest floats.
                                if (i == 1)
                                {
                                    y = Array.ConvertAll(rawData.Select(t => (int)t[i]).ToArray(), element => (float)element);
                                }
                                else
                                {
                                    y = rawData.Select(t => (float)t[i]).ToArray();
                                }
                                var newData = ManipulateValues(x, y, sampleRates, ref xData);
                                returnableData.Add(newData);
                            }
                            break;
                        }
                }
            }
            else
            {
                var unitType = ((TemplateUnit)data.TemplateUnit).UnitType.MseId;
                switch (unitType)
                {
                    // Single-value ids: 5 reads Int16, 2 and 6 float, and 7, 8, 9 and 13 a byte.
                    case Constants.MSE_EMG_01:
                        {
                            units.Add("mV");
                            y = Array.ConvertAll(rawData.Select(t => (Int16)t[1]).ToArray(), element => (float)element);
                            break;
                        }
                    case Constants.MSE_FCS_01:
                        {
                            units.Add("N");
                            y = rawData.Select(t => (float)t[1]).ToArray();
                            break;
                        }
                    case Constants.MSE_EGM_01:
                        {
                            y = rawData.Select(t => (float)t[1]).ToArray();
                            break;
                        }
                    case Constants.MSE_TJP_01:
                    case Constants.MSE_TPC_01:
                    case Constants.MSE_TTG_01:
                    case Constants.MSE_TPC_02:
                        {
                            y = Array.ConvertAll(rawData.Select(t => (byte)t[1]).ToArray(), element => (float)element);
                            break;
                        }
                }
                var newData = ManipulateValues(x, y, sampleRates, ref xData);
                returnableData.Add(newData);
            }
            // The series are appended to yData and also returned; xData holds the x grid of the
            // last series processed.
            yData.AddRange(returnableData);
            return returnableData;
        }

        /// <summary>
        /// Different rates: upsample from sampleRates[0] to sampleRates[1]. Equal rates: pad with
        /// AddSamples to a multiple of the rate, e.g. 1030 samples at 200 Hz get 170 more to reach
        /// 1200, while an exact multiple is copied unchanged.
        /// </summary>
        private float[] ManipulateValues(float[] x, float[] y, int[] sampleRates, ref float[] xData)
        {
            var yData = new float[] { };
            if (sampleRates[0] != sampleRates[1])
            {
                yData = Services.Calc.GenericCalc.Upsample(x, y, sampleRates[0], sampleRates[1], ref xData, false);
            }
            else
            {
                if (x.Length % sampleRates[0] != 0)
                {
                    var result = (int)(Math.Ceiling((double)x.Length / sampleRates[0]) * sampleRates[0] - x.Length);
                    yData = AddSamples(x, y, result, ref xData);
                }
                else
                {
                    yData = new float[y.Length];
                    Array.Copy(y, yData, y.Length);
                }
            }
            return yData;
        }

        /// <summary>
        /// Same padding rule as the equal-rate case in ManipulateValues, applied to a series
        /// already upsampled to sampleRate.
        /// </summary>
        private float[] CheckArray(float[] x, float[] y, int sampleRate, ref float[] xData)
        {
            var yData = new float[] { };
            if (x.Length % sampleRate != 0)
            {
                var result = (int)(Math.Ceiling((double)x.Length / sampleRate) * sampleRate - x.Length);
                yData = AddSamples(x, y, result, ref xData);
            }
            else
            {
                yData = new float[y.Length];
                Array.Copy(y, yData, y.Length);
            }
            return yData;
        }

        /// <summary>
        /// Builds newLength evenly spaced x values from the first to the last original x and
        /// evaluates a cubic spline there; e.g. x 0..9 with 2 added gives 12 points 9/11 apart. The
        /// new grid is returned through xs, and xData must hold at least two points.
        /// </summary>
        private float[] AddSamples(float[] xData, float[] yData, int samplesToAdd, ref float[] xs)
        {
            var newLength = xData.Length + samplesToAdd;
            var xValuesNew = new float[newLength];
            var increment = (xData[xData.Length - 1] - xData[0]) / (newLength - 1);
            for (var i = 0; i < newLength; i++)
            {
                xValuesNew[i] = xData[0] + i * increment;
            }
            var cubicSpline = new Services.Calc.CubicSpline();
            var interpolationValues = cubicSpline.FitAndEval(xData, yData, xValuesNew, float.NaN, float.NaN, false);
            xs = xValuesNew;
            return interpolationValues;
        }
        /// <summary>
        /// Records each position after a value that equals the next one, then spreads samplesToAdd
        /// over those positions: repeat = samplesToAdd / count, and the remainder goes to the first
        /// pass; e.g. 7 samples over 3 positions inserts 3, 2 and 2.
        /// </summary>
        private float[] AddTriggerSamples(float[] xData, float[] yData, int samplesToAdd, ref float[] xs)
        {
            var indexes = new List<int>();
            for (var i = 0; i < yData.Length; i++)
            {
                if (i == yData.Length - 1 || yData[i] != yData[i + 1])
                {
                    continue;
                }
                else
                {
                    indexes.Add(i + 1);
                }
            }
            if (indexes.Count == 0)
            {
                indexes.Add(Math.Max(yData.Length - 1, 0));
            }
            var rest = 0;
            var repeat = samplesToAdd / indexes.Count;
            var newYData = yData.ToList();
            if (samplesToAdd % indexes.Count != 0)
            {
                rest = samplesToAdd % indexes.Count;
            }
            for (int i = indexes.Count; i > 0; i--)
            {
                var value = newYData[indexes[i - 1]];
                var repeatVariable = repeat;
                if (i == indexes.Count)
                {
                    repeatVariable = repeat + rest;
                }
                for (int j = 0; j < repeatVariable; j++)
                {
                    newYData.Insert(indexes[i - 1], value);
                }
            }
            return newYData.ToArray();
        }

        /// <summary>
        /// Flattens every panel's PartialSensorsDataCollection and appends each tuple's Item2 panel
        /// to exportData, so the caller's list grows in place.
        /// </summary>
        private void AddPartialData(List<RawDataPanel> exportData)
        {
            var rawDataA = new List<RawDataPanel>();

            foreach (var partialData in exportData.Where(ed => ed.PartialSensorsDataCollection != null && ed.PartialSensorsDataCollection.Any()).SelectMany(ed => ed.PartialSensorsDataCollection).ToList())
            {
                rawDataA.Add(partialData.Item2);
            }

            if (rawDataA.Any())
            {
                exportData.AddRange(rawDataA);
            }
        }
        /// <summary>
        /// Value type: a copy is stored on Add, so fields set on a local after adding don't reach
        /// the list entry.
        /// </summary>
        private struct CsvExportContainer
        {
            public int UnitType;
            public List<KeyValuePair<int, object[]>> RawData;
            public List<KeyValuePair<int, object[]>> RmsData;
            public List<int> DataKeys;
            public int Index;
            public bool IsTrigger;

            /// <summary>
            /// List.BinarySearch needs DataKeys ascending, which every builder ensures with
            /// OrderBy; it returns the matching index, a negative value when the timestamp is
            /// absent, and -1 here for an empty list.
            /// </summary>
            public int GetIndex(int timestamp)
            {
                var start = -1;
                if (DataKeys.Any())
                    start = DataKeys.BinarySearch(timestamp);
                return start;
            }

            /// <summary>
            /// Entry count of the first row including the timestamp; 0 when there are no rows, in
            /// which case only the separator is added for a missing timestamp.
            /// </summary>
            public int GetDataLength()
            {
                var length = 0;
                if (RawData.Any())
                {
                    length = RawData.First().Value.Length;
                }

                return length;
            }
        }

        /// <summary>
        /// Inclusive window filter for raw dictionary rows in SaveAsC3D and HarmonizeData; it
        /// reads Start and End at call time, after the offset shift.
        /// </summary>
        private bool IsInWindow(KeyValuePair<int, object[]> t) => t.Key >= Start && t.Key <= End;
    }
}
