/*
 * Decodes packets of four 32-bit grip channels into rows of scaled per-channel force, total, left
 * sum (channels 0 and 1) and right sum (2 and 3). Each row also classifies the active side and
 * emits 25-sample moving averages of total, left and right, throttled and raised on another
 * thread. ZeroSet opens a one-shot 1.1 s window in which raw values feed 200-sample averages. When
 * the timer fires, those averages become the public offsets subtracted from later readings. Reset
 * clears those offsets.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Timers;
using System.Linq;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Common.Extensions;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Events.EventArgs;
using Privivia.ObdeRex.Domain.Entities.System.Collections.Generic;
using Privivia.ObdeRex.Domain.Entities.Units;
using Privivia.ObdeRex.Domain.Services.Calc;
using Timer = System.Timers.Timer;


// ReSharper disable IdentifierTypo

namespace Privivia.ObdeRex.Domain.Entities.Sensors
{
    [Serializable]
    public class FingerStrengthSensor : Sensor
    {
        #region constants
        /// <summary>
        /// Each group is four 4-byte channel values.
        /// </summary>
        private const int MeasurementsGroupSize = 16;
        #endregion

        #region private fields
        /// <summary>
        /// Zeroing results gathered during the window; they reach Offset0-3 only when the timer
        /// fires, so readings keep the old offsets until then.
        /// </summary>
        private float _offset0;
        private float _offset1;
        private float _offset2;
        private float _offset3;

        private float _softSensorOffset0;
        private float _softSensorOffset1;
        private float _softSensorOffset2;
        private float _softSensorOffset3;

        [NonSerialized]
        private MovingAverage _movingAverage = new MovingAverage(25);

        [NonSerialized]
        protected MovingAverage _movingAverageLeft = new MovingAverage(25);

        [NonSerialized]
        protected MovingAverage _movingAverageRight = new MovingAverage(25);

        /// <summary>
        /// Created only by ZeroSet, fresh for each zeroing window.
        /// </summary>
        [NonSerialized]
        private MovingAverage _movingAverage0;

        [NonSerialized]
        private MovingAverage _movingAverage1;

        [NonSerialized]
        private MovingAverage _movingAverage2;

        [NonSerialized]
        private MovingAverage _movingAverage3;

        [NonSerialized]
        private Timer _zeroSetTimer = new Timer(1100) { AutoReset = false };

        private bool _settingToZero;

        /// <summary>
        /// Timestamp of the last dispatched averaged row, used for the 50 ms throttle.
        /// </summary>
        private int _prevTs;

        #endregion

        #region public properties
        public float Offset0 { get; set; }
        public float Offset1 { get; set; }
        public float Offset2 { get; set; }
        public float Offset3 { get; set; }
        #endregion

        public FingerStrengthSensor(Unit unit, int channel) : base(unit, channel)
        {
            // System.Timers raises Elapsed on a thread-pool thread, so the flag and offsets are
            // written there while ProcessData may be running.
            _zeroSetTimer.Elapsed += (sender, args) =>
            {
                _settingToZero = false;
                Offset0 = _offset0;
                Offset1 = _offset1;
                Offset2 = _offset2;
                Offset3 = _offset3;
            };
        }

        public override void ProcessData(byte[] data, int blockSize = 0)
        {
            // Header layout as read: timestamp at bytes 2–5, group count at byte 5, interval in
            // tenths of ms at byte 6.
            var timestamp = BitConverter.ToInt32(data, 2);
            var interDataFrameIntervals = data[6] / 10;
            byte dataGroupsCount = data[5];

            var filteredData = new byte[data.Length - 6];

            Buffer.BlockCopy(data, 6, filteredData, 0, data.Length - 6);


            for (var i = 0; i < dataGroupsCount; i++)
            {
                var offset = i * MeasurementsGroupSize;
                // Groups are read from the payload at multiples of 16 bytes.
                var f0 = BitConverter.ToInt32(filteredData, offset);
                var f1 = BitConverter.ToInt32(filteredData, offset + 4);
                var f2 = BitConverter.ToInt32(filteredData, offset + 8);
                var f3 = BitConverter.ToInt32(filteredData, offset + 12);

                if (_settingToZero)
                {
                    // Each call overwrites the private offset with the current average, so when
                    // the timer fires it holds the mean of up to the last 200 raw values.
                    _offset0 = _movingAverage0.UpdateMovingAverage(f0);
                    _offset1 = _movingAverage1.UpdateMovingAverage(f1);
                    _offset2 = _movingAverage2.UpdateMovingAverage(f2);
                    _offset3 = _movingAverage3.UpdateMovingAverage(f3);
                }

                float finger0, finger1, finger2, finger3;
                if (Unit.TransmitMode != TransmitMode.AutoSendRaw)
                {
                    // Example: raw 52000 with Offset0 2000 and no soft offset gives 5.0.
                    finger0 = (f0 - Offset0 - _softSensorOffset0) / 10000;
                    finger1 = (f1 - Offset1 - _softSensorOffset1) / 10000;
                    finger2 = (f2 - Offset2 - _softSensorOffset2) / 10000;
                    finger3 = (f3 - Offset3 - _softSensorOffset3) / 10000;
                }
                else
                {
                    // In AutoSendRaw mode channels are passed unscaled and without offsets.
                    finger0 = BitConverter.ToInt32(filteredData, offset);
                    finger1 = BitConverter.ToInt32(filteredData, offset + 4);
                    finger2 = BitConverter.ToInt32(filteredData, offset + 8);
                    finger3 = BitConverter.ToInt32(filteredData, offset + 12);
                }

                var leftHand = finger0 + finger1;
                var rightHand = finger2 + finger3;
                var total = leftHand + rightHand;

                object[] row = { timestamp, finger0, finger1, finger2, finger3, total, leftHand, rightHand };
                var eventArgs = new DataReceivedEventArgs { Data = row, Sensor = this, ShouldPlot = true, ShouldSave = true };

                OnDataReceived(eventArgs);

                // checking active sides 
                var tempLeftHand = leftHand < 0f ? 1f : leftHand;
                var tempRightHand = rightHand < 0f ? 1f : rightHand;

                if (tempLeftHand > 3.5 || tempRightHand > 3.5)
                {
                    if (tempLeftHand > 3.5 && tempRightHand > 3.5)
                    {
                        DataActiveSide = TestSide.Both;
                    }
                    else if (tempLeftHand > 3.5)
                    {
                        DataActiveSide = TestSide.Left;
                    }
                    else if (tempRightHand > 3.5)
                    {
                        DataActiveSide = TestSide.Right;
                    }
                }
                else
                {
                    DataActiveSide = TestSide.Both;
                }

                MovAvgTimestamp = timestamp;

                // The averages take the unclamped sums.
                var m = _movingAverage.UpdateMovingAverage(total);
                var l = _movingAverageLeft.UpdateMovingAverage(leftHand);
                var r = _movingAverageRight.UpdateMovingAverage(rightHand);

                row = new object[] { timestamp, m, l, r };
                eventArgs = new DataReceivedEventArgs { Data = row, Sensor = this, ShouldPlot = true, ShouldSave = false };

                var diffTs = timestamp - _prevTs;
                // Dispatch happens when at least 50 ms have passed or the timestamp did not
                // advance. With a previous value of 1000, 1040 is skipped and 1050 is sent.
                // Because of Task.Run, handlers may run concurrently and out of order.
                if (diffTs >= 50 || diffTs <= 0)
                {
                    // this needs to run in independent thread as it decreases performance when there is many sensors connected to one COM port
                    Task.Run(() => OnCalcDataReceived(eventArgs));
                    _prevTs = timestamp;
                }

                timestamp += interDataFrameIntervals;
            }
        }

        public override void ZeroSet()
        {
            // Ignored while a zeroing window is still running.
            if (_zeroSetTimer.Enabled)
            {
                return;
            }

            // This class's Reset handles neither type, so Offset0-3 keep their values until the
            // timer copies the new ones.
            Reset(new List<SensorResetTypes> { SensorResetTypes.SoftSensorOffset, SensorResetTypes.SoftSensorData });

            // Fresh 200-sample averages, so zeroing sees only data from this window.
            _movingAverage0 = new MovingAverage(200);
            _movingAverage1 = new MovingAverage(200);
            _movingAverage2 = new MovingAverage(200);
            _movingAverage3 = new MovingAverage(200);

            _settingToZero = true;
            _zeroSetTimer.Reset();
        }

        public override void Reset(IList<SensorResetTypes> resetTypes)
        {
            // Duplicates are dropped. Only Full and SensorOffset act, clearing the public offsets;
            // private zeroing values and the averages stay as they are.
            var resetTypesDistinct = resetTypes.Distinct();

            foreach (var type in resetTypesDistinct)
            {
                switch (type)
                {
                    case SensorResetTypes.All:
                    case SensorResetTypes.SensorOffset:
                        Offset0 = 0;
                        Offset1 = 0;
                        Offset2 = 0;
                        Offset3 = 0;
                        break;
                }
            }
        }
    }
}
