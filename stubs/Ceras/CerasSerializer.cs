// Stand-in for Ceras' CerasSerializer: a reflection-based binary serializer that round-trips object graphs (shared references and cycles kept).
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Ceras
{
    /// <summary>
    /// Writes an object graph as: header, then each value as a tag (null, back-reference to an
    /// object already written, or new value with its type) and its content. Primitives, strings,
    /// enums, DateTime, TimeSpan, Guid, arrays, lists and dictionaries are written as such; other
    /// objects by their members: public fields, public properties with a setter, members marked
    /// [Include], less those marked [Exclude] or [NonSerialized]; structs by all their fields.
    /// </summary>
    public class CerasSerializer
    {
        // Read by ObjectArrayDictionary2.ReadFromStream (the program's other format) as an entry count of -1.
        private static readonly byte[] Header = { (byte)'C', (byte)'E', 0xFF, 0xFF, 0xFF, 0xFF };

        private const byte NullTag = 0, ReferenceTag = 1, ValueTag = 2;

        private static readonly ConcurrentDictionary<Type, MemberInfo[]> MemberCache = new();

        public byte[] Serialize<T>(T obj)
        {
            using var stream = new MemoryStream();
            using (var writer = new BinaryWriter(stream))
            {
                writer.Write(Header);
                new GraphWriter(writer).Write(obj);
            }
            return stream.ToArray();
        }

        public T Deserialize<T>(byte[] buffer)
        {
            using var reader = new BinaryReader(new MemoryStream(buffer));
            // This header and layout are this stub's own, so a buffer written by the Ceras library
            // itself is refused here.
            if (!reader.ReadBytes(Header.Length).SequenceEqual(Header))
                throw new InvalidDataException("The data was not written by CerasSerializer.");
            return (T)new GraphReader(reader).Read();
        }

        private static MemberInfo[] MembersOf(Type type) => MemberCache.GetOrAdd(type, t =>
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            if (t.IsValueType)
                return t.GetFields(flags).Cast<MemberInfo>().ToArray();
            var members = new List<MemberInfo>();
            for (var current = t; current != null && !IsFramework(current); current = current.BaseType)
            {
                members.AddRange(current.GetFields(flags).Where(f =>
                    (f.IsPublic || f.IsDefined(typeof(IncludeAttribute))) && !f.IsDefined(typeof(NonSerializedAttribute)) && !f.IsInitOnly));
                members.AddRange(current.GetProperties(flags).Where(p =>
                    p.GetIndexParameters().Length == 0 && p.GetGetMethod(true) != null && p.GetSetMethod(true) != null &&
                    (p.GetGetMethod() != null || p.IsDefined(typeof(IncludeAttribute)))));
            }
            return members.Where(m => !m.IsDefined(typeof(ExcludeAttribute)) && !typeof(Delegate).IsAssignableFrom(TypeOf(m)))
                .ToArray();
        });

        private static bool IsFramework(Type type) =>
            type.Namespace != null && (type.Namespace.StartsWith("System") || type.Namespace.StartsWith("Microsoft"));

        private static Type TypeOf(MemberInfo member) => member is FieldInfo f ? f.FieldType : ((PropertyInfo)member).PropertyType;

        private static object GetValue(MemberInfo member, object target) =>
            member is FieldInfo f ? f.GetValue(target) : ((PropertyInfo)member).GetValue(target);

        private static void SetValue(MemberInfo member, object target, object value)
        {
            if (member is FieldInfo f) f.SetValue(target, value);
            else ((PropertyInfo)member).SetValue(target, value);
        }

        private sealed class GraphWriter
        {
            private readonly BinaryWriter _writer;
            private readonly Dictionary<object, int> _objects = new(ReferenceEqualityComparer.Instance);
            private readonly Dictionary<Type, int> _types = new();

            public GraphWriter(BinaryWriter writer) => _writer = writer;

            public void Write(object value)
            {
                if (value == null)
                {
                    _writer.Write(NullTag);
                    return;
                }
                var type = value.GetType();
                if (!type.IsValueType && _objects.TryGetValue(value, out var id))
                {
                    _writer.Write(ReferenceTag);
                    _writer.Write7BitEncodedInt(id);
                    return;
                }
                _writer.Write(ValueTag);
                WriteType(type);
                if (!type.IsValueType)
                    _objects.Add(value, _objects.Count);
                WriteContent(value, type);
            }

            private void WriteType(Type type)
            {
                if (_types.TryGetValue(type, out var index))
                {
                    _writer.Write7BitEncodedInt(index + 1);
                    return;
                }
                _types.Add(type, _types.Count);
                _writer.Write7BitEncodedInt(0);
                _writer.Write(type.AssemblyQualifiedName!);
            }

            private void WriteContent(object value, Type type)
            {
                switch (value)
                {
                    case Enum: _writer.Write(Convert.ToInt64(value)); return;
                    case bool v: _writer.Write(v); return;
                    case byte v: _writer.Write(v); return;
                    case sbyte v: _writer.Write(v); return;
                    case char v: _writer.Write(v); return;
                    case short v: _writer.Write(v); return;
                    case ushort v: _writer.Write(v); return;
                    case int v: _writer.Write(v); return;
                    case uint v: _writer.Write(v); return;
                    case long v: _writer.Write(v); return;
                    case ulong v: _writer.Write(v); return;
                    case float v: _writer.Write(v); return;
                    case double v: _writer.Write(v); return;
                    case decimal v: _writer.Write(v); return;
                    case string v: _writer.Write(v); return;
                    case DateTime v: _writer.Write(v.ToBinary()); return;
                    case TimeSpan v: _writer.Write(v.Ticks); return;
                    case Guid v: _writer.Write(v.ToByteArray()); return;
                    case Array array:
                        _writer.Write7BitEncodedInt(array.Length);
                        foreach (var item in array) Write(item);
                        return;
                    case IDictionary dictionary:
                        _writer.Write7BitEncodedInt(dictionary.Count);
                        foreach (DictionaryEntry entry in dictionary)
                        {
                            Write(entry.Key);
                            Write(entry.Value);
                        }
                        break;
                    case IList list:
                        _writer.Write7BitEncodedInt(list.Count);
                        foreach (var item in list) Write(item);
                        break;
                }
                foreach (var member in MembersOf(type))
                    Write(GetValue(member, value));
            }
        }

        private sealed class GraphReader
        {
            private readonly BinaryReader _reader;
            private readonly List<object> _objects = new();
            private readonly List<Type> _types = new();

            public GraphReader(BinaryReader reader) => _reader = reader;

            public object Read()
            {
                switch (_reader.ReadByte())
                {
                    case NullTag: return null;
                    case ReferenceTag: return _objects[_reader.Read7BitEncodedInt()];
                }
                var type = ReadType();
                if (type.IsValueType) return ReadValue(type);
                if (type == typeof(string)) return Register(_reader.ReadString());
                if (type.IsArray)
                {
                    var array = Array.CreateInstance(type.GetElementType()!, _reader.Read7BitEncodedInt());
                    Register(array);
                    for (var i = 0; i < array.Length; i++) array.SetValue(Read(), i);
                    return array;
                }
                var obj = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null
                    ? Activator.CreateInstance(type, true)
                    : RuntimeHelpers.GetUninitializedObject(type);
                Register(obj);
                if (obj is IDictionary dictionary)
                {
                    var count = _reader.Read7BitEncodedInt();
                    for (var i = 0; i < count; i++) dictionary.Add(Read(), Read());
                }
                else if (obj is IList list)
                {
                    var count = _reader.Read7BitEncodedInt();
                    for (var i = 0; i < count; i++) list.Add(Read());
                }
                ReadMembers(obj, type);
                return obj;
            }

            private object ReadValue(Type type)
            {
                if (type.IsEnum) return Enum.ToObject(type, _reader.ReadInt64());
                switch (Type.GetTypeCode(type))
                {
                    case TypeCode.Boolean: return _reader.ReadBoolean();
                    case TypeCode.Byte: return _reader.ReadByte();
                    case TypeCode.SByte: return _reader.ReadSByte();
                    case TypeCode.Char: return _reader.ReadChar();
                    case TypeCode.Int16: return _reader.ReadInt16();
                    case TypeCode.UInt16: return _reader.ReadUInt16();
                    case TypeCode.Int32: return _reader.ReadInt32();
                    case TypeCode.UInt32: return _reader.ReadUInt32();
                    case TypeCode.Int64: return _reader.ReadInt64();
                    case TypeCode.UInt64: return _reader.ReadUInt64();
                    case TypeCode.Single: return _reader.ReadSingle();
                    case TypeCode.Double: return _reader.ReadDouble();
                    case TypeCode.Decimal: return _reader.ReadDecimal();
                    case TypeCode.DateTime: return DateTime.FromBinary(_reader.ReadInt64());
                }
                if (type == typeof(TimeSpan)) return new TimeSpan(_reader.ReadInt64());
                if (type == typeof(Guid)) return new Guid(_reader.ReadBytes(16));
                var boxed = RuntimeHelpers.GetUninitializedObject(type);
                ReadMembers(boxed, type);
                return boxed;
            }

            private void ReadMembers(object target, Type type)
            {
                foreach (var member in MembersOf(type))
                    SetValue(member, target, Read());
            }

            private Type ReadType()
            {
                var index = _reader.Read7BitEncodedInt();
                if (index > 0) return _types[index - 1];
                var type = Type.GetType(_reader.ReadString(), true)!;
                _types.Add(type);
                return type;
            }

            private object Register(object obj)
            {
                _objects.Add(obj);
                return obj;
            }
        }
    }
}
