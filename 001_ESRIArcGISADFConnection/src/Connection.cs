using System;
using System.Xml;
using System.Web;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using ESRI.ArcGIS.ADF;

namespace ESRI.ArcGIS.ADF.Connection
{
	/// <summary>
	/// Holds a primary server name plus alternate items and picks which server to connect to
	/// according to the mode.
	/// </summary>
	[Serializable]
	public class Connection{

		private ConnectionItemCollection m_conItems = null;
		private Hashtable m_failedConnections = null;
		private string m_name = null;
		private int m_activeIndex = -1;		
		private int m_currentAttempts = 0;
		private ConnectionMode m_mode = ConnectionMode.RoundRobin;
		private int m_failedCheckInterval = 5;
		private int m_maxAttempts = 20;
		private string m_serverType="";
		internal IServerConnectionFactory m_serverConnectionFactory = null;
		private Identity m_identity;
		/// <summary>
		/// Shared by all instances (synchronized) and keyed by the exact server type string, so
		/// each factory is created once per type string.
		/// </summary>
		private static Hashtable m_factoryTable = null;

		public Connection(){
			m_conItems = new ConnectionItemCollection();
			m_failedConnections = new Hashtable(5);
			if (m_factoryTable == null)
				m_factoryTable = Hashtable.Synchronized(new Hashtable());
		}

		public Connection(Identity identity):this()
		{
			m_identity = identity;
		}

		public Connection(Identity identity, string serverType) : this()
		{
			m_identity = identity;
			ServerType = serverType;
		}
		public Connection(string name, Identity identity):this()
		{
			this.m_name = name;
			this.m_identity = identity;
		}

		public Connection(string name, Identity identity, string serverType):this()
		{
			this.m_name = name;
			this.m_identity = identity;
			ServerType = serverType;
		}

		/// <summary>
		/// Uses an empty primary name, so only the alternates in Items name real servers.
		/// </summary>
		public Connection(ConnectionMode mode, Identity identity, int failedCheckInterval, int maxAttempts) : this("", mode, identity, failedCheckInterval, maxAttempts)
		{
		}

		public Connection(string name, ConnectionMode mode, Identity identity, int failedCheckInterval, int maxAttempts):this(name, identity)
		{
			this.m_mode = mode;
			this.m_failedCheckInterval = failedCheckInterval;
			this.m_maxAttempts = maxAttempts;
		}

		[XmlAttribute("serverType")]
		public string ServerType
		{
			get
			{
				return m_serverType;
			}

			// Setting the type also resolves the factory, which becomes null for a type that is
			// neither "arcgis" nor "arcims".
			set
			{
				m_serverType = value;
				ServerConnectionFactory(m_serverType);
			}
		}

		[XmlArray, XmlArrayItemAttribute(typeof(ConnectionItem))]
		public ConnectionItemCollection Items
		{
			get
			{
				return m_conItems;
			}
			set
			{
				m_conItems = value;
			}
		}

		/// <summary>
		/// Holds -1 for the primary name, otherwise the index of the next item to hand out.
		/// </summary>
		[XmlIgnore]
		public int ActiveConnectionItemIndex
		{
			set
			{
				m_activeIndex = value;
			}
			get
			{
				return m_activeIndex;
			}
		}

		[XmlAttribute("primary")]
		public string Name
		{
			set
			{
				m_name = value;
			}
			get
			{
				return m_name;
			}
		}

		[XmlIgnore]
		public int FailedCheckInterval
		{
			set
			{
				m_failedCheckInterval = value;
			}
			get
			{
				return m_failedCheckInterval;
			}
		}

		[XmlAttribute("mode")]
		public ConnectionMode ConnectionMode
		{
			set
			{
				m_mode = value;
			}
			get
			{
				return m_mode;
			}
		}

		public Identity Identity
		{
			get
			{
				return m_identity;
			}
			set
			{
				m_identity = value;
			}
		}

		/// <summary> 
		/// Pings the Connection's Name property and sees if it's running.
		/// </summary> 
		/// <returns>
		/// True if it is running, Else returns False.
		/// </returns> 
		public bool Ping(string serverName){
			bool running = false;
			string nameToPing = m_name;
			if(serverName != null && serverName.Length > 0){
				nameToPing = serverName;
			}
			IServerConnection sc = null;
			try{
				// Throws a NullReferenceException when no factory was resolved; the catch then
				// reports the server as not running.
				sc = m_serverConnectionFactory.CreateServerConnection(nameToPing, m_identity);
				running = sc.IsAlive();
			} catch(System.Exception){
				running = false;
			}finally{
				// We need to release the connection now.
				if (sc != null)
					sc.Dispose();
			}
			
			return running;
		}		

		/// <summary>
		/// Resets the index after a success so the next failover starts again from the primary
		/// server.
		/// </summary>
		internal IServerConnection Failover()
		{
			string s = getServerName(null);
			if (s == null)
				throw new FailoverException(this.Name);
			IServerConnection con = m_serverConnectionFactory.CreateServerConnection(s, m_identity);
			if (con == null || !con.IsAlive())
			{
				if (con != null)
					con.Dispose();
				throw new ConnectionFailedException(s);
			}
			this.m_activeIndex = -1;
			return con;
		}

		internal IServerConnection NextRoundRobinConnection()
		{
			string s = this.getServerName(null);
			if (s == null)
				throw new RoundRobinException(this.m_name);
			IServerConnection con = m_serverConnectionFactory.CreateServerConnection(s, m_identity);
			if (con == null || !con.IsAlive())
			{
				if (con != null)
					con.Dispose();
				throw new ConnectionFailedException(s);
			}
			return con;
		}

		/// <summary>
		/// Recurses through the alternates until a server answers, the attempt count reaches
		/// m_maxAttempts, or every name, primary included, is marked failed. When every name had
		/// failed on an earlier call, all of them are tried again.
		/// </summary>
		private string getServerName(string nm)
		{
			if (this.allConnectionsFailed())
				m_failedConnections.Clear();

			string serverName = this.m_name;

			//Check to see if a specific name has been passed in.
			if(nm != null)
				serverName = nm;

			//If this is the next round robin conn, change the name to point to the next one in the arrayList.
			if(nm == null && this.m_mode.Equals(ConnectionMode.RoundRobin))
				serverName = this.getNextConnectionName();
			
			FailedConnection fc = null;
			
			//check to see if the server name has failed in the past and return fail
			//info.
			if (m_failedConnections.Contains(serverName))
				fc = m_failedConnections[serverName] as FailedConnection;
			
			//fc is the failed connection being pinged to get current status.
			if(fc != null){
				//Check to see if it needs to be changed to noPing mode.
				if(this.retryServerConnection(fc))
					serverName = fc.Name;
				else
					serverName = this.getNextConnectionName();
			}

			//Ping the connection and check if it's alive.
			if(this.checkConnection(serverName) == false){
				//Deal with the connection being dead.
				if(m_currentAttempts >= m_maxAttempts)
					throw new MaxConnectionException(m_maxAttempts);
				else
					// Failed to connect to one connection, but has not reach max number of attempts.
					// so try the rest of the servers in the connection item list.
					serverName = getServerName(this.getNextConnectionName());
			}
			return serverName;
		}

		/// <summary>
		/// Rotates through the primary name (index -1) and then Items[0..Count-1], wrapping back to
		/// -1.
		/// </summary>
		private string getNextConnectionName(){

			if(!m_mode.Equals(ConnectionMode.RoundRobin)){
				//Make sure it increments at least once if it's
				//in the first constructor.
				if(m_activeIndex == -1)
					m_activeIndex++;
			}

			string s = null;
			//Check to make sure we aren't just going in circles here.
			if(allConnectionsFailed())
				throw new RecoveryFailedException(this.m_name);
			
			//Check if there's any servers that we can failover to.
			if(m_conItems.Count == 0 && !m_mode.Equals(ConnectionMode.Default))
				throw new EmptyServerListException(m_name, m_mode);

			//Go through the connections
			if(m_activeIndex < 0){
				s = m_name;
				m_activeIndex++;
			} else {
				s = m_conItems[m_activeIndex].Name;
				m_activeIndex++;
				if(m_activeIndex >= m_conItems.Count)
					m_activeIndex = -1;
			}
			return s;
		}

		/// <summary>
		/// Failed names are keyed by name, so the count only reaches Count + 1 when the primary and
		/// every alternate have each failed under a distinct name.
		/// </summary>
		private bool allConnectionsFailed(){
			//Plus one to account for the base server name.
			return this.m_failedConnections.Count == this.m_conItems.Count + 1;
		}

		private bool checkConnection(string nm){
			//Convenient Ping wrapper.
			bool running = Ping(nm);
			if(!running){
				// Each dead ping counts toward m_maxAttempts, and one successful ping resets the
				// count to zero.
				m_currentAttempts++;
				addServerToFailedConnections(nm);				
				return running;
			}else{
				m_currentAttempts = 0;
				return running;
			}
		}

		/// <summary>
		/// Re-pings a failed server only every m_failedCheckInterval calls; a value of 0 re-pings
		/// on every call. With the interval at 5, attempts 5, 10, 15 and so on trigger a ping.
		/// </summary>
		private bool retryServerConnection(FailedConnection fcon)
		{
			bool retry = false;

			m_currentAttempts++;
			//If we're supposed to check again.
			if(m_failedCheckInterval == 0 ||
				m_currentAttempts % m_failedCheckInterval == 0){

				//We're pinging the connection, if it's running then remove it
				//from the list of failed connections.
				if(checkConnection(fcon.Name)){
					m_failedConnections.Remove(fcon.Name);
					retry = true;
				}
			}
			return retry;
		}

		private void addServerToFailedConnections(string serverName)
		{
			if(!m_failedConnections.ContainsKey(serverName)){
				//Add to the connectionsToBeChecked list.
				FailedConnection fcon = new FailedConnection(serverName);
				m_failedConnections.Add(serverName, fcon);
			}
		}

		public IServerConnection ServerConnection()
		{
			return ServerConnection(this.ConnectionMode);
		}
		/// <summary>
		/// Default mode connects to Name directly, with no ping or failover.
		/// </summary>
		public IServerConnection ServerConnection(ConnectionMode connectionMode)
		{
			IServerConnection c = null;

			//Server connection could be nil if object is being used to calculate ping only
			if(m_serverConnectionFactory == null)
				ServerConnectionFactory(this.ServerType);

			switch (connectionMode) 
			{
				case ConnectionMode.Default:
					c = m_serverConnectionFactory.CreateServerConnection(this.Name, m_identity);
					break;
				case ConnectionMode.Failover:
					c = this.Failover();
					break;
				case ConnectionMode.RoundRobin:
					c = this.NextRoundRobinConnection();
					break;
			}

			return c;
		}

		public XmlNode WriteXml(XmlDocument doc)
		{
			XmlNode mainnode = doc.CreateNode(XmlNodeType.Element, "Connection", "");	
			
			XmlAttribute name = doc.CreateAttribute("primary");
            name.Value=Name;
            mainnode.Attributes.Append(name);
			
            XmlAttribute serverType = doc.CreateAttribute("serverType");
			serverType.Value = m_serverType;
		    mainnode.Attributes.Append(serverType);

            XmlAttribute mode = doc.CreateAttribute("mode");
			mode.Value = Enum.GetName(typeof(ConnectionMode), m_mode);
			mainnode.Attributes.Append(mode);

			XmlAttribute maxAttempts = doc.CreateAttribute("maxAttempts");
			maxAttempts.Value = Convert.ToString(m_maxAttempts);
			mainnode.Attributes.Append(maxAttempts);

			XmlAttribute failedCheckInterval = doc.CreateAttribute("failedCheckInterval");
			failedCheckInterval.Value = Convert.ToString(m_failedCheckInterval);
			mainnode.Attributes.Append(failedCheckInterval);

			for(int i = 0; i < m_conItems.Count; i++){
				XmlNode itemnode = m_conItems[i].WriteXml(doc);
				mainnode.AppendChild(itemnode);
			}

			return mainnode;
		}

		public void ReadXml(XmlNode node)
		{
			XmlHelper tool = new XmlHelper();

			//Get the set value of the base server name.
			Name = tool.GetAttributeValue(node, "primary");
			
			this.m_serverType = tool.GetAttributeValue(node, "serverType");
			
			//The flags that were set.
			string mode = tool.GetAttributeValue(node, "mode");

			// Throws when the mode attribute is missing or is not a ConnectionMode name. Matching
			// ignores case.
			m_mode = (ConnectionMode)Enum.Parse(typeof(ConnectionMode), mode, true);			

			this.m_maxAttempts = tool.GetAttributeInt32Value(node, "maxAttempts");
			this.m_failedCheckInterval = tool.GetAttributeInt32Value(node, "failedCheckInterval");

			ServerConnectionFactory(this.m_serverType);
			// An unknown server type makes the whole configuration fail to load.
			if (this.m_serverConnectionFactory == null)
				throw new System.Exception();

			System.Collections.ArrayList list = tool.GetRecursiveChildNodesFromParent(node, "Alternate");

			//Put all the xml nodes from the above list into the connectionItems.
			XmlNode tnode;
			ConnectionItem conItem;
			string tvalue = "";

			for(int i = 0; i < list.Count; i++){
				tnode = list[i] as XmlNode;
				tvalue = tool.GetElementValue(tnode);

				// Empty Alternate elements are skipped. A duplicate name makes Items.Add throw.
				if(tvalue.Length > 0)
				{
					conItem = new ConnectionItem(tvalue);
					this.Items.Add(conItem);
				}
			}
		}

        private void ServerConnectionFactory(string serverType)
		{
            m_serverConnectionFactory = null;
			
			// Looks up the exact string first, but creates the factory by comparing the
			// lower-cased type, so "ArcGIS" and "arcgis" get separate table entries.
			if (m_factoryTable.ContainsKey(serverType))
			{
                m_serverConnectionFactory = (IServerConnectionFactory)m_factoryTable[serverType];
                return;
            }
			if (serverType.ToLower() == "arcgis")
			{
                m_serverConnectionFactory = AGSBridge.CreateArcGISConnectionFactory();
            }
			else if (serverType.ToLower() == "arcims")
            {
                m_serverConnectionFactory = new ESRI.ArcGIS.ADF.Connection.IMS.IMSServerConnectionFactory();
            }
			if (m_serverConnectionFactory != null)
				m_factoryTable[serverType] = m_serverConnectionFactory;
		}
	}
}
