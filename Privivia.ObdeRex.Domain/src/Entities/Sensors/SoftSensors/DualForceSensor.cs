/*
 * Merges the samples of two force sensors, which arrive one at a time, into one stream of summed
 * force. Each sample is stored by unit serial in the container its sensor claimed on first use.
 * When the sending sensor changes and both containers hold new data, the containers are drained.
 * In the drain, samples with the same serial are paired and summed, published as raw data, and fed
 * into 25-sample moving averages that are published as calc data on the thread pool. The pairing
 * also decides which sensors count as active. Zeroing waits on a 250 ms one-shot timer, then
 * splits the averaged total evenly between the two sensors.
 */
using System.Timers;
using Privivia.ObdeRex.Domain.Entities.Common.Extensions;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Events.EventArgs;
using Privivia.ObdeRex.Domain.Entities.Messages;
using Privivia.ObdeRex.Domain.Entities.Units;
using Privivia.ObdeRex.Domain.Interfaces.Sensors;
using Privivia.ObdeRex.Domain.Interfaces.Units;
using Privivia.ObdeRex.Domain.Services.Calc;

namespace Privivia.ObdeRex.Domain.Entities.Sensors.SoftSensors;

[Serializable]
public class DualForceSensor : SoftSensor
{
    /// <summary>
    /// _movingAverage smooths the summed force into MovAvgForce, which zeroing reads. The other two
    /// smooth each sensor's own force and are bound to a sensor on first use through
    /// GetMovingAverage.
    /// </summary>
    [NonSerialized] protected MovingAverage _movingAverage = new(25);
    [NonSerialized] protected MovingAverage _movingAverageFirst = new(25);
    [NonSerialized] protected MovingAverage _movingAverageSecond = new(25);
    /// <summary>
    /// Each container is claimed by one physical sensor (see GetContainer). It buffers that
    /// sensor's samples by unit serial until they are paired with the other sensor's sample of the
    /// same serial.
    /// </summary>
    protected PartialSensorDataContainer FirstContainer;
    protected PartialSensorDataContainer SecondContainer;
    protected float _movAvgForceFirst;
    protected float _movAvgForceSecond;
    /// <summary>
    /// True only while ProcessContainersData is draining; during that time ProcessSensorData files
    /// samples straight into their container instead of starting another drain.
    /// </summary>
    protected bool ProcessingAccumulatedData;

    #region ZERO SET

    /// <summary>
    /// Holds the sender of the previous sample so that ProcessSensorData can detect a switch
    /// between sensors; AddRemoveSensors clears it.
    /// </summary>
    private Sensor _prevSensor;
    /// <summary>
    /// AutoReset is false, so Elapsed fires once per start, 250 ms after it.
    /// </summary>
    [NonSerialized] private global::System.Timers.Timer _settingZeroTimer = new(250) { AutoReset = false };
    private bool _settingZero;
    private float _forceZero;

    #endregion

    #region CONSTRUCTORS

    public DualForceSensor(IEnumerable<Sensor> sensors, ICombinedUnitType unitType) : base(sensors, unitType)
    {
        // With null sensors, the containers are not set up here; AddRemoveSensors creates them
        // later.
        if (sensors != null)
        {
            FirstContainer = new PartialSensorDataContainer();
            SecondContainer = new PartialSensorDataContainer();
        }

        _settingZeroTimer.Elapsed += (_, _) =>
        {
            // The zero is the 25-sample average of the summed force, not a single sample.
            _forceZero = this.MovAvgForce;
            Detach();

            foreach (var sensor in Sensors)
            {
                // The total is split evenly: with MovAvgForce at 40, each of the two sensors gets
                // 20 as its offset.
                sensor.SoftSensorZeroSet(_forceZero / 2);
            }

            _settingZero = false;
        };
    }

    #endregion

    #region METHODS

    /// <summary>
    /// data[0] is the sample, whose element 0 is the unit serial and element 1 the force; data[1]
    /// is the sending sensor. A drain runs only when the sender differs from the previous one, no
    /// drain is in progress and both containers report new data.
    /// </summary>
    internal override void ProcessSensorData(object[] data)
    {
        var firstSensor = (Sensor)(dynamic)data[1];

        var args = (object[])data[0];
        var unitSerial = (int)args[0];

        if (_prevSensor is null || _prevSensor != firstSensor)
            if (!ProcessingAccumulatedData)
            {
                _prevSensor = firstSensor;

                if (!FirstContainer.NoNewDataAvailable && !SecondContainer.NoNewDataAvailable)
                    ProcessContainersData();

                // Only a container that reports no new data takes the sample here. Otherwise
                // GetContainerWithNoNewData returns null and AddDataToContainer does nothing.
                AddDataToContainer(GetContainerWithNoNewData(firstSensor), args);
            }
            else
            {
                AddDataToContainer(GetAnyContainer(firstSensor), args);
            }
        else
            AddDataToContainer(GetAnyContainer(firstSensor), args);

        base.ProcessSensorData(data);
    }

    private PartialSensorDataContainer GetAnyContainer(ISensor sensor)
    {
        return GetContainer(sensor);
    }

    private PartialSensorDataContainer GetContainerWithNoNewData(Sensor sensor)
    {
        var container = GetContainer(sensor);

        // The property pattern also yields null when GetContainer found no slot for the sensor.
        return container is { NoNewDataAvailable: true } ? container : null;
    }

    private void AddDataToContainer(PartialSensorDataContainer container, object[] receivedData)
    {
        var unitSerial = (int)receivedData[0];

        // Samples are keyed by serial so the other sensor's sample with the same serial can be
        // found. A null container leaves the sample unstored.
        container?.Data.TryAdd(unitSerial, receivedData);
    }

    /// <summary>
    /// Pairs each buffered first-sensor sample with the second-sensor sample of the same serial and
    /// publishes their sum. While the second container has data, unpaired entries are skipped. When
    /// it is empty, first-sensor samples are published alone with a second force of 0.
    /// </summary>
    protected virtual void ProcessContainersData()
    {
        if (FirstContainer.Data is null || FirstContainer.Empty)
            return;

        if (FirstContainer.Sensor == null || SecondContainer.Sensor == null)
            return;

        ProcessingAccumulatedData = true;

        try
        {
            // ToArray copies the entries into new arrays, so removing keys from the containers
            // inside the loop does not disturb the iteration.
            var (firstContData, secondContData) = ExtractDataFromContainers();

            foreach (var data in firstContData)
            {
                if (data.Value is null) continue;

                var firstForce = (float)data.Value[1];
                float secondForce = 0;
                var secondContainerHasSameDataKey = false;

                float force;

                if (secondContData.Any())
                {
                    object[] otherContainerData = null;

                    foreach (var kvp in secondContData)
                        if (kvp.Key == data.Key)
                        {
                            otherContainerData = kvp.Value;
                            break;
                        }

                    if (otherContainerData == null)
                        continue;

                    force = (float)data.Value[1] + (float)otherContainerData[1];
                    secondForce = (float)otherContainerData[1];
                    secondContainerHasSameDataKey = true;

                    // If the total is within 10 of the first force, only the first sensor is
                    // active. Example: 100 and 3 give 103 and |103-100| = 3, so only the first is
                    // active. 2 and 80 give 82, which matches the second test. 50 and 50 give 100,
                    // which fails both, so both sensors are added. Once both are registered, the
                    // Count != 2 guards keep the set as it is.
                    if (Math.Abs(Math.Abs(force) - Math.Abs(firstForce)) <= 10)
                    {
                        if (DataActiveSensors.Count != 2)
                        {
                            DataActiveSensors.Clear();
                            DataActiveSensors.TryAdd(FirstContainer.Sensor.CreationId, FirstContainer.Sensor);
                        }
                    }
                    else if (Math.Abs(Math.Abs(force) - Math.Abs(secondForce)) <= 10)
                    {
                        if (DataActiveSensors.Count != 2)
                        {
                            DataActiveSensors.Clear();
                            DataActiveSensors.TryAdd(SecondContainer.Sensor.CreationId, SecondContainer.Sensor);
                        }
                    }
                    else if (DataActiveSensors.Count != 2)
                    {
                        DataActiveSensors.TryAdd(FirstContainer.Sensor.CreationId, FirstContainer.Sensor);
                        DataActiveSensors.TryAdd(SecondContainer.Sensor.CreationId, SecondContainer.Sensor);
                    }

                    // A pair is published only if its serial was removed from both containers.
                    if (!FirstContainer.Data.Remove(data.Key)) continue;
                    if (!SecondContainer.Data.Remove(data.Key)) continue;
                }
                else
                {
                    force = (float)data.Value[1];
                }

                // The lower of the two unit rates is used: 1000 and 2000 give 1000.
                if (FirstContainer.Sensor != null && SecondContainer.Sensor != null)
                    SampleRate = FirstContainer.Sensor.Unit.SampleRate <= SecondContainer.Sensor.Unit.SampleRate
                        ? FirstContainer.Sensor.Unit.SampleRate
                        : SecondContainer.Sensor.Unit.SampleRate;

                // The raw row holds the serial and the summed force, then one per-sensor force for
                // each structure entry whose key is that sensor's TuLinkId, in the dictionary's
                // enumeration order.
                var dataList = new List<object>
                {
                    data.Key, //SerialId
                    force //Force
                };

                // With no data structure, nothing is published and no average is updated, although
                // the pair has already been removed from the containers.
                if (SensorDataStrucDictionary != null)
                {
                    foreach (var structureItem in SensorDataStrucDictionary)
                    {
                        if (FirstContainer.Sensor != null && structureItem.Key == FirstContainer.Sensor.TuLinkId)
                            dataList.Add(firstForce);
                        else if (SecondContainer.Sensor != null &&
                                 structureItem.Key == SecondContainer.Sensor.TuLinkId) dataList.Add(secondForce);
                    }

                    var renderEventArgs = new DataReceivedEventArgs
                    {
                        Data = dataList.ToArray(),
                        Sensor = this,
                        ShouldPlot = true,
                        ShouldSave = true,
                    };

                    OnDataReceived(renderEventArgs);

                    // Updated after the raw event, so the calc data for this serial already
                    // includes its force.
                    MovAvgForce = _movingAverage.UpdateMovingAverage(force);

                    var movingAverage = GetMovingAverage(FirstContainer.Sensor);
                    if (movingAverage != null) _movAvgForceFirst = movingAverage.UpdateMovingAverage(firstForce);

                    movingAverage = GetMovingAverage(SecondContainer.Sensor);
                    // The second average takes only paired values, never the 0 used when the
                    // second container was empty.
                    if (movingAverage != null && secondContainerHasSameDataKey)
                        _movAvgForceSecond = movingAverage.UpdateMovingAverage(secondForce);

                    // Layout: serial, averaged total, first sensor, its average, second sensor,
                    // its average.
                    var calcData = new object[]
                        { data.Key, MovAvgForce, FirstContainer.Sensor, _movAvgForceFirst, SecondContainer.Sensor, _movAvgForceSecond };

                    var newCalcEventArgs = new DataReceivedEventArgs
                    {
                        Data = calcData,
                        Sensor = this,
                        ShouldPlot = true,
                        ShouldSave = false
                    };

                    // Task.Run raises calc events on the thread pool, so handlers run alongside
                    // this loop and successive calc events may arrive out of order.
                    Task.Run(() => OnCalcDataReceived(newCalcEventArgs));
                }
            }

            // Both calls pass the defaults, clearData false and removeSensor false.
            ResetContainer(FirstContainer);
            ResetContainer(SecondContainer);
        }
        finally
        {
            // Cleared even when the drain throws; otherwise ProcessSensorData would stay in its
            // processing branch.
            ProcessingAccumulatedData = false;
        }
    }

    /// <summary>
    /// Both snapshots are sorted by ascending serial, so index 0 holds the oldest serial of each
    /// container.
    /// </summary>
    protected (KeyValuePair<int, object[]>[], KeyValuePair<int, object[]>[]) ExtractDataFromContainers()
    {
        var firstContData = FirstContainer.Data.SnapshotAll().ToArray();
        Array.Sort(firstContData,
            (KeyValuePair<int, object[]> x, KeyValuePair<int, object[]> y) => x.Key.CompareTo(y.Key));

        var secondContData = SecondContainer.Data.SnapshotAll().ToArray();
        Array.Sort(secondContData,
            (KeyValuePair<int, object[]> x, KeyValuePair<int, object[]> y) => x.Key.CompareTo(y.Key));

        return (firstContData, secondContData);
    }

    /// <summary>
    /// Drops the leading serials of whichever snapshot starts earlier, so both begin at the same
    /// serial. Example: first 5,6,7 and second 3,4,5 give unwanted second items 3 and 4.
    /// </summary>
    protected void RemoveUnwantedData(KeyValuePair<int, object[]>[] firstContData, KeyValuePair<int, object[]>[] secondContData)
    {
        if (firstContData.Any() && secondContData.Any())
        {
            KeyValuePair<int, object[]>[] unwantedItems = null;

            if (firstContData[0].Key > secondContData[0].Key)
            {
                unwantedItems =
                    secondContData.Where(t => t.Key < firstContData[0].Key).ToArray();
                secondContData =
                    secondContData.Where(t => t.Key >= firstContData[0].Key).ToArray();
            }
            else if (firstContData[0].Key < secondContData[0].Key)
            {
                unwantedItems =
                    firstContData.Where(t => t.Key < secondContData[0].Key).ToArray();
                firstContData =
                    firstContData.Where(t => t.Key >= secondContData[0].Key).ToArray();
            }
            else
            {
                unwantedItems = [];
            }

            // The parameter arrays reassigned above are local copies of the references, so only
            // these container removals reach the caller. Each key is removed from the first
            // container if it is there, otherwise from the second.
            foreach (var item in unwantedItems)
                if (FirstContainer.Data.ContainsKey(item.Key))
                    FirstContainer.Data.Remove(item.Key);
                else if (SecondContainer.Data.ContainsKey(item.Key))
                    SecondContainer.Data.Remove(item.Key);
        }
    }

    protected void ResetContainer(PartialSensorDataContainer container, bool clearData = false,
        bool removeSensor = false)
    {
        if (container == null) return;
        container.ResetContainer(clearData, removeSensor);
    }

    /// <summary>
    /// Returns the container already bound to the sensor, or binds the sensor to the first free
    /// one. It returns null once both are bound to other sensors.
    /// </summary>
    protected PartialSensorDataContainer GetContainer(ISensor sensor)
    {
        if (sensor is null) return null;
        if (FirstContainer.Sensor == sensor) return FirstContainer;
        if (SecondContainer.Sensor == sensor) return SecondContainer;

        if (FirstContainer.Sensor is null)
        {
            FirstContainer.Sensor = sensor;
            return FirstContainer;
        }

        if (SecondContainer.Sensor is null)
        {
            SecondContainer.Sensor = sensor;
            return SecondContainer;
        }

        return null;
    }

    /// <summary>
    /// Matches by SensorId. A negative Id marks a free slot, which the first unmatched sensor
    /// claims. It returns null once both slots belong to other sensors.
    /// </summary>
    protected MovingAverage GetMovingAverage(ISensor sensor)
    {
        if (sensor is null) return null;

        if (_movingAverageFirst.Id == sensor.SensorId)
            return _movingAverageFirst;

        if (_movingAverageSecond.Id == sensor.SensorId)
            return _movingAverageSecond;

        if (_movingAverageFirst.Id < 0)
        {
            _movingAverageFirst.Id = sensor.SensorId;
            return _movingAverageFirst;
        }

        if (_movingAverageSecond.Id < 0)
        {
            _movingAverageSecond.Id = sensor.SensorId;
            return _movingAverageSecond;
        }

        return null;
    }

    /// <summary>
    /// Claims a container slot as a side effect and reports false when both slots belong to other
    /// sensors.
    /// </summary>
    protected override bool AssignDataContainer(ISensor sensor)
    {
        return GetAnyContainer(sensor) != null;
    }

    /// <summary>
    /// Called by the zeroing timer before offsets are applied; disposes the per-sensor averages,
    /// not the summed one.
    /// </summary>
    public override void Detach()
    {
        _movingAverageFirst.Dispose();
        _movingAverageSecond.Dispose();
        base.Detach();
    }

    public override void AddRemoveSensors(IEnumerable<(ISensor, CalculationIds)> sensors)
    {
        // Makes sure the containers exist when the constructor received null sensors.
        FirstContainer ??= new PartialSensorDataContainer();
        SecondContainer ??= new PartialSensorDataContainer();

        // A null list clears the previous sender, so the next sample counts as a switch.
        if (sensors == null)
            _prevSensor = null;

        base.AddRemoveSensors(sensors);
        UpdateSensorsDataStructure(sensors);
    }

    public override void Reset(IList<SensorResetTypes> resetTypes)
    {
        // Only SoftSensorOffset is acted on: it is forwarded to each sensor as a one-item list and
        // clears the stored zero.
        foreach (var resetType in resetTypes)
            if (resetType == SensorResetTypes.SoftSensorOffset)
            {
                if (Sensors != null)
                    foreach (var sensor in Sensors)
                        sensor.Reset(new List<SensorResetTypes> { resetType });

                _forceZero = 0f;
            }
    }

    public override void ZeroSet()
    {
        // set zero forces on both slim-inline sensors (MOVING AVERAGE)
        if (Sensors == null || !Sensors.Any() || Sensors.Count < 2 || !Sensors.All(t => t.Unit.Status.HasFlag(UnitStatus.Online)))
            return;

        _settingZero = true;

        // Attach runs before the timer, so the Elapsed handler set up in the constructor can read
        // MovAvgForce 250 ms later.
        Attach();

        _settingZeroTimer.Reset();
    }

    public override void Dispose()
    {
        // The null-conditional calls cover a sensor constructed with null sensors and never given
        // containers.
        FirstContainer?.Dispose();
        SecondContainer?.Dispose();

        base.Dispose();
    }

    #endregion
}
