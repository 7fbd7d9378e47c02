/*
 * Converts between the library's values and the byte fields of protocol messages. Strings travel
 * as UTF-8, and stored values are either JSON or BinaryWriter output. Decode chooses the way back
 * from the stored content type. Put gathers the content, its index pairs and the write quorums
 * into one PutRequest, which both set requests use.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace uGameDB
{
	public delegate void OnResponseCallback<TRequest>(TRequest request);

	/// <summary>
	/// How a value is stored: Json as application/json, Bitstream as application/octet-stream.
	/// </summary>
	public enum Encoding
	{
		None,
		Json,
		Bitstream
	}

	public enum WriteMode
	{
		Overwrite
	}

	public enum SiblingsOption
	{
		Disallow,
		Allow
	}

	/// <summary>
	/// A secondary index entry stored with a value; names end in _bin or _int.
	/// </summary>
	public class IndexEntry
	{
		public IndexEntry(string name, string value)
		{
			this.name = name;
			this.value = value;
		}

		public string name { get; private set; }

		public string value { get; private set; }
	}

	public static class Constants
	{
		public static class Replication
		{
			public const uint Default = 4294967291u;
		}

		public static class WriteMode
		{
			public const uGameDB.WriteMode Default = uGameDB.WriteMode.Overwrite;
		}
	}

	static class Values
	{
		internal const string JsonType = "application/json";
		internal const string BitstreamType = "application/octet-stream";
		/// <summary>
		/// IncludeFields makes public fields serialize, which a class holding only fields, such as
		/// one with name and level, needs in order to round-trip.
		/// </summary>
		internal static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions { IncludeFields = true };

		/// <summary>
		/// These are the Bitstream types. Put refuses any other type, and Decode looks up the
		/// reader by T, so a T missing here throws KeyNotFoundException. byte[] is written without
		/// a length, so its reader takes the whole stream.
		/// </summary>
		private static readonly Dictionary<Type, Func<BinaryReader, object>> readers = new Dictionary<Type, Func<BinaryReader, object>> {
			{ typeof(bool), r => r.ReadBoolean() },
			{ typeof(int), r => r.ReadInt32() },
			{ typeof(long), r => r.ReadInt64() },
			{ typeof(float), r => r.ReadSingle() },
			{ typeof(double), r => r.ReadDouble() },
			{ typeof(string), r => r.ReadString() },
			{ typeof(byte[]), r => r.ReadBytes((int)r.BaseStream.Length) }
		};

		internal static byte[] Bytes(string text)
		{
			return System.Text.Encoding.UTF8.GetBytes(text);
		}

		internal static string Text(byte[] bytes)
		{
			return bytes == null ? null : System.Text.Encoding.UTF8.GetString(bytes);
		}

		internal static List<string> Texts(List<byte[]> list)
		{
			// A null list gives an empty list, so a successful listing never leaves keys null.
			return list == null ? new List<string>() : list.Select(Text).ToList();
		}

		internal static PutRequest Put<TValue>(Bucket bucket, string key, TValue value, Encoding encoding, IEnumerable<IndexEntry> indexes, uint w, uint dw)
		{
			// Any encoding other than Json is labeled octet-stream and written in binary.
			var content = new Content { ContentType = Bytes(encoding == Encoding.Json ? JsonType : BitstreamType) };
			if (encoding == Encoding.Json) {
				content.Value = JsonSerializer.SerializeToUtf8Bytes(value, JsonOptions);
			} else {
				if (!readers.ContainsKey(typeof(TValue)))
					throw new ArgumentException("Encoding.Bitstream can't store a " + typeof(TValue) + ".", "value");
				var stream = new MemoryStream();
				var writer = new BinaryWriter(stream);
				// BinaryWriter writes numbers as fixed-size little-endian values and strings with
				// a length prefix, so "Bob" becomes four bytes: a length of 3, then the letters.
				switch ((object)value) {
					case bool v: writer.Write(v); break;
					case int v: writer.Write(v); break;
					case long v: writer.Write(v); break;
					case float v: writer.Write(v); break;
					case double v: writer.Write(v); break;
					case string v: writer.Write(v); break;
					case byte[] v: writer.Write(v); break;
				}
				content.Value = stream.ToArray();
			}
			if (indexes != null)
				content.Indexes = indexes.Select(i => new Pair { Key = Bytes(i.name), Value = Bytes(i.value) }).ToList();
			return new PutRequest { Bucket = Bytes(bucket.name), Key = key == null ? null : Bytes(key), Content = content, W = w, DW = dw };
		}

		/// <summary>
		/// Decodes a stored value by its content type.
		/// </summary>
		internal static T Decode<T>(Content content)
		{
			// Decoding follows the stored content type, not the type asked for, so a JSON-stored
			// value must be read as a type JSON can fill.
			if (Text(content.ContentType) == JsonType)
				return JsonSerializer.Deserialize<T>(content.Value, JsonOptions);
			return (T)readers[typeof(T)](new BinaryReader(new MemoryStream(content.Value)));
		}
	}
}
