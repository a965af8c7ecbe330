/*
 * Turns sprint-start trigger packets into edge samples that carry both a raw object array and a
 * routing container. After recording, it fills in the stored series so that each level change
 * appears as a step. Stored entries are keyed by timestamp with the edge level at index 1; added
 * entries hold only the key and the level.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Castle.Core.Internal;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Events.EventArgs;
using static Privivia.ObdeRex.Domain.Entities.Shared.CommonStructures;
using Privivia.ObdeRex.Domain.Entities.System.Collections.Generic;
using Privivia.ObdeRex.Domain.Entities.Units;
using Privivia.ObdeRex.Domain.Interfaces.Sensors;
using Privivia.ObdeRex.Domain.Interfaces.Units;

namespace Privivia.ObdeRex.Domain.Entities.Sensors
{
    [Serializable]
    public class StartSprintSensor : Sensor , ITriggerSensor
    {
        public StartSprintSensor(IUnit unit, int channel)
            : base(unit, channel)
        {
            
        }

        public override void ProcessData(byte[] data, int blockSize = 0)
        {
            var starter = data[0];
            // Any level above 1 counts as high (5 becomes 1), so the edge is always 0 or 1; bytes
            // 2 to 5 hold the timestamp.
            var edge = (data[1] > 1) ? (byte)1 : data[1];
            var timestamp = BitConverter.ToInt32(data, 2);

            OnDataReceived(new DataReceivedEventArgs
            {
                Data = new object[] { timestamp, edge, starter },
                Sensor = this,
                ShouldPlot = true,
                ShouldSave = true,
                DataContainer = new RoutingDataContainer
                {
                    Timestamp = timestamp,
                    Edge = (TriggerEdge)edge,
                    StarterEvent = (SprintStarterEvent)starter,
                    SensorType = SensorType.Trigger
                }
            });
        }

        public override void ExtendCollection(ref ObjectArrayDictionary2 collection, params KeyValuePair<string, object>[] args)
        {
            var auxCollection = new ObjectArrayDictionary2();
            // A lone sample becomes a pulse: key 100 at level 1 gains 99 at 0, 101 at 1 and 102 at
            // 0.
            if (collection.Count == 1)
            {
                var first = collection.First();
                if (first.Value[1] is int)
                {
                    first.Value[1] = (byte)(int)first.Value[1];
                }
                var comp = (byte)((byte)first.Value[1] ^ 1);
                auxCollection.Add(first.Key - 1, new object[] { first.Key - 1, comp });
                auxCollection.Add(first.Key + 1, new object[] { first.Key + 1, first.Value[1] });
                auxCollection.Add(first.Key + 2, new object[] { first.Key + 2, comp });
                collection.IsExtended = true;
            }
            else
            {
                for (int i = 1; i < collection.Count; i++)
                {
                    if (i == 1)
                    {
                        // The first entry's level may be stored as a boxed int, so it is rewritten
                        // as a byte; unboxing an int directly as byte throws.
                        var original = collection.OrderBy(t => t.Key).ElementAt(i - 1).Value[1];
                        if (original is int)
                        {
                           collection.OrderBy(t => t.Key).ElementAt(i - 1).Value[1] = (byte)(int)original;
                        }
                    }

                    var current = collection.OrderBy(t => t.Key).ElementAt(i);
                    var prev = collection.OrderBy(t => t.Key).ElementAt(i - 1);
                    // On a change, a sample is added one key before the current one at the
                    // opposite of the current level; for example, 0 at 100 then 1 at 150 adds 0 at
                    // 149.
                    if ((byte)current.Value[1] != (byte)prev.Value[1])
                    {
                        var comp = (byte)((byte)current.Value[1] ^ 1);
                        auxCollection.Add(current.Key - 1, new object[] { current.Key - 1, comp });
                        collection.IsExtended = true;
                    }
                }
            }
            // Added keys that already exist are skipped, so recorded samples are never
            // overwritten.
            foreach (var extension in auxCollection)
            {
                if (collection.All(t => t.Key != extension.Key))
                {
                    collection.Add(extension.Key, extension.Value);
                }
            }
        }
    }
}
