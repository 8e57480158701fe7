/*
 * ArcMap command that shows and hides a dockable window found by DockableWindowGuid, and that
 * loads the shared AppConfig into the static config the first time any instance is created. COM
 * registration puts the class into the MxCommands category. OnCreate must run before OnClick,
 * because it looks up the window through the application's IDockableWindowManager and enables the
 * command only if one is found.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

using ESRI.ArcGIS.ADF.BaseClasses;
using ESRI.ArcGIS.ADF.CATIDs;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.esriSystem;

namespace XMLStructDockable
{
   /// <summary>
   /// Befehl zum Ein- und Ausblenden des andockbaren Fensters.
   /// </summary>
   [Guid("ca9a4e4c-4d51-482e-87c0-03fd4d011eab")]
   [ClassInterface(ClassInterfaceType.None)]
   [ProgId("XMLStructDockable.CommandDockableWindow1Command")]
   public sealed class DockableWindow1Command : BaseCommand
   {
      private IApplication m_application;
      private IDockableWindow m_dockableWindow;

      /// <summary>
      /// The window is looked up by this id through IDockableWindowManager.GetDockableWindow.
      /// </summary>
      internal const string DockableWindowGuid = "{83377eb7-d83e-4b10-b877-ffc9dbb2ebeb}";

      /// <summary>
      /// Directory of this assembly; AppConfig reads config.xml there and resolves relative paths
      /// against it.
      /// </summary>
      public static string ProgramDir = Path.GetDirectoryName(Assembly.GetAssembly(typeof(DockableWindow1Command)).Location);
      /// <summary>
      /// Set by the first OnCreate and shared by every instance for the rest of the process.
      /// </summary>
      public static AppConfig config = null;

      #region COM Registration Function(s)
      [ComRegisterFunction]
      [ComVisible(false)]
      private static void RegisterFunction(Type registerType)
      {
         ArcGISCategoryRegistration(registerType);
      }

      [ComUnregisterFunction]
      [ComVisible(false)]
      private static void UnregisterFunction(Type registerType)
      {
         ArcGISCategoryUnregistration(registerType);
      }

      private static void ArcGISCategoryRegistration(Type registerType)
      {
         // The doubled braces in the format string give "{guid}" around the class GUID.
         string regKey = string.Format("HKEY_CLASSES_ROOT\\CLSID\\{{{0}}}", registerType.GUID);
         MxCommands.Register(regKey);
      }

      private static void ArcGISCategoryUnregistration(Type registerType)
      {
         string regKey = string.Format("HKEY_CLASSES_ROOT\\CLSID\\{{{0}}}", registerType.GUID);
         MxCommands.Unregister(regKey);
      }
      #endregion

      public DockableWindow1Command()
      {
         m_category = "LandeTro";
         m_caption = "Anzeigen/Verbergen TB 3.x";
         m_message = "Command toggles dockable window visibility (C#)";
         m_toolTip = "Anzeigen/Verbergen TB 3.x";
         m_name = "LandeTro_DockableWindow1Command";

         try
         {
            // Looks for an embedded resource named after the class; on failure the error is traced
            // and the command has no bitmap.
            string bitmapResourceName = GetType().Name + ".bmp";
            m_bitmap = new Bitmap(GetType(), bitmapResourceName);
         }
         catch (Exception ex)
         {
            Trace.WriteLine(ex.Message, "Invalid Bitmap");
         }
      }

      public override void OnCreate(object hook)
      {
         // Loading happens even when the hook is not an IApplication, so config is available
         // before any window lookup.
         if (config == null) config = AppConfig.Load();
         if (hook != null)
            m_application = hook as IApplication;

         if (m_application != null)
         {
            SetupDockableWindow();
            // The command stays disabled when no window with DockableWindowGuid is registered.
            m_enabled = m_dockableWindow != null;
         }
         else
            m_enabled = false;
      }

      public override void OnClick()
      {
         // Does nothing if OnCreate found no window.
         if (m_dockableWindow == null)
            return;

         if (m_dockableWindow.IsVisible())
            m_dockableWindow.Show(false);
         else
            m_dockableWindow.Show(true);

         // Read back from the window so the checked state matches what is actually shown.
         m_checked = m_dockableWindow.IsVisible();
      }

      public override bool Checked
      {
         // Computed on every call, so a window closed by other means is reported correctly.
         get { return m_dockableWindow != null && m_dockableWindow.IsVisible(); }
      }

      private void SetupDockableWindow()
      {
         // The lookup runs only once per command instance.
         if (m_dockableWindow == null)
         {
            IDockableWindowManager dockWindowManager = m_application as IDockableWindowManager;
            if (dockWindowManager != null)
            {
               UID windowId = new UIDClass();
               windowId.Value = DockableWindowGuid;
               m_dockableWindow = dockWindowManager.GetDockableWindow(windowId);
            }
         }
      }
   }
}
