/*
 * Stores a rectangle as lower-left and upper-right coordinates, and counts it as empty whenever
 * any single coordinate is exactly zero.
 */
namespace XMLStructDockable
{
    public class SmallExtent
    {
        public double LLX;
        public double LLY;
        public double URX;
        public double URY;

        public SmallExtent()
        {
            this.LLX = 0.0;
            this.LLY = 0.0;
            this.URX = 0.0;
            this.URY = 0.0;
        }

        public bool IsEmpty()
        {
            return ((((this.LLX == 0.0) || (this.LLY == 0.0)) || (this.URX == 0.0)) || (this.URY == 0.0));
        }
    }
}
