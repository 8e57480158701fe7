// Plain stand-in for ArcObjects' ArcMapUI: the ArcMap document whose map is also its active view.
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Framework;

namespace ESRI.ArcGIS.ArcMapUI
{
    public interface IMxApplication { }
    public interface IContentsView { void Refresh(object item); }
    public class ContentsViewClass : IContentsView { public void Refresh(object item) { } }

    public interface IMxDocument { IMap FocusMap { get; set; } IActiveView ActiveView { get; set; } ILayer SelectedLayer { get; } IContentsView CurrentContentsView { get; } }

    public class MxDocumentClass : IMxDocument, IDocument, IDocumentDirty2, IDocumentInfo2
    {
        IMap map;
        public MxDocumentClass() { Reset(); }
        // A new document keeps this object (callers hold it) and starts again with an empty map.
        public void Reset() { FocusMap = new MapClass(); SelectedLayer = null; Author = Subject = Comments = DocumentTitle = Path = null; }
        public IMap FocusMap { get { return map; } set { map = value; if (value is IActiveView) ActiveView = (IActiveView)value; } }
        public IActiveView ActiveView { get; set; }
        // The host sets SelectedLayer when a layer is picked in its layer list, as ArcMap's table of contents does.
        public ILayer SelectedLayer { get; set; }
        public IContentsView CurrentContentsView { get; } = new ContentsViewClass();
        public void SetClean() { }
        public string Author { get; set; }
        public string Subject { get; set; }
        public string Comments { get; set; }
        public string DocumentTitle { get; set; }
        public string Path { get; set; }
    }
}
