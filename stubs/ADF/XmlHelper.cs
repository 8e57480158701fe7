// Stand-in for ESRI.ArcGIS.ADF.XmlHelper (ESRI ADF core), members called by part 001 only.
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Net;
using System.Xml;

namespace ESRI.ArcGIS.ADF
{
	public class XmlHelper
	{
		private XmlDocument m_doc;

		public XmlDocument Document
		{
			get { return m_doc; }
		}

		public bool LoadXML(string source, LoadType type)
		{
			XmlDocument doc = new XmlDocument();
			if (type == LoadType.Xml)
				doc.LoadXml(source);
			else if (type == LoadType.WebRequest)
			{
				using (WebResponse response = WebRequest.Create(source).GetResponse())
				using (Stream stream = response.GetResponseStream())
					doc.Load(stream);
			}
			else
			{
				string path = Path.IsPathRooted(source) || File.Exists(source) ? source : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, source);
				doc.Load(Path.GetFullPath(path));
			}
			m_doc = doc;
			return true;
		}

		/// <summary>
		/// The first element of that name in the document, the root element included; null if there is none.
		/// </summary>
		public XmlNode GetFirstChildXmlNodeFromRoot(string name)
		{
			return m_doc.GetElementsByTagName(name)[0];
		}

		/// <summary>
		/// All elements of that name below parent, at any depth, in document order; empty if there are none.
		/// </summary>
		public ArrayList GetRecursiveChildNodesFromParent(XmlNode parent, string name)
		{
			ArrayList list = new ArrayList();
			foreach (XmlNode node in ((XmlElement)parent).GetElementsByTagName(name))
				list.Add(node);
			return list;
		}

		/// <summary>
		/// The attribute's text, or null when the node has no such attribute.
		/// </summary>
		public string GetAttributeValue(XmlNode node, string attr)
		{
			XmlAttribute a = node.Attributes[attr];
			return a == null ? null : a.Value;
		}

		public int GetAttributeInt32Value(XmlNode node, string attr)
		{
			return int.Parse(GetAttributeValue(node, attr), CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// The element's text; "" for an empty element.
		/// </summary>
		public string GetElementValue(XmlNode node)
		{
			return node.InnerText;
		}
	}
}
