// Plain stand-in for ArcObjects' folder workspaces on real files: shapefiles and dBase tables (NetTopologySuite.IO.Esri.Shapefile), image files with their world files (RasterFiles.cs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ESRI.ArcGIS.DataSourcesRaster;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using NetTopologySuite.IO.Esri;
using NetTopologySuite.IO.Esri.Dbf;
using NetTopologySuite.IO.Esri.Dbf.Fields;
using NetTopologySuite.IO.Esri.Shapefiles.Writers;
using Nts = NetTopologySuite.Geometries;
using NtsShapeType = NetTopologySuite.IO.Esri.ShapeType;

namespace ESRI.ArcGIS.DataSourcesFile
{
    // A folder of shapefiles (feature classes) and dBase files without a .shp (tables); the datasets are read from their files when opened.
    public class ShapefileWorkspaceClass : WorkspaceClass
    {
        public ShapefileWorkspaceClass(string path) : base(path) { }

        string FileOf(string name, string ext) { return Path.Combine(PathName, Path.GetFileNameWithoutExtension(name) + ext); }

        public override IEnumDataset get_Datasets(esriDatasetType type)
        {
            var names = Directory.GetFiles(PathName, "*.dbf").Select(f => Path.GetFileNameWithoutExtension(f))
                .Concat(Directory.GetFiles(PathName, "*.shp").Select(f => Path.GetFileNameWithoutExtension(f))).Distinct(StringComparer.OrdinalIgnoreCase);
            return new EnumClass<IDataset>(names.Select(n => (TableClass)OpenTable(n)).Where(t => type == esriDatasetType.esriDTAny || t.Type == type).ToList());
        }

        public override ITable OpenTable(string name)
        {
            var t = datasets.FirstOrDefault(d => string.Equals(d.Name, Path.GetFileNameWithoutExtension(name), StringComparison.OrdinalIgnoreCase));
            if (t == null) datasets.Add(t = ShapefileTableClass.Read(this, FileOf(name, File.Exists(FileOf(name, ".shp")) ? ".shp" : ".dbf")));
            return t;
        }

        public override ITable CreateTable(string name, IFields fields, UID clsid, UID extClsid, string configKeyword)
        {
            return Create(new ShapefileTableClass(FileOf(name, ".dbf"), fields, this, esriDatasetType.esriDTTable));
        }

        public override IFeatureClass CreateFeatureClass(string name, IFields fields, UID clsid, UID extClsid, esriFeatureType featureType, string shapeFieldName, string configKeyword)
        {
            return Create(new ShapefileTableClass(FileOf(name, ".shp"), fields, this, esriDatasetType.esriDTFeatureClass));
        }

        ShapefileTableClass Create(ShapefileTableClass t)
        {
            datasets.RemoveAll(d => string.Equals(d.Name, t.Name, StringComparison.OrdinalIgnoreCase));
            datasets.Add(t);
            t.Save();
            return t;
        }
    }

    // A shapefile or dBase table held in memory; every stored row writes the whole file anew.
    public class ShapefileTableClass : TableClass
    {
        public string FilePath { get; private set; }

        public ShapefileTableClass(string file, IFields fields, WorkspaceClass workspace, esriDatasetType type)
            : base(Path.GetFileNameWithoutExtension(file), fields, workspace, type) { FilePath = file; }

        public static ShapefileTableClass Read(WorkspaceClass ws, string file)
        {
            bool shp = file.EndsWith(".shp", StringComparison.OrdinalIgnoreCase);
            if (!File.Exists(file)) throw new FileNotFoundException("Datei nicht gefunden: " + file, file);
            var fields = new FieldsClass { new FieldClass { Name = "FID", Type = esriFieldType.esriFieldTypeOID } };
            using (DbfReader dbf = shp ? null : new DbfReader(file, null))
            using (var reader = shp ? Shapefile.OpenRead(file) : null)
            {
                DbfFieldCollection dbfFields = shp ? reader.Fields : dbf.Fields;
                if (shp)
                    fields.Add(new FieldClass { Name = "Shape", Type = esriFieldType.esriFieldTypeGeometry, GeometryDef = new GeometryDefClass { GeometryType = GeometryTypeOf(reader.ShapeType) } });
                // Dates, logicals and all other dBase types are read as strings here, whereas
                // ArcObjects opens a dBase date field as a date field.
                foreach (DbfField f in dbfFields)
                    fields.Add(new FieldClass { Name = f.Name, Length = f.Length, Type = f.FieldType == DbfType.Numeric && f.NumericScale == 0 ? esriFieldType.esriFieldTypeInteger
                        : f.FieldType == DbfType.Numeric || f.FieldType == DbfType.Float ? esriFieldType.esriFieldTypeDouble : esriFieldType.esriFieldTypeString });
                var t = new ShapefileTableClass(file, fields, ws, shp ? esriDatasetType.esriDTFeatureClass : esriDatasetType.esriDTTable);
                bool deleted = false;
                while (shp ? reader.Read(out deleted) : dbf.Read(out deleted))
                {
                    if (deleted) continue;
                    var row = new RowClass(t) { OID = t.rows.Count, Shape = shp ? FromNts(reader.Geometry) : null };
                    for (int i = 0; i < dbfFields.Count; i++)
                        row.set_Value(fields.Count - dbfFields.Count + i, dbfFields[i].Value ?? DBNull.Value);
                    t.rows.Add(row);
                }
                return t;
            }
        }

        internal override void StoreRow(RowClass r) { base.StoreRow(r); Save(); }

        public override void Delete()
        {
            base.Delete();
            foreach (string ext in new[] { ".shp", ".shx", ".dbf", ".prj", ".cpg" })
                if (File.Exists(Path.ChangeExtension(FilePath, ext))) File.Delete(Path.ChangeExtension(FilePath, ext));
        }

        // Writes the attribute fields (not OID and shape) and all rows to the file.
        public void Save()
        {
            var index = new List<int>();
            var dbfFields = new List<DbfField>();
            for (int i = 0; i < Fields.FieldCount; i++)
            {
                IField f = Fields.get_Field(i);
                if (f == null || f.Type == esriFieldType.esriFieldTypeOID || f.Type == esriFieldType.esriFieldTypeGeometry) continue;
                index.Add(i);
                // Only integer and double fields are written as numbers; every other type, dates
                // and short integers among them, becomes a character field, where ArcObjects
                // writes dates as dBase dates and short integers as numbers.
                dbfFields.Add(f.Type == esriFieldType.esriFieldTypeInteger ? new DbfNumericInt32Field(f.Name) : f.Type == esriFieldType.esriFieldTypeDouble ? new DbfNumericDoubleField(f.Name)
                    : (DbfField)new DbfCharacterField(f.Name, f.Length > 0 && f.Length < 254 ? f.Length : 254));
            }
            // Nothing writes a .prj here, which ArcObjects creates for a feature class with a
            // known spatial reference.
            if (Type == esriDatasetType.esriDTFeatureClass)
            {
                NtsShapeType type = ShapeTypeOf(ShapeType);
                using (var w = Shapefile.OpenWrite(Path.ChangeExtension(FilePath, null), new ShapefileWriterOptions(type, dbfFields.ToArray())))
                    foreach (RowClass r in rows)
                    {
                        w.Geometry = ToNts(r.Shape, type);
                        SetValues(w.Fields, index, r);
                        w.Write();
                    }
            }
            else
                using (var w = new DbfWriter(FilePath, dbfFields, null))
                    foreach (RowClass r in rows)
                    {
                        SetValues(w.Fields, index, r);
                        w.Write();
                    }
        }

        static void SetValues(DbfFieldCollection target, List<int> index, RowClass r)
        {
            for (int i = 0; i < index.Count; i++)
            {
                object v = r.get_Value(index[i]);
                target[i].Value = v == null || v is DBNull ? null : target[i] is DbfCharacterField ? Convert.ToString(v)
                    : target[i] is DbfNumericInt32Field ? (object)Convert.ToInt32(v) : Convert.ToDouble(v);
            }
        }

        static esriGeometryType GeometryTypeOf(NtsShapeType t)
        {
            // Z and M shape types fall to the plain type by name, and FromNts keeps only X and Y,
            // so heights and measures are lost, while ArcObjects opens such files as Z- or
            // M-aware.
            string s = t.ToString();
            return s.StartsWith("Point") ? esriGeometryType.esriGeometryPoint : s.StartsWith("MultiPoint") ? esriGeometryType.esriGeometryMultipoint
                : s.StartsWith("PolyLine") ? esriGeometryType.esriGeometryPolyline : s.StartsWith("Polygon") ? esriGeometryType.esriGeometryPolygon : esriGeometryType.esriGeometryNull;
        }

        static NtsShapeType ShapeTypeOf(esriGeometryType t)
        {
            return t == esriGeometryType.esriGeometryPoint ? NtsShapeType.Point : t == esriGeometryType.esriGeometryMultipoint ? NtsShapeType.MultiPoint
                : t == esriGeometryType.esriGeometryPolyline ? NtsShapeType.PolyLine : NtsShapeType.Polygon;
        }

        internal static IGeometry FromNts(Nts.Geometry g)
        {
            if (g == null || g.IsEmpty) return null;
            if (g is Nts.Point) return new PointClass(g.Coordinate.X, g.Coordinate.Y);
            PartsGeometry result = g is Nts.MultiPoint ? new MultipointClass() : g.Dimension == Nts.Dimension.Curve ? new PolylineClass() : (PartsGeometry)new PolygonClass();
            for (int i = 0; i < g.NumGeometries; i++)
            {
                Nts.Geometry part = g.GetGeometryN(i);
                if (part is Nts.Point) result.Parts.Add(new PointClass(part.Coordinate.X, part.Coordinate.Y));
                else if (part is Nts.Polygon)
                    foreach (Nts.LineString ring in new[] { ((Nts.Polygon)part).ExteriorRing }.Concat(((Nts.Polygon)part).InteriorRings))
                        result.Parts.Add(Points(new RingClass(), ring.Coordinates));
                else result.Parts.Add(Points(new PathClass(), part.Coordinates));
            }
            return result;
        }

        static PartsGeometry Points(PartsGeometry target, Nts.Coordinate[] coords)
        {
            foreach (Nts.Coordinate c in coords) target.Parts.Add(new PointClass(c.X, c.Y));
            return target;
        }

        static Nts.Coordinate[] Coords(IGeometry g, bool close)
        {
            var c = (g is PartsGeometry ? ((PartsGeometry)g).Parts : new List<IGeometry> { g }).OfType<IPoint>().Select(p => new Nts.Coordinate(p.X, p.Y)).ToList();
            if (close && c.Count > 0 && !c[0].Equals2D(c[c.Count - 1])) c.Add(c[0]);
            return c.ToArray();
        }

        // A shape that is missing or of another kind than the file is written as an empty shape.
        static Nts.Geometry ToNts(IGeometry g, NtsShapeType type)
        {
            var env = g as IEnvelope;
            if (env != null && !env.IsEmpty)
            {
                var ring = new RingClass();
                foreach (double[] xy in new[] { new[] { env.XMin, env.YMin }, new[] { env.XMin, env.YMax }, new[] { env.XMax, env.YMax }, new[] { env.XMax, env.YMin } })
                    ring.Parts.Add(new PointClass(xy[0], xy[1]));
                g = new PolygonClass { Parts = { ring } };
            }
            var parts = g is PartsGeometry ? ((PartsGeometry)g).Parts : new List<IGeometry>();
            switch (type)
            {
                case NtsShapeType.Point:
                    return g is IPoint && !g.IsEmpty ? new Nts.Point(((IPoint)g).X, ((IPoint)g).Y) : Nts.Point.Empty;
                case NtsShapeType.MultiPoint:
                    return g is MultipointClass ? new Nts.MultiPoint(Coords(g, false).Select(c => new Nts.Point(c)).ToArray()) : Nts.MultiPoint.Empty;
                case NtsShapeType.PolyLine:
                    return g is PolylineClass ? new Nts.MultiLineString(parts.Select(p => new Nts.LineString(Coords(p, false))).ToArray()) : Nts.MultiLineString.Empty;
                default:
                    return g is PolygonClass ? new Nts.MultiPolygon(parts.Select(p => new Nts.Polygon(new Nts.LinearRing(Coords(p, true)))).ToArray()) : Nts.MultiPolygon.Empty;
            }
        }
    }
}

namespace ESRI.ArcGIS.DataSourcesRaster
{
    // An image file as raster dataset: a paletted image is one band with its palette as colormap, any other three bands (RGB); the extent comes from the world file, else from the pixel size.
    public static partial class RasterFiles
    {
        public static RasterDatasetClass Open(string file)
        {
            var ds = new RasterDatasetClass(file);
            int width, height;
            int[] palette;
            ds.Pixels = ReadPixels(file, out width, out height, out palette);
            ds.Width = width;
            ds.Height = height;
            if (palette != null)
                ds.Colormap = new RasterColormapClass { Colors = palette };
            for (int i = 1; i < ds.Pixels.Length; i++) ds.bands.Add(new RasterBandClass(ds));
            ds.AttributeTable = ReadAttributeTable(file);
            // World file: cell width, two rotation terms, cell height (negative), centre of the upper left cell.
            double[] w = { 1, 0, 0, -1, 0.5, height - 0.5 };
            string ext = Path.GetExtension(file);
            string wld = new[] { ext.Length > 2 ? ext.Substring(0, 2) + ext.Substring(ext.Length - 1) + "w" : null, ext + "w", ".wld" }.Where(e => e != null)
                .Select(e => Path.ChangeExtension(file, e)).FirstOrDefault(File.Exists);
            if (wld != null)
                w = File.ReadAllLines(wld).Where(l => l.Trim() != "").Take(6).Select(l => double.Parse(l.Trim(), System.Globalization.CultureInfo.InvariantCulture)).ToArray();
            var extent = new EnvelopeClass();
            extent.PutCoords(w[4] - w[0] / 2, w[5] - w[3] / 2 + height * w[3], w[4] - w[0] / 2 + width * w[0], w[5] - w[3] / 2);
            ds.Info = new RasterInfoClass { Extent = extent, Origin = new PointClass(extent.XMin, extent.YMax), CellSize = new PointClass(w[0], -w[3]) };
            return ds;
        }
    }
}
