// Plain stand-in for the ArcObjects namespaces the project only names in usings (a namespace needs one type to exist for the compiler).
namespace ESRI.ArcGIS.AnalysisTools { internal static class NamespaceMarker { } }
namespace ESRI.ArcGIS.Analyst3D { internal static class NamespaceMarker { } }
namespace ESRI.ArcGIS.CartoUI { internal static class NamespaceMarker { } }
namespace ESRI.ArcGIS.Catalog { internal static class NamespaceMarker { } }
namespace ESRI.ArcGIS.CatalogUI { internal static class NamespaceMarker { } }
namespace ESRI.ArcGIS.Controls { internal static class NamespaceMarker { } }
namespace ESRI.ArcGIS.DataSourcesOleDB { internal static class NamespaceMarker { } }
namespace ESRI.ArcGIS.Location { internal static class NamespaceMarker { } }
namespace ESRI.ArcGIS.NetworkAnalyst { internal static class NamespaceMarker { } }
