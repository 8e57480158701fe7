/*
 * Holds a named entry with a numeric id and an axis-aligned rectangle given by minimum and maximum
 * X and Y values. The name is fixed at construction, while the id and the bounds are set later
 * through properties. ToString returns the name, so formatting the object as a string shows it.
 */
namespace XMLStructDockable
{
    public class Ort
    {
        string text;
        long id;

        /// <summary>
        /// Nothing checks that a minimum stays at or below its maximum, and all four bounds are 0
        /// until they are set.
        /// </summary>
        double minx;
        double miny;
        double maxx;
        double maxy;

        public Ort(string name)
        {
            this.text = name;
        }

        public long Id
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
