/*
 * Reads layer settings from a forward-only XmlTextReader into ArcGIS objects and into the
 * program's layer object. Each method loops over Read(), reacts to start and end tags by name, and
 * stops at its own closing or sentinel tag, which leaves the reader on that node for whatever
 * reads next. ReadNamedLayerXML fills a TbPlusLayer's name, title, flags, extent, source,
 * relationship, field definitions and raw annotation node, and hands sub-blocks to other readers.
 * ReadAutoLabel builds label classes one at a time in a shared local that later text, symbol and
 * placement elements configure, and it adds each class at its end tag; ReadTextSymbol and
 * ReadSelectionProperties work the same way for a text symbol and for selection settings. Most
 * failures are swallowed, and only ReadNamedLayerXML reports one, through its return value and a
 * log entry.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;

using ESRI.ArcGIS.ADF;
using ESRI.ArcGIS.ADF.CATIDs;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Catalog;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.DataSourcesGDB;
using ESRI.ArcGIS.DataSourcesRaster;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Geoprocessing;
using ESRI.ArcGIS.Output;

using stdole;
using System.Windows.Forms;
using System.Xml;
using System.Diagnostics;

namespace XMLStructDockable
{
    static partial class ArcGISFunc
    {
        /// <summary>
        /// Reads label settings from the current position until a classification start tag, the
        /// autolabel end tag, an empty autolabel element or the end of input. An autolabel element
        /// resets the layer's label classes, each autolabelclass start creates a new class, the
        /// text, textsymbol and placement elements after it configure that class, and the
        /// autolabelclass end tag adds it to the layer. Those child elements must therefore come
        /// after an autolabelclass start.
        /// </summary>
        private static void ReadAutoLabel(XmlTextReader textReaderXML, TbPlusLayer aktLayer)
        {
            // Without a layer nothing is read, and the reader stays where it is.
            if (aktLayer == null) return;
            // Any exception ends the whole read silently, for example a missing attribute reaching
            // ToLower or Replace, or a child element arriving before any autolabelclass while
            // labelEngineLayerProperties is still null. Classes already added stay on the layer.
            try
            {
                // Stays null unless the layer is an IGeoFeatureLayer, and in that case classes are
                // still built but never added at their end tags.
                IAnnotateLayerPropertiesCollection layerLabelsAnnoProp = null;
                // The class currently being built. It is replaced at every autolabelclass start,
                // so each child element changes only the most recent class.
                ILabelEngineLayerProperties labelEngineLayerProperties = null;
                while ((textReaderXML.Read()))
                {
                    System.Xml.XmlNodeType nType = textReaderXML.NodeType;
                    if (nType == System.Xml.XmlNodeType.Element)
                    {
                        // Reading stops with the reader left on the classification element.
                        if (textReaderXML.Name.ToLower() == "classification")
                        {
                            break;
                        }

                        else if (textReaderXML.Name.ToLower() == "autolabel")
                        {
                            // Sets DisplayAnnotation from the DisplayLabels attribute, then clears
                            // the existing label classes so that the classes in the file replace
                            // them rather than add to them.
                            if (aktLayer.agLayer != null && aktLayer.agLayer is IGeoFeatureLayer)
                            {
                                (aktLayer.agLayer as IGeoFeatureLayer).DisplayAnnotation = (textReaderXML.GetAttribute("DisplayLabels").ToLower() == "true");
                                layerLabelsAnnoProp = (aktLayer.agLayer as IGeoFeatureLayer).AnnotationProperties;
                                layerLabelsAnnoProp.Clear();
                            }
                            // An empty autolabel element has no classes and no end tag, so the
                            // loop has to stop here; otherwise it would go on reading the elements
                            // that follow.
                            if (textReaderXML.IsEmptyElement) break;
                        }
                        else if (textReaderXML.Name.ToLower() == "autolabelclass")
                        {
                            double dd;
                            // A fresh instance for each class. The previous one is already in the
                            // collection if its end tag was reached.
                            labelEngineLayerProperties = new LabelEngineLayerPropertiesClass();
                            IAnnotateLayerProperties annoProp = labelEngineLayerProperties as IAnnotateLayerProperties;
                            annoProp.Class = textReaderXML.GetAttribute("Name");
                            annoProp.DisplayAnnotation = (textReaderXML.GetAttribute("Display").ToLower() == "true");
                            annoProp.WhereClause = textReaderXML.GetAttribute("WhereClause");
                            // Dots are turned into commas before parsing with the current culture,
                            // so the number is read with a comma as decimal mark. A value that
                            // does not parse leaves the scale unchanged. MinScale below follows
                            // the same rule.
                            if (double.TryParse(textReaderXML.GetAttribute("MaxScale").Replace('.', ','), out dd))
                                annoProp.AnnotationMaximumScale = dd;
                            if (double.TryParse(textReaderXML.GetAttribute("MinScale").Replace('.', ','), out dd))
                                annoProp.AnnotationMinimumScale = dd;
                        }
                        else if (textReaderXML.Name.ToLower() == "text")
                        {
                            // The "IsSimple" attribute is applied after the parser below. A missing
                            // attribute throws here, and that ends the read.
                            bool isSimple = (textReaderXML.GetAttribute("IsSimple").ToLower() == "true");
                            string s;
                            // ReadExpression returns the parser and passes the expression text
                            // back through s, which is assigned after IsExpressionSimple.
                            labelEngineLayerProperties.ExpressionParser = ReadExpression(textReaderXML, out s);
                            labelEngineLayerProperties.IsExpressionSimple = isSimple;
                            labelEngineLayerProperties.Expression = s;
                        }
                        else if (textReaderXML.Name.ToLower() == "textsymbol")
                        {
                            // ReadTextSymbol reads on from this element through its end tag, so
                            // the symbol's children are not matched by the branches here.
                            labelEngineLayerProperties.Symbol = ReadTextSymbol(textReaderXML);
                        }
                        else if (textReaderXML.Name.ToLower() == "polygonplacement")
                        {
                            // Failures here are ignored and reading continues. The Method is set
                            // before PlaceOnlyInsidePolygon, so a missing PlaceOnlyInsidePolygon
                            // attribute keeps a method that has already been applied. An unknown
                            // Method value leaves the current method unchanged.
                            try
                            {
                                string s = textReaderXML.GetAttribute("Method");
                                if (s == "esriAlwaysHorizontal") (labelEngineLayerProperties.BasicOverposterLayerProperties as IBasicOverposterLayerProperties4).PolygonPlacementMethod = esriOverposterPolygonPlacementMethod.esriAlwaysHorizontal;
                                else if (s == "esriAlwaysStraight") (labelEngineLayerProperties.BasicOverposterLayerProperties as IBasicOverposterLayerProperties4).PolygonPlacementMethod = esriOverposterPolygonPlacementMethod.esriAlwaysStraight;
                                else if (s == "esriMixedStrategy") (labelEngineLayerProperties.BasicOverposterLayerProperties as IBasicOverposterLayerProperties4).PolygonPlacementMethod = esriOverposterPolygonPlacementMethod.esriMixedStrategy;
                                (labelEngineLayerProperties.BasicOverposterLayerProperties as IBasicOverposterLayerProperties4).PlaceOnlyInsidePolygon = (textReaderXML.GetAttribute("PlaceOnlyInsidePolygon").ToLower() == "true");
                            }
                            catch (Exception) { }
                        }
                        else if (textReaderXML.Name.ToLower() == "lineplacement")
                        {
                            // Priorities and the offset are applied inside one try. An exception
                            // keeps the values already set and skips the rest of this element
                            // without ending the label read.
                            int i;
                            double d;
                            try
                            {
                                // Each priority is taken from the attribute of its position; one that
                                // does not parse keeps its default.
                                ILineLabelPlacementPriorities priorities = labelEngineLayerProperties.BasicOverposterLayerProperties.LineLabelPlacementPriorities;
                                if (int.TryParse(textReaderXML.GetAttribute("AboveAfter"), out i)) priorities.AboveAfter = i;
                                if (int.TryParse(textReaderXML.GetAttribute("AboveAlong"), out i)) priorities.AboveAlong = i;
                                if (int.TryParse(textReaderXML.GetAttribute("AboveBefore"), out i)) priorities.AboveBefore = i;
                                if (int.TryParse(textReaderXML.GetAttribute("AboveEnd"), out i)) priorities.AboveEnd = i;
                                if (int.TryParse(textReaderXML.GetAttribute("AboveStart"), out i)) priorities.AboveStart = i;
                                if (int.TryParse(textReaderXML.GetAttribute("BelowAfter"), out i)) priorities.BelowAfter = i;
                                if (int.TryParse(textReaderXML.GetAttribute("BelowAlong"), out i)) priorities.BelowAlong = i;
                                if (int.TryParse(textReaderXML.GetAttribute("BelowBefore"), out i)) priorities.BelowBefore = i;
                                if (int.TryParse(textReaderXML.GetAttribute("BelowEnd"), out i)) priorities.BelowEnd = i;
                                if (int.TryParse(textReaderXML.GetAttribute("BelowStart"), out i)) priorities.BelowStart = i;
                                if (int.TryParse(textReaderXML.GetAttribute("CenterAfter"), out i)) priorities.CenterAfter = i;
                                if (int.TryParse(textReaderXML.GetAttribute("CenterAlong"), out i)) priorities.CenterAlong = i;
                                if (int.TryParse(textReaderXML.GetAttribute("CenterBefore"), out i)) priorities.CenterBefore = i;
                                if (int.TryParse(textReaderXML.GetAttribute("CenterEnd"), out i)) priorities.CenterEnd = i;
                                if (int.TryParse(textReaderXML.GetAttribute("CenterStart"), out i)) priorities.CenterStart = i;
                                // Offset is written to LineLabelPosition, not to the priorities
                                // object, and it uses the same dot-to-comma parsing as the scales.
                                if (double.TryParse(textReaderXML.GetAttribute("Offset").Replace('.', ','), out d))
                                    labelEngineLayerProperties.BasicOverposterLayerProperties.LineLabelPosition.Offset = d;
                            }
                            catch (Exception) { }
                        }
                        else if (textReaderXML.Name.ToLower() == "lineposition")
                        {
                            double d;
                            // LineOffset sits outside any inner try. A missing LineOffset
                            // attribute throws on Replace, and the outer catch then ends the whole
                            // label read.
                            if (double.TryParse(textReaderXML.GetAttribute("LineOffset").Replace('.', ','), out d))
                                labelEngineLayerProperties.BasicOverposterLayerProperties.LineOffset = d;
                            ILineLabelPosition linePos = labelEngineLayerProperties.BasicOverposterLayerProperties.LineLabelPosition;
                            if (textReaderXML.HasAttributes)
                            {
                                // Attribute names are compared exactly, including case, and names
                                // that are not recognized are skipped. Each flag that is absent
                                // keeps its current value, and each present one is true only when
                                // its value is "true" in any case.
                                while (textReaderXML.MoveToNextAttribute())
                                {
                                    if (textReaderXML.Name == "Above") linePos.Above = (textReaderXML.Value.ToLower() == "true");
                                    if (textReaderXML.Name == "AtEnd") linePos.AtEnd = (textReaderXML.Value.ToLower() == "true");
                                    if (textReaderXML.Name == "AtStart") linePos.AtStart = (textReaderXML.Value.ToLower() == "true");
                                    if (textReaderXML.Name == "Below") linePos.Below = (textReaderXML.Value.ToLower() == "true");
                                    if (textReaderXML.Name == "Horizontal") linePos.Horizontal = (textReaderXML.Value.ToLower() == "true");
                                    if (textReaderXML.Name == "InLine") linePos.InLine = (textReaderXML.Value.ToLower() == "true");
                                    if (textReaderXML.Name == "OnTop") linePos.OnTop = (textReaderXML.Value.ToLower() == "true");
                                    if (textReaderXML.Name == "Left") linePos.Left = (textReaderXML.Value.ToLower() == "true");
                                    if (textReaderXML.Name == "Parallel") linePos.Parallel = (textReaderXML.Value.ToLower() == "true");
                                    if (textReaderXML.Name == "Perpendicular") linePos.Perpendicular = (textReaderXML.Value.ToLower() == "true");
                                    if (textReaderXML.Name == "ProduceCurvedLabels") linePos.ProduceCurvedLabels = (textReaderXML.Value.ToLower() == "true");
                                    if (textReaderXML.Name == "Right") linePos.Right = (textReaderXML.Value.ToLower() == "true");
                                }
                                // Returns the reader from the last attribute to the element
                                // itself, so the next Read() continues from the element and the
                                // Name checks above see element names again.
                                textReaderXML.MoveToElement();
                            }
                        }
                        else if (textReaderXML.Name.ToLower() == "placement")
                        {
                            // Chooses the point placement method. A missing or unknown value sets
                            // nothing.
                            string s = textReaderXML.GetAttribute("Method");
                            if (s == "esriAroundPoint")
                            {
                                labelEngineLayerProperties.BasicOverposterLayerProperties.PointPlacementMethod = esriOverposterPointPlacementMethod.esriAroundPoint;
                                try
                                {
                                    int i;
                                    // Used only with esriAroundPoint. Each position that does not
                                    // parse keeps its current priority.
                                    IPointPlacementPriorities priorities = labelEngineLayerProperties.BasicOverposterLayerProperties.PointPlacementPriorities;
                                    if (int.TryParse(textReaderXML.GetAttribute("AboveCenter"), out i)) priorities.AboveCenter = i;
                                    if (int.TryParse(textReaderXML.GetAttribute("AboveLeft"), out i)) priorities.AboveLeft = i;
                                    if (int.TryParse(textReaderXML.GetAttribute("AboveRight"), out i)) priorities.AboveRight = i;
                                    if (int.TryParse(textReaderXML.GetAttribute("BelowCenter"), out i)) priorities.BelowCenter = i;
                                    if (int.TryParse(textReaderXML.GetAttribute("BelowLeft"), out i)) priorities.BelowLeft = i;
                                    if (int.TryParse(textReaderXML.GetAttribute("BelowRight"), out i)) priorities.BelowRight = i;
                                    if (int.TryParse(textReaderXML.GetAttribute("CenterLeft"), out i)) priorities.CenterLeft = i;
                                    if (int.TryParse(textReaderXML.GetAttribute("CenterRight"), out i)) priorities.CenterRight = i;
                                }
                                catch (Exception) { }
                            }
                            else if (s == "esriOnTopPoint")
                            {
                                labelEngineLayerProperties.BasicOverposterLayerProperties.PointPlacementMethod = esriOverposterPointPlacementMethod.esriOnTopPoint;
                            }
                            else if (s == "esriSpecifiedAngles")
                            {
                                labelEngineLayerProperties.BasicOverposterLayerProperties.PointPlacementMethod = esriOverposterPointPlacementMethod.esriSpecifiedAngles;
                                try
                                {
                                    // The angles are '|'-separated. For example "0|90|x" gives {0,
                                    // 90, 0}, because an entry that does not parse stays at the
                                    // array default of 0. An empty string leaves the angles
                                    // unchanged. A missing attribute throws on Split and is
                                    // caught, with the method already set.
                                    string s1 = textReaderXML.GetAttribute("RotationAngles");
                                    if (s1 != "")
                                    {
                                        string[] strAngles = s1.Split(new Char[] { '|' });
                                        double[] angles = new double[strAngles.Length];
                                        for (int i = 0; i < strAngles.Length; i++)
                                        {
                                            double d;
                                            if (double.TryParse(strAngles[i].Replace('.', ','), out d))
                                                angles[i] = d;
                                        }
                                        (labelEngineLayerProperties.BasicOverposterLayerProperties as IBasicOverposterLayerProperties4).PointPlacementAngles = angles;
                                    }
                                }
                                catch (Exception) { }
                            }
                            else if (s == "esriRotationField")
                            {
                                labelEngineLayerProperties.BasicOverposterLayerProperties.PointPlacementMethod = esriOverposterPointPlacementMethod.esriRotationField;
                                // The type check guards the casts below. An unknown RotationType
                                // keeps the current type, and a missing PerpendicularToAngle
                                // attribute throws after the type and field are already set, which
                                // is then ignored.
                                if (labelEngineLayerProperties.BasicOverposterLayerProperties is IBasicOverposterLayerProperties4)
                                {
                                    try
                                    {
                                        string s1 = textReaderXML.GetAttribute("RotationType");
                                        if (s1 == "esriRotateLabelGeographic") (labelEngineLayerProperties.BasicOverposterLayerProperties as IBasicOverposterLayerProperties4).RotationType = esriLabelRotationType.esriRotateLabelGeographic;
                                        else if (s1 == "esriRotateLabelArithmetic") (labelEngineLayerProperties.BasicOverposterLayerProperties as IBasicOverposterLayerProperties4).RotationType = esriLabelRotationType.esriRotateLabelArithmetic;
                                        else if (s1 == "esriRotateLabelAV3") (labelEngineLayerProperties.BasicOverposterLayerProperties as IBasicOverposterLayerProperties4).RotationType = esriLabelRotationType.esriRotateLabelAV3;
                                        else if (s1 == "esriRotateLabelRadians") (labelEngineLayerProperties.BasicOverposterLayerProperties as IBasicOverposterLayerProperties4).RotationType = esriLabelRotationType.esriRotateLabelRadians;
                                        (labelEngineLayerProperties.BasicOverposterLayerProperties as IBasicOverposterLayerProperties4).RotationField = textReaderXML.GetAttribute("RotationField");
                                        (labelEngineLayerProperties.BasicOverposterLayerProperties as IBasicOverposterLayerProperties4).PerpendicularToAngle = (textReaderXML.GetAttribute("PerpendicularToAngle").ToLower() == "true");
                                    }
                                    catch (Exception) { }
                                }
                            }
                        }
                    }
                    else if (nType == System.Xml.XmlNodeType.EndElement)
                    {
                        // The end of the autolabel block ends the read.
                        if (textReaderXML.Name.ToLower() == "autolabel")
                        {
                            break;
                        }
                        else if (textReaderXML.Name.ToLower() == "autolabelclass")
                        {
                            // A class is added only when its end tag is reached and the layer
                            // supplied an annotation collection. A class whose setup threw never
                            // gets here, because the exception ends the loop.
                            if (layerLabelsAnnoProp != null && labelEngineLayerProperties != null) layerLabelsAnnoProp.Add(labelEngineLayerProperties as IAnnotateLayerProperties);
                        }
                    }
                }
            }
            catch (Exception) { }
            return;
        }

        /// <summary>
        /// Builds a text symbol from the children of the element the reader is on, and reads until
        /// the end tag with that element's name or a TextSymbol end tag. A symbol is always
        /// returned, even when an exception stopped the reading part way through.
        /// </summary>
        private static ITextSymbol ReadTextSymbol(XmlTextReader textReaderXML)
        {
            // The casts below to ISimpleTextSymbol, IMask and IFormattedTextSymbol all rely on
            // this concrete class.
            ITextSymbol textSymbol = new TextSymbolClass();
            try
            {
                int i;
                double d;
                // Remembered so that the loop stops at this element's own end tag and leaves the
                // reader on it.
                string startName = textReaderXML.Name;
                while ((textReaderXML.Read()))
                {
                    System.Xml.XmlNodeType nType = textReaderXML.NodeType;
                    if (nType == System.Xml.XmlNodeType.Element)
                    {
                        // These element names are compared with exact case, while textfillsymbol
                        // and shadow below are lowercased first.
                        if (textReaderXML.Name == "Allgemein")
                        {
                            if (double.TryParse(textReaderXML.GetAttribute("Angle").Replace('.', ','), out d)) textSymbol.Angle = d;
                            IRgbColor rgbColor = new RgbColorClass();
                            rgbColor.UseWindowsDithering = true;
                            // RGBColor is a single integer. If it does not parse, the color keeps
                            // its default value.
                            if (int.TryParse(textReaderXML.GetAttribute("RGBColor"), out i)) rgbColor.RGB = i;
                            try
                            {
                                // A Transparency of exactly "0" marks the color as null, and any
                                // other value, or none, leaves the color drawn.
                                if (textReaderXML.GetAttribute("Transparency") == "0") rgbColor.NullColor = true;
                            }
                            catch (Exception) { }
                            textSymbol.Color = rgbColor;
                            // Size is set before the font so that font.Size below takes the same
                            // value. If it does not parse, the font gets the symbol's current
                            // size.
                            if (double.TryParse(textReaderXML.GetAttribute("Size").Replace('.', ','), out d)) textSymbol.Size = d;
                            try
                            {
                                if (double.TryParse(textReaderXML.GetAttribute("XOffset").Replace('.', ','), out d)) (textSymbol as ISimpleTextSymbol).XOffset = d;
                                if (double.TryParse(textReaderXML.GetAttribute("YOffset").Replace('.', ','), out d)) (textSymbol as ISimpleTextSymbol).YOffset = d;
                            }
                            catch (Exception) { }
                            // A missing or unknown alignment keeps the symbol's current alignment.
                            // The vertical alignment below follows the same rule.
                            string s1 = textReaderXML.GetAttribute("HorizontalAlignment");
                            if (s1 == "esriTHACenter") textSymbol.HorizontalAlignment = esriTextHorizontalAlignment.esriTHACenter;
                            else if (s1 == "esriTHAFull") textSymbol.HorizontalAlignment = esriTextHorizontalAlignment.esriTHAFull;
                            else if (s1 == "esriTHALeft") textSymbol.HorizontalAlignment = esriTextHorizontalAlignment.esriTHALeft;
                            else if (s1 == "esriTHARight") textSymbol.HorizontalAlignment = esriTextHorizontalAlignment.esriTHARight;
                            s1 = textReaderXML.GetAttribute("VerticalAlignment");
                            if (s1 == "esriTVABaseline") textSymbol.VerticalAlignment = esriTextVerticalAlignment.esriTVABaseline;
                            else if (s1 == "esriTVABottom") textSymbol.VerticalAlignment = esriTextVerticalAlignment.esriTVABottom;
                            else if (s1 == "esriTVACenter") textSymbol.VerticalAlignment = esriTextVerticalAlignment.esriTVACenter;
                            else if (s1 == "esriTVATop") textSymbol.VerticalAlignment = esriTextVerticalAlignment.esriTVATop;
                            // The font is assigned only at the end. A missing Bold, Italic,
                            // Underline or Strikethrough attribute throws before that point, so
                            // none of the font settings, not even the name, are applied.
                            try
                            {
                                IFontDisp font = new StdFontClass() as IFontDisp;
                                font.Name = textReaderXML.GetAttribute("Font");
                                // IFontDisp.Size is a decimal, so the double symbol size is
                                // converted.
                                font.Size = (decimal)(textSymbol.Size);
                                font.Bold = (textReaderXML.GetAttribute("Bold").ToLower() == "true");
                                font.Italic = (textReaderXML.GetAttribute("Italic").ToLower() == "true");
                                font.Underline = (textReaderXML.GetAttribute("Underline").ToLower() == "true");
                                font.Strikethrough = (textReaderXML.GetAttribute("Strikethrough").ToLower() == "true");
                                textSymbol.Font = font;
                            }
                            catch (Exception) { }
                        }
                        else if (textReaderXML.Name == "Halo")
                        {
                            try
                            {
                                // MaskStyle is set only for esriMSHalo. CreateFillSymbol builds
                                // the mask fill from the reader at the Halo element.
                                if (textReaderXML.GetAttribute("Style") == "esriMSHalo") (textSymbol as IMask).MaskStyle = esriMaskStyle.esriMSHalo;
                                if (double.TryParse(textReaderXML.GetAttribute("Size").Replace('.', ','), out d)) (textSymbol as IMask).MaskSize = d;
                                (textSymbol as IMask).MaskSymbol = CreateFillSymbol(textReaderXML, true);
                            }
                            catch (Exception) { }
                        }
                        else if (textReaderXML.Name == "Formatted")
                        {
                            // Unlike the alignments, a missing or unknown Position or Case falls
                            // back to the normal value instead of keeping the current one.
                            IFormattedTextSymbol formattedtextSymbol = textSymbol as IFormattedTextSymbol;
                            if (double.TryParse(textReaderXML.GetAttribute("CharacterSpacing").Replace('.', ','), out d)) formattedtextSymbol.CharacterSpacing = d;
                            if (double.TryParse(textReaderXML.GetAttribute("Leading").Replace('.', ','), out d)) formattedtextSymbol.Leading = d;
                            if (double.TryParse(textReaderXML.GetAttribute("CharacterWidth").Replace('.', ','), out d)) formattedtextSymbol.CharacterWidth = d;
                            if (double.TryParse(textReaderXML.GetAttribute("WordSpacing").Replace('.', ','), out d)) formattedtextSymbol.WordSpacing = d;
                            string s1 = textReaderXML.GetAttribute("Position");
                            if (s1 == "esriTPSuperscript") formattedtextSymbol.Position = esriTextPosition.esriTPSuperscript;
                            else if (s1 == "esriTPSubscript") formattedtextSymbol.Position = esriTextPosition.esriTPSubscript;
                            else formattedtextSymbol.Position = esriTextPosition.esriTPNormal;
                            s1 = textReaderXML.GetAttribute("Case");
                            if (s1 == "esriTCSmallCaps") formattedtextSymbol.Case = esriTextCase.esriTCSmallCaps;
                            else if (s1 == "esriTCLowercase") formattedtextSymbol.Case = esriTextCase.esriTCLowercase;
                            else if (s1 == "esriTCAllCaps") formattedtextSymbol.Case = esriTextCase.esriTCAllCaps;
                            else formattedtextSymbol.Case = esriTextCase.esriTCNormal;
                        }
                        else if (textReaderXML.Name.ToLower() == "textfillsymbol")
                        {
                            (textSymbol as IFormattedTextSymbol).FillSymbol = CreateFillSymbol(textReaderXML, true);
                        }
                        else if (textReaderXML.Name.ToLower() == "shadow")
                        {
                            // The shadow color uses the same RGBColor and Transparency "0" rules
                            // as the main color.
                            IFormattedTextSymbol formattedtextSymbol = textSymbol as IFormattedTextSymbol;
                            IRgbColor rgbColor = new RgbColorClass();
                            rgbColor.UseWindowsDithering = true;
                            if (int.TryParse(textReaderXML.GetAttribute("RGBColor"), out i)) rgbColor.RGB = i;
                            try
                            {
                                if (textReaderXML.GetAttribute("Transparency") == "0") rgbColor.NullColor = true;
                            }
                            catch (Exception) { }
                            formattedtextSymbol.ShadowColor = rgbColor;
                            if (double.TryParse(textReaderXML.GetAttribute("XOffset").Replace('.', ','), out d)) formattedtextSymbol.ShadowXOffset = d;
                            if (double.TryParse(textReaderXML.GetAttribute("YOffset").Replace('.', ','), out d)) formattedtextSymbol.ShadowYOffset = d;
                        }
                    }
                    else if (nType == System.Xml.XmlNodeType.EndElement)
                    {
                        // Stops on either end tag and leaves the reader on it.
                        if (textReaderXML.Name == startName || textReaderXML.Name == "TextSymbol")
                        {
                            break;
                        }
                    }
                }
            }
            catch (Exception) { }
            return textSymbol;
        }

        /// <summary>
        /// Fills the layer's existing SelectionProps; it does not create them. Reading stops at a
        /// classification start tag, the selectionproperties end tag or an empty
        /// selectionproperties element. Any exception, such as a missing Selectable or
        /// StandardColor attribute, ends the read silently.
        /// </summary>
        private static void ReadSelectionProperties(XmlTextReader textReaderXML, TbPlusLayer aktLayer)
        {
            // SelectionProps must already exist, or nothing is read.
            if (aktLayer == null || aktLayer.SelectionProps == null) return;
            try
            {
                while ((textReaderXML.Read()))
                {
                    System.Xml.XmlNodeType nType = textReaderXML.NodeType;
                    if (nType == System.Xml.XmlNodeType.Element)
                    {
                        if (textReaderXML.Name.ToLower() == "classification")
                        {
                            break;
                        }
                        else if (textReaderXML.Name.ToLower() == "selectionproperties")
                        {
                            aktLayer.SelectionProps.IsSelectable = (textReaderXML.GetAttribute("Selectable").ToLower() == "true");
                            aktLayer.SelectionProps.UseStdCol = (textReaderXML.GetAttribute("StandardColor").ToLower() == "true");
                            // An empty selectionproperties element has no children and no end tag,
                            // so the loop must stop here.
                            if (textReaderXML.IsEmptyElement) break;
                        }
                        else if (textReaderXML.Name.ToLower() == "selectioncolor")
                        {
                            int i;
                            byte b;
                            IRgbColor rgbColor = new RgbColorClass();
                            rgbColor.UseWindowsDithering = true;
                            if (int.TryParse(textReaderXML.GetAttribute("RGBColor"), out i)) rgbColor.RGB = i;
                            // Transparency must fit a byte, from 0 to 255. "300" does not parse
                            // and keeps the default.
                            if (byte.TryParse(textReaderXML.GetAttribute("Transparency"), out b)) rgbColor.Transparency = b;
                            aktLayer.SelectionProps.SelColor = rgbColor;
                        }
                        else if (textReaderXML.Name.ToLower() == "selsymbol")
                        {
                            // The symbolizer name passed to ReadClassSymbolsXML depends on
                            // GeometrieTyp. For any other type SelSymbol stays unchanged, but
                            // UseSelSymbol is still set to true.
                            if (aktLayer.GeometrieTyp == "generic:point") aktLayer.SelectionProps.SelSymbol = ReadClassSymbolsXML("PointSymbolizer", textReaderXML, null);
                            else if (aktLayer.GeometrieTyp == "generic:line") aktLayer.SelectionProps.SelSymbol = ReadClassSymbolsXML("LineSymbolizer", textReaderXML, null);
                            else if (aktLayer.GeometrieTyp == "generic:polygon") aktLayer.SelectionProps.SelSymbol = ReadClassSymbolsXML("PolygonSymbolizer", textReaderXML, null);
                            aktLayer.SelectionProps.UseSelSymbol = true;
                        }
                        else if (textReaderXML.Name.ToLower() == "bufferdistance")
                        {
                            double d;
                            // The element's text comes from GetValue and is parsed with the same
                            // dot-to-comma rule as the attributes.
                            if (double.TryParse(GetValue(textReaderXML).Replace('.', ','), out d))
                                aktLayer.SelectionProps.BufferDistance = d;
                        }
                    }
                    else if (nType == System.Xml.XmlNodeType.EndElement)
                    {
                        if (textReaderXML.Name.ToLower() == "selectionproperties")
                        {
                            break;
                        }
                    }
                }
            }
            catch (Exception) { }
            return;
        }

        /// <summary>
        /// Fills tbLayer from a named layer file and returns true only when an exception stopped
        /// the read. A null reader or layer returns false without reading anything. Reading ends at
        /// a gis start tag, the namedlayer end tag or the end of input. fi gives the path used to
        /// find the matching .sld file and the path used in the log message.
        /// </summary>
        internal static bool ReadNamedLayerXML(XmlTextReader textReader, ref TbPlusLayer tbLayer, FileInfo fi)
        {
            
            // True only after an exception; the false result does not mean any element was found.
            bool Error = false;
            if (textReader == null || tbLayer == null)
                return Error;

            try
            {
                while ((textReader.Read()))
                {
                    System.Xml.XmlNodeType nType = textReader.NodeType;
                    if (nType == System.Xml.XmlNodeType.Element)
                    {
                        //tbPlusLayer
                        if (textReader.Name.ToLower() == "name" && tbLayer != null)
                        {
                            // The name must come before the source element, because that branch
                            // passes tbLayer.LayerName to GetGeomTypeFromSLD.
                            tbLayer.LayerName = GetValue(textReader).Trim();
                        }
                        
                        else if (textReader.Name.ToLower() == "title" && tbLayer != null)
                        {
                            tbLayer.Title = GetValue(textReader).Trim();
                        }
                            
                        else if (textReader.Name.ToLower() == "active" && tbLayer != null)
                        {
                            // The text is trimmed and compared without case. Anything other than
                            // "true" gives false, and the same holds for Visible below.
                            tbLayer.Active = (GetValue(textReader).Trim().ToLower() == "true");
                        }

                        else if (textReader.Name.ToLower() == "visible" && tbLayer != null)
                        {
                            tbLayer.Visible = (GetValue(textReader).Trim().ToLower() == "true");
                        }

                        //tbPlusLayer-IEnvelope
                        else if (textReader.Name.ToLower() == "extent")
                        {
                            int i;
                            // A missing or non-integer EPSG skips to the next node and leaves the
                            // extent's spatial reference as it was.
                            if (!int.TryParse(textReader.GetAttribute("EPSG"), out i)) continue;
                            ISpatialReferenceFactory spRefFact = new SpatialReferenceEnvironmentClass();
                            try
                            {
                                // A code the factory cannot turn into a projected system throws.
                                // That exception is ignored, and the spatial reference stays
                                // unchanged.
                                IProjectedCoordinateSystem PCSys = spRefFact.CreateProjectedCoordinateSystem(i);
                                tbLayer.Extent.SpatialReference = PCSys;
                            }
                            catch (Exception) { }
                        }

                        else if (textReader.Name.ToLower() == "lowerleft")
                        {
                            double dX, dY;
                            // Both values must parse, or the element is skipped. A missing
                            // attribute throws on Replace instead, and the outer catch then ends
                            // the read with Error set. UpperRight below follows the same rule.
                            if (!(double.TryParse(textReader.GetAttribute("Ymin").Replace('.', ','), out dY) && double.TryParse(textReader.GetAttribute("Xmin").Replace('.', ','), out dX))) continue;
                            tbLayer.Extent.LowerLeft.PutCoords(dX, dY);
                        }
                        else if (textReader.Name.ToLower() == "upperright" && tbLayer != null)
                        {
                            double dX, dY;
                            if (!(double.TryParse(textReader.GetAttribute("Ymax").Replace('.', ','), out dY) && double.TryParse(textReader.GetAttribute("Xmax").Replace('.', ','), out dX))) continue;
                            tbLayer.Extent.UpperRight.PutCoords(dX, dY);
                        }

                        //tbPlusLayer-LayerDef
                        else if (textReader.Name.ToLower() == "source" && tbLayer != null)
                        {
                            // Layer Geom-Typ holen aus sld - da Geom-Typ nicht aus NamedLayerDatei kommt
                            tbLayer.GeometrieTyp = ArcGISFunc.GetGeomTypeFromSLD(Path.ChangeExtension(fi.FullName, ".sld"), tbLayer.LayerName);
                            LayerSource layerSrc = null;
                            // ReadDataSourceXML fills layerSrc through the ref parameter, and the
                            // result is stored on the layer even if it stays null.
                            ArcGISFunc.ReadDataSourceXML(textReader, ref layerSrc);
                            tbLayer.lyrSrc = layerSrc;
                        }
                        else if (textReader.Name.ToLower() == "relationship" && tbLayer != null)
                        {
                            RelationShip relShip = null;
                            ArcGISFunc.ReadRelationShipXML(textReader, ref relShip);
                            tbLayer.RelShip = relShip;
                        }

                        else if (textReader.Name.ToLower() == "field" && tbLayer != null)
                        {
                            // The dictionary is created at the first field element.
                            if (tbLayer.FieldDefs == null)
                                tbLayer.FieldDefs = new Dictionary<string, FieldDef>();
                            try
                            {
                                string Name = textReader.GetAttribute("Name");
                                FieldDef fDef = new FieldDef();
                                // A missing Visible attribute throws before the add, so that field
                                // is skipped and reading continues. A field without a Name makes
                                // ContainsKey throw and is skipped the same way.
                                fDef.Visible = (textReader.GetAttribute("Visible").ToLower() == "true");
                                fDef.Type = textReader.GetAttribute("Type");
                                fDef.Alias = textReader.GetAttribute("Alias");
                                // When a field name repeats, the later definition replaces the
                                // earlier one.
                                if (!tbLayer.FieldDefs.ContainsKey(Name))
                                {
                                    tbLayer.FieldDefs.Add(Name, fDef);
                                }
                                else
                                {
                                    tbLayer.FieldDefs[Name] = fDef;
                                }
                            }
                            catch (Exception) { }
                        }

                        else if (textReader.Name.ToLower() == "annotation" && tbLayer != null)
                        {
                            // The document only serves to create the node. The node is stored on
                            // the layer without being attached to the document.
                            XmlDocument doc = new XmlDocument();
                            // ReadNode consumes the whole annotation subtree, so its child elements are
                            // never matched by the branches above. The subtree reader leaves this reader
                            // on the annotation's end tag, so the next Read() reaches the element after it.
                            tbLayer.xmlANNOTATION = doc.ReadNode(textReader.ReadSubtree());
                        }

                        else if (textReader.Name.ToLower() == "gis")
                        {
                            // A gis start tag ends the read and leaves the reader on it.
                            break;
                        }
                    }
                    else if (nType == System.Xml.XmlNodeType.EndElement)
                    {
                        // The namedlayer end tag ends the read.
                        if (textReader.Name.ToLower() == "namedlayer")
                        {
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Fields already read stay on tbLayer. The log entry holds the stack trace, the
                // file path and the reader's line and column when a logger is configured.
                Error = true;
                if (DockableWindow1Command.config.Logger != null)
                    DockableWindow1Command.config.Logger.AppendLogMessage(ex.StackTrace + "\r\nDatei: " + fi.FullName + "\r\nZeile: " + 
                        textReader.LineNumber.ToString() + " Spalte:" + textReader.LinePosition.ToString() + "\r\n\r\n");
            }
            return Error;
        }
    }
}
