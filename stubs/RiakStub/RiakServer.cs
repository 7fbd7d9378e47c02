// Stand-in for a Riak node, for tests and the example: speaks Riak's protocol-buffers frames
// (4-byte big-endian length, 1-byte message code, body) on 127.0.0.1 and keeps everything in
// memory. Map/reduce runs JavaScript phases in Jint and knows two Erlang functions.
using System.Buffers.Binary;
using System.Net;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using Jint;

namespace RiakStub;

public sealed class RiakServer
{
	class StoredBucket
	{
		public readonly Dictionary<string, RpbContent> values = new();
		public RpbBucketProps props = new() { n_val = 3 };
	}

	readonly Dictionary<string, StoredBucket> buckets;
	readonly TcpListener listener;
	int requests;

	public RiakServer(int port) : this(port, new Dictionary<string, StoredBucket>()) { }

	/// <summary>A second node on another port that serves the same data as the first.</summary>
	public RiakServer(int port, RiakServer shareWith) : this(port, shareWith.buckets) { }

	RiakServer(int port, Dictionary<string, StoredBucket> buckets)
	{
		this.buckets = buckets;
		listener = new TcpListener(IPAddress.Loopback, port);
		listener.Start();
		new Thread(Accept) { IsBackground = true }.Start();
	}

	public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

	/// <summary>How many requests other than pings this node has answered.</summary>
	public int Requests => Volatile.Read(ref requests);

	public static void Main(string[] args)
	{
		var server = new RiakServer(int.Parse(args[0]));
		Console.WriteLine("Riak stand-in listening on 127.0.0.1:" + server.Port);
		Thread.Sleep(Timeout.Infinite);
	}

	void Accept()
	{
		while (true) {
			var client = listener.AcceptTcpClient();
			new Thread(() => Serve(client)) { IsBackground = true }.Start();
		}
	}

	void Serve(TcpClient client)
	{
		using var stream = client.GetStream();
		var header = new byte[5];
		try {
			while (true) {
				stream.ReadExactly(header);
				var body = new byte[BinaryPrimitives.ReadInt32BigEndian(header) - 1];
				stream.ReadExactly(body);
				if (header[4] != 1)
					Interlocked.Increment(ref requests);
				try {
					lock (buckets)
						Handle(header[4], new MemoryStream(body), (code, message) => Send(stream, code, message));
				} catch (Exception ex) {
					Send(stream, 0, new RpbErrorResp { errmsg = ex.Message, errcode = 0 });
				}
			}
		} catch (IOException) {
		} finally {
			client.Close();
		}
	}

	static void Send(Stream stream, byte code, object message)
	{
		var body = new MemoryStream();
		body.Write(new byte[5]);
		if (message != null)
			ProtoBuf.Serializer.NonGeneric.Serialize(body, message);
		var frame = body.ToArray();
		BinaryPrimitives.WriteInt32BigEndian(frame, frame.Length - 4);
		frame[4] = code;
		stream.Write(frame);
	}

	StoredBucket Bucket(string name)
	{
		if (!buckets.TryGetValue(name, out var bucket))
			buckets[name] = bucket = new StoredBucket();
		return bucket;
	}

	void Handle(byte code, Stream body, Action<byte, object> send)
	{
		T Read<T>() => ProtoBuf.Serializer.Deserialize<T>(body);
		switch (code) {
			case 1:
				send(2, null);
				break;
			case 9: {
				var request = Read<RpbKeyReq>();
				var reply = new RpbGetResp();
				if (Bucket(request.bucket).values.TryGetValue(request.key, out var content))
					reply.content.Add(content);
				send(10, reply);
				break;
			}
			case 11: {
				var request = Read<RpbPutReq>();
				var reply = new RpbPutResp();
				if (request.key == null)
					request.key = reply.key = Guid.NewGuid().ToString("N");
				// Each put replaces the stored content. Riak with allow_mult on keeps a put
				// without a vector clock as a sibling, but this stub never makes siblings and
				// ignores any quorum.
				Bucket(request.bucket).values[request.key] = request.content;
				send(12, reply);
				break;
			}
			case 13: {
				var request = Read<RpbKeyReq>();
				Bucket(request.bucket).values.Remove(request.key);
				send(14, null);
				break;
			}
			case 15:
				send(16, new RpbKeysResp { keys = buckets.Where(b => b.Value.values.Count > 0).Select(b => b.Key).ToList() });
				break;
			case 17:
				foreach (var key in Bucket(Read<RpbKeyReq>().bucket).values.Keys)
					send(18, new RpbKeysResp { keys = { key } });
				send(18, new RpbKeysResp { done = true });
				break;
			case 19:
				send(20, new RpbGetBucketResp { props = Bucket(Read<RpbKeyReq>().bucket).props });
				break;
			case 21: {
				var request = Read<RpbSetBucketReq>();
				Bucket(request.bucket).props = request.props;
				send(22, null);
				break;
			}
			case 23:
				MapReduce(JsonNode.Parse(Read<RpbMapRedReq>().request), send);
				break;
			case 25:
				send(26, new RpbKeysResp { keys = Query(Read<RpbIndexReq>()) });
				break;
			default:
				throw new NotSupportedException("The stand-in does not serve message code " + code + ".");
		}
	}

	/// <summary>
	/// 2i: exact value (qtype 0) or range (qtype 1); _int indexes compare as numbers, "$key" is the
	/// key itself and "$bucket" matches every key of the bucket.
	/// </summary>
	List<string> Query(RpbIndexReq query)
	{
		bool numeric = query.index.EndsWith("_int");
		int Compare(string a, string b) => numeric ? long.Parse(a).CompareTo(long.Parse(b)) : string.CompareOrdinal(a, b);
		bool Matches(string value) => query.qtype == 0 ? Compare(value, query.key) == 0
			: Compare(value, query.range_min) >= 0 && Compare(value, query.range_max) <= 0;
		return Bucket(query.bucket).values
			.Where(entry => query.index == "$bucket" ? query.key == query.bucket
				: (query.index == "$key" ? new[] { entry.Key } : entry.Value.indexes.Where(p => p.key == query.index).Select(p => p.value)).Any(Matches))
			.Select(entry => entry.Key).ToList();
	}

	/// <summary>
	/// Runs the job's phases in order over its inputs; each kept phase's output goes out as one
	/// reply, then a reply marked done.
	/// </summary>
	void MapReduce(JsonNode job, Action<byte, object> send)
	{
		var inputs = job["inputs"];
		var data = inputs is JsonArray pairs
			? pairs.Select(p => p.DeepClone()).ToList()
			: Bucket((string)inputs).values.Keys.Select(k => (JsonNode)new JsonArray((string)inputs, k)).ToList();
		var query = job["query"].AsArray();
		for (int i = 0; i < query.Count; i++) {
			var phase = query[i].AsObject().First();
			var spec = phase.Value;
			data = phase.Key == "map" ? data.SelectMany(input => Map(spec, (string)input[0], (string)input[1])).ToList() : Reduce(spec, data);
			if ((bool)spec["keep"])
				send(24, new RpbMapRedResp { phase = (uint)i, response = new JsonArray(data.Select(d => d?.DeepClone()).ToArray()).ToJsonString() });
		}
		send(24, new RpbMapRedResp { done = true });
	}

	IEnumerable<JsonNode> Map(JsonNode spec, string bucket, string key)
	{
		if (!Bucket(bucket).values.TryGetValue(key, out var content))
			return [];
		var data = System.Text.Encoding.UTF8.GetString(content.value);
		if ((string)spec["language"] == "erlang") {
			Erlang(spec, "map_object_value");
			return [JsonValue.Create(data)];
		}
		var value = new JsonObject {
			["bucket"] = bucket,
			["key"] = key,
			["values"] = new JsonArray(new JsonObject { ["data"] = data, ["metadata"] = new JsonObject { ["content-type"] = content.content_type } })
		};
		// keyData and arg are passed as null here, whereas Riak hands the map function the input's
		// key data and the phase's arg. Reduce likewise gets a null arg.
		return JavaScript(spec, value.ToJsonString(), "null, null");
	}

	List<JsonNode> Reduce(JsonNode spec, List<JsonNode> values)
	{
		if ((string)spec["language"] == "erlang") {
			Erlang(spec, "reduce_set_union");
			return values.DistinctBy(v => v?.ToJsonString()).ToList();
		}
		return JavaScript(spec, new JsonArray(values.Select(v => v?.DeepClone()).ToArray()).ToJsonString(), "null").ToList();
	}

	static void Erlang(JsonNode spec, string function)
	{
		// Only map_object_value and reduce_set_union of riak_kv_mapreduce are known here. Riak's
		// module has more functions, which this stub rejects with NotSupportedException.
		if ((string)spec["module"] != "riak_kv_mapreduce" || (string)spec["function"] != function)
			throw new NotSupportedException("The stand-in does not know " + spec["module"] + ":" + spec["function"] + ".");
	}

	static IEnumerable<JsonNode> JavaScript(JsonNode spec, string input, string rest)
	{
		var engine = new Engine();
		engine.SetValue("input", input);
		var result = engine.Evaluate("JSON.stringify((" + (string)spec["source"] + ")(JSON.parse(input), " + rest + "))").AsString();
		return JsonNode.Parse(result).AsArray().Select(n => n?.DeepClone());
	}
}
