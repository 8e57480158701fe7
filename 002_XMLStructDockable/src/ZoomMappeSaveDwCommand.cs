using System;
using System.Drawing;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.ADF.CATIDs;
using ESRI.ArcGIS.ADF.BaseClasses;
using ESRI.ArcGIS.Framework;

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
