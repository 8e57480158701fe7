/*
 * Dockable ArcMap window for searching parcels in an ALKIS database, either PostgreSQL through
 * Npgsql or an MDB file through OLE DB, as config.DBTyp selects. OnCreate reads the connection
 * settings from the shared AppConfig parameters into config and publishes the same object as
 * ArcGISFunc.ALBConfig. FillLists fills the four filter boxes once the window is visible.
 * btnSuchen_Click builds a parameterised query from the chosen filters, and selecting a result
 * calls SetFLSTID for parcel data and owners and ZoomToFlst for the map. All database access runs
 * through Query. dwALBSuchenCommandNAS toggles the window and keeps it in a static field.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ESRI.ArcGIS.ADF.BaseClasses;
using ESRI.ArcGIS.ADF.CATIDs;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.esriSystem;
using Npgsql;

namespace XMLStructDockable
{
    /// <summary>
    /// Andockbares Fenster der Flurstückssuche (ALKIS, Tabellen aus sql/alb.sql): Auswahllisten für
    /// Gemarkung, Gemeinde, Straße und Eigentümerart, die gefundenen Flurstücke und die Angaben zum
    /// gewählten Flurstück mit seinen Eigentümern. ALBInfoSelectNAS übergibt das angeklickte Flurstück.
    /// </summary>
    [Guid("3F0B7C2E-6A41-4D8B-9E53-1C7A2B9D04F6")]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("XMLStructDockable.dwALBSuchenNAS")]
    public class dwALBSuchenNAS : UserControl, IDockableWindowDef
    {
        private IApplication m_application;
        /// <summary>
        /// Parcel ID last shown by SetFLSTID; lbFlurstuecke_SelectedIndexChanged compares it with
        /// the selection to decide whether to zoom.
        /// </summary>
        private string sFlstID = "";
        /// <summary>
        /// Filled in OnCreate and shared with ALBInfoSelectNAS through ArcGISFunc.ALBConfig, so
        /// both work with the same object.
        /// </summary>
        public ALBInfoConfig config = new ALBInfoConfig();
        private ComboBox cbGemarkung = new ComboBox();
        private ComboBox cbGemeinde = new ComboBox();
        private ComboBox cbStrasse = new ComboBox();
        private ComboBox cbEigentuemerart = new ComboBox();
        private Button btnSuchen = new Button();
        private Label lblErgebnis = new Label();
        private ListBox lbFlurstuecke = new ListBox();
        private ListView lvFlurstueck = new ListView();
        private ListView lvEigentuemer = new ListView();

        /// <summary>
        /// True, wenn das Flurstück aus einem Klick in die Karte stammt.
        /// </summary>
        public bool oShownInGIS { get; set; }

        /// <summary>
        /// Entry of the result list: ToString supplies the text the ListBox displays, and FlstID is
        /// the key passed to SetFLSTID and ZoomToFlst.
        /// </summary>
        private class Flurstueck
        {
            public string FlstID;
            public string Text;
            public override string ToString()
            {
                return Text;
            }
        }

        /// <summary>
        /// Controls appear top to bottom in call order. The ListView columns are added after
        /// AddControl has switched the lists to detail view, where columns are needed to show the
        /// subitems.
        /// </summary>
        public dwALBSuchenNAS()
        {
            this.Name = "dwALBSuchenNAS";
            this.Height = 700;
            AddControl(cbGemarkung, "cbGemarkung", 0, "Gemarkung");
            AddControl(cbGemeinde, "cbGemeinde", 0, "Gemeinde");
            AddControl(cbStrasse, "cbStrasse", 0, "Straße");
            AddControl(cbEigentuemerart, "cbEigentuemerart", 0, "Eigentümerart");
            btnSuchen.Text = "Suchen";
            AddControl(btnSuchen, "btnSuchen", 28, null);
            lblErgebnis.Text = "Flurstücke";
            AddControl(lblErgebnis, "lblErgebnis", 18, null);
            AddControl(lbFlurstuecke, "lbFlurstuecke", 150, null);
            AddControl(lvFlurstueck, "lvFlurstueck", 220, "Flurstück");
            lvFlurstueck.Columns.Add("Merkmal", 120);
            lvFlurstueck.Columns.Add("Wert", 220);
            AddControl(lvEigentuemer, "lvEigentuemer", 120, "Eigentümer");
            lvEigentuemer.Columns.Add("Name", 120);
            lvEigentuemer.Columns.Add("Anschrift", 120);
            lvEigentuemer.Columns.Add("Art", 60);
            lvEigentuemer.Columns.Add("Anteil", 40);
            btnSuchen.Click += new EventHandler(btnSuchen_Click);
            lbFlurstuecke.SelectedIndexChanged += new EventHandler(lbFlurstuecke_SelectedIndexChanged);
        }

        /// <summary>
        /// Hängt c (mit Überschrift label) unten an; BringToFront hält die Reihenfolge der Aufrufe ein.
        /// </summary>
        private void AddControl(Control c, string name, int height, string label)
        {
            // The heading is brought to front before its control, so it docks directly above it.
            if (label != null)
            {
                Label lbl = new Label();
                lbl.Text = label;
                lbl.Height = 18;
                lbl.Dock = DockStyle.Top;
                this.Controls.Add(lbl);
                lbl.BringToFront();
            }
            c.Name = name;
            if (height > 0)
                c.Height = height;
            c.Dock = DockStyle.Top;
            if (c is ComboBox)
                (c as ComboBox).DropDownStyle = ComboBoxStyle.DropDownList;
            if (c is ListView)
            {
                (c as ListView).View = View.Details;
                (c as ListView).FullRowSelect = true;
            }
            this.Controls.Add(c);
            // WinForms docks controls from the back of the z-order forward, so moving each new
            // control to the front makes it dock below all earlier ones.
            c.BringToFront();
        }

        /// <summary>
        /// Führt sql mit den Parametern @p0, @p1, ... (values) aus und gibt jede Zeile an read.
        /// Fehler, etwa eine nicht erreichbare Datenbank, werden gemeldet; dann ist das Ergebnis false.
        /// </summary>
        private bool Query(string sql, Action<IDataReader> read, params object[] values)
        {
            if (!config.valid)
            {
                MessageBox.Show("Für die Flurstückssuche ist keine Datenbank eingetragen.", "Fehler bei der Flurstückssuche", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            try
            {
                // The connection is opened and disposed per call, so none is held between queries.
                using (DbConnection conn = config.DBTyp == ALBInfoConfig.DBType.MDB ? (DbConnection)new OleDbConnection(config.ConnString) : new NpgsqlConnection(config.ConnString))
                {
                    conn.Open();
                    DbCommand cmd = conn.CreateCommand();
                    cmd.CommandText = sql;
                    for (int i = 0; i < values.Length; i++)
                    {
                        DbParameter p = cmd.CreateParameter();
                        // Names p0, p1, ... match the @p0, @p1 placeholders that btnSuchen_Click
                        // generates in the order of values.
                        p.ParameterName = "p" + i;
                        p.Value = values[i];
                        cmd.Parameters.Add(p);
                    }
                    using (IDataReader dr = cmd.ExecuteReader())
                    {
                        // read runs once per row while the reader is open; exceptions thrown
                        // inside it are caught below and reported like database errors.
                        while (dr.Read())
                            read(dr);
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Fehler bei der Flurstückssuche", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            // FillLists returns at once unless the window is visible, still unfilled and
            // configured, so calling it on every visibility or parent change is cheap.
            FillLists();
        }

        // Mono meldet kein VisibleChanged, wenn das sichtbare Fenster in den Andockbereich kommt.
        protected override void OnParentChanged(EventArgs e)
        {
            base.OnParentChanged(e);
            FillLists();
        }

        /// <summary>
        /// Füllt die Auswahllisten beim ersten Anzeigen; ohne eingetragene oder erreichbare Datenbank
        /// bleiben sie leer (und werden beim nächsten Anzeigen erneut gelesen). Der erste Eintrag
        /// "(alle)" schränkt nicht ein.
        /// </summary>
        private void FillLists()
        {
            // Only cbGemarkung is tested. Once the Gemarkung query has succeeded, all four boxes
            // get the "(alle)" entry, so the lists are not loaded again even if a later query
            // failed or returned no rows.
            if (!this.Visible || cbGemarkung.Items.Count > 0 || !config.valid)
                return;
            if (!Query("SELECT schluessel, name FROM gemarkung ORDER BY name", delegate (IDataReader dr) { cbGemarkung.Items.Add(new GemarkungNAS(Convert.ToInt32(dr.GetValue(0)), dr.GetString(1))); }))
                return;
            Query("SELECT nummer, name FROM gemeinde ORDER BY name", delegate (IDataReader dr) { cbGemeinde.Items.Add(new GemeindeNAS(Convert.ToInt32(dr.GetValue(0)), dr.GetString(1))); });
            Query("SELECT nr, name FROM strasse ORDER BY name", delegate (IDataReader dr) { cbStrasse.Items.Add(new StrasseNAS(dr.GetString(0), dr.GetString(1))); });
            Query("SELECT art, bezeichnung FROM eigentuemerart ORDER BY art", delegate (IDataReader dr) { cbEigentuemerart.Items.Add(new EigentuemerartNAS(dr.GetString(0), dr.GetString(1))); });
            foreach (ComboBox cb in new ComboBox[] { cbGemarkung, cbGemeinde, cbStrasse, cbEigentuemerart })
            {
                // The placeholder is a plain string, so it never passes the type tests in
                // btnSuchen_Click and adds no condition.
                cb.Items.Insert(0, "(alle)");
                cb.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Listet die Flurstücke, die zu allen gewählten Einträgen passen (Eigentümerart: mindestens
        /// ein Eigentümer dieser Art).
        /// </summary>
        private void btnSuchen_Click(object sender, EventArgs e)
        {
            // values and param work together: param appends a value and returns its placeholder.
            // With a Gemarkung and an owner type chosen, the SQL gets "AND f.gemarkung = @p0" and
            // "... e.art = @p1", and values holds the Schluessel and then the owner type.
            List<object> values = new List<object>();
            Func<object, string> param = delegate (object v) { values.Add(v); return "@p" + (values.Count - 1); };
            // WHERE 1 = 1 lets every filter be appended with AND, whether or not an earlier one
            // was added.
            string sql = "SELECT f.flstid, g.name, f.flur, f.zaehler, f.nenner FROM flurstueck f INNER JOIN gemarkung g ON g.schluessel = f.gemarkung WHERE 1 = 1";
            if (cbGemarkung.SelectedItem is GemarkungNAS)
                sql += " AND f.gemarkung = " + param((cbGemarkung.SelectedItem as GemarkungNAS).Schluessel);
            if (cbGemeinde.SelectedItem is GemeindeNAS)
                sql += " AND f.gemeinde = " + param((cbGemeinde.SelectedItem as GemeindeNAS).Nummer);
            if (cbStrasse.SelectedItem is StrasseNAS)
                sql += " AND f.strasse = " + param((string)(cbStrasse.SelectedItem as StrasseNAS));
            if (cbEigentuemerart.SelectedItem is EigentuemerartNAS)
                sql += " AND EXISTS (SELECT 1 FROM eigentuemer e WHERE e.flstid = f.flstid AND e.art = " + param((string)(cbEigentuemerart.SelectedItem as EigentuemerartNAS)) + ")";
            sql += " ORDER BY g.name, f.flur, f.zaehler, f.nenner";
            // The list is cleared before querying, so a failed query shows an empty result with
            // count 0.
            lbFlurstuecke.Items.Clear();
            Query(sql, delegate (IDataReader dr)
            {
                Flurstueck f = new Flurstueck();
                f.FlstID = dr.GetValue(0).ToString();
                // Text joins the Gemarkung name, "Flur", the Flur number and the Zähler, plus
                // "/Nenner" when the denominator is not NULL. For example, name A, Flur 3, 12 and
                // 5 gives "A Flur 3 12/5", and without a denominator it gives "A Flur 3 12".
                f.Text = dr.GetValue(1) + " Flur " + dr.GetValue(2) + " " + dr.GetValue(3) + (dr.IsDBNull(4) ? "" : "/" + dr.GetValue(4));
                lbFlurstuecke.Items.Add(f);
            }, values.ToArray());
            lblErgebnis.Text = "Flurstücke: " + lbFlurstuecke.Items.Count;
        }

        /// <summary>
        /// Zeigt das gewählte Flurstück und zoomt darauf, außer es wurde gerade in der Karte angeklickt.
        /// </summary>
        private void lbFlurstuecke_SelectedIndexChanged(object sender, EventArgs e)
        {
            Flurstueck f = lbFlurstuecke.SelectedItem as Flurstueck;
            if (f == null)
                return;
            // A parcel just picked in the map is not zoomed to again. zoom is false only when
            // oShownInGIS is set and the selected ID equals the one last passed to SetFLSTID.
            bool zoom = !(oShownInGIS && f.FlstID == sFlstID);
            // The flag is reset at once, so later selections in the list zoom as usual.
            oShownInGIS = false;
            SetFLSTID(f.FlstID);
            if (zoom)
                ZoomToFlst(f.FlstID);
        }

        /// <summary>
        /// Zoomt auf das Flurstück flstId (Feld FLSTID) der Flurstücksebene FLSTLayer (ohne Namen: der
        /// ersten Ebene mit diesem Feld).
        /// </summary>
        private void ZoomToFlst(string flstId)
        {
            if (ArcGISFunc.mxDocument == null)
                return;
            // A null UID with recursive true returns all layers of the focus map, including those
            // inside group layers.
            IEnumLayer layers = ArcGISFunc.mxDocument.FocusMap.get_Layers(null, true);
            for (ILayer lyr = layers.Next(); lyr != null; lyr = layers.Next())
            {
                IFeatureLayer featureLayer = lyr as IFeatureLayer;
                // An empty FLSTLayer accepts any feature layer. The first layer in map order whose
                // FLSTID field holds the ID wins.
                if (featureLayer == null || featureLayer.FeatureClass == null || (config.FLSTLayer != "" && lyr.Name != config.FLSTLayer))
                    continue;
                int idx = featureLayer.FeatureClass.FindField("FLSTID");
                if (idx < 0)
                    continue;
                // With a null filter the cursor reads every feature and compares FLSTID as text.
                // The search stops at the first match, and nothing happens when no feature
                // matches.
                IFeatureCursor cursor = featureLayer.FeatureClass.Search(null, false);
                for (IFeature feature = cursor.NextFeature(); feature != null; feature = cursor.NextFeature())
                {
                    if (Convert.ToString(feature.get_Value(idx)) == flstId)
                    {
                        ArcGISFunc.ZoomTo(feature.Extent);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Zeigt die Angaben zum Flurstück flstId und seine Eigentümer.
        /// </summary>
        public void SetFLSTID(string flstId)
        {
            // sFlstID is set before querying, so it names the requested parcel even if the queries
            // fail.
            sFlstID = flstId;
            lvFlurstueck.Items.Clear();
            lvEigentuemer.Items.Clear();
            // Gemarkung and Gemeinde are inner joins, so a parcel lacking either match shows no
            // data, while the street is a left join and may be empty. Each result column becomes
            // one row holding its name and its value as text.
            if (!Query("SELECT f.flstid, g.name AS gemarkung, m.name AS gemeinde, f.flur, f.zaehler, f.nenner, s.name AS strasse, f.hausnr, f.flaeche, f.nutzung"
                + " FROM ((flurstueck f INNER JOIN gemarkung g ON g.schluessel = f.gemarkung) INNER JOIN gemeinde m ON m.nummer = f.gemeinde)"
                + " LEFT JOIN strasse s ON s.nr = f.strasse WHERE f.flstid = @p0", delegate (IDataReader dr)
            {
                for (int i = 0; i < dr.FieldCount; i++)
                    lvFlurstueck.Items.Add(new ListViewItem(new string[] { dr.GetName(i), Convert.ToString(dr.GetValue(i)) }));
            }, flstId))
                return;
            // The left join keeps owners whose type has no entry in eigentuemerart; their type
            // column is then empty.
            Query("SELECT e.name, e.anschrift, a.bezeichnung, e.anteil FROM eigentuemer e LEFT JOIN eigentuemerart a ON a.art = e.art WHERE e.flstid = @p0 ORDER BY e.name", delegate (IDataReader dr)
            {
                lvEigentuemer.Items.Add(new ListViewItem(new string[] { Convert.ToString(dr.GetValue(0)), Convert.ToString(dr.GetValue(1)), Convert.ToString(dr.GetValue(2)), Convert.ToString(dr.GetValue(3)) }));
            }, flstId);
        }

        /// <summary>
        /// Returns the configured value for key, or value when the key is absent, so settings not
        /// listed keep their current values.
        /// </summary>
        private static string Read(Dictionary<string, string> p, string key, string value)
        {
            string s;
            return p.TryGetValue(key, out s) ? s : value;
        }

        #region IDockableWindowDef Members
        /// <summary>
        /// Liest die Einstellungen aus den add-Einträgen mit den Feldnamen von ALBInfoConfig; sie
        /// gelten auch für ALBInfoSelectNAS (ArcGISFunc.ALBConfig).
        /// </summary>
        public void OnCreate(object hook)
        {
            m_application = hook as IApplication;
            // The first window created fills the shared application reference if nothing else has
            // set it.
            if (ArcGISFunc.m_application == null)
                ArcGISFunc.m_application = m_application;
            if (DockableWindow1Command.config == null)
                DockableWindow1Command.config = AppConfig.Load();
            Dictionary<string, string> p = DockableWindow1Command.config.Parameters;
            // Only the exact text MDB selects the MDB type; any other value leaves DBTyp as it is.
            if (Read(p, "DBTyp", "") == "MDB")
                config.DBTyp = ALBInfoConfig.DBType.MDB;
            config.Server = Read(p, "Server", config.Server);
            config.Port = Read(p, "Port", config.Port);
            config.Database = Read(p, "Database", config.Database);
            config.User = Read(p, "User", config.User);
            config.Password = Read(p, "Password", config.Password);
            config.FLSTLayer = Read(p, "FLSTLayer", config.FLSTLayer);
            config.MDBPath = Read(p, "MDBPath", config.MDBPath);
            // For MDB the MDBPath key must be present; otherwise a non-empty Database name is
            // required. Query and FillLists refuse to run while valid is false.
            config.valid = config.DBTyp == ALBInfoConfig.DBType.MDB ? p.ContainsKey("MDBPath") : config.Database != "";
            ArcGISFunc.ALBConfig = config;
        }

        public int ChildHWND
        {
            get { return this.Handle.ToInt32(); }
        }

        public string Caption
        {
            get { return "Flurstückssuche"; }
        }

        string IDockableWindowDef.Name
        {
            get { return "dwALBSuchenNAS"; }
        }

        public object UserData
        {
            get { return this; }
        }

        public void OnDestroy()
        {
            m_application = null;
        }
        #endregion
    }

    /// <summary>
    /// Befehl zum Ein- und Ausblenden der Flurstückssuche.
    /// </summary>
    [Guid("D5E8A3B1-2F47-4C6E-8B9D-7A1E3C5F2B84")]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("XMLStructDockable.CommanddwALBSuchenCommandNAS")]
    public sealed class dwALBSuchenCommandNAS : BaseCommand
    {
        private IApplication m_application;
        /// <summary>
        /// Statisch, damit ALBInfoSelectNAS das Fenster erreicht.
        /// </summary>
        public static IDockableWindow m_dockableWindow;

        /// <summary>
        /// GUID of dwALBSuchenNAS, used to ask the window manager for that dockable window.
        /// </summary>
        private const string DockableWindowGuid = "{3F0B7C2E-6A41-4D8B-9E53-1C7A2B9D04F6}";

        #region COM Registration Function(s)
        [ComRegisterFunction]
        [ComVisible(false)]
        static void RegisterFunction(Type registerType)
        {
            // The doubled braces produce literal braces, giving the class's CLSID key, e.g.
            // HKEY_CLASSES_ROOT\CLSID\{...}. MxCommands.Register adds the class to the ArcMap
            // commands component category so ArcMap lists the command.
            string regKey = string.Format("HKEY_CLASSES_ROOT\\CLSID\\{{{0}}}", registerType.GUID);
            MxCommands.Register(regKey);
        }

        [ComUnregisterFunction]
        [ComVisible(false)]
        static void UnregisterFunction(Type registerType)
        {
            // Removes the class from the same component category when it is unregistered.
            string regKey = string.Format("HKEY_CLASSES_ROOT\\CLSID\\{{{0}}}", registerType.GUID);
            MxCommands.Unregister(regKey);
        }
        #endregion

        public dwALBSuchenCommandNAS()
        {
            base.m_category = "LandeTro";
            base.m_caption = "Anzeigen/Verbergen Flurstückssuche";
            base.m_message = "Anzeigen/Verbergen Flurstückssuche";
            base.m_toolTip = "Suche von Flurstücken (ALKIS)";
            base.m_name = "LandeTro_dwALBSuchenCommandNAS";
        }

        public override void OnCreate(object hook)
        {
            // m_application keeps its previous value when a null hook is passed.
            if (hook != null)
                m_application = hook as IApplication;
            if (m_application != null)
            {
                // Das Fenster gehört zur Anwendung dieses Hooks (sie gibt für die GUID stets dasselbe zurück).
                IDockableWindowManager dockableWindowManager = m_application as IDockableWindowManager;
                if (dockableWindowManager != null)
                {
                    UID uid = new UIDClass();
                    uid.Value = DockableWindowGuid;
                    m_dockableWindow = dockableWindowManager.GetDockableWindow(uid);
                }
                // The command is enabled only when the window could be found.
                m_enabled = (m_dockableWindow != null);
            }
            else
                m_enabled = false;
        }

        public override void OnClick()
        {
            if (m_dockableWindow == null) return;
            // Toggles visibility; m_checked is then read back from the window rather than assumed.
            m_dockableWindow.Show(!m_dockableWindow.IsVisible());
            m_checked = m_dockableWindow.IsVisible();
        }

        public override bool Checked
        {
            // Checked asks the window each time, so it also reflects showing or hiding done
            // elsewhere.
            get { return (m_dockableWindow != null && m_dockableWindow.IsVisible()); }
        }
    }
}
