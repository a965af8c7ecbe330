/*
 * Decodes PVM unit packets into either motion samples (type byte 0: acceleration and rotation) or
 * force samples (type byte 1: two load cell channels plus vibration settings), and raises each one
 * through the base DataReceived event. Force zeroing works as a snapshot: SetOffsetForce stores
 * the latest raw readings, and later force packets subtract them. Motion calibration runs as a
 * sequence: StartImuCalibrating clears the sums, each motion packet adds to them, and SetOffsetImu
 * turns their average into an offset removed from total acceleration. After recording,
 * ExtendCollection replays the stored motion samples through ImuOrientation to append tilt angles.
 */
using System;
using Convert = System.Convert;
using System.Collections.Generic;
using System.Linq;
using Privivia.ObdeRex.Domain.Entities.Events.EventArgs;
using Privivia.ObdeRex.Domain.Entities.Shared;
using Privivia.ObdeRex.Domain.Entities.System.Collections.Generic;
using Privivia.ObdeRex.Domain.Entities.Units;
using Privivia.ObdeRex.Domain.Properties;
using Privivia.ObdeRex.Domain.Services.Calc;

namespace Privivia.ObdeRex.Domain.Entities.Sensors
{
    [Serializable]
    public sealed class PvmSensor:Sensor
    {
        /// <summary>
        /// Latest raw force readings, kept so SetOffsetForce can snapshot them as the zero point.
        /// </summary>
        private int _force0;
        private int _force1;
        /// <summary>
        /// Subtracted from later raw force readings; both stay zero until SetOffsetForce runs, so
        /// force is reported unzeroed before that.
        /// </summary>
        private int _force0Offset;
        private int _force1Offset;
        private int _calibCounter;
        private short _accX;
        private short _accY;
        private short _accZ;
        /// <summary>
        /// Whole-unit magnitude offset, truncated by the cast in SetOffsetImu and subtracted from
        /// every total acceleration.
        /// </summary>
        private short _accOffset;
        private bool _calibrating;
        /// <summary>
        /// Running acceleration sums in m/s², reset by StartImuCalibrating and filled only while
        /// _calibrating is set.
        /// </summary>
        private float _sumAccX;
        private float _sumAccY;
        private float _sumAccZ;

        /// <summary>
        /// Hides the base IUnit Unit; the constructor also passes the unit to the base, so both
        /// references point at the same object.
        /// </summary>
        public PvmUnit Unit { get; set; }

        public PvmSensor(PvmUnit unit, int channel)
            : base(unit, channel)
        {
            Unit = unit;
        }

        public void SetOffsetForce()
        {
            _force0Offset = _force0;
            _force1Offset = _force1;
        }

        public void StartImuCalibrating()
        {
            _sumAccX = 0;
            _sumAccY = 0;
            _sumAccZ = 0;
            _calibCounter = 0;
            _calibrating = true;
        }

        public void SetOffsetImu()
        {
            // Each average uses a fixed divisor of 400, and the offset is the length of the
            // averaged vector; for example, averages (0, 0, 9.8) give 9 after truncation.
            float x = _sumAccX/400;
            float y = _sumAccY/400;
            float z = _sumAccZ/400;

            _accOffset = (short) Math.Sqrt(Math.Pow(x, 2) + Math.Pow(y, 2) + Math.Pow(z, 2));
            _calibrating = false;
            _calibCounter = 0;
        }

        public override void ProcessData(byte[] data, int blockSize = 0)
        {
            // Byte 0 selects the packet type and bytes 1 to 4 hold the timestamp.
            int timestamp = BitConverter.ToInt32(data, 1);
            switch (data[0])
            {
                case 0x00://accel + rot
                    _accX = BitConverter.ToInt16(data, 5);
                    _accY = BitConverter.ToInt16(data, 7);
                    _accZ = BitConverter.ToInt16(data, 9);
                    // Each raw axis is divided by 5000 and scaled by standard gravity, so a raw
                    // 5000 becomes 9.80665; the total then has the calibrated offset subtracted.
                    float gAccX = _accX*Constants.GRAVITY/5000;
                    float gAccY = _accY*Constants.GRAVITY/5000;
                    float gAccZ = _accZ*Constants.GRAVITY/5000;
                    double totalAcc = Math.Sqrt((gAccX*gAccX) + (gAccY*gAccY) + (gAccZ*gAccZ))-_accOffset;

                    //calibration
                    if (_calibrating)
                    {
                        _sumAccX += gAccX;
                        _sumAccY += gAccY;
                        _sumAccZ += gAccZ;
                        _calibCounter++;
                        //calibration counter set to 400, because if there would be same value (i.e loss of transmitter, or off pvm)
                        //imuCalibrating would never complete
                        if (_calibCounter == 400)
                            SetOffsetImu();
                    }

                    float rotX = BitConverter.ToInt16(data, 11)/10.0f;
                    float rotY = BitConverter.ToInt16(data, 13)/10.0f;
                    float rotZ = BitConverter.ToInt16(data, 15)/10.0f;

                    short acceX = BitConverter.ToInt16(data, 5);
                    short acceY = BitConverter.ToInt16(data, 7);
                    short acceZ = BitConverter.ToInt16(data, 9);
                    short gyroX = BitConverter.ToInt16(data, 11);
                    short gyroY = BitConverter.ToInt16(data, 13);
                    short gyroZ = BitConverter.ToInt16(data, 15);

                    object[] eventData = null;
                    // While the unit calibrates, the event carries raw integer axes; otherwise it
                    // carries scaled values with total acceleration at index 2, which is the
                    // layout ExtendCollection later reads by index.
                    if (Unit.Calibrating == Calibrating.On)        
                        eventData = new object[]{ timestamp, data[0], acceX, acceY, acceZ, gyroX, gyroY, gyroZ };
                    else
                        eventData = new object[]{ timestamp, data[0], totalAcc, gAccX, gAccY, gAccZ, rotX, rotY, rotZ };
                                        
                    // Samples are plotted only in Start or BufferSize wireless modes, and saved
                    // when recording is off or the unit is in Send mode.
                    DataReceivedEventArgs eventArgs = new DataReceivedEventArgs
                    {
                        Data = eventData,
                        Sensor = this,
                        ShouldPlot = Unit.WirelessMode == WirelessMode.Start || Unit.WirelessMode == WirelessMode.BufferSize,
                        ShouldSave = Unit.Recording == Recording.Off || Unit.WirelessMode == WirelessMode.Send
                    };
                    OnDataReceived(eventArgs);
                break;
                case 0x01://pressure
                    timestamp++;
                    _force0 = BitConverter.ToInt32(data, 5);
                    _force1 = BitConverter.ToInt32(data, 9);

                    // Raw reading minus offset, divided by 10000; for example, raw 25000 with
                    // offset 5000 gives 2.0. Force is the sum of both channels.
                    float force0 = (_force0 - _force0Offset) / 10000.0f;
                    float force1 = (_force1 - _force1Offset) / 10000.0f;

                    float force = force0 + force1;

                    float f0 = _force0;
                    float f1 = _force1;

                    // Bytes 13, 14 and 17 carry vibration power, frequency (divided by 10 here)
                    // and a percentage; any nonzero power switches Unit.Motor on.
                    byte buzzerPower = data[13];//vibration PVM loadCell
                    int buzzerFrequency = data[14] / 10;
                    byte actualForcePercents = data[17];

                    Unit.Motor = buzzerPower > 0; 


                    object[] reference;
                    // Calibration mode swaps the zeroed channels for raw readings; the last
                    // element is Unit.SetPoint only while vibration power is nonzero, otherwise 0.
                    if (Unit.Calibrating == Calibrating.On)
                        reference = new object[] { timestamp, data[0], force, f0, f1, buzzerPower, buzzerFrequency, actualForcePercents, (byte)(buzzerPower > 0 ? Unit.SetPoint : 0) };
                    else
                        reference = new object[] { timestamp, data[0], force, force0, force1, buzzerPower, buzzerFrequency, actualForcePercents, (byte)(buzzerPower > 0 ? Unit.SetPoint : 0) };

                    DataReceivedEventArgs rAwRef = new DataReceivedEventArgs
                    {
                        Data = reference,
                        Sensor = this,
                        ShouldPlot = Unit.WirelessMode == WirelessMode.Start || Unit.WirelessMode == WirelessMode.BufferSize,
                        ShouldSave = Unit.Recording == Recording.Off || Unit.WirelessMode == WirelessMode.Send
                };

                    OnDataReceived(rAwRef);
                break;
            }
        }

        public override void ExtendCollection(ref ObjectArrayDictionary2 collection, params KeyValuePair<string, object>[] args)
        {
            var first = true;
            var imuOrientation = new ImuOrientation();
            // Iterates a key-sorted snapshot holding only motion samples (type byte 0), so force
            // samples are left untouched and writes back into collection do not disturb the
            // enumeration.
            foreach (var t in collection.ToDictionary(k => k.Key, v => v.Value).Where(t => (byte)t.Value[1] == 0).OrderBy(t => t.Key))
            {
                var value = new object[12];
                // Copies at most nine elements into a twelve-slot array, leaving indices 9 to 11
                // for the tilt angles.
                var length = t.Value.Length > 9 ? 9 : t.Value.Length;

                for (int i = 0; i < length; i++)
                {
                    value[i] = t.Value[i];
                }

                // Indices 3 to 8 follow the non-calibrating ProcessData layout: three
                // accelerations, then three rotations that are converted from degrees to radians
                // below.
                double accX = Convert.ToDouble(value[3]);
                double accY = Convert.ToDouble(value[4]);
                double accZ = Convert.ToDouble(value[5]);
                double rotX = Convert.ToDouble(value[6]);
                double rotY = Convert.ToDouble(value[7]);
                double rotZ = Convert.ToDouble(value[8]);
                if (first)
                {
                    // The first sample primes the orientation by feeding its acceleration 8000
                    // times with zero rotation; later samples add their rotations.
                    for (int i = 0; i < 8000; i++)
                        imuOrientation.UpdateIMU(0, 0, 0, accX, accY, accZ);
                    first = false;
                }
                else
                    imuOrientation.UpdateIMU((rotX * Constants.Deg2Rad), (rotY * Constants.Deg2Rad), (rotZ * Constants.Deg2Rad), accX, accY, accZ);

                value[9] = (float)(imuOrientation.tiltX * Constants.Rad2Deg);
                value[10] = (float)(imuOrientation.tiltY * Constants.Rad2Deg);
                value[11] = (float)(imuOrientation.tiltZ * Constants.Rad2Deg);

                collection[t.Key] = value;
            }
            // Set even when no motion sample was found.
            collection.IsExtended = true;
        }
    }
}
