/*
 * Saves a finished jump test and clears or deletes its stored results. SaveAll persists the test,
 * trims each sensor signal around the recorded jumps, saves that data, then saves every result and
 * finally the template. Each save step can jump to one shared failure label, which logs a warning
 * and returns false. With overrideDal, every step goes through the emergency save path instead and
 * ignores its outcome. Clear resets the jump-detection fields when everything is removed. Delete
 * removes the result rows by raw SQL before the base deletion runs.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using Castle.Core.Logging;
using Caliburn.Micro;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.System;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Interfaces;
using Privivia.ObdeRex.Domain.Interfaces.Repository;
using Privivia.ObdeRex.Domain.Interfaces.Tests;
using Privivia.ObdeRex.Domain.Interfaces.Template;
using Privivia.ObdeRex.Domain.Interfaces.TestResults;
using Privivia.ObdeRex.Domain.Services.Tools;
using NHibernate.Linq;

namespace Privivia.ObdeRex.Domain.Entities.Tests
{
    public sealed partial class JumpTest : TestBase
    {
        /// <summary>
        /// Returns false as soon as any normal save step fails; the remaining steps and the
        /// template notification are then skipped.
        /// </summary>
        public override bool SaveAll(bool overrideDal = false)
        {
            var success = true;
            var allCommittedCorrectly = true;
            string message = "";

            // An automatically triggered test is stopped before anything is stored.
            if (_triggerType == TriggerType.Automatic)
            {
                Stop(false);
            }

            // The emergency path zeroes TestId before saving the test itself.
            if (overrideDal)
                TestId = 0;

            if (overrideDal)
                NHibernateHelper.EmergencySave(this);
            else
            {
                // A failed persist of the test jumps straight to the failure label, so no signal
                // data or results are written.
                if (!IoC.Get<IAppDataManager>().Persist(this))
                {
                    allCommittedCorrectly = false;
                    message = "Jump test template failed to save.";
                    goto FAILED_TO_SAVE;
                }
            }

            string cond = ProtocolStep.Template.Condition.Code;
            var originalIndices = new List<int>();
            // The takeoff reference is the later of FirstTimeStamp and TimestampOffset - 1500; for
            // example, with an offset of 5000 and a first timestamp of 3000 it is 3500. The
            // backward scan below may replace it.
            int takeoffTs = FirstTimeStamp > TimestampOffset - 1500 ? FirstTimeStamp : TimestampOffset - 1500;

            // Conditions "H" and "RJ" keep one window, from the earliest jump start to the latest
            // jump end. Every other condition cuts out the gaps between jumps.
            if (cond == "H" || cond == "RJ")
            {
                ITestData hcgData;

                // Only the primary unit of type Hcg is rewritten, and only when such a unit
                // exists.
                if (Data.Any(dt => dt.TemplateUnit is { IsPrimary: true, UnitTypeMseId: (int)UnitTypes.Hcg }))
                {
                    hcgData = Data.First(dt =>
                        dt.TemplateUnit is { IsPrimary: true, UnitTypeMseId: (int)UnitTypes.Hcg });

                    var timeStampList = hcgData.RawData.OrderBy(k => k.Key).Select(k => k.Key).ToArray();

                    // The scan needs at least one sample before the offset sample, so a missing
                    // offset or an offset at index 0 leaves the signal untouched.
                    int startIdx = Array.IndexOf(timeStampList, TimestampOffset);

                    if (startIdx != -1 &&
                        startIdx > 0) //Si no encuentra el TimestampOffset no puede expandir la señal hacia atrás
                    {
                        var hcgSignal = hcgData.RawData.OrderBy(kvp => kvp.Key).ToList();
                        var modifiedElements = new List<KeyValuePair<int, object[]>>();

                        // Walks backward from the sample just before the offset until a
                        // StartSampling marker is found. That marker's key becomes the takeoff
                        // reference, and it and anything earlier stay as they were.
                        for (int i = startIdx - 1; i >= 0; i--)
                        {
                            KeyValuePair<int, object[]> kvp = hcgSignal[i];

                            if ((byte)kvp.Value[1] == (byte)RawDataCode.StartSampling)
                            {
                                takeoffTs = kvp.Key;
                                break;
                            }

                            int originalTimestamp = kvp.Key;
                            // Each earlier sample is moved onto an even 10-step grid that ends at
                            // the offset. With startIdx 4, index 3 gets offset - 10 and index 0
                            // gets offset - 40. Both the stored timestamp in Value[0] and the key
                            // are changed.
                            int newTimestamp = TimestampOffset - 10 * (startIdx - i);

                            kvp.Value[0] = newTimestamp;
                            var temp = new KeyValuePair<int, object[]>(newTimestamp, kvp.Value);

                            modifiedElements.Add(temp);
                            hcgData.RawData.Remove(originalTimestamp);
                        }

                        // The shifted samples are added back only after the loop, when every
                        // original key the loop visited has already been removed.
                        foreach (KeyValuePair<int, object[]> kvp in modifiedElements)
                        {
                            hcgData.RawData.Add(kvp.Key, kvp.Value);
                        }
                    }
                }

                // Results must hold at least one item, because Min and Max throw on an empty
                // sequence. Starts are measured from the takeoff reference and ends from
                // TimestampOffset.
                int start = Results.Min(t => ((JumpTestResult)t).Start);
                start += takeoffTs;
                int end = Results.Max(t => ((JumpTestResult)t).End);
                end += TimestampOffset;

                var dtas = Data.Where(t => t.RawData.Count > 0);

                foreach (ITestData td in dtas)
                {
                    // The ToList copy lets samples be removed while the loop runs. Only samples
                    // outside start..end are dropped; both bounds are kept.
                    foreach (KeyValuePair<int, object[]> kvp in td.RawData.ToList().Where(kvp =>
                                 kvp.Key < start ||
                                 kvp.Key > end)) //Deja los datos "padding" antes/después de la duración del salto
                    {
                        td.RawData.Remove(kvp.Key);
                    }

                    // On the emergency path the data's save result is ignored.
                    if (overrideDal)
                    {
                        td.SaveAll(overrideDal);
                    }
                    else
                    {
                        if (!td.SaveAll())
                        {
                            allCommittedCorrectly = false;
                            message = "Jump test data failed to save.";
                            goto FAILED_TO_SAVE;
                        }
                    }
                }
            }
            else
            {
                // Flattens the results into start/end pairs, so even positions hold starts and odd
                // positions hold the matching ends.
                foreach (ITestResult t in Results)
                {
                    originalIndices.Add(((JumpTestResult)t).Start);
                    originalIndices.Add(((JumpTestResult)t).End);
                }

                var dts = Data.Where(t => t.RawData.Count > 0);

                foreach (ITestData td in dts)
                {
                    int start;
                    // The snapshot is sorted by the stored timestamp in Value[0]. It also stays
                    // valid for iteration while keys are removed from RawData.
                    var signal = td.RawData.OrderBy(t => t.Value[0]).ToList();
                    int minTimestamp = signal.Select(t => (int)t.Value[0]).FirstOrDefault();
                    int maxTimestamp = signal.Select(t => (int)t.Value[0]).LastOrDefault();

                    // Example with takeoff reference 4000, offset 5000 and jumps (100, 300) and
                    // (3000, 3200): the first pass removes keys from the minimum up to, but not
                    // including, 4100. The second pass removes the keys strictly between 5800 and
                    // 7000.
                    for (int i = 0; i < originalIndices.Count; i += 2)
                    {
                        start = originalIndices[i] + takeoffTs;
                        int end = originalIndices[i + 1] + TimestampOffset + 500;

                        // Before the first jump there is no earlier end, so the cut runs from the
                        // first sample of the signal.
                        if (i == 0)
                        {
                            end = start; // Antes del primer inicio
                            start = minTimestamp;

                            foreach (KeyValuePair<int, object[]> kvp in signal.Where(kvp =>
                                         kvp.Key >= start &&
                                         kvp.Key < end)) //Deja los datos "padding" antes/después de la duración del salto
                            {
                                td.RawData.Remove(kvp.Key);
                            }

                            continue;
                        }

                        // A gap runs from 500 past the previous jump's end to the current jump's
                        // start, with both ends excluded. If the gap bound is not below the start,
                        // nothing is removed.
                        end = start; // Después del último final
                        start = originalIndices[i - 1] + TimestampOffset + 500;

                        foreach (KeyValuePair<int, object[]> kvp in signal.Where(kvp =>
                                     kvp.Key > start &&
                                     kvp.Key <
                                     end)) //Deja los datos "padding" antes/después de la duración del salto
                        {
                            td.RawData.Remove(kvp.Key);
                        }
                    }

                    // Elimina los datos después del último salto grabado
                    start = originalIndices[^1] + TimestampOffset + 500;

                    // Removes everything more than 500 past the last jump's end; for the example
                    // above, that is keys above 8700. Results must not be empty here, because
                    // indexing the last element of an empty list throws.
                    foreach (KeyValuePair<int, object[]> kvp in signal.Where(kvp =>
                                 kvp.Key > start &&
                                 kvp.Key <= maxTimestamp)) //Deja los datos "padding" antes/después de la duración del salto
                    {
                        td.RawData.Remove(kvp.Key);
                    }

                    if (overrideDal)
                    {
                        td.SaveAll(overrideDal);
                    }
                    else
                    {
                        if (!td.SaveAll())
                        {
                            allCommittedCorrectly = false;
                            message = "Jump test data failed to save.";
                            goto FAILED_TO_SAVE;
                        }
                    }
                }
            }

            // Results are saved only after all signal data has been written.
            foreach (ITestResult t in Results)
            {
                if (overrideDal)
                {
                    NHibernateHelper.EmergencySave(t);
                }
                else
                {
                    if (!IoC.Get<IAppDataManager>().Persist(t))
                    {
                        allCommittedCorrectly = false;
                        message = "Jump test result failed to save.";
                        goto FAILED_TO_SAVE;
                    }
                }
            }

            // The template is marked as having tests before it is saved, so the flag is stored
            // with it.
            ProtocolStep.Template.HasTests = true;

            if (overrideDal)
            {
                NHibernateHelper.EmergencySave(ProtocolStep.Template);
            }
            else
            {
                // A template save failure does not jump to the label, so the template is still
                // notified.
                if (!IoC.Get<IAppDataManager>().Persist(ProtocolStep.Template))
                {
                    allCommittedCorrectly = false;
                    message = "Jump test template failed to save.";
                }
            }

            ProtocolStep.Template.Notify();

        // Every failure path meets here. Only the last failing step's message is logged.
        FAILED_TO_SAVE:

            if (!allCommittedCorrectly)
            {
                IoC.Get<ILogger>().Warn("Test save doesn't succeed. " + message);
                success = false;
            }

            return success;
        }

        /// <summary>
        /// KeepTheBest and any unhandled value leave the test unchanged.
        /// </summary>
        public override void Clear(ClearDataType clearData, List<ITestResult> items)
        {
            switch (clearData)
            {
                // Removing everything also resets the running flag and the last Hcg value.
                case ClearDataType.RemoveAll:
                    base.Clear(clearData, null);
                    _testIsRunning = false;
                    _previousHcg = 0f;

                    // The drop-jump force-plate detector goes back to waiting for a first landing,
                    // and its collected forces and indices are reset.
                    if (_dropJumpForcePlate)
                    {
                        _fpJumpState = FpJumpStates.WaitingFirstLanding;
                        ChangeCustomStatus("Waiting Start", null, TestViewLedColors.Blue, "", false);
                        _zeroFound = false;
                        _forceList.Clear();
                        _landIdx1 = 0;
                        _landIdx2 = 0;
                        _takeoffIdx = 0;
                        _endIdx = 0;
                    }

                    break;
                // LastItem behaves exactly like SelectedItems: both pass only the results marked
                // IsSelected to the base class.
                case ClearDataType.SelectedItems:
                case ClearDataType.LastItem:
                    base.Clear(clearData,
                        Results.Where(t => t.IsSelected)
                            .ToList());

                    // Once no results remain, the test is marked as not started.
                    if (!Results.Any())
                    {
                        Started = false;
                    }

                    break;
                case ClearDataType.KeepTheBest:
                default:
                    break;
            }
        }

        public override void Delete()
        {
            LittleEndianGuidConverter guidConverter = new LittleEndianGuidConverter();
            // TestId is converted to a Guid, and that Guid's string form is passed to CHAR_TO_UUID
            // in the query.
            Guid testGuid = (Guid)guidConverter.Convert(TestId, null, null, null);

            using (var session = NHibernateHelper.GetSession())
            {
                using (var transaction = session.BeginTransaction())
                {
                    // All JumpTestResult rows for this test are removed in one committed
                    // transaction before the base deletion runs.
                    string query =
                        "DELETE FROM JumpTestResult WHERE TEST=CHAR_TO_UUID(:testGuid)";
                    session.CreateSQLQuery(query).SetParameter("testGuid", testGuid.ToString()).ExecuteUpdate();
                    transaction.Commit();
                }

                session.Close();
            }

            base.Delete();
        }
    }
}
