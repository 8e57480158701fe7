// Plain stand-in for ArcObjects' DataSourcesFile: the shapefile workspace factory (a workspace is a folder of shapefiles and dBase files, FileWorkspaces.cs).
using System.Runtime.InteropServices;
using ESRI.ArcGIS.Geodatabase;

namespace ESRI.ArcGIS.DataSourcesFile
{
    [ProgId("esriDataSourcesFile.ShapefileWorkspaceFactory")]
    public class ShapefileWorkspaceFactoryClass : FolderWorkspaceFactory
    {
        public override IWorkspace OpenFromFile(string fileName, int hWnd) { base.OpenFromFile(fileName, hWnd); return new ShapefileWorkspaceClass(fileName); }
    }
}
