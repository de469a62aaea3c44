// Stand-in for System.Data.OleDb as used with the Microsoft Jet OLE DB 4.0 provider (Microsoft's
// Access database engine, a Windows component that Mono lacks). Under this stand-in a Legacy
// family file is an SQLite database whose columns carry Access type names; the work is handed on
// to System.Data.SQLite. This file: commands and their parameters.
using System.Collections.Generic;
using System.Data.SQLite;
using System.Text;

namespace System.Data.OleDb
{
    /// <summary>
    /// A command on a family file: Jet SQL text with ? placeholders, or a table name when
    /// CommandType is TableDirect.
    /// </summary>
    public sealed class OleDbCommand : IDisposable
    {
        private readonly SQLiteCommand inner;
        private OleDbTransaction transaction;

        /// <summary>
        /// Makes a command with the given text on the given connection.
        /// </summary>
        public OleDbCommand(string cmdText, OleDbConnection connection)
        {
            inner = connection.Inner.CreateCommand();
            CommandText = cmdText;
            CommandType = CommandType.Text;
            Parameters = new OleDbParameterCollection();
        }

        /// <summary>
        /// The SQL text, or the table name for TableDirect.
        /// </summary>
        public string CommandText { get; set; }

        /// <summary>
        /// Text or TableDirect.
        /// </summary>
        public CommandType CommandType { get; set; }

        /// <summary>
        /// The values for the ? placeholders, bound by position; their names are not used.
        /// </summary>
        public OleDbParameterCollection Parameters { get; private set; }

        /// <summary>
        /// The transaction the command runs in.
        /// </summary>
        public OleDbTransaction Transaction
        {
            get { return transaction; }
            set
            {
                transaction = value;
                inner.Transaction = value == null ? null : value.Inner;
            }
        }

        /// <summary>
        /// Runs the command and returns the number of rows changed.
        /// </summary>
        public int ExecuteNonQuery()
        {
            Prepare();
            return OleDbException.Wrap(() => inner.ExecuteNonQuery());
        }

        /// <summary>
        /// Runs the command and returns the first field of its first row, or null if no row.
        /// </summary>
        public object ExecuteScalar()
        {
            using (OleDbDataReader reader = ExecuteReader())
            {
                return reader.Read() ? reader.GetValue(0) : null;
            }
        }

        /// <summary>
        /// Runs the command and returns a reader over its rows.
        /// </summary>
        public OleDbDataReader ExecuteReader()
        {
            return ExecuteReader(CommandBehavior.Default);
        }

        /// <summary>
        /// Runs the command with the given behaviour; SchemaOnly gives a reader whose
        /// GetSchemaTable describes the columns without reading rows.
        /// </summary>
        public OleDbDataReader ExecuteReader(CommandBehavior behavior)
        {
            Prepare();
            return new OleDbDataReader(OleDbException.Wrap(() => inner.ExecuteReader(behavior)));
        }

        /// <summary>
        /// Frees the command.
        /// </summary>
        public void Dispose()
        {
            inner.Dispose();
        }

        /// <summary>
        /// Puts the Jet command into SQLite's words: a TableDirect table name becomes a SELECT of
        /// the whole table, @@Identity becomes last_insert_rowid(), and each ? outside quotes and
        /// brackets becomes a named parameter holding the value at that position.
        /// </summary>
        private void Prepare()
        {
            inner.Parameters.Clear();
            if (CommandType == CommandType.TableDirect)
            {
                inner.CommandText = "SELECT * FROM [" + CommandText + "]";
                return;
            }

            var sql = new StringBuilder();
            char quote = '\0';
            int position = 0;
            for (int i = 0; i < CommandText.Length; i++)
            {
                char c = CommandText[i];
                if (quote != '\0')
                {
                    if (c == quote) quote = '\0';
                    sql.Append(c);
                }
                else if (c == '\'' || c == '"' || c == '[')
                {
                    quote = c == '[' ? ']' : c;
                    sql.Append(c);
                }
                else if (c == '?')
                {
                    string name = "@p" + position;
                    inner.Parameters.AddWithValue(name, Parameters.Values[position++]);
                    sql.Append(name);
                }
                else if (String.Compare(CommandText, i, "@@Identity", 0, 10, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    sql.Append("last_insert_rowid()");
                    i += 9;
                }
                else
                    sql.Append(c);
            }
            inner.CommandText = sql.ToString();
        }
    }

    /// <summary>
    /// The parameter values of a command, in the order of its ? placeholders.
    /// </summary>
    public sealed class OleDbParameterCollection
    {
        internal readonly List<object> Values = new List<object>();

        /// <summary>
        /// Adds the value for the next placeholder. Jet binds by position, so the name is not kept.
        /// </summary>
        public void AddWithValue(string parameterName, object value)
        {
            Values.Add(value);
        }

        /// <summary>
        /// Removes all values.
        /// </summary>
        public void Clear()
        {
            Values.Clear();
        }
    }
}
