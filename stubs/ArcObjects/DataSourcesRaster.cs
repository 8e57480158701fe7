// Plain stand-in for ArcObjects' DataSourcesRaster: the raster workspace factory and raster workspace (datasets are the image files, FileWorkspaces.cs).
using System.IO;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Geodatabase;

namespace ESRI.ArcGIS.DataSourcesRaster
{
    public interface IRasterWorkspace { IRasterDataset OpenRasterDataset(string name); }
    public class RasterWorkspaceClass : WorkspaceClass, IRasterWorkspace
    {
        public RasterWorkspaceClass(string path) : base(path) { }
        public virtual IRasterDataset OpenRasterDataset(string name)
        {
            string file = Path.Combine(PathName, name);
            // A missing file throws FileNotFoundException here, whereas ArcObjects reports its
            // failures as COMException.
            if (!File.Exists(file)) throw new FileNotFoundException("Rasterdatei nicht gefunden: " + file, file);
            return RasterFiles.Open(file);
        }
    }

    [ProgId("esriDataSourcesRaster.RasterWorkspaceFactory")]
    public class RasterWorkspaceFactoryClass : FolderWorkspaceFactory, IRasterWorkspaceOpen
    {
        public override IWorkspace OpenFromFile(string fileName, int hWnd)
        {
            if (!Directory.Exists(fileName)) throw new DirectoryNotFoundException("Verzeichnis nicht gefunden: " + fileName);
            return new RasterWorkspaceClass(fileName);
        }
        public IRasterDataset OpenRasterDataset(string folder, string name) { return ((IRasterWorkspace)OpenFromFile(folder, 0)).OpenRasterDataset(name); }
    }
}
