using System.Net;

namespace uGameDB
{
	/// <summary>
	/// The start of every script's use: AddNode once for each node, then Bucket calls.
	/// </summary>
	public static class Database
	{
		private static readonly object sync = new object();
		private static readonly ClusterConfig config = new ClusterConfig();
		private static NodeMonitor monitor;

		internal static RequestRouter requestRouter { get; private set; }

		/// <summary>
		/// Adds a node and starts a new monitor and router over all nodes added so far; the previous
		/// monitor is stopped. Timeouts are in milliseconds.
		/// </summary>
		public static void AddNode(string host, int port, int connections, int receiveTimeout, int sendTimeout)
		{
			lock (sync) {
				config.Add(new NodeDescriptor(host, port, connections, receiveTimeout, sendTimeout));
				if (monitor != null)
					monitor.Stop();
				monitor = new NodeMonitor(config, IPAddress.Any);
				requestRouter = new RequestRouter(monitor);
			}
		}
	}
}
