/*
 * Handles the wireless side of a test. It puts up to two units, EMG ones first, on Full transfer
 * rate and sends every given unit a Start request in the background. A polling timer handler
 * re-sends Start to wireless units that have not reached it, or asks `_dsu` for status once all
 * have. It also reads one sensor's channel into its test data, keying samples by timestamp, and
 * uses three one-shot timers to report data and decide when the transfer is over.
 * `FinishSensorDataTransfer` then drops the communication channels of that muscle's sensors on the
 * unit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using Caliburn.Micro;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Common.Extensions;
using Privivia.ObdeRex.Domain.Entities.Enums;
using static Privivia.ObdeRex.Domain.Entities.Shared.CommonStructures;
using Privivia.ObdeRex.Domain.Entities.Template;
using Privivia.ObdeRex.Domain.Entities.Units;
using Privivia.ObdeRex.Domain.Interfaces.Person;
using Privivia.ObdeRex.Domain.Interfaces.Sensors;
using Privivia.ObdeRex.Domain.Interfaces.Shared;
using Privivia.ObdeRex.Domain.Interfaces.Template;
using Privivia.ObdeRex.Domain.Interfaces.Tests;
using Privivia.ObdeRex.Domain.Interfaces.Units;

namespace Privivia.ObdeRex.Domain.Entities.Tests
{
    public partial class TestBase : ITestBase
    {
        /// <summary>
        /// A single `counter` is shared by both loops, so at most two units get Full rate, and
        /// units with a muscle come first. A unit not picked keeps its current
        /// `DefaultTransferRate`. For example, with three wireless EMG units, the first two get
        /// Full and the loop breaks.
        /// </summary>
        private void TryStartWireless(List<IUnit> wirelessUnits, bool customRecording, Recording recording) // one unit per muscle
        {
            // try to start wireless only for Emg units
            var counter = 0;
            var emgUnits = UnitTypesList.Where(t => t.Muscle != null).ToList();
            var neuroMonitorUnits = UnitTypesList.Where(t => t.Muscle == null).ToList();

            // Grouping by `PreferredSensor.Unit` visits each physical unit once, even when several
            // template entries point at sensors on the same unit.
            foreach (var emgUnit in emgUnits.GroupBy(t => t.PreferredSensor.Unit).Select(tu => tu.Key).ToList())
            {
                // `IUnit` is an interface, so this match compares references and needs the same
                // unit instance that is in `wirelessUnits`.
                var wUnit = wirelessUnits.FirstOrDefault(wu => wu == emgUnit);
                if (wUnit != null && counter < 2)
                {
                    wUnit.DefaultTransferRate = Privivia.ObdeRex.Domain.Entities.Units.TransferRate.Full;
                    counter++;
                }

                if (counter == 2) break; // maximum two mobile ARM.DOT can be connected (in RTS mode)
            }

            // if not, try with a NM unit
            if (counter < 2)
            {
                // This loop is reached only when fewer than two EMG units matched, and it carries
                // on from their count. One matched EMG unit leaves one slot for a unit without a
                // muscle.
                foreach (var neuroUnit in neuroMonitorUnits.GroupBy(t => t.PreferredSensor.Unit).Select(tu => tu.Key).ToList())
                {
                    var wUnit = wirelessUnits.FirstOrDefault(wu => wu == neuroUnit);
                    if (wUnit != null && counter < 2)
                    {
                        wUnit.DefaultTransferRate = Privivia.ObdeRex.Domain.Entities.Units.TransferRate.Full;
                        counter++;
                    }

                    if (counter == 2) break; // maximum two mobile ARM.DOT can be connected (in RTS mode)
                }
            }

            // try to start wireless X frequency event if no EMG unit
            Task.Factory.StartNew(() =>
            {
                // This runs on a task that is not awaited, so the method returns before any
                // request is sent. Every unit in the list gets a Start request at its own
                // `DefaultTransferRate`, not only the two that were set to Full.
                foreach (var wirelessUnit in wirelessUnits)
                {
                    // no more than two mobile modules can operate in one time!
                    if (wirelessUnit.IsWireless)
                    {
                        // Wireless units get `Unconditional` packet fail mode before their Start
                        // request is sent.
                        wirelessUnit.PacketFailMode = PacketFailMode.Unconditional;
                    }

                    wirelessUnit.RequestData(TransmitMode.AutoSend,
                        WirelessMode.Start,
                        wirelessUnit.DefaultTransferRate,
                        customRecording ? recording : wirelessUnit.DefaultRecording,
                        Privivia.ObdeRex.Domain.Entities.Units.DataPackageMode.Standard,
                        RequestedDataType.CalcData,
                        FileActionCommand.UseStandardFileName,
                        CommandToUnit.NotUsed);
                }
            });
        }

        /// <summary>
        /// Rebuilds `Sensors` and `Units` from the live units known to the network proxy, matching
        /// on `SensorId`. The template's `PreferredSensor` is replaced with the live instance so
        /// that later reference comparisons, such as the template lookup in `ProcessReceivedData`,
        /// find it.
        /// </summary>
        private void UpdateUnitsList() // for incremental tests only
        {
            Sensors.Clear();
            Units.Clear();

            var allSensors = IoC.Get<INetProxy>().Units.SelectMany(t => t.Sensors).ToList();

            foreach (var unitType in ProtocolStep.Template.UnitTypes)
            {
                var sens = allSensors.FirstOrDefault(d => d.SensorId == unitType.PreferredSensor.SensorId);
                unitType.PreferredSensor = sens;
                if (sens == null) continue;

                // The `Contains` checks keep each sensor and unit listed once when template
                // entries share them.
                if (!Sensors.Contains(unitType.PreferredSensor)) Sensors.Add(unitType.PreferredSensor);
                if (!Units.Contains(unitType.PreferredSensor.Unit)) Units.Add(unitType.PreferredSensor.Unit);
            }
        }

        /// <summary>
        /// Handles the polling timer. If every wireless unit is in Start mode it only asks `_dsu`
        /// for status, when `_dsu` is set. Otherwise it re-sends Start to each lagging unit with
        /// that unit's `DefaultRecording`.
        /// </summary>
        private void Elapsed(object sender, EventArgs eventArgs)
        {
            if (!Units.Any(t => t.IsWireless && t.WirelessMode != WirelessMode.Start))
            {
                _dsu?.GetStatus(true, false);
            }
            else
            {
                foreach (var unit in Units.Where(unit => unit.IsWireless).Where(unit => unit.WirelessMode != WirelessMode.Start).ToList())
                {
                    unit.RequestData(TransmitMode.AutoSend,
                        WirelessMode.Start,
                        unit.DefaultTransferRate,
                        unit.DefaultRecording,
                        Privivia.ObdeRex.Domain.Entities.Units.DataPackageMode.Standard,
                        RequestedDataType.CalcData,
                        FileActionCommand.UseStandardFileName,
                        CommandToUnit.NotUsed);
                }
            }

            // The condition is read again after the requests, and `_timer` is restarted only while
            // some wireless unit is still not in Start mode. Polling therefore stops once all
            // units have started.
            if (Units.Any(t => t.IsWireless && t.WirelessMode != WirelessMode.Start)) _timer.Start();
        }
        /// <summary>
        /// Consumes one sensor's channel until the channel completes. The method returns early,
        /// logging only a missing template unit, when no template unit or test data matches the
        /// sensor. `canActivateTimer` controls whether the start-delay and WDR timers may run.
        /// </summary>
        private async Task ProcessReceivedData(ISensor sensor, global::System.Threading.Channels.ChannelReader<RoutingDataContainer> chReader, bool canActivateTimer)
        {
            var activateTimer = canActivateTimer;
            var templateUnit = ProtocolStep.Template.UnitTypes.FirstOrDefault(t => t.PreferredSensor != null && t.PreferredSensor == sensor);
            

            if (templateUnit == null)
            {
                Logger.Info($"[TestBase] > Couldn't found template unit for sensor {sensor.Name}");
                return;
            }

            var testData = Data.SingleOrDefault(t => t.TemplateUnit != null && t.TemplateUnit == templateUnit);

            if (testData == null) return;

            sensor.TransferTimerActivated = true;

            // Timing: the 2000 ms start-delay timer arms the WDT only if no item arrives first.
            // The 300 ms WDT ends the transfer, and the 1000 ms WDR reports data after the first
            // sample of a batch.
            var transferStartDelayTimer = new Timer(2000) { AutoReset = false };
            var wdtTimer = new Timer(300) { AutoReset = false };
            var wdrTimer = new Timer(1000) { AutoReset = false };

            transferStartDelayTimer.Elapsed +=
                (_, _) =>
                {
                    // `activateTimer` is a captured local set to false after the loop, so a late
                    // firing does nothing once reading has ended.
                    if (activateTimer)
                    {
                        Logger.Info($"[TestBase] > Transfer start delay timer elapsed for {sensor.Name}, activating WDT timer");
                        wdtTimer.Start();
                    }
                };

            wdtTimer.Elapsed += (_, _) =>
            {
                // If WDR is still pending when the WDT fires, its report is made at once and WDR
                // is stopped. The final samples are reported once before the transfer is closed.
                if (wdrTimer.Enabled)
                {
                    wdrTimer.Stop();

                    Logger.Info($"[TestBase] > WDR timer NOT elapsed for {sensor.Name}");
                    OnWirelessDataReady(testData);
                }

                FinishSensorDataTransfer(sensor);
            };

            wdrTimer.Elapsed += (_, _) =>
            {
                Logger.Info($"[TestBase] =======> WDR timer elapsed for {sensor.Name}");
                OnWirelessDataReady(testData);
            };

            var normValueUpdated = false;

            if (activateTimer)
            {
                Logger.Info($"[TestBase] > Timer activated for sensor {sensor.Name}");
            }
            else
            {
                Logger.Info($"[TestBase] > Timer NOT activated for sensor {sensor.Name}");
            }

            transferStartDelayTimer.Start();

            // `WaitToReadAsync` returns false only when the channel is completed and empty, which
            // ends the loop.
            while (await chReader.WaitToReadAsync())
            {
                // The first item stops the start-delay timer, so that 2 s path matters only when
                // nothing arrives at all.
                if (transferStartDelayTimer.Enabled)
                {
                    transferStartDelayTimer.Stop();
                }

                using var data = await chReader.ReadAsync();

                if (data.RawDataList.Any())
                {
                    foreach (var raw in data.RawDataList)
                    {
                        // `Reset` runs for every raw entry, including entries for other sensors
                        // that the next line skips.
                        if (activateTimer) wdtTimer.Reset(); // activate WDT timer

                        if (sensor != raw.Sensor) continue;

                        // The first element is the timestamp used as the key, and the whole array,
                        // timestamp included, is stored. For example, {120, 0.4, 0.7} is stored
                        // under key 120.
                        var t = (int)raw.Data[0];
                        var d = new object[raw.Data.Length];
                        Array.Copy(raw.Data, d, d.Length);

                        testData.TestSide = TestSide;
                        testData.SampleRate = raw.Sensor.Unit.SampleRate;

                        // Normalisation is looked up once per call, using the latest entry by
                        // `DateAndTime` for the template muscle. The flag is set even when no
                        // entry exists, so the lookup is not repeated.
                        if (_emgNormalized && !normValueUpdated)
                        {
                            var emgNorm = Person.Normalizations.Where(t => t.Muscle == templateUnit.Muscle).OrderBy(t => t.DateAndTime).LastOrDefault();

                            if (emgNorm != null)
                            {
                                // Converts the enum to its underlying value. Any side other than 5
                                // is copied to `NormSide`, and 5 leaves `NormSide` unchanged.
                                var side = Convert.ChangeType(templateUnit.Side, templateUnit.Side.GetTypeCode());

                                if (side != null && (int)side != 5) testData.NormSide = (TestSide)side;

                                testData.NormValue = emgNorm.NormValue;
                                testData.Mvc = emgNorm.Mvc;
                            }

                            normValueUpdated = true;
                        }

                        // A repeated timestamp overwrites the earlier sample, so the last arrival
                        // wins. Both branches log every time and add a tagged line when
                        // `LogTransferredData` is set.
                        if (!testData.RawData.ContainsKey(t))
                        {
                            testData.RawData.Add(t, d);
                            if (LogTransferredData)
                            {
                                Logger.InfoFormat("[TestBase] > Saving data for {0}, time:{1}", sensor.Name, t);
                            }
                            Logger.InfoFormat("Saving data for {0}, time:{1}", sensor.Name, t);
                        }
                        else
                        {
                            testData.RawData[t] = d;
                            if (LogTransferredData)
                            {
                                Logger.InfoFormat("[TestBase] > Double timestamp on sensor: {0}, time:{1}", sensor.Name, t);
                            }
                            Logger.InfoFormat("Double timestamp on sensor: {0}, time:{1}", sensor.Name, t);
                        }

                        // `Buffer` drops by one for every stored sample, duplicates included.
                        testData.Buffer--;

                        // `&` on two bools gives the same result as `&&`. WDR starts on the first
                        // sample after it last stopped or fired.
                        if ((!wdrTimer.Enabled) & activateTimer) wdrTimer.Start();
                    }

                    // Listeners are notified once per container that holds samples, in addition to
                    // the timer callbacks.
                    OnWirelessDataReady(testData);
                }
                else
                {
                    // in case that wireless transfer was finished (TC package received)
                    if (data.LogicalCommands.Any(a => a.Key == RdCommand.TerminateCommunication) &&
                        data.LogicalCommands[RdCommand.TerminateCommunication])
                    {
                        // A container with no samples whose `TerminateCommunication` flag is true
                        // resets the WDT even when `activateTimer` is false.
                        wdtTimer.Reset();
                    }
                }
            }

            // Clearing the flag makes a pending start-delay callback a no-op. The timers still
            // running are then stopped.
            activateTimer = false;

            if (wdrTimer.Enabled) { wdrTimer.Stop(); Logger.Info($"WDR timer  for sensor {sensor.Name} deactivated"); }
            if (wdtTimer.Enabled) { wdtTimer.Stop(); Logger.Info($"WDT timer  for sensor {sensor.Name} deactivated"); }
        }
        /// <summary>
        /// Called from the WDT callback on a timer thread. It notifies `OnWdtFinished` first, then
        /// removes the channel from this sensor and from every sensor on the same unit with the
        /// same muscle, which includes this sensor again.
        /// </summary>
        private void FinishSensorDataTransfer(ISensor sensor)
        {
            Logger.Info($"[TestBase] > =======> {sensor.Name} finished data transfer");

            OnWdtFinished(sensor);

            sensor.RemoveComChannel();

            foreach (var s in sensor.Unit.Sensors.Where(s => s.Muscle == sensor.Muscle).ToList())
            {
                s.RemoveComChannel();
            }
        }
    }
}
