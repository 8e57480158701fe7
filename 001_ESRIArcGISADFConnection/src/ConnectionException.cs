using System;
using ESRI.ArcGIS.ADF;

namespace ESRI.ArcGIS.ADF.Connection
{
	//Exception classes
	//Subclasses System.Exception
	
	public class ConnectionFailedException : System.Exception
	{
		/// <summary>
		/// Each exception here formats its message from a localized resource string, filling in the
		/// host or count it stores.
		/// </summary>
		private string m_host;
		public ConnectionFailedException(): base()
		{
		}
		public ConnectionFailedException(string host):base()
		{
			this.m_host = host;
		}
		/// <summary>
		/// Built on every read, so the message follows the current resource lookup and ignores
		/// base.Message.
		/// </summary>
		public override string Message 
		{
			get
			{
				return string.Format(ResourceUtility.GetResourceString("ConnectionFailedException"), m_host);
			}
		}
	}

	/// <summary>
	/// FailoverException.
	/// Thrown when a failover connection cannot do a failover.
	/// </summary>
	public class FailoverException : System.Exception
	{
		private string m_host;
		public FailoverException(): base()
		{
		}
		public FailoverException(string host):base()
		{
			this.m_host = host;
		}
		public override string Message 
		{
			get
			{
				return string.Format(ResourceUtility.GetResourceString("ConnectionExceptionFailoverConnectionFailed"), m_host);
			}
		}
	}

	/// <summary>
	/// RoundRobinException.
	/// Thrown when a roundRobin connection cannot do a failover.
	/// </summary>
	public class RoundRobinException : System.Exception
	{
		private string m_host;
		public RoundRobinException(): base()
		{
		}
		public RoundRobinException(string host):base()
		{
			this.m_host = host;
		}
		public override string Message 
		{
			get
			{
				return string.Format(ResourceUtility.GetResourceString("ConnectionExceptionRoundRobinConnectionFailed"), m_host);
			}
		}
	}

	/// <summary>
	/// MaxConnectionException.
	/// Thrown when a connection has attempted to connect (using failover or roundRobin) more
	/// than the maxAttemps configured in the config file.
	/// </summary>
	public class MaxConnectionException : System.Exception
	{
		private int m_maxAttempts;
		public MaxConnectionException(): base()
		{
		}
		public MaxConnectionException(int maxAttempts):base()
		{
			this.m_maxAttempts = maxAttempts;
		}
		public override string Message 
		{
			get
			{
				return string.Format(ResourceUtility.GetResourceString("ConnectionExceptionMaxConnectionUnsuccessfulAtemptsToConnect"), m_maxAttempts);
			}
		}
	}

	/// <summary>
	/// EmptyServerListException.
	/// Thrown when the server list is empty and a failover or roundRobin scheme is specified.
	/// </summary>
	public class EmptyServerListException : System.Exception
	{
		private ConnectionMode m_connectionMode;
		private string m_host;
		public EmptyServerListException(): base()
		{
		}
		public EmptyServerListException(string host, ConnectionMode connectionMode):base()
		{
			this.m_host = host;
			this.m_connectionMode = connectionMode;
		}
		public override string Message 
		{
			get
			{
				// The resource string takes the mode as argument {0} and the host as {1}.
				return string.Format(ResourceUtility.GetResourceString("ConnectionExceptionEmptyServerListConnectionModeDoesNotContainRedundantServers"), m_connectionMode.ToString(), m_host);
			}
		}
	}

	/// <summary>
	///RecoveryFailedException.
	/// Thrown when there is no where else to go with a connection and all connection
	/// options have failed. This is thrown when the ConnectionMode is failover or
	/// roundRobin.
	/// </summary>
	public class RecoveryFailedException : System.Exception
	{
		private string m_host;
		public RecoveryFailedException(): base()
		{
		}
		public RecoveryFailedException(string host):base()
		{
			this.m_host = host;
		}
		public override string Message 
		{
			get
			{
				return string.Format(ResourceUtility.GetResourceString("ConnectionExceptionRecoveryFailed"), this.m_host);
			}
		}
	}

	/// <summary>	
	/// ServerHostNullException.
	/// Thrown when the service connection is uninitialized and no reference
	/// to a host or server is created and the user tries to query the state
	/// of the server connection.
	/// </summary>
	public class ServerHostNullException : System.Exception
	{
		public ServerHostNullException(): base()
		{
		}
		public override string Message 
		{
			get
			{
				return ResourceUtility.GetResourceString("ConnectionExceptionServerHostCannotBeNull");
			}
		}
	}

	public class ConnectionNotFoundException : System.Exception
	{
		private string m_host;
		public ConnectionNotFoundException() :
			base()
		{
		}
		public ConnectionNotFoundException(string host):
			base()
		{
            m_host = host;
		}
		public override string Message
		{
			get
			{
				// This is the only message here that is not localized.
				return "Connection object not found for " + m_host;
			}
		}
	}
}
