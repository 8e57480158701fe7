/*
 * Dockable ArcMap window that lists the zoom folders from the shared configuration
 * (DockableWindow1Command.config.dictZooms) and, below them, the named extents of the opened
 * folder. Choosing a folder clears the extent list and hands the folder to a new ZoomMappe.
 * Choosing an extent zooms the map to it through ArcGISFunc.ZoomTo. The Speichern button opens
 * ZoomMappeSaveFrm and reloads the folder list when the dialog ends with OK. The folder list is
 * rebuilt in OnCreate and each time the window becomes visible.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geometry;

namespace XMLStructDockable
{
    /// <summary>
    /// Andockbares Fenster der Zoommappen (umgeschaltet von ZoomMappeSaveDwCommand): oben die
    /// konfigurierten Zoommappen, unten die Ausschnitte der geöffneten Zoommappe (gefüllt von ZoomMappe).
    /// </summary>
    [Guid("5ff3741b-521f-490c-97bf-0a8250d715f2")]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("XMLStructDockable.ZoomMappeShowDw")]
    public class ZoomMappeShowDw : UserControl, IDockableWindowDef
    {
        private IApplication m_application;
        /// <summary>
        /// Name-to-envelope map behind lbExtents; Init replaces it and lists its keys, so each
        /// selected entry can be looked up here.
        /// </summary>
        private Dictionary<string, IEnvelope> dictExtents = new Dictionary<string, IEnvelope>();
        private Label lblZooms;
        private ListBox lbZooms;
        private Button btnSpeichern;
        private Label lblExtents;
        private ListBox lbExtents;

        public ZoomMappeShowDw()
        {
            this.Name = "ZoomMappeShowDw";
            this.Size = new Size(360, 420);
            lblZooms = new Label { Name = "lblZooms", Text = "Zoommappen:", Dock = DockStyle.Top, Height = 20 };
            lbZooms = new ListBox { Name = "lbZooms", Dock = DockStyle.Top, Height = 150, IntegralHeight = false };
            btnSpeichern = new Button { Name = "btnSpeichern", Text = "Speichern", Dock = DockStyle.Top, Height = 28 };
            lblExtents = new Label { Name = "lblExtents", Text = "Ausschnitte:", Dock = DockStyle.Top, Height = 20 };
            lbExtents = new ListBox { Name = "lbExtents", Dock = DockStyle.Fill, IntegralHeight = false };
            lbZooms.SelectedIndexChanged += new EventHandler(lbZooms_SelectedIndexChanged);
            lbExtents.SelectedIndexChanged += new EventHandler(lbExtents_SelectedIndexChanged);
            btnSpeichern.Click += new EventHandler(btnSpeichern_Click);
            // Angedockte Steuerelemente werden in umgekehrter Reihenfolge angeordnet.
            this.Controls.AddRange(new Control[] { lbExtents, lblExtents, btnSpeichern, lbZooms, lblZooms });
            // Refilling on every show picks up folders saved or configured since the window was
            // last visible.
            this.VisibleChanged += delegate { if (this.Visible) FillZooms(); };
        }

        /// <summary>
        /// Übernimmt die Ausschnitte der geöffneten Zoommappe und listet sie unter ihrem Namen.
        /// </summary>
        public void Init(string name, Dictionary<string, IEnvelope> extents)
        {
            // The dictionary is kept by reference, so lbExtents_SelectedIndexChanged reads the
            // envelopes in the object the caller passed.
            dictExtents = extents;
            lblExtents.Text = "Ausschnitte der Zoommappe " + name + ":";
            lbExtents.Items.Clear();
            foreach (string key in extents.Keys)
                lbExtents.Items.Add(key);
        }

        /// <summary>
        /// Listet die Zoommappen der Konfiguration.
        /// </summary>
        private void FillZooms()
        {
            lbZooms.Items.Clear();
            // Without a loaded configuration the list stays empty.
            if (DockableWindow1Command.config != null)
                foreach (string name in DockableWindow1Command.config.dictZooms.Keys)
                    lbZooms.Items.Add(name);
        }

        private void lbZooms_SelectedIndexChanged(object sender, EventArgs e)
        {
            string name = lbZooms.SelectedItem as string;
            if (name == null)
                return;
            // Ein einzelner Ausschnitt zoomt direkt, mehrere füllen über Init die untere Liste.
            Init(name, new Dictionary<string, IEnvelope>());
            // The instance is not kept; only the work done while constructing it matters here.
            new ZoomMappe(name, DockableWindow1Command.config.dictZooms[name]);
        }

        private void lbExtents_SelectedIndexChanged(object sender, EventArgs e)
        {
            string key = lbExtents.SelectedItem as string;
            if (key != null)
                ArcGISFunc.ZoomTo(dictExtents[key]);
        }

        private void btnSpeichern_Click(object sender, EventArgs e)
        {
            using (ZoomMappeSaveFrm frm = new ZoomMappeSaveFrm())
            {
                if (frm.ShowDialog() == DialogResult.OK)
                    FillZooms();
            }
        }

        #region IDockableWindowDef Members
        public void OnCreate(object hook)
        {
            m_application = hook as IApplication;
            FillZooms();
        }

        public int ChildHWND
        {
            // ArcGIS hosts the control through this window handle; reading Handle creates it if
            // needed.
            get { return this.Handle.ToInt32(); }
        }

        public string Caption
        {
            get { return "Zoommappe"; }
        }

        string IDockableWindowDef.Name
        {
            get { return "ZoomMappeShowDw"; }
        }

        public object UserData
        {
            // Returning the control itself lets code holding the IDockableWindow reach its members
            // through UserData.
            get { return this; }
        }

        public void OnDestroy()
        {
            m_application = null;
        }
        #endregion
    }
}
