/*
 * Integration tests of the raster manager menu in the theme window, run inside a HostForm on
 * generated data. Data writes two paletted TIFFs and one three-band TIFF with world files, plus a
 * config.xml naming the source and target folders. Each test opens a menu entry with Open, fills
 * the form's controls by name, clicks its button and then checks the map, the files written or the
 * renderers. Load, Catalog and Select must run in the order each test uses, because Catalog takes
 * whatever layer ends up on top.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using BitMiracle.LibTiff.Classic;
using ArcMapHost;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.DataSourcesFile;
using ESRI.ArcGIS.DataSourcesRaster;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using XMLStructDockable;
using Xunit;

namespace Tests.AddIn
{
	public class RasterTests
	{
		/// <summary>
		/// Colour tables of the two paletted rasters as RGB integers, with four entries each; both
		/// share their first entry.
		/// </summary>
		static readonly int[] Pal1 = { 0x0000FF, 0x00FF00, 0xFF0000, 0x00FFFF }, Pal2 = { 0x0000FF, 0xFFFFFF, 0xFFFF00, 0x808080 };

		/// <summary>Rasters with world files: pal1 (x 0..4) and pal2 (x 4..8) paletted at y 0..3, rgb (x 0..8) at y 3..6; config.xml lists
		/// the folder and "kacheln" as source folders and "kat" as target folder.</summary>
		static string Data()
		{
			// Each call gets a fresh folder under the temp path, so tests never see each other's
			// files.
			string dir = Path.Combine(Path.GetTempPath(), "raster_" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path.Combine(dir, "kat"));
			Directory.CreateDirectory(Path.Combine(dir, "kacheln"));
			Raster(dir, "pal1", 0, 3, 4, Pal1, (x, y) => (x + y) % 4);
			Raster(dir, "pal2", 4, 3, 4, Pal2, (x, y) => (x + 2 * y) % 4);
			// pal2's colour map as other programs write it: 16-bit values that are not multiples of 257 (grey 128 as 33096)
			using (Tiff tif = Tiff.Open(Path.Combine(dir, "pal2.tif"), "r+"))
			{
				// Takes the red, green and blue arrays of the colour map, adds 200 to every value
				// below 65535, and writes them back with RewriteDirectory so the change lands in
				// the existing file.
				ushort[][] map = tif.GetField(TiffTag.COLORMAP).Take(3).Select(c => c.ToUShortArray().Select(v => (ushort)(v < 65535 ? v + 200 : v)).ToArray()).ToArray();
				tif.SetField(TiffTag.COLORMAP, map[0], map[1], map[2]);
				tif.RewriteDirectory();
			}
			// Three bands: red is 10·x, green 20·y and blue always 7, so the pixel at column 3,
			// row 1 reads 30, 20, 7.
			Raster(dir, "rgb", 0, 6, 8, null, (x, y) => 10 * x, (x, y) => 20 * y, (x, y) => 7);
			// The order of the srcDir entries sets the combo box indices: the data folder is 0 and
			// "kacheln" is 1.
			File.WriteAllText(Path.Combine(dir, "config.xml"), "<configuration><user name='*'><raster><srcDir>" + dir + "</srcDir><srcDir>" + Path.Combine(dir, "kacheln")
				+ "</srcDir><destDir>" + Path.Combine(dir, "kat") + "</destDir></raster></user></configuration>");
			return dir;
		}

		static void Raster(string dir, string name, double left, double top, int w, int[] palette, params Func<int, int, int>[] bands)
		{
			// Each band function becomes w·3 bytes in row order, where byte i belongs to x = i % w
			// and y = i / w; every raster is 3 rows high.
			RasterFiles.WritePixels(Path.Combine(dir, name + ".tif"), w, 3, bands.Select(f => Enumerable.Range(0, w * 3).Select(i => (byte)f(i % w, i / w)).ToArray()).ToArray(), palette);
			// Pixel size 1 by -1, with the centre of the top-left pixel at (left + 0.5, top -
			// 0.5). For pal2 that gives 4.5 and 2.5, so it covers x 4..8 and y 0..3.
			File.WriteAllText(Path.Combine(dir, name + ".tfw"), string.Format(CultureInfo.InvariantCulture, "1\n0\n0\n-1\n{0}\n{1}\n", left + 0.5, top - 0.5));
		}

		static void WithHost(Action<HostForm, string> test)
		{
			string dir = Data();
			// The theme window opens over the generated folder, and the test also receives that
			// folder to locate its files.
			TestUtil.WithThemeWindow(dir, (host, tv) => test(host, dir));
		}

		/// <summary>Opens a form from the theme tree's menu "Rasterdatenmanager".</summary>
		static Form Open(HostForm host, string entry)
		{
			TreeView tv = (TreeView)host.DockArea.Controls.Find("tvThemen", true).Single();
			ToolStripMenuItem menu = (ToolStripMenuItem)tv.ContextMenuStrip.Items.Cast<ToolStripItem>().Single(i => i.Text == "Rasterdatenmanager");
			menu.DropDownItems.Cast<ToolStripItem>().Single(i => i.Text == entry).PerformClick();
			// The form just opened by the click is taken as the last one in Application.OpenForms.
			return Application.OpenForms.Cast<Form>().Last();
		}

		static T Get<T>(Form f, string name) where T : Control
		{
			return (T)f.Controls.Find(name, true).Single();
		}

		static IMap Map(HostForm host)
		{
			return ((IMxDocument)host.App.Document).FocusMap;
		}

		static void Load(HostForm host, string filter)
		{
			Form f = Open(host, "Rasterdateien laden");
			// Index 0 is the data folder itself.
			Get<ComboBox>(f, "cboSrcDirs").SelectedIndex = 0;
			Get<TextBox>(f, "tbFilter").Text = filter;
			Get<Button>(f, "btnLaden").PerformClick();
			f.Close();
		}

		static IRasterCatalogLayer Catalog(HostForm host, string name, bool overview = false)
		{
			Form f = Open(host, "Rasterdatenkatalog erzeugen");
			Get<ComboBox>(f, "cboSrcDirs").SelectedIndex = 0;
			Get<MaskedTextBox>(f, "mtbName").Text = name;
			Get<CheckBox>(f, "cbShowShape").Checked = overview;
			Get<Button>(f, "btnErzeugen").PerformClick();
			// The new catalog is expected as layer 0, on top of the map.
			return (IRasterCatalogLayer)Map(host).get_Layer(0);
		}

		/// <summary>Selects the layer in the host's table of contents.</summary>
		static void Select(HostForm host, ILayer layer)
		{
			// RefreshState brings LayerList in line with the map first, so the layer index matches
			// the list index.
			host.RefreshState();
			host.LayerList.SelectedIndex = Enumerable.Range(0, Map(host).LayerCount).Single(i => Map(host).get_Layer(i) == layer);
		}

		static string[] Names(HostForm host)
		{
			return Enumerable.Range(0, Map(host).LayerCount).Select(i => Map(host).get_Layer(i).Name).ToArray();
		}

		[Fact]
		public void LoadRasters_AddsEveryRasterHiddenZoomsToThemAndKeepsTheFilter()
		{
			WithHost((host, dir) =>
			{
				Load(host, "*.*");
				// All three files in the data folder are added; "*.*" matches every file that
				// holds a raster.
				Assert.Equal(new[] { "pal1.tif", "pal2.tif", "rgb.tif" }, Names(host).OrderBy(n => n));
				IRasterLayer pal1 = (IRasterLayer)Enumerable.Range(0, 3).Select(Map(host).get_Layer).Single(l => l.Name == "pal1.tif");
				Assert.Equal(Path.Combine(dir, "pal1.tif"), pal1.FilePath);
				// The paletted raster gets a unique value renderer with one class for each of its
				// four colours.
				Assert.Equal(4, ((IRasterUniqueValueRenderer)pal1.Renderer).get_ClassCount(0));
				// Only rgb.tif, the raster without a colour map, gets an RGB renderer.
				Assert.Single(Enumerable.Range(0, 3).Select(i => ((IRasterLayer)Map(host).get_Layer(i)).Renderer).OfType<IRasterRGBRenderer>());
				Assert.All(Enumerable.Range(0, 3), i => Assert.False(Map(host).get_Layer(i).Visible));
				IEnvelope e = ((IActiveView)Map(host)).Extent;
				// The view's extent is the union of the rasters: x 0..8 and y 0..6.
				Assert.Equal(new[] { 0.0, 0, 8, 6 }, new[] { e.XMin, e.YMin, e.XMax, e.YMax });
				// The filter just used is stored in config.xml as a srcFilter entry.
				Assert.Contains("*.*", XDocument.Load(Path.Combine(dir, "config.xml")).Descendants("srcFilter").Select(x => x.Value));
			});
		}

		[Fact]
		public void CreateCatalog_FootprintsTableAndLayerOfTheTopRastersKind_AlsoUnderItsOwnLayers()
		{
			WithHost((host, dir) =>
			{
				// Loading one raster at a time leaves pal1 on top, then pal2, then rgb.
				Load(host, "rgb*");
				Load(host, "pal2*");
				Load(host, "pal1*");
				IRasterCatalogLayer cat = Catalog(host, "kat", true);
				// The catalog and its footprint layer are placed above the rasters.
				Assert.Equal(new[] { "kat", "Uebersicht_kat_u", "pal1.tif", "pal2.tif", "rgb.tif" }, Names(host));
				// The catalog reuses the renderer object of pal1, the top raster.
				Assert.Same(((IRasterLayer)Map(host).get_Layer(2)).Renderer, cat.Renderer);
				// Only rasters of pal1's kind, the two paletted ones, enter the catalog; rgb.tif
				// is left out.
				Assert.Equal(new[] { "pal1.tif", "pal2.tif" }, Enumerable.Range(0, cat.CatalogTable.Size).Select(i => Path.GetFileName(cat.CatalogTable.get_RasterDataset(i).CompleteName)));

				// Footprints and the catalog table are written into the "kat" target folder from
				// config.xml.
				IFeatureWorkspace ws = (IFeatureWorkspace)new ShapefileWorkspaceFactoryClass().OpenFromFile(Path.Combine(dir, "kat"), 0);
				IFeatureClass footprints = ws.OpenFeatureClass("kat_u");
				ICursor rows = ((ITable)footprints).Search(null, false);
				// Reads a row's image path and bounds, in this field order, for comparison.
				Func<IRow, object[]> values = r => new[] { "Image", "XMin", "YMin", "XMax", "YMax" }.Select(f => r.get_Value(footprints.FindField(f))).ToArray();
				Assert.Equal(new object[] { Path.Combine(dir, "pal1.tif"), 0.0, 0.0, 4.0, 3.0 }, values(rows.NextRow()));
				Assert.Equal(new object[] { Path.Combine(dir, "pal2.tif"), 4.0, 0.0, 8.0, 3.0 }, values(rows.NextRow()));
				IEnvelope e = ((IGeoDataset)footprints).Extent;
				Assert.Equal(new[] { 0.0, 0, 8, 3 }, new[] { e.XMin, e.YMin, e.XMax, e.YMax });
				// The catalog table "kat" holds one row for each of the two rasters.
				Assert.Equal(2, ws.OpenTable("kat").RowCount(null));

				// a second catalog, with the first one and its overview on top of the rasters
				Assert.Equal(2, Catalog(host, "kat2").CatalogTable.Size);
			});
		}

		[Fact]
		public void UnifyColormaps_WritesCopiesWithOneSharedColormapAndTheSameColours()
		{
			WithHost((host, dir) =>
			{
				Load(host, "pal2*");
				Load(host, "pal1*");
				// The new catalog is selected in the table of contents as input for the colour map
				// form.
				Select(host, Catalog(host, "kat"));
				// The form needs a selected catalog layer; its list box reports the outcome.
				Form f = Open(host, "Colormaps vereinheitlichen");
				Get<Button>(f, "btnErzeugen").PerformClick();
				Assert.Contains("Bearbeitung erfolgreich abgeschlossen.", Get<ListBox>(f, "listBox1").Items.Cast<string>());
				f.Close();
				int w, h;
				int[] pal, cpyPal;
				foreach (string name in new[] { "pal1", "pal2" })
				{
					byte[] orig = RasterFiles.ReadPixels(Path.Combine(dir, name + ".tif"), out w, out h, out pal)[0];
					byte[] cpy = RasterFiles.ReadPixels(Path.Combine(dir, name + "_cpy.tif"), out w, out h, out cpyPal)[0];
					// the union of the colour maps in their order (pal1's unused entries are black)
					Assert.Equal(Pal1.Concat(new[] { 0 }).Concat(Pal2.Skip(1)), cpyPal.Take(8));
					// Every pixel of the copy shows the same colour through the shared map as the
					// original shows through its own map.
					Assert.Equal(orig.Select(v => pal[v]), cpy.Select(v => cpyPal[v]));
					// The copy's world file matches the original's, so it lies in the same place.
					Assert.Equal(File.ReadAllText(Path.Combine(dir, name + ".tfw")), File.ReadAllText(Path.Combine(dir, name + "_cpy.tfw")));
				}
			});
		}

		[Fact]
		public void Kacheln_ExportsTheFullExtentAsTilesWithWorldFiles()
		{
			WithHost((host, dir) =>
			{
				Load(host, "*.tif");
				Form f = Open(host, "Ansicht in Kacheln exportieren");
				// Index 1 writes the tiles into the "kacheln" folder.
				Get<ComboBox>(f, "cboSrcDirs").SelectedIndex = 1;
				// Resolution 12 in dpi, compared with the screen's 96, shrinks each 800 × 600 view
				// to 100 × 75 pixels.
				Get<TextBox>(f, "tbAufloesung").Text = "12";
				Get<TextBox>(f, "tbFileNames").Text = "k";
				Assert.Contains("erfolgreich", TestUtil.CloseDialogs(() => Get<Button>(f, "btnLaden").PerformClick()).Single());
				f.Close();
				// Eight files means four tiles, each a TIF with a TFW.
				Assert.Equal(8, Directory.GetFiles(Path.Combine(dir, "kacheln")).Length);
				for (int i = 1; i <= 2; i++)
					for (int j = 1; j <= 2; j++)
					{
						// In "k" + i + "_" + j, i counts rows from the top and j counts columns.
						string tile = Path.Combine(dir, "kacheln", "k" + i + "_" + j);
						int w, h;
						int[] pal;
						RasterFiles.ReadPixels(tile + ".tif", out w, out h, out pal);
						// the view's 800 x 600 pixels per tile at 12 of 96 dpi
						Assert.Equal(new[] { 100, 75 }, new[] { w, h });
						double[] world = File.ReadAllLines(tile + ".tfw").Select(l => double.Parse(l, CultureInfo.InvariantCulture)).ToArray();
						// The extent 8 × 6 is split into 2 × 2 tiles of 4 × 3, and 4 / 100 = 3 /
						// 75 = 0.04 per pixel. Tile (i, j) begins at x (j - 1)·4 and y 6 - (i -
						// 1)·3, moved by half a pixel (0.02). Rounding removes floating point
						// noise.
						Assert.Equal(new[] { 0.04, 0, 0, -0.04, (j - 1) * 4 + 0.02, 6 - (i - 1) * 3 - 0.02 }, world.Select(v => Math.Round(v, 9)));
					}
			});
		}

		/// <summary>A class-info renderer of no special kind, as ArcMap's colour map renderer.</summary>
		class ColormapRenderer : RasterRendererBase, IRasterRendererClassInfo
		{
			/// <summary>
			/// One class covering 0..255, drawn in 0x123456.
			/// </summary>
			public int ClassCount { get { return 1; } }
			public void QueryNumberClass(int index, out double min, out double max, out int color) { min = 0; max = 255; color = 0x123456; }
		}

		[Fact]
		public void ToolSetTransparency_MakesTheClickedValueTransparentForEachRendererKind()
		{
			WithHost((host, dir) =>
			{
				Load(host, "rgb*");
				IRasterCatalogLayer rgb = Catalog(host, "rgbkat");
				Load(host, "pal2*");
				Load(host, "pal1*");
				IRasterCatalogLayer cat = Catalog(host, "kat");
				// Clicking the command item makes the transparency tool the active tool.
				host.Click(host.Items.Single(i => i.ProgID == "XMLStructDockable.ToolSetTransparency"));
				Action<double, double> click = (x, y) =>
				{
					int px, py;
					((IActiveView)Map(host)).ScreenDisplay.DisplayTransformation.FromMapPoint(new PointClass(x, y), out px, out py);
					// Converts the map point to screen pixels and presses button 1 with the active
					// tool; no message box may appear.
					Assert.Empty(TestUtil.CloseDialogs(() => host.App.ActiveTool.OnMouseDown(1, 0, px, py)));
				};
				Select(host, rgb);
				// Map point (3.5, 4.5) is column 3 and row 1 of rgb, since 6 - 4.5 = 1.5, so its
				// values are 30, 20 and 7.
				click(3.5, 4.5);
				Assert.True(((IRasterStretch2)rgb.Renderer).Background);
				Assert.Equal(new double[] { 30, 20, 7 }, ((IRasterStretch2)rgb.Renderer).BackgroundValue);

				// pixel (1, 1) of pal2, right of pal1 (the catalog's first raster), has value 3
				Select(host, cat);
				// Column 1, row 1 of pal2 holds (1 + 2·1) % 4 = 3.
				click(5.5, 1.5);
				IRasterUniqueValueRenderer uv = (IRasterUniqueValueRenderer)cat.Renderer;
				// Only class 3 gets a null colour; the other three keep theirs.
				Assert.Equal(new[] { false, false, false, true }, Enumerable.Range(0, 4).Select(c => ((IFillSymbol)uv.get_Symbol(0, c)).Color.NullColor));

				RasterStretchColorRampRendererClass stretch = new RasterStretchColorRampRendererClass();
				cat.Renderer = stretch;
				click(5.5, 1.5);
				// For a stretch renderer the clicked value becomes the background value.
				Assert.Equal((byte)3, stretch.BackgroundValue);

				// Breaks -1, 1.5 and 9 make two classes, and the value 3 falls into the upper one.
				RasterClassifyColorRampRendererClass classify = new RasterClassifyColorRampRendererClass { ClassCount = 2 };
				classify.set_Break(0, -1);
				classify.set_Break(1, 1.5);
				classify.set_Break(2, 9);
				cat.Renderer = classify;
				click(5.5, 1.5);
				// The clicked value's whole class, 1.5 to 9, is excluded.
				Assert.Equal(new[] { 1.5, 9 }, classify.ExcludeRanges);

				// a new unique value renderer from the value attribute table, which is written beside the raster
				cat.Renderer = new ColormapRenderer();
				click(5.5, 1.5);
				uv = (IRasterUniqueValueRenderer)cat.Renderer;
				// The value attribute table is written as a dBASE file beside the raster.
				Assert.True(File.Exists(Path.Combine(dir, "pal2.tif.vat.dbf")));
				Assert.True(((IFillSymbol)uv.get_Symbol(0, 3)).Color.NullColor);
				// Value 1 keeps pal2's colour map entry.
				Assert.Equal(Pal2[1], ((IFillSymbol)uv.get_Symbol(0, 1)).Color.RGB);

				// a raster without a colour map (as elevation data): the other values keep the colour of their class
				rgb.Renderer = new ColormapRenderer();
				Select(host, rgb);
				click(3.5, 4.5);
				// Without a colour map, class 1 takes the colour the replaced ColormapRenderer
				// reports for its class.
				Assert.Equal(0x123456, ((IFillSymbol)((IRasterUniqueValueRenderer)rgb.Renderer).get_Symbol(0, 1)).Color.RGB);
			});
		}
	}
}
