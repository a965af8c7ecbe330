/*
 * Drives a single motion sensor that receives the full 17-byte data packages. It also uploads the
 * sensor's calibration as a series of SetGyros messages. ProcessData takes the rate from frame
 * byte 2 and checks the status inside each data package. It also stores the last frame in _data.
 * Calibrate blocks the calling thread, because it pauses 250 ms after each of its five sends.
 */
using System;
using System.Threading;
using Privivia.ObdeRex.Sensors;
using Castle.ActiveRecord;
using Privivia.Net.MlNet;
using System.Collections.Generic;

namespace Privivia.ObdeRex.Units
    {
    [ActiveRecord(DiscriminatorValue = "4")]
    [Serializable]
    public sealed class ImuUnit : Ml6
    {
        private List<int> _timeContainer;

        private byte[] _data;

        public override int RecordingSampleRate
        {
            get { return 200; }
        }

        /// <summary>
        /// Holds a whole package, including its leading channel byte.
        /// </summary>
        private readonly byte[] _channelData = new byte[17];

        public ImuUnit()
        {
            Sensors.Add(new ImuSensor(this, 0));
        }

        /// <summary>
        /// No sample rate is set here. ProcessData sets it from the first frame that has a nonzero
        /// byte 2.
        /// </summary>
        public ImuUnit(MlSocket mlSocket) : base(mlSocket)
        {
            Sensors.Add(new ImuSensor(this, 0));
			Synced = false;
            _timeContainer = new List<int>();
			_data = new byte[0];
        }

        internal override bool Register(byte[] data)
        {
            var result = base.Register(data);

			// After the base registration, FindOrAdd is called with "Calibration", and the base
			// result is returned.
			FindOrAdd(this, "Calibration", true);

			return result;
        }

        /// <summary>
        /// offsets needs nine entries, used in three groups of three, and gains needs three. Each
        /// of the three gyro messages carries four zero bytes, the byte 5, the constant 0x28, the
        /// axis index, a 2-byte offset and a 4-byte gain: 13 bytes in all.
        /// </summary>
        public override void Calibrate(short[] offsets, int[] gains)
        {
            var subBuffer = new byte[13];

            for (int i = 0; i < 3; i++)
            {
                var tmp = BitConverter.GetBytes(offsets[i]);
                var tmp1 = BitConverter.GetBytes(gains[i]);
                Send((byte)MessageActions.SetGyros, new byte[] {0x00, 0x00, 0x00, 0x00, 5, 0x28   , (byte)i, tmp[0], tmp[1],tmp1[0], tmp1[1],tmp1[2],tmp1[3]});
                // The 250 ms pause comes after every message, so the five messages take about 1.25
                // s.
                Thread.Sleep(250);
            }
            subBuffer[0] = 0x00;
            subBuffer[1] = 0x00;
            subBuffer[2] = 0x00;
            subBuffer[3] = 0x00;
            //length
            subBuffer[4] = 5;
            //message
            subBuffer[5] = (byte)MessageActions.CalibrateAccelerometers; ;
            //sensor
            subBuffer[6] = 0x00;

            // Offsets 3 to 5 fill bytes 7 to 12 as three 2-byte values, which makes the 13-byte
            // message full.
            var index = 7;
            //start at 3, the firt three is gyro calibration.
            for (int i = 3; i < 6; i++)
            {
                var tmp = BitConverter.GetBytes(offsets[i]);
                Array.Copy(tmp, 0, subBuffer, index, 2);
                index += 2;
            }
            Send((byte)MessageActions.SetGyros, subBuffer);
            Thread.Sleep(250);
            // Clears the buffer before the second step, so no byte from the accelerometer message
            // is carried over.
            Array.Clear(subBuffer,0, subBuffer.Length);
            subBuffer[0] = 0x00;
            subBuffer[1] = 0x00;
            subBuffer[2] = 0x00;
            subBuffer[3] = 0x00;
            //length
            subBuffer[4] = 5;
            //message
            subBuffer[5] = (byte)MessageActions.HCalibrateGyrosStep2;
            //sensor
            subBuffer[6] = 0x00;

            index = 7;
            // Offsets 6 to 8 go into the HCalibrateGyrosStep2 message, again at bytes 7 to 12.
            for (int i = 6; i < 9; i++)
            {
                var tmp = BitConverter.GetBytes(offsets[i]);
                Array.Copy(tmp, 0, subBuffer, index, 2);
                index += 2;
            }
            Send((byte)MessageActions.SetGyros, subBuffer);
            Thread.Sleep(250);
        }

        protected override bool ProcessData(byte[] data)
        {
            if (data[2] != 0)
            {
                SampleRate = 10000/data[2];
            }

            // Go through the packages in this frame
            for (int i = 8; i < data[7] * 17; i += 17)
            {
                switch(data[i])
                {
                    case 0x00:
                    case 0x01:
                        {
                            if (BufferSize > 0 && BufferSize != null)
                            {
                                BufferSize = BufferSize - 1;
                            }

                            Buffer.BlockCopy(data, i, _channelData, 0, 17);

                            // Here the status is compared once per data package, not once per
                            // frame.
                            if (_status != data[6])
                            {
                                CheckStatus(data[6]);
                            }

                            Sensors[0].ProcessData(_channelData);
                            break;
                        }
                    case 0x03:
                        {
                            SetWirelessMode(data, i);
                            break;
                        }
                }
            }
            _data = data;
            return true;
        }
    }
}
