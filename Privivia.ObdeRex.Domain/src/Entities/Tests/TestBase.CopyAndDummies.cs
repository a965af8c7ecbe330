/*
 * Copies a finished test into a new hidden protocol step, rebuilding its results and raw data
 * against the target template. Everything is saved through an NHibernate session or the app data
 * manager, or kept in memory as dummy items when NoSave is set. Calculation helpers are kept at
 * one per exact runtime type under a lock, and sensor counts come from a per-unit lookup that
 * falls back to one. Other members drive the photocell LEDs of primary cells through unit data
 * requests, list wireless units whose data is not fully transferred, and cache the raw-data keys
 * of the sync-out and sync-in channels on the first check.
 */
namespace Privivia.ObdeRex.Domain.Entities.Tests
{
    using System;
    using global::System.Collections.Generic;
    using global::System.Collections.ObjectModel;
    using global::System.ComponentModel;
    using global::System.Linq;
    using global::System.Reflection;

    using Caliburn.Micro;

    using Privivia.ObdeRex.Domain.Entities.Common;
    using Privivia.ObdeRex.Domain.Entities.Common.Extensions;
    using Privivia.ObdeRex.Domain.Entities.Enums;
    using Privivia.ObdeRex.Domain.Entities.Messages;
    using Privivia.ObdeRex.Domain.Entities.Person;
    using Privivia.ObdeRex.Domain.Entities.Protocol;
    using Privivia.ObdeRex.Domain.Entities.Template;
    using Privivia.ObdeRex.Domain.Entities.TestResults;
    using Privivia.ObdeRex.Domain.Entities.Units;
    using Privivia.ObdeRex.Domain.Helpers;
    using Privivia.ObdeRex.Domain.Interfaces.Common;
    using Privivia.ObdeRex.Domain.Interfaces.Person;
    using Privivia.ObdeRex.Domain.Interfaces.Protocol;
    using Privivia.ObdeRex.Domain.Interfaces.Report;
    using Privivia.ObdeRex.Domain.Interfaces.Repository;
    using Privivia.ObdeRex.Domain.Interfaces.System;
    using Privivia.ObdeRex.Domain.Interfaces.Template;
    using Privivia.ObdeRex.Domain.Interfaces.Tests;
    using Privivia.ObdeRex.Domain.Interfaces.TestResults;
    using Privivia.ObdeRex.Domain.Interfaces.Units;

    using MoreLinq;

    using NHibernate;

    using ILogger = Castle.Core.Logging.ILogger;
    using TestStatuses = Privivia.ObdeRex.Domain.Entities.Enums.TestStatuses;

    public partial class TestBase : ITestBase, IResultsSource, ICloneable, INotifyPropertyChanged, IExportable, IReportDataContainer
    {
        public int GetUnitSensors(IUnit unit)
        {
            // Fallback count for any unit that has no entry in _unitSensors; for example, an
            // unlisted unit yields 1 and a unit mapped to 3 yields 3.
            int sensors = 1;
            // When no key matches, FirstOrDefault returns the default pair rather than null, which
            // is why the next check uses IsDefault instead of a null test.
            var sensorTestUnit =
                _unitSensors.FirstOrDefault(t => t.Key == unit);
            if (!sensorTestUnit.IsDefault())
            {
                sensors = sensorTestUnit.Value;
            }

            return sensors;
        }

        /// <summary>
        /// Empty hook; derived tests override it to react to a setup parameter given as a
        /// type/value pair.
        /// </summary>
        public virtual void UpdateSetupParameters((TestSetupParameters key, object value) parameter)
        {
        }

        /// <summary>
        /// Add a calc engine object
        /// </summary>
        /// <param name="calcObj">Object should not be null</param>
        public void AddCalcObject(object calcObj)
        {
            // drop a old object of same type, bes not too elegant, but speed is not important
            try
            {
                // The lock makes the check, remove and add one step for all callers of
                // AddCalcObject, so the collection ends up with at most one object of each exact
                // runtime type.
                lock (_calcCollectionLock)
                {
                    // The match is on exact runtime type, so an object of a derived class does not
                    // replace one of its base class, and the two can coexist.
                    if (CalcObjectCollection.Any(o => o.GetType() == calcObj.GetType()))
                    {
                        // The matches are copied into a list first, because removing items while
                        // enumerating the collection itself would throw.
                        var itemForRemove = CalcObjectCollection.Where(o => o.GetType() == calcObj.GetType())
                            .ToList();
                        foreach (var item in itemForRemove)
                        {
                            CalcObjectCollection.Remove(item);
                        }
                    }

                    CalcObjectCollection.Add(calcObj);
                }
            }
            catch (Exception ex)
            {
                // Any exception, including the one raised by calcObj.GetType() when calcObj is
                // null, is logged as a warning and the object is not added.
                IoC.Get<ILogger>().Warn(ex.Message);
            }
        }

        /// <summary>
        /// Matches the exact runtime type, just as AddCalcObject does, so asking for a base type
        /// returns false when only a derived object is stored. A null collection also gives false.
        /// </summary>
        public bool CalcObjectExists(Type calcObjType)
        {
            var res = false;
            if (CalcObjectCollection != null)
            {
                res = CalcObjectCollection.Any(o => o.GetType() == calcObjType);
            }

            return res;
        }

        /// <summary>
        /// Base version returns an empty list; derived tests override it to supply id, name, unit
        /// and conversion text for each exchange value.
        /// </summary>
        public virtual List<(string secretName, string itemName, string originalProperty, string newProperty)> GetExchangeProperties()
        {
            return new List<(string secretName, string itemName, string originalProperty, string newProperty)>();
        }

        /// <summary>
        /// Creates a copy of this test instance for a translation.
        /// The copy will not refer to the original.
        /// </summary>
        /// <param name="context">The params needed.</param>
        /// <returns>A test with updated parameters.</returns>
        public virtual ITestBase Copy(TestCopyContext context)
        {
            // A null context or a context without a template ends the copy at once with null;
            // every later stage also returns null when it fails.
            if (context?.Template == null)
            {
                return null;
            }

            var session = context.Session;
            TestBase test = null;
            bool success = false;

            // Using if for breaking
            if (context?.ProtocolStep == null)
            {
                try
                {
                    // Create a new protocol step
                    IProtocolStepType protocolStepType = IoC.Get<IAppDataManager>().GetProtocolStepType(1);
                    // The step is built by reflection from the type name of protocol step type 1,
                    // using its constructor that takes a ProtocolStepType. An unknown type name, a
                    // missing constructor or a failed cast is caught here, leaving success false.
                    ProtocolStep step =
                        (ProtocolStep)Type.GetType(protocolStepType.TypeName)
                            .GetConstructor(new[] { typeof(ProtocolStepType) }).Invoke(new object[] { protocolStepType });
                    ((TemplateProtocolStep)step).Template = context.Template;
                    step.Name = context.Template.Name;
                    step.SubName = context.Template.SubName;
                    step.Description = context.Template.Description;
                    context.ProtocolStep = step;
                    success = true;
                }
                catch (Exception e)
                {
                    IoC.Get<ILogger>().Warn(e.Message);
                }
            }
            else
            {
                success = true;
            }

            if (success)
            {
                // The step is always hidden, whether it was created above or supplied by the
                // caller.
                context.ProtocolStep.Hidden = true;

                success = false;
                // A protocol already in the context is reused; otherwise protocol 1 is fetched,
                // and the copy stops if the manager returns null.
                if (context?.Protocol == null)
                {
                    // Get the new protocol
                    var newProtocol = IoC.Get<IAppDataManager>().GetProtocol(1);

                    context.Protocol = newProtocol;
                    if (context.Protocol != null)
                    {
                        success = true;
                    }
                }
                else
                {
                    success = true;
                }
            }

            if (success)
            {
                success = false;
                // The context's person takes precedence, and this test's Person fills in when it
                // is missing; if both are null, no test is created.
                if (context?.Person == null && Person != null)
                {
                    context.Person = Person;
                    success = true;
                }
                else if (context?.Person != null)
                {
                    success = true;
                }
            }

            if (success)
            {
                success = false;
                try
                {
                    // The test class comes from the template's TestType name and needs a
                    // constructor taking (TestType, TemplateProtocolStep, bool). If the type or
                    // constructor is not found, test stays null and the method returns null.
                    var type = Type.GetType(context.Template.TestType.TypeName);
                    if (type != null)
                    {
                        var constructor = type.GetConstructor(new[] { typeof(TestType), typeof(TemplateProtocolStep), typeof(bool) });
                        if (constructor != null)
                        {
                            test = (TestBase)constructor.Invoke(new object[]
                               {
                                   context.Template.TestType, context.ProtocolStep, true
                               });
                            // Scalar state is taken from this test. The timestamp offset is
                            // written to the backing field from the TimestampOffset property, so
                            // any setter logic on the copy is not run.
                            test.CollectionId = CollectionId;
                            test.Person = context.Person;
                            test.Taken = Taken;
                            test.AppVersion = AppVersion;
                            test.Comment = Comment;
                            test.TurnLeg = TurnLeg;
                            test.StartTimeMark = StartTimeMark;
                            test.ExternalLoad = ExternalLoad;
                            test.PersonAge = PersonAge;
                            test.ManualInput = ManualInput;
                            test.Properties = Properties;
                            test.PersonVelOn20M = PersonVelOn20M;
                            test.UsedHeight = UsedHeight;
                            test.UsedWeight = UsedWeight;
                            test.Segmented = Segmented;
                            test.TestSide = TestSide;
                            test._timestampOffset = TimestampOffset;
                            test.UniversalId = UniversalId;
                            success = true;
                        }
                    }
                }
                catch (Exception e)
                {
                    IoC.Get<ILogger>().Warn(e.Message);
                }
            }

            if (test != null)
            {
                // The step joins the protocol only when saving and only once. Its Position is one
                // past the current highest: positions 1, 2 and 5 give 6, and an empty protocol
                // gives 1.
                if (success && !context.NoSave && context.Protocol.Steps.All(t => t != context.ProtocolStep))
                {
                    context.ProtocolStep.Protocol = context.Protocol;
                    context.ProtocolStep.Position = context.Protocol.Steps.Count == 0
                                                        ? 1
                                                        : context.Protocol.Steps.Select(s => s.Position).Max() + 1;
                    context.Protocol.Steps.Add(context.ProtocolStep);
                }

                // Under NoSave nothing is persisted here, and the step is also not attached to the
                // protocol above.
                if (!context.NoSave)
                {
                    if (session != null)
                    {
                        // The protocol goes through the app data manager before the test is saved
                        // in its own session transaction. The repository-update message is then
                        // published on the UI thread without being awaited.
                        IoC.Get<IAppDataManager>().Persist(context.Protocol);
                        using var ts = session.BeginTransaction();
                        session.SaveOrUpdate(test);
                        ts.Commit();
                        var message = new MessageForDataRepository(MessageActions.UpdateAppDataRepository,
                                                                   context.Protocol);
                        IoC.Get<IEventAggregator>().PublishOnUIThreadAsync(message);
                    }
                    else
                    {
                        IoC.Get<IAppDataManager>().Persist(context.Protocol);
                        IoC.Get<IAppDataManager>().Persist(test);
                    }
                }

                // Copy results
                foreach (ITestResult origResult in Results)
                {
                    // Every result is first duplicated field by field, so the id reset and
                    // ChangeOwner below never touch the instance in Results; a JumpTestResult
                    // copy is then also passed through CopyResult.
                    var result = (ITestResult)typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(origResult, null);
                    var jumpTestResult = result as JumpTestResult;
                    if (jumpTestResult != null)
                    {
                        result = jumpTestResult.CopyResult();
                    }

                    // check if there is an ID field
                    var id = result.GetType().GetProperties().FirstOrDefault(p => Attribute.IsDefined(p, typeof(TestResultId)));
                    id?.SetValue(result, 0);

                    result.ChangeOwner(test);
                    if (!context.NoSave)
                    {
                        if (session != null)
                        {
                            using var ts = session.BeginTransaction();
                            session.SaveOrUpdate(result);
                            ts.Commit();
                        }
                        else
                        {
                            IoC.Get<IAppDataManager>().Persist(result);
                        }
                    }
                    else
                    {
                        // Under NoSave the result is stored as a dummy instead, and
                        // AddDummyResults calls ChangeOwner(null), which undoes the owner set just
                        // above.
                        test.AddDummyResults(new List<ITestResult> { result });
                    }
                }

                // Copy Testdata
                foreach (var testData in Data)
                {
                    ITestData td = null;
                    if (testData is MultiTestData)
                    {
                        // Multi data is matched to the template's CombinedUnitTypes by
                        // ImpExpLinkId. With no match, tunit is null and goes to the constructor
                        // unchanged.
                        var tunit = context.Template.CombinedUnitTypes.FirstOrDefault(t => t.ImpExpLinkId == testData.CommonTempUnit.ImpExpLinkId);
                        td = new MultiTestData(test, tunit);
                        td.DataStructure = testData.DataStructure ?? "";
                    }
                    else
                    {
                        var tunit = context.Template.UnitTypes.FirstOrDefault(t => t.ImpExpLinkId == testData.CommonTempUnit.ImpExpLinkId);
                        // Single-unit fallback: when no link id matches and the template has
                        // exactly one unit type, that unit type is used.
                        if (tunit == null && context.Template.UnitTypes.Any() && context.Template.UnitTypes.Count == 1)
                        {
                            tunit = context.Template.UnitTypes.First();
                        }

                        // Any data that is not MultiTestData is cast to TestData so that its
                        // Properties can be carried over.
                        td = new TestData(test, tunit) { Properties = ((TestData)testData).Properties };
                    }

                    // Raw data is copied one entry at a time into the new object's RawData,
                    // keeping the same keys and values.
                    testData.RawData.ToList().ForEach(x => td.RawData.Add(x.Key, x.Value));
                    td.NormSide = testData.NormSide;
                    td.NormValue = testData.NormValue;
                    td.TestSide = testData.TestSide;
                    if (!context.NoSave)
                    {
                        // Before saving, old template-unit ids inside the multi-data structure
                        // text are rewritten to the current ids.
                        UpdateDataStructure(td);
                        if (session != null)
                        {
                            td.SaveAll(session);
                        }
                        else
                        {
                            td.SaveAll(false);
                        }
                    }
                    else
                    {
                        test.AddDummyData(td);
                    }
                }

                // The template's LastUsed only moves forward: it changes when the copied Taken is
                // later, and is then saved by the same route as the test.
                if (test.Taken.CompareTo(context.Template.LastUsed) > 0)
                {
                    context.Template.LastUsed = test.Taken;
                    if (!context.NoSave)
                    {
                        if (session != null)
                        {
                            using (var ts = session.BeginTransaction())
                            {
                                session.SaveOrUpdate(context.Template);
                                ts.Commit();
                            }
                        }
                        else
                        {
                            IoC.Get<IAppDataManager>().Persist(context.Template);
                        }
                    }
                }
            }

            return test;
        }

        #region Copy Inner Methods

        /// <summary>
        /// Only MultiTestData is changed. For each template unit of its combined unit with a
        /// nonzero OldId, the unit id that opens an entry ("id_index_kind") of the structure text
        /// becomes the unit's Id, once; for example, OldId 12 and Id 57 turn "12_0_3,30_0_3" into
        /// "57_0_3,30_0_3".
        /// </summary>
        private void UpdateDataStructure(ITestData testData)
        {
            if (!(testData is MultiTestData testDataM))
            {
                return;
            }

            var ds = testDataM.DataStructure ?? "";
            var newIds = new Dictionary<string, string>();
            foreach (ITemplateUnit tu in testDataM.CommonTempUnit.TemplateUnits)
            {
                try
                {
                    // A template unit that is not a TemplateUnit throws on the cast. It is logged
                    // with an empty warning and skipped, leaving the text unchanged for it.
                    var oid = ((TemplateUnit)tu).OldId.ToString();
                    if (oid != "0")
                    {
                        newIds[oid] = tu.Id.ToString();
                    }
                }
                catch (Exception)
                {
                    IoC.Get<ILogger>().Warn("");
                }
            }

            testDataM.DataStructure = string.Join(",", ds.Split(',').Select(entry => entry.Split('_'))
                .Select(fields => string.Join("_", fields.Skip(1).Prepend(newIds.GetValueOrDefault(fields[0], fields[0])))));
        }
        #endregion

        public void ReloadTestDataFromDb()
        {
            // Dummy data is unloaded through the app data manager and the list is cleared. The
            // result of Data.Any() is discarded, so that call matters only for what reading Data
            // does.
            _dummyData?.ForEach(d => IoC.Get<IAppDataManager>().Unload(d));
            _dummyData = null;
            Data.Any();
        }

        /// <summary>
        /// Abort a test.
        /// </summary>
        public void AbortTest()
        {
            // Aborting only sets the status to ForcedTermination; any further effect comes from
            // ChangeTestStatus.
            ChangeTestStatus(TestStatuses.ForcedTermination);
        }

        public (bool, int) ChangeTestsParticipant(IPerson person)
        {
            // The previous person is kept so it can be restored if RegisterConstantInfo reports
            // failure in the first item of its result. The tuple is returned to the caller
            // unchanged.
            var tmp = Person;
            Person = person;
            var res = RegisterConstantInfo(true);
            if (res.Item1 == false)
            {
                Person = tmp;
            }

            return res;
        }

        public virtual bool CanForceVelocity()
        {
            // Base tests never allow forced velocity; derived tests may override this.
            return false;
        }

        #region DummyData for IsoCorr

        public void AddDummyResults(IEnumerable<ITestResult> results)
        {
            // A null sequence is ignored, and the dummy list is created only when there is at
            // least one result to add.
            if (results == null)
            {
                return;
            }

            foreach (var result in results)
            {
                _dummyResults ??= new ObservableCollection<ITestResult>();

                _dummyResults.Add(result);
                // Each dummy result is detached from any owning test, so it lives only in
                // _dummyResults.
                result.ChangeOwner(null);
            }
        }

        public void RemoveResult(ITestResult result)
        {
            // Only results held as dummies are removed and detached; any other result passed in is
            // ignored.
            if (_dummyResults != null && _dummyResults.Any() && _dummyResults.Contains(result))
            {
                _dummyResults.Remove(result);
                result.ChangeOwner(null);
            }
        }

        public void AddDummyData(ITestData data)
        {
            if (data == null)
            {
                return;
            }

            // Null data is ignored and the list is created on the first add. ReloadTestDataFromDb
            // later unloads these items and clears the list.
            _dummyData ??= new List<ITestData>();
            _dummyData.Add(data);
        }

        #endregion

        /// <summary>
        /// Update turn timestamps.
        /// </summary>
        public virtual void UpdateUnitDataGaps()
        {
        }

        /// <summary>
        /// Update our local timestamp offset.
        /// </summary>
        public virtual void UpdateTimestampOffset()
        {
        }

        /// <summary>
        /// Get units with transmitted data which requires data transfer.
        /// </summary>
        /// <returns></returns>
        public virtual List<IUnit> GetUnitsForDataTransfer()
        {
            // Null template units are skipped. A unit is kept when it is wireless, records, and
            // its template unit still reports data not fully transferred. DistinctBy on Key lists
            // a unit shared by several template units once, and the result is ordered by name.
            return ProtocolStep.Template.UnitTypes
                               .Where(t => t?.PreferredUnit is { IsWireless: true, SkipRecording: false } && !t.DataFullyTransferred)
                               .Select(t => t.PreferredUnit).DistinctBy(t => t.Key).OrderBy(t => t.Name).ToList();
        }

        /// <summary>
        /// Toggles leds for the primary ISOKINETIC cells: the outermost cells (uttermost),
        /// the inner cells (inner) or all cells (all).
        /// </summary>
        public void ToggleCellsLed(bool activate, bool uttermost = false, bool inner = false, bool all = false, int time = 0)
        {
            // Only primary template units with a preferred unit and UnitTypeMseId 13 take part;
            // without any, nothing is sent.
            var tempUnits = ProtocolStep.Template.UnitTypes.Where(t => t.IsPrimary && (t.PreferredUnit != null) && (t.UnitTypeMseId == 13))
                                        .ToList();
            if (!tempUnits.Any())
            {
                return;
            }

            var allIUnits = new List<IUnit>();
            // The count serves as the highest cell index, with the cells' Index property read as
            // an integer. For four cells indexed 1 to 4, uttermost picks 1 and 4 and inner picks 2
            // and 3. Units whose Index is not numeric are skipped.
            var count = tempUnits.Count;
            // The flags are checked in order, so uttermost wins over inner and inner over all;
            // with none set the method returns without sending anything.
            if (uttermost)
            {
                foreach (var item in tempUnits)
                {
                    if (!int.TryParse(item.GetProperty("Index"), out var iIndex))
                    {
                        continue;
                    }

                    if (iIndex == 1 || iIndex == count)
                    {
                        allIUnits.Add(item.PreferredUnit);
                    }
                }
            }
            else if (inner)
            {
                foreach (var item in tempUnits)
                {
                    if (!int.TryParse(item.GetProperty("Index"), out var iIndex))
                    {
                        continue;
                    }

                    if (iIndex != 1 && iIndex != count)
                    {
                        allIUnits.Add(item.PreferredUnit);
                    }
                }
            }
            else if (all)
            {
                foreach (var item in tempUnits)
                {
                    if (item.PreferredUnit != null)
                    {
                        allIUnits.Add(item.PreferredUnit);
                    }
                }
            }
            else
            {
                return;
            }

            foreach (var iUnit in allIUnits)
            {
                if (activate)
                {
                    // Switching on sends AutoSend with a first payload byte of 1, and time is
                    // multiplied by 1000, so 5 becomes 5000 and the default 0 sends 0.
                    iUnit.RequestData(TransmitMode.AutoSend, WirelessMode.SendSetup, TransferRate.None, Recording.Off, DataPackageMode.Standard, RequestedDataType.PhotocellLed, FileActionCommand.UseStandardFileName, CommandToUnit.NotUsed, 0, 0, 0, new object[] { (byte)1, (byte)0, (byte)0, time * 1000, 0 });
                }
                else
                {
                    // Switching off sends Stop with a first payload byte of 0 and a zero time.
                    iUnit.RequestData(TransmitMode.Stop, WirelessMode.SendSetup, TransferRate.None, Recording.Off, DataPackageMode.Standard, RequestedDataType.PhotocellLed, FileActionCommand.UseStandardFileName, CommandToUnit.NotUsed, 0, 0, 0, new object[] { (byte)0, (byte)0, (byte)0, 0, 0 });
                }
            }
        }

        /// <summary>
        /// Check if exchange sensor has data and return true.
        /// </summary>
        public bool CheckSyncOutData()
        {
            // The first call builds and caches SyncOutData, and later calls only test whether it
            // has entries. An empty list is cached too, so a miss keeps returning false until
            // SyncOutData is set back to null.
            var result = false;

            if (SyncOutData == null)
            {
                SyncOutData = new List<int>();

                // Uses the first data item on channel 0 of a template unit with UnitTypeMseId 9
                // and MainboardId 18 that has raw data; only the raw-data keys are kept.
                if (Data != null && Data.Any() && Data.FirstOrDefault(d => (d.TemplateUnit != null) && (d.TemplateUnit.UnitTypeMseId == 9) && (d.TemplateUnit.UnitType.MainboardId == 18) && (d.TemplateUnit.PreferredChannel == 0) && d.RawData.Any()) is { } testData)
                {
                    SyncOutData = testData.RawData.Select(d => d.Key).ToList();

                    result = true;
                }
            }
            else
            {
                if (SyncOutData.Any())
                {
                    result = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Check if exchange sensor has data and return true.
        /// </summary>
        public bool CheckSyncInData()
        {
            // Works like CheckSyncOutData, with its own cached SyncInData list.
            var result = false;

            if (SyncInData == null)
            {
                SyncInData = new List<int>();

                // Same selection as the sync-out check except for channel 1; the keys of the first
                // matching item's raw data become the cached list.
                if (Data != null && Data.Any() && Data.FirstOrDefault(d => (d.TemplateUnit != null) && (d.TemplateUnit.UnitTypeMseId == 9) && (d.TemplateUnit.UnitType.MainboardId == 18) && (d.TemplateUnit.PreferredChannel == 1) && d.RawData.Any()) is { } testData)
                {
                    SyncInData = testData.RawData.Select(d => d.Key).ToList();

                    result = true;
                }
            }
            else
            {
                if (SyncInData.Any())
                {
                    result = true;
                }
            }

            return result;
        }
    }
}
