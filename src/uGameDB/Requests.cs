/*
 * Wraps each Bucket operation as a Request object. The constructor builds the protocol message at
 * call time, and Execute later sends it on a PooledConnection from a background thread, reads the
 * typed reply and stores the outcome in the subclass's fields. Every reply goes through Failed,
 * which records the node's message with Fail, and a failed request leaves its result fields at
 * their defaults. Streaming operations (map/reduce and key listing) keep calling ReceiveMore until
 * a reply is marked done. The volatile isDone_ and errorString_ let a caller on another thread
 * poll the outcome without locks.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace uGameDB
{
	/// <summary>
	/// What every Bucket call returns at once. The exchange with a node runs on a background
	/// thread; isDone turns true when it has ended, and then isSuccessful and errorString tell how.
	/// </summary>
	public abstract class Request
	{
		private readonly string description;
		/// <summary>
		/// Volatile so that a flag written by the worker thread is seen by a polling caller.
		/// isSuccessful reads this flag before errorString_, so a failure must be recorded with
		/// Fail before Finish, or a reader could see success in between.
		/// </summary>
		private volatile bool isDone_;
		private volatile string errorString_;

		internal Request(string description)
		{
			this.description = description;
		}

		public bool isDone { get { return isDone_; } }

		/// <summary>
		/// This is false while the request runs as well as after a failure, so check isDone to tell
		/// running from failed.
		/// </summary>
		public bool isSuccessful { get { return isDone_ && errorString_ == null; } }

		public string errorString { get { return errorString_; } }

		internal abstract void Execute(PooledConnection connection);

		internal void Fail(string reason)
		{
			// The reason is prefixed with the description given at construction, so a Get of key
			// nothing ends in "failed: key not found." after a text naming the key and bucket.
			errorString_ = description + " failed: " + reason;
		}

		internal void Finish()
		{
			isDone_ = true;
		}

		/// <summary>
		/// A failed reply fails the request with the node's message.
		/// </summary>
		internal bool Failed<T>(Result<T> result)
		{
			// Returns true when the reply failed, so callers can return at once. A failed reply
			// leaves the result fields untouched.
			if (!result.bao())
				Fail(result.Message);
			return !result.bao();
		}
	}

	public class GetRequest : Request
	{
		private readonly GetObjectRequest message;
		private Content content;

		internal GetRequest(Bucket bucket, string key, uint r) : base("Get of " + key + " in " + bucket)
		{
			message = new GetObjectRequest { Bucket = Values.Bytes(bucket.name), Key = Values.Bytes(key), R = r };
		}

		internal override void Execute(PooledConnection connection)
		{
			var reply = connection.atu<GetObjectRequest, GetObjectResponse>(message);
			if (Failed(reply))
				return;
			// A reply with no content list means the key isn't there. When there are several
			// siblings, only the first is kept.
			if (reply.Value.Content == null)
				Fail("key not found.");
			else
				content = reply.Value.Content[0];
		}

		/// <summary>
		/// The value decoded as it was stored, Json or Bitstream.
		/// </summary>
		public T GetValue<T>()
		{
			// Call this only after isSuccessful, because on failure content is still null.
			return Values.Decode<T>(content);
		}
	}

	public class SetRequest<TValue> : Request
	{
		private readonly PutRequest message;

		internal SetRequest(Bucket bucket, string key, TValue value, Encoding encoding, IEnumerable<IndexEntry> indexes, uint w, uint dw) : base("Set of " + key + " in " + bucket)
		{
			message = Values.Put(bucket, key, value, encoding, indexes, w, dw);
		}

		internal override void Execute(PooledConnection connection)
		{
			Failed(connection.atu<PutRequest, PutResponse>(message));
		}
	}

	public class SetGeneratedKeyRequest<TValue> : Request
	{
		private readonly PutRequest message;

		internal SetGeneratedKeyRequest(Bucket bucket, TValue value, Encoding encoding, IEnumerable<IndexEntry> indexes, uint w, uint dw) : base("Set with a generated key in " + bucket)
		{
			// A null key makes Values.Put leave the key out of the message, so the server picks
			// one and returns it in the reply.
			message = Values.Put(bucket, null, value, encoding, indexes, w, dw);
		}

		/// <summary>
		/// The key the server made up for the value.
		/// </summary>
		public string key { get; private set; }

		internal override void Execute(PooledConnection connection)
		{
			var reply = connection.atu<PutRequest, PutResponse>(message);
			if (!Failed(reply))
				key = Values.Text(reply.Value.Key);
		}
	}

	public class RemoveRequest : Request
	{
		private readonly DeleteRequest message;

		internal RemoveRequest(Bucket bucket, string key, uint rw) : base("Remove of " + key + " in " + bucket)
		{
			message = new DeleteRequest { Bucket = Values.Bytes(bucket.name), Key = Values.Bytes(key), RW = rw };
		}

		internal override void Execute(PooledConnection connection)
		{
			Failed(connection.atu<DeleteRequest, DeleteResponse>(message));
		}
	}

	/// <summary>
	/// Runs a job over the whole bucket; the result is the kept phase's output as one JSON array.
	/// </summary>
	public class MapReduceRequest : Request
	{
		private readonly MapRedRequest message;
		private string result;

		/// <summary>
		/// Passing a plain bucket name as the inputs runs the job over every key in that bucket.
		/// </summary>
		internal MapReduceRequest(Bucket bucket, MapReducePhase[] phases) : this(bucket, JsonValue.Create(bucket.name), phases)
		{
		}

		internal MapReduceRequest(Bucket bucket, JsonNode inputs, MapReducePhase[] phases) : base("Map/reduce over " + bucket)
		{
			var query = new JsonArray();
			for (int i = 0; i < phases.Length; i++)
				query.Add(phases[i].ToJson(i == phases.Length - 1));
			var job = new JsonObject { ["inputs"] = inputs, ["query"] = query };
			message = new MapRedRequest { Request = Values.Bytes(job.ToJsonString()), ContentType = Values.Bytes(Values.JsonType) };
		}

		internal override void Execute(PooledConnection connection)
		{
			var items = new List<JsonElement>();
			// The first reply answers the sent message and later replies come from ReceiveMore. A
			// failed reply ends the loop with result still null. Each Response is a JSON array
			// whose items are appended, so replies [1] and [3] give the result [1,3].
			for (var reply = connection.atu<MapRedRequest, MapRedResponse>(message); !Failed(reply); reply = connection.ReceiveMore<MapRedResponse>()) {
				if (reply.Value.Response != null)
					items.AddRange(JsonSerializer.Deserialize<List<JsonElement>>(reply.Value.Response));
				if (reply.Value.Done) {
					result = JsonSerializer.Serialize(items);
					return;
				}
			}
		}

		public T GetResult<T>()
		{
			return JsonSerializer.Deserialize<T>(result, Values.JsonOptions);
		}
	}

	public class MapReduceOnKeyListRequest : MapReduceRequest
	{
		/// <summary>
		/// Each key becomes a [bucket, key] pair, so keys k1 and k3 in bucket b give the inputs
		/// [["b","k1"],["b","k3"]].
		/// </summary>
		internal MapReduceOnKeyListRequest(Bucket bucket, IEnumerable<string> keys, MapReducePhase[] phases) : base(bucket, new JsonArray(keys.Select(k => (JsonNode)new JsonArray(bucket.name, k)).ToArray()), phases)
		{
		}
	}

	public class GetKeysRequest : Request
	{
		private readonly ListKeysRequest message;

		internal GetKeysRequest(Bucket bucket) : base("Listing the keys of " + bucket)
		{
			message = new ListKeysRequest { Bucket = Values.Bytes(bucket.name) };
		}

		public List<string> keys { get; private set; }

		/// <summary>
		/// The keys come in several replies, the last one marked done.
		/// </summary>
		internal override void Execute(PooledConnection connection)
		{
			var found = new List<string>();
			// keys stays null until the done reply arrives, so a failure midway leaves no partial
			// list.
			for (var reply = connection.atu<ListKeysRequest, ListKeysResponse>(message); !Failed(reply); reply = connection.ReceiveMore<ListKeysResponse>()) {
				found.AddRange(Values.Texts(reply.Value.Keys));
				if (reply.Value.Done) {
					keys = found;
					return;
				}
			}
		}
	}

	public class GetKeysByIndexRequest : Request
	{
		private readonly IndexRequest message;

		/// <summary>
		/// QType 0 asks for an exact match on Key. The range subclass uses QType 1 with RangeMin
		/// and RangeMax instead.
		/// </summary>
		internal GetKeysByIndexRequest(Bucket bucket, string indexName, string indexValue) : this(bucket, indexName, new IndexRequest { QType = 0, Key = Values.Bytes(indexValue) })
		{
		}

		internal GetKeysByIndexRequest(Bucket bucket, string indexName, IndexRequest query) : base("Index query on " + indexName + " in " + bucket)
		{
			// Bucket and Index are set here on the given query object, so both constructors and
			// the range subclass share them.
			query.Bucket = Values.Bytes(bucket.name);
			query.Index = Values.Bytes(indexName);
			message = query;
		}

		public List<string> keys { get; private set; }

		internal override void Execute(PooledConnection connection)
		{
			var reply = connection.atu<IndexRequest, IndexResponse>(message);
			if (!Failed(reply))
				keys = Values.Texts(reply.Value.Keys);
		}
	}

	public class GetKeysByIndexRangeRequest : GetKeysByIndexRequest
	{
		internal GetKeysByIndexRangeRequest(Bucket bucket, string indexName, string indexValueLow, string indexValueHigh) : base(bucket, indexName, new IndexRequest { QType = 1, RangeMin = Values.Bytes(indexValueLow), RangeMax = Values.Bytes(indexValueHigh) })
		{
		}
	}

	public class GetBucketsRequest : Request
	{
		internal GetBucketsRequest() : base("Listing the buckets")
		{
		}

		public List<string> buckets { get; private set; }

		internal override void Execute(PooledConnection connection)
		{
			var reply = connection.atu<ListBucketsRequest, ListBucketsResponse>(new ListBucketsRequest());
			if (!Failed(reply))
				buckets = Values.Texts(reply.Value.Buckets);
		}
	}

	public class SetBucketPropRequest : Request
	{
		private readonly SetBucketRequest message;

		internal SetBucketPropRequest(Bucket bucket, uint nVal, SiblingsOption allowSiblings) : base("Setting the properties of " + bucket)
		{
			// AllowMult is true only for SiblingsOption.Allow.
			message = new SetBucketRequest { Bucket = Values.Bytes(bucket.name), Props = new BucketProps { NVal = nVal, AllowMult = allowSiblings == SiblingsOption.Allow } };
		}

		internal override void Execute(PooledConnection connection)
		{
			Failed(connection.atu<SetBucketRequest, SetBucketResponse>(message));
		}
	}

	public class GetBucketPropRequest : Request
	{
		private readonly GetBucketRequest message;

		internal GetBucketPropRequest(Bucket bucket) : base("Getting the properties of " + bucket)
		{
			message = new GetBucketRequest { Bucket = Values.Bytes(bucket.name) };
		}

		public uint nVal { get; private set; }

		public SiblingsOption allowSiblings { get; private set; }

		internal override void Execute(PooledConnection connection)
		{
			var reply = connection.atu<GetBucketRequest, GetBucketResponse>(message);
			if (Failed(reply))
				return;
			nVal = reply.Value.Props.NVal;
			allowSiblings = reply.Value.Props.AllowMult ? SiblingsOption.Allow : SiblingsOption.Disallow;
		}
	}
}
