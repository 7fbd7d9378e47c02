/*
 * Exceptions thrown by node exchanges. Every one derives from DatabaseException and carries its
 * inner exception. RequestRouter.Exchange handles the branches differently. A dead-node exception
 * marks the node down and retries on another node. The invalid-node family takes the node out of
 * use and also retries. Anything else, including every DatabaseRequestException, fails the request
 * with its Message and is not retried.
 */
using System;

namespace uGameDB.Exceptions
{
	public class DatabaseException : Exception
	{
		public DatabaseException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}

	public class DatabaseUnknownException : DatabaseException
	{
		/// <summary>
		/// The inner exception must not be null, because its Message is read to build this message.
		/// </summary>
		public DatabaseUnknownException(Exception innerException) : base("Unexpected error: " + innerException.Message, innerException)
		{
		}
	}

	/// <summary>
	/// The node can't be reached; the router marks it down and tries the next one.
	/// </summary>
	public class DatabaseDeadNodeException : DatabaseException
	{
		public DatabaseDeadNodeException(string host, int port, Exception innerException) : base("Node " + host + ":" + port + " does not answer.", innerException)
		{
		}
	}

	/// <summary>
	/// The node's address can never work; the node is marked invalid.
	/// </summary>
	public class DatabaseInvalidNodeException : DatabaseException
	{
		public DatabaseInvalidNodeException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}

	/// <summary>
	/// Both the host and the port variants derive from DatabaseInvalidNodeException. Exchange's
	/// invalid-node catch therefore handles them, and they do not fail the request directly.
	/// </summary>
	public class DatabaseInvalidNodeHostException : DatabaseInvalidNodeException
	{
		public DatabaseInvalidNodeHostException(string host, int port, Exception innerException) : base("Invalid host in node " + host + ":" + port + ".", innerException)
		{
		}
	}

	public class DatabaseInvalidNodePortException : DatabaseInvalidNodeException
	{
		public DatabaseInvalidNodePortException(string host, int port, Exception innerException) : base("Invalid port in node " + host + ":" + port + ".", innerException)
		{
		}
	}

	/// <summary>
	/// One exchange with a node failed.
	/// </summary>
	public class DatabaseRequestException : DatabaseException
	{
		public DatabaseRequestException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}

	public class DatabaseSendTimeoutException : DatabaseRequestException
	{
		/// <summary>
		/// A timeout is a request exception, not a dead-node exception. The router disconnects the
		/// connection and fails the request without trying another node.
		/// </summary>
		public DatabaseSendTimeoutException(string host, int port, int timeout, Exception innerException) : base("Sending to " + host + ":" + port + " failed (send timeout " + timeout + " ms).", innerException)
		{
		}
	}

	public class DatabaseReceiveTimeoutException : DatabaseRequestException
	{
		public DatabaseReceiveTimeoutException(string host, int port, int timeout, Exception innerException) : base("Receiving from " + host + ":" + port + " failed (receive timeout " + timeout + " ms).", innerException)
		{
		}
	}

	public class DatabaseConnectionClosedException : DatabaseRequestException
	{
		public DatabaseConnectionClosedException(string host, int port, Exception innerException) : base("Connection to " + host + ":" + port + " was closed.", innerException)
		{
		}
	}

	public class DatabaseUnknownMessageException : DatabaseRequestException
	{
		/// <summary>
		/// Internal because MessageCode is an internal type, and a public constructor cannot take
		/// it as a parameter. The code is printed as a number, for example 0 for ErrorResponse.
		/// </summary>
		internal DatabaseUnknownMessageException(MessageCode code, Exception innerException) : base("Unknown message code " + (byte)code + " received.", innerException)
		{
		}
	}

	public class DatabaseWrongMessageTypeException : DatabaseRequestException
	{
		/// <summary>
		/// Type.Name is used, so the message shows the names without their namespaces.
		/// </summary>
		public DatabaseWrongMessageTypeException(Type expected, Type received, Exception innerException) : base("Expected " + expected.Name + " but received " + received.Name + ".", innerException)
		{
		}
	}
}
