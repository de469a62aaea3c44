// Stand-in for System.Data.OleDb as used with the Microsoft Jet OLE DB 4.0 provider (Microsoft's
// Access database engine, a Windows component that Mono lacks). Under this stand-in a Legacy
// family file is an SQLite database whose columns carry Access type names; the work is handed on
// to System.Data.SQLite. This file: the error that the stand-in raises.
using System.Data.SQLite;
using System.Runtime.InteropServices;

namespace System.Data.OleDb
{
    /// <summary>
    /// The error raised for anything the family file refuses: a missing file, bad SQL, a broken
    /// constraint. The SQLite error it comes from is kept as the inner exception.
    /// </summary>
    public sealed class OleDbException : ExternalException
    {
        internal OleDbException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Runs one call into SQLite and turns its error into an OleDbException.
        /// </summary>
        internal static T Wrap<T>(Func<T> call)
        {
            try
            {
                return call();
            }
            catch (SQLiteException e)
            {
                throw new OleDbException(e.Message, e);
            }
        }
    }
}
