// Plain stand-in for ArcObjects' Geometry: points, envelopes, rings and polygons with plain arithmetic, and spatial references that keep their EPSG code (no projecting).
using System;
using System.Collections.Generic;

namespace ESRI.ArcGIS.Geometry
{
    public enum esriGeometryType { esriGeometryNull, esriGeometryPoint, esriGeometryMultipoint, esriGeometryPolyline, esriGeometryPolygon }

    public interface ISpatialReference { int FactoryCode { get; } }
    public interface IProjectedCoordinateSystem : ISpatialReference { }
    public interface IGeographicCoordinateSystem : ISpatialReference { }
    public class SpatialReferenceClass : IProjectedCoordinateSystem, IGeographicCoordinateSystem
    {
        public SpatialReferenceClass(int code) { FactoryCode = code; }
        public int FactoryCode { get; private set; }
    }
    public interface ISpatialReferenceFactory { IProjectedCoordinateSystem CreateProjectedCoordinateSystem(int pcsType); IGeographicCoordinateSystem CreateGeographicCoordinateSystem(int gcsType); }
    // EPSG codes 4000..4999 are geographic; asking for the other kind throws, as in ArcObjects.
    public class SpatialReferenceEnvironmentClass : ISpatialReferenceFactory
    {
        static bool Geographic(int code) { return code >= 4000 && code < 5000; }
        public IProjectedCoordinateSystem CreateProjectedCoordinateSystem(int code)
        {
            if (code < 2000 || Geographic(code)) throw new ArgumentException("Kein projiziertes Koordinatensystem: " + code);
            return new SpatialReferenceClass(code);
        }
        public IGeographicCoordinateSystem CreateGeographicCoordinateSystem(int code)
        {
            if (!Geographic(code)) throw new ArgumentException("Kein geographisches Koordinatensystem: " + code);
            return new SpatialReferenceClass(code);
        }
    }

    public interface IGeometry { IEnvelope Envelope { get; } bool IsEmpty { get; } ISpatialReference SpatialReference { get; set; } }

    public interface IPoint : IGeometry { double X { get; set; } double Y { get; set; } void PutCoords(double x, double y); }
    public class PointClass : IPoint
    {
        public PointClass() { X = Y = double.NaN; }
        public PointClass(double x, double y) { X = x; Y = y; }
        public double X { get; set; }
        public double Y { get; set; }
        public void PutCoords(double x, double y) { X = x; Y = y; }
        public IEnvelope Envelope { get { var e = new EnvelopeClass { SpatialReference = SpatialReference }; if (!IsEmpty) e.PutCoords(X, Y, X, Y); return e; } }
        public bool IsEmpty { get { return double.IsNaN(X) || double.IsNaN(Y); } }
        public ISpatialReference SpatialReference { get; set; }
    }

    public interface IEnvelope : IGeometry
    {
        double XMin { get; set; }
        double YMin { get; set; }
        double XMax { get; set; }
        double YMax { get; set; }
        double Width { get; }
        double Height { get; }
        IPoint LowerLeft { get; }
        IPoint UpperLeft { get; }
        IPoint UpperRight { get; }
        IPoint LowerRight { get; }
        void PutCoords(double xMin, double yMin, double xMax, double yMax);
        void Union(IEnvelope other);
        void Expand(double dx, double dy, bool asRatio);
        void CenterAt(IPoint p);
    }
    // Corners are live points: setting one sets the envelope's coordinates; an envelope is empty until its coordinates are set.
    public class EnvelopeClass : IEnvelope
    {
        public EnvelopeClass() { XMin = YMin = XMax = YMax = double.NaN; }
        public double XMin { get; set; }
        public double YMin { get; set; }
        public double XMax { get; set; }
        public double YMax { get; set; }
        public double Width { get { return XMax - XMin; } }
        public double Height { get { return YMax - YMin; } }
        public IPoint LowerLeft { get { return new CornerPoint(this, false, false); } }
        public IPoint UpperLeft { get { return new CornerPoint(this, false, true); } }
        public IPoint UpperRight { get { return new CornerPoint(this, true, true); } }
        public IPoint LowerRight { get { return new CornerPoint(this, true, false); } }
        // The corners are ordered, so (left, top, right, bottom) of a pixel rectangle works too.
        public void PutCoords(double xMin, double yMin, double xMax, double yMax)
        {
            XMin = Math.Min(xMin, xMax); XMax = Math.Max(xMin, xMax); YMin = Math.Min(yMin, yMax); YMax = Math.Max(yMin, yMax);
        }
        public void Union(IEnvelope o)
        {
            if (o == null || o.IsEmpty) return;
            if (IsEmpty) PutCoords(o.XMin, o.YMin, o.XMax, o.YMax);
            else PutCoords(Math.Min(XMin, o.XMin), Math.Min(YMin, o.YMin), Math.Max(XMax, o.XMax), Math.Max(YMax, o.YMax));
        }
        public void Expand(double dx, double dy, bool asRatio)
        {
            double w = asRatio ? Width * (dx - 1) / 2 : dx, h = asRatio ? Height * (dy - 1) / 2 : dy;
            PutCoords(XMin - w, YMin - h, XMax + w, YMax + h);
        }
        public void CenterAt(IPoint p)
        {
            double w = Width / 2, h = Height / 2;
            PutCoords(p.X - w, p.Y - h, p.X + w, p.Y + h);
        }
        public IEnvelope Envelope { get { var e = new EnvelopeClass { SpatialReference = SpatialReference }; e.PutCoords(XMin, YMin, XMax, YMax); return e; } }
        public bool IsEmpty { get { return double.IsNaN(XMin) || double.IsNaN(YMin) || double.IsNaN(XMax) || double.IsNaN(YMax); } }
        public ISpatialReference SpatialReference { get; set; }
    }

    class CornerPoint : IPoint
    {
        readonly EnvelopeClass e; readonly bool right, top;
        public CornerPoint(EnvelopeClass e, bool right, bool top) { this.e = e; this.right = right; this.top = top; }
        public double X { get { return right ? e.XMax : e.XMin; } set { if (right) e.XMax = value; else e.XMin = value; } }
        public double Y { get { return top ? e.YMax : e.YMin; } set { if (top) e.YMax = value; else e.YMin = value; } }
        public void PutCoords(double x, double y) { X = x; Y = y; }
        public IEnvelope Envelope { get { return new PointClass(X, Y) { SpatialReference = e.SpatialReference }.Envelope; } }
        public bool IsEmpty { get { return double.IsNaN(X) || double.IsNaN(Y); } }
        public ISpatialReference SpatialReference { get { return e.SpatialReference; } set { e.SpatialReference = value; } }
    }

    public interface IPointCollection { void AddPoint(IPoint p, ref object before, ref object after); }
    public interface IGeometryCollection { void AddGeometry(IGeometry g, ref object before, ref object after); }
    public interface IPolygon : IGeometry { }

    // A ring keeps its points, a polygon (or a bag) its parts; the envelope is the union of theirs.
    public class PartsGeometry : IGeometry
    {
        public readonly List<IGeometry> Parts = new List<IGeometry>();
        public IEnvelope Envelope { get { var e = new EnvelopeClass { SpatialReference = SpatialReference }; foreach (var p in Parts) e.Union(p.Envelope); return e; } }
        public bool IsEmpty { get { return Parts.Count == 0; } }
        public ISpatialReference SpatialReference { get; set; }
    }
    /// <summary>
    /// The before and after arguments are ignored, so the point is always appended as a copy, where
    /// ArcObjects inserts it before or after the given index when one is passed.
    /// </summary>
    public class RingClass : PartsGeometry, IPointCollection { public void AddPoint(IPoint p, ref object before, ref object after) { Parts.Add(new PointClass(p.X, p.Y)); } }
    /// <summary>
    /// The before and after arguments are ignored here as well: the part is always appended, and it
    /// is not copied.
    /// </summary>
    public class PolygonClass : PartsGeometry, IPolygon, IGeometryCollection { public void AddGeometry(IGeometry g, ref object before, ref object after) { Parts.Add(g); } }
    public class PathClass : PartsGeometry, IPointCollection { public void AddPoint(IPoint p, ref object before, ref object after) { Parts.Add(new PointClass(p.X, p.Y)); } }
    public class PolylineClass : PartsGeometry, IGeometryCollection { public void AddGeometry(IGeometry g, ref object before, ref object after) { Parts.Add(g); } }
    public class MultipointClass : PartsGeometry, IPointCollection { public void AddPoint(IPoint p, ref object before, ref object after) { Parts.Add(new PointClass(p.X, p.Y)); } }
    public class GeometryBagClass : PartsGeometry, IGeometryCollection { public void AddGeometry(IGeometry g, ref object before, ref object after) { Parts.Add(g); } }

    public interface IEnumGeometry { void Reset(); IGeometry Next(); }
    public interface IGeometryFactory { IGeometry CreateGeometryFromEnumerator(IEnumGeometry geometries); }
    public class GeometryEnvironmentClass : IGeometryFactory
    {
        public IGeometry CreateGeometryFromEnumerator(IEnumGeometry geometries)
        {
            var bag = new GeometryBagClass();
            geometries.Reset();
            for (IGeometry g = geometries.Next(); g != null; g = geometries.Next()) bag.Parts.Add(g);
            return bag;
        }
    }
}
