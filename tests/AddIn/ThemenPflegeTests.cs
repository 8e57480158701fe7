/*
 * Integration tests of theme maintenance in the theme tree: loading, saving, renaming, moving,
 * copying and deleting themes, plus export for the web client. ProgramDir writes a config.xml
 * granting the current user rights per Fachbereich. TestUtil.Theme writes theme files, and most
 * tests then drive the tree's context menu in TestUtil.WithThemeWindow. Tree nodes are found by
 * path with Node. Results are checked in the rewritten theme files through Attr, or in a node's
 * TbplusThema through Describe. Drag moves the real mouse through XTest on a separate thread while
 * the UI thread keeps pumping messages.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.DataSourcesRaster;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using FBTree;
using XMLStructDockable;
using Xunit;

namespace Tests.AddIn
{
	public class ThemenPflegeTests
	{
		/// <summary>A program folder whose config.xml gives the user (group "pfleger") the rights named per Fachbereich ("FB:read='true' ..."); its themes in Themen\FB, exports to export\.</summary>
		static string ProgramDir(params string[] fbRights)
		{
			// Fachbereich entries are collected in fbs and placed into the configuration after the
			// loop.
			string dir = Path.Combine(Path.GetTempPath(), "pflege_" + Guid.NewGuid().ToString("N")), fbs = "";
			foreach (string fb in fbRights)
			{
				// "Kataster:read='true'" splits into the name and the attribute text, which is
				// copied into the group element as written.
				string[] p = fb.Split(':');
				Directory.CreateDirectory(Path.Combine(dir, "Themen", p[0]));
				// stddir points at the Fachbereich's folder under Themen.
				fbs += "<fb name='" + p[0] + "' export='true' stddir='" + Path.Combine(dir, "Themen", p[0]) + "'><permissions><group name='pfleger' " + p[1] + "/></permissions></fb>";
			}
			Directory.CreateDirectory(Path.Combine(dir, "export"));
			// The user name goes into group "pfleger" in lower case, so the group match must
			// ignore case.
			File.WriteAllText(Path.Combine(dir, "config.xml"), "<configuration><user name='*'><tree><dirs><dir>" + Path.Combine(dir, "Themen") + "</dir></dirs></tree><fachbereiche>" + fbs
				+ "</fachbereiche><Zooms><Zoom name='Mitte' path='z/mitte.xml'/></Zooms><tbimsexport>" + Path.Combine(dir, "export") + "</tbimsexport>"
				+ "<groups><group name='pfleger'><user>" + Environment.UserName.ToLower() + "</user></group></groups></user></configuration>");
			return dir;
		}

		static TreeNode Node(TreeView tv, string path)
		{
			// Paths start below the root node, for example "Kataster\Basis" is found from the
			// root's first child level.
			TreeNode tn = tv.Nodes[0];
			foreach (string name in path.Split('\\'))
				tn = tn.Nodes[name];
			return tn;
		}

		static void Menu(TreeView tv, TreeNode node, string text)
		{
			// Selecting the node first makes the menu entry act on it.
			tv.SelectedNode = node;
			tv.ContextMenuStrip.Items.Cast<ToolStripItem>().Single(i => i.Text == text).PerformClick();
		}

		/// <summary>Edits the node's label as the user does: the edit box opens, gets the text and closes.</summary>
		static void Rename(TreeView tv, TreeNode node, string text)
		{
			node.BeginEdit();
			// BeginEdit opens the edit box as a TextBox child of the tree, and it must be the only
			// one.
			tv.Controls.OfType<TextBox>().Single().Text = text;
			// EndEdit(false) accepts the text rather than cancelling, so the rename handler runs.
			node.EndEdit(false);
		}

		[DllImport("libX11.so.6")] static extern IntPtr XOpenDisplay(IntPtr name);
		[DllImport("libX11.so.6")] static extern int XCloseDisplay(IntPtr display);
		[DllImport("libX11.so.6")] static extern int XFlush(IntPtr display);
		[DllImport("libX11.so.6")] static extern byte XKeysymToKeycode(IntPtr display, IntPtr keysym);
		[DllImport("libXtst.so.6")] static extern int XTestFakeKeyEvent(IntPtr display, uint keycode, bool press, IntPtr delay);
		[DllImport("libXtst.so.6")] static extern int XTestFakeButtonEvent(IntPtr display, uint button, bool press, IntPtr delay);
		[DllImport("libXtst.so.6")] static extern int XTestFakeMotionEvent(IntPtr display, int screen, int x, int y, IntPtr delay);

		/// <summary>Drags node onto target with the X server's mouse (XTest), Ctrl held for a copy: Mono gets the events as from a user.</summary>
		static void Drag(TreeView tv, TreeNode node, TreeNode target, bool ctrl)
		{
			// The form is moved to the top-left corner at a fixed size so both points lie on the
			// screen.
			tv.FindForm().SetBounds(0, 0, 620, 460); // within xvfb-run's screen
			// Applies the new bounds so node.Bounds and PointToScreen below give current
			// positions.
			Application.DoEvents();
			// Each point sits 4 pixels into the node's label, halfway down its height.
			Point from = tv.PointToScreen(new Point(node.Bounds.X + 4, node.Bounds.Y + node.Bounds.Height / 2)), to = tv.PointToScreen(new Point(target.Bounds.X + 4, target.Bounds.Y + target.Bounds.Height / 2));
			// Set by the drag thread when it has finished, and read by the loop that pumps
			// messages.
			bool done = false;
			new Thread(() =>
			{
				// The thread opens its own display connection and closes it when done.
				IntPtr d = XOpenDisplay(IntPtr.Zero);
				uint control = XKeysymToKeycode(d, (IntPtr)0xffe3);
				// After each event the display is flushed and the thread waits 100 ms, so the tree
				// handles each step before the next arrives.
				Action<Func<int>> step = e => { e(); XFlush(d); Thread.Sleep(100); };
				step(() => XTestFakeMotionEvent(d, -1, from.X, from.Y, IntPtr.Zero));
				if (ctrl) step(() => XTestFakeKeyEvent(d, control, true, IntPtr.Zero));
				step(() => XTestFakeButtonEvent(d, 1, true, IntPtr.Zero));
				// Eight movement steps from the start point to the target, at i/8 of the way each,
				// so the move counts as a drag.
				for (int i = 1; i <= 8; i++)
					step(() => XTestFakeMotionEvent(d, -1, from.X + (to.X - from.X) * i / 8, from.Y + (to.Y - from.Y) * i / 8, IntPtr.Zero));
				step(() => XTestFakeButtonEvent(d, 1, false, IntPtr.Zero));
				if (ctrl) step(() => XTestFakeKeyEvent(d, control, false, IntPtr.Zero));
				XCloseDisplay(d);
				done = true;
			}).Start();
			// The counter advances only once done is set, so messages keep being pumped for the
			// whole drag and then for 30 more rounds of about 10 ms while the drop is handled.
			for (int settle = 0; settle < 30; settle += done ? 1 : 0)
			{
				Application.DoEvents();
				Thread.Sleep(10);
			}
		}

		/// <summary>The named LayerGroup attributes of the theme file, joined by "|".</summary>
		static string Attr(string file, params string[] names)
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(file);
			// Attributes of the root element; a missing attribute gives an empty string.
			return string.Join("|", names.Select(doc.DocumentElement.GetAttribute));
		}

		static string Describe(TbplusThema th)
		{
			// One entry per layer joined by ";", with its fields joined by "|". An empty field
			// stands for a missing relationship, selection colour or field list.
			return string.Join(";", th.TbplusLayers.Select(l => string.Join("|", l.LayerName, l.Title, l.Visible, l.GeometrieTyp, l.Extent.SpatialReference.FactoryCode, l.Extent.YMax,
				l.lyrSrc.GetType().Name, l.lyrSrc.File, l.RelShip == null ? "" : string.Join("/", l.RelShip.DestName, l.RelShip.destTable.File, l.RelShip.OriginForeignKey, l.RelShip.joinType),
				l.SelectionProps.UseStdCol, l.SelectionProps.SelColor == null ? "" : l.SelectionProps.SelColor.RGB.ToString(),
				l.FieldDefs == null ? "" : string.Join(",", l.FieldDefs.Select(f => f.Key + ":" + f.Value.Alias)))));
		}

		[Fact]
		public void LoadedThemeIsSavedAndReadBack()
		{
			// The user may read and write Kataster, which is enough to load and save.
			string dir = ProgramDir("Kataster:read='true' write='true'"), data = Path.Combine(dir, "daten");
			Directory.CreateDirectory(data);
			// A point shapefile with one feature, so the saved geometry type is point.
			IFeatureClass fc = TestUtil.PointShapefile(data, "flst");
			IFeature f = fc.CreateFeature();
			f.Shape = new PointClass(4500010, 5500010);
			f.Store();
			// A 4 × 2 image with a world file of 10 units per pixel.
			using (Bitmap bmp = new Bitmap(4, 2, PixelFormat.Format24bppRgb))
				bmp.Save(Path.Combine(data, "dgm.png"), ImageFormat.Png);
			File.WriteAllLines(Path.Combine(data, "dgm.pgw"), new[] { "10", "0", "0", "-10", "4500005", "5500015" });
			string extent = "<Extent EPSG='31468'><LowerLeft Xmin='4500000' Ymin='5500000'/><UpperRight Xmax='4500040' Ymax='5500020.5'/></Extent>";
			// TestUtil.Theme takes the file name, the tree path, the position and the NamedLayer
			// content. The content has two layers: a shapefile with a dBASE join, selection
			// colour, field alias and label expression, and an image.
			string file = TestUtil.Theme(dir, @"Kataster\flst", @"Kataster\Basis\Flurstücke", @"1\2",
				"<NamedLayer><Name>flst</Name><Title>Flurstücke</Title><Visible>True</Visible>" + extent + "<Source><Shape><Dir>" + data + "</Dir><File>flst.shp</File></Shape></Source>"
				+ "<RelationShip><DestName>eigentuemer</DestName><Source><dBase><Dir>" + data + "</Dir><File>eig.dbf</File></dBase></Source><OriginForeignKey>FLST</OriginForeignKey><JoinType>esriLeftOuterJoin</JoinType></RelationShip>"
				+ "<SelectionProperties Selectable='True' StandardColor='False'><SelectionColor RGBColor='255'/></SelectionProperties><Table><Fields><Field Name='NAME' Visible='True' Alias='Bezeichnung'/></Fields></Table>"
				+ "<GIS><ArcGIS><AutoLabel DisplayLabels='True'><AutoLabelClass Display='True' MaxScale='0' MinScale='0'><Text IsSimple='True'><Expression>[NAME]</Expression></Text></AutoLabelClass></AutoLabel></ArcGIS></GIS></NamedLayer>"
				+ "<NamedLayer><Name>dgm</Name><Title>Höhen</Title><Visible>True</Visible>" + extent + "<Source><Image><Dir>" + data + "</Dir><File>dgm.png</File></Image></Source></NamedLayer>");
			// A second theme with a single WMS layer, used at the end of the test.
			TestUtil.Theme(dir, @"Kataster\karte", @"Kataster\Karte", "2", "<NamedLayer WMS='true'><MapUrl>http://127.0.0.1/test-wms</MapUrl><Version>1.1.1</Version><SRS>EPSG:31468</SRS>"
				+ "<BackgroundColor TransparentBackground='False'/><Transparency>0</Transparency><Format>image/png</Format><Title>TK25 (WMS)</Title><Layers ListAllLayers='True'/></NamedLayer>");

			TestUtil.WithThemeWindow(dir, (host, tv) =>
			{
				TreeNode node = Node(tv, @"Kataster\Basis\Flurstücke");
				Menu(tv, node, "Thema laden");
				// Changes made in the map, not in the file, must show up in the saved theme.
				IMap map = ((IMxDocument)host.App.Document).FocusMap;
				// in the map: the parcels hidden, a classified renderer on the heights
				map.get_Layer(0).Visible = false;
				RasterClassifyColorRampRendererClass classes = new RasterClassifyColorRampRendererClass { ClassCount = 2 };
				classes.set_Break(1, 100);
				classes.set_Break(2, 255);
				// RGB values hold red in their lowest byte, so 0xFF0000 is blue and is written to
				// the SLD as #0000FF.
				classes.set_Symbol(0, new SimpleFillSymbolClass { Color = new RgbColorClass { RGB = 0xFF0000 } });
				classes.set_Symbol(1, new SimpleFillSymbolClass { Color = new RgbColorClass { RGB = 0x00FF00 } });
				// The first class gets a label and the second a description; the SLD rules carry
				// the label as title and the description as name.
				classes.set_Label(0, "tief");
				classes.set_Description(1, "hoch");
				((IRasterLayer)map.get_Layer(1)).Renderer = classes;

				Menu(tv, node, "Speichern");
				// The node's Tag holds the theme as saved, and Describe turns it into text.
				string saved = Describe((TbplusThema)node.Tag);
				// The parcels are saved hidden as set in the map. The field list gains FID and
				// Shape after NAME. The image layer has no geometry type, relationship or
				// selection colour.
				Assert.Equal("flst|Flurstücke|False|generic:point|31468|5500020,5|ShapeSource|flst.shp|eigentuemer/eig.dbf/FLST/esriLeftOuterJoin|False|255|NAME:Bezeichnung,FID:FID,Shape:Shape;"
					+ "dgm|Höhen|True||31468|5500020,5|ImageSource|dgm.png||True||", saved);
				// Saving keeps the tree path and the position of the theme file.
				Assert.Equal(@"Kataster\Basis\Flurstücke|1\2", Attr(file, "TreePath", "Position"));
				// the raster's classes as SLD rules (name, scales, title, PIXEL range, colour, opacity) and the rule for the rest
				XmlDocument sld = new XmlDocument();
				sld.Load(Path.ChangeExtension(file, ".sld"));
				// The first class covers PIXEL 0 to 100 in blue, the second 100 to 255 in green,
				// and the last rule has colour #000000 with opacity 0.
				Assert.Equal(new[] { "00tiefPIXEL0PIXEL100#0000FF1.0", "hoch00PIXEL100PIXEL255#00FF001.0", "00#0000000" }, sld.SelectNodes("//NamedLayer[Name='dgm']//Rule").Cast<XmlNode>().Select(r => r.InnerText));

				// loading the saved file again gives the same layers, labels included
				map.ClearLayers();
				// The tree is read again from the files, so the node object changes and has to be
				// found anew.
				Menu(tv, node, "Themenbaum neu einlesen");
				node = Node(tv, @"Kataster\Basis\Flurstücke");
				Menu(tv, node, "Thema laden");
				// Loading the saved file must produce the same description as saving it did.
				Assert.Equal(saved, Describe((TbplusThema)node.Tag));
				host.RefreshState();
				Assert.Equal(new[] { "Flurstücke", "Höhen" }, host.LayerList.Items.Cast<string>());
				IGeoFeatureLayer flst = (IGeoFeatureLayer)map.get_Layer(0);
				IAnnotateLayerProperties label;
				IElementCollection none;
				flst.AnnotationProperties.QueryItem(0, out label, out none, out none);
				// The hidden state and one label class with the expression "[NAME]" must come back
				// from the file.
				Assert.Equal(new object[] { false, true, 1, "[NAME]" }, new object[] { flst.Visible, flst.DisplayAnnotation, flst.AnnotationProperties.Count, ((ILabelEngineLayerProperties)label).Expression });

				// a web layer renamed in the map is saved and loaded under its new name
				map.ClearLayers();
				Menu(tv, Node(tv, @"Kataster\Karte"), "Thema laden");
				// The layer's name in the map is what Speichern writes for a web layer.
				map.get_Layer(0).Name = "Topokarte";
				Menu(tv, Node(tv, @"Kataster\Karte"), "Speichern");
				map.ClearLayers();
				Menu(tv, Node(tv, @"Kataster\Karte"), "Thema laden");
				Assert.Equal("Topokarte", map.get_Layer(0).Name);
			});
		}

		[Fact]
		public void RasterRulesGiveEachPixelValueItsColour()
		{
			// A temporary folder that is removed in finally.
			string dir = Path.Combine(Path.GetTempPath(), "sld_" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			try
			{
				// band 0 holds the values 50 and 200; pal.tif's colour map comes as doubles
				RasterFiles.WritePixels(Path.Combine(dir, "rgb.png"), 2, 1, new[] { new byte[] { 50, 200 }, new byte[2], new byte[2] }, null);
				// 256 black entries; below, the dataset's colour map is replaced with a double
				// array.
				RasterFiles.WritePixels(Path.Combine(dir, "pal.tif"), 2, 1, new[] { new byte[] { 50, 200 } }, new int[256]);
				// Loads the file as a raster layer, sets the renderer and writes its SLD tags. It
				// returns the Categorize children as text: the property name, then a colour and a
				// value for each class.
				Func<string, IRasterRenderer, string[]> categorize = (file, renderer) =>
				{
					IRasterLayer layer = new RasterLayerClass();
					layer.CreateFromDataset(FrmLoadRasters.OpenRasterFileAsGeoDatset(dir, file));
					if (file == "pal.tif")
						((RasterDatasetClass)((IRaster2)layer.Raster).RasterDataset).Colormap = new RasterColormapClass { Colors = new double[256] };
					// The renderer is set after the colour map change so that it sees the change.
					layer.Renderer = renderer;
					XmlDocument sld = new XmlDocument();
					XmlNode style = sld.AppendChild(sld.CreateElement("FeatureTypeStyle"));
					// Rasterdata is the property name, followed by colour and value pairs.
					TestUtil.Call("WriteRasterTags", sld, style, layer);
					return style.SelectNodes("//Categorize/*").Cast<XmlNode>().Select(n => n.InnerText).ToArray();
				};
				// a stretched colour ramp without background value: each value in its ramp colour
				Assert.Equal(new[] { "Rasterdata", "#323232", "50", "#C8C8C8", "200" }, categorize("rgb.png", new RasterStretchColorRampRendererClass()));
				// classes with a colour map: the top class too
				RasterClassifyColorRampRendererClass classes = new RasterClassifyColorRampRendererClass { ClassCount = 2 };
				// Breaks 0, 100 and 255 give classes 0..100 and 100..255, so 50 falls into the
				// first and 200 into the second.
				classes.set_Break(1, 100);
				classes.set_Break(2, 255);
				classes.set_Symbol(0, new SimpleFillSymbolClass { Color = new RgbColorClass { RGB = 0x0000FF } });
				classes.set_Symbol(1, new SimpleFillSymbolClass { Color = new RgbColorClass { RGB = 0x00FF00 } });
				// 0x0000FF with red in its lowest byte becomes #FF0000 for 50, and 0x00FF00
				// becomes #00FF00 for 200.
				Assert.Equal(new[] { "Rasterdata", "#FF0000", "50", "#00FF00", "200" }, categorize("pal.tif", classes));
			}
			finally { Directory.Delete(dir, true); }
		}

		[Fact]
		public void TreeEditsRewriteThemeFiles()
		{
			// Kataster grants renaming and Wasser does not; both grant write and delete.
			string dir = ProgramDir("Kataster:read='true' write='true' rename='true' delete='true'", "Wasser:read='true' write='true' delete='true'");
			// TestUtil.Theme returns each theme's file path, and those files are checked after
			// each tree edit.
			string geb = TestUtil.Theme(dir, @"Kataster\kat_geb_1_alt", @"Kataster\Gebäude", "1"), flst = TestUtil.Theme(dir, @"Kataster\flst", @"Kataster\Flurstücke", "2");
			string ortho = TestUtil.Theme(dir, @"Kataster\kat_ortho_1", @"Kataster\Basis\Ortho", @"3\1"), leitung = TestUtil.Theme(dir, @"Wasser\leitung", @"Wasser\Leitungen", "1");
			// This file takes version 2 in Wasser, so the copy must move on to version 3.
			File.WriteAllText(Path.Combine(dir, "Themen", "Wasser", "kat_ortho_2.xml"), "<belegt/>");
			// Each step works on the tree as the previous step left it, so the order of the edits
			// matters.
			TestUtil.WithThemeWindow(dir, (host, tv) =>
			{
				// the external tools: the native DLLs are absent here
				Assert.Empty(TestUtil.CloseDialogs(() => Menu(tv, Node(tv, @"Kataster\Gebäude"), "Eingabemaske bearbeiten")));
				// The metadata export reports in a message that its tool is not installed.
				Assert.Contains("nicht installiert", TestUtil.CloseDialogs(() => Menu(tv, Node(tv, "Wasser"), "Metadaten des Fachbereichs exportieren")).Single());

				// rename a theme (label edit): name and path, position by its index; no groups leave two separators
				Rename(tv, Node(tv, @"Kataster\Gebäude"), "Häuser");
				// Position "\0" is the theme's index with no group part, and TreePath shows two
				// separators for the missing group level.
				Assert.Equal(@"Häuser|Kataster\\Häuser|\0", Attr(geb, "Name", "TreePath", "Position"));
				// Wasser grants no renaming
				Assert.Contains("rename", TestUtil.CloseDialogs(() => Rename(tv, Node(tv, "Wasser"), "Abwasser")).Single());

				// move a theme into a group: it and the group's other theme get path and position
				Drag(tv, Node(tv, @"Kataster\Flurstücke"), Node(tv, @"Kataster\Basis"), false);
				// Flurstücke becomes index 1 and Ortho index 0 in group Basis, which is index 1 in
				// Kataster.
				Assert.Equal(@"Kataster\Basis\Flurstücke|1\1 1\0", Attr(flst, "TreePath", "Position") + " " + Attr(ortho, "Position"));

				// copy with Ctrl into Wasser: a new file under the next free version, the original stays where it was
				Drag(tv, Node(tv, @"Kataster\Basis\Ortho"), Node(tv, "Wasser"), true);
				// kat_ortho_1 copied into Wasser, where kat_ortho_2 already exists.
				string copy = Path.Combine(dir, "Themen", "Wasser", "kat_ortho_3.xml");
				// The copy gets Wasser as its Fachbereich and index 1 beside Leitungen, which
				// keeps index 0.
				Assert.Equal(@"Wasser|Wasser\\Ortho|\1 Kataster\Basis\Ortho \0", Attr(copy, "Fachbereich", "TreePath", "Position") + " " + Attr(ortho, "TreePath") + " " + Attr(leitung, "Position"));
				// Each node's Tag points at its own file, the original at the old one and the copy
				// at the new one.
				Assert.Equal(new[] { ortho, copy }, new[] { @"Kataster\Basis\Ortho", @"Wasser\Ortho" }.Select(n => ((TbplusThema)Node(tv, n).Tag).Dateipfad));

				// a copy beside its file, whose third name part is a number but not the last part: the next free name with "_1"
				Drag(tv, Node(tv, @"Kataster\Häuser"), Node(tv, @"Kataster\Basis"), true);
				// In kat_geb_1_alt the "1" is not the last part, so the copy is named
				// kat_geb_1_alt_1.
				Assert.Equal(@"Kataster\Basis\Häuser", Attr(Path.Combine(dir, "Themen", "Kataster", "kat_geb_1_alt_1.xml"), "TreePath"));

				// rename the Fachbereich: its themes and the configuration follow
				Rename(tv, Node(tv, "Kataster"), "Liegenschaften");
				// After the Fachbereich rename, its theme files carry the new name in Fachbereich
				// and TreePath.
				Assert.Equal(@"Liegenschaften|Liegenschaften\Basis\Flurstücke", Attr(flst, "Fachbereich", "TreePath"));

				// delete (after Yes): the files go, the rest moves up; the last theme leaves its Fachbereich with icon 2
				TestUtil.CloseDialogs(() => Menu(tv, Node(tv, @"Wasser\Leitungen"), "Löschen"), DialogResult.Yes);
				// Yes confirms the delete. Leitungen's file is gone and the copy moves up to index
				// 0.
				Assert.Equal(new object[] { false, @"\0" }, new object[] { File.Exists(leitung), Attr(copy, "Position") });
				TestUtil.CloseDialogs(() => Menu(tv, Node(tv, @"Wasser\Ortho"), "Löschen"), DialogResult.Yes);
				// Deleting the last theme in Wasser sets its node's ImageIndex to 2.
				Assert.Equal(new object[] { false, 2 }, new object[] { File.Exists(copy), Node(tv, "Wasser").ImageIndex });

				Menu(tv, tv.Nodes[0], "Themenbaum neu einlesen");
				// After reading the tree again, Wasser no longer appears and Liegenschaften holds
				// Häuser and Basis with its three themes.
				Assert.Equal("Themen(3)[Liegenschaften(0)[Häuser(0),Basis(0)[Ortho(0),Flurstücke(0),Häuser(0)]]]", TestUtil.Tree(tv.Nodes[0]));
			});
		}

		[Fact]
		public void WebClientFilesAreExportedForReadableFachbereiche()
		{
			// Kataster and Editiervorlagen are readable and Wasser is not; exports go into the
			// export folder.
			string dir = ProgramDir("Kataster:read='true'", "Wasser:read='false'", "Editiervorlagen:read='true'"), export = Path.Combine(dir, "export"), cfg = Path.Combine(dir, "config.xml");
			string flst = TestUtil.Theme(dir, @"Kataster\flst", @"Kataster\Basis\Flurstücke", @"1\2");
			TestUtil.Theme(dir, @"Wasser\leitung", @"Wasser\Leitungen", "1");
			TestUtil.Theme(dir, @"Editiervorlagen\adresse", @"Editiervorlagen\Adressen\Adresse", @"1\1");
			// fb.lst maps a Fachbereich to its export file name and lists no line for
			// Editiervorlagen.
			File.WriteAllLines(Path.Combine(export, "fb.lst"), new[] { "Kataster=kataster.xml", "Wasser=wasser.xml" });
			FB2XML exporter = new FB2XML();
			// The return value is checked as 1. Of the two names given, only the readable
			// Editiervorlagen is written.
			Assert.Equal(1, exporter.GetFachbereicheTree(cfg, "*", "Editiervorlagen,Wasser"));
			// Ordinal order sorts the exact file names, so upper case sorts before lower case.
			Assert.Equal(new[] { "editiervorlagen.xml", "fb.lst" }, Directory.GetFiles(export).Select(Path.GetFileName).OrderBy(f => f, StringComparer.Ordinal));
			// a later call without names means all Fachbereiche again; Wasser may not be read
			Assert.Equal(1, exporter.GetFachbereicheTree(cfg, "*", ""));
			// GetZoomMappe writes the zooms of the configuration.
			Assert.Equal(1, exporter.GetZoomMappe(cfg, "*"));
			// kataster.xml is added, while wasser.xml never appears because Wasser is not
			// readable.
			Assert.Equal(new[] { "ZoomMappe_Net.lst", "editiervorlagen.xml", "fb.lst", "kataster.xml" }, Directory.GetFiles(export).Select(Path.GetFileName).OrderBy(f => f, StringComparer.Ordinal));
			XmlDocument doc = new XmlDocument();
			doc.Load(Path.Combine(export, "kataster.xml"));
			// Nested root elements: a group has Layer "false", an empty XMLPath and position "0\".
			// A theme has Layer "True", its file path and its position, with the name as element
			// text.
			Assert.Equal("<root Language=\"DE\" Name=\"Kataster\" WMS=\"False\">Kataster<root Layer=\"false\" XMLPath=\"\" Position=\"0\\\">Basis<root Layer=\"True\" XMLPath=\"" + flst
				+ "\" Position=\"1\\2\">Flurstücke</root></root></root>", doc.DocumentElement.OuterXml);
			doc.Load(Path.Combine(export, "editiervorlagen.xml"));
			// Editiervorlagen is written in another form: one path element per theme, holding its
			// name and file path.
			Assert.Equal("<root><path Name=\"Adresse\">" + Path.Combine(dir, "Themen", "Editiervorlagen") + "\\adresse.xml</path></root>", doc.DocumentElement.OuterXml);
			// Each zoom is written as a name=path line.
			Assert.Equal(new[] { "Mitte=z/mitte.xml" }, File.ReadAllLines(Path.Combine(export, "ZoomMappe_Net.lst")));

			// from the theme window: the menu entry of a Fachbereich exports that one
			File.Delete(Path.Combine(export, "kataster.xml"));
			TestUtil.WithThemeWindow(dir, (host, tv) =>
			{
				// The message names the written file.
				Assert.Contains(Path.Combine(export, "kataster.xml") + " exportiert", TestUtil.CloseDialogs(() => Menu(tv, Node(tv, "Kataster"), "Fachbereichsbaum exportieren (TBIMS)")).Single());
				Assert.True(File.Exists(Path.Combine(export, "kataster.xml")));
				// without its line in fb.lst nothing is written, and the message says why
				File.Delete(Path.Combine(export, "kataster.xml"));
				// fb.lst now has no line for Kataster.
				File.WriteAllLines(Path.Combine(export, "fb.lst"), new[] { "Wasser=wasser.xml" });
				Assert.Contains("keinen Eintrag für den Fachbereich Kataster", TestUtil.CloseDialogs(() => Menu(tv, Node(tv, "Kataster"), "Fachbereichsbaum exportieren (TBIMS)")).Single());
				// No file is written after that message.
				Assert.False(File.Exists(Path.Combine(export, "kataster.xml")));
			});
		}
	}
}
