using System;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.ADF.BaseClasses;
using ESRI.ArcGIS.ADF.CATIDs;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geometry;
using System.Windows.Forms;

namespace XMLStructDockable
{
    /// <summary>
    /// Map tool that shows the land registry details of the clicked parcel.
    /// </summary>
    [Guid("47D931E3-D300-43E9-93D9-8AAD568B1D57")]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("XMLStructDockable.ALBInfoSelectNAS")]
    public sealed class ALBInfoSelectNAS : BaseTool
    {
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

        public ALBInfoSelectNAS()
        {
            base.m_category = "LandeTro";
            base.m_caption = "ALB Suchen";
            base.m_message = "Auswählen eines Flurstücks zur Anzeige der ALKIS-Details";
            base.m_toolTip = "ALBInfo zum gewählten Flurstück";
            // Unique id; non-localizable.
            base.m_name = "XMLStructDockable" + "_" + "ALBInfoSelectNAS";  //unique id, non-localizable
            try
            {
                // Cursor and bitmap share one try block, so a missing cursor also skips loading
                // the bitmap; the failure is only traced.
                m_cursor = new Cursor(GetType(), "ALBInfoSelect.cur");

                string strBitmapFile = "albinfoselect.ico";
                m_bitmap = new Bitmap(GetType(), strBitmapFile);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message, "Invalid Bitmap");
            }
        }

        #region Overriden Class Methods

        /// <summary>
        /// Occurs when this command is created
        /// </summary>
        /// <param name="hook">Instance of the application</param>
        public override void OnCreate(object hook)
        {
            if (hook == null) return;

            // Only the first hook seen is stored in the shared ArcGISFunc state; later tools reuse
            // it.
            if (ArcGISFunc.m_application == null)
                ArcGISFunc.m_application = hook as IApplication;

            //Disable if it is not ArcMap
            if (hook is IMxApplication)
                base.m_enabled = true;
            else
                base.m_enabled = false;

            // The document is fetched once and cached in shared state for all mouse-down handling.
            if (ArcGISFunc.mxDocument == null)
                ArcGISFunc.GetMxDocumentFromArcMap();
        }

        /// <summary>
        /// Occurs when this command is clicked
        /// </summary>
        public override void OnClick()
        {

        }

        public override void OnMouseDown(int Button, int Shift, int X, int Y)
        {
            // Assumes OnCreate ran with an ArcMap hook; otherwise m_application or mxDocument is
            // null here.
            ArcGISFunc.m_application.StatusBar.set_Message(0 , "Flurstücksdetails anzeigen ...");

            // Progress bar range 0 to 6 with step 1; this handler steps it three times before
            // hiding it.
            ArcGISFunc.m_application.StatusBar.ShowProgressBar("Flurstücksdetails anzeigen ...", 0, 6, 1, true);

            IActiveView activeView = ArcGISFunc.mxDocument.ActiveView;

            // Converts the click from screen pixels to map coordinates of the active view, as the
            // parcel lookup expects.
            IPoint clickPoint = activeView.ScreenDisplay.DisplayTransformation.ToMapPoint(X, Y);

            ArcGISFunc.m_application.StatusBar.StepProgressBar();
            //get the flurstücksID from the GIS topology
            string sFlstID = ArcGISFunc.GetFlstIDFromGIS(clickPoint);
            
            //cancel process if nothing found
            if (sFlstID == "")
            {
                // An empty ID means no parcel was found; the progress bar and status text are
                // cleared before returning.
                ArcGISFunc.m_application.StatusBar.HideProgressBar();
                ArcGISFunc.m_application.StatusBar.set_Message(0 ,"");
                return;
            }


            ArcGISFunc.m_application.StatusBar.StepProgressBar();
            
            // Get the UserControl embedded in dwALBSuchenCommand
            if (dwALBSuchenCommandNAS.m_dockableWindow == null)
            {
                ArcGISFunc.m_application.StatusBar.HideProgressBar();
                ArcGISFunc.m_application.StatusBar.set_Message(0, "");
                return;
            }

            // The parcel details panel is reached through the other command's static window; if
            // that window is null the method returns early.
            UserControl uc = (UserControl)dwALBSuchenCommandNAS.m_dockableWindow.UserData ;
            if (uc != null)
            {
                (uc as dwALBSuchenNAS).SetFLSTID(sFlstID);
                (uc as dwALBSuchenNAS).oShownInGIS = true;
            }
            
            // Shows the panel only when hidden, so the user's docked layout is otherwise left as
            // it is.
            if (!dwALBSuchenCommandNAS.m_dockableWindow.IsVisible())
                dwALBSuchenCommandNAS.m_dockableWindow.Show(true);
            
            ArcGISFunc.m_application.StatusBar.StepProgressBar();

            // Progress bar and message are cleared only on the paths that reach here or the
            // empty-ID branch.
            ArcGISFunc.m_application.StatusBar.HideProgressBar();
            ArcGISFunc.m_application.StatusBar.set_Message(0 ,"");
        }

        /// <summary>
        /// Lets ArcGISFunc reset its shared tool state before the base deactivation runs.
        /// </summary>
        public override bool Deactivate()
        {
            ArcGISFunc.ToolDisabled();

            return base.Deactivate();
        }

        public override void OnMouseMove(int Button, int Shift, int X, int Y)
        {
        }

        public override void OnMouseUp(int Button, int Shift, int X, int Y)
        {
        }
        #endregion
    }
}
