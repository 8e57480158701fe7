using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geometry;

namespace XMLStructDockable
{
    /// <summary>
    /// Andockbares Fenster mit den Ausschnitten einer Zoommappe (umgeschaltet von
    /// ZoomMappeSaveDwCommand, gefüllt von ZoomMappe).
    /// </summary>
    [Guid("5ff3741b-521f-490c-97bf-0a8250d715f2")]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("XMLStructDockable.ZoomMappeShowDw")]
    public class ZoomMappeShowDw : UserControl, IDockableWindowDef
    {
        private IApplication m_application;
        private string zoomMappeName = "";
        private Dictionary<string, IEnvelope> dictExtents = new Dictionary<string, IEnvelope>();

        public ZoomMappeShowDw()
        {
            this.Name = "ZoomMappeShowDw";
        }

        /// <summary>
        /// Übernimmt Name und Ausschnitte der geöffneten Zoommappe.
        /// </summary>
        public void Init(string name, Dictionary<string, IEnvelope> extents)
        {
            zoomMappeName = name;
            dictExtents = extents;
        }

        #region IDockableWindowDef Members
        public void OnCreate(object hook)
        {
            m_application = hook as IApplication;
        }

        public int ChildHWND
        {
            get { return this.Handle.ToInt32(); }
        }

        public string Caption
        {
            get { return "Zoommappe"; }
        }

        string IDockableWindowDef.Name
        {
            get { return "ZoomMappeShowDw"; }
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
