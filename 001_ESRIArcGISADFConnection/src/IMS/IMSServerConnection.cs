using System;

namespace ESRI.ArcGIS.ADF.Connection.IMS
{
	/// <summary>
	/// Base of the connections to an ArcIMS server: the service that each request is sent to.
	/// </summary>
	[Serializable]
	public abstract class IMSServerConnection : IServerConnection
	{
		private string m_serviceName;

		/// <summary>
		/// Name of the ArcIMS service the requests go to, e.g. World.
		/// </summary>
		public string ServiceName
		{
			get
			{
				return m_serviceName;
			}
			set
			{
				m_serviceName = value;
			}
		}

		public abstract bool IsAlive();

		public abstract string Send(string request);

		public abstract string Send(string request, string customservice);

		/// <summary>
		/// Nothing to release: the connections open and close their socket within each call.
		/// </summary>
		public void Dispose()
		{
		}
	}
}
