/*
 * Builds WMS layers in the current ArcMap map, reads saved theme XML into layer sources, and
 * publishes the themes under a tree node as map services, recording them in a PostgreSQL database
 * through Npgsql. OpenWMSLayer connects a WMS group layer, walks the capabilities tree with
 * FindWMSLayer and SetLayerVisibility to switch on the requested layers, and aligns the map's
 * spatial reference through SetWMSProjection. FB2AGS drives publishing: for each theme it opens a
 * fresh document from the first template, rewrites layer rows through DeleteLayerInfos and
 * WriteLayerInfo2DB, saves an MXD, and for non-WMS themes passes a script path and arguments to
 * run_py_cmd. It then calls AGService2DB and updates or inserts the theme row. The commands on dba
 * and the connection conn are static state shared by every database writer, and FB2AGS closes conn
 * only after all themes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Xml;

using ESRI.ArcGIS.ADF.CATIDs;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.GISClient;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.DataSourcesFile;
using ESRI.ArcGIS.DataSourcesGDB;

namespace XMLStructDockable
{
    static partial class ArcGISFunc
    {
        /// <summary>
        /// Connects a WMS group layer to src.MapUrl and returns it, or null (the error text in msgError) if anything throws.
        /// User and password are set only when a user name is given. oTBIMS forces WMS version
        /// 1.1.0 and skips SetWMSDisplayProperties.
        /// </summary>
        private static ILayer OpenWMSLayer(WMSSource src, ref string msgError, bool oTBIMS = false)
        {
            // Any exception from connecting or from building sublayers reaches the outer catch,
            // which copies its message into msgError and falls through to return null.
            try
            {
                IWMSGroupLayer tbWMSLayer = new WMSMapLayerClass();

                IWMSConnectionName wmsName = new WMSConnectionNameClass();

                IPropertySet wmsProps = new PropertySetClass();
                wmsProps.SetProperty("URL", src.MapUrl);
                if (src.User != null && src.User != "")
                {
                    wmsProps.SetProperty("HIDEUSERPROPERTY", false);
                    wmsProps.SetProperty("USER", src.User);
                    wmsProps.SetProperty("Password", src.Password);
                }
                if (oTBIMS)
                {
                    wmsProps.SetProperty("VERSION","1.1.0");
                }
                // The service description read below comes from the group layer after it is
                // connected with this name.
                wmsName.ConnectionProperties = wmsProps;

                ((IDataLayer)tbWMSLayer).Connect(wmsName as IName);

                IWMSServiceDescription wmsServiceDescription = tbWMSLayer.WMSServiceDescription;

                for (int i = 0; i < wmsServiceDescription.LayerDescriptionCount; i++)
                {
                    IWMSLayerDescription layerDescription = wmsServiceDescription.get_LayerDescription(i);

                    ILayer ly = null;
                    // Both branches of this loop body return, so only the first top-level layer
                    // description is ever handled. The code after the loop is reached only when the
                    // service reports no layer descriptions.
                    if (layerDescription.LayerDescriptionCount == 0) //Single wmslayer
                    {
                        // A plain WMS layer is tried first; if CreateWMSLayer throws, ly stays
                        // null and the group-layer variant below is built instead.
                        try
                        {
                            ly = tbWMSLayer.CreateWMSLayer(layerDescription);
                            ly.Visible = true;
                            ly.Name = layerDescription.Name;
                            // Index 0 puts the new layer at the top of the group layer.
                            tbWMSLayer.InsertLayer(ly, 0);
                        }
                        catch (Exception) { ; }

                        if (ly == null)//alternative group layer
                        {
                            ly = tbWMSLayer.CreateWMSGroupLayers(layerDescription);
                            ly.Visible = true;
                            ly.Name = layerDescription.Name;
                            tbWMSLayer.InsertLayer(ly, 0);
                        }
                        // The projection is applied before the display properties; with oTBIMS
                        // only the projection step runs.
                        SetWMSProjection(GetSRS(src.CRS), tbWMSLayer);
                        if (!oTBIMS) SetWMSDisplayProperties(src, tbWMSLayer as ILayer);
                        return tbWMSLayer as ILayer;
                    }


                    // In the nested case the connected group layer itself is returned, renamed to
                    // the service title, and the requested layers are switched on inside it.
                    ly = (ILayer)tbWMSLayer;
                    ly.Visible = true;
                    ly.Name = wmsServiceDescription.WMSTitle;
                    List<ILayer> copyToTop = new List<ILayer>();
                    // Each dictLayers key is searched as a WMS layer Name in the capabilities tree
                    // below the top description.
                    foreach (var layer in src.dictLayers)
                    {
                        // path starts with the top title, and FindWMSLayer appends one
                        // separator-prefixed title per level down to the match, e.g.
                        // Top£Group£Roads for a layer Roads inside Group.
                        string path = layerDescription.Title;
                        IWMSLayerDescription found = FindWMSLayer(ref layerDescription, layer.Key, ref path);
                        if (found != null)
                        {
                            // RemoveEmptyEntries drops empty pieces, so empty titles add no step;
                            // the example splits into Top, Group and Roads.
                            string[] groupPath = path.Split(new char[] { '£' }, StringSplitOptions.RemoveEmptyEntries);
                            if (groupPath.Length > 0)
                            {
                                ILayer tempLay = ly;
                                // Walks down the layer tree one title per step, starting at the
                                // returned group layer; as soon as a title is not found among the
                                // children, tempLay becomes null and the walk stops.
                                for (int j = 0; j < groupPath.Length && tempLay != null; j++)
                                {
                                    tempLay = SetLayerVisibility(ref tempLay, groupPath[j]);
                                    // Matches after the first step, intermediate groups as well as
                                    // the target, are collected for the reduced layer list.
                                    if (tempLay != null && tempLay.Visible && j > 0)
                                        copyToTop.Add(tempLay);
                                }
                            }
                        }
                    }
                    // Without ListAllLayers the group keeps only the collected layers. Inserting
                    // from the end at index 0 keeps list order: for A, B, C the inserts give C,
                    // then B C, then A B C.
                    if (!src.ListAllLayers)
                    {
                        tbWMSLayer.Clear();
                        for (int cIter = copyToTop.Count - 1; cIter >= 0; cIter--)
                            tbWMSLayer.InsertLayer(copyToTop[cIter], 0);
                    }
                    SetWMSProjection(GetSRS(src.CRS), tbWMSLayer);
                    if (!oTBIMS)
                        SetWMSDisplayProperties(src, ly);
                    return ly;
                }
                // Reached only when the service reports no layer descriptions, so the empty group
                // layer is returned without a projection.
                if (!oTBIMS) SetWMSDisplayProperties(src, tbWMSLayer as ILayer);
                return tbWMSLayer as ILayer;
            }
            catch (Exception x)
            {
                msgError = x.Message;
            }
            return null;
        }

        //set the WMS spatialreference and default display properties to fit the document
        private static void SetWMSProjection(ISpatialReference projectedCS, IWMSGroupLayer wmsMapLayer)
        {
            // Set the grouplayer projection and env to the appropriate projection.
            if (projectedCS != null)
            {
                (wmsMapLayer as ILayer).SpatialReference = projectedCS;
            }
            // A map without a spatial reference takes the WMS one without asking. When factory
            // codes differ the user gets a yes/no question and only Yes replaces it; equal codes
            // leave the map alone, and a null projectedCS changes nothing.
            if (projectedCS != null)
            {
                if (mxDocument.FocusMap.SpatialReference == null || (projectedCS.FactoryCode != mxDocument.FocusMap.SpatialReference.FactoryCode && MessageBox.Show("Der Raumbezug des Datenrahmens ist unbestimmt bzw. unterscheidet sich von dem der WMS-Layer. Eine geografisch lagerichtige gemeinsame Darstellung ist deshalb eventuell nicht möglich.\r\nMöchten Sie für den Datenrahmen den Raumbezug der WMS-Layer übernehmen?", "WMS laden", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes))
                    mxDocument.FocusMap.SpatialReference = projectedCS;
            }
        }

        /// <summary>
        /// Looks for a direct child of a WMS group layer whose name equals name exactly, makes it
        /// visible and returns it; non-group layers and misses return null. Children are scanned
        /// from last to first, so with duplicate names the one at the highest index wins, and only
        /// that child's own Visible flag is set.
        /// </summary>
        private static ILayer SetLayerVisibility(ref ILayer grpLayer, string name)
        {
            if (grpLayer is IWMSGroupLayer)
            {
                for (int iter = (grpLayer as IWMSGroupLayer).Count - 1; iter >= 0; iter--)
                {
                    ILayer lrs = (grpLayer as IWMSGroupLayer).get_Layer(iter);
                    if (lrs.Name == name)
                    {
                        lrs.Visible = true;
                        return lrs;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Depth-first search of the description tree for the first layer, in child order, whose
        /// Name equals name; null if none. Each level entered adds its title to path and a failed
        /// subtree cuts it off again. For children A (with child X) and B, searching B goes
        /// path+£A, +£X, back to +£A, back to path, then +£B and returns.
        /// </summary>
        private static IWMSLayerDescription FindWMSLayer(ref IWMSLayerDescription ld, string name, ref string path)
        {
            IWMSLayerDescription fnd = null;
            for (int i = 0; i < ld.LayerDescriptionCount; i++)
            {
                IWMSLayerDescription cand = ld.get_LayerDescription(i);
                path += "£" + cand.Title;
                if (cand.Name == name)
                    return cand;
                else
                {
                    fnd = FindWMSLayer(ref cand, name, ref path);
                    if (fnd != null)
                        break;
                    else
                        path = path.Remove(path.LastIndexOf('£'));
                }
            }
            return fnd;
        }

        /// <summary>
        /// Does nothing without a document or an extent; setting the active view's extent and
        /// refreshing redraws the map there, and a failure is shown in a message box instead of
        /// being thrown.
        /// </summary>
        public static void ZoomTo(IEnvelope extent)
        {
            if (mxDocument == null || extent == null)
                return;
            try
            {
                mxDocument.ActiveView.Extent = extent;
                mxDocument.ActiveView.Refresh();
            }
            catch (Exception x)
            {
                System.Windows.Forms.MessageBox.Show(x.Message, "Fehler beim Ändern des aktuellen Ausschnitts.");
            }
        }

        #region read stored themes

        /// <summary>
        /// Streams the XML and gives each source element to the TbplusLayers entry at the same
        /// position: iter counts closed namedlayer elements, so the source inside the third
        /// namedlayer goes to index 2. Element names compare case-insensitively, and every error is
        /// swallowed, so a missing file leaves th unchanged.
        /// </summary>
        public static void UpdateThemaFromFile(ref TbplusThema th, string NameOfFile)
        {
            try
            {
                System.IO.FileStream fs = System.IO.File.OpenRead(NameOfFile);

                XmlTextReader myReader = new XmlTextReader(fs);
                int iter = 0;
                // headerFnd is passed into ReadThemaHeader and replaced by its result for each
                // layergroup element.
                bool headerFnd = false;
                // While inside a relationship element, source elements are skipped, so only a
                // layer's own source is assigned.
                bool blnRelationship = false;
                try
                {
                    // Read and add each Layer
                    while (myReader.Read())
                    {
                        XmlNodeType nType = myReader.NodeType;

                        //element
                        if (nType == XmlNodeType.Element)
                        {
                            if (myReader.Name.ToLower() == "layergroup")
                                headerFnd = ReadThemaHeader(ref th, headerFnd, myReader);
                            else if (myReader.Name.ToLower() == "relationship")
                                blnRelationship = true;
                            else if (myReader.Name.ToLower() == "source" && blnRelationship == false)
                            {
                                LayerSource lSource = null;
                                ReadDataSourceXML(myReader, ref lSource);
                                // A source whose index lies beyond the layer list throws here and
                                // is ignored, so surplus sources are dropped.
                                try
                                {
                                    th.TbplusLayers[iter].lyrSrc = lSource;
                                }
                                catch (Exception) { ; }
                            }
                        }
                        else if (nType == XmlNodeType.EndElement)
                        {
                            if (myReader.Name.ToLower() == "namedlayer")
                                iter++;
                            else if (myReader.Name.ToLower() == "relationship")
                                blnRelationship = false;
                        }
                    }
                }
                catch (Exception) { ; }
                // Also reached after a malformed document, because the inner catch swallows read
                // errors before the stream is closed.
                fs.Close();
            }
            catch (Exception) { ; }
        }
        #endregion

        #region publish to AGS

        /// <summary>
        /// Cuts the URL at the first /rest/ in any case and appends /services, e.g.
        /// x/arcgis/rest/services/A gives x/arcgis/services.
        /// </summary>
        private static string GetServiceUrl(string url)
        {
            int ep = url.ToUpper().IndexOf("/REST/");
            return url.Substring(0, ep) + "/services";
        }

        /// <summary>
        /// Takes the text after the first /services/ (10 is that marker's length), trims it and
        /// strips a trailing MapServer or FeatureServer segment in any case, e.g.
        /// x/rest/services/Folder/Roads/MapServer gives Folder/Roads.
        /// </summary>
        private static string GetServiceName(string url)
        {
            int sp = url.ToUpper().IndexOf("/SERVICES/") + 10;
            string reststr = url.Substring(sp).Trim();
            if (reststr.ToUpper().EndsWith("/MAPSERVER"))
                reststr = reststr.Substring(0, reststr.ToUpper().LastIndexOf("/MAPSERVER"));
            else if (reststr.ToUpper().EndsWith("/FEATURESERVER"))
                reststr = reststr.Substring(0, reststr.ToUpper().LastIndexOf("/FEATURESERVER"));
            return reststr;
        }

        /// <summary>
        /// Builds layers for the server object with a feature-server layer factory and returns the
        /// first feature layer found, or null. Errors reach the caller only after finally has
        /// released the factory.
        /// </summary>
        private static IFeatureLayer GetArcGisServerGroupLayer(IAGSServerObjectName3 soName)
        {
            ILayerFactory aLayerFactory = new FeatureServerLayerFactoryClass();
            try
            {
                IEnumLayer enumLayer = aLayerFactory.Create(soName);
                ILayer oLayer = enumLayer.Next();
                while (oLayer != null)
                {
                    if (oLayer is ICompositeLayer)
                    {
                        // Only direct children of a composite layer are checked; deeper nesting is
                        // not searched.
                        for (int i = 0; i < (oLayer as ICompositeLayer).Count; i++)//Groupcollayer have to be looped
                        {
                            if ((oLayer as ICompositeLayer).get_Layer(i) is IFeatureLayer)
                                return (oLayer as ICompositeLayer).get_Layer(i) as IFeatureLayer;
                        }
                    }
                    else if (oLayer is IFeatureLayer)
                    {
                        return oLayer as IFeatureLayer;
                    }
                    oLayer = enumLayer.Next();
                }               
            }
            catch
            {
                throw;
            }
            finally
            {
                // Ohne COM (Mono) ist die Fabrik ein gewöhnliches Objekt.
                if (System.Runtime.InteropServices.Marshal.IsComObject(aLayerFactory))
                    System.Runtime.InteropServices.Marshal.FinalReleaseComObject(aLayerFactory);
            }
            return null;
        }

        /// <summary>
        ///  Read Service from AGS Server
        /// </summary>
        /// <param name="gisServer">GIS-Server</param>
        /// <param name="svcName">Service Name</param>
        /// <param name="typ">Service Type</param>
        /// <returns></returns>
        private static IAGSServerObjectName3 FindServerObjectname(IAGSServerConnection gisServer, string svcName, string typ = "MapServer")
        {
            // Returns the first server object whose Type equals typ exactly and whose Name matches
            // svcName ignoring case; null once the enumeration ends without a match.
            IAGSEnumServerObjectName soNames = gisServer.ServerObjectNames;
            IAGSServerObjectName3 tbServerObjectName;
            while ((tbServerObjectName = (IAGSServerObjectName3)soNames.Next()) != null)
            {
                if (tbServerObjectName.Type == typ && tbServerObjectName.Name.ToUpper() == svcName.ToUpper())
                {
                    return tbServerObjectName;
                }
            }
            return null;
        }

        /// <summary>
        ///  Set the visibility of a map server layer and its sublayers
        /// </summary>
        /// <param name="lyr">Layer</param>
        /// <param name="visibleIds">IDs of the visible layers, null for all</param>
        private static void SetVisibility(ILayer lyr, List<int> visibleIds = null)
        {
            // Layers that are not map-server sublayers are left alone and their children are not
            // visited. With null every sublayer is shown; with a list a sublayer is shown only if
            // its LayerDescription ID is in it, so an empty list hides all. Groups pass the same
            // list to every child, so a hidden group can still hold visible children.
            IMapServerSublayer mslyr = lyr as IMapServerSublayer;
            if (mslyr == null)
                return;
            int id = mslyr.LayerDescription.ID;

            if (visibleIds == null)
            {
                lyr.Visible = true;
            }
            else if (visibleIds.Contains(id))
            {
                lyr.Visible = true;
            }
            else
            {
                lyr.Visible = false;
            }
            IMapServerGroupLayer grp = lyr as IMapServerGroupLayer;
            if (grp != null)
            {
                for (int iter = 0; iter < grp.Count; iter++)
                {
                    SetVisibility(grp.get_Layer(iter), visibleIds);
                }
            }
        }

        /// <summary>
        /// Runs TestSaveLyr on two shapefile and layer-file pairs in the same folder.
        /// </summary>
        public static void Test()
        {
            string filedir = @"E:\Projekte\";

            string file_path1 = System.IO.Path.Combine(filedir, "NORDAREX.shp");
            string file_path2 = System.IO.Path.Combine(filedir, "testsave1.lyr");

            string file_path3 = System.IO.Path.Combine(filedir, "junk.shp");
            string file_path4 = System.IO.Path.Combine(filedir, "testsave2.lyr");

            TestSaveLyr(file_path1, file_path2);
            TestSaveLyr(file_path3, file_path4);
        }

        /// <summary>
        /// Points a shapefile workspace at the file's folder and a feature class name at the file
        /// name lowercased without .shp, e.g. Roads.SHP gives roads. If the file does not exist, a
        /// table with an ObjectID and a point Shape field is created there. A feature layer is then
        /// built on the dataset name, and any exception is swallowed.
        /// </summary>
        public static void TestSaveLyr(string shpFilepath, string lyrFilepath)
        {
            FileInfo file = new FileInfo(shpFilepath);

            IWorkspaceName workspaceName = new WorkspaceNameClass();
            workspaceName.PathName = file.DirectoryName;
            workspaceName.WorkspaceFactoryProgID =
            "esriDataSourcesFile.ShapefileWorkspaceFactory";

            IDatasetName datasetName = new FeatureClassNameClass();
            datasetName.WorkspaceName = workspaceName;
            datasetName.Name = file.Name.ToLower().Replace(".shp", "");
            ((IFeatureClassName)datasetName).ShapeType = esriGeometryType.esriGeometryNull;
            try
            {
                if (!System.IO.File.Exists(shpFilepath))
                {
                    // create a field collection for the table
                    IFields fields = new FieldsClass();
                    IFieldsEdit fieldsEdit = (IFieldsEdit)fields;
                    // The collection is fixed at two slots, filled at index 0 and 1 below.
                    fieldsEdit.FieldCount_2 = 2;

                    // create the OID field
                    IField oidField = new FieldClass();
                    IFieldEdit oidFieldEdit = (IFieldEdit)oidField;
                    oidFieldEdit.Name_2 = "ObjectID";
                    oidFieldEdit.AliasName_2 = "FID";
                    oidFieldEdit.Type_2 = esriFieldType.esriFieldTypeOID;
                    fieldsEdit.set_Field(0, oidField);//OID field is mandatory

                    // create a geometry definition (Geometry type, Spatial Reference)
                    IField shapeField = new FieldClass();
                    IFieldEdit shapeFieldEdit = (IFieldEdit)shapeField;
                    shapeFieldEdit.Name_2 = "Shape";
                    shapeFieldEdit.Type_2 = esriFieldType.esriFieldTypeGeometry;

                    IGeometryDef geometryDef = null;
                    IGeometryDefEdit geometryDefEdit;

                    geometryDef = new GeometryDefClass();
                    geometryDefEdit = (IGeometryDefEdit)geometryDef;
                    geometryDefEdit.GeometryType_2 = esriGeometryType.esriGeometryPoint;
                    shapeFieldEdit.GeometryDef_2 = geometryDef;
                    fieldsEdit.set_Field(1, shapeField);//Geometry field is mandatory
                    // New, unset UIDs are passed to CreateTable as class and extension IDs.
                    UID clsid = new UIDClass();
                    UID extClsid = new UIDClass();
                    ((IFeatureWorkspace)datasetName.WorkspaceName.WorkspaceFactory.OpenFromFile(workspaceName.PathName, 0)).CreateTable(datasetName.Name, fields, clsid, extClsid, "");
                }
                FeatureLayer feature_layer = new FeatureLayerClass();
                feature_layer.DataSourceType = "Shapefile Feature Class";
                ((IDataLayer2)feature_layer).DataSourceName = (IName)datasetName;
                ((ILayer)feature_layer).Name = datasetName.Name;
            }
            catch (Exception) { ; }
        }

        /// <summary>
        /// Logger is created, and its file reset, only on the first call in the process, so later
        /// calls append to the same log. A theme that yields no map layers only gets the document
        /// cleanup at the end of the loop.
        /// </summary>
        public static void FB2AGS(TreeNode tn)
        {
            if (ArcGISFunc.Logger == null)
            {
                ArcGISFunc.Logger = new LogFile();

                ArcGISFunc.Logger.sLogFilePath = System.IO.Path.Combine(DockableWindow1Command.config.tbimsExport, "TB4AGS.log");
                ArcGISFunc.Logger.Reset();
            }
            // The first template is used for every theme document and again for the empty document
            // left open after the loop.
            string tDoc = m_application.Templates[0];

            // The result only decides whether a success line is logged; publishing continues
            // either way, and database failures then show up in the per-step catch blocks.
            if (DBConnect(ConnString,false))
            {
                ArcGISFunc.Logger.AppendLogMessage("Verbindung zur DB hergestellt:  " + ConnString + "\n");
            }
            // Shared script arguments: -w is the sd export folder with a trailing separator and -c
            // the quoted publisher setting; -s, -f and -t are appended per theme.
            string myParams = "-w " + DockableWindow1Command.config.tbimsExport + System.IO.Path.DirectorySeparatorChar + "sd" + System.IO.Path.DirectorySeparatorChar;

            myParams += " -c \"" + DockableWindow1Command.config.publisherAGS + "\"";
            string pytool = "\"" + DockableWindow1Command.ProgramDir + "\\MXD2SD.py\"";


            string fbNam = tn.Name;

            ArcGISFunc.Logger.AppendLogMessage("++++++++++ Veröffentliche Fachbereich " + fbNam + ": ++++++++++\n");
            // The same folder id is used as the -f argument, in the service URL and as the menu
            // group id.
            string fbfolderid = GenerateFBFolderId(fbNam);
            ThemaCollection tc = new ThemaCollection();
            dwThemen.FindThemes(tn, ref tc);

            ArcGISFunc.Logger.AppendLogMessage(tc.Count.ToString() + " Themen im Fachbereich gefunden\n");
            System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;
            foreach (Thema th in tc)
            {
                ///create services for data
                ///
                string pubNam = ServiceName(th);
                string pubFilNam = DockableWindow1Command.config.tbimsExport + System.IO.Path.DirectorySeparatorChar + "sd" + System.IO.Path.DirectorySeparatorChar + pubNam;
                ArcGISFunc.Logger.AppendLogMessage("---------- Veröffentliche Thema " + pubNam + ": ----------\n");
                // Each theme gets a fresh document from the template, so no layers carry over from
                // the previous theme.
                m_application.NewDocument(false, tDoc);

                IDocumentInfo2 doci = mxDocument as IDocumentInfo2;
                doci.Author = "Beispiel Geodaten AG";
                doci.Subject = th.Name;
                doci.Comments = "Letzte Änderung " + DateTime.Now.ToShortDateString();
                doci.DocumentTitle = th.Name;

                // ShowTbPlusThema fills the focus map; the layer count logged next shows what it
                // produced.
                ShowTbPlusThema((TbplusThema)th, ArcGISFunc.Logger);
                ArcGISFunc.Logger.AppendLogMessage("Anzahl der Layer im Kartendokument: " + ArcGISFunc.mxDocument.FocusMap.LayerCount.ToString() + "\n");

                bool thIsWms = IsWMSThema(th);

                // A theme whose map stays empty gets no MXD, no service and no database rows.
                if (mxDocument.FocusMap.LayerCount > 0)
                {
                    if (!thIsWms)
                    {
                        try
                        {
                            // Old rows are deleted first so the inserts replace them. A plain
                            // layer takes the next index; a composite layer's own index is skipped
                            // and its direct children get the following ones: for L0, G(c0, c1),
                            // L2 the rows are L0=0, c0=2, c1=3, L2=4.
                            DeleteLayerInfos(pubNam);
                            int iter = 0;
                            for (int k = 0; k < mxDocument.FocusMap.LayerCount; k++)
                            {
                                ILayer lyr = mxDocument.FocusMap.get_Layer(k);
                                string lyrnam = lyr.Name;
                                if (lyr is ICompositeLayer)
                                {
                                    int parent = iter;
                                    for (int j = 0; j < (lyr as ICompositeLayer).Count; j++)
                                    {
                                        iter = parent + j + 1;
                                        ILayer compLyr = (lyr as ICompositeLayer).get_Layer(j);
                                        WriteLayerInfo2DB(pubNam, iter, compLyr);
                                    }
                                }
                                else
                                {
                                    WriteLayerInfo2DB(pubNam, iter, lyr);
                                }
                                iter++;
                            }
                        }
                        catch (Exception x)
                        {
                            ArcGISFunc.Logger.AppendLogMessage("Fehler beim Schreiben der Layerinfos \r\n" + x.Message + "\n");
                        }
                    }
                    try
                    {
                        // The MXD is saved for every theme with layers, WMS or not, before the
                        // script step.
                        m_application.SaveAsDocument(pubFilNam + ".mxd", false);
                    }
                    catch (Exception x)
                    {
                        ArcGISFunc.Logger.AppendLogMessage("Fehler beim Speichern des Kartendokumentes " + pubFilNam + ".mxd\n" + x.Message + "\n");
                    }
                    if (!thIsWms)
                    {
                        string sdFile = pubFilNam + ".sd";
                        // An existing .sd is moved to .sd.old, deleting an older backup first, so
                        // only one previous definition is kept.
                        if (File.Exists(sdFile))
                        {
                            try
                            {
                                string sdOldFile = sdFile.Replace(".sd", ".sd.old");
                                if (File.Exists(sdOldFile))
                                    File.Delete(sdOldFile);
                                File.Move(sdFile, sdOldFile);
                                File.Delete(sdFile);
                            }
                            catch (Exception x)
                            {
                                ArcGISFunc.Logger.AppendLogMessage("Fehler beim Erstellen der Sicherungskopie der Service-Definition für " + pubFilNam + ".sd\n" + x.Message + "\n");
                            }
                        }
                        try
                        {
                            // Service name, folder id and quoted theme name are added to the
                            // shared arguments; an exception is logged and the theme's database
                            // rows are still written.
                            run_py_cmd(pytool, myParams + " -s " + pubNam + " -f " + fbfolderid + " -t \"" + th.Name + "\"");
                        }
                        catch (Exception x)
                        {
                            ArcGISFunc.Logger.AppendLogMessage("Fehler beim Erstellen der Servicedefinition " + pubFilNam + ".sd\n" + x.Message + "\n");
                        }
                    }
                    // name becomes the theme row's layer list: comma-joined WMS layer keys for
                    // wms, 0,1,2... for ags with one layers row per key, and 0 for themes
                    // published by the script.
                    string name = "";
                    if (thIsWms)
                    {
                        // Only the first TbplusLayer's source is read; a Typ other than wms or ags
                        // leaves name empty and writes no service row.
                        if (((TbplusThema)th).TbplusLayers != null && ((TbplusThema)th).TbplusLayers.Count > 0)
                        {
                            TbPlusLayer tbl = (th as TbplusThema).TbplusLayers[0];
                            if (tbl.lyrSrc != null && tbl.lyrSrc is WMSSource)
                            {
                                if ((tbl.lyrSrc as WMSSource).Typ == "wms")
                                {
                                    foreach (string lyr in (tbl.lyrSrc as WMSSource).dictLayers.Keys)
                                    {
                                        name += lyr + ",";
                                    }
                                    name = name.TrimEnd(',');
                                    // Trim('?') removes question marks at either end, so a URL
                                    // ending in wms? is stored ending in wms.
                                    AGService2DB(pubNam, "wms", (tbl.lyrSrc as WMSSource).MapUrl.Trim('?'), 1, "");
                                }
                                else if ((tbl.lyrSrc as WMSSource).Typ == "ags")
                                {
                                    DeleteLayerInfos(pubNam);
                                    int count = 0;
                                    foreach (string lyr in (tbl.lyrSrc as WMSSource).dictLayers.Keys)
                                    {
                                        name += count.ToString() + ",";
                                        // With lyr null, WriteLayerInfo2DB uses the key as title
                                        // and stores empty field infos and map tips.
                                        WriteLayerInfo2DB(pubNam, count, null, lyr);
                                        count++;
                                    }
                                    name = name.TrimEnd(',');
                                    AGService2DB(pubNam, ((tbl.lyrSrc as WMSSource).isTiled ? "ags_tiled" : "ags_dynamic"), (tbl.lyrSrc as WMSSource).MapUrl, 1, "");
                                }
                            }
                        }
                    }
                    else
                    {
                        name = "0";
                        // The URL is serverAdress + /rest/services/ + folder id + / + service name
                        // + /MapServer.
                        AGService2DB(pubNam, "ags_dynamic", DockableWindow1Command.config.serverAdress + "/rest/services/" + fbfolderid + "/" + pubNam + "/MapServer", 1, "");
                    }

                    // A non-empty index from GetLyrIdx leads to an UPDATE of that theme row; an
                    // empty string inserts a new row.
                    string lyrIdx = GetLyrIdx(pubNam);
                    try
                    {
                        string metap = "";
                        if (lyrIdx != "")
                        {
                            // Commands are created lazily on the shared adapter and bound to conn;
                            // text and parameters are reset each time because the same command
                            // objects serve the other writers.
                            if (dba.UpdateCommand == null)
                            { dba.UpdateCommand = new Npgsql.NpgsqlCommand(); dba.UpdateCommand.Connection = conn; }

                            // @idx is bound as a string and cast to integer in SQL, and metadata
                            // is always written as an empty string.
                            dba.UpdateCommand.CommandText = "UPDATE thema SET title=@title, name=@name, service=@service, metadata=@metadata WHERE idx=CAST(@idx AS integer)";
                            dba.UpdateCommand.Parameters.Clear();
                            dba.UpdateCommand.Parameters.AddWithValue("@title", th.Name ?? "");
                            dba.UpdateCommand.Parameters.AddWithValue("@name", name);
                            dba.UpdateCommand.Parameters.AddWithValue("@service", pubNam ?? "");
                            dba.UpdateCommand.Parameters.AddWithValue("@metadata", metap);
                            dba.UpdateCommand.Parameters.AddWithValue("@idx", lyrIdx);
                            Logger.AppendLogMessage("Thema SQL: " + dba.UpdateCommand.CommandText + "\n");
                            Int32 i = dba.UpdateCommand.ExecuteNonQuery();
                            Logger.AppendLogMessage("Thema Result: " + i.ToString() + "\n");

                        }
                        else
                        {
                            if (dba.InsertCommand == null)
                            { dba.InsertCommand = new Npgsql.NpgsqlCommand(); dba.InsertCommand.Connection = conn; }

                            dba.InsertCommand.CommandText = "INSERT INTO thema (thema, service, name, title, metadata) VALUES(@thema, @service, @name, @title, @metadata)";
                            dba.InsertCommand.Parameters.Clear();
                            dba.InsertCommand.Parameters.AddWithValue("@thema", pubNam ?? "");
                            dba.InsertCommand.Parameters.AddWithValue("@service", pubNam ?? "");
                            dba.InsertCommand.Parameters.AddWithValue("@name", name);
                            dba.InsertCommand.Parameters.AddWithValue("@title", th.Name ?? "");
                            dba.InsertCommand.Parameters.AddWithValue("@metadata", metap);
                            Logger.AppendLogMessage("Thema SQL: " + dba.InsertCommand.CommandText + "\n");
                            System.Int32 i = dba.InsertCommand.ExecuteNonQuery();
                            Logger.AppendLogMessage("Thema Result: " + i.ToString() + "\n");
                        }
                    }
                    catch (Exception x)
                    {
                        ArcGISFunc.Logger.AppendLogMessage("Datenbankabfrage fehlgeschlagen (Schreiben der Themen-Infos)\r\n" + x.Message + "\n");
                    }
                }
                // Runs for every theme, even one without layers, clearing layers, surrounds and
                // selection and marking the document clean so it is not counted as having unsaved
                // edits.
                try
                {
                    Logger.AppendLogMessage("MXD aufräumen");
                    ArcGISFunc.mxDocument.FocusMap.ClearLayers();
                    ArcGISFunc.mxDocument.FocusMap.ClearMapSurrounds();
                    ArcGISFunc.mxDocument.FocusMap.ClearSelection();
                    (m_application.Document as IDocumentDirty2).SetClean();


                }
                catch (Exception x)
                {
                    ArcGISFunc.Logger.AppendLogMessage("MXD aufräumen fehlgeschlagen \r\n" + x.Message + "\n");
                }
            }
            // After the loop an empty document from the template stays open.
            m_application.NewDocument(false, tDoc);


            // Single-quoted JSON-like text: an array of the menu entries. Each AddMenuItems entry
            // ends with a comma, which is trimmed after the last one.
            string fb = "{'name':'" + fbNam + "','id':'" + fbfolderid + "','parent':'fb','type':'group','keep':true},";
            // AddMenuItems extends fb by reference with the entries below this group.
            AddMenuItems(ref fb, "", fbfolderid, tn);
            fb = "[" + fb.TrimEnd(',') + "]";
            Logger.AppendLogMessage("JSON " + fb + "\n");
            // JSON2FB receives the node name and the menu array; its return value is only logged.
            string fbNumber = JSON2FB(fbNam, fb);
            Logger.AppendLogMessage("laufende Nummer FB" + fbNumber + "\n");
            // The shared connection is closed once after all themes, so every database step in the
            // loop relies on it staying open.
            if (conn != null && conn.State == System.Data.ConnectionState.Open)
                conn.Close();
            System.Windows.Forms.Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Removes every layers row of the theme. Failures are logged, not thrown, so FB2AGS
        /// carries on and the following inserts then add to any rows left behind.
        /// </summary>
        private static void DeleteLayerInfos(string sThema)
        {
            try
            {
                if (dba.DeleteCommand == null)
                { dba.DeleteCommand = new Npgsql.NpgsqlCommand(); dba.DeleteCommand.Connection = conn; }

                dba.DeleteCommand.CommandText = "DELETE FROM layers WHERE thema=@thema RETURNING thema";
                dba.DeleteCommand.Parameters.Clear();
                dba.DeleteCommand.Parameters.AddWithValue("@thema", sThema ?? "");
                dba.DeleteCommand.ExecuteNonQuery();
            }
            catch (Exception x)
            {
                ArcGISFunc.Logger.AppendLogMessage("Datenbankabfrage fehlgeschlagen (DeleteLayerInfos)\r\n" + x.Message + "\n");
            }
        }

        /// <summary>
        /// Inserts one layers row for theme and idx. Feature layers store a JSON array of their
        /// visible fields and map tips taken from the display expression; other layers, or null,
        /// store empty strings, and with lyr null the title is lyrName. Errors are logged, not
        /// thrown.
        /// </summary>
        private static void WriteLayerInfo2DB(string sThema, int idx, ILayer lyr, string lyrName = "")
        {
            try
            {
                string FieldInfo = "";
                string Maptips = "";
                if (lyr != null && lyr is IFeatureLayer)
                {
                    // Visible fields become name/alias objects in this array; a layer without
                    // ILayerFields yields [].
                    FieldInfo = "[";
                    ILayerFields lf = lyr as ILayerFields;
                    if (lf != null)
                    {
                        for (int cField = 0; cField < lf.FieldCount; cField++)
                        {
                            IFieldInfo fi = lf.get_FieldInfo(cField);
                            if (fi.Visible == true)
                            {
                                string name = lf.get_Field(cField).Name;
                                // For three-part names (db.table.field) only table and field are kept.
                                string[] s = name.Split(new char[] { '.' });
                                // With more than three parts still only the second and third are
                                // kept, e.g. a.b.c.d gives b.c.
                                if (s.Length > 2)
                                    name = s[1] + "." + s[2];

                                FieldInfo += "{\"name\":\"" + name + "\",\"alias\":\"" + fi.Alias + "\"},";
                            }
                        }
                        FieldInfo = FieldInfo.TrimEnd(',');
                    }
                    FieldInfo += "]";
                    IDisplayString lyrDis = lyr as IDisplayString;
                    // Only VBScript and JScript expressions are converted; for any other parser
                    // Maptips stays empty.
                    if (lyrDis.ExpressionProperties != null)
                    {
                        if (lyrDis.ExpressionProperties.ExpressionParser.Name == "VBScript")
                        {
                            // VBScript: &vbnewline becomes a line break, then every & and double
                            // quote is removed, e.g. [NAME]&vbnewline&[TYPE] gives [NAME]<br
                            // />[TYPE]. Replace is case-sensitive, so only lowercase vbnewline
                            // matches.
                            Maptips = lyrDis.ExpressionProperties.Expression.Replace("&vbnewline", "<br />").Replace("&", "").Replace("\"", "");
                        }
                        else if (lyrDis.ExpressionProperties.ExpressionParser.Name == "JScript")
                        {
                            // JScript: a literal \n becomes a line break, and \r, every + and
                            // every double quote are removed, so [NAME] + "\n" + [TYPE] gives
                            // [NAME] with spaces, <br /> and [TYPE], the spaces kept.
                            Maptips = lyrDis.ExpressionProperties.Expression.Replace("\\n", "<br />").Replace("\\r", "").Replace("+", "").Replace("\"", "");
                        }
                        string fieldN = "";
                        // Each pass replaces the bracketed text returned by getBetween with ${...}
                        // in upper case, e.g. [Name] becomes ${NAME}; the loop ends when
                        // getBetween returns an empty string.
                        do
                        {
                            fieldN = getBetween(Maptips, "[", "]");
                            Maptips = Maptips.Replace("[" + fieldN + "]", "${" + fieldN.ToUpper() + "}");
                        } while (fieldN != string.Empty);
                    }
                }

                // Rows cached in the layers table of dsgfimap are cleared before the insert.
                if (dsgfimap.Tables.Contains("layers") && dsgfimap.Tables["layers"].Rows.Count > 0)
                    dsgfimap.Tables["layers"].Clear();

                // InsertCommand is shared with the theme insert in FB2AGS, so its text and
                // parameters are set anew on every call.
                if (dba.InsertCommand == null)
                { dba.InsertCommand = new Npgsql.NpgsqlCommand(); dba.InsertCommand.Connection = conn; }

                dba.InsertCommand.CommandText = "INSERT INTO layers (thema, idx, title, fieldinfos,maptips) VALUES(@thema, @idx, @title, @fieldinfos, @maptips)";
                dba.InsertCommand.Parameters.Clear();
                dba.InsertCommand.Parameters.AddWithValue("@thema", sThema ?? "");
                dba.InsertCommand.Parameters.AddWithValue("@idx", idx);
                dba.InsertCommand.Parameters.AddWithValue("@title", (lyr != null ? lyr.Name : lyrName) ?? "");
                dba.InsertCommand.Parameters.AddWithValue("@fieldinfos", FieldInfo ?? "");
                dba.InsertCommand.Parameters.AddWithValue("@maptips", Maptips ?? "");

                Logger.AppendLogMessage("WriteLayerInfo2DB SQL: " + dba.InsertCommand.CommandText + "\n");
                System.Int32 i = dba.InsertCommand.ExecuteNonQuery();
                Logger.AppendLogMessage("WriteLayerInfo2DB Result: " + i.ToString() + "\n");
            }
            catch (Exception x)
            {
                ArcGISFunc.Logger.AppendLogMessage("Datenbankabfrage fehlgeschlagen (WriteLayerInfo2DB)\r\n" + x.Message + "\n");
            }
        }

        #endregion
    }
}
