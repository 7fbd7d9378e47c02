/*
 * Encodes and decodes protocol-buffer messages by reflection over [Field]-marked fields.
 * Serializer builds, once for each message type, the list of that type's field codecs, sorted by
 * field number. avx runs each codec's ComputeSize, which writes the tag and value and returns the
 * byte count. Read loops over the tags, hands each one to the codec with the same number and wire
 * type, and skips the rest. Nested messages and list items are first encoded into their own byte
 * arrays and then written with a length prefix through ProtoStream's varint primitives. Result
 * carries either a value or a status with a message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

enum WireType {
	Variant = 0,
	Fixed64 = 1,
	String = 2,
	StartGroup = 3,
	EndGroup = 4,
	Fixed32 = 5
}
enum AttributeScope {
	Default
}
/// <summary>
/// The wire code of a message is its index in NodeConnection's table; only the error reply's
/// code is named.
/// </summary>
enum MessageCode : byte {
	ErrorResponse = 0
}
enum StatusCode {
	Ok,
	BadRequest
}
[AttributeUsage(AttributeTargets.Class)]
sealed class MessageAttribute : Attribute {
	public string bsa;
}
[AttributeUsage(AttributeTargets.Field)]
sealed class FieldAttribute : Attribute {
	public readonly int number;
	public bool bsi;
	public string bsg;
	public AttributeScope bsh;

	public FieldAttribute(int number) {
		this.number = number;
	}
}
/// <summary>
/// One [Field] of message type TMessage. ComputeSize writes the field and returns the bytes written;
/// Write reads one occurrence of it into the target.
/// </summary>
abstract class MemberDescriptor<TMessage> {
	/// <summary>
	/// Set by Serializer.Create right after the codec is built; no codec works before both fields
	/// are set.
	/// </summary>
	internal FieldInfo field;
	internal FieldAttribute attribute;

	public abstract global::WireType WireType();
	public abstract int ComputeSize(TMessage target, ProtoStream stream);
	public abstract void Write(TMessage target, ProtoStream stream);
}
abstract class SerializerBase<TMessage, TValue> : MemberDescriptor<TMessage> {
	/// <summary>
	/// kw and kx read and write the target's field through reflection. ky is the default value of
	/// the type, used for the omit-when-default check.
	/// </summary>
	public TValue kw(TMessage target) { return (TValue)field.GetValue(target); }
	public void kx(TMessage target, TValue value) { field.SetValue(target, value); }
	public TValue ky() { return default(TValue); }
	/// <summary>
	/// Optional fields equal to ky() are not written; required ones always are.
	/// </summary>
	public bool pn() { return !attribute.bsi; }
	/// <summary>
	/// The tag is the field number shifted left 3 bits, with the wire type in the low 3 bits. For
	/// field 2, length-delimited: 2&lt;&lt;3|2 = 18, one byte.
	/// </summary>
	public int ps(ProtoStream stream) { return stream.akg((uint)(attribute.number << 3 | (int)WireType())); }
	public abstract string ProtoTypeName();
	public abstract TValue Read(TMessage target, ProtoStream stream);
	public override void Write(TMessage target, ProtoStream stream) { kx(target, Read(target, stream)); }
}
sealed class BooleanCodec<TMessage> : SerializerBase<TMessage, bool> {

	public override string ProtoTypeName(){ return "bool"; }
	public override WireType WireType(){ return global::WireType.Variant; }
	public override int ComputeSize(TMessage target, ProtoStream stream) {
		var value = kw(target);
		// A field that is not required and is false writes nothing and returns 0. Otherwise it
		// writes one tag byte plus 0 or 1, for 2 bytes when the field number is below 16.
		if (pn() && value == ky()) return 0;
		return ps(stream) + stream.akg(value ? 1u : 0u);
	}
	public override bool Read(TMessage target, ProtoStream stream) { return stream.ajf() != 0; }
}
/// <summary>
/// A length-delimited field: bytes, or a nested [Message] class.
/// </summary>
sealed class BytesCodec<TMessage, TValue> : SerializerBase<TMessage, TValue> {

	/// <summary>
	/// For a nested type, the name comes from the bsa of that type's own Message attribute.
	/// </summary>
	public override string ProtoTypeName(){ return typeof(TValue) == typeof(byte[]) ? "bytes" : typeof(TValue).GetCustomAttribute<MessageAttribute>().bsa; }
	public override WireType WireType(){ return global::WireType.String; }
	public override int ComputeSize(TMessage target, ProtoStream stream) {
		var value = kw(target);
		// A null value is never written, even for a required field, because this check comes
		// before anything else.
		if (value == null) return 0;
		return ps(stream) + stream.WriteBytes(Serializer.Encode(value));
	}
	public override TValue Read(TMessage target, ProtoStream stream) { return Serializer.Decode<TValue>(stream.ReadBytes()); }
}
/// <summary>
/// A repeated length-delimited field: one tagged occurrence per item.
/// </summary>
sealed class ListCodec<TMessage, TItem> : SerializerBase<TMessage, List<TItem>> {

	public override string ProtoTypeName(){ return "repeated"; }
	public override WireType WireType(){ return global::WireType.String; }
	public override int ComputeSize(TMessage target, ProtoStream stream) {
		var list = kw(target);
		if (list == null) return 0;
		// Not packed: every item gets its own tag and length prefix, and the sizes add up. A null
		// or empty list writes nothing and returns 0.
		return list.Sum(item => ps(stream) + stream.WriteBytes(Serializer.Encode(item)));
	}
	public override List<TItem> Read(TMessage target, ProtoStream stream) {
		// Appends to any list already in the field, so repeated occurrences of the same field
		// build up one list.
		var list = kw(target) ?? new List<TItem>();
		list.Add(Serializer.Decode<TItem>(stream.ReadBytes()));
		return list;
	}
}
sealed class ProtoStream {
	private readonly Stream stream;

	public ProtoStream(Stream stream) {
		this.stream = stream;
	}
	public int akg(uint value) { return WriteVarint(value); }
	/// <summary>
	/// A negative int32 is sign-extended to 64 bits, so it takes 10 bytes.
	/// </summary>
	public int akn(int value) { return WriteVarint((ulong)(long)value); }
	/// <summary>
	/// ajf keeps the low 32 bits of the decoded varint, and ajh casts them to int.
	/// </summary>
	public uint ajf() { return (uint)ReadVarint(); }
	public int ajh() { return (int)ReadVarint(); }
	private int WriteVarint(ulong value) {
		int size = 1;
		// Writes 7 bits per byte, low bits first, with the top bit marking that more bytes follow.
		// For 300 that gives 0xAC then 0x02, and a size of 2.
		for (; value >= 0x80; value >>= 7, size++) stream.WriteByte((byte)(value | 0x80));
		stream.WriteByte((byte)value);
		return size;
	}
	private ulong ReadVarint() {
		ulong value = 0;
		for (int shift = 0; ; shift += 7) {
			int b = stream.ReadByte();
			// A stream that ends in the middle of a varint throws EndOfStreamException.
			if (b < 0) throw new EndOfStreamException();
			value |= (ulong)(b & 0x7F) << shift;
			if (b < 0x80) return value;
		}
	}
	public int WriteBytes(byte[] value) {
		int size = akg((uint)value.Length);
		stream.Write(value, 0, value.Length);
		return size + value.Length;
	}
	public byte[] ReadBytes() {
		byte[] value = new byte[ajf()];
		// Reads the length prefix, then exactly that many bytes. A stream that ends early throws.
		stream.ReadExactly(value);
		return value;
	}
	public bool ReadTag(out int number, out WireType type) {
		number = 0;
		type = WireType.Variant;
		// Needs a stream with a Position and a Length, such as the MemoryStream used by Decode.
		// Returning false at the end is what ends Serializer.Read's loop.
		if (stream.Position >= stream.Length) return false;
		uint tag = ajf();
		number = (int)(tag >> 3);
		type = (WireType)(tag & 7);
		return true;
	}
	public void Skip(WireType type) {
		switch (type) {
			case WireType.Variant: ReadVarint(); break;
			case WireType.Fixed64: stream.Seek(8, SeekOrigin.Current); break;
			case WireType.String: stream.Seek(ajf(), SeekOrigin.Current); break;
			case WireType.Fixed32: stream.Seek(4, SeekOrigin.Current); break;
			case WireType.StartGroup:
				int number;
				WireType inner;
				while (ReadTag(out number, out inner) && inner != WireType.EndGroup) Skip(inner);
				break;
		}
	}
}
static class Serializer {
	private static class Members<T> {
		/// <summary>
		/// A nested static generic class, so the reflection runs once per message type, on first
		/// use. The fields are sorted by number, so output always comes in ascending field order.
		/// </summary>
		internal static readonly MemberDescriptor<T>[] all = typeof(T)
			.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
			.Where(f => f.IsDefined(typeof(FieldAttribute), false))
			.Select(Create<T>)
			.OrderBy(m => m.attribute.number)
			.ToArray();
	}
	private static MemberDescriptor<T> Create<T>(FieldInfo field) {
		Type type = field.FieldType;
		// uint, short and bool get their own codecs. Any generic field type is taken to be a List
		// of its first type argument. Anything else, whether a byte array or a nested message
		// class, is treated as length-delimited.
		Type codec = type == typeof(uint) ? typeof(UInt32Codec<>).MakeGenericType(typeof(T))
			: type == typeof(short) ? typeof(Int16Codec<>).MakeGenericType(typeof(T))
			: type == typeof(bool) ? typeof(BooleanCodec<>).MakeGenericType(typeof(T))
			: type.IsGenericType ? typeof(ListCodec<,>).MakeGenericType(typeof(T), type.GetGenericArguments()[0])
			: typeof(BytesCodec<,>).MakeGenericType(typeof(T), type);
		var member = (MemberDescriptor<T>)Activator.CreateInstance(codec);
		member.field = field;
		member.attribute = field.GetCustomAttribute<FieldAttribute>();
		return member;
	}
	public static void avx<T>(Stream stream, T message) {
		var output = new ProtoStream(stream);
		// Each codec writes straight to the stream. The sizes they return are not needed here.
		foreach (var member in Members<T>.all) member.ComputeSize(message, output);
	}
	/// <summary>
	/// Reads to the end of the stream; fields the message doesn't declare are skipped.
	/// </summary>
	public static T avf<T>(Stream stream) where T : new() {
		return Read(stream, new T());
	}
	private static T Read<T>(Stream stream, T target) {
		var input = new ProtoStream(stream);
		int number;
		WireType type;
		while (input.ReadTag(out number, out type)) {
			// Both the number and the wire type must match. A known field number that arrives with
			// a different wire type is skipped rather than misread.
			var member = Members<T>.all.FirstOrDefault(m => m.attribute.number == number && m.WireType() == type);
			if (member == null) input.Skip(type);
			else member.Write(target, input);
		}
		return target;
	}
	internal static byte[] Encode<T>(T value) {
		// A byte array is used as it is. Anything else is serialized into a new MemoryStream.
		var bytes = value as byte[];
		if (bytes != null) return bytes;
		var stream = new MemoryStream();
		avx(stream, value);
		return stream.ToArray();
	}
	internal static T Decode<T>(byte[] bytes) {
		if (typeof(T) == typeof(byte[])) return (T)(object)bytes;
		// The target is created through its parameterless constructor and then filled in from the
		// bytes.
		return Read(new MemoryStream(bytes), Activator.CreateInstance<T>());
	}
}
sealed class ValueEqualityComparer<T> : IEqualityComparer<T> where T : struct {
	/// <summary>
	/// Equality and hash codes come straight from the type's default comparer.
	/// </summary>
	public bool Equals(T x, T y) { return EqualityComparer<T>.Default.Equals(x, y); }
	public int GetHashCode(T value) { return value.GetHashCode(); }
}
sealed class Result<T> {
	public readonly T Value;
	public readonly StatusCode Status;
	public readonly string Message;

	private Result(T value, StatusCode status, string message) {
		Value = value;
		Status = status;
		Message = message;
	}
	/// <summary>
	/// baw builds a success with the Ok status and no message. bay builds a failure holding the
	/// default value of T.
	/// </summary>
	public static Result<T> baw(T value) { return new Result<T>(value, StatusCode.Ok, null); }
	public static Result<T> bay(StatusCode status, string message) { return new Result<T>(default(T), status, message); }
	public bool bao() { return Status == StatusCode.Ok; }
}
static class ErrorFormatter {
	/// <summary>
	/// The error reply's errmsg is UTF-8 text.
	/// </summary>
	public static string azh(byte[] message) {
		// A null errmsg gives an empty string.
		return message == null ? "" : System.Text.Encoding.UTF8.GetString(message);
	}
}
