/*
 * Represents one measurement test. It holds the test's template-driven settings, timing state, the
 * tested person's biometrics, sensor data and results, and is serializable so a stored test can be
 * reloaded. The constructor fills settings from the protocol step's template and looks up the
 * first Dsu among the network proxy's units. Properties fill values such as weight, height and the
 * test data list lazily, from the person's biometrics and from the app data manager. ExtendRawData
 * rebuilds a stored test's raw data: it switches the test offline, which freezes the timestamp
 * offset, then passes each data item to ExtendCollectionData in a fixed order.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Media;
using System.Threading.Channels;
using System.Threading.Tasks;
using System.Windows;
using Castle.Core.Logging;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Common.Extensions;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Events.EventArgs;
using Privivia.ObdeRex.Domain.Entities.Events.EventHandlers;
using Privivia.ObdeRex.Domain.Entities.Messages;
using Privivia.ObdeRex.Domain.Entities.Sensors;
using Privivia.ObdeRex.Domain.Entities.Template;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Entities.Units;
using Privivia.ObdeRex.Domain.Interfaces.Messages;
using Privivia.ObdeRex.Domain.Interfaces.Person;
using Privivia.ObdeRex.Domain.Interfaces.Repository;
using Privivia.ObdeRex.Domain.Interfaces.Shared;
using Privivia.ObdeRex.Domain.Interfaces.Sensors;
using Privivia.ObdeRex.Domain.Interfaces.System;
using Privivia.ObdeRex.Domain.Interfaces.Template;
using Privivia.ObdeRex.Domain.Interfaces.Tests;
using Privivia.ObdeRex.Domain.Interfaces.Units;
using Privivia.ObdeRex.Domain.Properties;
using System.Linq.Expressions;
using Caliburn.Micro;
using System.Threading;
using Privivia.ObdeRex.Domain.Interfaces.Common;
using Privivia.ObdeRex.Domain.Interfaces.Report;
using Privivia.ObdeRex.Domain.Interfaces.TestResults;

namespace Privivia.ObdeRex.Domain.Entities.Tests
{
    [Serializable()]
    public partial class TestBase : ITestBase, IResultsSource, ICloneable, INotifyPropertyChanged, IExportable, IReportDataContainer
    {
        #region PrivateMembers

        private const char KeySeparator = '|';
        private const char ValueSeparator = '=';
        [NonSerialized]
        private readonly global::System.Timers.Timer _timer = new global::System.Timers.Timer();
        /// <summary>
        /// These three properties ask the IoC container on every access, so the container must be
        /// set up before they are read.
        /// </summary>
        protected ILogger Logger => IoC.Get<ILogger>();
        protected IEventAggregator EventAggregator => IoC.Get<IEventAggregator>();
        protected ISystemSettings SystemSettings => IoC.Get<ISystemSettings>();

        public List<object> CalcObjectCollection { get; set; } = new List<object>();

        /// <summary>
        /// Cleared while the test is Offline; TimestampOffset ignores writes while this is false.
        /// </summary>
        protected bool CanChangeOffset = true;
        private Dsu _dsu;
        /// <summary>
        /// Backing list for Data, included in Ceras serialization so it is stored with the test;
        /// Data fills it from the app data manager on first read when it is empty.
        /// </summary>
        [Ceras.Include] protected IList<ITestData> _testData;

        /// <summary>
        /// Two-column table (Sensor, Offset) created only in the full constructor, so it stays null
        /// after the parameterless one.
        /// </summary>
        private readonly DataTable _offsetTable;
        public object RecalculatedResult;

        private bool _timeset;
        protected bool CanAddNewData;
        private bool _dsuTsUpdated;

        private int _sensorsInvolved;
        protected bool TriggerInvolved;
        private bool _started;
        private bool _finished;

        /// <summary>
        /// Set once in the constructor when the template's EmgNorm property is non-empty.
        /// </summary>
        private readonly bool _emgNormalized;

        /// <summary>
        /// Zero means not yet known: UsedWeight and UsedHeight look the value up from the person's
        /// biometrics while the field is 0.
        /// </summary>
        private float _usedWeight;
        private float _usedHeight;

        /// <summary>
        /// Event fields are NonSerialized so subscribers are not stored along with the test.
        /// </summary>
        [field: NonSerialized]
        public event PlotRequestEventHandler DataAvailable;
        [field: NonSerialized]
        public event OfflinePlotRequestEventHandler OfflineDataAvailable;
        [field: NonSerialized]
        public virtual event PropertyChangedEventHandler PropertyChanged;
        [field: NonSerialized]
        public event UnsyncedSensorEventHandler UnsyncedSensorDetected;
        [field: NonSerialized]
        public event EventHandler TestResultsCanged;
        [field: NonSerialized]
        public event WirelessTxFinishedEventHandler WdtFinished;
        [field: NonSerialized]
        public event WirelessDataReadyEventHandler WirelessDataReady;

        protected bool _unitDataGapsDetermined;

        [field: NonSerialized()] protected IMessage _mess;

        protected int _lastTimestamp;

        protected DateTime _pcTestStarTime;
        protected DateTime _pcTestEndTime;

        protected List<ITestResult> TestResultsList;
        protected WirelessWaitTypes WirelessWaitType;

        private int _startThreadCounter;
        private IPerson _person;
        private TemplateProtocolStep _protocolStep;
        protected TestStatuses TestStatusses;
        protected TestStatuses _previouseStatus;
        protected int _timestampOffset;
        private bool _offline;

        /// <summary>
        /// One-shot timer; Interval is in milliseconds, so it fires once, 3 s after Start.
        /// </summary>
        [NonSerialized]
        private readonly global::System.Timers.Timer _sensorStopTimer = new global::System.Timers.Timer()
        {
            AutoReset = false,
            Interval = 3000
        };

        /// <summary>
        /// One-shot timer that fires once, 7 s after Start.
        /// </summary>
        [NonSerialized]
        private readonly global::System.Timers.Timer _transferStartTimeOutTimer = new global::System.Timers.Timer()
        {
            AutoReset = false,
            Interval = 7000
        };

        protected List<ITestData> TempDataContainer;

        [Ceras.Include]
        protected ObservableCollection<ITestResult> ResultTestResultList;

        private string _status;
        protected bool _ignoreTestStatusChange;
        protected bool _hasExtraData = true;
        /// <summary>
        /// Backing of Results; the tests that load results lazily fill it in their Results getter.
        /// </summary>
        protected ObservableCollection<ITestResult> _results;
        /// <summary>
        /// Results of a recalculation; InitRecalculation empties it and FinalizeRecalculation moves
        /// them into Results.
        /// </summary>
        protected List<ITestResult> _recalculatedResults;
        /// <summary> The side the next step of a sprint is given. </summary>
        protected TestSide _nextSide;
        private ObservableCollection<ITestResult> _dummyResults;
        private List<ITestData> _dummyData;
        private object _autoFilter;
        private List<object[]> _bufferedData;
        [NonSerialized]
        protected Tuple<string, string, TestViewLedColors, string, bool?> _lastCustomStatus;

        private readonly Dictionary<IUnit, int> _unitSensors = new Dictionary<IUnit, int>();
        private bool _settingupOffset;
        private bool _extendingRawData;
        private DateTime _taken;
        private List<FilterTypes> _appliedFilters;
        // ReSharper disable once InconsistentNaming

        protected List<KeyValuePair<int, object[]>> _motionDataBuffer =
            new List<KeyValuePair<int, object[]>>();

        protected List<KeyValuePair<int, object[]>> _contactGridDataBuffer =
            new List<KeyValuePair<int, object[]>>();

        protected Dictionary<int, object[]> _leftLegDataBuffer =
            new Dictionary<int, object[]>();

        protected Dictionary<int, object[]> _rightLegDataBuffer =
            new Dictionary<int, object[]>();
        /// <summary>
        /// Filled from the template's ExecutionTime only for timer-based tests; it stays 0
        /// otherwise or when that text is not an integer.
        /// </summary>
        protected int PredefinedTestTime;
        private bool _countdownChecked;
        private IList<Interfaces.Units.IUnit> _units;
        protected bool _cgInUse;

        private int _wdtCounter;
        [NonSerialized]
        private readonly ObservableCollection<Task> _wdtTaskList = new ObservableCollection<Task>();

        private List<ISensor> _outOfRangeAtStartList = new List<ISensor>();

        /// <summary>
        /// Pairs each sensor with its own channel of DataReceivedEventArgs; NonSerialized, so it is
        /// not stored with the test.
        /// </summary>
        [NonSerialized]
        private List<(ISensor Sensor, Channel<DataReceivedEventArgs> Channel)> _channelsList =
            new List<(ISensor, Channel<DataReceivedEventArgs>)>();

        protected TestTimerConditions _testTimerCondition;
        private object _calculatedDataObject;
        private bool _canChangeDynaLoad;
        protected TestSide _testSide;
        private int _firstTimeStamp;
        // ReSharper disable once InconsistentNaming
        // Held as object and made in a method of its own, so constructing a test never loads the
        // Windows-only SoundPlayer type on Linux; on Windows the player is made as before.
        private object player = OperatingSystem.IsWindows() ? NewPlayer() : null;
        private static object NewPlayer() => new SoundPlayer();
        private object _calcCollectionLock = new object();
        /// <summary>
        /// Initial and maximum count of 1, so at most one caller holds it at a time.
        /// </summary>
        private readonly SemaphoreSlim _detectOffsetLock = new SemaphoreSlim(1, 1);

        protected IList<Interfaces.Units.IUnit> Units
        {
            get => _units;
            set => _units = value;
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Leaves everything the full constructor sets at its default; for example Units and
        /// _offsetTable stay null.
        /// </summary>
        public TestBase()
        {

        }

        /// <summary>
        /// protocolStep and its Template must not be null, because ExternalLoad and the template
        /// properties are read from them below.
        /// </summary>
        public TestBase(ITestType type, TemplateProtocolStep protocolStep, bool setInitialStatus = true)
        {
            Units = new List<IUnit>();
            Taken = DateTime.Now;
            ProtocolStep = protocolStep;
            TimestampSegments = new List<int[]>();
            OverrideRules = false;
            UnitTypesList = new List<ITemplateUnit>();
            CalcObjectCollection = new List<object>();
            CanChangeDynaLoad = true;
            UniversalId = Guid.NewGuid();
            // Records the running application's version as text; AppVersionV parses it back into a
            // Version.
            AppVersion = global::System.Reflection.Assembly.GetEntryAssembly().GetName().Version.ToString();


            // Takes the first unit that is a Dsu, or null if there is none; when that unit is an
            // Sdi, _timeset is set straight away.
            if (IoC.Get<INetProxy>().Units != null)
            {
                _dsu = IoC.Get<INetProxy>().Units.FirstOrDefault(t => t is Dsu) as Dsu;

                if (_dsu is Sdi)
                    _timeset = true;
            }
            // Setup Timer
            _timer.Interval = 250.0;
            _timer.AutoReset = false;
            _timer.Elapsed += Elapsed;

            // Setup Offset Data Table
            _offsetTable = new DataTable();
            _offsetTable.Columns.Add("Sensor", typeof(Sensor));
            _offsetTable.Columns.Add("Offset", typeof(int));

            ExternalLoad = ProtocolStep.Template.ExternalLoad;

            var template = ProtocolStep.Template;

            // Any non-empty EmgNorm value turns normalization on; the value itself is not read
            // here.
            if(template.GetProperty("EmgNorm") != string.Empty)
            {
                _emgNormalized = true;
            }
            // Collection Changed
            _wdtTaskList.CollectionChanged += (sender, args) =>
            {
                if (args.OldItems == null || args.OldItems.Count <= 0)
                    return;
            };

            _wdtTimer.Elapsed += (sender, args) =>
            {
            };
            if (template.TimerBasedTest)
            {
                // TryParse writes 0 to PredefinedTestTime when ExecutionTime is not a valid
                // integer: "90" gives 90, "abc" gives 0.
                Int32.TryParse(template.GetProperty("ExecutionTime"), out PredefinedTestTime);
            }

            // Parameters
            HasExtraData = true;
            // Each constructed test gets a fresh AmirId, which is sent to the test debugger
            // through the event aggregator on the UI thread; the publish is not awaited.
            AmirId = Guid.NewGuid();
            EventAggregator.PublishOnUIThreadAsync(new MessageForTestDebugger(MessageActions.TestDebug, $"Test Id: {AmirId}"));
        }

        #endregion

        #region Properties

        /// <summary>
        /// Setting Offline also sets CanChangeOffset to its inverse, so going offline freezes
        /// TimestampOffset and going online again unfreezes it.
        /// </summary>
        internal bool Offline
        {
            get => _offline;
            set
            {
                _offline = value;
                CanChangeOffset = !value;
            }
        }
        public int TestId { get; set; }
        public Guid UniversalId { get; set; }
        /// <summary>
        /// Empty string when there is no protocol step.
        /// </summary>
        public string Description => ProtocolStep == null ? "" : ProtocolStep.Name;
        /// <summary>
        /// Writes are silently dropped while CanChangeOffset is false.
        /// </summary>
        public int TimestampOffset 
        {
            get => _timestampOffset;
            set 
            {
                if (!CanChangeOffset)
                    return;
                _timestampOffset = value;
            }
        }
        public int StartTimeMark { get; protected set; }
        /// <summary>
        /// Every write is logged at Info level.
        /// </summary>
        protected int FirstTimeStamp
        {
            get => _firstTimeStamp;
            set
            {
                _firstTimeStamp = value;
                IoC.Get<ILogger>().Info($"FirstTimeStamp: {_firstTimeStamp}");
            }
        }

        /// <summary>
        /// Writes are ignored while the test is Recalculating, so recalculation keeps the original
        /// time that UsedWeight and UsedHeight use to pick biometrics.
        /// </summary>
        public DateTime Taken
        {
            get => _taken;
            set
            {
                if (TestStatus == TestStatuses.Recalculating)
                    return;
                _taken = value;
            }
        }
        public virtual float ExternalLoad { get; set; }
        public virtual float ExternalLoadEcc { get; set; }
        public float TotalLoad { get; set; }
        public virtual string ExternalLoadGui { get; }
        public virtual string TotalLoadGui { get; }
        public long CollectionId { get; set; }
        public IPerson Person { get => _person; set => _person = value; }
        /// <summary>
        /// Null whenever the protocol step or its template is missing.
        /// </summary>
        public ITestType TestType => ProtocolStep?.Template?.TestType;
        public TestConditionCode? TestCondition => ProtocolStep?.Template?.Condition?.TestConditionId;
        public TemplateProtocolStep ProtocolStep
        {
            get => _protocolStep;
            set => _protocolStep = value;
        }
        public  virtual ObservableCollection<ITestResult> Results { get => _results ??= new ObservableCollection<ITestResult>(); set => _results = value; }
        public TestSide TestSide { get; set; }
        public TurnLeg TurnLeg { get; set; }
        public string Comment { get; set; }
        public string AppVersion { get; set; }
        public bool Segmented { get; set; }
        /// <summary>
        /// Lazy: while the stored value is 0 and a person is set, this picks the newest biometric
        /// entry dated at or before Taken and caches its weight. For example, given entries one
        /// week and one day before Taken plus one after it, the one-day-before entry wins. If no
        /// entry qualifies, the value stays 0 and the lookup runs again on every read; setting 0
        /// also forces a new lookup.
        /// </summary>
        public float UsedWeight
        {
            get
            {
                if (_usedWeight == 0 && this.Person != null)
                {
                    var list = this.Person.Biometrics.Where(t => t.DateAndTime <= Taken).OrderByDescending(t => t.DateAndTime).ToList();
                    if (list.Any())
                    {
                        _usedWeight = list.First().Weight.Value;
                    }
                }

                return _usedWeight;
            }
            set { _usedWeight = value; }
        }
        /// <summary>
        /// Same lookup as UsedWeight, but it reads Height instead.
        /// </summary>
        public float UsedHeight
        {
            get
            {
                if (_usedHeight == 0 && this.Person != null)
                {
                    var list = this.Person.Biometrics.Where(t => t.DateAndTime <= Taken).OrderByDescending(t => t.DateAndTime).ToList();
                    if (list.Any())
                    {
                        _usedHeight = list.First().Height.Value;
                    }
                }

                return _usedHeight;
            }
            set { _usedHeight = value; }
        }
        public int PersonAge { get; set; }
        public float PersonVelOn20M { get; set; }
        public virtual string Properties { get; protected set; }
        public bool ManualInput { get; protected set; }
        public bool MlStandardTest { get; set; }

        public bool ShouldRecalculate { get; set; }
        public bool Running { get; set; }

        public bool Started
        {
            get => _started;
            set => _started = value;
        }

        /// <summary>
        /// Setting true also clears Started; setting false leaves Started unchanged.
        /// </summary>
        public bool Finished
        {
            get => _finished;
            set
            {
                if(value)
                    Started = false;
                _finished = value;
            }
        }

        public bool ContinuousRawData { get; set; }

        public int TestResultTimeOffset { get; set; }
        public bool SaveAutoEnable { get; set; }
        public bool Skip { get; protected set; }
        public List<int[]> TimestampSegments { get; protected set; }
        public List<KeyValuePair<IUnit, int[]>> UnitTimeGaps { get; protected set; }
        public IList<ISensor> Sensors { get; protected set; }
        /// <summary>
        /// Never returns null. When the list is null or empty and TestId is not 0, the list is
        /// loaded through the app data manager, and a null result becomes an empty list. An empty
        /// list leads to a new load attempt on the next read.
        /// </summary>
        public IList<ITestData> Data
        {
            get
            {
                if(_testData == null || !_testData.Any())
                {
                    if (TestId != 0)
                        _testData = IoC.Get<IAppDataManager>().GetTestData(this);
                    if (_testData == null)
                        _testData = new List<ITestData>();
                }
                return _testData;
            }
        }
        public bool SideAlwaysEnabled { get; protected set; }
        public virtual bool HasExtraData
        {
            get => _hasExtraData;
            protected set => _hasExtraData = value;
        }
        public byte DataSdSeekMode { get; protected set; }
        public bool OverrideRules { get; set; }
        /// <summary>
        /// Every write raises PropertyChanged, even when the value does not change.
        /// </summary>
        public TestStatuses TestStatus
        {
            get => TestStatusses;
            protected set
            {
                TestStatusses = value;
                OnPropertyChanged(nameof(TestStatus));
            }
        }
        public int RequiredTime { get; set; }
        public List<ITemplateUnit> UnitTypesList { get; set; }
        public virtual Guid WelmeviaId { get; set; }
        public Guid AmirId { get; set; }
        public bool ShouldNotUpdate { get; set; }

        public object CalculatedDataObject
        {
            get => _calculatedDataObject;
            protected set
            {
                _calculatedDataObject = value;
            }
        }
        public string Status
        {
            get => _status;
            set
            {
                _status = value;
                OnPropertyChanged(nameof(Status));
            }
        }
        public string SubStatusText { get; set; }
        public TestViewLedColors LedColor { get; set; }
        public string StartButtonText { get; set; }
        public bool? StartButtonEnabled { get; set; }

        public bool IgnoreTestStatusChange => _ignoreTestStatusChange;
        /// <summary>
        /// A null or empty AppVersion yields a fixed fallback version instead of throwing; a
        /// malformed non-empty string makes Version.Parse throw.
        /// </summary>
        public Version AppVersionV
        {
            get
            {
                return !string.IsNullOrEmpty(AppVersion) ? Version.Parse(AppVersion) : Version.Parse("99.99.999.9999");
            }
        }

        /// <summary>
        /// The list is created on first read, so callers never get null, even after the property
        /// has been set to null.
        /// </summary>
        public List<FilterTypes> AppliedFilters
        {
            get
            {
                if (_appliedFilters == null)
                {
                    _appliedFilters = new List<FilterTypes>();
                }
                return _appliedFilters;
            }
            set => _appliedFilters = value;
        }
        public bool Countingdown { get; set; }

        public bool SkipWirelessStartWait { get; set; }

        public int WdtCounter
        {
            get => _wdtCounter;
            set => _wdtCounter = value;
        }

        public TestTimerConditions TestTimerCondition
        {
            get => _testTimerCondition;
            protected set => _testTimerCondition = value;
        }

        public bool LogTransferredData { get; set; }

        public bool Reviving { get; set; }

        public List<int> SyncOutData { get; private set; }
        public List<int> SyncInData { get; private set; }

        public ITemplate ExchangeTemplate => ProtocolStep != null ? ProtocolStep.Template : null;
        public ITestBase ExchangeTestBase => this;

        /// <summary>
        /// Raises PropertyChanged only when the value actually changes.
        /// </summary>
        public bool CanChangeDynaLoad
        {
            get => _canChangeDynaLoad;
            set
            {
                if (_canChangeDynaLoad == value)
                    return;
                _canChangeDynaLoad = value;
                OnPropertyChanged(nameof(CanChangeDynaLoad));
            }
        }

        public bool IsClone { get; set; }
        public ITestBase ParentTest { get; set; }
        public virtual bool IsForceVelocity => false;

        #endregion

        #region Publics

        /// <summary>
        /// Returns false when no data item has raw data or when any step throws, and true once
        /// every item has been passed to ExtendCollectionData.
        /// </summary>
        public bool ExtendRawData()
        {
            IoC.Get<ILogger>().Info("Extending Raw Data");
            try
            {
                // Set before the early return, so even a test with no raw data is left offline
                // with TimestampOffset frozen.
                Offline = true;
                if (Data.All(t => t.RawData == null || t.RawData.Count == 0))
                    return false;

                var data = Data.Where(t => t is MultiTestData).ToList();
                var otherData = Data.Where(t => !(t is MultiTestData)).ToList();

                // Candidates for index ordering are the non-multi items whose template unit has a
                // non-empty Index property.
                List<ITestData> oldData = (
                    from d in otherData where d.TemplateUnit != null && !d.TemplateUnit.GetProperty("Index").IsNullOrEmpty() select d
                    ).ToList();

                var sorted = new SortedDictionary<int, ITestData>();

                foreach (var testdata in oldData)
                {
                    // Only the first item for each parsed index is moved into the sorted set;
                    // duplicates and non-numeric indexes stay in otherData.
                    if (int.TryParse(testdata.TemplateUnit.GetProperty("Index"), out var index) && !sorted.ContainsKey(index))
                    {
                        sorted.Add(index, testdata);
                        otherData.Remove(testdata);
                    }
                }
                // Final order: MultiTestData items, then non-indexed items in their original
                // order, then indexed items by ascending index. For example, indexes "2", "0" and
                // "x" plus a MultiTestData item M give M, x, 0, 2.
                data.AddRange(otherData);
                data.AddRange(sorted.Select(a => a.Value));

                foreach (var testData in data)
                {
                    ExtendCollectionData(testData);
                }
            }
            catch (Exception ex)
            {
                // Logs the failure with the test's description, the time it was taken and the
                // exception message, then reports false.
                IoC.Get<ILogger>().Warn("[TestBase.GetData] - GetData Failed.");
                IoC.Get<ILogger>().Warn($"[TestBase.GetData] - {Description} : {Taken.ToShortDateString()} : {Taken.ToLongTimeString()} : {Person?.Name}");
                IoC.Get<ILogger>().Warn($"[TestBase.GetData] - " + ex.Message);
                return false;
            }
            finally
            {
                _extendingRawData = false;
            }
            return true;
        }
        #endregion
    }
}
