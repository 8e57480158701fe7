/*
 * Exposes the ArcMap application's window handle as an IWin32Window, so WinForms dialogs can be
 * shown with ArcMap as their owner.
 */
using ESRI.ArcGIS.Framework;
using System.Windows.Forms;

namespace XMLStructDockable {
    public class ArcMapWindow : IWin32Window {
        private IApplication m_app;
        public ArcMapWindow(IApplication application) {
            m_app = application;
        }    
        public System.IntPtr Handle {
            get {
                return new System.IntPtr(m_app.hWnd);
            }  
          }
    }   
}
