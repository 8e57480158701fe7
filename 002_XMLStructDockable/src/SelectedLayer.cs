/*
 * Pairs an ArcGIS layer with a source type string and a save state. Every constructor sets
 * validData to true. The parameterless form chains to the main constructor, so it is flagged valid
 * even though it has no layer.
 */
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Display;
using System.Windows.Forms;


namespace XMLStructDockable
{
    public class SelectedLayer
    {
        public ILayer pLayer;
        public LayerSaveState saveState;
        public string SrcType;
        public bool validData;

        public SelectedLayer(ILayer lyr, string type, LayerSaveState state)
        {
            this.pLayer = lyr;
            this.saveState = state;
            this.SrcType = type;
            this.validData = true;
        }

        /// <summary>
        /// No layer yet: empty source type, unknown state.
        /// </summary>
        public SelectedLayer() : this(null, "", LayerSaveState.TB_LAYER_UNKNOWN)
        {
        }
    }
}
