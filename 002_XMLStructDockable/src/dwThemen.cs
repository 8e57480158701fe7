using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Xml;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geometry;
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
            cmThema.Items.Add(RasterMenu());
            cmThema.Items.Add("Speichern", null, delegate { SaveThema(tvThemen.SelectedNode); }).Tag = "thema";
            cmThema.Items.Add("Eingabemaske bearbeiten", null, delegate { Extern(tvThemen.SelectedNode, "maske"); }).Tag = "thema";
            cmThema.Items.Add("Metadaten exportieren", null, delegate { Extern(tvThemen.SelectedNode, "export"); }).Tag = "thema";
            cmThema.Items.Add("Metadaten importieren", null, delegate { Extern(tvThemen.SelectedNode, "import"); }).Tag = "thema";
            cmThema.Items.Add("Metadaten des Fachbereichs exportieren", null, delegate { Extern(tvThemen.SelectedNode, "export"); }).Tag = "fb";
            cmThema.Items.Add("Metadaten in den Fachbereich importieren", null, delegate { Extern(tvThemen.SelectedNode, "import"); }).Tag = "fb";
            cmThema.Items.Add("Fachbereichsbaum exportieren (TBIMS)", null, delegate { ExportFachbereich(tvThemen.SelectedNode); }).Tag = "fb";
            cmThema.Items.Add("Umbenennen", null, delegate { if (tvThemen.SelectedNode != null) tvThemen.SelectedNode.BeginEdit(); });
            cmThema.Items.Add("Löschen", null, delegate { DeleteNode(tvThemen.SelectedNode); });
            InitPflege();
            cmThema.Items.Add("Fachbereich für den Web-Client veröffentlichen", null, delegate { PublishFachbereich(tvThemen.SelectedNode); }).Tag = "fb";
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

        /// <summary>
        /// Veröffentlicht die Themen des Fachbereichs für den Web-Client (ArcGISFunc.FB2AGS): Kartendokumente
        /// in "sd" und das Protokoll TB4AGS.log im Exportverzeichnis (tbimsexport), die Einträge in der
        /// Datenbank von ConnString.
        /// </summary>
        private void PublishFachbereich(TreeNode tn)
        {
            if (tn == null || !(tn.Tag is Fachbereich))
                return;
            try
            {
                Directory.CreateDirectory(Path.Combine(DockableWindow1Command.config.tbimsExport, "sd"));
                ArcGISFunc.FB2AGS(tn);
                MessageBox.Show("Fachbereich " + tn.Name + " veröffentlicht, siehe Protokoll " + ArcGISFunc.Logger.sLogFilePath, "Veröffentlichen");
            }
            catch (Exception ex)
            {
                Cursor.Current = Cursors.Default;
                MessageBox.Show(ex.Message, "Fehler beim Veröffentlichen des Fachbereichs " + tn.Name);
            }
        }

        #region Themenpflege: Speichern, Umstrukturieren (TreeAction), Export, externe Werkzeuge
        /// <summary>
        /// Bearbeiten im Baum: Umbenennen über die Beschriftung, Verschieben durch Ziehen, Kopieren
        /// durch Ziehen mit Strg.
        /// </summary>
        private void InitPflege()
        {
            tvThemen.LabelEdit = true;
            tvThemen.AllowDrop = true;
            tvThemen.BeforeLabelEdit += delegate (object sender, NodeLabelEditEventArgs e) { e.CancelEdit = e.Node.Parent == null || !Allowed(e.Node, "rename"); };
            // Den Text setzt RenameNode selbst, erst nachdem die Dateien geschrieben sind.
            tvThemen.AfterLabelEdit += delegate (object sender, NodeLabelEditEventArgs e) { e.CancelEdit = true; if (e.Label != null) RenameNode(e.Node, e.Label.Trim()); };
            tvThemen.ItemDrag += delegate (object sender, ItemDragEventArgs e)
            {
                TreeNode tn = e.Item as TreeNode;
                if (tn != null && tn.Parent != null && !(tn.Tag is Fachbereich))
                    tvThemen.DoDragDrop(tn, DragDropEffects.Move | DragDropEffects.Copy);
            };
            tvThemen.DragOver += delegate (object sender, DragEventArgs e)
            {
                e.Effect = !e.Data.GetDataPresent(typeof(TreeNode)) ? DragDropEffects.None : ((e.KeyState & 8) == 8 || (ModifierKeys & Keys.Control) == Keys.Control) ? DragDropEffects.Copy : DragDropEffects.Move;
            };
            tvThemen.DragDrop += delegate (object sender, DragEventArgs e)
            {
                MoveNode(e.Data.GetData(typeof(TreeNode)) as TreeNode, tvThemen.GetNodeAt(tvThemen.PointToClient(new Point(e.X, e.Y))), (e.KeyState & 8) == 8 || (ModifierKeys & Keys.Control) == Keys.Control);
            };
        }

        /// <summary>Der Fachbereich des Knotens (er selbst oder ein Vorfahr); null für die Wurzel.</summary>
        private static Fachbereich FBOf(TreeNode tn)
        {
            while (tn != null && !(tn.Tag is Fachbereich))
                tn = tn.Parent;
            return tn == null ? null : (Fachbereich)tn.Tag;
        }

        /// <summary>Ob der Fachbereich des Knotens das Recht ("rename", "write", "delete") gewährt; sonst eine Meldung.</summary>
        private static bool Allowed(TreeNode tn, string right)
        {
            Fachbereich fb = FBOf(tn);
            if (fb != null && (right == "rename" ? fb.rename : right == "write" ? fb.write : fb.delete))
                return true;
            MessageBox.Show("Im Fachbereich " + (fb == null ? "" : fb.Name) + " fehlt das Recht \"" + right + "\".", "Keine Berechtigung", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return false;
        }

        /// <summary>
        /// Speichert das geladene Thema (ArcGISFunc.WriteXML) so, wie seine Layer jetzt in der Karte
        /// sind: Titel, Sichtbarkeit, Feldeinstellungen, Auswahl, Geometrietyp; Beschriftung und
        /// Rasterdarstellung liest WriteXML selbst aus den Kartenlayern.
        /// </summary>
        private void SaveThema(TreeNode tn)
        {
            TbplusThema th = tn == null ? null : tn.Tag as TbplusThema;
            if (th == null || !Allowed(tn, "write"))
                return;
            if (th.TbplusLayers == null || th.TbplusLayers.Count == 0)
            {
                MessageBox.Show("Das Thema " + th.Name + " ist nicht geladen.", "Speichern");
                return;
            }
            foreach (TbPlusLayer tbLayer in th.TbplusLayers)
            {
                ILayer lyr = tbLayer.agLayer;
                if (lyr == null)
                    continue;
                tbLayer.Title = lyr.Name;
                // WriteXML schreibt für Web-Layer den Titel der Quelle
                if (tbLayer.lyrSrc is WMSSource)
                    ((WMSSource)tbLayer.lyrSrc).Title = lyr.Name;
                tbLayer.Visible = lyr.Visible;
                ILayerFields lf = lyr as ILayerFields;
                for (int i = 0; lf != null && i < lf.FieldCount; i++)
                {
                    if (tbLayer.FieldDefs == null)
                        tbLayer.FieldDefs = new Dictionary<string, FieldDef>();
                    FieldDef fDef;
                    if (!tbLayer.FieldDefs.TryGetValue(lf.get_Field(i).Name, out fDef))
                        tbLayer.FieldDefs[lf.get_Field(i).Name] = fDef = new FieldDef { Type = lf.get_Field(i).Type.ToString().Replace("esriFieldType", "") };
                    fDef.Visible = lf.get_FieldInfo(i).Visible;
                    fDef.Alias = lf.get_FieldInfo(i).Alias;
                }
                IFeatureLayer fl = lyr as IFeatureLayer;
                if (fl == null || fl.FeatureClass == null)
                    continue;
                esriGeometryType geom = fl.FeatureClass.ShapeType;
                tbLayer.GeometrieTyp = geom == esriGeometryType.esriGeometryPolygon ? "generic:polygon" : geom == esriGeometryType.esriGeometryPolyline ? "generic:line" : "generic:point";
                IFeatureSelection sel = lyr as IFeatureSelection;
                tbLayer.SelectionProps.IsSelectable = fl.Selectable;
                tbLayer.SelectionProps.BufferDistance = sel.BufferDistance;
                tbLayer.SelectionProps.UseSelSymbol = sel.SetSelectionSymbol;
                tbLayer.SelectionProps.SelSymbol = sel.SelectionSymbol;
                tbLayer.SelectionProps.SelColor = sel.SelectionColor;
            }
            ArcGISFunc.WriteXML(th);
        }

        /// <summary>
        /// Benennt einen Fachbereich (atFBRename, auch in config.xml, damit seine Rechte bleiben), eine
        /// Gruppe oder ein Thema (atEtrgRename) um und schreibt die geänderten Themendateien.
        /// </summary>
        private void RenameNode(TreeNode tn, string name)
        {
            if (tn == null || tn.Parent == null || name == "" || name == tn.Text)
                return;
            if (name.Contains("\\") || tn.Parent.Nodes.ContainsKey(name))
            {
                MessageBox.Show("Der Name \"" + name + "\" ist ungültig oder schon vergeben.", "Umbenennen");
                return;
            }
            if (!Allowed(tn, "rename"))
                return;
            Fachbereich fb = tn.Tag as Fachbereich;
            if (fb != null)
            {
                try
                {
                    XmlDocument xdoc = new XmlDocument();
                    xdoc.XmlResolver = null;
                    xdoc.Load(DockableWindow1Command.config.sConfigPath);
                    foreach (XmlElement x in xdoc.SelectNodes("configuration/user/fachbereiche/fb[@name=" + FB2XML.XPathLiteral(fb.Name) + "]"))
                        x.SetAttribute("name", name);
                    xdoc.Save(DockableWindow1Command.config.sConfigPath);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "Fehler beim Umbenennen des Fachbereichs in " + DockableWindow1Command.config.sConfigPath);
                    return;
                }
                fb.Name = name;
            }
            tn.Text = tn.Name = name;
            new TreeAction(fb != null ? ActionType.atFBRename : ActionType.atEtrgRename, tn).Finish();
        }

        /// <summary>
        /// Hängt ein Thema oder eine Gruppe an das Ziel (Gruppe, Fachbereich: als letzten Eintrag;
        /// Thema: davor) und schreibt Pfad und Position der betroffenen Themen neu. Im selben
        /// Fachbereich atEtrgMove; in einen anderen Fachbereich ziehen die Dateien in dessen
        /// Standardverzeichnis um, mit copy entsteht dort eine Kopie unter der nächsten freien
        /// Version (atEtrgCopy).
        /// </summary>
        private void MoveNode(TreeNode tn, TreeNode target, bool copy)
        {
            if (tn == null || target == null || tn.Parent == null || target.Parent == null || tn.Tag is Fachbereich)
                return;
            for (TreeNode t = target; t != null; t = t.Parent)
                if (t == tn)
                    return;
            TreeNode parent = target.Tag is Thema ? target.Parent : target;
            int index = target.Tag is Thema ? target.Index : parent.Nodes.Count;
            Fachbereich fbTo = FBOf(parent);
            bool otherFB = !fbTo.Equals(FBOf(tn));
            if (!Allowed(parent, "write") || (otherFB && !copy && !Allowed(tn, "delete")))
                return;
            if ((copy || otherFB) && !Directory.Exists(fbTo.StdDir))
            {
                MessageBox.Show("Für den Fachbereich " + fbTo.Name + " ist kein gültiges Standardverzeichnis (stddir) eingetragen.", "Fehler beim Umstrukturieren des Baumes");
                return;
            }
            TreeNode oldParent = tn.Parent;
            TreeNode node = copy ? (TreeNode)tn.Clone() : tn;
            if (!copy)
            {
                if (oldParent == parent && tn.Index < index)
                    index--;
                tn.RemoveMe();
            }
            parent.Nodes.Insert(index, node);
            // CheckChanges gibt jedem Thema des Teilbaums einen eigenen Klon als Tag, so bleibt das Original einer Kopie unberührt.
            TreeAction ta = new TreeAction(copy || otherFB ? ActionType.atEtrgCopy : ActionType.atEtrgMove, node, !copy);
            ta.Combine(new TreeAction(ActionType.atEtrgMove, parent));
            if (!copy && oldParent != parent)
                ta.Combine(new TreeAction(ActionType.atEtrgMove, oldParent));
            ta.Finish();
            tvThemen.SelectedNode = node;
        }

        /// <summary>
        /// Löscht nach Rückfrage die Themendateien (.xml, .sld) unter dem Knoten, nimmt ihn aus dem Baum
        /// (Fachbereich: atFBDelete, Gruppe oder Thema: atEtrgDelete) und schreibt die Positionen der
        /// übrigen Einträge neu.
        /// </summary>
        private void DeleteNode(TreeNode tn)
        {
            if (tn == null || tn.Parent == null || !Allowed(tn, "delete"))
                return;
            if (MessageBox.Show("\"" + tn.Text + "\" mit allen Themendateien löschen?", "Löschen", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                return;
            ThemaCollection tc = new ThemaCollection();
            FindThemes(tn, ref tc);
            try
            {
                foreach (Thema th in tc)
                {
                    File.Delete(th.Dateipfad);
                    File.Delete(Path.ChangeExtension(th.Dateipfad, ".sld"));
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Fehler beim Löschen");
            }
            TreeNode parent = tn.Parent;
            tn.RemoveMe();
            new TreeAction(tn.Tag is Fachbereich ? ActionType.atFBDelete : ActionType.atEtrgDelete, parent).Finish();
        }

        /// <summary>
        /// Schreibt den Baum des Fachbereichs für den Web-Client (FB2XML.FBNodesExport) in das
        /// Exportverzeichnis (tbimsexport), unter dem Dateinamen, den fb.lst dort nennt.
        /// </summary>
        private void ExportFachbereich(TreeNode tn)
        {
            Fachbereich fb = tn == null ? null : tn.Tag as Fachbereich;
            if (fb == null)
                return;
            if (!fb.ExportTBIMS && tn.Name.ToLower() != "editiervorlagen")
            {
                MessageBox.Show("Der Fachbereich " + fb.Name + " ist nicht zum Export bestimmt (export=\"true\").", "Export");
                return;
            }
            TreeNode root = new TreeNode();
            root.Nodes.Add((TreeNode)tn.Clone());
            try
            {
                FB2XML.save2Dir = DockableWindow1Command.config.tbimsExport;
                FB2XML.FBNodesExport(root);
                // FBNodesExport schreibt einen Fachbereich nur unter dem Dateinamen, den fb.lst ihm gibt
                string file = tn.Name.ToLower() == "editiervorlagen" ? "editiervorlagen.xml" : File.ReadLines(Path.Combine(FB2XML.save2Dir, "fb.lst"))
                    .Select(line => line.Split('=')).Where(line => line[0] == fb.Name).Select(line => line[1]).FirstOrDefault();
                MessageBox.Show(file == null ? "Nichts exportiert: fb.lst in " + FB2XML.save2Dir + " hat keinen Eintrag für den Fachbereich " + fb.Name + "."
                    : "Der Fachbereich " + fb.Name + " wurde nach " + Path.Combine(FB2XML.save2Dir, file) + " exportiert.", "Export");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Fehler beim Export des Fachbereichs " + fb.Name);
            }
        }

        /// <summary>
        /// Die externen Werkzeuge (UseExternals): Eingabemaske einer Themendatei ("maske"),
        /// Metadaten-Export und -Import ("export", "import") eines Themas oder eines Fachbereichs
        /// (dessen Standardverzeichnis).
        /// </summary>
        private void Extern(TreeNode tn, string job)
        {
            Thema th = tn == null ? null : tn.Tag as Thema;
            Fachbereich fb = tn == null ? null : tn.Tag as Fachbereich;
            string path = th != null ? th.Dateipfad : fb != null ? fb.StdDir : null;
            if (path == null || (job == "import" && !Allowed(tn, "write")))
                return;
            bool done = true;
            if (job == "maske")
                UseExternals.ShowTBEditierVorschrift(path);
            else if (job == "export")
                done = UseExternals.ExportMetadata(path);
            else
                done = th != null ? UseExternals.ImportThemaMetadata(path) : UseExternals.ImportFBMetadata(path);
            if (!done)
                MessageBox.Show("Der Metadatenaustausch (Ressources\\MetaAustausch.dll) ist nicht installiert.", "Metadaten");
        }
        #endregion

        /// <summary>
        /// Menü "Rasterdatenmanager": je Formular ein Eintrag. Die Formulare lesen ihre Verzeichnislisten
        /// aus DockableWindow1Command.config (von FillTree geladen) und speichern sie beim Schließen.
        /// </summary>
        private ToolStripMenuItem RasterMenu()
        {
            ToolStripMenuItem menu = new ToolStripMenuItem("Rasterdatenmanager");
            menu.DropDownItems.Add("Rasterdateien laden", null, delegate { new FrmLoadRasters().Show(); });
            menu.DropDownItems.Add("Rasterdatenkatalog erzeugen", null, delegate { new FrmCreateCatalog().Show(); });
            menu.DropDownItems.Add("Colormaps vereinheitlichen", null, delegate { new FrmUnifyColormapsRenderer().Show(); });
            menu.DropDownItems.Add("Ansicht in Kacheln exportieren", null, delegate { new FrmKacheln().Show(); });
            return menu;
        }
    }
}
