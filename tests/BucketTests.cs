/*
 * Exercises the library end to end against an in-memory RiakServer. One fixture starts the server
 * on a port the OS picks and registers it with Database.AddNode, and every test in the riak
 * collection shares it. Each test makes its own randomly named bucket, since the server's data is
 * shared and would otherwise leak between tests. Done polls isDone for up to ten seconds, and Ok
 * also asserts success, reporting errorString when it fails.
 */
using RiakStub;
using uGameDB;
using Xunit;

// The library's requests block pool threads; run alone, the tests don't starve each other's connects.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public sealed class RiakFixture
{
	/// <summary>
	/// Port 0 lets the OS pick a free port, and Port reads back the one chosen.
	/// </summary>
	public readonly RiakServer server = new RiakServer(0);

	public RiakFixture()
	{
		Database.AddNode("127.0.0.1", server.Port, 4, 5000, 5000);
	}
}

[CollectionDefinition("riak")]
public class RiakCollection : ICollectionFixture<RiakFixture>
{
}

public class Player
{
	public string name;
	public int level;
}

[Collection("riak")]
public class BucketTests
{
	internal static T Done<T>(T request) where T : Request
	{
		Assert.True(SpinWait.SpinUntil(() => request.isDone, 10000));
		return request;
	}

	internal static T Ok<T>(T request) where T : Request
	{
		Assert.True(Done(request).isSuccessful, request.errorString);
		return request;
	}

	static Bucket NewBucket()
	{
		return new Bucket("b" + Guid.NewGuid().ToString("N"));
	}

	[Fact]
	public void GetDecodesValuesAsStored()
	{
		var bucket = NewBucket();
		// Strings and doubles have Bitstream readers, while the Player class goes through JSON.
		Ok(bucket.Set("p", new Player { name = "Ann", level = 3 }, Encoding.Json));
		Ok(bucket.Set("s", "Bob", Encoding.Bitstream));
		Ok(bucket.Set("n", 1.5, Encoding.Bitstream));
		var player = Ok(bucket.Get("p")).GetValue<Player>();
		Assert.Equal(("Ann", 3), (player.name, player.level));
		Assert.Equal("Bob", Ok(bucket.Get("s")).GetValue<string>());
		Assert.Equal(1.5, Ok(bucket.Get("n")).GetValue<double>());
	}

	[Fact]
	public void SetOverwritesAndStoresIndexEntries()
	{
		var bucket = NewBucket();
		Ok(bucket.Set("k", 1, Encoding.Json, new[] { new IndexEntry("color_bin", "red") }));
		Ok(bucket.Set("k", 2, Encoding.Bitstream, new[] { new IndexEntry("color_bin", "blue"), new IndexEntry("size_int", "4") }));
		// The second Set replaces the whole stored content, indexes included, so the old red entry
		// no longer matches.
		Assert.Equal(2, Ok(bucket.Get("k")).GetValue<int>());
		Assert.Empty(Ok(bucket.GetKeysByIndex("color_bin", "red")).keys);
		Assert.Equal(new[] { "k" }, Ok(bucket.GetKeysByIndex("size_int", "4")).keys);
	}

	[Fact]
	public void SetGeneratedKeyGivesTheServersKey()
	{
		var bucket = NewBucket();
		var first = Ok(bucket.SetGeneratedKey("one", Encoding.Json));
		var second = Ok(bucket.SetGeneratedKey("two", Encoding.Json, new IndexEntry[0]));
		Assert.NotEqual(first.key, second.key);
		Assert.Equal("two", Ok(bucket.Get(second.key)).GetValue<string>());
	}

	[Fact]
	public void RemoveDeletesOnlyThatKey()
	{
		var bucket = NewBucket();
		Ok(bucket.Set("a", 1, Encoding.Json));
		Ok(bucket.Set("b", 2, Encoding.Json));
		Ok(bucket.Remove("a"));
		Assert.Equal(new[] { "b" }, Ok(bucket.GetKeys()).keys);
	}

	[Fact]
	public void MapReduceRunsJavaScriptAndErlangPhases()
	{
		var bucket = NewBucket();
		foreach (var (key, color) in new[] { ("a", "red"), ("b", "blue"), ("c", "red") })
			Ok(bucket.Set(key, color, Encoding.Json));
		// Values are stored as JSON text, so JSON.parse gives back the color. The lengths 3, 4 and
		// 3 sum to 10 in the reduce.
		var lengths = Ok(bucket.MapReduce(new JavaScriptMapPhase("function(v) { return [JSON.parse(v.values[0].data).length]; }"),
			new JavaScriptReducePhase("function(vs) { return [vs.reduce(function(a, b) { return a + b; }, 0)]; }")));
		Assert.Equal(new[] { 10 }, lengths.GetResult<int[]>());
		var union = Ok(bucket.MapReduce(new ErlangMapPhase("riak_kv_mapreduce", "map_object_value"), new ErlangReducePhase("riak_kv_mapreduce", "reduce_set_union")));
		// map_object_value returns the raw stored text, so the values keep their JSON quotes, and
		// the union drops the second red.
		Assert.Equal(new[] { "\"blue\"", "\"red\"" }, union.GetResult<string[]>().OrderBy(s => s));
	}

	[Fact]
	public void MapReduceOnKeyListReadsOnlyThoseKeys()
	{
		var bucket = NewBucket();
		for (int i = 1; i <= 3; i++)
			Ok(bucket.Set("k" + i, i, Encoding.Json));
		var request = Ok(bucket.MapReduceOnKeyList(new[] { "k1", "k3" }, new JavaScriptMapPhase("function(v) { return [JSON.parse(v.values[0].data)]; }"),
			new JavaScriptReducePhase("function(vs) { return vs.sort(); }")));
		// Only k1 and k3 are read, so the map yields 1 and 3 and the sorting reduce gives [1,3].
		Assert.Equal(new[] { 1, 3 }, request.GetResult<int[]>());
	}

	[Fact]
	public void GetKeysListsEveryKey()
	{
		var bucket = NewBucket();
		foreach (var key in new[] { "x", "y", "z" })
			Ok(bucket.Set(key, key, Encoding.Json));
		Assert.Equal(new[] { "x", "y", "z" }, Ok(bucket.GetKeys()).keys.OrderBy(k => k));
	}

	[Fact]
	public void GetKeysByIndexFindsExactValuesAndRanges()
	{
		var bucket = NewBucket();
		foreach (var (key, age) in new[] { ("ann", "9"), ("bob", "10"), ("cid", "30") })
			Ok(bucket.Set(key, age, Encoding.Json, new[] { new IndexEntry("age_int", age), new IndexEntry("team_bin", key == "cid" ? "blue" : "red") }));
		Assert.Equal(new[] { "ann", "bob" }, Ok(bucket.GetKeysByIndex("team_bin", "red")).keys.OrderBy(k => k));
		// $bucket with the bucket's own name matches every key.
		Assert.Equal(3, Ok(bucket.GetKeysByIndex("$bucket", bucket.name)).keys.Count);
		// _int values compare as numbers, so 9 lies in 5..20 and 30 does not.
		Assert.Equal(new[] { "ann", "bob" }, Ok(bucket.GetKeysByIndex("age_int", "5", "20")).keys.OrderBy(k => k));
		// $key compares keys in ordinal order: bob and cid lie in b..d, while ann sorts before b.
		Assert.Equal(new[] { "bob", "cid" }, Ok(bucket.GetKeysByIndex("$key", "b", "d")).keys.OrderBy(k => k));
	}

	[Fact]
	public void GetBucketsListsBucketsWithValues()
	{
		Bucket first = NewBucket(), second = NewBucket();
		Ok(first.Set("k", 1, Encoding.Json));
		Ok(second.Set("k", 2, Encoding.Json));
		// Other tests' buckets are listed too, so only membership is checked.
		var buckets = Ok(Bucket.GetBuckets()).buckets;
		Assert.Contains(first.name, buckets);
		Assert.Contains(second.name, buckets);
	}

	[Fact]
	public void BucketPropertiesAreSetAndRead()
	{
		var bucket = NewBucket();
		var defaults = Ok(bucket.GetBucketProp());
		// The defaults come from the server's properties for a new bucket.
		Assert.Equal((3u, SiblingsOption.Disallow), (defaults.nVal, defaults.allowSiblings));
		Ok(bucket.SetBucketProp(5, SiblingsOption.Allow));
		var props = Ok(bucket.GetBucketProp());
		Assert.Equal((5u, SiblingsOption.Allow), (props.nVal, props.allowSiblings));
	}

	[Fact]
	public void CallbacksFireForSuccessAndFailure()
	{
		var bucket = NewBucket();
		var calls = new System.Collections.Concurrent.ConcurrentQueue<string>();
		var done = new CountdownEvent(2);
		OnResponseCallback<GetRequest> success = r => { calls.Enqueue("success " + r.GetValue<int>()); done.Signal(); };
		// The missing key takes the error callback, which already sees isDone as true. The
		// callbacks run on other threads, so the calls are sorted before comparing.
		OnResponseCallback<GetRequest> error = r => { calls.Enqueue("error " + r.isDone); done.Signal(); };
		Ok(bucket.Set("k", 7, Encoding.Json));
		bucket.Get("k", Constants.Replication.Default, success, error);
		bucket.Get("missing", Constants.Replication.Default, success, error);
		Assert.True(done.Wait(10000));
		Assert.Equal(new[] { "error True", "success 7" }, calls.OrderBy(c => c));
	}

	[Fact]
	public void BucketKeyPairIsValueEqual()
	{
		// Pairs with an equal bucket name and key are equal and hash alike, so the duplicate
		// collapses and the set holds two.
		var pairs = new HashSet<BucketKeyPair> { new BucketKeyPair(new Bucket("b"), "k"), new BucketKeyPair(new Bucket("b"), "k"), new BucketKeyPair(new Bucket("b"), "j") };
		Assert.Equal(2, pairs.Count);
		Assert.Contains(new BucketKeyPair(new Bucket("b"), "j"), pairs);
		Assert.DoesNotContain(new BucketKeyPair(new Bucket("c"), "j"), pairs);
	}

	[Fact]
	public void FailuresCarryTheReason()
	{
		var bucket = NewBucket();
		var missing = Done(bucket.Get("nothing"));
		Assert.False(missing.isSuccessful);
		Assert.Contains("nothing", missing.errorString);
		Ok(bucket.Set("k", 1, Encoding.Json));
		// The JavaScript error from the server's engine comes back as the node's message, so
		// errorString names the undefined identifier.
		var broken = Done(bucket.MapReduce(new JavaScriptMapPhase("function(v) { return [undefinedName]; }"), new JavaScriptReducePhase("function(vs) { return vs; }")));
		Assert.False(broken.isSuccessful);
		Assert.Contains("undefinedName", broken.errorString);
	}

	[Fact]
	public void ArgumentRulesThrowAtTheCall()
	{
		var bucket = NewBucket();
		Assert.Throws<ArgumentException>(() => bucket.GetKeysByIndex("$key", "a"));
		Assert.Throws<ArgumentException>(() => bucket.GetKeysByIndex("$bucket", "a", "b"));
		Assert.Throws<ArgumentException>(() => bucket.Set("k", 1, Encoding.None));
		// WriteMode defines only Overwrite, so 1 is not a defined value.
		Assert.Throws<ArgumentException>(() => bucket.Set("k", 1, Encoding.Json, null, (WriteMode)1, 3, 3, null, null));
		// Player has no Bitstream reader, so Values.Put throws while the request is being built,
		// before any thread runs.
		Assert.Throws<ArgumentException>(() => bucket.Set("k", new Player(), Encoding.Bitstream));
	}
}
