// Plain stand-in for ArcObjects' GISClient: WMS connection names and descriptions, ArcGIS Server connections with the services of a catalog file; no request leaves the machine.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ESRI.ArcGIS.esriSystem;

namespace ESRI.ArcGIS.GISClient
{
    public interface IWMSConnectionName { IPropertySet ConnectionProperties { get; set; } }
    // ServiceDescription is what the WMS would answer: set here, or registered for its URL in Services by the host or a test,
    // else a service without layers; a URL that is no http address cannot be reached.
    public class WMSConnectionNameClass : IWMSConnectionName, IName
    {
        public static readonly Dictionary<string, IWMSServiceDescription> Services = new Dictionary<string, IWMSServiceDescription>(StringComparer.OrdinalIgnoreCase);
        IWMSServiceDescription description;
        public IPropertySet ConnectionProperties { get; set; }
        public IWMSServiceDescription ServiceDescription
        {
            get
            {
                string url = Convert.ToString(ConnectionProperties == null ? null : ConnectionProperties.GetProperty("URL"));
                Uri uri;
                if (description != null || Services.TryGetValue(url, out description)) return description;
                if (!Uri.TryCreate(url, UriKind.Absolute, out uri) || !uri.Scheme.StartsWith("http")) throw new System.Net.WebException("WMS-Dienst nicht erreichbar: " + url);
                return description = new WMSLayerDescriptionClass { Title = uri.Host };
            }
            set { description = value; }
        }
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
    // The server objects are what the server lists: the lines of the catalog agsservices.txt beside this assembly,
    // "<server URL ending in /services> <Folder/Name> <MapServer|FeatureServer>", whose URL is the connection's; none without it.
    public class AGSServerConnectionClass : IAGSServerConnection
    {
        public IPropertySet ConnectionProperties { get; set; }
        public IAGSEnumServerObjectName ServerObjectNames
        {
            get
            {
                string url = Convert.ToString(ConnectionProperties == null ? null : ConnectionProperties.GetProperty("URL")).TrimEnd('/');
                string catalog = Path.Combine(Path.GetDirectoryName(typeof(AGSServerConnectionClass).Assembly.Location), "agsservices.txt");
                return new AGSEnumServerObjectNameClass(!File.Exists(catalog) ? new IAGSServerObjectName[0] : File.ReadAllLines(catalog)
                    .Select(line => line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries))
                    .Where(p => p.Length == 3 && string.Equals(p[0].TrimEnd('/'), url, StringComparison.OrdinalIgnoreCase))
                    .Select(p => (IAGSServerObjectName)new AGSServerObjectNameClass { Name = p[1], Type = p[2] }));
            }
        }
    }
    public interface IAGSServerConnectionFactory { IAGSServerConnection Open(IPropertySet connectionProperties, int hWnd); }
    public class AGSServerConnectionFactoryClass : IAGSServerConnectionFactory
    {
        public IAGSServerConnection Open(IPropertySet connectionProperties, int hWnd) { return new AGSServerConnectionClass { ConnectionProperties = connectionProperties }; }
    }
}
