// Plain stand-in for ESRI.ArcGIS.ADF.ComReleaser: keeps the objects handed to it; there is no COM to release.
using System;
using System.Collections.Generic;

namespace ESRI.ArcGIS.ADF
{
    public class ComReleaser : IDisposable
    {
        readonly List<object> objects = new List<object>();
        public void ManageLifetime(object o) { if (o != null) objects.Add(o); }
        public void Dispose() { foreach (var o in objects) (o as IDisposable)?.Dispose(); objects.Clear(); }
    }
}
