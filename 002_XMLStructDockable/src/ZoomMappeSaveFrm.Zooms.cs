/*
 * Resets the save form's layer and field state, takes the feature layer selected in the ArcMap
 * table of contents and fills lFields and the cbFields list with its attribute fields. GetZooms
 * finds the matching TbPlusLayer by searching the tree views inside the theme browser's dockable
 * window, whose UserData is its control, through the recursive FindTbPlusLayer. A layer that
 * belongs to no theme is wrapped in a new TbPlusLayer. GetZooms also records the EPSG code of the
 * feature class's spatial reference.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.esriSystem;

namespace XMLStructDockable
{
    public partial class ZoomMappeSaveFrm
    {
        /// <summary>
        /// Ermittelt den im Inhaltsverzeichnis gewählten Feature-Layer (tbLyr, möglichst der
        /// TbPlusLayer des geladenen Themas) und füllt die Feldliste mit seinen Attributfeldern.
        /// </summary>
        private void GetZooms()
        {
            // All three are reset first, so a call that returns early leaves no layer and an empty
            // field list rather than values from the previous layer.
            tbLyr = null;
            lFields = new List<DissolveField>();
            cbFields.Items.Clear();

            ILayer lyr = ArcGISFunc.mxDocument == null ? null : ArcGISFunc.mxDocument.SelectedLayer;
            IFeatureLayer fLyr = lyr as IFeatureLayer;
            if (fLyr == null || fLyr.FeatureClass == null)
            {
                // The hint appears only when the Selektion or Def option is checked; otherwise the
                // empty result is silent.
                if (rbSelektion.Checked || rbDef.Checked)
                    MessageBox.Show("Bitte wählen Sie im Inhaltsverzeichnis einen Feature-Layer aus.", "Betrachtungsraum speichern", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            // Die geladenen Themen hängen als Tags im Baum des Themenbrowsers.
            IDockableWindowManager dwm = ArcGISFunc.m_application as IDockableWindowManager;
            if (dwm != null)
            {
                UID uid = new UIDClass();
                uid.Value = DockableWindow1Command.DockableWindowGuid;
                IDockableWindow dw = dwm.GetDockableWindow(uid);
                if (dw != null && dw.UserData is Control)
                    tbLyr = FindTbPlusLayer(((Control)dw.UserData).Controls, lyr);
            }
            if (tbLyr == null)
            {
                // Layer ohne Thema: ohne Quellbeschreibung, der Dissolve nutzt dann den Layernamen.
                tbLyr = new TbPlusLayer();
                tbLyr.agLayer = lyr;
                tbLyr.LayerName = lyr.Name;
            }

            IGeoDataset geoDs = fLyr.FeatureClass as IGeoDataset;
            // EPSG keeps its earlier value when the feature class has no spatial reference.
            if (geoDs != null && geoDs.SpatialReference != null)
                EPSG = geoDs.SpatialReference.FactoryCode.ToString();

            IFields fields = fLyr.FeatureClass.Fields;
            for (int i = 0; i < fields.FieldCount; i++)
            {
                IField fld = fields.get_Field(i);
                // Geometry, object ID, blob and raster fields are left out; every other field is
                // offered, and the same DissolveField object goes into both lFields and cbFields.
                if (fld.Type == esriFieldType.esriFieldTypeGeometry || fld.Type == esriFieldType.esriFieldTypeOID
                    || fld.Type == esriFieldType.esriFieldTypeBlob || fld.Type == esriFieldType.esriFieldTypeRaster)
                    continue;
                DissolveField df = new DissolveField(fld.Name);
                lFields.Add(df);
                cbFields.Items.Add(df);
            }
        }

        /// <summary>
        /// Searches the control tree depth first. Each TreeView's top-level nodes are expanded into
        /// their themes by dwThemen.FindThemes, and the first TbPlusLayer of a TbplusThema whose
        /// agLayer is the same layer object is returned. Other controls are searched through their
        /// children, and null means no match.
        /// </summary>
        private static TbPlusLayer FindTbPlusLayer(Control.ControlCollection controls, ILayer lyr)
        {
            foreach (Control c in controls)
            {
                TbPlusLayer found = null;
                if (c is TreeView)
                {
                    foreach (TreeNode tn in ((TreeView)c).Nodes)
                    {
                        ThemaCollection tc = new ThemaCollection();
                        dwThemen.FindThemes(tn, ref tc);
                        foreach (Thema th in tc)
                            if (th is TbplusThema && ((TbplusThema)th).TbplusLayers != null)
                                foreach (TbPlusLayer l in ((TbplusThema)th).TbplusLayers)
                                    if (l.agLayer == lyr)
                                        return l;
                    }
                }
                else
                    found = FindTbPlusLayer(c.Controls, lyr);
                if (found != null)
                    return found;
            }
            return null;
        }
    }
}
