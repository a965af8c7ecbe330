/*
 * Runs a jump test on top of TestBase, with the protocol template deciding how it behaves. The
 * constructor reads the template to set whether jumps land on a force plate, whether the primary
 * unit is a combined soft sensor, whether biofeedback is configured and, for condition H, whether
 * jump zero is counted. Start checks the person's weight for force plate tests and picks the first
 * force plate state from the condition code. StartTest opens data processing, and Attach and
 * Detach wire DataReceived to each sensor's CalcDataReceived. Stop finishes the test and, for H
 * and RJ, computes results and pushes them downstream; CalculateTimeSegments turns stored result
 * times into absolute timestamp windows.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using CircularStack;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Events;
using Privivia.ObdeRex.Domain.Entities.Sensors;
using Privivia.ObdeRex.Domain.Entities.Sensors.SoftSensors;
using Privivia.ObdeRex.Domain.Entities.Shared;
using static Privivia.ObdeRex.Domain.Entities.Shared.CommonStructures;
using Privivia.ObdeRex.Domain.Entities.Template;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Entities.Units;
using Privivia.ObdeRex.Domain.Helpers;
using Privivia.ObdeRex.Domain.Interfaces.Messages;
using Privivia.ObdeRex.Domain.Interfaces.Person;
using Privivia.ObdeRex.Domain.Interfaces.Sensors;
using Privivia.ObdeRex.Domain.Interfaces.TestResults;
using Privivia.ObdeRex.Domain.Interfaces.Tests;
using Privivia.ObdeRex.Domain.Interfaces.Units;
using ITemplateUnit = Privivia.ObdeRex.Domain.Interfaces.Template.ITemplateUnit;

namespace Privivia.ObdeRex.Domain.Entities.Tests
{
    [Serializable]
    public sealed partial class JumpTest : TestBase
    {
        private const int DataBuffer = 197;

        #region Fields

        private byte _edge;
        private int _timestamp;
        private int _landingTime;
        private int _takeoffTime;
        private bool _tcValid;
        private int _lastRaiseTimeStamp;
        private int _lastFallTimestamp;
        private int _contactTime;
        private bool _calibrate;
        private bool _isCalibrated;
        private bool _jumping;
        private bool _testIsRunning;
        private bool _primarySensorCombined;
        private bool _prell;
        private int _prellTimestamp;
        private int _jumpNumber;
        private float _bodyWeight;
        private float _bWN;
        private float _bWkg;
        private float _mass;
        private int _stateDj;
        private int _stateRj;
        private int _stateH;
        private int _waitMilliseconds;
        private int _tmpTimeStamp;
        private bool _takeoffValidating;
        private float _peakForce;
        private float _peakForceBw;
        private double _stDev;
        private int _startIdx;
        private int _eccConIdx;
        private int _eccStartIdx;
        private int _takeoffIdx;
        private int _conEndIdx;
        private int _landIdx1;
        private int _landIdx2;
        private int _endIdx;
        private int _minVelIdx;
        private int _maxVelIdx;
        private int _minDisplIdx;
        private int _maxDisplIdx;
        private List<float> _preJumpBuffer = [];
        /// <summary>
        /// Cleared in Start before every run and, like the other raw sample buffers marked
        /// NonSerialized, left out when the test is serialized.
        /// </summary>
        [NonSerialized]
        private List<(int timeStamp,float force)> _forceList = [];
        private List<float> _AvgList = [];

        [NonSerialized]
        private List<(int TimeStamp, float Weight)> _bothDataBuffer = [];
        [NonSerialized]
        private List<(int TimeStamp, float Weight)> _leftDataBuffer = [];
        [NonSerialized]
        private List<(int TimeStamp, float Weight)> _rightDataBuffer = [];

        private JumpTestResult _result;
        /// <summary>
        /// These three readonly fields are set only by the public constructor from the template and
        /// stay fixed for the life of the test.
        /// </summary>
        private readonly TriggerType _triggerType;
        private readonly Variable _feedbackVariable;
        private readonly bool _feedbackEnabled;
        private FpJumpStates _fpJumpState;
        private IMessage _debugMessage;
        private bool _zeroFound;
        private bool _readyToJump;
        private bool _dropJumpForcePlate;
        private float _zeroWeight;
        private float _detectedWeight;
        private float _movAvgForce;
        private float _previousHcg;
        private int _movementCounter;
        private int _movAvgTimestamp;
        private int _sampleRate;
        private int _fpdataSize;

        private int _lastDataIndex;
        private bool _jumped;
        private bool _played;
        private bool _landingValidated;
        private bool _jumpOnForcePlate;
        private bool _forcePlatePrimary;
        private bool _stepOffWarned;
        private bool _includeJumpZero;
        private bool _canProcessData;
        private long _ignoreTime;
        [NonSerialized]
        private List<(DateTime taken, float bodyWeight, TestSide side)> djInitData;


        #endregion Fields
        /// <summary>
        /// The field-targeted NonSerialized keeps the event's handler list out of serialization, so
        /// subscribers are never serialized along with the test.
        /// </summary>
        [field: NonSerialized]
        public event CalibrationHandler Calibrate;

        #region Properties
        
        /// <summary>
        /// StartTest replaces this with a fresh empty list on every start.
        /// </summary>
        [NonSerialized]
        private List<ISensor> _activeSensors;
        private bool _dualSensor;

        [NonSerialized]
        private (ISensor, List<object[]>, ITemplateUnit) _bothOfflineData;
        [NonSerialized]
        private (ISensor, List<object[]>, ITemplateUnit) _leftOfflineData;
        [NonSerialized]
        private (ISensor, List<object[]>, ITemplateUnit) _rightOfflineData;
        private bool _activeSensorsChecked;

        /// <summary>
        /// Forwards to the base class event, so handlers added through JumpTest share the base
        /// class's invocation list and receive the notifications it raises.
        /// </summary>
        public override event PropertyChangedEventHandler PropertyChanged
        {
            add { base.PropertyChanged += value; }
            remove { base.PropertyChanged -= value; }
        }

        public override ObservableCollection<ITestResult> Results
        {
            get
            {
                // The cache loads while it is null, on the first read.
                if (_results == null)
                {
                    // Only a stored test (TestId not zero) loads results, through the
                    // IAppDataManager resolved from the Caliburn.Micro container; an unsaved test
                    // keeps an empty collection.
                    if (TestId != 0) _results = new ObservableCollection<ITestResult>(Caliburn.Micro.IoC.Get<Privivia.ObdeRex.Domain.Interfaces.Repository.IAppDataManager>().GetTestResults(this));
                    if (_results == null)                                               _results = new ObservableCollection<ITestResult>();
                }
                return _results;
            }
        }

        public DateTime TestStartTime { get; set; }
        public DateTime TestEndTime { get; set; }
        public int DropHeight { get; set; }

        #region Jump Variables

        /// <summary>
        /// These jump variables have private setters, so only code inside JumpTest changes them.
        /// </summary>
        [VariableReference(Variable.NumberOfJumps)]
        [Description("Jumps, ,15")]
        public int NumberOfJumps { get; private set; }

        [VariableReference(Variable.TotalTime)]
        [Description("Tt,Sec,15")]
        public float TotalTime { get; private set; }

        [VariableReference(Variable.Frequency)]
        [Description("Freq,JumpsPerSec")]
        public float Frequency { get; private set; }

        [VariableReference(Variable.JumpCoefficient)]
        [Description("Idx_tftc")]
        public float JumpCoefficient { get; private set; }

        [VariableReference(Variable.FatigueContactTimePs)]
        [Description("Fatigue_tc,percentPerSec")]
        public float FatigueContactTimePs { get; private set; }

        [VariableReference(Variable.FatigueJumpHeightPs)]
        [Description("Fatigue_hcg,percentPerSec")]
        public float FatigueJumpHeightPs { get; private set; }

        [VariableReference(Variable.JumpHeightAverage)]
        [Description("Avg_hcg,cm")]
        public float AverageHcg { get; private set; }

        [VariableReference(Variable.ContactTimeAverage)]
        [Description("Avg_tc,ms")]
        public float AverageTc { get; private set; }

        [VariableReference(Variable.FlightTimeAverage)]
        [Description("Avg_tf,ms")]
        public float AverageTf { get; private set; }

        [VariableReference(Variable.PowerAverage)]
        [Description("Avg_AP,WperKg")]
        public float AveragePow { get; private set; }

        [VariableReference(Variable.StiffnessAverage)]
        [Description("Avg_Stiffness,kNperMeter")]
        public float AverageStiff { get; private set; }

        [VariableReference(Variable.Rsi)]
        [Description("Rsi")]
        public float Rsi { get; private set; }

        [Description("Avg_Rsi")]
        public float AverageRsi { get; private set; }

        [Description("Avg_top5Rsi, ,15")]
        public float AverageTop5Rsi { get; private set; }

        /// <summary>
        /// Unlike the attributed variables above, these Rsi-based averages have public setters and
        /// carry no attributes.
        /// </summary>
        public float JumpCoefficientRsi { get; set; }
        public float AverageStiffRsi { get; set; }
        public float AverageTfRsi { get; set; }
        public float AverageHcgRsi { get; set; }
        public float AverageTcRsi { get; set; }
        public float AveragePowRsi { get; set; }

        [VariableReference(Variable.Rsi)]
        [Description("Dri")]
        public float Dri { get; private set; }

        [Description("Avg_Dri")]
        public float AverageDri { get; private set; }

        [Description("Avg_top5Dri, ,15")]
        public float AverageTop5Dri { get; private set; }

        /// <summary>
        /// Like the Rsi averages, these Dri-based values have public setters and no attributes.
        /// </summary>
        public float JumpCoefficientDri { get; set; }
        public float AverageDropHeightDri { get; set; }
        public float AverageStiffDri { get; set; }
        public float AverageTfDri { get; set; }
        public float AverageHcgDri { get; set; }
        public float AverageTcDri { get; set; }
        public float AveragePowDri { get; set; }
        public float AverageRsiOnTop5Dri { get; set; }
        public float AverageDriOnTop5Rsi { get; set; }

        #endregion Jump Variables

        #endregion Properties

        #region Constructor

        /// <summary>
        /// Leaves every field at its default: _edge is 0, _feedbackEnabled is false and the
        /// readonly fields are never assigned on an instance built this way.
        /// </summary>
        private JumpTest()
        {
        }

        public JumpTest(TestType type, TemplateProtocolStep protocolStep, bool setInitialStatus = true) : base(type, protocolStep, setInitialStatus)
        {
            _edge = 1;
            _triggerType = ProtocolStep.Template.Trigger.TriggerType;
            SaveAutoEnable = true;

            var template = protocolStep.Template;
            // A non-empty Biofeedback value must be a Variable name, because Enum.Parse throws for
            // any other text and the constructor then fails.
            if (!string.IsNullOrEmpty(template.GetProperty("Biofeedback")))
            {
                string feedback = template.GetProperty("Biofeedback");
                _feedbackVariable = Enum.Parse<Variable>(feedback);
                _feedbackEnabled = true;
            }
            else
            {
                _feedbackEnabled = false;
            }

            // Any primary entry among the combined unit types is enough; Attach uses this flag
            // together with _jumpOnForcePlate.
            if (protocolStep.Template.CombinedUnitTypes.Any(t => t.IsPrimary))
            {
                _primarySensorCombined = true;
            }

            // Only the primary unit type decides whether jumps are taken on a force plate.
            var primary = protocolStep.Template.UnitTypes.FirstOrDefault(t => t.IsPrimary);
            if (primary.UnitTypeMseId == (int)UnitTypes.ForcePlate)
            {
                _jumpOnForcePlate = true;
            }

            // DJ, CMJ and SJ with a force plate as primary unit set this flag, and the test shows
            // a blue Waiting Start status right away; Stop shows the same status again.
            if (protocolStep.Template.Condition.Code == "DJ" || protocolStep.Template.Condition.Code == "CMJ" || protocolStep.Template.Condition.Code == "SJ")
            {
                if (primary.UnitTypeMseId == (int)UnitTypes.ForcePlate)
                {
                    _dropJumpForcePlate = true;
                    ChangeCustomStatus("Waiting Start", null, TestViewLedColors.Blue, "");
                }
            }

            if (protocolStep.Template.Condition.TestConditionId == TestConditionCode.H)
            {
                // For condition H, _jumpNumber starts at 1 whenever the property parses, whatever
                // its value: "False" gives _includeJumpZero false and _jumpNumber 1, while
                // unparsable text leaves false and 0.
                var includeJumpZero = protocolStep.Template.GetProperty("IncludeJumpZero");
                if (!string.IsNullOrEmpty(includeJumpZero))
                {
                    if (bool.TryParse(includeJumpZero, out var inluded))
                    {
                        _includeJumpZero = inluded;
                        _jumpNumber = 1;
                    }
                }
            }
        }

        #endregion Constructor

        #region Public Methods

        public override TestStartResult Start(bool customRecording = false, Recording recording = Recording.Off)
        {
           
            // Converts the stored weight in kilograms to newtons using standard gravity: 70 kg
            // gives 686.4655 N, and the force plate branch divides it back to a 70 kg mass.
            _bodyWeight = (float)Person.CurrentWeight * Constants.GRAVITY;
            var sensor = ProtocolStep.Template.UnitTypes.FirstOrDefault(t => t.IsPrimary).PreferredSensor;
            // A force plate test with a known weight skips calibration and counts as calibrated; a
            // weight of zero returns WeightError before any state below is reset.
            if (sensor is ForcePlateSensor && Person.CurrentWeight > 0)
            {
                _calibrate = false;
                _mass = _bodyWeight / Constants.GRAVITY;
                _isCalibrated = true;
            }
            else if (sensor is ForcePlateSensor && Person.CurrentWeight == 0)
            {
                return TestStartResult.WeightError;
            }
            if (sensor is ForcePlateSensor)
            {
                // CMJ, SJ and LJ start in the ready state, DJ starts by looking for the zero
                // level, and any other code keeps the current state.
                switch (ProtocolStep.Template.Condition.Code)
                {
                    case "CMJ":
                    case "SJ":
                    case "LJ":
                        _fpJumpState = FpJumpStates.GetReadytState;
                        break;
                    case "DJ":
                        _fpJumpState = FpJumpStates.GettingZeroState;
                        break;
                }
            }

            // The running flag and the force samples are reset on every start; an offline test
            // returns NoError here without calling base.Start.
            _testIsRunning = false;
            _forceList.Clear();
            if (!Offline)
            {
                return base.Start(customRecording, recording);
            }

            return TestStartResult.NoError;
        }

        public override void Attach(ISensor sensor)
        {
            // A null sensor is ignored completely and never reaches base.Attach.
            if(sensor == null) return;
            // When the combined primary unit is used on a force plate, its preferred sensor is
            // switched to jump test mode; the cast requires that sensor to be a SoftSensor.
            if (_primarySensorCombined && _jumpOnForcePlate)
            {
                var cus = ProtocolStep.Template.CombinedUnitTypes.FirstOrDefault(cut => cut.IsPrimary && cut.PreferredSensor != null);
                if (cus != null)
                {
                    ((SoftSensor)cus.PreferredSensor).SetDetectionMode(SoftSensor.SensorDetectionMode.JumpTestMode);
                }
            }

            // Removing the handler before adding it keeps DataReceived subscribed once even if
            // Attach runs repeatedly; during data transfer no live handler is attached.
            if (this.TestStatus != TestStatuses.DataTransfer)
            {
                sensor.CalcDataReceived -= DataReceived;
                sensor.CalcDataReceived +=  DataReceived;
            }

            base.Attach(sensor);
        }

        public override void Detach(ISensor sensor)
        {
            // Mirrors Attach, so during data transfer the handler is left as it is and only
            // base.Detach runs.
            if (TestStatus != TestStatuses.DataTransfer)
            {
                sensor.CalcDataReceived -= DataReceived;
            }

            base.Detach(sensor);
        }

        public override void CalculateTimeSegments()
        {
            var condition = ProtocolStep.Template.Condition.Code;
            int tsTemplateOffset;
            // Picks the larger of FirstTimeStamp and TimestampOffset minus 1500: with
            // TimestampOffset 5000, a FirstTimeStamp of 2000 gives 3500 and one of 4000 gives
            // 4000.
            if (FirstTimeStamp > TimestampOffset - 1500)
            {
                tsTemplateOffset = FirstTimeStamp;
            }
            else
            {
                tsTemplateOffset = TimestampOffset - 1500;
            }

            // H and RJ become one window from the earliest result start to the latest result end,
            // with no extra padding on the end, and return before unit time gaps are pruned.
            if(condition == "H" || condition=="RJ")
            {
                if (!Results.Any()) return;
                int earliestTestStart = Results.Min(t => (t as JumpTestResult).Start);
                earliestTestStart += tsTemplateOffset;

                int latestTestEnd = Results.Max(t=>(t as JumpTestResult).End);
                latestTestEnd += TimestampOffset;

                TimestampSegments.Add([earliestTestStart, latestTestEnd]);
                return;
            }

            // Every other condition gets one window per JumpTestResult, with the end padded by
            // 1000: Start 200 and End 900 with offsets 3500 and 5000 give [3700, 6900].
            foreach (var result in Results)
            {
                if (result is not JumpTestResult res) continue;
                int start = res.Start + tsTemplateOffset;
                int end = res.End + TimestampOffset + 1000;

                TimestampSegments.Add([start, end]);
            }

            // A gap is kept if it starts inside a window, ends inside one, or spans one; with
            // window [3700, 6900], gap [6500, 7200] stays and gap [100, 300] is removed. The
            // ToList copy lets entries be removed while looping.
            if (UnitTimeGaps != null)
            {
                foreach (var kvp in UnitTimeGaps.ToList())
                {
                    if (TimestampSegments.Any(t =>
                        (kvp.Value[0] >= t[0] && kvp.Value[0] <= t[1]) || (kvp.Value[0] <= t[0] && kvp.Value[1] >= t[0] && kvp.Value[1] <= t[1]) || (kvp.Value[0] <= t[0] && kvp.Value[1] >= t[1])) == false) UnitTimeGaps.Remove(kvp);
                }
            }
        }



        public override TestStartResult StartTest()
        {
            // For force plate jumps the flag is raised before the Idle status change and
            // base.StartTest run; an online Stop lowers it again.
            if (_jumpOnForcePlate)
            {
                _ignoreTestStatusChange = true;
            }
            _activeSensors = [];
            // Data processing is enabled and the active sensor list starts empty on every test
            // start.
            _canProcessData = true;
            ChangeTestStatus(TestStatuses.Idle);
            return base.StartTest();
        }

        public override async Task Stop(bool silentStop = false)
        {
            _calibrate = false;
            // The Waiting Start status is restored whether or not the test is offline.
            if (_dropJumpForcePlate)
            {
                ChangeCustomStatus("Waiting Start", null, TestViewLedColors.Blue, "");
            }
            if (!Offline)
            {
                // Online only: the status-change guard from StartTest is lowered first, so the
                // change to Finished is not held back.
                _ignoreTestStatusChange = false;
                Started = false;
                ChangeTestStatus(TestStatuses.Finished);
                _lastCustomStatus = null;

                // Only H and RJ compute results at stop; they are handed on as a routing container
                // carrying the UpdateKeyValues command before base.Stop runs.
                switch (ProtocolStep.Template.Condition.TestConditionId)
                {
                    case TestConditionCode.H:
                    case TestConditionCode.Rj:
                        CalculateResults();
                        var resultsRoutingContainer = new RoutingDataContainer() { ResultsSource = this };
                        resultsRoutingContainer.LogicalCommands.Add(RdCommand.UpdateKeyValues, true);
                        OnDataAvailable(null, new object[] { resultsRoutingContainer });
                        break;
                }
                // An offline test never reaches base.Stop, so only the flags and status above
                // change for it.
                await base.Stop(silentStop);
            }
        }
        #endregion Public Methods
    }
}
