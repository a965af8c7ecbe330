/*
 * Decodes binary sensor packets into per-sample object arrays, holds them until they are flushed,
 * and derives orientation and acceleration magnitude for stored rows. ProcessData only queues
 * data: motion packets go into _accData, magnetometer readings into _magData, and the two GPS
 * packet halves build up _lastGpsData. SendReceivedData must then be called to join magnetometer
 * and GPS values into the queued samples, raise the data events, post the batch to the channel and
 * reset all three buffers. ExtendCollection works separately on a saved collection, rebuilding
 * each row in key order and filling the derived columns.
 */
using System;
using Convert = System.Convert;
using System.Collections.Generic;
using System.Linq;
using Castle.Core.Logging;
using Caliburn.Micro;
using Privivia.ObdeRex.Domain.Entities.Events.EventArgs;
using Privivia.ObdeRex.Domain.Entities.Units;
using Privivia.ObdeRex.Domain.Entities.System.Collections.Generic;
using Privivia.ObdeRex.Domain.Entities.Common.Extensions;
using Privivia.ObdeRex.Domain.Entities.Shared;
using static Privivia.ObdeRex.Domain.Entities.Shared.CommonStructures;
using Privivia.ObdeRex.Domain.Services.Calc;

namespace Privivia.ObdeRex.Domain.Entities.Sensors {
    [Serializable]
    public class ImuSensor : Sensor {
        private int _magX;
        private int _magY;
        private int _magZ;
        private const float Gravity = 9.81f;
        [NonSerialized]
        private List<DataReceivedEventArgs> _accData
            = new List<DataReceivedEventArgs>();
        /// <summary>
        /// Magnetometer readings are matched to motion samples by DataIndex in SendReceivedData;
        /// readings with no matching motion sample are dropped at the flush.
        /// </summary>
        [NonSerialized]
        private List<(int DataIndex, int MagX, int MagY, int MagZ)> _magData
            = new List<(int DataIndex, int MagX, int MagY, int MagZ)>();
        /// <summary>
        /// A default value means no GPS packet has arrived since the last flush. The latitude and
        /// longitude halves come in separate packets and are merged here.
        /// </summary>
        private (int DataIndex, DateTime GpsTime, byte Status, float NorthSpeed, float Latitude, float Longitude) _lastGpsData;
        public ImuSensor(Unit unit, int channel) : base(unit, channel) {
        }

        /// <summary>
        /// Every packet starts with a type byte followed by a little-endian Int32 sample index at
        /// bytes 1–4; the payload starts at byte 5.
        /// </summary>
        public override void ProcessData(byte[] data, int blockSize = 0) {
            var dataType = data[0];
            var dataIndex = BitConverter.ToInt32(data, 1);
            switch (dataType) {
                case 0x00:
                    var utcTime = TimeZoneInfo.ConvertTimeToUtc(DateTime.Now);
                    float accX, accY, accZ, gyroX, gyroY, gyroZ;
                    short rawAccX, rawAccY, rawAccZ, rawGyroX, rawGyroY, rawGyroZ;
                    object[] acc;
                    accX = BitConverter.ToInt16(data, 5) * Gravity / 1500;
                    accY = BitConverter.ToInt16(data, 7) * Gravity / 1500;
                    accZ = BitConverter.ToInt16(data, 9) * Gravity / 1500;
                    gyroX = BitConverter.ToInt16(data, 11) / 10.0f;
                    gyroY = BitConverter.ToInt16(data, 13) / 10.0f;
                    gyroZ = BitConverter.ToInt16(data, 15) / 10.0f;
                    rawAccX = BitConverter.ToInt16(data, 5);
                    rawAccY = BitConverter.ToInt16(data, 7);
                    rawAccZ = BitConverter.ToInt16(data, 9);
                    rawGyroX = BitConverter.ToInt16(data, 11);
                    rawGyroY = BitConverter.ToInt16(data, 13);
                    rawGyroZ = BitConverter.ToInt16(data, 15);

                    // In calibration mode the raw shorts are kept unscaled. Either way, a 15-slot
                    // row is built: index, three acceleration values, three gyro values,
                    // magnetometer slots 7–9 and GPS slots 10–14. The zero and DateTime.MinValue
                    // placeholders are overwritten in SendReceivedData.
                    if (Unit.Calibrating == Calibrating.On) {
                        acc =
                            [
                                dataIndex, rawAccX, rawAccY, rawAccZ, rawGyroX, rawGyroY, rawGyroZ, 0, 0, 0, DateTime.MinValue, 0, 0, 0, 0
                            ];
                        // The cast assumes the owning unit is an ImuUnit; any other unit type
                        // throws here.
                        if ((Unit as ImuUnit)!.LogGyroData) {
                            IoC.Get<ILogger>().Info($"Imu gyro raw data ->  X: {rawGyroX}  Y: {rawGyroY}  Z: {rawGyroZ}");
                        }
                    }
                    else {
                        acc =
                            [
                                dataIndex, accX, accY, accZ, gyroX, gyroY, gyroZ, 0, 0, 0, DateTime.MinValue, 0, 0, 0, 0
                            ];
                    }

                    // Plotting is enabled only while the unit is in Start or BufferSize wireless
                    // mode. Saving is always enabled.
                    DataReceivedEventArgs da = new() {
                        Data = acc,
                        Sensor = this,
                        ShouldPlot = (Unit.WirelessMode == WirelessMode.Start ||
                                Unit.WirelessMode == WirelessMode.BufferSize),
                        ShouldSave = true
                    };
                    _accData.Add(da);

                    break;
                case 0x01:
                    // The magnetometer values stay as raw shorts with no scaling.
                    var magXd = BitConverter.ToInt16(data, 5);
                    var magYd = BitConverter.ToInt16(data, 7);
                    var magZd = BitConverter.ToInt16(data, 9);
                    _magData.Add((dataIndex, magXd, magYd, magZd));
                    break;
                // Each packet holds two acceleration-only samples, stored as 4-slot rows with no
                // gyro, magnetometer or GPS slots. The second sample reuses the packet index plus
                // two.
                case 0x04:
                    float accXk, accYk, accZk;
                    object[] accVal1;
                    accXk = BitConverter.ToInt16(data, 5) * Gravity / 1500;
                    accYk = BitConverter.ToInt16(data, 7) * Gravity / 1500;
                    accZk = BitConverter.ToInt16(data, 9) * Gravity / 1500;
                    accVal1 = new object[] {
                            dataIndex, accXk, accYk, accZk
                        };
                    DataReceivedEventArgs da1 = new() {
                        Data = accVal1,
                        Sensor = this,
                        ShouldPlot = (Unit.WirelessMode == WirelessMode.Start ||
                                Unit.WirelessMode == WirelessMode.BufferSize),
                        ShouldSave = true
                    };
                    _accData.Add(da1);
                    // Index 11,13,15
                    dataIndex += 2; // increment timestamp by 2
                    accXk = BitConverter.ToInt16(data, 11) * Gravity / 1500;
                    accYk = BitConverter.ToInt16(data, 13) * Gravity / 1500;
                    accZk = BitConverter.ToInt16(data, 15) * Gravity / 1500;

                    accVal1 = new object[] {
                            dataIndex, accXk, accYk, accZk
                        };
                    DataReceivedEventArgs da2 = new() {
                        Data = accVal1,
                        Sensor = this,
                        ShouldPlot = (Unit.WirelessMode == WirelessMode.Start ||
                                Unit.WirelessMode == WirelessMode.BufferSize),
                        ShouldSave = true
                    };
                    _accData.Add(da2);

                    break;
                case 0x05:
                    // Byte 5 tells which half of the GPS fix this packet holds. The satellite
                    // count is always read from byte 15, whichever half arrives.
                    Unit.GpsReady = true;
                    var numberOfSatelliteUsed = (int)data[15];
                    Unit.SatellitesNumber = numberOfSatelliteUsed;
                    var lastByte = data[5];
                    if (lastByte is 0x00) {
                        var timeBytes = data[6..10];
                        // A 'V' byte gives status 1, and any other byte gives status 2. Only
                        // status 2 sets GpsStatus to true.
                        byte status = (char)data[10] == 'V' ? (byte)1 : (byte)2;
                        short latitude1 = BitConverter.ToInt16(data, 11);
                        float latitude2 = BitConverter.ToSingle(data, 13);
                        // The whole degrees and the minutes are combined with the sign of the
                        // degree part. For example, 52 and 22.5 give 52.375, and -4 and 30 give
                        // -4.5.
                        var latitude = latitude1 < 0
                            ? latitude1 - latitude2 / 60
                            : latitude1 + latitude2 / 60;
                        // utc time is 4 bytes  hhmmss.sss
                        _lastGpsData = (dataIndex, BytesToUtcTime(timeBytes), status, 0, latitude, 0);
                        Unit.GpsStatus = status == 2;
                    }
                    else if (lastByte is 0x01) {
                        // Only the longitude and north-speed fields are updated, so this half
                        // relies on the first half having already set the time, status and
                        // latitude.
                        short longitude1 = BitConverter.ToInt16(data, 7);
                        float longitude2 = BitConverter.ToSingle(data, 9);
                        var longitude = longitude1 < 0
                            ? longitude1 - longitude2 / 60
                            : longitude1 + longitude2 / 60;
                        var northSpeed = BitConverter.ToSingle(data, 11);
                        _lastGpsData.NorthSpeed = northSpeed;
                        _lastGpsData.Longitude = longitude;
                    }
                    break;
            }
        }
        /// <summary>
        /// The width of the first row picks the mode. Rows longer than 4 are full IMU samples,
        /// widened to 23 slots, and run through the orientation filter. Shorter rows only gain an
        /// acceleration magnitude in slot 4.
        /// </summary>
        public override void ExtendCollection(
            ref ObjectArrayDictionary2 collection, params KeyValuePair<string, object>[] args) {
            var flag = true;
            ImuOrientation orientation = default;
            if (collection.First().Value.Length > 4) {
                orientation = new ImuOrientation();
            }
            // Rows are processed in key order because the orientation filter carries state from
            // one sample to the next.
            foreach (var t in collection.OrderBy(t => t.Key)) {
                object[] temp;
                if (collection.First().Value.Length > 4) {
                    temp = new object[23];
                }
                else {
                    temp = new object[5];
                }
                for (int i = 0; i < t.Value.Length; i++) {
                    temp[i] = t.Value[i];
                }

                if (collection.First().Value.Length > 4) {
                    var timestamp = t.Value.TakeLast(5);
                    for (int i = 0; i < 5; i++) {
                        temp[temp.Length - 5 + i] = timestamp.ElementAt(i);
                    }
                    }

                if (collection.First().Value.Length > 4) {
                    var ax = Convert.ToDouble(temp[1]);
                    var ay = Convert.ToDouble(temp[2]);
                    var az = Convert.ToDouble(temp[3]);
                    var gx = Convert.ToDouble(temp[4]);
                    var gy = Convert.ToDouble(temp[5]);
                    var gz = Convert.ToDouble(temp[6]);

                    // Before the filter is first used, it is fed the first row's acceleration with
                    // zero rotation 8000 times. That first row never receives a gyro update.
                    if (flag) {
                        for (var i = 0; i < 8000; i++) {
                            orientation.UpdateIMU(0, 0, 0, ax, ay, az);
                        }

                        flag = false;
                    }
                    else {
                        // The gyro values are converted from degrees to radians for the filter.
                        // The angles the filter returns are converted back to degrees with
                        // 57.29577958.
                        orientation.UpdateIMU(gx * Constants.Deg2Rad, gy * Constants.Deg2Rad, gz * Constants.Deg2Rad, ax, ay, az);
                    }

                    temp[10] = (float)(orientation.tiltX * 57.29577958);
                    temp[11] = (float)(orientation.tiltY * 57.29577958);
                    temp[12] = (float)(orientation.tiltZ * 57.29577958);
                    temp[13] = orientation.VerticalAcc;
                    // This is the acceleration magnitude, for example (3, 4, 0) gives 5.
                    temp[14] = (float)Math.Sqrt(ax * ax + ay * ay + az * az);
                    temp[15] = (float)(orientation.theta * 57.29577958);
                    temp[16] = (float)(orientation.phi * 57.29577958);
                    temp[17] = (float)(orientation.psi * 57.29577958);
                }
                else {
                    var ax = Convert.ToDouble(temp[1]);
                    var ay = Convert.ToDouble(temp[2]);
                    var az = Convert.ToDouble(temp[3]);
                    // Acceleration-only rows hold just index and three axes, so slot 4 is the
                    // first free slot and takes the magnitude.
                    temp[4] = (float)Math.Sqrt(ax * ax + ay * ay + az * az);
                }


                collection[t.Key] = temp;
            }
            // This marks the collection so callers can tell the derived columns are present.
            collection.IsExtended = true;
        }

        /// <summary>
        /// Call this after a batch of ProcessData calls. The buffers are cleared at the end even
        /// when no motion samples were queued, so magnetometer or GPS data received without motion
        /// samples is discarded.
        /// </summary>
        internal void SendReceivedData() {
            if (_accData.Any()) {
                var buffer = new List<DataReceivedEventArgs>();
                var gpsWritten = false;
                foreach (var item in _accData) {
                    var timeStamp = (int)item.Data[0];
                    if (_magData.Any()) {
                        // A default tuple means no magnetometer reading shares this sample's
                        // index, and then slots 7–9 keep their zero placeholders.
                        var magData = _magData.FirstOrDefault(t => t.DataIndex == timeStamp);
                        if (!magData.IsDefault() && item.Data.Length > 9) {
                            item.Data[7] = magData.MagX;
                            item.Data[8] = magData.MagY;
                            item.Data[9] = magData.MagZ;
                        }
                    }

                    // The GPS fix is written only into the first sample of the batch. Later
                    // samples keep their placeholders.
                    if (!_lastGpsData.IsDefault() && !gpsWritten && item.Data.Length > 14) {
                        item.Data[10] = _lastGpsData.GpsTime;
                        item.Data[11] = _lastGpsData.Status;
                        item.Data[12] = _lastGpsData.NorthSpeed;
                        item.Data[13] = _lastGpsData.Latitude;
                        item.Data[14] = _lastGpsData.Longitude;
                        gpsWritten = true;
                    }

                    // Each sample raises the data event one at a time, before the whole batch is
                    // posted to the channel.
                    OnDataReceived(item);

                    buffer.Add(item);
                }
                if (_comChannel != null && buffer.Any()) {
                    RoutingDataContainer rdc = new() {
                        RawDataList = buffer.ToList(),
                    };
                    // The write is not awaited, so this method returns without waiting for the
                    // channel to accept the batch.
                    _ = _comChannel.Writer.WriteAsync(rdc);
                }
            }
            _accData.Clear();
            _magData.Clear();
            _lastGpsData = default;
        }

        private DateTime BytesToUtcTime(byte[] timeBytes) {
            // Input of any length other than 4 bytes falls back to the current UTC time.
            if (timeBytes == null || timeBytes.Length != 4)
                return DateTime.UtcNow;

            // The time is packed as the decimal number hhmmss. For example, 123045 gives 12 h, 30
            // min and 45 s.
            var timeInt = BitConverter.ToInt32(timeBytes, 0);
            int hours = timeInt / 10000;
            int minutes = (timeInt / 100) % 100;
            int seconds = timeInt % 100;

            // Bytes tijd vertegenwoordigt UTC
            var now = DateTime.UtcNow;
            // The time of day is placed on the current UTC date, so near midnight the date can be
            // a day off from the fix.
            return now.Date.AddHours(hours).AddMinutes(minutes).AddSeconds(seconds);
        }
    }
}
