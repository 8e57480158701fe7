/*
 * Holds a house number's display text, its X and Y coordinates and an address id that starts
 * empty. ToString returns the text, so list controls show the number itself.
 */
using ESRI.ArcGIS.Geodatabase;

namespace XMLStructDockable
{
    public class HausNr
    {
        string text;
        double x;
        double y;
        string id;

        public HausNr(string name)
        {
            text = name;
            id = "";            
        }

        public double X
        {
            get { return x; }
            set { x = value; }
        }

        public double Y
        {
            get { return y; }
            set { y = value; }
        }

        public string adr_id
        {
            get { return id; }
            set { id = value; }
        }

        public override string ToString()
        {
            return text;
        }
    }
}
