/*
 * Builds the add-in's settings from config.xml beside the assembly: flat key/value pairs from
 * configuration/add, plus one user section chosen by the Windows user name or, failing that, the
 * "*" section. Load runs the constructor for the pairs, picks the user section, then takes
 * Fachbereiche, theme directories, zoom mappings and the export directory from FB2XML's static
 * results. It resolves relative paths against DockableWindow1Command.ProgramDir and reads the
 * raster lists. WriteZooms and WriteRasterConfig later reopen the same file through
 * WriteUserSection, so they rely on the sConfigPath and sUser that Load stored. PatchPath2UNC is a
 * separate helper that maps drive letters to UNC paths.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using FBTree;

namespace XMLStructDockable
{
   public class AppConfig
   {
      /// <summary>
      /// Key/value pairs from configuration/add; the constructor fills it and Value and
      /// GetParameter read it.
      /// </summary>
      private Dictionary<string, string> parameters;
      public Dictionary<string, string> Parameters
      {
         get { return parameters; }
         set { parameters = value; }
      }

      public AppConfig(XmlDocument xmlDoc)
      {
         XmlNodeList xmlCfgNodes = xmlDoc.SelectNodes("configuration/add");
         parameters = new Dictionary<string, string>();
         foreach (XmlNode nd in xmlCfgNodes)
         {
            // Dictionary.Add throws on a duplicate key, and an add element without a key or value
            // attribute fails on the null attribute, so either case aborts construction.
            this.Parameters.Add(nd.Attributes["key"].Value, nd.Attributes["value"].Value);
         }
      }

      /// <summary>
      /// Unlike the private Value, a missing key here raises an error dialog before returning "".
      /// </summary>
      public string GetParameter(string parameter)
      {
         string value;
         if (Parameters.TryGetValue(parameter, out value))
            return value;
         else
         {
            MessageBox.Show("Der Parameter '" + parameter + "' ist nicht definiert!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            return "";
         }
      }

      /// <summary>Der Pfad der geladenen config.xml; WriteZooms und WriteRasterConfig schreiben dorthin.</summary>
      public string sConfigPath = "";
      /// <summary>Der Benutzerabschnitt (user/@name), aus dem gelesen wurde: Windows-Benutzer oder "*".</summary>
      public string sUser = "";
      public List<Fachbereich> lFbs = new List<Fachbereich>();
      /// <summary>Die Themenverzeichnisse (tree/dirs/dir) des Benutzerabschnitts.</summary>
      public List<string> lDirs = new List<string>();
      /// <summary>
      /// Replaced by FB2XML.dictZooms when ReadZooms succeeds; WriteZooms writes this dictionary
      /// back.
      /// </summary>
      public Dictionary<string, string> dictZooms = new Dictionary<string, string>();
      public string ZoomsDir = "";
      /// <summary>
      /// Starts as ProgramDir and is overwritten from FB2XML.save2Dir whenever config.xml exists.
      /// </summary>
      public string tbimsExport = "";
      public string publisherAGS = "";
      public string serverAdress = "";
      /// <summary>
      /// Stays null unless the LogFile key holds a non-empty value.
      /// </summary>
      public LogFile Logger = null;
      public RasterConfig tbRasterConfig = new RasterConfig();

      /// <summary>
      /// Liest config.xml neben der Assembly. Benutzerabschnitt ist user[@name] des angemeldeten
      /// Benutzers (ohne Beachtung der Groß-/Kleinschreibung), sonst user[@name='*']. Fachbereiche,
      /// Themenverzeichnisse, Zoommappen und Exportverzeichnis liest FB2XML; relative Verzeichnisse
      /// gelten ab der Assembly.
      /// </summary>
      public static AppConfig Load()
      {
         string path = Path.Combine(DockableWindow1Command.ProgramDir, "config.xml");
         XmlDocument xdoc = new XmlDocument();
         // With no resolver, the document's DTDs and external entities are not fetched while
         // loading.
         xdoc.XmlResolver = null;
         try
         {
            xdoc.Load(path);
         }
         catch (Exception ex)
         {
            MessageBox.Show(ex.Message, "Fehler beim Lesen der Konfigurationsdatei " + path, MessageBoxButtons.OK, MessageBoxIcon.Error);
            // An unreadable file becomes an empty configuration, so every later lookup falls back
            // to its default instead of failing.
            xdoc.LoadXml("<configuration/>");
         }
         AppConfig cfg = new AppConfig(xdoc);
         cfg.sConfigPath = path;
         cfg.tbimsExport = DockableWindow1Command.ProgramDir;
         cfg.sUser = Environment.UserName;
         // The equals function in the XPath resolves only through the XSLTCustomFunctions context
         // passed here.
         XmlNode user = xdoc.SelectSingleNode(UserXPath(cfg.sUser), new XSLTCustomFunctions());
         if (user == null)
         {
            // sUser stays "*" even when no "*" section exists, so a later write then creates a
            // user section named "*".
            cfg.sUser = "*";
            user = xdoc.SelectSingleNode(UserXPath(cfg.sUser), new XSLTCustomFunctions());
         }
         // When the file is missing, FB2XML is not consulted and lFbs, lDirs, dictZooms and
         // tbimsExport keep their defaults.
         if (File.Exists(path))
         {
            if (FB2XML.ReadConfig(path, cfg.sUser))
            {
               cfg.lFbs = FB2XML.lFbs;
               cfg.lDirs = FB2XML.lDirs.ConvertAll(FullPath);
            }
            if (FB2XML.ReadZooms(path, cfg.sUser))
               cfg.dictZooms = FB2XML.dictZooms;
            // This runs even when ReadConfig returned false; a null or empty save2Dir yields ""
            // through FullPath.
            cfg.tbimsExport = FullPath(FB2XML.save2Dir);
         }
         foreach (Fachbereich fb in cfg.lFbs)
         {
            // XPathLiteral quotes the name for the predicate; without a user section every StdDir
            // becomes "".
            XmlNode dir = user == null ? null : user.SelectSingleNode("fachbereiche/fb[@name=" + FB2XML.XPathLiteral(fb.Name) + "]/@stddir");
            fb.StdDir = dir == null ? "" : FullPath(dir.Value);
         }
         // For example, ZoomsDir "Zooms" becomes ProgramDir\Zooms, while an absolute value is kept
         // as is.
         cfg.ZoomsDir = FullPath(cfg.Value("ZoomsDir"));
         try
         {
            // A directory that cannot be created is ignored here; the path is still stored.
            if (cfg.ZoomsDir != "")
               Directory.CreateDirectory(cfg.ZoomsDir);
         }
         catch (Exception) { }
         cfg.publisherAGS = cfg.Value("publisherAGS");
         // Trailing slashes are removed, so "srv/" and "srv//" both become "srv".
         cfg.serverAdress = cfg.Value("serverAdress").TrimEnd('/');
         if (cfg.Value("LogFile") != "")
         {
            cfg.Logger = new LogFile();
            cfg.Logger.sLogFilePath = FullPath(cfg.Value("LogFile"));
            cfg.Logger.Reset();
         }
         // ReadList appends to the lists already in tbRasterConfig, keeping document order.
         if (user != null)
         {
            ReadList(user, "raster/srcDir", cfg.tbRasterConfig.srcDirs);
            ReadList(user, "raster/srcFilter", cfg.tbRasterConfig.srcFilters);
            ReadList(user, "raster/destDir", cfg.tbRasterConfig.destDirs);
         }
         return cfg;
      }

      /// <summary>
      /// Schreibt dictZooms als Zooms/Zoom[@name,@path] in den Benutzerabschnitt der config.xml.
      /// </summary>
      public void WriteZooms()
      {
         // The Zooms element is replaced as a whole, so entries removed from dictZooms also
         // disappear from the file.
         WriteUserSection("Zooms", delegate (XmlDocument xdoc, XmlNode zooms)
         {
            foreach (KeyValuePair<string, string> kvp in dictZooms)
            {
               XmlElement z = xdoc.CreateElement("Zoom");
               z.SetAttribute("name", kvp.Key);
               z.SetAttribute("path", kvp.Value);
               zooms.AppendChild(z);
            }
         });
      }

      /// <summary>
      /// Schreibt tbRasterConfig als raster/srcDir, srcFilter, destDir in den Benutzerabschnitt.
      /// </summary>
      public void WriteRasterConfig()
      {
         // Each call rewrites all three lists, in the order srcDir, srcFilter, destDir.
         WriteUserSection("raster", delegate (XmlDocument xdoc, XmlNode raster)
         {
            AppendList(xdoc, raster, "srcDir", tbRasterConfig.srcDirs);
            AppendList(xdoc, raster, "srcFilter", tbRasterConfig.srcFilters);
            AppendList(xdoc, raster, "destDir", tbRasterConfig.destDirs);
         });
      }

      /// <summary>
      /// Ersetzt das Element elementName des Benutzerabschnitts (legt Abschnitt bzw. Datei bei
      /// Bedarf an) durch den von fill gefüllten Inhalt und speichert die Datei.
      /// </summary>
      private void WriteUserSection(string elementName, Action<XmlDocument, XmlNode> fill)
      {
         try
         {
            XmlDocument xdoc = new XmlDocument();
            xdoc.XmlResolver = null;
            // The file is reread here instead of reusing Load's document, so sections changed
            // since loading survive the save.
            if (File.Exists(sConfigPath))
               xdoc.Load(sConfigPath);
            else
               xdoc.LoadXml("<configuration/>");
            XmlNode user = xdoc.SelectSingleNode(UserXPath(sUser), new XSLTCustomFunctions());
            if (user == null)
            {
               // If no section matches, a new one named sUser is appended to the root element.
               user = xdoc.DocumentElement.AppendChild(xdoc.CreateElement("user"));
               ((XmlElement)user).SetAttribute("name", sUser);
            }
            // Only the first matching child is replaced; any further elements with the same name
            // remain.
            XmlNode old = user.SelectSingleNode(elementName);
            XmlNode node = xdoc.CreateElement(elementName);
            if (old != null)
               user.ReplaceChild(node, old);
            else
               user.AppendChild(node);
            // fill runs after the new node is attached, so it only needs to add children to it.
            fill(xdoc, node);
            xdoc.Save(sConfigPath);
         }
         catch (Exception ex)
         {
            // Errors are shown in a dialog instead of being thrown, so callers cannot tell whether
            // the save succeeded.
            MessageBox.Show(ex.Message, "Fehler beim Schreiben der Konfigurationsdatei " + sConfigPath, MessageBoxButtons.OK, MessageBoxIcon.Error);
         }
      }

      /// <summary>
      /// Ersetzt in path ein verbundenes Netzlaufwerk durch seinen UNC-Pfad (z.B. "K:\Daten" zu
      /// "\\server\freigabe\Daten"). dictDrives (Laufwerk "K:" zu UNC) kann die Zuordnung vorgeben;
      /// sonst wird Windows gefragt. Ohne Zuordnung bleibt path unverändert.
      /// </summary>
      public static void PatchPath2UNC(Dictionary<string, string> dictDrives, ref string path)
      {
         // Only paths of the form "X:..." are handled; UNC paths, relative paths and null return
         // untouched.
         if (string.IsNullOrEmpty(path) || path.Length < 2 || path[1] != ':')
            return;
         // Upper-casing turns "k:" into "K:", so keys in dictDrives must use upper-case letters.
         string drive = path.Substring(0, 2).ToUpper();
         string unc = null;
         // A dictionary entry wins even when its value is empty; an empty mapping leaves path
         // unchanged without asking Windows.
         if (dictDrives == null || !dictDrives.TryGetValue(drive, out unc))
         {
            try
            {
               StringBuilder sb = new StringBuilder(512);
               int len = sb.Capacity;
               // A return of 0 means success; any other code leaves unc null, so path stays as it
               // was.
               if (WNetGetConnection(drive, sb, ref len) == 0)
                  unc = sb.ToString();
            }
            catch (Exception)
            {
               // Kein Windows (mpr.dll fehlt): Pfad bleibt.
            }
         }
         // With unc "\\srv\share\" and path "K:\Daten", the trimmed prefix and the remainder
         // "\Daten" give "\\srv\share\Daten".
         if (!string.IsNullOrEmpty(unc))
            path = unc.TrimEnd('\\') + path.Substring(2);
      }

      /// <summary>
      /// With CharSet.Unicode, length is counted in characters, which matches the StringBuilder
      /// capacity passed in.
      /// </summary>
      [DllImport("mpr.dll", CharSet = CharSet.Unicode)]
      private static extern int WNetGetConnection(string localName, StringBuilder remoteName, ref int length);

      /// <summary>
      /// Load and WriteUserSection both pass an XSLTCustomFunctions context with this expression so
      /// that equals can be resolved.
      /// </summary>
      private static string UserXPath(string user)
      {
         return "configuration/user[equals(@name," + FB2XML.XPathLiteral(user) + ")]";
      }

      /// <summary>
      /// null and "" both give "", rooted paths are kept, and "logs\a.txt" becomes
      /// ProgramDir\logs\a.txt.
      /// </summary>
      private static string FullPath(string path)
      {
         if (string.IsNullOrEmpty(path) || Path.IsPathRooted(path))
            return path ?? "";
         return Path.Combine(DockableWindow1Command.ProgramDir, path);
      }

      /// <summary>
      /// A missing key gives "" without a dialog, which Load uses for optional settings.
      /// </summary>
      private string Value(string key)
      {
         string value;
         return parameters.TryGetValue(key, out value) ? value : "";
      }

      /// <summary>
      /// Adds the InnerText of each matching node, in document order, to the given list.
      /// </summary>
      private static void ReadList(XmlNode parent, string xpath, List<string> list)
      {
         foreach (XmlNode n in parent.SelectNodes(xpath))
            list.Add(n.InnerText);
      }

      /// <summary>
      /// Adds one child element named name per string, so an empty list leaves parent empty.
      /// </summary>
      private static void AppendList(XmlDocument xdoc, XmlNode parent, string name, List<string> list)
      {
         foreach (string s in list)
            parent.AppendChild(xdoc.CreateElement(name)).InnerText = s;
      }
   }

}
