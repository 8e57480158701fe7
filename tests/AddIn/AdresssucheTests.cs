/*
 * Tests the address search window dwAdresssuche. Picking a place, then a street, then a house
 * number fills the next list and moves the map. An unreachable database gives one error dialog and
 * empty lists, which fill once the port is corrected and the window is shown again. xUnit calls
 * Dispose after each test of an IDisposable test class, which resets the add-in.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ArcMapHost;
using ESRI.ArcGIS.Framework;
using XMLStructDockable;
using Xunit;

namespace Tests.AddIn
{
	public class AdresssucheTests : IDisposable
	{
		public void Dispose()
		{
			TestUtil.ResetAddIn();
		}

		[Fact]
		public void ListsFillInTurnAndZoomTheMap()
		{
			string conn = TestUtil.FreshDatabase("adresssuche");
			TestUtil.Execute(conn, File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sql", "adresssuche.sql")));
			TestUtil.Execute(conn, @"INSERT INTO orte VALUES (2, 'Neustadt', 3000, 5000, 3400, 5300), (1, 'Altdorf', 1000, 2000, 1100, 2100);
				INSERT INTO strassen VALUES ('A1', 1, 'Hauptstraße', 1010, 2010, 1090, 2050), ('N1', 2, 'Bahnhofstraße', 3100, 5100, 3200, 5200), ('N2', 2, 'Am Markt', 3250, 5150, 3300, 5250);
				INSERT INTO hausnummern VALUES ('h10', 'N1', '10', 3180, 5160), ('h2', 'N1', '2', 3120, 5150), ('h1', 'A1', '1', 1020, 2020);");

			using (HostForm host = Host("adresssuche", "5433", out dwAdresssuche w))
			{
				ListBox orte = (ListBox)w.Controls["lbOrte"], strassen = (ListBox)w.Controls["lbStrassen"], hausnr = (ListBox)w.Controls["lbHausNr"];
				host.Click(host.Items[1]);
				Assert.True(host.Items[1].Command.Checked);
				// Places are listed by name, Altdorf before Neustadt, though Neustadt was inserted
				// first.
				Assert.Equal(new[] { "Altdorf", "Neustadt" }, Texts(orte));
				Assert.Empty(strassen.Items);

				orte.SelectedIndex = 1;
				Assert.Equal(new[] { "Am Markt", "Bahnhofstraße" }, Texts(strassen));
				Assert.Equal(new double[] { 3000, 5000, 3400, 5300 }, TestUtil.Extent(host));

				strassen.SelectedIndex = 1;
				// House numbers are ordered numerically, 2 before 10, and not as text.
				Assert.Equal(new[] { "2", "10" }, Texts(hausnr));
				Assert.Equal(new double[] { 3100, 5100, 3200, 5200 }, TestUtil.Extent(host));

				// The house number centres the map on its point, keeping the street's scale
				hausnr.SelectedIndex = 1;
				// Number 10 lies at (3180,5160). The street's 100 by 100 extent is centred there,
				// which gives 3130 to 3230 and 5110 to 5210.
				Assert.Equal(new double[] { 3130, 5110, 3230, 5210 }, TestUtil.Extent(host));

				// Another place: its own streets, no house numbers left over
				orte.SelectedIndex = 0;
				Assert.Equal(new[] { "Hauptstraße" }, Texts(strassen));
				Assert.Empty(hausnr.Items);
			}

			// Nothing listens on port 1: a message, no crash, empty lists; shown again once the database is back, it fills
			using (HostForm host = Host("adresssuche", "1", out dwAdresssuche w))
			{
				List<string> texts = TestUtil.CloseDialogs(() => host.Click(host.Items[1]));
				Assert.Contains("Fehler bei der Adresssuche", Assert.Single(texts));
				Assert.True(w.Visible);
				Assert.Empty(((ListBox)w.Controls["lbOrte"]).Items);
				// This second click hides the window. The next click shows it again, after the
				// port in the live configuration has been set back to 5433, and the list then
				// fills.
				host.Click(host.Items[1]);
				w.config.dictSettings["port"] = "5433";
				Assert.Empty(TestUtil.CloseDialogs(() => host.Click(host.Items[1])));
				Assert.Equal(new[] { "Altdorf", "Neustadt" }, Texts((ListBox)w.Controls["lbOrte"]));
			}
		}

		/// <summary>A host whose address window reads the given database and port from the configuration.</summary>
		private static HostForm Host(string database, string port, out dwAdresssuche w)
		{
			// The keys here are lower case, unlike the parcel window's settings.
			HostForm host = TestUtil.Host(new Dictionary<string, string> { ["server"] = "127.0.0.1", ["port"] = port, ["database"] = database, ["user"] = "postgres", ["password"] = "" });
			w = (dwAdresssuche)dwAdresssucheCommand.m_dockableWindow.UserData;
			return host;
		}

		private static string[] Texts(ListBox lb)
		{
			return lb.Items.Cast<object>().Select(o => o.ToString()).ToArray();
		}
	}
}
