/*
 * The tests cover zoom folders. Each test writes a config.xml into its own temporary folder and
 * installs an AppConfig for it as the add-in's static configuration. It then opens the zoom window
 * with the toolbar command and drives its list boxes and the save dialog. The constructor must
 * therefore run before Start, and Dispose restores the previous configuration and deletes the
 * folder. Save answers the modal forms that the window's save button opens, using a WinForms
 * timer, because PerformClick does not return while they are shown. It returns their titles so
 * each test can check which prompts appeared.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using ArcMapHost;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using Npgsql;
using XMLStructDockable;
using Xunit;

namespace Tests.AddIn
{
	/// <summary>Zoom folders: the zoom window (toolbar command) lists, opens and saves them through the save dialog.</summary>
	public class ZoomTests : IDisposable
	{
		/// <summary>
		/// xUnit creates a new instance for each test, so each test gets its own folder.
		/// </summary>
		readonly string dir = Path.Combine(Path.GetTempPath(), "zoomtests_" + Guid.NewGuid().ToString("N"));
		/// <summary>
		/// The configuration in effect before the test is kept so that Dispose can put it back.
		/// </summary>
		readonly AppConfig oldConfig = DockableWindow1Command.config;
		readonly AppConfig cfg;
		HostForm host;
		ZoomMappeShowDw window;

		public ZoomTests()
		{
			Directory.CreateDirectory(dir);
			XmlDocument doc = new XmlDocument();
			// Saved folders are added as Zoom entries under the empty Zooms element, as the XPath
			// checks below show.
			doc.LoadXml("<configuration><user name='*'><Zooms/></user></configuration>");
			doc.Save(Path.Combine(dir, "config.xml"));
			// ZoomsDir points at the test folder, so saved zoom files land there.
			cfg = new AppConfig(doc) { sConfigPath = Path.Combine(dir, "config.xml"), sUser = "*", ZoomsDir = dir };
			DockableWindow1Command.config = cfg;
		}

		/// <summary>Starts the host (the add-in reads cfg) and shows the zoom window with the toolbar command.</summary>
		void Start()
		{
			TestUtil.ResetAddIn();
			host = new HostForm();
			host.Show();
			// The command whose ProgID ends in ZoomMappeSaveDwCommand opens the zoom window. Its
			// control is then taken from that command's static dockable window.
			host.Click(host.Items.Single(i => i.ProgID.EndsWith("ZoomMappeSaveDwCommand")));
			window = (ZoomMappeShowDw)ZoomMappeSaveDwCommand.m_dockableWindow.UserData;
		}

		public void Dispose()
		{
			// host is still null if a test failed before Start.
			if (host != null)
				host.Dispose();
			TestUtil.ResetAddIn();
			DockableWindow1Command.config = oldConfig;
			Directory.Delete(dir, true);
		}

		IActiveView View { get { return ((IMxDocument)host.App.Document).ActiveView; } }

		[Fact]
		public void FolderWithOneExtentZoomsMapAndCurrentViewSavedWithoutLayerIsListed()
		{
			// A folder with a single extent, entered directly in dictZooms before Start, so that
			// the window lists it.
			File.WriteAllText(Path.Combine(dir, "rathaus.xml"), "<Zoom ZoomMappe='Rathaus' EPSG='31467'><LowerLeft Xmin='3512000.5' Ymin='5400000'/><UpperRight Xmax='3514000' Ymax='5401500.75'/></Zoom>");
			cfg.dictZooms["Rathaus"] = Path.Combine(dir, "rathaus.xml");
			Start();
			ListBox zooms = Ctl<ListBox>(window, "lbZooms");
			Assert.Equal(new object[] { "Rathaus" }, zooms.Items.Cast<object>());
			// Selecting the folder sets the view to exactly the stored extent.
			zooms.SelectedItem = "Rathaus";
			AssertView(3512000.5, 5400000, 3514000, 5401500.75);

			// The current view, saved with no layer selected, becomes a listed folder
			View.Extent = Env(3500000.5, 5500000.25, 3501000, 5500800);
			// The map has no layer, so the only prompt is the name input box.
			Assert.Equal(new[] { "Betrachtungsraum bezeichnen" }, Save("Ansicht", f => { }));
			string path = cfg.dictZooms["Ansicht"];
			Assert.Equal(dir, Path.GetDirectoryName(path));
			Assert.Equal(new[] { 3500000.5, 5500000.25, 3501000, 5500800 }, Extent(Load(path).DocumentElement));
			Assert.Equal(path, Load(cfg.sConfigPath).SelectSingleNode("configuration/user/Zooms/Zoom[@name='Ansicht']/@path").Value);
			Assert.Equal(new object[] { "Rathaus", "Ansicht" }, zooms.Items.Cast<object>());
			// The view is moved away first, so the next check shows that selecting Ansicht really
			// zoomed.
			View.Extent = Env(1, 1, 2, 2);
			zooms.SelectedItem = "Ansicht";
			AssertView(3500000.5, 5500000.25, 3501000, 5500800);
		}

		[Fact]
		public void DefinitionByFieldSavesExtentPerValueListedInWindowAndOverwrites()
		{
			Start();
			// Four points carry Flur values 1, 1, 2 and 3.
			AddPoints("Punkte", "Flur", 1000, 2000, "1", 1200, 2300, "1", 1500, 2500, "2", 3000, 4000, "3");
			// Define by field, using the first field in the list.
			Action<Form> byFlur = f => { Ctl<RadioButton>(f, "rbDef").Checked = true; Ctl<CheckedListBox>(f, "cbFields").SetItemChecked(0, true); };
			Assert.Equal(new[] { "Betrachtungsraum bezeichnen" }, Save("Fluren", byFlur));
			XmlNodeList recs = Load(cfg.dictZooms["Fluren"]).SelectNodes("Zoom/Table/Fields/Record");
			// There is one Record for each distinct value, and its text is the value followed by
			// ";".
			Assert.Equal(new[] { "1;", "2;", "3;" }, recs.Cast<XmlNode>().Select(r => r.InnerText));
			// Flur 1 spans its two points: x 1000 to 1200, y 2000 to 2300.
			Assert.Equal(new double[] { 1000, 2000, 1200, 2300 }, Extent(recs[0]));
			// A single point is widened by 50 map units on each side
			Assert.Equal(new double[] { 1450, 2450, 1550, 2550 }, Extent(recs[1]));

			// The window lists the three extents of the folder and zooms to the chosen one
			Ctl<ListBox>(window, "lbZooms").SelectedItem = "Fluren";
			ListBox extents = Ctl<ListBox>(window, "lbExtents");
			Assert.Equal(new object[] { "1;", "2;", "3;" }, extents.Items.Cast<object>());
			extents.SelectedItem = "3;";
			// Flur 3 is the single point (3000, 4000). Widened by 50, that gives 2950, 3950 to
			// 3050, 4050.
			AssertView(2950, 3950, 3050, 4050);

			// Saving again under the same name overwrites the file and keeps one entry
			string path = cfg.dictZooms["Fluren"];
			// The second save asks about overwriting, and the default answer Yes confirms it.
			Assert.Equal(new[] { "Betrachtungsraum bezeichnen", "Betrachtungsraum überschreiben?" }, Save("Fluren", byFlur));
			Assert.Equal(new[] { "Fluren" }, cfg.dictZooms.Keys);
			Assert.Equal(path, cfg.dictZooms["Fluren"]);
			Assert.Single(Load(cfg.sConfigPath).SelectNodes("//Zoom[@name='Fluren']"));
		}

		[Fact]
		public void SelectionSavesExtentOfSelectedFeatures()
		{
			Start();
			IFeatureLayer lyr = AddPoints("Punkte", "Flur", 1000, 2000, "1", 1500, 2600, "2", 3000, 4000, "3");
			((IFeatureSelection)lyr).Add(lyr.FeatureClass.Search(null, false).NextFeature());
			((IFeatureSelection)lyr).SelectionSet.Add(1);
			Save("Auswahl", f => Ctl<RadioButton>(f, "rbSelektion").Checked = true);
			Assert.Equal(new double[] { 1000, 2000, 1500, 2600 }, Extent(Load(cfg.dictZooms["Auswahl"]).DocumentElement));
		}

		[Fact]
		public void FailedEvaluationAnsweredNoGivesLayerItsNameBack()
		{
			Start();
			IFeatureLayer lyr = AddPoints("Punkte", "Flur-Nr", 1000, 2000, "1");
			// With the hyphenated field name Flur-Nr, the definition-by-field save runs into an
			// evaluation error. It is answered No.
			List<string> titles = Save("x", f => { Ctl<RadioButton>(f, "rbDef").Checked = true; Ctl<CheckedListBox>(f, "cbFields").SetItemChecked(0, true); }, DialogResult.No);
			// Only the error box appears; no name is asked for.
			Assert.Equal(new[] { "Fehler beim Auswerten des Dissolve-Ergebnisses" }, titles);
			Assert.Equal("Punkte", lyr.Name);
			// Nothing is saved or registered.
			Assert.Empty(cfg.dictZooms);
		}

		[Fact]
		public void DatabaseThemeLoadsAndItsZoomFolderGetsZoomsTableAndTrigger()
		{
			string cs = TestUtil.FreshDatabase("zoomtests");
			// the table as the README makes it: the shape as WKB in a bytea column (the point 1000, 2000)
			TestUtil.Execute(cs, "CREATE TABLE public.flurstueck (id int, flur text, shape bytea); INSERT INTO public.flurstueck VALUES (1, '7', decode('01010000000000000000408f400000000000409f40', 'hex'))");
			Directory.CreateDirectory(Path.Combine(dir, "Themen"));
			File.WriteAllText(Path.Combine(dir, "Themen", "flst.xml"), "<LayerGroup Language='DE' Name='Flurstücke' Fachbereich='Kataster' TreePath='Kataster\\Flurstücke' Position='1' Layer='True' Group='False'>"
				+ "<NamedLayer><Name>flurstueck</Name><Title>Flurstücke DB</Title><Visible>True</Visible><Source><Database DirectConnect='False'><Type>PostgreSQL</Type>"
				+ "<Connection Authentication='DBMS' Version='SDE.Default'>127.0.0.1/zoomtests</Connection><ConnectionProperties SERVER='127.0.0.1,5433' DATABASE='zoomtests' USER='postgres' PASSWORD=''/>"
				+ "<Tables>public.flurstueck</Tables><Geometry>shape</Geometry></Database></Source></NamedLayer></LayerGroup>");
			// The theme folder and a readable Kataster Fachbereich must be in cfg before Start,
			// because the add-in reads cfg when it starts.
			cfg.lDirs.Add(Path.Combine(dir, "Themen"));
			cfg.lFbs.Add(new Fachbereich("Kataster") { read = true });
			Start();
			// loaded from the theme browser: the table's rows with their values and shapes
			host.Click(host.Items[0]);
			TreeView tv = (TreeView)host.DockArea.Controls.Find("tvThemen", true).Single();
			tv.SelectedNode = tv.Nodes[0].Nodes["Kataster"].Nodes["Flurstücke"];
			// Loading the theme is expected to raise no dialog.
			Assert.Empty(TestUtil.CloseDialogs(() => tv.ContextMenuStrip.Items.Cast<ToolStripItem>().Single(i => i.Text == "Thema laden").PerformClick()));
			host.RefreshState();
			host.LayerList.SelectedIndex = 0;
			IFeatureLayer lyr = (IFeatureLayer)((IMxDocument)host.App.Document).FocusMap.get_Layer(0);
			IFeature f = lyr.FeatureClass.Search(null, false).NextFeature();
			// Field 1 is flur, so the row inserted above yields "7" and its point.
			Assert.Equal(new object[] { "Flurstücke DB", esriGeometryType.esriGeometryPoint, "7", 1000.0, 2000.0 }, new object[] { lyr.Name, lyr.FeatureClass.ShapeType, f.get_Value(1), ((IPoint)f.Shape).X, ((IPoint)f.Shape).Y });

			Assert.Equal(new[] { "Betrachtungsraum bezeichnen" }, Save("Kataster", s => { }));
			Assert.Equal("public.flurstueck", Load(cfg.dictZooms["Kataster"]).SelectSingleNode("//Database/Tables").InnerText);
			// This row is inserted after the save, and afterwards public.zooms is expected to name
			// flurstueck as its source table.
			TestUtil.Execute(cs, "INSERT INTO public.flurstueck VALUES (2, '8', NULL)");
			Assert.Equal("public.flurstueck", Scalar(cs, "SELECT srctable FROM public.zooms"));
			// Saving again finds the zooms table ("<db>.public.zooms") and leaves it as it is
			Assert.Equal(new[] { "Betrachtungsraum bezeichnen", "Betrachtungsraum überschreiben?" }, Save("Kataster", s => { }));
			// PostgreSQL's count returns bigint, hence 1L. After two saves there is still exactly
			// one trigger of that name on the table.
			Assert.Equal(1L, Scalar(cs, "SELECT count(*) FROM pg_trigger WHERE tgname = 'trig_upd_zooms' AND tgrelid = 'public.flurstueck'::regclass"));
		}

		/// <summary>A point layer (x, y, value triples) added to the map and selected in the host's layer list.</summary>
		IFeatureLayer AddPoints(string name, string field, params object[] xyv)
		{
			// Every point layer uses EPSG 25832.
			IGeometryDef def = new GeometryDefClass { GeometryType = esriGeometryType.esriGeometryPoint, SpatialReference = new SpatialReferenceClass(25832) };
			IFields fields = new FieldsClass { new FieldClass { Name = "OBJECTID", Type = esriFieldType.esriFieldTypeOID },
				new FieldClass { Name = "Shape", Type = esriFieldType.esriFieldTypeGeometry, GeometryDef = def }, new FieldClass { Name = field, Type = esriFieldType.esriFieldTypeString } };
			IFeatureClass fc = new WorkspaceClass(dir).CreateFeatureClass(name, fields, null, null, esriFeatureType.esriFTSimple, "Shape", "");
			// xyv is read in steps of three: x, y, value.
			for (int i = 0; i < xyv.Length; i += 3)
			{
				IFeature f = fc.CreateFeature();
				f.Shape = new PointClass(Convert.ToDouble(xyv[i]), Convert.ToDouble(xyv[i + 1]));
				// Field 2 is the value field, after OBJECTID and Shape.
				f.set_Value(2, xyv[i + 2]);
				f.Store();
			}
			IFeatureLayer lyr = new FeatureLayerClass { Name = name, FeatureClass = fc };
			((IMxDocument)host.App.Document).FocusMap.AddLayer(lyr);
			host.RefreshState();
			// The first entry of the host's layer list is selected, because saving works with the
			// selected layer.
			host.LayerList.SelectedIndex = 0;
			return lyr;
		}

		/// <summary>
		/// Clicks "Speichern" in the zoom window; setup prepares the save dialog, whose "Speichern" is then clicked. An input box gets
		/// name, a message box the answer. Returns the titles of these boxes.
		/// </summary>
		List<string> Save(string name, Action<Form> setup, DialogResult answer = DialogResult.Yes)
		{
			List<string> titles = new List<string>();
			HashSet<Form> seen = new HashSet<Form>();
			// A WinForms timer ticks on the UI thread. It keeps ticking inside the message loops
			// of modal dialogs, so it can answer them while PerformClick is blocked.
			Timer timer = new Timer { Interval = 50 };
			timer.Tick += delegate
			{
				// seen makes sure each form is handled only once. ToList takes a snapshot because
				// closing forms changes OpenForms.
				foreach (Form f in Application.OpenForms.Cast<Form>().Where(x => x.Modal && seen.Add(x)).ToList())
				{
					if (f is ZoomMappeSaveFrm)
					{
						// The setup and the click are posted to the save form rather than run
						// inside the tick. The dialogs that the click opens are then handled by
						// later ticks.
						f.BeginInvoke((MethodInvoker)delegate
						{
							try { setup(f); Ctl<Button>(f, "btnSave").PerformClick(); }
							finally { if (f.DialogResult == DialogResult.None) f.DialogResult = DialogResult.Abort; }
						});
						// The save form itself is not counted among the returned titles.
						continue;
					}
					titles.Add(f.Text);
					TextBox box = f.Controls.OfType<TextBox>().FirstOrDefault();
					if (box != null)
						box.Text = name;
					// An input box is confirmed with OK after it gets the name. A message box gets
					// the caller's answer.
					f.DialogResult = box != null ? DialogResult.OK : answer;
					f.Close();
				}
			};
			timer.Start();
			try { Ctl<Button>(window, "btnSpeichern").PerformClick(); }
			finally { timer.Stop(); timer.Dispose(); }
			return titles;
		}

		void AssertView(double xmin, double ymin, double xmax, double ymax)
		{
			IEnvelope e = View.Extent;
			// The extents are compared exactly, with no tolerance.
			Assert.Equal(new[] { xmin, ymin, xmax, ymax }, new[] { e.XMin, e.YMin, e.XMax, e.YMax });
		}

		static IEnvelope Env(double xmin, double ymin, double xmax, double ymax)
		{
			IEnvelope e = new EnvelopeClass();
			e.PutCoords(xmin, ymin, xmax, ymax);
			return e;
		}

		static double[] Extent(XmlNode n)
		{
			// The invariant culture parses the "." decimals in these attributes whatever the
			// machine's locale is.
			return new[] { "LowerLeft/@Xmin", "LowerLeft/@Ymin", "UpperRight/@Xmax", "UpperRight/@Ymax" }
				.Select(x => double.Parse(n.SelectSingleNode(x).Value, CultureInfo.InvariantCulture)).ToArray();
		}

		static XmlDocument Load(string path)
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(path);
			return doc;
		}

		static object Scalar(string cs, string sql)
		{
			using (NpgsqlConnection c = new NpgsqlConnection(cs))
			{
				c.Open();
				// ExecuteScalar returns the first column of the first row.
				return new NpgsqlCommand(sql, c).ExecuteScalar();
			}
		}

		static T Ctl<T>(Control c, string name) where T : Control
		{
			// The search covers all nested controls. Indexing [0] throws if no control has the
			// name.
			return (T)c.Controls.Find(name, true)[0];
		}
	}
}
