/*
 * Drives a test's life cycle through virtual methods that subclasses may override. Start builds a
 * data holder for each template unit that has a preferred unit, and one for each combined unit
 * type. It also collects sensors and units, records which sensors are involved or out of range,
 * and switches RF hub units before handing off to StartTest. StartTest marks the test running and,
 * on a background task, attaches every sensor and asks each wired unit to stream. Stop waits for
 * activities to end, settles the last timestamp and, for raw data and PvmTest tests, derives
 * TimestampOffset from the offset table and the wireless units' first blocks. Pause and UnPause
 * detach and reattach sensors and swap the test status with a saved previous status, going first
 * through the speed unit when asked to.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Castle.Core.Logging;
using Privivia.ObdeRex.Domain.Entities;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Messages;
using Privivia.ObdeRex.Domain.Entities.Sensors;
using Privivia.ObdeRex.Domain.Entities.Sensors.SoftSensors;
using Privivia.ObdeRex.Domain.Entities.Template;
using Privivia.ObdeRex.Domain.Entities.Units;
using Privivia.ObdeRex.Domain.Interfaces.Messages;
using Privivia.ObdeRex.Domain.Interfaces.Person;
using Privivia.ObdeRex.Domain.Interfaces.Report;
using Privivia.ObdeRex.Domain.Interfaces.Sensors;
using Privivia.ObdeRex.Domain.Interfaces.Shared;
using Privivia.ObdeRex.Domain.Interfaces.System;
using Privivia.ObdeRex.Domain.Interfaces.Template;
using Privivia.ObdeRex.Domain.Interfaces.TestResults;
using Privivia.ObdeRex.Domain.Interfaces.Tests;
using Privivia.ObdeRex.Domain.Interfaces.Units;

using Timer = System.Timers.Timer;

namespace Privivia.ObdeRex.Domain.Entities.Tests;

public partial class TestBase 
    : ITestBase, IResultsSource, ICloneable, INotifyPropertyChanged, IExportable, IReportDataContainer
{
    #region Test life cycle methods

    /// <summary>
    /// Start the test we prepare the test and the sensors
    /// <para>[Important]: Make sure that the data object for the unit inside the test is available in list</para>
    /// </summary>
    public virtual TestStartResult Start(bool customRecording = false, Recording recording = Recording.Off)
    {
        // TestStatusses and the two flags below are reset on every start so that values from an earlier run
        // are not reused.
        TestStatusses = TestStatuses.Idle;
        _dsuTsUpdated = false;
        _settingupOffset = false;
        var file = new MessageForTestDebugger(MessageActions.TestDebug, $"Threads Running --> {_startThreadCounter}");
        EventAggregator.PublishOnUIThreadAsync(file);
        // Sensors is rebuilt from scratch on each start, but Data and Units are not cleared here,
        // which is why the loop below checks for existing entries before adding.
        Sensors = new List<ISensor>();
        RegisterConstantInfo(false);
        // With no unit types, only a manual test may continue; any other test type returns
        // MissingSensors before anything is attached or streamed.
        if (UnitTypesList == null || !UnitTypesList.Any())
        {
            if (TestType.TestTypeId != TypeOfTest.ManualTest) return TestStartResult.MissingSensors;
        }
        // Template units without a preferred unit are skipped entirely and get no data holder,
        // sensor or unit. A data holder is created only once per template unit, so calling Start
        // again keeps the existing data objects.
        foreach (var model in UnitTypesList?.Cast<TemplateUnit>().Where(t => t.PreferredUnit != null) ?? Enumerable.Empty<TemplateUnit>())
        {
            if (Data.Count(x => x.TemplateUnit == model) == 0)
            {
                var data = new TestData(this, model);
                //Set the norm segment for Emg unit
                if (model.IsEmgNormalized(Person))
                {
                    //isometric test data using mvc from norm
                    var norms = model.GetEmgNormalization(Person, true);
                    //set the norm value
                    if (norms != null)
                    {
                        // Applied only when a norm exists; otherwise the data keeps its default
                        // norm side, value and Mvc. model.Side is cast straight to TestSide, so
                        // the two must share underlying values.
                        data.NormSide = (TestSide)model.Side;
                        data.NormValue = norms.NormValue;
                        data.Mvc = norms.Mvc;
                    }
                }
                //Overwrite the details of the data with unit config in case of the force plate unit
                if (model.UnitType.MainboardId == 12 && model.PreferredUnit != null)
                {
                    // Width and Length are stored as strings through SetProperty; the cast
                    // requires the preferred unit to be a ForcePlateUnit.
                    data.SetProperty("Width", ((ForcePlateUnit)model.PreferredUnit).Width.ToString());
                    data.SetProperty("Length", ((ForcePlateUnit)model.PreferredUnit).Length.ToString());
                }
                Data.Add(data);
                IoC.Get<ILogger>().Info($"[TestBase] > Adding DATA object for>{model.PreferredSensor.Unit.Name} ");
            }
            // The Contains checks keep one entry per sensor and per unit even when several
            // template units share the same preferred sensor or unit.
            if (!Sensors.Contains(model.PreferredSensor)) Sensors.Add(model.PreferredSensor);
            if (!Units.Contains(model.PreferredSensor.Unit)) Units.Add(model.PreferredSensor.Unit);
        }
        // Each combined unit type gets one MultiTestData. Its DataStructure is copied from the
        // combined type's preferred sensor, which must be a SoftSensor for the cast to succeed.
        if (ProtocolStep.Template.CombinedUnitTypes.Any())
        {
            foreach (var model in ProtocolStep.Template.CombinedUnitTypes)
            {
                if(Data.Count(x => x is MultiTestData && (x as MultiTestData).CombinedTemplateUnit == model) == 0)
                {
                    var data = new MultiTestData(this, model);
                    data.DataStructure = ((SoftSensor)(model.PreferredSensor)).SensorsDataStructure;
                    Data.Add(data);
                }
                switch (model.CombinedUnitType.CombinedUnitTypeId)
                {
                    case 1: //Force combined
                        model.TemplateUnits.Select(unitType => (ForceSensor)unitType.PreferredSensor).ToList();
                        var sensor = model.PreferredSensor;
                        if (!Sensors.Contains(sensor)) Sensors.Add(sensor);
                        break;
                    case 2: //ForcePlate combined
                        model.TemplateUnits.Select(unitType => (ForcePlateSensor)unitType.PreferredSensor).ToList();
                        var sensor2 = model.PreferredSensor;
                        if (!Sensors.Contains(sensor2)) Sensors.Add(sensor2);
                        break;
                    case 3: //ForcePole sensor
                        //For each different forcepole type should be added since, this sensor consists of different forceplates
                        var sensor3 = (ForcePoleSensor)model.PreferredSensor;
                        sensor3.AddRemoveSensors(model.TemplateUnits.Select(unitType => (unitType.PreferredSensor, unitType.CalculationId)).ToList());
                        if (!Sensors.Contains(sensor3)) Sensors.Add(sensor3);
                        //to be used to calculate forcepole
                        sensor3.Initialize();
                        sensor3.UpdateUnitParameters(Recording.On, TransferRate.Full);
                        break;
                }
            }
        }

        // Example: two plain sensors, one online and one out of range, plus a TriggerSensor and a
        // SoftSensor, give TriggerInvolved true and _sensorsInvolved 1. _outOfRangeAtStartList
        // then holds the out-of-range sensor. StartSprintSensor is left out of the involved count
        // but not out of the out-of-range list.
        TriggerInvolved = Sensors.Count(t => t is TriggerSensor || t is StartSprintSensor) > 0;
        _sensorsInvolved = Sensors.Count(t => !(t is SoftSensor)
                                           && !(t is TriggerSensor)
                                           && !(t is StartSprintSensor)
                                           && !t.Unit.Status.HasFlag(UnitStatus.OutOfRange));
        //Add list before start
        _outOfRangeAtStartList = Sensors.Where(t => !(t is SoftSensor)
                                           && !(t is TriggerSensor)
                                           && t.Unit.Status.HasFlag(UnitStatus.OutOfRange)).ToList();
        //stop read action in RF HUB units
        if (IoC.Get<INetProxy>().Units != null)
        {
            // RF hub hosts get AutoSend with WirelessMode.Skip before streaming begins. ToList
            // takes a snapshot of the proxy's list before the requests go out.
            foreach (var u in IoC.Get<INetProxy>().Units.Where(t => t is RfHost).ToList())
            {
                u.RequestData(TransmitMode.AutoSend, WirelessMode.Skip, u.DefaultTransferRate, u.DefaultRecording);
            }
        }
        return StartTest();
    }

    public virtual TestStartResult StartTest()
    {
        Finished = false;
        _ = ProtocolStep.Template.Condition.TestConditionId;

        // Running is set before the background task starts, so StartTest returns NoError at once
        // while sensors may still be attaching. Callers cannot rely on units streaming when this
        // returns.
        Running = true;
        CanChangeOffset = true;
        ProtocolStep.Template.LastUsed = DateTime.Now;

        IMessage message = new MessageForMlSocket(MessageActions.ClearQueue);
        EventAggregator.PublishOnUIThreadAsync(message);

        Task.Factory.StartNew(() =>
        {
            //we should attach sensor before because TestType init uses it.
            foreach (var sensor in Sensors)
            {
                // Soft sensors receive both the test-level Attach and their own Attach.
                Attach(sensor);
                if (sensor is SoftSensor)
                    ((sensor as SoftSensor)).Attach();
            }

            // Only wired units are started here, each with its own default transfer rate and
            // recording setting, and each is marked InUse. Wireless units get no start request
            // from this method.
            foreach (var unit in Units.Where(t => !t.IsWireless).ToList())
            {
                //check serial port line
                unit.RequestData(TransmitMode.AutoSend, WirelessMode.Start, unit.DefaultTransferRate,
                    unit.DefaultRecording);
                unit.InUse = true;
            }
            // _pcTestStarTime is set on the background thread after all start requests, so it lags
            // the Start call. Stop sets _pcTestEndTime on entry.
            _pcTestStarTime = DateTime.Now;
        }
        );
        return TestStartResult.NoError;
    }

    /// <summary>
    /// Stops a test that is still running once its stop conditions are met; a test already stopped
    /// is left as it is.
    /// </summary>
    public virtual async Task ConditionalStop()
    {
        if (Running)
            await Stop();
    }

    public virtual void StartImportData()
    {

    }

    public virtual void StopImportData()
    {

    }

    public virtual async Task Stop(bool silentStop = false)
    {
        //If the test is explicitly stopped, Running flag should be false
        if (!Running)
            return;

        // The early return above makes a second Stop call, or a Stop on a test that never ran, do
        // nothing.
        _pcTestEndTime = DateTime.Now;
        IoC.Get<ILogger>().InfoFormat("TestBase STOP --- 1");

        // DetectTestEndTime runs only in Evaluation running mode and is awaited before activities
        // are stopped.
        if (IoC.Get<INetProxy>().RunningMode == ApplicationRunningMode.Evaluation)
        {
            await DetectTestEndTime();
        }

        IoC.Get<ILogger>().InfoFormat("TestBase STOP --- 4");
        // Everything after this line runs only once StopAllActivities has completed.
        await StopAllActivities(true);

        // EndTimestampUpdated is a nullable flag; when it is null or false, _lastTimestamp keeps
        // the value it already had.
        if (_dsu != null && _dsu.EndTimestampUpdated != null && _dsu.EndTimestampUpdated.Value)
        {
            //last timestamp is not base on the time difference
            //we have to find the last block in the unit data container and use that timestamp as our last one
            _lastTimestamp = _dsu.TestEndTimestamp;
        }

        // Isometric strength tests skip the data range detection and the gap search.
        if (!(this is IsometricStrengthTest))
        {
            var detectedInfo = GetUnitDataRange();
            FindUnitDataGaps(detectedInfo, null);
        }

        if (TestType.TestTypeId == TypeOfTest.RawDataTest || TestType.TestTypeId == TypeOfTest.PvmTest)
        {
            //wait 5 seconds for end test to be processed
            Timer timer = new Timer();
            timer.Interval = 5000;
            timer.AutoReset = false;
            // Offset recovery runs only when at least one unit is neither a trigger nor a tapping
            // pad.
            if (Units.Any(t => !(t is TriggerUnit) && !(t is TappingPadUnit)))
            {
                //if the sensors are not the same amount as the test data we have to go into recovery mode
                if (Sensors.Count != _offsetTable.Rows.Count && _offsetTable.Rows.Count > 0)
                {
                    //As a recovery mode let's take the max timestamp
                    var maxtimestamp = _offsetTable.AsEnumerable()
                        .Where(row => !(row["Sensor"] is TriggerSensor) && !(row["Sensor"] is TappingPadSensor))
                        .Max(row => row["Offset"]);
                    //recover value
                    TimestampOffset = (int)maxtimestamp;
                    FirstTimeStamp = TimestampOffset;
                    if (_dsu != null)
                        Logger.Debug("Dsu timestamp is " + _dsu.Timestamp);
                    Logger.Debug("Prefered timestamp is " + TimestampOffset);
                }
                //find first wireless block packets and pick that as offset as well
                var wirelessUnit = Units.Where(t => t.IsWireless && !(t is PvmUnit) && t.Status.HasFlag(UnitStatus.Online)).Cast<Ml6>().ToList();
                if (wirelessUnit.Count > 0)
                {
                    var firstBlock = wirelessUnit.Max(t => t.FirstBlockTimestamp);
                    Logger.Debug("First block timestamp is " + firstBlock);
                    // TimestampOffset can only move up here, to the latest first-block timestamp
                    // among those units. Example: offset 340 with first blocks 200 and 500 gives
                    // 500, while first blocks up to 300 leave it at 340.
                    TimestampOffset = TimestampOffset < firstBlock ? firstBlock : TimestampOffset;
                    Logger.Debug("Wireless timestamp is " + TimestampOffset);
                }
            }
        }

    }

    /// <summary>
    /// The base implementation always reports success.
    /// </summary>
    public virtual bool FinalizeTest()
    {
        return true;
    }

    #endregion
    public virtual void Pause(bool onlyTestPause = true)
    {
        // With onlyTestPause false and a speed sensor present, pausing goes through the speed unit
        // first. It then calls Pause() with the default true, which detaches the sensors and sets
        // the status.
        if (!onlyTestPause) //when the just test is paused we shouldn't pause sensors and everything else
        {
            if (Sensors.Any(t => t is DynaSpeedSensor))
            {
                var dfgUnit = Sensors.First(t => t is DynaSpeedSensor).Unit as DynaSpeedUnit;
                // If the unit is not yet paused, a one-shot handler waits for SetupOk or
                // SetupFailed and removes itself on either one. It pauses the test only on
                // SetupOk, so on SetupFailed the test stays as it was. If the unit is already
                // paused, the test is paused directly.
                if (dfgUnit.DynaStatus.GetStatus(DfgStatus.DfgStatusType.RaspberryStatus,
                        DfgStatus.Raspberry.Pause) !=
                    1)
                {
                    //testTime wait for result
                    PropertyChangedEventHandler handlerStart = null;
                    handlerStart = (s, e) =>
                    {
                        if (e.PropertyName != nameof(dfgUnit.SetupOk) && e.PropertyName != nameof(dfgUnit.SetupFailed))
                            return;
                        dfgUnit.PropertyChanged -= handlerStart;
                        if (e.PropertyName == nameof(dfgUnit.SetupOk))
                        {
                            Pause();
                            ChangeCustomStatus(null, null, TestViewLedColors.NoChange, "Wait");
                        }
                    };
                    dfgUnit.PropertyChanged -= handlerStart;
                    dfgUnit.PropertyChanged += handlerStart;
                    dfgUnit.PauseUnit();
                }
                else
                    Pause();
                return; //since sensors are already attached and we just should handle sofsensor also for dfg
            }
        }

        // Pausing clears _ignoreTestStatusChange whenever IgnoreTestStatusChange reads true.
        if (IgnoreTestStatusChange)
            _ignoreTestStatusChange = false;

        if (Sensors != null)
        {
            IoC.Get<ILogger>().Info($"DST Paused");
            foreach (var sensor in Sensors)
            {
                Detach(sensor);
            }
        }

        // Sensors are detached even when the test is already paused. The early return stops
        // _previouseStatus from being overwritten with Paused, so UnPause restores the status from
        // before the first pause.
        if (TestStatus == TestStatuses.Paused)
            return;
        _previouseStatus = TestStatus;
        ChangeTestStatus(TestStatuses.Paused);
    }

    public virtual void UnPause(bool onlyTestPause = true)
    {
        // Mirrors Pause: when the speed unit reports its pause state, resuming goes through
        // ResumeUnit first. Otherwise the plain UnPause is called at once.
        if (!onlyTestPause && Sensors != null)
        {
            if (Sensors.Any(t => t is DynaSpeedSensor))
            {
                var dfgUnit = Sensors.First(t => t is DynaSpeedSensor).Unit as DynaSpeedUnit;
                if (dfgUnit.DynaStatus.GetStatus(DfgStatus.DfgStatusType.RaspberryStatus,
                        DfgStatus.Raspberry.Pause) ==
                    1)
                {
                    // The status is Custom while the speed unit resumes. On SetupOk the handler
                    // calls UnPause(), which reattaches the sensors and restores the saved status;
                    // on SetupFailed the status stays Custom.
                    ChangeTestStatus(TestStatuses.Custom);
                    //testTime wait for result
                    PropertyChangedEventHandler handlerStart = null;
                    handlerStart = (s, e) =>
                    {
                        if (e.PropertyName != nameof(dfgUnit.SetupOk) && e.PropertyName != nameof(dfgUnit.SetupFailed))
                            return;
                        dfgUnit.PropertyChanged -= handlerStart;
                        if (e.PropertyName == nameof(dfgUnit.SetupOk))
                        {
                            UnPause();
                            ChangeCustomStatus(null, null, TestViewLedColors.NoChange, "Wait");
                        }
                    };
                    dfgUnit.PropertyChanged -= handlerStart;
                    dfgUnit.PropertyChanged += handlerStart;
                    dfgUnit.ResumeUnit();
                }
                else
                    UnPause();
                return; //since sensors are already attached and we just should handle sofsensor also for dfg
            }
        }

        // Sensors stay detached when the status saved at pause was OnHold, although the status is
        // still restored to OnHold below.
        if (_previouseStatus != TestStatuses.OnHold)
        {
            IoC.Get<ILogger>().Info($"DST Unpaused");
            if (Sensors != null)
            {
                foreach (var sensor in Sensors)
                {
                    Attach(sensor);
                }
            }
        }

        ChangeTestStatus(_previouseStatus);
        // A test whose restored status is Finished is not marked running again.
        if(TestStatus != TestStatuses.Finished)
            Running = true;
    }
    
}
