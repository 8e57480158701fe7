namespace ESRI.ArcGIS.ADF.Connection.IMS
{
	/// <summary>
	/// Defines the URI scheme for a particular connection as defined in the ims:// type connection string.
	/// </summary>
    public enum Scheme
	{
		// Specifies that an HTTP connection should be created.
		HTTP = 0,

		// Specifies that a secure (Certificate) connection should be created.
		HTTPS = 1,

		// Specifies that a TCP/IP connection should be created.
		TCP = 2
	}
}
