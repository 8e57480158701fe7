// Plain stand-in for the OLE types of stdole (IPictureDisp, IFontDisp, StdFont): there is no COM here, so they are plain objects.
namespace stdole
{
    public interface IPictureDisp { System.Drawing.Image Image { get; } }
    public class StdPictureClass : IPictureDisp { public System.Drawing.Image Image { get; set; } }

    public interface IFontDisp { string Name { get; set; } decimal Size { get; set; } bool Bold { get; set; } bool Italic { get; set; } bool Underline { get; set; } bool Strikethrough { get; set; } }
    public interface StdFont : IFontDisp { }
    public class StdFontClass : StdFont
    {
        public string Name { get; set; } = "Arial";
        public decimal Size { get; set; } = 8;
        public bool Bold { get; set; }
        public bool Italic { get; set; }
        public bool Underline { get; set; }
        public bool Strikethrough { get; set; }
    }
}
