/*
 * Merges readings from two force sensors into one summed stream. ProcessSensorData buffers each
 * sample, keyed by its time, in one of two containers, one per sensor. When a sample comes from
 * another sensor than the previous one and both containers are occupied, or a second after the
 * last sample, ProcessContainersData flushes them. It emits one summed value for each time present in both containers, then moves the
 * second container's leftovers into the first. The two containers and prevSensor are the state
 * these methods share.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Timers;
using Caliburn.Micro;
using Privivia.Net;
using Privivia.Net.MlNet;
namespace Privivia.ObdeRex.Sensors {
  public class DualForceSensor : SoftSensor {
    /// <summary>
    /// A null sensor list returns early, leaving the containers and the timer unassigned.
    /// </summary>
    public DualForceSensor(IEnumerable<Sensor> sensors, CombinedUnitType unitType) : base(sensors, unitType) {
      if (sensors == null)
        return;

      _firstContainer = new SensorDataContainer();
      _secondContainer = new SensorDataContainer();

      _timer = new Timer {Interval = 1000d, AutoReset = false};
      _timer.Elapsed += (sender, args) => ProcessContainersData();
    }

    /// <summary>
    /// data[0] is an object array holding the int time at index 0 and the float force at index 1,
    /// and data[1] is the reporting sensor.
    /// </summary>
    internal override void ProcessSensorData(object[] data) {
      var sensor = (ForceSensor)data[1];
      var par = (object[])data[0];
      var time = (int)par[0];

      // A new sensor goes to the first empty container. If both are occupied, a flush always
      // empties one of them, so the next pass places the sample. Samples from the same sensor as
      // before are appended to that sensor's container, and dropped if neither container holds it.
      if (prevSensor == null || prevSensor != sensor) {
        //if all containers are filled, set to Handle own data and clean them
        while (true) {
          prevSensor = sensor;

          if (_firstContainer.Empty) {
            _firstContainer.Data.Add(new KeyValuePair<int, object[]>(time, par));
            _firstContainer.Sensor = sensor;
            break;
          }
          if (_secondContainer.Empty) {
            _secondContainer.Data.Add(new KeyValuePair<int, object[]>(time, par));
            _secondContainer.Sensor = sensor;
            break;
          }
          ProcessContainersData();
        }
      } else {
        //if typed sensor then transmit to Handle own data
        if (_firstContainer.Sensor == sensor)
          _firstContainer.Data.Add(new KeyValuePair<int, object[]>(time , par));
        else if (_secondContainer.Sensor == sensor)
          _secondContainer.Data.Add(new KeyValuePair<int, object[]>(time, par));
      }

      // The timer restarts with each sample, so what the containers still hold is flushed once
      // a second has passed without a sample.
      _timer.Stop();
      _timer.Start();

      // Every raw sample is also handed to the base handler, whether or not it was buffered.
      base.ProcessSensorData(data);
    }

    /// <summary>
    /// Example: the first container holds times 10 and 20, the second holds 10 and 30. Time 10
    /// emits the sum and removes the second's entry. Time 20 has no partner, so it is skipped and
    /// lost. Time 30 then moves to the first container.
    /// </summary>
    private void ProcessContainersData() {
      if (_firstContainer.Data == null || !_firstContainer.Data.Any())
        return;

      //sum all data
      foreach (var kvp in _firstContainer.Data) {
        float value = 0;
        if (_secondContainer.Data.Any()) {
          var kvp2 = _secondContainer.Data.FirstOrDefault(t => t.Key == kvp.Key);
          // A default KeyValuePair has a null Value, which marks that no sample shares this time.
          if (kvp2.Value == null)
            continue;
          value = (float)kvp.Value[1] + (float)kvp2.Value[1];
          _secondContainer.Data.Remove(kvp2);
        } else
          value = (float)kvp.Value[1];

        var data = new object[] { kvp.Key, value };
        var sensorData = new DataReceivedEventArgs {
          Data = data,
          Sensor = this,
          ShouldPlot = true,
          ShouldSave = true
        };
        OnDataReceived(sensorData);
      }

      //clean first container
      _firstContainer = new SensorDataContainer();

      //if some data remains in second container then move them to the first
      if (_secondContainer.Data.Any()) {
        foreach (var kvp in _secondContainer.Data)
          _firstContainer.Data.Add(kvp);

        _firstContainer.Sensor = _secondContainer.Sensor;
        _secondContainer = new SensorDataContainer();
      }
    }

    /// <summary>
    /// Empty follows the collection created here through CollectionChanged, so it turns false on
    /// the first Add and true again when the last item is removed.
    /// </summary>
    private class SensorDataContainer {
      public SensorDataContainer() {
        Empty = true;
        Data = new ObservableCollection<KeyValuePair<int, object[]>>();
        Data.CollectionChanged += (sender, args) => Empty = !Data.Any();
      }

      public ObservableCollection<KeyValuePair<int, object[]>> Data { get; set; }

      public bool Empty { get; private set; }

      public Sensor Sensor { get; set; }
    }

    SensorDataContainer _firstContainer;
    SensorDataContainer _secondContainer;

    Sensor prevSensor;
    private readonly IEventAggregator _eventAggregator = IoC.Get<IEventAggregator>();
    private IMessage _m;

    private static readonly object Lock = new object();

    Timer _timer;
  }
}
