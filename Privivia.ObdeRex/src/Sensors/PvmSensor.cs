/*
 * Decodes packets from a unit that carries an inertial sensor and two force channels, and raises
 * DataReceived with one row per packet. ProcessData branches on the first byte: type 0 packets
 * give accelerometer and gyro values, and type 1 packets give two force channels plus motor state.
 * Both packet types carry a 32-bit counter that becomes the row's first column. SetOffsetForce,
 * and StartImuCalibrating followed by an automatic SetOffsetImu, change the values that later
 * packets report. ExtendCollection runs later over a stored row collection and appends tilt angles
 * to the IMU rows by passing them through an ImuOrientation filter in key order.
 */
using System;

using Privivia.Collections.Generic;
using Privivia.ObdeRex.Calc;
using Privivia.ObdeRex.Units;
using Privivia.Net;
using System.Linq;
using Privivia.Net.MlNet;
using Privivia.Tools;

namespace Privivia.ObdeRex.Sensors
{
    [Serializable]
    public sealed class PvmSensor : Sensor
    {
        #region Private Fields

        /// <summary>
        /// Latest raw force counts from the most recent type 1 packet; SetOffsetForce copies them
        /// into the two offsets below.
        /// </summary>
        private int _force0;
        private int _force1;

        private int _force0Offset;
        private int _force1Offset;
        /// <summary>
        /// Number of type 0 packets summed since StartImuCalibrating; reset by both calibration
        /// methods.
        /// </summary>
        private int _calibCounter;

        private short _accX;
        private short _accY;
        private short _accZ;

        private short _accXOffset;
        private short _accYOffset;
        private short _accZOffset;
        /// <summary>
        /// Accelerometer magnitude subtracted from every accTotal; it stays 0 until SetOffsetImu
        /// has run, so uncalibrated totals still include gravity.
        /// </summary>
        private short _accOffset;

        /// <summary>
        /// While true, every type 0 packet adds its scaled axes to the three sums below.
        /// </summary>
        private bool _calibrating;

        private float _sumAccX;
        private float _sumAccY;
        private float _sumAccZ;

        #endregion Private Fields

        public PvmSensor(PvmUnit unit, int channel)
            : base(unit, channel)
        {
            // Kept with its PvmUnit type so that Calibrating, WirelessMode, Recording, Motor and
            // SetPoint can be read and set per packet.
            Unit = unit;
        }

        public PvmUnit Unit { get; set; }

        #region Public Methods

        /// <summary>
        /// Zeroes both force channels at their current raw readings. Example: with raw 250000
        /// captured as the offset, a later raw 350000 reports (350000 - 250000) / 10000 = 10.
        /// Before any type 1 packet has arrived, both captured values are 0.
        /// </summary>
        public void SetOffsetForce()
        {
            _force0Offset = _force0;
            _force1Offset = _force1;
        }

        /// <summary>
        /// Starts a new accelerometer average by clearing the sums and the counter; the offset is
        /// only replaced once SetOffsetImu runs.
        /// </summary>
        public void StartImuCalibrating()
        {
            _sumAccX = 0;
            _sumAccY = 0;
            _sumAccZ = 0;
            _calibCounter = 0;
            _calibrating = true;
        }

        /// <summary>
        /// Divides the sums by 400 to get mean axes and stores the length of the mean vector as the
        /// offset. The cast to short drops the fraction, so a mean of (0, 0, 9.81) gives 9.
        /// Calibration ends here.
        /// </summary>
        public void SetOffsetImu()
        {
            float accX = _sumAccX / 400;
            float accY = _sumAccY / 400;
            float accZ = _sumAccZ / 400;

            _accOffset = (short)Math.Sqrt(Math.Pow(accX, 2) + Math.Pow(accY, 2) + Math.Pow(accZ, 2));
            _calibrating = false;
            _calibCounter = 0;
        }

        #endregion Public Methods

        #region Override

        /// <summary>
        /// Byte 0 is the packet type, and bytes 1-4 are an unsigned counter read in the machine's
        /// byte order by BitConverter. Packets of any other type are ignored. A type 0 packet needs
        /// at least 17 bytes and a type 1 packet at least 18; shorter arrays throw.
        /// </summary>
        public override void ProcessData(byte[] data)
        {
            uint counter = BitConverter.ToUInt32(data, 1);
            switch (data[0])
            {
                case 0:
                    {
                        // Bytes 5-10 hold three signed 16-bit accelerometer axes.
                        _accX = BitConverter.ToInt16(data, 5);
                        _accY = BitConverter.ToInt16(data, 7);
                        _accZ = BitConverter.ToInt16(data, 9);

                        // Scaled by 9.81/5000, so raw 5000 gives 9.81 and raw -2500 gives -4.905.
                        float accXf = _accX * 9.81f / 5000;
                        float accYf = _accY * 9.81f / 5000;
                        float accZf = _accZ * 9.81f / 5000;

                        // Length of the scaled vector minus the offset; for example, (0, 0, 9.81)
                        // with an offset of 9 gives 0.81.
                        double accTotal = Math.Sqrt(accXf * accXf + accYf * accYf + accZf * accZf) - _accOffset;

                        // The scaled values are summed, not the raw ones, so the offset is in the
                        // same units as accTotal.
                        if (_calibrating)
                        {
                            _sumAccX += accXf;
                            _sumAccY += accYf;
                            _sumAccZ += accZf;

                            _calibCounter++;

                            // The offset is computed inside this same call, so the accTotal
                            // already computed for this packet still used the old offset.
                            if (_calibCounter == 400)
                                SetOffsetImu();
                        }

                        // Bytes 11-16 hold the gyro axes divided by 10; for example, raw 123 gives
                        // 12.3.
                        float gyroX = BitConverter.ToInt16(data, 11) / 10f;
                        float gyroY = BitConverter.ToInt16(data, 13) / 10f;
                        float gyroZ = BitConverter.ToInt16(data, 15) / 10f;

                        var imuRawData0 = BitConverter.ToInt16(data, 5);
                        var imuRawData1 = BitConverter.ToInt16(data, 7);
                        var imuRawData2 = BitConverter.ToInt16(data, 9);

                        var imuRawData3 = BitConverter.ToInt16(data, 11);
                        var imuRawData4 = BitConverter.ToInt16(data, 13);
                        var imuRawData5 = BitConverter.ToInt16(data, 15);

                        // While the unit calibrates, the row carries the raw 16-bit values in 8
                        // columns. Otherwise it carries the scaled values in 9 columns, with
                        // accTotal at index 2. ExtendCollection reads indices 3-8 as the
                        // accelerometer and gyro values of the second layout.
                        var calibData = Unit.Calibrating == Calibrating.Calibrating
                                             ? new object[]
                                             {
                                                 (int) counter,
                                                 data[0],
                                                 imuRawData0,
                                                 imuRawData1,
                                                 imuRawData2,
                                                 imuRawData3,
                                                 imuRawData4,
                                                 imuRawData5
                                             }
                                             : new object[]
                                         {
                                             (int) counter,
                                             data[0],
                                             accTotal,
                                             accXf,
                                             accYf,
                                             accZf,
                                             gyroX,
                                             gyroY,
                                             gyroZ
                                         };
                        // Plotting follows only the Record and RecordAndTransfer modes; saving
                        // follows raw recording or the RecordOnly mode.
                        var args = new DataReceivedEventArgs
                                       {
                                           Data = calibData,
                                           Sensor = this,
                                           ShouldPlot = Unit.WirelessMode == WirelessMode.Record || Unit.WirelessMode == WirelessMode.RecordAndTransfer,
                                           ShouldSave = Unit.Recording == Recording.Raw || Unit.WirelessMode == WirelessMode.RecordOnly
                                       };
                        OnDataReceived(args);
                        break;
                    }
                case 1:
                    {
                        counter++; // imuSample clock is phisically behind, add one.

                        // Bytes 5-8 and 9-12 hold the two signed 32-bit force channels.
                        _force0 = BitConverter.ToInt32(data, 5);
                        _force1 = BitConverter.ToInt32(data, 9);

                        // Each channel has its captured offset removed and is divided by 10000;
                        // the total is their plain sum.
                        float force0 = (_force0 - _force0Offset) / 10000f;
                        float force1 = (_force1 - _force1Offset) / 10000f;
                        float forceTotal = force0 + force1;

                        // Copies without the offset, used only in the calibrating layout.
                        float force_0raw = _force0;
                        float force_1raw = _force1;

                        byte motor = data[13];
                        // Byte 14 is integer-divided by 10, so 57 gives 5.
                        int pulse = data[14] / 10;

                        byte test = data[17];

                        // Any nonzero motor byte marks the unit's motor as on, and only then is
                        // the unit's set point reported; otherwise 0 is reported.
                        Unit.Motor = motor > 0;
                        byte setPoint = (byte)(motor > 0 ? Unit.SetPoint : 0);

                        // Both layouts have the same columns; while calibrating, the raw channels
                        // take the place of the offset-corrected ones.
                        var calibData = Unit.Calibrating == Calibrating.Calibrating
                                            ? new object[]
                                            {
                                                (int) counter,
                                                data[0],
                                                forceTotal,
                                                force_0raw,
                                                force_1raw,
                                                motor,
                                                pulse,
                                                test,
                                                setPoint
                                            }
                                            : new object[]
                                        {
                                            (int) counter,
                                            data[0],
                                            forceTotal,
                                            force0,
                                            force1,
                                            motor,
                                            pulse,
                                            test,
                                            setPoint
                                        };
                        var args = new DataReceivedEventArgs
                                       {
                                           Data = calibData,
                                           Sensor = this,
                                           ShouldPlot = Unit.WirelessMode == WirelessMode.Record || Unit.WirelessMode == WirelessMode.RecordAndTransfer,
                                           ShouldSave = Unit.Recording == Recording.Raw || Unit.WirelessMode == WirelessMode.RecordOnly
                                       };
                        OnDataReceived(args);
                        break;
                    }
            }
        }

        /// <summary>
        /// Adds three tilt angles to every IMU row (type byte 0) of a recorded collection and
        /// leaves force rows unchanged. Rows are taken in ascending key order because each filter
        /// update builds on the previous ones. The method marks the collection as extended when it
        /// finishes.
        /// </summary>
        public override void ExtendCollection(ref ObjectArrayDictionary2 collection, params object[] args)
        {
            var first = true;
            var imu = new ImuOrientation();
            // The loop enumerates this copy, so writing rows back into the collection does not
            // disturb the enumeration.
            var byTimestamp = collection.ToDictionary(k => k.Key, v => v.Value);

            // The type column is unboxed as byte, which matches rows built by ProcessData because
            // data[0] is a byte.
            foreach (var row in byTimestamp.Where(t => (byte)t.Value[1] == 0).OrderBy(t => t.Key))
            {
                var extendedData = new object[12];

                for (var ind = 0; ind < (row.Value.Length > 9 ? 9 : row.Value.Length); ind++)
                {
                    extendedData[ind] = row.Value[ind];
                }

                var ax = Convert.ToDouble(extendedData[3]);
                var ay = Convert.ToDouble(extendedData[4]);
                var az = Convert.ToDouble(extendedData[5]);
                var gx = Convert.ToDouble(extendedData[6]);
                var gy = Convert.ToDouble(extendedData[7]);
                var gz = Convert.ToDouble(extendedData[8]);

                // The first row feeds its accelerometer values to the filter 8000 times with zero
                // rotation before any gyro value is used. Later rows pass the gyro values
                // multiplied by pi/180.
                if (first)
                {
                    for (int i = 0; i < 8000; i++)
                        imu.UpdateIMU(0, 0, 0, ax, ay, az);
                    first = false;
                }
                else
                    imu.UpdateIMU(gx * 0.0174532925, gy * 0.0174532925, gz * 0.0174532925, ax, ay, az);

                // Converts the filter's tilts with 180/pi; for example, 0.5236 gives about 30.
                extendedData[9] = (float)(imu.tiltX * 57.29577958);
                extendedData[10] = (float)(imu.tiltY * 57.29577958);
                extendedData[11] = (float)(imu.tiltZ * 57.29577958);

                collection[row.Key] = extendedData;
            }
            collection.IsExtended = true;
        }

        #endregion Override
    }
}
