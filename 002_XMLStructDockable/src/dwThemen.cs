using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ESRI.ArcGIS.Framework;

namespace XMLStructDockable
{
    /// <summary>
    /// Andockbares Fenster des Themenbrowsers (umgeschaltet von DockableWindow1Command).
    /// </summary>
    [Guid("83377eb7-d83e-4b10-b877-ffc9dbb2ebeb")]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("XMLStructDockable.dwThemen")]
    public class dwThemen : UserControl, IDockableWindowDef
    {
        private IApplication m_application;

        public dwThemen()
        {
            this.Name = "dwThemen";
        }

        /// <summary>
        /// Sammelt alle Themen (Tag ist Thema) unterhalb des Knotens, den Knoten selbst eingeschlossen.
        /// </summary>
        public static void FindThemes(TreeNode tn, ref ThemaCollection tc)
        {
            if (tn == null)
                return;
            if (tn.Tag is Thema && !tc.Contains((Thema)tn.Tag))
                tc.Add((Thema)tn.Tag);
            foreach (TreeNode child in tn.Nodes)
                FindThemes(child, ref tc);
        }

        /// <summary>
        /// Bildindex eines Themas im Baum: 1 zusammengesetzt (mehrere Layer), 5 Punkt, 6 Linie,
        /// 7 Fläche, 8 Raster, 12 Rasterkatalog, 9 Webdienst, 0 ohne Kartendaten bzw. unbekannt.
        /// Entschieden wird nach den geladenen Layern des Themas (Quelle, Geometrietyp).
        /// </summary>
        public static int SetThemaImageIndex(Thema th)
        {
            if (th == null)
                return 0;
            TbplusThema tbth = th as TbplusThema;
            if (tbth == null || tbth.TbplusLayers == null || tbth.TbplusLayers.Count == 0)
                return th.WMS ? 9 : 0;
            if (tbth.TbplusLayers.Count > 1)
                return 1;
            TbPlusLayer lyr = tbth.TbplusLayers[0];
            if (th.WMS || lyr.lyrSrc is WMSSource || lyr.lyrSrc is AGServiceSource || lyr.lyrSrc is WFSSource)
                return 9;
            if (lyr.lyrSrc is ImgCatSource)
                return 12;
            if (lyr.lyrSrc is ImageSource)
                return 8;
            switch (lyr.GeometrieTyp)
            {
                case "generic:point":
                    return 5;
                case "generic:line":
                    return 6;
                case "generic:polygon":
                    return 7;
                default:
                    return 0;
            }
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
            get { return "Themenbrowser"; }
        }

        string IDockableWindowDef.Name
        {
            get { return "dwThemen"; }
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
