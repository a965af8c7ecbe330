/*
 * Handles one trigger channel of a measuring unit in both directions. Outbound, Pull builds a
 * ten-byte command from mode, level, frequency and duration, either passed in or taken from values
 * set through the Properties string, and sends it to the owning unit. Inbound, ProcessData cuts a
 * packet into six-byte records, turns each into a timestamp and a 0/1 edge, raises one event per
 * record and passes the batch to the communication channel when one is set. ExtendCollection then
 * adds synthetic points around edges so that a stored series forms steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Events.EventArgs;
using Privivia.ObdeRex.Domain.Entities.Shared;
using static Privivia.ObdeRex.Domain.Entities.Shared.CommonStructures;
using Privivia.ObdeRex.Domain.Entities.System.Collections.Generic;
using Privivia.ObdeRex.Domain.Entities.Units;
using Privivia.ObdeRex.Domain.Interfaces.Sensors;
using Privivia.ObdeRex.Domain.Interfaces.Units;

namespace Privivia.ObdeRex.Domain.Entities.Sensors
{
    /// <summary>
    /// Trigger sensor
    /// </summary>
    [Serializable]
    public class TriggerSensor : Sensor, ITriggerSensor
    {
        /// <summary>
        /// Key-Value separator char
        /// </summary>
        private const char KeySeparator = '|';

        /// <summary>
        /// Value separator
        /// </summary>
        private const char ValueSeparator = '=';

        /// <summary>
        /// Envelope data package: 1 (counter) + (6 (padding+pol width1+pol stauts2+timestamp))x65 + 2 (padding)
        /// </summary>
        private const int TriggerSingleDataLength = 6;
        /// <summary>
        /// Pulse mode
        /// </summary>
        public PulseMode PulseMode { get; set; }

        /// <summary>
        /// PulseLevel
        /// </summary>
        public PulseLevel PulseLevel { get; set; }

        /// <summary>
        /// Offset
        /// </summary>
        public int Offset { get; set; }

        /// <summary>
        /// Frequency
        /// </summary>
        public int Frequency { get; set; }

        /// <summary>
        /// Durations
        /// </summary>
        public int Duration { get; set; }

        /// <summary>
        /// shelve properties like "PulseMode=1|PulseLevel=1|Frequency=10|Duration=10"
        /// </summary>
        public override string Properties
        {
            // Parses '|'-separated key=value pairs. Unknown keys and pairs without '=' are
            // skipped, and any text after a second '=' is ignored. Example:
            // "PulseMode=1|Frequency=x" sets PulseMode from 1 and sets Frequency to 10, because x
            // does not parse as an integer.
            set
            {
                //shelve
                if (value == null)
                {
                    // A null string leaves every current setting unchanged.
                    return;
                }
                var kvpSplitted = value.Split(KeySeparator);
                foreach (var kvp in kvpSplitted)
                {
                    var splitted = kvp.Split(ValueSeparator);
                    if (splitted.Length <= 1) continue;
                    var key = splitted[0];
                    var val = splitted[1];
                    switch (key)
                    {
                        case "PulseMode":
                            // Enum.Parse accepts a member name or its number; an unknown name
                            // throws, and the remaining pairs are then not read.
                            PulseMode = (PulseMode)Enum.Parse(typeof(PulseMode), val);
                            break;

                        case "PulseLevel":
                            PulseLevel = (PulseLevel)Enum.Parse(typeof(PulseLevel), val);
                            break;

                        case "Frequency":
                            // 10 is the fallback when the value is not an integer; Duration below
                            // works the same way.
                            Frequency = 10;
                            if (int.TryParse(val, out var fr))
                                Frequency = fr;
                            break;
                        case "Duration":
                            Duration = 10;
                            if (int.TryParse(val, out var du))
                                Duration = du;
                            break;
                    }
                }
            }
        }

        public TriggerSensor(Unit unit, int channel) : base(unit, channel)
        {
        }

        /// <summary>
        /// Pull trigger
        /// </summary>
        public void Pull(PulseMode mode, PulseLevel level, int frequency, int duration)
        {
            // Command layout: byte 0 is the mode, byte 1 the level, bytes 2–5 the frequency and
            // bytes 6–9 the duration, with the integers in BitConverter (machine) byte order.
            var cmdData = new byte[10];
            cmdData[1] = (byte)level;
            // For any mode other than No, a first command is sent with only the level set and the
            // mode byte still zero, then the full command below. With mode No, only the full
            // command is sent.
            if (mode != PulseMode.No)
            {
                Unit.Send(Constants.CMD_SND_COMMAND, cmdData);
            }
            cmdData[0] = (byte)mode;
            Array.Copy(BitConverter.GetBytes(frequency), 0, cmdData, 2, 4);
            Array.Copy(BitConverter.GetBytes(duration), 0, cmdData, 6, 4);
            Unit.Send(Constants.CMD_SND_COMMAND, cmdData);
        }

        /// <summary>
        /// Pull trigger default
        /// </summary>
        public void Pull()
        {
            // Same two-step sequence as the overload above, but it uses the stored PulseMode,
            // PulseLevel, Frequency and Duration.
            var cmdData = new byte[10];
            cmdData[1] = (byte)PulseLevel;
            if (PulseMode != PulseMode.No)
            {
                Unit.Send(Constants.CMD_SND_COMMAND, cmdData);
            }
            cmdData[0] = (byte)PulseMode;
            Array.Copy(BitConverter.GetBytes(Frequency), 0, cmdData, 2, 4);
            Array.Copy(BitConverter.GetBytes(Duration), 0, cmdData, 6, 4);
            Unit.Send(Constants.CMD_SND_COMMAND, cmdData);
        }

        /// <summary>
        /// Processing inbound data
        /// </summary>
        /// <param name="data"></param>
        /// <param name="blockSize"></param>
        public override void ProcessData(byte[] data, int blockSize = 0)
        {
            var dataReceivedEventArgsCollection = new List<DataReceivedEventArgs>();
            // Byte 0 holds the number of six-byte records that follow. Records start at byte 1, so
            // record i begins at 1 + 6·i (record 2 at byte 13), and the array must hold at least 1
            // + 6·count bytes.
            var blockCount = data[0];

            //envelope trigger //process accumulated data
            for (var i = 0; i < blockCount; i++)
            {
                var singleData = new byte[TriggerSingleDataLength];
                var offset = i * TriggerSingleDataLength + 1;
                // Each record is copied out so the conversions below can index from 0. When
                // Unit.BufferSize is set, it drops by one per record and never goes below zero.
                Buffer.BlockCopy(data, offset, singleData, 0, TriggerSingleDataLength);

                //packed to num data event
                if (Unit.BufferSize != null && Unit.BufferSize > 0)
                    Unit.BufferSize--;

                // Record byte 1 is the edge; any value above 1 is folded to 1, so the edge is
                // always 0 or 1. Bytes 2–5 hold the timestamp.
                byte polarity = singleData[1] <= 1 ? singleData[1] : (byte)1;
                var ts = BitConverter.ToInt32(singleData, 2);

                var eventArgs = new DataReceivedEventArgs { Data = new object[] { ts, polarity }, Sensor = this, ShouldPlot = true, ShouldSave = true,
                    DataContainer = new RoutingDataContainer(){Timestamp = ts,  Edge = (TriggerEdge)polarity, SensorType = SensorType.Trigger, SensorVariant = SensorVariant.Single}};
                // Each record is raised on its own as soon as it is read, and is also kept for the
                // batch below.
                OnDataReceived(eventArgs);
                dataReceivedEventArgsCollection.Add(eventArgs);
            }

            // The batch goes to the channel only when a channel is set and at least one record was
            // read, so a zero count sends nothing.
            if (_comChannel != null)
            {
                if (dataReceivedEventArgsCollection.Any())
                {
                    var routingDataContainer = new RoutingDataContainer { RawDataList = dataReceivedEventArgsCollection.ToList() };
                    _comChannel.Writer.WriteAsync(routingDataContainer);
                }
            }
        }

        /// <summary>
        /// Extend incremental collection - set key-value pairs to complementary values and synthetics trigger to magnitude matching the period between pulses
        /// The pulse edge is between negative value of magnitude(represents last value) and a positive one (next value)
        /// </summary>
        /// <param name="collection"></param>
        public override void ExtendCollection(ref ObjectArrayDictionary2 collection, params KeyValuePair<string, object>[] args)
        {
            // Synthetic points are gathered separately and merged at the end. The loop therefore
            // reads only original entries, and keys already present are never overwritten.
            var extension = new ObjectArrayDictionary2();
            KeyValuePair<int, object[]> kvpo;
            // A lone edge at key k with edge e becomes a pulse: k-1 gets the opposite edge, k+1
            // gets e, and k+2 gets the opposite again. Example: key 100 with edge 1 gives 99→0,
            // 101→1 and 102→0.
            if (collection.Count == 1)
            {
                var item = collection.First();
                if (item.Value[1] is int ival)
                    item.Value[1] = (byte)ival;
                var nextEdge = (byte)((byte)item.Value[1] ^ 0x01);
                extension.Add(item.Key - 1, new object[] { item.Key - 1, nextEdge });
                extension.Add(item.Key + 1, new object[] { item.Key + 1, item.Value[1] });
                extension.Add(item.Key + 2, new object[] { item.Key + 2, nextEdge });
                collection.IsExtended = true;
            }
            else
            {
                for (var i = 1; i < collection.Count; i++)
                {
                    KeyValuePair<int, object[]> kvp;
                    // The (byte) casts below unbox, which requires a boxed byte. A first entry
                    // stored as an int is therefore rewritten as a byte inside its own array
                    // before any comparison.
                    if (i == 1)
                    {
                        //set prev edge
                        var val = collection.OrderBy(t => t.Key).ElementAt(i - 1).Value[1];
                        if (val is int ival)
                            collection.OrderBy(t => t.Key).ElementAt(i - 1).Value[1] = (byte)ival;
                    }
                    // Entries are re-sorted by key each time, so i and i-1 are neighbours in time
                    // whatever the dictionary order.
                    kvp = collection.OrderBy(t => t.Key).ElementAt(i);
                    kvpo = collection.OrderBy(t => t.Key).ElementAt(i - 1);
                    
                    //only dirty sources will be synthesize 
                    if ((byte)kvp.Value[1] == (byte)kvpo.Value[1]) continue;
                    
                    // Where the edge changes, a point one key before the later entry gets the
                    // opposite of that entry's edge, which is the earlier level, so the change
                    // becomes a vertical step. Example: 10→0 followed by 50→1 adds 49→0.
                    var nextEdge = (byte)((byte) kvp.Value[1] ^ 0x01);
                    extension.Add(kvp.Key - 1, new object[] {kvp.Key - 1, nextEdge});
                    collection.IsExtended = true;
                }
            }
            // Only keys not already in the collection are added.
            foreach (var extension1 in extension)
                if (collection.All(t => t.Key != extension1.Key))
                    collection.Add(extension1.Key, extension1.Value);
        }
    }
}
