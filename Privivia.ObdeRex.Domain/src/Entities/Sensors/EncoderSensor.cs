/*
 * Decodes packets of rotary position deltas into timestamped rows of position and raw velocity,
 * keeping the running position and the previous sample between packets. After recording,
 * ExtendCollection walks the saved rows in key order and smooths velocity with a Savitzky-Golay
 * filter. It then differentiates velocity into force using a load, derives power, smooths both and
 * writes the results back into the same rows. Reset restarts position from zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dew.Math;
using Dew.Signal.Units;
using Privivia.ObdeRex.Domain.Entities.Units;
using Privivia.ObdeRex.Domain.Entities.Common.Extensions;
using Privivia.ObdeRex.Domain.Entities.Events.EventArgs;
using Privivia.ObdeRex.Domain.Entities.System.Collections.Generic;
using Privivia.ObdeRex.Domain.Services.Calc;

// ReSharper disable IdentifierTypo

namespace Privivia.ObdeRex.Domain.Entities.Sensors
{
    [Serializable]
    public class EncoderSensor : Sensor
    {
        /// <summary>
        /// Each data group is one 4-byte signed position delta.
        /// </summary>
        private const int EncoderSingleDataLength = 4;
        /// <summary>
        /// Previous timestamp and position persist across packets, so the first group of a packet
        /// is compared with the last group of the one before.
        /// </summary>
        private int _previousTimestamp;
        private int _currentPosition;
        private int _previousPosition;

        public EncoderSensor(Unit unit, int channel) : base(unit, channel)
        {
        }

        public override void ProcessData(byte[] data, int blockSize = 0)
        {
            var timestamp = BitConverter.ToInt32(data, 0);
            // The unit receives the packet's start time, not the time of its last group.
            Unit.Timestamp = timestamp;

            // Group spacing in ms, sent in tenths: integer division drops the remainder, so 25
            // gives 2 and anything below 10 gives 0.
            var interDataFrameIntervals = data[4] / 10;
            byte dataGroupsCount = data[5];

            // Skips the 6-byte header: 4 timestamp bytes, the interval byte and the count byte.
            var filteredData = new byte[data.Length - 6];

            Buffer.BlockCopy(data, 6, filteredData, 0, data.Length - 6);


            for (var i = 0; i < dataGroupsCount; i++)
            {
                var offset = i * EncoderSingleDataLength;
                // Deltas accumulate, so position is the sum of every delta since construction or
                // Reset.
                _currentPosition += BitConverter.ToInt32(filteredData, offset);

                var position = _currentPosition / 100000f; // divider to get the value in degrees
                // Delta in degrees per elapsed ms. On the very first group the previous timestamp
                // is 0, so the whole timestamp is the divisor. A zero interval makes this a float
                // division by zero, giving infinity or NaN rather than an exception.
                var velocity = (_currentPosition - _previousPosition) / 100000f / (timestamp - _previousTimestamp);

                var eventArgs = new DataReceivedEventArgs
                {
                    Data = new object[] { timestamp, position / 1000f, velocity },
                    Sensor = this
                };

                _previousTimestamp = timestamp;
                _previousPosition = _currentPosition;

                timestamp += interDataFrameIntervals;

                eventArgs.ShouldPlot = true;
                eventArgs.ShouldSave = true;

                OnDataReceived(eventArgs);
            }
        }

        /// <summary>
        /// Rows are expected as [int timestamp, float position, float velocity]. Every pass
        /// re-sorts by key, and the vectors built below line up with rows only through that shared
        /// order. A "load" argument must be a boxed float or the cast throws; without it load is 0.
        /// </summary>
        public override void ExtendCollection(ref ObjectArrayDictionary2 collection, params KeyValuePair<string, object>[] args)
        {
            float load = 0;
            var loadKeyValuePair = args.FirstOrDefault(a => a.Key == "load");
            if (!loadKeyValuePair.IsDefault())
            {
                load = (float)loadKeyValuePair.Value;
            }

            var row = new object[] { 0, 0f, 0f, };
            bool firstRow = true;

            Matrix coefficients = new Matrix(0, 0);
            Matrix coefficientsForPosition = new Matrix(0, 0);
            Matrix coefficientsForPowForce = new Matrix(0, 0);
            Matrix impulseMatrix = new Matrix(0, 0);

            Vector velocityFiltered = new Vector(0);
            Vector forceFiltered = new Vector(0);
            Vector powerFiltered = new Vector(0);
            Vector powerForceFiltered = new Vector(0);



            // Short recordings use the whole length, made odd, with order 5: 40 rows give a
            // 39-point window, while 65 or more use 65 points and order 9.
            int windowsSize = 65;
            int polynom = 9;
            if (collection.Count < 65)
            {
                windowsSize = collection.Count;
                polynom = 5;
                if (Math.IEEERemainder(collection.Count, 2) == 0) //number is even
                {
                    windowsSize--;
                }
            }

            // These window coefficients are used later to smooth force, not position.
            SignalUtils.SavGolayImpulse(coefficientsForPosition, impulseMatrix, windowsSize, polynom);
            SignalUtils.SavGolayImpulse(coefficientsForPowForce, impulseMatrix, 21, 3);

            // Position is read and written back unchanged; only velocity is filtered in place.
            var position = (Vector)collection.OrderBy(t => t.Key).Select(kvp => (float)kvp.Value[1]).ToArray();
            velocityFiltered.Copy(position);
            // 9-point, order-4 smoothing for velocity.
            SignalUtils.SavGolayImpulse(coefficients, impulseMatrix, 9, 4);
            var velocity = (Vector)collection.OrderBy(t => t.Key).Select(kvp => (float)kvp.Value[2]).ToArray();
            forceFiltered.Copy(velocity);
            SignalUtils.SavGolayFilter(velocity, coefficients);// Filtering Velocity


            var index = 0;
            foreach (var kvp in collection.OrderBy(t => t.Key))
            {
                kvp.Value[1] = (float)position[index];
                kvp.Value[2] = (float)velocity[index];
                index++;
            }

            // row holds the previous output row; the first row gets force 0 and velocity delta 0.
            foreach (var kvp in collection.OrderBy(t => t.Key))
            {
                // Five slots: the three original values plus force and power; the new array
                // replaces the collection entry.
                var row2 = new object[5];
                double force = 0;
                double velocityDelta = 0;

                for (int i = 0; i < kvp.Value.Length; i++)
                {
                    row2[i] = kvp.Value[i];
                }

                var timeDelta = (int)kvp.Value[0] - (int)row[0]; // *return in ms

                if (firstRow)
                {
                    firstRow = false;
                }
                else
                {
                    velocityDelta = (float)kvp.Value[2] - (float)row[2];
                    // Velocity change per ms times 1000 gives per second: 0.5 to 0.7 over 2 ms
                    // gives 100. Equal timestamps give infinity or NaN.
                    force = (velocityDelta / timeDelta) * 1000;
                }

                var derivativeForce = Derivate.Force(load, force);


                // force with sign because of the calculation on regression
                var powerForce = Math.Abs(derivativeForce) * velocityDelta;

                row2[3] = derivativeForce;
                row2[4] = powerForce;

                row = row2;
                collection[kvp.Key] = row2;
            }

            var forceVector = (Vector)collection.OrderBy(t => t.Key).Select(kvp => (double)kvp.Value[3]).ToArray();
            powerFiltered.Copy(forceVector);
            // Force is smoothed with the window and order chosen from the row count above.
            SignalUtils.SavGolayFilter(forceVector, coefficientsForPosition);// Filtering Force
            var powerVector = (Vector)collection.OrderBy(t => t.Key).Select(kvp => (double)kvp.Value[4]).ToArray();
            powerForceFiltered.Copy(powerVector);
            // Power uses a fixed 21-point, order-3 window.
            SignalUtils.SavGolayFilter(powerVector, coefficientsForPowForce);// Filtering Power

            index = 0;
            foreach (var kvp in collection.OrderBy(t => t.Key))
            {

                kvp.Value[3] = forceVector[index];
                // Stored power is recomputed as smoothed force times smoothed velocity.
                var powerTmp = (forceVector[index] * velocity[index]); //tmp is a test for the sign

                // A negative product with positive velocity, meaning negative force, becomes 0;
                // negative products with negative velocity are kept.
                if (velocity[index] > 0 && powerTmp < 0)
                {
                    kvp.Value[4] = 0;
                }
                else
                {
                    kvp.Value[4] = powerTmp; //power with velocity sign from filtered data
                }

                index++;
            }

            collection.IsExtended = true;
        }

        /// <summary>
        /// The accumulated and previous positions are cleared, so the next delta starts from zero.
        /// </summary>
        public void Reset()
        {
            _currentPosition = 0;
            _previousPosition = 0;
        }
    }
}
