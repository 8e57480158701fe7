/*
 * Splits the full extent of the active ArcMap view into a grid of tiles and writes each tile as a
 * GeoTIFF with a world file into a chosen directory. btnLaden_Click reads the tile counts, output
 * dpi, target directory and optional name prefix. For each tile it zooms the view there, measures
 * the tile in screen pixels, scales that to the output dpi and draws the view into a new exporter.
 * btnDebug_Click runs the same checks and grid but only prepares and lists one exporter per tile,
 * so btnZoom_Click and btnExportTiff_Click can later act on a single selected tile. The directory
 * list comes from the shared configuration, grows through the folder dialog and is written back
 * when the form closes.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using System.Linq;

using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Output;
using ESRI.ArcGIS.Display;

namespace XMLStructDockable
{
    public class FrmKacheln : System.Windows.Forms.Form
    {
        /// <summary>
        /// Raster settings taken from the shared configuration; srcDirs fills the combo box,
        /// receives folders picked in button1_Click and is saved through the configuration when the
        /// form closes.
        /// </summary>
        private RasterConfig rasterConfig = null;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox tbAnzX;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox tbAnzY;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.TextBox tbAufloesung;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button btnLaden;
        private System.Windows.Forms.Button btnBeenden;
        private System.Windows.Forms.GroupBox gpSpeicherort;
        private System.Windows.Forms.ComboBox cboSrcDirs;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.ImageList imageList1;
        private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog1;
        private System.Windows.Forms.TextBox tbFileNames;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Button btnDebug;
        private System.Windows.Forms.Panel pnlDebug;
        private System.Windows.Forms.ListView listView1;
        private System.Windows.Forms.Button btnZoom;
        private System.Windows.Forms.Button btnExportTiff;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.ColumnHeader columnHeader2;
        private System.Windows.Forms.ColumnHeader columnHeader3;
        private System.Windows.Forms.ColumnHeader columnHeader4;
        private System.Windows.Forms.ColumnHeader columnHeader5;
        private System.Windows.Forms.ColumnHeader columnHeader6;
        private System.Windows.Forms.ColumnHeader columnHeader7;
        private System.Windows.Forms.ColumnHeader columnHeader8;
        private System.Windows.Forms.ColumnHeader columnHeader9;
        private System.Windows.Forms.ColumnHeader columnHeader10;

        public FrmKacheln()
        {
            InitializeComponent();
            // Must come after InitializeComponent, because the combo box filled below is created
            // there.
            rasterConfig = DockableWindow1Command.config.tbRasterConfig;

            foreach (string sd in rasterConfig.srcDirs)
            {
                cboSrcDirs.Items.Add(sd);
            }
            // The debug button, the list panel and the two per-tile buttons start hidden;
            // btnDebug_Click reveals the panel and the two tile buttons.
            btnDebug.Visible = false;
            pnlDebug.Visible = false;
            btnZoom.Visible = false;
            btnExportTiff.Visible = false;
        }

        private void btnLaden_Click(object sender, System.EventArgs e)
        {
            int iZeilen = 0, iSpalten = 0, iAufloesung = 0;
            string sPathFile = string.Empty, sFileGroupName = string.Empty;

            // Columns come from the X box and rows from the Y box. Any integer parses, so zero or
            // negative counts pass; the loops below then run no iterations and the success message
            // still appears.
            if (int.TryParse(tbAnzX.Text, out iSpalten) == false ||
                int.TryParse(tbAnzY.Text, out iZeilen) == false)
            {
                System.Windows.Forms.MessageBox.Show("Bitte geben Sie eine gültige Anzahl für die Kacheln ein",
                                                     Text,
                                                     System.Windows.Forms.MessageBoxButtons.OK,
                                                     System.Windows.Forms.MessageBoxIcon.Question);
                return;
            }

            // The dpi must be an integer; it is later cast to short for the exporter, so values
            // above 32767 wrap.
            if (int.TryParse(tbAufloesung.Text, out iAufloesung) == false)
            {
                System.Windows.Forms.MessageBox.Show("Bitte geben Sie eine gültige Auflösung für die Ausgabe im Tiff-Format ein!",
                                                     Text,
                                                     System.Windows.Forms.MessageBoxButtons.OK,
                                                     System.Windows.Forms.MessageBoxIcon.Question);
                return;
            }

            if (cboSrcDirs.SelectedItem != null)
            {
                sPathFile = cboSrcDirs.SelectedItem.ToString();
            }
            // With no selection the path stays empty, Directory.Exists returns false and the user
            // is asked to choose a directory; a listed folder that no longer exists is rejected
            // the same way.
            if (!Directory.Exists(sPathFile))
            {
                System.Windows.Forms.MessageBox.Show("Bitte wählen Sie zuerst ein gültiges Verzeichnis aus.", Text,
                                                    System.Windows.Forms.MessageBoxButtons.OK,
                                                    System.Windows.Forms.MessageBoxIcon.Question);
                return;
            }
            // Appends '/' so the prefix and tile numbers form a file name inside the directory;
            // Windows accepts it alongside backslashes.
            sPathFile += Path.AltDirectorySeparatorChar;

            sFileGroupName = tbFileNames.Text.Trim();
            // An empty or whitespace-only name is allowed and gives files named only by row and
            // column; a non-empty one is checked against the characters Path rejects in file
            // names.
            if (sFileGroupName.Length > 0)
            {
                if (ValidFileName(tbFileNames.Text) == false)
                {
                    System.Windows.Forms.MessageBox.Show("Der Bildgruppenname enthält ungültige Zeichen.", Text,
                                                        System.Windows.Forms.MessageBoxButtons.OK,
                                                        System.Windows.Forms.MessageBoxIcon.Question);
                    return;
                }
            }
            else
            {
                sFileGroupName = "";
            }
            try
            {
                // All ArcObjects work sits in this try, so any error stops the remaining tiles;
                // files already written stay, and the view keeps the extent of the last tile it
                // reached.
                IActiveView activeView = ArcGISFunc.mxDocument.ActiveView;

                // The display's resolution in dots per inch; it is the divisor that turns screen
                // pixels into output pixels below.
                double screenResolution = activeView.ScreenDisplay.DisplayTransformation.Resolution;

                IEnvelope boundEnv = new EnvelopeClass();
                // tileEnv is reused for every tile; each tile's export is finished before the next
                // PutCoords overwrites it.
                IEnvelope tileEnv = new EnvelopeClass();
                tagRECT boundRect;

                long handle;
                double L0, T0, L1, R1, T1, B1;
                double dx, dy;

                // Tiles step right from the left edge and down from the top edge. Example: full
                // extent upper-left (1000, 5000), 400 wide, 300 high, 2 by 2 tiles gives dx 200,
                // dy 150; tile i=2, j=1 spans x 1000 to 1200 and y 4850 down to 4700.
                L0 = activeView.FullExtent.UpperLeft.X;
                T0 = activeView.FullExtent.UpperLeft.Y;
                dx = activeView.FullExtent.Width / iSpalten;
                dy = activeView.FullExtent.Height / iZeilen;

                ExportTIFF tiffOut;

                // Rows run top to bottom and columns left to right, both counted from 1, and these
                // numbers go into the file name: prefix "blatt" and a 2 by 2 grid give blatt1_1,
                // blatt1_2, blatt2_1 and blatt2_2.
                for (int i = 1; i <= iZeilen; i++)
                {
                    for (int j = 1; j <= iSpalten; j++)
                    {
                        L1 = L0 + (j - 1) * dx;
                        R1 = L0 + j * dx;
                        T1 = T0 - (i - 1) * dy;
                        B1 = T0 - i * dy;

                        tileEnv.PutCoords(L1, T1, R1, B1);
                        // Zooming the view to the tile is what makes the display transformation
                        // below describe this tile; Refresh followed by UpdateWindow redraws the
                        // window so each tile is shown as it is exported.
                        activeView.Extent = tileEnv;
                        activeView.Refresh();
                        activeView.ScreenDisplay.UpdateWindow();

                        int minX, minY, maxX, maxY;
                        // FromMapPoint turns map coordinates into screen pixels. Screen y grows
                        // downward, so the upper-left corner yields the smaller values and maxX -
                        // minX and maxY - minY are the tile's width and height on screen.
                        activeView.ScreenDisplay.DisplayTransformation.FromMapPoint(tileEnv.Envelope.UpperLeft, out minX, out minY);
                        activeView.ScreenDisplay.DisplayTransformation.FromMapPoint(tileEnv.Envelope.LowerRight, out maxX, out maxY);

                        // Scales the tile's on-screen size up to the output resolution: width in
                        // screen pixels times output dpi over screen dpi, truncated. For a tile
                        // 500 pixels wide on a 96 dpi screen at 300 dpi, 500 * 300 / 96 = 1562.5
                        // becomes 1562 pixels. The division runs in double because
                        // screenResolution is a double.
                        boundRect.bottom = (int)(Math.Truncate((maxY - minY) * (iAufloesung / screenResolution)));
                        // The output rectangle starts at 0,0 because it describes the pixels of
                        // the image file, not a place on screen; only its size comes from the
                        // tile.
                        boundRect.left = 0;
                        boundRect.top = 0;
                        boundRect.right = (int)(Math.Truncate((maxX - minX) * (iAufloesung / screenResolution)));

                        // The same pixel rectangle as an envelope, the form PixelBounds takes.
                        boundEnv.PutCoords(boundRect.left, boundRect.top, boundRect.right, boundRect.bottom);

                        // A fresh exporter per tile. The extension is cut from its Filter: text
                        // after the first '.', then up to the first '|', then up to the first ')';
                        // a filter shaped like "TIFF (*.tif)|*.tif" yields "tif". The world file
                        // and GeoTiff flag tie the image to tileEnv's map coordinates.
                        tiffOut = new ESRI.ArcGIS.Output.ExportTIFFClass();
                        ((IExport)tiffOut).Resolution = (short)iAufloesung;
                        ((IExport)tiffOut).PixelBounds = boundEnv;
                        ((IExport)tiffOut).ExportFileName = sPathFile + sFileGroupName + i.ToString() + "_" + j.ToString() + "." +
                                                 ((IExport)tiffOut).Filter.Split('.')[1].Split('|')[0].Split(')')[0];

                        ((IExportTIFF)tiffOut).GeoTiff = true;
                        ((IWorldFileSettings)tiffOut).MapExtent = tileEnv;
                        ((IWorldFileSettings)tiffOut).OutputWorldFile = true;

                        // Sets CMYK output and, when the screen display offers IScreenDisplay2,
                        // copies its background colour so the image background matches the screen.
                        if (tiffOut != null)
                        {
                            ((IExportImage)tiffOut).ImageType = esriExportImageType.esriExportImageTypeCMYK;
                            if (activeView.ScreenDisplay is ESRI.ArcGIS.Display.IScreenDisplay2)
                            {
                                ESRI.ArcGIS.Display.IColor backColor = new ESRI.ArcGIS.Display.RgbColorClass();
                                backColor.RGB = ((IScreenDisplay2)activeView.ScreenDisplay).BackgroundRGB;
                                ((IExportImage)tiffOut).BackgroundColor = backColor;

                            }
                        }
                        // The calls must run in this order: StartExporting opens the file and
                        // returns the device handle, Output draws into it, FinishExporting
                        // completes the file and Cleanup releases the exporter's resources.
                        handle = ((ESRI.ArcGIS.Output.IExport)tiffOut).StartExporting();
                        // Draws the map area tileEnv into boundRect at the exporter's dpi; the
                        // handle is narrowed from long to int as Output takes it, and the final
                        // null passes no cancel tracker.
                        activeView.Output((int)handle, (short)((IExport)tiffOut).Resolution, ref boundRect, tileEnv,
                                          null);

                        ((IExport)tiffOut).FinishExporting();

                        ((IExport)tiffOut).Cleanup();
                    }
                }
                // Shown once, after every tile has been written.
                MessageBox.Show("Der aktuelle View wurde erfolgreich geteilt und ins TIF-Format eportiert.");
            }
            catch (Exception ex)
            {
                // The stack trace becomes the message body and the exception message the caption.
                MessageBox.Show(ex.StackTrace, ex.Message, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Returns false as soon as fileName contains any character from
        /// Path.GetInvalidFileNameChars; that set includes the path separators, so the prefix
        /// cannot reach into a subfolder.
        /// </summary>
        private bool ValidFileName(string fileName)
        {
            foreach (char c in Path.GetInvalidFileNameChars())
            {
                // invalid char found in file name?
                if (fileName.Contains(c))
                {
                    // is invalid file name
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Keeps the combo box and rasterConfig.srcDirs in step: a new folder is added to both and
        /// selected, a known one is only selected. The list is written back when the form closes.
        /// </summary>
        private void button1_Click(object sender, System.EventArgs e)
        {
            folderBrowserDialog1.Description = "Wählen Sie hier bitte das Verzeichnis aus, in dem die TIFF-Dateien " +
                                               "abgelegt werden sollen.";
            if (folderBrowserDialog1.ShowDialog() == DialogResult.OK)
            {
                // A new folder is appended to the combo box and to srcDirs, and the index Add
                // returns is selected right away.
                if (!rasterConfig.srcDirs.Contains(folderBrowserDialog1.SelectedPath))
                {
                    int index = cboSrcDirs.Items.Add(folderBrowserDialog1.SelectedPath);
                    rasterConfig.srcDirs.Add(folderBrowserDialog1.SelectedPath);
                    cboSrcDirs.SelectedIndex = index;
                }
                else
                {
                    // A known folder is found again by comparing each combo entry as a string; if
                    // none matches, the selection stays as it was.
                    for (int i = 0; i < cboSrcDirs.Items.Count; i++)
                    {
                        if ((cboSrcDirs.Items[i] as string) == folderBrowserDialog1.SelectedPath)
                        {
                            cboSrcDirs.SelectedIndex = i;
                            break;
                        }
                    }
                }
            }
        }

        private void btnBeenden_Click(object sender, System.EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Runs for the Beenden button and for closing the window alike, so folders added in
        /// button1_Click are saved either way, even when no tile was exported.
        /// </summary>
        private void FrmKacheln_FormClosing(object sender, FormClosingEventArgs e)
        {
            DockableWindow1Command.config.WriteRasterConfig();
        }

        /// <summary>
        /// Same input checks and grid as btnLaden_Click, but nothing is written: each tile gets a
        /// prepared TiffExporter, stored in the Tag of a list row with row, column, the tile's map
        /// corners and its screen pixel rectangle. The list is not cleared, so each click appends
        /// another full set of rows.
        /// </summary>
        private void btnDebug_Click(object sender, System.EventArgs e)
        {
            int iZeilen = 0, iSpalten = 0, iAufloesung = 0;
            string sPathFile = string.Empty, sFileGroupName = string.Empty;

            if (int.TryParse(tbAnzX.Text, out iSpalten) == false ||
                int.TryParse(tbAnzY.Text, out iZeilen) == false)
            {
                System.Windows.Forms.MessageBox.Show("Bitte geben Sie eine gültige Anzahl für die Kacheln ein",
                                                     Text,
                                                     System.Windows.Forms.MessageBoxButtons.OK,
                                                     System.Windows.Forms.MessageBoxIcon.Question);
                return;
            }

            if (int.TryParse(tbAufloesung.Text, out iAufloesung) == false)
            {
                System.Windows.Forms.MessageBox.Show("Bitte geben Sie eine gültige Auflösung für die Ausgabe im Tiff-Format ein!",
                                                     Text,
                                                     System.Windows.Forms.MessageBoxButtons.OK,
                                                     System.Windows.Forms.MessageBoxIcon.Question);
                return;
            }

            if (cboSrcDirs.SelectedItem != null)
            {
                sPathFile = cboSrcDirs.SelectedItem.ToString();
            }
            if (!Directory.Exists(sPathFile))
            {
                System.Windows.Forms.MessageBox.Show("Bitte wählen Sie zuerst ein gültiges Verzeichnis aus.", Text,
                                                    System.Windows.Forms.MessageBoxButtons.OK,
                                                    System.Windows.Forms.MessageBoxIcon.Question);
                return;
            }
            sPathFile += Path.AltDirectorySeparatorChar;

            sFileGroupName = tbFileNames.Text.Trim();
            if (sFileGroupName.Length > 0)
            {
                if (ValidFileName(tbFileNames.Text) == false)
                {
                    System.Windows.Forms.MessageBox.Show("Der Bildgruppenname enthält ungültige Zeichen.", Text,
                                                        System.Windows.Forms.MessageBoxButtons.OK,
                                                        System.Windows.Forms.MessageBoxIcon.Question);
                    return;
                }
            }
            else
            {
                sFileGroupName = "";
            }

            try
            {
                IActiveView activeView = ArcGISFunc.mxDocument.ActiveView;

                IEnvelope boundEnv;
                IEnvelope tileEnv;
                tagRECT boundRect;

                double L0, T0, L1, R1, T1, B1;
                double dx, dy;

                L0 = activeView.FullExtent.UpperLeft.X;
                T0 = activeView.FullExtent.UpperLeft.Y;
                dx = activeView.FullExtent.Width / iSpalten;
                dy = activeView.FullExtent.Height / iZeilen;

                TiffExporter tiffOut;


                for (int i = 1; i <= iZeilen; i++)
                {
                    for (int j = 1; j <= iSpalten; j++)
                    {
                        L1 = L0 + (j - 1) * dx;
                        R1 = L0 + j * dx;
                        T1 = T0 - (i - 1) * dy;
                        B1 = T0 - i * dy;

                        // Each tile's exporter keeps its own envelopes.
                        tileEnv = new EnvelopeClass();
                        boundEnv = new EnvelopeClass();
                        tileEnv.PutCoords(L1, T1, R1, B1);
                        activeView.Extent = tileEnv;
                        activeView.Refresh();

                        int minX, minY, maxX, maxY;
                        activeView.ScreenDisplay.DisplayTransformation.FromMapPoint(tileEnv.Envelope.UpperLeft, out minX,
                                                                                    out minY);
                        activeView.ScreenDisplay.DisplayTransformation.FromMapPoint(tileEnv.Envelope.LowerRight,
                                                                                    out maxX, out maxY);

                        // Unlike btnLaden_Click, there is no UpdateWindow after Refresh, and the
                        // rectangle keeps the tile's screen pixel positions as read, not moved to
                        // 0,0 or scaled to the output dpi.
                        boundRect.bottom = maxY;
                        boundRect.left = minX;
                        boundRect.top = minY;
                        boundRect.right = maxX;

                        boundEnv.PutCoords(boundRect.left, boundRect.top, boundRect.right, boundRect.bottom);

                        // The exporter gets its dpi, pixel bounds, file name and world-file extent
                        // now; btnExportTiff_Click later reads its MapExtent and Resolution back
                        // and exports with these settings.
                        tiffOut = new ESRI.ArcGIS.Output.TiffExporterClass();
                        ((IExporter)tiffOut).Resolution = (short)iAufloesung;

                        ((IExporter)tiffOut).PixelBounds = boundEnv;
                        ((IExporter)tiffOut).ExportFileName = sPathFile + sFileGroupName + i.ToString() + "_" +
                                                 j.ToString() + "." +
                                                 ((IExporter)tiffOut).Filter.Split('.')[1].Split('|')[0].Split(')')[0];
                        ((IWorldFileSettings)tiffOut).MapExtent = tileEnv;
                        ((IWorldFileSettings)tiffOut).OutputWorldFile = true;

                        if (tiffOut != null)
                            ((IExporter)tiffOut).ClipToGraphicExtent = false;

                        // Column order matches the ten headers: row, column, the map corners UL-X,
                        // UL-Y, LR-X, LR-Y, then the screen rectangle left, top, right, bottom.
                        ListViewItem lvi = new ListViewItem(new string[] {i.ToString(), j.ToString(), tileEnv.UpperLeft.X.ToString(),
						 tileEnv.UpperLeft.Y.ToString(), tileEnv.LowerRight.X.ToString(), tileEnv.LowerRight.Y.ToString(), boundRect.left.ToString(),
						 boundRect.top.ToString(), boundRect.right.ToString(), boundRect.bottom.ToString()});
                        // The Tag is the only place the exporter is kept; btnZoom_Click and
                        // btnExportTiff_Click take it back from the selected row.
                        lvi.Tag = tiffOut;
                        listView1.Items.Add(lvi);

                    }
                }
                // The panel lies over the Speicherort group box, so BringToFront puts it and the
                // list on top.
                btnZoom.Visible = true;
                btnExportTiff.Visible = true;

                pnlDebug.Visible = true;
                pnlDebug.BringToFront();
                listView1.BringToFront();
                listView1.Visible = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.StackTrace, ex.Message, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// MultiSelect is off, so at most one row is selected; with none nothing happens. The view
        /// zooms to the tile extent stored as the exporter's world-file extent.
        /// </summary>
        private void btnZoom_Click(object sender, System.EventArgs e)
        {
            try
            {
                if (listView1.SelectedItems.Count > 0)
                {
                    TiffExporter tiffOut = listView1.SelectedItems[0].Tag as TiffExporter;
                    IActiveView activeView = ArcGISFunc.mxDocument.ActiveView;
                    activeView.Extent = ((IWorldFileSettings)tiffOut).MapExtent;
                    activeView.Refresh();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.StackTrace, ex.Message, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Exports the selected row's prepared exporter. Its pixel size is measured through the
        /// current display transformation, so it depends on how the view is zoomed at that moment,
        /// for instance after btnZoom_Click.
        /// </summary>
        private void btnExportTiff_Click(object sender, System.EventArgs e)
        {
            try
            {
                if (listView1.SelectedItems.Count > 0)
                {
                    IActiveView activeView = ArcGISFunc.mxDocument.ActiveView;

                    double screenResolution = activeView.ScreenDisplay.DisplayTransformation.Resolution;

                    tagRECT boundRect;

                    TiffExporter tiffOut;
                    tiffOut = listView1.SelectedItems[0].Tag as TiffExporter;
                    IEnvelope boundEnv = ((IWorldFileSettings)tiffOut).MapExtent;

                    int minX, minY, maxX, maxY;
                    activeView.ScreenDisplay.DisplayTransformation.FromMapPoint(boundEnv.Envelope.UpperLeft, out minX,
                                                                                out minY);
                    activeView.ScreenDisplay.DisplayTransformation.FromMapPoint(boundEnv.Envelope.LowerRight,
                                                                                out maxX, out maxY);

                    // Scales by 300 over the screen dpi, independent of tbAufloesung: a tile 400
                    // pixels wide on a 96 dpi screen gives 400 * 300 / 96 = 1250 pixels.
                    boundRect.bottom = (int)(Math.Truncate((maxY - minY) * (300 / screenResolution)));
                    boundRect.left = 0;
                    boundRect.top = 0;
                    boundRect.right = (int)(Math.Truncate((maxX - minX) * (300 / screenResolution)));

                    // Same start, draw, finish and clean-up order as in btnLaden_Click; Output
                    // here uses the dpi stored in the exporter, the value entered when the debug
                    // list was built, and the clean-up goes through IOutputCleanup.
                    long handle = ((ESRI.ArcGIS.Output.IExporter)tiffOut).StartExporting();
                    activeView.Output((int)handle, ((IExporter)tiffOut).Resolution, ref boundRect, boundEnv, null);

                    ((IExporter)tiffOut).FinishExporting();
                    ((IOutputCleanup)tiffOut).Cleanup();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.StackTrace, ex.Message, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Only a call through Dispose() releases the designer's components; the finalizer path
            // skips them.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Vom Windows Form-Designer generierter Code

        /// <summary>
        /// Erforderliche Methode für die Designerunterstützung. 
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmKacheln));
            this.label2 = new System.Windows.Forms.Label();
            this.tbAnzX = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.tbAnzY = new System.Windows.Forms.TextBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.tbAufloesung = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.btnLaden = new System.Windows.Forms.Button();
            this.btnBeenden = new System.Windows.Forms.Button();
            this.gpSpeicherort = new System.Windows.Forms.GroupBox();
            this.tbFileNames = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.cboSrcDirs = new System.Windows.Forms.ComboBox();
            this.button1 = new System.Windows.Forms.Button();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.label4 = new System.Windows.Forms.Label();
            this.folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
            this.btnDebug = new System.Windows.Forms.Button();
            this.pnlDebug = new System.Windows.Forms.Panel();
            this.listView1 = new System.Windows.Forms.ListView();
            this.columnHeader1 = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.columnHeader2 = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.columnHeader3 = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.columnHeader4 = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.columnHeader5 = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.columnHeader6 = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.btnZoom = new System.Windows.Forms.Button();
            this.btnExportTiff = new System.Windows.Forms.Button();
            this.columnHeader7 = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.columnHeader8 = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.columnHeader9 = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.columnHeader10 = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.gpSpeicherort.SuspendLayout();
            this.pnlDebug.SuspendLayout();
            this.SuspendLayout();
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(6, 30);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(110, 13);
            this.label2.TabIndex = 1;
            this.label2.Text = "in X-Richtung (Breite):";
            // 
            // tbAnzX
            // 
            this.tbAnzX.Location = new System.Drawing.Point(130, 27);
            this.tbAnzX.Name = "tbAnzX";
            this.tbAnzX.Size = new System.Drawing.Size(41, 20);
            this.tbAnzX.TabIndex = 1;
            this.tbAnzX.Text = "2";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(6, 57);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(109, 13);
            this.label3.TabIndex = 3;
            this.label3.Text = "in Y-Richtung (Höhe):";
            // 
            // tbAnzY
            // 
            this.tbAnzY.Location = new System.Drawing.Point(130, 54);
            this.tbAnzY.Name = "tbAnzY";
            this.tbAnzY.Size = new System.Drawing.Size(41, 20);
            this.tbAnzY.TabIndex = 2;
            this.tbAnzY.Text = "2";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.tbAnzY);
            this.groupBox1.Controls.Add(this.tbAnzX);
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.Location = new System.Drawing.Point(12, 12);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(187, 85);
            this.groupBox1.TabIndex = 5;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Anzahl der Kacheln";
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.tbAufloesung);
            this.groupBox2.Controls.Add(this.label1);
            this.groupBox2.Location = new System.Drawing.Point(206, 13);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(171, 84);
            this.groupBox2.TabIndex = 6;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Ausgabeparameter Tiff";
            // 
            // tbAufloesung
            // 
            this.tbAufloesung.Location = new System.Drawing.Point(91, 26);
            this.tbAufloesung.Name = "tbAufloesung";
            this.tbAufloesung.Size = new System.Drawing.Size(63, 20);
            this.tbAufloesung.TabIndex = 3;
            this.tbAufloesung.Text = "300";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(7, 29);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(77, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Auflösung (dpi)";
            // 
            // btnLaden
            // 
            this.btnLaden.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnLaden.Location = new System.Drawing.Point(302, 214);
            this.btnLaden.Name = "btnLaden";
            this.btnLaden.Size = new System.Drawing.Size(75, 23);
            this.btnLaden.TabIndex = 7;
            this.btnLaden.Text = "Start";
            this.btnLaden.UseVisualStyleBackColor = true;
            this.btnLaden.Click += new System.EventHandler(this.btnLaden_Click);
            // 
            // btnBeenden
            // 
            this.btnBeenden.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnBeenden.Location = new System.Drawing.Point(383, 214);
            this.btnBeenden.Name = "btnBeenden";
            this.btnBeenden.Size = new System.Drawing.Size(75, 23);
            this.btnBeenden.TabIndex = 8;
            this.btnBeenden.Text = "Beenden";
            this.btnBeenden.UseVisualStyleBackColor = true;
            this.btnBeenden.Click += new System.EventHandler(this.btnBeenden_Click);
            // 
            // gpSpeicherort
            // 
            this.gpSpeicherort.Controls.Add(this.tbFileNames);
            this.gpSpeicherort.Controls.Add(this.label5);
            this.gpSpeicherort.Controls.Add(this.cboSrcDirs);
            this.gpSpeicherort.Controls.Add(this.button1);
            this.gpSpeicherort.Controls.Add(this.label4);
            this.gpSpeicherort.Location = new System.Drawing.Point(13, 104);
            this.gpSpeicherort.Name = "gpSpeicherort";
            this.gpSpeicherort.Size = new System.Drawing.Size(424, 100);
            this.gpSpeicherort.TabIndex = 10;
            this.gpSpeicherort.TabStop = false;
            this.gpSpeicherort.Text = "Speicherort";
            // 
            // tbFileNames
            // 
            this.tbFileNames.Location = new System.Drawing.Point(299, 72);
            this.tbFileNames.Name = "tbFileNames";
            this.tbFileNames.Size = new System.Drawing.Size(119, 20);
            this.tbFileNames.TabIndex = 6;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(9, 73);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(283, 13);
            this.label5.TabIndex = 12;
            this.label5.Text = "Geben Sie einen Namen für die Bildergruppe ein (optional):";
            // 
            // cboSrcDirs
            // 
            this.cboSrcDirs.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.cboSrcDirs.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboSrcDirs.FormattingEnabled = true;
            this.cboSrcDirs.Location = new System.Drawing.Point(48, 44);
            this.cboSrcDirs.Name = "cboSrcDirs";
            this.cboSrcDirs.Size = new System.Drawing.Size(370, 21);
            this.cboSrcDirs.TabIndex = 5;
            // 
            // button1
            // 
            this.button1.ImageIndex = 0;
            this.button1.ImageList = this.imageList1;
            this.button1.Location = new System.Drawing.Point(9, 43);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(23, 23);
            this.button1.TabIndex = 4;
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "Forward.gif");
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(6, 26);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(326, 13);
            this.label4.TabIndex = 9;
            this.label4.Text = "In welchem Verzeichnis sollen die neuen Dateien abgelegt werden?";
            // 
            // btnDebug
            // 
            this.btnDebug.Location = new System.Drawing.Point(398, 26);
            this.btnDebug.Name = "btnDebug";
            this.btnDebug.Size = new System.Drawing.Size(60, 23);
            this.btnDebug.TabIndex = 11;
            this.btnDebug.Text = "Debug";
            this.btnDebug.UseVisualStyleBackColor = true;
            this.btnDebug.Click += new System.EventHandler(this.btnDebug_Click);
            // 
            // pnlDebug
            // 
            this.pnlDebug.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlDebug.Controls.Add(this.listView1);
            this.pnlDebug.Location = new System.Drawing.Point(13, 109);
            this.pnlDebug.Name = "pnlDebug";
            this.pnlDebug.Size = new System.Drawing.Size(445, 127);
            this.pnlDebug.TabIndex = 12;
            // 
            // listView1
            // 
            this.listView1.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2,
            this.columnHeader3,
            this.columnHeader4,
            this.columnHeader5,
            this.columnHeader6,
            this.columnHeader7,
            this.columnHeader8,
            this.columnHeader9,
            this.columnHeader10});
            this.listView1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listView1.FullRowSelect = true;
            this.listView1.GridLines = true;
            this.listView1.LargeImageList = this.imageList1;
            this.listView1.Location = new System.Drawing.Point(0, 0);
            this.listView1.MultiSelect = false;
            this.listView1.Name = "listView1";
            this.listView1.Size = new System.Drawing.Size(445, 127);
            this.listView1.SmallImageList = this.imageList1;
            this.listView1.TabIndex = 0;
            this.listView1.UseCompatibleStateImageBehavior = false;
            this.listView1.View = System.Windows.Forms.View.Details;
            this.listView1.Visible = false;
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "Zeile";
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "Spalte";
            // 
            // columnHeader3
            // 
            this.columnHeader3.Text = "UL-X";
            // 
            // columnHeader4
            // 
            this.columnHeader4.Text = "UL-Y";
            // 
            // columnHeader5
            // 
            this.columnHeader5.Text = "LR-X";
            // 
            // columnHeader6
            // 
            this.columnHeader6.Text = "LR-Y";
            // 
            // btnZoom
            // 
            this.btnZoom.Location = new System.Drawing.Point(398, 56);
            this.btnZoom.Name = "btnZoom";
            this.btnZoom.Size = new System.Drawing.Size(60, 23);
            this.btnZoom.TabIndex = 13;
            this.btnZoom.Text = "ZoomTo";
            this.btnZoom.UseVisualStyleBackColor = true;
            this.btnZoom.Click += new System.EventHandler(this.btnZoom_Click);
            // 
            // btnExportTiff
            // 
            this.btnExportTiff.Location = new System.Drawing.Point(398, 85);
            this.btnExportTiff.Name = "btnExportTiff";
            this.btnExportTiff.Size = new System.Drawing.Size(60, 23);
            this.btnExportTiff.TabIndex = 14;
            this.btnExportTiff.Text = "ExportTiff";
            this.btnExportTiff.UseVisualStyleBackColor = true;
            this.btnExportTiff.Click += new System.EventHandler(this.btnExportTiff_Click);
            // 
            // columnHeader7
            // 
            this.columnHeader7.Text = "left";
            // 
            // columnHeader8
            // 
            this.columnHeader8.Text = "top";
            // 
            // columnHeader9
            // 
            this.columnHeader9.Text = "right";
            // 
            // columnHeader10
            // 
            this.columnHeader10.Text = "bottom";
            // 
            // FrmKacheln
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(464, 249);
            this.Controls.Add(this.pnlDebug);
            this.Controls.Add(this.btnExportTiff);
            this.Controls.Add(this.btnZoom);
            this.Controls.Add(this.btnDebug);
            this.Controls.Add(this.btnLaden);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.gpSpeicherort);
            this.Controls.Add(this.btnBeenden);
            this.MinimumSize = new System.Drawing.Size(480, 200);
            this.Name = "FrmKacheln";
            this.ShowIcon = false;
            this.Text = "Aktiven View kacheln und nach Tiff exportieren";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FrmKacheln_FormClosing);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.gpSpeicherort.ResumeLayout(false);
            this.gpSpeicherort.PerformLayout();
            this.pnlDebug.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
