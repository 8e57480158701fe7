// Plain stand-in for Microsoft.VisualBasic.Compatibility.VB6.Support (not on these machines): pictures are carried as plain images.
namespace Microsoft.VisualBasic.Compatibility.VB6
{
    public static class Support
    {
        public static stdole.IPictureDisp ImageToIPictureDisp(System.Drawing.Image image) { return image == null ? null : new stdole.StdPictureClass { Image = image }; }
        public static System.Drawing.Image IPictureDispToImage(object pictureDisp) { var p = pictureDisp as stdole.IPictureDisp; return p == null ? null : p.Image; }
    }
}
