// Stand-in for ESRI.ArcGIS.ADF.Connection.AGS.AGSServerConnectionFactory (ArcGIS Server): connection strings "host:port".
using System;
using System.Net.Sockets;

namespace ESRI.ArcGIS.ADF.Connection.AGS
{
	[Serializable]
	public class AGSServerConnectionFactory : IServerConnectionFactory
	{
		public IServerConnection CreateServerConnection(string connectionString, Identity identity)
		{
			int colon = connectionString.LastIndexOf(':');
			return new AGSServerConnection(connectionString.Substring(0, colon), int.Parse(connectionString.Substring(colon + 1)));
		}
	}

	/// <summary>
	/// A connection to the server at Host:Port; it is alive when a TCP connection to it can be opened.
	/// </summary>
	[Serializable]
	public class AGSServerConnection : IServerConnection
	{
		public readonly string Host;
		public readonly int Port;

		public AGSServerConnection(string host, int port)
		{
			Host = host;
			Port = port;
		}

		public bool IsAlive()
		{
			try
			{
				using (TcpClient client = new TcpClient(Host, Port))
					return true;
			}
			catch (SocketException)
			{
				return false;
			}
		}

		public void Dispose()
		{
		}
	}
}
