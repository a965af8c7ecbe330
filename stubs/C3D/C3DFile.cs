// Stand-in for the C3D library's C3DFile: header, parameter groups and analog frames, saved as a C3D file (Intel, float data).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace C3D
{
    public class C3DHeader
    {
        public ushort AnalogSamplesPerFrame { get; set; }
        public ushort AnalogMeasurementCount { get; set; }
        public float FrameRate { get; set; }
        public ushort FirstFrameIndex { get; set; } = 1;
        public ushort LastFrameIndex { get; set; }
    }

    public class C3DParameterDictionary
    {
        internal readonly List<(string Group, string Name, object Value)> Items = new();

        public void SetParameter<T>(string group, string name, T value)
        {
            Items.RemoveAll(p => p.Group == group && p.Name == name);
            Items.Add((group, name, value));
        }
    }

    public class C3DAnalogSamples
    {
        private readonly float[] _values;

        public C3DAnalogSamples(ushort count)
        {
            _values = new float[count];
        }

        public int Count => _values.Length;

        public float this[int index]
        {
            get => _values[index];
            set => _values[index] = value;
        }
    }

    public class C3DFrame
    {
        public C3DFrame(C3DAnalogSamples[] analogSamples)
        {
            AnalogSamples = analogSamples;
        }

        public C3DAnalogSamples[] AnalogSamples { get; }
    }

    public class C3DFile
    {
        private const int Block = 512;

        public C3DHeader Header { get; } = new();
        public C3DParameterDictionary Parameters { get; } = new();
        public IEnumerable<C3DFrame> AllFrames { get; } = new List<C3DFrame>();

        public static C3DFile Create() => new();

        /// <summary>
        /// Block 1 is the header, the parameter section starts at block 2 and the data section
        /// follows it. Analog values are stored as floats (negative POINT:SCALE), channel by channel
        /// within each sample, undoing the channels' OFFSET and SCALE so readers get the values back.
        /// </summary>
        public void SaveTo(string path)
        {
            var frames = AllFrames.ToList();
            var channels = frames.FirstOrDefault()?.AnalogSamples.Length ?? 0;
            var parameters = BuildParameters(0);
            var dataStart = 2 + parameters.Length / Block;
            parameters = BuildParameters(dataStart);

            using var writer = new BinaryWriter(File.Create(path));
            var header = new byte[Block];
            using (var h = new BinaryWriter(new MemoryStream(header)))
            {
                h.Write((byte)2);
                h.Write((byte)0x50);
                h.Write((short)0);
                h.Write((short)Header.AnalogMeasurementCount);
                h.Write((short)Header.FirstFrameIndex);
                h.Write((short)Math.Max(Header.LastFrameIndex, (ushort)frames.Count));
                h.Write((short)0);
                h.Write(-1f);
                h.Write((short)dataStart);
                h.Write((short)Header.AnalogSamplesPerFrame);
                h.Write(Header.FrameRate);
            }

            writer.Write(header);
            writer.Write(parameters);

            var offsets = Value<ushort[]>("ANALOG", "OFFSET") ?? new ushort[channels];
            var scales = Value<float[]>("ANALOG", "SCALE") ?? Enumerable.Repeat(1f, channels).ToArray();
            var genScale = Value<float?>("ANALOG", "GEN_SCALE") ?? 1f;
            var data = new MemoryStream();
            using (var d = new BinaryWriter(data, Encoding.ASCII, true))
            {
                // Only analog samples go into the data section, and the header's point count is 0.
                // A full C3D library also writes 3D point data, for which these frames have no
                // field.
                foreach (var frame in frames)
                {
                    for (var s = 0; s < Header.AnalogSamplesPerFrame; s++)
                    {
                        for (var c = 0; c < frame.AnalogSamples.Length; c++)
                        {
                            var samples = frame.AnalogSamples[c];
                            var value = s < samples.Count ? samples[s] : 0f;
                            d.Write(value / (scales[c] * genScale) + offsets[c]);
                        }
                    }
                }
            }

            writer.Write(data.ToArray());
            writer.Write(new byte[(Block - data.Length % Block) % Block]);
        }

        private T Value<T>(string group, string name) =>
            Parameters.Items.Where(p => p.Group == group && p.Name == name).Select(p => p.Value).OfType<T>().FirstOrDefault();

        private byte[] BuildParameters(int dataStart)
        {
            var items = Parameters.Items
                .Where(p => !(p.Group == "POINT" && (p.Name == "SCALE" || p.Name == "DATA_START")))
                .Concat(new (string Group, string Name, object Value)[] { ("POINT", "SCALE", -1f), ("POINT", "DATA_START", (ushort)dataStart) })
                .ToList();
            var groups = items.Select(p => p.Group).Distinct().ToList();
            var records = new List<byte[]>();
            foreach (var group in groups)
                records.Add(Record(group, (sbyte)-(groups.IndexOf(group) + 1), Array.Empty<byte>()));
            foreach (var (group, name, value) in items)
                records.Add(Record(name, (sbyte)(groups.IndexOf(group) + 1), Encode(value)));

            var body = new MemoryStream();
            for (var i = 0; i < records.Count; i++)
            {
                var r = records[i];
                // The offset to the next record counts from the offset field itself; 0 ends the list.
                var nameLength = r[0];
                var nextOffset = i == records.Count - 1 ? 0 : r.Length - nameLength;
                body.Write(r, 0, 2 + nameLength);
                body.Write(BitConverter.GetBytes((short)nextOffset));
                body.Write(r, 2 + nameLength, r.Length - 2 - nameLength);
            }

            var blocks = (4 + (int)body.Length + Block - 1) / Block;
            var section = new byte[blocks * Block];
            section[0] = 0x01;
            section[1] = 0x50;
            section[2] = (byte)blocks;
            section[3] = 84;
            body.ToArray().CopyTo(section, 4);
            return section;
        }

        // Name length, id and name, then (after the offset field) the content and an empty description.
        private static byte[] Record(string name, sbyte id, byte[] content)
        {
            var bytes = new List<byte> { (byte)name.Length, (byte)id };
            bytes.AddRange(Encoding.ASCII.GetBytes(name.ToUpperInvariant()));
            bytes.AddRange(content);
            bytes.Add(0);
            return bytes.ToArray();
        }

        // Data type, dimensions and values of one parameter.
        private static byte[] Encode(object value)
        {
            var bytes = new List<byte>();
            switch (value)
            {
                case string s:
                    bytes.AddRange(new byte[] { unchecked((byte)-1), 1, (byte)s.Length });
                    bytes.AddRange(Encoding.ASCII.GetBytes(s));
                    break;
                case string[] texts:
                    var width = texts.Select(t => t.Length).DefaultIfEmpty(0).Max();
                    bytes.AddRange(new byte[] { unchecked((byte)-1), 2, (byte)width, (byte)texts.Length });
                    foreach (var t in texts)
                        bytes.AddRange(Encoding.ASCII.GetBytes(t.PadRight(width)));
                    break;
                case float f:
                    bytes.AddRange(new byte[] { 4, 0 });
                    bytes.AddRange(BitConverter.GetBytes(f));
                    break;
                case float[] floats:
                    bytes.AddRange(new byte[] { 4, 1, (byte)floats.Length });
                    foreach (var f in floats)
                        bytes.AddRange(BitConverter.GetBytes(f));
                    break;
                case ushort u:
                    bytes.AddRange(new byte[] { 2, 0 });
                    bytes.AddRange(BitConverter.GetBytes(u));
                    break;
                case ushort[] words:
                    bytes.AddRange(new byte[] { 2, 1, (byte)words.Length });
                    foreach (var w in words)
                        bytes.AddRange(BitConverter.GetBytes(w));
                    break;
                default:
                    // Only single values and one-dimensional arrays of text, float and ushort are
                    // encoded. Byte parameters and arrays of more than one dimension are allowed
                    // by the C3D format but throw here.
                    throw new NotSupportedException($"C3D parameter of type {value?.GetType().Name}");
            }

            return bytes.ToArray();
        }
    }
}
