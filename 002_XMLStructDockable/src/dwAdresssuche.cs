/*
 * Dockable ArcMap window for address search over three linked list boxes: places, the streets of
 * the selected place and the house numbers of the selected street, each read from PostgreSQL
 * through Query. Selecting a place or street clears the lists below it, zooms to its stored
 * bounding box and loads the next level. Selecting a house number recenters the map. Connection
 * settings come from config, whose defaults OnCreate overrides with matching AppConfig parameters.
 * Places load on first show through OnLoad and on later shows while the list is still empty.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geometry;
using Npgsql;

namespace XMLStructDockable
{
    /// <summary>
    /// Andockbares Fenster der Adresssuche (umgeschaltet von dwAdresssucheCommand): Orte, die Straßen
    /// des gewählten Orts und die Hausnummern der gewählten Straße aus PostgreSQL (sql/adresssuche.sql).
    /// Ort und Straße zoomen auf ihre Ausdehnung, eine Hausnummer zentriert die Karte auf ihren Punkt.
    /// </summary>
    [Guid("625CFC75-74E2-49AD-A026-CF9363F3D3BA")]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("XMLStructDockable.dwAdresssuche")]
    public class dwAdresssuche : UserControl, IDockableWindowDef
    {
        private IApplication m_application;
        /// <summary>
        /// Its dictSettings keys decide which parameters OnCreate copies and ConnString reads.
        /// </summary>
        public AdresssucheConfig config = new AdresssucheConfig();
        private ListBox lbOrte = new ListBox();
        private ListBox lbStrassen = new ListBox();
        private ListBox lbHausNr = new ListBox();

        public dwAdresssuche()
        {
            this.Name = "dwAdresssuche";
            this.Height = 600;
            // Mit Dock Top steht das zuletzt hinzugefügte Steuerelement oben.
            AddList(lbHausNr, "lbHausNr", "Hausnummer");
            AddList(lbStrassen, "lbStrassen", "Straße");
            AddList(lbOrte, "lbOrte", "Ort");
            lbOrte.SelectedIndexChanged += new EventHandler(lbOrte_SelectedIndexChanged);
            lbStrassen.SelectedIndexChanged += new EventHandler(lbStrassen_SelectedIndexChanged);
            lbHausNr.SelectedIndexChanged += new EventHandler(lbHausNr_SelectedIndexChanged);
        }

        /// <summary>
        /// The list is added before its label, so with Dock Top the label sits above its list.
        /// </summary>
        private void AddList(ListBox lb, string name, string text)
        {
            lb.Name = name;
            lb.Dock = DockStyle.Top;
            lb.Height = 170;
            this.Controls.Add(lb);
            Label lbl = new Label();
            lbl.Text = text;
            lbl.Dock = DockStyle.Top;
            lbl.Height = 20;
            this.Controls.Add(lbl);
        }

        private string ConnString
        {
            get
            {
                // Built anew on each call from the current settings; CommandTimeout is given in
                // seconds.
                return "Server=" + config.ReadValue("server") + ";Port=" + config.ReadValue("port") + ";Database=" + config.ReadValue("database") + ";User Id=" + config.ReadValue("user") + ";Password=" + config.ReadValue("password") + ";CommandTimeout=30;";
            }
        }

        /// <summary>
        /// Führt sql (mit @id, falls id nicht null ist) aus und gibt jede Zeile an read. Fehler, etwa
        /// eine nicht erreichbare Datenbank, werden gemeldet.
        /// </summary>
        private void Query(string sql, object id, Action<NpgsqlDataReader> read)
        {
            try
            {
                using (NpgsqlConnection conn = new NpgsqlConnection(ConnString))
                {
                    conn.Open();
                    NpgsqlCommand cmd = new NpgsqlCommand(sql, conn);
                    if (id != null)
                        cmd.Parameters.AddWithValue("id", id);
                    using (NpgsqlDataReader dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                            read(dr);
                    }
                }
            }
            catch (Exception ex)
            {
                // Rows read before the error stay in the list.
                MessageBox.Show(ex.Message, "Fehler bei der Adresssuche", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Builds an envelope from a stored bounding box and hands it to ArcGISFunc.ZoomTo.
        /// </summary>
        private static void ZoomTo(double minx, double miny, double maxx, double maxy)
        {
            IEnvelope env = new EnvelopeClass();
            env.PutCoords(minx, miny, maxx, maxy);
            ArcGISFunc.ZoomTo(env);
        }

        /// <summary>
        /// Lädt die Orte beim ersten Anzeigen und, solange die Liste leer ist (etwa weil die Datenbank
        /// nicht erreichbar war), bei jedem weiteren.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            LoadOrte();
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            // Before the control is created the visibility change is ignored; OnLoad does the
            // first load then.
            if (this.Created)
                LoadOrte();
        }

        /// <summary>
        /// Ohne eingetragene Datenbank bleibt die Liste leer.
        /// </summary>
        private void LoadOrte()
        {
            // The non-empty check makes a successful load happen once; an empty or failed result
            // retries on the next show.
            if (!this.Visible || lbOrte.Items.Count > 0 || config.ReadValue("database") == "")
                return;
            // Rows are read by position: id, name and the bounding box minx, miny, maxx, maxy.
            Query("SELECT id, name, minx, miny, maxx, maxy FROM orte ORDER BY name", null, delegate (NpgsqlDataReader dr)
            {
                Ort ort = new Ort(dr.GetString(1));
                // Place IDs are read as 64-bit integers and passed as such to the street query,
                // while street IDs are read as text.
                ort.Id = dr.GetInt64(0);
                ort.MinX = dr.GetDouble(2);
                ort.MinY = dr.GetDouble(3);
                ort.MaxX = dr.GetDouble(4);
                ort.MaxY = dr.GetDouble(5);
                lbOrte.Items.Add(ort);
            });
        }

        private void lbOrte_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The lower lists are cleared first, so deselecting a place leaves no streets or
            // numbers of the old one.
            lbStrassen.Items.Clear();
            lbHausNr.Items.Clear();
            Ort ort = lbOrte.SelectedItem as Ort;
            if (ort == null)
                return;
            ZoomTo(ort.MinX, ort.MinY, ort.MaxX, ort.MaxY);
            Query("SELECT id, name, minx, miny, maxx, maxy FROM strassen WHERE ort_id = @id ORDER BY name", ort.Id, delegate (NpgsqlDataReader dr)
            {
                StrasseGGA str = new StrasseGGA(dr.GetString(1));
                str.Id = dr.GetString(0);
                str.MinX = dr.GetDouble(2);
                str.MinY = dr.GetDouble(3);
                str.MaxX = dr.GetDouble(4);
                str.MaxY = dr.GetDouble(5);
                lbStrassen.Items.Add(str);
            });
        }

        private void lbStrassen_SelectedIndexChanged(object sender, EventArgs e)
        {
            lbHausNr.Items.Clear();
            StrasseGGA str = lbStrassen.SelectedItem as StrasseGGA;
            if (str == null)
                return;
            ZoomTo(str.MinX, str.MinY, str.MaxX, str.MaxY);
            // Hausnummern nach ihrem Zahlenteil, dann nach dem Zusatz (2, 10, 10a)
            Query("SELECT adr_id, hausnr, x, y FROM hausnummern WHERE strasse_id = @id ORDER BY substring(hausnr from '^[0-9]+')::int, hausnr", str.Id, delegate (NpgsqlDataReader dr)
            {
                HausNr hnr = new HausNr(dr.GetString(1));
                hnr.adr_id = dr.GetString(0);
                hnr.X = dr.GetDouble(2);
                hnr.Y = dr.GetDouble(3);
                lbHausNr.Items.Add(hnr);
            });
        }

        private void lbHausNr_SelectedIndexChanged(object sender, EventArgs e)
        {
            HausNr hnr = lbHausNr.SelectedItem as HausNr;
            // Nothing happens without an open map document, since its active view supplies the
            // extent.
            if (hnr == null || ArcGISFunc.mxDocument == null)
                return;
            // Only the centre moves: the current extent keeps its width and height, so the map
            // scale stays unchanged.
            IEnvelope env = ArcGISFunc.mxDocument.ActiveView.Extent;
            IPoint pt = new PointClass();
            pt.PutCoords(hnr.X, hnr.Y);
            env.CenterAt(pt);
            ArcGISFunc.ZoomTo(env);
        }

        #region IDockableWindowDef Members
        public void OnCreate(object hook)
        {
            m_application = hook as IApplication;
            if (ArcGISFunc.m_application == null)
                ArcGISFunc.m_application = m_application;
            // Die Einstellungen kommen aus den add-Einträgen gleichen Schlüssels; sonst gelten die Vorgaben.
            if (DockableWindow1Command.config == null)
                DockableWindow1Command.config = AppConfig.Load();
            // The keys are copied into a list first so the loop can assign to dictSettings without
            // enumerating the dictionary it changes.
            foreach (string key in new List<string>(config.dictSettings.Keys))
            {
                string value;
                if (DockableWindow1Command.config.Parameters.TryGetValue(key, out value))
                    config.dictSettings[key] = value;
            }
        }

        public int ChildHWND
        {
            get { return this.Handle.ToInt32(); }
        }

        public string Caption
        {
            get { return "Adresssuche"; }
        }

        string IDockableWindowDef.Name
        {
            get { return "dwAdresssuche"; }
        }

        public object UserData
        {
            // Returning the control lets holders of the IDockableWindow reach it through UserData.
            get { return this; }
        }

        public void OnDestroy()
        {
            m_application = null;
        }
        #endregion
    }
}
