/*
 * Declares the full contract of a recorded test: stored fields such as time, person, loads and
 * side; raw data and results; the run-time state of recording; and the steps that drive it. A run
 * goes Start or StartTest, then Stop or ConditionalStop, then FinalizeTest, and SaveAll persists
 * it. Pause and UnPause interrupt recording, while StopAllActivities and AbortTest end it early.
 * Results live in an ObservableCollection, so views can bind to them. Events report data arriving,
 * unsynced sensors, result changes and wireless transfer progress, and a string key/value store
 * holds extra settings as on templates.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Events.EventHandlers;
using Privivia.ObdeRex.Domain.Entities.Template;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Entities.Units;
using Privivia.ObdeRex.Domain.Interfaces.Person;
using Privivia.ObdeRex.Domain.Interfaces.Sensors;
using Privivia.ObdeRex.Domain.Interfaces.Template;
using Privivia.ObdeRex.Domain.Interfaces.TestResults;
using Privivia.ObdeRex.Domain.Interfaces.Units;
using static Privivia.ObdeRex.Domain.Entities.Tests.TestBase;

namespace Privivia.ObdeRex.Domain.Interfaces.Tests
{
    public interface ITestBase : IResultsSource
    {
        #region Events

        /// <summary>
        /// DataAvailable and OfflineDataAvailable use different handler types, so live and offline
        /// plotting are subscribed separately.
        /// </summary>
        event PlotRequestEventHandler DataAvailable;
        event OfflinePlotRequestEventHandler OfflineDataAvailable;
        /// <summary>
        /// The new modifier hides the same-named members inherited from IResultsSource; callers
        /// that hold an ITestBase bind to these declarations.
        /// </summary>
        new event PropertyChangedEventHandler PropertyChanged;
        event UnsyncedSensorEventHandler UnsyncedSensorDetected;
        event EventHandler TestResultsCanged;
        event WirelessTxFinishedEventHandler WdtFinished;
        event WirelessDataReadyEventHandler WirelessDataReady;

        #endregion Events

        #region Db model

        DateTime Taken { get; set; }
        new IPerson Person { get; set; }
        long CollectionId { get; set; }
        /// <summary>
        /// TestId has no setter, so it cannot be assigned through this interface.
        /// </summary>
        int TestId { get; }
        string Description { get; }

        /// <summary>
        /// For Dyna tests damping offset is stored. For other tests time offset is stored.
        /// </summary>
        int TimestampOffset { get; }
        int StartTimeMark { get; }
        /// <summary>
        /// Loads are stored as float and settable, while the Gui variants are read-only strings
        /// beside them.
        /// </summary>
        float ExternalLoad { get; set; }
        float ExternalLoadEcc { get; set; }
        float TotalLoad { get; set; }
        string ExternalLoadGui { get; }
        string TotalLoadGui { get; }
        ITestType TestType { get; }
        TemplateProtocolStep ProtocolStep { get; set; }
        /// <summary>
        /// Results is an ObservableCollection, so bound views see adds and removals; it is also
        /// settable, and views bound to the old collection then keep the old instance.
        /// </summary>
        ObservableCollection<ITestResult> Results { get; set; }
        TestSide TestSide { get; set; }
        TurnLeg TurnLeg { get; set; }
        string Comment { get; set; }
        string AppVersion { get; set; }
        bool Segmented { get; set; }
        float UsedWeight { get; set; }
        float UsedHeight { get; set; }
        int PersonAge { get; set; }
        /// <summary>
        /// Running, Started and Finished are independent settable flags; nothing in the interface
        /// keeps them consistent with one another.
        /// </summary>
        bool Running { get; set; }
        bool Started { get; set; }
        bool Finished { get; set; }
        bool ContinuousRawData { get; }
        int TestResultTimeOffset { get; set; }
        bool SaveAutoEnable { get; set; }
        bool Skip { get; }

        #endregion Db model

        #region Collections

        /// <summary>
        /// Read-only list of int arrays; CalculateTimeSegments is the declared method for time
        /// segments.
        /// </summary>
        List<int[]> TimestampSegments { get; }
        /// <summary>
        /// Each entry pairs a unit with an int array; UpdateUnitDataGaps is the declared method for
        /// these gaps.
        /// </summary>
        List<KeyValuePair<IUnit, int[]>> UnitTimeGaps { get; }

        /// <summary>
        /// Sensors has no setter; Attach and Detach are the declared ways to add or remove a
        /// sensor.
        /// </summary>
        IList<ISensor> Sensors { get; }
        IList<ITestData> Data { get; }

        #endregion Collections

        #region Custom properties

        bool SideAlwaysEnabled { get; }
        bool HasExtraData { get; }

        /// <summary>
        /// Format elements of each raw data array: 0 => timestamp, 1 => sync_unit, 2 => delay, 3 => sd_memory_location
        /// </summary>
        byte DataSdSeekMode { get; }
        /// <summary>
        /// TestStatus is read-only, while Status, SubStatusText, LedColor and the start-button
        /// fields are settable.
        /// </summary>
        TestStatuses TestStatus { get; }
        bool OverrideRules { get; set; }

        /// <summary>
        /// For dyna tests Required Time will store Repetition time... 0 means that repetition time is not limited. -1 means that additional data was loaded for combined isokinetic tests.
        /// It means, that the test ended according to additional data
        /// </summary>
        int RequiredTime { get; set; }
        List<ITemplateUnit> UnitTypesList { get; set; }
        Guid WelmeviaId { get; set; }
        bool ShouldNotUpdate { get; set; }
        string Status { get; set; }
        string SubStatusText { get; set; }
        TestViewLedColors LedColor { get; set; }
        string StartButtonText { get; set; }
        bool? StartButtonEnabled { get; set; }
        /// <summary>
        /// Read-only here; SetIgnoreStatusChange is the declared way to change it.
        /// </summary>
        bool IgnoreTestStatusChange { get; }
        List<FilterTypes> AppliedFilters { get; set; }
        bool ManualInput { get; }
        bool Countingdown { get; set; }
        bool SkipWirelessStartWait { get; set; }
        /// <summary>
        /// Settable list of object; AddCalcObject adds to the calc objects and CalcObjectExists
        /// checks for one by its Type.
        /// </summary>
        List<object> CalcObjectCollection { get; set; }
        int WdtCounter { get; set; }
        TestTimerConditions TestTimerCondition { get; }
        bool LogTransferredData { get; set; }

        /// <summary>
        /// True if test is currently reviving from 'Recording' status
        /// </summary>
        bool Reviving { get; set; }
        bool ShouldRecalculate { get; set; }
        /// <summary>
        /// Should be set before saving the tests that are part of the combined protocols. If the set is set. Can be skipped.
        /// </summary>
        Guid UniversalId { get; set; }
        bool CanChangeDynaLoad { get; set; }
        bool IsClone { get; set; }
        /// <summary>
        /// In the calc bank we need to know, if we are executing calcs for cloned test, already pasted test or the same test.
        /// </summary>
        ITestBase ParentTest { get; set; }
        bool IsForceVelocity { get; } //Not supposed to be mapped... nor to me visible on the UI. Added purely for export algorithms.
        #endregion Custom properties

        #region Methods        
        /// <summary>
        /// Extends raw data for the purpose of repeated computations
        /// </summary>
        /// <returns></returns>
        bool ExtendRawData();
        /// <summary>
        /// Async counterpart of ExtendRawData, returning the same bool in a Task.
        /// </summary>
        Task<bool> ExtendRawDataAsync();
        void Recalculate(object result = null);
        void Attach(ISensor sensor);
        void Detach(ISensor sensor);
        /// <summary>
        /// A read-only property declared among the methods; the explicit public modifier changes
        /// nothing in an interface.
        /// </summary>
        public object CalculatedDataObject { get; }
        void ResetTimeFlag();
        /// <summary>
        /// With no arguments customRecording is false and recording is Recording.Off; the result
        /// reports how the start went.
        /// </summary>
        TestStartResult Start(bool customRecording = false, Recording recording = Recording.Off);
        TestStartResult StartTest();
        /// <summary>
        /// StartImportData and StopImportData are a pair; both take no arguments.
        /// </summary>
        void StartImportData();
        void StopImportData();
        /// <summary>
        /// Stops test data transfer and saves test to database. Does not start new locking dialog if silentStop is set to true
        /// </summary>
        /// <param name="silentStop"></param>
        Task Stop(bool silentStop = false);

        /// <summary>
        /// Stops observing if specified test stop conditions are met. Conditions are specified in TestTimeConditions enum
        /// </summary>
        /// <returns></returns>
        Task ConditionalStop();

        /// <summary>
        /// Waits for last packet to arrive or pause if it takes too long. Executes all timestamp segmentation and calculates results. Executed after all data is transfered to device
        /// </summary>
        /// <returns></returns>
        bool FinalizeTest();
        /// <summary>
        /// Both default onlyTestPause to true; pass the same value to UnPause that was passed to
        /// Pause.
        /// </summary>
        void Pause(bool onlyTestPause = true);
        void UnPause(bool onlyTestPause = true);
        /// <summary>
        /// Saves or updates data.
        /// </summary>
        /// <param name="overrideDal"></param>
        /// <returns></returns>
        bool SaveAll(bool overrideDal = false);
        /// <summary>
        /// FinalizeTest's summary says it runs segmentation and result calculation; these two
        /// methods expose those steps as separate calls.
        /// </summary>
        void CalculateTimeSegments();
        void CalculateResults();
        void Delete();

        #region Events

        #endregion Events

        #region Custom methods

        /// <summary>
        /// CanChangeLoad is a method, separate from the settable CanChangeDynaLoad property.
        /// </summary>
        bool CanChangeLoad();
        /// <summary>
        /// The ClearDataType argument and the result list are both passed in by the caller.
        /// </summary>
        void Clear(ClearDataType clearData, List<ITestResult> items);
        void MigrateResult(ITestResult result);
        #endregion Custom methods

        #region Test Data Properties

        /// <summary>
        /// Same key/value property pattern as on ITemplate, but this store belongs to the test.
        /// </summary>
        void ClearProperties();
        void ClearProperties(IEnumerable<string> properties);

        /// <summary>
        /// Allows to add more settings properties from code
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        void SetProperty(string key, string value);

        /// <summary>
        /// Sets new values for properties. Not all values have to be updated. Some might remain empty
        /// </summary>
        /// <param name="properties"></param>
        void SetProperties(Dictionary<string, string> properties);

        /// <summary>
        /// Removes specified property from test properties
        /// </summary>
        /// <param name="key"></param>
        void RemoveProperty(string key);

        /// <summary>
        /// Returns property collection containing saved settings
        /// </summary>
        /// <returns></returns>
        Dictionary<string, string> GetProperties();

        /// <summary>
        ///  Returns property for specified key or empty string
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        string GetProperty(string key);

        #endregion Test Data Properties

        #region Data exchange methods

        #endregion Data exchange methods

        #region Other Methods

        /// <summary>
        /// Removes all link to template unit and releases all collections
        /// </summary>
        void Destroy();

        /// <summary>
        /// Resets all test properties and go to (s)top. For some of the serial connections it will immediately close port for receiving data.
        /// </summary>
        /// <param name="affectStatus"></param>
        /// <returns></returns>
        Task StopAllActivities(bool affectStatus = true);

        /// <summary>
        /// The element types match, in order, those of Status, SubStatusText, LedColor,
        /// StartButtonText and StartButtonEnabled.
        /// </summary>
        Tuple<string, string, TestViewLedColors, string, bool?> GetLastCustomStatus();

        void SetIgnoreStatusChange();

        /// <summary>
        /// This method is used to get calculations specific to particular Tests. For example for Isometric Test it will return MVC. It can contain any other needed calcs.
        /// </summary>
        T GetCalculatedResults<T>();
        void SetupDataTransfer(DataTransferTypes transferType);
        /// <summary>
        /// Returns an int; clear defaults to false, so a plain call passes false.
        /// </summary>
        int FilterResultsBySide(TestSide filterSide, bool clear = false);
        void ManualStart();
        /// <summary>
        /// Returns an int for the given unit.
        /// </summary>
        int GetUnitSensors(IUnit unit);
        /// <summary>
        /// Takes one (key, value) tuple; the value is object, so nothing in this signature checks
        /// its type against the key.
        /// </summary>
        void UpdateSetupParameters((TestSetupParameters key, object value) parameter);
        void AddCalcObject(object calcObj);
        bool CalcObjectExists(Type calcObjType);
        /// <summary>
        /// Turn all Led lights off if all parameter is Off or On if any parameter is true.
        /// </summary>
        /// <param name="activate"></param>
        /// <param name="uttermost"></param>
        /// <param name="inner"></param>
        /// <param name="all"></param>
        /// <param name="time"></param>
        void ToggleCellsLed(bool activate, bool uttermost = false, bool inner = false, bool all = false, int time = 0);
        void UpdateUnitDataGaps();
        void UpdateTimestampOffset();
        List<(string secretName, string itemName, string originalProperty, string newProperty)> GetExchangeProperties(); //Name of the secret, Name of the template unit (or the template) and the property (if there is)

        ITestBase Copy(TestCopyContext context);
        void ReloadTestDataFromDb(); //Used in Reset from Data Manager, or when additional data was loaded into the database and we need to see new results.
        void AbortTest(); // Forcefuly stops all communications and destroys data processor. Use only in extreme situations.
        (bool success, int recordsAmmount) ChangeTestsParticipant(IPerson person); //Returns how many (sub)tests where changed. n or 0
        bool CanForceVelocity(); //True if we can force on velocity or velocity in the future...
        #endregion
        /// <summary>
        /// In the Data Manager, when we filter sets or extended sets, the regular method- creating data, filtering, clearing and appending and saving data just takes too long (50s for a standard set).
        /// This method allows comparable speed: in this case we just clear results and add new ones without modifying the actual test data.
        /// </summary>
        /// <param name="results"></param>
        void AddDummyResults(IEnumerable<ITestResult> results);
        /// <summary>
        /// RemoveResult takes a single result, and AddDummyData a single data item, next to
        /// AddDummyResults.
        /// </summary>
        void RemoveResult(ITestResult result);
        void AddDummyData(ITestData data);

        #endregion Methods

        /// <summary>
        /// Returns a collection of those units that have recorded data available (as opposed to derived data which is not associated with the sensor directly).
        /// </summary>            
        List<IUnit> GetUnitsForDataTransfer();
    }
}
