/*
 * Drives a trigger output and records its pulse edges. Properties reads settings from a
 * "key=value;…" string. Pull sends them as command 60 to the unit. ProcessData turns edge records
 * into data events. ExtendCollection adds a point just before each level change so stored data
 * steps sharply between levels.
 */
using System;
using System.Linq;
using Privivia.Collections.Generic;
using Privivia.ObdeRex.Messages;
using Caliburn.Micro;
using Privivia.Net;
using Privivia.Net.MlNet;
namespace Privivia.ObdeRex.Sensors {
  [Serializable]
  public class TriggerSensor : Sensor {
    private const char KeySeparator = ';';
    private const char ValueSeparator = '=';

    private byte _prev;

    #region Constructors

    public TriggerSensor(Unit unit, int channel) : base(unit, channel) { }

    #endregion

    #region Properties

    public PulseMode PulseMode { get; set; }
    public PulseLevel PulseLevel { get; set; }
    public int Offset { get; set; }
    public int Frequency { get; set; }
    public int Duration { get; set; }

    /// <summary>
    /// Example: "Duration=25;Frequency=abc" sets Duration to 25 and Frequency to 10, because a
    /// failed parse keeps the reset value of 10. Unknown keys and items without '=' are ignored.
    /// Enum.Parse throws on an unknown enum name.
    /// </summary>
    public override string Properties {
      set {
        if (value == null) return;
        foreach (var item in value.Split(KeySeparator))
        {
          var pair = item.Split(ValueSeparator);
          if (pair.Length > 1)
          {
            var key = pair[0];
            var val = pair[1];
            var number = 0;
            switch (key)
            {
              case "Duration":
                Duration = 10;
                if (int.TryParse(val, out number)) Duration = number;
                break;
              case "Frequency":
                Frequency = 10;
                if (int.TryParse(val, out number)) Frequency = number;
                break;
              case "PulseLevel":
                PulseLevel = (PulseLevel)Enum.Parse(typeof(PulseLevel), val);
                break;
              case "PulseMode":
                PulseMode = (PulseMode)Enum.Parse(typeof(PulseMode), val);
                break;
            }
          }
        }
      }
    }

    [field: NonSerialized]
    private readonly IEventAggregator _eventAggregator = IoC.Get<IEventAggregator>();

    #endregion

    #region UnitCommand senders

    /// <summary>
    /// The payload is 10 bytes: mode at 0, level at 1, frequency at 2–5 and duration at 6–9, in
    /// machine byte order. Unless mode is Off, a packet with only the level set and the other bytes
    /// zero is sent first.
    /// </summary>
    public void Pull(PulseMode mode, PulseLevel level, Int32 frequency, Int32 duration) {
      var data = new byte[10];
      data[1] = (byte)level;
      
      if (mode != PulseMode.Off)
        Unit.Send(60, data);

      data[0] = (byte)mode;
      Array.Copy(BitConverter.GetBytes(frequency), 0, data, 2, 4);
      Array.Copy(BitConverter.GetBytes(duration), 0, data, 6, 4);

      Unit.Send(60, data);
    }

    /// <summary>
    /// Same command sequence as the overload above, taking its values from the properties.
    /// </summary>
    public void Pull() {
      var data = new byte[10];
      data[1] = (byte)PulseLevel;

      if (PulseMode != PulseMode.Off)
        Unit.Send(60, data);

      data[0] = (byte)PulseMode;
      Array.Copy(BitConverter.GetBytes(Frequency), 0, data, 2, 4);
      Array.Copy(BitConverter.GetBytes(Duration), 0, data, 6, 4);

      Unit.Send(60, data);
    }

    #endregion

    #region Sensor methods implementation

    /// <summary>
    /// Byte 2 is the record count. Records are 6 bytes from offset 3: a logic-level byte, a pulse
    /// level clamped to 0 or 1, and an Int32 time mark. With 2 records the loop reads offsets 3 and
    /// 9, since 9 &lt; 12.
    /// </summary>
    public override void ProcessData(byte[] data) {
      var packets = data[2];

      for (var i = 3; i < packets * 6; i += 6)
      {
        var logicLevel = data[i];
        var pulseLevel = (byte) (data[i + 1] <= 1 ? data[i + 1] : 1);
        var timeMark = BitConverter.ToInt32(data, i + 2);

        var sensorData = new DataReceivedEventArgs {
          Data = new object[] { timeMark, pulseLevel },
          Sensor = this,
          ShouldPlot = true,
          ShouldSave = true
        };
        OnDataReceived(sensorData);
      }
    }

    /// <summary>
    /// The collection is walked in key order, re-sorted for each lookup. A first value stored as
    /// int becomes a byte so the later casts succeed. Example: (100, 0) followed by (150, 1) adds
    /// (149, 0), because 1 ^ 1 = 0 repeats the old level just before the new one.
    /// </summary>
    public override void ExtendCollection(ref ObjectArrayDictionary2 collection, params object[] args) {
      var extension = new ObjectArrayDictionary2
      ();
      for (var i = 1; i < collection.Count; i++)
      {
        if (i == 1)
        {
          var prevAux = collection.OrderBy(t => t.Key).ElementAt(i - 1);
          var value = prevAux.Value[1];
          if (value is int)
          {
            var p = collection.OrderBy(t => t.Key).ElementAt(i - 1);
            p.Value[1] = (byte)(int)value;
          }
        }
        var prev = collection.OrderBy(t => t.Key).ElementAt(i);
        var aux = collection.OrderBy(t => t.Key).ElementAt(i - 1);
        if ((byte)prev.Value[1] != (byte)aux.Value[1])
        {
          var newFill = (byte)((byte)prev.Value[1] ^ 1);
          extension.Add(prev.Key - 1, new object[] { prev.Key - 1, newFill });
          collection.IsExtended = true;
        }
      }

      // Fill points whose key already exists are skipped, so recorded samples are never
      // overwritten.
      foreach (var extended in extension.Where(extended => collection.All(t => t.Key != extended.Key)))
        collection.Add(extended.Key, extended.Value);
    }

    #endregion
  }
}
