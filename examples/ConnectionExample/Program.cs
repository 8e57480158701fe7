using System;
using ESRI.ArcGIS.ADF.Connection;
using ESRI.ArcGIS.ADF.Connection.IMS;
using ESRI.ArcGIS.ADF.Connection.IMS.XML;

namespace ConnectionExample
{
	/// <summary>
	/// ConnectionExample [config.xml [port]]: reads the connection configuration (default connections.xml
	/// beside the program), takes its first connection (with the primary server's port changed to port when
	/// given), asks the ArcIMS server for its service info and prints the answer.
	/// </summary>
	class Program
	{
		static int Main(string[] args)
		{
			ConnectionManager manager = new ConnectionManager(args.Length > 0 ? args[0] : "connections.xml", null);
			Connection con = manager[0];
			if (args.Length > 1)
				con.Name = new UriBuilder(con.Name) { Port = int.Parse(args[1]) }.Uri.ToString();
			try
			{
				TCPConnection tcp = (TCPConnection)manager.ServerConnection(con.Name, "arcims");
				Console.WriteLine("Connected to " + tcp.Host + ":" + tcp.Port + ", service " + tcp.ServiceName);
				Console.WriteLine(tcp.Send(AxlRequests.GetServiceInfo()));
				return 0;
			}
			catch (Exception ex)
			{
				Console.Error.WriteLine(ex.Message);
				return 1;
			}
		}
	}
}
