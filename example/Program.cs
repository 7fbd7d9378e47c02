/*
 * Runs the library's basic calls against one node, from the host and port given as arguments.
 * Every call returns a request at once; Wait blocks on it, so each step finishes before the next
 * one starts, and any failure ends Main with the request's error text. Each write carries one
 * index entry, and the later queries depend on those entries.
 */
using System;
using System.Threading;
using uGameDB;

// A game's script in short: stores a player as Json and a score as Bitstream, reads them back,
// lists the keys, sums the scores by map/reduce and removes a key. Arguments: host port.
public class Player
{
	public string name;
	public int level;
}

public static class Program
{
	/// <summary>
	/// Polls isDone every 10 ms on the calling thread and throws with errorString on failure. It
	/// returns the same request object, so results such as GetValue or keys can be read straight
	/// off the call.
	/// </summary>
	static T Wait<T>(T request) where T : Request
	{
		while (!request.isDone)
			Thread.Sleep(10);
		if (!request.isSuccessful)
			throw new Exception(request.errorString);
		return request;
	}

	public static void Main(string[] args)
	{
		// One node with a pool of 4 connections and receive and send timeouts of 5000 ms. A
		// missing argument or a port that is not a number throws here, before any request is made.
		Database.AddNode(args[0], int.Parse(args[1]), 4, 5000, 5000);
		var players = new Bucket("players");
		// The level_int entry with value "7" is what lets the range query below for "5" to "9"
		// return this key.
		Wait(players.Set("alice", new Player { name = "Alice", level = 7 }, Encoding.Json, new[] { new IndexEntry("level_int", "7") }));
		Wait(players.Set("alice-score", 1200, Encoding.Bitstream, new[] { new IndexEntry("kind_bin", "score") }));
		var alice = Wait(players.Get("alice")).GetValue<Player>();
		Console.WriteLine("alice: " + alice.name + ", level " + alice.level);
		Console.WriteLine("alice-score: " + Wait(players.Get("alice-score")).GetValue<int>());
		Console.WriteLine("keys: " + string.Join(", ", Wait(players.GetKeys()).keys));
		Console.WriteLine("levels 5 to 9: " + string.Join(", ", Wait(players.GetKeysByIndex("level_int", "5", "9")).keys));
		// The map phase emits a level only for values stored with a JSON content type, so the
		// Bitstream score 1200 is left out. If alice is the only JSON object in the bucket, the
		// reduce phase returns [7].
		var levels = Wait(players.MapReduce(
			new JavaScriptMapPhase("function(v) { var c = v.values[0]; return c.metadata['content-type'] == 'application/json' ? [JSON.parse(c.data).level] : []; }"),
			new JavaScriptReducePhase("function(values) { var sum = 0; values.forEach(function(x) { sum += x; }); return [sum]; }")));
		Console.WriteLine("sum of levels: " + levels.GetResult<int[]>()[0]);
		Wait(players.Remove("alice-score"));
		Console.WriteLine("removed alice-score; keys: " + string.Join(", ", Wait(players.GetKeys()).keys));
	}
}
