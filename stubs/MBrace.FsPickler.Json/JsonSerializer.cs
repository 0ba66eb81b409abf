// Replacement for MBrace.FsPickler.Json: a JSON pickle format (Newtonsoft.Json) for FsPickler's text serializer; objects become JSON objects with a property per field, sequences JSON arrays, and the root value stands alone when the header is omitted.
using System;
using System.Collections.Generic;
using System.IO;
using System.Numerics;
using System.Text;
using Microsoft.FSharp.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MBrace.FsPickler.Json
{
    /// <summary>FsPickler serializer writing and reading JSON text.</summary>
    public partial class JsonSerializer : FsPicklerTextSerializer
    {
        public JsonSerializer(FSharpOption<bool> indent, FSharpOption<bool> omitHeader, FSharpOption<ITypeNameConverter> typeConverter, FSharpOption<IPicklerResolver> picklerResolver)
            : base(new JsonPickleFormatProvider(indent != null && indent.Value, omitHeader != null && omitHeader.Value), typeConverter, picklerResolver) { }
    }

    internal sealed class JsonPickleFormatProvider : ITextPickleFormatProvider
    {
        readonly bool indent, omitHeader;
        public JsonPickleFormatProvider(bool indent, bool omitHeader) { this.indent = indent; this.omitHeader = omitHeader; }
        public string Name => "Json";
        public Encoding DefaultEncoding => new UTF8Encoding(false);
        /// <summary>
        /// Both overloads ignore isSequence, so a top-level sequence is written as an ordinary JSON
        /// array; FsPickler's own JSON format passes this flag to its writer and reader to lay out
        /// top-level sequences.
        /// </summary>
        public IPickleFormatWriter CreateWriter(Stream stream, Encoding encoding, bool isSequence, bool leaveOpen) =>
            new JsonPickleWriter(new StreamWriter(stream, encoding, 1024, leaveOpen), indent, omitHeader);
        public IPickleFormatReader CreateReader(Stream stream, Encoding encoding, bool isSequence, bool leaveOpen) =>
            new JsonPickleReader(new StreamReader(stream, encoding, true, 1024, leaveOpen), omitHeader);
        public IPickleFormatWriter CreateWriter(TextWriter writer, bool isSequence, bool leaveOpen) => new JsonPickleWriter(writer, indent, omitHeader, leaveOpen);
        public IPickleFormatReader CreateReader(TextReader reader, bool isSequence, bool leaveOpen) => new JsonPickleReader(reader, omitHeader, leaveOpen);
    }

    internal sealed class JsonPickleWriter : IPickleFormatWriter
    {
        enum Kind { Root, Object, Array, Null }
        readonly TextWriter text;
        readonly JsonTextWriter json;
        readonly bool omitHeader, leaveOpen;
        readonly Stack<Kind> stack = new Stack<Kind>();

        public JsonPickleWriter(TextWriter text, bool indent, bool omitHeader, bool leaveOpen = false)
        {
            this.text = text;
            this.omitHeader = omitHeader;
            this.leaveOpen = leaveOpen;
            json = new JsonTextWriter(text) { Formatting = indent ? Formatting.Indented : Formatting.None, CloseOutput = false };
        }

        void Name(string tag)
        {
            var top = stack.Peek();
            if (top == Kind.Object || (top == Kind.Root && !omitHeader)) json.WritePropertyName(tag);
        }

        public void BeginWriteRoot(string tag)
        {
            stack.Push(Kind.Root);
            if (!omitHeader)
            {
                json.WriteStartObject();
                json.WritePropertyName("FsPickler"); json.WriteValue("4.0.0");
                json.WritePropertyName("type"); json.WriteValue(tag);
            }
        }

        public void EndWriteRoot()
        {
            stack.Pop();
            if (!omitHeader) json.WriteEndObject();
            json.Flush();
        }

        public void BeginWriteObject(string tag, ObjectFlags flags)
        {
            Name(tag);
            if ((flags & ObjectFlags.IsNull) != 0) { json.WriteNull(); stack.Push(Kind.Null); return; }
            if (flags == ObjectFlags.IsSequenceHeader) { json.WriteStartArray(); stack.Push(Kind.Array); return; }
            json.WriteStartObject();
            if (flags != ObjectFlags.None) { json.WritePropertyName("_flags"); json.WriteValue((int)flags); }
            stack.Push(Kind.Object);
        }

        public void EndWriteObject()
        {
            var k = stack.Pop();
            if (k == Kind.Array) json.WriteEndArray();
            else if (k == Kind.Object) json.WriteEndObject();
        }

        public bool SerializeUnionCaseNames => true;
        public bool UseNamedEnumSerialization => true;
        public bool PreferLengthPrefixInSequences => false;
        public bool IsPrimitiveArraySerializationSupported => false;
        public void WriteNextSequenceElement(bool hasNext) { }
        public void WriteCachedObjectId(long id) { json.WritePropertyName("id"); json.WriteValue(id); }
        public void WritePrimitiveArray(string tag, Array value) => throw new NotSupportedException();

        void Value(string tag, object v) { Name(tag); json.WriteValue(v); }
        public void WriteBoolean(string tag, bool value) => Value(tag, value);
        public void WriteByte(string tag, byte value) => Value(tag, value);
        public void WriteSByte(string tag, sbyte value) => Value(tag, value);
        public void WriteInt16(string tag, short value) => Value(tag, value);
        public void WriteInt32(string tag, int value) => Value(tag, value);
        public void WriteInt64(string tag, long value) => Value(tag, value);
        public void WriteUInt16(string tag, ushort value) => Value(tag, value);
        public void WriteUInt32(string tag, uint value) => Value(tag, value);
        public void WriteUInt64(string tag, ulong value) => Value(tag, value);
        public void WriteSingle(string tag, float value) => Value(tag, value);
        public void WriteDouble(string tag, double value) => Value(tag, value);
        public void WriteDecimal(string tag, decimal value) => Value(tag, value.ToString(System.Globalization.CultureInfo.InvariantCulture));
        public void WriteChar(string tag, char value) => Value(tag, value.ToString());
        public void WriteString(string tag, string value) => Value(tag, value);
        public void WriteBigInteger(string tag, BigInteger value) => Value(tag, value.ToString());
        public void WriteGuid(string tag, Guid value) => Value(tag, value.ToString());
        public void WriteDateTime(string tag, DateTime value) => Value(tag, value.ToBinary());
        public void WriteDateTimeOffset(string tag, DateTimeOffset value) => Value(tag, value.ToString("o"));
        public void WriteTimeSpan(string tag, TimeSpan value) => Value(tag, value.Ticks);
        public void WriteBytes(string tag, byte[] value) => Value(tag, value == null ? null : Convert.ToBase64String(value));

        public void Flush() => json.Flush();
        public void Dispose()
        {
            json.Flush();
            if (!leaveOpen) text.Dispose();
        }
    }

    internal sealed class JsonPickleReader : IPickleFormatReader
    {
        sealed class Frame { public JToken Token; public int Index; public bool Root; }
        readonly TextReader text;
        readonly bool omitHeader, leaveOpen;
        readonly Stack<Frame> stack = new Stack<Frame>();

        public JsonPickleReader(TextReader text, bool omitHeader, bool leaveOpen = false)
        {
            this.text = text;
            this.omitHeader = omitHeader;
            this.leaveOpen = leaveOpen;
        }

        JToken Get(string tag)
        {
            var top = stack.Peek();
            if (top.Root && omitHeader) return top.Token;
            if (top.Token is JArray a) return a[top.Index++];
            var t = ((JObject)top.Token)[tag];
            if (t == null) throw new FormatException(string.Format("JSON pickle: missing property '{0}'", tag));
            return t;
        }

        public void BeginReadRoot(string tag)
        {
            var root = JToken.ReadFrom(new JsonTextReader(text) { DateParseHandling = DateParseHandling.None, FloatParseHandling = FloatParseHandling.Double });
            if (!omitHeader && (root.Type != JTokenType.Object || root["FsPickler"] == null)) throw new FormatException("JSON pickle: missing header");
            stack.Push(new Frame { Token = root, Root = true });
        }

        public void EndReadRoot() => stack.Pop();

        public ObjectFlags BeginReadObject(string tag)
        {
            var t = Get(tag);
            if (t.Type == JTokenType.Null) { stack.Push(new Frame { Token = t }); return ObjectFlags.IsNull; }
            if (t is JArray) { stack.Push(new Frame { Token = t }); return ObjectFlags.IsSequenceHeader; }
            if (!(t is JObject o)) throw new FormatException(string.Format("JSON pickle: '{0}' is not an object", tag));
            stack.Push(new Frame { Token = o });
            var f = o["_flags"];
            return f == null ? ObjectFlags.None : (ObjectFlags)f.Value<int>();
        }

        public void EndReadObject() => stack.Pop();

        public bool ReadNextSequenceElement()
        {
            var top = stack.Peek();
            return top.Token is JArray a && top.Index < a.Count;
        }

        public bool SerializeUnionCaseNames => true;
        public bool UseNamedEnumSerialization => true;
        public bool PreferLengthPrefixInSequences => false;
        public bool IsPrimitiveArraySerializationSupported => false;
        public long ReadCachedObjectId() => Get("id").Value<long>();
        public void ReadPrimitiveArray(string tag, Array array) => throw new NotSupportedException();

        public bool ReadBoolean(string tag) => Get(tag).Value<bool>();
        public byte ReadByte(string tag) => Get(tag).Value<byte>();
        public sbyte ReadSByte(string tag) => Get(tag).Value<sbyte>();
        public short ReadInt16(string tag) => Get(tag).Value<short>();
        public int ReadInt32(string tag) => Get(tag).Value<int>();
        public long ReadInt64(string tag) => Get(tag).Value<long>();
        public ushort ReadUInt16(string tag) => Get(tag).Value<ushort>();
        public uint ReadUInt32(string tag) => Get(tag).Value<uint>();
        public ulong ReadUInt64(string tag) => Get(tag).Value<ulong>();
        public float ReadSingle(string tag) => Get(tag).Value<float>();
        public double ReadDouble(string tag) => Get(tag).Value<double>();
        public decimal ReadDecimal(string tag) => decimal.Parse(Get(tag).Value<string>(), System.Globalization.CultureInfo.InvariantCulture);
        public char ReadChar(string tag) => Get(tag).Value<string>()[0];
        public string ReadString(string tag) => Get(tag).Value<string>();
        public BigInteger ReadBigInteger(string tag) => BigInteger.Parse(Get(tag).Value<string>());
        public Guid ReadGuid(string tag) => Guid.Parse(Get(tag).Value<string>());
        public DateTime ReadDateTime(string tag) => DateTime.FromBinary(Get(tag).Value<long>());
        public DateTimeOffset ReadDateTimeOffset(string tag) => DateTimeOffset.Parse(Get(tag).Value<string>(), System.Globalization.CultureInfo.InvariantCulture);
        public TimeSpan ReadTimeSpan(string tag) => TimeSpan.FromTicks(Get(tag).Value<long>());
        public byte[] ReadBytes(string tag)
        {
            var t = Get(tag);
            return t.Type == JTokenType.Null ? null : Convert.FromBase64String(t.Value<string>());
        }

        public void Dispose()
        {
            if (!leaveOpen) text.Dispose();
        }
    }
}
