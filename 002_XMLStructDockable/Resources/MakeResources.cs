// Erzeugt die leeren Platzhalter-Ressourcen dieses Ordners (Bitmaps, Icons, Cursor und die
// .resources der Formulare). Aufruf in diesem Ordner:
//   mcs -r:System.Drawing -r:System.Windows.Forms MakeResources.cs && mono MakeResources.exe
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;

class MakeResources
{
    // 16x16-Icon bzw. -Cursor, 32 bit, vollständig transparent (Typ 1 = Icon, 2 = Cursor).
    static byte[] IconFile(short type)
    {
        MemoryStream ms = new MemoryStream();
        BinaryWriter w = new BinaryWriter(ms);
        w.Write((short)0); w.Write(type); w.Write((short)1);
        w.Write((byte)16); w.Write((byte)16); w.Write((byte)0); w.Write((byte)0);
        w.Write((short)(type == 1 ? 1 : 0)); w.Write((short)(type == 1 ? 32 : 0)); // Planes/Bits bzw. Hotspot
        int size = 40 + 16 * 16 * 4 + 16 * 4;
        w.Write(size); w.Write(22);
        w.Write(40); w.Write(16); w.Write(32); w.Write((short)1); w.Write((short)32);
        w.Write(0); w.Write(0); w.Write(0); w.Write(0); w.Write(0); w.Write(0);
        w.Write(new byte[16 * 16 * 4]);                 // Farben: transparent
        for (int i = 0; i < 16; i++) w.Write(unchecked((int)0xFFFFFFFF)); // AND-Maske: transparent
        return ms.ToArray();
    }

    static void Main()
    {
        Bitmap blank = new Bitmap(16, 16, PixelFormat.Format32bppArgb);
        blank.Save("DockableWindow1Command.bmp", ImageFormat.Bmp);
        blank.Save("dwAdresssuche.png", ImageFormat.Png);
        blank.Save("arrowshapes_down_arrow.png", ImageFormat.Png);
        blank.Save("arrowshapes_up_arrow.png", ImageFormat.Png);
        File.WriteAllBytes("albinfoselect.ico", IconFile(1));
        File.WriteAllBytes("tb_views.ico", IconFile(1));
        File.WriteAllBytes("ALBInfoSelect.cur", IconFile(2));
        File.WriteAllBytes("GetColor.cur", IconFile(2));

        using (ResourceWriter rw = new ResourceWriter("ZoomMappeSaveFrm.resources"))
            rw.AddResource("$this.Icon", new Icon("tb_views.ico"));

        // Monos ImageList.ImageStream serialisiert nur Bilder und Größe, die direkt im Streamer stehen.
        ImageList il = new ImageList();
        il.ImageSize = new Size(16, 16);
        il.Images.Add("Forward.gif", blank);
        ImageListStreamer stream = il.ImageStream;
        BindingFlags bf = BindingFlags.NonPublic | BindingFlags.Instance;
        typeof(ImageListStreamer).GetField("images", bf).SetValue(stream, new Image[] { blank });
        typeof(ImageListStreamer).GetField("image_size", bf).SetValue(stream, new Size(16, 16));
        foreach (string form in new string[] { "FrmCreateCatalog", "FrmKacheln", "FrmLoadRasters" })
            using (ResourceWriter rw = new ResourceWriter(form + ".resources"))
                rw.AddResource("imageList1.ImageStream", stream);
    }
}
