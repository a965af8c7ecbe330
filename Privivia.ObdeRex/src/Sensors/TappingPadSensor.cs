/*
 * Decodes one tapping-pad packet into a single data event carrying time, force, pressure,
 * coordinates and sensor byte.
 */
using System;
using Privivia.Net;
using Privivia.Net.MlNet;
using Privivia.Common;
namespace Privivia.ObdeRex.Sensors {
  [Serializable]
  public class TappingPadSensor : Sensor {
    public bool Tapped { get; set; }
    public Position Position { get; set; }

    public TappingPadSensor(Unit unit, int channel) : base(unit, channel) {
    }

    /// <summary>
    /// The layout is: byte 0 ignored, bytes 1–4 Int32 time, byte 5 force, byte 6 pressure, bytes
    /// 7–10 two UInt16 coordinates, byte 11 sensor. The packet needs at least 12 bytes.
    /// </summary>
    public override void ProcessData(byte[] data) {
      var timeStamp = BitConverter.ToInt32(data, 1);
      var force = data[5];
      var pressure = data[6];
      var xCoordinate = BitConverter.ToUInt16(data, 7);
      var yCoordinate = BitConverter.ToUInt16(data, 9);
      var sensor = data[11];

      object[] args = { timeStamp, force, pressure, xCoordinate, yCoordinate, sensor };
      var sensorData = new DataReceivedEventArgs {
        Data = args,
        Sensor = this,
        ShouldPlot = true,
        ShouldSave = true
      };
      OnDataReceived(sensorData);
    }
  }
}
