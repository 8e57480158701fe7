using System;
using System.IO;

namespace XMLStructDockable
{
    /// <summary>
    /// Einfache Textprotokolldatei; jeder Eintrag beginnt mit einem Zeitstempel.
    /// </summary>
    public class LogFile
    {
        public string sLogFilePath = "";

        public LogFile()
        {
        }

        /// <summary>
        /// Leert die Datei (legt sie und ihr Verzeichnis bei Bedarf an).
        /// </summary>
        public void Reset()
        {
            try
            {
                string dir = Path.GetDirectoryName(sLogFilePath);
                if (!string.IsNullOrEmpty(dir))
                    Directory.CreateDirectory(dir);
                File.WriteAllText(sLogFilePath, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " Protokoll begonnen" + Environment.NewLine);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.Message, "LogFile");
            }
        }

        /// <summary>
        /// Hängt die Meldung mit Zeitstempel an; Zeilenumbrüche liefert der Aufrufer.
        /// Ein Fehler beim Schreiben unterbricht die aufrufende Arbeit nicht.
        /// </summary>
        public void AppendLogMessage(string message)
        {
            try
            {
                File.AppendAllText(sLogFilePath, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + message);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.Message, "LogFile");
            }
        }
    }
}
