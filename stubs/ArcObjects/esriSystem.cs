// Plain stand-in for ArcObjects' esriSystem (UID, property sets, variant arrays, names) and the registry of classes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace ESRI.ArcGIS.esriSystem
{
    public interface UID { object Value { get; set; } }
    public class UIDClass : UID { public object Value { get; set; } }

    // Open returns dynamic, as ArcObjects' embedded interop types hand out VARIANT results.
    public interface IName { dynamic Open(); }

    public interface IPropertySet
    {
        void SetProperty(string name, object value);
        object GetProperty(string name);
        void GetAllProperties(out object names, out object values);
    }
    public class PropertySetClass : IPropertySet
    {
        readonly List<KeyValuePair<string, object>> props = new List<KeyValuePair<string, object>>();
        public void SetProperty(string name, object value)
        {
            int i = props.FindIndex(p => string.Equals(p.Key, name, StringComparison.OrdinalIgnoreCase));
            if (i >= 0) props[i] = new KeyValuePair<string, object>(name, value); else props.Add(new KeyValuePair<string, object>(name, value));
        }
        public object GetProperty(string name) { return props.FirstOrDefault(p => string.Equals(p.Key, name, StringComparison.OrdinalIgnoreCase)).Value; }
        public void GetAllProperties(out object names, out object values)
        {
            names = props.Select(p => p.Key).ToArray();
            values = props.Select(p => p.Value).ToArray();
        }
    }

    public interface IVariantArray { void Add(object element); }
    public class VarArrayClass : List<object>, IVariantArray { }

    public interface ITrackCancel { }

    public enum esriJobStatus { esriJobSucceeded, esriJobFailed }

    // CreateObject by ProgID or GUID: looks for the class carrying that [ProgId] or [Guid] in the loaded assemblies.
    public static class ComRegistry
    {
        static readonly Dictionary<string, Type> found = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);
        public static Type FindType(string progIdOrGuid)
        {
            if (string.IsNullOrEmpty(progIdOrGuid)) return null;
            string key = progIdOrGuid.Trim().Trim('{', '}');
            Type cached;
            if (found.TryGetValue(key, out cached)) return cached;
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try { types = asm.GetTypes(); } catch (System.Reflection.ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (Type t in types)
                {
                    if (!t.IsClass || t.IsAbstract) continue;
                    var pid = (ProgIdAttribute)Attribute.GetCustomAttribute(t, typeof(ProgIdAttribute), false);
                    var gid = (GuidAttribute)Attribute.GetCustomAttribute(t, typeof(GuidAttribute), false);
                    if ((pid != null && string.Equals(pid.Value, key, StringComparison.OrdinalIgnoreCase)) || (gid != null && string.Equals(gid.Value.Trim('{', '}'), key, StringComparison.OrdinalIgnoreCase)))
                        return found[key] = t;
                }
            }
            return null;
        }

        /// <summary>
        /// An unknown ProgID or GUID gives null here, with no exception. COM activation through the
        /// Windows registry fails with an error for a class that is not registered.
        /// </summary>
        public static object CreateObject(string progIdOrGuid)
        {
            Type t = FindType(progIdOrGuid);
            return t == null ? null : Activator.CreateInstance(t);
        }
    }
}
