// Stand-in for the AutoMate host: its string helpers for connection strings and column names.
using System;
using System.Collections.Generic;
using System.Data.Common;

namespace AutoMate.Utilities.v11
{
    public static class StringUtilities
    {
        /// <summary>
        /// Tells whether a connection string is for ODBC (it names a Driver or DSN); an OLE DB string
        /// for the MSDASQL provider (OLE DB over ODBC) is turned into the ODBC string it carries.
        /// </summary>
        public static string PurifyOdbcConnectionString(string connectionString, out bool isOdbc)
        {
            var builder = new DbConnectionStringBuilder { ConnectionString = connectionString };
            if (builder.TryGetValue("Provider", out object provider) && provider.ToString().StartsWith("MSDASQL", StringComparison.OrdinalIgnoreCase))
            {
                var odbc = new DbConnectionStringBuilder(true);
                if (builder.TryGetValue("Extended Properties", out object extended))
                    odbc.ConnectionString = extended.ToString();
                foreach (string key in builder.Keys)
                {
                    if (!key.Equals("Provider", StringComparison.OrdinalIgnoreCase) && !key.Equals("Extended Properties", StringComparison.OrdinalIgnoreCase)
                        && !key.Equals("Persist Security Info", StringComparison.OrdinalIgnoreCase))
                        odbc[key] = builder[key];
                }
                builder = odbc;
                connectionString = odbc.ConnectionString;
            }
            isOdbc = builder.ContainsKey("Driver") || builder.ContainsKey("DSN");
            return connectionString;
        }

        /// <summary>
        /// Makes repeated names unique, ignoring case, as DataTable does: the second "a" becomes "a1".
        /// </summary>
        public static void Uniquify(this string[] names)
        {
            var taken = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < names.Length; i++)
            {
                string name = names[i];
                for (int n = 1; !taken.Add(name); n++)
                    name = names[i] + n;
                names[i] = name;
            }
        }
    }
}
