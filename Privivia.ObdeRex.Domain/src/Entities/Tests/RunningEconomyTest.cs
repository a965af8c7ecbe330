/*
 * Turns contact-grid edges, optional IMU samples and optional laser distance samples into one
 * result per running step. Live samples come in through ProcessData and are routed by sensor type.
 * A rising edge on the contact grid marks a landing and a falling edge marks a takeoff. At each
 * accepted takeoff, the cycle just finished (landing, takeoff, landing) becomes a
 * RunningEconomyTestResult, with its side taken from the IMU's Z angular velocity or from plain
 * alternation. Recalculation replays stored data through ProcessOfflineData into the same buffers;
 * Stop then re-analyses them and refits treadmill velocity and incline from the saved profiles.
 * SaveAll stores the profiles as properties, trims raw data to the result window and persists the
 * test, its data, its results and the template, in that order.
 */
#pragma warning disable

using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using AutoMapper.Internal;
using Caliburn.Micro;
using Castle.Components.DictionaryAdapter;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Common.Extensions;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Events.EventArgs;
using Privivia.ObdeRex.Domain.Entities.Messages;
using Privivia.ObdeRex.Domain.Entities.Sensors;
using Privivia.ObdeRex.Domain.Entities.Shared;
using Privivia.ObdeRex.Domain.Entities.System;
using Privivia.ObdeRex.Domain.Entities.Template;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Entities.Units;
using Privivia.ObdeRex.Domain.Interfaces.Repository;
using Privivia.ObdeRex.Domain.Interfaces.TestResults;
using Privivia.ObdeRex.Domain.Interfaces.Tests;
using Privivia.ObdeRex.Domain.Services.Tools;
using NHibernate;
using NHibernate.Criterion;
using Newtonsoft.Json;
using Environment = System.Environment;
using Privivia.ObdeRex.Domain.Interfaces.Sensors;
using Privivia.ObdeRex.Domain.Interfaces.Template;
using Privivia.ObdeRex.Domain.Interfaces.Common;
using Privivia.ObdeRex.Domain.Interfaces.Units;

namespace Privivia.ObdeRex.Domain.Entities.Tests
{
    /// <summary>
    /// Running test that keeps its own per-step state machine on top of TestBase. Most private
    /// fields below carry state from one contact-grid edge to the next, so they must be reset
    /// together (see InitRecalculation and StartTest) before a new pass over the data.
    /// </summary>
    [Serializable]
    public class RunningEconomyTest : TestBase
    {
        /// <summary>
        /// _result is the result under construction between CreateNewResult and CalculateVariables
        /// and is set back to null afterwards; _recalculatedResult keeps the last one produced
        /// while Offline.
        /// </summary>
        private RunningEconomyTestResult _result, _tempResult, _recalculatedResult;

        /// <summary>
        /// Timestamp of the last accepted landing. Zero means no landing has been accepted yet in
        /// this pass, which is what makes the first landing set the timestamp offset.
        /// </summary>
        private int _timestamp;

        private List<object[]> _triggerData = new List<object[]>();

        private List<object[]> _imuData = new List<object[]>();
        private List<object[]> _laserData = new List<object[]>();
        /// <summary>
        /// Pairs of landing and takeoff timestamps from steps rejected by ValidateState; SaveAll
        /// removes these keys from the unit type 7 raw data.
        /// </summary>
        private readonly List<int> _invalidTimeCollection = new List<int>();

        [NonSerialized]
        private readonly QueuedLock _ergoLock = new QueuedLock();
        private List<ITestData> _tempDataContainer;
        [NonSerialized]
        private readonly List<Thread> _threadList = new List<Thread>();
        /// <summary>
        /// _contactTime is derived in CreateNewResult and read in CalculateVariables. _strideNumber
        /// numbers results from 1 and is advanced differently online and offline.
        /// </summary>
        private int _contactTime, _strideNumber;

        private double _distance, _vel1, _vel2, _velTakeOff, _prevVel1;

        private int _prevLandingTime, _prevTakeoffTime, _validLandingTime;

        /// <summary>
        /// Last accepted contact-grid edge byte (0x00 or 0x01). It is compared with each new edge
        /// to tell landings from takeoffs.
        /// </summary>
        private byte _prevEdge;

        /// <summary>
        /// _accumulateZ is true from an accepted landing until the next takeoff; IMU Z angular
        /// velocity is collected only in that window. _accumulating marks that a collection list
        /// for the current window already exists.
        /// </summary>
        private bool _accumulateZ, _accumulating;

        private bool _vel1Registered, _vel2Registered, _velTakeOffRegistered;

        private bool _offsetchanged;

        /// <summary>
        /// False until the first accepted takeoff. That takeoff only arms the calculation, because
        /// no complete landing-takeoff-landing cycle exists before it.
        /// </summary>
        private bool _readyToCalc;

        /// <summary>
        /// Gate for CalculateVariables. It is set by Start (online) and InitRecalculation, and
        /// cleared on stop or on offline data that is not being recalculated.
        /// </summary>
        private bool _canCalculate;

        private int _prevTime;
        private double _prevDist;

        private int _currentTimestamp;

        private static RegisterLaser _registerLaser;

        /// <summary>
        /// Z angular velocity samples of the current contact window, each stored as {value,
        /// absolute value, timestamp}. FindSide reads it at takeoff.
        /// </summary>
        private List<float[]> _zAngVelCollection;

        /// <summary>
        /// _expectReady, _expectedSide and _sideExpectErrorCount hold the alternation state that
        /// ValidateSide enforces on detected sides.
        /// </summary>
        private bool _expectReady;
        private TestSide _expectedSide;
        private int _sideExpectErrorCount;
        /// <summary>
        /// Number of consecutive disagreements with the expected side that ValidateSide overrides
        /// before it accepts the detected side instead.
        /// </summary>
        private const int MaxStridesError = 6;

        private bool _hasTriggerData, _hasImuData, _hasLaserData;
        private bool _laserOn, _imuOn;
        private ISensor _irMatSensor, _imuSensor, _laserSensor;
        private TemplateUnit _irMatTempUnit, _imuTempUnit, _laserTempUnit;

        private bool _distanceUpdated;


        [NonSerialized]
        private Thread _iRMatThread;
        /// <summary>
        /// Classification of the latest edge. It is recomputed on every contact-grid sample, so it
        /// never carries over between samples.
        /// </summary>
        private RunningStates _runningState;
        /// <summary>
        /// Counts takeoffs at which the two IMU side estimates in FindSide disagreed before they
        /// first agreed. CorrectSideInResults rewrites earlier strides only when it is above zero.
        /// </summary>
        private int _strideCounter;
        private bool _correctSideDetected;
        private TestConditionCode _condition;
        /// <summary>
        /// Side given to the next step when no IMU is used. It alternates in FindSide and can be
        /// seeded by ChangeFirstStep; any value other than Left or Right starts the sequence at
        /// Right.
        /// </summary>
        private TestSide _nextStepSide;
        private bool _disableLock;
        private bool _hasLeftImuData;
        private bool _hasRightImuData;
        /// <summary>
        /// Reentrancy flag for ProcessIrMatData. While it is set, new contact-grid samples are
        /// queued in _IrMatProcessData and handled after the current one finishes.
        /// </summary>
        private bool _processingIrMat;

        private Queue<(DataReceivedEventArgs, TemplateUnit)> _IrMatProcessData =
            new Queue<(DataReceivedEventArgs, TemplateUnit)>();


        /// <summary>
        /// Loaded lazily: while the collection is null and the test has an id, a read asks
        /// IAppDataManager for the stored results. An unsaved test gets an empty collection
        /// instead.
        /// </summary>
        public override ObservableCollection<ITestResult> Results
        {
            get
            {
                if (_results == null)
                {
                    if (TestId != default)
                    {
                        _results = new ObservableCollection<ITestResult>(IoC.Get<IAppDataManager>().GetTestResults(this));
                    }

                    if (_results == null)
                    {
                        _results = new ObservableCollection<ITestResult>();
                    }
                }

                return _results;
            }
        }

        public double Incline { get; set; }
        public double Velocity { get; set; }

        /// <summary>
        /// Velocity changes as (timestamp, value) pairs in absolute sensor time. A pair is added
        /// only when the value differs from the last pair, and the list is serialized to the
        /// "VelProfile" property.
        /// </summary>
        public List<(int timestamp, double velocity)> VelocityProfile
        {
            get => _velocityProfile;
        }

        private List<(int timestamp, double velocity)> _velocityProfile = new List<(int timestamp, double velocity)>();
        private List<(int timestamp, double incline)> _inclineProfile = new List<(int timestamp, double incline)>();

        public RunningEconomyTest()
        {
            HasExtraData = false;
        }

        /// <summary>
        /// A missing or unparseable "ContactGridInUse" property means the contact grid is assumed
        /// in use here. InitRecalculation re-parses it without a default, so there the same case
        /// leaves it false.
        /// </summary>
        public RunningEconomyTest(TestType type, TemplateProtocolStep protocolStep, bool setInitialStatus = true) : base(type, protocolStep,
            setInitialStatus)
        {
            ContinuousRawData = true;
            HasExtraData = false;
            _condition = protocolStep.Template.Condition.TestConditionId;
            if (!bool.TryParse(protocolStep.Template.GetProperty("ContactGridInUse"), out _cgInUse))
            {
                _cgInUse = true;
            }
        }

        /// <summary>
        /// Only primary template units are handled here, and they return true even when the test is
        /// not running, so their samples never reach the base handler. Non-primary units fall
        /// through to TestBase.
        /// </summary>
        protected override bool ProcessData(DataReceivedEventArgs e, ITestBase t, ITemplateUnit u)
        {
            if (u.IsPrimary && u is TemplateUnit templateUnit)
            {
                var timestamp = (int)e.Data[0];
                if (Running)
                {
                    if (e.Sensor is TriggerSensor)
                    {
                        // Not awaited: this call may queue the sample and return at once if a
                        // previous contact-grid sample is still being processed.
                        ProcessIrMatData(e, templateUnit);
                    }
                    else if (e.Sensor is LaserSensor)
                    {
                        ProcessLaserData(e, templateUnit);
                    }
                    else if (e.Sensor is ImuSensor)
                    {
                        ProcessImuData(e, templateUnit);
                    }
                }

                return true;
            }

            return base.ProcessData(e, t, u);
        }

        /// <summary>
        /// On recalculation, stored sample lists are loaded into the same buffers that live
        /// processing fills; when the last needed stream has arrived, Stop runs the analysis.
        /// Without recalculation, calculation is disabled and the base class handles the data.
        /// </summary>
        protected override bool ProcessOfflineData(OfflineDataReceivedEventArgs eventArgs, ITestBase test,
            TemplateUnit templateUnit, CombinedTemplateUnit combinedTemplateUnit)
        {
            if (eventArgs.ShouldRecalculate)
            {
                var lastData = eventArgs.LastData;
                if (eventArgs.Sensor is TriggerSensor)
                {
                    // Trigger samples are sorted by timestamp, because the edge logic depends on
                    // seeing landings and takeoffs in time order.
                    _triggerData = eventArgs.Data.OrderBy(t => (int)t[0]).ToList();
                    _irMatSensor = eventArgs.Sensor;
                    _irMatTempUnit = templateUnit;
                    _contactGridDataBuffer = _triggerData.Select(d => new KeyValuePair<int, object[]>((int)d[0], d)).ToList();
                    _hasTriggerData = true;
                }

                if (eventArgs.Sensor is ImuSensor)
                {
                    // Left, unspecified and both-sided IMUs all go to the left buffer, matching
                    // live processing when the contact grid is used. Only a Right unit fills the
                    // right buffer.
                    switch (eventArgs.TemplateUnit.Side)
                    {
                        case BodySide.Left:
                        case BodySide.Na:
                        case BodySide.Both:
                            _leftLegDataBuffer = eventArgs.Data.ToDictionary(t => (int)t[0], t => t);
                            _hasLeftImuData = true;
                            break;
                        case BodySide.Right:
                            _rightLegDataBuffer = eventArgs.Data.ToDictionary(t => (int)t[0], t => t);
                            _hasRightImuData = true;
                            break;
                    }
                }

                if (eventArgs.Sensor is LaserSensor)
                {
                    var data = eventArgs.Data.ToList();

                    _motionDataBuffer =
                        new List<KeyValuePair<int, object[]>>();

                    foreach (var d in data)
                    {
                        // The stored velocity field is unboxed as int and kept as float, so each
                        // buffer entry is {timestamp, velocity as float, third field}, the same
                        // shape Stop builds for live data.
                        float vel = (int)d[1];
                        var keyValuePair = new KeyValuePair<int, object[]>((int)d[0],
                            new[] { d[0], vel, d[2] });

                        _motionDataBuffer.Add(keyValuePair);
                    }

                    _hasLaserData = true;
                }

                // For TMA and FA conditions the analysis starts on the final packet, once trigger
                // data has arrived (contact grid in use) or once both left and right IMU data have
                // arrived (no contact grid).
                if (_condition == TestConditionCode.Fa || _condition == TestConditionCode.Tma)
                {
                    if (_cgInUse)
                    {
                        if (lastData && _hasTriggerData)
                        {
                            Stop(false);
                        }
                    }
                    else
                    {
                        if (lastData && _hasLeftImuData && _hasRightImuData)
                        {
                            Stop(false);
                        }
                    }
                }
            }
            else
            {
                _canCalculate = false;
                return base.ProcessOfflineData(eventArgs, test, templateUnit, null);
            }

            return false;
        }

        /// <summary>
        /// Raw data window around the results: from 1500 ms before the earliest start to 500 ms
        /// after the latest end, in absolute time. Example: starts from 0, ends up to 30000 and
        /// offset 12000 give [10500, 42500].
        /// </summary>
        protected override int[] GetUnitDataRange()
        {
            if (Results != null && Results.Any())
            {
                var min = Results.Min(t => ((RunningEconomyTestResult)t).Start) + TimestampOffset - 1500;
                var max = Results.Max(t => ((RunningEconomyTestResult)t).End) + TimestampOffset + 500;
                return new[] { min, max };
            }

            return base.GetUnitDataRange();
        }

        /// <summary>
        /// Removes threads that have reached Stopped from _threadList and works on a copy so the
        /// list can be changed while iterating. Threads in other states stay.
        /// </summary>
        private void ClearThreadList()
        {
            if (!_threadList.Any())
            {
                return;
            }

            List<Thread> threadList = _threadList.ToList();
            if (threadList.Any(t => t.ThreadState == ThreadState.Stopped))
            {
                var stoppedThreads = threadList.Where(t => t.ThreadState == ThreadState.Stopped).ToList();
                if (!stoppedThreads.Any())
                {
                    return;
                }

                foreach (var thread in stoppedThreads)
                {
                    _threadList.Remove(thread);
                }

                stoppedThreads.Clear();
            }
        }

        /// <summary>
        /// Puts the test into Recalculating unless results are already being calculated, then
        /// resets every per-step field so the stored data can be replayed from a clean state.
        /// </summary>
        protected override bool InitRecalculation(ITestResult initResult = null)
        {
            if (TestStatus != TestStatuses.CalculatingResults)
            {
                ChangeTestStatus(TestStatuses.Recalculating);
            }

            var init = base.InitRecalculation(initResult);
            if (init)
            {
                if (TestStatus == TestStatuses.Recalculating)
                {
                    // When recalculating, the primary unit type 7 entry in the temporary data
                    // container is replaced by the persisted TestData for this test, so the replay
                    // uses the stored samples.
                    // The stored data's template units are read while its session is open.
                    TestData temp;
                    using (var session = NHibernateHelper.GetSession())
                    {
                        var dataList = session.CreateCriteria<TestData>().Add(Restrictions.Eq("Test", this)).List<TestData>();
                        temp = dataList.FirstOrDefault(t => t.TemplateUnit.IsPrimary && t.TemplateUnit.UnitTypeMseId == 7);
                    }

                    ITestData tempCg = _tempDataContainer?.FirstOrDefault(t => t.TemplateUnit.IsPrimary && t.TemplateUnit.UnitTypeMseId == 7);

                    if (temp != null && tempCg != null)
                    {
                        List<ITestData> tempDataList = _tempDataContainer.ToList();
                        tempDataList.Remove(tempCg);

                        tempDataList.Add(temp);
                        _tempDataContainer = new List<ITestData>(tempDataList);
                    }
                }

                _canCalculate = true;

                _condition = ProtocolStep.Template.Condition.TestConditionId;

                _imuOn = Data.Any(t => t.TemplateUnit.IsPrimary && t.TemplateUnit.UnitTypeMseId == (int)UnitTypes.ImuSensor);

                _laserOn = Data.Any(t => t.TemplateUnit.IsPrimary && t.TemplateUnit.UnitTypeMseId == 12);

                bool.TryParse(ProtocolStep.Template.GetProperty("ContactGridInUse"), out _cgInUse);

                // Profiles saved by SaveAll are restored here so that RecalculateVariables can
                // look up the velocity and incline in force at each step.
                var velProfileStr = GetProperty("VelProfile");
                var incProfileStr = GetProperty("IncProfile");

                _velocityProfile = ParseProfile(velProfileStr);
                _inclineProfile = ParseProfile(incProfileStr);

                _irMatTempUnit = null;
                _imuTempUnit = null;
                _laserTempUnit = null;

                _irMatSensor = null;
                _imuSensor = null;
                _laserSensor = null;

                _hasImuData = _hasLeftImuData = _hasRightImuData = false;
                _hasTriggerData = false;
                _hasLaserData = false;

                _validLandingTime = 0;
                _prevTakeoffTime = 0;

                _prevLandingTime = 0;

                _prevEdge = 0x00;
                _result = null;
                _timestamp = 0;
                _strideNumber = 0;
                _triggerData.Clear();
                _imuData.Clear();
                _laserData.Clear();

                _vel1Registered = _vel2Registered = _velTakeOffRegistered = false;

                _offsetchanged = false;

                _distanceUpdated = false;

                _correctSideDetected = false;

                _expectReady = false;

                _readyToCalc = false;

                _accumulateZ = false;

                _prevTime = 0;
                _prevDist = 0;

                _strideCounter = 0;

                _distance = 0;

                _nextStepSide = TestSide.Both;

                _runningState = RunningStates.None;
                _registerLaser = RegisterLaser.None;

                // Set here and never read in this file.
                _disableLock = true;
            }

            return init;
        }

        /// <summary>
        /// Parses "timestamp_value" pairs separated by '|'. Example: "1000_12.5|5000_14" gives
        /// [(1000, 12.5), (5000, 14)]. Pairs whose numbers fail to parse are skipped, and a null or
        /// empty string gives an empty list.
        /// </summary>
        private List<(int, double)> ParseProfile(string profileStr)
        {
            var profile = new List<(int, double)>();
            if (profileStr.IsNullOrEmpty())
            {
                return profile;
            }

            var strArr = profileStr.Split('|');
            foreach (var str in strArr)
            {
                var innerStrArr = str.Split('_');
                if (int.TryParse(innerStrArr[0], out int timestamp) && double.TryParse(innerStrArr[1], out double profVal))
                {
                    profile.Add((timestamp, profVal));
                }
            }

            return profile;
        }

        /// <summary>
        /// Edge state machine for the contact grid. A 0x00 to 0x01 change is a landing and a 0x01
        /// to 0x00 change is a takeoff; anything else is ignored. A takeoff 50 to 700 ms after the
        /// last landing closes a step, and the following takeoff turns that step into a result.
        /// </summary>
        private async Task ProcessIrMatData(DataReceivedEventArgs e, TemplateUnit t)
        {
            var timestamp = (int)e.Data[0];

            // The sample is buffered before the busy check, so samples that get queued are still
            // kept in the contact-grid buffer.
            _contactGridDataBuffer.Add(new KeyValuePair<int, object[]>(timestamp, e.Data));

            if (_processingIrMat)
            {
                _IrMatProcessData.Enqueue((e, t));
                Logger.Info($"Skipping process > time:{timestamp}");
                return;
            }

            _processingIrMat = true;
            try
            {
                var edge = (byte)e.Data[1];
                if (_prevEdge == 0x00 && edge == 0x01)
                {
                    _runningState = RunningStates.Landing;
                    if (!Offline)
                    {
                        // Velocity and incline are sampled at landings only, so each profile
                        // records changes at step resolution. Offline replays keep the profiles
                        // restored from storage.
                        UpdateVelocityProfile(timestamp);
                        UpdateInclineProfile(timestamp);
                    }
                }
                else if (_prevEdge == 0x01 && edge == 0x00)
                {
                    _runningState = RunningStates.Takeoff;
                }
                else
                {
                    _runningState = RunningStates.None;
                }

                if (_runningState == RunningStates.Landing)
                {
                    var emitLanding = true;
                    // A landing less than 50 ms after the last accepted takeoff is dropped.
                    // _prevEdge then stays 0x00, so a later rising edge can still count as the
                    // landing.
                    if (timestamp - _prevTakeoffTime < 50)
                    {
                        emitLanding = false;
                    }

                    if (emitLanding)
                    {
                        _accumulateZ = true;
                        _registerLaser = RegisterLaser.All;
                        _currentTimestamp = timestamp;

                        // Runs only on the first landing while a laser is in use, so laser
                        // distances are measured from where the first step landed.
                        RegisterLaserOffset();

                        // The first accepted landing fixes the timestamp offset, and result Start
                        // and End values are relative to it. During recalculation the backing
                        // field is set directly rather than through the property.
                        if (_timestamp == 0)
                        {
                            if (TestStatus == TestStatuses.Recalculating)
                            {
                                _timestampOffset = timestamp;
                            }
                            else
                            {
                                TimestampOffset = timestamp;
                            }
                        }

                        _timestamp = timestamp;
                        _prevEdge = edge;

                        _prevLandingTime = timestamp;
                    }
                }

                if (_runningState == RunningStates.Takeoff)
                {
                    var emitTakeoff = true;

                    _accumulateZ = false;

                    // Contact too short or too long: both timestamps are marked invalid, and the
                    // last valid landing is restored as the step's landing time. _prevTakeoffTime
                    // and _validLandingTime are left as they were, so the next step is measured
                    // against the last valid cycle.
                    if (!ValidateState(RunningStates.Takeoff, timestamp))
                    {
                        _invalidTimeCollection.Add(_prevLandingTime);
                        _invalidTimeCollection.Add(timestamp);
                        _timestamp = _validLandingTime;
                        _prevEdge = edge;
                        _vel1 = _prevVel1;
                        _velTakeOffRegistered = true;
                        emitTakeoff = false;
                    }

                    if (emitTakeoff)
                    {
                        // The first accepted takeoff only arms the calculation; from the second
                        // one on, every accepted takeoff yields a result for the cycle that just
                        // ended.
                        if (!_readyToCalc)
                        {
                            _readyToCalc = true;
                        }
                        else
                        {
                            // Offline numbering starts at 1 before the first result and is
                            // advanced after each one, because CreateNewResult increments only
                            // online. Offline TMA results are matched by this number against the
                            // stored Results.
                            if (Offline && _strideNumber == 0)
                            {
                                _strideNumber += 1;
                            }

                            CreateNewResult();
                            CalculateVariables(e.Sensor, edge, t);

                            if(Offline)
                            {
                                _strideNumber += 1;
                            }
                        }

                        // The side is found after the result is built, so it is applied to the
                        // next result. CreateNewResult copies TestSide as it stands at that
                        // moment.
                        TestSide = FindSide();

                        _prevTakeoffTime = timestamp;
                        _prevEdge = edge;

                        // Update order matters: CreateNewResult has already read the old takeoff
                        // and landing times, and they now move forward to this takeoff and the
                        // landing just before it.
                        _validLandingTime = _prevLandingTime;
                    }
                }
            }
            catch (Exception exception)
            {
                Logger.Warn(exception.Message);
            }
            finally
            {
                _processingIrMat = false;
            }

            // After the flag is cleared, samples queued meanwhile are drained in arrival order,
            // each through a recursive awaited call.
            if (_IrMatProcessData.Any())
            {
                while (_IrMatProcessData.Count > 0)
                {
                    var irMatProcessing = _IrMatProcessData.Dequeue();
                    await ProcessIrMatData(irMatProcessing.Item1, irMatProcessing.Item2);
                }
            }
        }

        /// <summary>
        /// Appends (timestamp, Incline) when the list is empty or the incline differs from the last
        /// entry. Example: 0, 0, 2 at landings 1000, 1400, 1800 gives [(1000, 0), (1800, 2)].
        /// </summary>
        private void UpdateInclineProfile(int timestamp)
        {
            if (_inclineProfile.Any())
            {
                var lastIncline = _inclineProfile.Last();
                if (Incline != lastIncline.incline)
                {
                    _inclineProfile.Add((timestamp, Incline));
                }
            }
            else
            {
                _inclineProfile.Add((timestamp, Incline));
            }
        }

        /// <summary>
        /// Same rule as the incline profile: only changes are recorded, so the list is the sequence
        /// of velocity steps in absolute sensor time.
        /// </summary>
        private void UpdateVelocityProfile(int timestamp)
        {
            if (_velocityProfile.Any())
            {
                var lastVelocity = _velocityProfile.Last();
                if (Velocity != lastVelocity.velocity)
                {
                    _velocityProfile.Add((timestamp, Velocity));
                }
            }
            else
            {
                _velocityProfile.Add((timestamp, Velocity));
            }
        }

        /// <summary>
        /// Stores IMU samples by timestamp, keeping the first sample per timestamp. With the
        /// contact grid in use, every IMU sample goes to the left buffer; otherwise Left and Right
        /// go to their own buffers and other sides are not stored.
        /// </summary>
        private bool ProcessImuData(DataReceivedEventArgs e, TemplateUnit u)
        {
            var timestamp = (int)e.Data[0];
            if (_cgInUse)
            {
                if (!_leftLegDataBuffer.ContainsKey(timestamp))
                {
                    _leftLegDataBuffer.Add(timestamp, e.Data);
                }
            }
            else
            {
                switch (u.Side)
                {
                    case BodySide.Left:
                        if (!_leftLegDataBuffer.ContainsKey(timestamp))
                        {
                            _leftLegDataBuffer.Add(timestamp, e.Data);
                        }

                        break;
                    case BodySide.Right:
                        if (!_rightLegDataBuffer.ContainsKey(timestamp))
                        {
                            _rightLegDataBuffer.Add(timestamp, e.Data);
                        }

                        break;
                }
            }

            // Outside a contact window the next window is armed: a fresh collection list is
            // created on the first sample after the next landing.
            if (!_accumulateZ)
            {
                _accumulating = false;
                return true;
            }

            var angVelZ = (float)e.Data[6];
            if (!_accumulating)
            {
                _accumulating = true;
                _zAngVelCollection = new List<float[]>();
            }

            // Each entry keeps the signed Z rate (field 6), its magnitude for peak search and the
            // timestamp for ordering.
            lock (_zAngVelCollection) _zAngVelCollection.Add(new[] { angVelZ, Math.Abs(angVelZ), timestamp });

            return true;
        }

        /// <summary>
        /// Live laser sample: field 2 becomes Velocity and field 1 is divided by 10 into _distance,
        /// so a raw 4567 gives 456.7. CalculateVariables divides this by 100 again for FA distance.
        /// </summary>
        private bool ProcessLaserData(DataReceivedEventArgs e, TemplateUnit t)
        {
            var timestamp = (int)e.Data[0];
            _motionDataBuffer.Add(new KeyValuePair<int, object[]>(timestamp, e.Data));
            Velocity = (float)e.Data[2];
            _distance = (int)e.Data[1] / 10.0;

            return true;
        }

        /// <summary>
        /// One-off per run. The laser offset is set to the current distance in raw units, the
        /// sensor's data is reset and _distance goes to zero. The (int) cast comes before the
        /// multiplication, so 123.4 becomes an offset of 1230.
        /// </summary>
        private void RegisterLaserOffset()
        {
            if (_offsetchanged)
            {
                return;
            }

            if (!_laserOn)
            {
                return;
            }

            var motionUnit =
                ProtocolStep.Template.UnitTypes.FirstOrDefault(a => a.IsPrimary && a.UnitTypeMseId == 12);
            if (motionUnit?.PreferredSensor == null)
            {
                return;
            }

            _offsetchanged = true;
            var sensor = motionUnit.PreferredSensor as LaserSensor;
            if (sensor != null)
            {
                sensor.SetOffset((int)_distance * 10);
                sensor.Reset(new List<SensorResetTypes> { SensorResetTypes.SensorData });
                _distance = 0;
            }
        }

        /// <summary>
        /// Picks a side for the next result. Without IMU samples it alternates Right and Left when
        /// no IMU is in use, or returns Both when one is. With samples, one estimate comes from the
        /// sign of the largest Z rate and another from the first sample compared with the last.
        /// </summary>
        private TestSide FindSide()
        {
            var side = TestSide.Both;

            if (_zAngVelCollection == null || !_zAngVelCollection.Any())
            {
                if (!_imuOn)
                {
                    if (_nextStepSide != TestSide.Left && _nextStepSide != TestSide.Right)
                    {
                        _nextStepSide = TestSide.Right;
                    }

                    var actualSide = _nextStepSide;
                    _nextStepSide = _nextStepSide == TestSide.Right ? TestSide.Left : TestSide.Right;
                    return actualSide;
                }

                return side;
            }
            // Example: samples {+0.5, -3.0, -1.0} in time order have their peak at -3.0, so
            // currentSide is Right. The first sample (+0.5) is greater than the last (-1.0), so
            // orderedSide is Left.
            float maxVal = -1f, absMaxValue = 0f;
            var data = _zAngVelCollection.OrderBy(t => t[2]).ToList();
            foreach (var z in data)
            {
                if (z[1] > absMaxValue)
                {
                    absMaxValue = z[1];
                    maxVal = z[0];
                }
            }

            var firstSegment = data.FirstOrDefault();
            var lastSegment = data.LastOrDefault();

            var currentSide = maxVal < 0 ? TestSide.Right : TestSide.Left;

            var orderedSide = firstSegment[0] > lastSegment[0] ? TestSide.Left : TestSide.Right;

            side = orderedSide;
            // Until both estimates agree once, orderedSide is returned unchecked and every
            // disagreeing stride is counted. On the first agreement the earlier strides are
            // relabelled and alternation checking begins.
            if (!_correctSideDetected)
            {
                if (currentSide == orderedSide)
                {
                    EventAggregator.PublishOnUIThreadAsync(new MessageForTestDebugger(MessageActions.CorrectSideDetection,
                        $"Correct detected. Stride: {_strideCounter}, current side: {currentSide}"));
                    _correctSideDetected = true;

                    if (Offline)
                    {
                        CorrectSideInResults(_recalculatedResults, side);
                    }
                    else
                    {
                        CorrectSideInResults(Results.ToList(), side);
                    }

                    side = ValidateSide(orderedSide);
                }
                else
                {
                    _strideCounter++;
                }
            }
            else
            {
                side = ValidateSide(orderedSide);
            }

            return side;
        }

        /// <summary>
        /// Relabels strides backwards from the latest, each one opposite to the side after it.
        /// Example: with side Left and three results, they become Right, Left, Right going from
        /// last to first. The passed list is both checked and rewritten.
        /// </summary>
        private void CorrectSideInResults(List<ITestResult> results, TestSide side)
        {
            if (results != null && results.Any() && _strideCounter > 0)
            {
                EventAggregator.PublishOnUIThreadAsync(
                    new MessageForTestDebugger(MessageActions.CorrectSideDetection,
                        $"Correcting previous strides"));
                for (int stride = results.Count - 1; stride >= 0; stride--)
                {
                    TestSide oldSide = ((RunningEconomyTestResult)results[stride]).Side;
                    ((RunningEconomyTestResult)results[stride]).Side =
                        side == TestSide.Left ? TestSide.Right : TestSide.Left;
                    side = ((RunningEconomyTestResult)results[stride]).Side;
                    EventAggregator.PublishOnUIThreadAsync(new MessageForTestDebugger(MessageActions.CorrectSideDetection,
                        $"Old side: {oldSide}, New side: {((RunningEconomyTestResult)results[stride]).Side}"));
                }

                // Asks the UI to redraw after sides have changed.
                GenericMessage genericMessage = new GenericMessage(MessageActions.RefreshGraph, null);
                EventAggregator.PublishOnUIThreadAsync(genericMessage);
            }
        }

        /// <summary>
        /// Only takeoffs are checked: contact time must be 50 to 700 ms inclusive. Example: a
        /// landing at 1000 and a takeoff at 1030 give 30 ms, which is rejected.
        /// </summary>
        private bool ValidateState(RunningStates state, int currentTimestamp)
        {
            var isValid = true;
            if (state == RunningStates.Takeoff)
            {
                var diff = currentTimestamp - _prevLandingTime;
                if (diff < 50 || diff > 700)
                {
                    isValid = false;
                }
            }

            return isValid;
        }

        /// <summary>
        /// Enforces strict alternation. The first call only sets the opposite side as expected. A
        /// detection that differs is replaced by the expected side until the error count is above
        /// MaxStridesError; with a count starting at 0, the eighth straight disagreement is
        /// accepted, and the count then restarts at 1.
        /// </summary>
        private TestSide ValidateSide(TestSide side)
        {
            if (!_expectReady)
            {
                _expectedSide = side == TestSide.Left ? TestSide.Right : TestSide.Left;
                _expectReady = true;
            }
            else
            {
                if (side != _expectedSide)
                {
                    if (_sideExpectErrorCount > MaxStridesError)
                    {
                        _expectedSide = side;
                        _sideExpectErrorCount = 0;
                    }
                    else
                    {
                        side = _expectedSide;
                    }
                    _sideExpectErrorCount++;
                }
                else if (_sideExpectErrorCount > 0)
                {
                    _sideExpectErrorCount = 0;
                }

                _expectedSide = side == TestSide.Left ? TestSide.Right : TestSide.Left;
            }

            return side;
        }

        /// <summary>
        /// Fills the biomechanical fields of _result for TMA and FA conditions; other conditions
        /// keep only timing, side and stride number. Online the result is added to Results and
        /// published, offline it goes to the recalculation list.
        /// </summary>
        private void CalculateVariables(ISensor sensor, byte edge, TemplateUnit t)
        {
            if (!_canCalculate)
            {
                return;
            }

            var condition = ProtocolStep.Template.Condition.Code;
            float flightTime = _result.FlightTime;

            _result.End = _timestamp - TimestampOffset;

            if (condition == "TMA" || condition == "FA")
            {
                var flightTimeSec = flightTime / 1000.0f;
                var contactTimeSec = _contactTime / 1000.0f;

                // Seconds since the first landing. For TMA, distance is assumed to be constant
                // velocity multiplied by this time.
                var currTime = (_timestamp - (double)TimestampOffset) / 1000;
                double currVel = 0;
                double currDist = 0;

                if (condition == "TMA")
                {
                    if (Offline)
                    {
                        currVel = Results.Cast<RunningEconomyTestResult>().Single(q => q.Stride == this._strideNumber)
                            .Velocity;
                    }
                    else
                    {
                        // The live treadmill Velocity is multiplied by 0.27778 before use. For FA
                        // the laser Velocity is used as it is.
                        currVel = Velocity * 0.27778;
                    }

                    currDist = currVel * currTime;
                }
                else if (condition == "FA")
                {
                    currVel = Velocity;
                    currDist = _distance / 100.0;
                }

                // Worked example with flight 150 ms, contact 250 ms and velocity 4: vertPos =
                // 9.80665*0.15²/8 ≈ 0.0276, step length = 0.4*4 = 1.6, vertPosSim ≈ 2.56/0.2207 +
                // 0.0138 ≈ 11.62, and stride angle = asin(1.6/23.23) ≈ 3.95 degrees.
                var vertPos = Constants.GRAVITY * Math.Pow(flightTimeSec, 2) / 8.0;
                var step_len = (contactTimeSec + flightTimeSec) * currVel;
                var vertPosSim = Math.Pow(step_len, 2) / (8.0 * vertPos) + vertPos / 2.0;
                var strideAngle = Math.Asin(step_len / (2.0 * vertPosSim)) * 180.0 / Math.PI;

                // Uses the latest biometrics entry that has a weight. Leg length falls back to
                // 0.53 times the height in metres when it is not recorded.
                var lastWeight = Person.Biometrics.OrderBy(q => q.DateAndTime).LastOrDefault(q => q.Weight.HasValue);

                var lengthMeters = lastWeight?.Height / 100f;
                var weight = lastWeight?.Weight ?? 0;
                double legLengthMeters = lastWeight?.LegLength != null ? lastWeight.LegLength.Value / 100f : (lengthMeters ?? 0) * 0.53;

                // Peak force m·g·π·(tf/tc + 1)/2 in newtons. Example: 70 kg with tf 0.15 s and tc
                // 0.25 s gives about 1725 N.
                var part1 = (weight * Constants.GRAVITY * Math.PI) *
                            (flightTimeSec / contactTimeSec + 1);
                var vertStiffness = part1 / 2.0;
                // Vertical displacement during contact, -F·tc²/(m·π²) + g·tc²/8. For the example
                // above this is -0.156 + 0.077 ≈ -0.079, so the oscillation is about 0.079 m,
                // stored as about 7.9 cm.
                var axialvertStiffness = -vertStiffness * Math.Pow(contactTimeSec, 2) /
                                         ((double)weight * Math.Pow(Math.PI, 2)) +
                                         Constants.GRAVITY * Math.Pow(contactTimeSec, 2) / 8.0;

                var vertOscillation = Math.Abs(axialvertStiffness);

                // Leg compression: leg length minus the leg's height when swept over half the
                // contact distance, plus the vertical oscillation. Leg stiffness divides the peak
                // force by this value.
                var legCompression = legLengthMeters -
                                     Math.Sqrt(Math.Pow(legLengthMeters, 2) -
                                               Math.Pow(currVel * contactTimeSec / 2.0, 2)) + vertOscillation;

                var legStiffness = vertStiffness / legCompression;
                var verticalStiffness = vertStiffness / vertOscillation;

                _result.StrideAngle = strideAngle;
                _result.LegStiffness = legStiffness / 1000d;
                _result.VerticalStiffness = verticalStiffness / 1000d;
                _result.ContactTime = _contactTime;
                _result.StepLength = step_len;
                _result.StepFreq = 1f / (contactTimeSec + flightTimeSec);
                _result.VerticalOscillation = vertOscillation * 100d;
                _result.Incline = Incline;
                _result.Velocity = currVel;
                _result.Distance = currDist;

                // Imbalance compares this step with the last stored one as 100·ln(left/right).
                // Example: left 1.6 m and right 1.5 m give about 6.45; a first step gets 0.
                var prevResults = !Offline ? Results.ToList() : _recalculatedResults.ToList();
                if (prevResults.Any())
                {
                    var previousResult = (RunningEconomyTestResult)prevResults.LastOrDefault();

                    var left = _result.Side == TestSide.Left ? step_len : previousResult.StepLength;
                    var right = _result.Side == TestSide.Left ? previousResult.StepLength : step_len;

                    _result.Imbalance = Math.Log(left / right) * 100d;
                }
                else
                {
                    _result.Imbalance = 0;
                }

                if (Offline)
                {
                    _recalculatedResults.Add(_result);
                }
            }

            if (!Offline)
            {
                Results.Add(_result);

                OnDataAvailable(sensor, new object[] { _result }, t);
            }
            else
            {
                _recalculatedResult = _result;
            }

            _result = null;
        }

        /// <summary>
        /// Builds the result for the cycle that ended at the latest landing. Example: valid landing
        /// 1000, takeoff 1250 and landing 1400 give contact 250 ms and flight 150 ms, with Start =
        /// 1000 minus the offset. Online the stride number is incremented here; offline it is
        /// handled in ProcessIrMatData.
        /// </summary>
        private void CreateNewResult()
        {
            if (!Offline)
            {
                _strideNumber += 1;
            }

            _result = new RunningEconomyTestResult(this) { Taken = DateTime.Now };
            _contactTime = _prevTakeoffTime - _validLandingTime;
            var flightTime = _prevLandingTime - _prevTakeoffTime;

            _result.Start = _validLandingTime - TimestampOffset;
            _result.FlightTime = flightTime;
            _result.Side = TestSide;
            _result.Stride = _strideNumber;
        }

        /// <summary>
        /// Recalculates, switches back online, publishes a placeholder for the primary trigger unit
        /// and finishes the test. It then waits in one-second steps while any tracked thread is in
        /// WaitSleepJoin, setting _distanceUpdated on each pass.
        /// </summary>
        private void StopExtended()
        {
            Recalculate();
            _tempDataContainer = TempDataContainer.ToList();
            Offline = false;

            var trigger =
                ProtocolStep.Template.UnitTypes.FirstOrDefault(t =>
                    t.IsPrimary && t.PreferredSensor is TriggerSensor);
            OnDataAvailable(trigger.PreferredSensor, new object[1], trigger);
            ChangeTestStatus(TestStatuses.Finished);
            _canCalculate = false;
            Started = false;
            base.Stop(false);

            while (_threadList.Any(t => t.ThreadState == ThreadState.WaitSleepJoin) ||
                   _threadList.Any(t => t.ThreadState == ThreadState.WaitSleepJoin))
            {
                _distanceUpdated = true;
                Thread.Sleep(1000);
            }

            _threadList.Clear();
        }

        /// <summary>
        /// For TMA only, refits each analysed result to the velocity and incline in force when it
        /// started, taken from the stored profiles. Contact and flight times are kept, and step
        /// length, stride angle, distance and imbalance are recomputed from them.
        /// </summary>
        private void RecalculateVariables(List<ITestResult> resultsList)
        {
            if (!resultsList.Any())
            {
                return;
            }

            if (!_velocityProfile.Any())
            {
                return;
            }

            if (_condition != TestConditionCode.Tma)
            {
                return;
            }

            List<RunningEconomyTestResult> resultList = resultsList.Cast<RunningEconomyTestResult>().ToList();

            for (var i = 0; i < resultList.Count; i++)
            {
                var result = resultList[i];
                // Profiles use absolute time, so the offset is added back. Example: profile
                // [(10000, 10), (20000, 12)] with Start 5000 and offset 12000 looks up 17000 and
                // gets 10.
                var velocityChange = _velocityProfile.LastOrDefault(a => a.timestamp <= result.Start + TimestampOffset);
                var inclineChange = _inclineProfile.LastOrDefault(a => a.timestamp <= result.Start + TimestampOffset);
                // Results with no earlier velocity change, which get a default tuple, keep their
                // values. A missing incline change leaves the incline at 0.
                if (!velocityChange.IsDefault())
                {
                    double currIncline = 0;
                    if (!inclineChange.IsDefault())
                    {
                        currIncline = inclineChange.incline;
                    }

                    var flightTimeSec = result.FlightTime / 1000.0f;
                    var contactTimeSec = (float)result.ContactTime / 1000.0f;

                    var currTime = result.End / 1000.0;
                    var currVel = velocityChange.velocity * 0.27778;
                    var currDist = currVel * currTime;

                    var step_len = (contactTimeSec + flightTimeSec) * currVel;

                    var vertPos = Constants.GRAVITY * Math.Pow(flightTimeSec, 2) / 8.0;
                    var vertPosSim = Math.Pow(step_len, 2) / (8.0 * vertPos) + vertPos / 2.0;
                    var strideAngle = Math.Asin(step_len / (2.0 * vertPosSim)) * 180.0 / Math.PI;
                    result.Velocity = currVel;
                    result.Incline = currIncline;
                    result.Distance = currDist;
                    result.StepLength = step_len;
                    result.StrideAngle = strideAngle;

                    // Stride length and imbalance need the previous result, so the first result
                    // keeps its earlier values for both.
                    if (i > 0)
                    {
                        var strideLength = resultList[i].StepLen + resultList[i - 1].StepLen;
                        var previousResult = resultList[i - 1];
                        var left = result.Side == TestSide.Left ? step_len : previousResult.StepLength;
                        var right = result.Side == TestSide.Left ? previousResult.StepLength : step_len;

                        result.Imbalance = Math.Log(left / right) * 100d;
                        result.StrideLength = strideLength;
                    }
                }
            }
        }

        /// <summary>
        /// Persists in a fixed chain: profiles as properties, the test, trimmed raw data, results,
        /// then the template. The first failure stops the later steps and is logged once. With
        /// overrideDal, emergency saves are used, TestId is reset first and failures are not
        /// checked.
        /// </summary>
        public override bool SaveAll(bool overrideDal = false)
        {
            var result = true;
            var updated = true;
            var message = "";
            if (_velocityProfile.Any())
            {
                var velProfileDataPoint = "";
                var lastVelocityChange = _velocityProfile.Last();
                // Serializes "timestamp_value" pairs joined with '|' and no trailing separator,
                // which ParseProfile reads back. Example: [(1000, 10), (5000, 12)] gives
                // "1000_10|5000_12".
                foreach (var velocityChange in _velocityProfile)
                {
                    velProfileDataPoint += $"{velocityChange.timestamp}_{velocityChange.velocity}";

                    if (velocityChange.timestamp != lastVelocityChange.timestamp ||
                        velocityChange.velocity != lastVelocityChange.velocity)
                    {
                        velProfileDataPoint += "|";
                    }
                }

                SetProperty("VelProfile", velProfileDataPoint);
            }

            if (_inclineProfile.Any())
            {
                var incProfileDataPoint = "";
                var lastIncChange = _inclineProfile.Last();
                foreach (var incChange in _inclineProfile)
                {
                    incProfileDataPoint += $"{incChange.timestamp}_{incChange.incline}";

                    if (incChange.timestamp != lastIncChange.timestamp ||
                        incChange.incline != lastIncChange.incline)
                    {
                        incProfileDataPoint += "|";
                    }
                }

                SetProperty("IncProfile", incProfileDataPoint);
            }

            if (overrideDal)
            {
                TestId = default;
                NHibernateHelper.EmergencySave(this);
            }
            else if (!IoC.Get<IAppDataManager>().Persist(this))
            {
                updated = false;
                message = "Running Economy test template failed to save.";
            }

            if (updated)
            {
                // The window starts no earlier than 1500 ms before the offset and ends 600 ms
                // after the last result end. Without results, it runs from that start to the last
                // received timestamp.
                var firstTimeStamp = FirstTimeStamp > (TimestampOffset - 1500)
                    ? FirstTimeStamp
                    : (TimestampOffset - 1500);

                var start = 0;
                var end = 0;
                if (Results != null && Results.Any())
                {
                    start = Results.Min(t => t.Start);
                    start += firstTimeStamp;
                    var diff = 600;
                    end = Results.Max(t => t.End);
                    end = end + TimestampOffset + diff;
                }
                else
                {
                    start = firstTimeStamp;
                    end = _lastTimestamp;
                }

                foreach (var d in Data.Where(t => t.RawData.Count > 0))
                {
                    // Raw samples outside the window are dropped from memory before saving, so
                    // they are also gone for any later recalculation of this instance.
                    foreach (var keyValuePair in d.RawData.ToList().Where(kvp => kvp.Key < start || kvp.Key > end))
                    {
                        d.RawData.Remove(keyValuePair.Key);
                    }

                    // Edges from rejected steps are deleted from the unit type 7 data, and the
                    // first remaining sample's edge byte is forced to 0x00 so a replay begins from
                    // a known state.
                    if (d.TemplateUnit.IsPrimary && d.TemplateUnit.UnitTypeMseId == 7)
                    {
                        if (_invalidTimeCollection.Any())
                        {
                            foreach (var invalidTimestamp in _invalidTimeCollection)
                            {
                                d.RawData.Remove(invalidTimestamp);
                            }

                            var firstOrDefault = d.RawData.First();

                            firstOrDefault.Value[1] = (byte)0x00;
                        }
                    }

                    if (overrideDal)
                    {
                        d.SaveAll(overrideDal);
                    }
                    else if (!d.SaveAll())
                    {
                        updated = false;
                        message = "Running Economy test data failed to save.";
                        break;
                    }
                }
            }

            if (updated)
            {
                foreach (var r in Results)
                {
                    if (overrideDal)
                    {
                        NHibernateHelper.EmergencySave(r);
                    }
                    else if (!IoC.Get<IAppDataManager>().Persist(r))
                    {
                        updated = false;
                        message = "Running Economy test result failed to save.";
                        break;
                    }
                }
            }

            if (updated)
            {
                ProtocolStep.Template.HasTests = true;

                if (overrideDal)
                {
                    NHibernateHelper.EmergencySave(ProtocolStep.Template);
                }
                else if (!IoC.Get<IAppDataManager>().Persist(ProtocolStep.Template))
                {
                    updated = false;
                    message = "Running Economy test template failed to save.";
                }

                ProtocolStep.Template.Notify();

                // Runs only after a successful save, and puts the IMU unit back to its type
                // defaults.
                ResetUnits();
            }

            if (!updated)
            {
                Logger.Warn("Test save doesn't succeed. " + message);
                result = false;
            }

            return result;
        }

        /// <summary>
        /// A fresh result collection is always created. Offline only that happens, because replay
        /// is driven by ProcessOfflineData; online, calculation is enabled and recording starts in
        /// the base class.
        /// </summary>
        public override TestStartResult Start(bool customRecording = false,
            Recording recording = Recording.Off)
        {
            _results = new ObservableCollection<ITestResult>();


            if (!Offline)
            {
                _canCalculate = true;
                return base.Start(customRecording, recording);
            }

            return TestStartResult.NoError;
        }

        public override TestStartResult StartTest()
        {
            ChangeTestStatus(TestStatuses.Started);
            // Detects which optional sensors are present and clears the per-run laser flags and
            // the contact-grid queue, so a previous run cannot affect this one.
            _laserOn = UnitTypesList.Any(t =>
                t.IsPrimary && t is TemplateUnit && ((TemplateUnit)t).PreferredSensor is LaserSensor);

            _imuOn = UnitTypesList.Any(t =>
                t.IsPrimary && t.PreferredSensor is ImuSensor);

            _registerLaser = RegisterLaser.None;

            _offsetchanged = false;
            _distanceUpdated = false;

            _processingIrMat = false;

            _IrMatProcessData = new Queue<(DataReceivedEventArgs, TemplateUnit)>();

            if (_laserOn)
            {
                var motionUnit =
                    ProtocolStep.Template.UnitTypes.FirstOrDefault(a => a.IsPrimary && a.UnitTypeMseId == 12);
                // The laser's stored offset is cleared at start; RegisterLaserOffset sets a new
                // one at the first landing.
                if (motionUnit.PreferredSensor is LaserSensor sensor)
                {
                    sensor.Reset(new List<SensorResetTypes>
                        { SensorResetTypes.SensorOffset });
                }
            }

            return base.StartTest();
        }

        /// <summary>
        /// Live per-step results are dropped and replaced by the output of AnalyzeSprintData over
        /// the buffered data. Those results are rebased so the earliest starts at 0, then refitted
        /// to the treadmill profiles.
        /// </summary>
        public override async Task Stop(bool silentStop = false)
        {
            if (!Offline)
            {
                await base.Stop(silentStop);
                if (Results.Any())
                {
                    Results.Clear();
                }
            }

            // The motion buffer is rebuilt so that field 1 holds the velocity converted to and
            // stored as float, the shape AnalyzeSprintData is given.
            var dataFragment = _motionDataBuffer;
            _motionDataBuffer = new List<KeyValuePair<int, object[]>>();
            foreach (var d in dataFragment)
            {
                float vel = Convert.ToSingle(d.Value[1]);
                var keyValuePair = new KeyValuePair<int, object[]>(d.Key,
                    new[] { d.Value[0], vel, d.Value[2] });
                _motionDataBuffer.Add(keyValuePair);
            }

            var list = AnalyzeSprintData(typeof(RunningEconomyTestResult));

            if (list != null && list.Any())
            {
                // Example: starts 12000 and 12400 become 0 and 400, and the offset becomes 12000.
                TimestampOffset = list.Min(t => t.Start);
                foreach (var p in list)
                {
                    p.Start -= TimestampOffset;
                    p.End -= TimestampOffset;

                    p.ChangeOwner(this);

                    if (!Offline)
                    {
                        Results.Add(p);
                    }
                    else
                    {
                        _recalculatedResults.Add(p);
                    }
                }

                RecalculateVariables(list);

                // Online, a placeholder array is published for the contact-grid unit, or for the
                // IMU unit when no grid is used, so listeners pick up the new Results.
                if (!Offline)
                {
                    var cgTempUnit = _cgInUse
                        ? ProtocolStep.Template.UnitTypes.FirstOrDefault(t =>
                            t.IsPrimary && t.PreferredSensor is TriggerSensor)
                        : ProtocolStep.Template.UnitTypes.FirstOrDefault(t =>
                            t.IsPrimary && t.PreferredSensor is ImuSensor);
                    if (cgTempUnit != null)
                    {
                        OnDataAvailable(cgTempUnit.PreferredSensor, new object[1], cgTempUnit);
                    }
                }
            }

            if (!Offline)
            {
                _canCalculate = false;
                Started = false;

                ChangeTestStatus(TestStatuses.Finished);
            }
        }

        /// <summary>
        /// Adds one [start, end] segment with the same start rule as SaveAll. The end is the last
        /// result end plus TestResultTimeOffset and is not converted back to absolute time.
        /// </summary>
        public override void CalculateTimeSegments()
        {
            var firstTimeStamp = FirstTimeStamp > (TimestampOffset - 1500)
                ? FirstTimeStamp
                : (TimestampOffset - 1500);

            var start = 0;
            var end = 0;
            if (Results != null && Results.Any())
            {
                start = Results.Min(t => t.Start);
                start += firstTimeStamp;

                end = Results.Max(t => t.End);
                end = end + TestResultTimeOffset;
            }
            else
            {
                start = firstTimeStamp;
                end = _lastTimestamp;
            }

            TimestampSegments.Add(new[] { start, end });
        }

        /// <summary>
        /// Restores the primary IMU unit's transfer rate and recording mode to its unit type
        /// defaults.
        /// </summary>
        public void ResetUnits()
        {
            if (_imuOn)
            {
                var imuUnit = ProtocolStep.Template.UnitTypes.FirstOrDefault(t =>
                    t.IsPrimary && t.PreferredUnit is ImuUnit).PreferredUnit;
                imuUnit.DefaultTransferRate = imuUnit.UnitType.DefaultTransferRate;
                imuUnit.DefaultRecording = imuUnit.UnitType.DefaultRecording;
            }
        }

        /// <summary>
        /// Results are deleted with a direct SQL statement keyed by TestId converted to a Guid. The
        /// transaction is committed before the base class deletes the test itself.
        /// </summary>
        public override void Delete()
        {
            var converter = new LittleEndianGuidConverter();
            var guid = (Guid)converter.Convert(TestId, null, null, null);

            using (var session = NHibernateHelper.GetSession())
            {
                using (var trans = session.BeginTransaction())
                {
                    var sql = $"DELETE FROM RunningEconomyTestResult WHERE TEST=CHAR_TO_UUID('{guid}')";
                    session.CreateSQLQuery(sql).ExecuteUpdate();
                    trans.Commit();
                }

                session.Close();
            }

            base.Delete();
        }

        /// <summary>
        /// Sets the side of the first stored stride and relabels the rest alternately. Example:
        /// Left with three results gives Left, Right, Left, and leaves _nextStepSide at Right for
        /// the next step when no IMU is used.
        /// </summary>
        public void ChangeFirstStep(TestSide value)
        {
            _nextStepSide = value;
            if (Results.Any())
            {
                foreach (ITestResult testResult in Results)
                {
                    testResult.Side = _nextStepSide;
                    _nextStepSide = _nextStepSide == TestSide.Right
                        ? TestSide.Left
                        : TestSide.Right;
                }
            }
        }

        /// <summary>
        /// Classification of one contact-grid edge, recomputed for each sample in ProcessIrMatData.
        /// </summary>
        internal enum RunningStates
        {
            Landing,
            Takeoff,
            None
        }

        internal enum RegisterLaser
        {
            None,
            All,
            Velocity,
            Distance
        }
    }
}
