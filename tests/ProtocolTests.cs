using System.Net;
using System.Net.Sockets;
using uGameDB.Exceptions;
using Xunit;

public class ProtocolTests
{
	static byte[] Write<T>(T message)
	{
		var stream = new MemoryStream();
		Serializer.avx(stream, message);
		return stream.ToArray();
	}

	[Fact]
	public void SerializerWritesProtocolBuffersBytes()
	{
		var get = new GetObjectRequest { Bucket = "b"u8.ToArray(), Key = "k"u8.ToArray(), R = 3 };
		Assert.Equal(new byte[] { 0x0A, 1, (byte)'b', 0x12, 1, (byte)'k', 0x18, 3 }, Write(get));
		// An optional field equal to its default is left out; the required qtype 0 is still written.
		var index = new IndexRequest { Bucket = "b"u8.ToArray(), Index = "i"u8.ToArray(), QType = 0, Key = "v"u8.ToArray() };
		Assert.Equal(new byte[] { 0x0A, 1, (byte)'b', 0x12, 1, (byte)'i', 0x18, 0, 0x22, 1, (byte)'v' }, Write(index));
		Assert.Empty(Write(new MapRedResponse { Done = false }));
	}

	[Fact]
	public void SerializerReadsNestedAndSkipsUnknownFields()
	{
		// Unknown fields 7..11 of every wire type (varint, fixed64, bytes, group, fixed32) come before
		// the known content field of RpbGetResp.
		byte[] bytes = {
			0x38, 0x96, 0x01, 0x41, 1, 2, 3, 4, 5, 6, 7, 8, 0x4A, 2, 9, 9, 0x53, 0x08, 1, 0x54, 0x5D, 1, 2, 3, 4,
			0x0A, 0x08, 0x0A, 2, (byte)'h', (byte)'i', 0x52, 2, 0x0A, 0
		};
		var reply = Serializer.avf<GetObjectResponse>(new MemoryStream(bytes));
		var content = Assert.Single(reply.Content);
		Assert.Equal("hi"u8.ToArray(), content.Value);
		Assert.Equal(new byte[0], Assert.Single(content.Indexes).Key);
	}

	/// <summary>
	/// Sends a ping through NodeConnection to a listener that answers with the given bytes.
	/// </summary>
	static Result<PingResponse> Ping(params byte[] reply)
	{
		var listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		// A thread of its own, so that a busy thread pool can't hold the answer back.
		var server = new Thread(() => {
			using var client = listener.AcceptTcpClient();
			var stream = client.GetStream();
			stream.ReadExactly(new byte[5]);
			stream.Write(reply);
		});
		server.Start();
		try {
			var connection = new NodeConnection("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port, IPAddress.Loopback, 2000, 2000);
			connection.SendMessage(new PingRequest());
			return connection.ReceiveMessage<PingResponse>();
		} finally {
			server.Join();
			listener.Stop();
		}
	}

	[Fact]
	public void NodeConnectionReadsRepliesAndRejectsBadOnes()
	{
		Assert.True(Ping(0, 0, 0, 1, 2).bao());
		var error = Ping(0, 0, 0, 9, 0, 0x0A, 4, (byte)'b', (byte)'o', (byte)'o', (byte)'m', 0x10, 7);
		Assert.False(error.bao());
		Assert.Equal("7: boom", error.Message);
		Assert.Throws<DatabaseWrongMessageTypeException>(() => Ping(0, 0, 0, 1, 10));
		Assert.Throws<DatabaseUnknownMessageException>(() => Ping(0, 0, 0, 1, 99));
		Assert.Throws<DatabaseUnknownException>(() => Ping(0, 0, 0, 0, 2));
		Assert.Throws<DatabaseConnectionClosedException>(() => Ping());
	}
}
