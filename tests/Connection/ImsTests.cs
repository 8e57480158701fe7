/*
 * Tests TCPConnection, AxlRequests and the arcgis connections of ConnectionManager against an
 * ArcIMSServer that each test gets new and Dispose stops. Requests go over loopback TCP. Other
 * tests stop that server or use a listener that never answers, to check IsAlive, the open-failure
 * message and the receive timeout.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using ArcIMS;
using ESRI.ArcGIS.ADF.Connection;
using ESRI.ArcGIS.ADF.Connection.IMS;
using ESRI.ArcGIS.ADF.Connection.IMS.XML;
using Xunit;

namespace Tests.Connection
{
	[Collection("Connection")]
	public class ImsTests : IDisposable
	{
		/// <summary>
		/// It is made with port 0, and the tests read the port to connect to from server.Port.
		/// </summary>
		ArcIMSServer server = new ArcIMSServer(0);

		public void Dispose()
		{
			server.Stop();
		}

		/// <summary>
		/// The server answers with the service name, keeping the non-ASCII letter. It adds
		/// customservice and spatialproperties only when they were sent, and the spatial XML comes
		/// back escaped as attribute text.
		/// </summary>
		[Theory]
		[InlineData(null, null, "<SERVICEINFO servicename=\"Wörld\" />")]
		[InlineData("<SPATIALREFERENCE/>", "cmd.cs", "<SERVICEINFO servicename=\"Wörld\" customservice=\"cmd.cs\" spatialproperties=\"&lt;SPATIALREFERENCE/&gt;\" />")]
		public void SendsRequestToServer(string spatial, string custom, string info)
		{
			TCPConnection c = new TCPConnection("127.0.0.1", server.Port) { ServiceName = "Wörld", SpatialProperties = spatial, ReceiveTimeOut = 5000 };
			Assert.True(c.IsAlive());
			Assert.Equal("<?xml version=\"1.0\" encoding=\"UTF-8\"?><ARCXML version=\"1.1\"><RESPONSE>" + info + "</RESPONSE></ARCXML>", c.Send(AxlRequests.GetServiceInfo(), custom));
		}

		[Fact]
		public void ClosedPortIsNotAlive()
		{
			server.Stop();
			TCPConnection c = new TCPConnection("127.0.0.1", server.Port);
			Assert.False(c.IsAlive());
			Assert.Equal("Could not open a TCP connection to the ArcIMS server.", Assert.Throws<TCPConnectionException>(() => c.Send("<GETCLIENTSERVICES/>")).Message);
		}

		[Fact]
		public void ReceiveTimeOutEndsWaitForSilentServer()
		{
			// The listener is started but never accepts or writes, so Send can only end through
			// the 300 ms ReceiveTimeOut, which shows up as an IOException.
			TcpListener silent = new TcpListener(IPAddress.Loopback, 0);
			silent.Start();
			TCPConnection c = new TCPConnection("127.0.0.1", ((IPEndPoint)silent.LocalEndpoint).Port) { ReceiveTimeOut = 300 };
			Assert.ThrowsAny<IOException>(() => c.Send("<GETCLIENTSERVICES/>"));
			silent.Stop();
		}

		[Fact]
		public void BuildsAxlRequests()
		{
			const string Req = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><ARCXML version=\"1.1\"><REQUEST>";
			Assert.Equal("<GETCLIENTSERVICES/>", AxlRequests.GetClientServices());
			Assert.Equal(Req + "<GET_SERVICE_INFO toc=\"false\" toctype=\"png\" renderer=\"false\" extensions=\"false\" fields=\"false\" envelope=\"false\" /></REQUEST></ARCXML>", AxlRequests.GetServiceInfo());
			Assert.Equal(Req + "<GET_SERVICE_INFO toc=\"true\" toctype=\"png\" renderer=\"true\" extensions=\"true\" fields=\"true\" envelope=\"true\" /></REQUEST></ARCXML>", AxlRequests.GetAllServiceInfo());
			Assert.Equal(Req + "<GET_IMAGE><PROPERTIES><IMAGESIZE width=\"400.5\" height=\"300\" /></PROPERTIES></GET_IMAGE></REQUEST></ARCXML>", AxlRequests.GetFullExtent(400.5, 300));
			// built on several threads at once, each request stays whole
			string info = AxlRequests.GetServiceInfo(), all = AxlRequests.GetAllServiceInfo();
			// Each even i is compared with the GET_SERVICE_INFO request and each odd i with the
			// full variant, across 4000 parallel calls.
			System.Threading.Tasks.Parallel.For(0, 4000, i => Assert.Equal(i % 2 == 0 ? info : all, i % 2 == 0 ? AxlRequests.GetServiceInfo() : AxlRequests.GetAllServiceInfo()));
		}

		[Fact]
		public void ArcGISConnectionsComeFromLocalFactory()
		{
			ConnectionManager cm = new ConnectionManager();
			string name = "127.0.0.1:" + server.Port;
			Assert.True(cm.ServerConnection(name, "arcgis").IsAlive());
			// After Stop, the same manager and name give a connection that is not alive.
			server.Stop();
			Assert.False(cm.ServerConnection(name, "arcgis").IsAlive());
		}
	}
}
