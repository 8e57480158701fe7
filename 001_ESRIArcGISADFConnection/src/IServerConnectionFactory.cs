using ESRI.ArcGIS;

namespace ESRI.ArcGIS.ADF.Connection
{
    /// <summary>
    /// Creates a connection from a connection string and the identity given with it.
    /// </summary>
    public interface IServerConnectionFactory
    {
        /// <summary>
        /// Creates an ESRI.ArcGIS.ADF.Connection.IServerConnection
        /// </summary>
        /// <param name="connectionString"></param>
        /// <returns></returns>
        IServerConnection CreateServerConnection(string connectionString, Identity identity);
    }
}
