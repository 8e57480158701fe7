using System.Runtime.InteropServices;

namespace FBTree
{
    /// <summary>
    /// COM-Schnittstelle von FB2XML: Export des Themenbaums und der Zoommappen für TBIMS.
    /// </summary>
    [Guid("8A1D1E52-3C6B-4B7E-9F0A-2D5C7E41B6A3"), ComVisible(true)]
    public interface IFB2XML
    {
        int GetFachbereicheTree(string sConfigPath, string User, string FBNames);
        int GetZoomMappe(string sConfigPath, string User);
    }
}
