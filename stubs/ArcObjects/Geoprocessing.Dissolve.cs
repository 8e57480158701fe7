// Plain stand-in for ArcToolbox's Dissolve_management: the input's features grouped by the dissolve fields into a new feature class.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.DataSourcesFile;
using ESRI.ArcGIS.DataSourcesGDB;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;

namespace ESRI.ArcGIS.Geoprocessing
{
    public partial class GeoProcessorClass
    {
        // Parameters: input (a feature layer of the running map by name, or the path of a feature class), output path, dissolve
        // fields ("A; B"), statistics ("<field> COUNT"), then the multi-part and line options (each group becomes one feature).
        // One output feature per combination of values, in order of first appearance: its shape is a bag of the group's shapes,
        // its fields the dissolve fields and COUNT_<field>. A failure throws, as the geoprocessor does, and leaves its message.
        IGeoProcessorResult Dissolve(VarArrayClass p)
        {
            try
            {
                IFeatureClass input = InputFeatureClass(Convert.ToString(p[0]));
                string[] fields = Convert.ToString(p[2]).Split(';').Select(f => f.Trim()).Where(f => f != "").ToArray();
                int[] idx = fields.Select(f => input.FindField(f)).ToArray();
                for (int i = 0; i < fields.Length; i++)
                    if (idx[i] < 0) throw new ArgumentException("Feld " + fields[i] + " nicht gefunden");
                var outFields = new FieldsClass { new FieldClass { Name = "OBJECTID", Type = esriFieldType.esriFieldTypeOID },
                    new FieldClass { Name = "Shape", Type = esriFieldType.esriFieldTypeGeometry, GeometryDef = input.Fields.get_Field(input.FindField(input.ShapeFieldName)).GeometryDef } };
                foreach (int i in idx) outFields.Add(input.Fields.get_Field(i));
                outFields.Add(new FieldClass { Name = "COUNT_" + Convert.ToString(p[3]).Trim().Split(' ')[0], Type = esriFieldType.esriFieldTypeDouble });

                var keys = new Dictionary<string, int>();
                var groups = new List<List<IFeature>>();
                IFeatureCursor cursor = input.Search(null, false);
                for (IFeature f = cursor.NextFeature(); f != null; f = cursor.NextFeature())
                {
                    string key = string.Join("\u0001", idx.Select(i => Convert.ToString(f.get_Value(i))));
                    if (!keys.ContainsKey(key)) { keys[key] = groups.Count; groups.Add(new List<IFeature>()); }
                    groups[keys[key]].Add(f);
                }

                string output = Convert.ToString(p[1]);
                int sep = Math.Max(output.LastIndexOf('\\'), output.LastIndexOf('/'));
                IFeatureClass result = OutputWorkspace(output.Substring(0, sep)).CreateFeatureClass(output.Substring(sep + 1), outFields, null, null, esriFeatureType.esriFTSimple, "Shape", "");
                foreach (List<IFeature> g in groups)
                {
                    IFeature o = result.CreateFeature();
                    var bag = new GeometryBagClass();
                    bag.Parts.AddRange(g.Where(f => f.Shape != null).Select(f => f.Shape));
                    o.Shape = bag;
                    for (int i = 0; i < idx.Length; i++) o.set_Value(2 + i, g[0].get_Value(idx[i]));
                    o.set_Value(2 + idx.Length, (double)g.Count);
                    o.Store();
                }
                messages = "Dissolve_management: " + groups.Count + " Features in " + output + " geschrieben.";
                return new GeoProcessorResultClass { Status = esriJobStatus.esriJobSucceeded };
            }
            catch (Exception ex)
            {
                messages = "Fehler bei Dissolve_management: " + ex.Message;
                throw new COMException(messages);
            }
        }

        static IFeatureClass InputFeatureClass(string input)
        {
            int sep = Math.Max(input.LastIndexOf('\\'), input.LastIndexOf('/'));
            if (sep >= 0)
                return ((IFeatureWorkspace)new ShapefileWorkspaceFactoryClass().OpenFromFile(input.Substring(0, sep), 0)).OpenFeatureClass(input.Substring(sep + 1));
            IEnumLayer layers = ((IMxDocument)ApplicationClass.Running.Document).FocusMap.get_Layers(null, true);
            for (ILayer l = layers.Next(); l != null; l = layers.Next())
                if (l is IFeatureLayer && l.Name == input) return ((IFeatureLayer)l).FeatureClass;
            throw new ArgumentException("Eingabe " + input + " nicht gefunden");
        }

        // A scratch workspace with that path, otherwise the folder.
        static IFeatureWorkspace OutputWorkspace(string folder)
        {
            IScratchWorkspaceFactory2 sf = new ScratchWorkspaceFactoryClass();
            foreach (IWorkspace ws in new[] { sf.CurrentScratchWorkspace, sf.DefaultScratchWorkspace })
                if (ws != null && ws.PathName == folder) return (IFeatureWorkspace)ws;
            return (IFeatureWorkspace)new ShapefileWorkspaceFactoryClass().OpenFromFile(folder, 0);
        }
    }
}
