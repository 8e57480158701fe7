/*
 * Tests the Connection pool, aliased Pool because inside Tests.Connection the bare name Connection
 * means that namespace. Servers are loopback TcpListeners. Live opens one on a free port or a
 * given one. Dead opens and stops one to get a closed port that Live(p) can revive later, and
 * Dispose stops them all. Make builds an arcims pool on these ports, and Port tells which server a
 * call returned.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using ESRI.ArcGIS.ADF.Connection;
using ESRI.ArcGIS.ADF.Connection.IMS;
using Xunit;
using Pool = ESRI.ArcGIS.ADF.Connection.Connection;

namespace Tests.Connection
{
	[Collection("Connection")]
	public class PoolTests : IDisposable
	{
		List<TcpListener> listeners = new List<TcpListener>();

		public void Dispose()
		{
			listeners.ForEach(l => l.Stop());
		}

		int Live(int port = 0)
		{
			TcpListener l = new TcpListener(IPAddress.Loopback, port);
			l.Start();
			listeners.Add(l);
			return ((IPEndPoint)l.LocalEndpoint).Port;
		}

		int Dead()
		{
			int port = Live();
			listeners[listeners.Count - 1].Stop();
			return port;
		}

		static string Ims(int port)
		{
			return "ims://127.0.0.1:" + port + "/World";
		}

		static Pool Make(ConnectionMode mode, int interval, int max, int primary, params int[] alternates)
		{
			Pool con = new Pool(Ims(primary), mode, null, interval, max) { ServerType = "arcims" };
			foreach (int p in alternates)
				con.Items.Add(new ConnectionItem(Ims(p)));
			return con;
		}

		static int Port(IServerConnection c)
		{
			return ((TCPConnection)c).Port;
		}

		[Fact]
		public void DefaultCreatesWithoutPing()
		{
			int dead = Dead();
			ConnectionManager cm = new ConnectionManager();
			// Default mode builds the TCPConnection without a ping, so a closed port is accepted.
			// The percent-encoded path is decoded to the service name Wörld.
			TCPConnection c = (TCPConnection)cm.ServerConnection("ims://127.0.0.1:" + dead + "/W%C3%B6rld", "arcims");
			Assert.Equal("127.0.0.1:" + dead + "/Wörld", c.Host + ":" + c.Port + "/" + c.ServiceName);
			// With no port in the URL, 5300 is used. A non-ims scheme or an unknown server type
			// throws ConnectionNotFoundException.
			Assert.Equal(5300, ((TCPConnection)cm.ServerConnection("ims://h/World", "arcims")).Port);
			Assert.Throws<ConnectionNotFoundException>(() => cm.ServerConnection("http://h/World", "arcims"));
			Assert.Throws<ConnectionNotFoundException>(() => cm.ServerConnection(Ims(dead), "foo"));
		}

		[Fact]
		public void FailoverSkipsDeadPrimaryAndReturnsWhenItIsBack()
		{
			// With the primary closed, the alternate comes back. Once Live(p) reopens the same
			// port, the next call returns the primary.
			int p = Dead(), a = Live();
			Pool con = Make(ConnectionMode.Failover, 1, 20, p, a);
			Assert.Equal(a, Port(con.ServerConnection()));
			Live(p);
			Assert.Equal(p, Port(con.ServerConnection()));
		}

		[Fact]
		public void ConnectionRecoversWhenAllServersAreBack()
		{
			int p = Dead(), a = Dead();
			Pool con = Make(ConnectionMode.Failover, 5, 20, p, a);
			Assert.Throws<RecoveryFailedException>(() => con.ServerConnection());
			Live(p);
			Live(a);
			Assert.Equal(p, Port(con.ServerConnection()));
		}

		[Fact]
		public void RoundRobinHandsOutNextLiveServer()
		{
			// The closed primary is skipped and the rotation wraps: a, b, then a again.
			int p = Dead(), a = Live(), b = Live();
			ConnectionManager cm = new ConnectionManager();
			cm.Add(Make(ConnectionMode.RoundRobin, 5, 20, p, a, b));
			foreach (int expected in new[] { a, b, a })
				Assert.Equal(expected, Port(cm.ServerConnection(Ims(p), "arcims")));
		}

		[Fact]
		public void FailuresThrowResourceMessages()
		{
			int p = Dead(), a = Dead();
			Assert.Equal("Every server of the connection " + Ims(p) + " has failed; the connection cannot recover.",
				Assert.Throws<RecoveryFailedException>(() => Make(ConnectionMode.Failover, 5, 20, p, a).ServerConnection()).Message);
			// With max set to 1, the same two closed servers end in MaxConnectionException, and
			// its message carries that count.
			Assert.Equal("The connection gave up after 1 unsuccessful attempts to connect.",
				Assert.Throws<MaxConnectionException>(() => Make(ConnectionMode.Failover, 5, 1, p, a).ServerConnection()).Message);
			Assert.Equal("The connection mode RoundRobin needs alternate servers, but the connection " + Ims(p) + " has none.",
				Assert.Throws<EmptyServerListException>(() => Make(ConnectionMode.RoundRobin, 5, 20, p).ServerConnection()).Message);
			// A duplicate name is rejected with ParamName connectionItem, and a null item with
			// ParamName newItem.
			ConnectionItemCollection items = new ConnectionItemCollection();
			items.Add(new ConnectionItem("x"));
			ArgumentException dup = Assert.Throws<ArgumentException>(() => items.Add(new ConnectionItem("x")));
			Assert.StartsWith("A connection item with this name already exists", dup.Message);
			Assert.Equal("connectionItem", dup.ParamName);
			Assert.Equal("newItem", Assert.Throws<ArgumentNullException>(() => items.Add(null)).ParamName);
		}
	}
}
