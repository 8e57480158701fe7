using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ESRI.ArcGIS.Framework;
using FBTree;

namespace XMLStructDockable
{
    /// <summary>
    /// Andockbares Fenster des Themenbrowsers (umgeschaltet von DockableWindow1Command): der Baum,
    /// den FB2XML aus den Themendateien der Themenverzeichnisse baut (Wurzel, Fachbereiche, die der
    /// Benutzer lesen darf, Gruppen, Themen). Ein Doppelklick auf ein Thema lädt es in die Karte.
    /// </summary>
    [Guid("83377eb7-d83e-4b10-b877-ffc9dbb2ebeb")]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("XMLStructDockable.dwThemen")]
    public class dwThemen : UserControl, IDockableWindowDef
    {
        private IApplication m_application;
        private TreeView tvThemen = new TreeView();
        private ContextMenuStrip cmThema = new ContextMenuStrip();

        public dwThemen()
        {
            this.Name = "dwThemen";
            this.Height = 600;
            // Leere Platzhalter für die Bildindizes des Codes: 0 Fachbereich, 2 und 3 (RemoveMe; 3 die
            // Wurzel), 1, 5-9 und 12 die Themenarten (SetThemaImageIndex).
            ImageList images = new ImageList();
            for (int i = 0; i <= 12; i++)
                images.Images.Add(new Bitmap(16, 16));
            tvThemen.Name = "tvThemen";
            tvThemen.Dock = DockStyle.Fill;
            tvThemen.ImageList = images;
            tvThemen.HideSelection = false;
            tvThemen.NodeMouseDoubleClick += new TreeNodeMouseClickEventHandler(tvThemen_NodeMouseDoubleClick);
            // Ein Rechtsklick wählt den Knoten, dessen Menü sich öffnet.
            tvThemen.MouseDown += delegate (object sender, MouseEventArgs e) { if (e.Button == MouseButtons.Right) tvThemen.SelectedNode = tvThemen.GetNodeAt(e.X, e.Y); };
            // Einträge mit Tag "thema" gelten für Themenknoten, mit Tag "fb" für Fachbereichsknoten.
            cmThema.Items.Add("Thema laden", null, delegate { LoadThema(tvThemen.SelectedNode); }).Tag = "thema";
            cmThema.Items.Add("Datenquellen aus Datei aktualisieren", null, delegate { UpdateThema(tvThemen.SelectedNode); }).Tag = "thema";
            cmThema.Items.Add("Themenbaum neu einlesen", null, delegate { FillTree(); });
            cmThema.Opening += delegate
            {
                object tag = tvThemen.SelectedNode == null ? null : tvThemen.SelectedNode.Tag;
                foreach (ToolStripItem item in cmThema.Items)
                    if (item.Tag != null)
                        item.Enabled = "thema".Equals(item.Tag) ? tag is TbplusThema : tag is Fachbereich;
            };
            tvThemen.ContextMenuStrip = cmThema;
            this.Controls.Add(tvThemen);
        }

        /// <summary>
        /// Baut den Baum aus den Themenverzeichnissen der geladenen Konfiguration neu auf.
        /// </summary>
        public void FillTree()
        {
            if (DockableWindow1Command.config == null)
                DockableWindow1Command.config = AppConfig.Load();
            ThemaCollection themen = new ThemaCollection();
            foreach (string dir in DockableWindow1Command.config.lDirs)
                FB2XML.LadeThemen(themen, dir);
            // Die Rechte sind die der geladenen Konfiguration, auch wenn FB2XML seither anderes gelesen hat.
            FB2XML.lFbs = DockableWindow1Command.config.lFbs;
            TreeNode root = FB2XML.Themen2XMLs(themen, false);
            root.Text = "Themen";
            root.ImageIndex = root.SelectedImageIndex = 3;
            foreach (TreeNode tn in root.Nodes)
                SetImageIndex(tn);
            tvThemen.BeginUpdate();
            tvThemen.Nodes.Clear();
            tvThemen.Nodes.Add(root);
            root.Expand();
            tvThemen.EndUpdate();
        }

        private static void SetImageIndex(TreeNode tn)
        {
            if (tn.Tag is Thema)
                tn.ImageIndex = tn.SelectedImageIndex = SetThemaImageIndex((Thema)tn.Tag);
            foreach (TreeNode child in tn.Nodes)
                SetImageIndex(child);
        }

        private void tvThemen_NodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
                LoadThema(e.Node);
        }

        /// <summary>
        /// Lädt das Thema des Knotens in die Fokuskarte; danach zeigt sein Symbol die Art der Layer.
        /// </summary>
        private void LoadThema(TreeNode tn)
        {
            TbplusThema th = tn == null ? null : tn.Tag as TbplusThema;
            if (th == null)
                return;
            Cursor.Current = Cursors.WaitCursor;
            ArcGISFunc.ShowTbPlusThema(th, null);
            Cursor.Current = Cursors.Default;
            tn.ImageIndex = tn.SelectedImageIndex = SetThemaImageIndex(th);
        }

        /// <summary>
        /// Liest die Datenquellen eines geladenen Themas erneut aus seiner Datei.
        /// </summary>
        private void UpdateThema(TreeNode tn)
        {
            TbplusThema th = tn == null ? null : tn.Tag as TbplusThema;
            if (th != null)
                ArcGISFunc.UpdateThemaFromFile(ref th, th.Dateipfad);
        }

        /// <summary>
        /// Sammelt alle Themen (Tag ist Thema) unterhalb des Knotens, den Knoten selbst eingeschlossen.
        /// </summary>
        public static void FindThemes(TreeNode tn, ref ThemaCollection tc)
        {
            if (tn == null)
                return;
            if (tn.Tag is Thema && !tc.Contains((Thema)tn.Tag))
                tc.Add((Thema)tn.Tag);
            foreach (TreeNode child in tn.Nodes)
                FindThemes(child, ref tc);
        }

        /// <summary>
        /// Bildindex eines Themas im Baum: 1 zusammengesetzt (mehrere Layer), 5 Punkt, 6 Linie,
        /// 7 Fläche, 8 Raster, 12 Rasterkatalog, 9 Webdienst, 0 ohne Kartendaten bzw. unbekannt.
        /// Entschieden wird nach den geladenen Layern des Themas (Quelle, Geometrietyp).
        /// </summary>
        public static int SetThemaImageIndex(Thema th)
        {
            if (th == null)
                return 0;
            TbplusThema tbth = th as TbplusThema;
            if (tbth == null || tbth.TbplusLayers == null || tbth.TbplusLayers.Count == 0)
                return th.WMS ? 9 : 0;
            if (tbth.TbplusLayers.Count > 1)
                return 1;
            TbPlusLayer lyr = tbth.TbplusLayers[0];
            if (th.WMS || lyr.lyrSrc is WMSSource || lyr.lyrSrc is AGServiceSource || lyr.lyrSrc is WFSSource)
                return 9;
            if (lyr.lyrSrc is ImgCatSource)
                return 12;
            if (lyr.lyrSrc is ImageSource)
                return 8;
            switch (lyr.GeometrieTyp)
            {
                case "generic:point":
                    return 5;
                case "generic:line":
                    return 6;
                case "generic:polygon":
                    return 7;
                default:
                    return 0;
            }
        }

        #region IDockableWindowDef Members
        public void OnCreate(object hook)
        {
            m_application = hook as IApplication;
            ArcGISFunc.m_application = m_application;
            FillTree();
        }

        public int ChildHWND
        {
            get { return this.Handle.ToInt32(); }
        }

        public string Caption
        {
            get { return "Themenbrowser"; }
        }

        string IDockableWindowDef.Name
        {
            get { return "dwThemen"; }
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
}
