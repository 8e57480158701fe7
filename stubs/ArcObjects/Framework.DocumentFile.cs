// Plain stand-in for ArcMap's document file (.mxd): the document's info, its map and the map's layers with their sources, as a small XML of its own.
using System.Linq;
using System.Xml.Linq;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.GISClient;

namespace ESRI.ArcGIS.Framework
{
    public static class DocumentFile
    {
        // <MapDocument Title Author Subject Comments><Map SpatialReference><Layer Name Type Visible [Workspace Dataset | Source]>(sublayers)</Layer>…
        public static void Save(MxDocumentClass doc, string path)
        {
            // Only the focus map is written, while an ArcMap document keeps every data frame and
            // the page layout as well.
            IMap map = doc.FocusMap;
            new XElement("MapDocument", new XAttribute("Title", doc.DocumentTitle ?? ""), new XAttribute("Author", doc.Author ?? ""),
                new XAttribute("Subject", doc.Subject ?? ""), new XAttribute("Comments", doc.Comments ?? ""),
                new XElement("Map", new XAttribute("SpatialReference", map.SpatialReference == null ? 0 : map.SpatialReference.FactoryCode),
                    Enumerable.Range(0, map.LayerCount).Select(i => Layer(map.get_Layer(i))))).Save(path);
        }

        static XElement Layer(ILayer layer)
        {
            XElement e = new XElement("Layer", new XAttribute("Name", layer.Name ?? ""), new XAttribute("Type", layer.GetType().Name), new XAttribute("Visible", layer.Visible));
            TableClass table = layer is IFeatureLayer ? ((IFeatureLayer)layer).FeatureClass as TableClass : null;
            object name = layer is IDataLayer ? ((IDataLayer)layer).DataSourceName : null;
            if (table != null)
                e.Add(new XAttribute("Workspace", table.Workspace == null ? "" : table.Workspace.PathName), new XAttribute("Dataset", table.Name));
            else if (layer is IRasterLayer)
                e.Add(new XAttribute("Source", ((IRasterLayer)layer).FilePath));
            else if (layer is MapServerLayerClass && ((MapServerLayerClass)layer).ServerObject != null)
                e.Add(new XAttribute("Source", ((MapServerLayerClass)layer).ServerObject.Name));
            else if (name is IWMSConnectionName && ((IWMSConnectionName)name).ConnectionProperties != null)
                e.Add(new XAttribute("Source", System.Convert.ToString(((IWMSConnectionName)name).ConnectionProperties.GetProperty("URL"))));
            ICompositeLayer composite = layer as ICompositeLayer;
            for (int i = 0; composite != null && i < composite.Count; i++)
                e.Add(Layer(composite.get_Layer(i)));
            return e;
        }
    }
}
