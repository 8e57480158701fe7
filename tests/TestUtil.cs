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

		/// <summary>Writes Themen\file.xml of the program folder (file may name a subfolder): a theme header with the given layers; returns its path.</summary>
		public static string Theme(string dir, string file, string treePath, string position, string layers = "")
		{
			string path = Path.Combine(new[] { dir, "Themen" }.Concat(file.Split('\\')).ToArray()) + ".xml";
			File.WriteAllText(path, "<?xml version='1.0' encoding='utf-8'?><LayerGroup Language='DE' Name='" + treePath.Split('\\').Last() + "' Fachbereich='" + treePath.Split('\\')[0]
				+ "' TreePath='" + treePath + "' Position='" + position + "' Layer='True' Group='False' Date=''>" + layers + "</LayerGroup>");
			return path;
		}

		/// <summary>A tree as text: each node's text, image index and children.</summary>
		public static string Tree(TreeNode tn)
		{
			return tn.Text + "(" + tn.ImageIndex + ")" + (tn.Nodes.Count == 0 ? "" : "[" + string.Join(",", tn.Nodes.Cast<TreeNode>().Select(Tree)) + "]");
		}

		/// <summary>Starts and shows the host; while the add-in creates its windows, the loaded configuration has the given settings.</summary>
		public static HostForm Host(Dictionary<string, string> settings)
		{
			ResetAddIn();
			if (DockableWindow1Command.config == null)
				DockableWindow1Command.config = AppConfig.Load();
			Dictionary<string, string> saved = DockableWindow1Command.config.Parameters;
			DockableWindow1Command.config.Parameters = new Dictionary<string, string>(saved);
			foreach (KeyValuePair<string, string> kv in settings)
				DockableWindow1Command.config.Parameters[kv.Key] = kv.Value;
			HostForm host;
			try { host = new HostForm(); }
			finally { DockableWindow1Command.config.Parameters = saved; }
			host.Show();
			return host;
		}

		/// <summary>The map's extent: xmin, ymin, xmax, ymax.</summary>
		public static double[] Extent(HostForm host)
		{
			ESRI.ArcGIS.Geometry.IEnvelope e = ((ESRI.ArcGIS.ArcMapUI.IMxDocument)host.App.Document).ActiveView.Extent;
			return new[] { e.XMin, e.YMin, e.XMax, e.YMax };
		}

		/// <summary>Calls a static member of ArcGISFunc; ref arguments come back in the array.</summary>
		public static object Call(string name, params object[] args)
		{
			System.Reflection.MethodInfo m = typeof(ArcGISFunc).GetMethods(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic)
				.Single(x => x.Name == name && x.GetParameters().Length == args.Length);
			try { return m.Invoke(null, args); }
			catch (System.Reflection.TargetInvocationException e) { throw e.InnerException; }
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
