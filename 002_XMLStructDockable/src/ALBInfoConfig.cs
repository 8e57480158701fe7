/*
 * Holds connection settings for either a PostgreSQL server or an Access MDB file and builds the
 * matching connection string when asked. The constructor fills in defaults and sets valid to
 * false. Callers then overwrite the public fields. ConnString reads only the fields that DBTyp
 * selects.
 */
using System.Text;
using System.Data.SqlClient;
using Npgsql;
using NpgsqlTypes;


namespace XMLStructDockable
{
    public class ALBInfoConfig
    {
        public enum DBType { PostgreSQL = 1, MDB = 2 };

        public DBType DBTyp;
        
        public string Server;
        public string Port;        
        
        public string Database;        
        
        public string User;
        public string Password;

        public string FLSTLayer;

        public string MDBPath;

        public bool valid;

        public ALBInfoConfig()
        {
            this.DBTyp = DBType.PostgreSQL;

            this.Server = "127.0.0.1";
            this.Port = "5431";

            this.Database = "";

            this.User = "";
            this.Password = "";

            this.FLSTLayer = "";

            this.MDBPath = "database.mdb";
            this.valid = false;
        }

        public string ConnString
        {
            get
            {
                if (this.DBTyp == DBType.PostgreSQL)
                {
                    return "Server="+this.Server+";Port="+this.Port+";Database="+this.Database+";User Id="+this.User+";Password="+this.Password+";CommandTimeout=30;";
                }
                else
                {
                    // Any DBTyp other than PostgreSQL gives a Jet OLE DB string for MDBPath, which
                    // defaults to the relative file name database.mdb.
                    return @"Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + this.MDBPath;
                }
            }
        }
    };   
}
