// Stand-in for an ArcIMS application server: answers TCPConnection's ArcXML requests on 127.0.0.1.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;

namespace ArcIMS
{
	/// <summary>
	/// Reads one request per connection (length-prefixed blocks: service line, type flag, request,
	/// spatial properties when the flag is 3), writes an ARCXML response and closes the connection.
	/// Connections that send nothing (pings) are just closed.
	/// </summary>
	public class ArcIMSServer
	{
		private TcpListener m_listener;

		public ArcIMSServer(int port)
		{
			m_listener = new TcpListener(IPAddress.Loopback, port);
			m_listener.Start();
			new Thread(Accept) { IsBackground = true }.Start();
		}

		public int Port
		{
			get { return ((IPEndPoint)m_listener.LocalEndpoint).Port; }
		}

		public void Stop()
		{
			m_listener.Stop();
		}

		private void Accept()
		{
			while (true)
			{
				TcpClient client;
				try
				{
					client = m_listener.AcceptTcpClient();
				}
				catch (Exception)
				{
					return;
				}
				ThreadPool.QueueUserWorkItem(delegate { Serve(client); });
			}
		}

		private static void Serve(TcpClient client)
		{
			using (client)
			{
				try
				{
					NetworkStream stream = client.GetStream();
					byte[] head = Read(stream, 4);
					if (head == null)
						return;
					string service = Encoding.UTF8.GetString(Read(stream, Length(head)));
					int flag = Length(Read(stream, 4));
					string request = Encoding.UTF8.GetString(Read(stream, Length(Read(stream, 4))));
					string spatial = flag == 3 ? Encoding.UTF8.GetString(Read(stream, Length(Read(stream, 4)))) : null;
					byte[] answer = Encoding.UTF8.GetBytes(Answer(service, request, spatial));
					stream.Write(answer, 0, answer.Length);
				}
				catch (Exception ex)
				{
					Console.Error.WriteLine(ex.Message);
				}
			}
		}

		/// <summary>
		/// Reads exactly count bytes; null when the peer closes before the first byte.
		/// </summary>
		private static byte[] Read(Stream stream, int count)
		{
			byte[] buffer = new byte[count];
			for (int done = 0, n; done < count; done += n)
			{
				n = stream.Read(buffer, done, count - done);
				if (n == 0)
				{
					if (done == 0 && count == 4)
						return null;
					throw new EndOfStreamException();
				}
			}
			return buffer;
		}

		private static int Length(byte[] bytes)
		{
			return IPAddress.NetworkToHostOrder(BitConverter.ToInt32(bytes, 0));
		}

		/// <summary>
		/// The ARCXML response to request: SERVICEINFO for GET_SERVICE_INFO, SERVICES for GETCLIENTSERVICES,
		/// otherwise an element named after the request. It names the service (and custom service and
		/// spatial properties when given) from the service line "ServiceName=..&amp;ClientVersion=..".
		/// </summary>
		public static string Answer(string service, string request, string spatial)
		{
			XmlDocument doc = new XmlDocument();
			doc.AppendChild(doc.CreateXmlDeclaration("1.0", "UTF-8", ""));
			XmlElement arcxml = doc.CreateElement("ARCXML");
			arcxml.SetAttribute("version", "1.1");
			XmlElement response = doc.CreateElement("RESPONSE");
			doc.AppendChild(arcxml).AppendChild(response);
			XmlElement answer;
			try
			{
				XmlDocument req = new XmlDocument();
				req.LoadXml(request);
				XmlNode r = req.SelectSingleNode("/ARCXML/REQUEST/*") ?? req.DocumentElement;
				answer = doc.CreateElement(r.Name == "GET_SERVICE_INFO" ? "SERVICEINFO" : r.Name == "GETCLIENTSERVICES" ? "SERVICES" : r.Name);
			}
			catch (XmlException ex)
			{
				answer = doc.CreateElement("ERROR");
				answer.InnerText = ex.Message;
			}
			foreach (string pair in service.Split('&'))
			{
				string[] nv = pair.Split(new char[] { '=' }, 2);
				if (nv[0] == "ServiceName" || nv[0] == "CustomService")
					answer.SetAttribute(nv[0].ToLower(), nv.Length > 1 ? nv[1] : "");
			}
			if (spatial != null)
				answer.SetAttribute("spatialproperties", spatial);
			response.AppendChild(answer);
			return doc.OuterXml;
		}

		public static void Main(string[] args)
		{
			ArcIMSServer server = new ArcIMSServer(args.Length > 0 ? int.Parse(args[0]) : 5300);
			Console.WriteLine("ArcIMS stand-in listening on 127.0.0.1:" + server.Port);
			Thread.Sleep(Timeout.Infinite);
		}
	}
}
