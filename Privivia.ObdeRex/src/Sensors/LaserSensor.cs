/*
 * Decodes laser distance packets into offset-corrected distance and a velocity from consecutive
 * samples, and sends command messages to the unit. The offset is held ten times larger: the
 * integer setter multiplies by 10 and the parameterless one returns the stored value divided by
 * 10. After recording, ExtendCollection hands the time and distance series to LaserCalc. Unless it
 * reports corrupt values, the collection is replaced with LaserCalc's six-column results;
 * otherwise each entry is padded with zeros to six columns.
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
    public class LaserSensor : Sensor
    {
        private long _timestamp;
        private int _distance;
        private bool _beam = false;
        private int _offset = 0;
        private bool _extended;

        public LaserSensor(Unit unit, int channel) : base(unit, channel)
        {
        }

        public void SetOffset(int offset)
        {
            _offset = offset* 10;
        }

        public int SetOffset()
        {
            if (_offset != 0)
            {
                // _distance already has the old offset subtracted, so adding it back gives the raw
                // reading: offset 500 and raw 1700 give _distance 1200, new offset 1700, returned
                // as 170.
                _offset = _distance + _offset;
            }
            else
            {
                _offset = _distance;

            }

            return _offset /10;
        }

        public override void ProcessData(byte[] data)
        {
            var ts = BitConverter.ToInt32(data, 2);
            // Integer division: SampleRate 500 gives a step of 4, and rates above 2000 give 0.
            var stepSize = 2000 / Unit.SampleRate;

            for (int i = 0; i < data[7]; i++)
            {
                var distance = BitConverter.ToInt32(data, 8 + i * 4) - _offset;

                // Example: 1200 after 1180 with timestamps 4 apart gives 5; after Reset the
                // previous distance is 0.
                var velocity = (1.0000f * (distance - _distance)) / (ts - _timestamp);
          
                var saveArg = new object[] { ts, distance, velocity };
                var eventArg = new DataReceivedEventArgs { Data = saveArg, Sensor = this };

                _timestamp = ts;
                _distance = distance;
                ts += stepSize;

                eventArg.ShouldPlot = true;
                eventArg.ShouldSave = true;
                OnDataReceived(eventArg);
            }
        }

        public void BeamOn()
        {
            // Sets the beam with a type 2 message, then sends the same type 1 message SendData
            // sends.
            Unit.Send(60, new byte[] { 2, 0x01 });
            Unit.Send(60, new byte[] { 1, 0x01 });
        }

        public void BeamOff()
        {
            Unit.Send(60, new byte[] { 2, 0x00 });
            Unit.Send(60, new byte[] { 1, 0x01 });
        }

        public void SendData()
        {
            Unit.Send(60, new byte[] { 1, 0x01 });
        }

        public void Reset()
        {
            _distance = 0;
        }

        public override void ExtendCollection(ref ObjectArrayDictionary2 collection, params object[] args)
        {
            // args must hold a float, a float and a string in that order, or the casts throw.
            var mountHeight = (float)args[0];
            var headHeight = (float)args[1];
            var comment = (string)args[2];

            // ProcessData stored timestamps and distances as int, which these unboxing casts rely
            // on.
            var timeAry = collection.OrderBy(t => t.Key).Select(t => (int)t.Value[0]).ToArray();
            var timeAryFloat = Array.ConvertAll(timeAry, element => (float)element);
            var distanceAry = collection.OrderBy(t => t.Key).Select(t => (int)t.Value[1]).ToArray();
            var distanceAryFloat = Array.ConvertAll(distanceAry, element => (float)element);

            // Calculate new data using old (full) data points
            var laserCalc = new LaserCalc();
            var valuesCorrupt = laserCalc.CalculateLaserData(timeAryFloat, distanceAryFloat, mountHeight, headHeight, comment);

            // Kept even when values are corrupt, so the calculation object is available either
            // way.
            CalculatedDataObject = laserCalc;
            _extended = true;

            if (!valuesCorrupt)
            {
                // Clear old array
                collection.Clear();

                // Add results from calculations to the new array
                for (int i = 0; i < laserCalc.TimeStampAry.Length; i++)
                {
                    var newEntry = new object[] 
                    {
                        laserCalc.TimeStampAry[i], 
                        laserCalc.DistanceAry[i], 
                        laserCalc.VelocityFilteredAry[i], 
                        laserCalc.VelocityUnFilteredAry[i], 
                        laserCalc.ForcePrKgBwAry[i], 
                        laserCalc.PowerPrKgBwAry[i]
                    };

                    collection.Add(laserCalc.TimeStampAry[i], newEntry);
                }
            }
            else
            {
                var keyValue = collection.ToList();

                foreach (var kvp in keyValue.OrderBy(t => t.Key))
                {
                    var newEntry = new object[] { kvp.Value[0], kvp.Value[1], kvp.Value[2], 0.0f, 0.0f, 0.0f };
                    collection[kvp.Key] = newEntry;
                }
            }

            collection.IsExtended = true;
        }
    }
}
