// Stand-in for System.Data.OleDb as used with the Microsoft Jet OLE DB 4.0 provider (Microsoft's
// Access database engine, a Windows component that Mono lacks). Under this stand-in a Legacy
// family file is an SQLite database whose columns carry Access type names; the work is handed on
// to System.Data.SQLite. This file: the reader, which gives values the types Jet gives them.
using System.Data.SQLite;
using System.Globalization;

namespace System.Data.OleDb
{
    /// <summary>
    /// Reads the rows of a command. Each column's value takes the .NET type of its declared
    /// Access type: LONG and INTEGER give int, SHORT short, BYTE byte, DOUBLE double, and any
    /// other name (TEXT, LONGTEXT, MEMO) string. A column without a declared type, such as an
    /// expression, keeps SQLite's value, except that its 64-bit integers become int, as Jet has
    /// no wider integer.
    /// </summary>
    public sealed class OleDbDataReader : IDisposable
    {
        private readonly SQLiteDataReader inner;
        private readonly Type[] types;

        internal OleDbDataReader(SQLiteDataReader inner)
        {
            this.inner = inner;
            types = new Type[inner.FieldCount];
            for (int i = 0; i < types.Length; i++)
                types[i] = AccessType(inner.GetDataTypeName(i));
        }

        /// <summary>
        /// The number of fields in each row.
        /// </summary>
        public int VisibleFieldCount
        {
            get { return inner.VisibleFieldCount; }
        }

        /// <summary>
        /// The value of the named field in the current row.
        /// </summary>
        public object this[string name]
        {
            get { return GetValue(inner.GetOrdinal(name)); }
        }

        /// <summary>
        /// Moves to the next row; false when there is none.
        /// </summary>
        public bool Read()
        {
            return OleDbException.Wrap(() => inner.Read());
        }

        /// <summary>
        /// Copies the current row's values into the array and returns how many were copied.
        /// </summary>
        public int GetValues(object[] values)
        {
            int count = Math.Min(values.Length, types.Length);
            for (int i = 0; i < count; i++)
                values[i] = GetValue(i);
            return count;
        }

        /// <summary>
        /// The value of the field at the given position, DBNull where it is null.
        /// </summary>
        internal object GetValue(int ordinal)
        {
            object value = OleDbException.Wrap(() => inner.GetValue(ordinal));
            if (value is DBNull) return value;
            if (types[ordinal] != null) return System.Convert.ChangeType(value, types[ordinal], CultureInfo.InvariantCulture);
            return value is long ? (object)System.Convert.ToInt32(value) : value;
        }

        /// <summary>
        /// Describes the columns, one row each, with ColumnName, DataType (the Access type's .NET
        /// type), AllowDBNull and IsUnique.
        /// </summary>
        public DataTable GetSchemaTable()
        {
            DataTable source = OleDbException.Wrap(() => inner.GetSchemaTable());
            var schema = new DataTable("SchemaTable");
            schema.Columns.Add("ColumnName", typeof(string));
            schema.Columns.Add("DataType", typeof(Type));
            schema.Columns.Add("AllowDBNull", typeof(bool));
            schema.Columns.Add("IsUnique", typeof(bool));
            for (int i = 0; i < source.Rows.Count; i++)
            {
                DataRow row = source.Rows[i];
                schema.Rows.Add(row["ColumnName"], types[i] ?? row["DataType"], row["AllowDBNull"], row["IsUnique"]);
            }
            return schema;
        }

        /// <summary>
        /// Closes the reader.
        /// </summary>
        public void Dispose()
        {
            inner.Dispose();
        }

        /// <summary>
        /// The .NET type for a declared Access type name, ignoring any size such as TEXT(50);
        /// null where no type is declared.
        /// </summary>
        private static Type AccessType(string declared)
        {
            string name = (declared ?? "").Split('(')[0].Trim().ToUpperInvariant();
            switch (name)
            {
                case "":
                    return null;
                case "LONG":
                case "INTEGER":
                    return typeof(int);
                case "SHORT":
                    return typeof(short);
                case "BYTE":
                    return typeof(byte);
                case "DOUBLE":
                    return typeof(double);
                default:
                    return typeof(string);
            }
        }
    }
}
