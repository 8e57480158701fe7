// Plain stand-in for ArcObjects' Output: TIFF exporters that keep their settings; FinishExporting writes the image and its world file (RasterFiles.cs).
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.Geometry;

namespace ESRI.ArcGIS.Output
{
    public enum esriExportImageType { esriExportImageTypeTrueColor, esriExportImageTypeCMYK }
    public interface IExport { double Resolution { get; set; } IEnvelope PixelBounds { get; set; } string ExportFileName { get; set; } string Filter { get; } int StartExporting(); void FinishExporting(); void Cleanup(); }
    public interface IExportTIFF { bool GeoTiff { get; set; } }
    public interface IExportImage { esriExportImageType ImageType { get; set; } IColor BackgroundColor { get; set; } }
    public interface IWorldFileSettings { IEnvelope MapExtent { get; set; } bool OutputWorldFile { get; set; } }
    public interface IExporter { short Resolution { get; set; } IEnvelope PixelBounds { get; set; } string ExportFileName { get; set; } string Filter { get; } bool ClipToGraphicExtent { get; set; } int StartExporting(); void FinishExporting(); }
    public interface IOutputCleanup { void Cleanup(); }

    public class ExportTIFF : IExport, IExportTIFF, IExportImage, IWorldFileSettings, IExporter, IOutputCleanup
    {
        public double Resolution { get; set; } = 96;
        short IExporter.Resolution { get { return (short)Resolution; } set { Resolution = value; } }
        public IEnvelope PixelBounds { get; set; }
        public string ExportFileName { get; set; }
        public string Filter { get { return "TIFF (*.tif)|*.tif"; } }
        /// <summary>
        /// The flag is only stored: the written TIFF carries no georeferencing tags, where
        /// ArcObjects embeds them when GeoTiff is set.
        /// </summary>
        public bool GeoTiff { get; set; }
        public esriExportImageType ImageType { get; set; } = esriExportImageType.esriExportImageTypeTrueColor;
        public IColor BackgroundColor { get; set; }
        public IEnvelope MapExtent { get; set; }
        public bool OutputWorldFile { get; set; }
        public bool ClipToGraphicExtent { get; set; }
        /// <summary>
        /// This returns 0, where ArcObjects returns a device-context handle to draw the map into,
        /// so nothing drawn reaches the file that FinishExporting writes.
        /// </summary>
        public virtual int StartExporting() { return 0; }
        public virtual void FinishExporting() { DataSourcesRaster.RasterFiles.Export(this); }
        public void Cleanup() { }
    }
    public class ExportTIFFClass : ExportTIFF { }
    public class TiffExporter : ExportTIFF { }
    public class TiffExporterClass : TiffExporter { }
}
