/*
 * Lets the user pick a folder and a file name pattern, then opens every matching file in that
 * folder and its subfolders as a raster and adds each one to the focus map as a hidden layer.
 * Folders and patterns are shared with a raster configuration object. The constructor fills the
 * folder list and the filter suggestions from it, and choosing a folder adds to its folder list at
 * once. Closing the form copies the filter suggestions back and writes the configuration. Loading
 * runs CollectFiles, then Load2GIS, which calls OpenRasterFileAsGeoDatset and AddRasterLayer for
 * each file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.DataSourcesGDB;
using ESRI.ArcGIS.DataSourcesFile;
using ESRI.ArcGIS.DataSourcesRaster;
using ESRI.ArcGIS.Geodatabase;

namespace XMLStructDockable
{
	/// <summary>
	/// Summary description for FrmLoadRasters.
	/// </summary>
	public class FrmLoadRasters : System.Windows.Forms.Form
	{
		RasterConfig rasterConfig;
		#region Designerkram
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Button btnBeenden;
		private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.ImageList imageList1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Button btnLaden;
		private System.Windows.Forms.SaveFileDialog saveFileDialog1;
		/// <summary>
		/// Static, so the last pattern used carries over to later instances of this form; it starts
		/// as "*.*".
		/// </summary>
		private static string sFilter = "*.*";
		private ComboBox cboSrcDirs;
		private TextBox tbFilter;
		#endregion Designerkram

		/// <summary>
		/// Konstruktor
		/// </summary>
		public FrmLoadRasters()
		{
			InitializeComponent();
			// This is a reference to the shared configuration, so adding folders or filters here
			// changes it directly.
			rasterConfig = DockableWindow1Command.config.tbRasterConfig;
			foreach (string src in rasterConfig.srcDirs)
			{
				cboSrcDirs.Items.Add(src);
			}

			AutoCompleteStringCollection coll = new AutoCompleteStringCollection();
			coll.AddRange(rasterConfig.srcFilters.ToArray());
			tbFilter.AutoCompleteMode = AutoCompleteMode.SuggestAppend;
			tbFilter.AutoCompleteSource = AutoCompleteSource.CustomSource;
			tbFilter.AutoCompleteCustomSource = coll;
		}
		#region ButtonClicks
		private void btnBeenden_Click(object sender, System.EventArgs e)
		{
			this.Close();
			return;
		}
		
		private void button1_Click(object sender, System.EventArgs e)
		{
			folderBrowserDialog1.Description = "Wählen Sie hier bitte das Verzeichnis mit den enthaltenen Bilddateien.";
			if (folderBrowserDialog1.ShowDialog() == DialogResult.OK)
			{
                // A folder already in the configuration is not added twice; the loop below selects
                // its existing combo entry instead, which works because the combo was filled from
                // the same list.
                if (!rasterConfig.srcDirs.Contains(folderBrowserDialog1.SelectedPath))
				{
					int itemIdx = cboSrcDirs.Items.Add(folderBrowserDialog1.SelectedPath);
					rasterConfig.srcDirs.Add(folderBrowserDialog1.SelectedPath);
					cboSrcDirs.SelectedIndex = itemIdx;
					return;
				}
				for (int i = 0; i < cboSrcDirs.Items.Count; i++)
				{
					if (cboSrcDirs.Items[i] as string == folderBrowserDialog1.SelectedPath)
					{
						cboSrcDirs.SelectedIndex = i;
						return;
					}
				}
			}
			return;
		}
		
		private void btnLaden_Click(object sender, System.EventArgs e)
		{
			// An empty text box keeps the previous pattern instead of clearing it.
			if (tbFilter.Text != "")
			{
				sFilter = tbFilter.Text;
			}
			// Putting the pattern into the suggestion list is what gets it saved to the
			// configuration when the form closes.
			if (!tbFilter.AutoCompleteCustomSource.Contains(sFilter))
			{
				tbFilter.AutoCompleteCustomSource.Add(sFilter);
			}

			string selDir = "";
			if (cboSrcDirs.SelectedItem != null)
				selDir = cboSrcDirs.SelectedItem.ToString();

			// When nothing is selected, selDir stays "", Directory.Exists returns false, and the
			// message is shown.
			if (!Directory.Exists(selDir))
			{
				MessageBox.Show("Bitte wählen Sie zuerst ein gültiges Verzeichnis aus.",
					"Rasterdatenmanager", MessageBoxButtons.OK, MessageBoxIcon.Information);
				return;
			}
			try
			{
				DirectoryInfo di = new DirectoryInfo(selDir);
				CollectFiles(di);
			}
			catch (System.Exception f)
			{
				MessageBox.Show(f.Message);
			}
		}
		#endregion ButtonClicks
		#region AdditionalFormCode
		void CollectFiles(DirectoryInfo di)
		{
            // AllDirectories searches all subfolders too; an exception while listing them is
            // caught and shown by btnLaden_Click.
            FileInfo[] files = di.GetFiles(sFilter, SearchOption.AllDirectories);
			Load2GIS(files);
		}

		void Load2GIS(FileInfo[] files)
		{
			IMap pMap = ArcGISFunc.mxDocument.FocusMap;

			foreach (FileInfo fi in files)
			{
				// A file that does not open as a raster gives null and is skipped, so a broad
				// pattern such as "*.*" can also match non-raster files.
				IRasterDataset rasterDataset = OpenRasterFileAsGeoDatset(fi.DirectoryName, fi.Name);
				if (rasterDataset != null)
				{
					AddRasterLayer(pMap, rasterDataset);
				}
			}

			IActiveView pView = pMap as IActiveView;
			if (pView != null)
			{
				// The full extent is recalculated after the layers are added, so the view then
				// zooms to cover them all.
				pMap.RecalcFullExtent();
				pView.Extent = pView.FullExtent;
				pView.Refresh();
			}
		}

		static void AddRasterLayer(IMap map, IRasterDataset rasterDataset)
		{
			IRasterLayer rasterLayer = new RasterLayerClass();
			rasterLayer.CreateFromDataset(rasterDataset);
			// New layers start hidden, so a large set of files does not all draw at once.
			rasterLayer.Visible = false;

			map.AddLayer(rasterLayer);
		}

		/// <summary>
		/// Any error while opening returns null instead of throwing; the FrmUnifyColormapsRenderer
		/// form also calls this method to reopen the copies it makes.
		/// </summary>
		public static IRasterDataset OpenRasterFileAsGeoDatset(string path, string name)
		{
			try
			{
				IWorkspaceFactory workspaceFactory = new RasterWorkspaceFactoryClass();
				IRasterWorkspace rasterWorkspace = workspaceFactory.OpenFromFile(path, 0) as IRasterWorkspace;
				return rasterWorkspace.OpenRasterDataset(name);
			}
			catch (Exception)
			{
				return null ;
			}
		}
		#endregion AdditionalFormCode

		#region FormCode
		private void FrmLoadRasters_Load(object sender, System.EventArgs e)
		{
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#endregion FormCode

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmLoadRasters));
			this.btnBeenden = new System.Windows.Forms.Button();
			this.folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
			this.label1 = new System.Windows.Forms.Label();
			this.button1 = new System.Windows.Forms.Button();
			this.imageList1 = new System.Windows.Forms.ImageList(this.components);
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.btnLaden = new System.Windows.Forms.Button();
			this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
			this.cboSrcDirs = new System.Windows.Forms.ComboBox();
			this.tbFilter = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// btnBeenden
			// 
			this.btnBeenden.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnBeenden.Location = new System.Drawing.Point(377, 127);
			this.btnBeenden.Name = "btnBeenden";
			this.btnBeenden.Size = new System.Drawing.Size(75, 23);
			this.btnBeenden.TabIndex = 0;
			this.btnBeenden.Text = "Beenden";
			this.btnBeenden.UseVisualStyleBackColor = true;
			this.btnBeenden.Click += new System.EventHandler(this.btnBeenden_Click);
			// 
			// folderBrowserDialog1
			// 
			this.folderBrowserDialog1.ShowNewFolderButton = false;
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(13, 13);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(367, 13);
			this.label1.TabIndex = 1;
			this.label1.Text = "Wählen Sie bitte zuerst das Verzeichnis mit den enthaltenen Bilddateien aus.";
			// 
			// button1
			// 
			this.button1.ImageIndex = 0;
			this.button1.ImageList = this.imageList1;
			this.button1.Location = new System.Drawing.Point(16, 30);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(23, 23);
			this.button1.TabIndex = 2;
			this.button1.UseVisualStyleBackColor = true;
			this.button1.Click += new System.EventHandler(this.button1_Click);
			// 
			// imageList1
			// 
			this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
			this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
			this.imageList1.Images.SetKeyName(0, "Forward.gif");
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(16, 60);
			this.label2.MaximumSize = new System.Drawing.Size(440, 0);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(411, 26);
			this.label2.TabIndex = 4;
			this.label2.Text = "Sollen nur Dateien geladen werden, die einer bestimmten Namenskonvention folgen? " +
				"Nutzen Sie den * als Platzhalter.";
			this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(16, 93);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(32, 13);
			this.label3.TabIndex = 5;
			this.label3.Text = "Filter:";
			// 
			// btnLaden
			// 
			this.btnLaden.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnLaden.Location = new System.Drawing.Point(296, 127);
			this.btnLaden.Name = "btnLaden";
			this.btnLaden.Size = new System.Drawing.Size(75, 23);
			this.btnLaden.TabIndex = 7;
			this.btnLaden.Text = "Laden";
			this.btnLaden.UseVisualStyleBackColor = true;
			this.btnLaden.Click += new System.EventHandler(this.btnLaden_Click);
			// 
			// cboSrcDirs
			// 
			this.cboSrcDirs.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.cboSrcDirs.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboSrcDirs.FormattingEnabled = true;
			this.cboSrcDirs.Location = new System.Drawing.Point(55, 31);
			this.cboSrcDirs.Name = "cboSrcDirs";
			this.cboSrcDirs.Size = new System.Drawing.Size(397, 21);
			this.cboSrcDirs.TabIndex = 8;
			// 
			// tbFilter
			// 
			this.tbFilter.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.tbFilter.Location = new System.Drawing.Point(55, 93);
			this.tbFilter.Name = "tbFilter";
			this.tbFilter.Size = new System.Drawing.Size(397, 20);
			this.tbFilter.TabIndex = 9;
			// 
			// FrmLoadRasters
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(464, 162);
			this.Controls.Add(this.tbFilter);
			this.Controls.Add(this.cboSrcDirs);
			this.Controls.Add(this.btnLaden);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.button1);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.btnBeenden);
			this.MinimumSize = new System.Drawing.Size(480, 200);
			this.Name = "FrmLoadRasters";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.Text = "Erzeugen eines Rasterdatenkataloges";
			this.Load += new System.EventHandler(this.FrmLoadRasters_Load);
			this.FormClosing += FrmLoadRasters_FormClosing;
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		private void FrmLoadRasters_FormClosing(object sender, FormClosingEventArgs e)
		{
			// Replaces the stored filters with the suggestion list, which holds the loaded filters
			// plus any added in this session.
			rasterConfig.srcFilters.Clear();
			foreach (string filter in tbFilter.AutoCompleteCustomSource)
			{
				rasterConfig.srcFilters.Add(filter);
			}

			//store the raster config
			DockableWindow1Command.config.WriteRasterConfig();
		}
	}
}
