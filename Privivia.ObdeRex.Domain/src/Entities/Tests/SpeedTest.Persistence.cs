/*
 * Saves a speed test with its template, channels and results, trimming each channel's raw samples
 * first. SaveAll persists the test, then branches on the test condition. Each branch marks and
 * saves a template: the protocol step's template for Res, Ovr and Rus, otherwise _template. It
 * then builds time windows from result Start and End values shifted by TimestampOffset, drops
 * every sample whose key lies outside them, and saves each channel. For Rus, a primary laser
 * channel also has its readings before TimestampOffset rewritten. Results are saved last, and any
 * failure jumps to one exit that logs a warning and returns false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using Castle.Core.Logging;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Sensors;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Interfaces.Repository;
using Privivia.ObdeRex.Domain.Interfaces.Template;
using Privivia.ObdeRex.Domain.Interfaces.Tests;
using Privivia.ObdeRex.Domain.Interfaces.TestResults;
using Privivia.ObdeRex.Domain.Services.Tools;
using Newtonsoft.Json;

namespace Privivia.ObdeRex.Domain.Entities.Tests
{
    /// <summary>
    /// Serializable speed test whose SaveAll override reads _template, _startMode, Results, Data
    /// and TimestampOffset to decide what gets stored.
    /// </summary>
    public partial class SpeedTest : TestBase
    {
        #region Save all

        /// <summary>
        /// Returns true only when the exit is reached with no failure recorded; a null _template
        /// returns false at once, before anything is saved or logged. With overrideDal, the test,
        /// template and results go through NHibernateHelper.EmergencySave, whose outcome is never
        /// checked, and most branches also ignore the channel save result.
        /// </summary>
        public override bool SaveAll(bool overrideDal = false)
        {
            if (_template == null)
            {
                return false;
            }

            // result starts true and turns false only at the exit when succeeded was cleared;
            // errorMessage is the text appended to that warning.
            var result = true;
            var succeeded = true;
            var errorMessage = "";

            // dataToKeep holds flat Start, End pairs: even indexes are starts and odd indexes the
            // matching ends, which is why every trimming loop steps by two.
            var dataToKeep = new List<int>();
            // changeIndex is how far, in key units, a window reaches back before a result's Start;
            // with TimestampOffset 20000 it gives startTime 18500.
            var changeIndex = 1500;

            // Changing StartTime for Sprint Start
            if (_startMode == StartModes.SprintStartOg || _startMode == StartModes.SprintStartOsg)
            {
                // Both sprint-start modes widen the reach back to 5000, so the same
                // TimestampOffset 20000 gives startTime 15000.
                changeIndex = 5000;
            }

            // Changing StartTime for Sprint Start
            var startTime = TimestampOffset - changeIndex;

            // With overrideDal, TestId is reset to 0 before the emergency save; otherwise the app
            // data manager persists the test, and a failure skips every later save.
            if (overrideDal)
            {
                TestId = 0;
                NHibernateHelper.EmergencySave(this);
            }
            else
            {
                if (!IoC.Get<IAppDataManager>().Persist(this))
                {
                    succeeded = false;
                    errorMessage = "Speed test failed to save.";
                    // goto ret leaves the template, channels and results unsaved; only the warning
                    // and the return follow.
                    goto ret;
                }
            }

            // Res and Ovr mark and save the protocol step's template rather than _template, then
            // trim every channel to windows built from the Basic results.
            if (_template.Condition.TestConditionId == TestConditionCode.Res ||
                _template.Condition.TestConditionId == TestConditionCode.Ovr)
            {
                ProtocolStep.Template.HasTests = true;
                    if (overrideDal)
                    {
                        NHibernateHelper.EmergencySave(ProtocolStep.Template);
                    }
                    else
                    {
                        if (!IoC.Get<IAppDataManager>().Persist(ProtocolStep.Template))
                        {
                            succeeded = false;
                            errorMessage = "Speed test template failed to save.";
                            goto ret;
                        }
                    }

                // Only results flagged Basic add windows, each contributing its Start and End.
                foreach (var r in Results.Cast<SpeedTestResult>().Where(r => r.Basic))
                {
                    dataToKeep.Add(r.Start);
                    dataToKeep.Add(r.End);
                }

                // Channels with no samples are skipped and not saved here.
                foreach (var ch in Data.Where(t => t.RawData.Count > 0))
                {
                    // ToList takes a snapshot, so entries can be removed from ch.RawData while the
                    // snapshot is being enumerated.
                    var rawData = ch.RawData.ToList();
                    
                    // dataToRemove collects the keys inside any window, and these are the keys
                    // that survive; a key in overlapping windows is listed twice, which does not
                    // change the outcome.
                    var dataToRemove = new List<int>();

                    for (int i = 0; i < dataToKeep.Count; i = i + 2)
                    {
                        // The window runs from Start + startTime to End + TimestampOffset,
                        // inclusive: with TimestampOffset 20000, changeIndex 1500, Start 300 and
                        // End 2400, it keeps keys 18800 through 22400.
                        int start = dataToKeep[i] + startTime;
                        int end = dataToKeep[i + 1] + TimestampOffset;

                        dataToRemove.AddRange(rawData.Where(kvp => kvp.Key >= start && kvp.Key <= end).Select(kvp => kvp.Key));
                    }

                    // Every key not collected is removed; if no result is Basic, dataToKeep is
                    // empty and the channel is saved with all its samples.
                    if (dataToKeep.Any())
                    {
                        foreach (var kvp in rawData.Where(kvp => !dataToRemove.Contains(kvp.Key)))
                        {
                            ch.RawData.Remove(kvp.Key);
                        }
                    }

                    
                    // This branch passes overrideDal to SaveAll; without overrideDal, a
                    // failure jumps to the exit.
                    if (ch.SaveAll(overrideDal) == false && !overrideDal)
                    {
                        succeeded = false;
                        errorMessage = "Speed test data failed to save.";
                        goto ret;
                    }
                }
            }
            else if (_template.Condition.TestConditionId == TestConditionCode.Rus)
            {
                // Rus also saves the protocol step's template, but its windows begin at Start +
                // TimestampOffset, with no changeIndex reach back.
                ProtocolStep.Template.HasTests = true;
                if (overrideDal)
                {
                    NHibernateHelper.EmergencySave(ProtocolStep.Template);
                }
                else
                {
                    if (!IoC.Get<IAppDataManager>().Persist(ProtocolStep.Template))
                    {
                        succeeded = false;
                        errorMessage = "Speed test template failed to save.";
                        goto ret;
                    }
                }



                foreach (var r in Results.Cast<SpeedTestResult>().Where(r => r.Basic))
                {
                    dataToKeep.Add(r.Start);
                    dataToKeep.Add(r.End);
                }

                // Without any Basic result, the channels are saved untouched in the else branch
                // below.
                if (dataToKeep.Any())
                {                    
                    foreach (var ch  in Data.Where(t => t.RawData.Count > 0))
                    {

                        var rawData = ch.RawData.ToList();
                         
                        var dataToRemove = new List<int>();

                        for (int i = 0; i < dataToKeep.Count; i = i + 2)
                        {
                            // With TimestampOffset 20000, Start -800 and End 1500, the window
                            // keeps keys 19200 through 21500.
                            int start = dataToKeep[i] + TimestampOffset;
                            int end = dataToKeep[i + 1] + TimestampOffset;

                            dataToRemove.AddRange(rawData.Where(kvp => kvp.Key >= start && kvp.Key <= end).Select(kvp => kvp.Key));                           
                        }
                        
                        foreach (var kvp in rawData.Where(kvp => !dataToRemove.Contains(kvp.Key)))
                        {
                            ch.RawData.Remove(kvp.Key);
                        }

                        // Changing the raw data for TW to timestamp offset 
                        if (ch.TemplateUnit.PreferredSensor is LaserSensor && ch.TemplateUnit.IsPrimary) // TW HDT
                        {
                            // Keys below TimestampOffset survive the Rus trimming only when some
                            // Basic result has a negative Start; they are gathered in ascending
                            // order.
                            List<int> dataToChange = new List<int>(ch.RawData.Where(t => t.Key < TimestampOffset).OrderBy(t => t.Key).Select(t => t.Key).ToList());

                            // The rewrite needs at least two such readings; with one or none, the
                            // channel is saved as trimmed.
                            if (dataToChange.Count > 1)
                            {
                                // BinarySearch on this list assumes the keys come out of
                                // ch.RawData in ascending order.
                                var keysList = new List<int>(ch.RawData.Keys);
                                // A non-negative result means a sample sits exactly at
                                // TimestampOffset; a negative one is the bitwise complement of the
                                // index of the first larger key.
                                int TimeoffsetValue = keysList.BinarySearch(TimestampOffset);
                                int indexTWHDT = 0;

                                if (TimeoffsetValue < 0)
                                {
                                    // Math.Abs(x) - 1 turns that complement back into the
                                    // insertion index: keys 100, 200, 300 and offset 250 give -3,
                                    // so lowerIndex is 2 and key 300 is used.
                                    int lowerIndex = Math.Abs(TimeoffsetValue) - 1;

                                    // When the index falls inside the list, the first key above
                                    // TimestampOffset supplies the reference value from slot 1 of
                                    // its sample.
                                    if (lowerIndex >= 0 && lowerIndex <= keysList.Count - 1)
                                    {
                                        var theKey = keysList[lowerIndex];
                                        var kvp = ch.RawData.FirstOrDefault(t => t.Key == theKey);
                                        indexTWHDT = (int)kvp.Value[1];
                                    }
                                    else if (lowerIndex < 0)
                                    {
                                        var theKey = keysList.First();
                                        var kvp = ch.RawData.FirstOrDefault(t => t.Key == theKey);
                                        indexTWHDT = (int)kvp.Value[1];
                                    }
                                    else if (lowerIndex > keysList.Count - 1)
                                    {
                                        // An offset above every key gives lowerIndex equal to
                                        // Count, so the last key supplies the value instead.
                                        var theKey = keysList.Last();
                                        var kvp = ch.RawData.FirstOrDefault(t => t.Key == theKey);
                                        indexTWHDT = (int)kvp.Value[1];
                                    }
                                }
                                else
                                {
                                    // An exact match takes slot 1 of the sample stored at
                                    // TimestampOffset.
                                    var kvp = ch.RawData.FirstOrDefault(t => t.Key == TimestampOffset);
                                    indexTWHDT = (int)kvp.Value[1];
                                }

                                // Every reading before TimestampOffset gets the reference value in
                                // slot 1 and zero in slot 2, so they all carry the value found at
                                // or after the offset.
                                for (int i = 0; i < dataToChange.Count; i++)
                                {
                                    var ChData = ch.RawData.FirstOrDefault(t => t.Key == dataToChange[i]);
                                    ChData.Value[1] = indexTWHDT;
                                    ChData.Value[2] = 0.0f;

                                    // The entry is then removed and added again under the same
                                    // key, holding the changed array.
                                    ch.RawData.Remove(dataToChange[i]);
                                    ch.RawData.Add(ChData.Key, ChData.Value);
                                }
                            }
                        }
                        // With overrideDal the channel save result is ignored; otherwise a failure
                        // jumps to the exit.
                        if (overrideDal)
                        {
                            ch.SaveAll(overrideDal);
                        }
                        else
                        {
                            if (ch.SaveAll() == false)
                            {
                                succeeded = false;
                                errorMessage = "Speed test data failed to save.";
                                goto ret;
                            }
                        }
                    }
                }
                else
                {
                    // With no Basic result, every non-empty channel is saved with all its samples.
                    foreach (var ch in Data.Where(t => t.RawData.Count > 0))
                    {
                        if (overrideDal)
                        {
                            ch.SaveAll(overrideDal);
                        }
                        else
                        {
                            if (ch.SaveAll() == false)
                            {
                                succeeded = false;
                                errorMessage = "Speed test data failed to save.";
                                goto ret;
                            }
                        }
                    }
                }

            }
            else if (_template.Condition.TestConditionId == TestConditionCode.Lfv)
            {
                // Lfv marks and saves _template and keeps a single window, taken only from the
                // first Basic result.
                _template.HasTests = true;
                    if (overrideDal)
                    {
                        NHibernateHelper.EmergencySave(_template);
                    }
                    else
                    {
                        if (!IoC.Get<IAppDataManager>().Persist(_template))
                        {
                            succeeded = false;
                            errorMessage = "Speed test template failed to save.";
                            goto ret;
                        }
                    }

                var basicResult = Results.FirstOrDefault(t => ((SpeedTestResult)t).Basic);
                if (basicResult != null)
                {
                    dataToKeep.Add(basicResult.Start);
                    dataToKeep.Add(basicResult.End);

                    // Logs the window bounds before trimming; the end bound reaches 200 past End +
                    // TimestampOffset.
                    IoC.Get<ILogger>().Info($"Saving data> from>{basicResult.Start + startTime}" +
                                            $" to>{basicResult.End + TimestampOffset + 200}");

                    foreach (var ch in Data.Where(t => t.RawData.Count > 0))
                    {
                        var rawData = ch.RawData.ToList();
                        var dataToRemove = new List<int>();

                        for (int i = 0; i < dataToKeep.Count; i = i + 2)
                        {
                            int start = dataToKeep[i] + startTime;
                            // With TimestampOffset 20000, startTime 18500, Start 300 and End 2400,
                            // the kept keys run from 18800 to 22600.
                            int end = dataToKeep[i + 1] + TimestampOffset + 200;

                            dataToRemove.AddRange(rawData.Where(kvp => kvp.Key >= start && kvp.Key <= end).Select(kvp => kvp.Key));
                        }

                        foreach (var kvp in rawData.Where(kvp => !dataToRemove.Contains(kvp.Key)))
                        {
                            ch.RawData.Remove(kvp.Key);
                        }

                        if (overrideDal)
                        {
                            ch.SaveAll(overrideDal);
                        }
                        else
                        {
                            if (ch.SaveAll(overrideDal) == false)
                            {
                                succeeded = false;
                                errorMessage = "Speed test data failed to save.";
                                goto ret;
                            }
                        }
                    }
                }
                else
                {
                    // Without a Basic result, the channels are saved untrimmed.
                    foreach (var ch in Data.Where(t => t.RawData.Count > 0))
                    {
                        if (overrideDal)
                        {
                            ch.SaveAll(overrideDal);
                        }
                        else
                        {
                            if (ch.SaveAll() == false)
                            {
                                succeeded = false;
                                errorMessage = "Speed test data failed to save.";
                                goto ret;
                            }
                        }
                    }
                }

            }
            else if (_template.Condition.TestConditionId == TestConditionCode.Ada)
            {
                // Ada takes the same steps as Lfv: one window from the first Basic result,
                // reaching back by changeIndex and forward 200 past the offset end.
                _template.HasTests = true;
                if (overrideDal)
                {
                    NHibernateHelper.EmergencySave(_template);
                }
                else
                {
                    if (!IoC.Get<IAppDataManager>().Persist(_template))
                    {
                        succeeded = false;
                        errorMessage = "Speed test template failed to save.";
                        goto ret;
                    }
                }

                var basicResult = Results.FirstOrDefault(t => ((SpeedTestResult)t).Basic);
                if (basicResult != null)
                {
                    dataToKeep.Add(basicResult.Start);
                    dataToKeep.Add(basicResult.End);

                    IoC.Get<ILogger>().Info($"Saving data> from>{basicResult.Start + startTime}" +
                                            $" to>{basicResult.End + TimestampOffset + 200}");

                    foreach (var ch in Data.Where(t => t.RawData.Count > 0))
                    {
                        var rawData = ch.RawData.ToList();
                        var dataToRemove = new List<int>();

                        for (int i = 0; i < dataToKeep.Count; i = i + 2)
                        {
                            int start = dataToKeep[i] + startTime;
                            int end = dataToKeep[i + 1] + TimestampOffset + 200;

                            dataToRemove.AddRange(rawData.Where(kvp => kvp.Key >= start && kvp.Key <= end).Select(kvp => kvp.Key));
                        }

                        foreach (var kvp in rawData.Where(kvp => !dataToRemove.Contains(kvp.Key)))
                        {
                            ch.RawData.Remove(kvp.Key);
                        }

                        if (overrideDal)
                        {
                            ch.SaveAll(overrideDal);
                        }
                        else
                        {
                            if (ch.SaveAll(overrideDal) == false)
                            {
                                succeeded = false;
                                errorMessage = "Speed test data failed to save.";
                                goto ret;
                            }
                        }
                    }
                }
                else
                {
                    foreach (var ch in Data.Where(t => t.RawData.Count > 0))
                    {
                        if (overrideDal)
                        {
                            ch.SaveAll(overrideDal);
                        }
                        else
                        {
                            if (ch.SaveAll() == false)
                            {
                                succeeded = false;
                                errorMessage = "Speed test data failed to save.";
                                goto ret;
                            }
                        }
                    }
                }

            }
            else if (_conditionId == TestConditionCode.Cod)
            {
                // Cod saves _template and keeps one window from the earliest Start to the latest
                // End over all results, Basic or not.
                _template.HasTests = true;
                if (overrideDal)
                {
                    NHibernateHelper.EmergencySave(_template);
                }
                else
                {
                    if (!IoC.Get<IAppDataManager>().Persist(_template))
                    {
                        succeeded = false;
                        errorMessage = "Speed test template failed to save.";
                        goto ret;
                    }
                }

                if (Results.Any())
                {
                    // Results with Starts 100 and 900 and Ends 1200 and 2000, at TimestampOffset
                    // 20000 and startTime 18500, give a window of 18600 to 22200.
                    var minStart = Results.Min(a => a.Start);
                    var maxEnd = Results.Max(a => a.End);

                    minStart = minStart + startTime;
                    maxEnd = maxEnd + TimestampOffset + 200;

                    foreach (var ch in Data.Where(t => t.RawData.Count > 0))
                    {
                        var rawData = ch.RawData.ToList();
                        var dataToRemove = new List<int>();

                        dataToRemove.AddRange(rawData.Where(kvp => kvp.Key >= minStart && kvp.Key <= maxEnd).Select(kvp => kvp.Key));

                        foreach (var kvp in rawData.Where(kvp => !dataToRemove.Contains(kvp.Key)))
                        {
                            ch.RawData.Remove(kvp.Key);
                        }

                        if (overrideDal)
                        {
                            ch.SaveAll(overrideDal);
                        }
                        else
                        {
                            if (ch.SaveAll() == false)
                            {
                                succeeded = false;
                                errorMessage = "Speed test data failed to save.";
                                goto ret;
                            }
                        }
                    }
                }
                else
                {
                    // With no results at all, the channels are saved as recorded.
                    foreach (var ch in Data.Where(t => t.RawData.Count > 0))
                    {
                        if (overrideDal)
                        {
                            ch.SaveAll(overrideDal);
                        }
                        else
                        {
                            if (ch.SaveAll() == false)
                            {
                                succeeded = false;
                                errorMessage = "Speed test data failed to save.";
                                goto ret;
                            }
                        }
                    }
                }
            }

            else
            {
                // Any other condition saves _template and keeps one window from the smallest Start
                // to the largest End over all results, each cast to SpeedTestResult.
                _template.HasTests = true;
                if (overrideDal)
                {
                    NHibernateHelper.EmergencySave(_template);
                }
                else
                {
                    if (!IoC.Get<IAppDataManager>().Persist(_template))
                    {
                        succeeded = false;
                        errorMessage = "Speed test template failed to save.";
                        goto ret;
                    }
                }

                if (Results.Any())
                {
                    dataToKeep.Add(Results.Cast<SpeedTestResult>().Min(t => t.Start));
                    dataToKeep.Add(Results.Cast<SpeedTestResult>().Max(t => t.End));
                }

                foreach (var ch in Data.Where(t => t.RawData.Count > 0))
                {
                    var rawData = ch.RawData.ToList();

                    var dataToRemove = new List<int>();

                    for (int i = 0; i < dataToKeep.Count; i = i + 2)
                    {
                        int start = dataToKeep[i] + startTime;
                        // The end again reaches 200 past End + TimestampOffset, as in the Lfv, Ada
                        // and Cod branches.
                        int end = dataToKeep[i + 1] + TimestampOffset + 200;

                        dataToRemove.AddRange(rawData.Where(kvp => kvp.Key >= start && kvp.Key <= end).Select(kvp => kvp.Key));
                    }

                    if (dataToKeep.Any())
                    {
                        foreach (var kvp in rawData.Where(kvp => !dataToRemove.Contains(kvp.Key)))
                        {
                            ch.RawData.Remove(kvp.Key);
                        }
                    }

                    if (overrideDal)
                    {
                        ch.SaveAll(overrideDal);
                    }
                    else
                    {
                        if (ch.SaveAll() == false)
                        {
                            succeeded = false;
                            errorMessage = "Speed test data failed to save.";
                            goto ret;
                        }
                    }
                }

            }


            // Results are saved only after the test, template and channels; any earlier goto skips
            // them.
            foreach (var testResult in Results)
            {
                if (overrideDal)
                {
                    NHibernateHelper.EmergencySave(testResult);
                }
                else
                {
                    if (!IoC.Get<IAppDataManager>().Persist(testResult))
                    {
                        succeeded = false;
                        errorMessage = "Speed test result failed to save.";
                        // break stops at the first result that fails to save, leaving later ones
                        // unsaved, and falls through to the exit.
                        break;
                    }
                }
            }


            // The one exit for every failure logs the warning with its specific message and turns
            // the return value false.
            ret:
            if (!succeeded)
            {
                IoC.Get<ILogger>().Warn("Test save doesn't succeed. " + errorMessage);
                result = false;
            }

            return result;
        }

        #endregion
    }
}
