/*
 * Converts ArcGIS layer settings into elements of an XmlDocument describing a named layer:
 * selection behaviour, the layer's data source, and an automatic label class with its text symbol.
 * The two source and selection writers append their element to the named-layer node they are
 * given. The label-class writer and the text-symbol writer return their element for the caller to
 * place. Decimal values are written with any comma turned into a period, and some enum and bool
 * values are written by their .NET names. Errors are caught and shown in a message box instead of
 * being thrown, so the caller keeps whatever partial XML was built.
 */
using System;
using System.Linq;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Geoprocessing;
using ESRI.ArcGIS.DataSourcesRaster;
using ESRI.ArcGIS.DataSourcesGDB;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.GISClient;
using System.Windows.Forms;
using ESRI.ArcGIS.DataSourcesFile;
using System.Xml;
using ESRI.ArcGIS.Catalog;

namespace XMLStructDockable
{
    #region ArcGIS specific functions
    /// <summary>
    /// Allgemeine Funktionen speziell auf ArcGIS bezogen
    /// </summary>
    internal static partial class ArcGISFunc
    {

        #region XML-Dokumwent
        //Schreibt die SelectionProperties für einen named Layer in das XML Dokument
        internal static void WriteXMLSelectionProperties(XmlDocument docXML, SelectionProperties selProps, esriGeometryType geomType, XmlNode xmlNamedLayer)
        {
            // Any failure here is reported in a message box and not rethrown. A
            // SelectionProperties element appended before the failure stays in the document.
            try
            {
                XmlNode propNode = docXML.CreateElement("SelectionProperties");
                // Bool values are written as "True" or "False" by bool.ToString.
                propNode.Attributes.Append(docXML.CreateAttribute("Selectable")).InnerText = selProps.IsSelectable.ToString();
                propNode.Attributes.Append(docXML.CreateAttribute("StandardColor")).InnerText = selProps.UseStdCol.ToString();
                // The element is attached before the early return, so a layer that cannot be
                // selected still records Selectable="False" and StandardColor.
                xmlNamedLayer.AppendChild(propNode);
                // A layer that cannot be selected gets no colour, no symbol and no BufferDistance
                // child.
                if (!selProps.IsSelectable)
                    return;

                // At most one of three outcomes is written: the standard colour when that flag is
                // set and a colour exists, else the selection symbol when present and enabled,
                // else any colour that exists. For example, UseStdCol true with SelColor null
                // falls through to the symbol test.
                if (selProps.UseStdCol && selProps.SelColor != null)
                {
                    XmlNode colorNode = docXML.CreateElement("SelectionColor");
                    // The colour is stored as the integer from IColor.RGB, with its transparency
                    // alongside.
                    colorNode.Attributes.Append(docXML.CreateAttribute("RGBColor")).InnerText = selProps.SelColor.RGB.ToString();
                    colorNode.Attributes.Append(docXML.CreateAttribute("Transparency")).InnerText = selProps.SelColor.Transparency.ToString();
                    propNode.AppendChild(colorNode);
                }
                else if (selProps.SelSymbol != null && selProps.UseSelSymbol) //Symbol verwenden?
                {
                    XmlNode symNode = null;
                    // The layer's geometry type picks the symbol writer. Point and multipoint
                    // share the point writer, and any other geometry type leaves symNode null.
                    switch (geomType)
                    {
                        case esriGeometryType.esriGeometryPoint:
                        case esriGeometryType.esriGeometryMultipoint:
                            symNode = WriteXML_Point(docXML, "SelSymbol", "", selProps.SelSymbol);
                            break;
                        case esriGeometryType.esriGeometryPolyline:
                            symNode = WriteXML_Line(docXML, "SelSymbol", "", selProps.SelSymbol);
                            break;
                        case esriGeometryType.esriGeometryPolygon:
                            symNode = WriteXML_Polygon(docXML, "SelSymbol", "", selProps.SelSymbol);
                            break;
                    }
                    // A null result, from an unhandled geometry type or from the writer, adds no
                    // symbol child.
                    if (symNode != null)
                        propNode.AppendChild(symNode);
                }
                else if (selProps.SelColor != null) //selectcolor
                {
                    // This builds the same SelectionColor shape as the standard-colour branch, so
                    // both cases produce one identical element form.
                    XmlNode colorNode = docXML.CreateElement("SelectionColor");
                    colorNode.Attributes.Append(docXML.CreateAttribute("RGBColor")).InnerText = selProps.SelColor.RGB.ToString();
                    colorNode.Attributes.Append(docXML.CreateAttribute("Transparency")).InnerText = selProps.SelColor.Transparency.ToString();
                    propNode.AppendChild(colorNode);
                }
                // BufferDistance is added for every selectable layer, whichever branch ran.
                // Replacing the comma keeps the decimal point fixed: under a culture that formats
                // 2.5 as "2,5" the text becomes "2.5".
                propNode.AppendChild(XMLUtils.CreateTextNode(docXML, "BufferDistance", selProps.BufferDistance.ToString().Replace(',', '.')));
            }
            catch (Exception ex)
            {
                // Only the exception message is shown. The method then returns normally.
                MessageBox.Show(ex.Message, "Fehler beim Schreiben der Auswahleinstellungen");
            }
        }
        //Schreibt die Source-Info für einen named Layer in das XML Dokument
        internal static XmlNode WriteXMLDataSource(XmlDocument docXML, LayerSource lyrSrc, XmlNode xmlNamedLayer)
        {
            // The Source element is created outside the try, so it is appended and returned even
            // when filling it fails. Coverage and WMS sources, and types matching no branch, also
            // produce an empty Source.
            XmlNode sourceNode = docXML.CreateElement("Source");
            try
            {
                // The branches are tested in order, so the first matching type wins. An
                // ImgCatSource is handled here as an ImageSource, with catalogue-specific children
                // added inside.
                if (lyrSrc is ImageSource) //Bild
                {
                    // An image catalogue gets an "ImgCat" element and a plain image gets "Image".
                    // The children differ as follows.
                    XmlNode imageNode = docXML.CreateElement(lyrSrc is ImgCatSource ? "ImgCat" : "Image");
                    // Dir comes first for both kinds.
                    imageNode.AppendChild(XMLUtils.CreateTextNode(docXML, "Dir", (lyrSrc as ImageSource).Dir));
                    // A catalogue writes Catalog, Field and possibly TransparentColor. A plain
                    // image writes File instead.
                    if (lyrSrc is ImgCatSource)
                    {
                        imageNode.AppendChild(XMLUtils.CreateTextNode(docXML, "Catalog", (lyrSrc as ImgCatSource).File));
                        imageNode.AppendChild(XMLUtils.CreateTextNode(docXML, "Field", (lyrSrc as ImgCatSource).Field));
                        // An empty transparent colour string means no TransparentColor child.
                        if ((lyrSrc as ImgCatSource).transparentColor != "")
                        {
                            imageNode.AppendChild(XMLUtils.CreateTextNode(docXML, "TransparentColor", (lyrSrc as ImgCatSource).transparentColor));
                        }
                    }
                    else
                        imageNode.AppendChild(XMLUtils.CreateTextNode(docXML, "File", (lyrSrc as ImageSource).File));
                    // ColorDepth is always written. CountBands and UsedBandIndex are written only
                    // when greater than zero.
                    imageNode.AppendChild(XMLUtils.CreateTextNode(docXML, "ColorDepth", (lyrSrc as ImageSource).colorDepth.ToString()));
                    if ((lyrSrc as ImageSource).CountBands > 0)
                        imageNode.AppendChild(XMLUtils.CreateTextNode(docXML, "CountBands", (lyrSrc as ImageSource).CountBands.ToString()));
                    // The value of UsedBands is written under the element name UsedBandIndex.
                    if ((lyrSrc as ImageSource).UsedBands > 0)
                        imageNode.AppendChild(XMLUtils.CreateTextNode(docXML, "UsedBandIndex", (lyrSrc as ImageSource).UsedBands.ToString()));
                    // An ImgCatSource has written its transparent colour in the catalogue branch
                    // above.
                    if (!(lyrSrc is ImgCatSource) && (lyrSrc as ImageSource).transparentColor != "")
                    {
                        imageNode.AppendChild(XMLUtils.CreateTextNode(docXML, "TransparentColor", (lyrSrc as ImageSource).transparentColor));
                    }

                    sourceNode.AppendChild(imageNode);
                }
                else if (lyrSrc is ShapeSource) //Shapefile
                {
                    // BrowseName and Definition sit directly under Source, beside the Shape
                    // element, here and in the dBase, database and PGDB branches.
                    sourceNode.AppendChild(XMLUtils.CreateTextNode(docXML, "BrowseName", lyrSrc.BrowseName));  //Download Zusatz
                    sourceNode.AppendChild(XMLUtils.CreateTextNode(docXML, "Definition", lyrSrc.Definition));
                    XmlNode shapeNode = docXML.CreateElement("Shape");
                    // The file path is Dir and File joined by the platform's directory separator.
                    // The creation and last-write times of that file are read from disk.
                    DateTime cDate = System.IO.File.GetCreationTime(lyrSrc.Dir + System.IO.Path.DirectorySeparatorChar + lyrSrc.File);
                    DateTime lDate = System.IO.File.GetLastWriteTime(lyrSrc.Dir + System.IO.Path.DirectorySeparatorChar + lyrSrc.File);
                    // The later of the two times is kept. For a copied file whose creation time is
                    // after its last-write time, the creation time is used.
                    DateTime lastDate = cDate > lDate ? cDate : lDate;
                    // The date is formatted with the fixed en-US culture in general "G" format, so
                    // the text does not depend on the machine's regional settings.
                    shapeNode.Attributes.Append(docXML.CreateAttribute("Date")).InnerText = lastDate.ToString("G", System.Globalization.CultureInfo.CreateSpecificCulture("en-US"));
                    shapeNode.AppendChild(XMLUtils.CreateTextNode(docXML, "Dir", lyrSrc.Dir));
                    shapeNode.AppendChild(XMLUtils.CreateTextNode(docXML, "File", lyrSrc.File));
                    sourceNode.AppendChild(shapeNode);
                }
                else if (lyrSrc is DBaseSource) //dBase
                {
                    sourceNode.AppendChild(XMLUtils.CreateTextNode(docXML, "BrowseName", lyrSrc.BrowseName)); //Download Zusatz
                    sourceNode.AppendChild(XMLUtils.CreateTextNode(docXML, "Definition", lyrSrc.Definition));
                    // A dBase source carries only Dir and File inside its element.
                    XmlNode dBaseNode = docXML.CreateElement("dBase");
                    dBaseNode.AppendChild(XMLUtils.CreateTextNode(docXML, "Dir", lyrSrc.Dir));
                    dBaseNode.AppendChild(XMLUtils.CreateTextNode(docXML, "File", lyrSrc.File));
                    sourceNode.AppendChild(dBaseNode);
                }
                else if (lyrSrc is CoverageSource)
                {
                }
                else if (lyrSrc is DBSource) //Datenbank
                {
                    sourceNode.AppendChild(XMLUtils.CreateTextNode(docXML, "BrowseName", lyrSrc.BrowseName)); //Download Zusatz
                    sourceNode.AppendChild(XMLUtils.CreateTextNode(docXML, "Definition", lyrSrc.Definition));
                    XmlNode dbNode = docXML.CreateElement("Database");
                    // Type is always written as a child element.
                    dbNode.AppendChild(XMLUtils.CreateTextNode(docXML, "Type", (lyrSrc as DBSource).Type));
                    // The ArcSDE attribute appears only when true, so its absence means false.
                    // DirectConnect is always written.
                    if ((lyrSrc as DBSource).ArcSDE)
                        dbNode.Attributes.Append(docXML.CreateAttribute("ArcSDE")).InnerText = (lyrSrc as DBSource).ArcSDE.ToString();
                    dbNode.Attributes.Append(docXML.CreateAttribute("DirectConnect")).InnerText = (lyrSrc as DBSource).DirectConnect.ToString();
                    // Connection holds the connection text. Its attributes record the
                    // authentication mode and the version.
                    XmlNode connNode = XMLUtils.CreateTextNode(docXML, "Connection", (lyrSrc as DBSource).Connection);
                    // AUTH_DBMS true gives "DBMS" and false gives "OSA".
                    connNode.Attributes.Append(docXML.CreateAttribute("Authentication")).InnerText = (lyrSrc as DBSource).AUTH_DBMS ? "DBMS" : "OSA";
                    connNode.Attributes.Append(docXML.CreateAttribute("Version")).InnerText = (lyrSrc as DBSource).Version;
                    dbNode.AppendChild(connNode);
                    // Extra connection properties are written only when a property set exists.
                    if ((lyrSrc as DBSource).connectionProps != null)
                    {
                        XmlNode ecNode = docXML.CreateElement("ConnectionProperties");
                        object keys, values;
                        (lyrSrc as DBSource).connectionProps.GetAllProperties(out keys, out values);
                        // Failures inside the loop are swallowed, so the attributes written so far
                        // are kept and the element is still appended. This covers a keys object
                        // that is not a string array, a short values array, or a name not allowed
                        // as an XML attribute.
                        try
                        {
                            for (int i = 0; i < (keys as string[]).Length; i++)
                            {
                                // Each property name becomes an attribute name, with its value
                                // converted to a string by Convert.ToString.
                                ecNode.Attributes.Append(docXML.CreateAttribute((keys as string[])[i])).InnerText = Convert.ToString((values as object[])[i]);
                            }
                        }
                        catch (Exception) { }
                        dbNode.AppendChild(ecNode);
                    }
                    // Table names are joined with commas into one Tables element.
                    dbNode.AppendChild(XMLUtils.CreateTextNode(docXML, "Tables", String.Join(",", (lyrSrc as DBSource).Tables)));
                    // A database source records either an XYEventSource with X, Y and Z field
                    // names or a Geometry element, never both.
                    if ((lyrSrc as DBSource).xyEventSource != null)
                    {
                        XmlNode XYNode = docXML.CreateElement("XYEventSource");
                        XYNode.AppendChild(XMLUtils.CreateTextNode(docXML, "XFIELD", (lyrSrc as DBSource).xyEventSource.XField));
                        XYNode.AppendChild(XMLUtils.CreateTextNode(docXML, "YFIELD", (lyrSrc as DBSource).xyEventSource.YField));
                        XYNode.AppendChild(XMLUtils.CreateTextNode(docXML, "ZFIELD", (lyrSrc as DBSource).xyEventSource.ZField));
                        dbNode.AppendChild(XYNode);
                    }
                    else
                        dbNode.AppendChild(XMLUtils.CreateTextNode(docXML, "Geometry", (lyrSrc as DBSource).Geometry));

                    // SQL and OIDFields follow the geometry information in every database source.
                    dbNode.AppendChild(XMLUtils.CreateTextNode(docXML, "SQL", (lyrSrc as DBSource).Sql));
                    dbNode.AppendChild(XMLUtils.CreateTextNode(docXML, "OIDFields", (lyrSrc as DBSource).OIDFields));
                    sourceNode.AppendChild(dbNode);
                }
                else if (lyrSrc is PGdbSource) //PGDB
                {
                    sourceNode.AppendChild(XMLUtils.CreateTextNode(docXML, "BrowseName", lyrSrc.BrowseName)); //Download Zusatz
                    sourceNode.AppendChild(XMLUtils.CreateTextNode(docXML, "Definition", lyrSrc.Definition));
                    // PGdbFClass holds the container Dir and File plus the item name, item type,
                    // data set and feature type inside it.
                    XmlNode gdbNode = docXML.CreateElement("PGdbFClass");
                    gdbNode.AppendChild(XMLUtils.CreateTextNode(docXML, "Dir", lyrSrc.Dir));
                    gdbNode.AppendChild(XMLUtils.CreateTextNode(docXML, "File", lyrSrc.File));
                    gdbNode.AppendChild(XMLUtils.CreateTextNode(docXML, "ItemName", (lyrSrc as PGdbSource).ItemName));
                    gdbNode.AppendChild(XMLUtils.CreateTextNode(docXML, "ItemType", (lyrSrc as PGdbSource).ItemType));
                    gdbNode.AppendChild(XMLUtils.CreateTextNode(docXML, "DataSetName", (lyrSrc as PGdbSource).DataSetName)); //Download Zusatz
                    gdbNode.AppendChild(XMLUtils.CreateTextNode(docXML, "FeatureType", (lyrSrc as PGdbSource).FeatureType));
                    // This is reached only by a WFSSource that is also a PGdbSource. It gets all
                    // PGDB children plus the service URL and fdlFile.
                    if (lyrSrc is WFSSource)
                    {
                        XmlNode urlNode = gdbNode.AppendChild(XMLUtils.CreateTextNode(docXML, "wfsURL", (lyrSrc as WFSSource).URL));
                        // User and Password are written as attributes of the URL element only when
                        // User is not empty.
                        if ((lyrSrc as WFSSource).User != "")
                        {
                            urlNode.Attributes.Append(docXML.CreateAttribute("User")).InnerText = (lyrSrc as WFSSource).User;
                            urlNode.Attributes.Append(docXML.CreateAttribute("Password")).InnerText = (lyrSrc as WFSSource).Password;
                        }
                        // fdlFile is written for every WFS source, whether or not it has a user.
                        gdbNode.AppendChild(XMLUtils.CreateTextNode(docXML, "fdlFile", (lyrSrc as WFSSource).fdlFile));
                    }
                    sourceNode.AppendChild(gdbNode);
                }
                else if (lyrSrc is WMSSource)
                {
                }
                else if (lyrSrc is AGServiceSource)
                {
                    XmlNode agsNode = docXML.CreateElement("AGServiceSource");
                    // The service address is taken from Dir and written as agsURL. User and
                    // Password follow the same non-empty-user rule as the WFS branch.
                    XmlNode urlNode = agsNode.AppendChild(XMLUtils.CreateTextNode(docXML, "agsURL", (lyrSrc as AGServiceSource).Dir));
                    if ((lyrSrc as AGServiceSource).User != "")
                    {
                        urlNode.Attributes.Append(docXML.CreateAttribute("User")).InnerText = (lyrSrc as AGServiceSource).User;
                        urlNode.Attributes.Append(docXML.CreateAttribute("Password")).InnerText = (lyrSrc as AGServiceSource).Password;
                    }
                    sourceNode.AppendChild(agsNode);
                }

            }
            catch (Exception excep)
            {
                // The error is reported. Execution continues to the append below.
                MessageBox.Show(excep.Message, "Fehler beim Schreiben der Datenquelleninformationen");
            }
            // Appending after the try means the named layer always receives a Source element,
            // possibly empty.
            xmlNamedLayer.AppendChild(sourceNode);
            return sourceNode;
        }
        #region Func zum Schreiben der XMLAutoLabelClass aus einer NamedLayer Datei
        //Schreibt die Beschriftungsklasse in das XML Dokument
        static XmlNode WriteXMLAutoLabelClass(XmlDocument docXML, IAnnotateLayerProperties pAnnoLayerProps, string GeomType)
        {
            // The element is created outside the try, so the caller always gets an AutoLabelClass
            // node back, possibly incomplete after an error.
            XmlNode alClassNode = docXML.CreateElement("AutoLabelClass");
            try
            {
                // The annotation properties must also implement ILabelEngineLayerProperties. If
                // the cast fails, the catch runs and an empty AutoLabelClass is returned.
                ILabelEngineLayerProperties labelEngineProps = (ILabelEngineLayerProperties)pAnnoLayerProps;
                // The class name, display flag, where clause and scale range become attributes of
                // AutoLabelClass.
                alClassNode.Attributes.Append(docXML.CreateAttribute("Name")).InnerText = pAnnoLayerProps.Class;
                alClassNode.Attributes.Append(docXML.CreateAttribute("Display")).InnerText = pAnnoLayerProps.DisplayAnnotation.ToString();
                alClassNode.Attributes.Append(docXML.CreateAttribute("WhereClause")).InnerText = pAnnoLayerProps.WhereClause;
                alClassNode.Attributes.Append(docXML.CreateAttribute("MaxScale")).InnerText = pAnnoLayerProps.AnnotationMaximumScale.ToString();
                alClassNode.Attributes.Append(docXML.CreateAttribute("MinScale")).InnerText = pAnnoLayerProps.AnnotationMinimumScale.ToString();

                //Expression
                XmlNode expNode = docXML.CreateElement("Text");
                // The Text child records the label expression, whether it is simple, and the name
                // of its parser.
                expNode.Attributes.Append(docXML.CreateAttribute("IsSimple")).InnerText = labelEngineProps.IsExpressionSimple.ToString();
                expNode.AppendChild(XMLUtils.CreateTextNode(docXML, "Expression", labelEngineProps.Expression));
                expNode.AppendChild(XMLUtils.CreateTextNode(docXML, "Parser", labelEngineProps.ExpressionParser.Name));
                alClassNode.AppendChild(expNode);
                //TextSymbol
                XmlNode textNode = WriteXML_TextSymbol(docXML, labelEngineProps.Symbol);
                alClassNode.AppendChild(textNode);

                //Platzierung Point
                if (GeomType == "generic:point")
                {
                    XmlNode placeNode = docXML.CreateElement("Placement");
                    // The placement method is written by its enum name. Only three methods add
                    // further attributes; any other method leaves just Method.
                    placeNode.Attributes.Append(docXML.CreateAttribute("Method")).InnerText = labelEngineProps.BasicOverposterLayerProperties.PointPlacementMethod.ToString();
                    switch (labelEngineProps.BasicOverposterLayerProperties.PointPlacementMethod)
                    {
                        // Around-point placement writes the eight position priorities, but only
                        // when a priorities object exists.
                        case esriOverposterPointPlacementMethod.esriAroundPoint: //Um Punkt
                            if (labelEngineProps.BasicOverposterLayerProperties.PointPlacementPriorities != null)
                            {
                                IPointPlacementPriorities pointPrios = labelEngineProps.BasicOverposterLayerProperties.PointPlacementPriorities;
                                placeNode.Attributes.Append(docXML.CreateAttribute("AboveCenter")).InnerText = pointPrios.AboveCenter.ToString();
                                placeNode.Attributes.Append(docXML.CreateAttribute("AboveLeft")).InnerText = pointPrios.AboveLeft.ToString();
                                placeNode.Attributes.Append(docXML.CreateAttribute("AboveRight")).InnerText = pointPrios.AboveRight.ToString();
                                placeNode.Attributes.Append(docXML.CreateAttribute("BelowCenter")).InnerText = pointPrios.BelowCenter.ToString();
                                placeNode.Attributes.Append(docXML.CreateAttribute("BelowLeft")).InnerText = pointPrios.BelowLeft.ToString();
                                placeNode.Attributes.Append(docXML.CreateAttribute("BelowRight")).InnerText = pointPrios.BelowRight.ToString();
                                placeNode.Attributes.Append(docXML.CreateAttribute("CenterLeft")).InnerText = pointPrios.CenterLeft.ToString();
                                placeNode.Attributes.Append(docXML.CreateAttribute("CenterRight")).InnerText = pointPrios.CenterRight.ToString();
                            }
                            break;
                        // Around-vertices placement writes the rotation settings only when the
                        // properties object implements IBasicOverposterLayerProperties4. Otherwise
                        // only Method is written.
                        case esriOverposterPointPlacementMethod.esriAroundVertices: //Um Vertex
                            if (labelEngineProps.BasicOverposterLayerProperties is IBasicOverposterLayerProperties4)
                            {
                                placeNode.Attributes.Append(docXML.CreateAttribute("RotationField")).InnerText = (labelEngineProps.BasicOverposterLayerProperties as IBasicOverposterLayerProperties4).RotationField;
                                placeNode.Attributes.Append(docXML.CreateAttribute("RotationType")).InnerText = (labelEngineProps.BasicOverposterLayerProperties as IBasicOverposterLayerProperties4).RotationType.ToString();
                                placeNode.Attributes.Append(docXML.CreateAttribute("PerpendicularToAngle")).InnerText = (labelEngineProps.BasicOverposterLayerProperties as IBasicOverposterLayerProperties4).PerpendicularToAngle.ToString();
                            }
                            break;
                        case esriOverposterPointPlacementMethod.esriOnTopPoint: //Ueber Punkt
                            // On-top placement writes the rotation angles joined with "|". For
                            // example, angles 0 and 90 become "0|90".
                            if (labelEngineProps.BasicOverposterLayerProperties.PointPlacementAngles != null && labelEngineProps.BasicOverposterLayerProperties.PointPlacementAngles is double[])
                            {
                                double[] angles = labelEngineProps.BasicOverposterLayerProperties.PointPlacementAngles as double[];
                                placeNode.Attributes.Append(docXML.CreateAttribute("RotationAngles")).InnerText = String.Join("|", angles);
                            }
                            break;
                    }

                    // The Placement element is appended for every point class, even when it holds
                    // only Method.
                    alClassNode.AppendChild(placeNode);
                }
                // Platzierung Line
                else if (GeomType == "generic:line")
                {
                    // Without a line label position, neither LinePosition nor LinePlacement is
                    // written.
                    if (labelEngineProps.BasicOverposterLayerProperties.LineLabelPosition != null)
                    {
                        XmlNode linePosNode = docXML.CreateElement("LinePosition");
                        ILineLabelPosition linePos = labelEngineProps.BasicOverposterLayerProperties.LineLabelPosition;

                        linePosNode.Attributes.Append(docXML.CreateAttribute("Above")).InnerText = linePos.Above.ToString();
                        linePosNode.Attributes.Append(docXML.CreateAttribute("AtEnd")).InnerText = linePos.AtEnd.ToString();
                        linePosNode.Attributes.Append(docXML.CreateAttribute("AtStart")).InnerText = linePos.AtStart.ToString();
                        linePosNode.Attributes.Append(docXML.CreateAttribute("Below")).InnerText = linePos.Below.ToString();
                        linePosNode.Attributes.Append(docXML.CreateAttribute("Horizontal")).InnerText = linePos.Horizontal.ToString();
                        linePosNode.Attributes.Append(docXML.CreateAttribute("InLine")).InnerText = linePos.InLine.ToString();
                        linePosNode.Attributes.Append(docXML.CreateAttribute("Left")).InnerText = linePos.Left.ToString();
                        // LineOffset comes from the overposter properties, not from the line
                        // position object, and is written with a period as decimal separator.
                        linePosNode.Attributes.Append(docXML.CreateAttribute("LineOffset")).InnerText = labelEngineProps.BasicOverposterLayerProperties.LineOffset.ToString().Replace(',', '.');
                        linePosNode.Attributes.Append(docXML.CreateAttribute("OnTop")).InnerText = linePos.OnTop.ToString();
                        linePosNode.Attributes.Append(docXML.CreateAttribute("Parallel")).InnerText = linePos.Parallel.ToString();
                        linePosNode.Attributes.Append(docXML.CreateAttribute("Perpendicular")).InnerText = linePos.Perpendicular.ToString();
                        linePosNode.Attributes.Append(docXML.CreateAttribute("ProduceCurvedLabels")).InnerText = linePos.ProduceCurvedLabels.ToString();
                        linePosNode.Attributes.Append(docXML.CreateAttribute("Right")).InnerText = linePos.Right.ToString();
                        alClassNode.AppendChild(linePosNode);

                        // LinePlacement is always written when a position exists. Its fifteen
                        // priorities are added only when a priorities object exists, and its
                        // Offset always comes from the line position.
                        XmlNode linePlaceNode = docXML.CreateElement("LinePlacement");
                        if (labelEngineProps.BasicOverposterLayerProperties.LineLabelPlacementPriorities != null)
                        {
                            ILineLabelPlacementPriorities placePrios = labelEngineProps.BasicOverposterLayerProperties.LineLabelPlacementPriorities;

                            linePlaceNode.Attributes.Append(docXML.CreateAttribute("AboveAfter")).InnerText = placePrios.AboveAfter.ToString();
                            linePlaceNode.Attributes.Append(docXML.CreateAttribute("AboveAlong")).InnerText = placePrios.AboveAlong.ToString();
                            linePlaceNode.Attributes.Append(docXML.CreateAttribute("AboveBefore")).InnerText = placePrios.AboveBefore.ToString();
                            linePlaceNode.Attributes.Append(docXML.CreateAttribute("AboveEnd")).InnerText = placePrios.AboveEnd.ToString();
                            linePlaceNode.Attributes.Append(docXML.CreateAttribute("AboveStart")).InnerText = placePrios.AboveStart.ToString();
                            linePlaceNode.Attributes.Append(docXML.CreateAttribute("BelowAfter")).InnerText = placePrios.BelowAfter.ToString();
                            linePlaceNode.Attributes.Append(docXML.CreateAttribute("BelowAlong")).InnerText = placePrios.BelowAlong.ToString();
                            linePlaceNode.Attributes.Append(docXML.CreateAttribute("BelowBefore")).InnerText = placePrios.BelowBefore.ToString();
                            linePlaceNode.Attributes.Append(docXML.CreateAttribute("BelowEnd")).InnerText = placePrios.BelowEnd.ToString();
                            linePlaceNode.Attributes.Append(docXML.CreateAttribute("BelowStart")).InnerText = placePrios.BelowStart.ToString();
                            linePlaceNode.Attributes.Append(docXML.CreateAttribute("CenterAfter")).InnerText = placePrios.CenterAfter.ToString();
                            linePlaceNode.Attributes.Append(docXML.CreateAttribute("CenterAlong")).InnerText = placePrios.CenterAlong.ToString();
                            linePlaceNode.Attributes.Append(docXML.CreateAttribute("CenterBefore")).InnerText = placePrios.CenterBefore.ToString();
                            linePlaceNode.Attributes.Append(docXML.CreateAttribute("CenterEnd")).InnerText = placePrios.CenterEnd.ToString();
                            linePlaceNode.Attributes.Append(docXML.CreateAttribute("CenterStart")).InnerText = placePrios.CenterStart.ToString();
                        }
                        // Offset is taken from the line label position, with a period as decimal
                        // separator.
                        linePlaceNode.Attributes.Append(docXML.CreateAttribute("Offset")).InnerText = linePos.Offset.ToString().Replace(',', '.');
                        alClassNode.AppendChild(linePlaceNode);
                    }
                }
                //Platzierung Polygon
                else if (GeomType == "generic:polygon")
                {
                    XmlNode poPlaceNode = docXML.CreateElement("PolygonPlacement");
                    // The as-cast gives null when the properties object is not
                    // IBasicOverposterLayerProperties4. The resulting exception goes to the catch,
                    // and no PolygonPlacement is appended, but earlier children are kept.
                    poPlaceNode.Attributes.Append(docXML.CreateAttribute("Method")).InnerText = (labelEngineProps.BasicOverposterLayerProperties as IBasicOverposterLayerProperties4).PolygonPlacementMethod.ToString();
                    poPlaceNode.Attributes.Append(docXML.CreateAttribute("PlaceOnlyInsidePolygon")).InnerText = (labelEngineProps.BasicOverposterLayerProperties as IBasicOverposterLayerProperties4).PlaceOnlyInsidePolygon.ToString();
                    alClassNode.AppendChild(poPlaceNode);
                }
            }
            catch (Exception e)
            {
                // The message shows the stack trace rather than the exception message. The partly
                // filled node is still returned.
                MessageBox.Show("Beschriftungsmerkmale konnten nicht geschrieben werden. Grund:\r\n" + e.StackTrace, "Fehler beim Speichern der Themendefinition");
            }
            return alClassNode;
        }
        #region Funk Hilfsfunktionen für die LabelClass Speicherung XMLstructDock
        /// <summary>
        /// Builds a TextSymbol element from a text symbol: general font and position settings, an
        /// optional halo, and formatted-text settings with optional fill and shadow. On error it
        /// shows a message and returns the element as filled so far.
        /// </summary>
        static XmlNode WriteXML_TextSymbol(XmlDocument docXML, ITextSymbol iTextSymbol)
        {
            XmlNode textNode = docXML.CreateElement("TextSymbol");
            try
            {
                // All basic settings go as attributes on one child element named "Allgemein".
                XmlNode generalNode = docXML.CreateElement("Allgemein");

                generalNode.Attributes.Append(docXML.CreateAttribute("Angle")).InnerText = iTextSymbol.Angle.ToString().Replace(',', '.');
                generalNode.Attributes.Append(docXML.CreateAttribute("RGBColor")).InnerText = iTextSymbol.Color.RGB.ToString();
                //ArcMap writes RGB Color when transparency ="0"
                if (iTextSymbol.Color.NullColor)
                {
                    // Transparency is added only for a null colour, so an ordinary colour has no
                    // Transparency attribute.
                    generalNode.Attributes.Append(docXML.CreateAttribute("Transparency")).InnerText = "0";
                }
                generalNode.Attributes.Append(docXML.CreateAttribute("Size")).InnerText = iTextSymbol.Size.ToString().Replace(',', '.');
                // X and Y offsets exist only on ISimpleTextSymbol, so other text symbols omit
                // them.
                if (iTextSymbol is ISimpleTextSymbol)
                {
                    generalNode.Attributes.Append(docXML.CreateAttribute("XOffset")).InnerText = (iTextSymbol as ISimpleTextSymbol).XOffset.ToString().Replace(',', '.');
                    generalNode.Attributes.Append(docXML.CreateAttribute("YOffset")).InnerText = (iTextSymbol as ISimpleTextSymbol).YOffset.ToString().Replace(',', '.');
                }
                generalNode.Attributes.Append(docXML.CreateAttribute("HorizontalAlignment")).InnerText = iTextSymbol.HorizontalAlignment.ToString();
                generalNode.Attributes.Append(docXML.CreateAttribute("VerticalAlignment")).InnerText = iTextSymbol.VerticalAlignment.ToString();
                // Font name and style flags are read from the symbol's font, with each flag
                // written as "True" or "False".
                generalNode.Attributes.Append(docXML.CreateAttribute("Font")).InnerText = iTextSymbol.Font.Name;
                generalNode.Attributes.Append(docXML.CreateAttribute("Bold")).InnerText = iTextSymbol.Font.Bold.ToString();
                generalNode.Attributes.Append(docXML.CreateAttribute("Italic")).InnerText = iTextSymbol.Font.Italic.ToString();
                generalNode.Attributes.Append(docXML.CreateAttribute("Underline")).InnerText = iTextSymbol.Font.Underline.ToString();
                generalNode.Attributes.Append(docXML.CreateAttribute("Strikethrough")).InnerText = iTextSymbol.Font.Strikethrough.ToString();
                textNode.AppendChild(generalNode);

                // A halo is written only when the symbol is a mask and has a mask symbol. The
                // polygon writer builds it as a "Halo" element.
                if (iTextSymbol is IMask && (iTextSymbol as IMask).MaskSymbol != null) //Halo
                {
                    XmlNode haloNode = WriteXML_Polygon(docXML, "Halo", "", (iTextSymbol  as IMask).MaskSymbol as ISymbol);
                    // Size and Style are added to the node returned by WriteXML_Polygon.
                    haloNode.Attributes.Append(docXML.CreateAttribute("Size")).InnerText = (iTextSymbol as IMask).MaskSize.ToString().Replace(',', '.');
                    haloNode.Attributes.Append(docXML.CreateAttribute("Style")).InnerText = (iTextSymbol as IMask).MaskStyle.ToString();
                    textNode.AppendChild(haloNode);
                }
                // Formatted-text settings are written only for symbols implementing
                // IFormattedTextSymbol. This child comes after any halo.
                if (iTextSymbol is IFormattedTextSymbol)
                {
                    IFormattedTextSymbol fts = iTextSymbol as IFormattedTextSymbol;
                    XmlNode formattedNode = docXML.CreateElement("Formatted");
                    formattedNode.Attributes.Append(docXML.CreateAttribute("CharacterSpacing")).InnerText = fts.CharacterSpacing.ToString().Replace(',', '.');
                    formattedNode.Attributes.Append(docXML.CreateAttribute("Leading")).InnerText = fts.Leading.ToString().Replace(',', '.');
                    formattedNode.Attributes.Append(docXML.CreateAttribute("CharacterWidth")).InnerText = fts.CharacterWidth.ToString().Replace(',', '.');
                    formattedNode.Attributes.Append(docXML.CreateAttribute("WordSpacing")).InnerText = fts.WordSpacing.ToString().Replace(',', '.');
                    formattedNode.Attributes.Append(docXML.CreateAttribute("Position")).InnerText = fts.Position.ToString();
                    formattedNode.Attributes.Append(docXML.CreateAttribute("Case")).InnerText = fts.Case.ToString();
                    // The text fill symbol is written through the polygon writer as a
                    // "TextFillSymbol" child of Formatted.
                    if (fts.FillSymbol != null)
                    {
                        XmlNode fillNode = WriteXML_Polygon(docXML, "TextFillSymbol", "", fts.FillSymbol as ISymbol);
                        formattedNode.AppendChild(fillNode);
                    }
                    // A shadow is written when either offset is non-zero. X 0 with Y -1 writes
                    // one, and both 0 writes none, whatever the shadow colour.
                    if (fts.ShadowXOffset != 0 || fts.ShadowYOffset != 0)
                    {
                        XmlNode shadowNode = docXML.CreateElement("Shadow");
                        shadowNode.Attributes.Append(docXML.CreateAttribute("RGBColor")).InnerText = fts.ShadowColor.RGB.ToString();
                        //ArcMap writes RGB Color when transparency ="0"
                        if (fts.ShadowColor.NullColor)
                        {
                            // As with the main text colour, Transparency is written only for a
                            // null shadow colour.
                            shadowNode.Attributes.Append(docXML.CreateAttribute("Transparency")).InnerText = "0";
                        }
                        shadowNode.Attributes.Append(docXML.CreateAttribute("XOffset")).InnerText = fts.ShadowXOffset.ToString().Replace(',', '.');
                        shadowNode.Attributes.Append(docXML.CreateAttribute("YOffset")).InnerText = fts.ShadowYOffset.ToString().Replace(',', '.');
                        formattedNode.AppendChild(shadowNode);
                    }
                    // The Formatted element is appended after its optional fill and shadow
                    // children are attached.
                    textNode.AppendChild(formattedNode);
                }
            }
            catch (Exception e)
            {
                // The stack trace is shown, and the method still returns the partially filled
                // TextSymbol element.
                MessageBox.Show("Beschriftungsmerkmale(TextSymbol) konnten nicht geschrieben werden. Grund:\r\n" + e.StackTrace, "Fehler beim Speichern der Themendefinition");
            }
            return textNode;
        }

        #endregion
        #endregion
        #endregion

    }
    #endregion

}
