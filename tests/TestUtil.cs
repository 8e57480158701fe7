using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ArcMapHost;
using ESRI.ArcGIS.DataSourcesFile;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using Npgsql;
using XMLStructDockable;

namespace Tests
{
	/// <summary>Shared test helpers: a fresh PostgreSQL database (tests/pg.sh) and message boxes closed by the test.</summary>
	public static class TestUtil
	{
		public const string PgServer = "Server=127.0.0.1;Port=5433;User Id=postgres;Password=;";

		/// <summary>ArcMap is one application per process: the commands' windows and ArcGISFunc's application are static. A test's new host must not find the last one's.</summary>
		public static void ResetAddIn()
		{
			System.Reflection.Assembly addIn = typeof(XMLStructDockable.DockableWindow1Command).Assembly;
			foreach (System.Reflection.FieldInfo f in addIn.GetTypes().SelectMany(t => t.GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static)).Where(f => f.FieldType == typeof(ESRI.ArcGIS.Framework.IDockableWindow)))
				f.SetValue(null, null);
			addIn.GetType("XMLStructDockable.ArcGISFunc").GetField("m_application", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
		}

		/// <summary>Starts the host on the program folder's configuration, shows the theme window with its first toolbar button and runs the test; deletes the folder.</summary>
		public static void WithThemeWindow(string programDir, Action<HostForm, TreeView> test)
		{
			string oldDir = DockableWindow1Command.ProgramDir;
			AppConfig config = DockableWindow1Command.config;
			DockableWindow1Command.ProgramDir = programDir;
			DockableWindow1Command.config = null;
			ResetAddIn();
			try
			{
				using (HostForm host = new HostForm())
				{
					host.Show();
					host.Click(host.Items[0]);
					Control window = host.DockArea.Controls.Cast<Control>().Single(c => c.Visible);
					test(host, (TreeView)window.Controls.Find("tvThemen", true).Single());
				}
			}
			finally
			{
				DockableWindow1Command.ProgramDir = oldDir;
				DockableWindow1Command.config = config;
				Directory.Delete(programDir, true);
			}
		}

		/// <summary>Writes Themen\file.xml of the program folder: a theme header (no Fachbereich attribute) with the given layers.</summary>
		public static void Theme(string dir, string file, string treePath, string position, string layers = "")
		{
			File.WriteAllText(Path.Combine(dir, "Themen", file + ".xml"), "<?xml version='1.0' encoding='utf-8'?><LayerGroup Language='DE' Name='" + treePath.Split('\\').Last()
				+ "' TreePath='" + treePath + "' Position='" + position + "' Layer='False' Group='False'>" + layers + "</LayerGroup>", System.Text.Encoding.UTF8);
		}

		/// <summary>An empty point shapefile with the fields FID, Shape and NAME (text of 20) in the folder.</summary>
		public static IFeatureClass PointShapefile(string folder, string name)
		{
			IFeatureWorkspace ws = (IFeatureWorkspace)new ShapefileWorkspaceFactoryClass().OpenFromFile(folder, 0);
			return ws.CreateFeatureClass(name, new FieldsClass { new FieldClass { Name = "FID", Type = esriFieldType.esriFieldTypeOID },
				new FieldClass { Name = "Shape", Type = esriFieldType.esriFieldTypeGeometry, GeometryDef = new GeometryDefClass { GeometryType = esriGeometryType.esriGeometryPoint } },
				new FieldClass { Name = "NAME", Type = esriFieldType.esriFieldTypeString, Length = 20 } }, null, null, esriFeatureType.esriFTSimple, "Shape", "");
		}

		/// <summary>Drops and creates the database; returns its connection string.</summary>
		public static string FreshDatabase(string name)
		{
			using (NpgsqlConnection c = new NpgsqlConnection(PgServer + "Database=postgres;Pooling=false;"))
			{
				c.Open();
				new NpgsqlCommand("DROP DATABASE IF EXISTS " + name, c).ExecuteNonQuery();
				new NpgsqlCommand("CREATE DATABASE " + name, c).ExecuteNonQuery();
			}
			return PgServer + "Database=" + name + ";Pooling=false;";
		}

		public static void Execute(string connString, string sql)
		{
			using (NpgsqlConnection c = new NpgsqlConnection(connString))
			{
				c.Open();
				new NpgsqlCommand(sql, c).ExecuteNonQuery();
			}
		}

		/// <summary>Runs the action; every modal dialog that opens meanwhile is answered with the given result and its text recorded.</summary>
		public static List<string> CloseDialogs(Action action, DialogResult answer = DialogResult.OK)
		{
			List<string> texts = new List<string>();
			Timer timer = new Timer { Interval = 100 };
			timer.Tick += delegate
			{
				foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
				{
					// Mono's message box paints its text: it is read from the form's string fields
					IEnumerable<string> fields = f.GetType().GetFields(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
						.Where(fi => fi.FieldType == typeof(string) && fi.DeclaringType == f.GetType()).Select(fi => (string)fi.GetValue(f));
					texts.Add(f.Text + ": " + string.Join(" ", fields.Concat(Controls(f).Select(c => c.Text))));
					f.DialogResult = answer;
					f.Close();
				}
			};
			timer.Start();
			try { action(); }
			finally { timer.Stop(); timer.Dispose(); }
			return texts;
		}

		private static IEnumerable<Control> Controls(Control c)
		{
			foreach (Control child in c.Controls)
			{
				yield return child;
				foreach (Control g in Controls(child))
					yield return g;
			}
		}
	}
}
