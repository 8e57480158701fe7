/*
 * Holds one TBIMS entry (alias, name, user, password and two flags) and round-trips it through
 * XML: the XmlNode constructor reads the same attributes that WriteXML writes. The class is also
 * its own equality comparer and matches entries by alias alone.
 */
using System.Collections.Generic;
using System.Xml;

namespace XMLStructDockable
{
	public class Tbims : IEqualityComparer<Tbims>
	{
		private string name;
		private string alias;
		private string user;
		private string pwd;
		private bool fbs;
		private bool server;

		public Tbims(string alias)
		{
			Alias = alias;
			// Only this constructor and the array constructor set fbs to true; an entry read from
			// XML without a getFBs attribute keeps false.
			fbs = true; server = false;
		}
		public Tbims(XmlNode node)
		{
			foreach (XmlAttribute a in node.Attributes)
			{
				if (a.Name == "alias") alias = a.Value;
				if (a.Name == "name") name = a.Value;
				if (a.Name == "user") user = a.Value;
				if (a.Name == "pwd") pwd = a.Value;
				// The comparison ignores case, so the True and False that bool.ToString writes
				// read back correctly; any other text gives false.
				if (a.Name == "getFBs") fbs = (a.Value.ToLower() == "true" ? true : false);
				if (a.Name == "getServer") server = (a.Value.ToLower() == "true" ? true : false);
			}
		}
		public Tbims(string[] arTBIMS)
		{
			// An array that does not have exactly four items leaves every field at its default.
			if (arTBIMS.Length == 4)
			{
				alias = arTBIMS[0];
				name = arTBIMS[1];
				user = arTBIMS[2];
				pwd = arTBIMS[3];
				fbs = true;
			}
		}
		public string Name
		{
			get { return name; }
			set { name = value; }
		}
		public string Alias
		{
			get { return alias; }
			set { alias = value; }
		}
		public string User
		{
			get { return user; }
			set { user = value; }
		}
		public string Pwd
		{
			get { return pwd; }
			set { pwd = value; }
		}
		public bool GetFBs
		{
			get { return fbs; }
			set { fbs = value; }
		}
		public bool GetServer
		{
			get { return server; }
			set { server = value; }
		}
		public void WriteXML(XmlTextWriter w)
		{
			if (w == null) return;
			w.WriteStartElement("TBIMS");	// Start <TBIMS ...
			w.WriteAttributeString("alias", this.alias);
			w.WriteAttributeString("name", this.name);
			w.WriteAttributeString("user", this.user);
			w.WriteAttributeString("pwd", this.pwd);
			w.WriteAttributeString("getFBs", this.fbs.ToString());
			w.WriteAttributeString("getServer", this.server.ToString());
			w.WriteEndElement(); // </TBIMS>
		}
		public int GetHashCode(Tbims fb)
		{
			return fb.Alias == null ? 0 : fb.Alias.GetHashCode();
		}
		/// <summary>
		/// Entries with the same Alias are equal even when name, user or password differ.
		/// GetHashCode hashes Alias to match this, using 0 for a null alias.
		/// </summary>
		public bool Equals(Tbims fb1, Tbims fb2)
		{
			// only check alias!
			if (fb1.Alias == fb2.Alias) return true;
			return false;
		}
	}
}
