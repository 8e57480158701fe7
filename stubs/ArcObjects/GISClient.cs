// Plain stand-in for ArcObjects' GISClient: WMS connection names and descriptions, ArcGIS Server connections; no request leaves the machine.
using System.Collections.Generic;
using System.Linq;
using ESRI.ArcGIS.esriSystem;

namespace ESRI.ArcGIS.GISClient
{
    public interface IWMSConnectionName { IPropertySet ConnectionProperties { get; set; } }
    // ServiceDescription is what a WMS would answer; the host or a test sets it (null: the service is unknown).
    public class WMSConnectionNameClass : IWMSConnectionName, IName
    {
        public IPropertySet ConnectionProperties { get; set; }
        public IWMSServiceDescription ServiceDescription { get; set; }
        public dynamic Open() { return this; }
    }
    public interface IWMSServiceDescription { string WMSTitle { get; } int LayerDescriptionCount { get; } IWMSLayerDescription get_LayerDescription(int index); }
    public interface IWMSLayerDescription { string Name { get; } string Title { get; } int LayerDescriptionCount { get; } IWMSLayerDescription get_LayerDescription(int index); }
    public class WMSLayerDescriptionClass : IWMSServiceDescription, IWMSLayerDescription
    {
        public readonly List<IWMSLayerDescription> Children = new List<IWMSLayerDescription>();
        public string Name { get; set; }
        public string Title { get; set; }
        public string WMSTitle { get { return Title; } }
        public int LayerDescriptionCount { get { return Children.Count; } }
        public IWMSLayerDescription get_LayerDescription(int index) { return Children[index]; }
    }

    public interface IAGSServerObjectName { string Name { get; set; } string Type { get; set; } }
    public interface IAGSServerObjectName3 : IAGSServerObjectName { }
    // Opening a map server object name gives the map server (only its default map name is known here).
    public class AGSServerObjectNameClass : IAGSServerObjectName3, IName, ESRI.ArcGIS.Carto.IMapServer
    {
        public string Name { get; set; }
        public string Type { get; set; }
        public dynamic Open() { return this; }
        public string DefaultMapName { get { return "Layers"; } }
    }
    public interface IAGSEnumServerObjectName { IAGSServerObjectName Next(); }
    public class AGSEnumServerObjectNameClass : IAGSEnumServerObjectName
    {
        readonly List<IAGSServerObjectName> items; int pos;
        public AGSEnumServerObjectNameClass(IEnumerable<IAGSServerObjectName> items) { this.items = items.ToList(); }
        public IAGSServerObjectName Next() { return pos < items.Count ? items[pos++] : null; }
    }
    public interface IAGSServerConnection { IAGSEnumServerObjectName ServerObjectNames { get; } }
    // The server objects are what the server would list; the host or a test fills Objects (none by default).
    public class AGSServerConnectionClass : IAGSServerConnection
    {
        public readonly List<IAGSServerObjectName> Objects = new List<IAGSServerObjectName>();
        public IAGSEnumServerObjectName ServerObjectNames { get { return new AGSEnumServerObjectNameClass(Objects); } }
    }
    public interface IAGSServerConnectionFactory { IAGSServerConnection Open(IPropertySet connectionProperties, int hWnd); }
    public class AGSServerConnectionFactoryClass : IAGSServerConnectionFactory
    {
        public IAGSServerConnection Open(IPropertySet connectionProperties, int hWnd) { return new AGSServerConnectionClass(); }
    }
}
