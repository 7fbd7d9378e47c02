/*
 * A Bucket is a named handle that turns key-value, index, map-reduce and bucket-property calls
 * into request objects. It does this by checking arguments and passing them, together with itself,
 * to the shared Database.requestRouter. Its only state is its name, so separate instances with the
 * same name are interchangeable as far as this class is concerned. Each operation has a full form
 * that takes replication values and success and error callbacks. Shorter forms fill in
 * DefaultReplication, WriteMode.Overwrite, Encoding.Json or null callbacks. Obsolete overloads
 * forward to the full form so its checks still run, while the other short forms repeat the
 * argument checks themselves before calling the router directly.
 */
using System;

namespace uGameDB
{
	public class Bucket
	{
		/// <summary>
		/// The replication value that short overloads use for r, w, dw and rw. Because it is a
		/// const, its value is compiled in from Constants.Replication.Default.
		/// </summary>
		private const uint DefaultReplication = Constants.Replication.Default;

		/// <summary>
		/// Set only in the constructor and never reassigned in this class, so ToString, and with it
		/// BucketKeyPair equality, stays fixed for the life of the instance.
		/// </summary>
		private string name_;

		/// <summary>
		/// Rejects null so that name and ToString always have a value; an empty string is accepted.
		/// </summary>
		public Bucket(string name)
		{
			if (name == null) {
				throw new ArgumentNullException("name");
			}
			name_ = name;
		}

		public string name { get { return name_; } }

		/// <summary>
		/// Only the key is checked here. r and both callbacks pass to the router unchanged, so null
		/// callbacks and any r, including zero, are left to the router.
		/// </summary>
		public GetRequest Get(string key, uint r, OnResponseCallback<GetRequest> onSuccessCallback, OnResponseCallback<GetRequest> onErrorCallback)
		{
			if (key == null)
				throw new ArgumentNullException("key");
            return Database.requestRouter.Get(this, key, r, onSuccessCallback, onErrorCallback);
		}
		
		/// <summary>
		/// Forwards with DefaultReplication so that the full overload's null-key check still runs.
		/// </summary>
		[Obsolete("Use Get(key, Constants.Replication.Default, onSuccessCallback, onErrorCallback) instead.")]
		public GetRequest Get(string key, OnResponseCallback<GetRequest> onSuccessCallback, OnResponseCallback<GetRequest> onErrorCallback)
		{
			return Get(key, DefaultReplication, onSuccessCallback, onErrorCallback);
		}
		
		/// <summary>
		/// Same as the overload above but with no error callback.
		/// </summary>
		[Obsolete("Use Get(key, Constants.Replication.Default, onSuccessCallback, null) instead.")]
		public GetRequest Get(string key, OnResponseCallback<GetRequest> onSuccessCallback)
		{
			return Get(key, DefaultReplication, onSuccessCallback, null);
		}

		/// <summary>
		/// Calls the router directly rather than through the full overload, so it repeats the
		/// null-key check and passes DefaultReplication and two null callbacks.
		/// </summary>
		public GetRequest Get(string key)
		{
			if (key == null)
				throw new ArgumentNullException("key");
			return Database.requestRouter.Get(this, key, DefaultReplication, null, null);
		}

		/// <summary>
		/// Checks run in the order key, encoding, writeMode, so a call with a null key and
		/// Encoding.None reports the key. Any WriteMode other than Overwrite is rejected before the
		/// router is reached. indexes may be null here, unlike in the four-argument overload, and
		/// value is not checked, so it may be null for reference types.
		/// </summary>
		public SetRequest<TValue> Set<TValue>(string key, TValue value, Encoding encoding, System.Collections.Generic.IEnumerable<IndexEntry> indexes, WriteMode writeMode, uint w, uint dw, OnResponseCallback<SetRequest<TValue>> onSuccessCallback, OnResponseCallback<SetRequest<TValue>> onErrorCallback)
		{
			if (key == null)
				throw new ArgumentNullException("key");
			if (encoding == Encoding.None)
				throw new ArgumentException("Allowed values are Encoding.Json and Encoding.Bitstream.", "encoding");
            if (writeMode != WriteMode.Overwrite)
            {
                throw new ArgumentException("Currently, WriteMode.Overwrite is th only supported write mode.", "writeMode");
            }
			return Database.requestRouter.Set(this, key, value, encoding, indexes, writeMode, w, dw,  onSuccessCallback, onErrorCallback);
		}
		
		/// <summary>
		/// Forwards with null indexes, which the full overload accepts.
		/// </summary>
		[Obsolete("Use Set(key, value, encoding, null, writeMode, w, dw, onSuccessCallback, onErrorCallback) instead.")]
		public SetRequest<TValue> Set<TValue>(string key, TValue value, Encoding encoding, WriteMode writeMode, uint w, uint dw, OnResponseCallback<SetRequest<TValue>> onSuccessCallback, OnResponseCallback<SetRequest<TValue>> onErrorCallback)
		{
			return Set(key, value, encoding, null, writeMode, w, dw, onSuccessCallback, onErrorCallback);
		}
		
		/// <summary>
		/// Fills in Encoding.Json and Overwrite, and uses DefaultReplication for both w and dw.
		/// </summary>
		[Obsolete("Use Set(key, value, Encoding.Json, null, Constants.WriteMode.Default, Constants.Replication.Default, Constants.Replication.Default, onSuccessCallback, onErrorCallback) instead.")]
		public SetRequest<TValue> Set<TValue>(string key, TValue value, OnResponseCallback<SetRequest<TValue>> onSuccessCallback, OnResponseCallback<SetRequest<TValue>> onErrorCallback)
		{
			return Set(key, value, Encoding.Json, null, WriteMode.Overwrite, DefaultReplication, DefaultReplication, onSuccessCallback, onErrorCallback);
		}
		
		[Obsolete("Use Set(key, value, Encoding.Json, null, Constants.WriteMode.Default, Constants.Replication.Default, Constants.Replication.Default, onSuccessCallback, null) instead.")]
		public SetRequest<TValue> Set<TValue>(string key, TValue value, OnResponseCallback<SetRequest<TValue>> onSuccessCallback)
		{
			return Set(key, value, Encoding.Json, null, WriteMode.Overwrite, DefaultReplication, DefaultReplication, onSuccessCallback, null);
		}
		
		/// <summary>
		/// Resolves to the three-argument overload, so the value is written as JSON with default
		/// replication, no indexes and no callbacks.
		/// </summary>
		[Obsolete("Use Set(key, value, Encoding.Json) instead.")]
		public SetRequest<TValue> Set<TValue>(string key, TValue value)
		{
			return Set(key, value, Encoding.Json);
		}
		
		/// <summary>
		/// Keeps the caller's encoding but otherwise uses the same defaults as the overloads above,
		/// so Encoding.None is still rejected by the full overload.
		/// </summary>
		[Obsolete("Use Set(key, value, encoding, null, Constants.WriteMode.Default, Constants.Replication.Default, Constants.Replication.Default, onSuccessCallback, onErrorCallback) instead.")]
		public SetRequest<TValue> Set<TValue>(string key, TValue value, Encoding encoding, OnResponseCallback<SetRequest<TValue>> onSuccessCallback, OnResponseCallback<SetRequest<TValue>> onErrorCallback)
		{
			return Set(key, value, encoding, null, WriteMode.Overwrite, DefaultReplication, DefaultReplication, onSuccessCallback, onErrorCallback);
		}
		
		[Obsolete("Use Set(key, value, encoding, null, Constants.WriteMode.Default, Constants.Replication.Default, Constants.Replication.Default, onSuccessCallback, null) instead.")]
		public SetRequest<TValue> Set<TValue>(string key, TValue value, Encoding encoding, OnResponseCallback<SetRequest<TValue>> onSuccessCallback)
		{
			return Set(key, value, encoding, null, WriteMode.Overwrite, DefaultReplication, DefaultReplication, onSuccessCallback, null);
		}
		
		/// <summary>
		/// Writes with Overwrite and no indexes. It needs no writeMode check because it never takes
		/// one, but it repeats the key and encoding checks because it calls the router directly.
		/// </summary>
		public SetRequest<TValue> Set<TValue>(string key, TValue value, Encoding encoding)
		{
			if (key == null)
				throw new ArgumentNullException("key");
			if (encoding == Encoding.None)
				throw new ArgumentException("Allowed values are Encoding.Json and Encoding.Bitstream.", "encoding");
			return Database.requestRouter.Set(this, key, value, encoding, null, WriteMode.Overwrite, DefaultReplication, DefaultReplication, null, null);
		}
		
		/// <summary>
		/// Unlike the full overload, this one rejects a null indexes sequence; an empty sequence
		/// passes the check.
		/// </summary>
		public SetRequest<TValue> Set<TValue>(string key, TValue value, Encoding encoding, System.Collections.Generic.IEnumerable<IndexEntry> indexes)
		{
			if (key == null)
				throw new ArgumentNullException("key");
			if (encoding == Encoding.None)
				throw new ArgumentException("Allowed values are Encoding.Json and Encoding.Bitstream.", "encoding");
			if (indexes == null)
				throw new ArgumentNullException("indexes");
			return Database.requestRouter.Set(this, key, value, encoding, indexes, WriteMode.Overwrite, DefaultReplication, DefaultReplication, null, null);
		}


		/// <summary>
		/// No key is taken, so only the encoding is checked. indexes, w, dw and callbacks go to the
		/// router as given, and null indexes are allowed here. Unlike Set, there is no WriteMode
		/// parameter.
		/// </summary>
		public SetGeneratedKeyRequest<TValue> SetGeneratedKey<TValue>(TValue value, Encoding encoding, System.Collections.Generic.IEnumerable<IndexEntry> indexes, uint w, uint dw, OnResponseCallback<SetGeneratedKeyRequest<TValue>> onSuccessCallback, OnResponseCallback<SetGeneratedKeyRequest<TValue>> onErrorCallback)
		{
			if (encoding == Encoding.None)
				throw new ArgumentException("Allowed values are Encoding.Json and Encoding.Bitstream.", "encoding");
			return Database.requestRouter.SetGeneratedKey(this, value, encoding, indexes, w, dw, onSuccessCallback, onErrorCallback);
		}
		
		/// <summary>
		/// Forwards with null indexes so that the full overload's encoding check applies.
		/// </summary>
		[Obsolete("Use SetGeneratedKey(key, value, encoding, null, w, dw, onSuccessCallback, onErrorCallback) instead.")]
		public SetGeneratedKeyRequest<TValue> SetGeneratedKey<TValue>(TValue value, Encoding encoding, uint w, uint dw, OnResponseCallback<SetGeneratedKeyRequest<TValue>> onSuccessCallback, OnResponseCallback<SetGeneratedKeyRequest<TValue>> onErrorCallback)
		{
			return SetGeneratedKey<TValue>(value, encoding, null, w, dw, onSuccessCallback, onErrorCallback);
		}
		
		/// <summary>
		/// Checks the encoding itself and calls the router with default replication for w and dw,
		/// no indexes and no callbacks.
		/// </summary>
		public SetGeneratedKeyRequest<TValue> SetGeneratedKey<TValue>(TValue value, Encoding encoding)
		{
			if (encoding == Encoding.None)
				throw new ArgumentException("Allowed values are Encoding.Json and Encoding.Bitstream.", "encoding");
			return Database.requestRouter.SetGeneratedKey(this, value, encoding, null, DefaultReplication, DefaultReplication, null, null);
		}

		/// <summary>
		/// Rejects null indexes, which matches the four-argument Set overload.
		/// </summary>
		public SetGeneratedKeyRequest<TValue> SetGeneratedKey<TValue>(TValue value, Encoding encoding, System.Collections.Generic.IEnumerable<IndexEntry> indexes)
		{
			if (encoding == Encoding.None)
				throw new ArgumentException("Allowed values are Encoding.Json and Encoding.Bitstream.", "encoding");
			if (indexes == null)
				throw new ArgumentNullException("indexes");
			return Database.requestRouter.SetGeneratedKey(this, value, encoding, indexes, DefaultReplication, DefaultReplication, null, null);
		}

		/// <summary>
		/// rw is passed to the router unchanged alongside the key; only the key is checked.
		/// </summary>
		public RemoveRequest Remove(string key, uint rw, OnResponseCallback<RemoveRequest> onSuccessCallback, OnResponseCallback<RemoveRequest> onErrorCallback)
		{
			if (key == null)
				throw new ArgumentNullException("key");
			return Database.requestRouter.Remove(this, key, rw, onSuccessCallback, onErrorCallback);
		}
		
		/// <summary>
		/// Forwards with DefaultReplication so that the full overload's key check runs.
		/// </summary>
		[Obsolete("Use Remove(key, Constants.Replication.Default, onSuccessCallback, onErrorCallback) instead.")]
		public RemoveRequest Remove(string key, OnResponseCallback<RemoveRequest> onSuccessCallback, OnResponseCallback<RemoveRequest> onErrorCallback)
		{
			return Remove(key, DefaultReplication, onSuccessCallback, onErrorCallback);
		}
		
		[Obsolete("Use Remove(key, Constants.Replication.Default, onSuccessCallback, null) instead.")]
		public RemoveRequest Remove(string key, OnResponseCallback<RemoveRequest> onSuccessCallback)
		{
			return Remove(key, DefaultReplication, onSuccessCallback, null);
		}
		
		/// <summary>
		/// Repeats the key check because it calls the router directly with DefaultReplication and
		/// no callbacks.
		/// </summary>
		public RemoveRequest Remove(string key)
		{
			if (key == null)
				throw new ArgumentNullException("key");
			return Database.requestRouter.Remove(this, key, DefaultReplication, null, null);
		}
		
		/// <summary>
		/// Packs the two phases into an array in map-then-reduce order, and that array is the phase
		/// list the router receives. Both phases must be non-null, and the map phase is checked
		/// first. Callbacks may be null.
		/// </summary>
		public MapReduceRequest MapReduce(JavaScriptMapPhase javaScriptMapPhase, JavaScriptReducePhase javaScriptReducePhase, OnResponseCallback<MapReduceRequest> onSuccessCallback, OnResponseCallback<MapReduceRequest> onErrorCallback)
		{
			if (javaScriptMapPhase == null)
				throw new ArgumentNullException("javaScriptMapPhase");
			if (javaScriptReducePhase == null)
				throw new ArgumentNullException("javaScriptReducePhase");
			return Database.requestRouter.MapReduce(this, new MapReducePhase[] { javaScriptMapPhase, javaScriptReducePhase }, onSuccessCallback, onErrorCallback);
		}
		
		/// <summary>
		/// The explicit casts throw InvalidCastException when a phase is not the JavaScript kind. A
		/// null phase passes the cast and is then rejected by the null checks of the target
		/// overload.
		/// </summary>
		[Obsolete("Use MapReduce(mapPhase, reducePhase, onSuccessCallback, null) instead.")]
		public MapReduceRequest MapReduce(MapPhase mapPhase, ReducePhase reducePhase, OnResponseCallback<MapReduceRequest> onSuccessCallback)
		{
			return MapReduce((JavaScriptMapPhase)mapPhase, (JavaScriptReducePhase)reducePhase, onSuccessCallback, null);
		}
		
		/// <summary>
		/// Builds the same two-element phase array as above and passes no callbacks.
		/// </summary>
		public MapReduceRequest MapReduce(JavaScriptMapPhase javaScriptMapPhase, JavaScriptReducePhase javaScriptReducePhase)
		{
			if (javaScriptMapPhase == null)
				throw new ArgumentNullException("javaScriptMapPhase");
			if (javaScriptReducePhase == null)
				throw new ArgumentNullException("javaScriptReducePhase");
			return Database.requestRouter.MapReduce(this, new MapReducePhase[] { javaScriptMapPhase, javaScriptReducePhase }, null, null);
		}

        
		/// <summary>
		/// The Erlang counterpart. The phase types pick the overload at compile time, and the array
		/// still holds the map phase first and the reduce phase second.
		/// </summary>
		public MapReduceRequest MapReduce(ErlangMapPhase erlangMapPhase, ErlangReducePhase erlangReducePhase, OnResponseCallback<MapReduceRequest> onSuccessCallback, OnResponseCallback<MapReduceRequest> onErrorCallback)
		{
			if (erlangMapPhase == null)
				throw new ArgumentNullException("erlangMapPhase");
			if (erlangReducePhase == null)
				throw new ArgumentNullException("erlangReducePhase");
            return Database.requestRouter.MapReduce(this, new MapReducePhase[] { erlangMapPhase, erlangReducePhase }, onSuccessCallback, onErrorCallback);
		}

		/// <summary>
		/// Same checks and array as above, with no callbacks.
		/// </summary>
		public MapReduceRequest MapReduce(ErlangMapPhase erlangMapPhase, ErlangReducePhase erlangReducePhase)
		{
			if (erlangMapPhase == null)
				throw new ArgumentNullException("erlangMapPhase");
			if (erlangReducePhase == null)
				throw new ArgumentNullException("erlangReducePhase");
            return Database.requestRouter.MapReduce(this, new MapReducePhase[] { erlangMapPhase, erlangReducePhase }, null, null);
		}

        
		/// <summary>
		/// Like MapReduce but limited to the given keys. keys is checked before the phases and is
		/// passed to the router as the same enumerable, so it is not enumerated here and an empty
		/// sequence is not rejected.
		/// </summary>
		public MapReduceOnKeyListRequest MapReduceOnKeyList(System.Collections.Generic.IEnumerable<string> keys, JavaScriptMapPhase javaScriptMapPhase, JavaScriptReducePhase javaScriptReducePhase, OnResponseCallback<MapReduceOnKeyListRequest> onSuccessCallback, OnResponseCallback<MapReduceOnKeyListRequest> onErrorCallback)
		{
			if (keys == null)
				throw new ArgumentNullException("keys");
			if (javaScriptMapPhase == null)
				throw new ArgumentNullException("javaScriptMapPhase");
			if (javaScriptReducePhase == null)
				throw new ArgumentNullException("javaScriptReducePhase");
			return Database.requestRouter.MapReduceOnKeyList(this, keys, new MapReducePhase[] { javaScriptMapPhase, javaScriptReducePhase }, onSuccessCallback, onErrorCallback);
		}
		
		/// <summary>
		/// Same checks and phase order as above, with no callbacks.
		/// </summary>
		public MapReduceOnKeyListRequest MapReduceOnKeyList(System.Collections.Generic.IEnumerable<string> keys, JavaScriptMapPhase javaScriptMapPhase, JavaScriptReducePhase javaScriptReducePhase)
		{
			if (keys == null)
				throw new ArgumentNullException("keys");
			if (javaScriptMapPhase == null)
				throw new ArgumentNullException("javaScriptMapPhase");
			if (javaScriptReducePhase == null)
				throw new ArgumentNullException("javaScriptReducePhase");
			return Database.requestRouter.MapReduceOnKeyList(this, keys, new MapReducePhase[] { javaScriptMapPhase, javaScriptReducePhase }, null, null);
		}

        
		/// <summary>
		/// Erlang form of the key-list request; keys is checked first, then the map phase, then the
		/// reduce phase.
		/// </summary>
		public MapReduceOnKeyListRequest MapReduceOnKeyList(System.Collections.Generic.IEnumerable<string> keys, ErlangMapPhase erlangMapPhase, ErlangReducePhase erlangReducePhase, OnResponseCallback<MapReduceOnKeyListRequest> onSuccessCallback, OnResponseCallback<MapReduceOnKeyListRequest> onErrorCallback)
		{
			if (keys == null)
				throw new ArgumentNullException("keys");
			if (erlangMapPhase == null)
				throw new ArgumentNullException("erlangMapPhase");
			if (erlangReducePhase == null)
				throw new ArgumentNullException("erlangReducePhase");
			return Database.requestRouter.MapReduceOnKeyList(this, keys, new MapReducePhase[] { erlangMapPhase, erlangReducePhase }, onSuccessCallback, onErrorCallback);
		}

		/// <summary>
		/// Same as above with no callbacks.
		/// </summary>
		public MapReduceOnKeyListRequest MapReduceOnKeyList(System.Collections.Generic.IEnumerable<string> keys, ErlangMapPhase erlangMapPhase, ErlangReducePhase erlangReducePhase)
		{
			if (keys == null)
				throw new ArgumentNullException("keys");
			if (erlangMapPhase == null)
				throw new ArgumentNullException("erlangMapPhase");
			if (erlangReducePhase == null)
				throw new ArgumentNullException("erlangReducePhase");
			return Database.requestRouter.MapReduceOnKeyList(this, keys, new MapReducePhase[] { erlangMapPhase, erlangReducePhase }, null, null);
		}


		/// <summary>
		/// Has no arguments to check; both callbacks may be null.
		/// </summary>
		public GetKeysRequest GetKeys(OnResponseCallback<GetKeysRequest> onSuccessCallback, OnResponseCallback<GetKeysRequest> onErrorCallback)
		{
			return Database.requestRouter.GetKeys(this, onSuccessCallback, onErrorCallback);
		}

		/// <summary>
		/// Forwards with no error callback.
		/// </summary>
		[Obsolete("Use GetKeys(onSuccessCallback, null) instead.")]
		public GetKeysRequest GetKeys(OnResponseCallback<GetKeysRequest> onSuccessCallback)
		{
			return GetKeys(onSuccessCallback, null);
		}
		/// <summary>
		/// Calls the router directly with no callbacks.
		/// </summary>
		public GetKeysRequest GetKeys()
		{
			return Database.requestRouter.GetKeys(this, null, null);
		}

		/// <summary>
		/// Exact-match index lookup. The name $key is refused here because an exact primary-key
		/// match is a plain Get. The comparison uses ==, so it is ordinal and case-sensitive, and
		/// an empty indexName or indexValue still passes.
		/// </summary>
		public GetKeysByIndexRequest GetKeysByIndex(string indexName, string indexValue)
		{
			if (indexName == null)
				throw new ArgumentNullException("indexName");
			if (indexValue == null)
				throw new ArgumentNullException("indexValue");
			if (indexName == "$key")
				throw new ArgumentException("$key is only possible with range requests (use normal Get on primary key)", "indexName");
			return Database.requestRouter.GetKeysByIndex(this, indexName, indexValue, null, null);
		}
        /// <summary>
        /// Same checks as the overload above, with callbacks added. Keep the two in step when the
        /// rules change.
        /// </summary>
        public GetKeysByIndexRequest GetKeysByIndex(string indexName, string indexValue, OnResponseCallback<GetKeysByIndexRequest> onSuccessCallback, OnResponseCallback<GetKeysByIndexRequest> onErrorCallback)
		{
			if (indexName == null)
				throw new ArgumentNullException("indexName");
			if (indexValue == null)
				throw new ArgumentNullException("indexValue");
			if (indexName == "$key")
				throw new ArgumentException("$key is only possible with range requests (otherwise, use normal Get on primary key)", "indexName");
            return Database.requestRouter.GetKeysByIndex(this, indexName, indexValue, onSuccessCallback, onErrorCallback);
		}
		
		/// <summary>
		/// Passing three strings selects this range overload, which returns a
		/// GetKeysByIndexRangeRequest. Here $bucket is refused instead of $key, so $key ranges over
		/// primary keys are allowed. Low and high are passed in that order without being compared.
		/// </summary>
		public GetKeysByIndexRangeRequest GetKeysByIndex(string indexName, string indexValueLow, string indexValueHigh)
		{
			if (indexName == null)
				throw new ArgumentNullException("indexName");
			if (indexValueLow == null)
				throw new ArgumentNullException("indexValueLow");
			if (indexValueHigh == null)
				throw new ArgumentNullException("indexValueHigh");
			if (indexName == "$bucket")
				throw new ArgumentException("$bucket is only possible with GetKeysbyIndex(indexName, indexValue)", "indexName");
			return Database.requestRouter.GetKeysByIndex(this, indexName, indexValueLow, indexValueHigh, null, null);
		}

		/// <summary>
		/// Same checks as the range overload above, with callbacks added.
		/// </summary>
		public GetKeysByIndexRangeRequest GetKeysByIndex(string indexName, string indexValueLow, string indexValueHigh, OnResponseCallback<GetKeysByIndexRangeRequest> onSuccessCallback, OnResponseCallback<GetKeysByIndexRangeRequest> onErrorCallback)
		{
			if (indexName == null)
				throw new ArgumentNullException("indexName");
			if (indexValueLow == null)
				throw new ArgumentNullException("indexValueLow");
			if (indexValueHigh == null)
				throw new ArgumentNullException("indexValueHigh");
			if (indexName == "$bucket")
				throw new ArgumentException("$bucket is only possible with GetKeysbyIndex(indexName, indexValue)", "indexName");
			return Database.requestRouter.GetKeysByIndex(this, indexName, indexValueLow, indexValueHigh, onSuccessCallback, onErrorCallback);
		}

		/// <summary>
		/// Static because listing buckets needs no Bucket instance; the router is called without
		/// this.
		/// </summary>
		public static GetBucketsRequest GetBuckets(OnResponseCallback<GetBucketsRequest> onSuccessCallback, OnResponseCallback<GetBucketsRequest> onErrorCallback)
		{
			return Database.requestRouter.GetBuckets(onSuccessCallback, onErrorCallback);
		}

		/// <summary>
		/// Forwards with no error callback.
		/// </summary>
		[Obsolete("Use GetBuckets(onSuccessCallback, null) instead.")]
		public static GetBucketsRequest GetBuckets(OnResponseCallback<GetBucketsRequest> onSuccessCallback)
		{
			return GetBuckets(onSuccessCallback, null);
		}
		
		/// <summary>
		/// Calls the router directly with no callbacks.
		/// </summary>
		public static GetBucketsRequest GetBuckets()
		{
			return Database.requestRouter.GetBuckets(null, null);
		}
		
		/// <summary>
		/// nVal and allowSiblings go to the router unchecked, so a zero nVal is not rejected here.
		/// </summary>
		public SetBucketPropRequest SetBucketProp(uint nVal, SiblingsOption allowSiblings, OnResponseCallback<SetBucketPropRequest> onSuccessCallback, OnResponseCallback<SetBucketPropRequest> onErrorCallback)
		{
			return Database.requestRouter.SetBucketProp(this, nVal, allowSiblings, onSuccessCallback, onErrorCallback);
		}
		
		public SetBucketPropRequest SetBucketProp(uint nVal, SiblingsOption allowSiblings)
		{
			return Database.requestRouter.SetBucketProp(this, nVal, allowSiblings, null, null);
		}

		/// <summary>
		/// Asks the router for this bucket's properties; there are no arguments to check.
		/// </summary>
		public GetBucketPropRequest GetBucketProp(OnResponseCallback<GetBucketPropRequest> onSuccessCallback, OnResponseCallback<GetBucketPropRequest> onErrorCallback)
		{
			return Database.requestRouter.GetBucketProp(this, onSuccessCallback, onErrorCallback);
		}
		
		public GetBucketPropRequest GetBucketProp()
		{
			return Database.requestRouter.GetBucketProp(this, null, null);
		}

		/// <summary>
		/// Uses the runtime type name, so a bucket named "players" gives Bucket{Name: players}.
		/// BucketKeyPair compares and hashes this string, so changing its format changes pair
		/// equality.
		/// </summary>
		public override string ToString()
		{
			return GetType().Name + "{Name: " + name + "}";
		}
	}
}
