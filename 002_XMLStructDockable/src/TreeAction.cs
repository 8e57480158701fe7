/*
 * Finds which themes in a tree have been moved, renamed or reordered, and writes those changes
 * back into each theme's XML file. The constructor walks the given node and all its descendants.
 * For each node it compares the Thema in the node's Tag with the node's place in the tree, sets
 * the matching TypeOfChange flags and queues changed themes in Themes2Update. For a copy action it
 * also copies the theme file, and any SLD file beside it, into the Fachbereich's standard
 * directory under a new name. Combine merges the queues of several actions, and Finish then
 * rewrites the root attributes of each queued file.
 */
using System;
using System.Linq;
using System.IO;
using System.Xml;
using System.Windows.Forms;

namespace XMLStructDockable
{
    //Hilfsklasse für Verschieben von Knoten auf neue Konten, Knoten mit Ändreungen schreiben)
    internal class TreeAction
    {
        /// <summary>
        /// Themes queued for writing. CheckChanges and Combine fill this list, and UpdateFiles
        /// reads it when Finish is called.
        /// </summary>
        public ThemaCollection Themes2Update;
        private ActionType actionType;
        private TreeNode tnThemen;
        //
        public TreeAction(ActionType actionType, TreeNode changedNode, bool DelOlds = false)
        {
            this.actionType = actionType;
            this.Themes2Update = new ThemaCollection();
            tnThemen = changedNode;
            // All change detection happens here in the constructor, and nothing is written until
            // Finish. A null node leaves the queue empty. DelOlds only matters for copy actions,
            // where it moves the file instead of making a versioned copy.
            if (tnThemen != null)
            {
                this.CheckChanges(ref tnThemen, DelOlds);
            }
        }
        public void Combine(TreeAction ta2CombineWith)
        {
            if (ta2CombineWith != null && ta2CombineWith.Themes2Update != null)
            {
                foreach (Thema t in ta2CombineWith.Themes2Update)
                {
                    // The Thema t itself is passed as the equality comparer, so duplicates are
                    // judged by Thema's own comparison rather than by reference.
                    if (!this.Themes2Update.Contains<Thema>(t, t))
                    {
                        this.Themes2Update.Add(t);
                    }
                }
            }
        }
        public bool Finish()
        {
            // Returns false if any queued file was missing or failed to update; the remaining
            // files are still processed.
            return this.UpdateFiles();
        }
        private bool UpdateFiles()
        {
            bool bResult = true;
            foreach (Thema th in this.Themes2Update)
            {
                // A missing file marks the whole run as failed but does not stop the remaining
                // themes.
                if (!File.Exists(th.Dateipfad))
                {
                    bResult = false;
                    continue;
                }
                try
                {
                    // Lade XML
                    System.Xml.XmlDocument xml = new System.Xml.XmlDocument();
                    // With no resolver, the loader fetches no external DTDs or entities that the
                    // file references.
                    xml.XmlResolver = null;
                    xml.Load(th.Dateipfad);
                    //Ändere Attribute
                    foreach (XmlAttribute xmlA in xml.DocumentElement.Attributes)
                    {
                        // Attributes are matched by their lower-cased name, and only attributes
                        // already on the root element are changed; none are added. Each attribute
                        // is rewritten only when the flags that feed it are set, except date,
                        // which is stamped on every save.
                        if (xmlA.Name.ToLower() == "name" && (th.TypeOfChange & ThemaChangeType.tcName) == ThemaChangeType.tcName)
                        {
                            xmlA.Value = th.Name;
                        }
                        else if (xmlA.Name.ToLower() == "fachbereich" && (th.TypeOfChange & ThemaChangeType.tcFachbereich) == ThemaChangeType.tcFachbereich)
                        {
                            xmlA.Value = th.Fachbereich;
                        }
                        else if (xmlA.Name.ToLower() == "treepath" && ((th.TypeOfChange & ThemaChangeType.tcFachbereich) == ThemaChangeType.tcFachbereich || (th.TypeOfChange & ThemaChangeType.tcGruppe) == ThemaChangeType.tcGruppe || (th.TypeOfChange & ThemaChangeType.tcName) == ThemaChangeType.tcName))
                        {
                            // For example, Fachbereich "Wasser", Gruppe {"Netz","Leitungen"} and
                            // Name "Hydrant" give "Wasser\Netz\Leitungen\Hydrant". An empty Gruppe
                            // gives a double backslash between the Fachbereich and the name.
                            xmlA.Value = th.Fachbereich + "\\" + string.Join("\\", th.Gruppe) + "\\" + th.Name;
                        }
                        else if (xmlA.Name.ToLower() == "position" && (((th.TypeOfChange & ThemaChangeType.tcPosGruppe) == ThemaChangeType.tcPosGruppe) || ((th.TypeOfChange & ThemaChangeType.tcPosThema) == ThemaChangeType.tcPosThema)))
                        {
                            // PosGruppe {0,2} with PosThema 1 gives "0\2\1", in the same order as
                            // the tree path.
                            xmlA.Value = string.Join("\\", th.PosGruppe) + "\\" + th.PosThema;
                        }
                        else if (xmlA.Name.ToLower() == "layer" && (th.TypeOfChange & ThemaChangeType.tcIsLayer) == ThemaChangeType.tcIsLayer)
                        {
                            xmlA.Value = th.Layer.ToString();
                        }
                        else if (xmlA.Name.ToLower() == "date")
                        {
                            // The en-US culture fixes the date layout, so machines with different
                            // regional settings write the same format.
                            xmlA.Value = DateTime.Now.ToString("G", System.Globalization.CultureInfo.CreateSpecificCulture("en-US"));
                        }
                    }
                    //Speichere 
                    xml.Save(th.Dateipfad);
                    // The flags are cleared only after a successful save, so a theme that failed
                    // stays marked as changed.
                    th.TypeOfChange = ThemaChangeType.tcNothing;
                }
                catch (Exception ex)
                {
                    // An error shows a message box and marks the run as failed, but the loop goes
                    // on with the next theme.
                    MessageBox.Show(ex.StackTrace + "\r\nDatei: " + th.Dateipfad, "Fehler beim Ändern des Eintrags");
                    bResult = false;
                }
            }
            return bResult;
        }
        private void CheckChanges(ref TreeNode node2Check, bool DelOlds = false)
        {
            if (node2Check.Tag != null && node2Check.Tag is Thema)
            {
                //Sicherheitshalber
                node2Check.Tag = ((Thema)node2Check.Tag).Clone();
                // Example: the FullPath "Root\Wasser\Netz\Leitungen\Hydrant" splits into five
                // parts. That makes countEintraege 2 and gruppe {"Netz","Leitungen"}, with
                // arPath[1] as the Fachbereich and arPath[4] as the name. The split assumes a
                // backslash path separator, and the node must lie at least three levels deep so
                // that countEintraege is not negative.
                string[] arPath = node2Check.FullPath.Split('\\');
                int countEintraege = arPath.Length - 3;
                string[] gruppe = new string[countEintraege];
                for (int i = 0; i < countEintraege; i++)
                {
                    gruppe[i] = arPath[i + 2];
                }
                int[] pos;
                TreeAction.GetPositions(node2Check, countEintraege, out pos);
                // Fachbereich
                if (arPath.Length > 1 && ((Thema)node2Check.Tag).Fachbereich != arPath[1])
                {
                    ((Thema)node2Check.Tag).TypeOfChange = ((Thema)node2Check.Tag).TypeOfChange | ThemaChangeType.tcFachbereich;
                    ((Thema)node2Check.Tag).Fachbereich = arPath[1];
                }
                //Gruppe
                if (gruppe.Length == ((Thema)node2Check.Tag).Gruppe.Length)
                {
                    // A group array of the same length is compared element by element and replaced
                    // at the first difference. A different length counts as a change by itself.
                    for (int i = 0; i < gruppe.Length; i++)
                    {
                        if (gruppe[i] != ((Thema)node2Check.Tag).Gruppe[i])
                        {
                            ((Thema)node2Check.Tag).TypeOfChange = ((Thema)node2Check.Tag).TypeOfChange | ThemaChangeType.tcGruppe;
                            ((Thema)node2Check.Tag).Gruppe = gruppe;
                            break;
                        }
                    }
                }
                else
                {
                    ((Thema)node2Check.Tag).TypeOfChange = ((Thema)node2Check.Tag).TypeOfChange | ThemaChangeType.tcGruppe;
                    ((Thema)node2Check.Tag).Gruppe = gruppe;
                }
                // Name
                if (((Thema)node2Check.Tag).Name != arPath[countEintraege + 2])
                {
                    ((Thema)node2Check.Tag).TypeOfChange = ((Thema)node2Check.Tag).TypeOfChange | ThemaChangeType.tcName;
                    ((Thema)node2Check.Tag).Name = arPath[countEintraege + 2];
                }
                // Position Gruppe
                if (pos.Length == ((Thema)node2Check.Tag).PosGruppe.Length)
                {
                    // Group positions follow the same rule: any differing index, or a different
                    // depth, sets tcPosGruppe and replaces the whole array.
                    for (int i = 0; i < pos.Length; i++)
                    {
                        if (pos[i] != ((Thema)node2Check.Tag).PosGruppe[i])
                        {
                            ((Thema)node2Check.Tag).TypeOfChange = ((Thema)node2Check.Tag).TypeOfChange | ThemaChangeType.tcPosGruppe;
                            ((Thema)node2Check.Tag).PosGruppe = pos;
                            break;
                        }
                    }
                }
                else
                {
                    ((Thema)node2Check.Tag).TypeOfChange = ((Thema)node2Check.Tag).TypeOfChange | ThemaChangeType.tcPosGruppe;
                    ((Thema)node2Check.Tag).PosGruppe = pos;
                }
                // Position Thema
                if (((Thema)node2Check.Tag).PosThema != node2Check.Index)
                {
                    ((Thema)node2Check.Tag).TypeOfChange = ((Thema)node2Check.Tag).TypeOfChange | ThemaChangeType.tcPosThema;
                    ((Thema)node2Check.Tag).PosThema = node2Check.Index;
                }
                //Ist es ein "komplett-neues" Thema das verschoben wurde (also nicht nur intern)
                if (this.actionType == ActionType.atEtrgCopy)
                {
                    //Falls das Thema-Element ein "neues" ist, verschiebe/Kopiere die Datei in das entsprechende Verzeichnis
                    //Verzeichnis für die Themendefinitionen bzw. Fachbereich bestimmen
                    string oldFile = ((Thema)node2Check.Tag).Dateipfad;
                    string sFB = ((Thema)node2Check.Tag).Fachbereich;
                    // The target directory is the StdDir of the configured Fachbereich with the
                    // same name. An unknown name leaves the directory empty, which fails the
                    // existence check below and shows the error instead of copying.
                    Fachbereich fb = DockableWindow1Command.config.lFbs.Find(delegate (Fachbereich fachB) { return fachB.Name == sFB; });
                    string sFBDir = "";
                    if (fb != null)
                    {
                        sFBDir = fb.StdDir;
                    }
                    if (!System.IO.Directory.Exists(sFBDir))
                    {
                        System.Windows.Forms.MessageBox.Show("Für den Fachbereich " + sFB + " wurde kein gültiges Standardverzeichnis eingetragen. Das Thema konnte nicht kopiert/eingefügt werden",
                                        "Fehler beim Speichern der Themendefinition", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                    }
                    else
                    {
                        string newFilePrefix = System.IO.Path.GetFileNameWithoutExtension(oldFile);
                        // With DelOlds the file keeps its name and is moved into the new
                        // directory; otherwise a versioned name is chosen.
                        if (DelOlds)
                        {
                            ((Thema)node2Check.Tag).Dateipfad = sFBDir + System.IO.Path.DirectorySeparatorChar + newFilePrefix + ".xml";
                        }
                        else
                        {
                            string[] arNameParts = newFilePrefix.Split('_');
                            int iVersion = 0;
                            // A third and last underscore-separated part of the file name is read as a
                            // version number. For example, "Wasser_Hydrant_3.xml" is copied as
                            // "Wasser_Hydrant_4.xml". Other names get "_1" appended instead, as the
                            // version must end the name for the search below.
                            if (arNameParts.Length == 3 && int.TryParse(arNameParts[2], out iVersion))
                            {
                                ((Thema)node2Check.Tag).Dateipfad = sFBDir + System.IO.Path.DirectorySeparatorChar +
                                    System.IO.Path.GetFileName(oldFile).Replace("_" + iVersion + ".xml",
                                                                                 "_" + (iVersion + 1).ToString() + ".xml");
                                iVersion++;
                            }
                            else
                            {
                                iVersion = 1;
                                ((Thema)node2Check.Tag).Dateipfad = sFBDir + System.IO.Path.DirectorySeparatorChar + newFilePrefix + "_1.xml";
                            }
                            // Counts upward until a free name is found: if "Hydrant_1.xml" exists,
                            // the next try is "Hydrant_2.xml". iVersion always holds the number at
                            // the end of the current path, which is what lets Replace find it.
                            while (System.IO.File.Exists(((Thema)node2Check.Tag).Dateipfad))
                            {
                                ((Thema)node2Check.Tag).Dateipfad = ((Thema)node2Check.Tag).Dateipfad.Replace("_" + iVersion + ".xml", "_" + (iVersion + 1).ToString() + ".xml");
                                iVersion++;
                            }
                        }
                        try
                        {
                            // Nothing is copied when the source and target paths are equal. Copy
                            // never overwrites, so an existing target raises an exception that the
                            // catch below reports.
                            if (oldFile != ((Thema)node2Check.Tag).Dateipfad)
                            {
                                System.IO.File.Copy(oldFile, ((Thema)node2Check.Tag).Dateipfad, false);
                                // A style file with the same base name and the .sld extension goes
                                // along with the theme file under the matching new name.
                                string sldFile = System.IO.Path.ChangeExtension(oldFile, ".sld");
                                if (System.IO.File.Exists(sldFile))
                                {
                                    string sldFileNew = System.IO.Path.ChangeExtension(((Thema)node2Check.Tag).Dateipfad, ".sld");
                                    System.IO.File.Copy(sldFile, sldFileNew, false);
                                }
                                if (DelOlds)
                                {
                                    // Both old files are deleted only after their copies exist,
                                    // and deleting an absent .sld file raises no error.
                                    System.IO.File.Delete(oldFile);
                                    System.IO.File.Delete(sldFile);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("Konnte die Datei " + oldFile + "\r\nnicht nach " + ((Thema)node2Check.Tag).Dateipfad + " kopieren.\r\n" + ex.Message,
                                            "Fehler beim Umstrukturieren des Baumes", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                        }
                    }
                }
                // Only themes whose TypeOfChange is above zero as a short are queued, and a theme
                // already in the list is not added again.
                if ((short)((Thema)node2Check.Tag).TypeOfChange > 0 && !this.Themes2Update.Contains((Thema)node2Check.Tag))
                {
                    this.Themes2Update.Add((Thema)node2Check.Tag);
                }
            }
            if (node2Check.Nodes != null)
            {
                // Because every child is visited in turn, passing a group or Fachbereich node
                // checks all themes beneath it at any depth.
                for (int i = 0; i < node2Check.Nodes.Count; i++)
                {
                    TreeNode node2Recurse = node2Check.Nodes[i];
                    this.CheckChanges(ref node2Recurse, DelOlds);
                }
            }
        }
        /// <summary>
        /// Fills arPos from the end. Each step stores the index of the current node's parent among
        /// its siblings and moves one level up, stopping at the root or after countEintraege
        /// entries. For "Root\Wasser\Netz\Leitungen\Hydrant" with countEintraege 2, arPos[1] is the
        /// index of Leitungen and arPos[0] is the index of Netz.
        /// </summary>
        public static void GetPositions(TreeNode node, int countEintraege, out int[] arPos)
        {
            arPos = new int[countEintraege];
            for (int i = countEintraege - 1; node.Parent != null && i >= 0; node = node.Parent)
            {
                arPos[i] = node.Parent.Index;
                i--;
            }
        }
    }
}
