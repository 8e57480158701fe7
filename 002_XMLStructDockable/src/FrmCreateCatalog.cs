/*
 * A dialog for an ArcMap extension that turns the raster layers of the focused map into a raster
 * catalog stored in a chosen folder. The create button checks the folder and name, offers to
 * delete shapefiles left from an earlier run, opens a shapefile workspace on the folder, and keeps
 * it and the dataset name in static fields. AddRasterCatalogAndShape then writes a polygon
 * shapefile "<name>_u" with one footprint feature per raster layer that shares the first raster's
 * renderer. AddRasterCatalog copies that shapefile's dBASE table to "<name>.dbf" and adds it to
 * the map as a raster catalog layer. The two steps must run in that order, because the second
 * reads the file the first writes. The list of target folders lives in the shared raster
 * configuration, and it is written back whenever the form closes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.DataSourcesFile;
using ESRI.ArcGIS.DataSourcesRaster;

namespace XMLStructDockable
{
  /// <summary>
  /// Zusammenfassung für FrmCreateCatalog.
  /// </summary>
  public class FrmCreateCatalog : System.Windows.Forms.Form
  {
    private System.ComponentModel.IContainer components;
    private Button btnErzeugen;
    private Button button1;
    private Label label1;
    private Button btnBeenden;
    private ImageList imageList1;
    /// <summary>
    /// Static state shared by the static helpers: the click handler sets workspace and dataSetName
    /// before it calls them. Because these fields are static, every instance of the form shares one
    /// copy.
    /// </summary>
    private static ITable table = null;
    private static IWorkspace workspace = null;
    private static IDatasetName dataSetName = null;
    private FolderBrowserDialog folderBrowserDialog1;
    /// <summary>
    /// Reference renderer for a run. The click handler resets it to null, the first raster layer
    /// found sets it, only layers with the same renderer are catalogued, and the catalog layer
    /// takes it over.
    /// </summary>
    private static IRasterRenderer srcRenderer = null;
    private MaskedTextBox mtbName;
    private Label label3;
    RasterConfig rasterConfig;
    CheckBox cbShowShape;
    ComboBox cboSrcDirs;
    /// <summary>
    /// Decides whether CreateFieldsCollectionForTable adds the polygon "Shape" field, which the
    /// feature class created in AddRasterCatalogAndShape needs.
    /// </summary>
    private static bool CreateWithShape;
    /// <summary>
    /// Inverse of the check box. When it is false, the footprint shapefile is also added to the map
    /// as an overview layer.
    /// </summary>
    private static bool ShowOnlyCatalog;

    public FrmCreateCatalog()
    {
      //
      // Erforderlich für die Windows Form-Designerunterstützung
      //
      InitializeComponent();
      // Set before any creation, so that every field collection built by this form includes the
      // Shape field.
      CreateWithShape = true;

      // The combo box is filled from the same destDirs list that button1_Click extends, so the
      // list and the combo entries stay in step.
      rasterConfig = DockableWindow1Command.config.tbRasterConfig;
       foreach (string dir in rasterConfig.destDirs)
         cboSrcDirs.Items.Add(dir);
    }

    /// <summary>
    ///Erstellt und füllt den Rasterkatalog
    /// </summary>
    private static void CreateAndFillCatalog()
    {
      try
      {
        CreateCatalog(dataSetName);

        FillCatalog();
      }
      catch (Exception ex)
      {
        MessageBox.Show(ex.Message);
      }
      finally
      {
        table = null;
        workspace = null;
      }
    }

    #region Button's Events

    private void btnErzeugen_Click(object sender, EventArgs e)
    {
      string destDir = "";
      if (cboSrcDirs.SelectedItem != null)
        destDir = cboSrcDirs.SelectedItem.ToString();
      // Creation stops with a hint unless a selected folder exists on disk.
      if (!Directory.Exists(destDir))
      {
        MessageBox.Show("Bitte wählen Sie zuerst ein gültiges Verzeichnis aus.", "Rasterdatenmanager",
                        MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        return;
      }
      string catalogName = mtbName.Text.Trim();
      if (catalogName == "")
      {
        MessageBox.Show("Bitte geben Sie zuerst einen gültigen Namen ein.", "Rasterdatenmanager",
                        MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        return;
      }

      try
      {
        // Read once per run, before the static helpers that use it are called.
        ShowOnlyCatalog = !cbShowShape.Checked;
        IWorkspaceFactory2 wsFactory = new ShapefileWorkspaceFactoryClass();
        try
        {
          bool deleteCat = false;

          // Lists the shapefiles already in the target folder, so that a catalog name or its "_u"
          // footprint shapefile from an earlier run can be found before it is recreated.
          IEnumDataset enuDataset = wsFactory.OpenFromFile(destDir, 0).Datasets[esriDatasetType.esriDTFeatureClass];
          enuDataset.Reset();
          IDataset dataset;
          while ((dataset = enuDataset.Next()) != null)
          {
            if ((dataset.Name == catalogName) || (dataset.Name == catalogName + "_u"))
            {
              // The question is asked only at the first match. "No" aborts the whole creation;
              // "Yes" deletes this and every later match without asking again.
              if (!deleteCat)
              {
                deleteCat =
                    MessageBox.Show(
                        "Der Rasterdatenkatalog mit der Bezeichnung " + catalogName + " im Verzeichnis " +
                        destDir +
                        " ist schon vorhanden und sollte vor einem Neuerzeuen entfernt werden. " + "\r\n" +
                        "Soll er jetzt gelöscht werden?", "Rasterdatenkatalog eruegen", MessageBoxButtons.YesNo,
                        MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes;
                if (!deleteCat)
                  return;
              }
              if (deleteCat)
                if (dataset.CanDelete())
                  dataset.Delete();
            }
          }
        }
        catch (Exception ex)
        {
          // Any failure while opening the folder or deleting aborts before anything new is
          // created.
          MessageBox.Show("Rasterdatenkatalog kann nicht gelöscht werden!");
          return;
        }
        char[] ch = {'\\'};
        string[] parts = destDir.Split(ch);
        // Splits the folder into its parent and its last name. For "C:\daten\kat",
        // GetDirectoryName("C:\daten\kat.txt") gives "C:\daten", and the last part is "kat". The
        // appended extension makes the folder count as a file name, so its parent is returned.
        IWorkspaceName wsName =
            wsFactory.Create(Path.GetDirectoryName((destDir.TrimEnd(ch) + ".txt")), parts[parts.Length - 1],
                             null, 0);
        // Kept in the static field, where AddRasterCatalogAndShape uses it as a feature workspace.
        workspace = ((IName)wsName).Open();

        // The name object carries the catalog name and the workspace. AddRasterCatalog later reads
        // the folder path from its WorkspaceName.PathName.
        dataSetName = new TableNameClass();
        dataSetName.Name = catalogName;
        dataSetName.WorkspaceName = wsName;

        // Because the field is static, it must be cleared here so that this run's first raster
        // layer sets the reference, not a renderer left from an earlier run.
        srcRenderer = null;

        // Must come first: AddRasterCatalog copies the "<name>_u.dbf" written here.
        AddRasterCatalogAndShape(dataSetName);

        AddRasterCatalog(dataSetName);

        // Both helpers catch their own errors, so Close is reached even after a failed step.
        // Closing raises FormClosing, which saves the folder list.
        Close();




      }
      catch (Exception ex)
      {
        MessageBox.Show(ex.Message);
      }

    }

    private void button1_Click(object sender, EventArgs e)
    {
      folderBrowserDialog1.Description =
      "Wählen Sie hier bitte das Verzeichnis aus, in dem der Katalog gespeichert werden soll.";
      if (folderBrowserDialog1.ShowDialog() == DialogResult.OK)
      {
        // A new path is added to both the combo box and destDirs and then selected. A path already
        // known is only selected, so no duplicate entry appears.
        if (!rasterConfig.destDirs.Contains(folderBrowserDialog1.SelectedPath))
        {
          int ix = cboSrcDirs.Items.Add(folderBrowserDialog1.SelectedPath);
          rasterConfig.destDirs.Add(folderBrowserDialog1.SelectedPath);
          cboSrcDirs.SelectedIndex = ix;
        }
        else
        {
          // Finds the combo entry equal to the chosen path and selects it.
          for (int i = 0; i < cboSrcDirs.Items.Count; i++)
          {
            if ((string)cboSrcDirs.Items[i] == folderBrowserDialog1.SelectedPath)
            {
              cboSrcDirs.SelectedIndex = i;
              break;
            }
          }
        }
      }
    }

    private void btnBeenden_Click(object sender, EventArgs e)
    {
      Close();
    }

    #endregion
    #region Functions
    /// <summary>
    /// Erzeugt die Tabelle der Rasterkatalogs 
    /// </summary>
    private static void CreateCatalog(IDatasetName dataSetName)
    {
      try
      {
        // The full folder path is handed on and split again into its parent and last part inside
        // CreateShapefileWorkspace.
        workspace = CreateShapefileWorkspace(dataSetName.WorkspaceName.PathName, dataSetName.Name);

        IFeatureWorkspace ws = (IFeatureWorkspace)workspace;
        IFields fields = CreateFieldsCollectionForTable();

        UID uid = new UIDClass();

        UID clsExtUID = new UIDClass();

        table = ws.CreateTable(dataSetName.Name, fields, uid, clsExtUID, "");
      }
      catch (Exception ex)
      {
        MessageBox.Show(ex.Message);
      }
    }
    /// <summary>
    /// Erzeugt den Workspace
    /// </summary>
    private static IWorkspace CreateShapefileWorkspace(string dirWS, string dbfname)
    {
      // Stays null when creating or opening fails; the error is shown and null is returned.
      IWorkspace ws = null;

      try
      {

        IWorkspaceFactory2 wsFactory = new ShapefileWorkspaceFactoryClass();
        char[] ch = {'\\'};
        string[] parts = dirWS.Split(ch);
        IWorkspaceName wsName =
            wsFactory.Create(Path.GetDirectoryName((dirWS.TrimEnd(ch) + ".txt")), parts[parts.Length - 1],
                             null, 0);

        ws = ((IName)wsName).Open();

      }
      catch (Exception ex)
      {
        MessageBox.Show(ex.Message);
      }

      return ws;
    }
    /// <summary>
    /// Erzeugt die Felder-Collection der Tabelle 
    /// </summary>
    private static IFields CreateFieldsCollectionForTable()
    {
      IFields fields = new FieldsClass();
      //Beginn Try Block
      try
      {
        //Beginn Add Properties to IFieldsEdit
        IFieldsEdit fieldsEdit = (IFieldsEdit)fields;
        // Must equal the number of fields set below: with Shape, these are ObjectID, Shape, Image,
        // XMin, YMin, XMax and YMax (7); without it, 6.
        fieldsEdit.FieldCount_2 = CreateWithShape ? 7 : 6;

        int index = 0;
        IField OIDField = new FieldClass();
        IFieldEdit oidFieldEdit = (IFieldEdit)OIDField;
        oidFieldEdit.Name_2 = "ObjectID";
        oidFieldEdit.AliasName_2 = "FID";
        oidFieldEdit.Type_2 = esriFieldType.esriFieldTypeOID;
        fieldsEdit.set_Field(index, OIDField);
        index++;

        #region Add the Shape Field Including the Geometry Definition FieldsClass.

        // With Shape at index 1, Image and the extent fields shift up by one. Callers that look
        // them up with FindField are not affected by this.
        if (CreateWithShape)
        {
          IField shapeField = new FieldClass();
          IFieldEdit shapeFieldEdit = (IFieldEdit)shapeField;
          shapeFieldEdit.Name_2 = "Shape";
          shapeFieldEdit.Type_2 = esriFieldType.esriFieldTypeGeometry;

          //Create the Geometry Definition for the Shape Field.
          IGeometryDef geometryDef = null;
          geometryDef = new GeometryDefClass();
          IGeometryDefEdit geometryDefEdit = (IGeometryDefEdit)geometryDef;
          geometryDefEdit.GeometryType_2 = esriGeometryType.esriGeometryPolygon;
          IMap map = ArcGISFunc.mxDocument.FocusMap;
          // The footprint polygons get the spatial reference of the focused map.
          geometryDefEdit.SpatialReference_2 = map.SpatialReference;
          shapeFieldEdit.GeometryDef_2 = geometryDef;

          fieldsEdit.set_Field(index, shapeField);
          index++;
        }

        #endregion

        IField Image = new FieldClass();
        IFieldEdit ImageEdit = (IFieldEdit)Image;
        // Holds the raster file path of each catalogued layer.
        ImageEdit.Length_2 = 128;
        ImageEdit.Name_2 = "Image";
        ImageEdit.Type_2 = esriFieldType.esriFieldTypeString;
        fieldsEdit.set_Field(index, Image);
        index++;

        IField xMin = new FieldClass();
        IFieldEdit xMinEdit = (IFieldEdit)xMin;
        xMinEdit.Name_2 = "XMin";
        xMinEdit.Type_2 = esriFieldType.esriFieldTypeDouble;
        fieldsEdit.set_Field(index, xMin);
        index++;

        IField yMin = new FieldClass();
        IFieldEdit yMinEdit = (IFieldEdit)yMin;
        yMinEdit.Name_2 = "YMin";
        yMinEdit.Type_2 = esriFieldType.esriFieldTypeDouble;
        fieldsEdit.set_Field(index, yMin);
        index++;

        IField xMax = new FieldClass();
        IFieldEdit xMaxEdit = (IFieldEdit)xMax;
        xMaxEdit.Name_2 = "XMax";
        xMaxEdit.Type_2 = esriFieldType.esriFieldTypeDouble;
        fieldsEdit.set_Field(index, xMax);
        index++;

        IField yMax = new FieldClass();
        IFieldEdit yMaxEdit = (IFieldEdit)yMax;
        yMaxEdit.Name_2 = "YMax";
        yMaxEdit.Type_2 = esriFieldType.esriFieldTypeDouble;
        fieldsEdit.set_Field(index, yMax);

        //End Add Properties to IFieldsEdit
      }

      //Ende Try Block
      catch (Exception ex)
      {
        MessageBox.Show(ex.Message);
      }

      //return fields
      return fields;
    }

    /// <summary>
    /// Fuellt den Rasterkatalog mit Rows
    /// </summary>
    private static void FillCatalog()
    {
      try
      {
        //Access to the layer
        IMap m = ArcGISFunc.mxDocument.FocusMap;

        // Walks the map layers and stores one row per raster layer whose renderer matches
        // srcRenderer.
        for (int i = 0; i < m.LayerCount; i++)
        {
          if (m.Layer[i] is IRasterLayer)
          {
            IRasterLayer rs = m.Layer[i] as IRasterLayer;
            if (rs == null)
              break;
            //Add rows in the Rastercatalog
            if (i == 0)
              srcRenderer = rs.Renderer;

            if (RasterUtils.SameRenderers(rs.Renderer, srcRenderer))
            {
              IRow CatalogRow;
              CatalogRow = table.CreateRow();
              //"Image"
              CatalogRow.set_Value(1, rs.FilePath);
              //"XMin"
              CatalogRow.set_Value(2, rs.AreaOfInterest.LowerLeft.X);
              //"YMin"
              CatalogRow.set_Value(3, rs.AreaOfInterest.LowerLeft.Y);
              //"XMax"
              CatalogRow.set_Value(4, rs.AreaOfInterest.UpperRight.X);
              //"YMax"
              CatalogRow.set_Value(5, rs.AreaOfInterest.UpperRight.Y);
              CatalogRow.Store();
            }
          }
        }
      }
      catch (Exception ex)
      {
        MessageBox.Show(ex.Message);
      }
    }

    /// <summary>
    /// zeigt den Rasterkatalog in einem Feature-Class an
    /// </summary>
    private static void AddRasterCatalogAndShape(IDatasetName dataSetName)
    {
      try
      {
        IMap m = ArcGISFunc.mxDocument.FocusMap;

        //Define the workspace where the shapefiles are located

        IFeatureWorkspace featureWorkspace = (IFeatureWorkspace)workspace;

        // Built by the same method as the table fields, so the shapefile gets ObjectID, Shape,
        // Image and the four extent columns.
        IFields CatalogFields = CreateFieldsCollectionForTable();

        //Create the feature class
        IFeatureClass pFeatureClass = null;
        UIDClass clsID = new UIDClass();
        clsID.Value = "{52353152-891A-11D0-BEC6-00805F7C4268}";

        UIDClass clsExtUID = new UIDClass();
        clsExtUID.Value = "{00000000-0000-0000-0000-000000000000}";
        // The "_u" suffix keeps the shapefile apart from the "<name>.dbf" table that
        // AddRasterCatalog creates next to it. "Shape" names the geometry field defined in the
        // field collection.
        pFeatureClass = featureWorkspace.CreateFeatureClass(dataSetName.Name + "_u", CatalogFields, clsID,
                                                            clsExtUID, esriFeatureType.esriFTSimple, "Shape",
                                                            "");

        if (pFeatureClass != null)
        {
          // Looked up by name, so the indexes are right whether or not the Shape field sits at
          // index 1.
          int iXMin = CatalogFields.FindField("XMin");
          int iYMin = CatalogFields.FindField("YMin");
          int iXMax = CatalogFields.FindField("XMax");
          int iYMax = CatalogFields.FindField("YMax");
          int iImage = CatalogFields.FindField("Image");

          // Type.Missing for both positions appends each point or ring at the end.
          object beforeVertex = Type.Missing;
          object afterVertex = Type.Missing;

          for (int i = 0; i < m.LayerCount; i++)
          {
            if (m.Layer[i] is IRasterLayer)
            {
              IRasterLayer rs = m.Layer[i] as IRasterLayer;
              if (rs == null)
                break;
              //Add rows in the Rastercatalog
              if (srcRenderer == null)
                srcRenderer = rs.Renderer;

              if (RasterUtils.SameRenderers(rs.Renderer, srcRenderer))
              {
                // Builds the extent as one closed ring. For an extent from (0,0) to (100,50), the
                // points are (0,0), (0,50), (100,50), (100,0) and (0,0) again, so the last point
                // closes the ring on the first.
                IGeometryCollection gCollection = new PolygonClass();
                IPointCollection pts = new RingClass();

                pts.AddPoint(ConstructPoint2D(rs.AreaOfInterest.LowerLeft.X, rs.AreaOfInterest.LowerLeft.Y),
                             ref beforeVertex, ref afterVertex);
                pts.AddPoint(
                    ConstructPoint2D(rs.AreaOfInterest.LowerLeft.X, rs.AreaOfInterest.UpperRight.Y),
                    ref beforeVertex, ref afterVertex);
                pts.AddPoint(
                    ConstructPoint2D(rs.AreaOfInterest.UpperRight.X,
                                     rs.AreaOfInterest.UpperRight.Y), ref beforeVertex, ref afterVertex);
                pts.AddPoint(
                    ConstructPoint2D(rs.AreaOfInterest.UpperRight.X, rs.AreaOfInterest.LowerLeft.Y),
                    ref beforeVertex, ref afterVertex);
                pts.AddPoint(ConstructPoint2D(rs.AreaOfInterest.LowerLeft.X, rs.AreaOfInterest.LowerLeft.Y),
                             ref beforeVertex, ref afterVertex);

                gCollection.AddGeometry(pts as ESRI.ArcGIS.Geometry.IGeometry, ref beforeVertex,
                                        ref afterVertex);

                IFeature aktArbeitsFlaecheFeature = pFeatureClass.CreateFeature();
                aktArbeitsFlaecheFeature.Shape = gCollection as ESRI.ArcGIS.Geometry.IPolygon;

                // Besides the geometry, each feature stores the raster path and its extent. These
                // attributes end up in the shapefile's dBASE table, which AddRasterCatalog copies.
                aktArbeitsFlaecheFeature.set_Value(iImage, rs.FilePath);
                aktArbeitsFlaecheFeature.set_Value(iXMin, rs.AreaOfInterest.LowerLeft.X);
                aktArbeitsFlaecheFeature.set_Value(iYMin, rs.AreaOfInterest.LowerLeft.Y);
                aktArbeitsFlaecheFeature.set_Value(iXMax, rs.AreaOfInterest.UpperRight.X);
                aktArbeitsFlaecheFeature.set_Value(iYMax, rs.AreaOfInterest.UpperRight.Y);
                aktArbeitsFlaecheFeature.Store();
              }
            }
          }

          // The overview layer is added only when the check box was ticked. The shapefile is
          // written in either case, because the catalog table is taken from it.
          if (!ShowOnlyCatalog)
          {
            IFeatureLayer pFeatureLayer = null;
            pFeatureLayer = new FeatureLayerClass();
            pFeatureLayer.FeatureClass = pFeatureClass;
            pFeatureLayer.Name = "Uebersicht_" + pFeatureClass.AliasName;

            m.AddLayer(pFeatureLayer);
          }
        }
      }
      catch (Exception ex)
      {
        MessageBox.Show(
            "Es ist ein Fehler beim Erzeugen des Rasterdatenkataloges(mit Shape) aufgetreten",
            "Rasterdatenkatalog erzeugen", MessageBoxButtons.OK, MessageBoxIcon.Error);
      }
    }


    private static void AddRasterCatalog(IDatasetName dataSetName)
    {
      try
      {
        IWorkspaceFactory2 wsFactory = new ShapefileWorkspaceFactoryClass();

        // For the name "kat", "kat_u.dbf" is copied over "kat.dbf", replacing any existing file.
        // This gives a standalone table with the same Image and extent rows as the footprints.
        File.Copy(dataSetName.WorkspaceName.PathName + Path.DirectorySeparatorChar + dataSetName.Name + "_u.dbf",
                  dataSetName.WorkspaceName.PathName + Path.DirectorySeparatorChar + dataSetName.Name + ".dbf", true);

        //create the Table
        ITable table =
            ((IFeatureWorkspace)wsFactory.OpenFromFile(dataSetName.WorkspaceName.PathName, 0)).OpenTable(
                dataSetName.Name);

        IRasterCatalogTable catTable = new RasterCatalogTableClass();
        // The copied table is wrapped as a raster catalog table and then given to a new raster
        // catalog layer.
        catTable.Table = table;
        catTable.Update();

        IRasterCatalogLayer rasLayer = new RasterCatalogLayerClass();

        rasLayer.Create(catTable);
        // srcRenderer stays null when the map holds no raster layer, and the catalog layer then
        // keeps its default rendering.
        if (srcRenderer != null)
          rasLayer.Renderer = srcRenderer;

        ILayer lay = rasLayer as ILayer;
        IMap m = ArcGISFunc.mxDocument.FocusMap;
        // Added to the focused map after the optional overview layer.
        m.AddLayer(lay);
      }
      catch (Exception ex)
      {
        // Also reached when the "_u.dbf" file is missing because the shapefile step failed.
        MessageBox.Show("Es ist ein Fehler beim Erzeugen des Rasterdatenkataloges" +
            "aufgetreten", "Rasterdatenkatalog erzeugen", MessageBoxButtons.OK, MessageBoxIcon.Error);
      }
    }

    /// <summary>
    /// zeigt den Rasterkatalog als Shape an
    /// </summary>
    private void AddShapeFile(IDatasetName dataSetName)
    {
      IFeatureWorkspace featureWorkspace;

      //Define the workspace where the shapefiles are located

      IWorkspaceFactory2 workspaceFactory = new ShapefileWorkspaceFactoryClass();
      featureWorkspace = (IFeatureWorkspace)workspaceFactory.OpenFromFile(dataSetName.WorkspaceName.PathName, 0);

      FeatureLayerClass featureLayer = new FeatureLayerClass();
      ITable table = featureWorkspace.OpenTable(dataSetName.Name);
      ILayer layer = featureLayer;
      layer.Name = dataSetName.Name;
      ArcGISFunc.mxDocument.FocusMap.AddLayer(layer);
    }


    /// <summary>
    /// Builds a 2D point for the footprint rings.
    /// </summary>
    private static IPoint ConstructPoint2D(double x, double y)
    {
      PointClass pt = new PointClass();
      pt.PutCoords(x, y);
      return pt;
    }

    #endregion

    private void FrmCreateCatalog_FormClosing(object sender, FormClosingEventArgs e)
    {
      // Saves the folder list, including folders added with button1_Click, however the form is
      // closed.
      DockableWindow1Command.config.WriteRasterConfig();
    }

    #region Vom Windows Form-Designer generierter Code
    /// <summary>
    /// Die Bereinigung der verwendeten Ressourcen.
    /// </summary>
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

    /// <summary>
    /// Erforderliche Methode für die Designerunterstützung
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmCreateCatalog));
      this.btnErzeugen = new System.Windows.Forms.Button();
      this.button1 = new System.Windows.Forms.Button();
      this.imageList1 = new System.Windows.Forms.ImageList(this.components);
      this.label1 = new System.Windows.Forms.Label();
      this.btnBeenden = new System.Windows.Forms.Button();
      this.folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
      this.mtbName = new System.Windows.Forms.MaskedTextBox();
      this.label3 = new System.Windows.Forms.Label();
      this.cbShowShape = new System.Windows.Forms.CheckBox();
      this.cboSrcDirs = new System.Windows.Forms.ComboBox();
      this.SuspendLayout();
      // 
      // btnErzeugen
      // 
      this.btnErzeugen.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.btnErzeugen.Location = new System.Drawing.Point(215, 134);
      this.btnErzeugen.Name = "btnErzeugen";
      this.btnErzeugen.Size = new System.Drawing.Size(75, 23);
      this.btnErzeugen.TabIndex = 11;
      this.btnErzeugen.Text = "Erzeugen";
      this.btnErzeugen.UseVisualStyleBackColor = true;
      this.btnErzeugen.Click += new System.EventHandler(this.btnErzeugen_Click);
      // 
      // button1
      // 
      this.button1.ImageIndex = 0;
      this.button1.ImageList = this.imageList1;
      this.button1.Location = new System.Drawing.Point(16, 30);
      this.button1.Name = "button1";
      this.button1.Size = new System.Drawing.Size(23, 23);
      this.button1.TabIndex = 10;
      this.button1.UseVisualStyleBackColor = true;
      this.button1.Click += new System.EventHandler(this.button1_Click);
      // 
      // imageList1
      // 
      this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
      this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
      this.imageList1.Images.SetKeyName(0, "Forward.gif");
      // 
      // label1
      // 
      this.label1.AutoSize = true;
      this.label1.Location = new System.Drawing.Point(13, 13);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(349, 13);
      this.label1.TabIndex = 9;
      this.label1.Text = "Wählen Sie bitte zuerst den Speicherort für den Rasterdatenkatalog aus.";
      // 
      // btnBeenden
      // 
      this.btnBeenden.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.btnBeenden.Location = new System.Drawing.Point(296, 134);
      this.btnBeenden.Name = "btnBeenden";
      this.btnBeenden.Size = new System.Drawing.Size(75, 23);
      this.btnBeenden.TabIndex = 8;
      this.btnBeenden.Text = "Beenden";
      this.btnBeenden.UseVisualStyleBackColor = true;
      this.btnBeenden.Click += new System.EventHandler(this.btnBeenden_Click);
      // 
      // mtbName
      // 
      this.mtbName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                  | System.Windows.Forms.AnchorStyles.Right)));
      this.mtbName.Location = new System.Drawing.Point(271, 69);
      this.mtbName.Name = "mtbName";
      this.mtbName.Size = new System.Drawing.Size(100, 20);
      this.mtbName.TabIndex = 14;
      // 
      // label3
      // 
      this.label3.AutoSize = true;
      this.label3.Location = new System.Drawing.Point(13, 72);
      this.label3.Name = "label3";
      this.label3.Size = new System.Drawing.Size(238, 13);
      this.label3.TabIndex = 15;
      this.label3.Text = "Geben Sie hier einen Namen für den Katalog ein:";
      // 
      // cbShowShape
      // 
      this.cbShowShape.AutoSize = true;
      this.cbShowShape.Location = new System.Drawing.Point(16, 101);
      this.cbShowShape.Name = "cbShowShape";
      this.cbShowShape.Size = new System.Drawing.Size(256, 17);
      this.cbShowShape.TabIndex = 17;
      this.cbShowShape.Text = "Kartenblattschnitte als Übersichts-Layer einfügen";
      this.cbShowShape.UseVisualStyleBackColor = true;
      // 
      // cboSrcDirs
      // 
      this.cboSrcDirs.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                  | System.Windows.Forms.AnchorStyles.Right)));
      this.cboSrcDirs.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.cboSrcDirs.FormattingEnabled = true;
      this.cboSrcDirs.Location = new System.Drawing.Point(44, 30);
      this.cboSrcDirs.Name = "cboSrcDirs";
      this.cboSrcDirs.Size = new System.Drawing.Size(327, 21);
      this.cboSrcDirs.TabIndex = 18;
      // 
      // FrmCreateCatalog
      // 
      this.ClientSize = new System.Drawing.Size(384, 169);
      this.Controls.Add(this.cboSrcDirs);
      this.Controls.Add(this.cbShowShape);
      this.Controls.Add(this.label3);
      this.Controls.Add(this.mtbName);
      this.Controls.Add(this.btnErzeugen);
      this.Controls.Add(this.button1);
      this.Controls.Add(this.label1);
      this.Controls.Add(this.btnBeenden);
      this.MinimumSize = new System.Drawing.Size(400, 207);
      this.Name = "FrmCreateCatalog";
      this.ShowIcon = false;
      this.ShowInTaskbar = false;
      this.Text = "Rasterdatenkatalog erzeugen und einbinden";
      this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FrmCreateCatalog_FormClosing);
      this.ResumeLayout(false);
      this.PerformLayout();

    }
    #endregion
  }
}
