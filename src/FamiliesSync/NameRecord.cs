/*
 * Maps a tblNX name row and formats it for display. ToString joins prefix, given name, upper-cased
 * surname and title with single spaces and skips any empty part.
 */
using System;
using System.Text;

namespace FamiliesSync
{
    [SQLite.Table("tblNX")]
    public class NameRecord
    {
        [SQLite.AutoIncrement]
        [SQLite.PrimaryKey]
        public int IDNX { get; set; }
        public int IDNR { get; set; }
        public int IDIR { get; set; }
        public string Surname { get; set; }
        public string SoundsLike { get; set; }
        public string GivenName { get; set; }
        public string Prefix { get; set; }
        public string Title { get; set; }
        public int OrderX { get; set; }

        public override string ToString()
        {
            // A record whose IDNX is 0 prints as empty text, whatever its name fields hold.
            if (IDNX == 0) return string.Empty;

            StringBuilder builder = new StringBuilder();
            // Prefix, GivenName, Surname and Title must be non-null, because Length is read on
            // each one and no constructor here sets defaults.
            if (Prefix.Length > 0)
            {
                builder.Append(Prefix);
            }

            if (GivenName.Length > 0)
            {
                // A space is added only after earlier text, so the result has no leading space;
                // for example, prefix "", given "Ann", surname "Lee" and title "Dr" give "Ann LEE
                // Dr".
                if (builder.Length > 0)
                    builder.Append(" ");
                builder.Append(GivenName);
            }

            if (Surname.Length > 0)
            {
                if (builder.Length > 0)
                    builder.Append(" ");
                // ToUpper uses the current culture's casing rules.
                builder.Append(Surname.ToUpper());
            }

            if (Title.Length > 0)
            {
                if (builder.Length > 0)
                    builder.Append(" ");
                builder.Append(Title);
            }

            return builder.ToString();
        }
    }
}
