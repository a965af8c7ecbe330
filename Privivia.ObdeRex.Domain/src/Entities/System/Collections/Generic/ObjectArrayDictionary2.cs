/*
 * Holds int-keyed object arrays whose replacement through the indexer is gated by CanExtend, and
 * converts them to and from a compact binary layout. WriteToStream emits two flags, an entry count
 * and then each entry's key, element count and tagged elements. ReadFromStream parses that layout
 * back and rebuilds an instance through the copying constructor. AddData builds an extendable,
 * not-yet-extended instance from a plain dictionary.
 */
using System.Runtime.Serialization;

namespace Privivia.ObdeRex.Domain.Entities.System.Collections.Generic
{
    [Serializable]
    public class ObjectArrayDictionary2 : Dictionary<int, object[]>
    {
        public bool CanExtend { get; set; }

        public bool IsExtended { get; set; }

        public Dictionary<int, object[]> ExtendedCollection { get; set; } = new Dictionary<int, object[]>();

        /// <summary>
        /// Only this indexer checks CanExtend; Add, TryAdd and the base indexer reached through a
        /// Dictionary&lt;int, object[]&gt; reference change entries without checking it or setting
        /// IsExtended.
        /// </summary>
        public new object[] this[int key]
        {
            get => base[key];
            set
            {
                if (!CanExtend)
                {
                    throw new InvalidOperationException("The object array cannot be replaced when CanExtend is false");
                }

                IsExtended = true;
                base[key] = value;
            }
        }

        public ObjectArrayDictionary2()
        {
        }

        protected ObjectArrayDictionary2(SerializationInfo info, StreamingContext ctx)
            : base(info, ctx)
        {
        }

        /// <summary>
        /// Copies entries with Add, so the CanExtend rule does not apply here; a null xDictionary
        /// throws NullReferenceException when enumerated.
        /// </summary>
        public ObjectArrayDictionary2(bool canExtend, bool isExtended, Dictionary<int, object[]> xDictionary)
        {
            CanExtend = canExtend;
            IsExtended = isExtended;
            foreach (var item in xDictionary)
            {
                Add(item.Key, item.Value);
            }
        }

        public static void WriteToStream(ObjectArrayDictionary2 toWrite, Stream where)
        {
            BinaryWriter binaryWriter = new BinaryWriter(where);
            binaryWriter.Write(toWrite.CanExtend);
            binaryWriter.Write(toWrite.IsExtended);
            // The first pass makes the header count match what the second pass writes: entries
            // keyed 0 or holding null are subtracted, and any array over 255 elements aborts after
            // only the two flags are written. For example, entries {0: [1], 7: [2.5f]} give count
            // 1.
            var count = toWrite.Count;
            foreach (KeyValuePair<int, object[]> item in toWrite)
            {
                if (item.Key == 0 || item.Value == null)
                {
                    count--;
                }
                else if (item.Value.Length > byte.MaxValue)
                {
                    throw new InvalidOperationException("An object array cannot hold more than 255 elements in the stream format");
                }
            }

            binaryWriter.Write(count);
            foreach (KeyValuePair<int, object[]> item2 in toWrite)
            {
                if (item2.Key == 0 || item2.Value == null)
                {
                    continue;
                }

                binaryWriter.Write(item2.Key);
                // The element count fits one byte because the first pass rejected longer arrays.
                var num = (byte)item2.Value.Length;
                binaryWriter.Write(num);
                foreach (var obj in item2.Value)
                {
                    // Each element is preceded by a one-byte type tag from 0 to 6; ReadFromStream
                    // reads it back through the DataType enum, so a round trip relies on the
                    // members used there having these values.
                    if (obj is byte)
                    {
                        binaryWriter.Write((byte)0);
                    }
                    else if (obj is short)
                    {
                        binaryWriter.Write((byte)1);
                    }
                    else if (obj is int)
                    {
                        binaryWriter.Write((byte)2);
                    }
                    else if (obj is float)
                    {
                        binaryWriter.Write((byte)3);
                    }
                    else if (obj is double)
                    {
                        binaryWriter.Write((byte)4);
                    }
                    else if (obj is ushort)
                    {
                        binaryWriter.Write((byte)5);
                    }
                    else if (obj is uint)
                    {
                        binaryWriter.Write((byte)6);
                    }

                    // The dynamic cast lets the runtime type choose the BinaryWriter.Write
                    // overload, so a byte writes one byte, a double eight, and so on.
                    binaryWriter.Write((dynamic)obj);
                }
            }
        }

        public static ObjectArrayDictionary2? ReadFromStream(Stream from)
        {
            BinaryReader binaryReader = new BinaryReader(from);
            var canExtend = binaryReader.ReadBoolean();
            var isExtended = binaryReader.ReadBoolean();
            // The stored IsExtended flag is read only to advance the stream; the rebuilt instance
            // always starts with IsExtended false.
            isExtended = false;
            var num = binaryReader.ReadInt32();
            Dictionary<int, object[]> dictionary = new Dictionary<int, object[]>();
            for (var i = 0; i < num; i++)
            {
                var key = binaryReader.ReadInt32();
                var num2 = binaryReader.ReadByte();
                var list = new List<object>();
                for (var j = 0; j < num2; j++)
                {
                    DataType dataType = (DataType)binaryReader.ReadSByte();
                    var item = new object();
                    switch (dataType)
                    {
                        case DataType.Byte:
                            item = binaryReader.ReadByte();
                            break;
                        case DataType.Int16:
                            item = binaryReader.ReadInt16();
                            break;
                        case DataType.Int32:
                            item = binaryReader.ReadInt32();
                            break;
                        case DataType.Float:
                            item = binaryReader.ReadSingle();
                            break;
                        case DataType.Double:
                            item = binaryReader.ReadDouble();
                            break;
                        case DataType.UInt16:
                            item = binaryReader.ReadUInt16();
                            break;
                        case DataType.UInt32:
                            item = binaryReader.ReadUInt32();
                            break;
                    }

                    list.Add(item);
                }

                // A key repeated in the stream makes Add throw ArgumentException.
                dictionary.Add(key, list.ToArray());
            }

            // A stream with zero entries yields null rather than an empty instance, so callers
            // must handle null.
            if (!dictionary.Any())
            {
                return null;
            }

            return new ObjectArrayDictionary2(canExtend, isExtended, dictionary);
        }

        public static ObjectArrayDictionary2 AddData(Dictionary<int, object[]> newData)
        {
            var canExtend = true;
            var isExtended = false;
            // The new dictionary holds the same array references as newData, so later edits to an
            // array are visible through both.
            var newData2 = newData.ToDictionary((KeyValuePair<int, object[]> data) => data.Key, (KeyValuePair<int, object[]> data) => data.Value);
            return new ObjectArrayDictionary2(canExtend, isExtended, newData2);
        }
    }
}
