// Plain stand-in for an ArcSDE database workspace on PostgreSQL: ExecuteSQL, the list of tables and opening a table go to the database through Npgsql.
using System;
using System.Collections.Generic;
using System.Linq;
using Npgsql;
using NetTopologySuite.IO;
using ESRI.ArcGIS.DataSourcesFile;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using Nts = NetTopologySuite.Geometries;

namespace ESRI.ArcGIS.DataSourcesGDB
{
    // Connection properties: SERVER "host[,port]" (or INSTANCE "sde:postgresql:host[,port]"), DATABASE, USER, PASSWORD;
    // AUTHENTICATION_MODE OSA logs in as the operating system user. Opening connects once, so a wrong connection fails there.
    public class PgWorkspaceClass : WorkspaceClass
    {
        readonly string connString, database;
        public PgWorkspaceClass(IPropertySet props) : base("")
        {
            string server = Prop(props, "SERVER"), instance = Prop(props, "INSTANCE");
            if (instance.StartsWith("sde:postgresql:", StringComparison.OrdinalIgnoreCase)) server = instance.Substring(15);
            string[] hostPort = server.Split(',');
            database = Prop(props, "DATABASE");
            var b = new NpgsqlConnectionStringBuilder { Host = hostPort[0], Database = database, Password = Prop(props, "PASSWORD"), Pooling = false };
            b.Username = Prop(props, "AUTHENTICATION_MODE") == "OSA" ? Environment.UserName : Prop(props, "USER");
            if (hostPort.Length > 1) b.Port = int.Parse(hostPort[1]);
            connString = b.ConnectionString;
            using (Open()) { }
        }
        static string Prop(IPropertySet p, string name) { return Convert.ToString(p.GetProperty(name)); }
        NpgsqlConnection Open() { var c = new NpgsqlConnection(connString); c.Open(); return c; }

        public override void ExecuteSQL(string sql) { using (var c = Open()) new NpgsqlCommand(sql, c).ExecuteNonQuery(); }

        // Tables are named database.schema.table, as ArcSDE names them.
        public override IEnumDatasetName get_DatasetNames(esriDatasetType type)
        {
            if (type != esriDatasetType.esriDTTable && type != esriDatasetType.esriDTAny) return base.get_DatasetNames(type);
            var names = new List<IDatasetName>();
            using (var c = Open())
            using (var r = new NpgsqlCommand("SELECT table_schema || '.' || table_name FROM information_schema.tables WHERE table_type = 'BASE TABLE' AND table_schema NOT IN ('pg_catalog', 'information_schema')", c).ExecuteReader())
                while (r.Read()) names.Add(new TableNameClass { Name = database + "." + r.GetString(0) });
            return new EnumClass<IDatasetName>(names);
        }

        // A table (schema.table, also database.schema.table) is read into memory when opened: its columns are the fields; the first
        // bytea column holds the shape as WKB (NetTopologySuite), which makes the table a feature class of the kind of its first shape.
        public override ITable OpenTable(string name)
        {
            var parts = name.Split('.').ToList();
            if (parts.Count == 3 && parts[0] == database) parts.RemoveAt(0);
            var fields = new FieldsClass();
            var values = new List<object[]>();
            int shape = -1;
            using (var c = Open())
            using (var r = new NpgsqlCommand("SELECT * FROM " + string.Join(".", parts.Select(new NpgsqlCommandBuilder().QuoteIdentifier)), c).ExecuteReader())
            {
                for (int i = 0; i < r.FieldCount; i++)
                {
                    Type t = r.GetFieldType(i);
                    if (t == typeof(byte[]) && shape < 0) shape = i;
                    fields.Add(new FieldClass { Name = r.GetName(i), GeometryDef = i == shape ? new GeometryDefClass() : null,
                        Type = i == shape ? esriFieldType.esriFieldTypeGeometry : t == typeof(int) || t == typeof(short) || t == typeof(long) ? esriFieldType.esriFieldTypeInteger
                            : t == typeof(double) || t == typeof(float) || t == typeof(decimal) ? esriFieldType.esriFieldTypeDouble : esriFieldType.esriFieldTypeString });
                }
                while (r.Read())
                {
                    var v = new object[r.FieldCount];
                    r.GetValues(v);
                    values.Add(v);
                }
            }
            var table = new TableClass(name, fields, this, shape < 0 ? esriDatasetType.esriDTTable : esriDatasetType.esriDTFeatureClass);
            foreach (object[] v in values)
            {
                var row = (RowClass)table.CreateRow();
                for (int i = 0; i < v.Length; i++)
                    if (i != shape) row.set_Value(i, v[i]);
                    else if (v[i] is byte[])
                    {
                        Nts.Geometry g = new WKBReader().Read((byte[])v[i]);
                        if (table.ShapeType == esriGeometryType.esriGeometryNull)
                            ((GeometryDefClass)fields.get_Field(shape).GeometryDef).GeometryType = g is Nts.Point ? esriGeometryType.esriGeometryPoint
                                : g is Nts.MultiPoint ? esriGeometryType.esriGeometryMultipoint : g.Dimension == Nts.Dimension.Curve ? esriGeometryType.esriGeometryPolyline : esriGeometryType.esriGeometryPolygon;
                        row.Shape = ShapefileTableClass.FromNts(g);
                    }
                row.Store();
            }
            return table;
        }
    }
}
