/*
 * Holds one alternate server name for a Connection and reads or writes it as the text of an
 * Alternate element; Connection steps through these names in list order for failover and round
 * robin.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

namespace ESRI.ArcGIS.ADF.Connection
{
	[Serializable]
	public class ConnectionItem
	{
		private string m_name = null;
		public ConnectionItem()
		{
			// The name starts empty rather than null, so WriteXml writes empty text when no name
			// was set.
			this.m_name = "";
		}

		/// <summary>
		/// Creates a new ConnectionItem object.
		/// </summary>
		public ConnectionItem(string name):this()
		{
			this.m_name = name;
		}

        /// <summary>
		/// Gets or sets the ConnectionItem's name.
		/// </summary>
		[XmlText]
		public string Name{
			set{
				this.m_name = value;
			}get{
				return this.m_name;
			}
		}
		public void ReadXml(XmlNode node)
		{
			XmlHelper tool = new XmlHelper();
			Name = tool.GetElementValue(node);
		}
		public XmlNode WriteXml(XmlDocument doc)
		{
			// Keep the element name Alternate: Connection.ReadXml looks for elements by that name
			// and skips any with empty text.
			XmlNode mainnode = doc.CreateNode(XmlNodeType.Element, "Alternate", "");
			mainnode.InnerText = Name;
			return mainnode;
		}
	}
}
