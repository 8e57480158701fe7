/*
 * Round trip tests of the add-in's XML reading and writing. They cover each LayerSource kind, a
 * nested RelationShip, text and fill symbols, and AppConfig.Load. Writing and reading are reached
 * through TestUtil.Call or reflection with the method name. ReaderOn serialises the written node
 * and positions an XmlTextReader on the named start tag, because the read methods expect the
 * reader there. Reads that return through an out parameter pass an argument array and take the
 * result from its second slot.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.esriSystem;
using XMLStructDockable;
using Xunit;

namespace Tests.AddIn
{
	public class ReaderTests
	{
		internal static XmlTextReader ReaderOn(XmlNode node, string element)
		{
			// The node is read from its OuterXml, so the reader sees only that fragment.
			XmlTextReader r = new XmlTextReader(new StringReader(node.OuterXml));
			while (r.Read())
				if (r.NodeType == XmlNodeType.Element && r.Name == element)
					return r;
			// The exception fires when the fragment holds no element with that name.
			throw new Exception(element + " fehlt");
		}

		static LayerSource WriteAndRead(LayerSource src)
		{
			XmlDocument doc = new XmlDocument();
			XmlNode layer = doc.CreateElement("NamedLayer");
			// The source is written as a child of a NamedLayer element created only for this, and
			// then read back from its Source element.
			TestUtil.Call("WriteXMLDataSource", doc, src, layer);
			// The null slot receives the LayerSource read back from the array.
			object[] args = { ReaderOn(layer, "Source"), null };
			TestUtil.Call("ReadDataSourceXML", args);
			return (LayerSource)args[1];
		}

		[Fact]
		public void DataSourcesReadBackWhatWasWritten()
		{
			IPropertySet props = new PropertySetClass();
			props.SetProperty("SERVER", "127.0.0.1");
			LayerSource[] sources = {
				new ShapeSource { Dir = @"C:\daten", File = "flst", BrowseName = "flst.shp", Definition = "ART = 1" },
				new DBaseSource { Dir = @"C:\daten", File = "eigentuemer" },
				new ImageSource { Dir = @"C:\bilder", File = "dop.tif", colorDepth = 8 },
				new ImgCatSource { Dir = @"C:\bilder", File = "katalog", Field = "Image" },
				new DBSource { Type = "PostgreSQL", Connection = "srv/db", Tables = new[] { "a", "b" }, connectionProps = props, xyEventSource = new XYEventSource { XField = "rw", YField = "hw" } },
				new PGdbSource { Dir = @"C:\gdb", File = "daten.mdb", ItemName = "Gebaeude", ItemType = "FeatureClass", DataSetName = "Bau", FeatureType = "Polygon" },
				new WFSSource { Dir = @"C:\gdb", File = "daten.mdb", ItemName = "Gebaeude", URL = "http://wfs.example/wfs", User = "u" },
				new AGServiceSource { Dir = "http://ags.example/arcgis/rest/services/Kataster/MapServer", User = "u" },
			};
			// Every source must come back as the same class with the same Dir, File, BrowseName
			// and Definition.
			foreach (LayerSource src in sources)
			{
				LayerSource read = WriteAndRead(src);
				// The exact runtime type must match, not just a compatible base type.
				Assert.IsType(src.GetType(), read);
				Assert.Equal(new[] { src.Dir, src.File, src.BrowseName, src.Definition }, new[] { read.Dir, read.File, read.BrowseName, read.Definition });
			}
			// The fields below belong to single source kinds, so each one is checked on its own
			// round trip.
			Assert.Equal(8, ((ImageSource)WriteAndRead(sources[2])).colorDepth);
			Assert.Equal("Image", ((ImgCatSource)WriteAndRead(sources[3])).Field);
			DBSource db = (DBSource)WriteAndRead(sources[4]);
			// Tables are compared joined as "a,b", so both order and count must survive. The
			// SERVER entry of the property set must survive too.
			Assert.Equal(new object[] { "PostgreSQL", "srv/db", "a,b", "rw", "hw", "127.0.0.1" },
				new object[] { db.Type, db.Connection, string.Join(",", db.Tables), db.xyEventSource.XField, db.xyEventSource.YField, db.connectionProps.GetProperty("SERVER") });
			PGdbSource pg = (PGdbSource)WriteAndRead(sources[5]);
			Assert.Equal(new[] { "Gebaeude", "FeatureClass", "Bau", "Polygon" }, new[] { pg.ItemName, pg.ItemType, pg.DataSetName, pg.FeatureType });
			Assert.Equal("http://wfs.example/wfs", ((WFSSource)WriteAndRead(sources[6])).URL);
			Assert.Equal("u", ((AGServiceSource)WriteAndRead(sources[7])).User);
		}

		[Fact]
		public void NestedRelationShipIsReadToItsOwnEnd()
		{
			// The RelationShip's sourceTable is itself a RelationShip, so the reader has to
			// descend one level.
			RelationShip rel = new RelationShip(new DBaseSource { Dir = @"C:\d", File = "eig" }) { DestName = "Eigentuemer", OriginForeignKey = "flst_id", OriginPrimaryKey = "id", Cardinality = "1:n", joinType = "left",
				sourceTable = new RelationShip(new ShapeSource { Dir = @"C:\d", File = "flst" }) { DestName = "Innen" } };
			XmlDocument doc = new XmlDocument();
			XmlNode layer = doc.AppendChild(doc.CreateElement("NamedLayer"));
			TestUtil.Call("WriteXMLRelationShip", doc, rel, layer);
			// An element after the RelationShip, so a reader that goes too far would stop on
			// "Danach" instead.
			layer.AppendChild(doc.CreateElement("Danach"));
			XmlTextReader r = ReaderOn(layer, "RelationShip");
			object[] args = { r, null };
			TestUtil.Call("ReadRelationShipXML", args);
			RelationShip read = (RelationShip)args[1];
			Assert.Equal(new[] { "Eigentuemer", "flst_id", "id", "1:n", "left", "eig" }, new[] { read.DestName, read.OriginForeignKey, read.OriginPrimaryKey, read.Cardinality, read.joinType, read.destTable.File });
			Assert.Equal("Innen", read.sourceTable.DestName);
			Assert.Equal("flst", read.sourceTable.destTable.File);
			// Reading stops on the outer RelationShip's end tag at depth 1, directly inside
			// NamedLayer.
			Assert.True(r.NodeType == XmlNodeType.EndElement && r.Name == "RelationShip" && r.Depth == 1);
		}

		[Fact]
		public void TextAndFillSymbolsReadBackWhatWasWritten()
		{
			// Green 10 and red 200 give an RGB value that must survive the round trip unchanged.
			ITextSymbol text = new TextSymbolClass { Size = 12.5, Angle = 15, Color = new RgbColorClass { Red = 200, Green = 10 }, HorizontalAlignment = esriTextHorizontalAlignment.esriTHALeft };
			text.Font.Name = "Arial";
			text.Font.Bold = true;
			XmlDocument doc = new XmlDocument();
			// WriteXML_TextSymbol is a static non-public method of ArcGISFunc, invoked through
			// reflection.
			XmlNode node = (XmlNode)typeof(ArcGISFunc).GetMethod("WriteXML_TextSymbol", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { doc, text });
			ITextSymbol readText = (ITextSymbol)TestUtil.Call("ReadTextSymbol", ReaderOn(node, "TextSymbol"));
			Assert.Equal(new object[] { 12.5, 15.0, text.Color.RGB, "Arial", true, esriTextHorizontalAlignment.esriTHALeft },
				new object[] { readText.Size, readText.Angle, readText.Color.RGB, readText.Font.Name, readText.Font.Bold, readText.HorizontalAlignment });

			ISimpleFillSymbol fill = new SimpleFillSymbolClass { Color = new RgbColorClass { Blue = 255 } };
			ILineSymbol outline = new SimpleLineSymbolClass { Width = 2.5, Color = new RgbColorClass { Red = 1 } };
			fill.Outline = outline;
			// The fill is written under the element name "Halo" and read back from that element.
			XmlNode halo = (XmlNode)TestUtil.Call("WriteXML_Polygon", doc, "Halo", "Halo", fill);
			IFillSymbol readFill = (IFillSymbol)TestUtil.Call("CreateFillSymbol", ReaderOn(halo, "Halo"), true);
			Assert.Equal(fill.Color.RGB, readFill.Color.RGB);
			// The outline's width and colour are read back as well as the fill colour.
			Assert.Equal(new object[] { 2.5, 1 }, new object[] { readFill.Outline.Width, readFill.Outline.Color.RGB });
		}

		[Fact]
		public void ConfigLoadsTheUsersFachbereicheRightsAndZooms()
		{
			// A fresh folder stands in for the program directory, which holds config.xml and the
			// zoom file.
			string dir = Path.Combine(Path.GetTempPath(), "tbcfg" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			string user = Environment.UserName;
			// The user's entry is written in upper case, so its match must ignore case. The "*"
			// entry lists a Fachbereich "Falsch" that must not appear.
			File.WriteAllText(Path.Combine(dir, "config.xml"), "<configuration><add key='ZoomsDir' value='Zooms'/>" +
				"<user name='" + user.ToUpper() + "'><fachbereiche>" +
				"<fb name='Kataster' export='true'><permissions><group name='leser' read='true'/></permissions></fb>" +
				"<fb name='Umwelt'><permissions><group name='andere' read='true' write='true'/></permissions></fb></fachbereiche>" +
				"<Zooms><Zoom name='Stadt' path='" + Path.Combine(dir, "Stadt.xml") + "'/></Zooms></user>" +
				"<user name='*'><fachbereiche><fb name='Falsch'/></fachbereiche></user>" +
				"<groups><group name='leser'><user>" + user.ToUpper() + "</user></group></groups></configuration>");
			string old = DockableWindow1Command.ProgramDir;
			// ProgramDir is static, so it is set here and restored in finally to keep other tests
			// unaffected.
			DockableWindow1Command.ProgramDir = dir;
			try
			{
				AppConfig cfg = AppConfig.Load();
				// Only the Fachbereiche of the user's own entry are loaded, in file order.
				Assert.Equal(new[] { "Kataster", "Umwelt" }, cfg.lFbs.Select(f => f.Name));
				Fachbereich kat = cfg.lFbs[0];
				// export='true' sets ExportTBIMS. read comes from group "leser", which contains
				// the user.
				Assert.Equal(new[] { true, true, false, false }, new[] { kat.ExportTBIMS, kat.read, kat.write, kat.delete });
				// Umwelt grants rights only to group "andere", which does not list the user, so
				// read stays false.
				Assert.False(cfg.lFbs[1].read);
				// A right the group element does not name reads as false.
				Assert.False(kat.lPermissions[0]["write"]);
				// Zoom names map to their path attributes.
				Assert.Equal(Path.Combine(dir, "Stadt.xml"), cfg.dictZooms["Stadt"]);
			}
			finally
			{
				DockableWindow1Command.ProgramDir = old;
			}
		}
	}
}
