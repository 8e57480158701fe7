using System.Drawing;

namespace XMLStructDockable.Properties
{
    /// <summary>
    /// Bilder der Formulare, eingebettet aus dem Ordner Resources (wie ein generiertes Resources.cs).
    /// </summary>
    internal static class Resources
    {
        internal static Bitmap arrowshapes_down_arrow
        {
            get { return Load("arrowshapes_down_arrow.png"); }
        }

        internal static Bitmap arrowshapes_up_arrow
        {
            get { return Load("arrowshapes_up_arrow.png"); }
        }

        private static Bitmap Load(string name)
        {
            return new Bitmap(typeof(Resources).Assembly.GetManifestResourceStream("XMLStructDockable.Properties." + name));
        }
    }
}
