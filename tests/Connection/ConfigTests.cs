/*
 * Checks that ConnectionManager reads a connection configuration and writes it back, with Head,
 * Tail and Con building the XML text. One test loads a temporary file and round-trips the WriteXml
 * output through a fresh manager, and the theory expects ReadXml to throw on malformed
 * connections.
 */
using System;
using System.IO;
using System.Xml;
using ESRI.ArcGIS.ADF.Connection;
using Xunit;

namespace Tests.Connection
{
	[Collection("Connection")]
	public class ConfigTests
	{
		const string Head = "<?xml version=\"1.0\"?><ESRI.ArcGIS.ADF.Connection><ConnectionManager>";
		const string Tail = "</ConnectionManager></ESRI.ArcGIS.ADF.Connection>";

		/// <summary>
		/// mode is a ready attribute fragment with its leading space, so an empty one leaves the
		/// attribute out; an empty inner gives a self-closing element.
		/// </summary>
		static string Con(string mode, string inner = "", string type = "arcims", string name = "ims://h:1/A")
		{
			return "<Connection primary=\"" + name + "\" serverType=\"" + type + "\"" + mode + " maxAttempts=\"3\" failedCheckInterval=\"2\"" + (inner == "" ? " />" : ">" + inner + "</Connection>");
		}

		[Fact]
		public void ReadsFileAndWritesItBack()
		{
			string path = Path.GetTempFileName();
			File.WriteAllText(path, Head + Con(" mode=\"failover\"", "<Alternate>ims://h:2/A</Alternate><Alternate /><Alternate>ims://h:3/A</Alternate>") + Con(" mode=\"RoundRobin\"") + Tail);
			ConnectionManager cm = new ConnectionManager(path, null);
			File.Delete(path);
			// empty Alternate skipped, mode name normalised, the duplicate name+type renamed
			string expected = Head + Con(" mode=\"Failover\"", "<Alternate>ims://h:2/A</Alternate><Alternate>ims://h:3/A</Alternate>") + Con(" mode=\"RoundRobin\"", name: "ims://h:1/A1") + Tail;
			Assert.Equal(expected, cm.WriteXml().OuterXml);
			ConnectionManager back = new ConnectionManager();
			back.ReadXml(cm.WriteXml());
			Assert.Equal(expected, back.WriteXml().OuterXml);
			// Index 1 holds h:3 because the empty Alternate was dropped, which leaves h:2 and h:3
			// as the alternates.
			Assert.Equal("ims://h:3/A", back.Find("ims://h:1/A", "arcims").Items[1].Name);
		}

		/// <summary>
		/// The cases are an unknown server type, no mode attribute, an unknown mode name, and two
		/// alternates with the same name.
		/// </summary>
		[Theory]
		[InlineData(" mode=\"Default\"", "", "foo")]
		[InlineData("", "", "arcims")]
		[InlineData(" mode=\"Sometimes\"", "", "arcims")]
		[InlineData(" mode=\"Failover\"", "<Alternate>x</Alternate><Alternate>x</Alternate>", "arcims")]
		public void RejectsBadConnection(string mode, string inner, string type)
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(Head + Con(mode, inner, type) + Tail);
			Assert.ThrowsAny<Exception>(() => new ConnectionManager().ReadXml(doc));
		}
	}
}
