/*
 * Vibration feedback machine unit that records at 200 Hz through one PvmSensor and drives the
 * machine with command 7 packets. Each packet starts with four zero bytes and a 5, then a
 * sub-command byte: 0 stops the motor, 2 runs it at a speed, 4 sweeps, 10 sets the damping
 * reference, 30 asks for raw data, and 40 to 42 carry calibration. Register sends a stop after the
 * base registration, and ProcessData splits incoming packets into 21-byte records.
 */
namespace Privivia.ObdeRex.Domain.Entities.Units
{
    using global::System;

    using Privivia.ObdeRex.Domain.Entities.Common;
    using Privivia.ObdeRex.Domain.Entities.Sensors;
    using Privivia.ObdeRex.Domain.Entities.Net.MlNet;

    using JetBrains.Annotations;

    /// <summary>
    /// Class descriping a feed back machine
    /// </summary>
    [Serializable]
    public sealed class PvmUnit : Ml6
    {
        public byte CycleTime { get; set; }

        public byte Repetitions { get; set; }

        private byte _motorSpeed;

        public byte MotorSpeed
        {
            get { return this._motorSpeed; }
            // Setting the speed also sets SetPoint and, when Motor is true, sends the new speed at
            // once. AdjustMotorSpeed, by contrast, changes only the stored value.
            set
            {
                this._motorSpeed = value;
                this.SetPoint = value;
                if (this.Motor) // If motor was on while in menu, adjust speed.
                {
                    this.Send((int)Command.SetRecording, new byte[] { 0, 0, 0, 0, 5, 2, value });
                }
            }
        }

        private byte _motorStopSpeed;

        public byte SetPoint { get; set; }

        public bool Motor { get; set; }

        /// <summary>
        /// 200 hz recording, important for all 6 channels
        /// </summary>
        public override int RecordingSampleRate
        {
            get { return 200; }
        }

        private readonly byte[] _channelData = new byte[21];

        public PvmUnit()
        {
            this.Sensors.Add(new PvmSensor(this, 0));
        }

        public PvmUnit([NotNull] MlSocket mlSocket)
            : base(mlSocket)
        {
            this.Sensors.Add(new PvmSensor(this, 0));
        }

        public void AdjustMotorSpeed(byte newSpeed)
        {
            this._motorSpeed = newSpeed;
        }

        public void SetMotor()
        {
            // Sends stop when Motor is true and start at the stored speed otherwise. The Motor
            // flag itself is not changed here.
            Send((int)Command.SetRecording, this.Motor ? new byte[] { 0, 0, 0, 0, 5, 0 } : new byte[] { 0, 0, 0, 0, 5, 2, this._motorSpeed });
        }

        public void StopMotor()
        {
            Send((int)Command.SetRecording, new byte[] { 0, 0, 0, 0, 5, 0 });
        }

        public void SetDampingRef(byte offset)
        {
            Send((int)Command.SetRecording, new byte[] { 0, 0, 0, 0, 5, 10, offset });
        }

        /// <summary>
        /// Calibrate single acceleration axes
        /// </summary>
        /// <param name="axis">X = 0, Y = 1, Z = 2</param>
        public void SetAccelerometerCalibrationData(Axis axis, short offset, short gain)
        {
            // Offset and gain follow the axis byte as two bytes each, in the machine's byte order.
            var gainArr = BitConverter.GetBytes(gain);
            var offsetArr = BitConverter.GetBytes(offset);
            Send((int)Command.SetRecording,
                 new[] { (byte)0, (byte)0, (byte)0, (byte)0, (byte)5, (byte)40, (byte)axis, offsetArr[0], offsetArr[1], gainArr[0], gainArr[1] });
        }

        /// <summary>
        /// Returns uncalibrated sensor single frame data
        /// Answer is received in ProductionResultMessage.RawData after receiving MessageRx from ML6Client
        /// </summary>
        public void GetRawData()
        {
            Send((int)Command.SetRecording, new byte[] { 0, 0, 0, 0, 5, 30 });
        }

        public void Sweep(byte startFreq, byte stopFreq, int sweepTime)
        {
            // sweepTime is cut to its low byte, so 300 is sent as 44.
            Send((int)Command.SetRecording, new byte[] { 0, 0, 0, 0, 5, 4, 0, startFreq, stopFreq, (byte)sweepTime });
        }

        [NotNull]
        protected internal override bool Register(byte[] data)
        {
            var result = base.Register(data);
            FindOrAdd(this, "Calibration", true);
            // Blocks the calling thread for 500 ms between registration and the stop command.
            global::System.Threading.Thread.Sleep(500);
            this.Send((int)Command.SetRecording, new byte[] { 0, 0, 0, 0, 5, 0 });
            return result;
        }

        public override void Calibrate(short[] offsets, int[] gains)
        {
            var buffer = new byte[13];
            // For each of the three axes the packet carries the 2-byte offsets[i] and then the
            // 4-byte gains[i]. So offsets needs six entries and gains needs three.
            for (var i = 0; i < 3; i++)
            {
                var h2Gainarr = BitConverter.GetBytes(offsets[i]); // Bitconverter för att addera till pålägget
                var h2Offset = BitConverter.GetBytes(gains[i]);
                this.Send(
                    7,
                    new[]
                        {
                            (byte)0, (byte)0, (byte)0, (byte)0, (byte)5, (byte)40, (byte)i, h2Gainarr[0], h2Gainarr[1],
                            h2Offset[0], h2Offset[1], h2Offset[2], h2Offset[3]
                        });
            }
            global::System.Threading.Thread.Sleep(250);
            buffer[0] = 0;
            buffer[1] = 0;
            buffer[2] = 0;
            buffer[3] = 0;
            buffer[4] = 5;
            buffer[5] = 41;
            buffer[6] = 0; // PhotoDiode number
            var store = 7;
            // offsets[3] to offsets[5] fill bytes 7 to 12, two bytes each, in a single sub-command
            // 41 packet.
            for (var i = 3; i < 6; i++)
            {
                var h1 = BitConverter.GetBytes(offsets[i]);
                Array.Copy(h1, 0, buffer, store, 2);
                store += 2;
            }
            this.Send((int)Command.SetRecording, buffer);
        }

        public bool CalibrateForce(short[] offsets, float[] gains, bool dm)
        {
            var buffer = new byte[13];
            buffer[0] = 0;
            buffer[1] = 0;
            buffer[2] = 0;
            buffer[3] = 0;
            buffer[4] = 5;
            buffer[5] = 42; // Force calibration
            for (var i = 0; i < 2; i++)
            {
                buffer[6] = (byte)i;
                const int index = 7;
                // The gain is scaled by 10000 and truncated, and only 0.01 to 1.0 is accepted. For
                // example, 0.5 gives 5000.
                var h1 = (int)(gains[i] * 10000);
                var h1Offset = offsets[i];

                if (h1 < 100 || h1 > 10000)
                {
                    // Returning here after channel 1 fails leaves the channel 0 packet already
                    // sent.
                    return false;
                }
                Array.Copy(BitConverter.GetBytes(h1Offset), 0, buffer, index, 2);
                Array.Copy(BitConverter.GetBytes(h1), 0, buffer, index + 2, 4);
                this.Send((int)Command.SetRecording, buffer);
                global::System.Threading.Thread.Sleep(250);
            }
            return true; 
        }

        [NotNull]
        protected override bool ProcessData([NotNull] byte[] data)
        {
            if (data[2] != 0)
            {
                // Byte 2 divides 10000 to give the rate, so 50 gives 200. A zero leaves the rate
                // unchanged.
                this.SampleRate = 10000 / data[2]; // Sample rate of sensor divides for Units and only TestControl Units
            }
            // Byte 7 is the record count. Starting at 8 and stopping before count * 21 visits
            // exactly that many 21-byte records; two records, for example, sit at offsets 8 and
            // 29.
            for (var offset = 8; offset < data[7] * 21; offset += 21)
            {
                switch (data[offset])
                {
                    case 0:
                    case 1: // DATA
                        if (this.BufferSize > 0)
                        {
                            // Each data record lowers a positive BufferSize by one, stopping at
                            // zero.
                            this.BufferSize--; // Remove first offset
                        }

                        // The shared _channelData array is overwritten for every record, so a
                        // sensor that keeps the array sees it change with the next record.
                        Buffer.BlockCopy(data, offset, this._channelData, 0, 21);
                        this.Sensors[0].ProcessData(this._channelData);
                        break;
                    case 3: // WIRELESS
                        this.SetWirelessMode(data, offset);
                        break;
                }
            }
            // After the records, the whole packet also goes to the base class, and its result is
            // returned.
            return base.ProcessData(data);
        }

        [NotifyPropertyChangedInvocator]
        protected override void NotifyOnPropertyChanged(string propertyName)
        {
            base.NotifyOnPropertyChanged(propertyName);
        }
    }
}
