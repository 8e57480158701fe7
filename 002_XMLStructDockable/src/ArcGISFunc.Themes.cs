/*
 * Moves theme definitions between ArcMap layers and XML: the writers turn a layer's label classes
 * and symbols into theme XML and SLD nodes, and the readers rebuild symbols, layer sources and
 * relationships from a theme file. ShowTbPlusThema reads a theme file and adds its layers to the
 * focus map. Other helpers open and cache database workspaces and find the FLSTID under a map
 * point. Everything that touches the map goes through m_application via mxDocument, and these
 * helpers return or do nothing while it is unset. The looping readers start on an element's start
 * tag and read until the end tag at the same depth, so they can call each other for nested
 * elements.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;

using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.DataSourcesFile;
using ESRI.ArcGIS.DataSourcesGDB;
using ESRI.ArcGIS.DataSourcesRaster;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.GISClient;
using Npgsql;

namespace XMLStructDockable
{
    static partial class ArcGISFunc
    {
        #region shared state
        /// <summary>The ArcMap application; the first tool or command that gets a hook sets it.</summary>
        internal static IApplication m_application;
        /// <summary>Log of FB2AGS; null until FB2AGS creates it.</summary>
        internal static LogFile Logger;
        // Connection, select command, adapter and cache of the web-client database, set by DBConnect.
        internal static NpgsqlConnection conn;
        internal static NpgsqlCommand cmd;
        internal static NpgsqlDataAdapter dba;
        internal static DataSet dsgfimap;
        /// <summary>Writable number format ('.' as decimal separator) for numbers in XML and SLD.</summary>
        internal static NumberFormatInfo nfi = new NumberFormatInfo();
        /// <summary>ALB settings; GetFlstIDFromGIS takes the parcel layer name (FLSTLayer) from here if set.</summary>
        internal static ALBInfoConfig ALBConfig = new ALBInfoConfig();
        private static string connString;
        // Database workspaces opened by OpenConnection, by connection and version.
        private static Dictionary<string, IWorkspace> dictWorkspaces = new Dictionary<string, IWorkspace>();

        /// <summary>
        /// Npgsql connection string of the web-client database. Unless set, it is taken once from the
        /// "ConnString" entry of the add-in configuration.
        /// </summary>
        internal static string ConnString
        {
            // Lazy: the first non-null value from the configuration is kept. While the entry or
            // the configuration is missing the field stays null, and the lookup runs again on the
            // next get. A value set through the setter is never replaced by the configuration.
            get
            {
                string s;
                if (connString == null && DockableWindow1Command.config != null && DockableWindow1Command.config.Parameters.TryGetValue("ConnString", out s))
                    connString = s;
                return connString;
            }
            set { connString = value; }
        }

        /// <summary>
        /// The application's current document, read on every use, so it follows NewDocument.
        /// </summary>
        internal static IMxDocument mxDocument
        {
            // Null while m_application is unset or its document is not an IMxDocument, so callers
            // check it before use.
            get { return GetMxDocumentFromArcMap(); }
        }

        internal static IMxDocument GetMxDocumentFromArcMap()
        {
            return m_application == null ? null : m_application.Document as IMxDocument;
        }

        /// <summary>
        /// Called when a map tool is deactivated: clears the status bar text and the progress bar the
        /// tools use.
        /// </summary>
        internal static void ToolDisabled()
        {
            // A tool can be deactivated before any hook has set the application; then there is no
            // status bar to reset.
            if (m_application == null) return;
            m_application.StatusBar.HideProgressBar();
            m_application.StatusBar.set_Message(0, "");
        }
        #endregion

        #region write theme definition and SLD
        /// <summary>IColor.RGB (red in the low byte) as SLD colour "#RRGGBB".</summary>
        private static string RGBColor2Hex(int rgb)
        {
            // The red byte comes first in the string although it is the lowest byte; e.g. rgb
            // 0x0000FF (pure red) gives "#FF0000", and 0x123456 gives "#563412".
            return "#" + (rgb & 0xFF).ToString("X2") + ((rgb >> 8) & 0xFF).ToString("X2") + ((rgb >> 16) & 0xFF).ToString("X2");
        }

        /// <summary>Version of the ArcObjects assemblies the add-in runs with, i.e. of ArcMap.</summary>
        private static string GetArcMapVersion()
        {
            // Assembly version of the assembly that defines IApplication, as a dotted version
            // string.
            return typeof(IApplication).Assembly.GetName().Version.ToString();
        }

        /// <summary>
        /// Writes the layer's label classes as AutoLabel into the theme's ArcGIS node and, for raster
        /// layers, the colour rules into the SLD FeatureTypeStyle.
        /// </summary>
        private static void WriteGIS2XMLSLD(XmlDocument docXML, XmlDocument sldXML, TbPlusLayer tbLayer, XmlNode xmlArcGIS, XmlNode sldFeatureTypeStyle)
        {
            // No layer means nothing is written, not even raster rules.
            if (tbLayer == null || tbLayer.agLayer == null) return;
            IGeoFeatureLayer geoLayer = tbLayer.agLayer as IGeoFeatureLayer;
            // Only feature layers with annotation properties get an AutoLabel node; DisplayLabels
            // holds bool.ToString(), "True" or "False".
            if (geoLayer != null && geoLayer.AnnotationProperties != null)
            {
                XmlNode alNode = xmlArcGIS.AppendChild(docXML.CreateElement("AutoLabel"));
                SetAttribute(alNode, "DisplayLabels", geoLayer.DisplayAnnotation.ToString());
                for (int i = 0; i < geoLayer.AnnotationProperties.Count; i++)
                {
                    IAnnotateLayerProperties annoProps;
                    IElementCollection placed, unplaced;
                    // QueryItem also returns the placed and unplaced element collections, which
                    // are not written here; only the label class properties are.
                    geoLayer.AnnotationProperties.QueryItem(i, out annoProps, out placed, out unplaced);
                    alNode.AppendChild(WriteXMLAutoLabelClass(docXML, annoProps, tbLayer.GeometrieTyp));
                }
            }
            // Called for every layer that gets this far, feature layers included.
            WriteRasterTags(sldXML, sldFeatureTypeStyle, tbLayer.agLayer);
        }

        /// <summary>
        /// Line and polygon nodes share one layout. The reader tells symbol kinds apart by each
        /// SLayer's Type attribute, not by the node name.
        /// </summary>
        private static XmlNode WriteXML_Line(XmlDocument docXML, string sNodeName, string name, ISymbol iSymbol)
        {
            return WriteXML_Symbol(docXML, sNodeName, name, iSymbol);
        }

        private static XmlNode WriteXML_Polygon(XmlDocument docXML, string sNodeName, string name, ISymbol iSymbol)
        {
            return WriteXML_Symbol(docXML, sNodeName, name, iSymbol);
        }

        /// <summary>
        /// The caller gives the layer's index, visibility and colour lock; a marker symbol is
        /// written through the generic SLayer writer.
        /// </summary>
        private static XmlNode WriteXML_SLayerPoint(XmlDocument docXML, IMarkerSymbol iSymbol, int index, bool visible, bool colorLock)
        {
            return WriteXML_SLayer(docXML, iSymbol as ISymbol, index, visible, colorLock);
        }

        /// <summary>
        /// Line or fill symbol node, built like WriteXML_Point: SType, then one SLayer per layer of a
        /// multi-layer symbol, or one SLayer with index -1. On error the partial node is returned.
        /// </summary>
        private static XmlNode WriteXML_Symbol(XmlDocument docXML, string sNodeName, string name, ISymbol iSymbol)
        {
            XmlNode myNode = docXML.CreateElement(sNodeName);
            SetAttribute(myNode, "Name", name);
            try
            {
                XmlNode xnType = myNode.AppendChild(docXML.CreateElement("SType"));
                // count is -1 for anything but a multi-layer line or fill symbol. E.g. a
                // multi-layer line with 3 layers gives SType Name="Multi" SLayerCount="3" and
                // SLayers with Index 0 to 2; a simple line gives "Single" and one SLayer with
                // Index -1, visible and not locked.
                int count = iSymbol is IMultiLayerLineSymbol ? (iSymbol as IMultiLayerLineSymbol).LayerCount :
                    iSymbol is IMultiLayerFillSymbol ? (iSymbol as IMultiLayerFillSymbol).LayerCount : -1;
                SetAttribute(xnType, "Name", count < 0 ? "Single" : "Multi");
                if (count < 0)
                    myNode.AppendChild(WriteXML_SLayer(docXML, iSymbol, -1, true, false));
                else
                {
                    SetAttribute(xnType, "SLayerCount", count.ToString());
                    for (int i = 0; i < count; i++)
                    {
                        ISymbol layer = iSymbol is IMultiLayerLineSymbol ? (iSymbol as IMultiLayerLineSymbol).get_Layer(i) as ISymbol : (iSymbol as IMultiLayerFillSymbol).get_Layer(i) as ISymbol;
                        // Visibility and colour lock of each layer come through the ILayerVisible
                        // and ILayerColorLock interfaces of the multi-layer symbol.
                        myNode.AppendChild(WriteXML_SLayer(docXML, layer, i, (iSymbol as ILayerVisible).get_LayerVisible(i), (iSymbol as ILayerColorLock).get_LayerColorLock(i)));
                    }
                }
            }
            catch (Exception ex)
            {
                // The stack trace is shown, and the node built so far is still returned and
                // appended by the caller.
                MessageBox.Show(ex.StackTrace, "Fehler beim Speichern der Themendefinition");
            }
            return myNode;
        }

        /// <summary>
        /// One symbol layer. Type (Point, Line, Polygon) tells the reader what to build; colours follow
        /// the text symbol rule (RGBColor, Transparency="0" for no colour); a fill outline is a nested
        /// Outline line symbol.
        /// </summary>
        private static XmlNode WriteXML_SLayer(XmlDocument docXML, ISymbol iSymbol, int index, bool visible, bool colorLock)
        {
            XmlNode layerNode = docXML.CreateElement("SLayer");
            // bool.ToString() writes "True"/"False"; ReadClassSymbolsXML compares with exactly
            // these spellings ("False" for Visible, "True" for ColorLock).
            SetAttribute(layerNode, "Index", index.ToString());
            SetAttribute(layerNode, "Visible", visible.ToString());
            SetAttribute(layerNode, "ColorLock", colorLock.ToString());
            if (iSymbol is IMarkerSymbol)
            {
                IMarkerSymbol marker = iSymbol as IMarkerSymbol;
                SetAttribute(layerNode, "Type", "Point");
                // An empty prefix writes RGBColor and Transparency on the layer itself.
                WriteXML_Color(layerNode, "", marker.Color);
                // nfi keeps '.' as decimal separator whatever the UI culture, so 8.5 is written
                // "8.5" and ReadDouble, which parses with the same nfi, reads it back.
                SetAttribute(layerNode, "Size", marker.Size.ToString(nfi));
                SetAttribute(layerNode, "Angle", marker.Angle.ToString(nfi));
                SetAttribute(layerNode, "XOffset", marker.XOffset.ToString(nfi));
                SetAttribute(layerNode, "YOffset", marker.YOffset.ToString(nfi));
                if (iSymbol is ISimpleMarkerSymbol)
                {
                    ISimpleMarkerSymbol simple = iSymbol as ISimpleMarkerSymbol;
                    // Enum names from ToString() are read back with Enum.TryParse in ReadSLayer.
                    SetAttribute(layerNode, "Style", simple.Style.ToString());
                    // Outline is a flag here ("True"/"False"); its width and colour follow as
                    // OutlineSize and the Outline-prefixed colour.
                    SetAttribute(layerNode, "Outline", simple.Outline.ToString());
                    SetAttribute(layerNode, "OutlineSize", simple.OutlineSize.ToString(nfi));
                    WriteXML_Color(layerNode, "Outline", simple.OutlineColor);
                }
            }
            else if (iSymbol is ILineSymbol)
            {
                SetAttribute(layerNode, "Type", "Line");
                WriteXML_Color(layerNode, "", (iSymbol as ILineSymbol).Color);
                SetAttribute(layerNode, "Width", (iSymbol as ILineSymbol).Width.ToString(nfi));
                // Line symbols that are not ISimpleLineSymbol keep only colour and width, and get
                // no Style.
                if (iSymbol is ISimpleLineSymbol)
                    SetAttribute(layerNode, "Style", (iSymbol as ISimpleLineSymbol).Style.ToString());
            }
            else if (iSymbol is IFillSymbol)
            {
                SetAttribute(layerNode, "Type", "Polygon");
                WriteXML_Color(layerNode, "", (iSymbol as IFillSymbol).Color);
                if (iSymbol is ISimpleFillSymbol)
                    SetAttribute(layerNode, "Style", (iSymbol as ISimpleFillSymbol).Style.ToString());
                // The outline becomes a child element named exactly "Outline"; ReadSLayer looks
                // for that name with matching case when it reads a fill layer.
                if ((iSymbol as IFillSymbol).Outline != null)
                    layerNode.AppendChild(WriteXML_Symbol(docXML, "Outline", "", (iSymbol as IFillSymbol).Outline as ISymbol));
            }
            return layerNode;
        }

        private static void WriteXML_Color(XmlNode node, string prefix, IColor color)
        {
            if (color == null) return;
            // RGB is written as a decimal int, the form ReadColor parses.
            SetAttribute(node, prefix + "RGBColor", color.RGB.ToString());
            // A null colour still carries its RGB value; Transparency="0" is the only marker
            // ReadColor checks.
            if (color.NullColor)
                SetAttribute(node, prefix + "Transparency", "0");
        }

        private static void SetAttribute(XmlNode node, string name, string value)
        {
            // XmlAttributeCollection.Append replaces an attribute of the same name, so setting one
            // twice keeps the last value.
            node.Attributes.Append(node.OwnerDocument.CreateAttribute(name)).InnerText = value;
        }
        #endregion

        #region read theme definition and SLD
        /// <summary>
        /// Text of the current element, trimmed (indented files hold empty values as line breaks).
        /// ReadString leaves the reader on the element's end tag, so the caller's next Read() reaches
        /// the following sibling.
        /// </summary>
        private static string GetValue(XmlTextReader textReaderXML)
        {
            // An empty element yields "", as does one holding only whitespace.
            return textReaderXML.ReadString().Trim();
        }

        private static double ReadDouble(XmlTextReader textReaderXML, string attribute, double value)
        {
            double d;
            string s = textReaderXML.GetAttribute(attribute);
            // E.g. "2.5" gives 2.5; a missing attribute or "2,5" (no thousands style allowed)
            // gives the default value.
            return s != null && double.TryParse(s, NumberStyles.Float, nfi, out d) ? d : value;
        }

        /// <summary>Colour of the attributes prefix+RGBColor and prefix+Transparency; null without RGBColor.</summary>
        private static IColor ReadColor(XmlTextReader textReaderXML, string prefix)
        {
            int i;
            // A missing or non-integer RGBColor makes TryParse fail, so null is returned and
            // callers keep their own default colour.
            if (!int.TryParse(textReaderXML.GetAttribute(prefix + "RGBColor"), out i)) return null;
            IRgbColor rgbColor = new RgbColorClass();
            rgbColor.UseWindowsDithering = true;
            rgbColor.RGB = i;
            // Only the exact value "0" marks the colour as null (transparent).
            if (textReaderXML.GetAttribute(prefix + "Transparency") == "0") rgbColor.NullColor = true;
            return rgbColor;
        }

        /// <summary>
        /// Reads the theme attributes of LayerGroup (the inverse of WriteXML's header) once; returns
        /// true when the header has been read.
        /// </summary>
        internal static bool ReadThemaHeader(ref TbplusThema th, bool headerFound, XmlTextReader textReaderXML)
        {
            // Once the header has been read, later LayerGroup elements change nothing; with no
            // theme the flag is passed back unchanged.
            if (headerFound || th == null) return headerFound;
            int i;
            // A missing attribute keeps the value th already has.
            th.Name = textReaderXML.GetAttribute("Name") ?? th.Name;
            th.Fachbereich = textReaderXML.GetAttribute("Fachbereich") ?? th.Fachbereich;
            // TreePath is Fachbereich\group\...\Name; Position holds the group positions, then the theme's.
            string[] parts = (textReaderXML.GetAttribute("TreePath") ?? "").Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
            // E.g. "FB\G1\G2\Name" gives 4 parts, and Skip(1).Take(2) leaves the groups G1, G2;
            // "FB\Name" gives an empty group array; a single part leaves Gruppe unchanged.
            if (parts.Length > 1)
                th.Gruppe = parts.Skip(1).Take(parts.Length - 2).ToArray();
            parts = (textReaderXML.GetAttribute("Position") ?? "").Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
            // E.g. "1\3\5" gives PosThema 5 and PosGruppe [1, 3]; a group position that is not a
            // number becomes 0, and a non-numeric last part leaves both positions unchanged.
            if (parts.Length > 0 && int.TryParse(parts[parts.Length - 1], out i))
            {
                th.PosThema = i;
                th.PosGruppe = parts.Take(parts.Length - 1).Select(s => { int p; return int.TryParse(s, out p) ? p : 0; }).ToArray();
            }
            // Compared case-insensitively with "true"; a missing attribute gives false.
            th.Layer = (textReaderXML.GetAttribute("Layer") ?? "").ToLower() == "true";
            th.GroupLayer = (textReaderXML.GetAttribute("Group") ?? "").ToLower() == "true";
            // Null when missing; ShowTbPlusThema then names a group layer after th.Name.
            th.GroupName = textReaderXML.GetAttribute("GroupTitle");
            th.TBVersion = textReaderXML.GetAttribute("TBPlus") ?? "";
            return true;
        }

        /// <summary>
        /// SemanticTypeIdentifier ("generic:point|line|polygon") of the SLD NamedLayer named layerName;
        /// "" when the file or the layer is missing. Names are matched without namespaces.
        /// </summary>
        internal static string GetGeomTypeFromSLD(string sldPath, string layerName)
        {
            try
            {
                XmlDocument sld = new XmlDocument();
                // With no resolver, no DTD or external entity is fetched while the file loads.
                sld.XmlResolver = null;
                sld.Load(sldPath);
                // local-name() matches the elements whatever namespace prefix the SLD uses.
                foreach (XmlNode namedLayer in sld.SelectNodes("//*[local-name()='NamedLayer']"))
                {
                    XmlNode name = namedLayer.SelectSingleNode("*[local-name()='Name']");
                    // The name must match exactly (case-sensitive) after trimming; the first
                    // matching NamedLayer decides the result.
                    if (name == null || name.InnerText.Trim() != layerName) continue;
                    XmlNode geom = namedLayer.SelectSingleNode(".//*[local-name()='SemanticTypeIdentifier']");
                    return geom == null ? "" : geom.InnerText.Trim();
                }
            }
            catch (Exception) { }
            // Reached when no layer matches and after any load or XPath error, which is swallowed.
            return "";
        }

        /// <summary>
        /// Builds the layer source from a Source element (the inverse of WriteXMLDataSource) and reads
        /// through its end tag. An empty Source (WMS, coverage, none) leaves lyrSrc as it is.
        /// </summary>
        internal static void ReadDataSourceXML(XmlTextReader textReaderXML, ref LayerSource lyrSrc)
        {
            // An empty Source returns at once, so lyrSrc, BrowseName and Definition stay as they
            // are.
            if (textReaderXML.IsEmptyElement) return;
            // BrowseName and Definition come before the element that gives the source type.
            string browseName = "", definition = "";
            // Depth of the Source element; the loop stops on its end tag, leaving the reader there
            // for the caller.
            int depth = textReaderXML.Depth;
            try
            {
                while (textReaderXML.Read() && !(textReaderXML.NodeType == XmlNodeType.EndElement && textReaderXML.Depth == depth))
                {
                    if (textReaderXML.NodeType != XmlNodeType.Element) continue;
                    int i;
                    // Element names are compared in lower case, so their case in the file does not
                    // matter.
                    switch (textReaderXML.Name.ToLower())
                    {
                        case "browsename": browseName = GetValue(textReaderXML); break;
                        case "definition": definition = GetValue(textReaderXML); break;
                        // Each type element replaces lyrSrc with a new object of that type; any
                        // settings read into the earlier object are dropped.
                        case "image": lyrSrc = new ImageSource(); break;
                        case "imgcat": lyrSrc = new ImgCatSource(); break;
                        case "shape": lyrSrc = new ShapeSource(); break;
                        case "dbase": lyrSrc = new DBaseSource(); break;
                        case "pgdbfclass": lyrSrc = new PGdbSource(); break;
                        case "agservicesource": lyrSrc = new AGServiceSource(); break;
                        case "database":
                            DBSource db = new DBSource();
                            // Only the exact text "True" sets either flag.
                            db.ArcSDE = textReaderXML.GetAttribute("ArcSDE") == "True";
                            db.DirectConnect = textReaderXML.GetAttribute("DirectConnect") == "True";
                            lyrSrc = db;
                            break;
                        // Dir and File go to whatever source is current, possibly the one passed
                        // in when no type element came first.
                        case "dir": lyrSrc.Dir = GetValue(textReaderXML); break;
                        case "file":
                        case "catalog": lyrSrc.File = GetValue(textReaderXML); break;
                        // Type-specific elements cast lyrSrc with 'as', so they must follow the
                        // element that created the matching type; on a mismatch the cast gives
                        // null, the assignment throws, and the catch ends the reading.
                        case "field": (lyrSrc as ImgCatSource).Field = GetValue(textReaderXML); break;
                        case "transparentcolor": (lyrSrc as ImageSource).transparentColor = GetValue(textReaderXML); break;
                        case "colordepth": if (int.TryParse(GetValue(textReaderXML), out i)) (lyrSrc as ImageSource).colorDepth = i; break;
                        case "countbands": if (int.TryParse(GetValue(textReaderXML), out i)) (lyrSrc as ImageSource).CountBands = i; break;
                        case "usedbandindex": if (int.TryParse(GetValue(textReaderXML), out i)) (lyrSrc as ImageSource).UsedBands = i; break;
                        case "type": (lyrSrc as DBSource).Type = GetValue(textReaderXML); break;
                        // Any Authentication value other than "OSA", including none, means DBMS
                        // authentication.
                        case "connection":
                            (lyrSrc as DBSource).AUTH_DBMS = textReaderXML.GetAttribute("Authentication") != "OSA";
                            (lyrSrc as DBSource).Version = textReaderXML.GetAttribute("Version");
                            (lyrSrc as DBSource).Connection = GetValue(textReaderXML);
                            break;
                        case "connectionproperties":
                            // Each attribute of ConnectionProperties becomes a property with the
                            // same name and value; MoveToElement puts the reader back on the
                            // element so the loop's next Read goes on from there.
                            IPropertySet props = new PropertySetClass();
                            while (textReaderXML.MoveToNextAttribute())
                                props.SetProperty(textReaderXML.Name, textReaderXML.Value);
                            textReaderXML.MoveToElement();
                            (lyrSrc as DBSource).connectionProps = props;
                            break;
                        // Split on commas without trimming; OpenTbPlusLayer opens only Tables[0].
                        case "tables": (lyrSrc as DBSource).Tables = GetValue(textReaderXML).Split(','); break;
                        case "xyeventsource": (lyrSrc as DBSource).xyEventSource = new XYEventSource(); break;
                        case "xfield": (lyrSrc as DBSource).xyEventSource.XField = GetValue(textReaderXML); break;
                        case "yfield": (lyrSrc as DBSource).xyEventSource.YField = GetValue(textReaderXML); break;
                        case "zfield": (lyrSrc as DBSource).xyEventSource.ZField = GetValue(textReaderXML); break;
                        case "geometry": (lyrSrc as DBSource).Geometry = GetValue(textReaderXML); break;
                        case "sql": (lyrSrc as DBSource).Sql = GetValue(textReaderXML); break;
                        case "oidfields": (lyrSrc as DBSource).OIDFields = GetValue(textReaderXML); break;
                        case "itemname": (lyrSrc as PGdbSource).ItemName = GetValue(textReaderXML); break;
                        case "itemtype": (lyrSrc as PGdbSource).ItemType = GetValue(textReaderXML); break;
                        case "datasetname": (lyrSrc as PGdbSource).DataSetName = GetValue(textReaderXML); break;
                        case "featuretype": (lyrSrc as PGdbSource).FeatureType = GetValue(textReaderXML); break;
                        case "wfsurl":
                            // The WFS source is built from the current PGdbSource, so FeatureType
                            // is copied only if its element came before WfsUrl; lyrSrc is then
                            // replaced by the WFS source.
                            WFSSource wfs = new WFSSource(lyrSrc as PGdbSource);
                            wfs.FeatureType = (lyrSrc as PGdbSource).FeatureType;
                            wfs.User = textReaderXML.GetAttribute("User") ?? "";
                            wfs.Password = textReaderXML.GetAttribute("Password") ?? "";
                            wfs.URL = GetValue(textReaderXML);
                            lyrSrc = wfs;
                            break;
                        case "fdlfile": (lyrSrc as WFSSource).fdlFile = GetValue(textReaderXML); break;
                        // For an ArcGIS Server source the URL is kept in Dir; OpenTbPlusLayer
                        // passes Dir to OpenAGSLayer.
                        case "agsurl":
                            (lyrSrc as AGServiceSource).User = textReaderXML.GetAttribute("User") ?? "";
                            (lyrSrc as AGServiceSource).Password = textReaderXML.GetAttribute("Password") ?? "";
                            lyrSrc.Dir = GetValue(textReaderXML);
                            break;
                    }
                }
            }
            catch (Exception) { }
            // Applied last because BrowseName and Definition can come before the type element that
            // replaced lyrSrc; this also runs after an exception ended the loop.
            if (lyrSrc != null)
            {
                lyrSrc.BrowseName = browseName;
                lyrSrc.Definition = definition;
            }
        }

        /// <summary>
        /// Reads a RelationShip element (the inverse of WriteXMLRelationShip), a nested one under
        /// SourceTable included, through its own end tag.
        /// </summary>
        internal static void ReadRelationShipXML(XmlTextReader textReaderXML, ref RelationShip relShip)
        {
            // Created even for an empty element, so the caller always gets an object back.
            if (relShip == null) relShip = new RelationShip();
            if (textReaderXML.IsEmptyElement) return;
            int depth = textReaderXML.Depth;
            try
            {
                while (textReaderXML.Read() && !(textReaderXML.NodeType == XmlNodeType.EndElement && textReaderXML.Depth == depth))
                {
                    if (textReaderXML.NodeType != XmlNodeType.Element) continue;
                    switch (textReaderXML.Name.ToLower())
                    {
                        case "destname": relShip.DestName = GetValue(textReaderXML); break;
                        // The Source child fills destTable through ReadDataSourceXML, which ends
                        // on Source's end tag, so this loop goes on with the next sibling.
                        case "source": ReadDataSourceXML(textReaderXML, ref relShip.destTable); break;
                        case "originforeignkey": relShip.OriginForeignKey = GetValue(textReaderXML); break;
                        case "originprimarykey": relShip.OriginPrimaryKey = GetValue(textReaderXML); break;
                        case "backwardpathlabel": relShip.BackwardPathLabel = GetValue(textReaderXML); break;
                        case "forwardpathlabel": relShip.ForwardPathLabel = GetValue(textReaderXML); break;
                        case "cardinality": relShip.Cardinality = GetValue(textReaderXML); break;
                        case "jointype": relShip.joinType = GetValue(textReaderXML); break;
                        // A nested RelationShip fills sourceTable by recursion; the inner call
                        // stops on the nested end tag, deeper than depth, so the outer loop
                        // carries on.
                        case "relationship": ReadRelationShipXML(textReaderXML, ref relShip.sourceTable); break;
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Reads the children of Text (Expression and Parser, written by WriteXMLAutoLabelClass) through
        /// its end tag and returns the engine the parser name stands for (VBScript unless JScript).
        /// </summary>
        private static IAnnotationExpressionEngine ReadExpression(XmlTextReader textReaderXML, out string sExpression)
        {
            // Both values stay empty when Text has no children.
            sExpression = "";
            string sParser = "";
            int depth = textReaderXML.Depth;
            if (!textReaderXML.IsEmptyElement)
            {
                while (textReaderXML.Read() && !(textReaderXML.NodeType == XmlNodeType.EndElement && textReaderXML.Depth == depth))
                {
                    if (textReaderXML.NodeType != XmlNodeType.Element) continue;
                    if (textReaderXML.Name.ToLower() == "expression") sExpression = GetValue(textReaderXML);
                    else if (textReaderXML.Name.ToLower() == "parser") sParser = GetValue(textReaderXML);
                }
            }
            // Only the exact name "JScript" selects JScript; an empty, missing or other name gets
            // the VBScript engine.
            if (sParser == "JScript")
                return new AnnotationJScriptEngineClass();
            return new AnnotationVBScriptEngineClass();
        }

        /// <summary>
        /// Reads a fill symbol written by WriteXML_Polygon (halo, text fill) through its end tag.
        /// With bDefault a plain fill symbol is returned when the node holds none.
        /// </summary>
        private static IFillSymbol CreateFillSymbol(XmlTextReader textReaderXML, bool bDefault)
        {
            // Layers without a Type attribute are read as polygons; bDefault false gives null when
            // nothing can be read.
            return ReadClassSymbolsXML("PolygonSymbolizer", textReaderXML, bDefault ? new SimpleFillSymbolClass() as ISymbol : null) as IFillSymbol;
        }

        /// <summary>
        /// Builds a symbol from a node written by WriteXML_Point/_Line/_Polygon and reads through that
        /// node's end tag. The SLayer Type decides the kind of symbol; sSymbolizer ("PointSymbolizer",
        /// "LineSymbolizer", "PolygonSymbolizer") serves layers without Type. Returns defaultSymbol when
        /// the node holds no layer or cannot be read.
        /// </summary>
        private static ISymbol ReadClassSymbolsXML(string sSymbolizer, XmlTextReader textReaderXML, ISymbol defaultSymbol)
        {
            ISymbol symbol = defaultSymbol;
            // An empty node has no SLayer, so the default comes back and the reader stays on that
            // element.
            if (textReaderXML.IsEmptyElement) return symbol;
            try
            {
                List<ISymbol> layers = new List<ISymbol>();
                List<bool> visible = new List<bool>(), locked = new List<bool>();
                IFillSymbol halo = null;
                double haloSize = 0;
                string haloStyle = null;
                bool multi = false;
                int depth = textReaderXML.Depth;
                while (textReaderXML.Read() && !(textReaderXML.NodeType == XmlNodeType.EndElement && textReaderXML.Depth == depth))
                {
                    // Only direct children are handled; deeper elements, such as a fill layer's
                    // Outline, are read by ReadSLayer or skipped here.
                    if (textReaderXML.NodeType != XmlNodeType.Element || textReaderXML.Depth != depth + 1) continue;
                    string s = textReaderXML.Name.ToLower();
                    if (s == "stype")
                        multi = textReaderXML.GetAttribute("Name") == "Multi";
                    else if (s == "slayer")
                    {
                        // A missing Visible means visible and a missing ColorLock means unlocked,
                        // matching what WriteXML_SLayer writes for a single layer.
                        visible.Add(textReaderXML.GetAttribute("Visible") != "False");
                        locked.Add(textReaderXML.GetAttribute("ColorLock") == "True");
                        // E.g. "PolygonSymbolizer" becomes "Polygon", the Type fallback for
                        // ReadSLayer.
                        layers.Add(ReadSLayer(textReaderXML, sSymbolizer.Replace("Symbolizer", "")));
                    }
                    else if (s == "halo")
                    {
                        // Halo size defaults to 1; CreateFillSymbol reads through the Halo end tag
                        // and falls back to a plain fill symbol.
                        haloSize = ReadDouble(textReaderXML, "Size", 1);
                        haloStyle = textReaderXML.GetAttribute("Style");
                        halo = CreateFillSymbol(textReaderXML, true);
                    }
                }
                // One layer under SType "Single" (or no SType) is used as it is; one layer under
                // "Multi" is still wrapped in a multi-layer symbol.
                if (layers.Count == 1 && !multi)
                    symbol = layers[0];
                else if (layers.Count > 0)
                {
                    // AddLayer puts a layer on top (index 0), so the layers go in from the last to the first.
                    if (layers[0] is IMarkerSymbol)
                    {
                        IMultiLayerMarkerSymbol multiMarker = new MultiLayerMarkerSymbolClass();
                        for (int i = layers.Count - 1; i >= 0; i--) multiMarker.AddLayer(layers[i] as IMarkerSymbol);
                        symbol = multiMarker as ISymbol;
                    }
                    else if (layers[0] is ILineSymbol)
                    {
                        IMultiLayerLineSymbol multiLine = new MultiLayerLineSymbolClass();
                        for (int i = layers.Count - 1; i >= 0; i--) multiLine.AddLayer(layers[i] as ILineSymbol);
                        symbol = multiLine as ISymbol;
                    }
                    else
                    {
                        IMultiLayerFillSymbol multiFill = new MultiLayerFillSymbolClass();
                        for (int i = layers.Count - 1; i >= 0; i--) multiFill.AddLayer(layers[i] as IFillSymbol);
                        symbol = multiFill as ISymbol;
                    }
                    // E.g. layers A, B, C (SLayer Index 0 to 2) go in as C, B, A, so A ends at
                    // index 0 again and visible[i] and locked[i] line up with symbol index i.
                    for (int i = 0; i < layers.Count; i++)
                    {
                        (symbol as ILayerVisible).set_LayerVisible(i, visible[i]);
                        (symbol as ILayerColorLock).set_LayerColorLock(i, locked[i]);
                    }
                }
                // The halo is set only on symbols that implement IMask; for others it is dropped.
                if (halo != null && symbol is IMask)
                {
                    (symbol as IMask).MaskSymbol = halo;
                    (symbol as IMask).MaskSize = haloSize;
                    // Any other style leaves the mask style the symbol already has.
                    if (haloStyle == "esriMSHalo") (symbol as IMask).MaskStyle = esriMaskStyle.esriMSHalo;
                }
            }
            catch (Exception) { }
            // After an exception this is whatever was built before it, or defaultSymbol.
            return symbol;
        }

        /// <summary>
        /// One SLayer as a simple marker, line or fill symbol (sType Point, Line or Polygon when the
        /// element has no Type); a fill layer is read through its end tag for the Outline.
        /// </summary>
        private static ISymbol ReadSLayer(XmlTextReader textReaderXML, string sType)
        {
            // The layer's own Type attribute wins over the kind given by the caller.
            sType = textReaderXML.GetAttribute("Type") ?? sType;
            IColor color = ReadColor(textReaderXML, "");
            string sStyle = textReaderXML.GetAttribute("Style");
            if (sType == "Point")
            {
                ISimpleMarkerSymbol marker = new SimpleMarkerSymbolClass();
                esriSimpleMarkerStyle markerStyle;
                // A missing or unknown Style leaves the new symbol's default style; the same holds
                // for the line and fill branches.
                if (Enum.TryParse(sStyle, out markerStyle)) marker.Style = markerStyle;
                if (color != null) marker.Color = color;
                // Each ReadDouble falls back to the value the new symbol already has, so a missing
                // attribute keeps the ArcObjects default.
                marker.Size = ReadDouble(textReaderXML, "Size", marker.Size);
                marker.Angle = ReadDouble(textReaderXML, "Angle", marker.Angle);
                marker.XOffset = ReadDouble(textReaderXML, "XOffset", marker.XOffset);
                marker.YOffset = ReadDouble(textReaderXML, "YOffset", marker.YOffset);
                // Only the exact text "True" turns the outline on.
                marker.Outline = textReaderXML.GetAttribute("Outline") == "True";
                marker.OutlineSize = ReadDouble(textReaderXML, "OutlineSize", marker.OutlineSize);
                if (ReadColor(textReaderXML, "Outline") != null) marker.OutlineColor = ReadColor(textReaderXML, "Outline");
                return marker as ISymbol;
            }
            // Point and line layers return without reading further; their child elements, if any,
            // are skipped by the caller's depth filter.
            if (sType == "Line")
            {
                ISimpleLineSymbol line = new SimpleLineSymbolClass();
                esriSimpleLineStyle lineStyle;
                if (Enum.TryParse(sStyle, out lineStyle)) line.Style = lineStyle;
                if (color != null) line.Color = color;
                line.Width = ReadDouble(textReaderXML, "Width", line.Width);
                return line as ISymbol;
            }
            // Every type other than Point and Line, an unknown one included, becomes a simple
            // fill.
            ISimpleFillSymbol fill = new SimpleFillSymbolClass();
            esriSimpleFillStyle fillStyle;
            if (Enum.TryParse(sStyle, out fillStyle)) fill.Style = fillStyle;
            if (color != null) fill.Color = color;
            int depth = textReaderXML.Depth;
            if (!textReaderXML.IsEmptyElement)
            {
                while (textReaderXML.Read() && !(textReaderXML.NodeType == XmlNodeType.EndElement && textReaderXML.Depth == depth))
                {
                    // The name test is case-sensitive, matching the element name WriteXML_SLayer
                    // writes.
                    if (textReaderXML.NodeType == XmlNodeType.Element && textReaderXML.Name == "Outline")
                        fill.Outline = ReadClassSymbolsXML("LineSymbolizer", textReaderXML, null) as ILineSymbol;
                }
            }
            return fill as ISymbol;
        }
        #endregion

        #region load a theme into the map
        /// <summary>
        /// Reads the theme file (header, metadata, named layers) into th and adds its layers to the
        /// focus map, the first layer of the file on top (a group theme as one group layer); dBase and
        /// database tables without geometry become tables of the map. Each layer gets its title,
        /// visibility, field settings, selection settings and labels; the map zooms to the layers'
        /// extent. Errors go to log (a message box without log); a layer that fails is left out.
        /// </summary>
        internal static void ShowTbPlusThema(TbplusThema th, LogFile log)
        {
            // Without a theme or an open document nothing is loaded and nothing is logged.
            if (th == null || mxDocument == null) return;
            IMap map = mxDocument.FocusMap;
            FileInfo fi = new FileInfo(th.Dateipfad);
            List<ILayer> lyrs = new List<ILayer>();
            IEnvelope extent = new EnvelopeClass();
            // Any earlier layer collection of th is replaced.
            th.TbplusLayers = new TbPlusLayerCollection();
            try
            {
                // FileShare.ReadWrite lets the file be opened while another process holds it open
                // for writing.
                using (FileStream fs = new FileStream(fi.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    XmlTextReader reader = new XmlTextReader(fs);
                    reader.XmlResolver = null;
                    bool headerFnd = false;
                    // Moves onto the first node; each branch below advances the reader itself, so
                    // the loop ends at EOF.
                    reader.Read();
                    while (!reader.EOF)
                    {
                        // Only elements at depth 0 or 1 are handled; other nodes and deeper
                        // elements are stepped over. A LayerGroup is read as the header and the
                        // reader steps into it; any other element here except NamedLayer is read
                        // whole into xmlMetadata, the last one winning.
                        if (reader.NodeType != XmlNodeType.Element || reader.Depth > 1)
                            reader.Read();
                        else if (reader.Name.ToLower() == "layergroup")
                        {
                            headerFnd = ReadThemaHeader(ref th, headerFnd, reader);
                            reader.Read();
                        }
                        else if (reader.Name.ToLower() != "namedlayer")
                            th.xmlMetadata = new XmlDocument().ReadNode(reader);
                        else
                        {
                            // Each layer is read from a copy of its own XML, so no reader can run past it.
                            bool web = reader.GetAttribute("WMS") != null;
                            // ReadOuterXml returns the element's markup and moves the reader past
                            // it, so the outer loop resumes at the next sibling.
                            string xml = reader.ReadOuterXml();
                            TbPlusLayer tbLayer = new TbPlusLayer();
                            // Added before reading, so a layer that then fails stays in
                            // th.TbplusLayers though it never reaches the map.
                            th.TbplusLayers.Add(tbLayer);
                            try
                            {
                                // Any WMS attribute, whatever its value, marks a web layer. For
                                // other layers a true result from ReadNamedLayerXML is logged, and
                                // the layer is still opened.
                                if (web)
                                    ReadWMSLayerXML(xml, tbLayer);
                                else if (ReadNamedLayerXML(LayerReader(xml, "namedlayer"), ref tbLayer, fi))
                                    LogOrShow(log, "Fehler beim Lesen des Layers " + tbLayer.LayerName + " in " + fi.FullName);
                                // Null for sources added as standalone tables; continue then skips
                                // titles, field settings and extent for them.
                                ILayer lyr = tbLayer.agLayer = OpenTbPlusLayer(tbLayer);
                                if (lyr == null) continue;
                                // The title wins over the layer name; with neither, the name given
                                // by ArcObjects stays.
                                if (!string.IsNullOrEmpty(tbLayer.Title)) lyr.Name = tbLayer.Title;
                                else if (!string.IsNullOrEmpty(tbLayer.LayerName)) lyr.Name = tbLayer.LayerName;
                                lyr.Visible = tbLayer.Visible;
                                ILayerFields lf = lyr as ILayerFields;
                                // Fields not listed in FieldDefs keep their visibility and alias;
                                // the loop is skipped when the layer has no fields or the theme
                                // has no FieldDefs.
                                for (int i = 0; lf != null && tbLayer.FieldDefs != null && i < lf.FieldCount; i++)
                                {
                                    FieldDef fDef;
                                    if (!tbLayer.FieldDefs.TryGetValue(lf.get_Field(i).Name, out fDef)) continue;
                                    lf.get_FieldInfo(i).Visible = fDef.Visible;
                                    lf.get_FieldInfo(i).Alias = fDef.Alias;
                                }
                                // Selection settings and labels exist only for local layers; each
                                // is read through a new reader over the same copy, the labels from
                                // its first element named gis.
                                if (!web)
                                {
                                    ReadSelectionProperties(LayerReader(xml, "namedlayer"), tbLayer);
                                    ApplySelectionProperties(lyr, tbLayer.SelectionProps);
                                    ReadAutoLabel(LayerReader(xml, "gis"), tbLayer);
                                }
                                if (tbLayer.Extent != null && !tbLayer.Extent.IsEmpty)
                                {
                                    // The empty envelope takes the first layer extent's spatial
                                    // reference before the first union.
                                    if (extent.IsEmpty) extent.SpatialReference = tbLayer.Extent.SpatialReference;
                                    extent.Union(tbLayer.Extent);
                                }
                                lyrs.Add(lyr);
                            }
                            catch (Exception x)
                            {
                                LogOrShow(log, "Layer " + (tbLayer.Title ?? tbLayer.LayerName) + " aus " + fi.FullName + " konnte nicht geladen werden: " + x.Message);
                            }
                        }
                    }
                }
                // A group theme puts all layers into one group layer named by GroupTitle, else by
                // the theme name; otherwise each layer is added to the map on its own.
                if (th.GroupLayer && lyrs.Count > 0)
                {
                    IGroupLayer grp = new GroupLayerClass();
                    grp.Name = string.IsNullOrEmpty(th.GroupName) ? th.Name : th.GroupName;
                    foreach (ILayer lyr in lyrs) grp.Add(lyr);
                    map.AddLayer(grp);
                }
                else
                {
                    // AddLayer puts each layer on top, so the first layer of the file is added last.
                    for (int i = lyrs.Count - 1; i >= 0; i--) map.AddLayer(lyrs[i]);
                }
                if (!extent.IsEmpty)
                {
                    // The map takes the layers' spatial reference only when it has none yet.
                    if (map.SpatialReference == null && extent.SpatialReference != null) map.SpatialReference = extent.SpatialReference;
                    mxDocument.ActiveView.Extent = extent;
                }
                // The view is refreshed even when no extent was found.
                mxDocument.ActiveView.Refresh();
            }
            catch (Exception x)
            {
                // Errors opening the file or adding layers end here; layers added before the error
                // stay in the map.
                LogOrShow(log, "Fehler beim Laden des Themas " + th.Name + " aus " + fi.FullName + ": " + x.Message);
            }
        }

        private static void LogOrShow(LogFile log, string msg)
        {
            // With a log the message goes there as a line; without one it goes to a message box.
            if (log != null) log.AppendLogMessage(msg + "\n");
            else MessageBox.Show(msg, "Thema laden");
        }

        /// <summary>A reader over one layer's XML, moved on to the first element named sStart (lower case).</summary>
        private static XmlTextReader LayerReader(string xml, string sStart)
        {
            XmlTextReader reader = new XmlTextReader(new StringReader(xml));
            // When no such element exists the reader is left at the end of the input.
            while (reader.Read() && !(reader.NodeType == XmlNodeType.Element && reader.Name.ToLower() == sStart)) { }
            return reader;
        }

        /// <summary>Reads a WMS, AGS or WFS NamedLayer (written by WriteXML) into a WMSSource of tbLayer.</summary>
        private static void ReadWMSLayerXML(string xml, TbPlusLayer tbLayer)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            XmlElement namedLayer = doc.DocumentElement;
            WMSSource src = new WMSSource();
            // Typ is set only for AGS or WFS; otherwise WMSSource keeps its own initial value.
            // OpenTbPlusLayer opens only the types "ags" and "wms".
            if (namedLayer.GetAttribute("AGS").ToLower() == "true") src.Typ = "ags";
            else if (namedLayer.GetAttribute("WFS").ToLower() == "true") src.Typ = "wfs";
            // A missing child element makes the indexer return null and this line throw; the
            // caller's per-layer catch logs it.
            src.MapUrl = namedLayer["MapUrl"].InnerText.Trim();
            src.User = namedLayer["MapUrl"].GetAttribute("User");
            src.Password = namedLayer["MapUrl"].GetAttribute("Password");
            src.Version = namedLayer["Version"].InnerText.Trim();
            src.CRS = namedLayer["SRS"].InnerText.Trim();
            int i;
            // Without a valid RGBColor the source keeps its background colour as it was.
            if (int.TryParse(namedLayer["BackgroundColor"].GetAttribute("RGBColor"), out i))
            {
                IRgbColor rgbColor = new RgbColorClass();
                rgbColor.RGB = i;
                src.BackgroundColor = rgbColor;
            }
            // GetAttribute returns "" for a missing attribute, so the result is false there.
            src.TransparentBackground = namedLayer["BackgroundColor"].GetAttribute("TransparentBackground").ToLower() == "true";
            if (int.TryParse(namedLayer["Transparency"].InnerText.Trim(), out i)) src.Transparency = i;
            src.Format = namedLayer["Format"].InnerText.Trim();
            src.Title = namedLayer["Title"].InnerText.Trim();
            src.ListAllLayers = namedLayer["Layers"].GetAttribute("ListAllLayers").ToLower() == "true";
            // All Layer descendants count; the TOCPath is split on the '£' character, and for a
            // repeated Name the last entry wins.
            foreach (XmlElement wmsLayer in namedLayer["Layers"].GetElementsByTagName("Layer"))
                src.dictLayers[wmsLayer.GetAttribute("Name")] = wmsLayer.GetAttribute("TOCPath").Split('£');
            tbLayer.lyrSrc = src;
            tbLayer.Title = src.Title;
            // Web layers are always shown, whatever the theme file says.
            tbLayer.Visible = true;
        }

        /// <summary>
        /// Opens the data of tbLayer's source as a map layer. dBase tables and database tables without
        /// geometry are added to the map as tables, and null is returned for them.
        /// </summary>
        private static ILayer OpenTbPlusLayer(TbPlusLayer tbLayer)
        {
            LayerSource src = tbLayer.lyrSrc;
            ILayer lyr = null;
            // Used when no layer can be built; OpenWMSLayer can replace it with its own message
            // through the ref.
            string msg = "Datenquelle nicht unterstützt oder nicht erreichbar";
            if (src is WMSSource)
            {
                WMSSource wms = src as WMSSource;
                // A source with Typ "wfs" or any other value gets no layer and ends in the
                // exception below.
                if (wms.Typ == "ags") lyr = OpenAGSLayer(wms.MapUrl, wms.User, wms.Password);
                else if (wms.Typ == "wms") lyr = OpenWMSLayer(wms, ref msg);
            }
            else if (src is AGServiceSource)
                lyr = OpenAGSLayer(src.Dir, (src as AGServiceSource).User, (src as AGServiceSource).Password);
            else if (src is ImageSource)
            {
                IWorkspaceFactory wsf = new RasterWorkspaceFactoryClass();
                IRasterLayer rasterLayer = new RasterLayerClass();
                // The raster workspace is the folder in Dir and the dataset the file name in File;
                // 0 is the window handle OpenFromFile takes.
                rasterLayer.CreateFromDataset((wsf.OpenFromFile(src.Dir, 0) as IRasterWorkspace).OpenRasterDataset(src.File));
                lyr = rasterLayer;
            }
            else if (src is ShapeSource || src is DBaseSource || src is DBSource)
            {
                IFeatureWorkspace fws;
                string name = src.File;
                // Database sources use the cached workspace of OpenConnection with no message box,
                // so failures go to Logger; a null workspace makes the open below throw, which the
                // caller logs.
                if (src is DBSource)
                {
                    bool newCon = false;
                    fws = OpenConnection(src as DBSource, ref newCon, false) as IFeatureWorkspace;
                    name = (src as DBSource).Tables[0];
                }
                else
                {
                    IWorkspaceFactory wsf = new ShapefileWorkspaceFactoryClass();
                    fws = wsf.OpenFromFile(src.Dir, 0) as IFeatureWorkspace;
                }
                // dBase files and database tables without a Geometry value become standalone
                // tables, titled by the layer title or else the table name.
                if (src is DBaseSource || (src is DBSource && string.IsNullOrEmpty((src as DBSource).Geometry)))
                {
                    IStandaloneTable table = new StandaloneTableClass();
                    table.Table = fws.OpenTable(name);
                    table.Name = string.IsNullOrEmpty(tbLayer.Title) ? name : tbLayer.Title;
                    (mxDocument.FocusMap as IStandaloneTableCollection).AddStandaloneTable(table);
                    return null;
                }
                IFeatureLayer featureLayer = new FeatureLayerClass();
                featureLayer.FeatureClass = fws.OpenFeatureClass(name);
                // The layer's definition query, when stored, limits the features shown.
                if (!string.IsNullOrEmpty(src.Definition))
                    (featureLayer as IFeatureLayerDefinition).DefinitionExpression = src.Definition;
                lyr = featureLayer;
            }
            // Raises the message so the caller's per-layer catch logs it and leaves the layer out.
            if (lyr == null)
                throw new Exception(msg);
            return lyr;
        }

        /// <summary>
        /// A map service layer (all sublayers visible) or, for a FeatureServer URL, its first feature
        /// layer, from an ArcGIS Server REST URL.
        /// </summary>
        private static ILayer OpenAGSLayer(string url, string user, string password)
        {
            // Credentials are added only when a user is given; the password is then set even if
            // empty.
            IPropertySet props = new PropertySetClass();
            props.SetProperty("URL", GetServiceUrl(url));
            if (!string.IsNullOrEmpty(user))
            {
                props.SetProperty("USER", user);
                props.SetProperty("PASSWORD", password);
            }
            IAGSServerConnectionFactory factory = new AGSServerConnectionFactoryClass();
            IAGSServerConnection gisServer = factory.Open(props, 0);
            // E.g. a URL ending in "/FeatureServer/" matches after upper-casing and trimming the
            // slash; the server object is then looked up with type "FeatureServer".
            if (url.ToUpper().TrimEnd('/').EndsWith("/FEATURESERVER"))
                return GetArcGisServerGroupLayer(FindServerObjectname(gisServer, GetServiceName(url), "FeatureServer")) as ILayer;
            IAGSServerObjectName3 soName = FindServerObjectname(gisServer, GetServiceName(url));
            // An unknown service gives null, which OpenTbPlusLayer turns into its error.
            if (soName == null) return null;
            IMapServerLayer msLayer = new MapServerLayerClass();
            // The layer connects to the map the server object names as its default, found by
            // opening the server object as an IMapServer.
            msLayer.ServerConnect(soName, ((soName as IName).Open() as IMapServer).DefaultMapName);
            ICompositeLayer sublayers = msLayer as ICompositeLayer;
            // SetVisibility is applied to each top-level sublayer of the map service layer.
            for (int i = 0; sublayers != null && i < sublayers.Count; i++)
                SetVisibility(sublayers.get_Layer(i));
            return msLayer as ILayer;
        }

        /// <summary>Gives a feature layer the selection settings read from the theme file.</summary>
        private static void ApplySelectionProperties(ILayer lyr, SelectionProperties selProps)
        {
            // Only feature layers take selection settings; without stored settings the layer keeps
            // its own.
            if (selProps == null || !(lyr is IFeatureLayer)) return;
            (lyr as IFeatureLayer).Selectable = selProps.IsSelectable;
            IFeatureSelection featureSel = lyr as IFeatureSelection;
            if (featureSel == null) return;
            featureSel.BufferDistance = selProps.BufferDistance;
            // A stored selection symbol is used only when UseSelSymbol is set; otherwise a stored
            // colour applies, and with neither the layer's selection colour stays.
            if (selProps.UseSelSymbol && selProps.SelSymbol != null)
            {
                featureSel.SelectionSymbol = selProps.SelSymbol;
                featureSel.SetSelectionSymbol = true;
            }
            else if (selProps.SelColor != null)
                featureSel.SelectionColor = selProps.SelColor;
        }

        /// <summary>Spatial reference of a WMS CRS such as "EPSG:31468"; null when it is unknown.</summary>
        private static ISpatialReference GetSRS(string crs)
        {
            int code;
            // The code is the text after the last ':'; e.g. "EPSG:31468" gives 31468, and a string
            // without ':' is parsed whole. Null or non-numeric text gives null.
            if (crs == null || !int.TryParse(crs.Substring(crs.LastIndexOf(':') + 1), out code)) return null;
            ISpatialReferenceFactory spRefFact = new SpatialReferenceEnvironmentClass();
            try
            {
                // The code is tried as a projected system first, then as a geographic one; null
                // when neither factory call accepts it.
                return spRefFact.CreateProjectedCoordinateSystem(code);
            }
            catch (Exception)
            {
                try
                {
                    return spRefFact.CreateGeographicCoordinateSystem(code);
                }
                catch (Exception) { return null; }
            }
        }

        /// <summary>Applies the stored WMS display settings (transparency, background, image format) to the layer.</summary>
        private static void SetWMSDisplayProperties(WMSSource src, ILayer lyr)
        {
            try
            {
                // Transparency is cast to short as ILayerEffects expects; any error here is
                // ignored.
                if (lyr is ILayerEffects) (lyr as ILayerEffects).Transparency = (short)src.Transparency;
                IWMSMapLayer wmsLayer = lyr as IWMSMapLayer;
                if (wmsLayer == null) return;
                wmsLayer.TransparentBackground = src.TransparentBackground;
                // Background colour and format are set only when stored, so otherwise the layer
                // keeps its own.
                if (src.BackgroundColor != null) wmsLayer.BackgroundColor = src.BackgroundColor;
                if (!string.IsNullOrEmpty(src.Format)) wmsLayer.ImageFormat = src.Format;
            }
            catch (Exception) { }
        }
        #endregion

        #region database and map queries
        /// <summary>
        /// Opens the database workspace of src (its ConnectionProperties, else SERVER/DATABASE from
        /// Connection "server/database"), or returns the one opened before for the same connection;
        /// newConEstablished tells whether it was opened now. On error: null, and a message box with
        /// ErrorMessage, otherwise a line in the log.
        /// </summary>
        internal static IWorkspace OpenConnection(DBSource src, ref bool newConEstablished, bool ErrorMessage)
        {
            newConEstablished = false;
            if (src == null) return null;
            IWorkspace ws;
            // E.g. Connection "gisserver/geodata" with no Version gives the key
            // "gisserver/geodata|"; sources with the same connection and version share one
            // workspace, whatever their ConnectionProperties.
            string key = src.Connection + "|" + src.Version;
            // A cached workspace comes back with newConEstablished false.
            if (dictWorkspaces.TryGetValue(key, out ws)) return ws;
            try
            {
                IPropertySet props = src.connectionProps;
                if (props == null)
                {
                    // E.g. "gisserver/geodata" gives SERVER "gisserver" and DATABASE "geodata"; a
                    // value without '/' is used for both.
                    string[] parts = (src.Connection ?? "").Split('/');
                    props = new PropertySetClass();
                    props.SetProperty("SERVER", parts[0]);
                    props.SetProperty("DATABASE", parts[parts.Length - 1]);
                    props.SetProperty("DBCLIENT", src.Type);
                    props.SetProperty("AUTHENTICATION_MODE", src.AUTH_DBMS ? "DBMS" : "OSA");
                    props.SetProperty("VERSION", src.Version);
                }
                // Both the stored properties and the built ones are opened through the SDE
                // workspace factory.
                IWorkspaceFactory wsf = new SdeWorkspaceFactoryClass();
                ws = wsf.Open(props, 0);
                // Only a successful open is cached, so a failed connection is tried again on the
                // next call.
                dictWorkspaces[key] = ws;
                newConEstablished = true;
            }
            catch (Exception ex)
            {
                // With ErrorMessage the user sees a message box; otherwise the failure is logged,
                // and nothing is reported while Logger is null.
                if (ErrorMessage)
                    MessageBox.Show("Datenbankverbindung fehlgeschlagen\r\n" + ex.Message, "Datenbankzugriff");
                else if (Logger != null)
                    Logger.AppendLogMessage("Datenbankverbindung fehlgeschlagen " + src.Connection + "\r\n" + ex.Message + "\n");
            }
            // After a failure this is null, the value TryGetValue left in ws.
            return ws;
        }

        /// <summary>
        /// ID (field FLSTID) of the parcel under mapPoint in the feature layer of the focus map named
        /// ALBConfig.FLSTLayer, else the configuration's FLSTLayer (without a name: the first layer
        /// with that field); "" when none.
        /// </summary>
        internal static string GetFlstIDFromGIS(IPoint mapPoint)
        {
            try
            {
                string lyrName = ALBConfig != null ? ALBConfig.FLSTLayer : "";
                // TryGetValue sets lyrName to null when the key is missing, which means no name
                // filter.
                if (string.IsNullOrEmpty(lyrName) && DockableWindow1Command.config != null)
                    DockableWindow1Command.config.Parameters.TryGetValue("FLSTLayer", out lyrName);
                // recursive true also walks layers inside group layers.
                IEnumLayer layers = mxDocument.FocusMap.get_Layers(null, true);
                ILayer lyr;
                while ((lyr = layers.Next()) != null)
                {
                    IFeatureLayer featureLayer = lyr as IFeatureLayer;
                    // With a name only layers of exactly that name count; without one, any feature
                    // layer with an FLSTID field does.
                    if (featureLayer == null || featureLayer.FeatureClass == null || (!string.IsNullOrEmpty(lyrName) && lyr.Name != lyrName)) continue;
                    int idx = featureLayer.FeatureClass.Fields.FindField("FLSTID");
                    if (idx < 0) continue;
                    // A spatial filter with the map point, intersecting the layer's shape field,
                    // finds the feature under the point.
                    ISpatialFilter filter = new SpatialFilterClass();
                    filter.Geometry = mapPoint;
                    filter.GeometryField = featureLayer.FeatureClass.ShapeFieldName;
                    filter.SpatialRel = esriSpatialRelEnum.esriSpatialRelIntersects;
                    // Only the first feature found is used, from the first layer that has a hit.
                    IFeature feature = featureLayer.FeatureClass.Search(filter, false).NextFeature();
                    // Convert.ToString turns a DBNull value into "".
                    if (feature != null) return Convert.ToString(feature.get_Value(idx));
                }
            }
            catch (Exception) { }
            // Also reached after any error, such as having no open document.
            return "";
        }
        #endregion
    }
}
