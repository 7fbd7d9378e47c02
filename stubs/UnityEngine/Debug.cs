// Stand-in for the Unity engine: only UnityEngine.Debug, which the library logs through, writing
// to the console instead of Unity's log.
namespace UnityEngine
{
	public static class Debug
	{
		public static void Log(object message) { System.Console.WriteLine(message); }
		public static void LogWarning(object message) { System.Console.WriteLine("Warning: " + message); }
		public static void LogError(object message) { System.Console.Error.WriteLine("Error: " + message); }
	}
}
