/*
 * The tests build a temporary program folder holding a config.xml and theme header files, then
 * open the add-in's theme window with TestUtil.WithThemeWindow. They check three things: which
 * Fachbereiche the tree shows and in what order, which layers a double-click on a theme adds to
 * the map, and how the XML readers handle a single layer definition. ProgramDir supplies the
 * shared folder. The load test first adds data files, a fake WMS service tree and two more themes
 * to that folder, because all of these must exist before the window opens. The reader test calls
 * the add-in's reading methods by name through TestUtil.Call and reads the filled layer back from
 * its argument array.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.GISClient;
using XMLStructDockable;
using Xunit;

namespace Tests.AddIn
{
	public class ThemenTests
	{
		/// <summary>A program folder: config.xml (the user reads Kataster, Wasser is another group's, Fremd unconfigured) and theme headers.</summary>
		static string ProgramDir()
		{
			// Each call gets its own folder ("N" gives the GUID without hyphens), so tests never
			// see each other's themes.
			string dir = Path.Combine(Path.GetTempPath(), "themen_" + Guid.NewGuid().ToString("N"));
			// CreateDirectory creates every missing parent, so this one call makes both Themen and
			// its Fremd subfolder.
			Directory.CreateDirectory(Path.Combine(dir, "Themen", "Fremd"));
			// Only the group leser may read Kataster, and the current login name, in lower case,
			// is its member. Wasser is readable only by the group andere, whose sole user is
			// niemand. Fremd has no fb entry at all.
			File.WriteAllText(Path.Combine(dir, "config.xml"), "<configuration><user name='*'><tree><dirs><dir>Themen</dir></dirs></tree><fachbereiche>"
				+ "<fb name='Kataster'><permissions><group name='leser' read='true'/></permissions></fb><fb name='Wasser'><permissions><group name='andere' read='true'/></permissions></fb>"
				+ "</fachbereiche><groups><group name='leser'><user>" + Environment.UserName.ToLower() + "</user></group><group name='andere'><user>niemand</user></group></groups></user></configuration>");
			// The last argument is the position within the tree path. Flurstücke gets 2 and
			// Gebäude gets 1, so Gebäude is listed first.
			TestUtil.Theme(dir, "flst", @"Kataster\Flurstücke", "2");
			TestUtil.Theme(dir, "geb", @"Kataster\Gebäude", "1");
			// "3\1" places the Basis group at position 3 and Ortho at position 1 inside it.
			TestUtil.Theme(dir, "ortho", @"Kataster\Basis\Ortho", @"3\1");
			TestUtil.Theme(dir, "leitung", @"Wasser\Leitungen", "1");
			// These two themes sit in the Fremd subfolder and belong to the unconfigured
			// Fachbereich Fremd.
			TestUtil.Theme(dir, @"Fremd\a", @"Fremd\A", "1");
			TestUtil.Theme(dir, @"Fremd\b", @"Fremd\B", "2");
			return dir;
		}

		static void DoubleClick(TreeView tv, TreeNode node)
		{
			// OnNodeMouseDoubleClick is protected, so it is invoked by reflection with a
			// left-button event that has a click count of 2.
			typeof(TreeView).GetMethod("OnNodeMouseDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance)
				.Invoke(tv, new object[] { new TreeNodeMouseClickEventArgs(node, MouseButtons.Left, 2, 0, 0) });
		}

		[Fact]
		public void WindowShowsReadableFachbereicheInPositionOrder()
		{
			TestUtil.WithThemeWindow(ProgramDir(), (host, tv) =>
			{
				// Wasser may not be read, Fremd is configured for nobody: neither appears (no theme of Fremd either)
				Assert.Equal("Themen(3)[Kataster(0)[Gebäude(0),Flurstücke(0),Basis(0)[Ortho(0)]]]", TestUtil.Tree(tv.Nodes.Cast<TreeNode>().Single()));
				TreeNode fb = tv.Nodes[0].Nodes[0];
				Assert.Equal("Kataster", ((Fachbereich)fb.Tag).Name);
				Assert.Equal(@"Themen\Kataster\Basis\Ortho", fb.Nodes[2].Nodes[0].FullPath);
				// The first host item is the theme window's command, and it reads as checked while
				// the window is shown.
				Assert.True(host.Items[0].Command.Checked);
			});
		}

		[Fact]
		public void DoubleClickLoadsShapefileRasterAndWmsLayers()
		{
			string dir = ProgramDir(), data = Path.Combine(dir, "daten");
			Directory.CreateDirectory(data);
			// a point shapefile written through the shapefile workspace
			IFeatureClass fc = TestUtil.PointShapefile(data, "punkte");
			foreach (string name in new[] { "Brunnen", "Quelle" })
			{
				IFeature f = fc.CreateFeature();
				// The x values differ by name length: Brunnen gives 4500017 and Quelle gives
				// 4500016, both at y 5500010.
				f.Shape = new PointClass(4500010 + name.Length, 5500010);
				f.set_Value(2, name);
				f.Store();
			}
			// a paletted 4 x 2 image with 10 m cells from x 4500000, y 5500020 on
			using (Bitmap bmp = new Bitmap(4, 2, PixelFormat.Format8bppIndexed))
				bmp.Save(Path.Combine(data, "ortho.png"), ImageFormat.Png);
			// The world file gives 10 m cells and (4500005, 5500015) as the centre of the
			// upper-left cell. The outer corner is therefore 4500000, 5500020. Four columns reach
			// x 4500040 and two rows reach down to y 5500000, which is the area asserted for
			// Luftbild below.
			File.WriteAllLines(Path.Combine(data, "ortho.pgw"), new[] { "10", "0", "0", "-10", "4500005", "5500015" });
			// The service tree is registered under the theme's MapUrl, and the WMS layer takes its
			// service title and sublayer names from it. Karten has two children, but the theme
			// names only dgk5.
			WMSLayerDescriptionClass karten = new WMSLayerDescriptionClass { Name = "karten", Title = "Karten" };
			karten.Children.Add(new WMSLayerDescriptionClass { Name = "dgk5", Title = "DGK 5" });
			karten.Children.Add(new WMSLayerDescriptionClass { Name = "tk25", Title = "TK 25" });
			WMSLayerDescriptionClass service = new WMSLayerDescriptionClass { Title = "Geobasis" };
			service.Children.Add(karten);
			WMSConnectionNameClass.Services["http://127.0.0.1/test-wms"] = service;

			// This shared tail makes the image layer non-selectable and closes its NamedLayer.
			string gis = "<SelectionProperties Selectable='false' StandardColor='false'/><GIS><ArcView3/><ArcGIS/><Geomedia/></GIS></NamedLayer>";
			// The theme holds three layers: a hidden shapefile layer with a declared extent up to
			// y 5500050.5, an image layer, and a WMS layer with transparency 30 that lists only
			// the dgk5 sublayer.
			TestUtil.Theme(dir, "gemischt", @"Kataster\Gemischt", "3",
				"<NamedLayer><Name>punkte</Name><Title>Punkte</Title><Active>True</Active><Visible>False</Visible>"
				+ "<Extent EPSG='31468'><LowerLeft Xmin='4500000' Ymin='5500000'/><UpperRight Xmax='4500100' Ymax='5500050.5'/></Extent>"
				+ "<Source><BrowseName/><Definition/><Shape><Dir>" + data + "</Dir><File>punkte.shp</File></Shape></Source>"
				// an SLayer without Type: the layer's geometry (SLD) gives the symbol kind
				+ "<SelectionProperties Selectable='true' StandardColor='false'><SelSymbol Name=''><SType Name='Single'/><SLayer Index='-1' RGBColor='255' Size='9'/></SelSymbol>"
				+ "<BufferDistance>2.5</BufferDistance></SelectionProperties><Table><Fields><Field Name='NAME' Visible='True' Type='String' Alias='Bezeichnung'/></Fields></Table>"
				+ "<GIS><ArcView3/><ArcGIS/><Geomedia/></GIS></NamedLayer>"
				+ "<NamedLayer><Name>ortho</Name><Title>Luftbild</Title><Active>True</Active><Visible>True</Visible>"
				+ "<Extent EPSG='31468'><LowerLeft Xmin='4500000' Ymin='5499990'/><UpperRight Xmax='4500040' Ymax='5500020'/></Extent>"
				+ "<Source><Image><Dir>" + data + "</Dir><File>ortho.png</File><ColorDepth>8</ColorDepth></Image></Source>" + gis
				+ "<NamedLayer WMS='true'><MapUrl>http://127.0.0.1/test-wms</MapUrl><Version>1.1.1</Version><SRS>EPSG:31468</SRS><BackgroundColor RGBColor='255' TransparentBackground='True'/>"
				+ "<Transparency>30</Transparency><Format>image/png</Format><Title>DGK</Title><Layers ListAllLayers='False'><Layer Name='dgk5' TOCPath='Karten£DGK 5'/></Layers></NamedLayer>");
			// The SLD next to the theme file marks punkte as a point layer. That is why the
			// untyped SLayer of its selection symbol becomes a marker symbol of size 9.
			File.WriteAllText(Path.Combine(dir, "Themen", "gemischt.sld"), "<StyledLayerDescriptor><NamedLayer><Name>punkte</Name><UserStyle><FeatureTypeStyle>"
				+ "<SemanticTypeIdentifier>generic:point</SemanticTypeIdentifier></FeatureTypeStyle></UserStyle></NamedLayer></StyledLayerDescriptor>");
			// This WMS theme has an unusable MapUrl and empty settings, and it is used to check
			// the error message.
			TestUtil.Theme(dir, "defekt", @"Kataster\Defekt", "4", "<NamedLayer WMS='true'><MapUrl>keine-adresse</MapUrl><Version/><SRS/><BackgroundColor/><Transparency/><Format/>"
				+ "<Title>Defekt</Title><Layers ListAllLayers='True'/></NamedLayer>");

			TestUtil.WithThemeWindow(dir, (host, tv) =>
			{
				// The Gemischt node is found by its text under Kataster.
				TreeNode node = tv.Nodes[0].Nodes[0].Nodes.Cast<TreeNode>().Single(n => n.Text == "Gemischt");
				DoubleClick(tv, node);
				host.RefreshState();
				IMap map = ((IMxDocument)host.App.Document).FocusMap;
				// The layers reach the map in file order, so map layer 0 is Punkte, 1 is Luftbild
				// and 2 is DGK.
				Assert.Equal(new[] { "Punkte", "Luftbild", "DGK" }, host.LayerList.Items.Cast<string>());
				Assert.Equal(1, node.ImageIndex);

				IFeatureLayer punkte = (IFeatureLayer)map.get_Layer(0);
				Assert.False(punkte.Visible);
				ICursor rows = ((ITable)punkte.FeatureClass).Search(null, false);
				// The two rows come back in the order they were stored.
				Assert.Equal(new object[] { "Brunnen", "Quelle" }, new[] { rows.NextRow(), rows.NextRow() }.Select(r => r.get_Value(punkte.FeatureClass.FindField("NAME"))));
				Assert.Equal("Bezeichnung", ((ILayerFields)punkte).get_FieldInfo(punkte.FeatureClass.FindField("NAME")).Alias);
				IFeatureSelection sel = (IFeatureSelection)punkte;
				Assert.True(punkte.Selectable && sel.SetSelectionSymbol);
				Assert.Equal(9, ((IMarkerSymbol)sel.SelectionSymbol).Size);
				Assert.Equal(2.5, sel.BufferDistance);

				IRasterLayer luftbild = (IRasterLayer)map.get_Layer(1);
				Assert.IsType<RasterUniqueValueRendererClass>(luftbild.Renderer);
				IEnvelope e = luftbild.AreaOfInterest;
				Assert.Equal(new[] { 4500000.0, 5500000, 4500040, 5500020 }, new[] { e.XMin, e.YMin, e.XMax, e.YMax });

				IWMSMapLayer wms = (IWMSMapLayer)map.get_Layer(2);
				Assert.Equal("http://127.0.0.1/test-wms", ((IWMSConnectionName)((IDataLayer)wms).DataSourceName).ConnectionProperties.GetProperty("URL"));
				// Transparency is compared as a short, because that is the type the property
				// returns. Of the service's sublayers, only DGK 5 is added, which is why Count is
				// 1.
				Assert.Equal(new object[] { "Geobasis", "image/png", true, (short)30, "DGK 5" },
					new object[] { wms.WMSServiceDescription.WMSTitle, wms.ImageFormat, wms.TransparentBackground, ((ILayerEffects)wms).Transparency, wms.get_Layer(0).Name });
				Assert.Equal(1, wms.Count);

				// the map takes the theme's reference system and the union of its layers' extents
				e = ((IActiveView)map).Extent;
				// The y range comes from the declared extents: the image's Ymin 5499990 and the
				// shapefile's Ymax 5500050.5. The raster's own area, from y 5500000, is not used.
				// The x range is 4500000 to 4500100.
				Assert.Equal(new object[] { 31468, 4500000.0, 5499990.0, 4500100.0, 5500050.5 }, new object[] { map.SpatialReference.FactoryCode, e.XMin, e.YMin, e.XMax, e.YMax });

				// the theme's menu entry re-reads the layer sources from the file
				File.WriteAllText(((Thema)node.Tag).Dateipfad, File.ReadAllText(((Thema)node.Tag).Dateipfad).Replace("punkte.shp", "punkte2.shp"));
				tv.SelectedNode = node;
				tv.ContextMenuStrip.Items[1].PerformClick();
				Assert.Equal("punkte2.shp", ((TbplusThema)node.Tag).TbplusLayers[0].lyrSrc.File);

				// a WMS that cannot be reached: its own error text is reported
				var texts = TestUtil.CloseDialogs(() => DoubleClick(tv, tv.Nodes[0].Nodes[0].Nodes.Cast<TreeNode>().Single(n => n.Text == "Defekt")));
				Assert.Contains("WMS-Dienst nicht erreichbar: keine-adresse", texts.Single());
				// The failed WMS adds no layer, so the three layers of Gemischt remain the only
				// ones.
				Assert.Equal(3, map.LayerCount);
			});
		}

		[Fact]
		public void LayerReaderStopsAtGisAndReadsSelectionSymbolAndLabelsOfLineLayers()
		{
			// <GIS> directly after </Annotation>: the reader stops there, the Geomedia title is not the layer's
			object[] args = { new XmlTextReader(new StringReader("<NamedLayer><Name>l</Name><Title>Leitungen</Title><Annotation><Text/></Annotation>"
				+ "<GIS><Geomedia><Title>Legende</Title></Geomedia></GIS></NamedLayer>")), new TbPlusLayer(), new FileInfo("x.xml") };
			// The reader is expected to return false for this input. The layer object is then read
			// back from args[1].
			Assert.False((bool)TestUtil.Call("ReadNamedLayerXML", args));
			TbPlusLayer layer = (TbPlusLayer)args[1];
			Assert.Equal("Leitungen", layer.Title);
			// The Annotation element is kept as XML on the layer.
			Assert.Equal("Annotation", layer.xmlANNOTATION.Name);

			// A line geometry type makes the selection symbol a line symbol, so Width 3 applies
			// where the point layer above used Size.
			layer.GeometrieTyp = "generic:line";
			TestUtil.Call("ReadSelectionProperties", new XmlTextReader(new StringReader("<SelectionProperties Selectable='true' StandardColor='false'><SelSymbol Name=''>"
				+ "<SType Name='Single'/><SLayer Index='-1' RGBColor='255' Width='3'/></SelSymbol></SelectionProperties>")), layer);
			Assert.Equal(3, ((ILineSymbol)layer.SelectionProps.SelSymbol).Width);

			// a label class with an advanced expression and its own priority per line position
			string[] positions = { "AboveAfter", "AboveAlong", "AboveBefore", "AboveEnd", "AboveStart", "BelowAfter", "BelowAlong", "BelowBefore", "BelowEnd", "BelowStart", "CenterAfter", "CenterAlong", "CenterBefore", "CenterEnd", "CenterStart" };
			// The label reader writes its label classes onto agLayer, so agLayer must exist first.
			layer.agLayer = new FeatureLayerClass();
			TestUtil.Call("ReadAutoLabel", new XmlTextReader(new StringReader("<AutoLabel DisplayLabels='True'><AutoLabelClass Name='Standard' Display='True' WhereClause='' MaxScale='0' MinScale='0'>"
				+ "<Text IsSimple='False'><Expression>Function FindLabel([NAME])</Expression><Parser>VBScript</Parser></Text><LinePlacement "
				+ string.Join(" ", positions.Select((p, i) => p + "='" + (i + 1) + "'")) + " Offset='0'/></AutoLabelClass></AutoLabel>")), layer);
			IAnnotateLayerProperties label;
			IElementCollection none;
			((IGeoFeatureLayer)layer.agLayer).AnnotationProperties.QueryItem(0, out label, out none, out none);
			ILineLabelPlacementPriorities prios = ((ILabelEngineLayerProperties)label).BasicOverposterLayerProperties.LineLabelPlacementPriorities;
			Assert.False(((ILabelEngineLayerProperties)label).IsExpressionSimple);
			// Each priority is read back by reflection through the property of the same name and
			// compared with 1 to 15.
			Assert.Equal(Enumerable.Range(1, 15), positions.Select(p => (int)prios.GetType().GetProperty(p).GetValue(prios)));
		}
	}
}
