using System;
using System.Xml;
using System.Web;
using System.Collections;
using System.Xml.Serialization;
using ESRI.ArcGIS.ADF;

namespace ESRI.ArcGIS.ADF.Connection
{
	/// <summary>
	/// Holds Connection objects, each identified by its name and server type together.
	/// </summary>
	[Serializable]
	public class ConnectionManager:ThreadSafeCollection
	{
		Identity m_identity;

		public ConnectionManager(){
		}

		public ConnectionManager(Identity identity)
		{
			m_identity = identity;
		}		

		public ConnectionManager(string xmlUri, Identity identity):this(identity)
		{
			LoadType lType = LoadType.RelativePath;

			// We'll support setting up a ConnectionManager from both web and disk path
			if(xmlUri.IndexOf("http")>-1)
				lType = LoadType.WebRequest;
            Init(xmlUri, lType);
        }

		private void Init(string xmlUri, LoadType type)
		{
			XmlHelper tool = new XmlHelper();
			tool.LoadXML(xmlUri, type);
			this.ReadXml(tool.Document);
		}
	
		/// <summary>
		/// Adds a Connection to the ConnectionManager.
		/// </summary>
		/// <param name="newItem"></param>
		public void Add(Connection newItem)
		{
			// Give the connection a unique name if the client does not provide one. 
			// Or the specified name is already registered in the connection collections.
			if(newItem.Name == null || Find(newItem.Name, newItem.ServerType) != null)
				newItem.Name = this.generateName(newItem.Name);
			
			this.m_array.Add(newItem);			
		}

		/// <summary>
		/// Removes a Connection from the ConnectionManager.
		/// </summary>
		/// <param name="item"></param>
		public void Remove(Connection item)
		{
			this.m_array.Remove(item);
		}

		/// <summary>
		/// Finds a Connection in the ConnectionManager by name and serverType.
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		public Connection Find(string name, string serverType)
		{				
			for(int i = 0; i < m_array.Count; i++)
			{
				Connection con = m_array[i] as Connection;
				if(con.Name == name && con.ServerType == serverType)
					return con;
			}
			return null;
		}

		/// <summary>
		/// The Connection Manager indexer.
		/// </summary>
		public Connection this[int index]{
			get{ 
				if(this.m_array.Count>index)
					return this.m_array[index] as Connection;
				return null;
			}
		}

		protected override bool NameExists(string name)
		{
			for (int i = 0; i < m_array.Count; i++ )
			{
				if ((m_array[i] as Connection).Name == name )
					return true;
			}
			return false;
		}

		/// <summary>
		/// Creates a new connection object if connection doesn't exist.
		/// </summary>
		/// <param name="host"></param>
		/// <returns></returns>
		public IServerConnection ServerConnection(string host, string serverType)
		{
			Connection con;

			// We should search connection manager, if there's one existing with same name.
			// Should not compare the host, 'cause there might be other parameters causing 
			// different connection behaviors 
			con = Find(host, serverType);			
			if(con == null)
			{
				// use Default connectionMode and null ConnectionItemCollection
				con = new Connection(host, ConnectionMode.Default, this.m_identity, 0, 0);
				con.ServerType = serverType;
				IServerConnection s = null;
				try
				{
					s = con.ServerConnection();
				}
				catch 
				{
					// Any failure, including an unknown server type, is reported as
					// ConnectionNotFoundException, and the original exception is lost.
					throw new ConnectionNotFoundException(host);
				}
				this.Add(con);
				return s;
			}			
			return con.ServerConnection();
		}

        #region ----- Serialization -----
		
		public XmlDocument WriteXml()
		{
			XmlDocument doc = new XmlDocument();
		    // The root element is named after the namespace.
		    doc.LoadXml("<ESRI.ArcGIS.ADF.Connection></ESRI.ArcGIS.ADF.Connection>");
			XmlDeclaration decl = doc.CreateXmlDeclaration("1.0", null, null);		
			XmlNode con = doc.DocumentElement;
			doc.InsertBefore(decl, con);

			XmlNode mainnode = doc.CreateNode(XmlNodeType.Element, "ConnectionManager", "");		

			for(int i = 0; i < m_array.Count; i++){
				XmlNode conNode = (m_array[i] as Connection).WriteXml(doc);
				mainnode.AppendChild(conNode);
			}
		
			con.AppendChild(mainnode);
			return doc;
		}

		public void ReadXml(XmlDocument doc)
		{
			XmlHelper tool = new XmlHelper();
			// Reloads the document through its text so that XmlHelper owns its own copy.
			tool.LoadXML(doc.OuterXml, LoadType.Xml);
			XmlNode mainNode = tool.GetFirstChildXmlNodeFromRoot("ConnectionManager");

			ArrayList list = tool.GetRecursiveChildNodesFromParent(mainNode, "Connection");
			Connection conn = null;
			for(int i = 0; i < list.Count; i++)
			{
				conn = new Connection(this.m_identity);
				conn.ReadXml(list[i] as XmlNode);
				// Going through Add means a duplicate name and type pair in the file is renamed
				// instead of rejected.
				this.Add(conn);
			}
		}
		#endregion
	}
}
