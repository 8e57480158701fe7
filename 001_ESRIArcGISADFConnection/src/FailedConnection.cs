namespace ESRI.ArcGIS.ADF.Connection
{
	/// <summary>
	/// Marks a server name that failed a ping. The Connection uses it as the value in its failed
	/// list, keyed by that name.
	/// </summary>
	internal class FailedConnection{
		public string Name;

		public FailedConnection(){
		}

		/// <summary>
		/// Creates a new FailedConnection object.
		/// </summary>
		public FailedConnection(string name){
			this.Name = name;
		}
	}
}
