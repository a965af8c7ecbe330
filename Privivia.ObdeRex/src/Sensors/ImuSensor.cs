/*
 * Decodes IMU packets of two kinds: orientation packets carry accelerometer and gyroscope readings
 * and are forwarded at once. Magnetometer packets only update stored values that are attached to
 * the following orientation samples. After recording, ExtendCollection runs every stored sample in
 * key order through one ImuOrientation instance, so each result depends on all earlier samples. It
 * appends tilt, vertical acceleration, total acceleration and three angle values in degrees.
 */
using System;
using System.Linq;
using Privivia.Collections.Generic;
using Privivia.ObdeRex.Calc;
using Privivia.Net;
using Privivia.Net.MlNet;

namespace Privivia.ObdeRex.Sensors
{
    [Serializable]
    public class ImuSensor : Sensor
    {
        private const float Gravity = 9.81f;
        /// <summary>
        /// Latest magnetometer reading; stays 0 until the first type 1 packet arrives.
        /// </summary>
        private Int32 _magX, _magY, _magZ;

        public ImuSensor(Unit unit, int channel)
            : base(unit, channel)
        {
        }

        public override void ProcessData(byte[] data)
        {
            // Byte 0 selects the packet type and bytes 1–4 hold the timestamp; each packet carries
            // one sample.
            var ts = BitConverter.ToInt32(data, 1);

            switch (data[0])
            {
                case 0: //orientation data
                    // Accelerometer counts are scaled by Gravity/5000 and gyroscope counts divided
                    // by 10.
                    float ax = BitConverter.ToInt16(data, 5) * Gravity / 5000;
                    float ay = BitConverter.ToInt16(data, 7) * Gravity / 5000;
                    float az = BitConverter.ToInt16(data, 9) * Gravity / 5000;

                    float gx = BitConverter.ToInt16(data, 11) / 10f;
                    float gy = BitConverter.ToInt16(data, 13) / 10f;
                    float gz = BitConverter.ToInt16(data, 15) / 10f;

                    short rax = BitConverter.ToInt16(data, 5);
                    short ray = BitConverter.ToInt16(data, 7);
                    short raz = BitConverter.ToInt16(data, 9);
                    short rgx = BitConverter.ToInt16(data, 11);
                    short rgy = BitConverter.ToInt16(data, 13);
                    short rgz = BitConverter.ToInt16(data, 15);


                    // While calibrating, the unscaled int16 values are saved instead, so stored
                    // entries then hold shorts rather than floats.
                    var saveArg = Unit.Calibrating == Calibrating.On ?
                        new object[] { ts, rax, ray, raz, rgx, rgy, rgz, _magX, _magY, _magZ } : 
                        new object[] { ts, ax, ay, az, gx, gy, gz, _magX, _magY, _magZ };

                    // Plotted only in the two streaming modes, always saved.
                    var eventArg = new DataReceivedEventArgs
                    {
                        Data = saveArg,
                        Sensor = this,
                        ShouldPlot = Unit.WirelessMode == WirelessMode.Streaming || Unit.WirelessMode == WirelessMode.StreamingExtra,
                        ShouldSave = true
                    };

                    OnDataReceived(eventArg);
                    break;
                case 1: //magnet data
                    _magX = BitConverter.ToInt16(data, 5);
                    _magY = BitConverter.ToInt16(data, 7);
                    _magZ = BitConverter.ToInt16(data, 9);
                    break;
            }

        }

        public override void ExtendCollection(ref ObjectArrayDictionary2 collection, params object[] args)
        {
            bool first = true;
            ImuOrientation orientationAlgorithm = new ImuOrientation();

            foreach (var data in collection.OrderBy(t => t.Key))
            {
                // Fields 0–9 are copied from the stored sample and fields 10–17 are filled below.
                var newElement = new object[18];

                for (int i = 0; i < data.Value.Length; ++i)
                {
                    newElement[i] = data.Value[i];
                }

                double accX = Convert.ToDouble(newElement[1]);
                double accY = Convert.ToDouble(newElement[2]);
                double accZ = Convert.ToDouble(newElement[3]);
                double gyroX = Convert.ToDouble(newElement[4]);
                double gyroY = Convert.ToDouble(newElement[5]);
                double gyroZ = Convert.ToDouble(newElement[6]);

                if (first)
                {
                    // The first sample is fed 8000 times with zero rotation, so the algorithm
                    // starts settled on that accelerometer reading and that sample's gyroscope
                    // reading is never used.
                    for (int samples = 0; samples < 8000; samples++) //Setter kompenasjonsmatrise for konstant bias
                    {
                        orientationAlgorithm.UpdateIMU(0, 0, 0, accX, accY, accZ);
                    }
                    first = false;
                }
                else
                {
                    // 0.0174532925 is π/180, converting degrees to radians; 57.29577958 below
                    // converts the results back to degrees.
                    orientationAlgorithm.UpdateIMU(gyroX * 0.0174532925, gyroY * 0.0174532925, gyroZ * 0.0174532925, accX, accY, accZ);
                }

                newElement[10] = (float)(orientationAlgorithm.tiltX * 57.29577958);
                newElement[11] = (float)(orientationAlgorithm.tiltY * 57.29577958);
                newElement[12] = (float)(orientationAlgorithm.tiltZ * 57.29577958);
                newElement[13] = orientationAlgorithm.VerticalAcc;
                // Magnitude of the acceleration vector, e.g. (0, 0, 9.81) gives 9.81.
                newElement[14] = (float)Math.Sqrt(accX * accX + accY * accY + accZ * accZ);
                newElement[15] = (float)(orientationAlgorithm.theta * 57.29577958);
                newElement[16] = (float)(orientationAlgorithm.phi * 57.29577958);
                newElement[17] = (float)(orientationAlgorithm.psi * 57.29577958);

                collection[data.Key] = newElement;
            }
            collection.IsExtended = true;
            return;
        }
    }
}
