/*
 * Unit tests of three model classes without a host. Thema compares and hashes by its file path and
 * clones its arrays. DissolveField's text and XML forms depend on its delimiter index. Tbims is
 * written with an XmlTextWriter and read back through its XmlElement constructor.
 */
using System.IO;
using System.Text;
using System.Xml;
using XMLStructDockable;
using Xunit;

namespace Tests.AddIn
{
	public class ModelTests
	{
		[Fact]
		public void ThemaEqualsByPathAndCloneCopiesArrays()
		{
			Thema a = new Thema(@"C:\fb\a.xml") { Name = "A", Fachbereich = "Kataster", Gruppe = new[] { "G1" }, PosGruppe = new[] { 2 }, PosThema = 3 };
			Thema b = new Thema(@"C:\fb\a.xml") { Name = "B" };
			// Equality and hash code depend only on the constructor's path, so different names
			// still match, while a path differing only in letter case does not.
			Assert.True(a.Equals(a, b));
			Assert.False(a.Equals(a, new Thema(@"C:\FB\a.xml")));
			Assert.Equal(a.GetHashCode(a), a.GetHashCode(b));

			// The clone must keep "G1" and 2 after a's arrays are changed, so Clone gives c its
			// own Gruppe and PosGruppe arrays.
			Thema c = (Thema)a.Clone();
			a.Gruppe[0] = "X";
			a.PosGruppe[0] = 9;
			Assert.Equal("G1", c.Gruppe[0]);
			Assert.Equal(2, c.PosGruppe[0]);
			Assert.Equal(new object[] { "A", "Kataster", 3 }, new object[] { c.Name, c.Fachbereich, c.PosThema });
		}

		[Fact]
		public void DissolveFieldFormatsWithDelimiter()
		{
			DissolveField f = new DissolveField(";Name:") { idxTrenner = 5 };
			Assert.Equal("Name", f.ToString());
			Assert.Equal("(Name)", f.ToStringPres());
			Assert.Equal("(Wert)", f.ToStringPres("Wert"));
			// Index 5 yields parentheses, 0 appends ";", an out-of-range 99 adds no delimiter, and
			// index 6 is written to XML as "[]".
			Assert.False(f.ShowPres);
			f.idxTrenner = 0;
			Assert.Equal("Name;", f.ToStringPres());
			f.idxTrenner = 99;
			Assert.Equal("Name", f.ToStringPres());
			XmlElement x = (XmlElement)new DissolveField("Nr") { idxTrenner = 6 }.ToStringXML(new XmlDocument());
			Assert.Equal("Nr", x.GetAttribute("Name"));
			Assert.Equal("[]", x.GetAttribute("Delimiter"));
		}

		[Fact]
		public void TbimsWrittenAndReadBack()
		{
			Tbims t = new Tbims(new[] { "Kat", "srv", "u", "p" }) { GetServer = true };
			StringWriter sw = new StringWriter();
			XmlTextWriter w = new XmlTextWriter(sw);
			t.WriteXML(w);
			w.Flush();
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(sw.ToString());
			Tbims r = new Tbims(doc.DocumentElement);
			// Both flags come back true after the round trip, while an element holding only an
			// alias reads GetFBs as false.
			Assert.Equal(new object[] { "Kat", "srv", "u", "p", true, true }, new object[] { r.Alias, r.Name, r.User, r.Pwd, r.GetFBs, r.GetServer });
			// A Tbims built from "Kat" alone counts as equal to the full one read back.
			Assert.True(r.Equals(r, new Tbims("Kat")));
			doc.LoadXml("<TBIMS alias='x'/>");
			Assert.False(new Tbims(doc.DocumentElement).GetFBs);
		}
	}
}
