/*
 * Persists, deletes and tears down one recorded test, and keeps its free-form settings in a single
 * pipe-delimited string of key=value pairs. SaveAll writes the test before its sensor data and
 * trims raw samples that fall before the timestamp offset. Delete removes the data rows with raw
 * SQL before it removes the test, then updates the template. StopAllActivities, ResetUnits and
 * Destroy release the measurement units and sensors in stages: StopAllActivities detaches sensors
 * but keeps them listed, and Destroy also clears every collection and sets the status to
 * NotAvailable. Several methods resolve IAppDataManager and ILogger through IoC on each call.
 */
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.Globalization;
using Caliburn.Micro;
using Castle.Core.Logging;
using System.ComponentModel;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Events.EventArgs;
using Privivia.ObdeRex.Domain.Entities.Protocol;
using Privivia.ObdeRex.Domain.Entities.Sensors;
using Privivia.ObdeRex.Domain.Entities.Sensors.SoftSensors;
using Privivia.ObdeRex.Domain.Entities.Shared;
using Privivia.ObdeRex.Domain.Entities.System;
using Privivia.ObdeRex.Domain.Entities.Template;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Entities.Units;
using Privivia.ObdeRex.Domain.Interfaces.Protocol;
using Privivia.ObdeRex.Domain.Interfaces.Report;
using Privivia.ObdeRex.Domain.Interfaces.Repository;
using Privivia.ObdeRex.Domain.Interfaces.Sensors;
using Privivia.ObdeRex.Domain.Interfaces.System;
using Privivia.ObdeRex.Domain.Interfaces.Tests;
using Privivia.ObdeRex.Domain.Interfaces.TestResults;
using Privivia.ObdeRex.Domain.Interfaces.Units;
using Privivia.ObdeRex.Domain.Services.Tools;
using NHibernate;
using NHibernate.Linq;
using System.Text;

namespace Privivia.ObdeRex.Domain.Entities.Tests
{
    public partial class TestBase : ITestBase, IResultsSource, ICloneable, INotifyPropertyChanged, IExportable, IReportDataContainer
    {
        /// <summary>
        /// Saves this test including the test data and its offset
        /// </summary>
        /// <returns>Whether the test and its data were successfullt persisted to the database</returns>
        public virtual bool SaveAll(bool overrideDal = false)
        {
            //Fix TestTemplate dates
            ProtocolStep.Template.LastUsed = Taken;

            //Fix Protocol dates
            ProtocolStep.Protocol.LastUsed = Taken;

            //Mark objects as having tests
            ProtocolStep.Template.HasTests = true;
            // The template and protocol are only changed in memory here; they are not persisted
            // explicitly in this method.
            ProtocolStep.Protocol.HasTests = true;

            // The method returns false only when the normal save path fails; failures on the
            // emergency path are not reported.
            bool result = true;

            var success = true;
            var message = "";

            // On the emergency path the test is written through NHibernateHelper.EmergencySave
            // instead of the app data manager, and any data save failure later in the loop is
            // ignored.
            if (overrideDal)
            {
                //We set the ID to 0 because we want a new instance in the database.
                TestId = 0;

                NHibernateHelper.EmergencySave(this);
            } else if (!IoC.Get<IAppDataManager>().Persist(this))
            {
                success = false;
                message = "TestBase test failed to save.";
            }

            // Test data is saved only after the test row succeeds, so data rows are never written
            // for a test that failed to persist.
            if (success)
            {
                //Proceed to save all test data objects with data
                foreach (var data in Data.Where(t => t.RawData.Count > 0))
                {
                    // Only raw-data and PVM tests lose their early samples. For example, with
                    // TimestampOffset 500 and raw keys 100, 300 and 600, keys 100 and 300 are
                    // logged (last 300) and removed, and 600 is kept.
                    if (TestType.TestTypeId == TypeOfTest.RawDataTest || TestType.TestTypeId == TypeOfTest.PvmTest)
                    {
                        // The raw data collection is locked through its SyncRoot so other threads
                        // using the same lock cannot change it while the early samples are
                        // collected and removed.
                        lock (((ICollection)data.RawData).SyncRoot)
                        {
                            // Guard:Only Raw data tests and PVM test should remove the offsets (SAVE02)
                            // Create a list of timestamps below the offset
                            var offsetRawEntries = data.RawData
                                .Where(t => t.Key < TimestampOffset)
                                .ToList();

                            // Logs the largest removed timestamp only when something will actually
                            // be removed, because Max would throw on an empty list.
                            if (offsetRawEntries.Any())
                            {
                                IoC.Get<ILogger>().Info($"Last timestamp for {data.SensorName} is {offsetRawEntries.Max(t => t.Key)}");
                            }
                            // Remove each data below
                            foreach (var timestamp in offsetRawEntries)
                            {
                                data.RawData.Remove(timestamp.Key);
                            }
                        }
                    }

                    // In the emergency case the return value of the data save is discarded, so
                    // every data item is attempted.
                    if (overrideDal)
                    {
                        // Save the data in an "Emergency state"
                        data.SaveAll(overrideDal);
                    }                
                    else if (!data.SaveAll())
                    {
                        success = false;
                        message = "TestBase test data failed to save.";
                        // The first data item that fails ends the loop, and the items after it are
                        // not saved.
                        break;
                    }
                }
            }

            if (!success)
            {
                IoC.Get<ILogger>().Warn("Test save doesn't succeed. " + message);
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Calculates Time Segments based on Results
        /// </summary>
        /// <remarks>The results should be correctly calculated before invoking this method.</remarks>
        public virtual void CalculateTimeSegments()
        {
            // Time segments are based on the results start and end time range.
            if (Results.Any())
            {
                // Appends one pair spanning the earliest result start to the latest result end.
                // For example, results 2–5 and 4–9 add [2, 9]. Each call adds another pair, and
                // nothing is added when there are no results.
                TimestampSegments.Add(new[]
                {
                    Results.Min(r => r.Start),
                    Results.Max(r => r.End)
                });
            }
        }

        /// <summary>
        /// Calculates test results.
        /// </summary>
        /// <remarks>Subclasses should always call the base class first.</remarks>
        public virtual void CalculateResults()
        {
            //Nothing here for now
        }
        /// <summary>
        /// Deletes this test from collection and database.
        /// </summary>
        public virtual void Delete()
        {
            //We need to delete test data with SQL first since it will be orphaned once deleting this test from database.
            LittleEndianGuidConverter converter = new LittleEndianGuidConverter();
            // The converter turns TestId into the Guid form that the SQL below compares through
            // Firebird's CHAR_TO_UUID.
            Guid testId = (Guid)converter.Convert(TestId, null, null, null);

            // The data rows are deleted and committed in their own session and transaction, before
            // and apart from the deletion of the test itself.
            using (ISession session = NHibernateHelper.GetSession())
            {
                using (ITransaction transaction = session.BeginTransaction())
                {
                    string jpqlLike = "DELETE FROM TestData WHERE TEST=CHAR_TO_UUID(:testId)";
                    IQuery q = session.CreateSQLQuery(jpqlLike);
                    q.SetParameter("testId", testId.ToString());
                    q.ExecuteUpdate();

                    transaction.Commit();
                }

                session.Close();
            }

            // The test entity is deleted only after its data rows are gone.
            IoC.Get<IAppDataManager>().Delete(this);

            //Check if this the only test of the template
            var otherTestsFromTemplate = IoC.Get<IAppDataManager>().GetAllTests<IProtocolStep>(
                RepAccessOptions.ByProtocolStep, new List<IProtocolStep> { ProtocolStep });

            var testTemplate = ProtocolStep.Template;
            // HasTests is set from the lookup of tests for this protocol step. When it is false,
            // LastUsed is set to DateTime.MinValue.
            testTemplate.HasTests = otherTestsFromTemplate != null;

            if (!testTemplate.HasTests)
            {
                testTemplate.LastUsed = DateTime.MinValue;
            }

            // The updated template is persisted, and Notify is then called on it.
            IoC.Get<IAppDataManager>().Persist(ProtocolStep.Template);

            ProtocolStep.Template.Notify();
        }

        /// <summary>
        /// Return whether an MVC of this test can change load within the same session.
        /// </summary>
        /// <returns></returns>
        public virtual bool CanChangeLoad()
        {
            return false;
        }

        /// <summary>
        /// Removes the items from results and data that are indicated with clear data type.
        /// </summary>
        /// <param name="clearData"></param>
        /// <param name="items"></param>
        public virtual void Clear(ClearDataType clearData, List<ITestResult> items)
        {
            // RemoveAll clears every result and every sensor's raw samples. SelectedItems and
            // LastItem both remove exactly the items passed in. Any other value changes nothing.
            switch (clearData)
            {
                case ClearDataType.RemoveAll:
                    Results.Clear();
                    foreach (var data in Data)
                    {
                        data.RawData.Clear();
                    }
                    break;
                case ClearDataType.SelectedItems:
                case ClearDataType.LastItem:
                    // A null or empty item list leaves the results unchanged.
                    if (items != null && items.Any())
                    {
                        foreach (var item in items)
                            Results.Remove(item);
                    }
                    break;
                default:
                    return;
            }
        }

        /// <summary>
        /// Migrates the result. Concrete implementations should concern with correcting type mismatch from one test type to another.
        /// </summary>
        /// <param name="result">The result.</param>
        public virtual void MigrateResult(ITestResult result)
        {
            // No base functionality was required.
        }

        /// <summary>
        /// Clears Properties list.
        /// </summary>
        public void ClearProperties()
        {
            Properties = null;
        }

        /// <summary>
        /// Clears the properties specified.
        /// </summary>
        /// <param name="properties">The properties.</param>
        public void ClearProperties(IEnumerable<string> properties)
        {
            // The sequence is materialised once so that the emptiness check and the loop do not
            // enumerate it twice.
            var propertyList = properties as IList<string> ?? properties?.ToList();
            if (properties == null || !propertyList.Any())
            {
                return;
            }

            foreach (var property in propertyList)
            {
                RemoveProperty(property);
            }
        }

        /// <summary>
        /// Stores entries as "key=value" joined by '|', for example "a=1|b=2". An existing key has
        /// only its value replaced, and a new key is appended.
        /// </summary>
        public void SetProperty(string key, string value)
        {
            string separator = '|'.ToString(CultureInfo.InvariantCulture);
            string innerSeparator = '='.ToString(CultureInfo.InvariantCulture);

            // When there are no properties yet, the first entry is written without a leading
            // separator.
            if (string.IsNullOrEmpty(Properties))
            {
                Properties = string.Empty;
                separator = string.Empty;
            }


            // The start of the entry whose whole key matches case-insensitively is taken as the
            // start of that entry.
            var pos = Entities.Template.Template.FindKeyPosition(Properties, '|', key);

            if (pos == -1)
            {
                //Append it
                Properties += $"{separator}{key}{innerSeparator}{value}";
                return;
            }

            // Replacing b in "a=1|b=2" with 5: pos is 4, valPos is 6 (just after '='), and no
            // later '|' exists, so nextSep becomes 7. The single character "2" is removed and "5"
            // is inserted, giving "a=1|b=5".
            var valPos = Properties.IndexOf(innerSeparator, pos, StringComparison.CurrentCulture) + 1;

            var nextSep = Properties.IndexOf(separator, pos, StringComparison.CurrentCulture);

            if (nextSep == -1)
            {
                nextSep = Properties.Length;
            }

            Properties = Properties.Remove(valPos, nextSep - valPos);
            Properties = Properties.Insert(valPos, value);
        }

        /// <summary>
        /// Sets each pair in turn through SetProperty, so the usual replace-or-append rule applies
        /// to every key.
        /// </summary>
        public void SetProperties(Dictionary<string, string> properties)
        {
            foreach (var property in properties)
            {
                SetProperty(property.Key, property.Value);
            }
        }

        /// <summary>
        /// Removes a whole "key=value" entry together with one adjoining '|' so that the string
        /// keeps its format.
        /// </summary>
        public void RemoveProperty(string key)
        {
            if (string.IsNullOrEmpty(Properties) || string.IsNullOrEmpty(key))
            {
                return;
            }

            string separator = '|'.ToString(CultureInfo.InvariantCulture);
            string innerSeparator = '='.ToString(CultureInfo.InvariantCulture);

            var pos = Entities.Template.Template.FindKeyPosition(Properties, '|', key);

            if (pos == -1)
            {
                return;
            }

            var valPos = Properties.IndexOf(innerSeparator, pos, StringComparison.CurrentCulture);

            var nextSep = Properties.IndexOf(separator, pos, StringComparison.CurrentCulture);

            // This is the last entry. For "a=1|b=2" and key b, pos is 4 and nextSep becomes 8, so
            // Remove(3, 4) drops "|b=2" and leaves "a=1". When the key is the only entry (pos 0),
            // Remove(0, Length) empties the string.
            if (nextSep == -1)
            {
                nextSep = Properties.Length + 1;
                Properties = pos != 0 ? Properties.Remove(pos - 1, nextSep - pos) : Properties.Remove(pos, nextSep - 1);
                return;
            }

            // For an entry that is not the last, the entry and its trailing '|' are removed. For
            // example, key a in "a=1|b=2" gives Remove(0, 4), which leaves "b=2".
            Properties = Properties.Remove(pos, nextSep + 1 - pos);
        }

        /// <summary>
        /// Parses the string into a new dictionary each time it is called, so changes to the
        /// returned dictionary do not affect Properties.
        /// </summary>
        public Dictionary<string, string> GetProperties()
        {
            Dictionary<string, string> properties = new Dictionary<string, string>();

            if (string.IsNullOrEmpty(Properties)) return properties;

            var tok = Properties.Split('|');

            foreach (var keyValue in tok)
            {
                var nvp = keyValue.Split('=');

                // Tokens without an '=' are skipped. Only the text between the first and second
                // '=' is kept, so "k=a=b" gives k → "a".
                if (nvp.Length <= 1) continue;

                var key = nvp[0];

                var prop = nvp[1];

                // When a key appears more than once, the first occurrence wins and later ones are
                // ignored.
                if (!properties.ContainsKey(key))
                {
                    properties.Add(key, prop);
                }
            }

            return properties;
        }
        public string GetProperty(string key)
        {
            if (string.IsNullOrEmpty(Properties)) return "";

            // Matches the whole key case-insensitively through ToLower. It returns the first
            // matching value, or an empty string when the key is absent or no properties exist.
            return (from kvp in Properties.Split('|') select kvp.Split('=') into pair where pair.Length > 1 && pair[0].ToLower() == key.ToLower() select pair[1]).FirstOrDefault() ?? string.Empty;
        }
        #region IDisposable

        /// <summary>
        /// Sensors are released before Units is cleared because a hardware sensor frees its unit
        /// through sensor.Unit.
        /// </summary>
        public virtual void Destroy()
        {
            //Make sure all sensors are detached
            if (Sensors is { Count: > 0 })
            {
                foreach (var sensor in Sensors)
                {
                    Detach(sensor);

                    // A soft sensor detaches itself. A hardware sensor marks its unit as no longer
                    // in use so that the unit can be taken by another test.
                    if (sensor is SoftSensor softSensor)
                    {
                        softSensor.Detach();
                    }
                    else
                    {
                        sensor.Unit.InUse = false;
                    }
                }

                Sensors.Clear();
            }

            //Free units            
            Units?.Clear();

            //Dispose remaining resources
            _autoFilter = null;
            _dsu = null;
            _unitSensors.Clear();
            _bufferedData?.Clear();
            _offsetTable?.Dispose();
            // The flag set by SetIgnoreStatusChange is cleared here, so a reused instance starts
            // with status changes honoured.
            _ignoreTestStatusChange = false;

            ChangeTestStatus(TestStatuses.NotAvailable);

            GC.SuppressFinalize(this);
        }

        #endregion

        /// <summary>
        /// Returns the side for the test as a whole. Series-condition tests, and tests without
        /// results, use the test-level TestSide. Any other test reports the side of its first
        /// result.
        /// </summary>
        public TestSide GetTestSide()
        {
            var conditionCode = ProtocolStep.Template.Condition.Code;

            if (Constants.SeriesTestConditions.Contains(conditionCode) || !Results.Any())
            {
                //For Series test this test object (as a whole) keeps the right side
                return TestSide;
            }

            //For the other tests. Results keep the right side
            return Results.First().Side;
        }

        /// <summary>
        /// Clear test state data. This is necessary in order to reuse the test instance later.
        /// </summary>
        /// <param name="affectStatus">If <c>false</c>, won't change the status of the test. </param>
        public async Task StopAllActivities(bool affectStatus = true)
        {
            // In some scenarios, like for aborting the test, Test status already changed. We can ignore this state change.
            if (affectStatus)
            {
                // The status flags are set before the units are stopped, so Running is already
                // false while the commands are being sent.
                Running = false;
                Finished = true;
            }

            // Offline tests skip unit communication entirely; their sensors are still detached
            // below.
            if (!Offline)
            {
                //Get a list of unit to stop               
                var units = Units.ToList();

                // The loop runs over a snapshot taken with ToList, so changes to Units during the
                // awaits below cannot break the enumeration.
                foreach (var unit in units)
                {
                    // Trigger units get TransmitMode.Stop, and all other units get AutoSend. Both
                    // kinds are told to stop wireless transmission with recording off.
                    if (unit is TriggerUnit)
                    {
                        unit.RequestData(TransmitMode.Stop, Entities.Units.WirelessMode.Stop, TransferRate.None, Recording.Off,
                       DataPackageMode.Standard, RequestedDataType.CalcData, FileActionCommand.UseStandardFileName, CommandToUnit.NotUsed);
                    }
                    else
                    {
                        unit.RequestData(TransmitMode.AutoSend, Entities.Units.WirelessMode.Stop, TransferRate.None, Recording.Off,
                        DataPackageMode.Standard, RequestedDataType.CalcData, FileActionCommand.UseStandardFileName, CommandToUnit.NotUsed);
                    }

                    // A 150 ms gap follows each command, so with four units the stop requests take
                    // about 600 ms in all.
                    await Task.Delay(150);
                    unit.InUse = false;
                }

                // Wait for their responses                
                var timeWaitState = 0;
                // Polls every 100 ms for at most 1000 ms, which is ten polls, and only while an
                // online, in-range wireless unit has not yet reported WirelessMode.Stop. Units
                // that are offline or out of range are not waited for.
                while (units.Where(a => a.IsWireless && a.Status.HasFlag(UnitStatus.Online) && !a.Status.HasFlag(UnitStatus.OutOfRange))
                    .Any(a => a.WirelessMode != Entities.Units.WirelessMode.Stop) && timeWaitState < 1000)
                {
                    IoC.Get<ILogger>().Info("[TestBase] > WAITING . . . . . . .");
                    await Task.Delay(100);
                    timeWaitState += 100;
                }

                // This check and the one after it only write log messages; the method continues
                // the same way whether or not every unit has stopped.
                if (units.Where(a => a.Status.HasFlag(UnitStatus.Online) && !a.Status.HasFlag(UnitStatus.OutOfRange)).All(a => a.WirelessMode == Entities.Units.WirelessMode.Stop))
                {
                    IoC.Get<ILogger>().Info("[TestBase] > Everybody STOPPED NOW !!!!!");
                }

                if (units.Where(a => a.IsWireless && a.Status.HasFlag(UnitStatus.Online) && !a.Status.HasFlag(UnitStatus.OutOfRange))
                    .Any(a => a.WirelessMode != Entities.Units.WirelessMode.Stop))
                {
                    IoC.Get<ILogger>().Info("[TestBase] > Ops . . . .");
                }
            }

            //Return the units
            if (Sensors is { Count: > 0 })
            {
                //Make sure all sensors are detached
                foreach (var sensor in Sensors)
                {
                    Detach(sensor);

                    if (sensor is SoftSensor softSensor)
                    {
                        softSensor.Detach();
                    }
                }
            }
        }

        /// <summary>
        /// Reset all Units (sync most as possible) to initial state.
        /// </summary>
        public virtual void ResetUnits()
        {
            // Every unit is reset, and wireless units also get their default settings written back
            // after the reset.
            foreach (var unit in Units)
            {
                unit.Reset();

                if (unit.IsWireless)
                {
                    unit.SetDefaultSettings();
                }
            }
        }

        /// <summary>
        /// Returns the last custom status parameters
        /// </summary>
        /// <returns></returns>
        public Tuple<string, string, TestViewLedColors, string, bool?> GetLastCustomStatus()
        {
            // Returns the stored tuple as it is, including null when no custom status was ever
            // recorded.
            return _lastCustomStatus;
        }

        public void SetIgnoreStatusChange()
        {
            // The flag stays set until Destroy clears it.
            _ignoreTestStatusChange = true;
        }

        /// <summary>
        /// The base type has no calculated results, so it returns default(T), which is null for
        /// reference types and zero for numbers.
        /// </summary>
        public virtual T GetCalculatedResults<T>()
        {
            return default;
        }

        /// <summary>
        /// This method is used to calibrate tests raw data offset to the first synchronized register found.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if this activity is valid; otherwise, <c>false</c>.
        /// </returns>
        public bool InvertLegacyData()
        {
            try
            {
                //Scenario require updating the tests offset and the current auto-filter
                if (_autoFilter != null)
                {
                    // The auto-filter is dropped so that it is rebuilt against the changed offset
                    // and inverted values.
                    _autoFilter = null;
                }

                // Only primary template units whose UnitTypeMseId is 8 are changed.
                var dataSensors = Data.Where(t => t.TemplateUnit.UnitTypeMseId == 8 && t.TemplateUnit.IsPrimary).ToList();
                // Min throws when there are no matching sensors or they hold no samples; the catch
                // below turns that into a false result.
                var minTimeStamp = dataSensors.SelectMany(t => t.RawData.Keys).Min();

                // The offset is only ever lowered, to the earliest raw timestamp. CanChangeOffset
                // is opened just around the assignment and closed again straight after it.
                if (TimestampOffset > minTimeStamp)
                {
                    CanChangeOffset = true;
                    TimestampOffset = minTimeStamp;
                    CanChangeOffset = false;

                    //Persist changes now
                    IoC.Get<IAppDataManager>().Persist(this);
                }

                foreach (var sensor in dataSensors)
                {
                    // The samples are enumerated from a ToList snapshot while each stored value
                    // array is changed in place.
                    foreach (var register in sensor.RawData.ToList())
                    {
                        var values = register.Value;

                        var value = (byte)values[1];
                        // Flips the second byte of each sample: 1 becomes 0, and any other value,
                        // 0 or 2 for example, becomes 1.
                        values[1] = (byte)(value == 1 ? 0 : 1);
                    }

                    // Each sensor's changed data is saved right after it is processed, so an
                    // exception part-way through leaves the earlier sensors already saved.
                    sensor.SaveAll();
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged by its message and reported as false; the changes saved
                // before it remain.
                IoC.Get<ILogger>().Error(ex.Message);
                return false;
            }

            return true;
        }

        public void SetupDataTransfer(DataTransferTypes transferType)
        {
            switch (transferType)
            {
                // Completing each channel writer lets the readers drain what is queued and then
                // finish. The list is cleared afterwards and the test returns to Idle.
                case DataTransferTypes.None:
                    foreach (var channel in _channelsList
                       .Select(t => t.Item2)
                       .ToList())
                    {
                        channel.Writer.Complete();
                    }

                    _channelsList.Clear();

                    ChangeTestStatus(TestStatuses.Idle);
                    break;

                // Wireless transfer only changes the status; any other transfer type does nothing.
                case DataTransferTypes.Wireless:
                    ChangeTestStatus(TestStatuses.DataTransfer);
                    break;
            }
        }
        
        #region ICloneable
        
        /// <summary>
        /// Returns the same instance, so the "clone" shares all of its state with the original.
        /// </summary>
        public object Clone()
        {
            // Only a stub for compatibility with other implementations.
            return this;
        }
        #endregion

        /// <summary>
        /// Filter a test results by its operational side.
        /// </summary>
        /// <param name="filterSide">The side.</param>
        /// <param name="clear">Clear filter from results (restore original results)</param>
        /// <returns>
        /// Amount of filtered results
        /// </returns>
        public virtual int FilterResultsBySide(TestSide filterSide, bool clear = false)
        {
            // With clear set, Results is assigned null, the side filter is removed from
            // AppliedFilters, and 0 is returned, whatever side was passed.
            if (clear)
            {
                Results = null;
                AppliedFilters.Remove(FilterTypes.Side);
                return 0;
            }

            // Keeps only the results on the requested side in a new collection. For example, five
            // results of which three are Left give a count of 3 for Left.
            var filteredList = Results.Where(t => t.Side == filterSide).ToList();

            Results = new ObservableCollection<ITestResult>(filteredList);

            AppliedFilters.Add(FilterTypes.Side);

            return Results.Count;
        }
    }
}
