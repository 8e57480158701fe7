// Plain stand-in for ESRI.ArcGIS.ADF.CATIDs: component category registration, which does nothing here (no registry).
namespace ESRI.ArcGIS.ADF.CATIDs
{
    public static class MxCommands { public static void Register(string regKey) { } public static void Unregister(string regKey) { } }
    public static class MxCommandBars { public static void Register(string regKey) { } public static void Unregister(string regKey) { } }
    public static class MxDockableWindows { public static void Register(string regKey) { } public static void Unregister(string regKey) { } }
}
