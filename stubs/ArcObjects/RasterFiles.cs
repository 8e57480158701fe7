// Plain stand-in for the pixel work of ArcObjects' raster datasets on image files: pixels, colour map and attribute table read from and written to the file (TIFF through BitMiracle.LibTiff.NET, other formats through System.Drawing), the default unique value renderer of a paletted raster, and the TIFF exporter's image with its world file.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using BitMiracle.LibTiff.Classic;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.DataSourcesFile;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Output;

namespace ESRI.ArcGIS.Geodatabase
{
    public interface IRasterProps { int Width { get; } int Height { get; } }
}

namespace ESRI.ArcGIS.DataSourcesRaster
{
    public static partial class RasterFiles
    {
        // One plane per band (8 bits, row by row); palette packed as R | G << 8 | B << 16, null for RGB images.
        public static byte[][] ReadPixels(string file, out int width, out int height, out int[] palette)
        {
            if (!Path.GetExtension(file).StartsWith(".tif", StringComparison.OrdinalIgnoreCase))
                return ReadBitmap(file, out width, out height, out palette);
            using (Tiff tif = Tiff.Open(file, "r"))
            {
                if (tif == null) throw new IOException("Keine TIFF-Datei: " + file);
                width = tif.GetField(TiffTag.IMAGEWIDTH)[0].ToInt();
                height = tif.GetField(TiffTag.IMAGELENGTH)[0].ToInt();
                FieldValue[] map = tif.GetField(TiffTag.COLORMAP);
                if (map != null && tif.GetField(TiffTag.BITSPERSAMPLE)[0].ToInt() == 8)
                {
                    ushort[] r = map[0].ToUShortArray(), g = map[1].ToUShortArray(), b = map[2].ToUShortArray();
                    palette = Enumerable.Range(0, r.Length).Select(i => r[i] / 257 | (g[i] / 257) << 8 | (b[i] / 257) << 16).ToArray();
                    byte[] plane = new byte[width * height], line = new byte[tif.ScanlineSize()];
                    for (int y = 0; y < height; y++)
                    {
                        tif.ReadScanline(line, y);
                        Array.Copy(line, 0, plane, y * width, width);
                    }
                    return new[] { plane };
                }
                // Any TIFF without an 8-bit colour map comes back as three 8-bit bands, whatever
                // its band count and bit depth, where an ArcObjects raster dataset keeps the
                // file's own bands and pixel type.
                palette = null;
                int[] rgba = new int[width * height];
                if (!tif.ReadRGBAImageOriented(width, height, rgba, Orientation.TOPLEFT)) throw new IOException("TIFF-Datei nicht lesbar: " + file);
                return Enumerable.Range(0, 3).Select(band => rgba.Select(p => (byte)(p >> (8 * band))).ToArray()).ToArray();
            }
        }

        static byte[][] ReadBitmap(string file, out int width, out int height, out int[] palette)
        {
            using (Bitmap bmp = new Bitmap(file))
            {
                width = bmp.Width;
                height = bmp.Height;
                bool indexed = bmp.PixelFormat == PixelFormat.Format8bppIndexed;
                palette = indexed ? bmp.Palette.Entries.Select(c => c.R | c.G << 8 | c.B << 16).ToArray() : null;
                BitmapData d = bmp.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, indexed ? PixelFormat.Format8bppIndexed : PixelFormat.Format24bppRgb);
                byte[] buf = new byte[d.Stride * height];
                Marshal.Copy(d.Scan0, buf, 0, buf.Length);
                bmp.UnlockBits(d);
                int n = indexed ? 1 : 3, w = width, h = height, stride = d.Stride;
                // 24-bit rows hold blue, green, red
                return Enumerable.Range(0, n).Select(band => Enumerable.Range(0, w * h)
                    .Select(i => buf[i / w * stride + i % w * n + (indexed ? 0 : 2 - band)]).ToArray()).ToArray();
            }
        }

        public static void WritePixels(string file, int width, int height, byte[][] planes, int[] palette)
        {
            int n = planes.Length;
            if (Path.GetExtension(file).StartsWith(".tif", StringComparison.OrdinalIgnoreCase))
            {
                using (Tiff tif = Tiff.Open(file, "w"))
                {
                    tif.SetField(TiffTag.IMAGEWIDTH, width);
                    tif.SetField(TiffTag.IMAGELENGTH, height);
                    tif.SetField(TiffTag.BITSPERSAMPLE, 8);
                    tif.SetField(TiffTag.SAMPLESPERPIXEL, n);
                    tif.SetField(TiffTag.PLANARCONFIG, PlanarConfig.CONTIG);
                    tif.SetField(TiffTag.ROWSPERSTRIP, height);
                    tif.SetField(TiffTag.COMPRESSION, Compression.LZW);
                    tif.SetField(TiffTag.PHOTOMETRIC, palette != null ? Photometric.PALETTE : Photometric.RGB);
                    if (palette != null)
                    {
                        // a TIFF colour map has 256 entries of 16 bits per channel
                        Func<int, ushort[]> channel = shift => Enumerable.Range(0, 256).Select(i => (ushort)(i < palette.Length ? (palette[i] >> shift & 255) * 257 : 0)).ToArray();
                        tif.SetField(TiffTag.COLORMAP, channel(0), channel(8), channel(16));
                    }
                    byte[] line = new byte[width * n];
                    for (int y = 0; y < height; y++)
                    {
                        for (int i = 0; i < line.Length; i++)
                            line[i] = planes[i % n][y * width + i / n];
                        tif.WriteScanline(line, y);
                    }
                }
                return;
            }
            using (Bitmap bmp = new Bitmap(width, height, palette != null ? PixelFormat.Format8bppIndexed : PixelFormat.Format24bppRgb))
            {
                if (palette != null)
                {
                    ColorPalette pal = bmp.Palette;
                    for (int i = 0; i < pal.Entries.Length && i < palette.Length; i++)
                        pal.Entries[i] = Color.FromArgb(palette[i] & 255, palette[i] >> 8 & 255, palette[i] >> 16 & 255);
                    bmp.Palette = pal;
                }
                BitmapData d = bmp.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, bmp.PixelFormat);
                byte[] buf = new byte[d.Stride * height];
                for (int i = 0; i < width * height; i++)
                    for (int band = 0; band < n; band++)
                        buf[i / width * d.Stride + i % width * n + (n == 1 ? 0 : 2 - band)] = planes[band][i];
                Marshal.Copy(buf, 0, d.Scan0, buf.Length);
                bmp.UnlockBits(d);
                string ext = Path.GetExtension(file).ToLowerInvariant();
                bmp.Save(file, ext == ".gif" ? ImageFormat.Gif : ext == ".bmp" ? ImageFormat.Bmp : ext.StartsWith(".jp") ? ImageFormat.Jpeg : ImageFormat.Png);
            }
        }

        // The dataset's pixels and colour map go back to its file.
        public static void Save(RasterDatasetClass ds)
        {
            if (ds.Pixels != null)
                WritePixels(ds.CompleteName, ds.Width, ds.Height, ds.Pixels, ds.Colormap == null ? null : (int[])ds.Colormap.Colors);
        }

        public static object PixelValue(RasterDatasetClass ds, int band, int column, int row)
        {
            if (ds.Pixels == null || column < 0 || row < 0 || column >= ds.Width || row >= ds.Height) return null;
            return ds.Pixels[band][row * ds.Width + column];
        }

        // Block (tx, ty) of the band into plane 0 of the pixel block, indexed [x, y]; cells outside the raster are 0.
        public static void ReadBlock(RasterDatasetClass ds, int band, int tx, int ty, IPixelBlock block)
        {
            byte[,] a = new byte[block.Width, block.Height];
            for (int x = 0; x < block.Width; x++)
                for (int y = 0; y < block.Height; y++)
                    a[x, y] = (byte)(PixelValue(ds, band, tx * ds.Info.BlockWidth + x, ty * ds.Info.BlockHeight + y) ?? (byte)0);
            block.set_SafeArray(0, a);
        }

        public static void WriteBlock(RasterDatasetClass ds, int band, int tx, int ty, IPixelBlock block)
        {
            Array a = (Array)block.get_SafeArray(0);
            for (int x = 0; x < block.Width; x++)
                for (int y = 0; y < block.Height; y++)
                {
                    int col = tx * ds.Info.BlockWidth + x, row = ty * ds.Info.BlockHeight + y;
                    if (col < ds.Width && row < ds.Height)
                        ds.Pixels[band][row * ds.Width + col] = Convert.ToByte(a.GetValue(x, y));
                }
            Save(ds);
        }

        static string VatFile(string file) { return file + ".vat.dbf"; }

        public static ITable ReadAttributeTable(string file)
        {
            return File.Exists(VatFile(file)) ? ShapefileTableClass.Read(null, VatFile(file)) : null;
        }

        // Value attribute table: one row per value of band 0 (Value, Count), kept beside the raster as <file>.vat.dbf.
        public static void BuildAttributeTable(RasterDatasetClass ds)
        {
            var fields = new FieldsClass { new FieldClass { Name = "OID", Type = esriFieldType.esriFieldTypeOID }, new FieldClass { Name = "Value", Type = esriFieldType.esriFieldTypeInteger }, new FieldClass { Name = "Count", Type = esriFieldType.esriFieldTypeDouble } };
            var vat = new ShapefileTableClass(VatFile(ds.CompleteName), fields, null, esriDatasetType.esriDTTable);
            foreach (var g in (ds.Pixels == null ? new byte[0] : ds.Pixels[0]).GroupBy(v => v).OrderBy(g => g.Key))
            {
                var row = new RowClass(vat) { OID = vat.rows.Count };
                row.set_Value(1, (int)g.Key);
                row.set_Value(2, (double)g.Count());
                vat.rows.Add(row);
            }
            vat.Save();
            ds.AttributeTable = vat;
        }

        // ArcMap shows a paletted raster with unique values: a class per value of band 0, in its colour-map colour.
        public static IRasterRenderer UniqueValueRenderer(IRasterDataset dataset)
        {
            var r = new RasterUniqueValueRendererClass { Field = "Value" };
            var ds = dataset as RasterDatasetClass;
            r.set_Heading(0, "Value");
            if (ds == null || ds.Pixels == null) return r;
            int[] colors = (int[])ds.Colormap.Colors;
            foreach (byte v in ds.Pixels[0].Distinct().OrderBy(v => v))
            {
                int c = r.get_ClassCount(0);
                r.set_ClassCount(0, c + 1);
                r.AddValue(0, c, v);
                r.set_Label(0, c, v.ToString());
                r.set_Symbol(0, c, new SimpleFillSymbolClass { Color = new RgbColorClass { RGB = v < colors.Length ? colors[v] : 0 } });
            }
            return r;
        }

        // The exporter's image: its pixel bounds in its background colour (nothing is drawn), and the world file of its map extent.
        public static void Export(ExportTIFF export)
        {
            int w = (int)export.PixelBounds.Width, h = (int)export.PixelBounds.Height;
            int rgb = export.BackgroundColor == null ? 0xFFFFFF : export.BackgroundColor.RGB;
            // ImageType is not read, so the image is always written as three-band RGB, where
            // ArcObjects writes a CMYK TIFF when esriExportImageTypeCMYK is set.
            WritePixels(export.ExportFileName, w, h, Enumerable.Range(0, 3).Select(band => Enumerable.Repeat((byte)(rgb >> (8 * band)), w * h).ToArray()).ToArray(), null);
            if (!export.OutputWorldFile || export.MapExtent == null) return;
            IEnvelope e = export.MapExtent;
            double cx = e.Width / w, cy = e.Height / h;
            string ext = Path.GetExtension(export.ExportFileName);
            File.WriteAllLines(Path.ChangeExtension(export.ExportFileName, ext.Substring(0, 2) + ext.Substring(ext.Length - 1) + "w"),
                new[] { cx, 0, 0, -cy, e.XMin + cx / 2, e.YMax - cy / 2 }.Select(v => v.ToString("R", CultureInfo.InvariantCulture)));
        }
    }
}
