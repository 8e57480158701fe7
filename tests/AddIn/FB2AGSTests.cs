/*
 * Tests publishing a Fachbereich of the theme tree for a web client. ProgramDir builds a fresh
 * program folder with config.xml, a one-point shapefile, a registered WMS layer tree, an ArcGIS
 * Server service catalog and four theme files. PublishTwice clicks the tree's context-menu entry
 * twice and hands the dialog texts to a check, and Rows reads the database back as pipe-joined
 * strings. A second run must replace rows, not add to them. ArcGISFunc keeps its logger,
 * connection string and connection in static fields, which the tests clear or close around each
 * use.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.GISClient;
using Npgsql;
using XMLStructDockable;
using Xunit;

namespace Tests.AddIn
{
	public class FB2AGSTests
	{
		/// <summary>
		/// The schema script is taken from the sql folder beside the assembly that contains
		/// ArcGISFunc.
		/// </summary>
		static readonly string Schema = Path.Combine(Path.GetDirectoryName(typeof(ArcGISFunc).Assembly.Location), "sql", "fb2ags.sql");

		/// <summary>A program folder whose config.xml names the database and the export folder "export"; Fachbereich Umwelt: a point shapefile and a WMS; Dienste: an ArcGIS Server map service and feature service.</summary>
		static string ProgramDir(string connString)
		{
			string dir = Path.Combine(Path.GetTempPath(), "fb2ags_" + Guid.NewGuid().ToString("N")), data = Path.Combine(dir, "daten");
			Directory.CreateDirectory(Path.Combine(dir, "Themen"));
			Directory.CreateDirectory(data);
			// The group leser holds the current Windows user in lower case and may read both
			// Fachbereiche. tbimsexport sends exported files to the folder export under dir.
			File.WriteAllText(Path.Combine(dir, "config.xml"), "<configuration><add key='ConnString' value='" + connString + "'/><add key='serverAdress' value='http://127.0.0.1:6080/arcgis/'/>"
				+ "<user name='*'><tree><dirs><dir>Themen</dir></dirs></tree><fachbereiche><fb name='Umwelt'><permissions><group name='leser' read='true'/></permissions></fb>"
				+ "<fb name='Dienste'><permissions><group name='leser' read='true'/></permissions></fb></fachbereiche><groups><group name='leser'><user>"
				+ Environment.UserName.ToLower() + "</user></group></groups><tbimsexport>" + Path.Combine(dir, "export") + "</tbimsexport></user></configuration>");
			IFeatureClass fc = TestUtil.PointShapefile(data, "brunnen");
			IFeature f = fc.CreateFeature();
			f.Shape = new PointClass(4500010, 5500010);
			f.Store();
			// Registers the WMS under its URL in a static table. The root Geobasis holds Karten
			// (name karten), which holds DGK 5 (name dgk5), the layer that the Grundkarte theme
			// selects.
			WMSConnectionNameClass.Services["http://127.0.0.1/test-wms"] = new WMSLayerDescriptionClass { Title = "Geobasis", Children = { new WMSLayerDescriptionClass { Name = "karten", Title = "Karten", Children = { new WMSLayerDescriptionClass { Name = "dgk5", Title = "DGK 5" } } } } };
			// the ArcGIS Server's services: the stand-in's catalog beside its assembly
			File.WriteAllText(Path.Combine(Path.GetDirectoryName(typeof(AGSServerConnectionClass).Assembly.Location), "agsservices.txt"), "http://127.0.0.1:6080/arcgis/services Geo/Karte MapServer\nhttp://127.0.0.1:6080/arcgis/services Geo/Punkte FeatureServer\n");

			// The fourth argument is the theme's position in the tree, and the menu ids follow it.
			// Brunnen at 1\1 becomes fb_Umwelt_1_1 under group fb_Umwelt_1, and Grundkarte at 2
			// becomes fb_Umwelt_2.
			TestUtil.Theme(dir, "brunnen", @"Umwelt\Wasser\Brunnen", @"1\1", "<NamedLayer><Name>brunnen</Name><Title>Brunnen</Title><Active>True</Active><Visible>True</Visible>"
				+ "<Source><Shape><Dir>" + data + "</Dir><File>brunnen.shp</File></Shape></Source><Table><Fields><Field Name='NAME' Visible='True' Type='String' Alias='Bezeichnung'/></Fields></Table>"
				+ "<GIS><ArcView3/><ArcGIS/><Geomedia/></GIS></NamedLayer>");
			File.WriteAllText(Path.Combine(dir, "Themen", "brunnen.sld"), "<StyledLayerDescriptor><NamedLayer><Name>brunnen</Name><UserStyle><FeatureTypeStyle>"
				+ "<SemanticTypeIdentifier>generic:point</SemanticTypeIdentifier></FeatureTypeStyle></UserStyle></NamedLayer></StyledLayerDescriptor>");
			TestUtil.Theme(dir, "grundkarte", @"Umwelt\Grundkarte", "2", Web("WMS='true'", "http://127.0.0.1/test-wms", "<Layer Name='dgk5' TOCPath='Karten£DGK 5'/>"));
			// The map service theme lists layers 0 and 1, which become its two rows in the layers
			// table. The feature service theme lists none.
			TestUtil.Theme(dir, "karte", @"Dienste\Karte", "1", Web("WMS='false' AGS='true'", "http://127.0.0.1:6080/arcgis/rest/services/Geo/Karte/MapServer", "<Layer Name='0' TOCPath='Straßen'/><Layer Name='1' TOCPath='Gewässer'/>"));
			TestUtil.Theme(dir, "punkte", @"Dienste\Punkte", "2", Web("WMS='false' AGS='true'", "http://127.0.0.1:6080/arcgis/rest/services/Geo/Punkte/FeatureServer", ""));
			return dir;
		}

		static string Web(string type, string url, string layers)
		{
			return "<NamedLayer " + type + "><MapUrl>" + url + "</MapUrl><Version/><SRS/><BackgroundColor/><Transparency/><Format/><Title>Karte</Title><Layers ListAllLayers='False'>" + layers + "</Layers></NamedLayer>";
		}

		/// <summary>Publishes the Fachbereich twice through the theme tree's menu entry in the host, checks the messages shown and the program folder, and deletes it.</summary>
		static void PublishTwice(string dir, string fb, Action<List<string>> check)
		{
			// The static logger and connection string are cleared before and after, so values from
			// another test cannot carry over.
			ArcGISFunc.Logger = null;
			ArcGISFunc.ConnString = null;
			try
			{
				TestUtil.WithThemeWindow(dir, (host, tv) =>
				{
					tv.SelectedNode = tv.Nodes[0].Nodes[fb];
					ToolStripItem item = tv.ContextMenuStrip.Items.Cast<ToolStripItem>().Single(i => i.Text == "Fachbereich für den Web-Client veröffentlichen");
					// Both clicks run inside one CloseDialogs, so check receives the dialogs of
					// both publications in order.
					check(TestUtil.CloseDialogs(() => { item.PerformClick(); item.PerformClick(); }));
				});
			}
			finally
			{
				ArcGISFunc.Logger = null;
				ArcGISFunc.ConnString = null;
			}
		}

		static string Database(string name)
		{
			string conn = TestUtil.FreshDatabase(name);
			TestUtil.Execute(conn, File.ReadAllText(Schema));
			return conn;
		}

		static List<string> Rows(string conn, string sql)
		{
			List<string> rows = new List<string>();
			using (NpgsqlConnection c = new NpgsqlConnection(conn))
			{
				c.Open();
				using (NpgsqlDataReader r = new NpgsqlCommand(sql, c).ExecuteReader())
					while (r.Read())
						rows.Add(string.Join("|", Enumerable.Range(0, r.FieldCount).Select(r.GetValue)));
			}
			return rows;
		}

		[Fact]
		public void PublishingAFachbereichWritesItsRowsDocumentsAndLog()
		{
			string conn = Database("fb2ags_job"), dir = ProgramDir(conn), export = Path.Combine(dir, "export");
			// another Fachbereich was published before: Umwelt's menu row gets the key 2
			TestUtil.Execute(conn, "INSERT INTO fachbereich (name, json) VALUES ('Wasser', '[]')");
			PublishTwice(dir, "Umwelt", messages =>
			{
				// There is one dialog per publication, and messages[1] belongs to the second.
				Assert.Equal(2, messages.Count);
				Assert.Contains("Fachbereich Umwelt veröffentlicht, siehe Protokoll " + Path.Combine(export, "TB4AGS.log"), messages[1]);

				// There is still one row per theme after two runs. Brunnen's URL uses the
				// fb_Umwelt folder of the server given as serverAdress, and Grundkarte keeps its
				// WMS URL.
				Assert.Equal(new[] { "Brunnen|ags_dynamic|http://127.0.0.1:6080/arcgis/rest/services/fb_Umwelt/Brunnen/MapServer|1|", "Grundkarte|wms|http://127.0.0.1/test-wms|1|" },
					Rows(conn, "SELECT * FROM agservices ORDER BY name"));
				Assert.Equal(new[] { "1|Grundkarte|Grundkarte|dgk5|Grundkarte|", "2|Brunnen|Brunnen|0|Brunnen|" }, Rows(conn, "SELECT * FROM thema ORDER BY idx"));
				// Only the shapefile theme has a layers row. It holds its fields FID, Shape and
				// NAME, with NAME under its alias Bezeichnung from the theme, and a map tip on
				// NAME.
				Assert.Equal(new[] { "Brunnen|0|Brunnen|[{\"name\":\"FID\",\"alias\":\"FID\"},{\"name\":\"Shape\",\"alias\":\"Shape\"},{\"name\":\"NAME\",\"alias\":\"Bezeichnung\"}]|${NAME}" },
					Rows(conn, "SELECT * FROM layers"));
				// the menu: the Fachbereich, its themes and groups (ids from the tree positions), each theme with its thema.idx
				Assert.Equal(new[] { "2|Umwelt|[{\"name\":\"Umwelt\",\"id\":\"fb_Umwelt\",\"parent\":\"fb\",\"type\":\"group\",\"keep\":true},"
					+ "{\"parent\":\"fb_Umwelt\",\"keep\":true,\"name\":\"Grundkarte\",\"id\":\"fb_Umwelt_2\",\"type\":\"layer\",\"treetype\":\"web\", \"lyrIdx\":\"1\"},"
					+ "{\"parent\":\"fb_Umwelt\",\"keep\":true,\"name\":\"Wasser\",\"id\":\"fb_Umwelt_1\",\"type\":\"group\"},"
					+ "{\"parent\":\"fb_Umwelt_1\",\"keep\":true,\"name\":\"Brunnen\",\"id\":\"fb_Umwelt_1_1\",\"type\":\"layer\",\"treetype\":\"point\", \"lyrIdx\":\"2\"}]" },
					Rows(conn, "SELECT * FROM fachbereich WHERE name = 'Umwelt'"));

				// The exported .mxd files are read as XML. Brunnen's has one feature layer on the
				// shapefile, and Grundkarte's has a layer whose source is the WMS URL.
				XElement mxd = XElement.Load(Path.Combine(export, "sd", "Brunnen.mxd"));
				Assert.Equal(new[] { "Brunnen", "Beispiel Geodaten AG" }, new[] { (string)mxd.Attribute("Title"), (string)mxd.Attribute("Author") });
				Assert.Equal(new[] { "Brunnen|FeatureLayerClass|" + Path.Combine(dir, "daten") + "|brunnen" }, mxd.Descendants("Layer").Select(l => l.Attribute("Name").Value + "|" + l.Attribute("Type").Value + "|" + l.Attribute("Workspace").Value + "|" + l.Attribute("Dataset").Value));
				Assert.Equal("http://127.0.0.1/test-wms", XElement.Load(Path.Combine(export, "sd", "Grundkarte.mxd")).Element("Map").Element("Layer").Attribute("Source").Value);
				// ArcGIS's Python is not on this machine: the service definition is not made, the log says why, and publishing goes on
				string log = File.ReadAllText(Path.Combine(export, "TB4AGS.log"));
				// The log records the Python command that was to build Brunnen's service
				// definition, with the sd folder, the service name Brunnen and the folder
				// fb_Umwelt.
				Assert.Contains("C:\\Python27\\ArcGIS10.4\\python.exe \"" + dir + "\\MXD2SD.py\" -w " + Path.Combine(export, "sd") + Path.DirectorySeparatorChar + " -c \"\" -s Brunnen -f fb_Umwelt -t \"Brunnen\"", log);
				// Splitting on the phrase and subtracting one counts its occurrences: once per
				// publication, with two themes each time.
				Assert.Equal(2, log.Split(new[] { "2 Themen im Fachbereich gefunden" }, StringSplitOptions.None).Length - 1);
				// the key of the Fachbereich's row, when it is inserted and when it is updated
				Assert.Equal(2, log.Split(new[] { "laufende Nummer FB2\n" }, StringSplitOptions.None).Length - 1);
				Assert.DoesNotContain("fehlgeschlagen", log);
				Assert.DoesNotContain("konnte nicht", log);
			});
		}

		[Fact]
		public void RepublishingAnArcGisServerThemeReplacesItsLayerRows()
		{
			string conn = Database("fb2ags_ags"), dir = ProgramDir(conn);
			PublishTwice(dir, "Dienste", messages => Assert.Equal(2, messages.Count));
			// Karte's TOC layers 0 and 1 give one row each, with NULL field infos and no
			// duplicates after the second run. Punkte lists no layers and so has no rows.
			Assert.Equal(new[] { "Karte|0|0|", "Karte|1|1|" }, Rows(conn, "SELECT thema, idx, title, fieldinfos FROM layers ORDER BY idx"));
			Assert.Equal(new[] { "Karte|ags_dynamic|http://127.0.0.1:6080/arcgis/rest/services/Geo/Karte/MapServer", "Punkte|ags_dynamic|http://127.0.0.1:6080/arcgis/rest/services/Geo/Punkte/FeatureServer" },
				Rows(conn, "SELECT name, type, link FROM agservices ORDER BY name"));
		}

		[Fact]
		public void QualifiedFieldNamesKeepTableAndField()
		{
			string conn = Database("fb2ags_fields");
			IFeatureLayer lyr = new FeatureLayerClass { Name = "Leitungen" };
			lyr.FeatureClass = new TableClass("leitungen", new FieldsClass { new FieldClass { Name = "leitung.art", Type = esriFieldType.esriFieldTypeString },
				new FieldClass { Name = "netz.leitung.dn", Type = esriFieldType.esriFieldTypeInteger } }, null, esriDatasetType.esriDTFeatureClass);
			ArcGISFunc.Logger = new LogFile { sLogFilePath = Path.GetTempFileName() };
			try
			{
				// Calls DBConnect and WriteLayerInfo2DB by name through TestUtil.Call, without the
				// publishing menu. The static ArcGISFunc.conn is closed again in finally.
				TestUtil.Call("DBConnect", conn, false);
				TestUtil.Call("WriteLayerInfo2DB", "Netz", 0, lyr, "");
			}
			finally { File.Delete(ArcGISFunc.Logger.sLogFilePath); ArcGISFunc.Logger = null; ArcGISFunc.conn.Close(); }
			// Field names keep their last two parts, so netz.leitung.dn is stored as leitung.dn
			// with the full name as alias. The map tip names the first field, upper-cased.
			Assert.Equal(new[] { "Netz|[{\"name\":\"leitung.art\",\"alias\":\"leitung.art\"},{\"name\":\"leitung.dn\",\"alias\":\"netz.leitung.dn\"}]|${LEITUNG.ART}" },
				Rows(conn, "SELECT thema, fieldinfos, maptips FROM layers"));
		}
	}
}
