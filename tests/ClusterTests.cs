using System.Net;
using System.Net.Sockets;
using RiakStub;
using uGameDB;
using uGameDB.Exceptions;
using Xunit;

[Collection("riak")]
public class ClusterTests
{
	private readonly RiakFixture fixture;

	public ClusterTests(RiakFixture fixture)
	{
		this.fixture = fixture;
	}

	static int OpenSockets()
	{
		return Directory.GetFileSystemEntries("/proc/self/fd").Count(fd => (new FileInfo(fd).LinkTarget ?? "").StartsWith("socket:"));
	}

	[Fact]
	public void DeadNodeIsSkippedAndBackOnceItAnswers()
	{
		var probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		// A refused connect closes its socket: the process's open sockets don't grow.
		int open = OpenSockets();
		for (int i = 0; i < 10; i++)
			Assert.Throws<DatabaseDeadNodeException>(() => new NodeConnection("127.0.0.1", port, IPAddress.Loopback, 2000, 2000).Connect());
		Assert.True(OpenSockets() < open + 5);
		Database.AddNode("127.0.0.1", port, 2, 2000, 2000);
		var bucket = new Bucket("cluster");
		BucketTests.Ok(bucket.Set("k", "v", Encoding.Json));
		for (int i = 0; i < 4; i++)
			Assert.Equal("v", BucketTests.Ok(bucket.Get("k")).GetValue<string>());
		// A node on the dead port serving the same data: a ping marks it up and requests reach it.
		var revived = new RiakServer(port, fixture.server);
		Assert.True(SpinWait.SpinUntil(() => BucketTests.Ok(bucket.Get("k")).isSuccessful && revived.Requests > 0, 10000));
	}
}
