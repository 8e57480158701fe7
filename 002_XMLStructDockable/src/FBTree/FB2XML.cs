/*
 * Builds one XML tree file per subject area (Fachbereich) from theme XML files, for a COM caller,
 * and also writes a zoom list file. GetFachbereicheTree first calls ReadConfig, which fills the
 * static lDirs, lFbs and save2Dir and works out the current Windows user's rights per Fachbereich.
 * LadeThemen then scans each directory and turns the first layergroup element of each XML file
 * into a TbplusThema. Themen2XMLs arranges those themes into a TreeNode hierarchy of Fachbereich,
 * group and theme nodes ordered by their position numbers, and FBNodesExport writes that tree as
 * files into save2Dir. GetZoomMappe follows the same pattern with ReadZooms and ExportZooms. The
 * class has no instance fields, so every instance shares the static state, and the loading and
 * export steps depend on ReadConfig or ReadZooms having run first.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using XMLStructDockable;
using System.IO;
using System.Xml;
using ESRI.ArcGIS.Framework;
using System.Drawing.Imaging;
using System.Text;
using System.Drawing.Design;
using System.Linq;
using System.Management;
using System.Security.Principal;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting;
using System.Diagnostics;

namespace FBTree
{
    /// <summary>
    /// COM-visible entry class. Deriving from MarshalByRefObject lets code in another application
    /// domain use an instance by reference, and the empty constructor is enough because all data is
    /// kept in static fields.
    /// </summary>
    [Guid("4B948390-4BEF-4F17-B8A0-99F634D7550B"), ComVisible(true)]
    public class FB2XML : MarshalByRefObject, IFB2XML
    {
        
        /// <summary>
        /// Die Namen der Fachbereiche, die in den Baum eingelesen werden sollen (wenn diese im Verzeichnis vorkommen).
        /// </summary>
        static string[] Fachbereiche = null;

        /// <summary>
        /// Das Verzeichnis in das der XML-Baum geschrieben wird.
        /// </summary>
        public static string save2Dir = "";

        // Konstruktor
        public FB2XML()
        {            
        }       
        #region Tree-XML-Files
        /// <summary>
        /// Returns 0 when the configuration cannot be read and 1 otherwise. Exceptions thrown while
        /// writing the export files, for example while reading fb.lst, are not caught here and
        /// reach the caller. FBNames is a comma list that is matched exactly and case-sensitively
        /// against theme Fachbereich names; "A,,B" becomes {A, B}.
        /// </summary>
        [ComVisible(true)]
        public int GetFachbereicheTree(string sConfigPath, string User, string FBNames)
        {
            // ReadConfig must run before anything else here, because it refills lDirs, lFbs and
            // save2Dir, which the loading and export steps read.
            if (!ReadConfig(sConfigPath, User))
                return 0;

            // Ohne Namen gelten wieder alle Fachbereiche (der Filter ist statisch).
            Fachbereiche = string.IsNullOrEmpty(FBNames) ? null : FBNames.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

            ThemaCollection themen = new ThemaCollection();
            
            // ReadConfig leaves out any directory lying under an entry that was listed earlier,
            // because the recursive scan of that parent already covers its files.
            foreach (string sTempDir in lDirs)
            {
                LadeThemen(themen, sTempDir);
            }

            // Writes the export files as a side effect, and the returned root node is not used
            // here.
            Themen2XMLs(themen);

            return 1;
        }

        /// <summary>
        /// Methode zum Lesen der Themen aus den XMLs
        /// </summary>
        /// <param name="sDir">Das Verzeichnis, in dem die Themen-XML-Dateien liegen</param>
        internal static void LadeThemen(ThemaCollection themen, string sDir)
        {
            // A missing directory is skipped without a message; only errors raised while listing
            // the files are shown to the user.
            if (!Directory.Exists(sDir))
                return;

            try
            {
                TbplusThema thema = null;
                DirectoryInfo di = new System.IO.DirectoryInfo(sDir);
                // GetFiles with "*.xml" also matches longer extensions under the Windows 8.3
                // matching rules, so the extension test below keeps only files ending in ".xml"
                // (in any case).
                foreach (FileInfo dktFile in di.GetFiles("*.xml", SearchOption.AllDirectories))
                {
                    if (dktFile.Extension.ToLower() == ".xml")
                    {
                        // The file is opened with ReadWrite|Delete sharing so that files other
                        // programs hold open can still be read. The reader closes the file at the end.
                        XmlTextReader xtr = new XmlTextReader(new FileStream(dktFile.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete));
                        // Turns off resolution of external resources such as DTDs while the file
                        // is read.
                        xtr.XmlResolver = null;
                        try
                        {
                            while (xtr.Read())
                            {
                                if (xtr.NodeType == XmlNodeType.Element)
                                {
                                    // Element names are compared ignoring case. The break after
                                    // the theme is added stops reading the file, so only the first
                                    // layergroup element of each file is used.
                                    if (xtr.Name.ToLower() == "layergroup")
                                    {
                                        thema = new TbplusThema(dktFile.FullName);
                                        // Example: TreePath "FB\G1\G2\Karte" splits into four
                                        // parts, giving Fachbereich "FB", groups {G1, G2} and
                                        // theme name "Karte" (the last part). Empty parts from
                                        // doubled or trailing backslashes are dropped. A missing
                                        // attribute, or fewer than two parts, throws, and the
                                        // catch below then skips the file without adding a theme.
                                        string[] treePath = xtr.GetAttribute("TreePath").Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
                                        thema.Fachbereich = treePath[0];
                                        int countGruppen = treePath.Length - 2;
                                        thema.Name = treePath[countGruppen + 1];
                                        string[] charGruppen = new string[countGruppen];
                                        for (int i = 1; i <= countGruppen; i++)
                                        {
                                            charGruppen.SetValue(treePath[i], i - 1);
                                        }
                                        thema.Gruppe = charGruppen;
                                        // Position holds one number per group and then the theme's
                                        // own number: "1\3\5" gives PosGruppe {1, 3} and PosThema
                                        // 5. A part that is not a number makes int.Parse throw,
                                        // and the file is skipped.
                                        string[] positionGruppe = xtr.GetAttribute("Position").Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
                                        countGruppen = positionGruppe.Length - 1;
                                        if (positionGruppe[countGruppen] == null || positionGruppe[countGruppen] == "")
                                            countGruppen--;
                                        thema.PosThema = int.Parse(positionGruppe[countGruppen]);
                                        int[] intGruppen = new int[countGruppen];
                                        for (int i = 0; i < countGruppen; i++)
                                        {
                                            intGruppen.SetValue(int.Parse(positionGruppe[i]), i);
                                        }
                                        thema.PosGruppe = intGruppen;
                                        // Layer is true only for the text "true" in any letter
                                        // case; a missing attribute throws and skips the file.
                                        thema.Layer = xtr.GetAttribute("Layer").ToLower().Equals("true");
                                        // Themes keep the order in which their files were found,
                                        // directory by directory. This order decides where themes
                                        // with equal position numbers end up in the tree.
                                        themen.Add(thema);
                                        break;
                                    }
                                }
                            }
                        }
                        catch (Exception thEx)
                        { }
                        finally
                        {
                            // Closing in finally releases the file even when parsing failed.
                            xtr.Close();
                        }
                    }
                }
            }
            catch (Exception gEx)
            {
                // Any error outside a single file, such as a directory that cannot be listed, ends
                // the scan of this directory and is reported. Themes already added stay in the
                // collection.
                MessageBox.Show(gEx.Message + "\r\n" + gEx.StackTrace, "LadeThemen");
            }
        }        
        #endregion

        #region Editiervorlagen-XML-Files

        /// <summary>
        /// Aus der Themensammlung eine XML-Datei pro Fachbereich erstellen
        /// </summary>
        /// <param name="themen"></param>
        /// <param name="export">false: nur den Baum bauen (Themenbrowser), keine Dateien schreiben</param>
        /// <returns>Der Wurzelknoten des Baums</returns>
        internal static TreeNode Themen2XMLs(ThemaCollection themen, bool export = true)
        {
            // tnRoot only serves as a container; its direct children are the Fachbereich nodes.
            TreeNode tnRoot = new TreeNode();
            TreeNode tnFB = null;
            TreeNode tnParent = null;
            TreeNode tnNewNode = null;
            foreach (Thema aThema in themen)
            {
                try
                {
                    // The filter is set by GetFachbereicheTree; when it is null or empty, every
                    // Fachbereich is accepted.
                    if (Fachbereiche == null || Fachbereiche.Length == 0 || Fachbereiche.Contains(aThema.Fachbereich)) // es dürfen alle Fb angezeigt werden
                    {
                        // Fachbereich anlegen, wenn diesen noch nicht im Baum gibt
                        if (!tnRoot.Nodes.ContainsKey(aThema.Fachbereich))
                        {
                            // FB noch nicht vorhanden - in den Baum einsortieren
                            tnFB = new TreeNode(aThema.Fachbereich, 0, 0);
                            // Name is the key that ContainsKey and Find look up, so it must equal
                            // the Fachbereich name.
                            tnFB.Name = aThema.Fachbereich;
                            bool added = false;
                            // Keeps the Fachbereich nodes sorted by name. The new node goes before
                            // the first node whose name compares greater, so "Bau" lands after
                            // "Abwasser" and before "Wasser"; when no name is greater, the node is
                            // appended.
                            for (int i = 0; i < tnRoot.Nodes.Count; i++)
                            {
                                TreeNode tn = tnRoot.Nodes[i];
                                if (tnFB.Name.CompareTo(tn.Name) < 0)
                                {
                                    tnRoot.Nodes.Insert(i, tnFB);
                                    added = true;
                                    break;
                                }
                            }
                            if (!added)
                                tnRoot.Nodes.Add(tnFB);
                        }
                        else // gibts schon
                            tnFB = tnRoot.Nodes.Find(aThema.Fachbereich, false)[0];
                        // Because of the Tag check, rights are looked up only when a Fachbereich
                        // node is first created, and later themes reuse the node.
                        if (tnFB.Tag == null) // wenn Datentyp Tag noch nicht auf Fb gesetzt
                        {
                            Fachbereich fachbereichInfo = lFbs.Find(delegate(Fachbereich fachB) { return fachB.Name == tnFB.Name; });
                            if (fachbereichInfo != null)
                                tnFB.Tag = fachbereichInfo;
                            else
                            {
                                tnFB.Tag = new Fachbereich(tnFB.Name);
                                (tnFB.Tag as Fachbereich).StdDir = Path.GetDirectoryName(aThema.Dateipfad);
                                // An unconfigured subject area is added to lFbs with its directory
                                // taken from the first theme file. It is denied, because its new
                                // Fachbereich grants no right.
                                if (!lFbs.Contains((Fachbereich)tnFB.Tag, (Fachbereich)tnFB.Tag))
                                    lFbs.Add((Fachbereich)tnFB.Tag);
                            }

                            // The right is read from the node's own Fachbereich, the configured
                            // one or the new one of an unconfigured subject area.
                            if (!(tnFB.Tag as Fachbereich).read)
                            {
                                // After removal, the next theme of the same Fachbereich creates
                                // the node again and is rejected by the same check, so a denied
                                // Fachbereich never keeps a node in the tree.
                                tnFB.Remove(); // Fachbereich verweigern
                                continue;
                            }
                        }

                        // Themes hang directly below the Fachbereich node unless group nodes are
                        // added below it.
                        tnParent = tnFB;

                        // Groups are created only as far as there are group position numbers. A
                        // theme that has more group names than positions therefore hangs at the
                        // deepest group that was created.
                        for (int i = 0; i < aThema.Gruppe.Length; i++)
                        {
                            if (i < aThema.PosGruppe.Length)
                                tnParent = AddTreeNodeGruppe(tnParent, aThema, i);
                        }

                        int imageIndex = 0;
                        tnNewNode = new TreeNode(aThema.Name, imageIndex, imageIndex);
                        tnNewNode.Name = aThema.Name;
                        tnNewNode.Tag = aThema;

                        // tnParent is null when AddTreeNodeGruppe failed, and the theme is then
                        // left out of the tree.
                        if (tnParent != null)
                        {
                            // Siblings can be themes (Tag is a Thema, ordered by PosThema) or
                            // groups (Tag is an int, ordered by group position), and both are
                            // compared in one sequence. The new theme goes before the first
                            // sibling whose number is larger: with siblings numbered 1 and 3, a
                            // theme with number 2 goes between them. With an equal number the new
                            // theme goes after the existing one, so file order decides.
                            if (tnParent.Nodes.Count > 0)
                            {
                                bool added = false;
                                for (int i = 0; i < tnParent.Nodes.Count; i++)
                                {
                                    TreeNode tn = tnParent.Nodes[i];
                                    if (tn.Tag != null)
                                    {
                                        if (tn.Tag is Thema && aThema.PosThema < (tn.Tag as Thema).PosThema)
                                        {
                                            tnParent.Nodes.Insert(i, tnNewNode);
                                            added = true;
                                            break;
                                        }
                                        else if (tn.Tag is int && aThema.PosThema < (int)tn.Tag)
                                        {
                                            tnParent.Nodes.Insert(i, tnNewNode);
                                            added = true;
                                            break;
                                        }
                                    }
                                }
                                if (!added)
                                    tnParent.Nodes.Add(tnNewNode);
                            }
                            else
                                tnParent.Nodes.Add(tnNewNode);
                        }
                    }
                }
                catch (Exception exTile) { }
            }

            // With export false only the tree is returned; no files are written and fb.lst is not
            // read.
            if (export)
                FBNodesExport(tnRoot);
            return tnRoot;
        }

        /// <summary>
        /// Alle Templatepfade eines FB in einen Dictionary registrieren.
        /// </summary>
        /// <param name="dictTemplates">FB-Dictionarie mit zu registrierenden Templates</param>
        /// <param name="docXML">Das zu erstellende XML, in das die Templates geschrieben werden sollen</param>
        /// <param name="tn">Treenode (mit ausreichend Rekursivität des Aufrufs)</param>
        private static void RegisterTemplates(Dictionary<string, XmlNode> dictTemplates, XmlDocument docXML, TreeNode tn)
        {
            if (tn == null)
                return;
            if (tn.Nodes != null && tn.Nodes.Count > 0)
            {
                for (int i = 0; i < tn.Nodes.Count; i++)
                {
                    RegisterTemplates(dictTemplates, docXML, tn.Nodes[i]);
                }
                return;
            }
            // Wenn Treenode keine Children hat und Name = "Editiervorlagen" haben muss => ist eine Adresseditor-Template
            if (tn.Tag != null && tn.Tag is Thema)
            {
                try
                {
                    string templateName = (tn.Tag as Thema).Gruppe[(tn.Tag as Thema).Gruppe.Length - 1];
                    XmlNode ndTemplates;

                    if (!dictTemplates.ContainsKey(templateName))
                    {
                        XmlNode ndTemplate = docXML.CreateElement("template");
                        XmlAttribute atrName = ndTemplate.Attributes.Append(docXML.CreateAttribute("Name"));
                        atrName.InnerText = templateName;
                        dictTemplates.Add(templateName, ndTemplate);
                    }

                    ndTemplates = dictTemplates[templateName];

                    XmlNode ndPath = docXML.CreateElement("path");
                    ndPath.InnerText = (tn.Tag as Thema).Dateipfad;

                    ndTemplates.AppendChild(ndPath);
                }
                catch (Exception thEx)
                {
                }
            }
        }

        /// <summary>
        /// Alle Pfade zu Templates in eine Liste im XML-DOM schreiben.
        /// </summary>
        /// <param name="lstTemplates">List, die mit XML-Knoten gefüllt wird</param>
        /// <param name="docXML">Das zu erstellende XML, in das die Templates geschrieben werden sollen</param>
        /// <param name="tn">Treenode (mit ausreichend Rekursivität des Aufrufs)</param>
        private static void RegisterTemplates(List<XmlNode> lstTemplates, XmlDocument docXML, TreeNode tn)
        {
            // Walks the subtree depth first. Only leaf nodes produce output, so a group node
            // without children adds nothing.
            if (tn == null)
                return;
            if (tn.Nodes != null && tn.Nodes.Count > 0)
            {
                for (int i = 0; i < tn.Nodes.Count; i++)
                {
                    RegisterTemplates(lstTemplates, docXML, tn.Nodes[i]);
                }
                return;
            }
            // Wenn Treenode keine Children hat und Name = "Editiervorlagen" haben muss => ist eine Adresseditor-Template
            if (tn.Tag != null && tn.Tag is Thema)
            {
                try
                {
                    // Each theme leaf becomes a path element. Its Name attribute is the theme
                    // name, and its text is the file's directory, passed through
                    // AppConfig.PatchPath2UNC, with the file name appended.
                    XmlNode ndPath = docXML.CreateElement("path");
                    XmlAttribute atrName = ndPath.Attributes.Append(docXML.CreateAttribute("Name"));
                    atrName.InnerText = (tn.Tag as Thema).Name;
                    string dirName = Path.GetDirectoryName((tn.Tag as Thema).Dateipfad);
                    AppConfig.PatchPath2UNC(null, ref dirName);
                    ndPath.InnerText = dirName + "\\" + Path.GetFileName((tn.Tag as Thema).Dateipfad);

                    // The list follows tree order, and that becomes the order of the path elements
                    // in the written file.
                    lstTemplates.Add(ndPath);
                }
                catch (Exception thEx)
                {
                }
            }
        }

        /// <summary>
        /// Einen "gepackten" TreeBau in eine XML-Datei schreiben
        /// </summary>
        /// <param name="FB2Export">Der TreeNode, der an das Startdokument angehängt werden soll</param>
        public static void FBNodesExport(TreeNode FB2Export)
        {
            // An empty tree writes nothing and does not need fb.lst.
            if (FB2Export.Nodes != null && FB2Export.Nodes.Count > 0)
            {
                // fb.lst in save2Dir maps a Fachbereich name to its output file name, one
                // "Name=File" per line, for example "Bau=bau.xml". Only the first two parts of a
                // split line are used, so "a=b=c" maps a to b. A line without '=' (a blank line
                // included) or a repeated name makes this call throw out of the method.
                Dictionary<string, string> filename = File.ReadLines(save2Dir + Path.DirectorySeparatorChar + "fb.lst").Select(line => line.Split('=')).ToDictionary(line => line[0], line => line[1]);
               
                for (int i = 0; i < FB2Export.Nodes.Count; i++)
                {
                    TreeNode t = FB2Export.Nodes[i];
                    // A top-level node named Editiervorlagen, in any letter case, is written as a
                    // template list to editiervorlagen.xml instead of as a Fachbereich file,
                    // whatever its Tag holds.
                    if(t.Name.ToLower() == "editiervorlagen")
                    {
                        List<System.Xml.XmlNode> lstTempl = new List<XmlNode>();
                        XmlDocument docXML = new XmlDocument();
                        // The template file's root holds one path element for each theme leaf
                        // below the Editiervorlagen node.
                        XmlNode myRoot = docXML.CreateElement("root");
                        RegisterTemplates(lstTempl, docXML, t);
                        foreach (XmlNode n in lstTempl)
                        {
                            myRoot.AppendChild(n);
                        }
                        docXML.AppendChild(myRoot);
                        XmlDeclaration xmldecl;
                        xmldecl = docXML.CreateXmlDeclaration("1.0", Encoding.UTF8.ToString(), null);
                        docXML.InsertBefore(xmldecl, myRoot);
                        // The file is overwritten on each run.
                        using (TextWriter tw = new StreamWriter(save2Dir + @"\editiervorlagen.xml", false, Encoding.UTF8))
                        {
                            docXML.Save(tw);
                        }
                    }
                    else if (t.Tag != null)
                    {
                        if (t.Tag is Fachbereich)
                        {
                            Fachbereich t_fb = (t.Tag as Fachbereich);
                            // A Fachbereich is written only when its export attribute was "true"
                            // in the configuration and fb.lst names a file for it; other
                            // Fachbereiche are skipped.
                            if(t_fb.ExportTBIMS && filename.ContainsKey(t_fb.Name))
                            {
                                XmlDocument doc = new XmlDocument();
                                XmlNode myRoot = doc.CreateElement("root");
                                XmlAttribute atrLang = myRoot.Attributes.Append(doc.CreateAttribute("Language"));
                                atrLang.InnerText = "DE";
                                XmlAttribute atrName = myRoot.Attributes.Append(doc.CreateAttribute("Name"));
                                atrName.InnerText = t.Name;
                                if (t_fb.regional)
                                {
                                    XmlAttribute atrRegional = myRoot.Attributes.Append(doc.CreateAttribute("regional"));
                                    atrRegional.InnerText = t_fb.regional.ToString();
                                }
                                // The name is also set as the root's text, so the written root has
                                // a text node in front of the child elements that WriteXMLEintrag
                                // appends.
                                myRoot.InnerText = t.Name;
                                bool containsWMS = false;
                                // containsWMS is only known after the walk, so the WMS attribute
                                // has to be appended afterwards.
                                WriteXMLEintrag(t, doc, ref myRoot, "", ref containsWMS);
                                XmlAttribute atrWMS = myRoot.Attributes.Append(doc.CreateAttribute("WMS"));
                                atrWMS.InnerText = containsWMS.ToString();
                                doc.AppendChild(myRoot);
                                XmlDeclaration xmldecl;
                                xmldecl = doc.CreateXmlDeclaration("1.0", Encoding.UTF8.ToString(), null);
                                doc.InsertBefore(xmldecl, myRoot);
                                string path = save2Dir + Path.DirectorySeparatorChar + filename[t_fb.Name];
                                Console.WriteLine("Datei:" + path);
                                using (TextWriter tw = new StreamWriter(path, false, Encoding.UTF8))
                                {
                                    doc.Save(tw);
                                }
                            }
                        }
                    }
                }                
            }
        }

        /// <summary>
        /// XML-Dokument für einen Eintrag bauen (Blatt = Thema.name, Knoten = Themagruppe)
        /// </summary>
        /// <param name="tnEintrag2Export">Der aktuelle TreeNode</param>
        /// <param name="docXML">Das aktuelle XML-Dokument</param>
        /// <param name="myRoot">Das aktuelle ReferenzElement (Node im XML-Dokument)</param>
        private static void WriteXMLEintrag(TreeNode tnEintrag2Export, XmlDocument docXML, ref XmlNode myRoot, string pos, ref bool ContainsWMS)
        {
            // Mirrors the tree recursively. Each child whose Tag is a theme or a group becomes a
            // "root" element with Layer, XMLPath and Position attributes and its name as text.
            // Children with any other Tag, or with none, are left out together with their
            // subtrees.
            if (tnEintrag2Export.Nodes != null && tnEintrag2Export.Nodes.Count > 0)
            {
                foreach (TreeNode childNode in tnEintrag2Export.Nodes)
                {
                    if (childNode.Tag != null)
                    {
                        if (childNode.Tag is Thema)
                        {
                            Thema tempTag = childNode.Tag as Thema;
                            XmlNode ndThema = docXML.CreateElement("root");
                            XmlAttribute atrLayer = ndThema.Attributes.Append(docXML.CreateAttribute("Layer"));
                            atrLayer.InnerText = tempTag.Layer.ToString();
                            XmlAttribute atrPath = ndThema.Attributes.Append(docXML.CreateAttribute("XMLPath"));
                            atrPath.InnerText = tempTag.Dateipfad;
                            XmlAttribute atrPosition = ndThema.Attributes.Append(docXML.CreateAttribute("Position"));
                            // Position is rebuilt from the source values: PosGruppe {1, 3} and
                            // PosThema 5 give "1\3\5", and with no groups it is just "5".
                            atrPosition.InnerText = (tempTag.PosGruppe.Length != 0 ? string.Join<int>(@"\",tempTag.PosGruppe)+@"\" : "") + tempTag.PosThema;
                            atrPosition.InnerText = atrPosition.InnerText.TrimStart(new char[] { '\\' });
                            ndThema.InnerText = tempTag.Name;
                            // ContainsWMS ends up true when any theme in the Fachbereich has
                            // FreigabeWMS set.
                            ContainsWMS = ContainsWMS | tempTag.FreigabeWMS;
                            WriteXMLEintrag(childNode, docXML, ref ndThema, "", ref ContainsWMS);

                            myRoot.AppendChild(ndThema);
                        }
                        else if (childNode.Tag is int)
                        {
                            XmlNode ndGruppe = docXML.CreateElement("root");
                            XmlAttribute atrLayer = ndGruppe.Attributes.Append(docXML.CreateAttribute("Layer"));
                            atrLayer.InnerText = "false";
                            XmlAttribute atrPath = ndGruppe.Attributes.Append(docXML.CreateAttribute("XMLPath"));
                            atrPath.InnerText = "";
                            XmlAttribute atrPosition = ndGruppe.Attributes.Append(docXML.CreateAttribute("Position"));
                            // A group's Position is the node's index among its siblings followed
                            // by a backslash, for example "2\" for the third child, not the
                            // configured group number.
                            atrPosition.InnerText = childNode.Index.ToString() + @"\";
                            ndGruppe.InnerText = childNode.Text;
                            WriteXMLEintrag(childNode, docXML, ref ndGruppe, pos, ref ContainsWMS);

                            myRoot.AppendChild(ndGruppe);
                        }
                    }
                }
            }
        }
       
        #endregion       

        /// <summary>
        /// Methode, um eine Gruppe "einzuhängen"
        /// </summary>
        /// <param name="tnGruppe"></param>
        /// <param name="thema"></param>
        /// <param name="k">Die Nummer/der Index der Gruppe des Themas</param>
        /// <returns></returns>
        private static TreeNode AddTreeNodeGruppe(TreeNode tnGruppe, Thema thema, int k)
        {
            // Returns the child of tnGruppe for group k and creates it when no direct child has
            // that name. Returns null when tnGruppe is null.
            TreeNode tn = null;
            if (tnGruppe == null)
                return tn;
            try
            {
                // Only direct children are searched, so equal group names under different parents
                // stay separate nodes.
                TreeNode[] tns = tnGruppe.Nodes.Find(thema.Gruppe[k], false);
                if (tns.Length == 0)
                {
                    tn = new TreeNode(thema.Gruppe[k], 0, 0);
                    tn.Name = thema.Gruppe[k];
                    // The int Tag marks the node as a group; Themen2XMLs and WriteXMLEintrag tell
                    // groups from themes by it.
                    tn.Tag = thema.PosGruppe[k];
                    if (tnGruppe.Nodes.Count > 0)
                    {
                        // Inserts the node before the first int-tagged sibling with a larger group
                        // position. Theme siblings are ignored here, and when no larger position
                        // exists the node is appended.
                        for (int i = 0; i < tnGruppe.Nodes.Count; i++)
                        {
                            TreeNode ttn = tnGruppe.Nodes[i];
                            if (ttn.Tag != null)
                            {
                                if (ttn.Tag is int && thema.PosGruppe[k] < (int)ttn.Tag)
                                {
                                    tnGruppe.Nodes.Insert(i, tn);
                                    return tnGruppe.Nodes[i];
                                }
                            }
                        }
                        return tnGruppe.Nodes[tnGruppe.Nodes.Add(tn)];
                    }
                    else return tnGruppe.Nodes[tnGruppe.Nodes.Add(tn)];
                }
                else // gibts schon
                {
                    // Prefers a match that is tagged as a group. When only a theme has that name,
                    // the last match is returned.
                    for (int i = 0; i < tns.Length; i++)
                    {
                        tn = tns[i];
                        if (tn.Tag != null && tn.Tag is int)
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // On failure the message is shown and tn is returned as it stands, which may be
                // null, and the caller then drops the theme.
                MessageBox.Show(ex.Message);
            }
            return tn;
        }

        /// <summary>
        /// Methode, um die Subdirs zu überprüfen, ob eins der Oberverzeichniss schon in Liste vorhanden ist
        /// </summary>
        /// <param name="sDir"></param>
        /// <param name="list"></param>
        /// <returns></returns>
        private static bool IsSubdirectory(string sDir, List<string> list)
        {
            // Example: with "C:\Daten" in the list, both "C:\Daten\Karten" and "C:\Daten" itself
            // return true. The comparison is case-sensitive, so "c:\daten\x" does not match.
            foreach (string s in list)
            {
                // A prefix test up to a path separator, so "C:\Daten2" is not under "C:\Daten".
                // Only directories listed later are dropped; an earlier subdirectory stays when
                // its parent comes after it.
                if (s.Equals(sDir) || (sDir.Length > s.Length && sDir.StartsWith(s) && ("\\/".IndexOf(sDir[s.Length]) >= 0 || s.EndsWith("\\") || s.EndsWith("/"))))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Einen Wert als XPath-Stringliteral darstellen
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        internal static string XPathLiteral(string value)
        {
            // Example: O'Brien contains no double quote and is wrapped in double quotes. A value
            // with both kinds of quote, a'b"c, becomes concat('a', "'", 'b"c'), because an XPath
            // 1.0 string literal cannot escape its own quote character.
            if (!value.Contains("'"))
                return "'" + value + "'";
            if (!value.Contains("\""))
                return "\"" + value + "\"";
            return "concat('" + value.Replace("'", "', \"'\", '") + "')";
        }

        /// <summary>
        /// Die Liste der Verzeichnisse
        /// </summary>
        internal static List<string> lDirs;

        /// <summary>
        /// Die Liste der Fachbereiche
        /// </summary>
        internal static List<Fachbereich> lFbs;

        /// <summary>
        /// Konfigurationsdatei auslesen und die Verzeichnisse in eine List<> speichern
        /// </summary>        
        /// <returns></returns>
        internal static bool ReadConfig(string sConfig, string sUser)
        {
            // Shows a message and returns false on any error, including a missing or malformed
            // file; lDirs and lFbs may then be only partly filled.
            try
            {
                // Supplies the equals() function used in the user predicates below.
                XSLTCustomFunctions xslfc = new XSLTCustomFunctions();
                lDirs = new List<string>();
                lFbs = new List<Fachbereich>();
                XmlDocument xdoc = new System.Xml.XmlDocument();
                xdoc.XmlResolver = null;
                xdoc.Load(sConfig);
                XmlNodeList xnl;
                XmlNodeList xnlFbs;
                // Without a user name, the dirs and fachbereiche of every user element are
                // collected, and the exports go next to the configuration file.
                if (sUser == null || sUser == "")
                {
                    xnl = xdoc.SelectNodes("configuration/user/tree/dirs/dir");
                    xnlFbs = xdoc.SelectNodes("configuration/user/fachbereiche/fb");
                    save2Dir = Path.GetDirectoryName(sConfig);
                }
                else
                {
                    // The user name is embedded through XPathLiteral, so quotes in it keep the
                    // query valid.
                    xnl = xdoc.SelectNodes("configuration/user[equals(@name," + XPathLiteral(sUser) + ")]/tree/dirs/dir", xslfc);
                    xnlFbs = xdoc.SelectNodes("configuration/user[equals(@name," + XPathLiteral(sUser) + ")]/fachbereiche/fb", xslfc);
                    XmlNode xTbimsExport = xdoc.SelectSingleNode("configuration/user[equals(@name," + XPathLiteral(sUser) + ")]/tbimsexport", xslfc);
                    //Ist im Profil eine Exportdatenablage definiert so wird diese genommen, ansonsten im Verzeichnis des Programmes die Exporte ablegen
                    if (xTbimsExport != null && xTbimsExport.InnerText != "")
                        save2Dir = xTbimsExport.InnerText;
                    else
                        save2Dir = Path.GetDirectoryName(sConfig);
                }
                // The order of directories matters: an entry lying under one that was already
                // added is dropped.
                if (xnl != null && xnl.Count > 0)
                {
                    foreach (XmlNode x in xnl)
                    {
                        if (!IsSubdirectory(x.InnerText, lDirs))
                            lDirs.Add(x.InnerText);
                    }
                }

                if (xnlFbs != null && xnlFbs.Count > 0)
                {
                    Fachbereich f = null;
                    // Attributes are read in document order, and export only takes effect when it
                    // comes after name, because f is created by the name attribute.
                    foreach (XmlNode xFb in xnlFbs)
                    {
                        foreach (XmlAttribute xat in xFb.Attributes)
                        {
                            if (xat.Name == "name")
                                f = new Fachbereich(xat.Value);
                            if (xat.Name == "export" && f != null)
                                f.ExportTBIMS = xat.Value.ToLower() == "true" ? true : false;
                        }
                        
                        if (xFb.ChildNodes != null && xFb.ChildNodes.Count > 0)
                        {
                            foreach (XmlNode childFB in xFb.ChildNodes)
                            {
                                if (f != null)
                                {
                                    if (childFB.Name.ToLower() == "permissions")
                                        f.lPermissions = ReadPermissions(childFB);
                                }
                            }
                            // falls keine Berechtigung eingestellt war -> tbadmin
                            if (f.lPermissions == null)
                                f.lPermissions = new List<FBPermission>();
                            // An fb element that has children but no permissions element, or an
                            // empty one, gives all four rights to the group tbadmin.
                            if (f.lPermissions.Count == 0)
                            {
                                FBPermission p = new FBPermission("tbadmin");
                                p["read"] = true;
                                p["write"] = true;
                                p["rename"] = true;
                                p["delete"] = true;
                                f.lPermissions.Add(p);
                            }
                        }
                        if (f != null)
                        {
                            // A clone is stored. Whether an fb counts as already listed depends on
                            // how Fachbereich defines equality.
                            if (!lFbs.Contains(f))
                                lFbs.Add((Fachbereich)f.Clone());
                            f = null;
                        }
                    }
                }

                //Hier kommt der Verwaltungsteil in Anlehnung an die Bearbeitung im TBPlus
                string sWin = Environment.UserName.ToLower();
                // Collects the groups the current Windows user belongs to.
                List<string> sGruppen = new List<string>();                
                Dictionary<string, List<string>> lUserGruppen = new Dictionary<string, List<string>>();

                // Uses the first groups element anywhere in the file, whatever user element it
                // sits in. Each child becomes a group of lower-case user names. A child without a
                // name attribute, or a repeated group name, throws and is skipped by the catch.
                XmlNode xGruppen = xdoc.SelectSingleNode("descendant::groups", xslfc);
                if (xGruppen != null && xGruppen.ChildNodes.Count > 0)
                {
                    for (int i = 0; i < xGruppen.ChildNodes.Count; i++)
                    {
                        XmlNode xxGruppe = xGruppen.ChildNodes.Item(i);
                        string gruppe = "";
                        try
                        {
                            gruppe = xxGruppe.Attributes.GetNamedItem("name").Value;
                            List<string> users = new List<string>();
                            for (int j = 0; j < xxGruppe.ChildNodes.Count; j++)
                            {
                                if (xxGruppe.ChildNodes[j].Name.ToLower() == "user")
                                    users.Add(xxGruppe.ChildNodes[j].InnerText.ToLower());
                            }
                            lUserGruppen.Add(gruppe, users);
                        }
                        catch (Exception e) { }
                    }
                }
                // falls keine Gruppen enthalten ist die angemeldete win-Identität die Gruppe tbadmin
                if (lUserGruppen.Count == 0)
                    lUserGruppen.Add("tbadmin", new List<string>(new string[] { sWin }));
                foreach (KeyValuePair<string, List<string>> kvp in lUserGruppen)
                {
                    // Membership is compared in lower case, the Windows user name's as the group's
                    // user entries.
                    if (kvp.Value.Contains(sWin))
                        sGruppen.Add(kvp.Key);
                }

                // Rights add up over all of the user's groups: one group granting read and another
                // granting write give read and write. A Fachbereich with no matching group keeps
                // read false and is removed from the tree later.
                foreach (Fachbereich fb in lFbs)
                {
                    foreach (FBPermission p in fb.lPermissions)
                    {
                        if (sGruppen.Contains(p.Name))
                        {
                            fb.read |= p["read"];
                            fb.write |= p["write"];
                            fb.rename |= p["rename"];
                            fb.delete |= p["delete"];
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Fehler beim Lesen der Konfigurationsdatei");
                return false;
            }
        }

        private static List<FBPermission> ReadPermissions(XmlNode permissionsNode)
        {            
            // Each group child becomes an FBPermission named by its name attribute. Every other
            // attribute is stored under its lower-case name, as true only for the value "true" in
            // any letter case: name="tbuser" read="True" write="no" gives read true and write
            // false. A group without a name ends the scan, and the groups read so far are
            // returned.
            List<FBPermission> lP = new List<FBPermission>();
            try
            {
                if (permissionsNode.ChildNodes != null && permissionsNode.ChildNodes.Count > 0)
                {
                    foreach (XmlNode group in permissionsNode.ChildNodes)
                    {
                        if (group.Name.ToLower() == "group")
                        {
                            if (group != null)
                            {
                                // hier wird die Berechtigung erstellt z.B. op= 'tbuser'
                                // sowie die Berechtigung z.B. op1 = read == true
                                FBPermission p = new FBPermission(group.Attributes.GetNamedItem("name").Value);
                                foreach (XmlAttribute xat in group.Attributes)
                                {
                                    if (xat.Name.ToLower() != "name")
                                        p[xat.Name.ToLower()] = xat.Value.ToLower() == "true";
                                }

                                lP.Add(p);
                            }
                        }
                    }
                }
            }
            catch (Exception ex) { }
            return lP;
        }

        #region ZoomInformationen
        /// <summary>
        /// Die Liste der Zoommappen in Form von Key=user und Value=lokaler/UNC-Pfad
        /// </summary>
        internal static Dictionary<string, string> dictZooms;

        /// <summary>
        /// Dictionary der Fachbereichnamen
        /// </summary>
        private static Dictionary<string, string> dictFBs;

        /// <summary>
        /// Konfigurationsdatei auslesen und die Verzeichnisse in ein Dictionory <string,string> speichern
        /// </summary>        
        /// <returns></returns>
        internal static bool ReadZooms(string sConfig, string sUser)
        {
            // Fills dictZooms from the Zoom elements and sets save2Dir the same way ReadConfig
            // does, so the zoom file lands beside the tree exports.
            try
            {
                XSLTCustomFunctions xslfc = new XSLTCustomFunctions();
                dictZooms = new Dictionary<string, string>();
                XmlDocument xdoc = new System.Xml.XmlDocument();
                xdoc.XmlResolver = null;
                xdoc.Load(sConfig);
                XmlNodeList xnl;
                if (sUser == null || sUser == "")
                {
                    xnl = xdoc.SelectNodes("configuration/user/Zooms/Zoom");
                    save2Dir = Path.GetDirectoryName(sConfig);
                }
                else
                {
                    xnl = xdoc.SelectNodes("configuration/user[equals(@name," + XPathLiteral(sUser) + ")]/Zooms/Zoom", xslfc);
                    XmlNode xTbimsExport = xdoc.SelectSingleNode("configuration/user[equals(@name," + XPathLiteral(sUser) + ")]/tbimsexport", xslfc);
                    //Ist im Profil eine Exportdatenablage definiert so wird diese genommen, ansonsten im Verzeichnis des Programmes die Exporte ablegen
                    if (xTbimsExport != null && xTbimsExport.InnerText != "")
                        save2Dir = xTbimsExport.InnerText;
                    else
                        save2Dir = Path.GetDirectoryName(sConfig);
                }
                if (xnl != null && xnl.Count > 0)
                {
                    // A Zoom entry needs both a non-empty name and a non-empty path; for a
                    // repeated name the first entry is kept.
                    foreach (XmlNode x in xnl)
                    {
                        string sFB = "";
                        string sZM = "";
                        foreach (XmlAttribute xat in x.Attributes)
                        {
                            if (xat.Name == "name")
                                sFB = xat.Value;
                            if (xat.Name == "path")
                                sZM = xat.Value;
                        }
                        if (sFB != "" && !dictZooms.ContainsKey(sFB) && sZM != "")
                            dictZooms.Add(sFB, sZM);
                    }
                }                
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Fehler beim Lesen der Konfigurationsdatei");
                return false;
            }
        }

        [ComVisible(true)]
        public int GetZoomMappe(string sConfigPath, string User)
        {
            // Returns 0 when the configuration cannot be read, otherwise the result of ExportZooms
            // (1 or -1).
            if (!ReadZooms(sConfigPath, User))
                return 0;

            return ExportZooms(dictZooms);
        }

        public static int ExportZooms(Dictionary<string,string> dictZooms)
        {
            // The old file is deleted first, so if writing then fails, no zoom file remains.
            string path = save2Dir + "\\ZoomMappe_Net.lst";
            try
            {
                if (System.IO.File.Exists(path))
                    System.IO.File.Delete(path);
            }
            catch (Exception exLöz)
            {
                MessageBox.Show(exLöz.Message, "Fehler beim Löschen der alten Zoommappeninformationen:\r\n" + path);
                return -1;
            }
            try
            {
                // Overwrites the file and writes one line "name=path" per entry. A null or empty
                // dictionary still writes an empty file and returns 1.
                TextWriter tw = new StreamWriter(path, false);
                if (dictZooms != null && dictZooms.Count > 0)
                {
                    foreach (KeyValuePair<string, string> kvp in dictZooms)
                    {
                        tw.WriteLine(kvp.Key + "=" + kvp.Value);
                    }
                }
                tw.Close();
                return 1;
            }
            catch (Exception exZm)
            {
                MessageBox.Show(exZm.Message, "Fehler beim Schreiben der Zoommappeninformationen in " + path);
                return -1;
            }
        }
        #endregion
    }
}
