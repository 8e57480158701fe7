// Plain stand-in for ArcObjects' DataSourcesFile: the shapefile workspace factory (a workspace is a folder, kept with its path).
using System.Runtime.InteropServices;
using ESRI.ArcGIS.Geodatabase;

namespace ESRI.ArcGIS.DataSourcesFile
{
    [ProgId("esriDataSourcesFile.ShapefileWorkspaceFactory")]
    public class ShapefileWorkspaceFactoryClass : FolderWorkspaceFactory { }
}
