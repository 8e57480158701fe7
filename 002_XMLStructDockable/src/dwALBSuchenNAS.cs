using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ESRI.ArcGIS.ADF.BaseClasses;
using ESRI.ArcGIS.ADF.CATIDs;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.esriSystem;

namespace XMLStructDockable
{
    /// <summary>
    /// Andockbares Fenster der Flurstückssuche (ALKIS); ALBInfoSelectNAS übergibt das angeklickte
    /// Flurstück.
    /// </summary>
    [Guid("3F0B7C2E-6A41-4D8B-9E53-1C7A2B9D04F6")]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("XMLStructDockable.dwALBSuchenNAS")]
    public class dwALBSuchenNAS : UserControl, IDockableWindowDef
    {
        private IApplication m_application;
        private string sFlstID = "";

        /// <summary>
        /// True, wenn das Flurstück aus einem Klick in die Karte stammt.
        /// </summary>
        public bool oShownInGIS { get; set; }

        public dwALBSuchenNAS()
        {
            this.Name = "dwALBSuchenNAS";
        }

        /// <summary>
        /// Merkt sich die Kennung des anzuzeigenden Flurstücks.
        /// </summary>
        public void SetFLSTID(string flstId)
        {
            sFlstID = flstId;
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
            get { return "Flurstückssuche"; }
        }

        string IDockableWindowDef.Name
        {
            get { return "dwALBSuchenNAS"; }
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

    /// <summary>
    /// Befehl zum Ein- und Ausblenden der Flurstückssuche.
    /// </summary>
    [Guid("D5E8A3B1-2F47-4C6E-8B9D-7A1E3C5F2B84")]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("XMLStructDockable.CommanddwALBSuchenCommandNAS")]
    public sealed class dwALBSuchenCommandNAS : BaseCommand
    {
        private IApplication m_application;
        /// <summary>
        /// Statisch, damit ALBInfoSelectNAS das Fenster erreicht.
        /// </summary>
        public static IDockableWindow m_dockableWindow;

        private const string DockableWindowGuid = "{3F0B7C2E-6A41-4D8B-9E53-1C7A2B9D04F6}";

        #region COM Registration Function(s)
        [ComRegisterFunction]
        [ComVisible(false)]
        static void RegisterFunction(Type registerType)
        {
            string regKey = string.Format("HKEY_CLASSES_ROOT\\CLSID\\{{{0}}}", registerType.GUID);
            MxCommands.Register(regKey);
        }

        [ComUnregisterFunction]
        [ComVisible(false)]
        static void UnregisterFunction(Type registerType)
        {
            string regKey = string.Format("HKEY_CLASSES_ROOT\\CLSID\\{{{0}}}", registerType.GUID);
            MxCommands.Unregister(regKey);
        }
        #endregion

        public dwALBSuchenCommandNAS()
        {
            base.m_category = "LandeTro";
            base.m_caption = "Anzeigen/Verbergen Flurstückssuche";
            base.m_message = "Anzeigen/Verbergen Flurstückssuche";
            base.m_toolTip = "Suche von Flurstücken (ALKIS)";
            base.m_name = "LandeTro_dwALBSuchenCommandNAS";
        }

        public override void OnCreate(object hook)
        {
            if (hook != null)
                m_application = hook as IApplication;
            if (m_application != null)
            {
                if (m_dockableWindow == null)
                {
                    IDockableWindowManager dockableWindowManager = m_application as IDockableWindowManager;
                    if (dockableWindowManager != null)
                    {
                        UID uid = new UIDClass();
                        uid.Value = DockableWindowGuid;
                        m_dockableWindow = dockableWindowManager.GetDockableWindow(uid);
                    }
                }
                m_enabled = (m_dockableWindow != null);
            }
            else
                m_enabled = false;
        }

        public override void OnClick()
        {
            if (m_dockableWindow == null) return;
            m_dockableWindow.Show(!m_dockableWindow.IsVisible());
            m_checked = m_dockableWindow.IsVisible();
        }

        public override bool Checked
        {
            get { return (m_dockableWindow != null && m_dockableWindow.IsVisible()); }
        }
    }
}
