// Stand-in for System.Data.OleDb as used with the Microsoft Jet OLE DB 4.0 provider (Microsoft's
// Access database engine, a Windows component that Mono lacks). Under this stand-in a Legacy
// family file is an SQLite database whose columns carry Access type names; the work is handed on
// to System.Data.SQLite. This file: a transaction on the family file.
using System.Data.SQLite;

namespace System.Data.OleDb
{
    /// <summary>
    /// A transaction on a family file. Disposing it without Commit rolls it back.
    /// </summary>
    public sealed class OleDbTransaction : IDisposable
    {
        internal readonly SQLiteTransaction Inner;

        internal OleDbTransaction(SQLiteTransaction inner)
        {
            Inner = inner;
        }

        /// <summary>
        /// Makes the transaction's changes permanent.
        /// </summary>
        public void Commit()
        {
            OleDbException.Wrap(() => { Inner.Commit(); return 0; });
        }

        /// <summary>
        /// Ends the transaction, rolling it back if it was not committed.
        /// </summary>
        public void Dispose()
        {
            Inner.Dispose();
        }
    }
}
