/*
 * Merges two force sub-sensors into one plate reading. ProcessSensorData sums the four values of
 * each raw sample into one. ProcessContainersData pairs the two containers' samples by timestamp,
 * removes the tare in proportion to each side's load and decides which plates are active under the
 * current detection mode. It then raises a plot event with total and per-side force, updates
 * moving averages and raises a thinned-out calculation event on the thread pool. ZeroSet clears
 * the sub-sensors' offsets and lets the timer handler take the moving average as the new tare.
 * ExtendCollection rebuilds stored rows before the base extension runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using Dew.Math;
using Dew.Signal.Units;
using Privivia.ObdeRex.Domain.Entities.Common.Extensions;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Events.EventArgs;
using Privivia.ObdeRex.Domain.Entities.System.Collections.Generic;
using Privivia.ObdeRex.Domain.Interfaces.Sensors;
using Privivia.ObdeRex.Domain.Interfaces.Units;

namespace Privivia.ObdeRex.Domain.Entities.Sensors.SoftSensors
{
    [Serializable]
    public class DualForcePlateSensor : DualForceSensor
    {
        /// <summary>
        /// Timer used for procedure of setting sensor zero state
        /// </summary>
        [NonSerialized]
        private Timer _settingZeroTimer = new Timer(250) { AutoReset = false };
        /// <summary>
        /// Indicate that dual sensor seting zero value
        /// </summary>
        private bool _settingZero;

        /// <summary>
        /// Accumulated force from col 1 and 2
        /// </summary>
        private float _force;
        /// <summary>
        /// Zero (tare) value
        /// </summary>
        private float _forceZero;
        /// <summary>
        /// Preview timetag used only for relative notify length
        /// </summary>
        private int _prevTs;
        /// <summary>
        /// debug timestamp
        /// </summary>
        private int debugTs;


        public DualForcePlateSensor(IEnumerable<Sensor> sensors, ICombinedUnitType unitType) : base(sensors, unitType)
        {
            // Runs 250 ms after each ZeroSet. The moving average of the total force, built from
            // samples that arrived with a zero tare, becomes the tare. Sensors that were attached
            // only for zeroing are detached again.
            _settingZeroTimer.Elapsed += (sender, args) =>
            {
                _forceZero = MovAvgForce;
                if (!_sensorsAttached)
                {
                    Detach();
                }
                _settingZero = false;
            };

            // Actions stay unavailable until AddRemoveSensors receives a sensor list.
            _actionsAvailable = false;
        }


        /// <summary>
        /// Handle sensors output data
        /// </summary>
        /// <param name="data">1-time stamp, 2-value, 3-sensor id, 4-unit id</param>
        internal override void ProcessSensorData(object[] data)
        {
            // data[0] is an object array with the timestamp at index 0 and four floats at 1–4.
            // They are summed so the base class sees a [timestamp, value] sample, and data[1]
            // passes through unchanged. The casts unbox, so each item must be a boxed float.
            var dt = (object[])data[0];
            var val = (float)dt[1] + (float)dt[2] + (float)dt[3] + (float)dt[4];
            var correctedData = new[] { new object[] { dt[0], val }, data[1] };
            base.ProcessSensorData(correctedData);
        }

        /// <summary>
        /// Processing data from buffer's containers
        /// </summary>
        protected override void ProcessContainersData()
        {
            // Nothing runs without data in the first container and a sensor on both sides.
            if (FirstContainer.Data == null || FirstContainer.Empty)
                return;
            if (FirstContainer.Sensor == null || SecondContainer.Sensor == null)
                return;
            // The flag stops a second run from starting while one is active. The finally below
            // clears it on every exit, including the early returns.
            if (ProcessingAccumulatedData)
            {
                return;
            }
            ProcessingAccumulatedData = true;
            try
            {
                (var forCont, var secCont) = ExtractDataFromContainers();

                foreach (var pair in forCont)
                {
                    if (pair.Value == null)
                    {
                        continue;
                    }
                    var forceFirst = 0f;
                    var forceSecond = 0f;
                    var force = 0f;
                    var forVal = (float)pair.Value[1];
                    var isBilatteral = false;

                    // With no second-side data the whole run ends here, before the containers are
                    // reset, so first-side samples stay for a later run.
                    if (!secCont.Any())
                    {
                        return;
                    }

                    object[] dataArr = null;
                    // Samples are paired only on an equal timestamp; a first-side sample with no
                    // partner is left in place.
                    foreach (var kvp in secCont)
                    {
                        if (kvp.Key == pair.Key)
                        {
                            dataArr = kvp.Value;
                            break;
                        }
                    }

                    if (dataArr == null)
                        continue;
                    var seVal = (float)dataArr[1];
                    isBilatteral = true;
                    try
                    {
                        // Negative readings are clamped to zero only for the force split; the
                        // detection below reads the raw values again.
                        if (forVal < 0)
                            forVal = 0;
                        if (seVal < 0)
                            seVal = 0;
                        // The net load (sum minus tare) is split in proportion to each side's
                        // share. Example: sides 600 and 200 with tare 100 give net 700, first
                        // 600·700/800 = 525 and second 175. When both sides are zero the division
                        // is skipped and all forces stay 0.
                        if (forVal > 0 || seVal > 0)
                        {
                            forceFirst = forVal * (forVal + seVal - _forceZero) / (forVal + seVal);
                            forceSecond = seVal * (forVal + seVal - _forceZero) / (forVal + seVal);
                        }

                        force = forceFirst + forceSecond;

                        // While a tare is set, a net load below zero is reported as no load on
                        // either side.
                        if (_forceZero > 0f && force < 0)
                        {
                            forceFirst = 0f;
                            forceSecond = 0f;
                            force = 0f;
                        }

                        var sum = (float)pair.Value[1] + (float)dataArr[1];
                        switch (_detectionMode)
                        {
                            case SensorDetectionMode.None:
                            case SensorDetectionMode.JumpTestMode:
                                // Detection uses the raw values, with negatives replaced by 1 so
                                // the ratio below never divides by zero.
                                var forValAbs = (float)pair.Value[1];
                                var seValAbs = (float)dataArr[1];
                                //dir corrected
                                var forValAbsRef = forValAbs < 0 ? 1 : forValAbs;
                                var seValAbsRef = seValAbs < 0 ? 1 : seValAbs;
                                sum = forValAbsRef + seValAbsRef;
                                var den = 0f;
                                // den is the smaller side as a percentage of the larger one.
                                // Example: sides 500 and 5 give 1.
                                if (forValAbsRef >= seValAbsRef)
                                {
                                    den = (seValAbsRef * 100) / forValAbsRef;
                                }
                                else
                                {
                                    den = (forValAbsRef * 100) / seValAbsRef;
                                }

                                // At 10 % or less, one side is taken as the only active one when
                                // the sum lies within -0.01 % to +3 % of that side's clamped
                                // value. Example: 500 and 5 sum to 505, which is inside
                                // 499.95–515, so only the first plate stays. If neither range
                                // matches, the active set is left as it was.
                                if (den <= 10)
                                {
                                    if (sum >= forVal - (forVal * 0.01 / 100) && sum <= forVal + (forVal * 3.0000 / 100))
                                    {
                                        DataActiveSensors.Clear();
                                        if (FirstContainer.Sensor != null)
                                            DataActiveSensors.TryAdd(FirstContainer.Sensor.CreationId, FirstContainer.Sensor);
                                    }
                                    else if (sum >= seVal - (seVal * 0.01 / 100) && sum <= seVal + (seVal * 3.0000 / 100))
                                    {
                                        DataActiveSensors.Clear();
                                        if (SecondContainer.Sensor != null)
                                            DataActiveSensors.TryAdd(SecondContainer.Sensor.CreationId, SecondContainer.Sensor);
                                    }
                                }
                                else if (FirstContainer.Sensor != null)
                                {
                                    // Above 10 % both plates are added without clearing first, so
                                    // in this branch the set only grows.
                                    DataActiveSensors.TryAdd(FirstContainer.Sensor.CreationId, FirstContainer.Sensor);
                                    if (SecondContainer.Sensor != null)
                                        DataActiveSensors.TryAdd(SecondContainer.Sensor.CreationId, SecondContainer.Sensor);
                                }
                                break;
                            case SensorDetectionMode.IsometricTestMode:
                                //distinguish active sensors
                                if (Math.Abs(Math.Abs(sum) - Math.Abs(forVal)) <= 10)
                                {
                                    if (DataActiveSensors.Count != 2)
                                    {
                                        DataActiveSensors.Clear();
                                        DataActiveSensors.TryAdd(FirstContainer.Sensor.CreationId, FirstContainer.Sensor);
                                    }
                                }
                                else if (Math.Abs(Math.Abs(sum) - Math.Abs(seVal)) <= 10)
                                {
                                    if (DataActiveSensors.Count != 2)
                                    {
                                        DataActiveSensors.Clear();
                                        DataActiveSensors.TryAdd(SecondContainer.Sensor.CreationId, SecondContainer.Sensor);
                                    }
                                }
                                else
                                {
                                    if (DataActiveSensors.Count != 2)
                                    {
                                        DataActiveSensors.Clear();
                                        DataActiveSensors.TryAdd(FirstContainer.Sensor.CreationId, FirstContainer.Sensor);
                                        DataActiveSensors.TryAdd(SecondContainer.Sensor.CreationId, SecondContainer.Sensor);
                                    }
                                }
                                break;
                        }

                        // The pair is removed from both containers before any output. If either
                        // key is already gone, the sample is skipped and no event is raised for
                        // it.
                        if (!FirstContainer.Data.Remove(pair.Key))
                        {
                            continue;
                        }

                        if (!SecondContainer.Data.Remove(pair.Key))
                        {
                            continue;
                        }
                    }
                    catch (Exception)
                    {
                        // Any failure ends the run without resetting the containers; the finally
                        // still clears the flag.
                        return;
                    }

                    // The output holds the timestamp and total force, followed by each side's
                    // force in the order in which SensorDataStrucDictionary lists the two link
                    // ids.
                    var plotValues = new List<object>() { pair.Key, force };
                    if (SensorDataStrucDictionary != null)
                    {
                        foreach (var kvp in SensorDataStrucDictionary)
                        {
                            if (kvp.Key == FirstContainer.TuLinkId)
                            {
                                plotValues.Add(forceFirst);
                            }
                            else if (kvp.Key == SecondContainer.TuLinkId)
                            {
                                plotValues.Add(forceSecond);
                            }
                        }

                        var plotData = plotValues.ToArray();

                        //plotting
                        var args = new DataReceivedEventArgs { Data = plotData, Sensor = this, ShouldPlot = true, ShouldSave = true };
                        // A plot event is raised only when both per-side forces were added, giving
                        // four items. A timestamp equal to the previous plotted one is logged
                        // first.
                        if (plotData.Length == 4)
                        {
                            if (debugTs == pair.Key) Caliburn.Micro.IoC.Get<Castle.Core.Logging.ILogger>().Info($"DFP - duplicate timestamp - {debugTs}");
                            debugTs = pair.Key;
                            OnDataReceived(args);
                        }
                            
                        // The total average always updates. A per-side average updates only where
                        // GetMovingAverage returns one for that sensor; otherwise its last value
                        // stays in the payload.
                        MovAvgForce = _movingAverage.UpdateMovingAverage(force);
                        var movingAverage = GetMovingAverage(FirstContainer.Sensor);
                        if (movingAverage != null)
                            _movAvgForceFirst = movingAverage.UpdateMovingAverage(forceFirst);
                        movingAverage = GetMovingAverage(SecondContainer.Sensor);

                        if (movingAverage != null & isBilatteral) _movAvgForceSecond = movingAverage.UpdateMovingAverage(forceSecond);

                        var movingAverageData = new object[] { pair.Key, MovAvgForce, FirstContainer.Sensor, _movAvgForceFirst, SecondContainer.Sensor, _movAvgForceSecond };

                        //processing
                        args = new DataReceivedEventArgs { Data = movingAverageData, Sensor = this };

                        // Calculation events are thinned to one per 35 timestamp units, and a zero
                        // or negative gap, such as a timestamp restart, always passes. Example:
                        // with the last value at 1000, 1020 is skipped, while 1035 raises an event
                        // and becomes the new reference.
                        var dif = pair.Key - _prevTs;
                        if (dif >= 35 || dif <= 0)
                        {
                            // The event is raised on the thread pool, so its handlers may run at
                            // the same time as later processing.
                            Task.Run(() =>
                            {
                                OnCalcDataReceived(args);
                            });
                            _prevTs = pair.Key;
                        }
                    }
                }

                // Both containers are reset once all paired samples have been handled.
                ResetContainer(FirstContainer, false, false);
                ResetContainer(SecondContainer, false, false);
            }
            finally
            {
                ProcessingAccumulatedData = false;
            }
        }

        /// <summary>
        /// Set all out of common bounded sensors to zero state
        /// </summary>
        public override void ZeroSet()
        {
            // Zeroing needs at least two sub-sensors whose units all report Online; otherwise
            // nothing changes.
            if (Sensors == null || !Sensors.Any() || Sensors.Count < 2 ||
                !Sensors.All(t => t.Unit.Status.HasFlag(Units.UnitStatus.Online))) return;
            _settingZero = true;
            foreach (var sensor in Sensors)
                sensor.Reset(new List<SensorResetTypes> { SensorResetTypes.SoftSensorOffset, SensorResetTypes.SoftSensorData });
            // The tare is cleared so that the moving average during the wait reflects the raw
            // load.
            _forceZero = 0;
            if (!_sensorsAttached)
            {
                // Sensors are attached for the zeroing, but _sensorsAttached is kept false, which
                // tells the timer handler to detach them afterwards.
                Attach();
                _sensorsAttached = false;
            }

            // When this one-shot timer elapses, its handler stores the new tare.
            _settingZeroTimer.Reset();
        }

        /// <summary>
        /// Adding or removing seonsors
        /// </summary>
        /// <param name="sensors"></param>
        public override void AddRemoveSensors(IEnumerable<(ISensor, Enums.CalculationIds)> sensors)
        {
            // A null list removes sensors through the base class and disables actions. Any other
            // list, even an empty one, enables them. Both paths notify ActionsAvailable.
            if (sensors == null)
            {
                base.AddRemoveSensors(null);
                _actionsAvailable = false;
                NotifyOnPropertyChanged(nameof(ActionsAvailable));
                return;
            }
            base.AddRemoveSensors(sensors);
            _actionsAvailable = true; 
            NotifyOnPropertyChanged(nameof(ActionsAvailable));
        }

        /// <summary>
        /// Reset
        /// </summary>
        /// <param name="resetTypes"></param>
        public override void Reset(IList<SensorResetTypes> resetTypes)
        {
            // Only SoftSensorOffset is handled: it is passed to each sub-sensor and clears the
            // tare. Other reset types are ignored here.
            foreach (var resetType in resetTypes)
            {
                switch (resetType)
                {
                    case SensorResetTypes.SoftSensorOffset:
                        if (Sensors != null)
                        {
                            foreach (var sensor in Sensors)
                            {
                                sensor.Reset(new List<SensorResetTypes> { resetType });
                            }
                        }
                        _forceZero = 0;
                        break;
                }
            }
        }

        /// <summary>
        /// Extending incremental collection
        /// </summary>
        /// <param name="collection"></param>
        /// <param name="args"></param>
        public override void ExtendCollection(ref ObjectArrayDictionary2 collection, params KeyValuePair<string, object>[] args)
        {
            Matrix mtx = new Matrix(0, 0);
            Matrix mtxInv = new Matrix(0, 0);
            // The filter width is 65 and the order 9 by default. Shorter collections use their own
            // length, made odd, with order 5. Example: 40 rows give width 39, and 41 rows give 41.
            var filterWidth = 65;
            var poWidth = 9;
            if (collection.Count < 65)
            {
                filterWidth = collection.Count;
                poWidth = 5;
                if (Math.IEEERemainder(collection.Count, 2) == 0)
                {
                    filterWidth--;
                }
            }
            SignalUtils.SavGolayImpulse(mtx, mtxInv, filterWidth, poWidth, null);

            // Columns are taken in key order, so index q lines up with the sorted loop below.
            var dataVec = collection.OrderBy(t => t.Key).Select(kvp => (float)kvp.Value[1]).ToArray();
            var dataMat1 = dataVec;
            // The shortest row decides the layout. If every row has more than three items, columns
            // 2 and 3 are read as well; a single short row switches all rows to the short form.
            var dataLength = collection.Min(a => a.Value.Length);

            Vector dataForce1 = default;
            Vector dataForce2 = default;
            if(dataLength > 3)
            {
                dataForce1 = collection.OrderBy(t => t.Key).Select(kvp => (float)kvp.Value[2]).ToArray();
                dataForce2 = collection.OrderBy(t => t.Key).Select(kvp => (float)kvp.Value[3]).ToArray();
            }

            // Each row is rebuilt, either in the long form [v0, v1, v2, v3, dataMat1[q], column 2,
            // column 3] or the short form [v0, v1, dataMat1[q]]. Items beyond index 3 are dropped.
            var q = 0;
            foreach (var kvp in collection.OrderBy(t => t.Key))
            {

                var dataList = new List<object>();
                if(dataLength > 3)
                {
                    dataList.Add(kvp.Value[0]);
                    dataList.Add(kvp.Value[1]);
                    dataList.Add(kvp.Value[2]);
                    dataList.Add(kvp.Value[3]);
                    dataList.Add(dataMat1[q]);
                    dataList.Add((float)dataForce1[q]);
                    dataList.Add((float)dataForce2[q]);
                }
                else
                {
                    dataList.Add(kvp.Value[0]);
                    dataList.Add(kvp.Value[1]);
                    dataList.Add(dataMat1[q]);
                }
                collection[kvp.Key] = dataList.ToArray();
                q++;
            }
            // The base extension then runs on the rebuilt rows.
            base.ExtendCollection(ref collection, args);
        }
    }
}
