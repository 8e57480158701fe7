/*
 * Holds a named entry with a text id and an axis-aligned rectangle given by minimum and maximum X
 * and Y values, the same as Ort except for the id's type. The name is fixed at construction and is
 * what ToString returns. The id and the bounds are set later through plain properties.
 */
namespace XMLStructDockable
{
    public class StrasseGGA
    {
        string text;
        /// <summary>
        /// Stays null until the Id setter is called, whereas Ort's numeric id starts at 0.
        /// </summary>
        string id;

        double minx;
        double miny;
        double maxx;
        double maxy;

        public StrasseGGA(string name)
        {
            this.text = name;
        }

        public string Id
        {
            get
            {
                return this.id;
            }
            set
            {
                this.id = value;
            }
        }

        public double MinX
        {
            get
            {
                return this.minx;
            }
            set
            {
                this.minx = value;
            }
        }

        public double MinY
        {
            get
            {
                return this.miny;
            }
            set
            {
                this.miny = value;
            }
        }

        public double MaxX
        {
            get
            {
                return this.maxx;
            }
            set
            {
                this.maxx = value;
            }
        }

        public double MaxY
        {
            get
            {
                return this.maxy;
            }
            set
            {
                this.maxy = value;
            }
        }

        public override string ToString()
        {
            return this.text;
        }
    }
}
