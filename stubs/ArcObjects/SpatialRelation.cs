// Plain stand-in for ArcObjects' spatial relation test of a spatial filter: a point lies in a polygon by the even-odd rule over its rings; other shapes are compared by their envelopes.
using System.Linq;
using ESRI.ArcGIS.Geometry;

namespace ESRI.ArcGIS.Geodatabase
{
    static class SpatialRelation
    {
        public static bool Intersects(IGeometry shape, IGeometry filter)
        {
            if (shape == null) return false;
            IEnvelope e = shape.Envelope, g = filter.Envelope;
            if (e.IsEmpty || e.XMax < g.XMin || e.XMin > g.XMax || e.YMax < g.YMin || e.YMin > g.YMax) return false;
            var polygon = shape as PolygonClass; var p = filter as IPoint;
            if (polygon == null || p == null) return true;
            // A ray from p to the right crosses the rings' edges an odd number of times when p lies inside.
            bool inside = false;
            foreach (var ring in polygon.Parts.OfType<PartsGeometry>())
            {
                var pts = ring.Parts.OfType<IPoint>().ToList();
                for (int i = 0, j = pts.Count - 1; i < pts.Count; j = i++)
                    if ((pts[i].Y > p.Y) != (pts[j].Y > p.Y) && p.X < (pts[j].X - pts[i].X) * (p.Y - pts[i].Y) / (pts[j].Y - pts[i].Y) + pts[i].X)
                        inside = !inside;
            }
            return inside;
        }
    }
}
