// Plain stand-in for ArcObjects' DataSourcesGDB: the scratch workspace factory (one geodatabase, kept in memory, under the temp directory) and the database workspace factory (PostgreSQL).
using System;
using System.IO;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;

namespace ESRI.ArcGIS.DataSourcesGDB
{
    public interface IScratchWorkspaceFactory2 { IWorkspace DefaultScratchWorkspace { get; } IWorkspace CurrentScratchWorkspace { get; set; } }
    public class ScratchWorkspaceFactoryClass : FolderWorkspaceFactory, IScratchWorkspaceFactory2
    {
        static IWorkspace current, scratch;
        public IWorkspace DefaultScratchWorkspace
        {
            get { string dir = Path.Combine(Path.GetTempPath(), "scratch"); Directory.CreateDirectory(dir); return scratch ?? (scratch = new WorkspaceClass(dir)); }
        }
        public IWorkspace CurrentScratchWorkspace { get { return current; } set { current = value; } }
    }

    // Database connections: the workspace is the PostgreSQL database named by the connection properties (PgWorkspaceClass).
    public class SdeWorkspaceFactoryClass : FolderWorkspaceFactory
    {
        public override IWorkspace Open(IPropertySet connectionProperties, int hWnd) { return new PgWorkspaceClass(connectionProperties); }
    }
}
