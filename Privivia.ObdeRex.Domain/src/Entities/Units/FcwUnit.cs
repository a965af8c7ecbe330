/*
 * Drives a single-channel force unit that records to an SD card by default. ProcessData derives
 * the sample rate and re-checks cable status when the status byte changes. It then rewrites each
 * data block into the 14-byte layout that ForceSensor receives before passing it on. Calibrate and
 * RestoreFactoryDefaults build 18-byte payloads and send them with Send. Calibrate first switches
 * the unit into the awaiting-acknowledgement calibration state.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Privivia.ObdeRex.Domain.Entities.Common.Extensions;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Net.MlNet;
using Privivia.ObdeRex.Domain.Entities.Sensors;
using Privivia.ObdeRex.Domain.Interfaces.Net.MlNet;

namespace Privivia.ObdeRex.Domain.Entities.Units
{
    /// <summary>
    /// Represents a force unit with a single force sensor.
    /// </summary>
    [Serializable]
    public sealed class FcwUnit : Ml6
    {
        #region Properties
        private const int SensorMseId = 14;

        public override int RecordingSampleRate => 200;

        /// <summary>
        /// The setter ignores assignments, so the value chosen by the constructors, Recording.On,
        /// cannot be changed through this property.
        /// </summary>
        public override Recording DefaultRecording
        {
            get => _defaultRecording;
            set { }
        }

        public override byte? DevStatus
        {
            get => adc;
            set
            {
                // Skips only when both presence and value match, so null and 0 count as different.
                if (adc.GetValueOrDefault() == value.GetValueOrDefault() && adc.HasValue == value.HasValue)
                    return;

                adc = value;
                NotifyOnPropertyChanged();

                if (!adc.HasValue) return;

                // Bit 0 is SD mounted and bit 1 SD ready; unlike the EGM and EMG units, no
                // magnetometer bit is read.
                _sdCardMounted = adc.Value.IsBitSet(0);
                NotifyOnPropertyChanged(nameof(SdCardMounted));
                _sdCardReady = adc.Value.IsBitSet(1);
                NotifyOnPropertyChanged(nameof(SdCardReady));
            }
        }

        #endregion

        [NonSerialized]
        private readonly Stopwatch _stopwatch = new Stopwatch();

        #region Constructors
        public FcwUnit()
            : base()
        {
            Sensors.Add(new ForceSensor(this, 0) { MseId = SensorMseId });
            _defaultRecording = Recording.On;
            _hasSdCard = true;
        }

        public FcwUnit(MlSocket mlSocket) : base(mlSocket)
        {
            SampleRate = 200;
            Sensors.Add(new ForceSensor(this, 0) { MseId = SensorMseId });
            _defaultRecording = Recording.On;
            _hasSdCard = true;
        }
        #endregion Constructors

        /// <summary>
        /// Process the data received from the MlSocket
        /// </summary>
        /// <param name="data"></param>
        protected override bool ProcessData(byte[] data)
        {
            // A zero rate byte leaves SampleRate unchanged; otherwise a byte of 50 gives 10000 /
            // 50 = 200.
            if (data[2] > 0)
            {
                if (TransferRate == TransferRate.Slow50Hz)
                {
                    // At the slow transfer rate the header value is replaced: SampleRate becomes
                    // 50 and byte 2 is rewritten to 10000 / 50 = 200, and that rewritten byte is
                    // what the conversion below stores as the sample rate.
                    SampleRate = 50;
                    data[2] = (byte)(10000 / SampleRate); // This should make it work with the Ergojump graph. 
                }
                else
                    SampleRate = 10000 / data[2];
            }


            if (_status != data[6])
                CheckStatus(data[6]);

            var blocks = GetBlocksFromData(data);
            foreach (var block in blocks)
            {
                var mId = block[0];
                switch (mId)
                {
                    // Here data arrives in blocks with id 1, not 0 as in the dual units; other ids
                    // except 3 are ignored.
                    case 1: //New data
                        if (BufferSize > 0) BufferSize--;

                        var convertedBlock = ConvertToStandardForceSensorDataPackage(data[2], block);
                        _stopwatch.Restart();
                        Sensors[0].ProcessData(convertedBlock);
                        _stopwatch.Stop();
                        break;
                    case 3:
                        // New Wifi Settings
                        SetWirelessMode(block, 0);
                        break;
                }

            }
            return true;
        }

        protected override void CheckStatus(byte status)
        {
            base.CheckStatus(status);

            // Bit 2 means connected and bit 3 legal, re-read only while connected; bit 4 picks
            // Single or Double, and Double is forced when the cable is absent or illegal. Unlike
            // the EGM and EMG units, nothing is logged.
            CableConnected = (status & 4) != 0;
            if (CableConnected)
                CableLegal = (status & 8) != 0;

            if (CableLegal)
                CableType = (status & 16) == 0 ? CableType.Single : CableType.Double;

            if (!CableConnected || !CableLegal)
                CableType = CableType.Double;

            _status = status;
        }

        public bool Calibrate(short[] offsets, float[] gains, bool dm)
        {
            var d = new byte[18]; // Calibration data
            var now = (short)Math.Floor(DateTime.Now.Subtract(new DateTime(2000, 1, 1)).TotalDays);
            var time = (short)Math.Floor(DateTime.Now.Subtract(DateTime.Today).TotalMinutes);

            // The gain is sent as a fixed-point int scaled by 10000, so 1.25 becomes 12500; only
            // the first gain and first offset are used.
            var f = (int)(gains[0] * 10000);
            var o = offsets[0];

            var calvalue = Math.Abs(f);
            // Magnitudes outside 1000 to 100000, meaning gains from 0.1 to 10 of either sign,
            // return false before anything is sent; 0.05 gives 500 and is rejected.
            if ((calvalue < 1000) || (calvalue > 100000))
            {
                return false;
            }
            if (dm)
                d[13] = 1;
            else
                d[13] = 0;

            d[0] = 0; //mId Peak Force
            d[1] = 0; //mId Pulse Speed        
            d[2] = 0; //mId Movement time    
            d[3] = 5; //measuring speed 

            d[4] = 5; //demo mode 

            d[5] = 42; //alpha data

            d[6] = 0; //zero(no meaning)

            // Layout: offset in bytes 7-8, gain in 9-12, dm flag in 13, minutes since midnight in
            // 14-15 and whole days since the fixed reference date in 16-17, all in BitConverter's
            // native byte order.
            Array.Copy(BitConverter.GetBytes(o), 0, d, 7, 2);   //offset

            Array.Copy(BitConverter.GetBytes(f), 0, d, 9, 4);   //gain

            Array.Copy(BitConverter.GetBytes(time), 0, d, 14, 2); //time

            Array.Copy(BitConverter.GetBytes(now), 0, d, 16, 2); //now

            // The calibration state is set before Send, so the unit object is already awaiting an
            // acknowledgement when the payload goes out.
            StartStopCalibration(Calibrating.AwaitingAckForSentCalData);
            Send((int)Command.SetRecording, d);
            return true;
        }

        public void RestoreFactoryDefaults()
        {
            var d = new byte[18]; // Calibration data
            d[13] = 10; //This is a reset of the factory default values.
            Send((int)Command.Calibrate, d);
        }

        /// <summary>
        /// Resets the measurements.
        /// </summary>
        public override void Reset()
        {
            // Every ForceSensor is reset with the All type before the base reset; the as-cast
            // skips other sensor types.
            foreach (var sensor in Sensors)
            {
                (sensor as ForceSensor)?.Reset(new List<SensorResetTypes>() { SensorResetTypes.All });
            }
            base.Reset();
        }

        protected internal override bool RegisterAddOn()
        {
            // Base registration runs first, and its result is returned unchanged after the
            // FindOrAdd call.
            var baseResult = base.RegisterAddOn();

            Unit.FindOrAdd(this, "Calibration", true); //Workaround......
            return baseResult;
        }
        /// <summary>
        /// Maps a raw block onto a 14-byte package. Bytes 0-3, 6-9 and 10-13 come from block bytes
        /// 1-4, 5-8 and 9-12, skipping the id byte. Byte 4 holds the sample rate byte and byte 5
        /// the sensor type. The block must be at least 13 bytes long.
        /// </summary>
        private static byte[] ConvertToStandardForceSensorDataPackage(byte sampleRate, byte[] block)
        {
            var retBytes = new byte[14];
            retBytes[4] = sampleRate;
            retBytes[5] = 2; //explicitly set the sensor type 

            Buffer.BlockCopy(block, 1, retBytes, 0, 4);
            Buffer.BlockCopy(block, 5, retBytes, 6, 4);
            Buffer.BlockCopy(block, 9, retBytes, 10, 4);

            return retBytes;
        }
    }

}
