// Plain stand-in for ArcObjects' Carto: the map (also the active view) with its layers, the layer classes, raster renderers and label properties; they keep what is set on them, nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.GISClient;

namespace ESRI.ArcGIS.Carto
{
    public interface ILayer
    {
        string Name { get; set; }
        bool Visible { get; set; }
        ISpatialReference SpatialReference { get; set; }
        double MaximumScale { get; set; }
        double MinimumScale { get; set; }
        IEnvelope AreaOfInterest { get; }
    }
    public interface ILayerEffects { short Transparency { get; set; } }
    public interface IDataLayer { IName DataSourceName { get; set; } bool Connect(IName name); }
    public interface IDataLayer2 : IDataLayer { }
    public interface ICompositeLayer { int Count { get; } ILayer get_Layer(int index); }
    public interface IGroupLayer : ILayer, ICompositeLayer { void Add(ILayer layer); void Clear(); }
    public interface IEnumLayer { void Reset(); ILayer Next(); }
    public class EnumLayerClass : IEnumLayer
    {
        readonly List<ILayer> items; int pos;
        public EnumLayerClass(IEnumerable<ILayer> items) { this.items = items.ToList(); }
        public void Reset() { pos = 0; }
        public ILayer Next() { return pos < items.Count ? items[pos++] : null; }
    }

    // Common state of every layer.
    public abstract class LayerBase : ILayer, ILayerEffects, IDataLayer2
    {
        public string Name { get; set; } = "";
        public bool Visible { get; set; } = true;
        public ISpatialReference SpatialReference { get; set; }
        public double MaximumScale { get; set; }
        public double MinimumScale { get; set; }
        public virtual IEnvelope AreaOfInterest { get { return new EnvelopeClass(); } }
        public short Transparency { get; set; }
        public IName DataSourceName { get; set; }
        /// <summary>
        /// Only stores the name and always reports success in this stub; ArcObjects opens the data
        /// source and returns false when it cannot connect.
        /// </summary>
        public virtual bool Connect(IName name) { DataSourceName = name; return true; }
    }

    public class GroupLayerClass : LayerBase, IGroupLayer
    {
        protected readonly List<ILayer> layers = new List<ILayer>();
        public int Count { get { return layers.Count; } }
        public ILayer get_Layer(int index) { return layers[index]; }
        public void Add(ILayer layer) { layers.Add(layer); }
        public void Clear() { layers.Clear(); }
        public override IEnvelope AreaOfInterest { get { var e = new EnvelopeClass(); foreach (var l in layers) e.Union(l.AreaOfInterest); return e; } }
    }

    // Feature layers
    public interface IFeatureLayer : ILayer { IFeatureClass FeatureClass { get; set; } string DataSourceType { get; set; } bool Selectable { get; set; } }
    public interface IFeatureLayerDefinition { string DefinitionExpression { get; set; } }
    public interface IGeoFeatureLayer : IFeatureLayer { bool DisplayAnnotation { get; set; } IAnnotateLayerPropertiesCollection AnnotationProperties { get; set; } }
    public interface IFeatureSelection { ISelectionSet SelectionSet { get; set; } IColor SelectionColor { get; set; } ISymbol SelectionSymbol { get; set; } bool SetSelectionSymbol { get; set; } double BufferDistance { get; set; } void Clear(); void Add(IFeature feature); }
    public interface ILayerFields { int FieldCount { get; } IField get_Field(int index); IFieldInfo get_FieldInfo(int index); int FindField(string name); }
    public interface IFieldInfo { bool Visible { get; set; } string Alias { get; set; } }
    public class FieldInfoClass : IFieldInfo { public bool Visible { get; set; } = true; public string Alias { get; set; } }
    public interface IAnnotationExpressionEngine { string Name { get; } }
    public interface IAnnotationExpressionParser : IAnnotationExpressionEngine { }
    public interface IDisplayExpressionProperties { string Expression { get; set; } IAnnotationExpressionEngine ExpressionParser { get; set; } bool IsExpressionSimple { get; set; } }
    public class DisplayExpressionPropertiesClass : IDisplayExpressionProperties { public string Expression { get; set; } public IAnnotationExpressionEngine ExpressionParser { get; set; } = new AnnotationVBScriptEngineClass(); public bool IsExpressionSimple { get; set; } = true; }
    public interface IDisplayString { IDisplayExpressionProperties ExpressionProperties { get; set; } }

    public class FeatureLayer : LayerBase, IGeoFeatureLayer, IFeatureLayerDefinition, IFeatureSelection, ILayerFields, IDisplayString
    {
        IFeatureClass featureClass;
        readonly Dictionary<int, IFieldInfo> fieldInfos = new Dictionary<int, IFieldInfo>();
        public IFeatureClass FeatureClass { get { return featureClass; } set { featureClass = value; SelectionSet = value is ITable ? new SelectionSetClass((ITable)value) : null; if (value != null && ExpressionProperties.Expression == null) ExpressionProperties.Expression = "[" + DisplayField(value.Fields) + "]"; } }
        // As in ArcMap, a new layer's display expression is its first text field, else its OID field.
        static string DisplayField(IFields f)
        {
            var fields = Enumerable.Range(0, f.FieldCount).Select(f.get_Field).ToList();
            return (fields.FirstOrDefault(x => x.Type == esriFieldType.esriFieldTypeString) ?? fields.FirstOrDefault(x => x.Type == esriFieldType.esriFieldTypeOID) ?? new FieldClass()).Name;
        }
        public string DataSourceType { get; set; }
        public bool Selectable { get; set; } = true;
        public string DefinitionExpression { get; set; } = "";
        public override IEnvelope AreaOfInterest { get { var g = featureClass as IGeoDataset; return g == null ? new EnvelopeClass() : g.Extent; } }
        public bool DisplayAnnotation { get; set; }
        public IAnnotateLayerPropertiesCollection AnnotationProperties { get; set; } = new AnnotateLayerPropertiesCollectionClass();
        public ISelectionSet SelectionSet { get; set; }
        public IColor SelectionColor { get; set; } = new RgbColorClass { RGB = 0x00FFFF };
        public ISymbol SelectionSymbol { get; set; }
        public bool SetSelectionSymbol { get; set; }
        public double BufferDistance { get; set; }
        public void Clear() { SelectionSet = featureClass is ITable ? new SelectionSetClass((ITable)featureClass) : null; }
        public void Add(IFeature feature) { if (SelectionSet != null) SelectionSet.Add(feature.OID); }
        public int FieldCount { get { return featureClass == null ? 0 : featureClass.Fields.FieldCount; } }
        public IField get_Field(int index) { return featureClass.Fields.get_Field(index); }
        public IFieldInfo get_FieldInfo(int index) { IFieldInfo fi; if (!fieldInfos.TryGetValue(index, out fi)) fieldInfos[index] = fi = new FieldInfoClass { Alias = get_Field(index).AliasName }; return fi; }
        public int FindField(string name) { return featureClass == null ? -1 : featureClass.FindField(name); }
        public IDisplayExpressionProperties ExpressionProperties { get; set; } = new DisplayExpressionPropertiesClass();
    }
    public class FeatureLayerClass : FeatureLayer { }

    // Legends
    public interface ILegendInfo { int LegendGroupCount { get; } ILegendGroup get_LegendGroup(int index); }
    public interface ILegendGroup { int ClassCount { get; } ILegendClass get_Class(int index); }
    public interface ILegendClass { ISymbol Symbol { get; set; } }
    public class LegendClassClass : ILegendClass { public ISymbol Symbol { get; set; } public string Label { get; set; } public string Description { get; set; } }
    public class LegendGroupClass : ILegendGroup
    {
        public readonly List<ILegendClass> Classes = new List<ILegendClass>();
        public int ClassCount { get { return Classes.Count; } }
        public ILegendClass get_Class(int index) { return Classes[index]; }
    }

    // Raster layers and renderers
    public interface IRasterLayer : ILayer { void CreateFromDataset(IRasterDataset dataset); IRaster Raster { get; } IRasterRenderer Renderer { get; set; } string FilePath { get; } }
    public class RasterLayer : LayerBase, IRasterLayer, ILegendInfo
    {
        IRasterDataset dataset;
        public void CreateFromDataset(IRasterDataset ds)
        {
            dataset = ds; Raster = ds.CreateDefaultRaster();
            Name = System.IO.Path.GetFileName(ds.CompleteName);
            var g = ds as IGeoDataset; if (g != null) SpatialReference = g.SpatialReference;
            if (Renderer == null) Renderer = RasterRendererFor(ds);
            Renderer.Raster = Raster;
        }
        // A dataset with a colormap is shown with unique values, one band in grey stretch, several bands as RGB (as ArcMap's defaults).
        static IRasterRenderer RasterRendererFor(IRasterDataset ds)
        {
            var bands = ds as IRasterBandCollection;
            if (bands != null && bands.Count >= 3) return new RasterRGBRendererClass();
            if (bands != null && bands.Count > 0) { bool cm; bands.Item(0).HasColormap(out cm); if (cm) return DataSourcesRaster.RasterFiles.UniqueValueRenderer(ds); }
            return new RasterStretchColorRampRendererClass();
        }
        public IRaster Raster { get; private set; }
        public IRasterRenderer Renderer { get; set; }
        public string FilePath { get { return dataset == null ? "" : dataset.CompleteName; } }
        public override IEnvelope AreaOfInterest { get { var g = dataset as IGeoDataset; return g == null ? new EnvelopeClass() : g.Extent.Envelope; } }
        public int LegendGroupCount { get { var li = Renderer as ILegendInfo; return li == null ? 0 : li.LegendGroupCount; } }
        public ILegendGroup get_LegendGroup(int index) { return ((ILegendInfo)Renderer).get_LegendGroup(index); }
    }
    public class RasterLayerClass : RasterLayer { }
    // Opens a raster dataset by folder and name (the raster workspace factory of DataSourcesRaster implements it).
    public interface IRasterWorkspaceOpen { IRasterDataset OpenRasterDataset(string folder, string name); }

    public interface IRasterRenderer { IRaster Raster { get; set; } void Update(); }
    public interface IRasterDisplayProps { IColor NoDataColor { get; set; } }
    public interface IRasterStretch2 { bool Background { get; set; } IColor BackgroundColor { get; set; } object BackgroundValue { get; set; } }
    public interface IRasterDataExclusion { IColor ExcludeColor { get; set; } object ExcludeRanges { get; set; } }
    public interface IRasterRendererClassInfo { int ClassCount { get; } void QueryNumberClass(int index, out double min, out double max, out int color); }
    public interface IRasterDiscreteColorRenderer { }
    public interface IRasterRGBRenderer { bool UseRedBand { get; set; } bool UseGreenBand { get; set; } bool UseBlueBand { get; set; } int RedBandIndex { get; set; } int GreenBandIndex { get; set; } int BlueBandIndex { get; set; } }
    public interface IRasterStretchColorRampRenderer { IColorRamp ColorRamp { get; set; } }
    public interface IRasterClassifyColorRampRenderer { int ClassCount { get; set; } ISymbol get_Symbol(int index); string get_Description(int index); string get_Label(int index); double get_Break(int index); }
    public interface IRasterUniqueValueRenderer
    {
        bool UseDefaultSymbol { get; set; }
        ISymbol DefaultSymbol { get; set; }
        string Field { get; set; }
        int HeadingCount { get; set; }
        void set_Heading(int heading, string text);
        int get_ClassCount(int heading); void set_ClassCount(int heading, int count);
        object get_Value(int heading, int cls, int index);
        void AddValue(int heading, int cls, object value);
        string get_Label(int heading, int cls); void set_Label(int heading, int cls, string label);
        ISymbol get_Symbol(int heading, int cls); void set_Symbol(int heading, int cls, ISymbol symbol);
    }
    public interface IUniqueValues { int Lookup(object value); void Add(object value); }
    public class UniqueValuesClass : IUniqueValues
    {
        readonly List<object> values = new List<object>();
        public int Lookup(object value) { return values.FindIndex(v => Equals(Convert.ToDouble(v), Convert.ToDouble(value))); }
        public void Add(object value) { if (Lookup(value) < 0) values.Add(value); }
    }
    public interface IRasterRendererUniqueValues { IUniqueValues UniqueValues { get; set; } }

    public abstract class RasterRendererBase : IRasterRenderer, IRasterDisplayProps, IRasterStretch2, IRasterDataExclusion
    {
        public IRaster Raster { get; set; }
        /// <summary>
        /// Does nothing in this stub; in ArcObjects, Update recomputes the renderer from its raster
        /// and current properties.
        /// </summary>
        public virtual void Update() { }
        public IColor NoDataColor { get; set; } = new RgbColorClass { NullColor = true };
        public bool Background { get; set; }
        public IColor BackgroundColor { get; set; }
        public object BackgroundValue { get; set; }
        public IColor ExcludeColor { get; set; }
        public object ExcludeRanges { get; set; }
    }
    public class RasterRGBRendererClass : RasterRendererBase, IRasterRGBRenderer
    {
        public bool UseRedBand { get; set; } = true;
        public bool UseGreenBand { get; set; } = true;
        public bool UseBlueBand { get; set; } = true;
        public int RedBandIndex { get; set; }
        public int GreenBandIndex { get; set; } = 1;
        public int BlueBandIndex { get; set; } = 2;
    }
    public class RasterStretchColorRampRendererClass : RasterRendererBase, IRasterStretchColorRampRenderer
    {
        public IColorRamp ColorRamp { get; set; } = new AlgorithmicColorRampClass { Size = 256, FromColor = new RgbColorClass(), ToColor = new RgbColorClass { RGB = 0xFFFFFF } };
    }
    // Classes of a classified renderer: symbol, label, description and lower break.
    public class RasterClassifyColorRampRendererClass : RasterRendererBase, IRasterClassifyColorRampRenderer, IRasterRendererClassInfo, ILegendInfo
    {
        readonly List<LegendClassClass> classes = new List<LegendClassClass>(); readonly List<double> breaks = new List<double>();
        public int ClassCount { get { return classes.Count; } set { while (classes.Count < value) classes.Add(new LegendClassClass()); while (breaks.Count <= value) breaks.Add(0); } }
        public ISymbol get_Symbol(int index) { return classes[index].Symbol; }
        public void set_Symbol(int index, ISymbol symbol) { classes[index].Symbol = symbol; }
        public string get_Description(int index) { return classes[index].Description; }
        public void set_Description(int index, string d) { classes[index].Description = d; }
        public string get_Label(int index) { return classes[index].Label; }
        public void set_Label(int index, string l) { classes[index].Label = l; }
        public double get_Break(int index) { return breaks[index]; }
        public void set_Break(int index, double b) { breaks[index] = b; }
        public void QueryNumberClass(int index, out double min, out double max, out int color)
        {
            min = breaks[index]; max = breaks[index + 1];
            var fs = classes[index].Symbol as IFillSymbol; color = fs == null || fs.Color == null ? 0 : fs.Color.RGB;
        }
        public int LegendGroupCount { get { return 1; } }
        public ILegendGroup get_LegendGroup(int index) { var g = new LegendGroupClass(); g.Classes.AddRange(classes); return g; }
    }
    // Unique values per heading: each class holds its values, label and symbol.
    public class RasterUniqueValueRendererClass : RasterRendererBase, IRasterUniqueValueRenderer, IRasterRendererClassInfo, IRasterRendererUniqueValues, ILegendInfo
    {
        class UVClass : LegendClassClass { public readonly List<object> Values = new List<object>(); }
        readonly List<string> headings = new List<string>(); readonly List<List<UVClass>> classes = new List<List<UVClass>>();
        public bool UseDefaultSymbol { get; set; }
        public ISymbol DefaultSymbol { get; set; }
        public string Field { get; set; }
        public IUniqueValues UniqueValues { get; set; } = new UniqueValuesClass();
        public int HeadingCount { get { return headings.Count; } set { while (headings.Count < value) { headings.Add(""); classes.Add(new List<UVClass>()); } } }
        public void set_Heading(int h, string text) { HeadingCount = Math.Max(HeadingCount, h + 1); headings[h] = text; }
        public int get_ClassCount(int h) { return classes[h].Count; }
        public void set_ClassCount(int h, int count) { HeadingCount = Math.Max(HeadingCount, h + 1); while (classes[h].Count < count) classes[h].Add(new UVClass()); }
        public object get_Value(int h, int c, int index) { return classes[h][c].Values[index]; }
        public void AddValue(int h, int c, object value) { classes[h][c].Values.Add(value); UniqueValues.Add(value); }
        public string get_Label(int h, int c) { return classes[h][c].Label; }
        public void set_Label(int h, int c, string label) { classes[h][c].Label = label; }
        public ISymbol get_Symbol(int h, int c) { return classes[h][c].Symbol; }
        public void set_Symbol(int h, int c, ISymbol symbol) { classes[h][c].Symbol = symbol; }
        public int ClassCount { get { return classes.Sum(l => l.Count); } }
        public void QueryNumberClass(int index, out double min, out double max, out int color)
        {
            var c = classes.SelectMany(l => l).ElementAt(index);
            min = max = c.Values.Count > 0 ? Convert.ToDouble(c.Values[0]) : 0;
            var fs = c.Symbol as IFillSymbol; color = fs == null || fs.Color == null ? 0 : fs.Color.RGB;
        }
        public int LegendGroupCount { get { return headings.Count; } }
        public ILegendGroup get_LegendGroup(int index) { var g = new LegendGroupClass(); g.Classes.AddRange(classes[index]); return g; }
    }
    public class RasterDiscreteColorRendererClass : RasterRendererBase, IRasterDiscreteColorRenderer, IRasterRendererClassInfo
    {
        public int ClassCount { get { return 0; } }
        public void QueryNumberClass(int index, out double min, out double max, out int color) { throw new ArgumentOutOfRangeException("index"); }
    }

    // Raster catalogs
    public interface IRasterCatalogTable { ITable Table { get; set; } void Update(); int Size { get; } int get_OID(int index); IRasterDataset get_RasterDataset(int oid); }
    // The catalog table lists the raster files named in the Image column of its table.
    public class RasterCatalogTableClass : IRasterCatalogTable
    {
        readonly List<int> oids = new List<int>();
        public ITable Table { get; set; }
        public void Update()
        {
            oids.Clear();
            if (Table == null) return;
            ICursor c = Table.Search(null, false);
            for (IRow r = c.NextRow(); r != null; r = c.NextRow()) oids.Add(r.OID);
        }
        public int Size { get { return oids.Count; } }
        public int get_OID(int index) { return oids[index]; }
        public IRasterDataset get_RasterDataset(int oid)
        {
            IRow r = Table.GetRow(oid);
            string path = Convert.ToString(r.get_Value(Table.FindField("Image")));
            var ws = (IRasterWorkspaceOpen)ComRegistry.CreateObject("esriDataSourcesRaster.RasterWorkspaceFactory");
            return ws.OpenRasterDataset(System.IO.Path.GetDirectoryName(path), System.IO.Path.GetFileName(path));
        }
    }
    public interface IRasterCatalogLayer : ILayer { void Create(IRasterCatalogTable table); IRasterCatalogTable CatalogTable { get; } IRasterRenderer Renderer { get; set; } }
    public class RasterCatalogLayerClass : LayerBase, IRasterCatalogLayer
    {
        public void Create(IRasterCatalogTable table) { CatalogTable = table; var d = table.Table as IDataset; if (d != null) Name = d.Name; }
        public IRasterCatalogTable CatalogTable { get; private set; }
        public IRasterRenderer Renderer { get; set; }
        public override IEnvelope AreaOfInterest { get { var g = CatalogTable == null ? null : CatalogTable.Table as IGeoDataset; return g == null ? new EnvelopeClass() : g.Extent; } }
    }

    // Labels
    public interface IAnnotateLayerProperties { string Class { get; set; } bool DisplayAnnotation { get; set; } string WhereClause { get; set; } double AnnotationMaximumScale { get; set; } double AnnotationMinimumScale { get; set; } }
    public interface IAnnotateLayerPropertiesCollection { int Count { get; } void Add(IAnnotateLayerProperties item); void Clear(); void QueryItem(int index, out IAnnotateLayerProperties item, out IElementCollection placedElements, out IElementCollection unplacedElements); }
    public interface IElementCollection { int Count { get; } }
    public class AnnotateLayerPropertiesCollectionClass : IAnnotateLayerPropertiesCollection
    {
        readonly List<IAnnotateLayerProperties> items = new List<IAnnotateLayerProperties>();
        public int Count { get { return items.Count; } }
        public void Add(IAnnotateLayerProperties item) { items.Add(item); }
        public void Clear() { items.Clear(); }
        public void QueryItem(int index, out IAnnotateLayerProperties item, out IElementCollection placed, out IElementCollection unplaced) { item = items[index]; placed = null; unplaced = null; }
    }
    public interface ILabelEngineLayerProperties { bool IsExpressionSimple { get; set; } string Expression { get; set; } IAnnotationExpressionEngine ExpressionParser { get; set; } ITextSymbol Symbol { get; set; } IBasicOverposterLayerProperties BasicOverposterLayerProperties { get; set; } }
    public class AnnotationVBScriptEngineClass : IAnnotationExpressionParser { public string Name { get { return "VBScript"; } } }
    public class AnnotationJScriptEngineClass : IAnnotationExpressionParser { public string Name { get { return "JScript"; } } }
    public class LabelEngineLayerPropertiesClass : ILabelEngineLayerProperties, IAnnotateLayerProperties
    {
        public bool IsExpressionSimple { get; set; } = true;
        public string Expression { get; set; }
        public IAnnotationExpressionEngine ExpressionParser { get; set; } = new AnnotationVBScriptEngineClass();
        public ITextSymbol Symbol { get; set; } = new TextSymbolClass();
        public IBasicOverposterLayerProperties BasicOverposterLayerProperties { get; set; } = new BasicOverposterLayerPropertiesClass();
        public string Class { get; set; } = "Default";
        public bool DisplayAnnotation { get; set; } = true;
        public string WhereClause { get; set; } = "";
        public double AnnotationMaximumScale { get; set; }
        public double AnnotationMinimumScale { get; set; }
    }

    public enum esriOverposterPointPlacementMethod { esriAroundPoint, esriOnTopPoint, esriSpecifiedAngles, esriRotationField, esriAroundVertices }
    public enum esriOverposterPolygonPlacementMethod { esriAlwaysHorizontal, esriAlwaysStraight, esriMixedStrategy }
    public enum esriLabelRotationType { esriRotateLabelGeographic, esriRotateLabelArithmetic, esriRotateLabelAV3, esriRotateLabelRadians }
    public interface IPointPlacementPriorities { int AboveCenter { get; set; } int AboveLeft { get; set; } int AboveRight { get; set; } int BelowCenter { get; set; } int BelowLeft { get; set; } int BelowRight { get; set; } int CenterLeft { get; set; } int CenterRight { get; set; } }
    public class PointPlacementPrioritiesClass : IPointPlacementPriorities { public int AboveCenter { get; set; } = 2; public int AboveLeft { get; set; } = 2; public int AboveRight { get; set; } = 1; public int BelowCenter { get; set; } = 3; public int BelowLeft { get; set; } = 3; public int BelowRight { get; set; } = 2; public int CenterLeft { get; set; } = 3; public int CenterRight { get; set; } = 2; }
    public interface ILineLabelPlacementPriorities
    {
        int AboveAfter { get; set; } int AboveAlong { get; set; } int AboveBefore { get; set; } int AboveEnd { get; set; } int AboveStart { get; set; }
        int BelowAfter { get; set; } int BelowAlong { get; set; } int BelowBefore { get; set; } int BelowEnd { get; set; } int BelowStart { get; set; }
        int CenterAfter { get; set; } int CenterAlong { get; set; } int CenterBefore { get; set; } int CenterEnd { get; set; } int CenterStart { get; set; }
    }
    public class LineLabelPlacementPrioritiesClass : ILineLabelPlacementPriorities
    {
        public int AboveAfter { get; set; } public int AboveAlong { get; set; } public int AboveBefore { get; set; } public int AboveEnd { get; set; } public int AboveStart { get; set; }
        public int BelowAfter { get; set; } public int BelowAlong { get; set; } public int BelowBefore { get; set; } public int BelowEnd { get; set; } public int BelowStart { get; set; }
        public int CenterAfter { get; set; } public int CenterAlong { get; set; } public int CenterBefore { get; set; } public int CenterEnd { get; set; } public int CenterStart { get; set; }
    }
    public interface ILineLabelPosition
    {
        double Offset { get; set; } bool Above { get; set; } bool AtEnd { get; set; } bool AtStart { get; set; } bool Below { get; set; } bool Horizontal { get; set; } bool InLine { get; set; }
        bool Left { get; set; } bool OnTop { get; set; } bool Parallel { get; set; } bool Perpendicular { get; set; } bool ProduceCurvedLabels { get; set; } bool Right { get; set; }
    }
    public class LineLabelPositionClass : ILineLabelPosition
    {
        public double Offset { get; set; } public bool Above { get; set; } = true; public bool AtEnd { get; set; } public bool AtStart { get; set; } public bool Below { get; set; } public bool Horizontal { get; set; } public bool InLine { get; set; }
        public bool Left { get; set; } public bool OnTop { get; set; } public bool Parallel { get; set; } = true; public bool Perpendicular { get; set; } public bool ProduceCurvedLabels { get; set; } public bool Right { get; set; }
    }
    public interface IBasicOverposterLayerProperties
    {
        esriOverposterPointPlacementMethod PointPlacementMethod { get; set; }
        IPointPlacementPriorities PointPlacementPriorities { get; set; }
        object PointPlacementAngles { get; set; }
        ILineLabelPosition LineLabelPosition { get; set; }
        ILineLabelPlacementPriorities LineLabelPlacementPriorities { get; set; }
        double LineOffset { get; set; }
    }
    public interface IBasicOverposterLayerProperties4 : IBasicOverposterLayerProperties
    {
        esriOverposterPolygonPlacementMethod PolygonPlacementMethod { get; set; }
        bool PlaceOnlyInsidePolygon { get; set; }
        esriLabelRotationType RotationType { get; set; }
        string RotationField { get; set; }
        bool PerpendicularToAngle { get; set; }
    }
    public class BasicOverposterLayerPropertiesClass : IBasicOverposterLayerProperties4
    {
        public esriOverposterPointPlacementMethod PointPlacementMethod { get; set; }
        public IPointPlacementPriorities PointPlacementPriorities { get; set; } = new PointPlacementPrioritiesClass();
        public object PointPlacementAngles { get; set; }
        public ILineLabelPosition LineLabelPosition { get; set; } = new LineLabelPositionClass();
        public ILineLabelPlacementPriorities LineLabelPlacementPriorities { get; set; } = new LineLabelPlacementPrioritiesClass();
        public double LineOffset { get; set; }
        public esriOverposterPolygonPlacementMethod PolygonPlacementMethod { get; set; }
        public bool PlaceOnlyInsidePolygon { get; set; }
        public esriLabelRotationType RotationType { get; set; }
        public string RotationField { get; set; }
        public bool PerpendicularToAngle { get; set; }
    }

    // Map and active view
    public interface IMap
    {
        int LayerCount { get; }
        ILayer get_Layer(int index);
        IndexedProperty<int, ILayer> Layer { get; }
        IEnumLayer get_Layers(UID uid, bool recursive);
        void AddLayer(ILayer layer);
        void ClearLayers();
        void ClearMapSurrounds();
        void ClearSelection();
        void RecalcFullExtent();
        ISpatialReference SpatialReference { get; set; }
    }
    public interface IActiveView
    {
        IEnvelope Extent { get; set; }
        IEnvelope FullExtent { get; set; }
        IMap FocusMap { get; }
        IScreenDisplay ScreenDisplay { get; }
        void Refresh();
        void Output(int hDC, int dpi, ref tagRECT pixelBounds, IEnvelope visibleBounds, ITrackCancel trackCancel);
    }
    public interface IStandaloneTable { ITable Table { get; set; } string Name { get; set; } }
    public class StandaloneTableClass : IStandaloneTable { public ITable Table { get; set; } public string Name { get; set; } }
    public interface IStandaloneTableCollection { void AddStandaloneTable(IStandaloneTable table); }

    // The map keeps its layers (index 0 on top), tables, spatial reference and extent; it is its own active view.
    public class MapClass : IMap, IActiveView, IStandaloneTableCollection
    {
        readonly List<ILayer> layers = new List<ILayer>();
        IEnvelope extent = new EnvelopeClass(), fullExtent;
        readonly ScreenDisplayClass display;
        public MapClass()
        {
            extent.PutCoords(0, 0, DisplayTransformationClass.Width, DisplayTransformationClass.Height);
            display = new ScreenDisplayClass(new DisplayTransformationClass(() => Extent));
        }
        public List<IStandaloneTable> StandaloneTables { get; } = new List<IStandaloneTable>();
        public void AddStandaloneTable(IStandaloneTable table) { StandaloneTables.Add(table); }
        public int LayerCount { get { return layers.Count; } }
        public ILayer get_Layer(int index) { return layers[index]; }
        public IndexedProperty<int, ILayer> Layer { get { return new IndexedProperty<int, ILayer>(get_Layer); } }
        // uid (an interface GUID) is not used for filtering here: all layers, with recursive also those inside group layers.
        public IEnumLayer get_Layers(UID uid, bool recursive)
        {
            var all = new List<ILayer>();
            Action<ILayer> add = null;
            add = l => { all.Add(l); var c = l as ICompositeLayer; if (recursive && c != null) for (int i = 0; i < c.Count; i++) add(c.get_Layer(i)); };
            foreach (var l in layers) add(l);
            return new EnumLayerClass(all);
        }
        // As in ArcMap, the first layer gives an empty map its spatial reference and extent.
        public void AddLayer(ILayer layer)
        {
            layers.Insert(0, layer);
            if (SpatialReference == null) SpatialReference = layer.SpatialReference;
            if (layers.Count == 1 && !layer.AreaOfInterest.IsEmpty) { RecalcFullExtent(); Extent = FullExtent; }
        }
        public void ClearLayers() { layers.Clear(); }
        /// <summary>
        /// Does nothing in this stub, which keeps no map surrounds; an ArcObjects map removes all
        /// of its surrounds here.
        /// </summary>
        public void ClearMapSurrounds() { }
        public void ClearSelection() { foreach (var fs in layers.OfType<IFeatureSelection>()) fs.Clear(); }
        public void RecalcFullExtent()
        {
            var e = new EnvelopeClass();
            foreach (var l in layers) e.Union(l.AreaOfInterest);
            fullExtent = e.IsEmpty ? null : e;
        }
        public ISpatialReference SpatialReference { get; set; }
        // Without a spatial reference of its own the extent is in an unknown coordinate system (code 0), as in ArcMap.
        public IEnvelope Extent { get { var e = extent.Envelope; e.SpatialReference = SpatialReference ?? new SpatialReferenceClass(0); return e; } set { if (value != null && !value.IsEmpty) extent = value.Envelope; } }
        public IEnvelope FullExtent { get { if (fullExtent == null) RecalcFullExtent(); return (fullExtent ?? extent).Envelope; } set { fullExtent = value == null ? null : value.Envelope; } }
        public IMap FocusMap { get { return this; } }
        public IScreenDisplay ScreenDisplay { get { return display; } }
        /// <summary>
        /// Does nothing in this stub; an ArcObjects active view redraws itself on Refresh.
        /// </summary>
        public void Refresh() { }
        /// <summary>
        /// Draws nothing into the device context in this stub, unlike ArcObjects, which renders the
        /// view into hDC within pixelBounds.
        /// </summary>
        public virtual void Output(int hDC, int dpi, ref tagRECT pixelBounds, IEnvelope visibleBounds, ITrackCancel trackCancel) { }
    }

    // WMS and ArcGIS Server layers
    public interface IWMSGroupLayer : ILayer, ICompositeLayer
    {
        IWMSServiceDescription WMSServiceDescription { get; }
        ILayer CreateWMSLayer(IWMSLayerDescription description);
        ILayer CreateWMSGroupLayers(IWMSLayerDescription description);
        void InsertLayer(ILayer layer, int index);
        void Clear();
    }
    public class WMSLayerClass : LayerBase { public IWMSLayerDescription WMSLayerDescription { get; set; } }
    // Connecting keeps the connection name; the service description is what the connection name carries (no request is sent here).
    public interface IWMSMapLayer : IWMSGroupLayer { bool TransparentBackground { get; set; } IColor BackgroundColor { get; set; } string ImageFormat { get; set; } }
    public class WMSMapLayerClass : LayerBase, IWMSMapLayer
    {
        public bool TransparentBackground { get; set; }
        public IColor BackgroundColor { get; set; }
        public string ImageFormat { get; set; }
        readonly List<ILayer> layers = new List<ILayer>();
        // Connecting gives the layer one sublayer (or group) per top layer of the service, named by its title as ArcMap shows it.
        public override bool Connect(IName name)
        {
            DataSourceName = name; var c = name as WMSConnectionNameClass; WMSServiceDescription = c == null ? null : c.ServiceDescription;
            layers.Clear();
            for (int i = 0; WMSServiceDescription != null && i < WMSServiceDescription.LayerDescriptionCount; i++) { var d = WMSServiceDescription.get_LayerDescription(i); layers.Add(d.LayerDescriptionCount == 0 ? CreateWMSLayer(d) : CreateWMSGroupLayers(d)); }
            return true;
        }
        public IWMSServiceDescription WMSServiceDescription { get; private set; }
        public ILayer CreateWMSLayer(IWMSLayerDescription d) { return new WMSLayerClass { Name = d.Title ?? d.Name, WMSLayerDescription = d }; }
        public ILayer CreateWMSGroupLayers(IWMSLayerDescription d)
        {
            var g = new WMSGroupLayerClass { Name = d.Title ?? d.Name };
            for (int i = 0; i < d.LayerDescriptionCount; i++) { var c = d.get_LayerDescription(i); g.Add(c.LayerDescriptionCount == 0 ? CreateWMSLayer(c) : CreateWMSGroupLayers(c)); }
            return g;
        }
        public void InsertLayer(ILayer layer, int index) { layers.Insert(Math.Min(index, layers.Count), layer); }
        public void Clear() { layers.Clear(); }
        public int Count { get { return layers.Count; } }
        public ILayer get_Layer(int index) { return layers[index]; }
    }
    public class WMSGroupLayerClass : GroupLayerClass, IWMSGroupLayer
    {
        public IWMSServiceDescription WMSServiceDescription { get; set; }
        public ILayer CreateWMSLayer(IWMSLayerDescription d) { return new WMSLayerClass { Name = d.Name, WMSLayerDescription = d }; }
        /// <summary>
        /// Gives an empty group named d.Name in this stub; ArcObjects also creates the group's
        /// sublayers from the description, as WMSMapLayerClass.CreateWMSGroupLayers does here.
        /// </summary>
        public ILayer CreateWMSGroupLayers(IWMSLayerDescription d) { return new WMSGroupLayerClass { Name = d.Name }; }
        public void InsertLayer(ILayer layer, int index) { layers.Insert(Math.Min(index, layers.Count), layer); }
    }

    public interface ILayerFactory { IEnumLayer Create(object name); }
    public interface IMapServer { string DefaultMapName { get; } }
    public interface IMapServerLayer : ILayer { void ServerConnect(IAGSServerObjectName serverObject, string mapName); }
    // Connected to a server object name; without a server here it has no sublayers.
    public class MapServerLayerClass : GroupLayerClass, IMapServerLayer
    {
        public IAGSServerObjectName ServerObject { get; private set; }
        public string MapName { get; private set; }
        public void ServerConnect(IAGSServerObjectName serverObject, string mapName) { ServerObject = serverObject; MapName = mapName; Name = serverObject.Name; }
    }
    public interface IMapServerSublayer : ILayer { ILayerDescription LayerDescription { get; } }
    public interface IMapServerGroupLayer : ILayer, ICompositeLayer { }
    public interface ILayerDescription { int ID { get; } }
    // A FeatureServer service of the catalog (GISClient.cs) gives one feature layer named after it, without features.
    public class FeatureServerLayerFactoryClass : ILayerFactory
    {
        public IEnumLayer Create(object name)
        {
            var so = name as IAGSServerObjectName;
            return new EnumLayerClass(so == null ? new ILayer[0] : new ILayer[] { new FeatureLayerClass { Name = so.Name, FeatureClass = new TableClass(so.Name, null, null, esriDatasetType.esriDTFeatureClass) } });
        }
    }
}
