using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ESRI.ArcGIS.Framework;

namespace XMLStructDockable
{
    /// <summary>
    /// Andockbares Fenster der Adresssuche (umgeschaltet von dwAdresssucheCommand).
    /// </summary>
    [Guid("625CFC75-74E2-49AD-A026-CF9363F3D3BA")]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("XMLStructDockable.dwAdresssuche")]
    public class dwAdresssuche : UserControl, IDockableWindowDef
    {
        private IApplication m_application;

        public dwAdresssuche()
        {
            this.Name = "dwAdresssuche";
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
            get { return "Adresssuche"; }
        }

        string IDockableWindowDef.Name
        {
            get { return "dwAdresssuche"; }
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
