using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Npgsql;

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
