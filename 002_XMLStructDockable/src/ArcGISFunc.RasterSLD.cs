/*
 * Translates an ArcGIS raster layer's renderer into SLD-style Rule elements appended to a
 * FeatureTypeStyle node, and serializes a marker symbol into an XML description node.
 * WriteRasterTags picks a branch by renderer type (RGB channels, stretched color ramp, classified
 * color ramp, unique values or other class-info renderers). Where it needs them, it reads the
 * first band's histogram and colormap and emits channel mappings, a Categorize color map of
 * Value/Threshold pairs, or one filtered rule per class. Each rule carries the layer's scale
 * limits, and the histogram-driven paths write only pixel values that actually occur.
 * WriteXML_Point hands each marker layer to WriteXML_SLayerPoint and any mask to WriteXML_Polygon,
 * and it returns its node even when building it fails partway.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.DataSourcesRaster;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geodatabase;

namespace XMLStructDockable {
  static partial class ArcGISFunc
  {
    /// <summary>
    /// Hängt an den übergebenen XML-Node die Deskriptoren aus dem Layer an
    /// </summary>
    /// <param name="sldXML">XML-Dokument, in den Deskriptoren geschrieben werden soll</param>
    /// <param name="sldFeatureTypeStyle">XML-Node, an den Deskriptoren angehängt werden sollen</param>
    /// <param name="iLayer">Rasterlayer, aus dem Deskriptoren geschrieben werden sollen</param>
    private static void WriteRasterTags(XmlDocument sldXML, XmlNode sldFeatureTypeStyle, ILayer iLayer) {
      // Any exception not caught by an inner handler lands in the message box at the end; rules
      // already appended to sldFeatureTypeStyle stay in place.
      try {
        // Only raster layers and raster catalog layers supply a renderer; for any other layer it
        // stays null and the method returns without writing anything.
        IRasterRenderer iRasterRenderer = null;
        if (iLayer is IRasterLayer) {
          iRasterRenderer = (iLayer as IRasterLayer).Renderer;
        } else if (iLayer is IRasterCatalogLayer) {
          iRasterRenderer = (iLayer as IRasterCatalogLayer).Renderer;
        }
        if (iRasterRenderer == null) {
          return;
        }
        // RGB: one rule whose RasterSymbolizer holds a ChannelSelection with a channel element for
        // each band the renderer uses.
        if (iRasterRenderer is IRasterRGBRenderer) {
          XmlNode sldRule = sldXML.CreateElement("Rule");
          sldRule.AppendChild(XMLUtils.CreateTextNode(sldXML, "Name", ""));
          // MinScaleDenominator comes from MaximumScale and MaxScaleDenominator from MinimumScale,
          // because in ArcObjects the maximum scale is the zoomed-in limit with the smaller
          // denominator; every rule below repeats this pairing.
          sldRule.AppendChild(XMLUtils.CreateTextNode(sldXML, "MinScaleDenominator", iLayer.MaximumScale.ToString()));
          sldRule.AppendChild(XMLUtils.CreateTextNode(sldXML, "MaxScaleDenominator", iLayer.MinimumScale.ToString()));
          sldRule.AppendChild(XMLUtils.CreateTextNode(sldXML, "Title", ""));
          // AppendChild returns the appended node, so the chain nests ChannelSelection inside
          // RasterSymbolizer and keeps the innermost node for the channels.
          XmlNode sldChannelSelection = sldRule.
            AppendChild(XMLUtils.CreateTextNode(sldXML, "RasterSymbolizer", "")).
            AppendChild(XMLUtils.CreateTextNode(sldXML, "ChannelSelection", ""));
          // A band the renderer does not use gets no channel element at all; SourceChannelName is
          // the renderer's band index as text.
          if ((iRasterRenderer as IRasterRGBRenderer).UseRedBand) {
            sldChannelSelection.
              AppendChild(XMLUtils.CreateTextNode(sldXML, "RedChannel", "")).
              AppendChild(XMLUtils.CreateTextNode(sldXML, "SourceChannelName", (iRasterRenderer as IRasterRGBRenderer).RedBandIndex.ToString()));
          }
          if ((iRasterRenderer as IRasterRGBRenderer).UseGreenBand) {
            sldChannelSelection.
              AppendChild(XMLUtils.CreateTextNode(sldXML, "GreenChannel", "")).
              AppendChild(XMLUtils.CreateTextNode(sldXML, "SourceChannelName", (iRasterRenderer as IRasterRGBRenderer).GreenBandIndex.ToString()));
          }
          if ((iRasterRenderer as IRasterRGBRenderer).UseBlueBand) {
            sldChannelSelection.
              AppendChild(XMLUtils.CreateTextNode(sldXML, "BlueChannel", "")).
              AppendChild(XMLUtils.CreateTextNode(sldXML, "SourceChannelName", (iRasterRenderer as IRasterRGBRenderer).BlueBandIndex.ToString()));
          }
          sldFeatureTypeStyle.AppendChild(sldRule);
        } else if (iRasterRenderer is IRasterStretchColorRampRenderer) {
          // Stretched ramp: one Categorize color map with a Value/Threshold pair for each
          // populated histogram slot, colored from the ramp.
          IColorRamp iColorRamp = (iRasterRenderer as IRasterStretchColorRampRenderer).ColorRamp;
          // -1 means "no background value"; every class with pixels is then written.
          double backgroundValue = -1;
          if (iRasterRenderer is IRasterStretch2) {
            if ((iRasterRenderer as IRasterStretch2).Background) {
              // Only a renderer that also implements IRasterStretch2 with Background set supplies
              // a value; a negative background value acts like none, since the test below requires
              // >= 0.
              backgroundValue = Convert.ToDouble((iRasterRenderer as IRasterStretch2).BackgroundValue);
            }
          }
          IRasterDataset iRasterDataset = null;
          // For a catalog the dataset is the one the catalog table yields for get_OID(0); a
          // failure on either path leaves it null, and the method returns without writing a rule.
          if (iLayer is IRasterCatalogLayer) {
            try {
              iRasterDataset = (iLayer as IRasterCatalogLayer).CatalogTable.
                get_RasterDataset((iLayer as IRasterCatalogLayer).CatalogTable.get_OID(0));
            } catch (Exception) {
            }
          } else {
            try {
              iRasterDataset = ((iLayer as IRasterLayer).Raster as IRaster2).RasterDataset;
            } catch (Exception) { }
          }
          if (iRasterDataset == null) {
            return;
          }
          int bands = 0;
          try {
            // Only the first band is examined; its statistics and histogram are computed before
            // the histogram is read.
            IRasterBand iRasterBand = (iRasterDataset as IRasterBandCollection).Bands.Next();
            bands = (iRasterDataset as IRasterBandCollection).Count;
            iRasterBand.ComputeStatsAndHist();
            IRasterHistogram iRasterHistogram = iRasterBand.Histogram;
            bool colormapExisting;
            iRasterBand.HasColormap(out colormapExisting);
            int colormapSize = 0;
            // colormapSize is how many pixel values get tested. A colormap with double-array
            // Colors gives its length minus one (a 16-entry map gives 15), and any other array
            // type leaves 0, so no pairs are written. Without a colormap, one band gives 1 and
            // several bands give 255.
            if (colormapExisting) {
              if (iRasterBand.Colormap.Colors is double[]) {
                colormapSize = (iRasterBand.Colormap.Colors as double[]).Length - 1;
              }
            } else {
              if (bands == 1) {
                colormapSize = 1;
              } else {
                colormapSize = 255;
              }
            }
            XmlNode sldRule = sldXML.CreateElement("Rule");
            sldRule.AppendChild(XMLUtils.CreateTextNode(sldXML, "Name", ""));
            sldRule.AppendChild(XMLUtils.CreateTextNode(sldXML, "MinScaleDenominator", iLayer.MaximumScale.ToString()));
            sldRule.AppendChild(XMLUtils.CreateTextNode(sldXML, "MaxScaleDenominator", iLayer.MinimumScale.ToString()));
            sldRule.AppendChild(XMLUtils.CreateTextNode(sldXML, "Title", ""));
            XmlNode sldCategorize = sldRule.
              AppendChild(XMLUtils.CreateTextNode(sldXML, "RasterSymbolizer", "")).
              AppendChild(XMLUtils.CreateTextNode(sldXML, "ColorMap", "")).
              AppendChild(XMLUtils.CreateTextNode(sldXML, "Categorize", ""));
            sldCategorize.AppendChild(XMLUtils.CreateTextNode(sldXML, "LookupValue", "Rasterdata"));
            // Maps pixel value i to a histogram and ramp index: with size 1 only i = 0 runs and
            // reads index 0; with size 15 the values spread over 256 slots, e.g. i = 3 reads slot
            // 51; otherwise the index is i itself.
            for (int i = 0; i < colormapSize; i++) {
              int histindex;
              switch (colormapSize) {
                case 1:
                  histindex = i * 255;
                  break;
                case 15:
                  histindex = i * 17;
                  break;
                default:
                  histindex = i;
                  break;
              }
              // Values with no pixels are skipped. Any exception here, such as a ramp with fewer
              // colors than histindex needs, is caught below and the rule is then never attached.
              if ((iRasterHistogram.Counts as double[])[histindex] > 0) {
                IColor iColor = iColorRamp.get_Color(histindex);
                iColor.UseWindowsDithering = true;
                bool show = true;
                // The background is compared with the pixel value i, not the histogram index; a
                // match drops that pair from the map.
                if (backgroundValue >= 0) {
                  show = true;
                  if (Utils.IntEqualsDouble(i, backgroundValue)) {
                    show = false;
                  }
                }
                if (show) {
                  sldCategorize.AppendChild(XMLUtils.CreateTextNode(sldXML, "Value", RGBColor2Hex(iColor.RGB)));
                  sldCategorize.AppendChild(XMLUtils.CreateTextNode(sldXML, "Threshold", i.ToString()));
                }
              }
            }
            sldFeatureTypeStyle.AppendChild(sldRule);
          } catch (Exception) {
          }
        } else if (iRasterRenderer is IRasterClassifyColorRampRenderer) {
          // Classified ramp: first collects each class's fill color by class index; a class whose
          // symbol is not a fill symbol gets no entry.
          ISymbol iSymbol;
          IColor iColor = null;
          Dictionary<int, IColor> dictIColor = new Dictionary<int, IColor>();
          for (int j = 0; j < (iRasterRenderer as IRasterClassifyColorRampRenderer).ClassCount; j++) {
            iSymbol = (iRasterRenderer as IRasterClassifyColorRampRenderer).get_Symbol(j);
            if (iSymbol is IFillSymbol) {
              iColor = (iSymbol as IFillSymbol).Color;
              iColor.UseWindowsDithering = true;
              dictIColor.Add(j, iColor);
            }
          }
          IRaster iRaster = null;
          // A catalog supplies a default raster created from the dataset at get_OID(0); a failure
          // leaves iRaster null and ends the method with no output.
          if (iLayer is IRasterCatalogLayer) {
            try {
              iRaster = (iLayer as IRasterCatalogLayer).CatalogTable.
                get_RasterDataset((iLayer as IRasterCatalogLayer).CatalogTable.get_OID(0)).CreateDefaultRaster();
            } catch (Exception) {
            }
          } else {
            try {
              iRaster = (iLayer as IRasterLayer).Raster;
            } catch (Exception) { }
          }
          if (iRaster == null) {
            return;
          }
          try {
            // Only the first band's histogram and colormap are used.
            IRasterBand iRasterBand = (iRaster as IRasterBandCollection).Bands.Next();
            iRasterBand.ComputeStatsAndHist();
            IRasterHistogram iRasterHistogram = iRasterBand.Histogram;
            // Without a colormap each class becomes its own rule with a PIXEL range filter; with
            // one, a single Categorize map is built from the histogram.
            if (iRasterBand.Colormap == null) {
              for (int i = 0; i < (iRasterRenderer as IRasterClassifyColorRampRenderer).ClassCount; i++) {
                iSymbol = (iRasterRenderer as IRasterClassifyColorRampRenderer).get_Symbol(i);
                if (iSymbol is IFillSymbol) {
                  iColor = (iSymbol as IFillSymbol).Color;
                  iColor.UseWindowsDithering = true;
                }
                XmlNode sldRule = sldXML.CreateElement("Rule");
                // Name takes the class description and Title its label.
                sldRule.AppendChild(XMLUtils.CreateTextNode(sldXML, "Name",
                  (iRasterRenderer as IRasterClassifyColorRampRenderer).get_Description(i)));
                sldRule.AppendChild(XMLUtils.CreateTextNode(sldXML, "MinScaleDenominator", iLayer.MaximumScale.ToString()));
                sldRule.AppendChild(XMLUtils.CreateTextNode(sldXML, "MaxScaleDenominator", iLayer.MinimumScale.ToString()));
                sldRule.AppendChild(XMLUtils.CreateTextNode(sldXML, "Title",
                  (iRasterRenderer as IRasterClassifyColorRampRenderer).get_Label(i)));
                // The filter reads break i <= PIXEL < break i + 1. Commas are replaced by dots so
                // a culture that formats decimals with a comma still writes e.g. "12.5" instead of
                // "12,5".
                XmlNode sldFilter = sldXML.CreateElement("ogc:Filter", XMLUtils.ogcNamespaceUri);
                XmlNode sldAnd = sldXML.CreateElement("ogc:And", XMLUtils.ogcNamespaceUri);
                XmlNode PropertyIsGreaterThanOrEqualTo = sldXML.CreateElement("ogc:PropertyIsGreaterThanOrEqualTo",
                  XMLUtils.ogcNamespaceUri);
                PropertyIsGreaterThanOrEqualTo.
                  AppendChild(XMLUtils.CreateTextNode(sldXML, "ogc:PropertyName", "PIXEL"));
                PropertyIsGreaterThanOrEqualTo.
                  AppendChild(XMLUtils.CreateTextNode(sldXML, "ogc:Literal", (iRasterRenderer as
                  IRasterClassifyColorRampRenderer).get_Break(i).ToString().Replace(",", ".")));
                sldAnd.AppendChild(PropertyIsGreaterThanOrEqualTo);
                XmlNode sldPropertyIsLessThan = sldXML.CreateElement("ogc:PropertyIsLessThan",
                  XMLUtils.ogcNamespaceUri);
                sldPropertyIsLessThan.AppendChild(XMLUtils.CreateTextNode(sldXML, "ogc:PropertyName", "PIXEL"));
                // Break i + 1 is the class's upper bound (there are ClassCount + 1 breaks). Should
                // the call throw, the upper bound stays without a Literal, leaving that range open
                // at the top.
                try {
                  sldPropertyIsLessThan.
                    AppendChild(XMLUtils.CreateTextNode(sldXML, "ogc:Literal", (iRasterRenderer as
                    IRasterClassifyColorRampRenderer).get_Break(i + 1).ToString().Replace(",", ".")));
                } catch (Exception) {
                }
                sldAnd.AppendChild(sldPropertyIsLessThan);
                sldFilter.AppendChild(sldAnd);
                sldRule.AppendChild(sldFilter);
                XmlNode cRasterSymbolizer = sldRule.AppendChild(XMLUtils.CreateTextNode(sldXML, "RasterSymbolizer", ""));
                cRasterSymbolizer.AppendChild(XMLUtils.CreateTextNode(sldXML, "Value", RGBColor2Hex(iColor.RGB)));
                // Opacity is 0 for a class whose color is the null color, 1.0 otherwise.
                cRasterSymbolizer.AppendChild(XMLUtils.CreateTextNode(sldXML, "Opacity", dictIColor[i].NullColor ? "0" : "1.0"));
                sldFeatureTypeStyle.AppendChild(sldRule);
              }
              // After all class rules, an ElseFilter rule catches pixels outside every class range
              // and gives them the NoData color at opacity 0, so they render transparent.
              XmlNode sldRuleElse = sldXML.CreateElement("Rule");
              sldRuleElse.AppendChild(XMLUtils.CreateTextNode(sldXML, "Name", ""));
              sldRuleElse.AppendChild(XMLUtils.CreateTextNode(sldXML, "MinScaleDenominator", iLayer.MaximumScale.ToString()));
              sldRuleElse.AppendChild(XMLUtils.CreateTextNode(sldXML, "MaxScaleDenominator", iLayer.MinimumScale.ToString()));
              sldRuleElse.AppendChild(XMLUtils.CreateTextNode(sldXML, "Title", ""));
              XmlNode sldElseFilter = sldXML.CreateElement("ElseFilter");
              sldRuleElse.AppendChild(sldElseFilter);
              XmlNode cRasterSymbolizerElse = sldRuleElse.AppendChild(XMLUtils.CreateTextNode(sldXML, "RasterSymbolizer", ""));
              cRasterSymbolizerElse.AppendChild(XMLUtils.CreateTextNode(sldXML, "Value",
                RGBColor2Hex((iRasterRenderer as IRasterDisplayProps).NoDataColor.RGB)));
              cRasterSymbolizerElse.AppendChild(XMLUtils.CreateTextNode(sldXML, "Opacity", "0"));
              sldFeatureTypeStyle.AppendChild(sldRuleElse);
            } else {
              // Only a colormap whose Colors are a double array is handled; otherwise nothing is
              // written for this renderer.
              if (iRasterBand.Colormap.Colors is double[]) {
                XmlNode sldRule = sldXML.CreateElement("Rule");
                sldRule.AppendChild(XMLUtils.CreateTextNode(sldXML, "Name", ""));
                sldRule.AppendChild(XMLUtils.CreateTextNode(sldXML, "MinScaleDenominator", iLayer.MaximumScale.ToString()));
                sldRule.AppendChild(XMLUtils.CreateTextNode(sldXML, "MaxScaleDenominator", iLayer.MinimumScale.ToString()));
                sldRule.AppendChild(XMLUtils.CreateTextNode(sldXML, "Title", ""));
                XmlNode sldCategorize = sldRule.
                  AppendChild(XMLUtils.CreateTextNode(sldXML, "RasterSymbolizer", "")).
                  AppendChild(XMLUtils.CreateTextNode(sldXML, "ColorMap", "")).
                  AppendChild(XMLUtils.CreateTextNode(sldXML, "Categorize", ""));
                // MapSize is the number of colormap entries.
                int MapSize = (iRasterBand.Colormap.Colors as double[]).GetUpperBound(0) + 1;
                double[] histogramCounts = (iRasterHistogram.Counts as double[]);
                // ClassCount classes lie between ClassCount + 1 breaks.
                double[] Grenzen = new double[(iRasterRenderer as IRasterClassifyColorRampRenderer).ClassCount + 1];
                for (int i = 0; i <= (iRasterRenderer as IRasterClassifyColorRampRenderer).ClassCount; i++) {
                  Grenzen[i] = (iRasterRenderer as IRasterClassifyColorRampRenderer).get_Break(i);
                }
                int count;
                // A 16-entry colormap is treated as 4-bit data: values 0..14 are tested against
                // histogram slots i * 17 (e.g. 2 reads slot 34); any other size tests values
                // 0..254 directly.
                if (MapSize == 16) {
                  count = 15;
                } else {
                  count = 255;
                }
                sldCategorize.AppendChild(XMLUtils.CreateTextNode(sldXML, "LookupValue", "Rasterdata"));
                for (int i = 0; i < count; i++) {
                  if ((MapSize == 16 ? histogramCounts[i * 17] : histogramCounts[i]) > 0) {
                    // Class j lies between break j and break j + 1. The first class includes its
                    // lower break (>=); every later class excludes it (>), so a value on a shared
                    // break falls into the lower class only.
                    for (int j = 0; j < Grenzen.GetUpperBound(0); j++) {
                      // Example with breaks [0, 10, 20]: i = 10 falls into class 0, i = 15 into
                      // class 1, and i = 25 matches no class and gets no pair.
                      if (j == 0) {
                        if (i >= Grenzen[j] && i <= Grenzen[j + 1]) {
                          // A class with Transparency 0 is fully transparent and yields no pair,
                          // but break still ends the search so the value is not tested against
                          // later classes.
                          if (dictIColor[j].Transparency != 0) {
                            sldCategorize.AppendChild(XMLUtils.CreateTextNode(sldXML, "Value", RGBColor2Hex(dictIColor[j].RGB)));
                            sldCategorize.AppendChild(XMLUtils.CreateTextNode(sldXML, "Threshold", i.ToString()));
                          }
                          break;
                        }
                        // Skips the exclusive test below for the first class, whose inclusive test
                        // has already failed.
                        continue;
                      }
                      if (i > Grenzen[j] && i <= Grenzen[j + 1]) {
                        if (dictIColor[j].Transparency != 0) {
                          sldCategorize.AppendChild(XMLUtils.CreateTextNode(sldXML, "Value", RGBColor2Hex(dictIColor[j].RGB)));
                          sldCategorize.AppendChild(XMLUtils.CreateTextNode(sldXML, "Threshold", i.ToString()));
                        }
                        break;
                      }
                    }
                  }
                }
                sldFeatureTypeStyle.AppendChild(sldRule);
              }
            }
          } catch (Exception) {
          }
        } else if (iRasterRenderer is IRasterUniqueValueRenderer) {
          // Unique values: collects one color per pixel value, then writes them all as a single
          // Categorize map.
          IRasterUniqueValueRenderer uvRenderer = iRasterRenderer as IRasterUniqueValueRenderer;
          Dictionary<double, IColor> dictIColor = new Dictionary<double, IColor>();
          bool defaultSymbol = uvRenderer.UseDefaultSymbol;
          if (defaultSymbol) {
            IColor iColor = (uvRenderer.DefaultSymbol as IFillSymbol).Color;
            iColor.UseWindowsDithering = true;
            // A fully transparent default symbol counts as no default symbol.
            if (iColor.Transparency == 0) {
              defaultSymbol = false;
            } else {
              // The raster is needed only to seed the map with the default color; if it cannot be
              // obtained, the method returns and this layer gets no rule.
              IRaster iRaster = null;
              if (iLayer is IRasterCatalogLayer) {
                try {
                  iRaster = (iLayer as IRasterCatalogLayer).CatalogTable.
                    get_RasterDataset((iLayer as IRasterCatalogLayer).CatalogTable.get_OID(0)).CreateDefaultRaster();
                } catch (Exception) {
                }
              } else {
                try {
                  iRaster = (iLayer as IRasterLayer).Raster;
                } catch (Exception) { }
              }
              if (iRaster == null) {
                return;
              }
              int UVSize = 0;
              try {
                IRasterBand iRasterBand = (iRaster as IRasterBandCollection).Bands.Next();
                // Without a colormap the default color seeds no values.
                if (iRasterBand.Colormap != null) {
                  if (iRasterBand.Colormap.Colors is double[]) {
                    // UVSize is the colormap's upper bound, one less than its length, so 15 means
                    // a 16-entry map.
                    UVSize = (iRasterBand.Colormap.Colors as double[]).GetUpperBound(0);
                  } else if (iRasterBand.Colormap.Colors is Int32[]) {
                    UVSize = (iRasterBand.Colormap.Colors as Int32[]).GetUpperBound(0);
                  }
                  iRasterBand.ComputeStatsAndHist();
                  double[] countsHistogramm = (iRasterBand.Histogram.Counts as double[]);
                  for (int cHist = 0; cHist < countsHistogramm.Length; cHist++) {
                    if (countsHistogramm[cHist] > 0) {
                      // Each histogram slot with pixels is keyed by its pixel value and given the
                      // default color; for a 16-entry map the slot is divided by 17, e.g. slot 34
                      // becomes value 2.
                      if (UVSize == 15) {
                        dictIColor.Add(cHist / 17, iColor);
                      } else {
                        dictIColor.Add(cHist, iColor);
                      }
                    }
                  }
                }
              } catch (Exception) {
              }
            }
          }
          for (int i = 0; i < uvRenderer.HeadingCount; i++) {
            for (int j = 0; j < uvRenderer.get_ClassCount(i); j++) {
              // Only the first field (index 0) of each class value serves as its key.
              double value = Convert.ToDouble(uvRenderer.get_Value(i, j, 0));
              ISymbol iSymbol = uvRenderer.get_Symbol(i, j);
              if (iSymbol is IFillSymbol) {
                IColor iColor = (iSymbol as IFillSymbol).Color;
                iColor.UseWindowsDithering = true;
                // With a default symbol, a class color replaces the seeded default or adds its
                // value even if transparent; without one, only classes with Transparency above 0
                // are kept.
                if (defaultSymbol) {
                  dictIColor[value] = iColor;
                } else {
                  if (iColor.Transparency > 0) {
                    dictIColor.Add(value, iColor);
                  }
                }
              }
            }
          }
          XmlNode sldRule = sldXML.CreateElement("Rule");
          sldRule.AppendChild(XMLUtils.CreateTextNode(sldXML, "Name", ""));
          sldRule.AppendChild(XMLUtils.CreateTextNode(sldXML, "MinScaleDenominator", iLayer.MaximumScale.ToString()));
          sldRule.AppendChild(XMLUtils.CreateTextNode(sldXML, "MaxScaleDenominator", iLayer.MinimumScale.ToString()));
          sldRule.AppendChild(XMLUtils.CreateTextNode(sldXML, "Title", ""));
          XmlNode sldCategorize = sldRule.
            AppendChild(XMLUtils.CreateTextNode(sldXML, "RasterSymbolizer", "")).
            AppendChild(XMLUtils.CreateTextNode(sldXML, "ColorMap", "")).
            AppendChild(XMLUtils.CreateTextNode(sldXML, "Categorize", ""));
          sldCategorize.AppendChild(XMLUtils.CreateTextNode(sldXML, "LookupValue", "Rasterdata"));
          foreach (KeyValuePair<double, IColor> keyValue in dictIColor) {
            sldCategorize.AppendChild(XMLUtils.CreateTextNode(sldXML, "Value", RGBColor2Hex(keyValue.Value.RGB)));
            // The nfi formatter's decimal separator is set to a dot before each threshold is
            // formatted, so 2.5 is written as "2.5" under any culture.
            nfi.NumberDecimalSeparator = ".";
            sldCategorize.AppendChild(XMLUtils.CreateTextNode(sldXML, "Threshold", keyValue.Key.ToString(nfi)));
          }
          sldFeatureTypeStyle.AppendChild(sldRule);
        } else if (!(iRasterRenderer is IRasterDiscreteColorRenderer) && (iRasterRenderer is IRasterRendererClassInfo)) {
          Dictionary<int, IColor> dictIColor = new Dictionary<int, IColor>();
          ILegendInfo iLegendInfo = null;
          // For a catalog, a temporary RasterLayer built from the dataset at get_OID(0) supplies
          // the legend; a failure leaves iLegendInfo null and yields a Categorize map with no
          // pairs.
          if (iLayer is IRasterCatalogLayer) {
            IRasterDataset iRasterDataset = null;
            try {
              iRasterDataset = (iLayer as IRasterCatalogLayer).CatalogTable.
                get_RasterDataset((iLayer as IRasterCatalogLayer).CatalogTable.get_OID(0));
              iRasterDataset.CreateDefaultRaster();
              RasterLayer rasterLayer = new RasterLayer();
              rasterLayer.CreateFromDataset(iRasterDataset);
              iLegendInfo = rasterLayer as ILegendInfo;
            } catch (Exception) {
            }
          } else {
            try{
              // Reads the layer's Raster and discards it; an exception there is ignored, and the
              // layer's own legend is still used.
              _ = (iLayer as IRasterLayer).Raster;
            } catch (Exception) { }
            iLegendInfo = iLayer as ILegendInfo;
          }
          if (iLegendInfo != null) {
            for (int i = 0; i < iLegendInfo.LegendGroupCount; i++) {
              ILegendGroup iLegendGroup = iLegendInfo.get_LegendGroup(i);
              for (int j = 0; j < iLegendGroup.ClassCount; j++) {
                ISymbol iSymbol = iLegendGroup.get_Class(j).Symbol;
                if (iSymbol is IFillSymbol) {
                  IColor iColor = (iSymbol as IFillSymbol).Color;
                  iColor.UseWindowsDithering = true;
                  // Only classes with Transparency above 0 are kept; the Threshold written later
                  // is the class index j within its legend group, not a pixel value.
                  if (iColor.Transparency > 0) {
                    dictIColor.Add(j, iColor);
                  }
                }
              }
            }
          }
          XmlNode sldRule = sldXML.CreateElement("Rule");
          sldRule.AppendChild(XMLUtils.CreateTextNode(sldXML, "Name", ""));
          sldRule.AppendChild(XMLUtils.CreateTextNode(sldXML, "MinScaleDenominator", iLayer.MaximumScale.ToString()));
          sldRule.AppendChild(XMLUtils.CreateTextNode(sldXML, "MaxScaleDenominator", iLayer.MinimumScale.ToString()));
          sldRule.AppendChild(XMLUtils.CreateTextNode(sldXML, "Title", ""));
          XmlNode sldCategorize = sldRule.
            AppendChild(XMLUtils.CreateTextNode(sldXML, "RasterSymbolizer", "")).
            AppendChild(XMLUtils.CreateTextNode(sldXML, "ColorMap", "")).
            AppendChild(XMLUtils.CreateTextNode(sldXML, "Categorize", ""));
          sldCategorize.AppendChild(XMLUtils.CreateTextNode(sldXML, "LookupValue", "Rasterdata"));
          foreach (KeyValuePair<int, IColor> keyValue in dictIColor) {
            sldCategorize.AppendChild(XMLUtils.CreateTextNode(sldXML, "Value", RGBColor2Hex(keyValue.Value.RGB)));
            sldCategorize.AppendChild(XMLUtils.CreateTextNode(sldXML, "Threshold", keyValue.Key.ToString()));
          }
          sldFeatureTypeStyle.AppendChild(sldRule);
        }
      } catch (Exception ex) {
        // Shows the stack trace; whatever was appended before the failure stays in the document.
        MessageBox.Show(ex.StackTrace, "Fehler beim Schreiben der Raster-Tags");
      }
    }

    /// <summary>
    /// Builds a point-symbol node whose Name attribute is name, with one child per marker layer
    /// (index -1 for a single symbol) and an optional Halo child taken from the mask.
    /// </summary>
    private static XmlNode WriteXML_Point(XmlDocument docXML, string sNodeName, string name, ISymbol iSymbol)
    {
      XmlNode myNode = docXML.CreateElement(sNodeName);
      myNode.Attributes.Append(docXML.CreateAttribute("Name")).InnerText = name;
      try {
        // A multi-layer marker gets an SType of "Multi" with its layer count, then one child per
        // layer with its index, visibility and color-lock flag, read through the symbol's
        // ILayerVisible and ILayerColorLock interfaces.
        if (iSymbol is IMultiLayerMarkerSymbol) {
          XmlNode xnType = docXML.CreateElement("SType");
          xnType.Attributes.Append(docXML.CreateAttribute("Name")).InnerText = "Multi";
          xnType.Attributes.Append(docXML.CreateAttribute("SLayerCount")).InnerText =
            (iSymbol as IMultiLayerMarkerSymbol).LayerCount.ToString();
          myNode.AppendChild(xnType);
          for (int i = 0; i < (iSymbol as IMultiLayerMarkerSymbol).LayerCount; i++) {
            myNode.AppendChild(WriteXML_SLayerPoint(docXML, (iSymbol as IMultiLayerMarkerSymbol).get_Layer(i), i,
              (iSymbol as ILayerVisible).get_LayerVisible(i), (iSymbol as ILayerColorLock).get_LayerColorLock(i)));
          }
        } else {
          XmlNode xnType = docXML.CreateElement("SType");
          xnType.Attributes.Append(docXML.CreateAttribute("Name")).InnerText = "Single";
          myNode.AppendChild(xnType);
          // A single symbol is written as layer -1, visible and not color-locked.
          myNode.AppendChild(WriteXML_SLayerPoint(docXML, iSymbol as IMarkerSymbol, -1, true, false));
        }
        // A mask without a mask symbol adds no Halo; the halo size uses a dot as decimal
        // separator, and its style is written as the enum name.
        if (iSymbol is IMask) {
          if ((iSymbol as IMask).MaskSymbol != null) {
            XmlNode haloNode = WriteXML_Polygon(docXML, "Halo", "", (iSymbol as IMask).MaskSymbol as ISymbol);
            haloNode.Attributes.Append(docXML.CreateAttribute("Size")).InnerText = (iSymbol as IMask).MaskSize.ToString().Replace(',', '.');
            haloNode.Attributes.Append(docXML.CreateAttribute("Style")).InnerText = (iSymbol as IMask).MaskStyle.ToString();
            myNode.AppendChild(haloNode);
          }
        }
      } catch (Exception ex) {
        // After a failure the node is still returned, with whatever children it already had.
        MessageBox.Show(ex.StackTrace, "Fehler beim Speichern der Themendefinition");
      }
      return myNode;
    }
  }
}
