using System;

namespace ESRI.ArcGIS.ADF.Connection
{
	/// <summary>
	/// Defines the methods and properties that a Server Connection must implement.
	/// </summary>
    public interface IServerConnection: IDisposable
	{
        /// <summary>
        /// Reports whether the server can be reached; the TCP version connects and then
        /// disconnects.
        /// </summary>
        bool IsAlive();
	}
}
