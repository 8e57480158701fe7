/*
 * Data model for themes, their layers and their layer sources, with almost no behaviour of its
 * own. Thema holds a theme's naming, grouping, flags and metadata, acts as its own
 * IEqualityComparer keyed on Dateipfad, and clones itself with fresh group arrays. TbimsThema and
 * TbplusThema add layer collections, and TbPlusLayer bundles ArcGIS objects with a LayerSource,
 * field definitions, a relationship and selection properties. LayerSource subclasses describe the
 * different kinds of data source: files, images, databases, WMS, WFS, ArcGIS services and
 * relationships. Constructors set the defaults that callers rely on when an element is absent.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Runtime.InteropServices;

namespace XMLStructDockable
{
   /// <summary>
   /// Zentrale Klasse für alle sonstigen Themen
   /// </summary>
   [Guid("684f0ff0-88ab-4040-a802-b5b3ba4d56b5")]
   [ClassInterface(ClassInterfaceType.None)]
   [ProgId("XMLStructDockable.Class1")]
public class Thema : IEqualityComparer<Thema>, ICloneable
{
   private string name;               // nat.names
   /// <summary>
   /// Clone copies this array, so it must be non-null on any theme that gets cloned.
   /// </summary>
   private string[] gruppe;                // Themengruppe wie Kataster, Denkmal, etc.
   private string fachbereich;          // alle (?)
   /// <summary>
   /// Like gruppe, this must be non-null before Clone is called; the constructor sets neither.
   /// </summary>
   private int[] posGruppe;                // Position in Themenliste wie Gruppe, Layoutreihenfolge
   private int posThema;                   // in der Liste der Themen

   /// <summary>
   /// The identity of a theme: Equals and GetHashCode compare only this path.
   /// </summary>
   public string Dateipfad = "";              // .thm-File 

   private bool layer;
   private bool grouplayer;
   private string groupname;
   private bool wms;
   public bool FreigabeWMS { get; set; }
   public bool FreigabeWFS { get; set; }
   private XmlNode xmlMetaData;
   private ThemaChangeType changeType = ThemaChangeType.tcNothing;
   private string legendFile;

   /// <summary>
   /// Layer, WMS and both release flags start false, while gruppe, posGruppe, name and fachbereich
   /// stay null.
   /// </summary>
   public Thema(string sDateipfad)
   {
      Dateipfad = sDateipfad;
      changeType = ThemaChangeType.tcNothing;
      grouplayer = false;
      xmlMetadata = null;
   }

   #region member functions

   /// <summary>
   /// Getter und setter.
   /// </summary>
   public string Name
   {
      get { return name; }
      set { name = value; }
   }

   public string[] Gruppe
   {
      get { return gruppe; }
      set { gruppe = value; }
   }
   public string Fachbereich
   {
      get { return fachbereich; }
      set { fachbereich = value; }
   }


   public int[] PosGruppe
   {
      get { return posGruppe; }
      set { posGruppe = value; }
   }
   public int PosThema
   {
      get { return posThema; }
      set { posThema = value; }
   }

   public bool Layer
   {
      get { return layer; }
      set { layer = value; }
   }
   public bool GroupLayer
   {
      get { return grouplayer; }
      set { grouplayer = value; }
   }
   public string GroupName
   {
      get { return groupname; }
      set { groupname = value; }
   }

   public string Legende
   {
      get { return legendFile; }
      set { legendFile = value; }
   }
   public bool WMS
   {
      get
      {
         return wms;
      }
      set
      {
         wms = value;
      }
   }
   public XmlNode xmlMetadata
   {
      get { return xmlMetaData; }
      set { xmlMetaData = value; }
   }

   public ThemaChangeType TypeOfChange
   {
      get { return changeType; }
      set { changeType = value; }
   }
   #endregion
   #region IEqualityComparer<Thema> Members
   /// <summary>
   /// A null path hashes like "", which is consistent with Equals because a null path and "" are
   /// unequal but may share a hash.
   /// </summary>
   public int GetHashCode(Thema th)
   {
      return (th.Dateipfad ?? "").GetHashCode();
   }
   /// <summary>
   /// The comparison is ordinal and case-sensitive, so "C:\a.thm" and "c:\a.thm" are different
   /// themes; null arguments throw. Both arguments are used and this is not, so any Thema can serve
   /// as the comparer.
   /// </summary>
   public bool Equals(Thema th1, Thema th2)
   {
      if (th1.Dateipfad == th2.Dateipfad)
         return true;
      return false;
   }
   #endregion

   public object Clone()
   {
      // The copy keeps the theme's class and all its values (a TbplusThema its layers and
      // TBVersion); only TypeOfChange starts again at tcNothing.
      Thema b = (Thema)MemberwiseClone();
      b.TypeOfChange = ThemaChangeType.tcNothing;
      // Fresh arrays let entries of the copy change without touching the original; a null Gruppe
      // or PosGruppe makes Clone throw.
      b.Gruppe = new string[Gruppe.Length];
      Gruppe.CopyTo(b.Gruppe, 0);
      b.PosGruppe = new int[PosGruppe.Length];
      PosGruppe.CopyTo(b.PosGruppe, 0);
      // The metadata node and the layer collection are shared by reference, so edits to them
      // show in both themes.
      return b;
   }
}

/// <summary>
/// Klasse für TBIMS-Themen, welche eine Sammlung von TbimsLayers enthalten
/// </summary>
public class TbimsThema : Thema
{
   private TbimsLayerCollection tbimsLayers;

   /// <summary>
   /// Dateipfad stays "", so unless it is set later, any two TbimsThema compare equal under
   /// Thema.Equals.
   /// </summary>
   public TbimsThema()
      : base("")
   {} //nur für Vertraglichkeit! ist nie gesetzt.

   public TbimsLayerCollection TbimsLayers
   {
      get { return tbimsLayers; }
      set { tbimsLayers = value; }
   }
}

public class TbplusThema : Thema
{
   /// <summary>
   /// Null until assigned; the constructor does not create a collection.
   /// </summary>
   private TbPlusLayerCollection tbplusLayers;
   private string tbVersion;

   /// <summary>
   /// TBVersion starts as "" rather than null.
   /// </summary>
   public TbplusThema(string sDateipfad)
      : base(sDateipfad)
   {
      tbVersion = "";
   }

   public TbPlusLayerCollection TbplusLayers
   {
      get { return tbplusLayers; }
      set { tbplusLayers = value; }
   }

   public string TBVersion
   {
      get { return tbVersion; }
      set { tbVersion = value; }
   }
}

/// <summary>
/// Unlike TbplusThema, this class keeps its own legend file, independent of the theme's Legende.
/// </summary>
public class TbPlusLayer : Layer
{
   private bool active;
   private ESRI.ArcGIS.Geometry.IEnvelope enve;
   private LayerSource src;
   private Dictionary<string, FieldDef> fieldDefs;
   private string geomtype;
   private string legendFile;
   private ESRI.ArcGIS.Carto.ILayer pLayer;
   private ESRI.ArcGIS.Carto.IRasterRenderer pRenderer;
   private ESRI.ArcGIS.Display.ISymbol pSymbol;
   private RelationShip relShip;
   private SelectionProperties selProps;
   private XmlNode xmlAnnotation;
   private ESRI.ArcGIS.Carto.IAnnotateLayerPropertiesCollection autoLabelProps;
   private bool dispAnnos;
   private XmlNode xmlEditMask;

   /// <summary>
   /// Active, FieldDefs, lyrSrc, GeometrieTyp, Legende and xmlANNOTATION keep their defaults (false
   /// or null) until set.
   /// </summary>
   public TbPlusLayer()
   {

      // Each layer gets its own new envelope object, so Extent is never null on a freshly built
      // layer.
      Extent = new ESRI.ArcGIS.Geometry.EnvelopeClass();
      pLayer = null;
      pRasterRenderer = null;
      pSymbol = null;
      relShip = null;
      // Selection settings exist from the start, so SelectionProps can be read without a null
      // check.
      selProps = new SelectionProperties();
      autoLabelProps = null;
      dispAnnos = false;
      xmlEditMask = null;
   }

   public bool Active
   {
      get { return active; }
      set { active = value; }
   }

   public ESRI.ArcGIS.Geometry.IEnvelope Extent
   {
      get { return enve; }
      set { enve = value; }
   }
   public LayerSource lyrSrc
   {
      get { return src; }
      set { src = value; }
   }

   public Dictionary<string, FieldDef> FieldDefs
   {
      get { return fieldDefs; }
      set { fieldDefs = value; }
   }
   public string GeometrieTyp
   {
      get { return geomtype; }
      set { geomtype = value; }
   }
   public string Legende
   {
      get { return legendFile; }
      set { legendFile = value; }
   }
   public ESRI.ArcGIS.Carto.ILayer agLayer
   {
      get { return pLayer; }
      set { pLayer = value; }
   }

   public ESRI.ArcGIS.Carto.IRasterRenderer pRasterRenderer
   {
      get { return pRenderer; }
      set { pRenderer = value; }
   }
   public ESRI.ArcGIS.Display.ISymbol agSymbol
   {
      get { return pSymbol; }
      set { pSymbol = value; }
   }
   public RelationShip RelShip
   {
      get { return relShip; }
      set { relShip = value; }
   }
   public SelectionProperties SelectionProps
   {
      get { return selProps; }
      set { selProps = value; }
   }
   public XmlNode xmlANNOTATION
   {
      get { return xmlAnnotation; }
      set { xmlAnnotation = value; }
   }
   public ESRI.ArcGIS.Carto.IAnnotateLayerPropertiesCollection LabelProperties
   {
      get { return autoLabelProps; }
      set { autoLabelProps = value; }
   }
   public bool DisplayLabels
   {
      get { return dispAnnos; }
      set { dispAnnos = value; }
   }
 
   public XmlNode xmlEditmask
   {
      get { return xmlEditMask; }
      set { xmlEditMask = value; }
   }
}

public class SelectionProperties
{
   private bool selectable;
   private bool useSelSymbol;
   private ESRI.ArcGIS.Display.ISymbol selSymbol;
   private bool useStdCol;
   private ESRI.ArcGIS.Display.IColor selColor;
   private double buffDist;

   /// <summary>
   /// Defaults: selectable, standard selection colour, no selection symbol, SelColor null and
   /// buffer distance 0.
   /// </summary>
   public SelectionProperties()
   {
      selectable = true;
      selSymbol = null;
      useStdCol = true;
      useSelSymbol = false;
   }

   public bool IsSelectable
   {
      get { return selectable; }
      set { selectable = value; }
   }

   public bool UseSelSymbol
   {
      get { return useSelSymbol; }
      set { useSelSymbol = value; }
   }

   public ESRI.ArcGIS.Display.ISymbol SelSymbol
   {
      get { return selSymbol; }
      set { selSymbol = value; }
   }

   public bool UseStdCol
   {
      get { return useStdCol; }
      set { useStdCol = value; }
   }
   public ESRI.ArcGIS.Display.IColor SelColor
   {
      get { return selColor; }
      set { selColor = value; }
   }
   public double BufferDistance
   {
      get { return buffDist; }
      set { buffDist = value; }
   }

}

/// <summary>
/// Holds only a source and a document link; dokLink is null until set.
/// </summary>
public class TbimsLayer : Layer
{
   private LayerSource src;

   public LayerSource lyrSrc
   {
      get { return src; }
      set { src = value; }
   }
   public string dokLink
   {
      get;
      set;
   }
}
/// <summary>
/// Speichert die Eigenschaften einens Datenbankfeldes.
/// </summary>
[Guid("E9160CE5-5882-40CD-A67D-C09F6030E0C9")]
[ClassInterface(ClassInterfaceType.None)]
public class FieldDef
{
   /// <summary>
   /// A new FieldDef is invisible, with a null alias and type, until its properties are set.
   /// </summary>
   private bool visible; //Flag für sichtbares Feld
   private string alias;   //Alias des Feldes wenn vorhanden
   private string type;    //Datentyp des Feldes

   public bool Visible
   {
      get { return visible; }
      set { visible = value; }
   }
   public string Alias
   {
      get { return alias; }
      set { alias = value; }
   }
   public string Type
   {
      get { return type; }
      set { type = value; }
   }
}

public class LayerSource
{

   private string browseName;    //Voller Datensatzname mit Endung
   private string definition;  //eventuell definierte Layerdefinition
   private string dir;           //das Quelldatenverzeichnis
   private string file;          //Quelldatei ohne Endung, 

   /// <summary>
   /// Every part starts as "" rather than null, so subclasses inherit empty strings.
   /// </summary>
   public LayerSource()
   {
      browseName = "";
      definition = "";
      dir = "";
      file = "";
   }
   public string BrowseName
   {
      get { return browseName; }
      set { browseName = value; }
   }
   public string Definition
   {
      get { return definition; }
      set { definition = value; }
   }
   public string Dir
   {
      get { return dir; }
      set { dir = value; }
   }
   public string File
   {
      get { return file; }
      set { file = value; }
   }
}
/// <summary>
/// Adds no members; the subclass type itself marks the kind of source.
/// </summary>
public class ShapeSource: LayerSource
{
   public ShapeSource()
   { }
}
public class DBaseSource : LayerSource
{
   public DBaseSource()
   { }
}
/// <summary>
/// FeatureClass stays null until set; the other parts inherit LayerSource's empty strings.
/// </summary>
public class CoverageSource : LayerSource
{
   private string featureClass;
   public string FeatureClass
   {
      get { return featureClass; }
      set { featureClass = value; }
   }
   public CoverageSource()
   { }
}

public class ImageSource : LayerSource
{
   private string transpColor;
   private int colDepth;
   private int countBands;
   private int usedBands;

   /// <summary>
   /// colorDepth is not set here and stays 0, as do the band counts.
   /// </summary>
   public ImageSource()
   {
      countBands = 0;
      usedBands = 0;
      transpColor = "";
   }
   public string transparentColor
   {
      get { return transpColor; }
      set { transpColor = value; }
   }
   public int colorDepth
   {
      get { return colDepth; }
      set { colDepth = value; }
   }
   public int CountBands
   {
      get { return countBands; }
      set { countBands = value; }
   }
   public int UsedBands
   {
      get { return usedBands; }
      set { usedBands = value; }
   }
}
/// <summary>
/// Does not derive from LayerSource; DBSource holds one in xyEventSource when event coordinates are
/// used.
/// </summary>
public class XYEventSource
{
   private string x;
   private string y;
   private string z;

   public XYEventSource()
   {
      x = "";
      y = "";
      z = "";
   }

   public string XField
   {
      get { return x; }
      set { x = value; }
   }
   public string YField
   {
      get { return y; }
      set { y = value; }
   }
   public string ZField
   {
      get { return z; }
      set { z = value; }
   }
}

public class DBSource : LayerSource
{
   private bool directConnect;
   private bool arcSDE;
   private bool auth_DBMS;
   private string version;
   private string type;
   private string connection;
   public ESRI.ArcGIS.esriSystem.IPropertySet connectionProps;
   private string[] tables;
   private string geometry;
   private string sql;
   private string oidFields;

   public XYEventSource xyEventSource;

   /// <summary>
   /// Defaults: version "SDE.Default" and DBMS authentication on, ArcSDE and DirectConnect off,
   /// with no XY event source and no connection properties. Type, Connection, Tables, Geometry, Sql
   /// and OIDFields stay null.
   /// </summary>
   public DBSource()
   {
      xyEventSource = null;
      arcSDE = false;
      auth_DBMS = true;
      version = "SDE.Default";
      connectionProps = null;
   }
   public bool DirectConnect
   {
      get { return directConnect; }
      set { directConnect = value; }
   }
   public bool ArcSDE
   {
      get { return arcSDE; }
      set { arcSDE = value; }
   }
   public bool AUTH_DBMS
   {
      get { return auth_DBMS; }
      set { auth_DBMS = value; }
   }
   public string Version
   {
      get { return version; }
      set { version = value; }
   }
   public string Type
   {
      get { return type; }
      set { type =value; }
   }
   public string Connection
   {
      get { return connection; }
      set { connection = value; }
   }

   public string[] Tables
   {
      get { return tables; }
      set { tables = value; }
   }

   public string Geometry
   {
      get { return geometry; }
      set { geometry = value; }
   }
   public string Sql
   {
      get { return sql; }
      set { sql = value; }
   }
   public string OIDFields
   {
      get { return oidFields; }
      set { oidFields = value; }
   }
}
/// <summary>
/// ImageSource's constructor runs first, so the band counts are 0 and the transparent colour is "";
/// Field stays null.
/// </summary>
public class ImgCatSource: ImageSource
{
   private string field;
   public string Field
   {
      get { return field; }
      set { field = value; }
   }
   public ImgCatSource()
   { }
}

public class WMSSource : LayerSource
{
   private string type;
   private bool listalllayers;
   private bool tiled;

   private string mapUrl;
   private string crs;
   private string format;
   private string version;

   //gibt es keine Angaben zu einzelnen Layers im WMS werden jedem WMS-Layer die gleichen Styles zugewiesen
   private bool transparentBackground;
   private ESRI.ArcGIS.Display.IColor bgColor;
   /// <summary>
   /// Transparency defaults to 0 and BackgroundColor to null when nothing is configured.
   /// </summary>
   private int transparency;

   /// <summary>
   /// Created empty in the constructor, so callers can add entries without a null check.
   /// </summary>
   public  Dictionary<string, string[]> dictLayers; //LayerName, [Title, Style]
   public string Title;

   /// <summary>
   /// Public fields, null until set.
   /// </summary>
   public string User;
   public string Password;

   /// <summary>
   /// Typ is "wms", ListAllLayers is on and tiling is off; MapUrl, CRS, Format and Version stay
   /// null.
   /// </summary>
   public WMSSource()
   {
      dictLayers = new Dictionary<string, string[]>();

      listalllayers = true;
      type = "wms";
      tiled = false;
   }

   public string Typ
   {
      get { return type; }
      set { type = value; }
   }
   public bool ListAllLayers
   {
      get { return listalllayers; }
      set { listalllayers = value; }
   }

   public bool isTiled
   {
      get { return tiled; }
      set { tiled = value; }
   }

   public string MapUrl
   {
      get { return mapUrl; }
      set { mapUrl = value; }
   }
   public string CRS
   {
      get { return crs; }
      set { crs = value; }
   }
   public string Format
   {
      get { return format; }
      set { format = value; }
   }
   public string Version
   {
      get { return version; }
      set { version = value; }
   }

   public bool TransparentBackground
   {
      get { return transparentBackground; }
      set { transparentBackground = value; }
   }
   public ESRI.ArcGIS.Display.IColor BackgroundColor
   {
      get { return bgColor; }
      set { bgColor = value; }
   }
   public int Transparency
   {
      get { return transparency; }
      set { transparency = value; }
   }
}

public class WFSSource : PGdbSource
{
   private string url;
   private string fdl;
   private string usr;
   private string pwd;

   /// <summary>
   /// Leaves URL, fdlFile, User and Password null, unlike the copying constructor, which sets them
   /// to "".
   /// </summary>
   public WFSSource()
   { 
   }
   /// <summary>
   /// Copies the dataset, directory, file, item and browse name from b; the WFS-specific values
   /// then start as "".
   /// </summary>
   public WFSSource(PGdbSource b)
   {
      DataSetName = b.DataSetName;
      Dir = b.Dir;
      File = b.File;
      ItemName = b.ItemName;
      ItemType = b.ItemType;

      BrowseName = b.BrowseName;

      url = "";
      fdlFile = "";
      User = "";
      Password = "";
   }
   public string URL
   {
      get { return url; }
      set { url = value; }
   }
   public string fdlFile
   {
      get { return fdl; }
      set { fdl = value; }
   }
   public string User
   {
      get { return usr; }
      set { usr = value; }
   }
   public string Password
   {
      get { return pwd; }
      set { pwd = value; }
   }
}

public class AGServiceSource: LayerSource
{
   private string usr;
   private string pwd;

   /// <summary>
   /// User and Password start as "" instead of null.
   /// </summary>
   public AGServiceSource()
   {
      Dir = "";
      User = "";
      Password = "";
   }

   public string User
   {
      get { return usr; }
      set { usr = value; }
   }
   public string Password
   {
      get { return pwd; }
      set { pwd = value; }
   }
}

public class RelationShip : LayerSource
{
   /// <summary>
   /// Set from the constructor argument and null when none is given.
   /// </summary>
   public LayerSource destTable;
   /// <summary>
   /// Typed as RelationShip, so a source table can itself carry relationship data.
   /// </summary>
   public RelationShip sourceTable;
   private string destName;
   private string fKey;
   private string pKey;
   private string card;
   private string join;
   private string bwd;
   private string fwd;

   /// <summary>
   /// Defaults describe a one-to-many left outer join with path labels "Forward" and "Backward" and
   /// empty key fields.
   /// </summary>
   public RelationShip(LayerSource dest=null)
   {
      destName = "";
      bwd = "Backward";
      fwd = "Forward";
      fKey = "";
      pKey = "";
      sourceTable = null;
      destTable = dest;
      card = "OneToMany";
      join = "esriLeftOuterJoin";
   }
   public string DestName
   {
      get { return destName; }
      set { destName = value; }
   }
   public string OriginForeignKey
   {
      get { return fKey; }
      set { fKey = value; }
   }
   public string OriginPrimaryKey
   {
      get { return pKey; }
      set { pKey = value; }
   }
   public string Cardinality
   {
      get { return card; }
      set { card = value; }
   }
   public string joinType
   {
      get { return join; }
      set { join = value; }
   }
   public string BackwardPathLabel
   {
      get { return bwd; }
      set { bwd = value; }
   }
   public string ForwardPathLabel
   {
      get { return fwd; }
      set { fwd = value; }
   }
}
}
