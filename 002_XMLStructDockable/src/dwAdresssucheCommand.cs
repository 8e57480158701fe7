/*
 * An ArcMap command that shows or hides the address search dockable window. OnCreate keeps the
 * hosting application from the hook and looks the window up by a fixed GUID through
 * IDockableWindowManager; the command is enabled only if that lookup returns a window. OnClick
 * flips the window's visibility, and Checked reads that visibility live, so the button state
 * follows the window even when it is closed some other way. The window reference is static, so
 * every instance and other classes share it, and the lookup is skipped once it has been found.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.ADF.BaseClasses;
using ESRI.ArcGIS.ADF.CATIDs;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.esriSystem;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace XMLStructDockable
{
    /// <summary>
    /// Command that shows or hides the address search dockable window.
    /// </summary>
    [Guid("116ACAED-DC01-4ECD-BDE4-B73DB337E2EC")]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("XMLStructDockable.dwAdresssucheCommand")]
    public sealed class dwAdresssucheCommand : BaseCommand
    {
        /// <summary>
        /// Null when the hook is not an IApplication, which leaves the command disabled.
        /// </summary>
        private IApplication m_application;
        /// <summary>
        /// Static and public: shared by all instances and readable from other classes; once set it
        /// is never looked up again.
        /// </summary>
        public static IDockableWindow m_dockableWindow;

        /// <summary>
        /// GetDockableWindow is asked for the window with this id; if none is found the reference
        /// stays null and the command stays disabled.
        /// </summary>
        private const string DockableWindowGuid = "{625CFC75-74E2-49AD-A026-CF9363F3D3BA}";

        /// <summary>
        /// Computed once when the type is initialized: the directory that holds this assembly's
        /// file.
        /// </summary>
        public static string ProgramDir = Path.GetDirectoryName(Assembly.GetAssembly(typeof (dwAdresssucheCommand)).Location);
        /// <summary>
        /// Starts as null; nothing in this class assigns it.
        /// </summary>
        public static AppConfig config = null;
         
        #region COM Registration Function(s)
        [ComRegisterFunction]
        [ComVisible(false)]
        static void RegisterFunction(Type registerType)
        {
            // Required for ArcGIS Component Category Registrar support
            ArcGISCategoryRegistration(registerType);
        }

        [ComUnregisterFunction]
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
            // The doubled braces in the format string emit literal braces, giving a key of the
            // form HKEY_CLASSES_ROOT\CLSID\{guid}.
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

        public dwAdresssucheCommand()
        {
            base.m_category = "LandeTro";
            base.m_caption = "Anzeigen/Verbergen Adresssuche";
            base.m_message = "Anzeigen/Verbergen Adresssuche";
            base.m_toolTip = "Suche von Gebäudeadreassen";
            base.m_name = "LandeTro_" + "dwAdresssucheCommand";
            // A missing or unreadable bitmap is only traced, so the command still loads without an
            // icon.
            try
            {
                string strBitmapFile = "dwAdresssuche.png";
                m_bitmap = new Bitmap(GetType(), strBitmapFile);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message, "Invalid Bitmap");
            }
        }

        #region Overriden Class Methods
        public override void OnCreate(object hook)
        {
            if (hook != null)
            {
                // The as cast yields null for a hook that is not an IApplication, which leads to
                // the disabled branch below.
                m_application = hook as IApplication;
            }
            if (m_application != null)
            {
                SetupDockableWindow();
                // Enabled only when the lookup actually found the window.
                m_enabled = (m_dockableWindow != null);
            }
            else
            {
                m_enabled = false;
            }
        }

        public override void OnClick()
        {
            if (m_dockableWindow == null) return;

            // Showing with false hides the window and true shows it, so each click toggles the
            // current state.
            if (m_dockableWindow.IsVisible())
                m_dockableWindow.Show(false);
            else
            {
                m_dockableWindow.Show(true);
            }
            // Kept in step after the toggle, although the Checked override below reads visibility
            // directly.
            m_checked = m_dockableWindow.IsVisible();
        }

        public override bool Checked
        {
            get
            {
                return (m_dockableWindow != null && m_dockableWindow.IsVisible());
            }
        }
        #endregion

        private void SetupDockableWindow()
        {
            // Skips the lookup when an earlier call, possibly by another instance, already found
            // the window.
            if (m_dockableWindow == null)
            {
                // If the application does not support IDockableWindowManager, the cast gives null
                // and the window reference stays null.
                IDockableWindowManager dockableWindowManager = m_application as IDockableWindowManager;
                if (dockableWindowManager != null)
                {
                    UID uid = new UIDClass();
                    uid.Value = DockableWindowGuid;

                    m_dockableWindow = dockableWindowManager.GetDockableWindow(uid);
                }
            }
        }
    }
}
