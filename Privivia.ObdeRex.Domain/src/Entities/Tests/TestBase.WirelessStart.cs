/*
 * Sends a start-recording request to each wireless unit, then blocks the calling thread until
 * every unit reports WirelessMode.Start or the wait gives up, and finally tells the test view and
 * the debugger how it went. A first pass asks each unit in turn and waits up to two seconds for
 * its Status to gain the Delayed flag; units that confirm are marked as in use. A one-shot timer
 * then asks again, on a timer thread, for every unit not yet in Start mode and counts those rounds
 * in retries, while the calling thread polls every 50 ms. The shared flag canStart stops the retry
 * rounds once the wait is over. In trigger mode, units that never started are removed from Data,
 * Sensors and Units before the error is published.
 */
using AutoMapper;
using Caliburn.Micro;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Messages;
using Privivia.ObdeRex.Domain.Entities.Sensors;
using Privivia.ObdeRex.Domain.Entities.Template;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Entities.Units;
using Privivia.ObdeRex.Domain.Helpers;
using Privivia.ObdeRex.Domain.Interfaces.Messages;
using Privivia.ObdeRex.Domain.Interfaces.Report;
using Privivia.ObdeRex.Domain.Interfaces.Sensors;
using Privivia.ObdeRex.Domain.Interfaces.System;
using Privivia.ObdeRex.Domain.Interfaces.Template;
using Privivia.ObdeRex.Domain.Interfaces.Tests;
using Privivia.ObdeRex.Domain.Interfaces.TestResults;
using Privivia.ObdeRex.Domain.Interfaces.Units;
using Privivia.ObdeRex.Domain.Properties;
using MoreLinq;
using MoreLinq.Extensions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Xml.Serialization;
using UnitStatus = Privivia.ObdeRex.Domain.Entities.Units.UnitStatus;

namespace Privivia.ObdeRex.Domain.Entities.Tests;

public partial class TestBase : ITestBase, IResultsSource, ICloneable, INotifyPropertyChanged, IExportable, IReportDataContainer
{
    /// <summary>
    /// Signature for handlers that receive a list of units reported as unsynced.
    /// </summary>
    public delegate void UnsyncedSensorEventHandler(List<IUnit> unsyncedUnits);

    /// <summary>
    /// Blocks the caller for several seconds, since each unit's confirmation is awaited by
    /// sleeping, so it must not run on the UI thread that the published messages are sent to. When
    /// customRecording is false, recording is ignored and each unit's DefaultRecording is sent
    /// instead.
    /// </summary>
    private void PrepareUnitsForDataRequest(List<IUnit> wirelessUnits, bool customRecording, Recording recording)
    {
        // One timer is reused for every unit, both here and in the retry rounds; with AutoReset
        // false it sets Enabled to false when it fires once, and the wait loops rely on that to
        // stop.
        var requestTimeout = new global::System.Timers.Timer
        {
            Interval = 2000,
            AutoReset = false
        };

        long ticks;

        foreach (var unit in wirelessUnits)
        {
            // Logs each unit's wireless mode before it is asked to start, so the debugger shows
            // its state at request time.
            var debugMessage = new MessageForTestDebugger(MessageActions.TestDebug, new object[] { string.Format("2> {0} --- WirelessMode: {1}", unit.Name, unit.WirelessMode) });

            EventAggregator.PublishOnUIThreadAsync(debugMessage);

            var canContinue = false;

            PropertyChangedEventHandler? handlerStart = null;
            // Sets canContinue when a Status change leaves the Delayed flag set, which is the
            // unit's confirmation, and then detaches itself through the captured handlerStart
            // variable.
            PropertyChangedEventHandler handlerStart1 = (sender, args) =>
            {
                if (args.PropertyName == "Status" && unit.Status.HasFlag(UnitStatus.Delayed))
                {
                    canContinue = true;

                    unit.PropertyChanged -= handlerStart;
                }
            };

            // Because handlerStart starts as null, this makes it the same delegate as
            // handlerStart1, so the lambda can remove the exact delegate that was subscribed.
            handlerStart += handlerStart1;

            // OBS! Unregister first, to make sure not to register more than one event handler
            unit.PropertyChanged -= handlerStart;
            unit.PropertyChanged += handlerStart;

            if (unit is ImuUnit)
            {
                // HOTFIX: Ugly hack to check if step detection or normal mode
                var templateUnit = UnitTypesList.FirstOrDefault(t => t.PreferredUnit != null && t.PreferredUnit == unit && !t.IsPrimary);

                if (templateUnit != null)
                {
                    // StepDetection is read as text from the non-primary template unit bound to
                    // this IMU; a missing or unparsable value leaves stepDetectionMode false, so
                    // only the text "true" (any casing) selects AccOnly packages.
                    var stepDetection = templateUnit.GetProperty("StepDetection");

                    var stepDetectionMode = false;
                    bool.TryParse(stepDetection, out stepDetectionMode);

                    if (stepDetectionMode)
                    {
                        unit.RequestData(TransmitMode.AutoSend, WirelessMode.Start, unit.DefaultTransferRate, customRecording ? recording : unit.DefaultRecording, DataPackageMode.AccOnly, RequestedDataType.CalcData, FileActionCommand.UseStandardFileName);
                        Logger.InfoFormat("Step detection mode for {0}", unit.Name);
                    }
                    else
                    {
                        unit.RequestData(TransmitMode.AutoSend, WirelessMode.Start, unit.DefaultTransferRate, customRecording ? recording : unit.DefaultRecording, DataPackageMode.Standard, RequestedDataType.CalcData, FileActionCommand.UseStandardFileName);
                    }
                }
                else
                {
                    unit.RequestData(TransmitMode.AutoSend, WirelessMode.Start, unit.DefaultTransferRate, customRecording ? recording : unit.DefaultRecording, DataPackageMode.Standard, RequestedDataType.CalcData, FileActionCommand.UseStandardFileName);
                }
            }
            else
            {
                unit.RequestData(TransmitMode.AutoSend, WirelessMode.Start, unit.DefaultTransferRate, customRecording ? recording : unit.DefaultRecording, DataPackageMode.Standard, RequestedDataType.CalcData, FileActionCommand.UseStandardFileName);
            }
            
            // Start restarts the full 2000 ms interval, because the timer was stopped after the
            // previous unit.
            requestTimeout.Start();

            // Polls every 50 ms until the handler confirms or the timer fires, so each unit waits
            // about 2 s at most before the loop moves on.
            while (!canContinue && requestTimeout.Enabled)
            {
                Thread.Sleep(50);
            }

            requestTimeout.Stop();
            // Detaches the handler even on timeout, so a late status change cannot set a flag
            // nobody reads any more.
            unit.PropertyChanged -= handlerStart;

            if (canContinue)
            {
                // Only confirmed units are marked in use; an unconfirmed unit can still reach
                // Start mode later through the retry rounds.
                unit.InUse = true;
                
                if (unit is EmgDualUnit || unit is EgmDualUnit)
                {
                    // Dual units record one sensor more than the underlying value of CableType;
                    // for example, a value of 0 gives 1 sensor and 1 gives 2.
                    unit.SensorsUsedInTest = (int)unit.CableType + 1;
                    _unitSensors.Add(unit, (int)unit.CableType + 1);
                }
            }
        }

        // Taken once after the first pass, so both the success and the error debug messages carry
        // the same tick stamp.
        ticks = DateTime.Now.Ticks;

        var timeoutTimer = new global::System.Timers.Timer
        {
            AutoReset = false,
            Interval = 2000
        };

        // Counts completed retry rounds; it is increased on the timer thread and read by the Delay
        // wait loop below.
        var retries = 0;

        // Cleared once the wait ends, so a retry round that fires afterwards returns at once
        // instead of asking units to start again.
        var canStart = true;

        // Runs on a timer thread each time timeoutTimer fires. A round re-requests only the units
        // not yet in Start mode, waits up to 2 s for each one, then rearms the timer and counts
        // itself.
        void TimeoutReset(object sender, ElapsedEventArgs args)
        {
            if (!canStart)
            {
                return;
            }

            var delayedUnits = wirelessUnits.Where(t => t.WirelessMode != WirelessMode.Start).ToList();

            // When every unit has started, the timer is not rearmed, so the rounds end on their
            // own.
            if (!delayedUnits.Any())
            {
                return;
            }

            try
            {
            foreach (var unit in delayedUnits)
            {
                var canContinue = false;

                PropertyChangedEventHandler? handlerStart = null;
                PropertyChangedEventHandler handlerStart1 = (s, a) =>
                {
                    if (a.PropertyName == "Status" && unit.Status.HasFlag(UnitStatus.Delayed))
                    {
                        canContinue = true;

                        unit.PropertyChanged -= handlerStart;
                    }
                };

                handlerStart += handlerStart1;

                // OBS! Unregister first, to make sure not to register more than one event handler
                unit.PropertyChanged -= handlerStart;
                unit.PropertyChanged += handlerStart;

                if (unit is ImuUnit)
                {
                    // HOTFIX: Ugly hack to check if step detection or normal mode
                    var templateUnit = UnitTypesList.FirstOrDefault(t => t.PreferredUnit != null && t.PreferredUnit == unit && !t.IsPrimary);

                    if (templateUnit != null)
                    {
                        var stepDetection = templateUnit.GetProperty("StepDetection");

                        var stepDetectionMode = false;
                        bool.TryParse(stepDetection, out stepDetectionMode);

                        if (stepDetectionMode)
                        {
                            unit.RequestData(TransmitMode.AutoSend, WirelessMode.Start, unit.DefaultTransferRate, customRecording ? recording : unit.DefaultRecording, DataPackageMode.AccOnly, RequestedDataType.CalcData, FileActionCommand.UseStandardFileName);
                            Logger.InfoFormat("Step detection mode for {0}", unit.Name);
                        }
                        else
                        {
                            unit.RequestData(TransmitMode.AutoSend, WirelessMode.Start, unit.DefaultTransferRate, customRecording ? recording : unit.DefaultRecording, DataPackageMode.Standard, RequestedDataType.CalcData, FileActionCommand.UseStandardFileName);
                        }
                    }
                    else
                    {
                        unit.RequestData(TransmitMode.AutoSend, WirelessMode.Start, unit.DefaultTransferRate, customRecording ? recording : unit.DefaultRecording, DataPackageMode.Standard, RequestedDataType.CalcData, FileActionCommand.UseStandardFileName);
                    }
                }
                else
                {
                    unit.RequestData(TransmitMode.AutoSend, WirelessMode.Start, unit.DefaultTransferRate, customRecording ? recording : unit.DefaultRecording, DataPackageMode.Standard, RequestedDataType.CalcData, FileActionCommand.UseStandardFileName);
                }

                // This is the same requestTimeout as in the first pass; the calling thread is only
                // polling unit modes at this point, so the timer is free for this use.
                requestTimeout.Start();

                while (!canContinue && requestTimeout.Enabled)
                {
                    Thread.Sleep(50);
                }

                requestTimeout.Stop();
                unit.PropertyChanged -= handlerStart;
            }
            }
            finally
            {
                // Rearmed before retries is increased, so the next round is already scheduled when the
                // Delay loop sees the new count.
                timeoutTimer.Start();
                retries++;
            }
        }

        // Retry rounds are scheduled only when at least one unit's type derives from
        // WirelessUnitBase; otherwise no round will come, so the timer only ends the Delay wait
        // after the 8 s that the two rounds take for one unit.
        if (wirelessUnits.Any(w => w.GetType().IsSubclassOf(typeof(WirelessUnitBase))))
        {
            timeoutTimer.Elapsed += TimeoutReset;
            timeoutTimer.Start();
        }
        else
        {
            timeoutTimer.Elapsed += (_, _) => retries = 2;
            timeoutTimer.Interval = 8000;
            timeoutTimer.Start();
        }

        switch (WirelessWaitType)
        {
            case WirelessWaitTypes.Delay:
                // Ends once all units have started or two rounds have completed. With one unit
                // that never answers, round one fires at 2 s and waits until 4 s, round two fires
                // at 6 s and waits until 8 s, and the loop ends then, with retries at 2.
                while (wirelessUnits.Any(t => t.WirelessMode != WirelessMode.Start) && retries < 2)
                {
                    Thread.Sleep(50);
                }
                break;
            case WirelessWaitTypes.Trigger:
                // Trigger mode does not count rounds; it waits until every unit has started or
                // SkipWirelessStartWait is set from elsewhere. Any other wait type skips waiting
                // and goes straight to the check below.
                while (wirelessUnits.Any(t => t.WirelessMode != WirelessMode.Start) && !SkipWirelessStartWait)
                {
                    Thread.Sleep(50);
                }
                break;
        }
        
        // From here on, timer rounds return without acting, including on the error path, which
        // returns without stopping timeoutTimer.
        canStart = false;
        
        if (wirelessUnits.Any(w => w.WirelessMode != WirelessMode.Start))
        {
            if (WirelessWaitType == WirelessWaitTypes.Trigger)
            {
                // Drops each unit that failed to start, along with its template data entries and
                // those of its sensors that the test holds, so the test runs with the units that
                // did start.
                foreach (var unit in wirelessUnits.Where(t => t.WirelessMode != WirelessMode.Start))
                {
                    Data.Where(t => t.TemplateUnit.PreferredUnit != null && t.TemplateUnit.PreferredUnit == unit).ToList()
                        .ForEach(t => Data.Remove(t));
                    unit.Sensors.Where(a => Sensors.Contains(a)).ToList().ForEach(a => Sensors.Remove(a));
                    Units.Remove(unit);
                }
            }
            
            IMessage message;
            
            // The second value is true for every wait type except Delay, which tells the view
            // whether the failed units were handled by trigger mode.
            message = new MessageForTestView(MessageActions.InitializingWireless, new object[] { TestStartResult.WirelessStartRecordError, WirelessWaitType != WirelessWaitTypes.Delay });

            EventAggregator.PublishOnUIThreadAsync(message);
            
            message = new MessageForTestDebugger(MessageActions.TestDebug, new object[] { string.Format("{0} --> Wireless start record error", ticks) });

            EventAggregator.PublishOnUIThreadAsync(message);

            return;
        }
        
        // All units started, so no further retry round is needed.
        timeoutTimer.Stop();
        
        {
            IMessage message;

            message = new MessageForTestView(MessageActions.InitializingWireless,
                new object[] { TestStartResult.WirelessStarted });

            EventAggregator.PublishOnUIThreadAsync(message);

            message = new MessageForTestDebugger(MessageActions.TestDebug,
                new object[] { string.Format("{0} --> Wireless started", ticks) });

            EventAggregator.PublishOnUIThreadAsync(message);
        }
    }
}
