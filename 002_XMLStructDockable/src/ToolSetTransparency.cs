using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using ESRI.ArcGIS.ADF.CATIDs;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.ADF.BaseClasses;
using ESRI.ArcGIS.Controls;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Location;
using ESRI.ArcGIS.SystemUI;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.Output;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.DataSourcesRaster;
using ESRI.ArcGIS.Catalog;
using System.Runtime.Serialization.Formatters.Binary;
using System.Linq;
using System.ServiceProcess;
using System.Diagnostics;
using System.ComponentModel;
using System.Configuration.Install;
using System.IO.Compression;
using System.Diagnostics.Eventing.Reader;
using Npgsql;


namespace XMLStructDockable
{
	/// <summary>
	/// Summary description for ToolSetTransparency.
	/// </summary>
	[Guid("de60577e-2e93-423a-a0c9-c2720711da8d")]
	[ProgId("XMLStructDockable.ToolSetTransparency")]
	public class ToolSetTransparency : BaseTool
	{
		#region COM Registration Function(s)
		[ComRegisterFunction()]
		[ComVisible(false)]
		static void RegisterFunction(Type registerType)
		{
			// Required for ArcGIS Component Category Registrar support
			ArcGISCategoryRegistration(registerType);
		}

		[ComUnregisterFunction()]
		[ComVisible(false)]
		static void UnregisterFunction(Type registerType)
		{
			// Required for ArcGIS Component Category Registrar support
			ArcGISCategoryUnregistration(registerType);
		}

		#region ArcGIS Component Category Registrar generated code
		/// <summary>
		/// Required method for ArcGIS Component Category registration -
		/// Do not modify the contents of this method with the code editor.
		/// </summary>
		private static void ArcGISCategoryRegistration(Type registerType)
		{
			string regKey = string.Format("HKEY_CLASSES_ROOT\\CLSID\\{{{0}}}", registerType.GUID);
			MxCommands.Register(regKey);
		}
		/// <summary>
		/// Required method for ArcGIS Component Category unregistration -
		/// Do not modify the contents of this method with the code editor.
		/// </summary>
		private static void ArcGISCategoryUnregistration(Type registerType)
		{
			string regKey = string.Format("HKEY_CLASSES_ROOT\\CLSID\\{{{0}}}", registerType.GUID);
			MxCommands.Unregister(regKey);
		}

		#endregion
		#endregion

		#region Constructor
		public ToolSetTransparency()
		{
			base.m_category = "XMLStructDockable"; //localizable text
			base.m_caption = "Farbe zu Transparenz";  //localizable text
			base.m_message = "Farbe zu Transparenz";  //localizable text
			base.m_toolTip = "Klicken Sie auf eine Farbe in der Karte, die transparent dargestellt werden soll.";  //localizable text
			// The name must stay unique among commands; the other texts are shown to the user.
			base.m_name = "XMLStructDockable_ToolSetTransparency";   //unique id, non-localizable (e.g. "MyCategory_ArcMapTool")
			try
			{
				// The cursor is an embedded resource of this assembly. If it fails to load, the
				// tool still works with the default cursor.
				m_cursor = new System.Windows.Forms.Cursor(GetType(), "GetColor.cur");
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.WriteLine(ex.Message, "Invalid Bitmap");
			}
		}
		#endregion
		
		#region Overridden Class Methods

		/// <summary>
		/// Occurs when this tool is created
		/// </summary>
		/// <param name="hook">Instance of the application</param>
		public override void OnCreate(object hook)
		{
			if (ArcGISFunc.m_application == null)
				ArcGISFunc.m_application = hook as IApplication;
		}

		/// <summary>
		/// Occurs when the mouse is pressed while this tool is active
		/// </summary>
		/// <param name="Button">Identifies the state of the mouse buttons</param>
		/// <param name="Shift">Identifies the state of the SHIFT, ALT, and CTRL keys </param>
		/// <param name="X">The x-ordinate of the current mouse position in device units</param>
		/// <param name="Y">The y-ordinate of the current mouse position in device units</param>
		public override void OnMouseDown(int Button, int Shift, int X, int Y)
        {
            IActiveView activeView = ArcGISFunc.mxDocument.ActiveView;
            IPoint point = activeView.ScreenDisplay.DisplayTransformation.ToMapPoint(X, Y);

			IMxDocument mxdoc = ArcGISFunc.mxDocument;
			// The tool works only on a raster catalog layer chosen in the table of contents. The
			// check runs before any renderer is touched.
			if(mxdoc.SelectedLayer == null || !(mxdoc.SelectedLayer is IRasterCatalogLayer))
			{
				MessageBox.Show("Bitte wählen Sie im Inhaltsverzeichnis erst einen Rasterdatenkatalog-Layer aus.","Rasterdatenmanager",MessageBoxButtons.OK ,MessageBoxIcon.Information );
				return;
			}
			try
			{
				IRasterUniqueValueRenderer newRend = null;
				// Get Selected Layer
				IRasterCatalogLayer catalogLayer = (IRasterCatalogLayer)mxdoc.SelectedLayer;
				IRasterCatalogTable rasterCatTable = catalogLayer.CatalogTable;
				
				// Loop Trough Raster Catalog

				bool identified = false;
				for (int i = 0; i < rasterCatTable.Size; i++)
				{
					//Get RasterDataSet at Position
					IRasterDataset rasterDataset = rasterCatTable.get_RasterDataset(i);

					//Create RasterLayer for Use
					IRasterLayer rasterLayer = new RasterLayerClass();
					rasterLayer.CreateFromDataset(rasterDataset);

					// Evaluation the Raster Layer. If value is selected return true.
					identified = IdentifyPixelValue(rasterLayer,catalogLayer.Renderer, point.X,point.Y, out newRend);
					

					// Stops at the first raster where a change was made or a new renderer was
					// built, so only one catalog entry supplies the pixel value.
					if (identified || newRend != null)
						break;
				}

				// Only the generic class-info branch yields a new renderer. The RGB, stretched,
				// classified and unique value branches have already edited catLyrRenderer in
				// place, so nothing needs assigning for them.
				if (identified && newRend != null)
				{
					catalogLayer.Renderer = newRend as IRasterRenderer;
				}
				
				// Refresh of Map Document
				activeView.Refresh();
			} 
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}
		#endregion
		#region Custom methods
		/// <summary>
		/// Applies the clicked pixel's value to the catalog renderer by renderer type. Returns true
		/// when a change was applied. For the generic class-info case, newRend receives a freshly
		/// built unique value renderer; in every other case it stays null and the renderer passed
		/// in is edited in place.
		/// </summary>
		private static bool IdentifyPixelValue(IRasterLayer rasterLayer, IRasterRenderer catLyrRenderer, double xMap, double yMap, out IRasterUniqueValueRenderer newRend)
		{
			
			bool bApplyChange = false;
			newRend = null;

			IRaster2 raster2 = (IRaster2)rasterLayer.Raster;
			IRasterBandCollection rasterBands = (IRasterBandCollection)rasterLayer.Raster;
			
			// Get the raster cell which has been clicked
			int nMapCol = raster2.ToPixelColumn(xMap);
			int nMapRow = raster2.ToPixelRow(yMap);

			// A column or row outside the raster means the click fell outside it, so nothing changes
			// and false is returned.
			if (nMapCol >= 0 && nMapRow >= 0 && nMapCol < ((IRasterProps)raster2).Width && nMapRow < ((IRasterProps)raster2).Height)
			{
				// Processing for different Raster Types
				// RGB
				if (catLyrRenderer is IRasterRGBRenderer)
				{
					object objVal = null;
					// One slot per band. A band whose pixel value is null keeps 0 in its slot, so
					// the background value still has the full band count.
					double[] dblVal = new double[rasterBands.Count];
					// Read rgb at this pixel 
					for (int nBand = 0; nBand < rasterBands.Count; nBand++)
					{
						objVal = raster2.GetPixelValue(nBand, nMapCol, nMapRow); 

						if(objVal != null)
						{
							// The unboxing cast requires the pixel type to be exactly byte. Any
							// other pixel type throws here, and OnMouseDown shows that as a
							// message.
							dblVal[nBand] = (byte)objVal; 
						}
					}

					(catLyrRenderer as IRasterStretch2).Background = true;
					(catLyrRenderer as IRasterStretch2).BackgroundColor = (catLyrRenderer as IRasterDisplayProps).NoDataColor;
					(catLyrRenderer as IRasterStretch2).BackgroundValue = dblVal;

					catLyrRenderer.Update();
					bApplyChange = true;
				}
				// Stretched
				else if (catLyrRenderer is IRasterStretchColorRampRenderer)
				{
					object objVal = null;
					// Read pixel value at this pixel 
					objVal = raster2.GetPixelValue(0, nMapCol, nMapRow);

					(catLyrRenderer as IRasterStretch2).Background = true;
					(catLyrRenderer as IRasterStretch2).BackgroundColor = (catLyrRenderer as IRasterDisplayProps).NoDataColor;
					(catLyrRenderer as IRasterStretch2).BackgroundValue = objVal ;

					catLyrRenderer.Update();
					bApplyChange = true;
				}
				// Classified
				else if (catLyrRenderer is IRasterClassifyColorRampRenderer)
				{
					object objVal = null;
					// A null pixel leaves -1, which will not fall inside any class range.
					int cellVal = -1;
					double[] range = new double[2];
					// Read pixel value at this pixel 
					objVal = raster2.GetPixelValue(0, nMapCol, nMapRow);

					if (objVal != null)
					{
						cellVal = (byte)objVal; 
					}
					
					for (int i = 0; i < (catLyrRenderer as IRasterRendererClassInfo).ClassCount; i++)
					{
						double classMin, classMax;
						int classCol;
						(catLyrRenderer as IRasterRendererClassInfo).QueryNumberClass(i, out classMin, out classMax, out classCol);

						// The bounds are exclusive, so a value exactly on a class break matches no
						// class and the range stays 0..0. If several classes match, the last one
						// wins.
						if (cellVal > classMin && cellVal < classMax)
						{
							range[0] = classMin;
							range[1] = classMax;
						}
					}

					(catLyrRenderer as IRasterDataExclusion).ExcludeColor = (catLyrRenderer as IRasterDisplayProps).NoDataColor;
                    (catLyrRenderer as IRasterDataExclusion).ExcludeRanges = range;

					catLyrRenderer.Update();
					bApplyChange = true;
				}
				// Unique Value
				else if (catLyrRenderer is IRasterUniqueValueRenderer)
				{
					object objVal = null;
					int cellVal = -1;

					// Read pixel value at this pixel 
					objVal = raster2.GetPixelValue(0, nMapCol, nMapRow);

					if (objVal != null)
					{
						cellVal = (byte)objVal;
					}
					
					// Looks up the symbol index of the clicked value's class. The symbol at that
					// index is then replaced by a fill with a null colour, which hides the class.
					int classIndex = (catLyrRenderer as IRasterRendererUniqueValues).UniqueValues.Lookup(cellVal);
					
					ISimpleFillSymbol fillSymb = new SimpleFillSymbolClass();
					
					IColor color = new RgbColorClass();
					color.NullColor = true;

					fillSymb.Color = color;

					(catLyrRenderer as IRasterUniqueValueRenderer).set_Symbol(0, classIndex, fillSymb as ISymbol);

					catLyrRenderer.Update();
					bApplyChange = true;
				}
				// e.g. DEM Renderer, discrete color renderers are not handled
				else if (!(catLyrRenderer is IRasterDiscreteColorRenderer) && catLyrRenderer is IRasterRendererClassInfo)
				{
					object objVal = null;
					int cellVal = -1;
					
					// Read pixel value at this pixel 
					objVal = raster2.GetPixelValue(0, nMapCol, nMapRow);

					if (objVal != null)
					{
						cellVal = (byte)objVal;
					}

					IRasterColormap colormap = rasterBands.Item(0).Colormap;
					// The colormap colours are used both to size the classes and as the RGB
					// source, indexed by the value in the attribute table. Without a colormap
					// (e.g. elevation data) there is a class per row, in the colour of the
					// catalog renderer's class that holds its value.
					int[] colors = colormap == null ? null : colormap.Colors as int[];
                    
					// Read colors and values 
					if (raster2.AttributeTable == null)
					{
						((IRasterDatasetEdit2)raster2.RasterDataset).BuildAttributeTable();
						RasterLayerClass tempRasterLayer = new RasterLayerClass();
						tempRasterLayer.CreateFromDataset(raster2.RasterDataset);
						raster2 = (IRaster2)tempRasterLayer.Raster;
					}

					ITable table = raster2.AttributeTable;

					if (table != null)
					{
						int count = table.RowCount(null);
						// Create a new UniaueValueRenderer
						IRasterUniqueValueRenderer uvr = new RasterUniqueValueRendererClass();
						IRasterRenderer uvrRenderer = uvr as IRasterRenderer;

						uvrRenderer.Raster = rasterLayer.Raster;
						uvrRenderer.Update();

						uvr.HeadingCount = 1;
						uvr.set_Heading(0, "All Data Value");

						// The class count comes from the colormap length, while the loop runs over
						// table rows. If there are more rows than colormap entries, indexing
						// rasterClassColor goes out of range.
						uvr.set_ClassCount(0, colors == null ? count : colors.GetLength(0));
						uvr.Field = "Value";

						IColor[] rasterClassColor = new IColor[colors == null ? count : colors.GetLength(0)];

						for (int i = 0; i < count; i++)
						{
							IRow row = table.GetRow(i);

							// The value is taken from the second field of the row. Convert.ToByte
							// throws for values above 255.
							uvr.AddValue(0, i, Convert.ToByte(row.Value[1]));
							uvr.set_Label(0, i, Convert.ToString(row.Value[1]));

							ISimpleFillSymbol fillSymb = new SimpleFillSymbolClass();

							// Compatibility to NoData
							rasterClassColor[i] = new RgbColorClass();

							// The row index is compared with the clicked cell value. The two agree
							// only when the rows are ordered 0, 1, 2 and so on by value.
							if (i == cellVal)
							{
								rasterClassColor[i].NullColor = true;
							}
							else if (colors != null)
							{
                                (rasterClassColor[i] as IRgbColor).RGB = colors[(int)row.Value[1]];
							}
							else
							{
								for (int c = 0; c < (catLyrRenderer as IRasterRendererClassInfo).ClassCount; c++)
								{
									double classMin, classMax;
									int classCol;
									(catLyrRenderer as IRasterRendererClassInfo).QueryNumberClass(c, out classMin, out classMax, out classCol);
									if (Convert.ToDouble(row.Value[1]) >= classMin && Convert.ToDouble(row.Value[1]) <= classMax)
										(rasterClassColor[i] as IRgbColor).RGB = classCol;
								}
							}

							fillSymb.Color = rasterClassColor[i];

							uvr.set_Symbol(0, i, fillSymb as ISymbol);
						}

						catLyrRenderer = uvr as IRasterRenderer;
						newRend = uvr;
						bApplyChange = true;
					}
				}				
			}
			return bApplyChange;
		}

		/// <summary>
		/// Copies the first band's colormap from colormapDataset onto rasterDataset, or deletes the
		/// colormap when colormapDataset is null. If the source has no colormap, nothing changes.
		/// </summary>
		private static void AddRemoveColormap(IRasterDataset rasterDataset, IRasterDataset colormapDataset)
		{
			IRasterDatasetEdit rasterEdit = (IRasterDatasetEdit)rasterDataset;
			if (colormapDataset != null)
			{
				// set the colormap
				IRasterColormap pCMap = ((IRasterBandCollection)colormapDataset).Item(0).Colormap;
				if (pCMap != null)
				{
					rasterEdit.AlterColormap(pCMap);
				}
			} 
			else
			{
				rasterEdit.DeleteColormap();
			}
		}
		#endregion
	}
}
