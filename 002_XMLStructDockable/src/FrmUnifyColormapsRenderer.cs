using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.DataSourcesRaster;

namespace XMLStructDockable
{
	/// <summary>
	/// Builds one palette of at most 256 colours from the first band of every raster in the
	/// selected catalog. Writes "_cpy" copies whose pixels index that palette.
	/// </summary>
	public class FrmUnifyColormapsRenderer : Form
	{
		#region ClassCode
		public FrmUnifyColormapsRenderer()
		{
			InitializeComponent();
			listBox1.Items.Add("Wählen Sie den Katalog aus, der die Raster mit den zu vereinheitlichenden Colormaps enthält und drücken Sie dann auf Start.");
		}

		/// <summary>
		/// Aussenfarben einer ColorMap in Farbwerte umrechnen --> viel schneller sonst für die Konvertierung wiederholt ausgeführt, wird ständig RGB berechnet
		/// </summary>
		/// <param name="NewCols"></param>
		private static void GenerateRGBs4NewColorMap(List<int> NewCols)
		{
			// Channel lists share indices with NewCols. The closest-colour cache is emptied
			// because its entries refer to the palette these lists describe.
			lReds = new List<int>();
			lGreens = new List<int>();
			lBlues = new List<int>();

			foreach (int rgb in NewCols)
			{
				IRgbColor rgbColor = new RgbColorClass();
				rgbColor.RGB = rgb;

				lReds.Add(rgbColor.Red);
				lGreens.Add(rgbColor.Green);
				lBlues.Add(rgbColor.Blue);
			}
			dictClosestColors = new Dictionary<int, int>(); // alle RGB speichern, auch die die sich aus der Konvertierung alter Farben auf die bestehende neue ergeben
		}

		/// <summary>
		/// Abstand zwischen Farben, um schnell die ähnlichste Farbe auzusuchen; die in der ColorMap hinzugefügte Farbe muss bekannt sein
		/// (wird in GenerateRGBs4NewColorMap() gemacht)
		/// </summary>
		/// <param name="NewCols"></param>
		/// <param name="colValVorher"></param>
		/// <returns></returns>
		private int FindClosestColIdx(List<int> NewCols, int colValVorher)
		{
			try
			{
				// finde den Index der Farbe, wenn vorhanden
				if (NewCols.Contains(colValVorher))
				{
					return NewCols.IndexOf(colValVorher);
				}
				// The channel lists only exist once a palette has reached 256 colours. Until then,
				// a colour with no exact match maps to index 0.
				if (lReds == null || lGreens == null || lBlues == null || dictClosestColors == null)
				{
					return 0;
				}

				// gab die Farbe schon einmal; eine weitere Berechnung ist wegen des Suchraums kaum noch möglich; außerdem wird immer die selbe
				// Farbe in die neue umgerechnet, der problematische Fall "Farbe teilt sich Ergebnisfarbe" ist also ausgeschlossen
				if (dictClosestColors.ContainsKey(colValVorher))
				{
					return dictClosestColors[colValVorher];
				}

				// alle Farben in RGB einzeln, damit Berechnung schneller geht
				IRgbColor c = new RgbColorClass();
				c.RGB = colValVorher;

				List<double> distRes = new List<double>();

				// finde den Farbindex der ähnlichsten Farbe in der Suchmenge 
				// Fomel von: http://www.compuphase.com/cmetric.htm
				for (int i = 0; i < NewCols.Count; i++)
				{
					// Weighted distance: each channel difference is scaled, then squared. Palette
					// (250,10,0) against old (255,0,0) gives (5*0.3)^2 + (10*0.59)^2 + 0 = 2.25 +
					// 34.81 = 37.06.
					distRes.Add(Math.Pow((lReds[i] - c.Red) * 0.3, 2) + Math.Pow((lGreens[i] - c.Green) * 0.59, 2) + Math.Pow((lBlues[i] - c.Blue) * 0.11, 2));
				}
				// On a tie, the lowest palette index wins.
				int indexOfClosestColor = distRes.IndexOf(distRes.Min());
				dictClosestColors.Add(colValVorher, indexOfClosestColor); // diesen RGB merken
				return indexOfClosestColor;
			}
			catch (Exception e)
			{
				MessageBox.Show(e.StackTrace, e.Message);
			}
			return 0;
		}

		private void AddNewColor(List<int> NewCols, int col)
		{
			try
			{
				// Pixel values are bytes, so the palette holds at most 256 colours. Later colours
				// are dropped and mapped to their nearest match instead.
				if (NewCols.Count < 256)
				{
					NewCols.Add(col);
					// The channels are split exactly once, when the 256th colour arrives.
					if (NewCols.Count == 256)
					{
						GenerateRGBs4NewColorMap(NewCols); //wenn die ColorMap voll ist die RGBs generieren
					}
				}
			}
			catch (Exception e)
			{
				MessageBox.Show(e.StackTrace, e.Message);
			}
		}
		#endregion ClassCode

		#region ButtonClicks

		/// <summary>
		/// kopiert alle Raster des Katalogs und wendet auf die Kopien die neue ColorMap an
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void btnErzeugen_Click(object sender, EventArgs e)
		{
			IMxDocument pMxDocument = ArcGISFunc.mxDocument;

			if (pMxDocument.SelectedLayer == null || !(pMxDocument.SelectedLayer is IRasterCatalogLayer))
			{
				MessageBox.Show("Bitte wählen Sie im Inhaltsverzeichnis erst einen Rasterdatenkatalog-Layer aus.", "Rasterdatenmanager", MessageBoxButtons.OK, MessageBoxIcon.Information);
				return;
			}
			try
			{
				// No second run while this one lets the form handle its events (DoEvents).
				btnErzeugen.Enabled = false;
				listBox1.Items.Add("Erzeuge neue Colormap...");
				IRasterColormap3 rasterColorMap = new RasterColormapClass();
				List<int> lRGBIndexedList = new List<int>();

				IRasterCatalogTable rct = ((IRasterCatalogLayer)(pMxDocument.SelectedLayer)).CatalogTable;
				List<IRasterLayer> rasterLayers = new List<IRasterLayer>();

				#region Colormaps auslesen und eine wie angefordert (256 Farben) zusammenstellen
				// Rasters that fail to open are skipped. Only rasters whose renderer implements
				// IRasterRendererClassInfo and that have a colormap contribute colours and get
				// copied. Palette indices follow the order in which colours first appear across
				// the catalog.
				for (int i = 0; i < rct.Size; i++)
				{
					IRasterDataset rDatTemp = null;

					try { rDatTemp = rct.get_RasterDataset(i); }
					catch (Exception) { continue; }

					IRasterLayer rLayer = new RasterLayerClass();
					rLayer.CreateFromDataset(rDatTemp);

					if (rLayer.Renderer != null && rLayer.Renderer is IRasterRendererClassInfo && ((IRasterBandCollection)rLayer.Raster).Item(0).Colormap != null)
					{

						IRasterBandCollection rbcol = (IRasterBandCollection)rLayer.Raster;
						foreach (int col in rbcol.Item(0).Colormap.Colors as Array)
						{
							// ist die Farbe schon drin?
							bool bExistent = false;
							foreach (int colorTest in lRGBIndexedList)
							{
								if (col == colorTest)
								{
									bExistent = true;
									break;
								}
							}
							if (!bExistent)
							{
								AddNewColor(lRGBIndexedList, col);
							}
						}
						rasterLayers.Add(rLayer);
					}
				}
				//sollte so viele Farben haben wie das Raster Indexe haben kann (256; 0-255)

				if (lRGBIndexedList.Count <= 0)
				{
					listBox1.Items.Add("Es wurden keine Colormaps verwendet.");
					return;
				}
				rasterColorMap.Colors = lRGBIndexedList.ToArray();
				#endregion Colormaps auslesen und eine wie angefordert (256 Farben) zusammenstellen

				foreach (IRasterLayer rLayer in rasterLayers)
				{
					IRasterBand rb = ((IRasterBandCollection)rLayer.Raster).Item(0);
					IRasterColormap rasterColorMapOld = rb.Colormap;

					listBox1.Items.Add("Bearbeite Datei " + rb.RasterDataset.CompleteName + " ...");
					// The work runs on the UI thread, so this lets the list box repaint between
					// files.
					Application.DoEvents();

					String fileExt = Path.GetExtension(rb.RasterDataset.CompleteName);  // das Datasetformat steht hinten (*.jp2, *.tiff, *.img, ...) 
					// Example: "C:\d\a.tif" becomes "C:\d\a_cpy.tif". An existing copy is
					// overwritten.
					string newName = Path.GetDirectoryName(rb.RasterDataset.CompleteName) + "\\" + Path.GetFileNameWithoutExtension(rb.RasterDataset.CompleteName) + "_cpy" + fileExt;
					File.Copy(rb.RasterDataset.CompleteName, newName, true);
					// The world file is copied too, so the copy keeps the original's georeference.
					if (File.Exists(Path.ChangeExtension(rb.RasterDataset.CompleteName, ".tfw")))
					{
						File.Copy(Path.ChangeExtension(rb.RasterDataset.CompleteName, ".tfw"), Path.ChangeExtension(newName, ".tfw"), true);
					}

					IRasterDataset newRasterDataset = FrmLoadRasters.OpenRasterFileAsGeoDatset(Path.GetDirectoryName(newName), Path.GetFileName(newName));

					// If the copy cannot be opened, it stays an unchanged copy of the original.
					if (newRasterDataset != null)
					{
						(newRasterDataset as IRasterDatasetEdit).AlterColormap((IRasterColormap)rasterColorMap);

						IRawBlocks rawBlocksOrig = (IRawBlocks)rb;

						//get the raster props
						IRasterInfo pRas = rawBlocksOrig.RasterInfo;

						IPixelBlock3 pxBlock = (IPixelBlock3)rawBlocksOrig.CreatePixelBlock();

						//get number of blocks (dataset origin is up left)
						int blockCountX0 = (int)Math.Floor((pRas.Extent.Envelope.XMin - pRas.Origin.X) / ((pRas.BlockWidth) * pRas.CellSize.X));
						int blockCountX1 = (int)Math.Ceiling((pRas.Extent.Envelope.XMax - pRas.Origin.X) / ((pRas.BlockWidth) * pRas.CellSize.X));
						int blockCountY0 = (int)Math.Floor((pRas.Origin.Y - pRas.Extent.Envelope.YMax) / ((pRas.BlockHeight) * pRas.CellSize.Y));
						int blockCountY1 = (int)Math.Ceiling((pRas.Origin.Y - pRas.Extent.Envelope.YMin) / ((pRas.BlockHeight) * pRas.CellSize.Y));

						for (int iBlockY = blockCountY0; iBlockY < blockCountY1; iBlockY++) //row  
						{
							for (int iBlockX = blockCountX0; iBlockX < blockCountX1; iBlockX++)	//column  
							{
								rawBlocksOrig.ReadBlock(iBlockX, iBlockY, 0, (IPixelBlock)pxBlock); //0 ist hier die wahre raster band Nr  

								// Band 0's pixels, indexed [x, y].
								System.Array pPixelsNeu = (System.Array)pxBlock.get_SafeArray(0);

								for (int iWidth = 0; iWidth < pxBlock.Width; iWidth++)
								{
									for (int iHeight = 0; iHeight < pxBlock.Height; iHeight++)
									{
										// A pixel value is an index into the old colormap. Its
										// colour is looked up there, then replaced by the nearest
										// index in the new palette. A value outside the byte range
										// throws and ends the whole run via the outer catch.
										byte bWert = Convert.ToByte(pPixelsNeu.GetValue(iWidth, iHeight));
										int iColVal = ((int[])rasterColorMapOld.Colors)[bWert];
										int iIdxNew = FindClosestColIdx(lRGBIndexedList, iColVal);
										pPixelsNeu.SetValue(Convert.ToByte(iIdxNew), iWidth, iHeight);
									}
								}
								pxBlock.set_SafeArray(0, pPixelsNeu);

								//write modified pixelblock
								RasterLayer tmpLayer = new RasterLayerClass();//new raster layer for the new dataset
								(tmpLayer as IRasterLayer).CreateFromDataset(newRasterDataset);
								// Writes go to band 0 of the copy, at the same block position that
								// was read.
								IRawBlocks ConvBlocksNew = (IRawBlocks)((IRasterBandCollection)((IRasterLayer)(tmpLayer)).Raster).Item(0);// Band Nr

								try
								{
									// A failed write is logged and the loop continues. That block
									// keeps the copied original values.
									ConvBlocksNew.WriteBlock(iBlockX, iBlockY, 0, (IPixelBlock)pxBlock);//Band Nr
								}
								catch (Exception)
								{
									listBox1.Items.Add("Fehler beim Schreiben des Pixelblocks in Zeile " + iBlockY + "(" + blockCountY1 + ")" + "und Spalte " + iBlockX + "(" + blockCountX1 + ")");
									listBox1.Items.Add("Setze Bearbeitung fort ...");
									Application.DoEvents();
								}
							}
						}
					}
					listBox1.Items.Add("Datei fertiggestellt: " + newName);
					Application.DoEvents();
				}
				listBox1.Items.Add("Bearbeitung erfolgreich abgeschlossen.");
				listBox1.Items.Add("Hinweis:");
				// The copies can be loaded with the "*_cpy.*" filter in the raster loading form.
				listBox1.Items.Add("Um einen neuen Katalog aus den vereinheitlichten Rastern zu erzeugen, nutzen Sie beim Laden den Filter \"*_cpy.*\"");
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.StackTrace, ex.Message);
			}
			finally
			{
				btnErzeugen.Enabled = true;
			}
		}

		private void btnBeenden_Click(object sender, EventArgs e)
		{
			Close();
		}
		#endregion ButtonClicks

		#region FormCode
		static List<int> lReds; // RGBs werden für die neu hinzugefügte ColorMap gebraucht
		static List<int> lGreens;
		static List<int> lBlues;
		/// <summary>
		/// Maps an old RGB value to the new palette index chosen for it. It is only valid for the
		/// palette the channel lists were built from.
		/// </summary>
		static Dictionary<int, int> dictClosestColors; // nach jedem Index nachzuschlagen, welcher Index der alten Farbe zugewiesen wurde (alle anhand RGBs der aktuell verwendeten ColorMap berechnet)
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ListBox listBox1;
		private System.Windows.Forms.Button btnErzeugen;
		private System.Windows.Forms.Button btnBeenden;

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		#endregion FormCode

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.listBox1 = new System.Windows.Forms.ListBox();
			this.btnErzeugen = new System.Windows.Forms.Button();
			this.btnBeenden = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// listBox1
			// 
			this.listBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.listBox1.FormattingEnabled = true;
			this.listBox1.Location = new System.Drawing.Point(0, 0);
			this.listBox1.Name = "listBox1";
			this.listBox1.Size = new System.Drawing.Size(556, 407);
			this.listBox1.TabIndex = 0;
			// 
			// btnErzeugen
			// 
			this.btnErzeugen.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnErzeugen.Location = new System.Drawing.Point(387, 420);
			this.btnErzeugen.Name = "btnErzeugen";
			this.btnErzeugen.Size = new System.Drawing.Size(76, 23);
			this.btnErzeugen.TabIndex = 13;
			this.btnErzeugen.Text = "Start";
			this.btnErzeugen.UseVisualStyleBackColor = true;
			this.btnErzeugen.Click += new System.EventHandler(this.btnErzeugen_Click);
			// 
			// btnBeenden
			// 
			this.btnBeenden.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnBeenden.Location = new System.Drawing.Point(468, 420);
			this.btnBeenden.Name = "btnBeenden";
			this.btnBeenden.Size = new System.Drawing.Size(76, 23);
			this.btnBeenden.TabIndex = 12;
			this.btnBeenden.Text = "Beenden";
			this.btnBeenden.UseVisualStyleBackColor = true;
			this.btnBeenden.Click += new System.EventHandler(this.btnBeenden_Click);
			// 
			// FrmUnifyColormapsRenderer
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(556, 451);
			this.Controls.Add(this.btnErzeugen);
			this.Controls.Add(this.btnBeenden);
			this.Controls.Add(this.listBox1);
			this.Name = "FrmUnifyColormapsRenderer";
			this.ShowIcon = false;
			this.Text = "Vereinheitlichen der Rasterdateien";
			this.ResumeLayout(false);
		}
		#endregion Windows Form Designer generated code
	}
}
