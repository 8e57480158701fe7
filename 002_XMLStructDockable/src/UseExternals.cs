/*
 * Calls functions in helper DLLs kept in a Ressources folder next to the program directory, and
 * looks up the application associated with a file through the shell. Each wrapper builds the DLL
 * path from DockableWindow1Command.ProgramDir and stops early if that file is absent. It then
 * calls LoadLibrary with the full path before making the P/Invoke call, so the DllImport by bare
 * file name can resolve to the module that is already loaded. Exceptions are shown in a message
 * box, with the stack trace as text and the message as title, instead of being passed on.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace XMLStructDockable
{
    internal class UseExternals
    {
        [DllImport("kernel32", EntryPoint="LoadLibrary")]
        public static extern int LoadLibrary(string librayName);

        [DllImport("IntegrityValidator.dll", EntryPoint="Execute", CharSet=CharSet.Ansi, CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern void Eingabemaske(string sXMLFile);

        [DllImport("MetaAustausch.dll", EntryPoint="MetaDataExport", CharSet=CharSet.Ansi, CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern void MetaDataExport(string sXMLFile);

        [DllImport("MetaAustausch.dll", EntryPoint="MetaDataImport2Thema", CharSet=CharSet.Ansi, CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern void MetaDataImport2Thema(string sXMLFile);

        [DllImport("MetaAustausch.dll", EntryPoint="MetaDataImport2FB", CharSet=CharSet.Ansi, CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern void MetaDataImport2FB(string sXMLFile);

        [DllImport("shell32.dll", EntryPoint="FindExecutable")]
        private static extern IntPtr FindExecutableA(string lpFile, string lpDirectory, StringBuilder lpResult);
        public static void ShowTBEditierVorschrift(string sPath2ThemaXML)
        {
            try
            {
                // The path goes up one level from ProgramDir, so a ProgramDir ending in \bin
                // points to a Ressources folder beside bin.
                string path = DockableWindow1Command.ProgramDir + "\\..\\Ressources\\IntegrityValidator.dll";
                if (!File.Exists(path))
                {
                    // If the file is missing, nothing is called and the user sees no message.
                    return;
                }
                LoadLibrary(path);
                Eingabemaske(sPath2ThemaXML);
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.StackTrace, exception.Message);
            }
        }
        public static bool ExportMetadata(string Path)
        {
            try
            {
                string path = DockableWindow1Command.ProgramDir + "\\..\\Ressources\\MetaAustausch.dll";
                // A return value of false means the DLL file was not found.
                if (!File.Exists(path))
                {
                    return false;
                }
                LoadLibrary(path);
                MetaDataExport(Path);
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.StackTrace, exception.Message);
            }
            return true;
        }

        public static bool ImportFBMetadata(string Path)
        {
            try
            {
                // The import variants load the same DLL as ExportMetadata and differ only in which
                // entry point receives the XML path.
                string path = DockableWindow1Command.ProgramDir + "\\..\\Ressources\\MetaAustausch.dll";
                if (!File.Exists(path))
                {
                    return false;
                }
                LoadLibrary(path);
                MetaDataImport2FB(Path);
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.StackTrace, exception.Message);
            }
            return true;
        }

        public static bool ImportThemaMetadata(string Path)
        {
            try
            {
                string path = DockableWindow1Command.ProgramDir + "\\..\\Ressources\\MetaAustausch.dll";
                if (!File.Exists(path))
                {
                    return false;
                }
                LoadLibrary(path);
                MetaDataImport2Thema(Path);
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.StackTrace, exception.Message);
            }
            return true;
        }

        public static string OpenUrlInBrowser(string htmlFile, string Sprungmarke)
        {
            string stdurl = "";

            // This buffer receives the path of the associated executable.
            StringBuilder sb = new StringBuilder(1024);
            long res = 0;
            //von der Datei mit der .."Endung" den
            //Befehl "open" ausführen um die
            //applikation zu ermitteln
            res =
                FindExecutableA(htmlFile, string.Empty, sb).ToInt64();
            // A result greater than 32 means FindExecutable succeeded. Smaller values are error
            // codes, which are shown in the message box while an empty string is returned.
            if (res > 32)
            {
                stdurl = sb.ToString();
            }
            else
            {
                MessageBox.Show(
                        String.Format("Error: ({0})", res),
                        "Fehler beim Suchen des Standardbrowsers");
            }
            // The result is the path of the associated program, not a URL, and nothing is launched
            // here.
            return stdurl;
        }
    }
}
