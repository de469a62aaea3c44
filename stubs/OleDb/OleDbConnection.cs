// Stand-in for System.Data.OleDb as used with the Microsoft Jet OLE DB 4.0 provider (Microsoft's
// Access database engine, a Windows component that Mono lacks). Under this stand-in a Legacy
// family file is an SQLite database whose columns carry Access type names; the work is handed on
// to System.Data.SQLite. This file: the connection and its schema collections.
using System.Data.SQLite;
using System.IO;

namespace System.Data.OleDb
{
    /// <summary>
    /// A connection to the family file named by the connection string's Data Source.
    /// </summary>
    public sealed class OleDbConnection : IDisposable
    {
        internal readonly SQLiteConnection Inner;
        private readonly string dataSource;

        /// <summary>
        /// Takes a Jet connection string; only its Data Source matters here.
        /// </summary>
        public OleDbConnection(string connectionString)
        {
            foreach (string part in connectionString.Split(';'))
            {
                int equals = part.IndexOf('=');
                if (equals > 0 && part.Substring(0, equals).Trim().Equals("Data Source", StringComparison.OrdinalIgnoreCase))
                    dataSource = part.Substring(equals + 1).Trim();
            }
            Inner = new SQLiteConnection(new SQLiteConnectionStringBuilder { DataSource = dataSource }.ToString());
        }

        /// <summary>
        /// Opens the family file. Like Jet, and unlike SQLite, it never creates a missing file.
        /// </summary>
        public void Open()
        {
            if (!File.Exists(dataSource))
                throw new OleDbException(String.Format("Could not find file '{0}'.", dataSource), null);
            OleDbException.Wrap(() => { Inner.Open(); return 0; });
        }

        /// <summary>
        /// Closes the file; the connection may be opened again.
        /// </summary>
        public void Close()
        {
            Inner.Close();
        }

        /// <summary>
        /// Closes the file and frees the connection.
        /// </summary>
        public void Dispose()
        {
            Inner.Dispose();
        }

        /// <summary>
        /// Makes a command on this connection; its text is set afterwards.
        /// </summary>
        public OleDbCommand CreateCommand()
        {
            return new OleDbCommand(null, this);
        }

        /// <summary>
        /// Starts a transaction on the file.
        /// </summary>
        public OleDbTransaction BeginTransaction()
        {
            return new OleDbTransaction(OleDbException.Wrap(() => Inner.BeginTransaction()));
        }

        /// <summary>
        /// Returns the whole of a schema collection: "Tables", "Columns" or "Indexes".
        /// </summary>
        public DataTable GetSchema(string collectionName)
        {
            return GetSchema(collectionName, null);
        }

        /// <summary>
        /// Returns a schema collection in the OLE DB layout, keeping the rows that match every
        /// restriction value that is not null. The restrictions are, in order: for "Tables",
        /// catalog, schema, table name and table type ("TABLE" or "SYSTEM TABLE", matched without
        /// regard to case); for "Columns", catalog, schema, table name and column name; for
        /// "Indexes", catalog, schema, index name, type (not kept here) and table name.
        /// </summary>
        public DataTable GetSchema(string collectionName, string[] restrictionValues)
        {
            string sql;
            string[] columns;
            string[] restrictions;
            switch (collectionName)
            {
                case "Tables":
                    sql = "SELECT NULL, NULL, name, CASE WHEN name LIKE 'sqlite!_%' ESCAPE '!' THEN 'SYSTEM TABLE' ELSE 'TABLE' END " +
                          "FROM sqlite_master WHERE type = 'table' ORDER BY name";
                    columns = new[] { "TABLE_CATALOG", "TABLE_SCHEMA", "TABLE_NAME", "TABLE_TYPE" };
                    restrictions = columns;
                    break;
                case "Columns":
                    sql = "SELECT NULL, NULL, m.name, c.name, c.dflt_value FROM sqlite_master AS m " +
                          "JOIN pragma_table_info(m.name) AS c WHERE m.type = 'table' ORDER BY m.name, c.cid";
                    columns = new[] { "TABLE_CATALOG", "TABLE_SCHEMA", "TABLE_NAME", "COLUMN_NAME", "COLUMN_DEFAULT" };
                    restrictions = new[] { "TABLE_CATALOG", "TABLE_SCHEMA", "TABLE_NAME", "COLUMN_NAME" };
                    break;
                case "Indexes":
                    sql = "SELECT NULL, NULL, m.name, l.name, l.origin = 'pk', l.\"unique\", i.name FROM sqlite_master AS m " +
                          "JOIN pragma_index_list(m.name) AS l JOIN pragma_index_info(l.name) AS i " +
                          "WHERE m.type = 'table' ORDER BY m.name, l.name, i.seqno";
                    columns = new[] { "TABLE_CATALOG", "TABLE_SCHEMA", "TABLE_NAME", "INDEX_NAME", "PRIMARY_KEY", "UNIQUE", "COLUMN_NAME" };
                    restrictions = new[] { "TABLE_CATALOG", "TABLE_SCHEMA", "INDEX_NAME", null, "TABLE_NAME" };
                    break;
                default:
                    throw new OleDbException(String.Format("The schema collection {0} is not known.", collectionName), null);
            }

            var table = new DataTable(collectionName);
            foreach (string column in columns)
                table.Columns.Add(column, column == "PRIMARY_KEY" || column == "UNIQUE" ? typeof(bool) : typeof(string));
            OleDbException.Wrap(() =>
            {
                using (var command = new SQLiteCommand(sql, Inner))
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var values = new object[columns.Length];
                        for (int i = 0; i < values.Length; i++)
                        {
                            object value = reader.GetValue(i);
                            if (table.Columns[i].DataType == typeof(bool))
                                value = System.Convert.ToInt64(value) != 0;
                            values[i] = columns[i] == "COLUMN_DEFAULT" ? AccessDefault(value) : value;
                        }
                        table.Rows.Add(values);
                    }
                }
                return 0;
            });

            for (int i = 0; restrictionValues != null && i < restrictionValues.Length && i < restrictions.Length; i++)
            {
                if (restrictionValues[i] == null || restrictions[i] == null) continue;
                foreach (DataRow row in table.Select())
                {
                    if (!restrictionValues[i].Equals(row[restrictions[i]] as string, StringComparison.OrdinalIgnoreCase))
                        table.Rows.Remove(row);
                }
            }
            return table;
        }

        /// <summary>
        /// Writes a default as Access shows it: an SQL string literal such as 'x' becomes "x";
        /// numbers and null stay as they are.
        /// </summary>
        private static object AccessDefault(object sqlDefault)
        {
            var text = sqlDefault as string;
            if (text != null && text.Length >= 2 && text[0] == '\'' && text[text.Length - 1] == '\'')
                return "\"" + text.Substring(1, text.Length - 2).Replace("''", "'") + "\"";
            return sqlDefault;
        }
    }
}
