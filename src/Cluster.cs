/*
 * Spreads client requests over a set of nodes, each with a fixed pool of connections.
 * RequestRouter builds one request object per call and queues it on the thread pool. There,
 * Exchange gets a node and a free connection from NodeMonitor, runs the request, and puts the
 * connection back. A dead node is marked down and an invalid one is taken out of use, and both
 * cases retry; any other error fails the request. After the exchange, Finish runs and then the
 * success or error callback. The up and invalid flags are volatile because pool threads read and
 * write them, and each free queue is locked.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using uGameDB;
using uGameDB.Exceptions;

sealed class NodeDescriptor {
	public readonly string Host;
	public readonly int Port;
	public readonly int Connections;
	public readonly int ReceiveTimeout;
	public readonly int SendTimeout;

	public NodeDescriptor(string host, int port, int connections, int receiveTimeout, int sendTimeout) {
		Host = host;
		Port = port;
		Connections = connections;
		ReceiveTimeout = receiveTimeout;
		SendTimeout = sendTimeout;
	}
}
/// <summary>
/// Descriptors are kept in the order they are added. acy returns a new array, so later calls to Add
/// do not change a snapshot already taken. The list has no lock of its own; Database calls Add only
/// while holding its own lock.
/// </summary>
sealed class ClusterConfig {
	private readonly List<NodeDescriptor> nodes = new List<NodeDescriptor>();

	public void Add(NodeDescriptor node) {
		nodes.Add(node);
	}
	public NodeDescriptor[] acy() {
		return nodes.ToArray();
	}
	/// <summary>
	/// Milliseconds between two rounds of pings to the nodes that are down.
	/// </summary>
	public int ada() {
		return 1000;
	}
}
sealed class StopSignal {
	/// <summary>
	/// Volatile, so a value set by one thread is seen by readers on other threads without a lock.
	/// </summary>
	private volatile bool stopped;

	public bool apd() { return stopped; }
	public void ape(bool value) { stopped = value; }
}
sealed class PooledConnection {
	private readonly NodeConnection connection;

	public PooledConnection(NodeConnection connection) {
		this.connection = connection;
	}
	/// <summary>
	/// Sends one request and then blocks for exactly one reply. Two callers must not share a
	/// connection, or their replies could cross; ClusterNode keeps a connection out of its queue
	/// while a caller holds it.
	/// </summary>
	public Result<TResponse> atu<TRequest, TResponse>(TRequest request) where TResponse : new() {
		connection.SendMessage(request);
		return connection.ReceiveMessage<TResponse>();
	}
	/// <summary>
	/// The next reply of a streamed answer, which comes without a new request.
	/// </summary>
	public Result<TResponse> ReceiveMore<TResponse>() where TResponse : new() {
		return connection.ReceiveMessage<TResponse>();
	}
	public void atw() {
		connection.Disconnect();
	}
}
/// <summary>
/// One node and its pool of connections. A new node counts as up until a request finds it dead.
/// </summary>
sealed class ClusterNode {
	private readonly NodeDescriptor descriptor;
	/// <summary>
	/// Connections not in use. bbt takes them from here and bbu returns them, and both do so under
	/// a lock on this queue.
	/// </summary>
	private readonly Queue<PooledConnection> free = new Queue<PooledConnection>();
	private volatile bool invalid;
	private volatile bool up = true;

	public ClusterNode(NodeDescriptor descriptor, IPAddress bindAddress) {
		this.descriptor = descriptor;
		// The whole pool is built up front, one NodeConnection per descriptor.Connections. If that
		// count is 0, bbt never succeeds.
		for (int i = 0; i < descriptor.Connections; i++) {
			free.Enqueue(new PooledConnection(new NodeConnection(descriptor.Host, descriptor.Port, bindAddress, descriptor.ReceiveTimeout, descriptor.SendTimeout)));
		}
	}
	/// <summary>
	/// bbo stays true until bbs is called. bbp reports the up flag, which MarkDown clears and bbr
	/// sets again.
	/// </summary>
	public bool bbo() { return !invalid; }
	public bool bbp() { return up; }
	public void bbr() { up = true; }
	/// <summary>
	/// An invalid node is neither pinged nor handed out again.
	/// </summary>
	public void bbs() {
		invalid = true;
		up = false;
	}
	public void MarkDown() { up = false; }
	/// <summary>
	/// Does not wait. When every connection is out, it returns false with a null connection.
	/// </summary>
	public bool bbt(out PooledConnection connection) {
		lock (free) {
			connection = free.Count > 0 ? free.Dequeue() : null;
		}
		return connection != null;
	}
	public void bbu(PooledConnection connection) {
		lock (free) {
			free.Enqueue(connection);
		}
	}
	public override string ToString() {
		return descriptor.Host + ":" + descriptor.Port;
	}
}
/// <summary>
/// Makes the request object for each Bucket call and runs its exchange on the thread pool.
/// </summary>
sealed class RequestRouter {
	private readonly NodeMonitor monitor;

	public RequestRouter(NodeMonitor monitor) {
		this.monitor = monitor;
	}
	public GetRequest Get(Bucket bucket, string key, uint r, OnResponseCallback<GetRequest> onSuccessCallback, OnResponseCallback<GetRequest> onErrorCallback) {
		return Run(new GetRequest(bucket, key, r), onSuccessCallback, onErrorCallback);
	}
	public SetRequest<TValue> Set<TValue>(Bucket bucket, string key, TValue value, Encoding encoding, IEnumerable<IndexEntry> indexes, WriteMode writeMode, uint w, uint dw, OnResponseCallback<SetRequest<TValue>> onSuccessCallback, OnResponseCallback<SetRequest<TValue>> onErrorCallback) {
		return Run(new SetRequest<TValue>(bucket, key, value, encoding, indexes, w, dw), onSuccessCallback, onErrorCallback);
	}
	public SetGeneratedKeyRequest<TValue> SetGeneratedKey<TValue>(Bucket bucket, TValue value, Encoding encoding, IEnumerable<IndexEntry> indexes, uint w, uint dw, OnResponseCallback<SetGeneratedKeyRequest<TValue>> onSuccessCallback, OnResponseCallback<SetGeneratedKeyRequest<TValue>> onErrorCallback) {
		return Run(new SetGeneratedKeyRequest<TValue>(bucket, value, encoding, indexes, w, dw), onSuccessCallback, onErrorCallback);
	}
	public RemoveRequest Remove(Bucket bucket, string key, uint rw, OnResponseCallback<RemoveRequest> onSuccessCallback, OnResponseCallback<RemoveRequest> onErrorCallback) {
		return Run(new RemoveRequest(bucket, key, rw), onSuccessCallback, onErrorCallback);
	}
	public MapReduceRequest MapReduce(Bucket bucket, MapReducePhase[] phases, OnResponseCallback<MapReduceRequest> onSuccessCallback, OnResponseCallback<MapReduceRequest> onErrorCallback) {
		return Run(new MapReduceRequest(bucket, phases), onSuccessCallback, onErrorCallback);
	}
	public MapReduceOnKeyListRequest MapReduceOnKeyList(Bucket bucket, IEnumerable<string> keys, MapReducePhase[] phases, OnResponseCallback<MapReduceOnKeyListRequest> onSuccessCallback, OnResponseCallback<MapReduceOnKeyListRequest> onErrorCallback) {
		return Run(new MapReduceOnKeyListRequest(bucket, keys, phases), onSuccessCallback, onErrorCallback);
	}
	public GetKeysRequest GetKeys(Bucket bucket, OnResponseCallback<GetKeysRequest> onSuccessCallback, OnResponseCallback<GetKeysRequest> onErrorCallback) {
		return Run(new GetKeysRequest(bucket), onSuccessCallback, onErrorCallback);
	}
	public GetKeysByIndexRequest GetKeysByIndex(Bucket bucket, string indexName, string indexValue, OnResponseCallback<GetKeysByIndexRequest> onSuccessCallback, OnResponseCallback<GetKeysByIndexRequest> onErrorCallback) {
		return Run(new GetKeysByIndexRequest(bucket, indexName, indexValue), onSuccessCallback, onErrorCallback);
	}
	public GetKeysByIndexRangeRequest GetKeysByIndex(Bucket bucket, string indexName, string indexValueLow, string indexValueHigh, OnResponseCallback<GetKeysByIndexRangeRequest> onSuccessCallback, OnResponseCallback<GetKeysByIndexRangeRequest> onErrorCallback) {
		return Run(new GetKeysByIndexRangeRequest(bucket, indexName, indexValueLow, indexValueHigh), onSuccessCallback, onErrorCallback);
	}
	public GetBucketsRequest GetBuckets(OnResponseCallback<GetBucketsRequest> onSuccessCallback, OnResponseCallback<GetBucketsRequest> onErrorCallback) {
		return Run(new GetBucketsRequest(), onSuccessCallback, onErrorCallback);
	}
	public SetBucketPropRequest SetBucketProp(Bucket bucket, uint nVal, SiblingsOption allowSiblings, OnResponseCallback<SetBucketPropRequest> onSuccessCallback, OnResponseCallback<SetBucketPropRequest> onErrorCallback) {
		return Run(new SetBucketPropRequest(bucket, nVal, allowSiblings), onSuccessCallback, onErrorCallback);
	}
	public GetBucketPropRequest GetBucketProp(Bucket bucket, OnResponseCallback<GetBucketPropRequest> onSuccessCallback, OnResponseCallback<GetBucketPropRequest> onErrorCallback) {
		return Run(new GetBucketPropRequest(bucket), onSuccessCallback, onErrorCallback);
	}
	/// <summary>
	/// Returns the request before the exchange has run. Callers either poll isDone or pass
	/// callbacks, and callbacks run on a thread-pool thread, not the caller's. Finish is called
	/// before the callback is chosen, so isSuccessful already holds its final value. A null
	/// callback is skipped.
	/// </summary>
	private T Run<T>(T request, OnResponseCallback<T> onSuccessCallback, OnResponseCallback<T> onErrorCallback) where T : Request {
		ThreadPool.QueueUserWorkItem(state => {
			Exchange(request);
			request.Finish();
			var callback = request.isSuccessful ? onSuccessCallback : onErrorCallback;
			if (callback != null) callback(request);
		});
		return request;
	}
	/// <summary>
	/// Tries the nodes that are up in turn, waiting about a second for a free connection.
	/// </summary>
	private void Exchange(Request request) {
		// The deadline is checked only when no node or connection can be acquired. With 10 ms
		// sleeps, that gives about 100 attempts before the request fails with "no node is
		// available." Retries after node errors do not reset it.
		DateTime deadline = DateTime.Now.AddSeconds(1);
		while (true) {
			ClusterNode node;
			PooledConnection connection;
			if (!monitor.TryAcquireNode(out node, out connection)) {
				if (DateTime.Now > deadline) {
					request.Fail("no node is available.");
					return;
				}
				Thread.Sleep(10);
				continue;
			}
			try {
				request.Execute(connection);
				return;
			} catch (DatabaseDeadNodeException ex) {
				UnityEngine.Debug.LogWarning("Marking node " + node + " down.\n" + ex.Message);
				node.MarkDown();
				connection.atw();
			} catch (DatabaseInvalidNodeException ex) {
				UnityEngine.Debug.LogError("Node is invalid and can not be used by uGameDB: " + node + "\n" + ex);
				node.bbs();
			} catch (Exception ex) {
				connection.atw();
				request.Fail(ex.Message);
				return;
			} finally {
				node.bbu(connection);
			}
		}
	}
}
