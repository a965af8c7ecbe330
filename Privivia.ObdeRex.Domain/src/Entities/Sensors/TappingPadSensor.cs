/*
 * Decodes tapping pad packets into samples of state, source, position and active flag. After
 * recording, it builds a separate step-shaped series in collection.ExtendedCollection and leaves
 * the recorded entries unchanged, apart from the first entry's level type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Events.EventArgs;
using Privivia.ObdeRex.Domain.Entities.System.Collections.Generic;
using Privivia.ObdeRex.Domain.Entities.Units;

namespace Privivia.ObdeRex.Domain.Entities.Sensors
{
    [Serializable]
    public class TappingPadSensor:Sensor
    {
        #region Properties

        public bool Tapped { get; set; }
        public Position Position { get; set; }

        #endregion

        public TappingPadSensor(Unit unit, int channel) : base(unit, channel) { }

        #region Methods

        public override void ProcessData(byte[] data, int blockSize = 0)
        {
            // Timestamp sits in bytes 0 to 3, state in byte 4, source in byte 5, x and y as
            // unsigned 16-bit values at 6 and 8, and the active flag in byte 10, so a packet needs
            // at least 11 bytes.
            int timestamp = BitConverter.ToInt32(data, 0);

            byte state = data[4];
            var source = data[5];
            var x = BitConverter.ToUInt16(data, 6);
            var y = BitConverter.ToUInt16(data, 8);
            byte active = data[10];
            var eventData = new object[] { timestamp, state, source, x, y, active };

            DataReceivedEventArgs dataReceivedEventArgs = new DataReceivedEventArgs
            {
                Data = eventData,
                Sensor = this,
                ShouldPlot = true,
                ShouldSave = true
            };

            OnDataReceived(dataReceivedEventArgs);
        }

        public override void ExtendCollection(ref ObjectArrayDictionary2 collection, params KeyValuePair<string, object>[] args)
        {
            KeyValuePair<int, object[]> previous;
            // A single sample is widened into a pulse: key 100 at state 1 yields 99 at 0, 101 at 1
            // and 102 at 0.
            if (collection.Count == 1)
            {
                var first = collection.First();
                if (first.Value[1] is int)
                {
                    first.Value[1] = (byte) (int) first.Value[1];
                }
                var comp = (byte) ((byte) first.Value[1] ^ 1);
                collection.ExtendedCollection.Add(first.Key - 1, new object[] {first.Key - 1, comp});
                collection.ExtendedCollection.Add(first.Key + 1, new object[] {first.Key + 1, first.Value[1]});
                collection.ExtendedCollection.Add(first.Key + 2, new object[] {first.Key + 2, comp});
                collection.IsExtended = true;
            }
            else
            {
                for (int i = 1; i < collection.Count; i++)
                {
                    if (( i == 1))
                    {
                        // Rewrites a boxed int state in the first entry as a byte, so the byte
                        // unboxing below does not throw.
                        var original = collection.OrderBy(t => t.Key).ElementAt(i - 1).Value[1];
                        if (original is int)
                        {
                            collection.OrderBy(t => t.Key).ElementAt(i - 1).Value[1] = (byte) (int) original;
                        }
                    }

                    var current = collection.OrderBy(t => t.Key).ElementAt(i);
                    previous = collection.OrderBy(t => t.Key).ElementAt(i - 1);

                    // Each state change adds the opposite of the current state one key earlier,
                    // unless that key is already recorded;
                    // for example, 0 at 40 then 1 at 60 adds 0 at 59.
                    if ((byte) current.Value[1] != (byte) previous.Value[1] && current.Key - 1 != previous.Key)
                    {
                        var comp = (byte) ((byte) current.Value[1] ^ 1);
                        collection.ExtendedCollection.Add(current.Key - 1, new object[] {current.Key - 1, comp});
                        collection.IsExtended = true;
                    }
                }
            }

            // Every recorded sample is copied in, reduced to key and state, so ExtendedCollection
            // holds the full step series; IsExtended is set only when a point was added above.
            foreach (var t in collection)
            {
                collection.ExtendedCollection.Add(t.Key, new object[] {t.Key, t.Value[1]});
            }
        }

        #endregion
    }
}
