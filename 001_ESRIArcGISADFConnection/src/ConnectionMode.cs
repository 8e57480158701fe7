namespace ESRI.ArcGIS.ADF.Connection
{
    /// <summary>
    /// Enumerator for Connection Modes in the Connection Pooling class
    /// </summary>
    public enum ConnectionMode
    {
        /// <summary>
        /// Default is 0, the value an unset ConnectionMode field holds.
        /// </summary>
        Default = 0,
        Failover = 1,
        RoundRobin = 2
    }
}
