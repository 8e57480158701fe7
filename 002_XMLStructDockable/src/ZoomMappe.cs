/*
 * Reads a zoom folder XML file into named ArcGIS envelopes and presents them as soon as the object
 * is constructed. The constructor lets ReadZoomXML fill the dictionary through GetExtends. It then
 * zooms straight to a single extent, passes several to the ZoomMappeShowDw control of the
 * command's dockable window, or reports that none is valid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Windows.Forms;
using ESRI.ArcGIS.Geometry;

namespace XMLStructDockable
{
    /// <summary>
    /// Ein ZoomMappe-Ojekt stellt die aus einer spezifisch aufgebauten Datei gelesenen Zoomausschnitte
    /// als Dictionary bereit.
    /// </summary>
    internal class ZoomMappe
    {
        private bool valid;
        public string Name;
        /// <summary>
        /// Keys are extent names; a repeated name makes Add throw inside GetExtends, which reports
        /// the error and skips that extent.
        /// </summary>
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
                    // This is the static window that ZoomMappeSaveDwCommand.OnCreate looks up;
                    // while it is null, the extents are read but nothing is shown.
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
                // Both attributes are optional: a missing one throws and is ignored, but because
                // ZoomMappe is read first, its absence also leaves EPSG unread.
                try
                {
                    zoomMappeName = root.Attributes["ZoomMappe"].Value;
                    this.epsg = root.Attributes["EPSG"].Value;
                }
                catch (Exception)
                {
                }
                // Two layouts are accepted: a Table/Fields list of Record elements, each one
                // extent, or a root element that is itself the extent.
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
                // A missing LowerLeft or UpperRight element returns false without a message, while
                // a missing coordinate attribute throws and is reported below.
                XmlNode corner = extentNode.SelectSingleNode("LowerLeft");
                if (corner == null) return false;
                // Dots become commas before parsing with the current culture, so "12.5" is read as
                // 12.5 only where the comma is the decimal separator; a value that fails to parse
                // stays 0.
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
                // An EPSG code that is not a valid projected system makes creation throw; the
                // error is swallowed and the envelope keeps no spatial reference.
                if (epsg != "" && int.TryParse(epsg, out epsgCode))
                {
                    ISpatialReferenceFactory pSRF = new SpatialReferenceEnvironmentClass();
                    try
                    {
                        IProjectedCoordinateSystem pPCS = pSRF.CreateProjectedCoordinateSystem(epsgCode);
                        pEnv.SpatialReference = pPCS;
                    }
                    catch (Exception)
                    {
                    }
                }
                // InnerText joins all descendant text, so for <Record>Hafen<LowerLeft
                // .../><UpperRight .../></Record> the key is "Hafen". With no text, the file's
                // ZoomMappe name is used, so two records without text collide.
                if (extentNode.InnerText != "")
                {
                    NameMappe = extentNode.InnerText;
                }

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
