/*
 * Aligns the time base of incoming sensor data with the central unit, logs the end-of-test
 * timestamp, picks the biometric values used for a test and opens a data channel per sensor.
 * DetectOffset runs under _detectOffsetLock, so first-data events from several sensors are handled
 * one at a time. It stores each sensor's first timestamp in _offsetTable until every involved
 * sensor has reported, then checks them against a reference and raises UnsyncedSensorDetected.
 * Once _timeset is true, later calls return early. RegisterConstantInfo reads Person's biometrics
 * for the Taken date, and SetupCommunication starts a background reader for a sensor before
 * handing that sensor the channel.
 */
using Caliburn.Micro;
using Castle.Core.Logging;
using NHibernate.Util;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Common.Extensions;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Events.EventArgs;
using DataReceivedEventArgs = Privivia.ObdeRex.Domain.Entities.Events.EventArgs.DataReceivedEventArgs;
using Privivia.ObdeRex.Domain.Entities.Messages;
using Privivia.ObdeRex.Domain.Entities.Protocol;
using Privivia.ObdeRex.Domain.Entities.Sensors;
using Privivia.ObdeRex.Domain.Entities.Shared;
using static Privivia.ObdeRex.Domain.Entities.Shared.CommonStructures;
using static Privivia.ObdeRex.Domain.Entities.Shared.Constants;
using Privivia.ObdeRex.Domain.Entities.Units;
using Privivia.ObdeRex.Domain.Interfaces.Common;
using Privivia.ObdeRex.Domain.Interfaces.Person;
using Privivia.ObdeRex.Domain.Interfaces.Repository;
using Privivia.ObdeRex.Domain.Interfaces.Report;
using Privivia.ObdeRex.Domain.Interfaces.Sensors;
using Privivia.ObdeRex.Domain.Interfaces.Shared;
using Privivia.ObdeRex.Domain.Interfaces.System;
using Privivia.ObdeRex.Domain.Interfaces.TestResults;
using Privivia.ObdeRex.Domain.Interfaces.Tests;
using Privivia.ObdeRex.Domain.Interfaces.Units;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;

namespace Privivia.ObdeRex.Domain.Entities.Tests
{
    public partial class TestBase: ITestBase, IResultsSource, ICloneable, global::System.ComponentModel.INotifyPropertyChanged, IExportable, IReportDataContainer
    {
        #region Private methods

        /// <summary>
        /// Detects offset
        /// </summary>
        /// <param name="eventArgs">event message from sensor</param>
        private async Task DetectOffset(DataReceivedEventArgs eventArgs)
        {
            // Callers queue here one by one; the finally block always releases the lock, so every
            // early return below still frees it.
            await _detectOffsetLock.WaitAsync();

            try
            {
                //If timestamp is already set return and avoid unnecessary processing
                if (_timeset)
                {
                    //If we have sdi we update timestampoffset
                    //It is done in that way, because it receives data prior to any other sensor,
                    //but in some cases it is even before dsu is ready to take a test
                    if (_dsu is Sdi && TimestampOffset == 0)
                    {
                        // Only while TimestampOffset is still zero does an Sdi unit's sample
                        // replace it; Data[0] carries the sample's timestamp.
                        TimestampOffset = (int)eventArgs.Data[0];
                    }
                
                    // Once the time base is set, every call ends here whatever the sensor.
                    return;
                }

                //Get current sensors timestamp
                var timestamp = (int)eventArgs.Data[0];

                if (Offline)
                {
                    // Offline, the first sample's timestamp becomes the offset directly, with no
                    // comparison between sensors.
                    TimestampOffset = timestamp;
                    _timeset = true;
                    _outOfRangeAtStartList.Clear();
                    return;
                }

                //If sensor involved is trigger and first event is coming from trigger we return
                if (TriggerInvolved && (eventArgs.Sensor is TriggerSensor || eventArgs.Sensor is StartSprintSensor))
                    return;

                // Sensors already listed as out of range at start never take part in offset
                // detection.
                if (_outOfRangeAtStartList.Contains(eventArgs.Sensor))
                    return;

                // This branch runs only when RunningMode is the enum's default value.
                if (IoC.Get<INetProxy>().RunningMode == default(ApplicationRunningMode))
                {
                    if (_dsu == null)
                        return;

                    if (!_dsuTsUpdated)
                    {
                        // Asks the unit for its timestamp, then polls every 50 ms until
                        // TimestampUpdated is set or 150 s pass.
                        _dsu.GetStatus(sendStatus: true, resetTimeStamp: false);

                        using (var timeoutCts = new CancellationTokenSource(TimeSpan.FromSeconds(150)))
                        {
                            while (!_dsu.TimestampUpdated && !timeoutCts.IsCancellationRequested)
                            {
                                await Task.Delay(50);
                            }

                            // Setting this flag makes later calls skip the unit request and go
                            // straight to the offset table below.
                            _dsuTsUpdated = true;
                        
                            var dsuTimeStamp = _dsu.Timestamp;
                            // Rounds up to the next multiple of 10: 1234 % 10 = 4, so 6 is added
                            // and 1240 results; 1230 stays as is.
                            if (dsuTimeStamp % 10 != 0)
                            {
                                dsuTimeStamp += (10 - dsuTimeStamp % 10);
                            }
                            TimestampOffset = dsuTimeStamp;
                            _settingupOffset = false;
                            // This path returns without setting _timeset, so the next first-data
                            // events still run the table comparison.
                            return;
                        }
                    }
                }

                // Takes a snapshot of the table under the lock, so the checks below don't hold the
                // lock.
                var offsets = new List<(ISensor sensor, int offset)>();

                lock (_offsetTable)
                {
                    foreach (var row in _offsetTable.Rows.Cast<DataRow>())
                    {
                        offsets.Add(((ISensor)row["Sensor"], (int)row["Offset"]));
                    }
                }

                // A sensor with no row yet gets one holding its first timestamp; the snapshot was
                // taken before this insert.
                if (offsets.All(o => o.Item1 != eventArgs.Sensor))
                {
                    lock (_offsetTable)
                    {
                        var newRow = _offsetTable.NewRow();
                        newRow["Sensor"] = eventArgs.Sensor;
                        newRow["Offset"] = timestamp;
                        _offsetTable.Rows.Add(newRow);
                    }

                    await EventAggregator.PublishOnUIThreadAsync(new MessageForTestDebugger(MessageActions.TestDebug, "First data from : " + eventArgs.Sensor.Name));
                }

                // The snapshot lacks the current sensor, hence the +1: with three sensors
                // involved, the third call sees two rows, 2 + 1 = 3, and goes on, while the first
                // two calls return here.
                if (_sensorsInvolved != offsets.Count + 1)
                {
                    _settingupOffset = false;
                    return;
                }

                int ts;

                if (IoC.Get<INetProxy>().RunningMode == ApplicationRunningMode.SingleSensorMode)
                {
                    // In single-sensor mode the reference is the earliest first timestamp among
                    // the recorded sensors.
                    ts = offsets.Count == 0 ? timestamp : offsets.Min(x => x.offset);
                }
                else
                {
                    // Otherwise the unit's timestamp, rounded up to a multiple of 10 and then
                    // raised by 50, is the reference: 1234 becomes 1240, then 1290.
                    ts = _dsu.Timestamp;

                    if (ts % 10 != 0)
                    {
                        ts += (10 - ts % 10);
                    }

                    ts += 50;
                }

                const int error = 5000;

                // Any sensor whose first timestamp differs from the reference by more than 5000 is
                // flagged by its Unit, each unit once: with reference 1290, an offset of 7000
                // differs by 5710 and is flagged.
                var syncedSensorsError = offsets.Where(x => Math.Abs(x.offset - ts) > error).Select(x => x.sensor.Unit).Distinct().ToList();

                if (syncedSensorsError.Any())
                {
                    IoC.Get<ILogger>().Warn("Synchronization error detected");
                    UnsyncedSensorDetected?.Invoke(syncedSensorsError);
                }
                else
                {
                    // Invoking with null tells listeners that no unit is out of sync.
                    UnsyncedSensorDetected?.Invoke(null);
                }

                // FirstTimeStamp copies the current TimestampOffset; the reference ts serves only
                // the sync check.
                FirstTimeStamp = TimestampOffset;
                _timeset = true;

                lock (_offsetTable)
                {
                    // Clearing the rows leaves the table empty for the next detection.
                    _offsetTable.Clear();
                }
            }
            finally
            {
                // Runs on every exit path, including the early returns and any exception.
                _settingupOffset = false;
                _detectOffsetLock.Release();
            }
        }
        

        /// <summary>
        /// Asks the unit for its status and polls every 50 ms for at most 200 ms until
        /// EndTimestampUpdated is true, then logs the end timestamp if it arrived. A timeout that
        /// cancels Task.Delay is caught as OperationCanceledException and any other exception is
        /// logged too, so the method never throws.
        /// </summary>
        private async Task DetectTestEndTime()
        {
            var log = IoC.Get<ILogger>();
            log.InfoFormat("[TestBase] > TestBase STOP --- 2");
            try
            {
                if (_dsu == null)
                {
                    return;
                }

                _dsu.GetStatus(sendStatus: true, resetTimeStamp: false);

                using var cts = new CancellationTokenSource(TimeSpan.FromMilliseconds(200));

                    while ((!_dsu.EndTimestampUpdated.HasValue || !_dsu.EndTimestampUpdated.Value) && !cts.IsCancellationRequested)
                    {
                        await Task.Delay(50, cts.Token);
                    }

                
                log.InfoFormat("[TestBase] > TestBase STOP --- 3");

                // GetValueOrDefault treats a null flag as false, so nothing is logged then.
                if (_dsu.EndTimestampUpdated.GetValueOrDefault())
                {
                    log.Info($"[TestBase] > End test timestamp from dsu {_dsu.TestEndTimestamp}");
                }
               
            }
            catch (OperationCanceledException)
            {
                log.Warn("[TestBase] > Timeout in DetectTestEndTime");
            }
            catch (Exception ex)
            {
                log.Warn($"[TestBase] > Exception in DetectTestEndTime: {ex}");
            }
        }

        /// <summary>
        /// Age counts full years up to Taken: a year difference of 24 with birth month 6 day 15 and
        /// test month 6 day 10 gives 23, since the birthday has not come yet.
        /// </summary>
        private int PersonAgeOnTaken()
        {
            var birthday = Person.BirthDate;
            var age = Taken.Year - birthday.Year;
            if (Taken.Month < birthday.Month || (Taken.Month == birthday.Month && Taken.Day < birthday.Day))
                age--;
            return age;
        }

        /// <summary>
        /// Registers constant info (Height, weight, birthdate)
        /// Method determines what should be used as constant info, info from device, info from database, or smth else
        /// </summary>
        /// <returns>metadata</returns>
        private (bool flag, int eventCode) RegisterConstantInfo(bool checkBiometricsDate = false)
        {
            // Success with code 0 unless a branch below returns or sets a failure pair of false
            // and an error code.
            var response = (true, 0);

            //If no measurement date (used by refitting tests mostly) use info from person profile
            if (checkBiometricsDate == false)
            {
                // Without the date check, the profile's current values are used as they stand.
                PersonAge = Person.Age;
                UsedWeight = (float)Person.CurrentWeight;
                UsedHeight = (float)Person.CurrentHeight;
                PersonVelOn20M = (float)Person.MaxVelOn20M;
            }
            //If it is a new test we have to make sure that we have a biometric either on test taken date on for smth older, otherwise if date of testing is after the last
            //biometric records we have to copy last biometric to test taking date
            else
            {
                // Picks the last record dated on or before Taken; with the list in date order, as
                // the sort below keeps it, this is the most recent one.
                var measurementDateBiometric = Person.Biometrics.LastOrDefault(a => a.DateAndTime <= Taken);

                if (measurementDateBiometric != null)
                {
                    // A missing weight or height returns its error code at once, so the remaining
                    // values are not set; on a missing height the weight is already assigned.
                    if (measurementDateBiometric.Weight.HasValue)
                    { UsedWeight = measurementDateBiometric.Weight ?? 0; }
                    else
                    { return (false, (int)ExceptionErrorCodes.WeightNotExist); }

                    if (measurementDateBiometric.Height.HasValue)
                    { UsedHeight = measurementDateBiometric.Height ?? 0; }
                    else
                    { return (false, (int)ExceptionErrorCodes.HeightNotExist); }

                    PersonVelOn20M = (float)Person.MaxVelOn20M;
                    PersonAge = PersonAgeOnTaken();

                }
                else
                {

                    // With no record on or before Taken, the first later record is copied and
                    // dated Taken; the response stays (true, 0) on this path.
                    var futureBiometric = Person.Biometrics.FirstOrDefault(a => a.DateAndTime > Taken);

                    if (futureBiometric != null)
                    {

                        var copiedBio = futureBiometric.Copy();
                        copiedBio.DateAndTime = Taken;
                        Person.Biometrics.Add(copiedBio);

                        UsedWeight = copiedBio.Weight ?? 0;
                        UsedHeight = copiedBio.Height ?? 0;
                        PersonVelOn20M = (float)Person.MaxVelOn20M;
                        PersonAge = PersonAgeOnTaken();

                        // Sorting by date and re-adding keeps the same collection instance in date
                        // order before Person is persisted.
                        var sortedList = Person.Biometrics.OrderBy(a => a.DateAndTime).ToList();
                        Person.Biometrics.Clear();
                        foreach (var item in sortedList)
                        {
                            Person.Biometrics.Add(item);
                        }
                        IoC.Get<IAppDataManager>().Persist(Person);
                    }
                    else
                    { response = (false, (int)ExceptionErrorCodes.BiometricsNotExist); }
                }
            }
           

            return response;
           
        }

        #endregion
        #region Protected members

        /// <summary>
        /// Static, so one lock object is shared by every TestBase instance.
        /// </summary>
        protected internal static object _myLock = new object();
        protected static object _dataFetchLock = new object();

        /// <summary>
        /// Static 200 ms timer shared by all instances; with AutoReset false it fires once per
        /// start.
        /// </summary>
        [NonSerialized]
        private static global::System.Timers.Timer _wdtTimer = new global::System.Timers.Timer(200) { AutoReset = false };

        /// <summary>
        /// Opens transferring channel for current sensor
        /// </summary>
        /// <param name="sensor">sensor for data transferring</param>
        private void SetupCommunication(ISensor sensor)
        {
            // A null sensor gets no channel.
            if (sensor == null)
                return;

            var ch = Channel.CreateUnbounded<RoutingDataContainer>();
            var activateTimer = true;
            // Only one sensor per unit drives the transfer timer: if another sensor on the same
            // unit already has it active, this sensor's processing starts with false.
            if (sensor
                .Unit.Sensors
                .Where(s => s != sensor)
                .Any(s => s.TransferTimerActivated))
            {
                activateTimer = false;
            }

            // The reader loop starts on the thread pool before the channel is handed to the
            // sensor, so data written after AddComChannel already has a consumer; the task is not
            // awaited, so its exceptions are not seen here.
            _ = Task.Run(async () => await ProcessReceivedData(sensor, ch.Reader, activateTimer));

            //Starts channel
            sensor.AddComChannel(ch);
            // The transfer start timeout restarts each time a sensor's channel is opened.
            _transferStartTimeOutTimer.Reset();
        }
        #endregion
    }
}
