using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ESRI.ArcGIS.ADF.CATIDs;
using ESRI.ArcGIS.ADF.BaseClasses;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geometry;

namespace XMLStructDockable
{
    //Hilfsklasse für Verschieben von Knoten auf neue Konten, Knoten mit Ändreungen schreiben)
    internal class TreeAction
    {
        /// <summary>
        /// Collects the themes whose tree place, name or Fachbereich differ from their stored
        /// definition, and rewrites their XML files on Finish.
        /// </summary>
        public ThemaCollection Themes2Update;
        private ActionType actionType;
        private TreeNode tnThemen;
        //
        public TreeAction(ActionType actionType, TreeNode changedNode, bool DelOlds = false)
        {
            // The whole subtree under changedNode is checked once here, and a null node leaves the
            // update list empty. DelOlds makes a copy action move the files instead of creating a
            // new version.
            this.actionType = actionType;
            this.Themes2Update = new ThemaCollection();
            tnThemen = changedNode;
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
                    // Thema serves as its own equality comparer, so duplicates are decided by that
                    // comparer, not by reference.
                    if (!this.Themes2Update.Contains<Thema>(t, t))
                    {
                        this.Themes2Update.Add(t);
                    }
                }
            }
        }
        public bool Finish()
        {
            // True only if every queued file existed and was rewritten. One failure does not stop
            // the remaining files.
            return this.UpdateFiles();
        }
        private bool UpdateFiles()
        {
            bool bResult = true;
            foreach (Thema th in this.Themes2Update)
            {
                if (!File.Exists(th.Dateipfad))
                {
                    bResult = false;
                    continue;
                }
                try
                {
                    // Lade XML
                    System.Xml.XmlDocument xml = new System.Xml.XmlDocument();
                    // No external DTDs or entities are fetched while loading.
                    xml.XmlResolver = null;
                    xml.Load(th.Dateipfad);
                    //Ändere Attribute
                    foreach (XmlAttribute xmlA in xml.DocumentElement.Attributes)
                    {
                        // Only attributes already present on the root element are updated, matched
                        // by name without regard to case. Missing attributes are not added.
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
                            // Name "Hydrant" give "Wasser\Netz\Leitungen\Hydrant". With no groups,
                            // the two separators stand next to each other.
                            xmlA.Value = th.Fachbereich + "\\" + string.Join("\\", th.Gruppe) + "\\" + th.Name;
                        }
                        else if (xmlA.Name.ToLower() == "position" && (((th.TypeOfChange & ThemaChangeType.tcPosGruppe) == ThemaChangeType.tcPosGruppe) || ((th.TypeOfChange & ThemaChangeType.tcPosThema) == ThemaChangeType.tcPosThema)))
                        {
                            // For example, PosGruppe {0,2} and PosThema 1 give "0\2\1".
                            xmlA.Value = string.Join("\\", th.PosGruppe) + "\\" + th.PosThema;
                        }
                        else if (xmlA.Name.ToLower() == "layer" && (th.TypeOfChange & ThemaChangeType.tcIsLayer) == ThemaChangeType.tcIsLayer)
                        {
                            xmlA.Value = th.Layer.ToString();
                        }
                        else if (xmlA.Name.ToLower() == "date")
                        {
                            // Stamped on every write regardless of the flags, in the fixed en-US
                            // general format so it does not depend on the machine's culture.
                            xmlA.Value = DateTime.Now.ToString("G", System.Globalization.CultureInfo.CreateSpecificCulture("en-US"));
                        }
                    }
                    //Speichere 
                    xml.Save(th.Dateipfad);
                    // Flags are cleared only after a successful save. A failed file keeps them and
                    // makes the result false.
                    th.TypeOfChange = ThemaChangeType.tcNothing;
                }
                catch (Exception ex)
                {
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
                // FullPath is split on the backslash, the TreeView default separator. Index 0 is
                // the root, index 1 the Fachbereich, the last part the theme name, and everything
                // in between the groups. Node texts must not contain a backslash, or the parts
                // shift.
                string[] arPath = node2Check.FullPath.Split('\\');
                // Number of group levels. For example, "Themen\Wasser\Netz\Leitungen\Hydrant" has
                // 5 parts, so there are 2 groups, Netz and Leitungen, and the name is at index 4.
                // A theme node needs at least three path parts, since a negative count throws
                // here.
                int countEintraege = arPath.Length - 3;
                string[] gruppe = new string[countEintraege];
                for (int i = 0; i < countEintraege; i++)
                {
                    gruppe[i] = arPath[i + 2];
                }
                int[] pos;
                // Fills one sibling index per group level, outermost first, so it lines up with
                // gruppe.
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
                    // For equal length, groups are compared level by level, and the first
                    // difference replaces the whole array. A different length always counts as a
                    // group change.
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
                    // Same rule as for the groups: a length difference or any differing index
                    // replaces the whole position array.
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
                    // Takes the first Fachbereich in the shared configuration whose name matches
                    // exactly.
                    Fachbereich fb = DockableWindow1Command.config.lFbs.Find(delegate (Fachbereich fachB) { return fachB.Name == sFB; });
                    string sFBDir = "";
                    if (fb != null)
                    {
                        sFBDir = fb.StdDir;
                    }
                    // If no Fachbereich of that name is configured, the directory stays empty and
                    // never exists. The theme then keeps its old path and is still queued with its
                    // other changes.
                    if (!System.IO.Directory.Exists(sFBDir))
                    {
                        System.Windows.Forms.MessageBox.Show("Für den Fachbereich " + sFB + " wurde kein gültiges Standardverzeichnis eingetragen. Das Thema konnte nicht kopiert/eingefügt werden",
                                        "Fehler beim Speichern der Themendefinition", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                    }
                    else
                    {
                        string newFilePrefix = System.IO.Path.GetFileNameWithoutExtension(oldFile);
                        // With DelOlds the file keeps its name and moves into the Fachbereich
                        // directory. No free-name search is made, so an existing file of that name
                        // makes the copy throw, and the error is only shown.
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
                            // Raises the version until the name is unused in the target directory,
                            // so a new version never replaces an existing definition.
                            while (System.IO.File.Exists(((Thema)node2Check.Tag).Dateipfad))
                            {
                                ((Thema)node2Check.Tag).Dateipfad = ((Thema)node2Check.Tag).Dateipfad.Replace("_" + iVersion + ".xml", "_" + (iVersion + 1).ToString() + ".xml");
                                iVersion++;
                            }
                        }
                        try
                        {
                            // Equal source and target means the file is already in place, so
                            // nothing is copied or deleted.
                            if (oldFile != ((Thema)node2Check.Tag).Dateipfad)
                            {
                                System.IO.File.Copy(oldFile, ((Thema)node2Check.Tag).Dateipfad, false);
                                // The .sld file with the same base name goes along with the
                                // definition when it exists.
                                string sldFile = System.IO.Path.ChangeExtension(oldFile, ".sld");
                                if (System.IO.File.Exists(sldFile))
                                {
                                    string sldFileNew = System.IO.Path.ChangeExtension(((Thema)node2Check.Tag).Dateipfad, ".sld");
                                    System.IO.File.Copy(sldFile, sldFileNew, false);
                                }
                                if (DelOlds)
                                {
                                    // File.Delete raises no error for a missing file, so this also
                                    // runs when there was no .sld.
                                    System.IO.File.Delete(oldFile);
                                    System.IO.File.Delete(sldFile);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Dateipfad already holds the new path here, so UpdateFiles finds no
                            // file there and reports false for this theme.
                            MessageBox.Show("Konnte die Datei " + oldFile + "\r\nnicht nach " + ((Thema)node2Check.Tag).Dateipfad + " kopieren.\r\n" + ex.Message,
                                            "Fehler beim Umstrukturieren des Baumes", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                        }
                    }
                }
                // Only themes with at least one change flag are queued, and each only once.
                if ((short)((Thema)node2Check.Tag).TypeOfChange > 0 && !this.Themes2Update.Contains((Thema)node2Check.Tag))
                {
                    this.Themes2Update.Add((Thema)node2Check.Tag);
                }
            }
            if (node2Check.Nodes != null)
            {
                for (int i = 0; i < node2Check.Nodes.Count; i++)
                {
                    TreeNode node2Recurse = node2Check.Nodes[i];
                    this.CheckChanges(ref node2Recurse, DelOlds);
                }
            }
        }
        public static void GetPositions(TreeNode node, int countEintraege, out int[] arPos)
        {
            arPos = new int[countEintraege];
            // Walks upward from the theme node and stores each parent's Index, filling from the
            // last slot backward. For root\FB\G1\G2\theme with two levels, slot 1 gets G2's index
            // and slot 0 gets G1's. The walk stops when the slots are filled or the root is
            // reached, and unfilled slots stay 0.
            for (int i = countEintraege - 1; node.Parent != null && i >= 0; node = node.Parent)
            {
                arPos[i] = node.Parent.Index;
                i--;
            }
        }
    }
}

namespace XMLStructDockable
{
    using System;
    using System.Drawing;
    using Microsoft.VisualBasic.Compatibility.VB6;

    //<summary>
    //This class provides compatibility methods for converting Images to PictureBoxes and PictureBoxes to Images
    //dealing with .NET"s lack of compatibility with VB6"s Image type.
    //</summary>
    internal class VB6CompatibilityConverter
    {
        /// <summary>
        ///Converts an Image in .NET 2.0 to a format readable by VB6.
        /// </summary>
        /// <param name="image">The image to convert.</param>
        /// <returns>An IPictureDisp object that can be loaded as an "image" by a VB6 image reader.</returns>
        public static stdole.IPictureDisp ImageToPictureDisp(System.Drawing.Image image)
        {
            return (stdole.IPictureDisp)Microsoft.VisualBasic.Compatibility.VB6.Support.ImageToIPictureDisp(image);
        }

        public static System.Drawing.Image PictureDispToImage(stdole.IPictureDisp pictureDisp)
        {
            return Microsoft.VisualBasic.Compatibility.VB6.Support.IPictureDispToImage(pictureDisp);
        }
    }
}

namespace XMLStructDockable
{
    internal class XMLUtils
    {
        public static string ogcNamespaceUri = "http://www.opengis.net/ogc";

        public static XmlNode CreateTextNode(XmlDocument docXML, string NodeName, string NodeValue)
        {
            System.Xml.XmlNode xmlN = null;
            if (NodeName.StartsWith("ogc:"))
            {
                // Names with the "ogc:" prefix are bound to the OGC namespace, and all others get
                // no namespace. The element is not attached, so the caller must append it.
                xmlN = docXML.CreateElement(NodeName, ogcNamespaceUri);
            }
            else
            {
                xmlN = docXML.CreateElement(NodeName);
            }
            xmlN.InnerText = NodeValue;
            return xmlN;
        }
    }
}

namespace XMLStructDockable
{
    internal class XSLTCustomFunctions : XsltContext
    {
        public override int CompareDocument(string baseUri, string nextbaseUri)
        {
            return 0;
        }

        public override bool PreserveWhitespace(XPathNavigator node)
        {
            return true;
        }

        public override IXsltContextFunction ResolveFunction(string prefix, string name, XPathResultType[] ArgTypes)
        {
            IXsltContextFunction function = null;

            // Functions are matched by name only and the prefix is ignored. Unknown names return
            // null.
            if (name == "equals")
            {
                function = new EqualsFunction();
            }
            else if (name == TrimFunction.FunctionName)
            {
                function = new TrimFunction();
            }

            return function;
        }

        public override IXsltContextVariable ResolveVariable(string prefix, string name)
        {
            throw new System.NotSupportedException();
        }

        public override bool Whitespace
        {
            get { throw new System.NotSupportedException(); }
        }
    }

    internal class TrimFunction : IXsltContextFunction
    {
        public const string FunctionName = "trim";
        private XPathResultType[] m_argTypes;

        XPathResultType[] IXsltContextFunction.ArgTypes
        {
            get { return m_argTypes; }
        }

        /// <summary>
        /// Arguments are mode, trim character and value. "start" or "end" (in any case) trims one
        /// side, and anything else trims both. Only the first character of the second argument is
        /// used, so it must not be empty. For example, trim('start','0','007') gives "7".
        /// </summary>
        public object Invoke(XsltContext xsltContext, object[] args, XPathNavigator docContext)
        {
            if (args.Length != 3)
            {
                throw new System.ArgumentException("trim() takes three arguments");
            }
            string startend = ExtractArgument(args[0]);
            string sTrim = ExtractArgument(args[1]);
            string sValue = ExtractArgument(args[2]);
            if (startend.ToLower() == "start")
            {
                return sValue.TrimStart(sTrim[0]);
            }
            else if (startend.ToLower() == "end")
            {
                return sValue.TrimEnd(sTrim[0]);
            }
            else
            {
                return sValue.Trim(sTrim[0]);
            }
        }

        int IXsltContextFunction.Maxargs
        {
            get { return 3; }
        }

        int IXsltContextFunction.Minargs
        {
            get { return 3; }
        }

        XPathResultType IXsltContextFunction.ReturnType
        {
            get { return XPathResultType.String; }
        }

        /// <summary>
        /// A node-set yields the string value of its first node. An empty node-set, a number or a
        /// boolean yields an empty string.
        /// </summary>
        private string ExtractArgument(object arg)
        {
            string argVal = string.Empty;

            if (arg is string)
            {
                argVal = (string)arg;
            }
            else if (arg is XPathNodeIterator && ((XPathNodeIterator)arg).MoveNext())
            {
                argVal = ((XPathNodeIterator)arg).Current.ToString();
            }

            return argVal;
        }
    }
}

namespace XMLStructDockable
{
    /// <summary>
    /// Ein ZoomMappe-Ojekt stellt die aus einer spezifisch aufgebauten Datei gelesenen Zoomausschnitte
    /// als Dictionary bereit.
    /// </summary>
    internal class ZoomMappe
    {
        /// <summary>
        /// Reading happens in the constructor, which also acts on the result. One extent zooms the
        /// map directly, several go to the dockable list window, and none shows a message.
        /// </summary>
        private bool valid;
        public string Name;
        private Dictionary<string, IEnvelope> dictExtents;
        private string epsg;

        public ZoomMappe(string name, string path)
        {
            this.Name = name;
            this.epsg = "";
            this.dictExtents = new Dictionary<string, IEnvelope>();
            this.valid = this.ReadZoomXML(path);
            if (this.dictExtents.Count > 0)
            {
                if (this.dictExtents.Count == 1)
                {
                    XMLStructDockable.ArcGISFunc.ZoomTo(this.dictExtents.Values.First());
                }
                else
                {
                    // The list is shown only if ZoomMappeSaveDwCommand has set up the shared
                    // window; otherwise several extents are read but nothing is displayed.
                    if (ZoomMappeSaveDwCommand.m_dockableWindow != null)
                    {
                        UserControl U = (UserControl)(ZoomMappeSaveDwCommand.m_dockableWindow.UserData);
                        if (U != null)
                        {
                            (U as ZoomMappeShowDw).Init(name, this.dictExtents);
                            (U as ZoomMappeShowDw).Show();
                        }
                    }
                }
            }
            else
            {
                MessageBox.Show("Die Zoommappe enthält keine gültigen Ausschnitte.");
            }
        }

        //Lese ZoomXML
        private bool ReadZoomXML(string path)
        {
            try
            {
                System.Xml.XmlDocument xmlZM = new System.Xml.XmlDocument();
                xmlZM.XmlResolver = null;
                xmlZM.Load(path);
                XmlElement root = xmlZM.DocumentElement;
                string zoomMappeName = "";
                // Both root attributes share one catch and ZoomMappe is read first. If ZoomMappe
                // is missing, EPSG is not read either, and the extents get no spatial reference.
                try
                {
                    zoomMappeName = root.Attributes["ZoomMappe"].Value;
                    this.epsg = root.Attributes["EPSG"].Value;
                }
                catch (Exception)
                {
                }
                // Two layouts are accepted: a Table/Fields list of Record elements, each one
                // extent, or the root element itself holding a single extent.
                XmlNode xmlTableNode = root.SelectSingleNode("Table/Fields");
                if (xmlTableNode != null)
                {
                    XmlNodeList xnlRecords = xmlTableNode.SelectNodes("Record");
                    if (xnlRecords != null && xnlRecords.Count > 0)
                    {
                        foreach (XmlNode recordNode in xnlRecords)
                        {
                            GetExtends(recordNode, zoomMappeName);
                        }
                    }
                    return this.dictExtents.Count > 0;
                }
                else
                {
                    return this.GetExtends(root, zoomMappeName);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Fehler beim Lesen der Zoommappe " + path);
            }
            return false;
        }

        private bool GetExtends(XmlNode extentNode, string NameMappe)
        {
            try
            {
                double xmin = 0.0;
                double ymin = 0.0;
                double xmax = 0.0;
                double ymax = 0.0;
                XmlNode corner = extentNode.SelectSingleNode("LowerLeft");
                if (corner == null) return false;
                // Dots become commas before parsing with the current culture, so a decimal-comma
                // culture is expected; for example, "3512345.67" becomes "3512345,67". A value
                // that fails to parse stays 0.0, and a missing attribute throws and is reported.
                double.TryParse(corner.Attributes["Xmin"].Value.Replace('.', ','), out xmin);
                double.TryParse(corner.Attributes["Ymin"].Value.Replace('.', ','), out ymin);
                corner = extentNode.SelectSingleNode("UpperRight");
                if (corner == null) return false;
                double.TryParse(corner.Attributes["Xmax"].Value.Replace('.', ','), out xmax);
                double.TryParse(corner.Attributes["Ymax"].Value.Replace('.', ','), out ymax);

                IEnvelope pEnv = new EnvelopeClass();
                pEnv.XMin = xmin;
                pEnv.YMin = ymin;
                pEnv.XMax = xmax;
                pEnv.YMax = ymax;
                int epsgCode = 0;
                if (epsg != "" && int.TryParse(epsg, out epsgCode))
                {
                    ISpatialReferenceFactory pSRF = new SpatialReferenceEnvironmentClass();
                    try
                    {
                        // The code must name a projected system. A geographic or unknown code
                        // throws, the error is ignored, and the envelope keeps no spatial
                        // reference.
                        IProjectedCoordinateSystem pPCS = pSRF.CreateProjectedCoordinateSystem(epsgCode);
                        pEnv.SpatialReference = pPCS;
                    }
                    catch (Exception)
                    {
                    }
                }
                // A record's own text overrides the collection name as its key. Records without
                // text all fall back to the collection name.
                if (extentNode.InnerText != "")
                {
                    NameMappe = extentNode.InnerText;
                }

                // A duplicate key throws; it is reported and that record is dropped, while earlier
                // records stay.
                this.dictExtents.Add(NameMappe, pEnv);
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Fehler beim Lesen der Zoommappe.");
            }
            return false;
        }
    }
}

namespace XMLStructDockable
{
    /// <summary>
    /// Toolbar button that shows or hides the dockable window identified by DockableWindowGuid.
    /// </summary>
    [Guid("ba099ea5-4c62-444d-8a23-c10f262b0018")]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("XMLStructDockable.CommandZoomMappeSaveDwCommand")]
    public sealed class ZoomMappeSaveDwCommand : BaseCommand
    {
        #region COM Registration Function(s)
        [ComRegisterFunction()]
        [ComVisible(false)]
        static void RegisterFunction(Type registerType)
        {
            // Required for ArcGIS Component Category Registrar support
            ArcGISCategoryRegistration(registerType);
        }

        [ComUnregisterFunction()]
        [ComVisible(false)]
        static void UnregisterFunction(Type registerType)
        {
            // Required for ArcGIS Component Category Registrar support
            ArcGISCategoryUnregistration(registerType);
        }

        #region ArcGIS Component Category Registrar generated code
        /// <summary>
        /// Required method for ArcGIS Component Category registration -
        /// Do not modify the contents of this method with the code editor.
        /// </summary>
        private static void ArcGISCategoryRegistration(Type registerType)
        {
            // For example, this yields
            // "HKEY_CLASSES_ROOT\CLSID\{ba099ea5-4c62-444d-8a23-c10f262b0018}", since doubled
            // braces are literal braces in string.Format.
            string regKey = string.Format("HKEY_CLASSES_ROOT\\CLSID\\{{{0}}}", registerType.GUID);
            MxCommands.Register(regKey);
        }

        /// <summary>
        /// Required method for ArcGIS Component Category unregistration -
        /// Do not modify the contents of this method with the code editor.
        /// </summary>
        private static void ArcGISCategoryUnregistration(Type registerType)
        {
            string regKey = string.Format("HKEY_CLASSES_ROOT\\CLSID\\{{{0}}}", registerType.GUID);
            MxCommands.Unregister(regKey);
        }

        #endregion
        #endregion

        private IApplication m_application;
        /// <summary>
        /// Static, so all instances and ZoomMappe share one window, which is looked up only once.
        /// </summary>
        public static IDockableWindow m_dockableWindow;
        /// <summary>
        /// Must equal the GUID under which the dockable window is registered.
        /// </summary>
        private const string DockableWindowGuid = "{5ff3741b-521f-490c-97bf-0a8250d715f2}";

        public ZoomMappeSaveDwCommand()
        {
            //hier sind die Infos für die Verknüpfung in der Toolbar
            base.m_category = "LandeTro";
            base.m_caption = "Anzeigen/Verbergen Zoommappe";
            base.m_message = "Anzeigen/Verbergen Zoommappe";
            base.m_toolTip = "Anzeigen von Betrachtungsräumen";
            base.m_name = "LandeTro_ZoomMappeSaveDwCommand";

            try
            {
                //Dies ist das 16x16-Pixel-Icon, dass für die Verknüpfung verwendet
                //werden soll. Damit das Icon nicht im esri-Programmord gesucht wirdm ist der
                //projektweite default-Namespace voranzustellen: XMLStructDockable.tb_views.ico
                string sICo = "tb_views.ico";
                base.m_bitmap = new Bitmap(GetType(), sICo);
            }
            catch (Exception ex)
            {
                // A missing icon resource only leaves the button without a bitmap.
                System.Diagnostics.Trace.WriteLine(ex.Message, "Invalid Bitmap");
            }
        }

        #region Overridden Class Methods
        /// <summary>
        /// Occurs when this command is created
        /// </summary>
        /// <param name="hook">Instance of the application</param>
        public override void OnCreate(object hook)
        {
            if (hook != null)
            {
                // A hook that is not an IApplication leaves the command disabled.
                m_application = hook as IApplication;
            }

            // Disable if it is not ArcMap
            if (m_application != null)
            {
                // Set the dockable window
                this.SetupDockableWindow();
                // The button is enabled only when the window was found.
                base.m_enabled = m_dockableWindow != null;
            }
            else
            {
                base.m_enabled = false;
            }
        }

        /// <summary>
        /// Occurs when this command is clicked
        /// </summary>
        public override void OnClick()
        {
            if (m_dockableWindow == null)
                return;

            if (m_dockableWindow.IsVisible())
                m_dockableWindow.Show(false);
            else
                m_dockableWindow.Show(true);

            // Checked reads the visibility directly, so the button state follows the window even
            // when it is hidden some other way.
            m_checked = m_dockableWindow.IsVisible();
        }

        #endregion

        public override bool Checked
        {
            get
            {
                return (m_dockableWindow != null && m_dockableWindow.IsVisible());
            }
        }

        private void SetupDockableWindow()
        {
            // only do the setup if the dockable window doesn't already exist.
            if (m_dockableWindow == null)
            {
                IDockableWindowManager pDockWinMgr = m_application as IDockableWindowManager;
                if (pDockWinMgr != null)
                {
                    //Hier wird die UID wieder benutzt aber sie wird über die m_dockwin zugewiesen
                    ESRI.ArcGIS.esriSystem.UID dockWinID = new ESRI.ArcGIS.esriSystem.UIDClass();
                    dockWinID.Value = DockableWindowGuid;
                    m_dockableWindow = pDockWinMgr.GetDockableWindow(dockWinID);
                }
            }
        }
    }
}
