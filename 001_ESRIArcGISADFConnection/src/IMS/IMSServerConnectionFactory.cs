using System;

namespace ESRI.ArcGIS.ADF.Connection.IMS
{
	/// <summary>
	/// Creates ArcIMS connections from connection strings of the form ims://host:port/ServiceName
	/// (TCP scheme; the port defaults to 5300). The connection is not opened here.
	/// </summary>
	[Serializable]
	public class IMSServerConnectionFactory : IServerConnectionFactory
	{
		public IServerConnection CreateServerConnection(string connectionString, Identity identity)
		{
			Uri uri = new Uri(connectionString);
			if (uri.Scheme != "ims")
				throw new NotSupportedException(connectionString);
			TCPConnection con = new TCPConnection(uri.Host, uri.Port < 0 ? 5300 : uri.Port);
			con.ServiceName = Uri.UnescapeDataString(uri.AbsolutePath.Trim('/'));
			return con;
		}
	}
}
