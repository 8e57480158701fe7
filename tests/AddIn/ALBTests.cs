/*
 * Exercises the parcel search window dwALBSuchenNAS and the parcel click tool inside a HostForm.
 * Each test calls Host, which fills a fresh PostgreSQL database from sql/alb.sql with four parcels
 * and their owners, points the window at it through the given port, and adds a polygon layer
 * "Flurstücke" holding parcels A and B. Items[2] toggles the window and Items[3] is the click
 * tool. The steps run inside TestUtil.CloseDialogs, whose returned dialog texts show whether any
 * message box came up.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ArcMapHost;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using XMLStructDockable;
using Xunit;

namespace Tests.AddIn
{
	public class ALBTests
	{
		[Fact]
		public void SearchListsParcelsAndChoosingOneShowsAndZoomsToIt()
		{
			using (HostForm host = Host("alb_suche", "5433", out dwALBSuchenNAS w))
			{
				// An empty list from CloseDialogs means that no dialog came up during any step of
				// the delegate.
				Assert.Empty(TestUtil.CloseDialogs(delegate
				{
					host.Click(host.Items[2]);
					Assert.True(host.Items[2].Command.Checked);
					// The combo lists are headed by "(alle)" and come out sorted, although Neudorf
					// 1002 and Kirchweg were inserted before Altdorf 1001 and Hauptstraße.
					Assert.Equal(new[] { "(alle)", "Altdorf/ 1001", "Neudorf/ 1002" }, Texts(w, "cbGemarkung"));
					Assert.Equal(new[] { "(alle)", "Musterstadt" }, Texts(w, "cbGemeinde"));
					Assert.Equal(new[] { "(alle)", "Hauptstraße", "Kirchweg" }, Texts(w, "cbStrasse"));
					Assert.Equal(new[] { "(alle)", "1/ Privat", "2/ Gemeinde" }, Texts(w, "cbEigentuemerart"));

					// Gemarkung and street: C lies in another street, D in another Gemarkung
					((ComboBox)w.Controls["cbGemarkung"]).SelectedIndex = 1;
					((ComboBox)w.Controls["cbStrasse"]).SelectedIndex = 1;
					((Button)w.Controls["btnSuchen"]).PerformClick();
					// Index 0 is "(alle)", so index 1 picks Altdorf and Hauptstraße. A and B
					// match, while C fails on street 0200 and D on Gemarkung 1002. A shows as
					// 12/3, and B, whose denominator is NULL, as plain 14.
					Assert.Equal(new[] { "Altdorf Flur 1 12/3", "Altdorf Flur 1 14" }, Texts(w, "lbFlurstuecke"));

					// Choosing a parcel shows its row and owners and zooms to it in the parcel layer
					SetExtent(host, 0, 0, 200, 150);
					ListBox result = (ListBox)w.Controls["lbFlurstuecke"];
					// Choosing A zooms to A's envelope, 0 to 100 on both axes, although the
					// L-shaped parcel leaves its upper right quarter empty.
					result.SelectedIndex = 0;
					Dictionary<string, string> details = Details(w);
					Assert.Equal("A", details["flstid"]);
					Assert.Equal("Altdorf", details["gemarkung"]);
					Assert.Equal("Hauptstraße", details["strasse"]);
					Assert.Equal(new[] { "Müller, Anna", "Müller, Bernd" }, Texts(w, "lvEigentuemer"));
					Assert.Equal(new double[] { 0, 0, 100, 100 }, TestUtil.Extent(host));

					// A parcel clicked in the map is not zoomed to again when chosen in the result
					SetExtent(host, 0, 0, 200, 150);
					host.Click(host.Items[3]);
					// The click tool chooses B at (75,75) first, so choosing B in the result
					// afterwards leaves the 200 by 150 extent unchanged.
					ClickAt(host, 75, 75);
					result.SelectedIndex = 1;
					Assert.Equal("B", Details(w)["flstid"]);
					Assert.Equal(new double[] { 0, 0, 200, 150 }, TestUtil.Extent(host));

					// Owner kind: only parcels with an owner of that kind
					((ComboBox)w.Controls["cbEigentuemerart"]).SelectedIndex = 2;
					((Button)w.Controls["btnSuchen"]).PerformClick();
					// Index 2 is "2/ Gemeinde". With Altdorf and Hauptstraße still selected, only
					// B qualifies, since C, the other parcel with a municipal owner, lies in
					// Kirchweg.
					Assert.Equal(new[] { "Altdorf Flur 1 14" }, Texts(w, "lbFlurstuecke"));
				}));
			}
		}

		[Fact]
		public void ClickOnParcelShowsItsDetails()
		{
			using (HostForm host = Host("alb_klick", "5433", out dwALBSuchenNAS w))
			{
				StatusBarClass status = (StatusBarClass)host.App.StatusBar;
				// A known 200 by 150 extent fixes the transformation that ClickAt uses to turn map
				// points into pixels.
				SetExtent(host, 0, 0, 200, 150);
				host.Click(host.Items[3]);
				Assert.Same(host.Items[3].Command, host.App.ActiveTool);
				Assert.Empty(TestUtil.CloseDialogs(delegate
				{
					// Inside the L-shaped parcel A: the window opens with its details
					ClickAt(host, 25, 25);
					Assert.True(w.Visible);
					Assert.Equal("A", Details(w)["flstid"]);
					// In the notch of A, inside B (A's envelope covers this point too)
					ClickAt(host, 75, 75);
					// B is found although A's envelope also contains (75,75), so the hit test
					// compares the point with A's actual ring and not just its envelope.
					Assert.Equal("B", Details(w)["flstid"]);
					Assert.Equal(new[] { "Gemeinde Musterstadt" }, Texts(w, "lvEigentuemer"));
					Assert.Equal("", status.get_Message(0));
					Assert.False(status.ProgressBarVisible);

					// Beside both: the details stay, status text and progress bar are cleared
					ClickAt(host, 150, 120);
					// (150,120) lies outside both parcels' envelopes, so nothing is found and the
					// details of B remain.
					Assert.Equal("B", Details(w)["flstid"]);
					Assert.Equal("", status.get_Message(0));
					Assert.False(status.ProgressBarVisible);
				}));
			}
		}

		[Fact]
		public void UnreachableDatabaseIsReportedOnceAndListsStayEmpty()
		{
			// Nothing listens on port 1
			using (HostForm host = Host("alb_fehler", "1", out dwALBSuchenNAS w))
			{
				// Port 1 makes the connection fail. Exactly one dialog reports the error, the
				// window still opens, and the Gemarkung list stays empty.
				Assert.Contains("Fehler bei der Flurstückssuche", Assert.Single(TestUtil.CloseDialogs(() => host.Click(host.Items[2]))));
				Assert.True(w.Visible);
				Assert.Empty(Texts(w, "cbGemarkung"));
			}
		}

		/// <summary>
		/// A host whose parcel window reads a fresh database (sql/alb.sql and four parcels) and whose map
		/// holds the parcel layer "Flurstücke": A is L-shaped (0,0)-(100,100) without its upper right
		/// quarter, B fills that quarter.
		/// </summary>
		private static HostForm Host(string database, string port, out dwALBSuchenNAS w)
		{
			string conn = TestUtil.FreshDatabase(database);
			TestUtil.Execute(conn, File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sql", "alb.sql")));
			TestUtil.Execute(conn, @"INSERT INTO gemarkung VALUES (1002, 'Neudorf'), (1001, 'Altdorf');
				INSERT INTO gemeinde VALUES (11, 'Musterstadt');
				INSERT INTO strasse VALUES ('0200', 'Kirchweg'), ('0100', 'Hauptstraße');
				INSERT INTO eigentuemerart VALUES ('1', 'Privat'), ('2', 'Gemeinde');
				INSERT INTO flurstueck VALUES ('B', 1001, 11, 1, 14, NULL, '0100', '7', 2500, 'Gartenland'), ('A', 1001, 11, 1, 12, 3, '0100', '5', 1250.5, 'Wohnbaufläche'),
					('C', 1001, 11, 2, 7, NULL, '0200', NULL, 800, 'Ackerland'), ('D', 1002, 11, 1, 1, NULL, '0100', '1', 300, 'Wald');
				INSERT INTO eigentuemer VALUES ('A', '1', 'Müller, Bernd', 'Hauptstraße 5', '1/2'), ('A', '1', 'Müller, Anna', 'Hauptstraße 5', '1/2'),
					('B', '2', 'Gemeinde Musterstadt', 'Rathausplatz 1', '1/1'), ('C', '2', 'Gemeinde Musterstadt', 'Rathausplatz 1', '1/1');");

			// FLSTLayer names the layer "Flurstücke" that is added to the focus map below. Port is
			// the only setting that differs between the tests.
			HostForm host = TestUtil.Host(new Dictionary<string, string> { ["DBTyp"] = "PostgreSQL", ["Server"] = "127.0.0.1", ["Port"] = port, ["Database"] = database, ["User"] = "postgres", ["Password"] = "", ["FLSTLayer"] = "Flurstücke" });
			w = (dwALBSuchenNAS)dwALBSuchenCommandNAS.m_dockableWindow.UserData;

			FieldsClass fields = new FieldsClass { new FieldClass { Name = "OBJECTID", Type = esriFieldType.esriFieldTypeOID },
				new FieldClass { Name = "Shape", Type = esriFieldType.esriFieldTypeGeometry, GeometryDef = new GeometryDefClass { GeometryType = esriGeometryType.esriGeometryPolygon } },
				new FieldClass { Name = "FLSTID", Type = esriFieldType.esriFieldTypeString } };
			IFeatureClass fc = new WorkspaceClass(Path.GetTempPath()).CreateFeatureClass("flurstuecke", fields, null, null, esriFeatureType.esriFTSimple, "Shape", "");
			// A's six vertices trace the L: the square (0,0)-(100,100) minus the quarter above and
			// to the right of (50,50). B's four vertices fill that quarter.
			Parcel(fc, "A", 0, 0, 100, 0, 100, 50, 50, 50, 50, 100, 0, 100);
			Parcel(fc, "B", 50, 50, 100, 50, 100, 100, 50, 100);
			((IMxDocument)host.App.Document).FocusMap.AddLayer(new FeatureLayerClass { Name = "Flurstücke", FeatureClass = fc });
			return host;
		}

		private static void Parcel(IFeatureClass fc, string id, params double[] xy)
		{
			object missing = Type.Missing;
			RingClass ring = new RingClass();
			// Consecutive xy pairs become vertices, and the first point is not repeated. An odd
			// count of numbers would throw on xy[i + 1].
			for (int i = 0; i < xy.Length; i += 2)
				ring.AddPoint(new PointClass(xy[i], xy[i + 1]), ref missing, ref missing);
			PolygonClass polygon = new PolygonClass();
			polygon.AddGeometry(ring, ref missing, ref missing);
			IFeature f = fc.CreateFeature();
			f.Shape = polygon;
			f.set_Value(fc.FindField("FLSTID"), id);
			f.Store();
		}

		/// <summary>A click with the current tool at the device pixel of the map point (x, y).</summary>
		private static void ClickAt(HostForm host, double x, double y)
		{
			((IMxDocument)host.App.Document).ActiveView.ScreenDisplay.DisplayTransformation.FromMapPoint(new PointClass(x, y), out int px, out int py);
			// Only OnMouseDown is sent, with button 1 and no shift keys. The tool receives no
			// mouse up.
			host.App.ActiveTool.OnMouseDown(1, 0, px, py);
		}

		private static void SetExtent(HostForm host, double xmin, double ymin, double xmax, double ymax)
		{
			IEnvelope e = new EnvelopeClass();
			e.PutCoords(xmin, ymin, xmax, ymax);
			((IMxDocument)host.App.Document).ActiveView.Extent = e;
		}

		private static string[] Texts(Control w, string name)
		{
			Control c = w.Controls[name];
			// A ListView gives each item's first column text. Any control that is neither a
			// ListView nor a ListBox is cast to ComboBox, and the cast throws if it is not one.
			IEnumerable<object> items = c is ListView ? ((ListView)c).Items.Cast<ListViewItem>().Select(i => (object)i.Text) : c is ListBox ? ((ListBox)c).Items.Cast<object>() : ((ComboBox)c).Items.Cast<object>();
			return items.Select(o => o.ToString()).ToArray();
		}

		private static Dictionary<string, string> Details(Control w)
		{
			return ((ListView)w.Controls["lvFlurstueck"]).Items.Cast<ListViewItem>().ToDictionary(i => i.Text, i => i.SubItems[1].Text);
		}
	}
}
