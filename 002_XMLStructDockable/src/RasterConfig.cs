/*
 * Holds raster source directories, file filters and destination directories as string lists, each
 * created empty by the constructor, so callers can add entries without null checks.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using Npgsql;
using NpgsqlTypes;


namespace XMLStructDockable
{
    public class RasterConfig
    {
        public List<string> srcDirs;
        public List<string> srcFilters;
        public List<string> destDirs;
        
        public RasterConfig()
        {
            this.srcDirs = new List<string>();
            this.srcFilters = new List<string>();
            this.destDirs = new List<string>();            
        }
    };
}
