/*
 * Processes sensor readings for a sprint or speed test and keeps all the state those readings
 * change. The base class hands each reading to ProcessData. ProcessData accepts only primary
 * template units and branches first on the test condition fixed at construction, then on the
 * sensor type. It then calls a routine for laser, DynaSpeed, IMU, trigger, start-sprint or
 * contact-mat data. In the plain sprint conditions, trigger and start-sprint readings run under a
 * queued lock, with start-sprint processing before trigger processing. Results of stored tests are
 * loaded lazily from the data manager, and internal pass-through properties let other code read
 * and move the run state.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Timers;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Events.EventArgs;
using Privivia.ObdeRex.Domain.Entities.Sensors;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Entities.Units;
using Privivia.ObdeRex.Domain.Interfaces.Repository;
using Privivia.ObdeRex.Domain.Interfaces.Sensors;
using Privivia.ObdeRex.Domain.Interfaces.TestResults;
using Privivia.ObdeRex.Domain.Services.Calc;
using Privivia.ObdeRex.Domain.Services.Tools;
using Caliburn.Micro;
using Privivia.ObdeRex.Domain.Entities.Events;
using Privivia.ObdeRex.Domain.Entities.Template;
using Privivia.ObdeRex.Domain.Entities.Tests.TriggerProcess;
using Privivia.ObdeRex.Domain.Interfaces.Template;
using Privivia.ObdeRex.Domain.Interfaces.Tests;
using MoreLinq;
using CircularStack;

using static Privivia.ObdeRex.Domain.Entities.Tests.RunningEconomyTest;

namespace Privivia.ObdeRex.Domain.Entities.Tests
{
    /// <summary>
    /// Represents a speed test entity with its related data and functionality.
    /// </summary>
	[Serializable]
    public partial class SpeedTest : TestBase
    {
        #region Private fields

        /// <summary>
        /// One-shot timers: with AutoReset false, each Start raises Elapsed once after its Interval
        /// (5000, 2000, 2000 and 500 ms), and the timer must be started again for another tick.
        /// Being NonSerialized, they are not part of the serialized state of the test.
        /// </summary>
        [NonSerialized]
        private readonly global::System.Timers.Timer _fiveSecTimer = new global::System.Timers.Timer { AutoReset = false, Interval = 5000 };
        [NonSerialized]
        private readonly global::System.Timers.Timer _finishTimer = new global::System.Timers.Timer { AutoReset = false, Interval = 2000 };
        [NonSerialized]
        private readonly global::System.Timers.Timer _inMotionTimer = new global::System.Timers.Timer { AutoReset = false, Interval = 2000 };
        
        /// <summary>
        /// Like the other timers this one is readonly, so each SpeedTest creates it once and can
        /// only restart it, never replace it.
        /// </summary>
        [NonSerialized]
		private readonly global::System.Timers.Timer _standStillTimer = new global::System.Timers.Timer { AutoReset = false, Interval = 500 };

        [NonSerialized]
        private Dictionary<int, byte> testList = new Dictionary<int, byte>();
        /// <summary>
        /// ProcessData takes this lock around trigger and start-sprint readings for conditions
        /// other than Res, Ovr, Lfv and Rus. Enter and Exit bracket both processing calls, so a
        /// start-sprint reading and its trigger processing run as one unit.
        /// </summary>
        [NonSerialized]
        private readonly QueuedLock _ergoLock = new QueuedLock();

        private TriggerStrategyRegistry _strategyRegistry;

        private StartModes _startMode;
        /// <summary>
        /// _start and _end are exposed as Startt and End, and _cycleStart and _cycleEnd as
        /// CycleStart and CycleEnd, so code outside this file can move these marks.
        /// </summary>
        private int _start;
        private int _end;
        private int _cycleStart;
        private int _cycleEnd;
        private double _intervalTime;
        private double _totalTime;

        private bool _sensorReady;
        /// <summary>
        /// Exposed through the internal TestStarted and TestFinished properties.
        /// </summary>
        private bool _testStarted;
        private bool _testFinished;

        private bool _legacyPhotocells;
        private bool _lapFinished;
        
        private bool _rearrangeCells;
        private bool _preserveTheCell;
        
        /// <summary>
        /// Repressents "current" time when a line is captured from the test collection
        /// </summary>
        private  int _timestamp;
        private float _totalDistance;
        private float _registeredDistance;
        private float _extraDistance;
        /// <summary>
        /// The index of the next cell from the sprintCell collection that should be triggered in the
        /// shuttle run format
        /// </summary>
        private int _nextCellIndex;
        private float _prevDistance;
        /// <summary>
        /// The index of the cell in the sprintCell collection that should be updated during initial passing
        /// in the shuttle run format in the version of the software versioin where photocells are legacy
        /// </summary>
        private int _legacyCellIndex;
        /// <summary>
        /// The lap and shuttle settings are exposed read-only as LapLength, ShuttleLapLength,
        /// ShuttleRuns, Gates and TotalLaps, so only code inside the class can set them.
        /// </summary>
        private float _lapLength;
        private float _shuttleLapLength;
        private int _shuttleRuns;
        private int _currentRun;
        private int _gates;
        private int _restTime;
        private int _lastCellIndex;
        private int _totalLaps;
        private int _currentLap;
        private int _restTimeStart;
        private double _restTimeUsed;
        
        private int _skipCounter;
        private bool _shouldSkip;
        private bool _canUpdateStartTimeMark;

        private string _condition;
        private TestConditionCode _conditionId;

        private ITemplate _template;
        private SpeedTestResult _result;
        
        /// <summary>
        /// These lists have no initializer and stay null until assigned. SprintCells,
        /// PhotocellCollection and TempSprintCells return the references themselves, so callers
        /// share and can change the same lists.
        /// </summary>
        private List<PhotocellObj> _photocellCollection;
        private List<SprintCell> _sprintCells;
        private List<SprintCell> _tempSprintCells;

        private SprintDirections _direction;
        private bool _timeoffsetRegistered;
        
        
        /// <summary>
        /// Excluded from serialization; each entry pairs an int key with an object array.
        /// </summary>
        [NonSerialized]
        private List<KeyValuePair<int, object[]>> _dataBuffer;
        

        private bool _startTest;
        private bool _finishTest;
        /// <summary>
        /// represents the time when the first cell was passed in a shuttle run test
        /// </summary>
        private int _firstCellPassingTime;
        private int _finishCounter;
        private ISensor _finishSensor;
        private TemplateUnit _finishTemplateUnit;
        private bool _canReset;

        private bool _expectReady;
        private TestSide _expectedSide;
        private int _sideExpectErrorCount;
        private const int MaxStridesError = 6;
        
        private bool _correctSideDetected;
        private int _strideCounter;
        
        private List<float[]> _zAngVelCollicetion;

        private LaserSprintStates _laserSprintStates;

        private enum LaserSprintStates { Idle, OnPosition, Running, Finished }
        
        private RegisterLaser _registerLaser;
        
        private bool _accumulateZ;
        private bool _accumulating;
        
        private bool _vel1Registered;
        private bool _vel2Registered;
        private bool _velTakeOffRegistered;
        private bool _canCalculate;
        private bool _offsetchanged;
        
        
        private int _currentTimestamp;
        /// <summary>
        /// Represents the landing timestamp of most recent stride
        /// This variable gets updated with the latest nStride value at the moment of land recognition event
        /// </summary>
        private int _prevLandingTime;
        /// <summary>
        /// Represents the landing timestamp of a valid stride
        /// This variable gets updated with the prevLandingTime value at the beginning of the new stride and takeoff events
        /// </summary>
        private int _validLandingTime;
        private int _strideNumber;
        private int _contactTime;
        /// <summary>
        /// Represents the takeoff timestamp of most recent stride
        /// This variable gets updated with the latest nStride value at the moment of takeoff recognition event
        /// </summary>
        private int _prevTakeoffTime;
        private int _prevTime;
        private int _prevLapNumber;
        private int _negativeVelCounter;
        
        private float _prevDist;
        private float _vel1;
        private float _vel2;
        private float _velTakeOff;
        
        //test only variable to record VelTakeOff
        private float _contactVelocity;
        
        private float _prevVel1;
        private float _distance;
        private float _lastMaxDistance;
        private float _force1;
        private float _force2;
        private float _forceTakeOff;
        private float _prevForce1;
        private float _velocity;
        
        private float _sprintMinDistance;
        
        private DynaSpeedStates _dynaSpeedState;
        
        private DynaSpeedStates _prevDynaSpeedState;
        
        /// <summary>
        /// The per-sensor data lists have no initializer and are null until assigned, while the COD
        /// lists below start out empty.
        /// </summary>
        private List<object[]> _irMatData;
        private List<object[]> _photoLegacyData;
        private List<object[]> _photoCellData;
        private List<object[]> _startSprintData;
        private List<object[]> _codCalculationData = new List<object[]>();
        private List<object[]> _codOutwardsData = new List<object[]>();
        private List<object[]> _codTowardsData = new List<object[]>();
        private List<object[]> _codStopData = new List<object[]>();
        private List<object[]> _codAllDataCollection = new List<object[]>();
       /// <summary>
       /// Capacity is bounded to 150 entries by the constructor argument, and the buffer is
       /// excluded from serialization.
       /// </summary>
       [NonSerialized]
        private CircularStack<object[]> _codPreStartBuffer = new CircularStack<object[]>(150);
        private List<(int, double, double, double)> _codDirectionCheckList = new  List<(int, double, double, double)>();
        private int _codTestStopTime = 1000;
        private List<(int time, byte code)> _codTriggerDataList = new List<(int time, byte code)>();

        /// <summary>
        /// Each COD segment is stored as a start time, an end time and its DynaDirection.
        /// </summary>
        private List<(int start, int end, DynaDirection direction)> _codSegmentsCollection = new List<(int start, int end, DynaDirection direction)>();

        /// <summary>
        /// Each input source has a sensor and a template unit, kept next to its data list above.
        /// </summary>
        private ISensor _laserSensor;
        private ISensor _dynaSensor;
        private ISensor _irMatSensor;
        private ISensor _photoLegacySensor;
        private ISensor _photoCellSensor;
        private ISensor _startSprintSensor;

        private TemplateUnit _irMatTempUnit;
        private TemplateUnit _photoLegacyTempUnit;
        private TemplateUnit _photoCellTempUnit;
        private TemplateUnit _startSprintTempUnit;

        private bool _hasIrMatData;
        private bool _hasLaserData;
        private bool _hasLeftImuData;
        private bool _hasRightImuData;
        private bool _hasPhotoLegacyData;
        private bool _hasStartSprintData;
        private bool _imuOn;
        private bool _canStopTest;
        private bool _setInitialStatus;
        private bool _canProcessData;
        private bool _hasDynaSpeedData;

        private int _laserOffset;

        //the following variables are used to aggregate and dump all generated data
        private bool _canDumpData;
        private List<ITestResult> tempResultsList = new();
        private List<ITestResult> _calculatedResults;
        private TestSide _firstStep;
        
        #endregion
        
        /// <summary>
        /// The field: target puts NonSerialized on the delegate field the compiler generates for
        /// the event, so subscribers are not serialized with the test.
        /// </summary>
        [field: NonSerialized]
        public event EventHandler OnTestFinished;

        
        /// <summary>
        /// Each tuple groups a data list with the sensor and template unit it belongs to.
        /// </summary>
        [NonSerialized]
        private List<Tuple<List<object[]>, ISensor, TemplateUnit>> _photoCellsList = new List<Tuple<List<object[]>, ISensor, TemplateUnit>>();

		/// <summary>
		/// As with OnTestFinished, the subscriber list of this event is not serialized.
		/// </summary>
		[field: NonSerialized]
        public event EventHandler ResultDataAvailable;

        /// <summary>
        /// Results load lazily. A non-empty cached collection is returned as is. Otherwise a stored
        /// test (TestId not 0) is reloaded from the IAppDataManager resolved through IoC, and an
        /// unsaved test gets a new empty collection. An empty collection does not count as cached,
        /// so for a stored test with no results every read queries the data manager again.
        /// </summary>
        public sealed override ObservableCollection<ITestResult> Results
        {
            get
            {
                if (_results != null && _results.Any())
                {
                    return _results;
                }
                if (TestId != 0)
                    _results = new ObservableCollection<ITestResult>(IoC.Get<IAppDataManager>().GetTestResults(this));

                if (_results == null)
                    _results = new ObservableCollection<ITestResult>();

                return _results;
            }
            // Writes go through the base property, while reads use the results field directly.
            set => base.Results = value;
        }

        public ForceVelocitySprint ForceVelocitySprint { get; private set; }
        
        public int CurrentRun
        {
            get { return _currentRun; }
            set { _currentRun = value; }
        }
        
        public int TestNumber { get; set; }

        #region Dynaspeed properties
        /// <summary>
        /// Each attribute maps its property to a Variable value; RunTime, for example, maps to
        /// Variable.FinishTime rather than a like-named entry.
        /// </summary>
        [VariableReference(Variable.Fatigue)]
        public double Fatigue { get; set; }
        [VariableReference(Variable.TotalRunTime)]
        public double TotalRunTime { get; set; }
        [VariableReference(Variable.AverageVelocity)]
        public double AverageVelocity { get; set; }
        [VariableReference(Variable.Time95Velocity)]
        public double Time95 { get; set; }
        [VariableReference(Variable.Distance95Velocity)]
        public double Distance95 { get; set; }
        [VariableReference(Variable.PeakPower)]
        public double PeakPower { get; set; }
        [VariableReference(Variable.TimeToPeakPower)]
        public double TimeToPeakPower { get; set; }
        [VariableReference(Variable.PeakVelocity)]
        public double PeakVelocity { get; set; }
        [VariableReference(Variable.StrengthSpeedFactor)]
        public double StrengthSpeedFactor { get; set; }
        [VariableReference(Variable.FinishTime)]
        public double RunTime { get; set; }
        
        public DateTime ResultTime { get; set; }

        public List<object[]> RusSmoothData { get; private set; }

        public bool Validated { get; private set; }

        /// <summary>
        /// Rus tests never report extra data, whatever _hasExtraData holds. The check needs
        /// ProtocolStep, so with no protocol step the stored flag is returned.
        /// </summary>
        public override bool HasExtraData
        {
            get
            {
                if (ProtocolStep != null && ProtocolStep.Template.Condition.TestConditionId == TestConditionCode.Rus)
                    return false;
                
                return _hasExtraData;
            }
            
            protected set => _hasExtraData = value;
        }
        #endregion
        public bool DsSensorReady { get; set; }
        
        public double Velocity { get; set; }
        
        public float Force { get; set; }
        
        public float Power { get; set; }
        
        /// <summary>
        /// These internal accessors expose private run state to other code in the assembly. Most
        /// are plain read-write pass-throughs with no checks, so callers must keep values
        /// consistent themselves.
        /// </summary>
        internal StartModes StartMode => _startMode;

        internal List<SprintCell> SprintCells => _sprintCells;
        internal List<PhotocellObj> PhotocellCollection => _photocellCollection;
        internal bool CanProcessData
        {
            get => _canProcessData;
            set => _canProcessData = value;
        }

        internal bool TestStarted { get => _testStarted; set => _testStarted = value; }
        internal bool TestFinished { get => _testFinished; set => _testFinished = value; }
        
        internal int PrevTimestamp { get => _prevTimestamp; set => _prevTimestamp = value; }
        
        internal float TotalDistance { get => _totalDistance; set => _totalDistance = value; }
        internal global::System.Timers.Timer FiveSecTimer => _fiveSecTimer;
        
        internal ISensor FinishSensor { get => _finishSensor; set => _finishSensor = value; }
        
        internal TemplateUnit FinishTemplateUnit { get => _finishTemplateUnit; set => _finishTemplateUnit = value; }
        
        internal global::System.Timers.Timer FinishTimer => _finishTimer;
        
        internal float PrevDistance { get => _prevDistance; set => _prevDistance = value; }
        
        internal SpeedTestResult Result { get => _result; set => _result = value; }
        
        /// <summary>
        /// Startt reads and writes _start.
        /// </summary>
        internal int Startt { get => _start; set => _start = value; }
        
        internal int End { get => _end; set => _end = value; }

        internal int NextCellIndex { get => _nextCellIndex; set => _nextCellIndex = value; }

        internal int LegacyCellIndex { get => _legacyCellIndex; set => _legacyCellIndex = value; }
        
        public bool LegacyPhotocells => _legacyPhotocells;
        
        internal int LastCellIndex { get => _lastCellIndex; set => _lastCellIndex = value; }
        
        internal int PrevLapNumber { get => _prevLapNumber; set => _prevLapNumber = value; }

        internal int CurrentLap { get => _currentLap; set => _currentLap = value; }
        
        internal int FirstCellPassingTime { get => _firstCellPassingTime; set => _firstCellPassingTime = value; }
        
        internal bool LapFinished { get => _lapFinished; set => _lapFinished = value; }
        
        internal int TotalLaps => _totalLaps;
        
        internal float LapLength => _lapLength;
        
        internal int Gates => _gates;
        
        internal double RestTimeUsed { get => _restTimeUsed; set => _restTimeUsed = value; }

        /// <summary>
        /// These public members are plain pass-throughs as well.
        /// </summary>
        public bool CanReset { get => _canReset; set => _canReset = value; }
        
        public bool PreserveTheCell { get => _preserveTheCell; set => _preserveTheCell = value; }
        
        public bool RearrangeCells { get => _rearrangeCells; set => _rearrangeCells = value; }

        public List<SprintCell> TempSprintCells => _tempSprintCells;

        public int RestTimeStart
        {
            get => _restTimeStart;
            set => _restTimeStart = value;
        }

        
        /// <summary>
        /// Returns the tempResultsList field itself, so callers see and can change the live list.
        /// </summary>
        public List<ITestResult> TempResultsList => tempResultsList;

        public int ShuttleRuns => _shuttleRuns;
        
        public double IntervalTime { get => _intervalTime; set => _intervalTime = value; }

        public double TotalTime { get => _totalTime; set => _totalTime = value; }

        public float ShuttleLapLength => _shuttleLapLength;

        public SprintDirections Direction { get => _direction; set => _direction = value; }

        public int CycleStart { get => _cycleStart; set => _cycleStart = value; }

        public int CycleEnd { get => _cycleEnd; set => _cycleEnd = value; }
        /// <summary>
        /// This is a direct cast: if _template holds an ITemplate that is not a Template, reading
        /// this property throws InvalidCastException.
        /// </summary>
        public Template.Template Template => (Template.Template)_template;

        //COD
        private const int CodMinTravelDistance = 1;
        private DynaDirection _codDirectionToSkip;
        private DynaDirection _codDirection;
        private DynaDirection _codStartDirection;
        private double _previousPosition;
        private bool _canRegisterCodTrigger;
        private bool _readyToTcCalc;
        //This variable will be used to declare single / nested COD
        private bool _singleCodCycle;
        private bool _laserIsPrimary;
        private double _resistanceForce;
        private double _assistanceForce;
        
        /// <summary>
        /// Holds a COD direction together with the force and resistance values recorded for it.
        /// </summary>
        private (DynaDirection Direction, double MaxPosition, double MinPosition) _operatingDirection;

        /// <summary>
        /// Returns which loop we are currently in
        /// </summary>
        public int CurrentNestedPath { get => _currentNestedPath; set => _currentNestedPath = value; }
        
        /// <summary>
        /// NestedLoopStatus and CurrentNestedPath only read and write their backing fields declared
        /// below.
        /// </summary>
        public (int numberOfPaths, bool allNestedPathsCompleted) NestedLoopStatus { get => _nestedLoopStatus; set => _nestedLoopStatus = value; }

        /// <summary>
        /// Returns the distance after which the system detects passing for nested COD
        /// </summary>
        public float NestedPathLength => _nestedPathLength;
        
        /// <summary>
        /// Returns if the test is started but should never stop
        /// </summary>
        public bool InfiniteNestedPaths => _infiniteNestedPaths;
        public int NumberOfNestedPaths => _numberOfNestedPaths;

        //This variable is needed to check if we are using meters or centimeters
        private bool _distanceInM;
        private List<object[]> _laserData;
        private TemplateUnit _laserTempUnit;
        private List<object[]> _dynaData;
        private TemplateUnit _dynaTempUnit;
        private float _currentDistance;
        private float _nestedPathLength;
        private float _startThreshold;
        private float _laserSprintDist;
        private int _numberOfNestedPaths;
        private int _currentNestedPath;
        private bool _infiniteNestedPaths;
        private int _goTimestamp;
        private List<KeyValuePair<int, object[]>> _contactGridTempBuffer;
        
        private (int numberOfPaths, bool allNestedPathsCompleted) _nestedLoopStatus;

        private (int time, int tc) _codTcRecord;
        private SingleCodState _singleCodState;

        private enum SingleCodState { None, Started, Turned, RunningBack }

        /// <summary>
        /// Represents the prev timestamp before registering a TC  
        /// </summary>
        private int _prevTimestamp;
        #region Public methods
        #endregion

        #region Constructors

        /// <summary>
        /// Runs no setup: _template, _condition and _conditionId keep their defaults, and no
        /// Results handler is attached.
        /// </summary>
        private SpeedTest()
        {

        }

        public SpeedTest(TestType type, TemplateProtocolStep protocolStep, bool setInitialStatus = true)
                : base(
                type, protocolStep, setInitialStatus)
        {
            // Keeps the flag passed to the base constructor so this class can also use it.
            _setInitialStatus = setInitialStatus;

            //this is mandatory in case of COD
            ContinuousRawData = true;
                       
            // Template and condition are copied once here. ProcessData branches on _conditionId,
            // so a later change to the template's condition does not change how readings are
            // routed.
            _template = protocolStep.Template;
            _condition = _template.Condition.Code;
            _conditionId = _template.Condition.TestConditionId;

            // For every condition except Lfv, Started follows Results: it turns true when the
            // collection gains an item and false once it is emptied. The handler goes on the
            // collection the Results getter returns at this moment, which for a stored test is the
            // one loaded from the data manager.
            if (_conditionId != TestConditionCode.Lfv)
            {
                Results.CollectionChanged += delegate (object sender, NotifyCollectionChangedEventArgs args)
                {
                    Started = ((ObservableCollection<ITestResult>)sender).Any();
                };
            }
        }
        #endregion Constructors

        /// <summary>
        /// Routes each reading by condition and then by sensor type, and returns the chosen
        /// routine's result. Readings from non-primary units, or from units that are not a
        /// TemplateUnit, are rejected with false before any state is touched.
        /// </summary>
        protected override bool ProcessData(DataReceivedEventArgs e, ITestBase t, ITemplateUnit u)
        {
            #region Primary cast and return
            if (!u.IsPrimary || !(u is TemplateUnit primaryUnit))
                return false;
            #endregion
            
            // In COD only laser, DynaSpeed and trigger readings are handled here; any other sensor
            // falls through to base.ProcessData.
            if (_conditionId == TestConditionCode.Cod)
            {
                if(e.Sensor is LaserSensor)
                    return ProcessLaserData(e, primaryUnit);
                
                if(e.Sensor is DynaSpeedSensor)
                    return ProcessDynaSpeedData(e, primaryUnit);
                
                if(e.Sensor is TriggerSensor)
                    return ProcessCodTriggerData(e, primaryUnit);
            }
            //Dynaspeed
            else
            {
                // Trigger and start-sprint readings take one of two paths depending on the
                // condition.
                if (e.Sensor is TriggerSensor or StartSprintSensor)
                {
                    // For conditions other than Res, Ovr, Lfv and Rus, these readings are handled
                    // wholly under _ergoLock and the method returns here. Example: a
                    // StartSprintSensor reading in such a condition runs ProcessStartSprintData,
                    // whose return value is ignored, then ProcessTriggerData, whose Result is
                    // returned.
                    if (_conditionId != TestConditionCode.Res
                        && _conditionId != TestConditionCode.Ovr
                        && _conditionId != TestConditionCode.Lfv
                        && _conditionId != TestConditionCode.Rus)
                    {
                        _ergoLock.Enter();

                        // Start-sprint readings are processed before trigger processing sees the
                        // same reading.
                        if (e.Sensor is StartSprintSensor)
                        {
                            ProcessStartSprintData(e, primaryUnit);
                        }

                        var result = ProcessTriggerData(e, primaryUnit);

                        // This Exit must pair with the Enter above, or readings waiting on the
                        // lock would stay blocked.
                        _ergoLock.Exit();

                        return result.Result;
                    }
                    // For Res, Ovr, Lfv and Rus, a reading from an IrMatUnit updates the mat data
                    // first. Its return value is ignored and routing continues below.
                    if (e.Sensor.Unit is IrMatUnit)
                    {
                        ProcessIrMatData(e, primaryUnit);
                    }

                    // Rus is left out here, so it gets no start time mark. Example: a
                    // TriggerSensor reading under Res runs UpdateStartTimeMark, matches none of
                    // the type checks below and ends in base.ProcessData.
                    if (_conditionId == TestConditionCode.Res || _conditionId == TestConditionCode.Ovr || _conditionId == TestConditionCode.Lfv)
                    {
                        UpdateStartTimeMark(e, primaryUnit);
                    }              
                }
                // Every sensor in non-COD conditions reaches these checks unless it already
                // returned above. Start-sprint readings from the Res, Ovr, Lfv and Rus path end in
                // ProcessStartSprintData.
                if (e.Sensor is LaserSensor)
                    return ProcessLaserData(e, primaryUnit);
                if (e.Sensor is ImuSensor)
                    return ProcessImuData(e, primaryUnit);
                if (e.Sensor is DynaSpeedSensor)
                    return ProcessDynaSpeedData(e, primaryUnit);
                if (e.Sensor is StartSprintSensor)
                    return ProcessStartSprintData(e, primaryUnit);
            }

            // Readings that no branch claims go to the base implementation.
            return base.ProcessData(e, t, u);
        }
        
    }
}
