/*
 * Runs a pad tapping test by turning raw pad touch and lift-off samples into per-cycle
 * TappingTestResult entries, counting cycles and hits, and deriving summary variables. Start
 * resets the run and configures every tapping pad unit with a target size. ProcessData and
 * ProcessOfflineData route each sample by the template's condition code to one of three handlers,
 * which all share the pad, timestamp and counter fields below. Live cycles are added to Results
 * and pushed to the display through OnDataAvailable, while offline recalculation writes to
 * RecalculatedResult instead. CalculateResults and CalculateTimeSegments read Results afterwards,
 * and SaveAll and Delete persist or remove the child results together with the base test.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Caliburn.Micro;
using Castle.Core.Logging;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Events.EventArgs;
using Privivia.ObdeRex.Domain.Entities.Sensors;
using Privivia.ObdeRex.Domain.Entities.Template;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Entities.Units;
using Privivia.ObdeRex.Domain.Interfaces.Repository;
using Privivia.ObdeRex.Domain.Interfaces.Sensors;
using Privivia.ObdeRex.Domain.Interfaces.Template;
using Privivia.ObdeRex.Domain.Interfaces.TestResults;
using Privivia.ObdeRex.Domain.Interfaces.Tests;
using Privivia.ObdeRex.Domain.Interfaces.Units;
using Privivia.ObdeRex.Domain.Properties;
using Privivia.ObdeRex.Domain.Services.Tools;
using Newtonsoft.Json;
using NHibernate.Criterion;
using LittleEndianGuidConverter = Privivia.ObdeRex.Domain.Entities.LittleEndianGuidConverter;

namespace Privivia.ObdeRex.Domain.Entities.Tests
{
    /// <summary>
    /// Every sample handler reads the same layout from DataReceivedEventArgs.Data: [0] an int
    /// timestamp, [1] a byte where 1 means touch and anything else means lift-off, [2] a byte
    /// correct flag, [3] and [4] ushort coordinates, and [5] a value passed through untouched. Each
    /// element must be boxed as exactly that type, because unboxing to any other type throws
    /// InvalidCastException.
    /// </summary>
    [Serializable]
    public sealed class TappingTest : TestBase
    {
        #region Private Fields

        /// <summary>
        /// Counts hits. In ProcessRc2Wc3 every counted cycle is a hit; in ProcessWc and ProcessTc
        /// only correct cycles are.
        /// </summary>
        private int _hits;
        private int _cycles;
        /// <summary>
        /// Timestamp of the first event the handlers count from. Every total time is measured from
        /// it. Start clears it.
        /// </summary>
        private int? _start;
        /// <summary>
        /// Timestamp of the most recent lift-off. The next counted cycle measures its flight time
        /// from here, and a cycle with no lift-off yet gets a flight time of 0.
        /// </summary>
        private int? _takeoff;
        /// <summary>
        /// Timestamp of the most recent touch, used only by ProcessWc and ProcessTc.
        /// </summary>
        private int? _landing;
        /// <summary>
        /// Pad pair filled by position: index 0 holds TopLeft and index 1 holds BottomRight.
        /// ProcessRc2Wc3 counts a cycle when both pads of a pair are touched at once.
        /// </summary>
        private readonly TappingPadSensor[] _ab;
        /// <summary>
        /// Second pad pair: index 0 holds TopRight and index 1 holds BottomLeft.
        /// </summary>
        private readonly TappingPadSensor[] _cd;

        /// <summary>
        /// Pad slots are bound in order of first appearance. Each sensor takes the first slot that
        /// is empty or already holds it, so a given sensor keeps the same pad number for the rest
        /// of the object's life.
        /// </summary>
        private TappingPadSensor _pad1;
        private TappingPadSensor _pad2;
        private TappingPadSensor _pad3;
        private TappingPadSensor _pad4;
        /// <summary>
        /// The pad whose touch is expected to complete the next cycle in ProcessWc and ProcessTc.
        /// It starts as _pad2, so it stays null until a second distinct pad has sent data.
        /// </summary>
        private TappingPadSensor _next;
        /// <summary>
        /// The pair (_ab or _cd) that completed the last cycle, compared by reference. The same
        /// pair can't count twice in a row, so cycles must alternate between pairs.
        /// </summary>
        private TappingPadSensor[] _previous;
        private readonly TriggerType _triggerType;
        /// <summary>
        /// Template unit and scaled x/y of the last sample seen while some pad was touched. These
        /// are copied into output slots 10 to 12 of the next counted cycle.
        /// </summary>
        private readonly object[] _previousSensorData = new object[3];
        #endregion

        public int RequiredCycles { get; set; }

        /// <summary>
        /// The collection loads lazily. When it is null and the test has a stored id, it is filled
        /// from the data manager, and a fresh empty collection stands in when nothing comes back.
        /// </summary>
        public override ObservableCollection<ITestResult> Results
        {
            get
            {
                if (_results == null)
                {
                    if (TestId != 0) _results = new ObservableCollection<ITestResult>(IoC.Get<IAppDataManager>().GetTestResults(this));

                    if (_results == null)
                    {
                        _results = new ObservableCollection<ITestResult>();
                    }
                }
                return _results;
            }
        }

        #region Variables

        /// <summary>
        /// CorrectCycles, MeanMovementTime and PercentSuccess are set only by CalculateResults.
        /// </summary>
        [VariableReference(Variable.CorrectCycles)]
        public int CorrectCycles { get; private set; }

        [VariableReference(Variable.MeanMovementTime)]
        public float MeanMovementTime { get; private set; }

        [VariableReference(Variable.PercentSuccess)]
        public float PercentSuccess { get; private set; }

        #endregion

        #region Constructors

        private TappingTest() { }

        /// <summary>
        /// The pad pair arrays are allocated here and the trigger type is read once.
        /// </summary>
        public TappingTest(TestType type, TemplateProtocolStep protocolStep, bool setInitialStatus = true) :
            base(type, protocolStep, setInitialStatus)
        {
            _ab = new TappingPadSensor[2];
            _cd = new TappingPadSensor[2];

            _triggerType = ProtocolStep.Template.Trigger.TriggerType;
            SaveAutoEnable = true;

            // An automatic trigger starts the test at once, but only when every template unit's
            // preferred sensor exists and its unit reports Online. A template with no unit types
            // passes this check, because All is true on an empty sequence.
            if (_triggerType == TriggerType.Automatic && ProtocolStep.Template.UnitTypes.All(t => t.PreferredSensor != null && t.PreferredSensor.Unit.Status.HasFlag(UnitStatus.Online)))
            {
                Start(false, Recording.Off);
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Start resets the results, the start timestamp and the cycle count, then passes one pad
        /// size to every tapping pad unit the template uses before the base start runs.
        /// </summary>
        public override TestStartResult Start(bool customRecording = false, Recording recording = Recording.Off)
        {
            _results = new ObservableCollection<ITestResult>();
            _start = null;
            _cycles = 0;
            _hits = 0;
            _takeoff = null;

            // Configure the Tapping Units
            var units = new List<IUnit>();
            float padSize;

            // The listed conditions always use a pad size of 0. For every other condition the
            // TargetSize property is parsed, and a value that fails to parse also leaves 0,
            // because TryParse sets its out value to 0 on failure.
            switch (ProtocolStep.Template.Condition.Code)
            {
                case "RC3":
                case "TC3":
                case "TC4":
                case "WC2":
                case "WC3":
                    padSize = 0f;
                    break;
                default:
                    float.TryParse(ProtocolStep.Template.GetProperty("TargetSize"), NumberStyles.Float, CultureInfo.InvariantCulture, out padSize);
                    break;
            }
            // Where is evaluated lazily while units grows, so a unit shared by several template
            // units is added only once.
            foreach (var unit in ProtocolStep.Template.UnitTypes.Where(t => t.PreferredSensor != null && !units.Contains(t.PreferredSensor.Unit)))
            {
                units.Add(unit.PreferredSensor.Unit);
            }

            foreach (var unit in units.OfType<TappingPadUnit>())
            {
                unit.Setup(padSize);
            }

            // When offline, the base start is skipped and NoError is returned, so the units are
            // configured but no acquisition begins.
            return Offline
                ? TestStartResult.NoError
                : base.Start(customRecording, recording);
        }

        /// <summary>
        /// The status changes to Started before the base start runs.
        /// </summary>
        public override TestStartResult StartTest()
        {
            ChangeTestStatus(TestStatuses.Started);

           return base.StartTest();
        }

        /// <summary>
        /// When offline, this does nothing, and the status is left unchanged.
        /// </summary>
        public override async Task Stop(bool silentStop = false)
        {
            if (!Offline)
            {
                await base.Stop(silentStop);
                ChangeTestStatus(TestStatuses.Finished);
            }
        }

        /// <summary>
        /// Saves the base test first and then each child result. When overrideDal is set, the base
        /// result is ignored and every child goes through EmergencySave. Otherwise saving stops at
        /// the first child that Persist rejects, a warning is logged and false is returned.
        /// </summary>
        public override bool SaveAll(bool overrideDal = false)
        {
            var saveSuccess = true;
            var persisChildResults = true;
            var info = string.Empty;
            var baseSaved = true;

            // Tests with an automatic trigger are stopped before saving.
            if (_triggerType == TriggerType.Automatic)
            {
                base.Stop();
            }

            if (overrideDal)
            {
                base.SaveAll(true);
            }
            else
            {
                baseSaved = base.SaveAll();
            }

            if (baseSaved)
            {
                foreach (var result in Results)
                {
                    if (overrideDal)
                    {
                        NHibernateHelper.EmergencySave(result);
                    }
                    else if (!IoC.Get<IAppDataManager>().Persist(result))
                    {
                        persisChildResults = false;
                        info = "Tapping test result failed to save.";
                        break;
                    }
                }
            }

            if (!persisChildResults)
            {
                IoC.Get<ILogger>().Warn("Test save doesn't succeed. " + info);
                saveSuccess = false;
            }

            return saveSuccess;
        }

        /// <summary>
        /// Removes the child result rows with raw SQL in their own committed transaction, and then
        /// lets the base class delete the test itself.
        /// </summary>
        public override void Delete()
        {
            var converter = new LittleEndianGuidConverter();
            // The numeric test id is converted to a Guid by LittleEndianGuidConverter. It then
            // goes to the query as a string, which the SQL turns back into a UUID.
            Guid testGuid = (Guid)converter.Convert(TestId, null, null, null);

            using (var session = NHibernateHelper.GetSession())
            {
                using (var transaction = session.BeginTransaction())
                {
                    var sql = "DELETE FROM TappingTestResult WHERE TEST=CHAR_TO_UUID(:test)";

                    session.CreateSQLQuery(sql)
                        .SetParameter("test", testGuid.ToString())
                        .ExecuteUpdate();

                    transaction.Commit();
                }
                session.Close();
            }

            base.Delete();
        }

        /// <summary>
        /// Adds one time window for each tapping result, shifted by TimestampOffset and starting
        /// 1500 before the cycle. For example, Start 2000, End 2500 and offset 100 give [600,
        /// 2600]. Other result types are skipped, and existing segments are kept.
        /// </summary>
        public override void CalculateTimeSegments()
        {
            foreach (ITestResult result in Results)
            {
                var tapping = result as TappingTestResult;

                if (tapping != null)
                {
                    int start = (tapping.Start + TimestampOffset) - 1500;
                    int end = tapping.End + TimestampOffset;

                    TimestampSegments.Add(new[] { start, end });
                }
            }
        }

        /// <summary>
        /// Counts selected results and averages flight time over all results. For example, 10
        /// results with 7 selected and a total flight time of 4200 give 7 correct cycles, a mean of
        /// 420 and 70 percent. With no results both divisions are 0/0 in floating point, so the
        /// mean and the percentage become NaN instead of throwing.
        /// </summary>
        public override void CalculateResults()
        {
            int correct = 0;
            double sumMT = 0;
            
            foreach (var result in Results.Select(result => new {result, tapping = result as TappingTestResult}).Select(resultTapping => resultTapping.tapping))
            {
                if (result.IsSelected)
                    correct++;
                sumMT += result.FlightTime;
            }

            // The mean is rounded to 3 decimals, and the percentage is rounded to a whole number.
            double mMT = Math.Round(sumMT / Results.Count, 3);
            double sMT = Math.Round(((correct / (float)Results.Count) * 100));

            CorrectCycles = correct;
            MeanMovementTime = (float)mMT;
            PercentSuccess = (float)sMT;
        }

        /// <summary>
        /// Only tapping pad samples from a TemplateUnit go to the tapping handlers. Other samples,
        /// and condition codes not listed, go to the base processing.
        /// </summary>
        protected override bool ProcessData(DataReceivedEventArgs e, ITestBase t, ITemplateUnit tu)
        {
            if (!(e.Sensor is TappingPadSensor) || !(tu is TemplateUnit))
                return base.ProcessData(e, t, tu);

            var unit = (TemplateUnit) tu;

            switch (unit.Template.Condition.Code)
            {
                case "WC5":
                case "RC2":
                case "WC3":
                    return ProcessRc2Wc3(e, unit);

                case "WC2":
                case "RC3":
                case "RC1":
                case "WC1":
                case "WC4":
                    return ProcessWc(e, t, unit);

                case "TC2":
                case "TC3":
                case "TC1":
                case "TC4":
                    return ProcessTc(e, t, unit);
            }

            return base.ProcessData(e, t, tu);
        }

        /// <summary>
        /// Replays stored samples through the same handlers as live data, but only for tapping pads
        /// when a recalculation is requested. Each sample becomes a DataReceivedEventArgs with
        /// ShouldSave off.
        /// </summary>
        protected override bool ProcessOfflineData(OfflineDataReceivedEventArgs eventArgs, ITestBase test, TemplateUnit templateUnit, CombinedTemplateUnit combinedTemplateUnit)
        {
            // The combined template unit is not passed on here; the base call always receives null
            // for it.
            if (!eventArgs.ShouldRecalculate || !(eventArgs.Sensor is TappingPadSensor))
                return base.ProcessOfflineData(eventArgs, test, templateUnit, null);

            var allDataSets = eventArgs.Data;
            var condition = templateUnit.Template.Condition;

            // The handlers keep their pad, timestamp and counter fields between samples, so
            // samples must be replayed in order. Each counted cycle replaces RecalculatedResult.
            foreach (var args in allDataSets.Select(d => new DataReceivedEventArgs { Data = d, Sensor = eventArgs.Sensor, ShouldPlot = true, ShouldSave = false }))
            {
                switch (condition.Code)
                {
                    case "WC5":
                    case "RC2":
                    case "WC3":
                        ProcessRc2Wc3(args, templateUnit);
                        break;

                    case "WC2":
                    case "RC3":
                    case "RC1":
                    case "WC1":
                    case "WC4":
                        ProcessWc(args, test, templateUnit);
                        break;

                    case "TC2":
                    case "TC3":
                    case "TC1":
                    case "TC4":
                        ProcessTc(args, test, templateUnit);
                        break;
                }
            }

            return true;
        }

        #endregion
        
        #region Private Methods

        /// <summary>
        /// Handles the condition codes that use two pad pairs. A cycle is counted when both pads of
        /// one pair are touched and the other pair, or no pair, completed the previous cycle.
        /// </summary>
        private bool ProcessRc2Wc3(DataReceivedEventArgs eventArgs, TemplateUnit templateUnit)
        {
            float size;
            float amplitude;
            float levelOfDifficulty;
            // NumberStyles.AllowDecimalPoint rejects signs and exponents, so such values parse as
            // 0.
            float.TryParse(ProtocolStep.Template.GetProperty("TargetSize"), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out size);
            float.TryParse(ProtocolStep.Template.GetProperty("PadAmplitude"), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out amplitude);
            float.TryParse(ProtocolStep.Template.GetProperty("LevelOfDifficulty"), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out levelOfDifficulty);

            byte padType = 0;
            // Data[1] holds the touch state and Data[2] holds the correct flag reported by the
            // pad.
            bool tapped = ((byte)eventArgs.Data[1] == 1);
            bool correct = (((byte)eventArgs.Data[2]) == 1);

            // Up to four sensors are bound to slots. A fifth distinct sensor matches none of them,
            // leaves padType at 0 and is ignored below.
            if (_pad1 == null || _pad1 == eventArgs.Sensor)
            {
                padType = 1;
                _pad1 = eventArgs.Sensor as TappingPadSensor;

                // A sensor that is not a TappingPadSensor is stored as null in the slot and the
                // sample is dropped, so the slot stays free for the next sensor.
                if (_pad1 == null) { return true; }

                _pad1.Tapped = tapped;
                _pad1.Position = templateUnit.Position;

                // The template unit's position places the pad in a pair. Any other position keeps
                // the pad out of both pairs, so it can never complete a cycle.
                switch (_pad1.Position)
                {
                    case Position.TopLeft:
                        _ab[0] = _pad1;
                        break;
                    case Position.BottomRight:
                        _ab[1] = _pad1;
                        break;
                    case Position.TopRight:
                        _cd[0] = _pad1;
                        break;
                    case Position.BottomLeft:
                        _cd[1] = _pad1;
                        break;
                }
            }
            else if (_pad2 == null || _pad2 == eventArgs.Sensor)
            {
                padType = 2;
                _pad2 = eventArgs.Sensor as TappingPadSensor;

                if (_pad2 == null) { return true; }

                _pad2.Tapped = tapped;
                _pad2.Position = templateUnit.Position;

                switch (_pad2.Position)
                {
                    case Position.TopLeft:
                        _ab[0] = _pad2;
                        break;
                    case Position.BottomRight:
                        _ab[1] = _pad2;
                        break;
                    case Position.TopRight:
                        _cd[0] = _pad2;
                        break;
                    case Position.BottomLeft:
                        _cd[1] = _pad2;
                        break;
                }
            }
            else if (_pad3 == null || _pad3 == eventArgs.Sensor)
            {
                padType = 3;
                _pad3 = eventArgs.Sensor as TappingPadSensor;

                if (_pad3 == null) { return true; }

                _pad3.Tapped = tapped;
                _pad3.Position = templateUnit.Position;

                switch (_pad3.Position)
                {
                    case Position.TopLeft:
                        _ab[0] = _pad3;
                        break;
                    case Position.BottomRight:
                        _ab[1] = _pad3;
                        break;
                    case Position.TopRight:
                        _cd[0] = _pad3;
                        break;
                    case Position.BottomLeft:
                        _cd[1] = _pad3;
                        break;
                }
            }
            else if (_pad4 == null || _pad4 == eventArgs.Sensor)
            {
                padType = 4;
                _pad4 = eventArgs.Sensor as TappingPadSensor;
                if (_pad4 == null) { return true; }

                _pad4.Tapped = tapped;
                _pad4.Position = templateUnit.Position;

                switch (_pad4.Position)
                {
                    case Position.TopLeft:
                        _ab[0] = _pad4;
                        break;
                    case Position.BottomRight:
                        _ab[1] = _pad4;
                        break;
                    case Position.TopRight:
                        _cd[0] = _pad4;
                        break;
                    case Position.BottomLeft:
                        _cd[1] = _pad4;
                        break;
                }
            }

            // Samples from a sensor beyond the fourth never reach the timing or counting steps.
            if (padType == 0) { return true; }

            // Only lift-offs update _takeoff. Touches are judged through the Tapped flags of the
            // pairs.
            if (!tapped)
            {
                _takeoff = (int)eventArgs.Data[0];
            }

            // Output layout: [0] pad number, [1] total time, [2] a flag set only on counted
            // cycles, [3] hits, [4] cycles, [5] flight time, [6] correct flag, [7] and [8]
            // coordinates, [9] Data[5] as received, [10] to [12] the previous touch data.
            object[] output = new object[13];
            output[0] = padType;
            // Integer division by 10 drops the last digit, so 1234 becomes 123.
            output[7] = (ushort)eventArgs.Data[3] / 10;
            output[8] = (ushort)eventArgs.Data[4] / 10;
            output[9] = eventArgs.Data[5];

            // The first pair is tested first. If both pairs are fully touched and both may count,
            // only the first pair counts for this sample.
            if (_ab[0] != null && _ab[1] != null && _ab[0].Tapped && _ab[1].Tapped)
            {
                if ((_previous == _cd || _previous == null))
                {
                    // The first counted cycle sets _start to its own timestamp, so its total time
                    // is 0.
                    _start = _start ?? (int)eventArgs.Data[0];
                    _previous = _ab;
                    _hits++;
                    _cycles++;

                    int total = (int)eventArgs.Data[0] - _start.Value;
                    // Flight time is this touch minus the last lift-off. For example, a lift-off
                    // at 1000 and this touch at 1350 give 350.
                    int? flight = !_takeoff.HasValue ? 0 : (int)eventArgs.Data[0] - _takeoff;

                    output[1] = total;
                    output[2] = true;
                    output[3] = _hits;
                    output[4] = _cycles;
                    output[5] = flight.Value;
                    output[6] = correct;

                    output[10] = _previousSensorData[0];
                    output[11] = _previousSensorData[1];
                    output[12] = _previousSensorData[2];

                    var result = new TappingTestResult(this)
                    {
                        Amplitude = amplitude,
                        Cycle = _cycles,
                        FlightTime = flight.Value,
                        IsSelected = true,
                        LevelOfDifficulty = levelOfDifficulty,
                        PositionX = (int)output[7],
                        PositionY = (int)output[8],
                        Side = TestSide.Both,
                        Size = size,
                        TotalTime = total,
                        Taken = DateTime.Now
                    };

                    // While live, the first counted cycle sets TimestampOffset to its own
                    // timestamp before it is added, and only live cycles reach the display.
                    // Reading Results here may load stored results when the test has an id.
                    if (!Offline)
                    {
                        if (!Results.Any())
                        {
                            TimestampOffset = (int)eventArgs.Data[0];
                        }
                        _results.Add(result);
                        OnDataAvailable(eventArgs.Sensor, output, templateUnit);
                    }
                    else
                    {
                        RecalculatedResult = result;
                    }

                    return true;
                }
            }

            // The second pair mirrors the first pair's branch, but it requires that the first
            // pair, or no pair, counted last.
            if (_cd[0] != null && _cd[1] != null && _cd[0].Tapped && _cd[1].Tapped)
            {
                if ((_previous == _ab || _previous == null))
                {
                    _start = _start ?? (int)eventArgs.Data[0];
                    _previous = _cd;
                    _hits++;
                    _cycles++;

                    int total = (int)eventArgs.Data[0] - _start.Value;
                    int? flight = !_takeoff.HasValue ? 0 : (int)eventArgs.Data[0] - _takeoff;

                    output[1] = total;
                    output[2] = true;
                    output[3] = _hits;
                    output[4] = _cycles;
                    output[5] = flight.Value;
                    output[6] = correct;

                    output[10] = _previousSensorData[0];
                    output[11] = _previousSensorData[1];
                    output[12] = _previousSensorData[2];

                    var result = new TappingTestResult(this)
                        {
                            Amplitude = amplitude,
                            Cycle = _cycles,
                            FlightTime = flight.Value,
                            IsSelected = true,
                            LevelOfDifficulty = levelOfDifficulty,
                            PositionX = (int)output[7],
                            PositionY = (int)output[8],
                            Side = TestSide.Both,
                            Size = size,
                            TotalTime = total,
                            Taken = DateTime.Now
                        };

                    if (!Offline)
                    {
                        if (!Results.Any())
                        {
                            TimestampOffset = (int)eventArgs.Data[0];
                        }
                        _results.Add(result);
                        OnDataAvailable(eventArgs.Sensor, output, templateUnit);
                    }
                    else
                    {
                        RecalculatedResult = result;
                    }

                    return true;
                }
            }

            // A sample that counts no cycle still records the unit and position whenever any pad
            // is touched. The next counted cycle reports these values in output slots 10 to 12.
            if ((_ab[0] != null && _ab[0].Tapped)
                    || (_ab[1] != null && _ab[1].Tapped)
                    || (_cd[0] != null && _cd[0].Tapped)
                    || (_cd[1] != null && _cd[1].Tapped))
            {
                _previousSensorData[0] = templateUnit;
                _previousSensorData[1] = (ushort)eventArgs.Data[3] / 10;
                _previousSensorData[2] = (ushort)eventArgs.Data[4] / 10;
            }

            return true;
        }

        /// <summary>
        /// Handles the conditions that alternate between two pads. Only a touch on the expected pad
        /// counts a cycle, and the expected pad then switches to the other one. Lift-offs only
        /// record their timestamp.
        /// </summary>
        private bool ProcessWc(DataReceivedEventArgs eventArgs, ITestBase test, TemplateUnit templateUnit)
        {
            float size;
            float amplitude;
            float levelOfDifficulty;
            float.TryParse(ProtocolStep.Template.GetProperty("TargetSize"), NumberStyles.Float, CultureInfo.InvariantCulture, out size);
            float.TryParse(ProtocolStep.Template.GetProperty("PadAmplitude"), NumberStyles.Float, CultureInfo.InvariantCulture, out amplitude);
            float.TryParse(ProtocolStep.Template.GetProperty("LevelOfDifficulty"), NumberStyles.Float, CultureInfo.InvariantCulture, out levelOfDifficulty);

            byte padType = 0;
            var landing = ((byte)eventArgs.Data[1] == 1);
            // A target size of 0, which includes a value that failed to parse, makes every cycle
            // correct whatever the pad reports.
            var correct = size == 0 || (((byte)eventArgs.Data[2]) == 1);

            // Only two slots are used here. A third distinct sensor gets padType 0 but is still
            // timed.
            if (_pad1 == null || _pad1 == eventArgs.Sensor)
            {
                padType = 1;
                _pad1 = eventArgs.Sensor as TappingPadSensor;
            }
            else if (_pad2 == null || _pad2 == eventArgs.Sensor)
            {
                padType = 2;
                _pad2 = eventArgs.Sensor as TappingPadSensor;
            }

            if (landing)
            {
                _landing = (int) eventArgs.Data[0];
            }
            else
            {
                _takeoff = (int)eventArgs.Data[0];
            }

            // _next takes the value of _pad2 on every sample while it is null. The first touch on
            // the second pad therefore sets it and counts as a cycle. For example, pad A touches
            // (nothing is counted), pad A lifts at 1000, and pad B touches at 1300: cycle 1 is
            // counted with a flight time of 300 and _next becomes A.
            if (_next == null)
            {
                _next = _pad2;
            }

            // _start is taken from the very first sample of any kind, including a lift-off, so the
            // first cycle's total time usually exceeds 0.
            if (!_start.HasValue)
            {
                _start = (int)eventArgs.Data[0];
            }

            var result = new TappingTestResult(this)
                {
                    Taken = DateTime.Now
                };

            object[] output = new object[10];
            output[0] = padType;
            output[7] = (ushort)eventArgs.Data[3] / 10;
            output[8] = (ushort)eventArgs.Data[4] / 10;
            output[9] = eventArgs.Data[5];

            // Lift-offs end here without any output or result.
            if (landing)
            {
                // A touch on a pad other than the expected one is dropped entirely: nothing is
                // counted and nothing is sent to the display.
                if (_next != null && _next != eventArgs.Sensor)
                {
                    return true;
                }

                // Before a second pad has been seen, a touch is only displayed with zero counters
                // and no cycle flag.
                if (_next == null)
                {
                    output[1] = 0;
                    output[2] = false;
                    output[3] = 0;
                    output[4] = 0;
                    output[5] = 0;
                    output[6] = correct;
                }
                else
                {
                    // _landing was just set to this sample's timestamp, so the flight time equals
                    // this touch minus the last lift-off.
                    int total = (int)eventArgs.Data[0] - _start.Value;
                    int? flight = !_takeoff.HasValue ? 0 : _landing - _takeoff;
                    _cycles++;

                    if (correct)
                    {
                        _hits++;
                    }

                    output[1] = total;
                    output[2] = true;
                    output[3] = _hits;
                    output[4] = _cycles;
                    output[5] = flight.Value;
                    output[6] = correct;

                    result.Amplitude = amplitude;
                    result.Cycle = _cycles;
                    result.FlightTime = flight.Value;
                    result.IsSelected = correct;
                    result.LevelOfDifficulty = levelOfDifficulty;
                    result.PositionX = (int)output[7];
                    result.PositionY = (int)output[8];
                    result.Side = test.TestSide;
                    result.Size = size;
                    result.TotalTime = total;

                    if (!Offline)
                        _results.Add(result);

                    // The expected pad switches to the other pad, which forces the touches to
                    // alternate.
                    if (_next != null && _pad1 != null && _next == _pad1)
                    {
                        _next = _pad2;
                    }
                    else if (_next != null && _pad2 != null && _next == _pad2)
                    {
                        _next = _pad1;
                    }
                }

                // Offline, every processed touch replaces RecalculatedResult, including one that
                // counted no cycle and so carries an unfilled result.
                if (Offline)
                {
                    RecalculatedResult = result;
                } else {
                    if (!Results.Any())
                    {
                        TimestampOffset = (int)eventArgs.Data[0];
                    }

                    OnDataAvailable(eventArgs.Sensor, output, templateUnit);
                }
            }

            return true;
        }

        /// <summary>
        /// Handles the conditions where a cycle runs from the first pad to the second pad. Only
        /// touches on the second pad count. A touch on the first pad re-arms the count, and every
        /// touch is sent to the display.
        /// </summary>
        private bool ProcessTc(DataReceivedEventArgs eventArgs, ITestBase test, TemplateUnit templateUnit)
        {
            float size;
            float amplitude;
            float levelOfDifficulty;
            float.TryParse(ProtocolStep.Template.GetProperty("TargetSize"), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out size);
            float.TryParse(ProtocolStep.Template.GetProperty("PadAmplitude"), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out amplitude);
            float.TryParse(ProtocolStep.Template.GetProperty("LevelOfDifficulty"), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out levelOfDifficulty);

            byte padType = 0;
            // Data[1] holds the touch state and Data[2] holds the correct flag. Unlike ProcessWc,
            // a target size of 0 does not force the flag to true here.
            var landing = ((byte) eventArgs.Data[1]) == 1;
            var correct = ((byte) eventArgs.Data[2]) == 1;

            // Only two slots are used here. A third distinct sensor gets padType 0 but is still
            // timed.
            if (_pad1 == null || _pad1 == eventArgs.Sensor)
            {
                padType = 1;
                _pad1 = eventArgs.Sensor as TappingPadSensor;
            }
            else if (_pad2 == null || _pad2 == eventArgs.Sensor)
            {
                padType = 2;
                _pad2 = eventArgs.Sensor as TappingPadSensor;
            }

            if (landing)
            {
                _landing = (int) eventArgs.Data[0];
            }
            else
            {
                _takeoff = (int) eventArgs.Data[0];
            }

            // As in ProcessWc, _next becomes the second pad as soon as that pad is bound. The
            // second pad's first touch can then count without a prior touch on the first pad.
            if (_next == null)
            {
                _next = _pad2;
            }

            var result = new TappingTestResult(this)
                {
                    Taken = DateTime.Now
                };

            if (!_start.HasValue)
            {
                _start = (int) eventArgs.Data[0];
            }

            object[] output = new object[10];
            output[0] = padType;
            output[7] = (ushort) eventArgs.Data[3]/10;
            output[8] = (ushort) eventArgs.Data[4]/10;
            output[9] = eventArgs.Data[5];

            // Lift-offs only record their timestamp and produce no output.
            if (landing)
            {
                // A touch on the first pad, a touch while no second pad is known, or a second-pad
                // touch that was not expected is displayed with zero counters and counts no cycle.
                if (_next == null || _next != eventArgs.Sensor || eventArgs.Sensor == _pad1)
                {
                    output[1] = 0;
                    output[2] = false;
                    output[3] = 0;
                    output[4] = 0;
                    output[5] = 0;
                    output[6] = correct;

                    // A touch on the first pad makes the second pad expected again, so the next
                    // second-pad touch completes a cycle.
                    if (_next != null && _pad1 != null && eventArgs.Sensor == _pad1)
                    {
                        _next = _pad2;
                    }
                }
                else
                {
                    // A counted cycle's flight time runs from the last lift-off to this touch on
                    // the second pad. For example, a lift-off at 2000 and a touch at 2280 give
                    // 280.
                    int total = (int) eventArgs.Data[0] - _start.Value;
                    int? flight = !_takeoff.HasValue ? 0 : _landing - _takeoff;
                    _cycles++;

                    if (correct)
                    {
                        _hits++;
                    }

                    output[1] = total;
                    output[2] = true;
                    output[3] = _hits;
                    output[4] = _cycles;
                    output[5] = flight.Value;
                    output[6] = correct;

                    result.Amplitude = amplitude;
                    result.Cycle = _cycles;
                    result.FlightTime = flight.Value;
                    result.IsSelected = correct;
                    result.LevelOfDifficulty = levelOfDifficulty;
                    result.PositionX = (int) output[7];
                    result.PositionY = (int) output[8];
                    result.Side = test.TestSide;
                    result.Size = size;
                    result.TotalTime = total;

                    if(!Offline)
                        _results.Add(result);

                    // After a cycle the first pad is expected. Repeated touches on the second pad
                    // count no further cycles until the first pad has been touched again.
                    if (_next != null && _pad2 != null && eventArgs.Sensor == _pad2)
                    {
                        _next = _pad1;
                    }
                }

                // Offline, every touch replaces RecalculatedResult, including one that counted no
                // cycle. Live, the first touch sets TimestampOffset while Results is still empty.
                if (Offline)
                {
                    RecalculatedResult = result;
                } else {
                    if (!Results.Any())
                    {
                        TimestampOffset = (int)eventArgs.Data[0];
                    }

                    OnDataAvailable(eventArgs.Sensor, output, templateUnit);
                }
            }

            return true;
        }

        #endregion
    }
}
