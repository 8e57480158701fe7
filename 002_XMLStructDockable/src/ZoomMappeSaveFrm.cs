/*
 * A dialog saves a named map extent as an XML file and registers it in the shared configuration.
 * The user picks one of three sources: the current map view, the envelope of the layer's selected
 * features, or a Dissolve of the layer by chosen fields. The Dissolve gives one extent per
 * distinct combination of field values. btnSave_Click fills dictExtents, works out the file name,
 * and writes a Zoom element that holds data source details, the selected fields and the extents.
 * For a database source it also sets up a zooms table and triggers, so later edits to the source
 * tables update a change timestamp.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ESRI.ArcGIS.ADF;
using System.Linq;
using System.Windows.Forms;

using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Catalog;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Output;
using ESRI.ArcGIS.DataSourcesGDB;
using ESRI.ArcGIS.DataSourcesRaster;
using ESRI.ArcGIS.DataSourcesFile;
using ESRI.ArcGIS.Geoprocessing;
using System.Xml;
using ESRI.ArcGIS.CartoUI;
using ESRI.ArcGIS.esriSystem;
using System.ComponentModel;


namespace XMLStructDockable 
{
    public partial class ZoomMappeSaveFrm : Form
    {
		
		/// <summary>
		/// Read when several extents are written, to build the text of the Fields element under
		/// Table.
		/// </summary>
		List<DissolveField> lFields;
		/// <summary>
		/// Extents collected by one save, cleared at its start. The key is either the name the user
		/// entered or, in Dissolve mode, the concatenated presentation of one row's field values.
		/// </summary>
		Dictionary<string, SmallExtent> dictExtents;
        /// <summary>
        /// Spatial reference factory code written to the Zoom element's EPSG attribute. It starts
        /// empty and is set here only in current-view mode.
        /// </summary>
        string EPSG;
        /// <summary>
        /// Layer and source being saved. Starts null and is read by selection mode, Dissolve mode
        /// and the data-source output.
        /// </summary>
        TbPlusLayer tbLyr;
        private IContainer components;
        private Button btnAbbrechen;
        private Button btnSave;
		private RadioButton rbAktAusschnitt;
		private RadioButton rbSelektion;
		private RadioButton rbDef;
		private GroupBox gpDef;
		private ComboBox cbTrenner;
		private Label label1;
		private CheckedListBox cbFields;
		private Button btnUp;
		private Button btnDown;
    
        #region Constructor

        public ZoomMappeSaveFrm()
        {
            InitializeComponent();
			// Assigning SelectedIndex raises cbTrenner_SelectedIndexChanged. At this point no
			// field is selected, so no DissolveField is changed.
			cbTrenner.Items.AddRange(DissolveField.arTrenner);
			cbTrenner.SelectedIndex = 0;
            tbLyr = null;
            EPSG = "";
			dictExtents = new Dictionary<string, SmallExtent>();
			GetZooms();
        }
		/// <summary>
		/// Enables the field group, its buttons, the separator list and the field list together.
		/// GetZooms runs only when Dissolve mode is switched on.
		/// </summary>
		private void rbDef_CheckedChanged(object sender, EventArgs e)
		{
			gpDef.Enabled = rbDef.Checked;
			btnUp.Enabled = gpDef.Enabled;
			btnDown.Enabled = gpDef.Enabled;
			cbTrenner.Enabled = gpDef.Enabled;
			cbFields.Enabled = gpDef.Enabled;
			if(gpDef.Enabled == true) 
				GetZooms();
		}
		/// <summary>
		/// Fires both when the selection option is checked and when it is unchecked, so GetZooms
		/// runs either way.
		/// </summary>
		private void rbSelektion_CheckedChanged(object sender, EventArgs e)
		{
			GetZooms();
		}
        #endregion

        private void btnAbbrechen_Click(object sender, EventArgs e)
        {
            // Abort closes the modal dialog without saving; the caller can tell this apart from
            // OK.
            this.DialogResult = System.Windows.Forms.DialogResult.Abort;
            return;
        }

        /// <summary>
        /// Zeigt einen Eingabedialog für den Namen des Betrachtungsraums
        /// </summary>
        private string GetNameZoomMappe()
        {
            // An empty string doubles as the cancel signal: btnSave_Click stops when the resulting
            // file name is "".
            string name = "";
            if (System.Windows.Forms.DialogResult.OK == Utils.InputBox("Betrachtungsraum bezeichnen", @"Bitte legen Sie einen Namen für den Betrachtungsraum fest.", ref name))
                return name;
            return "";
        }
        /// <summary>
        /// Writes LowerLeft (Xmin, Ymin) and UpperRight (Xmax, Ymax) under parent, or nothing if
        /// the extent is empty or any argument is null.
        /// </summary>
        private void AddExtentXML(XmlDocument docXML, XmlNode parent, SmallExtent ext)
        {
            if (docXML == null || parent == null || ext == null) return;
            if (!ext.IsEmpty())
            {
                XmlNode lowerLeft = docXML.CreateElement(@"LowerLeft");
                // Commas become dots, so a value printed as 4512345,67 under a comma-decimal
                // culture is stored as 4512345.67.
                lowerLeft.Attributes.Append(docXML.CreateAttribute(@"Xmin")).InnerText = ext.LLX.ToString().Replace(',', '.');
                lowerLeft.Attributes.Append(docXML.CreateAttribute(@"Ymin")).InnerText = ext.LLY.ToString().Replace(',', '.');
                parent.AppendChild(lowerLeft);
            }
            if (!ext.IsEmpty())
            {
                XmlNode upperRight = docXML.CreateElement(@"UpperRight");
                upperRight.Attributes.Append(docXML.CreateAttribute(@"Xmax")).InnerText = ext.URX.ToString().Replace(',', '.');
                upperRight.Attributes.Append(docXML.CreateAttribute(@"Ymax")).InnerText = ext.URY.ToString().Replace(',', '.');
                parent.AppendChild(upperRight);
            }
            return ;
        }
        /// <summary>
        /// Speichert den Betrachtungsraum
        /// </summary>
        private void btnSave_Click(object sender, EventArgs e)
        {
			// Clearing first keeps extents from an earlier, aborted click out of this save.
			dictExtents.Clear();
			this.Cursor = Cursors.WaitCursor;
			List<XmlNode> lokXMLAttr = new List<XmlNode>();
			XmlDocument docXML = new XmlDocument();
			try
			{
				if (rbAktAusschnitt.Checked == true)
				{
					IActiveView pActiveView = XMLStructDockable.ArcGISFunc.mxDocument.ActiveView;
					EPSG = pActiveView.Extent.SpatialReference.FactoryCode.ToString();
					SmallExtent ext = new SmallExtent();
					ext.LLX = pActiveView.Extent.LowerLeft.X;
					ext.LLY = pActiveView.Extent.LowerLeft.Y;
					ext.URX = pActiveView.Extent.UpperRight.X;
					ext.URY = pActiveView.Extent.UpperRight.Y;
					// If the name prompt is cancelled, the extent is stored under "". The
					// single-entry rule then makes "" the file name, and the save stops before
					// anything is written.
					dictExtents.Add(GetNameZoomMappe(), ext);
				}
		
				else if (rbSelektion.Checked == true)
				{
					if (tbLyr.agLayer is IFeatureSelection)//zur Sicherheit noch einmal selbst zum ISelectionSet casten (sonst problematisch beim Einfügen in das ITable (nach Query auf Selektion)
					{
						ISelectionSet selSet = ((tbLyr.agLayer as IFeatureSelection).SelectionSet);
						if (selSet != null)
						{
							// The selection set feeds a geometry enumerator. The geometry built
							// from it yields one envelope covering the selected features.
							IEnumGeometry enumGeom = new EnumFeatureGeometryClass();
							((IEnumGeometryBind)enumGeom).BindGeometrySource(null, selSet);

							IGeometryFactory geomFactory = new GeometryEnvironmentClass();
							IGeometry outGeometry = geomFactory.CreateGeometryFromEnumerator(enumGeom);

							SmallExtent ext = new SmallExtent();
							ext.LLX = outGeometry.Envelope.LowerLeft.X;
							ext.LLY = outGeometry.Envelope.LowerLeft.Y;
							ext.URX = outGeometry.Envelope.UpperRight.X;
							ext.URY = outGeometry.Envelope.UpperRight.Y;
							dictExtents.Add(GetNameZoomMappe(), ext);

						}
					}
				}
				else
				{
					string oldName = null;
					try
					{
						// Dissolve mode needs at least one checked field; otherwise nothing is
						// saved.
						if (cbFields.CheckedItems == null || cbFields.CheckedItems.Count <= 0)
						{
							MessageBox.Show("Es wurden keine Felder ausgewählt, die zusammengefasst werden können.");
							return;
						}
						string attrDissolve = "";
						// The field string for the Dissolve and the XML field nodes are both built
						// from the checked items in their list order. That order later decides how
						// each row key is assembled.
						for (int iChk = 0; iChk < cbFields.CheckedItems.Count; iChk++ )
						{
							DissolveField df = (cbFields.CheckedItems[iChk] as DissolveField);
							if (df != null)
							{
								// ShowPres is off only while ToString and ToStringXML run, then it
								// is switched back on for the list display.
								df.ShowPres = false;//für Dissolve temporär ausblenden
								attrDissolve += "; " + df.ToString();
								lokXMLAttr.Add(df.ToStringXML(docXML));
								df.ShowPres = true;
							}
						}
						// For fields A and B the loop gives "; A; B", and TrimStart leaves " A; B"
						// with a leading space.
						attrDissolve = attrDissolve.TrimStart(';');

						// The Dissolve output goes to the current scratch workspace, or the
						// default one if there is none.
						IScratchWorkspaceFactory2 tempWsF = new ScratchWorkspaceFactoryClass() as IScratchWorkspaceFactory2;
						IWorkspace outWS = null;

						try
						{
							if (tempWsF.CurrentScratchWorkspace != null)
								outWS = tempWsF.CurrentScratchWorkspace;
							else
								outWS = tempWsF.DefaultScratchWorkspace;	
						}
						catch (Exception ex)
						{
							MessageBox.Show("Konnte keinen temporären Workspace erstellen");
							return;
						}
						IGeoProcessor2 gp = new GeoProcessorClass();
						// Allows the fixed output name from an earlier run to be replaced.
						gp.OverwriteOutput = true;
						// Ein VariantArray zum Übergeben der Parameter erstellen
						IVariantArray parameter = new VarArrayClass();
						// Das Inputfeature zuweisen
						
						oldName = tbLyr.agLayer.Name;
						// The layer is renamed, so the output class is always
						// tempZoomLyr_dissolve676. The old name is restored on every exit path
						// below that reaches oldName.
						tbLyr.agLayer.Name = "tempZoomLyr";
						// File-based sources are passed to the tool as a full path; other sources
						// are passed by layer name.
						if (tbLyr.lyrSrc is ShapeSource || tbLyr.lyrSrc is ImgCatSource)
						{
							parameter.Add((tbLyr.lyrSrc.Dir + @"\" + tbLyr.lyrSrc.File));
						}
						else
						{
							if ((tbLyr.agLayer as IFeatureLayer).Name.Contains('.') || (tbLyr.agLayer as IFeatureLayer).Name.Contains(' '))
							{
								MessageBox.Show("Der Name des ausgewählten Layers darf keine Sonderzeichen enthalten, bitte benennen Sie ihn um und wiederholen den Vorgang erneut.", "nicht erlaubte Zeichen im Layernamen", MessageBoxButtons.OK, MessageBoxIcon.Information);
								return;
							}
							parameter.Add((tbLyr.agLayer as IFeatureLayer).Name);
						}
						
						// Den Speicherort des Outputs zuweisen, zum Test den Scratchworkspace
						parameter.Add(outWS.PathName + @"\" + tbLyr.agLayer.Name + "_dissolve676");
						// Das Feld für die Dissolve-Operation zuweisen
						parameter.Add(attrDissolve);
						// The statistics parameter counts object IDs per group. It adds a
						// COUNT_<OID field> column to the output, which is read back below.
						parameter.Add((tbLyr.agLayer as IFeatureLayer).FeatureClass.OIDFieldName + " COUNT");
						// Mehrteilige Features im Ergebnis zulassen
						parameter.Add("MULTI_PART");
						// Die Linien für die Outlines Dissolven (Löscht alle Linien im Umgriff zweier Attributgleicher Features)
						parameter.Add("DISSOLVE_LINES");
						// Die Operation durchführen
						ITrackCancel pTrackCancel = new ESRI.ArcGIS.Display.CancelTrackerClass();
						try
						{
							// The tool is called by name. A thrown exception goes to the catch
							// that shows the geoprocessor's error messages.
							IGeoProcessorResult2 gpResult = gp.Execute("Dissolve_management", parameter, pTrackCancel) as IGeoProcessorResult2 ;
							if (gpResult.Status == esriJobStatus.esriJobSucceeded)
							{
								try
								{
									IDataset ds;
									IEnumDataset eds = outWS.get_Datasets(esriDatasetType.esriDTFeatureClass);


									if (eds != null)
									{
										// Splits the field string with the same separators used to
										// build it and drops empty parts, so " A; B" gives the two
										// field names.
										string[] flds = attrDissolve.Split(DissolveField.arTrim, StringSplitOptions.RemoveEmptyEntries);
										if (flds != null && flds.Length > 0)
										{
											while ((ds = eds.Next()) != null)
											{
												// Only the feature class created by this run is
												// read; any other feature class in the scratch
												// workspace is skipped.
												if (ds.Name == tbLyr.agLayer.Name + "_dissolve676")
												{
													string subFlds = ((ds as IFeatureClass).OIDFieldName + ", " + (ds as IFeatureClass).ShapeFieldName + ", COUNT_" + (tbLyr.agLayer as IFeatureLayer).FeatureClass.OIDFieldName);
													foreach (string fld in flds)
														subFlds += ", " + fld;
													ITable tbl = ds as ITable;
													if (tbl != null)
													{
														IQueryFilter qf = new QueryFilterClass();
														qf.SubFields = subFlds;
														(qf as IQueryFilterDefinition).PostfixClause = "ORDER BY " + String.Join(",", flds);//sortieren nach allen ausgewählten Attributfeldern
														int[] ixFlds = new int[flds.Length];
														for (int iixFlds = 0; iixFlds < flds.Length; iixFlds++)
															ixFlds[iixFlds] = tbl.FindField(flds[iixFlds].Trim());
														using (ComReleaser co = new ComReleaser())
														{
															ICursor cursor = tbl.Search(qf, true);
															// The ComReleaser frees the cursor when the using
															// block ends, even if reading throws.
															co.ManageLifetime(cursor);
															IRow row = null;
															while ((row = cursor.NextRow()) != null)
															{
																string keyDict = "";
																// The key joins each field's presentation string,
																// formatted by the matching checked DissolveField
																// and its separator. Two rows with equal values
																// therefore get equal keys.
																for (int iflds = 0; iflds < flds.Length; iflds++)
																	if (iflds < cbFields.CheckedItems.Count)
																	{
																		DissolveField df = (cbFields.CheckedItems[iflds] as DissolveField);
																		if (df != null)
																			keyDict += df.ToStringPres(Convert.ToString(row.get_Value(ixFlds[iflds])));
																	}
																if (row is IFeature)
																{
																	// A key seen again widens the stored extent with
																	// min/max. A new key gets a fresh extent.
																	if (dictExtents.ContainsKey(keyDict))
																	{
																		dictExtents[keyDict].LLX = Math.Min(dictExtents[keyDict].LLX, (row as IFeature).Extent.LowerLeft.X);
																		dictExtents[keyDict].LLY = Math.Min(dictExtents[keyDict].LLY, (row as IFeature).Extent.LowerLeft.Y);
																		dictExtents[keyDict].URX = Math.Max(dictExtents[keyDict].URX, (row as IFeature).Extent.UpperRight.X);
																		dictExtents[keyDict].URY = Math.Max(dictExtents[keyDict].URY, (row as IFeature).Extent.UpperRight.Y);
																	}
																	else
																	{
																		SmallExtent ext = new SmallExtent();
																		ext.LLX = (row as IFeature).Extent.LowerLeft.X;
																		ext.LLY = (row as IFeature).Extent.LowerLeft.Y;
																		ext.URX = (row as IFeature).Extent.UpperRight.X;
																		ext.URY = (row as IFeature).Extent.UpperRight.Y;
																		dictExtents.Add(keyDict, ext);
																	}
																	// Only the X width is tested. A point at (1000,
																	// 2000) becomes 950, 1950 to 1050, 2050, so the
																	// stored extent is never a single coordinate.
																	if (dictExtents[keyDict].LLX == dictExtents[keyDict].URX)
																	{//wenn es nur eine Koordinate gibt
																		SmallExtent ext = new SmallExtent();
																		ext.LLX = dictExtents[keyDict].LLX - 50;
																		ext.LLY = dictExtents[keyDict].LLY - 50;
																		ext.URX = dictExtents[keyDict].URX + 50;
																		ext.URY = dictExtents[keyDict].URY + 50;
																		dictExtents[keyDict] = ext;
																	}
																}
															}
														}
													}
												}
												
											}
										}
									}
								}
								catch (Exception ex)
								{
									// Yes keeps going with the extents found so far. No restores
									// the layer name and stops without saving.
									if (System.Windows.Forms.DialogResult.No == MessageBox.Show(" Bei der Auswertung des Dissolving trat folgender Fehler auf:\r\n" + ex.StackTrace + "\r\n\r\nSoll der Vorgang trotzdem fortgesetzt und möglicherweise schon ermittelte Betrachtungsräume gespeichert werden? ", "Fehler beim Auswerten des Dissolve-Ergebnisses", MessageBoxButtons.YesNo, MessageBoxIcon.Question))
										{ tbLyr.agLayer.Name = oldName; return; }
								}
							}
							// Reached after the result has been handled, whether or not the job
							// succeeded, so the temporary name is undone.
							tbLyr.agLayer.Name = oldName;
						}
						catch (System.Exception ex)
						{
							// Severity 2 asks the geoprocessor for its error messages only.
							object sev = 2;
							MessageBox.Show(gp.GetMessages(ref sev), "Fehler beim Dissolve-Vorgang", MessageBoxButtons.OK, MessageBoxIcon.Error);
							tbLyr.agLayer.Name = oldName;
							return;
						}
						// Redraws the table of contents after the rename and restore.
						XMLStructDockable.ArcGISFunc.mxDocument.CurrentContentsView.Refresh(null);
					}
					catch (Exception ex)
					{
						// Nothing is saved; a renamed layer gets its name back.
						if (oldName != null)
							tbLyr.agLayer.Name = oldName;
						MessageBox.Show(ex.Message, "Fehler beim Dissolve-Vorgang", MessageBoxButtons.OK, MessageBoxIcon.Error);
						return;
					}
					}
				
				string fileName = "";
				// One extent uses its key as the file name, which in the first two modes is the
				// name already entered. Several extents need a separate name for the whole set.
				if (dictExtents.Count == 1)
					fileName = dictExtents.Keys.First();
				else
					fileName = GetNameZoomMappe();
				if (fileName == "")
					return;//falscher Name

                string SaveName="";
                // An existing name reuses its file path after the user confirms the overwrite.
                // Otherwise a new path is built in the zooms directory.
                if (DockableWindow1Command.config.dictZooms.ContainsKey(fileName))
                {
                    if (MessageBox.Show("Es existiert bereits ein gleichnamiger Betrachtungsraum. Soll dieser überschrieben werden?", "Betrachtungsraum überschreiben?", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.No)
                        return;
                    SaveName = DockableWindow1Command.config.dictZooms[fileName];
                }
                else
                {
                    // Date and time parts are joined without padding or separators to make a file
                    // name that is unique in practice.
                    String baseName = "zc_" + System.DateTime.Now.Day + System.DateTime.Now.Month + System.DateTime.Now.Year + System.DateTime.Now.Hour + System.DateTime.Now.Minute + System.DateTime.Now.Second;
                    SaveName = DockableWindow1Command.config.ZoomsDir + System.IO.Path.DirectorySeparatorChar + baseName + ".xml";
                }
					
                //Datei schreiben
                //Zoom
                //Attribute
                //DBSrc
				
                XmlNode zoom = docXML.CreateElement("Zoom");
                // Zoom is the root element. Its text is the path of the file it is saved to.
                zoom.Attributes.Append(docXML.CreateAttribute(@"Creator")).InnerText = "ArcGIS";
                zoom.Attributes.Append(docXML.CreateAttribute(@"ZoomMappe")).InnerText = fileName;
                zoom.Attributes.Append(docXML.CreateAttribute(@"EPSG")).InnerText = EPSG;
                // The Date attribute uses the en-US general format regardless of the machine
                // culture.
                var cultureInfo = System.Globalization.CultureInfo.CreateSpecificCulture(@"en-US");
                zoom.Attributes.Append(docXML.CreateAttribute(@"Date")).InnerText = DateTime.Now.ToString(@"G", cultureInfo);
                zoom.InnerText = SaveName;
                docXML.AppendChild(zoom);
                //XML-Deklaration einfügen
                XmlDeclaration xmldecl;
                xmldecl = docXML.CreateXmlDeclaration(@"1.0", null, null);
                // The declaration is inserted before the root after the root has been added, so it
                // becomes the first node.
                docXML.InsertBefore(xmldecl, zoom);

                // Data source details are written under Zoom for any known source, not only for
                // databases.
                if (tbLyr != null && tbLyr.lyrSrc != null)
                {
                    XMLStructDockable.ArcGISFunc.WriteXMLDataSource(docXML, tbLyr.lyrSrc, zoom);
                }
                bool newConEstablished = false;
                if (tbLyr != null && tbLyr.lyrSrc is DBSource)
                {                
                    // Opens the database workspace of the source so the change-tracking objects
                    // can be created there.
                    IWorkspace pWorkSpace = XMLStructDockable.ArcGISFunc.OpenConnection(tbLyr.lyrSrc as DBSource, ref newConEstablished,false);
                    IEnumDatasetName tableDatasetName = pWorkSpace.get_DatasetNames(esriDatasetType.esriDTTable);
                    IDatasetName tableName = tableDatasetName.Next();
                    bool existsZoomTable = false;
                    string queryString = "";
                    string[] strKey = (tbLyr.lyrSrc as DBSource).Connection.Split('/');
                    string searchTable = "";
                    try
                    {
                        if (strKey != null && strKey.Length > 0)
                            searchTable += strKey[strKey.Length - 1] + ".";
                        while (tableName != null)
                        {
                            if (tableName.Name == (searchTable + "public.zooms"))
                            {
                                existsZoomTable = true;
                                break;
                            }
                            tableName = tableDatasetName.Next();
                        }
                        // The table and its PL/pgSQL function are created only when the table was
                        // not found. The function takes the source table name as its first trigger
                        // argument and inserts or updates that table's changedate.
                        if (existsZoomTable == false)
                        {
                            queryString = "CREATE TABLE public.zooms " +
                                "(srctable character varying(255), changedate timestamp" +
                                ") WITH (OIDS=FALSE);";
                            pWorkSpace.ExecuteSQL(queryString);
                            queryString = "CREATE OR REPLACE FUNCTION public.updatezooms() RETURNS trigger AS $BODY$ " +
                            "DECLARE myTable TEXT; " +
                            "BEGIN " +
                            "myTable=TG_ARGV[0]; " +
                            "IF EXISTS (SELECT 1 FROM zooms WHERE srctable=myTable) THEN " +
                                "UPDATE zooms SET changedate= NOW() WHERE srctable=myTable; " +
                            "ELSE " +
                                "INSERT INTO zooms(srctable,changedate) VALUES(myTable, NOW()); " +
                            "END IF; " +
                            "RETURN NEW; " +
                            "END; " +
                            "$BODY$ LANGUAGE plpgsql VOLATILE COST 100;";
                            pWorkSpace.ExecuteSQL(queryString);
                        }

                        try
                        {
                            // One trigger is created per table of the source. The table name is
                            // passed as a string literal with single quotes doubled. A table that
                            // has its trigger from an earlier save does not stop the others.
                            foreach (string table in (tbLyr.lyrSrc as DBSource).Tables)
                            {
                                // Without FOR EACH ROW, PostgreSQL fires this trigger once per
                                // statement.
                                queryString = "CREATE TRIGGER trig_upd_zooms AFTER " +
                                     " INSERT OR UPDATE OR DELETE ON " + table +
                                     " EXECUTE PROCEDURE public.updatezooms('" + (table ?? "").Replace("'", "''") + "');";
                                try { pWorkSpace.ExecuteSQL(queryString); }
                                catch (System.Exception) { }
                            }
                        }
                        catch (System.Exception ex)
                        {
                        }
                    }
                    catch (System.Exception ex)
                    {
                        // A failure here is only reported; the XML file is still written and
                        // registered.
                        MessageBox.Show("Es ist ein Fehler beim Anlegen der Tabelle 'Zooms' aufgetreten. Möglicherweise funktioniert die "
                             + "Update-Automatik nicht richtig.\n\n" + ex.Message, "Betrachtungsraum speichern");
                    }
                    
                }
                // Only Dissolve mode fills lokXMLAttr, so the Fields element appears only for
                // field-defined extents.
                if (lokXMLAttr.Count > 0)
                {
                    XmlNode attrNode = docXML.CreateElement("Fields");
                    foreach (XmlNode attrFld in lokXMLAttr)
                        attrNode.AppendChild(attrFld);
                    zoom.AppendChild(attrNode);
                }

                // A single extent is written straight under Zoom. Several extents go into a Table
                // element named after the file, with one Record per key holding that key's extent.
                if (dictExtents.Count == 1)
                	AddExtentXML(docXML, zoom, dictExtents.Values.First());
				else if (dictExtents.Count > 1)
				{
					XmlNode tab = docXML.CreateElement("Table");
					tab.InnerText = fileName;
					XmlNode flds = docXML.CreateElement("Fields");
					foreach (DissolveField df in lFields)
						flds.InnerText += df.ToStringPres();
					foreach (KeyValuePair<string, SmallExtent> kvp in dictExtents)
					{
						XmlNode rec = docXML.CreateElement("Record");
						rec.InnerText = kvp.Key;
						AddExtentXML(docXML, rec, kvp.Value);

						flds.AppendChild(rec);
					}
					tab.AppendChild(flds);
					zoom.AppendChild(tab);

				}
                // The file is written before the config entry, so a failed write leaves the
                // registered zooms unchanged.
                docXML.Save(SaveName);
                DockableWindow1Command.config.dictZooms[fileName] = SaveName;
                // Saves the updated name-to-path mapping from the config.
                DockableWindow1Command.config.WriteZooms();
                
            }
            catch (System.Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message, "Fehler beim Speichern des Betrachtungsraums");
                return;
            }
            finally
            {
                this.Cursor = Cursors.Default;
            }
            // OK is set only when no step returned early or threw.
            this.DialogResult = System.Windows.Forms.DialogResult.OK;
        }

		/// <summary>
		/// Runs only when the list is enabled and an item is selected. The list order decides the
		/// order of the Dissolve fields and of the parts of each key.
		/// </summary>
		private void btnUp_Click(object sender, EventArgs e)
		{
			if (!cbFields.Enabled || cbFields.Items == null || cbFields.Items.Count <= 0 || cbFields.SelectedItem == null)
				return;
			// Passes -1 to shift the selected item one place up.
			Utils.MoveListBoxItem(cbFields, -1);
		}
		private void btnDown_Click(object sender, EventArgs e)
		{
			if (!cbFields.Enabled || cbFields.Items == null || cbFields.Items.Count <= 0 || cbFields.SelectedItem == null)
				return;
			// Passes +1 to shift the selected item one place down.
			Utils.MoveListBoxItem(cbFields, 1);
		}
		/// <summary>
		/// ItemCheck fires before the check state changes, so e.NewValue is the state being
		/// applied.
		/// </summary>
		private void cbFields_ItemCheck(object sender, ItemCheckEventArgs e)
		{
			DissolveField df = cbFields.Items[e.Index] as DissolveField;
			if (df == null)
				return;
			if (e.NewValue == CheckState.Checked)
			{
				// A newly checked field takes the separator currently chosen in the combo box.
				df.idxTrenner = cbTrenner.SelectedIndex;
				df.ShowPres = true;
			}
			else
			{
				// An unchecked field has its separator index reset to 0 and its presentation
				// switched off.
				df.idxTrenner=0;
				df.ShowPres = false;
			}
			// Redraws the list so item texts reflect the changed ShowPres and separator.
			cbFields.Refresh();
		}
		private void cbTrenner_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Applies the chosen separator to the selected field, whether or not it is checked,
			// and switches its presentation on.
			if (cbFields.SelectedItem != null)
			{
				DissolveField df = cbFields.Items[cbFields.SelectedIndex] as DissolveField;
				if (df == null)
					return;
				df.idxTrenner = cbTrenner.SelectedIndex;
				df.ShowPres = true;
				cbFields.Refresh();
			}
		}

        #region Windows Form Designer generated code
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // Disposes designer components only when called from Dispose and the container exists;
            // base.Dispose runs in both cases.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ZoomMappeSaveFrm));
			this.btnAbbrechen = new System.Windows.Forms.Button();
			this.btnSave = new System.Windows.Forms.Button();
			this.rbAktAusschnitt = new System.Windows.Forms.RadioButton();
			this.rbSelektion = new System.Windows.Forms.RadioButton();
			this.rbDef = new System.Windows.Forms.RadioButton();
			this.gpDef = new System.Windows.Forms.GroupBox();
			this.btnDown = new System.Windows.Forms.Button();
			this.btnUp = new System.Windows.Forms.Button();
			this.cbFields = new System.Windows.Forms.CheckedListBox();
			this.cbTrenner = new System.Windows.Forms.ComboBox();
			this.label1 = new System.Windows.Forms.Label();
			this.gpDef.SuspendLayout();
			this.SuspendLayout();
			// 
			// btnAbbrechen
			// 
			this.btnAbbrechen.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnAbbrechen.Location = new System.Drawing.Point(246, 277);
			this.btnAbbrechen.Name = "btnAbbrechen";
			this.btnAbbrechen.Size = new System.Drawing.Size(75, 23);
			this.btnAbbrechen.TabIndex = 6;
			this.btnAbbrechen.Text = "Schließen";
			this.btnAbbrechen.UseVisualStyleBackColor = true;
			this.btnAbbrechen.Click += new System.EventHandler(this.btnAbbrechen_Click);
			// 
			// btnSave
			// 
			this.btnSave.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnSave.Location = new System.Drawing.Point(165, 277);
			this.btnSave.Name = "btnSave";
			this.btnSave.Size = new System.Drawing.Size(75, 23);
			this.btnSave.TabIndex = 5;
			this.btnSave.Text = "Speichern";
			this.btnSave.UseVisualStyleBackColor = true;
			this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
			// 
			// rbAktAusschnitt
			// 
			this.rbAktAusschnitt.AutoSize = true;
			this.rbAktAusschnitt.Checked = true;
			this.rbAktAusschnitt.Location = new System.Drawing.Point(13, 13);
			this.rbAktAusschnitt.Name = "rbAktAusschnitt";
			this.rbAktAusschnitt.Size = new System.Drawing.Size(200, 17);
			this.rbAktAusschnitt.TabIndex = 7;
			this.rbAktAusschnitt.TabStop = true;
			this.rbAktAusschnitt.Text = "Aktuellen Kartenausschnitt speichern";
			this.rbAktAusschnitt.UseVisualStyleBackColor = true;
			// 
			// rbSelektion
			// 
			this.rbSelektion.AutoSize = true;
			this.rbSelektion.Location = new System.Drawing.Point(13, 36);
			this.rbSelektion.Name = "rbSelektion";
			this.rbSelektion.Size = new System.Drawing.Size(139, 17);
			this.rbSelektion.TabIndex = 8;
			this.rbSelektion.Text = "Ausschnitt der Selektion";
			this.rbSelektion.UseVisualStyleBackColor = true;
			this.rbSelektion.CheckedChanged += new System.EventHandler(this.rbSelektion_CheckedChanged);
			// 
			// rbDef
			// 
			this.rbDef.AutoSize = true;
			this.rbDef.Location = new System.Drawing.Point(13, 59);
			this.rbDef.Name = "rbDef";
			this.rbDef.Size = new System.Drawing.Size(163, 17);
			this.rbDef.TabIndex = 9;
			this.rbDef.Text = "Betrachtungsraum definieren:";
			this.rbDef.UseVisualStyleBackColor = true;
			this.rbDef.CheckedChanged += new System.EventHandler(this.rbDef_CheckedChanged);
			// 
			// gpDef
			// 
			this.gpDef.Controls.Add(this.btnDown);
			this.gpDef.Controls.Add(this.btnUp);
			this.gpDef.Controls.Add(this.cbFields);
			this.gpDef.Controls.Add(this.cbTrenner);
			this.gpDef.Controls.Add(this.label1);
			this.gpDef.Enabled = false;
			this.gpDef.Location = new System.Drawing.Point(13, 83);
			this.gpDef.Name = "gpDef";
			this.gpDef.Size = new System.Drawing.Size(308, 188);
			this.gpDef.TabIndex = 10;
			this.gpDef.TabStop = false;
			this.gpDef.Text = "Auswahl der zusammenzuführenden Felder:";
			// 
			// btnDown
			// 
			this.btnDown.Enabled = false;
			this.btnDown.Image = global::XMLStructDockable.Properties.Resources.arrowshapes_down_arrow;
			this.btnDown.Location = new System.Drawing.Point(253, 107);
			this.btnDown.Name = "btnDown";
			this.btnDown.Size = new System.Drawing.Size(24, 24);
			this.btnDown.TabIndex = 10;
			this.btnDown.UseVisualStyleBackColor = true;
			this.btnDown.Click += new System.EventHandler(this.btnDown_Click);
			// 
			// btnUp
			// 
			this.btnUp.Enabled = false;
			this.btnUp.Image = global::XMLStructDockable.Properties.Resources.arrowshapes_up_arrow;
			this.btnUp.Location = new System.Drawing.Point(253, 77);
			this.btnUp.Name = "btnUp";
			this.btnUp.Size = new System.Drawing.Size(24, 24);
			this.btnUp.TabIndex = 9;
			this.btnUp.UseVisualStyleBackColor = true;
			this.btnUp.Click += new System.EventHandler(this.btnUp_Click);
			// 
			// cbFields
			// 
			this.cbFields.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.cbFields.Enabled = false;
			this.cbFields.FormattingEnabled = true;
			this.cbFields.Location = new System.Drawing.Point(18, 22);
			this.cbFields.Name = "cbFields";
			this.cbFields.Size = new System.Drawing.Size(206, 154);
			this.cbFields.TabIndex = 8;
			this.cbFields.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.cbFields_ItemCheck);
			// 
			// cbTrenner
			// 
			this.cbTrenner.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbTrenner.Enabled = false;
			this.cbTrenner.FormattingEnabled = true;
			this.cbTrenner.Location = new System.Drawing.Point(230, 36);
			this.cbTrenner.Name = "cbTrenner";
			this.cbTrenner.Size = new System.Drawing.Size(72, 21);
			this.cbTrenner.TabIndex = 6;
			this.cbTrenner.SelectedIndexChanged += new System.EventHandler(this.cbTrenner_SelectedIndexChanged);
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(227, 20);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(75, 13);
			this.label1.TabIndex = 5;
			this.label1.Text = "Trennzeichen:";
			// 
			// ZoomMappeSaveFrm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(334, 312);
			this.Controls.Add(this.gpDef);
			this.Controls.Add(this.rbDef);
			this.Controls.Add(this.rbSelektion);
			this.Controls.Add(this.rbAktAusschnitt);
			this.Controls.Add(this.btnAbbrechen);
			this.Controls.Add(this.btnSave);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximumSize = new System.Drawing.Size(350, 350);
			this.MinimumSize = new System.Drawing.Size(350, 350);
			this.Name = "ZoomMappeSaveFrm";
			this.Text = "Betrachtungsraum speichern ...";
			this.gpDef.ResumeLayout(false);
			this.gpDef.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

        }

        #endregion
        }
}
