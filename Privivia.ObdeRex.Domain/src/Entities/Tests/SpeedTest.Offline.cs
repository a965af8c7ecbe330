/*
 * Replays one recorded sensor batch at a time through the same handlers used for live data, so a
 * finished speed or sprint test can be recalculated. Each call caches its batch in per-sensor
 * fields and raises a "has data" flag. These lists, the flags, _photoCellsList and
 * _contactGridDataBuffer persist between calls. Once the batches needed for the current
 * _conditionId are present, the rows are merged into one ascending timestamp order and passed to
 * ProcessTriggerData, ProcessStartSprintData, ProcessLaserData, ProcessDynaSpeedData or
 * ProcessCodTriggerData, with plotting on and saving off. Otherwise the method stops the test with
 * Stop(false), or returns and waits for the next batch.
 */
using AutoMapper;
using System;
using System.Collections.Generic;
using System.Linq;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Events.EventArgs;
using Privivia.ObdeRex.Domain.Entities.Sensors;
using static Privivia.ObdeRex.Domain.Entities.Shared.CommonStructures;
using Privivia.ObdeRex.Domain.Entities.Template;
using Privivia.ObdeRex.Domain.Entities.Units;
using Privivia.ObdeRex.Domain.Interfaces.Sensors;
using Privivia.ObdeRex.Domain.Interfaces.Tests;
using Privivia.ObdeRex.Domain.Interfaces.Units;

namespace Privivia.ObdeRex.Domain.Entities.Tests
{
    public partial class SpeedTest : TestBase
    {
        /// <summary>
        /// Returns true straight away on several paths that wait for more batches or finish a
        /// legacy or fallback replay; those paths skip the base call. Every other path ends in
        /// base.ProcessOfflineData with a null combined template unit.
        /// </summary>
        protected override bool ProcessOfflineData(OfflineDataReceivedEventArgs eventArgs, ITestBase test,
            TemplateUnit templateUnit, CombinedTemplateUnit combinedTemplateUnit)
        {
            // Only recalculation requests are cached and replayed; any other call goes directly to
            // the base handler at the end.
            if (eventArgs.ShouldRecalculate)
            {
                // Unboxing cast: LastData must hold a boxed bool, or the cast throws. The flag
                // marks the final batch of the current sensor and gates the replay or stop in most
                // conditions below.
                var lastValue = eventArgs.LastData;

                if (eventArgs.Sensor is ITriggerSensor)
                {
                    if (eventArgs.Sensor.Unit is IrMatUnit)
                    {
                        // Element 0 of every row is a boxed int timestamp. Sorting here lets the
                        // later lookups assume ascending order per sensor.
                        _irMatData = eventArgs.Data.OrderBy(t => (int)t[0]).ToList();
                        _irMatSensor = eventArgs.Sensor;
                        _irMatTempUnit = templateUnit;

                        if (_conditionId == TestConditionCode.Cod)
                        {
                            // In the Cod condition, mat batches accumulate across calls in the
                            // keyed buffer, and _irMatData is rebuilt from the whole buffer. Mat
                            // rows from earlier calls therefore take part in the later Cod replay.
                            _contactGridDataBuffer.AddRange(_irMatData.Select(d => new KeyValuePair<int, object[]>((int)d[0], d)).ToList());

                            _irMatData = _contactGridDataBuffer.OrderBy(t => t.Key).Select(a => a.Value).ToList();
                        }
                        else
                        {
                            // In every other condition the buffer is replaced, so it holds only
                            // the newest mat batch.
                            _contactGridDataBuffer = _irMatData.Select(d => new KeyValuePair<int, object[]>((int)d[0], d)).ToList();
                        }

                        _hasIrMatData = true;
                    }
                    else if (eventArgs.Sensor.Unit is PhotocellLegacyUnit)
                    {
                        _photoLegacyData = eventArgs.Data.OrderBy(t => (int)t[0]).ToList();
                        _photoLegacySensor = eventArgs.Sensor;
                        _photoLegacyTempUnit = templateUnit;
                        _hasPhotoLegacyData = true;
                    }
                    else if (eventArgs.Sensor.Unit is PhotocellUnit)
                    {
                        _photoCellData = eventArgs.Data.OrderBy(t => (int)t[0]).ToList();
                        _photoCellSensor = eventArgs.Sensor;
                        _photoCellTempUnit = templateUnit;

                        Tuple<List<object[]>, ISensor, TemplateUnit> tempTuple;
                        tempTuple = new Tuple<List<object[]>, ISensor, TemplateUnit>(_photoCellData, _photoCellSensor, _photoCellTempUnit);
                        // Photocell batches are appended, not replaced, so several gates can each
                        // add one entry. The Sst path compares the count of these entries with the
                        // number of photocell units in the template.
                        _photoCellsList.Add(tempTuple);
                    }
                    else if (eventArgs.Sensor.Unit is StartSprintUnit)
                    {
                        _startSprintData = eventArgs.Data.OrderBy(t => (int)t[0]).ToList();
                        _startSprintSensor = eventArgs.Sensor;
                        _startSprintTempUnit = templateUnit;
                        _hasStartSprintData = true;
                    }
                }

                if (eventArgs.Sensor is LaserSensor)
                {
                    _laserData = eventArgs.Data.OrderBy(t => (int)t[0]).ToList();
                    _laserSensor = eventArgs.Sensor;
                    _laserTempUnit = templateUnit;
                    _hasLaserData = true;
                }

                if (eventArgs.Sensor is ImuSensor)
                {
                    // Left, Middle and Na all feed the left-leg buffer. Only Right fills the
                    // right-leg buffer.
                    switch (eventArgs.TemplateUnit.Side)
                    {
                        case BodySide.Left:
                        case BodySide.Middle:
                        case BodySide.Na:
                            // ToDictionary throws if two rows in the batch share a timestamp.
                            _leftLegDataBuffer = eventArgs.Data.ToDictionary(t => (int)t[0], t => t);
                            _hasLeftImuData = true;
                            break;
                        case BodySide.Right:
                            _rightLegDataBuffer = eventArgs.Data.ToDictionary(t => (int)t[0], t => t);
                            _hasRightImuData = true;
                            break;
                    }
                }

                if (eventArgs.Sensor is DynaSpeedSensor)
                {
                    _dynaData = eventArgs.Data.OrderBy(t => (int)t[0]).ToList();
                    _dynaSensor = eventArgs.Sensor;
                    _dynaTempUnit = templateUnit;
                    _hasDynaSpeedData = true;
                }

                if (_conditionId == TestConditionCode.Sst)
                {
                    // A property that is missing or cannot be parsed leaves legacyPhotocells false
                    // and startMode at its default value, so the non-legacy branch is taken.
                    bool.TryParse(_template.GetProperty("LegacyPhotocells"), out bool legacyPhotocells);
                    Enum.TryParse<StartModes>(_template.GetProperty("StartMode"), out StartModes startMode);

                    if (legacyPhotocells)
                    {
                        // Contact-grid start modes merge mat and legacy rows only when both
                        // batches are present. Otherwise control falls through to the start-mode
                        // check further down.
                        if (startMode is StartModes.ContactGridHit or StartModes.ContactGridRelease)
                        {
                            if (_hasIrMatData && _hasPhotoLegacyData)
                            {
                                // Builds the merged timeline from every mat timestamp plus each
                                // legacy timestamp the mat does not already have. For example, mat
                                // rows at 100 and 300 with legacy rows at 200 and 300 give 100,
                                // 200, 300.
                                List<int> tempTimestamps = _irMatData.Concat(_photoLegacyData.Where(
                                    l2 => _irMatData.All(x => !x[0].Equals(l2[0])))).Select(t => (int)t[0]).ToList();
                                tempTimestamps.Sort();

                                int counter = 0;
                                // LastValue is set on the legacy row whose position equals this
                                // count minus one. For example, with 3 legacy rows the third one
                                // forwarded gets the flag.
                                int legacyDataCounter = _photoLegacyData.Count();
                                foreach (int timestamp in tempTimestamps)
                                {
                                    object[] temp1;
                                    temp1 = _irMatData.FirstOrDefault(t => (int)t[0] == timestamp);
                                    if (temp1 != null)
                                    {
                                        DataReceivedEventArgs tempEventArgs = new DataReceivedEventArgs
                                        {
                                            Data = temp1,
                                            Sensor = _irMatSensor,
                                            ShouldPlot = true,
                                            ShouldSave = false,
                                        };

                                        // At a shared timestamp the mat row is always handled
                                        // before the legacy row.
                                        ProcessTriggerData(tempEventArgs, _irMatTempUnit);
                                    }

                                    object[] temp2 = _photoLegacyData.FirstOrDefault(t => (int)t[0] == timestamp);

                                    if (temp2 != null)
                                    {
                                        DataReceivedEventArgs tempEvent = new DataReceivedEventArgs
                                        {
                                            Data = temp2,
                                            Sensor = _photoLegacySensor,
                                            ShouldPlot = true,
                                            ShouldSave = false,
                                            LastValue = counter == legacyDataCounter - 1
                                        };

                                        // Legacy rows seen while _testStarted is false are
                                        // dropped, but they still advance counter. LastValue
                                        // therefore always refers to the final legacy row by
                                        // position.
                                        if (_testStarted)
                                        {
                                            ProcessTriggerData(tempEvent, _photoLegacyTempUnit);
                                        }

                                        counter++;
                                    }
                                }

                                return base.ProcessOfflineData(eventArgs, test, templateUnit, null);
                            }
                        }

                        // The Select below is deferred, so LastValue is computed as each item is
                        // enumerated. It reads the counter after the previous row was processed
                        // and incremented, which flags only the final row. Materialising the
                        // sequence first would leave every flag false unless there is just one
                        // row.
                        if (startMode == StartModes.FirstCellHit || (startMode == StartModes.FirstCellRelease && _hasPhotoLegacyData))
                        {
                            int photoLegacyDataCounter = 0;
                            int legacyDataCounter = _photoLegacyData.Count();
                            var processedList = _photoLegacyData.Select(d => new DataReceivedEventArgs
                            {
                                Data = d,
                                Sensor = _photoLegacySensor,
                                ShouldPlot = true,
                                ShouldSave = false,
                                LastValue = photoLegacyDataCounter == legacyDataCounter - 1
                            });
                            foreach (var args in processedList)
                            {
                                ProcessTriggerData(args, _photoLegacyTempUnit);
                                photoLegacyDataCounter += 1;
                            }
                        }

                        // The legacy path always ends here without the base call, unless the
                        // merged contact-grid replay returned above.
                        return true;
                    }
                    else
                    {
                        // Counts primary template unit types whose UnitTypeMseId is 8 or 13. One
                        // stored photocell batch is expected per such unit before anything is
                        // replayed.
                        int photocellUnits = _template.UnitTypes.Count(t => t.IsPrimary && t.UnitTypeMseId is 8 or 13);

                        if (_photoCellsList.Count != photocellUnits)
                        {
                            return true;
                        }

                        // Even with all photocell batches stored, the replay runs only on the call
                        // that carries the last value.
                        if (!lastValue)
                        {
                            return true;
                        }

                        if (startMode is StartModes.ContactGridHit or StartModes.ContactGridRelease)
                        {
                            if (_hasIrMatData)
                            {
                                // Collects each photocell timestamp once across all gates.
                                // Contains is a linear search, so the cost grows with the square
                                // of the row count.
                                List<int> temporaryList = new List<int>();
                                foreach (var tt in _photoCellsList)
                                {
                                    foreach (var t in tt.Item1.Select(t => (int)t[0]))
                                    {
                                        if (!temporaryList.Contains(t))
                                        {
                                            temporaryList.Add(t);
                                        }
                                    }
                                }

                                // As in the legacy merge, mat timestamps come first and photocell
                                // timestamps are added only when the mat has no row at that time.
                                // The sort then interleaves them.
                                List<int> tempTimestamps = _irMatData.Select(d => (int)d[0]).Concat(
                                    temporaryList.Where(l2 => _irMatData.All(x => (int)x[0] != l2))).Select(t => t).ToList();
                                tempTimestamps.Sort();

                                int counter = 0;
                                // Total photocell rows over all gates. For example, gates with 2
                                // and 3 rows give 5, and only the fifth photocell row forwarded
                                // gets LastValue.
                                int sumTemp = _photoCellsList.Sum(t => t.Item1.Count);

                                foreach (int timestamp in tempTimestamps)
                                {
                                    object[] temp1;
                                    temp1 = _irMatData.FirstOrDefault(t => (int)t[0] == timestamp);
                                    if (temp1 != null)
                                    {
                                        DataReceivedEventArgs tempEventArgs = new DataReceivedEventArgs
                                        {
                                            Data = temp1,
                                            Sensor = _irMatSensor,
                                            ShouldPlot = true,
                                            ShouldSave = false,
                                        };

                                        ProcessTriggerData(tempEventArgs, _irMatTempUnit);
                                    }

                                    // At one timestamp, each gate holding a row there is processed
                                    // in the order its batch was added to _photoCellsList.
                                    foreach (var tuple in _photoCellsList)
                                    {
                                        var temp2 = tuple.Item1.FirstOrDefault(t => (int)t[0] == timestamp);

                                        if (temp2 != null)
                                        {
                                            DataReceivedEventArgs tempEvent = new DataReceivedEventArgs
                                            {
                                                Data = temp2,
                                                Sensor = tuple.Item2,
                                                ShouldPlot = true,
                                                ShouldSave = false,
                                                LastValue = counter == sumTemp - 1
                                            };

                                            ProcessTriggerData(tempEvent, tuple.Item3);

                                            counter++;
                                        }
                                    }
                                }

                                // Returns here only when mat data existed. Without it, control
                                // continues to the start-sprint check and then to the per-gate
                                // fallback.
                                return base.ProcessOfflineData(eventArgs, test, templateUnit, null);
                            }
                        }

                        // Sprint-start modes merge start-sprint rows with all photocell rows in
                        // the same way as the contact-grid merge above.
                        if (startMode is StartModes.SprintStartBasic or StartModes.SprintStartOg or StartModes.SprintStartOsg)
                        {
                            if (_hasStartSprintData)
                            {
                                List<int> temporaryList = new List<int>();
                                foreach (var tt in _photoCellsList)
                                {
                                    foreach (var t in tt.Item1.Select(t => (int)t[0]))
                                    {
                                        if (!temporaryList.Contains(t))
                                        {
                                            temporaryList.Add(t);
                                        }
                                    }
                                }

                                List<int> tempTimestamps = _startSprintData.Select(d => (int)d[0]).Concat(
                                    temporaryList.Where(l2 => _startSprintData.All(x => (int)x[0] != l2))).Select(t => t).ToList();
                                tempTimestamps.Sort();

                                int counter = 0;

                                foreach (int timestamp in tempTimestamps)
                                {
                                    object[] temp1;
                                    temp1 = _startSprintData.FirstOrDefault(t => (int)t[0] == timestamp);

                                    if (temp1 != null)
                                    {
                                        // Start-sprint rows hold the timestamp, a byte edge and a
                                        // byte starter event at positions 0, 1 and 2. These bytes
                                        // must be boxed bytes for the casts to succeed. No Sensor
                                        // is attached; the routing container carries the values
                                        // instead.
                                        DataReceivedEventArgs tempEventArgs = new DataReceivedEventArgs
                                        {
                                            Data = temp1,
                                            ShouldPlot = true,
                                            ShouldSave = false,
                                            DataContainer = new RoutingDataContainer
                                            {
                                                Timestamp = (int)temp1[0],
                                                Edge = (TriggerEdge)(byte)temp1[1],
                                                StarterEvent = (SprintStarterEvent)(byte)temp1[2],
                                                SensorType = SensorType.Trigger
                                            }
                                        };

                                        // Each start-sprint row is given to the start-sprint
                                        // handler first and then to the general trigger handler,
                                        // in that order.
                                        ProcessStartSprintData(tempEventArgs, _startSprintTempUnit);
                                        ProcessTriggerData(tempEventArgs, _startSprintTempUnit);
                                    }

                                    // Computed again for every timestamp, but the total stays the
                                    // same because _photoCellsList is not changed inside the loop.
                                    int sumTemp = _photoCellsList.Sum(t => t.Item1.Count);

                                    foreach (var tuple in _photoCellsList)
                                    {
                                        var temp2 = tuple.Item1.FirstOrDefault(t => (int)t[0] == timestamp);

                                        if (temp2 != null)
                                        {
                                            DataReceivedEventArgs tempEvent = new DataReceivedEventArgs
                                            {
                                                Data = temp2,
                                                Sensor = tuple.Item2,
                                                ShouldPlot = true,
                                                ShouldSave = false,
                                                LastValue = counter == sumTemp - 1
                                            };

                                            ProcessTriggerData(tempEvent, tuple.Item3);

                                            counter++;
                                        }
                                    }
                                }

                                return base.ProcessOfflineData(eventArgs, test, templateUnit, null);
                            }
                        }

                        // Single Photocell of TripleSingle
                        {
                            // Reached when neither merge applied. Each gate's rows are replayed
                            // one gate after another rather than interleaved by time, and a single
                            // running counter flags the final row over all gates.
                            int photoCellsDataCounter = 0;
                            int photocellsLength = _photoCellsList.Sum(t => t.Item1.Count);
                            foreach (var tuple in _photoCellsList)
                            {
                                // Deferred Select again: LastValue reads photoCellsDataCounter at
                                // enumeration time, which is what lets it flag the last row
                                // overall.
                                var processedList = tuple.Item1.Select(d => new DataReceivedEventArgs
                                {
                                    Data = d,
                                    Sensor = tuple.Item2,
                                    ShouldPlot = true,
                                    ShouldSave = false,
                                    LastValue = photoCellsDataCounter == photocellsLength - 1
                                });
                                foreach (var args in processedList)
                                {
                                    ProcessTriggerData(args, tuple.Item3);
                                    photoCellsDataCounter += 1;
                                }
                            }
                        }
                        return true;
                    }
                }
                else if (_conditionId == TestConditionCode.Lfv)
                {
                    if (_cgInUse)
                    {
                        // hasImuData is true when the test's data includes a primary template unit
                        // with UnitTypeMseId 4. Left-side data is required only in that case.
                        bool hasImuData = Data.Select(d => d.TemplateUnit).Any(t => t.IsPrimary && t.UnitTypeMseId == (int)UnitTypes.ImuSensor);

                        // With the contact grid in use, both branches stop the test once the last
                        // value has arrived with laser data present.
                        if (lastValue && _hasLaserData && _hasIrMatData && ((hasImuData && _hasLeftImuData) || !hasImuData))
                        {
                            Stop(false);
                        }
                        else if (lastValue && _hasLaserData)
                        {
                            Stop(false);
                        }
                    }
                    else if (lastValue && _hasLaserData && _hasLeftImuData && _hasRightImuData)
                    {
                        Stop(false);
                    }
                    else if (lastValue && _hasLaserData)
                    {
                        Stop(false);
                    }
                }
                else if (_conditionId == TestConditionCode.Ada)
                {
                    // Ada does no replay here. The test is stopped, and the base handler still
                    // runs at the end.
                    if (lastValue && (_hasLaserData || _hasDynaSpeedData))
                    {
                        Stop(false);
                    }
                }
                else if (_conditionId == TestConditionCode.Cod)
                {
                    // Cod replays laser or dyna rows interleaved with the accumulated contact-grid
                    // rows, all on one timeline.
                    if (lastValue && (_laserIsPrimary ? _hasLaserData : _hasDynaSpeedData))
                    {
                        List<int> tempTimestamps = new List<int>();

                        List<object[]> tempData;
                        // _laserIsPrimary chooses which recorded speed source drives the replay.
                        // ToList takes a copy, so the loop works on a snapshot of that source.
                        if (_laserIsPrimary)
                        {
                            tempData = _laserData.ToList();
                        }
                        else
                        {
                            tempData = _dynaData.ToList();
                        }

                        if (tempData.Any())
                        {
                            tempTimestamps.AddRange(tempData.Select(a => (int)a[0]));

                            // Buffer is used so that the IR-mat rows are used when is no laser or dyna
                            if (_hasIrMatData)
                            {
                                // Adding the buffered mat timestamps makes the loop also visit
                                // times where only the mat has a row.
                                tempTimestamps.AddRange(_contactGridDataBuffer.Select(a => a.Key));
                            }

                            // After sorting and removing duplicates, counter starts at 1.
                            // LastValue is therefore true only on the final timestamp, for the
                            // speed row and for any mat rows handled there.
                            tempTimestamps = new List<int>(tempTimestamps.OrderBy(a => a).Distinct());

                            int counter = 1;
                            int tempTimestampLength = tempTimestamps.Count;
                            foreach (int time in tempTimestamps)
                            {
                                object[] temp1 = tempData.FirstOrDefault(a => (int)a[0] == time);
                                if (temp1 != null)
                                {
                                    var t = new DataReceivedEventArgs
                                    {
                                        Data = temp1,
                                        ShouldPlot = true,
                                        ShouldSave = false,
                                        LastValue = counter == tempTimestampLength,
                                    };

                                    if (_laserIsPrimary)
                                    {
                                        t.Sensor = _laserSensor;
                                        // Every speed row is forwarded whether or not a mat row
                                        // shares its timestamp.
                                        ProcessLaserData(t, _laserTempUnit);
                                    }
                                    else
                                    {
                                        t.Sensor = _dynaSensor;
                                        ProcessDynaSpeedData(t, _dynaTempUnit);
                                    }
                                }

                                // Found for the condition of having both the laser/dyna and IR-mat values on the same timestamp. These are doubled on BWS
                                if (_hasIrMatData && _irMatData.Exists(a => (int)a[0] == time))
                                {
                                    // IR-mat time is used to check if the difference is up to 40ms since dyna speed will have a delay
                                    var temp2 = _irMatData.Where(a => (int)a[0] >= time && (int)a[0] <= time + 40).ToList();

                                    // Each mat row in the window from time to time + 40 is
                                    // replayed at the current timestamp, even if it has a later
                                    // time of its own.
                                    if (temp2.Any())
                                    {
                                        foreach (var tempValue in temp2)
                                        {
                                            DataReceivedEventArgs t2 = new DataReceivedEventArgs
                                            {
                                                Data = tempValue,
                                                Sensor = _irMatSensor,
                                                ShouldPlot = true,
                                                ShouldSave = false,
                                                LastValue = counter == tempTimestampLength,
                                            };

                                            ProcessCodTriggerData(t2, _irMatTempUnit);
                                            // Consumed mat rows are removed so later timestamps
                                            // cannot replay them again. For example, with mat rows
                                            // at 100 and 120, the visit at 100 takes both, and at
                                            // 120 Exists then finds nothing.
                                            _irMatData.Remove(tempValue);
                                        }
                                    }
                                }

                                counter += 1;
                            }

                            // Only sensor and template-unit references are cleared after the
                            // replay. The cached data lists, the mat buffer and the flags are
                            // kept.
                            _laserSensor = null;
                            _laserTempUnit = null;
                            _dynaSensor = null;
                            _dynaTempUnit = null;
                            _irMatSensor = null;
                            _irMatTempUnit = null;
                        }
                    }
                }
                else if (_conditionId == TestConditionCode.Rus)
                {
                    // Rus applies the same stop rules as Lfv, based on laser data.
                    if (_cgInUse)
                    {
                        bool hasImuData = Data.Select(d => d.TemplateUnit).Any(t => t.IsPrimary && t.UnitTypeMseId == (int)UnitTypes.ImuSensor);

                        if (lastValue && _hasLaserData && _hasIrMatData && ((hasImuData && _hasLeftImuData) || !hasImuData))
                        {
                            Stop(false);
                        }
                        else if (lastValue && _hasLaserData)
                        {
                            Stop(false);
                        }
                    }
                    else if (lastValue && _hasLaserData && _hasLeftImuData && _hasRightImuData)
                    {
                        Stop(false);
                    }
                    else if (lastValue && _hasLaserData)
                    {
                        Stop(false);
                    }
                }
                else if (_conditionId is TestConditionCode.Res or TestConditionCode.Ovr)
                {
                    // Res and Ovr apply the same rules but require dyna speed data instead of
                    // laser data.
                    if (_cgInUse)
                    {
                        bool hasImuData = Data.Select(d => d.TemplateUnit).Any(t => t.IsPrimary && t.UnitTypeMseId == (int)UnitTypes.ImuSensor);

                        if (lastValue && _hasDynaSpeedData && _hasIrMatData && ((hasImuData && _hasLeftImuData) || !hasImuData))
                        {
                            Stop(false);
                        }
                        else if (lastValue && _hasDynaSpeedData)
                        {
                            Stop(false);
                        }
                    }
                    else if (lastValue && _hasDynaSpeedData && _hasLeftImuData && _hasRightImuData)
                    {
                        Stop(false);
                    }
                    else if (lastValue && _hasDynaSpeedData)
                    {
                        Stop(false);
                    }
                }
            }

            // Runs for calls that are not recalculations, and for every recalculation that reached
            // no early return above, including those that just called Stop.
            return base.ProcessOfflineData(eventArgs, test, templateUnit, null);
        }
    }
}
