/*
 * Turns the left and right foot inertial recordings of a gait test into per-cycle gait timing and
 * then into one summary result, and stores or deletes the test with its data and results.
 * AnalyzeData feeds each sample to a per-foot phase detector and orientation tracker, pairs the
 * two feet's phases by timestamp, trims the tail and cuts the paired stream into left and right
 * cycles; CalculateResults then averages those cycles. SaveTestParts, Recalculate and
 * GetAllGaitCycles each run that analysis first, because the fields it rebuilds are only valid
 * after it has run. A static lock keeps two analyses from overlapping.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Privivia.ObdeRex.Domain.Entities;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Interception;
using Privivia.ObdeRex.Domain.Entities.System;
using Privivia.ObdeRex.Domain.Entities.Template;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Entities.Units;
using Privivia.ObdeRex.Domain.Interfaces.Repository;
using Privivia.ObdeRex.Domain.Interfaces.TestResults;
using Privivia.ObdeRex.Domain.Interfaces.Tests;
using Privivia.ObdeRex.Domain.Interfaces.Template;
using Privivia.ObdeRex.Domain.Services.Calc;
using Convert = System.Convert;
using Privivia.ObdeRex.Domain.Services.Tools;
using Caliburn.Micro;
using Castle.Core.Logging;
using NHibernate;

namespace Privivia.ObdeRex.Domain.Entities.Tests
{
    /// <summary>
    /// Offline tests skip the live start and stop paths and are only analysed from stored data.
    /// Every progress text goes to the plot through OnDataAvailable as an array with the same
    /// leading code followed by the message string.
    /// </summary>
    [Serializable]
    public class GaitPhasesTest : TestBase, INotifyPropertyChanged
    {
        /// <summary>
        /// Gyro rates are multiplied by this before they reach the orientation tracker and the
        /// phase detector; the value is pi/180, so a reading of 90 becomes about 1.5708.
        /// </summary>
        private const double Deg2Rad = 0.0174532925;
        /// <summary>
        /// Set by the last save and also appended to Results, so that collection holds it alongside
        /// any results loaded earlier.
        /// </summary>
        private GaitPhasesTestResult _result;
        private GaitPhasesTestResult _recalculatedResult;
        /// <summary>
        /// Static, so the lock in AnalyzeData serializes analyses across every instance, not just
        /// this one; the per-instance analysis fields are rebuilt entirely inside it.
        /// </summary>
        private static readonly object _lockThis = new object();
        /// <summary>
        /// Per-foot phase detectors, recreated and initialized on every analysis; UpdatePhaseData
        /// returns the phase number for one sample.
        /// </summary>
        private GaitPhaseLeft _leftGatePhase;
        private GaitPhaseRight _rightGatePhase;
        private string _testStatus;
        private int _prevPhaseLeft = -1, _prevPhaseRight = -1;
        /// <summary>
        /// Maps the timestamp of a left sample to its phases: index 0 is the left phase and index 1
        /// the right phase at the same timestamp, present only when the right recording has that
        /// exact key.
        /// </summary>
        private Dictionary<int, List<Enums.GaitPhase>> _gaitPhaseCollection;
        /// <summary>
        /// Closed cycles of both feet in the order they closed, each tagged with its Side;
        /// CalculateResults reads only this list.
        /// </summary>
        private List<GaitCycle> _gaitCycleCollection;
        private Dictionary<int, List<double>> _leftSwingVelCollection;
        private Dictionary<int, List<double>> _rightSwingVelCollection;


        /// <summary>
        /// Loads stored results lazily. On the first read of a test with an id it asks the data
        /// manager; an unsaved test or an empty answer gets a new empty collection, so the getter
        /// never returns null.
        /// </summary>
        public override ObservableCollection<ITestResult> Results
        {
            get
            {
                if (_results == null)
                {
                    if (TestId != 0)
                    {
                        var dal = IoC.Get<IAppDataManager>();
                        _results = new ObservableCollection<ITestResult>(dal.GetTestResults(this));
                    }
                    if (_results == null || !_results.Any())
                        _results = new ObservableCollection<ITestResult>();
                }
                return _results;
            }
        }

        /// <summary>
        /// Parameterless constructor for NHibernate, which builds entities through it when loading;
        /// code creating a new test uses the public constructor.
        /// </summary>
        private GaitPhasesTest() : base() { }

        public GaitPhasesTest(TestType type, TemplateProtocolStep protocolStep, bool setInitialStatus = true)
            : base(type, protocolStep, setInitialStatus) {}

        /// <summary>
        /// Only a live test stops acquisition: the finished message goes to the plot first, the
        /// base stop is awaited, and only after it completes is the status set to Finished. An
        /// offline test returns with no change.
        /// </summary>
        public override async Task Stop(bool silentStop = false)
        {
            if (!Offline)
            {
                OnDataAvailable(null, new object[] {11, "Finished"}); //GT_PLOT_MESSAGE
                await base.Stop(silentStop);
                ChangeTestStatus(TestStatuses.Finished);
            }
        }

        /// <summary>
        /// An offline test has nothing to record, so it reports success without starting
        /// acquisition.
        /// </summary>
        public override TestStartResult Start(bool customRecording = false, Recording recording = Recording.Off)
        {
            if (!Offline)
                return base.Start(customRecording, recording);
            return TestStartResult.NoError;
        }

        /// <summary>
        /// Status and plot message are updated before the base start runs, so listeners see Started
        /// even if the base start then reports an error.
        /// </summary>
        public override TestStartResult StartTest()
        {
            ChangeTestStatus(TestStatuses.Started);
            OnDataAvailable(null, new object[] { 11, "In progress..." }); //GT_PLOT_MESSAGE
            return base.StartTest();
        }

        /// <summary>
        /// Returns false after logging the failing step's message; parts saved before the failure
        /// stay saved.
        /// </summary>
        public override bool SaveAll(bool overrideDal = false)
        {
            var genericSaveStatus = true;
            var errString = "";
            var saveSuccess = SaveTestParts(overrideDal, ref errString);

            if (!saveSuccess)
            {
                IoC.Get<ILogger>().Warn("Test save doesn't succeed. " + errString);
                genericSaveStatus = false; //test generic save status
            }

            return genericSaveStatus;
        }

        /// <summary>
        /// Saves in a fixed order: the test, then its channel data, then the analysed results, then
        /// the protocol template. On the normal path any failure returns at once with errString
        /// naming the step; on the override path every part goes through EmergencySave and no
        /// failure is checked. Analysis runs after the data is trimmed and saved, so results come
        /// from exactly the stored samples.
        /// </summary>
        private bool SaveTestParts(bool overrideDal, ref string errString)
        {
            if (overrideDal)
            {
                TestId = 0;
                NHibernateHelper.EmergencySave(this);
            }
            else
                if (!IoC.Get<IAppDataManager>().Persist(this))
                {
                    errString = "Gait phases test template failed to save.";
                    return false;
                }

            // Finds the earliest final timestamp among the primary gait channels so both feet can
            // be cut to a common end. Example: left ends at 9800 and right at 10000, giving 9800.
            // A value of 0 means no channel has been seen yet, so the first channel's end is taken
            // as is.
            int minLastTimestamp = 0;
            foreach (var testData in Data.Where(t=>t.RawData.Count>0))
            {
                if (testData.TemplateUnit.IsPrimary)
                {
                    if (testData.TemplateUnit.UnitTypeMseId == (int)UnitTypes.Gait)
                    {
                        if (minLastTimestamp == 0)
                        {
                            minLastTimestamp = testData.RawData.OrderBy(t => t.Key).Last().Key;
                        }
                        else
                        {
                            var currentLastTimestamp = testData.RawData.OrderBy(t => t.Key).Last().Key;
                            if (currentLastTimestamp < minLastTimestamp)
                                minLastTimestamp = currentLastTimestamp;
                        }
                    }
                }
            }
            
            // Trims each primary gait channel to keys from TimestampOffset up to the common end
            // before saving; with the example above the right samples after 9800 are dropped.
            // Other channels are saved untouched.
            foreach (var data in Data.Where(t => t.RawData.Count > 0))
            {
                if (data.TemplateUnit.IsPrimary)
                {
                    if (data.TemplateUnit.UnitTypeMseId == (int) UnitTypes.Gait)
                    {
                        // ToList copies the matching entries first, so RawData can be changed
                        // inside the loop.
                        foreach (var key in data.RawData.Where(t => t.Key < TimestampOffset ||
                                                                    t.Key > minLastTimestamp).ToList())
                        {
                            data.RawData.Remove(key.Key);
                        }
                    }

                }

                if (overrideDal)
                    data.SaveAll(true);
                else
                    if (!data.SaveAll())
                    {
                        errString = "Gait phases test data failed to save.";
                        return false;
                    }
            }

            // The new result is appended to Results, then every result in the collection, old and
            // new, is persisted.
            AnalyzeData();
            _result = CalculateResults();
            Results.Add(_result);

            foreach (var result in Results)
            {
                if (overrideDal)
                    NHibernateHelper.EmergencySave(result);
                else
                    if (!IoC.Get<IAppDataManager>().Persist(result))
                    {
                        errString = "Gait phases test result failed to save.";
                        return false;
                    }
            }

            var saveSuccess = true;
            // Marks the template as having tests and persists it; Notify runs even when that save
            // failed, and the method then returns false.
            ProtocolStep.Template.HasTests = true;
            if (overrideDal)
                NHibernateHelper.EmergencySave(ProtocolStep.Template);
            else
                if (!IoC.Get<IAppDataManager>().Persist(ProtocolStep.Template))
                {
                    saveSuccess = false;
                    errString = "Gait phases test template failed to save.";
                }

            ProtocolStep.Template.Notify();

            return saveSuccess;
        }

        /// <summary>
        /// Removes the gait results with a direct SQL delete in its own committed transaction, then
        /// lets the base class delete the test. TestId is converted to a Guid by
        /// LittleEndianGuidConverter and its string form is the query parameter. Because the result
        /// delete is committed first, it stays done even if the base delete then fails.
        /// </summary>
        public override void Delete()
        {
            var converter = new LittleEndianGuidConverter();
            var guid = (Guid)converter.Convert(TestId, null, null, null);
            using (ISession session = NHibernateHelper.GetSession())
            {
                using (ITransaction transaction = session.BeginTransaction())
                {
                    var delGaitResults =
                        "DELETE FROM GaitPhasesTestResult WHERE TEST=CHAR_TO_UUID(:test)";
                    var qDelGaitResults = session.CreateSQLQuery(delGaitResults);
                    qDelGaitResults.SetParameter("test", guid.ToString());
                    qDelGaitResults.ExecuteUpdate();
                    transaction.Commit();
                }
                session.Close();
            }
            base.Delete();
        }

        /// <summary>
        /// Runs a full analysis on every call and returns the rebuilt list. With no data at all the
        /// list from the previous run, or null, comes back; with one foot missing an empty list
        /// comes back.
        /// </summary>
        public List<GaitCycle> GetAllGaitCycles()
        {
            AnalyzeData();
            return _gaitCycleCollection;
        }

        /// <summary>
        /// Sets the Recalculating status and stops there if InitRecalculation refuses; otherwise it
        /// analyses, adds a fresh result to the recalculated results and hands over to
        /// FinalizeRecalculation, whose overload is picked by the runtime type of result because of
        /// the dynamic cast.
        /// </summary>
        public override void Recalculate(object result = null)
        {
            ChangeTestStatus(TestStatuses.Recalculating);
            if(!InitRecalculation())
                return;
            else
            {
                AnalyzeData();
                _recalculatedResults.Add(CalculateResults());
            }
            
            FinalizeRecalculation((dynamic)result);
        }

        /// <summary>
        /// Rebuilds every analysis field from Data. Each foot's samples run through its detector in
        /// timestamp order, capturing swing distances and a start time on the way; the feet are
        /// then joined by timestamp, the tail is trimmed backwards, and the joined stream is cut
        /// into cycles whose phase times are summed in steps of dt. An odd number of cycles is
        /// evened out at the end so left and right counts match.
        /// </summary>
        private void AnalyzeData()
        {
            lock (_lockThis)
            {
                // With no data at all the fields keep the values of the previous analysis.
                if (!Data.Any()) return;

                if (!Offline) ChangeTestStatus(TestStatuses.CalculatingResults);
                OnDataAvailable(null, new object[] { 11, "Analyzing data" }); //GT_PLOT_MESSAGE

                // Fresh detectors and trackers for every run, so no motion or phase state carries
                // over from an earlier analysis.
                _leftGatePhase = new GaitPhaseLeft();
                _rightGatePhase = new GaitPhaseRight();

                var imuLeft = new ImuOrientation();
                var imuRight = new ImuOrientation();

                _leftSwingVelCollection = new Dictionary<int, List<double>>();
                _rightSwingVelCollection = new Dictionary<int, List<double>>();

                _gaitPhaseCollection = new Dictionary<int, List<Enums.GaitPhase>>();
                // Fields are replaced here, before the sensor checks, so a missing foot leaves
                // them empty rather than stale.
                _gaitCycleCollection = new List<GaitCycle>();

                //extract swing length from left/right gait cycle (to current distance)
                var leftCycleDistance = new List<double>();
                // Indexed by the cycle counter in the segmentation below; a cycle with no matching
                // entry keeps its default SwingDistance.
                var rightCycleDistance = new List<double>();

                var currentDirectory = Directory.GetCurrentDirectory();
                _leftGatePhase.InitializePhase(currentDirectory);
                _rightGatePhase.InitializePhase(currentDirectory);

                // Start times stay 0 until the second swing run of that foot is found, so 0 also
                // means not found.
                var startTimeLeft = 0;
                var startTimeRight = 0;

                // One swing run is passed before a start time is taken, the first two distance
                // readings per foot are dropped, and two load-response starts are passed when
                // trimming the tail.
                var photocellTimerLeft = 1;
                var photocellTimerRight = 1;
                var skippedLeft = 2;
                var skippedRight = 2;
                var skipPhase = 2;

                // dt comes from the left unit's rate alone and is used for both feet; at 100 Hz
                // each sample adds 0.01 s. Without a left unit the rate is 0 and dt is infinite,
                // but the check below returns before dt is used.
                var sampleRateLeft = Data
                    .FirstOrDefault(t => t.TemplateUnit.IsPrimary &&
                                         t.TemplateUnit.UnitTypeMseId == (int)UnitTypes.Gait &&
                                         t.TemplateUnit.Name.Contains("Left"))?.SampleRate ?? 0;
                double dt = 1.0 / sampleRateLeft;

                // left imu data
                var dataLeft = Data
                    .FirstOrDefault(t => t.TemplateUnit.IsPrimary &&
                                         t.TemplateUnit.UnitTypeMseId == (int)UnitTypes.Gait &&
                                         t.TemplateUnit.Name.Contains("Left"));

                // Either foot missing or empty ends the analysis after unloading both detectors'
                // libraries.
                if (dataLeft == null || (dataLeft != null && !dataLeft.RawData.Any()))
                {
                    _leftGatePhase.UnloadLibrary();
                    _rightGatePhase.UnloadLibrary();
                    return;
                }

                // Samples are sorted by timestamp because the detectors and trackers keep state
                // and must see them in time order.
                var imuLeftRawData = new List<KeyValuePair<int, object[]>>();
                if (dataLeft != null)
                    imuLeftRawData = dataLeft.RawData.OrderBy(t => t.Key).ToList();

                // right imu data
                var dataRight = Data
                    .FirstOrDefault(t => t.TemplateUnit.IsPrimary &&
                                         t.TemplateUnit.UnitTypeMseId == (int)UnitTypes.Gait &&
                                         t.TemplateUnit.Name.Contains("Right"));

                if (dataRight == null || (dataRight != null && !dataRight.RawData.Any()))
                {
                    _leftGatePhase.UnloadLibrary();
                    _rightGatePhase.UnloadLibrary();
                    return;
                }
                
                var imuRightRawData = new List<KeyValuePair<int, object[]>>();
                if (dataRight != null)
                    imuRightRawData = dataRight.RawData.OrderBy(t => t.Key).ToList();

                //analyze left and right gait phases and to calculate velocity
                try
                {
                bool dupa = false;
                var phase = Enums.GaitPhase.FlatFoot;
                // Value indexes 1 to 3 are acceleration and 4 to 6 gyro rate; index 0 is not read.
                // The detector gets the accelerations unchanged and the gyro rates in radians.
                foreach (var data in imuLeftRawData)
                {
                    double accXLeft = Convert.ToDouble(data.Value[1]);
                    double accYLeft = Convert.ToDouble(data.Value[2]);
                    double accZLeft = Convert.ToDouble(data.Value[3]);

                    double gyroXLeft = Convert.ToDouble(data.Value[4]);
                    double gyroYLeft = Convert.ToDouble(data.Value[5]);
                    double gyroZLeft = Convert.ToDouble(data.Value[6]);

                    object[] input = new object[] { 
                        data.Value[1], data.Value[2], data.Value[3], 
                        gyroXLeft * Deg2Rad, gyroYLeft * Deg2Rad, gyroZLeft * Deg2Rad
                    };

                    // The tracker integrates motion sample by sample; it is reset where the
                    // detector goes from 0 to 1 and read where it returns to 0 after load
                    // response.
                    imuLeft.UpdateIMU(gyroXLeft * Deg2Rad, gyroYLeft * Deg2Rad, gyroZLeft * Deg2Rad, accXLeft, accYLeft, accZLeft);

                    int leftPhase = _leftGatePhase.UpdatePhaseData(input);

                    // On a return to detector output 0 right after a LoadResponse sample, the
                    // distance since the last reset is read; skippedLeft drops the first two
                    // readings, so the third becomes leftCycleDistance[0].
                    if (leftPhase == 0 && phase == Enums.GaitPhase.LoadResponse)
                    {
                        float d = imuLeft.calcSwingDist();

                        if (skippedLeft == 0)
                        {
                            leftCycleDistance.Add(d);
                        }
                        else
                        {
                            skippedLeft--;
                        }
                    }

                    // Going from 0 to 1 restarts distance integration for the next step.
                    if (leftPhase == 1 && phase == 0)
                    {
                        imuLeft.ResetMotion();
                    }

                    // Keeps this sample's output as the previous phase for the transition tests on
                    // the next sample.
                    phase = (Enums.GaitPhase)leftPhase;

                    // Trace with photocellTimerLeft at 1: the first swing sample sets the flag,
                    // the first non-swing sample after it drops the timer to 0, and the first
                    // sample of the next swing run becomes startTimeLeft. Once set, neither branch
                    // runs again.
                    if (startTimeLeft == 0 && leftPhase == (int)Enums.GaitPhase.Swing)
                    {
                        dupa = true;
                        if ((photocellTimerLeft == 0) && (startTimeLeft == 0))
                        {
                            startTimeLeft = data.Key;
                            dupa = false;
                        }
                    }
                    else if ((startTimeLeft == 0 && leftPhase != (int)Enums.GaitPhase.Swing)
                             && dupa
                             && photocellTimerLeft > 0)
                    {
                        photocellTimerLeft--;
                        dupa = false;
                    }

                    // Each left sample opens an entry keyed by its timestamp; Add throws on a
                    // duplicate timestamp.
                    _gaitPhaseCollection.Add(data.Key, new List<Enums.GaitPhase> { (Enums.GaitPhase)leftPhase });
                }

                // Same processing for the right foot, filling rightCycleDistance and
                // startTimeRight with the same skip and timer rules.
                phase = Enums.GaitPhase.FlatFoot;
                dupa = false;
                foreach (var data in imuRightRawData)
                {
                    double accXRight = Convert.ToDouble(data.Value[1]);
                    double accYRight = Convert.ToDouble(data.Value[2]);
                    double accZRight = Convert.ToDouble(data.Value[3]);

                    double gyroXRight = Convert.ToDouble(data.Value[4]);
                    double gyroYRight = Convert.ToDouble(data.Value[5]);
                    double gyroZRight = Convert.ToDouble(data.Value[6]);
                    
                    object[] input = new object[] {
                        data.Value[1], data.Value[2], data.Value[3], 
                        gyroXRight * Deg2Rad, gyroYRight*Deg2Rad, gyroZRight*Deg2Rad
                    };

                    imuRight.UpdateIMU(gyroXRight * Deg2Rad, gyroYRight * Deg2Rad, gyroZRight * Deg2Rad, accXRight, accYRight, accZRight);
                    int rightPhase = _rightGatePhase.UpdatePhaseData(input);

                    if (rightPhase == 0 && phase == Enums.GaitPhase.LoadResponse)
                    {
                        float d = imuRight.calcSwingDist();

                        if (skippedRight == 0)
                        {
                            rightCycleDistance.Add(d);
                        }
                        else
                        {
                            skippedRight--;
                        }
                    }

                    if (rightPhase == 1 && phase == 0)
                    {
                        imuRight.ResetMotion();
                    }

                    phase = (Enums.GaitPhase)rightPhase;
                    
                    if (startTimeRight == 0 && rightPhase == (int)Enums.GaitPhase.Swing)
                    {
                        dupa = true;
                        if ((photocellTimerRight == 0) && (startTimeRight == 0))
                        {
                            startTimeRight = data.Key;
                            dupa = false;
                        }
                    }
                    else if ((startTimeRight == 0 && rightPhase != (int)Enums.GaitPhase.Swing)
                             && dupa
                             && photocellTimerRight > 0)
                    {
                        photocellTimerRight--;
                        dupa = false;
                    }

                    // The right phase is appended only to a timestamp the left foot already has;
                    // right samples at other timestamps still drive the tracker and detector but
                    // are not paired. A missing key gives a default pair whose Value is null.
                    var kv = _gaitPhaseCollection.FirstOrDefault(t => t.Key == data.Key);
                    if(kv.Value != null)
                        kv.Value.Add((Enums.GaitPhase) rightPhase);
                }
                }
                finally
                {
                    _leftGatePhase.UnloadLibrary();
                    _rightGatePhase.UnloadLibrary();
                }

                // Walks the paired entries from the latest timestamp backwards, counting places
                // where a foot's later sample is LoadResponse and its earlier one is not, which is
                // the start of a load response. After two such places every entry later than the
                // last kept key is removed. Example: with load responses starting at 9200 and
                // 9700, everything after the 9200 LoadResponse sample goes.
                var _gaitPhaseCollectionTmp = _gaitPhaseCollection.OrderByDescending(t => t.Key).ToList();
                Enums.GaitPhase gaitPhaseLeftPrev = Enums.GaitPhase.Swing;
                Enums.GaitPhase gaitPhaseRightPrev = Enums.GaitPhase.Swing;
                var _prevKey = 0;
                var currentCounter = 0;

                foreach (var phasePair in _gaitPhaseCollectionTmp)
                {
                    if (phasePair.Value.Count < 2) continue;

                    var left = phasePair.Value[0];
                    var right = phasePair.Value[1];

                    if (currentCounter == 0)
                    {
                        gaitPhaseLeftPrev = left;
                        gaitPhaseRightPrev = right;
                        _prevKey = phasePair.Key;
                        currentCounter++;
                    }
                    else
                    {
                        if (gaitPhaseLeftPrev == Enums.GaitPhase.LoadResponse && left != Enums.GaitPhase.LoadResponse)
                        {
                            if (skipPhase > 0)
                                skipPhase--;
                        }

                        if (gaitPhaseRightPrev == Enums.GaitPhase.LoadResponse && right != Enums.GaitPhase.LoadResponse)
                        {
                            if (skipPhase > 0)
                                skipPhase--;
                        }

                        // Until two load-response starts are found, the current phases and key
                        // become the later sample for the next step back.
                        if (skipPhase > 0)
                        {
                            gaitPhaseLeftPrev = left;
                            gaitPhaseRightPrev = right;
                            _prevKey = phasePair.Key;
                            continue;
                        }

                        // The sorted copy is enumerated, so entries can be removed from the
                        // dictionary here; once skipPhase reaches 0, _prevKey stops moving and
                        // later passes remove nothing new.
                        foreach (var removeKv in _gaitPhaseCollectionTmp.Where(t => t.Key > _prevKey)) //usuń nadmiarowe wpisy
                        {
                            _gaitPhaseCollection.Remove(removeKv.Key);
                        }
                    }
                    
                }
                    
                var foundLeftFootPhase = false;
                var foundRightFootPhase = false; 

                // Segmentation starts at the earlier of the two start times; if one foot never
                // found its start, that value is 0 and every entry is used.
                var startTime = startTimeLeft < startTimeRight ? startTimeLeft : startTimeRight;

                int leftCycleCounter = 0;
                int rightCycleCounter = 0;
                var leftGaitCycle = new GaitCycle();
                var rightGaitCycle = new GaitCycle();

                var prevLeftPhase = Enums.GaitPhase.Swing;
                var prevRightPhase = Enums.GaitPhase.Swing;

                //analyze left/right gait phase and separate it to gait cycles, calculate times
                foreach (var phasePair in _gaitPhaseCollection.Where(t => t.Key >= startTime))
                {
                    // Entries holding only a left phase are logged and skipped.
                    if (phasePair.Value.Count < 2)
                    {
                        IoC.Get<LoggingInterceptor>().Logger.Info("Gait with single value found.");
                        continue;
                    }
                    // A cycle boundary is the first sample of a LoadResponse run, latched by
                    // foundLeftFootPhase until the foot leaves it.
                    if (phasePair.Value[0] == Enums.GaitPhase.LoadResponse && !foundLeftFootPhase)
                    {
                        // Closing a cycle: stance is the sum of the three non-swing phases, each
                        // phase share is its time as a percentage of CycleTime, and velocity is
                        // swing distance over cycle time. Example: Swing 0.40 s in a 1.00 s cycle
                        // gives MeanSwing 40.
                        if (leftGaitCycle.Started)
                        {
                            leftCycleCounter++;

                            //calc stance time
                            leftGaitCycle.Stance = leftGaitCycle.LoadResponse +
                                                   leftGaitCycle.FlatFoot +
                                                   leftGaitCycle.PreSwing;

                            // Cadence uses only cycles closed before this one, from both feet: 4
                            // cycles totalling 4.8 s give 4 / 4.8 × 60 = 50. The first closed
                            // cycle always gets 0.
                            leftGaitCycle.Cadence = _gaitCycleCollection.Count > 0
                                ? _gaitCycleCollection.Count / _gaitCycleCollection.Sum(t => t.CycleTime) * 60
                                : 0;

                            leftGaitCycle.MeanSwing = leftGaitCycle.Swing / leftGaitCycle.CycleTime * 100;
                            leftGaitCycle.MeanPreSwing = leftGaitCycle.PreSwing / leftGaitCycle.CycleTime * 100;
                            leftGaitCycle.MeanFlatFoot = leftGaitCycle.FlatFoot / leftGaitCycle.CycleTime * 100;
                            leftGaitCycle.MeanLoadResponse = leftGaitCycle.LoadResponse / leftGaitCycle.CycleTime * 100;
                            leftGaitCycle.MeanStance = leftGaitCycle.Stance / leftGaitCycle.CycleTime * 100;
                            leftGaitCycle.MeanDoubleSupport = leftGaitCycle.DoubleSupport / leftGaitCycle.CycleTime * 100;
                            leftGaitCycle.CycleVelocity = leftGaitCycle.SwingDistance / leftGaitCycle.CycleTime;
                            leftGaitCycle.Side = TestSide.Left;
                            _gaitCycleCollection.Add(leftGaitCycle);

                            // The replacement is not marked Started and the latch stays clear, so
                            // the next LoadResponse sample takes the else branch, replaces it
                            // again with the same number and starts it. No time is lost, since the
                            // boundary sample is a phase change and adds no dt.
                            if(leftCycleCounter < leftCycleDistance.Count)
                                leftGaitCycle = new GaitCycle { CycleNumber = leftCycleCounter, SwingDistance = leftCycleDistance[leftCycleCounter] };
                            else
                                leftGaitCycle = new GaitCycle { CycleNumber = leftCycleCounter};

                        }
                        else
                        {
                            // First boundary of the recording, or the sample after a close: opens
                            // the cycle and sets the latch.
                            foundLeftFootPhase = true;
                            if (leftCycleCounter < leftCycleDistance.Count)
                                leftGaitCycle = new GaitCycle { CycleNumber = leftCycleCounter, SwingDistance = leftCycleDistance[leftCycleCounter] };
                            else
                                leftGaitCycle = new GaitCycle { CycleNumber = leftCycleCounter};
                            leftGaitCycle.Started = true;
                        }
                    }
                    else if ((phasePair.Value[0] != Enums.GaitPhase.LoadResponse) && foundLeftFootPhase)
                    {
                        foundLeftFootPhase = false;
                    }

                    // The right foot uses the same boundary and closing rules with its own
                    // counter, latch and distance list.
                    if (phasePair.Value[1] == Enums.GaitPhase.LoadResponse && !foundRightFootPhase)
                    {
                        if (rightGaitCycle.Started)
                        {
                            rightCycleCounter++;

                            //calc stance time
                            rightGaitCycle.Stance = rightGaitCycle.LoadResponse +
                                                    rightGaitCycle.FlatFoot +
                                                    rightGaitCycle.PreSwing;

                            rightGaitCycle.Cadence = _gaitCycleCollection.Count > 0
                                ? _gaitCycleCollection.Count / _gaitCycleCollection.Sum(t => t.CycleTime) * 60
                                : 0;

                            rightGaitCycle.MeanSwing = rightGaitCycle.Swing / rightGaitCycle.CycleTime * 100;
                            rightGaitCycle.MeanPreSwing = rightGaitCycle.PreSwing / rightGaitCycle.CycleTime * 100;
                            rightGaitCycle.MeanFlatFoot = rightGaitCycle.FlatFoot / rightGaitCycle.CycleTime * 100;
                            rightGaitCycle.MeanLoadResponse = rightGaitCycle.LoadResponse / rightGaitCycle.CycleTime * 100;
                            rightGaitCycle.MeanStance = rightGaitCycle.Stance / rightGaitCycle.CycleTime * 100;
                            rightGaitCycle.MeanDoubleSupport = rightGaitCycle.DoubleSupport / rightGaitCycle.CycleTime * 100;
                            rightGaitCycle.CycleVelocity = rightGaitCycle.SwingDistance / rightGaitCycle.CycleTime;
                            rightGaitCycle.Side = TestSide.Right;
                            _gaitCycleCollection.Add(rightGaitCycle);

                            if (rightCycleCounter < rightCycleDistance.Count)
                                rightGaitCycle = new GaitCycle { CycleNumber = rightCycleCounter, SwingDistance = rightCycleDistance[rightCycleCounter] };
                            else
                                rightGaitCycle = new GaitCycle { CycleNumber = rightCycleCounter };
                        }
                        else
                        {
                            foundRightFootPhase = true;
                            if (rightCycleCounter < rightCycleDistance.Count)
                                rightGaitCycle = new GaitCycle { CycleNumber = rightCycleCounter, SwingDistance = rightCycleDistance[rightCycleCounter] };
                            else
                                rightGaitCycle = new GaitCycle { CycleNumber = rightCycleCounter};
                            rightGaitCycle.Started = true;
                        }
                    }
                    else if ((phasePair.Value[1] != Enums.GaitPhase.LoadResponse) && foundRightFootPhase)
                    {
                        foundRightFootPhase = false;
                    }

                    // Time is added only when a sample repeats the previous sample's phase; a
                    // sample that changes phase only records it, so each run counts one dt fewer
                    // than its sample count. Example at dt 0.01: a Swing run of 40 samples adds
                    // 0.39 s.
                    if (phasePair.Value[0] != prevLeftPhase)
                    {
                        prevLeftPhase = phasePair.Value[0];
                    }
                    else
                    {
                        switch (phasePair.Value[0])
                        {
                            case Enums.GaitPhase.FlatFoot:
                                leftGaitCycle.FlatFoot += dt;
                                break;
                            case Enums.GaitPhase.PreSwing:
                                leftGaitCycle.PreSwing += dt;
                                break;
                            case Enums.GaitPhase.Swing:
                                leftGaitCycle.Swing += dt;
                                break;
                            case Enums.GaitPhase.LoadResponse:
                                leftGaitCycle.LoadResponse += dt;
                                break;
                            default:
                                break;
                        }
                        // CycleTime grows with every counted sample; a phase outside the four
                        // cases adds to CycleTime only.
                        leftGaitCycle.CycleTime += dt;
                    }

                    if (phasePair.Value[1] != prevRightPhase)
                    {
                        prevRightPhase = phasePair.Value[1];
                    }
                    else
                    {
                        switch (phasePair.Value[1])
                        {
                            case Enums.GaitPhase.FlatFoot:
                                rightGaitCycle.FlatFoot += dt;
                                break;
                            case Enums.GaitPhase.PreSwing:
                                rightGaitCycle.PreSwing += dt;
                                break;
                            case Enums.GaitPhase.Swing:
                                rightGaitCycle.Swing += dt;
                                break;
                            case Enums.GaitPhase.LoadResponse:
                                rightGaitCycle.LoadResponse += dt;
                                break;
                        }
                        rightGaitCycle.CycleTime += dt;
                    }

                    // Double support counts samples where neither foot is in Swing once both
                    // cycles have time; both tests check the same thing, so both feet receive the
                    // same dt.
                    if(leftGaitCycle.CycleTime != 0 && rightGaitCycle.CycleTime != 0)
                    {
                        if (phasePair.Value[0] != Enums.GaitPhase.Swing && phasePair.Value[1] != Enums.GaitPhase.Swing)
                        {
                            leftGaitCycle.DoubleSupport += dt;
                        }

                        if (phasePair.Value[1] != Enums.GaitPhase.Swing && phasePair.Value[0] != Enums.GaitPhase.Swing)
                        {
                            rightGaitCycle.DoubleSupport += dt;
                        }
                    }
                    
                }

                // An odd total means one side closed an extra cycle; the last cycle of the side
                // with more is removed. Example: 5 left and 4 right become 4 and 4.
                int remainder;
                Math.DivRem(_gaitCycleCollection.Count, 2, out remainder);
                if (remainder != 0)
                {
                    _gaitCycleCollection
                        .Remove(_gaitCycleCollection.Count(t => t.Side == TestSide.Left) >
                                _gaitCycleCollection.Count(t => t.Side == TestSide.Right)
                            ? _gaitCycleCollection.Last(t => t.Side == TestSide.Left)
                            : _gaitCycleCollection.Last(t => t.Side == TestSide.Right));
                }
            }
        }
        
        /// <summary>
        /// Builds one result from the cycle list: means and standard deviations over all cycles,
        /// per-side means and deviations, and a left/right value per phase. It reads only
        /// _gaitCycleCollection, so AnalyzeData must run first. With no cycles the means are 0 / 0
        /// and come out as NaN.
        /// </summary>
        private GaitPhasesTestResult CalculateResults()
        {
            OnDataAvailable(null, new object[] { 11, "Calculating results" }); //GT_PLOT_MESSAGE
            var result = new GaitPhasesTestResult(this)
            {
                Taken = DateTime.Now,
            };
            
            result.Steps = _gaitCycleCollection.Count;
            // Mean of the per-cycle velocities, each being swing distance over cycle time.
            result.Velocity = _gaitCycleCollection.Sum(t => t.CycleVelocity) / (_gaitCycleCollection.Count); // m/s
            result.VelocityStdDev = GenericCalc.CalculateStdDev(_gaitCycleCollection.Select(t => t.CycleVelocity).ToList());
            // Overall cadence from all cycles of both feet: 8 cycles over 9.6 s give 50 steps per
            // minute.
            result.Cadence = (_gaitCycleCollection.Count / _gaitCycleCollection.Sum(t => t.CycleTime)) * 60; // steps/min
            // Skip(1) leaves out the first cycle, whose running cadence is always 0.
            var cadenceTmp = _gaitCycleCollection.Skip(1).Select(t => t.Cadence).ToList();
            result.CadenceStdDev = GenericCalc.CalculateStdDev(cadenceTmp);
            result.GaitCycleTime = _gaitCycleCollection.Sum(t => t.CycleTime) / _gaitCycleCollection.Count;  // s
            result.GaitCycleTimeStdDev = GenericCalc.CalculateStdDev(_gaitCycleCollection.Select(t => t.CycleTime).ToList());
            // Phase values average the per-cycle percentages instead of dividing summed times.
            result.DoubleSupportTime = _gaitCycleCollection.Sum(t => t.MeanDoubleSupport) / _gaitCycleCollection.Count;  // %
            result.DoubleSupportTimeStdDev = GenericCalc.CalculateStdDev(_gaitCycleCollection.Select(t => t.MeanDoubleSupport).ToList());
            result.SwingTime = _gaitCycleCollection.Sum(t => t.MeanSwing) / _gaitCycleCollection.Count;  // %
            result.SwingTimeStdDev = GenericCalc.CalculateStdDev(_gaitCycleCollection.Select(t => t.MeanSwing).ToList());
            result.PreSwingTime = _gaitCycleCollection.Sum(t => t.MeanPreSwing) / _gaitCycleCollection.Count;  // %
            result.PreSwingTimeStdDev = GenericCalc.CalculateStdDev(_gaitCycleCollection.Select(t => t.MeanPreSwing).ToList());
            result.FlatFootTime = _gaitCycleCollection.Sum(t => t.MeanFlatFoot) / _gaitCycleCollection.Count;  // %
            result.FlatFootTimeStdDev = GenericCalc.CalculateStdDev(_gaitCycleCollection.Select(t => t.MeanFlatFoot).ToList());
            result.LoadResponseTime = _gaitCycleCollection.Sum(t => t.MeanLoadResponse) / _gaitCycleCollection.Count;  // %
            result.LoadResponseTimeStdDev = GenericCalc.CalculateStdDev(_gaitCycleCollection.Select(t => t.MeanLoadResponse).ToList());
            result.StanceTime = _gaitCycleCollection.Sum(t => t.MeanStance) / _gaitCycleCollection.Count;  // %
            result.StanceTimeStdDev = GenericCalc.CalculateStdDev(_gaitCycleCollection.Select(t => t.MeanStance).ToList());

            // Per-side means divide by that side's cycle count; after the odd-count trim both
            // sides have the same count.
            result.SwingLeftTime = _gaitCycleCollection.Where(t => t.Side == TestSide.Left).Sum(t => t.MeanSwing) /
                                   _gaitCycleCollection.Count(t => t.Side == TestSide.Left); // %
            result.SwingLeftTimeSd =
                GenericCalc.CalculateStdDev(_gaitCycleCollection.Where(t => t.Side == TestSide.Left)
                    .Select(t => t.MeanSwing).ToList());
            result.SwingRightTime = _gaitCycleCollection.Where(t => t.Side == TestSide.Right).Sum(t => t.MeanSwing) /
                                    _gaitCycleCollection.Count(t => t.Side == TestSide.Right); // %
            result.SwingRightTimeSd =
                GenericCalc.CalculateStdDev(_gaitCycleCollection.Where(t => t.Side == TestSide.Right)
                    .Select(t => t.MeanSwing).ToList());
            // 100 times the natural log of left over right: 0 when equal, positive when left is
            // longer. Example: 40 and 38 give 100 × ln(1.0526) ≈ 5.13.
            result.SwingGa = 100 * Math.Log(result.SwingLeftTime / result.SwingRightTime);  // %
            result.StanceLeftTime = _gaitCycleCollection.Where(t => t.Side == TestSide.Left).Sum(t => t.MeanStance) /
                                    _gaitCycleCollection.Count(t => t.Side == TestSide.Left); // %
            result.StanceLeftTimeSd =
                GenericCalc.CalculateStdDev(_gaitCycleCollection.Where(t => t.Side == TestSide.Left)
                    .Select(t => t.MeanStance).ToList());
            result.StanceRightTime = _gaitCycleCollection.Where(t => t.Side == TestSide.Right).Sum(t => t.MeanStance) /
                                     _gaitCycleCollection.Count(t => t.Side == TestSide.Right); // %
            result.StanceRightTimeSd =
                GenericCalc.CalculateStdDev(_gaitCycleCollection.Where(t => t.Side == TestSide.Right)
                    .Select(t => t.MeanStance).ToList());
            result.StanceGa = 100 * Math.Log(result.StanceLeftTime / result.StanceRightTime);  // %
            result.PreSwingLeftTime = _gaitCycleCollection.Where(t => t.Side == TestSide.Left).Sum(t => t.MeanPreSwing) /
                                      _gaitCycleCollection.Count(t => t.Side == TestSide.Left); // %
            result.PreSwingLeftTimeSd =
                GenericCalc.CalculateStdDev(_gaitCycleCollection.Where(t => t.Side == TestSide.Left)
                    .Select(t => t.MeanPreSwing).ToList());
            result.PreSwingRightTime = _gaitCycleCollection.Where(t => t.Side == TestSide.Right).Sum(t => t.MeanPreSwing) /
                                       _gaitCycleCollection.Count(t => t.Side == TestSide.Right); // %
            result.PreSwingRightTimeSd =
                GenericCalc.CalculateStdDev(_gaitCycleCollection.Where(t => t.Side == TestSide.Right)
                    .Select(t => t.MeanPreSwing).ToList());
            result.PreSwingGa = 100 * Math.Log(result.PreSwingLeftTime / result.PreSwingRightTime);  // %
            result.FlatFootLeftTime = _gaitCycleCollection.Where(t => t.Side == TestSide.Left).Sum(t => t.MeanFlatFoot) /
                                      _gaitCycleCollection.Count(t => t.Side == TestSide.Left); // %
            result.FlatFootLeftTimeSd =
                GenericCalc.CalculateStdDev(_gaitCycleCollection.Where(t => t.Side == TestSide.Left)
                    .Select(t => t.MeanFlatFoot).ToList());
            result.FlatFootRightTime = _gaitCycleCollection.Where(t => t.Side == TestSide.Right).Sum(t => t.MeanFlatFoot) /
                                       _gaitCycleCollection.Count(t => t.Side == TestSide.Right); // %
            result.FlatFootRightTimeSd =
                GenericCalc.CalculateStdDev(_gaitCycleCollection.Where(t => t.Side == TestSide.Right)
                    .Select(t => t.MeanFlatFoot).ToList());
            result.FlatFootGa = 100 * Math.Log(result.FlatFootLeftTime / result.FlatFootRightTime);  // %
            result.LoadResponseLeftTime =
                _gaitCycleCollection.Where(t => t.Side == TestSide.Left).Sum(t => t.MeanLoadResponse) /
                _gaitCycleCollection.Count(t => t.Side == TestSide.Left); // %
            result.LoadResponseLeftTimeSd =
                GenericCalc.CalculateStdDev(_gaitCycleCollection.Where(t => t.Side == TestSide.Left)
                    .Select(t => t.MeanLoadResponse).ToList());
            result.LoadResponseRightTime =
                _gaitCycleCollection.Where(t => t.Side == TestSide.Right).Sum(t => t.MeanLoadResponse) /
                _gaitCycleCollection.Count(t => t.Side == TestSide.Right); // %
            result.LoadResponseRightTimeSd =
                GenericCalc.CalculateStdDev(_gaitCycleCollection.Where(t => t.Side == TestSide.Right)
                    .Select(t => t.MeanLoadResponse).ToList());
            // The result is returned without being added anywhere; SaveTestParts puts it in
            // Results and Recalculate in the recalculated results.
            result.LoadResponseGa = 100 * Math.Log(result.LoadResponseLeftTime / result.LoadResponseRightTime);  // %
            return result;
        }
    }
}
