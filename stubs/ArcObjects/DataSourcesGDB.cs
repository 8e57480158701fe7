// Plain stand-in for ArcObjects' DataSourcesGDB: the scratch workspace factory (a folder under the temp directory).
using System;
using System.IO;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;

namespace ESRI.ArcGIS.DataSourcesGDB
{
    public interface IScratchWorkspaceFactory2 { IWorkspace DefaultScratchWorkspace { get; } IWorkspace CurrentScratchWorkspace { get; set; } }
    public class ScratchWorkspaceFactoryClass : FolderWorkspaceFactory, IScratchWorkspaceFactory2
    {
        static IWorkspace current;
        public IWorkspace DefaultScratchWorkspace
        {
            get { string dir = Path.Combine(Path.GetTempPath(), "scratch"); Directory.CreateDirectory(dir); return OpenFromFile(dir, 0); }
        }
        public IWorkspace CurrentScratchWorkspace { get { return current; } set { current = value; } }
    }

    // ArcSDE connections: there is no ArcSDE here, so opening fails with a message (a PostgreSQL workspace is filled in later).
    public class SdeWorkspaceFactoryClass : FolderWorkspaceFactory
    {
        public override IWorkspace Open(IPropertySet connectionProperties, int hWnd) { throw new NotSupportedException("Keine ArcSDE-Verbindung verfügbar: " + Convert.ToString(connectionProperties.GetProperty("SERVER")) + "/" + Convert.ToString(connectionProperties.GetProperty("DATABASE"))); }
    }
}
