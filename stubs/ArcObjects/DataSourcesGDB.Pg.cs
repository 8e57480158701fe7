// Plain stand-in for an ArcSDE database workspace on PostgreSQL: ExecuteSQL and the list of tables go to the database through Npgsql.
using System;
using System.Collections.Generic;
using Npgsql;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;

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
    }
}
