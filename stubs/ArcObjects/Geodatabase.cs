// Plain stand-in for ArcObjects' Geodatabase: fields, tables, rows and features kept in memory, workspaces and names that keep their paths, selection sets and the raster dataset interfaces.
using System;
using System.Collections.Generic;
using System.Linq;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geometry;

namespace ESRI.ArcGIS.Geodatabase
{
    public enum esriFieldType { esriFieldTypeInteger, esriFieldTypeDouble, esriFieldTypeString, esriFieldTypeOID, esriFieldTypeGeometry, esriFieldTypeBlob, esriFieldTypeRaster }
    public enum esriDatasetType { esriDTAny, esriDTFeatureClass, esriDTTable }
    public enum esriFeatureType { esriFTSimple }
    public enum esriSpatialRelEnum { esriSpatialRelIntersects }

    public interface IField { string Name { get; } string AliasName { get; } esriFieldType Type { get; } int Length { get; } IGeometryDef GeometryDef { get; } }
    public interface IFieldEdit : IField { string Name_2 { set; } string AliasName_2 { set; } esriFieldType Type_2 { set; } int Length_2 { set; } IGeometryDef GeometryDef_2 { set; } }
    public class FieldClass : IFieldEdit
    {
        string alias;
        public string Name { get; set; }
        public string AliasName { get { return alias ?? Name; } set { alias = value; } }
        public esriFieldType Type { get; set; }
        public int Length { get; set; }
        public IGeometryDef GeometryDef { get; set; }
        public string Name_2 { set { Name = value; } }
        public string AliasName_2 { set { alias = value; } }
        public esriFieldType Type_2 { set { Type = value; } }
        public int Length_2 { set { Length = value; } }
        public IGeometryDef GeometryDef_2 { set { GeometryDef = value; } }
    }

    public interface IFields { int FieldCount { get; } IField get_Field(int index); int FindField(string name); }
    public interface IFieldsEdit : IFields { int FieldCount_2 { set; } void set_Field(int index, IField field); }
    public class FieldsClass : List<IField>, IFieldsEdit
    {
        public int FieldCount { get { return Count; } }
        public IField get_Field(int index) { return this[index]; }
        public int FindField(string name) { return FindIndex(f => f != null && string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase)); }
        public int FieldCount_2 { set { while (Count < value) Add(null); if (Count > value) RemoveRange(value, Count - value); } }
        public void set_Field(int index, IField field) { this[index] = field; }
    }

    public interface IGeometryDef { esriGeometryType GeometryType { get; } ISpatialReference SpatialReference { get; } }
    public interface IGeometryDefEdit : IGeometryDef { esriGeometryType GeometryType_2 { set; } ISpatialReference SpatialReference_2 { set; } }
    public class GeometryDefClass : IGeometryDefEdit
    {
        public esriGeometryType GeometryType { get; set; }
        public ISpatialReference SpatialReference { get; set; }
        public esriGeometryType GeometryType_2 { set { GeometryType = value; } }
        public ISpatialReference SpatialReference_2 { set { SpatialReference = value; } }
    }

    public interface IQueryFilter { string SubFields { get; set; } string WhereClause { get; set; } }
    public interface IQueryFilterDefinition { string PostfixClause { get; set; } }
    public interface ISpatialFilter : IQueryFilter { IGeometry Geometry { get; set; } string GeometryField { get; set; } esriSpatialRelEnum SpatialRel { get; set; } }
    public class QueryFilterClass : IQueryFilter, IQueryFilterDefinition { public string SubFields { get; set; } = "*"; public string WhereClause { get; set; } public string PostfixClause { get; set; } }
    public class SpatialFilterClass : QueryFilterClass, ISpatialFilter { public IGeometry Geometry { get; set; } public string GeometryField { get; set; } public esriSpatialRelEnum SpatialRel { get; set; } }

    public interface IRow { int OID { get; } object get_Value(int index); void set_Value(int index, object value); IndexedProperty<int, object> Value { get; } void Store(); }
    public interface IFeature : IRow { IGeometry Shape { get; set; } IEnvelope Extent { get; } }
    // A row of an in-memory table; the OID and shape fields answer from OID and Shape.
    public class RowClass : IFeature
    {
        readonly Dictionary<int, object> values = new Dictionary<int, object>();
        internal readonly TableClass table;
        public RowClass(TableClass table) { this.table = table; }
        public int OID { get; internal set; } = -1;
        public object get_Value(int index)
        {
            IField f = table.Fields.get_Field(index);
            if (f != null && f.Type == esriFieldType.esriFieldTypeOID) return OID;
            if (f != null && f.Type == esriFieldType.esriFieldTypeGeometry) return Shape;
            object v; return values.TryGetValue(index, out v) ? v : DBNull.Value;
        }
        public void set_Value(int index, object value)
        {
            IField f = table.Fields.get_Field(index);
            if (f != null && f.Type == esriFieldType.esriFieldTypeGeometry) Shape = value as IGeometry; else values[index] = value;
        }
        public IndexedProperty<int, object> Value { get { return new IndexedProperty<int, object>(get_Value, set_Value); } }
        public IGeometry Shape { get; set; }
        public IEnvelope Extent { get { return Shape == null ? new EnvelopeClass() : Shape.Envelope; } }
        public void Store() { table.StoreRow(this); }
    }

    public interface ICursor { IRow NextRow(); }
    public interface IFeatureCursor { IFeature NextFeature(); }
    public class CursorClass : ICursor, IFeatureCursor
    {
        readonly IEnumerator<IRow> rows;
        public CursorClass(IEnumerable<IRow> rows) { this.rows = rows.ToList().GetEnumerator(); }
        public IRow NextRow() { return rows.MoveNext() ? rows.Current : null; }
        public IFeature NextFeature() { return NextRow() as IFeature; }
    }

    public interface IDataset { string Name { get; } bool CanDelete(); void Delete(); }
    public interface IEnumDataset { void Reset(); IDataset Next(); }
    public interface IEnumDatasetName { void Reset(); IDatasetName Next(); }
    public class EnumClass<T> : IEnumDataset, IEnumDatasetName where T : class
    {
        readonly List<T> items; int pos;
        public EnumClass(IEnumerable<T> items) { this.items = items.ToList(); }
        public void Reset() { pos = 0; }
        public T Next() { return pos < items.Count ? items[pos++] : null; }
        IDataset IEnumDataset.Next() { return Next() as IDataset; }
        IDatasetName IEnumDatasetName.Next() { return Next() as IDatasetName; }
    }

    public interface ITable { IFields Fields { get; } int FindField(string name); ICursor Search(IQueryFilter filter, bool recycling); int RowCount(IQueryFilter filter); IRow GetRow(int oid); IRow CreateRow(); }
    public interface IFeatureClass
    {
        IFields Fields { get; }
        string AliasName { get; }
        string OIDFieldName { get; }
        string ShapeFieldName { get; }
        esriGeometryType ShapeType { get; }
        int FindField(string name);
        IFeature CreateFeature();
        IFeatureCursor Search(IQueryFilter filter, bool recycling);
    }
    public interface IGeoDataset { IEnvelope Extent { get; } ISpatialReference SpatialReference { get; } }
    // A table or feature class kept in memory: its rows get OIDs from 0 on as they are stored.
    public class TableClass : ITable, IFeatureClass, IDataset, IGeoDataset
    {
        internal readonly List<RowClass> rows = new List<RowClass>();
        public TableClass(string name, IFields fields, WorkspaceClass workspace, esriDatasetType type) { Name = name; Fields = fields ?? new FieldsClass(); Workspace = workspace; Type = type; }
        public string Name { get; set; }
        public string AliasName { get { return Name; } }
        public esriDatasetType Type { get; private set; }
        public WorkspaceClass Workspace { get; private set; }
        public IFields Fields { get; private set; }
        IField FieldOf(esriFieldType t) { for (int i = 0; i < Fields.FieldCount; i++) if (Fields.get_Field(i) != null && Fields.get_Field(i).Type == t) return Fields.get_Field(i); return null; }
        public string OIDFieldName { get { var f = FieldOf(esriFieldType.esriFieldTypeOID); return f == null ? "" : f.Name; } }
        public string ShapeFieldName { get { var f = FieldOf(esriFieldType.esriFieldTypeGeometry); return f == null ? "" : f.Name; } }
        IGeometryDef GeometryDef { get { var f = FieldOf(esriFieldType.esriFieldTypeGeometry); return f == null ? null : f.GeometryDef; } }
        public esriGeometryType ShapeType { get { return GeometryDef == null ? esriGeometryType.esriGeometryNull : GeometryDef.GeometryType; } }
        public ISpatialReference SpatialReference { get { return GeometryDef == null ? null : GeometryDef.SpatialReference; } }
        public IEnvelope Extent { get { var e = new EnvelopeClass { SpatialReference = SpatialReference }; foreach (var r in rows) e.Union(r.Extent); return e; } }
        public int FindField(string name) { return Fields.FindField(name); }
        public IRow CreateRow() { return new RowClass(this); }
        public IFeature CreateFeature() { return new RowClass(this); }
        internal virtual void StoreRow(RowClass r) { if (r.OID < 0) { r.OID = rows.Count == 0 ? 0 : rows.Max(x => x.OID) + 1; rows.Add(r); } }
        public IRow GetRow(int oid) { var r = rows.FirstOrDefault(x => x.OID == oid); if (r == null) throw new ArgumentException("Zeile " + oid + " nicht vorhanden"); return r; }
        // The where clause is not evaluated here; a spatial filter keeps the rows whose shape intersects its geometry (SpatialRelation).
        public IEnumerable<IRow> Select(IQueryFilter filter)
        {
            var sf = filter as ISpatialFilter;
            if (sf == null || sf.Geometry == null) return rows;
            return rows.Where(r => SpatialRelation.Intersects(r.Shape, sf.Geometry));
        }
        /// <summary>
        /// The recycling flag is ignored: the cursor returns the stored row objects themselves, so
        /// set_Value on a fetched row changes the table at once even without Store. In ArcObjects a
        /// recycling cursor reuses one row object for each fetch, and values are written only on
        /// Store.
        /// </summary>
        public ICursor Search(IQueryFilter filter, bool recycling) { return new CursorClass(Select(filter)); }
        IFeatureCursor IFeatureClass.Search(IQueryFilter filter, bool recycling) { return new CursorClass(Select(filter)); }
        public int RowCount(IQueryFilter filter) { return Select(filter).Count(); }
        public bool CanDelete() { return true; }
        public virtual void Delete() { rows.Clear(); if (Workspace != null) Workspace.datasets.Remove(this); }
    }

    public interface ISelectionSet { int Count { get; } void Add(int oid); void Search(IQueryFilter filter, bool recycling, out ICursor cursor); }
    public class SelectionSetClass : ISelectionSet
    {
        readonly List<int> ids = new List<int>(); readonly ITable target;
        public SelectionSetClass(ITable target) { this.target = target; }
        public int Count { get { return ids.Count; } }
        public void Add(int oid) { if (!ids.Contains(oid)) ids.Add(oid); }
        /// <summary>
        /// The filter is ignored here, and every selected OID is returned in the order it was
        /// added. ArcObjects applies the filter's where clause and spatial test to the selected
        /// rows.
        /// </summary>
        public void Search(IQueryFilter filter, bool recycling, out ICursor cursor) { cursor = new CursorClass(ids.Select(i => target.GetRow(i))); }
    }

    public interface IEnumGeometryBind { void BindGeometrySource(IQueryFilter filter, object source); }
    // Enumerates the shapes of the features in a selection set or feature class.
    public class EnumFeatureGeometryClass : IEnumGeometry, IEnumGeometryBind
    {
        List<IGeometry> items = new List<IGeometry>(); int pos;
        public void BindGeometrySource(IQueryFilter filter, object source)
        {
            ICursor c = null;
            if (source is ISelectionSet) ((ISelectionSet)source).Search(filter, false, out c);
            else if (source is ITable) c = ((ITable)source).Search(filter, false);
            items = new List<IGeometry>();
            for (IRow r = c == null ? null : c.NextRow(); r != null; r = c.NextRow()) if (r is IFeature && ((IFeature)r).Shape != null) items.Add(((IFeature)r).Shape);
            pos = 0;
        }
        public void Reset() { pos = 0; }
        public IGeometry Next() { return pos < items.Count ? items[pos++] : null; }
    }

    public interface IWorkspace { string PathName { get; } IEnumDataset get_Datasets(esriDatasetType type); IndexedProperty<esriDatasetType, IEnumDataset> Datasets { get; } IEnumDatasetName get_DatasetNames(esriDatasetType type); void ExecuteSQL(string sql); }
    public interface IFeatureWorkspace
    {
        ITable CreateTable(string name, IFields fields, UID clsid, UID extClsid, string configKeyword);
        IFeatureClass CreateFeatureClass(string name, IFields fields, UID clsid, UID extClsid, esriFeatureType featureType, string shapeFieldName, string configKeyword);
        ITable OpenTable(string name);
        IFeatureClass OpenFeatureClass(string name);
    }
    // A workspace that keeps its path and the tables created in it (in memory).
    public class WorkspaceClass : IWorkspace, IFeatureWorkspace, IDataset
    {
        internal readonly List<TableClass> datasets = new List<TableClass>();
        public WorkspaceClass(string path) { PathName = path; }
        public string PathName { get; private set; }
        public string Name { get { return System.IO.Path.GetFileName(PathName); } }
        public virtual IEnumDataset get_Datasets(esriDatasetType type) { return new EnumClass<IDataset>(datasets.Where(d => type == esriDatasetType.esriDTAny || d.Type == type)); }
        public IndexedProperty<esriDatasetType, IEnumDataset> Datasets { get { return new IndexedProperty<esriDatasetType, IEnumDataset>(get_Datasets); } }
        public virtual IEnumDatasetName get_DatasetNames(esriDatasetType type)
        {
            var names = new List<IDatasetName>(); var e = get_Datasets(type);
            for (IDataset d = e.Next(); d != null; d = e.Next()) names.Add(new TableNameClass { Name = d.Name, WorkspaceName = new WorkspaceNameClass { PathName = PathName } });
            return new EnumClass<IDatasetName>(names);
        }
        /// <summary>
        /// Every statement throws NotSupportedException in this stub, whereas ArcObjects'
        /// IWorkspace.ExecuteSQL runs the SQL against the workspace's database.
        /// </summary>
        public virtual void ExecuteSQL(string sql) { throw new NotSupportedException("ExecuteSQL wird von diesem Workspace nicht unterstützt."); }
        public virtual ITable CreateTable(string name, IFields fields, UID clsid, UID extClsid, string configKeyword) { return Add(new TableClass(name, fields, this, esriDatasetType.esriDTTable)); }
        public virtual IFeatureClass CreateFeatureClass(string name, IFields fields, UID clsid, UID extClsid, esriFeatureType featureType, string shapeFieldName, string configKeyword) { return Add(new TableClass(name, fields, this, esriDatasetType.esriDTFeatureClass)); }
        /// <summary>
        /// A new table replaces any dataset of the same name (compared case-insensitively) without
        /// error here, while ArcObjects refuses to create a dataset whose name already exists. The
        /// clsid, extClsid, configKeyword and shapeFieldName arguments of the two create methods
        /// are ignored, so the shape field keeps the name given in the fields.
        /// </summary>
        TableClass Add(TableClass t) { datasets.RemoveAll(d => string.Equals(d.Name, t.Name, StringComparison.OrdinalIgnoreCase)); datasets.Add(t); return t; }
        public virtual ITable OpenTable(string name) { var t = datasets.FirstOrDefault(d => string.Equals(d.Name, name, StringComparison.OrdinalIgnoreCase)); if (t == null) throw new ArgumentException("Tabelle " + name + " nicht gefunden"); return t; }
        public virtual IFeatureClass OpenFeatureClass(string name) { return (IFeatureClass)OpenTable(name); }
        public bool CanDelete() { return false; }
        public void Delete() { }
    }

    public interface IWorkspaceFactory { IWorkspace OpenFromFile(string fileName, int hWnd); IWorkspace Open(IPropertySet connectionProperties, int hWnd); IWorkspaceName Create(string parentDirectory, string name, IPropertySet connectionProperties, int hWnd); }
    public interface IWorkspaceFactory2 : IWorkspaceFactory { }
    // Base of the folder workspace factories: a workspace is the folder, kept with its path.
    public class FolderWorkspaceFactory : IWorkspaceFactory2
    {
        public virtual IWorkspace OpenFromFile(string fileName, int hWnd)
        {
            if (!System.IO.Directory.Exists(fileName)) throw new System.IO.DirectoryNotFoundException("Verzeichnis nicht gefunden: " + fileName);
            // Each call gives a new, empty workspace, so tables created through an earlier
            // workspace for the same folder are not found by OpenTable or listed by get_Datasets
            // here (TableNameClass.Open fails the same way). ArcObjects reads the datasets stored
            // in the folder.
            return new WorkspaceClass(fileName);
        }
        public virtual IWorkspace Open(IPropertySet connectionProperties, int hWnd) { return OpenFromFile(Convert.ToString(connectionProperties.GetProperty("DATABASE")), hWnd); }
        public IWorkspaceName Create(string parentDirectory, string name, IPropertySet connectionProperties, int hWnd)
        {
            string path = System.IO.Path.Combine(parentDirectory, name);
            System.IO.Directory.CreateDirectory(path);
            return new WorkspaceNameClass { PathName = path, Factory = this };
        }
    }

    public interface IWorkspaceName { string PathName { get; set; } string WorkspaceFactoryProgID { get; set; } IWorkspaceFactory WorkspaceFactory { get; } }
    public class WorkspaceNameClass : IWorkspaceName, IName
    {
        internal IWorkspaceFactory Factory;
        public string PathName { get; set; }
        public string WorkspaceFactoryProgID { get; set; }
        public IWorkspaceFactory WorkspaceFactory { get { return Factory ?? (Factory = ComRegistry.CreateObject(WorkspaceFactoryProgID) as IWorkspaceFactory); } }
        public dynamic Open() { return WorkspaceFactory.OpenFromFile(PathName, 0); }
    }

    public interface IDatasetName { string Name { get; set; } IWorkspaceName WorkspaceName { get; set; } }
    public interface IFeatureClassName { esriGeometryType ShapeType { get; set; } }
    public class TableNameClass : IDatasetName, IName
    {
        public string Name { get; set; }
        public IWorkspaceName WorkspaceName { get; set; }
        public dynamic Open() { return ((IFeatureWorkspace)WorkspaceName.WorkspaceFactory.OpenFromFile(WorkspaceName.PathName, 0)).OpenTable(Name); }
    }
    public class FeatureClassNameClass : TableNameClass, IFeatureClassName { public esriGeometryType ShapeType { get; set; } }

    // Raster datasets, rasters and bands: they keep their state; the pixel work on the file is in RasterFiles.cs.
    public interface IRasterDataset { string CompleteName { get; } IRaster CreateDefaultRaster(); }
    public interface IRasterDatasetEdit { void AlterColormap(IRasterColormap colormap); void DeleteColormap(); }
    public interface IRasterDatasetEdit2 : IRasterDatasetEdit { void BuildAttributeTable(); }
    public interface IRaster { }
    public interface IRaster2 : IRaster { IRasterDataset RasterDataset { get; } ITable AttributeTable { get; } int ToPixelColumn(double x); int ToPixelRow(double y); object GetPixelValue(int band, int column, int row); }
    public interface IEnumRasterBand { IRasterBand Next(); }
    public interface IRasterBandCollection { int Count { get; } IRasterBand Item(int index); IEnumRasterBand Bands { get; } }
    public interface IRasterBand { IRasterColormap Colormap { get; } IRasterHistogram Histogram { get; } IRasterDataset RasterDataset { get; } void HasColormap(out bool has); void ComputeStatsAndHist(); }
    public interface IRasterHistogram { object Counts { get; } }
    public interface IRasterColormap { object Colors { get; } }
    public interface IRasterColormap3 : IRasterColormap { new object Colors { get; set; } }
    public interface IRasterInfo { IEnvelope Extent { get; } IPoint Origin { get; } IPoint CellSize { get; } int BlockWidth { get; } int BlockHeight { get; } }
    public interface IPixelBlock { int Width { get; } int Height { get; } object get_SafeArray(int band); void set_SafeArray(int band, object array); }
    public interface IPixelBlock3 : IPixelBlock { }
    public interface IRawBlocks { IRasterInfo RasterInfo { get; } IPixelBlock CreatePixelBlock(); void ReadBlock(int tx, int ty, int level, IPixelBlock block); void WriteBlock(int tx, int ty, int level, IPixelBlock block); }

    public class RasterColormapClass : IRasterColormap3 { public object Colors { get; set; } = new int[0]; }
    public class RasterHistogramClass : IRasterHistogram { public object Counts { get; set; } = new double[0]; }
    public class RasterInfoClass : IRasterInfo
    {
        public IEnvelope Extent { get; set; } = new EnvelopeClass();
        public IPoint Origin { get; set; } = new PointClass(0, 0);
        public IPoint CellSize { get; set; } = new PointClass(1, 1);
        public int BlockWidth { get; set; } = 128;
        public int BlockHeight { get; set; } = 128;
    }
    public class PixelBlockClass : IPixelBlock3
    {
        readonly Dictionary<int, object> planes = new Dictionary<int, object>();
        public PixelBlockClass(int width, int height) { Width = width; Height = height; }
        public int Width { get; private set; }
        public int Height { get; private set; }
        public object get_SafeArray(int band) { object a; if (!planes.TryGetValue(band, out a)) planes[band] = a = new byte[Width, Height]; return a; }
        public void set_SafeArray(int band, object array) { planes[band] = array; }
    }

    public class RasterBandClass : IRasterBand, IRawBlocks
    {
        readonly RasterDatasetClass ds;
        public RasterBandClass(RasterDatasetClass dataset) { ds = dataset; }
        public IRasterColormap Colormap { get { return ds.Colormap; } }
        public IRasterHistogram Histogram { get; private set; }
        public IRasterDataset RasterDataset { get { return ds; } }
        public void HasColormap(out bool has) { has = ds.Colormap != null; }
        // The histogram counts the band's pixels per value (0..255).
        public void ComputeStatsAndHist()
        {
            double[] counts = new double[256];
            if (ds.Pixels != null) foreach (byte v in ds.Pixels[ds.bands.IndexOf(this)]) counts[v]++;
            Histogram = new RasterHistogramClass { Counts = counts };
        }
        public IRasterInfo RasterInfo { get { return ds.Info; } }
        public IPixelBlock CreatePixelBlock() { return new PixelBlockClass(ds.Info.BlockWidth, ds.Info.BlockHeight); }
        public virtual void ReadBlock(int tx, int ty, int level, IPixelBlock block) { DataSourcesRaster.RasterFiles.ReadBlock(ds, ds.bands.IndexOf(this), tx, ty, block); }
        public virtual void WriteBlock(int tx, int ty, int level, IPixelBlock block) { DataSourcesRaster.RasterFiles.WriteBlock(ds, ds.bands.IndexOf(this), tx, ty, block); }
    }
    public class EnumRasterBandClass : IEnumRasterBand
    {
        readonly IList<IRasterBand> bands; int pos;
        public EnumRasterBandClass(IList<IRasterBand> bands) { this.bands = bands; }
        public IRasterBand Next() { return pos < bands.Count ? bands[pos++] : null; }
    }

    // A raster file dataset: keeps its path, colormap, attribute table and bands.
    public class RasterDatasetClass : IRasterDataset, IRasterDatasetEdit2, IRasterBandCollection, IDataset, IGeoDataset
    {
        internal readonly List<IRasterBand> bands = new List<IRasterBand>();
        public RasterDatasetClass(string path) { CompleteName = path; bands.Add(new RasterBandClass(this)); }
        public string CompleteName { get; private set; }
        public IRasterColormap Colormap { get; set; }
        public ITable AttributeTable { get; set; }
        public RasterInfoClass Info { get; set; } = new RasterInfoClass();
        // Pixels of the image file, one plane per band (RasterFiles.cs).
        public byte[][] Pixels { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public IEnvelope Extent { get { return Info.Extent; } }
        public ISpatialReference SpatialReference { get; set; }
        public IRaster CreateDefaultRaster() { return new RasterClass(this); }
        public void AlterColormap(IRasterColormap colormap) { Colormap = colormap; DataSourcesRaster.RasterFiles.Save(this); }
        /// <summary>
        /// Only the in-memory colormap is cleared, without the RasterFiles.Save call that
        /// AlterColormap makes, while ArcObjects removes the colormap from the dataset itself.
        /// </summary>
        public void DeleteColormap() { Colormap = null; }
        public void BuildAttributeTable() { DataSourcesRaster.RasterFiles.BuildAttributeTable(this); }
        public int Count { get { return bands.Count; } }
        public IRasterBand Item(int index) { return bands[index]; }
        public IEnumRasterBand Bands { get { return new EnumRasterBandClass(bands); } }
        public string Name { get { return System.IO.Path.GetFileName(CompleteName); } }
        public bool CanDelete() { return true; }
        public void Delete() { if (System.IO.File.Exists(CompleteName)) System.IO.File.Delete(CompleteName); }
    }

    public class RasterClass : IRaster2, IRasterBandCollection, IRasterProps
    {
        readonly RasterDatasetClass ds;
        public RasterClass(RasterDatasetClass dataset) { ds = dataset; }
        public IRasterDataset RasterDataset { get { return ds; } }
        public ITable AttributeTable { get { return ds.AttributeTable; } }
        public int ToPixelColumn(double x) { return (int)Math.Floor((x - ds.Info.Origin.X) / ds.Info.CellSize.X); }
        public int ToPixelRow(double y) { return (int)Math.Floor((ds.Info.Origin.Y - y) / ds.Info.CellSize.Y); }
        public virtual object GetPixelValue(int band, int column, int row) { return DataSourcesRaster.RasterFiles.PixelValue(ds, band, column, row); }
        public int Width { get { return ds.Width; } }
        public int Height { get { return ds.Height; } }
        public int Count { get { return ds.Count; } }
        public IRasterBand Item(int index) { return ds.Item(index); }
        public IEnumRasterBand Bands { get { return ds.Bands; } }
    }
}
