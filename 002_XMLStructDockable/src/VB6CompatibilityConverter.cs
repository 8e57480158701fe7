namespace XMLStructDockable
{
    using System;
    using System.Drawing;
    using Microsoft.VisualBasic.Compatibility.VB6;

    //<summary>
    //This class provides compatibility methods for converting Images to PictureBoxes and PictureBoxes to Images
    //dealing with .NET"s lack of compatibility with VB6"s Image type.
    //</summary>
    internal class VB6CompatibilityConverter
    {
        /// <summary>
        ///Converts an Image in .NET 2.0 to a format readable by VB6.
        /// </summary>
        /// <param name="image">The image to convert.</param>
        /// <returns>An IPictureDisp object that can be loaded as an "image" by a VB6 image reader.</returns>
        public static stdole.IPictureDisp ImageToPictureDisp(System.Drawing.Image image)
        {
            return (stdole.IPictureDisp)Microsoft.VisualBasic.Compatibility.VB6.Support.ImageToIPictureDisp(image);
        }

        public static System.Drawing.Image PictureDispToImage(stdole.IPictureDisp pictureDisp)
        {
            return Microsoft.VisualBasic.Compatibility.VB6.Support.IPictureDispToImage(pictureDisp);
        }
    }
}
