/*
 * Frames typed messages over one TCP connection to a database node. Each frame is a 4-byte
 * big-endian length, then a one-byte message code, then the serialized body; the length counts the
 * code byte plus the body. Codes come from each type's position in a static table, and both
 * directions are looked up through it. NodeConnection opens its socket lazily on first use and
 * keeps it until Disconnect. NodeMonitor builds the cluster's nodes, pings them from a thread-pool
 * loop and hands out nodes and connections round-robin.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using uGameDB.Exceptions;

sealed class NodeConnection {
	private readonly string host;
	private readonly int port;
	private readonly int receiveTimeout;
	private readonly int sendTimeout;
	private readonly IPAddress bindAddress;
	private static readonly Dictionary<MessageCode, Type> typesByCode;
	private static readonly Dictionary<Type, MessageCode> codesByType;
	private Socket socket;
	private readonly byte[] drainBuffer = new byte[64];

	/// <summary>
	/// Each type's code is its index in this array, so reordering or inserting entries changes the
	/// wire codes. ErrorResponse gets code 0, which ReceiveMessage relies on.
	/// </summary>
	static NodeConnection() {
		Type[] messageTypes = {
			typeof(ErrorResponse),
			typeof(PingRequest),
			typeof(PingResponse),
			typeof(GetClientIdRequest),
			typeof(GetClientIdResponse),
			typeof(SetClientIdRequest),
			typeof(SetClientIdResponse),
			typeof(GetServerInfoRequest),
			typeof(GetServerInfoResponse),
			typeof(GetObjectRequest),
			typeof(GetObjectResponse),
			typeof(PutRequest),
			typeof(PutResponse),
			typeof(DeleteRequest),
			typeof(DeleteResponse),
			typeof(ListBucketsRequest),
			typeof(ListBucketsResponse),
			typeof(ListKeysRequest),
			typeof(ListKeysResponse),
			typeof(GetBucketRequest),
			typeof(GetBucketResponse),
			typeof(SetBucketRequest),
			typeof(SetBucketResponse),
			typeof(MapRedRequest),
			typeof(MapRedResponse),
			typeof(IndexRequest),
			typeof(IndexResponse)
		};
		typesByCode = new Dictionary<MessageCode, Type>(new ValueEqualityComparer<MessageCode>());
		for (byte code = 0; code < messageTypes.Length; code++) {
			typesByCode.Add((MessageCode)code, messageTypes[code]);
		}
		codesByType = new Dictionary<Type, MessageCode>();
		foreach (var entry in typesByCode) {
			codesByType.Add(entry.Value, entry.Key);
		}
	}

	public NodeConnection(string host, int port, IPAddress bindAddress, int receiveTimeout, int sendTimeout) {
		this.host = host;
		this.port = port;
		this.receiveTimeout = receiveTimeout;
		this.sendTimeout = sendTimeout;
		this.bindAddress = bindAddress;
	}

	/// <summary>
	/// Every socket access goes through here, so the first send or receive, or the first one after
	/// Disconnect, opens the connection.
	/// </summary>
	private Socket GetSocket() {
		Connect();
		return socket;
	}

	public bool IsConnected() {
		return socket != null && socket.Connected;
	}

	public void SendMessage<T>(T message) {
		byte[] buffer;
		long length = 0;
		using (var stream = new MemoryStream()) {
			// Skips five bytes so the header can be written in front of the body afterwards
			// without copying.
			stream.Position += 5;
			Serializer.avx<T>(stream, message);
			// GetBuffer returns the whole internal array, which can be longer than the data, so
			// only `length` bytes are sent.
			buffer = stream.GetBuffer();
			length = stream.Position;
		}
		// An empty body only moved Position and wrote nothing, so the internal array may be too
		// small to hold the header.
		if (length == 5) {
			buffer = new byte[5];
		}
		MessageCode code = codesByType[typeof(T)];
		// Subtracting the header and adding the code byte: a 10-byte body gives length 15, and the
		// header carries 11.
		byte[] header = BitConverter.GetBytes(IPAddress.HostToNetworkOrder((int)length - 5 + 1));
		Array.Copy(header, buffer, 4);
		buffer[4] = (byte)code;
		// Discards unread incoming bytes first, so leftover data from an earlier exchange is not
		// read as the reply to this message.
		while (GetSocket().Available > 0) {
			GetSocket().Receive(drainBuffer, drainBuffer.Length, SocketFlags.None);
		}
		try {
			GetSocket().Send(buffer, (int)length, SocketFlags.None);
		} catch (SocketException ex) {
			throw new DatabaseSendTimeoutException(host, port, sendTimeout, ex);
		} catch (Exception ex) {
			throw new DatabaseUnknownException(ex);
		}
	}

	public Result<T> ReceiveMessage<T>() where T : new() {
		byte[] header = new byte[5];
		int received = 0;
		// Receive may return fewer bytes than asked, so it loops until all five header bytes
		// arrive; a zero count means the peer closed.
		while (received < 5) {
			int count;
			try {
				count = GetSocket().Receive(header, received, 5 - received, SocketFlags.None);
			} catch (SocketException ex) {
				throw new DatabaseReceiveTimeoutException(host, port, receiveTimeout, ex);
			} catch (Exception ex) {
				throw new DatabaseUnknownException(ex);
			}
			if (count == 0) {
				throw new DatabaseConnectionClosedException(host, port, null);
			}
			received += count;
		}
		int length = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(header, 0));
		// The length must at least cover the code byte, so values below 1 are rejected.
		if (length < 1) {
			throw new DatabaseUnknownException(new InvalidDataException("Invalid message length " + length + " received from " + host + ":" + port + "."));
		}
		MessageCode code = (MessageCode)header[4];
		// Code 0 is ErrorResponse; its body is read anyway so the stream stays aligned, and it
		// becomes a BadRequest result instead of an exception.
		if (code == 0) {
			ErrorResponse error = ReadBody<ErrorResponse>(length - 1);
			return Result<T>.bay(StatusCode.BadRequest, error.qk + ": " + ErrorFormatter.azh(error.qj));
		}
		Type messageType;
		if (!typesByCode.TryGetValue(code, out messageType)) {
			throw new DatabaseUnknownMessageException(code, null);
		}
		// The reply must be exactly the type the caller expects, otherwise it throws.
		if (messageType != typeof(T)) {
			throw new DatabaseWrongMessageTypeException(typeof(T), messageType, null);
		}
		return Result<T>.baw(ReadBody<T>(length - 1));
	}

	private T ReadBody<T>(int length) where T : new() {
		// A zero-length body never touches the socket; the caller gets a default instance.
		if (length == 0) {
			return new T();
		}
		using (var stream = new MemoryStream()) {
			// Reads in chunks of at most 8192 bytes; a 20000-byte body needs at least three reads
			// of 8192, 8192 and 3616.
			byte[] chunk = new byte[Math.Min(length, 8192)];
			int received = 0;
			while (received < length) {
				int count;
				try {
					count = GetSocket().Receive(chunk, 0, Math.Min(chunk.Length, length - received), SocketFlags.None);
				} catch (SocketException ex) {
					throw new DatabaseReceiveTimeoutException(host, port, receiveTimeout, ex);
				} catch (Exception ex) {
					throw new DatabaseUnknownException(ex);
				}
				if (count == 0) {
					throw new DatabaseConnectionClosedException(host, port, null);
				}
				stream.Write(chunk, 0, count);
				received += count;
			}
			stream.Position = 0;
			return Serializer.avf<T>(stream);
		}
	}

	public void Connect() {
		// Does nothing while a socket exists, even one the peer has closed; only Disconnect clears
		// it.
		if (socket != null) {
			return;
		}
		Socket newSocket = null;
		try {
			newSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			// The connect deadline uses the receive timeout, because no separate connect timeout
			// exists.
			DateTime deadline = DateTime.Now.AddMilliseconds(receiveTimeout);
			// Port 0 lets the system pick a local port on the chosen address.
			newSocket.Bind(new IPEndPoint(bindAddress, 0));
			IAsyncResult result = newSocket.BeginConnect(host, port, null, null);
			// Polls the asynchronous connect every 200 ms, so the deadline is honoured to within
			// about that step.
			while (!result.IsCompleted) {
				if (DateTime.Now > deadline) {
					newSocket.Close();
					throw new DatabaseDeadNodeException(host, port, null);
				}
				System.Threading.Thread.Sleep(200);
			}
			newSocket.EndConnect(result);
		} catch (DatabaseException) {
			throw;
		} catch (ArgumentNullException ex) {
			newSocket.Close();
			throw new DatabaseInvalidNodeHostException(host, port, ex);
		} catch (ArgumentOutOfRangeException ex) {
			newSocket.Close();
			throw new DatabaseInvalidNodePortException(host, port, ex);
		} catch (Exception ex) {
			if (newSocket != null) newSocket.Close();
			throw new DatabaseDeadNodeException(host, port, ex);
		}
		// EndConnect can return without throwing while the socket is still not connected, so this
		// is checked separately.
		if (!newSocket.Connected) {
			newSocket.Close();
			throw new DatabaseDeadNodeException(host, port, null);
		}
		newSocket.ReceiveTimeout = receiveTimeout;
		newSocket.SendTimeout = sendTimeout;
		// The socket is stored only once connected, so a failed attempt closes it, leaves the field
		// null and the next call tries again.
		socket = newSocket;
	}

	/// <summary>
	/// Clearing the field makes the next GetSocket call connect again.
	/// </summary>
	public void Disconnect() {
		if (socket == null) {
			return;
		}
		socket.Close();
		socket = null;
	}
}
[Serializable]
[Message(bsa = "RpbGetClientIdResp")]
sealed class GetClientIdResponse {
		
	/// <summary>
	/// Field 1 of this message, named client_id, holds the identifier as raw bytes.
	/// </summary>
	[Field(1, bsi=true, bsg="client_id", bsh=AttributeScope.Default)]
	internal byte[] ClientId;

}
/// <summary>
/// Encodes a short as a protobuf int32 varint. ComputeSize counts no bytes when pn() holds and the
/// value equals ky(); otherwise it adds ps(stream) to the encoded size of the value.
/// </summary>
sealed class Int16Codec<TMessage> : SerializerBase<TMessage, short> {

	public override string ProtoTypeName(){ return "int32"; }
	public override WireType WireType(){ return global::WireType.Variant; }
	public override int ComputeSize(TMessage target, ProtoStream stream) {
		var value = kw(target);
		if (pn() && value == ky()) return 0;
		return ps(stream) + stream.akn(value);
	}
	public override short Read(TMessage target, ProtoStream stream) { return (short)stream.ajh(); }
}
///<summary>
///Holds Utility methods relating to Strings.
///</summary>
static class StringHelpers {
	///<summary>
	///Determines whether the specified String is null empty or whitespace.
	///</summary>
	public static bool IsNullOrBlank(string value) {
		// Trimming catches whitespace-only input, so "   " counts as blank as well as null and "".
		return string.IsNullOrEmpty(value) || value.Trim().Length == 0;
	}
}
/// <summary>
/// Handles a uint as a protobuf uint32 varint, with the same zero-size rule as the short codec.
/// </summary>
sealed class UInt32Codec<TMessage> : SerializerBase<TMessage, uint> {

	public override string ProtoTypeName(){ return "uint32"; }
	public override WireType WireType(){ return global::WireType.Variant; }
	public override int ComputeSize(TMessage target, ProtoStream stream) {
		var value = kw(target);
		if (pn() && value == ky()) return 0;
		return ps(stream) + stream.akg(value);
	}
	public override uint Read(TMessage target, ProtoStream stream) { return stream.ajf(); }
}
sealed class NodeMonitor {
	private readonly ClusterNode[] nodes;
	private int nextIndex;
	private readonly int pingInterval;
	private readonly StopSignal stopSignal;

	/// <summary>
	/// The monitor thread starts as soon as construction ends, so pinging begins without any
	/// further call.
	/// </summary>
	public NodeMonitor(ClusterConfig config, System.Net.IPAddress bindAddress) {
		stopSignal = new StopSignal();
		nodes = config.acy()
			.Select(descriptor => new ClusterNode(descriptor, bindAddress))
			.ToArray();
		pingInterval = config.ada();
		System.Threading.ThreadPool.QueueUserWorkItem(state => RunMonitor());
	}
	public int CountNodesUp() {
		return nodes.Count(node => node.bbp());
	}
	/// <summary>
	/// Any exception ends the loop for good after a warning; nothing restarts the monitor.
	/// </summary>
	private void RunMonitor() {
		try {
			while (!stopSignal.apd()) {
				PingNodes();
				System.Threading.Thread.Sleep(pingInterval);
			}
		} catch (Exception ex) {
			UnityEngine.Debug.LogWarning("Terminating node monitor thread. " + ex.GetType() + ": " + ex.Message + "\n" + ex.StackTrace);
		}
	}
	/// <summary>
	/// Each ping runs in its own work item, so a slow node does not hold up the others. Whatever
	/// the outcome, the finally passes the connection to node.bbu.
	/// </summary>
	private void PingNodes() {
		foreach (var node in nodes.Where(n => n.bbo() && !n.bbp())) {
			UnityEngine.Debug.Log("Sending ping to " + node + " ...");
			PooledConnection conn;
			if (node.bbt(out conn)) {
				System.Threading.ThreadPool.QueueUserWorkItem(state => {
					try {
						if (conn.atu<PingRequest, PingResponse>(new PingRequest()).bao()) node.bbr();
					} catch (uGameDB.Exceptions.DatabaseDeadNodeException ex) {
						UnityEngine.Debug.Log("No ping response from " + node + ".\n" + ex);
						conn.atw();
					} catch (uGameDB.Exceptions.DatabaseInvalidNodeException ex) {
						UnityEngine.Debug.LogError("Node is invalid and can not be used by uGameDB: " + node + "\n" + ex);
						node.bbs();
					} catch (uGameDB.Exceptions.DatabaseRequestException ex) {
						UnityEngine.Debug.LogError("Discarding ping request.\n" + ex);
					} catch (Exception ex) {
						UnityEngine.Debug.LogError("Request thread failed unexpectedly.\n" + ex);
					}
					finally {
						node.bbu(conn);
					}
					   
				});
			}
		}
	}
	/// <summary>
	/// RunMonitor checks the signal once per round, so a ping round or sleep already under way
	/// still finishes.
	/// </summary>
	public void Stop() {
		stopSignal.ape(true);
	}
	/// <summary>
	/// Round-robin from nextIndex with wraparound. With 3 nodes and nextIndex 2 it tries 2, 0 and
	/// 1; if node 0 succeeds, nextIndex becomes 1. With no nodes it returns false at once.
	/// </summary>
	public bool TryAcquireNode(out ClusterNode node, out PooledConnection connection) {
		for (var i = nextIndex; i < nextIndex + nodes.Length; ++i) {
			node = nodes[i % nodes.Length];
			if (node.bbp() && node.bbt(out connection)) {
				nextIndex = (i + 1) % nodes.Length;
				return true;
			}
		}
		node = null;
		connection = null;
		return false;
	}
}
/// <summary>
/// Has no fields, so it is sent with an empty body and read back as a new instance without touching
/// the socket.
/// </summary>
[Serializable]
[Message(bsa = "RpbSetClientIdResp")]
sealed class SetClientIdResponse {
}
/// <summary>
/// Has no members and can be applied only to methods.
/// </summary>
[AttributeUsage(AttributeTargets.Method)]
sealed class ServiceMethodAttribute : Attribute {
}
