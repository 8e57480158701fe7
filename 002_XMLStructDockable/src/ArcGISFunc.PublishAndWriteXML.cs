/*
 * Writes theme definitions to an XML file and a matching SLD style file, and stores web-service
 * entries and department menu data in a PostgreSQL database. DBConnect must run first: it sets the
 * shared connection, the data adapter and the dataset. AGService2DB, GetLyrIdx and JSON2FB then
 * reuse these, each clearing its cached table, refilling it with a parameterized SELECT, and then
 * updating or inserting. AddMenuItems walks a TreeNode hierarchy recursively, either into MenuItem
 * elements or into a quoted object-literal string. Its layer entries get their index from
 * GetLyrIdx, keyed by the name ServiceName derives. WriteXML saves a theme's layers to its file,
 * and ConfirmConnections later reloads that file and overwrites the connection and path entries in
 * place.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Xml;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.GISClient;
using ESRI.ArcGIS.Geometry;
using Npgsql;
using ESRI.ArcGIS.ArcMapUI;

namespace XMLStructDockable
{
    static partial class ArcGISFunc
    {

        /// <summary>
        /// Upserts a row of agservices keyed by name. A SELECT on the name fills the dataset's
        /// "agservices" table. If any row comes back, the method updates type, link, opacity and
        /// defquery; otherwise it inserts a new row. Null strings are stored as empty strings.
        /// Errors are logged and not rethrown, so the caller cannot tell whether the write
        /// happened.
        /// </summary>
        private static void AGService2DB(string serviceName, string serviceType,string link,double opacity,string defQuery)
        {
            try
            {
                // Fill appends to an existing table, so rows left from an earlier name are removed
                // first. Without this, a stale row would make the next lookup look like a match
                // and turn an insert into an update.
                if (dsgfimap.Tables.Contains("agservices") && dsgfimap.Tables["agservices"].Rows.Count > 0)
                {
                    dsgfimap.Tables["agservices"].Clear();
                }

                // SelectCommand is shared with GetLyrIdx and JSON2FB, so its text and parameters
                // are replaced on every call rather than set once.
                dba.SelectCommand.CommandText = "SELECT name FROM agservices WHERE name=@name";
                dba.SelectCommand.Parameters.Clear();
                dba.SelectCommand.Parameters.AddWithValue("@name", serviceName ?? "");
               
                    // Fill creates the "agservices" table in the dataset on first use, which is
                    // why the checks above and below test Tables.Contains.
                    dba.Fill(dsgfimap, "agservices");

                    if (dsgfimap.Tables.Contains("agservices") && dsgfimap.Tables["agservices"].Rows.Count > 0)
                    {
                        // The adapter starts without an update command. It is created once on the
                        // current connection and then reused, also by JSON2FB, which is why its
                        // parameters are cleared before every use.
                        if (dba.UpdateCommand == null)
                        {
                            dba.UpdateCommand = new NpgsqlCommand();
                            dba.UpdateCommand.Connection = conn;
                        }

                        dba.UpdateCommand.CommandText = "UPDATE agservices SET type=@type, link=@link, opacity=@opacity ,defquery=@defquery WHERE name=@name";
                        dba.UpdateCommand.Parameters.Clear();
                        dba.UpdateCommand.Parameters.AddWithValue("@type", serviceType ?? "");
                        dba.UpdateCommand.Parameters.AddWithValue("@link", link ?? "");
                        dba.UpdateCommand.Parameters.AddWithValue("@opacity", opacity);
                        dba.UpdateCommand.Parameters.AddWithValue("@defquery", defQuery ?? "");
                        dba.UpdateCommand.Parameters.AddWithValue("@name", serviceName ?? "");
                        Logger.AppendLogMessage("AGService2DB SQL: " + dba.UpdateCommand.CommandText + "\n");
                        // Runs directly on the connection rather than through the adapter's
                        // Update, so the DataTable is not touched. Every row with this name is
                        // updated, and the count is logged.
                        int result = dba.UpdateCommand.ExecuteNonQuery();
                        Logger.AppendLogMessage("AGService2DB Result: " + result.ToString() + "\n");
                }
                    else
                    {
                        // Same lazy creation as the update command, and JSON2FB shares it with its
                        // own SQL.
                        if (dba.InsertCommand == null)
                        {
                            dba.InsertCommand = new NpgsqlCommand();
                            dba.InsertCommand.Connection = conn;
                        }
                        
                        dba.InsertCommand.CommandText = "INSERT INTO agservices (name, type, link, opacity,defquery) VALUES(@name,@type,@link,@opacity,@defquery)";
                        dba.InsertCommand.Parameters.Clear();
                        dba.InsertCommand.Parameters.AddWithValue("@name", serviceName ?? "");
                        dba.InsertCommand.Parameters.AddWithValue("@type", serviceType ?? "");
                        dba.InsertCommand.Parameters.AddWithValue("@link", link ?? "");
                        dba.InsertCommand.Parameters.AddWithValue("@opacity", opacity);
                        dba.InsertCommand.Parameters.AddWithValue("@defquery", defQuery ?? "");
                        Logger.AppendLogMessage("AGService2DB SQL: " + dba.InsertCommand.CommandText + "\n");
                        // The logged count is the number of inserted rows, 1 when the insert
                        // succeeds.
                        int result = dba.InsertCommand.ExecuteNonQuery();
                        Logger.AppendLogMessage("AGService2DB Result: " + result.ToString() + "\n");
                    }
                
            }
            catch (Exception ex)
            {
                Logger.AppendLogMessage("Datenbankabfrage fehlgeschlagen -AGService2DB\r\n" + ex.Message + "\n");
                
            }
        }


        /// <summary>
        /// Removes every occurrence of each character in c, one character at a time, e.g. "a-b.c"
        /// with {'-','.'} gives "abc". Any exception is swallowed: a null c returns s unchanged,
        /// and a null s returns null.
        /// </summary>
        private static string RemoveChars(string s, char[] c)
        {
            string t = s;
            try
            {
                for (int i = 0; i < c.Length; i++)
                {
                    t = t.Replace(c[i].ToString(), "");
                }
            }
            catch (Exception)
            {

            }
            return t;
        }


     
        /// <summary>
        /// Builds a department folder id by turning spaces into underscores and dropping ä, ö, ü
        /// and ß rather than transliterating them, e.g. "Bau Amt" gives "fb_Bau_Amt". A null FB
        /// throws.
        /// </summary>
        private static string GenerateFBFolderId(string FB)
        {
            string id = RemoveChars(FB.Replace(' ', '_'), new char[] { 'ä', 'ö', 'ü', 'ß' });
            return "fb_" + id;
        }


        /// <summary>
        /// Appends one MenuItem per child of tn to fbMenu, each with parent set to FBId. Nodes
        /// tagged with a Thema become layer items with id FBId_PosThema. Other nodes become groups
        /// with id FBId_i, where i is the sibling index, and recurse with that id as their parent,
        /// so the elements nest like the tree. Example: group at index 2 under "fb_X" gives
        /// "fb_X_2", and a theme with PosThema 4 inside it gives "fb_X_2_4". The incoming sPos is
        /// not read.
        /// </summary>
        private static void AddMenuItems(XmlDocument doc, string sPos, string FBId, TreeNode tn, XmlNode fbMenu)
        {
            for (int i = 0; i < tn.Nodes.Count; i++)
            {
                TreeNode tnSub = tn.Nodes[i];
                XmlNode xmlNod = fbMenu.AppendChild(doc.CreateElement("MenuItem"));
                (xmlNod.Attributes.Append(doc.CreateAttribute("parent"))).InnerText = FBId;
                // The is-check already rejects null, so an untagged node and a node with any other
                // tag both take the group branch.
                if (tnSub.Tag != null && tnSub.Tag is Thema)
                {
                    (xmlNod.Attributes.Append(doc.CreateAttribute("id"))).InnerText = FBId + "_" + (tnSub.Tag as Thema).PosThema.ToString();
                    (xmlNod.Attributes.Append(doc.CreateAttribute("name"))).InnerText = (tnSub.Tag as Thema).Name;
                    (xmlNod.Attributes.Append(doc.CreateAttribute("type"))).InnerText = "layer";

                    string sTreeType = "nomap";
                    // Maps the tree image index of the theme to a geometry word. Indices 8 and 12
                    // both give "raster", and any index not listed gives "nomap".
                    switch (dwThemen.SetThemaImageIndex(tnSub.Tag as Thema))
                    {
                        case 1:
                            sTreeType = "composed";
                            break;
                        case 5:
                            sTreeType = "point";
                            break;
                        case 6:
                            sTreeType = "line";
                            break;
                        case 7:
                            sTreeType = "polygon";
                            break;
                        case 8:
                        case 12:
                            sTreeType = "raster";
                            break;
                        case 9:
                            sTreeType = "web";
                            break;
                        default:
                            sTreeType = "nomap";
                            break;
                    }

                    (xmlNod.Attributes.Append(doc.CreateAttribute("treetype"))).InnerText = sTreeType;
                }
                else
                {
                    (xmlNod.Attributes.Append(doc.CreateAttribute("name"))).InnerText = tnSub.Text;
                    (xmlNod.Attributes.Append(doc.CreateAttribute("type"))).InnerText = "group";
                    // Group ids come from the position among siblings, so reordering the tree
                    // changes the ids of a group and of everything below it.
                    sPos = "_" + i.ToString();
                    (xmlNod.Attributes.Append(doc.CreateAttribute("id"))).InnerText = FBId + sPos;
                    AddMenuItems(doc, sPos, FBId + sPos, tnSub, xmlNod);
                }
            }
        }


        /// <summary>
        /// Builds a flat string of object literals in single quotes, each ending with a comma, and
        /// appends it to sJSON; JSON2FB later turns the quotes into double quotes. Unlike the XML
        /// overload, the children of a group follow the group object directly and are linked only
        /// by their 'parent' value. Example: group "A" at index 0 under "fb_X" holding a theme with
        /// PosThema 3 gives
        /// "{'parent':'fb_X',…,'id':'fb_X_0','type':'group'},{'parent':'fb_X_0',…,'id':'fb_X_0_3','type':'layer',…},".
        /// Names are inserted as they are.
        /// </summary>
        private static void AddMenuItems(ref string sJSON, string sPos, string FBId, TreeNode tn)
        {
            for (int i = 0; i < tn.Nodes.Count; i++)
            {
                TreeNode tnSub = tn.Nodes[i];
                string sPos2 = "";
                // Every element, group or layer, carries 'keep':true.
                string sEl = "{'parent':'" + FBId + "','keep':true,";

                if (tnSub.Tag != null && tnSub.Tag is Thema)
                {
                    sEl += "'name':'" + (tnSub.Tag as Thema).Name + "','id':'" + FBId + "_" + (tnSub.Tag as Thema).PosThema.ToString() + "',";

                    string sTreeType = "nomap";
                    switch (dwThemen.SetThemaImageIndex(tnSub.Tag as Thema))
                    {
                        case 1:
                            sTreeType = "composed";
                            break;
                        case 5:
                            sTreeType = "point";
                            break;
                        case 6:
                            sTreeType = "line";
                            break;
                        case 7:
                            sTreeType = "polygon";
                            break;
                        case 8:
                        case 12:
                            sTreeType = "raster";
                            break;
                        case 9:
                            sTreeType = "web";
                            break;
                        default:
                            sTreeType = "nomap";
                            break;
                    }
                    // Each theme node costs one database query and needs an open connection from
                    // DBConnect. GetLyrIdx returns "" both when no row matches and when the query
                    // fails.
                    string lyrIdx = GetLyrIdx(ServiceName(tnSub.Tag as Thema));
                    if (lyrIdx == "")
                    {
                        // A theme without a layer index is dropped from the menu entirely, because
                        // its element text is discarded.
                        sEl = "";
                    }
                    else
                    {
                        // The layer object is closed here; the group branch closes its object
                        // before recursing.
                        sEl += "'type':'layer','treetype':'" + sTreeType + "', 'lyrIdx':'" + lyrIdx + "'},";
                    }
                }
                else
                {
                    sPos2 = "_" + i.ToString();

                    sEl += "'name':'" + tnSub.Text + "','id':'" + FBId + sPos2 + "',";
                    sEl += "'type':'group'},";

                    // Passing sEl by reference makes the recursion append the group's children
                    // right after the group object, so the group's whole subtree is added to sJSON
                    // in one piece below.
                    AddMenuItems(ref sEl, sPos2, FBId + sPos2, tnSub);
                }
                sJSON = sJSON + sEl;
            }
        }


        /// <summary>
        /// Derives the key that GetLyrIdx looks up in the thema table. Spaces become underscores,
        /// lowercase umlauts and ß are transliterated, and the listed symbols are removed. Example:
        /// "Straßen (alt)" becomes "Straßen_(alt)", then "Strassen_(alt)", then "Strassen_alt".
        /// Underscores and uppercase umlauts pass through unchanged, and the umlauts in the removal
        /// list are already gone by the time it is applied.
        /// </summary>
        private static string ServiceName(Thema thema)
        {
            string sName = thema.Name.Replace(' ', '_').Replace("ä", "ae").Replace("ö", "oe").Replace("ü", "ue").Replace("ß", "ss");
            sName = RemoveChars(sName, new char[] {',','.',';','+','-','*','!','"','§','$','%','&','/','(',')','{','[',']','}','\\', '>', '<', '|','ä', 'ö', 'ü', 'ß', '#', '@','€','²','³','^','°','~' });
            return sName;
        }
               

        /// <summary>
        /// Opens a new connection on every call and replaces conn, cmd and dba. The dataset is
        /// created only the first time, so tables cached in it persist across reconnects. It
        /// returns true only if Open succeeded. ErrorMessage chooses between a message box and a
        /// log entry for the failure.
        /// </summary>
        private static bool DBConnect(string ConnString,bool ErrorMessage) {

            try
            {
                conn = new NpgsqlConnection(ConnString);
                conn.Open();
                cmd = new NpgsqlCommand();
                cmd.Connection = conn;
                // The adapter wraps cmd as its SelectCommand. Its update and insert commands start
                // empty, so after a reconnect the writing methods create them again on the new
                // connection.
                dba = new NpgsqlDataAdapter(cmd);
                if (dsgfimap == null)
                {
                    dsgfimap = new DataSet("aldatra");
                }
                                
            }
            catch (Exception ex)
            {
                if (ErrorMessage)
                {
                    MessageBox.Show("Datenbankverbindung fehlgeschlagen\r\n" + ex.Message,"aldatra-DB Zugriff");
                }
                else
                {
                    Logger.AppendLogMessage("Datenbankverbindung fehlgeschlagen\r\n" + ex.Message + "\n");
                }
                return false;
            }

            return true;
        }
               

        /// <summary>
        /// Returns the idx column of the first thema row whose thema equals the given key, as a
        /// string. It returns "" when nothing matches, when idx is database null, or when the query
        /// fails, in which case the failure is logged.
        /// </summary>
        private static string GetLyrIdx(string thema)
        {

            string idx = "";
            try
            {
                // Same clear-before-fill step as in AGService2DB, so a row from an earlier theme
                // is not mistaken for a match.
                if (dsgfimap.Tables.Contains("thema") && dsgfimap.Tables["thema"].Rows.Count > 0)
                {
                    dsgfimap.Tables["thema"].Clear();
                }

                dba.SelectCommand.CommandText = "SELECT idx FROM thema WHERE thema=@thema";
                dba.SelectCommand.Parameters.Clear();
                dba.SelectCommand.Parameters.AddWithValue("@thema", thema ?? "");

                dba.Fill(dsgfimap, "thema");

                if (dsgfimap.Tables.Contains("thema") && dsgfimap.Tables["thema"].Rows.Count > 0)
                {
                    idx = dsgfimap.Tables["thema"].Rows[0]["idx"].ToString();                    
                }
            }
            catch (Exception ex)
            {
                Logger.AppendLogMessage("Datenbankabfrage fehlgeschlagen\r\n" + ex.Message + "\n");
            }

            return idx;
        }


        /// <summary>
        /// Stores the menu text for a department in fachbereich.json and returns the department's
        /// lfn_fachbereich key. If a row with this name exists, its json is updated; otherwise a
        /// row is inserted and the key generated by the database is returned. Every single quote in
        /// the text becomes a double quote, including any inside names.
        /// </summary>
        private static string JSON2FB(string fb,string json)
        {
            json = json.Replace('\'', '"');
            string lfn = "";
            try
            {
                if (dsgfimap.Tables.Contains("fachbereich") && dsgfimap.Tables["fachbereich"].Rows.Count > 0)
                {
                    dsgfimap.Tables["fachbereich"].Clear();
                }

                dba.SelectCommand.CommandText = "SELECT lfn_fachbereich FROM fachbereich WHERE name=@name";
                dba.SelectCommand.Parameters.Clear();
                dba.SelectCommand.Parameters.AddWithValue("@name", fb ?? "");

                dba.Fill(dsgfimap, "fachbereich");

                if (dsgfimap.Tables.Contains("fachbereich") && dsgfimap.Tables["fachbereich"].Rows.Count > 0)
                {
                    lfn = dsgfimap.Tables["fachbereich"].Rows[0]["lfn_fachbereich"].ToString();                    

                    if (dba.UpdateCommand == null)
                    {
                        dba.UpdateCommand = new NpgsqlCommand();
                        dba.UpdateCommand.Connection = conn;
                    }

                    // The ::json cast makes PostgreSQL parse the text. Text that is not valid JSON
                    // raises an error, which ends in the catch block without any row being
                    // changed.
                    dba.UpdateCommand.CommandText = "UPDATE fachbereich SET json=@json::json WHERE lfn_fachbereich=@lfn";
                    dba.UpdateCommand.Parameters.Clear();
                    dba.UpdateCommand.Parameters.AddWithValue("@json", json);
                    // The key is passed as the original column value rather than the string lfn,
                    // so the parameter keeps the column's type.
                    dba.UpdateCommand.Parameters.AddWithValue("@lfn", dsgfimap.Tables["fachbereich"].Rows[0]["lfn_fachbereich"]);
                    Logger.AppendLogMessage(dba.UpdateCommand.CommandText + "\n");
                    dba.UpdateCommand.ExecuteNonQuery();
                    return lfn;
                }
                else
                {
                    if (dba.InsertCommand == null)
                    {
                        dba.InsertCommand = new NpgsqlCommand();
                        dba.InsertCommand.Connection = conn;
                    }

                    dba.InsertCommand.CommandText = "INSERT INTO fachbereich (name, json) VALUES(@name,@json::json) RETURNING lfn_fachbereich";
                    dba.InsertCommand.Parameters.Clear();
                    dba.InsertCommand.Parameters.AddWithValue("@name", fb ?? "");
                    dba.InsertCommand.Parameters.AddWithValue("@json", json);
                    Logger.AppendLogMessage(dba.InsertCommand.CommandText + "\n");
                    // The new key is the value produced by RETURNING.
                    return Convert.ToString(dba.InsertCommand.ExecuteScalar());
                }
            }
            catch (Exception ex)
            {
                Logger.AppendLogMessage("JSON-Objekt konnte nicht für den Fachbereich eingetragen werden: " + fb + "\r\n" + ex.Message + "\n");
               
            }

            // Reached only after an exception. The result is "" unless the lookup had already
            // found the row before the update failed, in which case it is that row's key.
            return lfn;
        }

        
        /// <summary>
        /// Runs the Python interpreter at a fixed path with a script and its arguments, waits for
        /// it to finish, and logs its standard output. cmd and args are joined with a single space
        /// as they are, so a value containing spaces needs its own quotes. Standard error is not
        /// captured. Failures to start are logged, not thrown.
        /// </summary>
        private static void run_py_cmd(string cmd, string args)
        {
            ProcessStartInfo start = new ProcessStartInfo();
            start.FileName = "C:\\Python27\\ArcGIS10.4\\python.exe";
            start.Arguments = string.Format("{0} {1}", cmd, args);
            start.CreateNoWindow = true;
            start.RedirectStandardOutput = true;
            // Redirecting output requires UseShellExecute to be false.
            start.UseShellExecute = false;
            


            try {
                string result = "";
                Logger.AppendLogMessage(start.FileName + " " + start.Arguments + "\n");
                using (Process process = Process.Start(start))
                {
                     // Output is read to the end before WaitForExit, so the child cannot block on
                     // a full output pipe while this method waits for it to exit.
                     result = process.StandardOutput.ReadToEnd();
                     process.WaitForExit();
                }

                Logger.AppendLogMessage(result + "\n");
                
            }
            catch (Exception ex)
            {
                Logger.AppendLogMessage(ex.Message + "\n");
            }
        }

        /// <summary>
        /// Reports whether the first layer of the theme has a WMSSource, which in WriteXML also
        /// covers the "ags" and "wfs" types. Only the first layer is checked. The theme must be a
        /// TbplusThema, because the direct cast throws otherwise.
        /// </summary>
        private static bool IsWMSThema(Thema thema)
        {
            if (((TbplusThema)thema).TbplusLayers != null && ((TbplusThema)thema).TbplusLayers.Count > 0)
            {
                TbPlusLayer tblyr = ((thema as TbplusThema).TbplusLayers)[0];

                if (tblyr.lyrSrc != null && tblyr.lyrSrc is WMSSource)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the text between the first strStart and the next strEnd after it, e.g. ("a[b]c",
        /// "[", "]") gives "b". It returns an empty string when strStart is missing, when strEnd is
        /// missing after it, or when strEnd follows it directly.
        /// </summary>
        public static string getBetween(string strSource, string strStart, string strEnd)
        {
            int Start, End;
            if (strSource.IndexOf(strStart) != -1)
            {
                Start = strSource.IndexOf(strStart) + strStart.Length;
                End = strSource.IndexOf(strEnd, Start);
                if (End > Start)
                {
                    return strSource.Substring(Start, End - Start);
                }
            }
            
            return String.Empty;
        }

        /// <summary>
        /// Builds two documents for a theme: a LayerGroup with the theme's attributes and one
        /// NamedLayer per layer, and an SLD with one NamedLayer per layer that is not a web layer.
        /// Web layers get their service settings. Other layers get name, flags, extent, data
        /// source, relationship, selection, fields, annotation, ArcGIS symbology and edit mask. The
        /// XML file is overwritten at Dateipfad, and the SLD is written beside it. Any exception
        /// shows a message box, and by then the XML file may already be saved.
        /// </summary>
        public static void WriteXML(Thema thema)
        {
            try
            {
                //create the xml-structure
                XmlDocument xmldoc = new XmlDocument();
                XmlDocument xmldocsld = new XmlDocument();

                XmlNode root = xmldoc.CreateElement("LayerGroup");
                (root.Attributes.Append(xmldoc.CreateAttribute("Language"))).InnerText = "DE";
                (root.Attributes.Append(xmldoc.CreateAttribute("GIS_Name"))).InnerText = "ArcMap";
                (root.Attributes.Append(xmldoc.CreateAttribute("Version"))).InnerText = GetArcMapVersion();                
                (root.Attributes.Append(xmldoc.CreateAttribute("TBPlus"))).InnerText = Assembly.GetExecutingAssembly().GetName().Version.ToString()  ;
                (root.Attributes.Append(xmldoc.CreateAttribute("Name"))).InnerText = thema.Name;

                (root.Attributes.Append(xmldoc.CreateAttribute("Fachbereich"))).InnerText = thema.Fachbereich;
                (root.Attributes.Append(xmldoc.CreateAttribute("TreePath"))).InnerText = thema.Fachbereich + "\\" + (thema.Gruppe.Length > 0? string.Join<string>("\\", thema.Gruppe) + "\\":"") + thema.Name;
                (root.Attributes.Append(xmldoc.CreateAttribute("Position"))).InnerText = ((thema.PosGruppe.Length > 0 ? string.Join<int>("\\", thema.PosGruppe) + "\\" : "") + thema.PosThema.ToString()).TrimStart('\\');
                (root.Attributes.Append(xmldoc.CreateAttribute("Layer"))).InnerText = thema.Layer.ToString();
                (root.Attributes.Append(xmldoc.CreateAttribute("Group"))).InnerText = thema.GroupLayer.ToString();
                // GroupTitle is written only for group layers.
                if (thema.GroupLayer)
                {
                    (root.Attributes.Append(xmldoc.CreateAttribute("GroupTitle"))).InnerText = thema.GroupName;
                }
                (root.Attributes.Append(xmldoc.CreateAttribute("Date"))).InnerText = System.DateTime.Now.ToString("G", CultureInfo.CreateSpecificCulture("en-US"));
                xmldoc.AppendChild(root);
                XmlDeclaration xd = xmldoc.CreateXmlDeclaration("1.0", Encoding.UTF8.ToString(), null);
                xmldoc.InsertBefore(xd, root);
                // The metadata node belongs to another document, so it is deep-copied with
                // ImportNode; appending it directly would throw.
                if (thema.xmlMetadata != null)
                {
                    XmlNode mdNode = root.OwnerDocument.ImportNode(thema.xmlMetadata, true);
                    root.AppendChild(mdNode);
                }



                            // The SLD root and its namespace declarations are set as plain
                            // attributes on an element that has no namespace of its own.
                            XmlNode sldRoot = xmldocsld.CreateElement("StyledLayerDescriptor");
                            (sldRoot.Attributes.Append(xmldocsld.CreateAttribute("version"))).InnerText = "1.0.0";
                            (sldRoot.Attributes.Append(xmldocsld.CreateAttribute("xmlns"))).InnerText = "http://www.opengis.net/sld";
                            (sldRoot.Attributes.Append(xmldocsld.CreateAttribute("xmlns:ogc"))).InnerText = XMLUtils.ogcNamespaceUri;
                            (sldRoot.Attributes.Append(xmldocsld.CreateAttribute("xmlns:xlink"))).InnerText = "http://www.w3.org/1999/xlink";
                            xmldocsld.AppendChild(sldRoot);
                            //insert the declaration
                            XmlDeclaration xdsld = xmldocsld.CreateXmlDeclaration("1.0", Encoding.UTF8.ToString(), null);
                            xmldocsld.InsertBefore(xdsld, sldRoot);

                            // A theme that is not a TbplusThema, or that has no layer list, is
                            // saved with only the root element and its metadata.
                            if (thema is TbplusThema && (thema as TbplusThema).TbplusLayers != null)
                            {
                                foreach (TbPlusLayer tblyr in (thema as TbplusThema).TbplusLayers)
                                {
                                    XmlNode lyr = xmldoc.CreateElement("NamedLayer");
                                    if (tblyr.lyrSrc != null && tblyr.lyrSrc is WMSSource)
                                    {
                                        // Typ "ags" gives WMS=false and AGS=true, "wfs" gives
                                        // WMS=false and WFS=true, and any other value gives
                                        // WMS=true.
                                        if ((tblyr.lyrSrc as WMSSource).Typ == "ags")
                                        {
                                            (lyr.Attributes.Append(xmldoc.CreateAttribute("WMS"))).InnerText = "false";
                                            (lyr.Attributes.Append(xmldoc.CreateAttribute("AGS"))).InnerText = "true";
                                        }
                                        else if ((tblyr.lyrSrc as WMSSource).Typ == "wfs")
                                        {
                                            (lyr.Attributes.Append(xmldoc.CreateAttribute("WMS"))).InnerText = "false";
                                            (lyr.Attributes.Append(xmldoc.CreateAttribute("WFS"))).InnerText = "true";
                                        }
                                        else
                                        {
                                            (lyr.Attributes.Append(xmldoc.CreateAttribute("WMS"))).InnerText = "true";
                                        } 

                                        XmlNode mapUrlNode = lyr.AppendChild(XMLUtils.CreateTextNode(xmldoc, "MapUrl", (tblyr.lyrSrc as WMSSource).MapUrl));
                                        // User and Password are written as attributes of MapUrl
                                        // only when User is not empty.
                                        if ((tblyr.lyrSrc as WMSSource).User != "")
                                        {
                                            (mapUrlNode.Attributes.Append(xmldoc.CreateAttribute("User"))).InnerText = (tblyr.lyrSrc as WMSSource).User;
                                            (mapUrlNode.Attributes.Append(xmldoc.CreateAttribute("Password"))).InnerText = (tblyr.lyrSrc as WMSSource).Password;
                                        }
                                        lyr.AppendChild(XMLUtils.CreateTextNode(xmldoc, "Version", (tblyr.lyrSrc as WMSSource).Version));
                                        lyr.AppendChild(XMLUtils.CreateTextNode(xmldoc, "SRS", (tblyr.lyrSrc as WMSSource).CRS));
                                        XmlNode backgroundColor=lyr.AppendChild(xmldoc.CreateElement("BackgroundColor"));
                                        if ((tblyr.lyrSrc as WMSSource).BackgroundColor != null)
                                        {
                                            (backgroundColor.Attributes.Append(xmldoc.CreateAttribute("RGBColor"))).InnerText = (tblyr.lyrSrc as WMSSource).BackgroundColor.RGB.ToString();
                                        }
                                        (backgroundColor.Attributes.Append(xmldoc.CreateAttribute("TransparentBackground"))).InnerText = (tblyr.lyrSrc as WMSSource).TransparentBackground.ToString();
                                        lyr.AppendChild(XMLUtils.CreateTextNode(xmldoc, "Transparency", (tblyr.lyrSrc as WMSSource).Transparency.ToString()));
                                        lyr.AppendChild(XMLUtils.CreateTextNode(xmldoc, "Format", (tblyr.lyrSrc as WMSSource).Format));
                                        lyr.AppendChild(XMLUtils.CreateTextNode(xmldoc, "Title", (tblyr.lyrSrc as WMSSource).Title));
                                        XmlNode layers = lyr.AppendChild(xmldoc.CreateElement("Layers"));
                                        (layers.Attributes.Append(xmldoc.CreateAttribute("ListAllLayers"))).InnerText=(tblyr.lyrSrc as WMSSource).ListAllLayers.ToString();
                                        if (layers != null)
                                        {
                                            foreach (KeyValuePair<string, string[]> kvp in (tblyr.lyrSrc as WMSSource).dictLayers)
                                            {
                                                XmlNode wmslayer = layers.AppendChild(xmldoc.CreateElement("Layer"));
                                                (wmslayer.Attributes.Append(xmldoc.CreateAttribute("Name"))).InnerText = kvp.Key;
                                                (wmslayer.Attributes.Append(xmldoc.CreateAttribute("TOCPath"))).InnerText = string.Join("£",kvp.Value);
                                            }
                                        }
                                        // Web layers go into the XML file only; nothing is added
                                        // to the SLD for them.
                                        root.AppendChild(lyr);
                                    }
                                    else
                                    {
                                        XmlNode SLD = xmldocsld.CreateElement("NamedLayer");
                                        (SLD.Attributes.Append(xmldocsld.CreateAttribute("xmlns"))).InnerText = "";

                                        XmlNode xmlName = xmldoc.CreateElement("Name");
                                        xmlName.InnerText = tblyr.LayerName;
                                        lyr.AppendChild(xmlName);

                                        XmlNode SLDName = xmldocsld.CreateElement("Name");
                                        SLDName.InnerText = tblyr.LayerName;
                                        SLD.AppendChild(SLDName);

                                        XmlNode xmlTitle = xmldoc.CreateElement("Title");
                                        xmlTitle.InnerText = tblyr.Title;
                                        lyr.AppendChild(xmlTitle);

                                        XmlNode xmlActive = xmldoc.CreateElement("Active");
                                        xmlActive.InnerText = tblyr.Active.ToString();
                                        lyr.AppendChild(xmlActive);

                                        XmlNode xmlVisible = xmldoc.CreateElement("Visible");
                                        xmlVisible.InnerText = tblyr.Visible.ToString();
                                        lyr.AppendChild(xmlVisible);

                                        XmlNode xmlExtent = xmldoc.CreateElement("Extent");
                                        if (tblyr.Extent != null)
                                        {
                                            if (tblyr.Extent.SpatialReference != null)
                                            {
                                                // A factory code of 0 is replaced by the code of the
                                                // active map's spatial reference, or "0" if reading
                                                // it throws. Codes 31464 and 31494 are written as
                                                // 31468, and every other code is written unchanged.
                                                switch (tblyr.Extent.SpatialReference.FactoryCode)
                                                {
                                                    case 0:
                                                        {
                                                            try
                                                            {
                                                                int nEpsgCode = mxDocument.ActiveView.FocusMap.SpatialReference.FactoryCode;
                                                                xmlExtent.Attributes.Append(xmldoc.CreateAttribute("EPSG")).InnerText = nEpsgCode.ToString();
                                                            }
                                                            catch (Exception)
                                                            {
                                                                xmlExtent.Attributes.Append(xmldoc.CreateAttribute("EPSG")).InnerText = "0";
                                                            }
                                                        }
                                                        
                                                        break;
                                                    case 31464:
                                                    case 31494:
                                                        xmlExtent.Attributes.Append(xmldoc.CreateAttribute("EPSG")).InnerText = "31468";
                                                        break;
                                                    default:
                                                        (xmlExtent.Attributes.Append(xmldoc.CreateAttribute("EPSG"))).InnerText = tblyr.Extent.SpatialReference.FactoryCode.ToString();
                                                        break;
                                                }
                                            }

                                            // ToString uses the current culture, so commas are
                                            // replaced to always write a decimal point, e.g.
                                            // "3512345,67" becomes "3512345.67". A corner that is
                                            // empty is left out.
                                            if (!tblyr.Extent.LowerLeft.IsEmpty)
                                            {
                                                XmlNode lowerleft = xmldoc.CreateElement("LowerLeft");
                                                (lowerleft.Attributes.Append(xmldoc.CreateAttribute("Xmin"))).InnerText = tblyr.Extent.LowerLeft.X.ToString().Replace(',', '.');
                                                (lowerleft.Attributes.Append(xmldoc.CreateAttribute("Ymin"))).InnerText = tblyr.Extent.LowerLeft.Y.ToString().Replace(',', '.');
                                                xmlExtent.AppendChild(lowerleft);
                                            }
                                            if (!tblyr.Extent.UpperRight.IsEmpty)
                                            {
                                                XmlNode upperright = xmldoc.CreateElement("UpperRight");
                                                (upperright.Attributes.Append(xmldoc.CreateAttribute("Xmax"))).InnerText = tblyr.Extent.UpperRight.X.ToString().Replace(',', '.');
                                                (upperright.Attributes.Append(xmldoc.CreateAttribute("Ymax"))).InnerText = tblyr.Extent.UpperRight.Y.ToString().Replace(',', '.');
                                                xmlExtent.AppendChild(upperright);
                                            }
                                        }
                                        lyr.AppendChild(xmlExtent);

                                        // The data source is written before the relationship.
                                        // ConfirmConnections later matches the NamedLayer/Source
                                        // nodes to the layers that are not web layers, by
                                        // position.
                                        WriteXMLDataSource(xmldoc, tblyr.lyrSrc, lyr);

                                        WriteXMLRelationShip(xmldoc, tblyr.RelShip, lyr);

                                        // The shape type is passed only for a feature layer with a
                                        // feature class; any other layer gets esriGeometryNull.
                                        if (tblyr.agLayer != null && tblyr.agLayer is IFeatureLayer && (tblyr.agLayer as IFeatureLayer).FeatureClass != null)
                                        {
                                            WriteXMLSelectionProperties(xmldoc, tblyr.SelectionProps, (tblyr.agLayer as IFeatureLayer).FeatureClass.ShapeType, lyr);
                                        }
                                        else
                                        {
                                            WriteXMLSelectionProperties(xmldoc, tblyr.SelectionProps, esriGeometryType.esriGeometryNull, lyr);
                                        }

                                        // The Table element is written only when there are field
                                        // definitions, with fields in the dictionary's enumeration
                                        // order.
                                        if (tblyr.FieldDefs != null && tblyr.FieldDefs.Count > 0)
                                        {
                                            XmlNode xmlTable = xmldoc.CreateElement("Table");
                                            XmlNode xmlFields = xmldoc.CreateElement("Fields");
                                            foreach (KeyValuePair<string, FieldDef> kvp in tblyr.FieldDefs)
                                            {
                                                XmlNode xmlField = xmldoc.CreateElement("Field");
                                                (xmlField.Attributes.Append(xmldoc.CreateAttribute("Name"))).InnerText = kvp.Key;
                                                (xmlField.Attributes.Append(xmldoc.CreateAttribute("Visible"))).InnerText = kvp.Value.Visible.ToString();
                                                (xmlField.Attributes.Append(xmldoc.CreateAttribute("Type"))).InnerText = kvp.Value.Type;
                                                (xmlField.Attributes.Append(xmldoc.CreateAttribute("Alias"))).InnerText = kvp.Value.Alias;
                                                xmlFields.AppendChild(xmlField);
                                            }
                                            xmlTable.AppendChild(xmlFields);
                                            lyr.AppendChild(xmlTable);
                                        }

                                        if (tblyr.xmlANNOTATION != null)
                                        {
                                            XmlNode mdNode = root.OwnerDocument.ImportNode(tblyr.xmlANNOTATION, true);
                                            lyr.AppendChild(mdNode);
                                        }


                                        // The style skeleton goes into the SLD document, with an
                                        // empty Title and Name and the layer's geometry type as
                                        // SemanticTypeIdentifier. featureTypeStyle is handed to
                                        // WriteGIS2XMLSLD below together with the ArcGIS node, so
                                        // one call fills both documents.
                                        XmlNode userStyle = xmldocsld.CreateElement("UserStyle");
                                        userStyle.AppendChild(XMLUtils.CreateTextNode(xmldocsld, "Title", ""));

                                        XmlNode featureTypeStyle = xmldocsld.CreateElement("FeatureTypeStyle");
                                        featureTypeStyle.AppendChild(XMLUtils.CreateTextNode(xmldocsld, "Name", ""));
                                        featureTypeStyle.AppendChild(XMLUtils.CreateTextNode(xmldocsld, "SemanticTypeIdentifier", tblyr.GeometrieTyp));
                                        userStyle.AppendChild(featureTypeStyle);

                                        SLD.AppendChild(userStyle);

                                        // Only the ArcGIS part is filled; ArcView3 and Geomedia
                                        // are written as empty elements.
                                        XmlNode gis = xmldoc.CreateElement("GIS");
                                        //ArcView
                                        gis.AppendChild(XMLUtils.CreateTextNode(xmldoc, "ArcView3", ""));
                                        //ArcGIS
                                        XmlNode xmlArcGIS = xmldoc.CreateElement("ArcGIS");
                                        WriteGIS2XMLSLD(xmldoc, xmldocsld, tblyr, xmlArcGIS, featureTypeStyle);
                                        gis.AppendChild(xmlArcGIS);
                                        //Geomedia
                                        gis.AppendChild(XMLUtils.CreateTextNode(xmldoc, "Geomedia", ""));
                                        //add to xml node
                                        lyr.AppendChild(gis);                                       

                                        //editmask
                                        if (tblyr.xmlEditmask != null)
                                        {
                                            XmlNode mdNode = root.OwnerDocument.ImportNode(tblyr.xmlEditmask, true);
                                            lyr.AppendChild(mdNode);
                                        }
                                        // The XML layer and its SLD counterpart are added
                                        // together, so the SLD holds exactly the layers that are
                                        // not web layers, in the same order.
                                        root.AppendChild(lyr);
                                        sldRoot.AppendChild(SLD);
                                    }
                                }
                            }

                            // Passing false as the second argument overwrites any existing file
                            // instead of appending.
                            using (TextWriter tw = new StreamWriter(thema.Dateipfad, false, Encoding.UTF8))
                            {
                                xmldoc.Save(tw);
                            }

                            // The SLD is saved only if at least one layer is not a web layer, with
                            // the same path and an .sld extension (a.xml gives a.sld). Otherwise
                            // any existing .sld file is left as it is.
                            if (sldRoot.ChildNodes.Count > 0)
                            {
                                using (TextWriter tw = new StreamWriter(Path.ChangeExtension(thema.Dateipfad, ".sld"), false, Encoding.UTF8))
                                {
                                    xmldocsld.Save(tw);
                                }
                            }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Fehler beim Speichern der Themendefinition");
            }
        }

       


        /// <summary>
        /// Reloads the saved theme file and, in each NamedLayer/Source, overwrites the database
        /// connection and the Dir and File values with the theme's current layer sources, then
        /// saves the file in place. Only NamedLayer elements directly under the root are visited.
        /// Errors are shown in a message box.
        /// </summary>
        private static void ConfirmConnections(TbplusThema thema)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                // With no resolver, external DTDs and entities referenced by the file are not
                // fetched while loading.
                doc.XmlResolver = null;
                doc.Load(thema.Dateipfad);

                XmlNodeList lyrSrcs = doc.DocumentElement.SelectNodes("NamedLayer/Source");
                if (lyrSrcs != null && lyrSrcs.Count > 0 && thema.TbplusLayers != null && thema.TbplusLayers.Count > 0)
                {
                    // Only layers that have a source and are no web layers (these are written without
                    // a Source node) are kept, so lyrSources must line up one to one with the Source
                    // nodes in the file. When the counts differ, nothing is rewritten and the file
                    // stays as it is, because matching by position would then pair the wrong layers.
                    List<LayerSource> lyrSources = thema.TbplusLayers.Where(tblyr => tblyr.lyrSrc != null && !(tblyr.lyrSrc is WMSSource)).Select(tblyr => tblyr.lyrSrc).ToList();
                    if (lyrSources != null && lyrSources.Count == lyrSrcs.Count)
                    {
                        for (int i = 0; i < lyrSrcs.Count; i++)
                        {
                            if (lyrSrcs[i].HasChildNodes)
                            {
                                for (int l = 0; l < lyrSrcs[i].ChildNodes.Count; l++)
                                {
                                    XmlNode dsNode = lyrSrcs[i].ChildNodes[l];
                                    // A Database child gets its Connection text only when the
                                    // matching source is a DBSource. The four file-based kinds get
                                    // Dir and File. Children with other names stay unchanged.
                                    if (dsNode.Name == "Database")
                                    {
                                        XmlNode dbNode = dsNode.SelectSingleNode("Connection");
                                        if (dbNode != null && lyrSources[i] is DBSource)
                                        {
                                            dbNode.InnerText = (lyrSources[i] as DBSource).Connection;                                            
                                        }
                                    }
                                    else if (dsNode.Name == "Shape" || dsNode.Name == "CoverageSource" || dsNode.Name == "PGdbSource" || dsNode.Name == "ImageSource")
                                    {
                                        XmlNode fvNode =dsNode.SelectSingleNode("Dir");
                                        if (fvNode != null)
                                        {
                                            fvNode.InnerText = lyrSources[i].Dir;                                            
                                        }
                                        fvNode = dsNode.SelectSingleNode("File");
                                        if (fvNode != null)
                                        {
                                            fvNode.InnerText = lyrSources[i].File;                                            
                                        }
                                    }
                                }                                
                            }
                        }

                        // The file is saved only on this path, after the counts matched; in every
                        // other case it is left untouched.
                        using (TextWriter tw = new StreamWriter(thema.Dateipfad, false, Encoding.UTF8))
                        {
                            doc.Save(tw);
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Fehler beim Aktualisieren der Datenbankverbindung in der Themendefinitionsdatei");
            }
        }


        /// <summary>
        /// Appends a RelationShip element to xmlSource holding DestName, the destination table's
        /// data source, the key fields, the path labels, the cardinality and the join type. A
        /// non-null sourceTable is written recursively inside a SourceTable wrapper, so chained
        /// relationships nest as RelationShip/SourceTable/RelationShip, ending at the first null
        /// sourceTable. A null relShip or xmlSource writes nothing.
        /// </summary>
        internal static void WriteXMLRelationShip(XmlDocument docXML, RelationShip relShip, XmlNode xmlSource)
        {
            if (relShip == null || xmlSource == null) return;

            XmlNode xmlRelShip = docXML.CreateElement("RelationShip");


            xmlRelShip.AppendChild(XMLUtils.CreateTextNode(docXML, "DestName", relShip.DestName));


            WriteXMLDataSource(docXML,relShip.destTable, xmlRelShip);


            xmlRelShip.AppendChild(XMLUtils.CreateTextNode(docXML, "OriginForeignKey", relShip.OriginForeignKey));
            xmlRelShip.AppendChild(XMLUtils.CreateTextNode(docXML, "OriginPrimaryKey", relShip.OriginPrimaryKey));
            xmlRelShip.AppendChild(XMLUtils.CreateTextNode(docXML, "BackwardPathLabel", relShip.BackwardPathLabel));
            xmlRelShip.AppendChild(XMLUtils.CreateTextNode(docXML, "ForwardPathLabel", relShip.ForwardPathLabel));
            xmlRelShip.AppendChild(XMLUtils.CreateTextNode(docXML, "Cardinality", relShip.Cardinality));
            xmlRelShip.AppendChild(XMLUtils.CreateTextNode(docXML, "JoinType", relShip.joinType));
            if (relShip.sourceTable != null)
            {
                XmlNode xmlSourceTable = docXML.CreateElement("SourceTable");
                WriteXMLRelationShip(docXML, relShip.sourceTable, xmlSourceTable);
                xmlRelShip.AppendChild(xmlSourceTable);
            }

            // The element is appended only after all its children are built, so xmlSource receives
            // the complete relationship in one step.
            xmlSource.AppendChild(xmlRelShip);
        }

    }
}
