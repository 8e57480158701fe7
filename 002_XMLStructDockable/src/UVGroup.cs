/*
 * Holds one unique-value group for a layer renderer: the value text, its label, a heading and the
 * symbol to draw it with. Each is exposed through a plain get/set property with no checks or
 * conversion.
 */
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.GISClient;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.Catalog;
using System.Windows.Forms;

namespace XMLStructDockable {
    public class UVGroup {

        private string val;     // distinct Unique Value of the layer                
        private string lbl;     // Label that should be displayed in layer
        /// <summary>
        /// Heading text, stored and returned unchanged through Heading, with no other logic
        /// attached.
        /// </summary>
        private string head;
        private ISymbol symb;   // Symbol for the specific layer

        public string Value {
            set {
                this.val = value;
            }
            get {
                return this.val;
            }
        }

        public string Label {
            set {
                this.lbl = value;
            }
            get {
                return this.lbl;
            }
        }

        public string Heading {
            set {
                this.head = value;
            }
            get {
                return this.head;
            }
        }

        public ISymbol Symbol {
            set {
                this.symb = value;
            }
            get {
                return this.symb;
            }
        }

        /// <summary>
        /// The strings start empty rather than null, so Value, Label and Heading can be read
        /// without null checks. Symbol stays null until it is set.
        /// </summary>
        public UVGroup() {
            this.val = "";
            this.lbl = "";
            this.head = "";
            this.symb = null;
        }
        
    }
}
