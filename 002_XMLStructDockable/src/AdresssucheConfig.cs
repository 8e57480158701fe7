/*
 * Keeps connection settings and a useTbims flag as string key/value pairs, seeded with defaults in
 * the constructor, and returns them by key as strings.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Npgsql;
using NpgsqlTypes;


namespace XMLStructDockable
{
    public class AdresssucheConfig
    {        
        public Dictionary<String, String> dictSettings;
        
        public AdresssucheConfig()
        {
            this.dictSettings = new Dictionary<string, string>();
            this.dictSettings.Add("server", "127.0.0.1");
            this.dictSettings.Add("port", "5432");
            this.dictSettings.Add("database", "");
            this.dictSettings.Add("user", "postgres");
            this.dictSettings.Add("password", "");
            // The flag is stored as text, so callers must parse "false" or "true" themselves.
            this.dictSettings.Add("useTbims", "false");
            this.dictSettings.Add("service", "");
        }

        public string ReadValue(string key)
        {
            if (this.dictSettings == null)
            {
                return "";
            }
            try
            {
                
                string value = "";
                // For a missing key, TryGetValue sets value to null, so the caller gets null
                // rather than an empty string. A null key throws, and the catch then returns an
                // empty string.
                this.dictSettings.TryGetValue(key, out value);                
                return value;                
            }
            catch (Exception) { }
            return "";
        }
    };   
}
