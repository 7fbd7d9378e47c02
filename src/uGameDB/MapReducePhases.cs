using System.Text.Json.Nodes;

namespace uGameDB
{
	/// <summary>
	/// One phase of a map/reduce job, as the job's JSON names it: {"map": {...}} or {"reduce": {...}}.
	/// </summary>
	public abstract class MapReducePhase
	{
		private readonly string kind;
		private readonly JsonObject spec;

		internal MapReducePhase(string kind, JsonObject spec)
		{
			this.kind = kind;
			this.spec = spec;
		}

		internal JsonObject ToJson(bool keep)
		{
			var phase = (JsonObject)spec.DeepClone();
			phase["keep"] = keep;
			return new JsonObject { [kind] = phase };
		}

		internal static JsonObject JavaScript(string source)
		{
			return new JsonObject { ["language"] = "javascript", ["source"] = source };
		}

		internal static JsonObject Erlang(string module, string function)
		{
			return new JsonObject { ["language"] = "erlang", ["module"] = module, ["function"] = function };
		}
	}

	public abstract class MapPhase : MapReducePhase
	{
		internal MapPhase(JsonObject spec) : base("map", spec)
		{
		}
	}

	public abstract class ReducePhase : MapReducePhase
	{
		internal ReducePhase(JsonObject spec) : base("reduce", spec)
		{
		}
	}

	/// <summary>
	/// source is a JavaScript function(value, keyData, arg) returning an array.
	/// </summary>
	public class JavaScriptMapPhase : MapPhase
	{
		public JavaScriptMapPhase(string source) : base(JavaScript(source))
		{
		}
	}

	/// <summary>
	/// source is a JavaScript function(values, arg) returning an array.
	/// </summary>
	public class JavaScriptReducePhase : ReducePhase
	{
		public JavaScriptReducePhase(string source) : base(JavaScript(source))
		{
		}
	}

	public class ErlangMapPhase : MapPhase
	{
		public ErlangMapPhase(string module, string function) : base(Erlang(module, function))
		{
		}
	}

	public class ErlangReducePhase : ReducePhase
	{
		public ErlangReducePhase(string module, string function) : base(Erlang(module, function))
		{
		}
	}
}
