/*
 * Maps tblSX rows that tie a source citation to a record. IDIME holds that record's ID and Type
 * holds an IdType value, and Database filters on both together. SourceIdInfo pairs such an ID with
 * its IdType.
 */
using System;

namespace FamiliesSync
{
    /// <summary>
    /// Detail source info.
    /// </summary>
    [SQLite.Table("tblSX")]
    public class DetailSource
    {
        [SQLite.PrimaryKey, SQLite.AutoIncrement]
        public int IDSX { get; set; }
        public int IDSR { get; set; }
        public int IDIME { get; set; }
        public byte Type { get; set; }
        public string SrcDetail { get; set; }
        public string SrcDetText { get; set; }
        public string SrcDetNote { get; set; }
        public byte SrcSurety { get; set; }
        public string EnteredD { get; set; }
        public int EnteredSD { get; set; }
        public string FilingRef { get; set; }
        public int OrderX { get; set; }
        public byte Verified { get; set; }

        /// <summary>
        /// Text fields start empty, so the blank DetailSource that Database.GetDetailSource returns
        /// for a missing IDSX has no null text.
        /// </summary>
        public DetailSource()
        {
            this.SrcDetail = "";
            this.SrcDetText = "";
            this.SrcDetNote = "";
            this.FilingRef = "";
        }
    }

    /// <summary>
    /// Carries an ID together with the IdType that says which kind of record it names.
    /// </summary>
    public class SourceIdInfo
    {
        public int ID;
        public Database.IdType IDType;

        public SourceIdInfo(int id, Database.IdType idType)
        {
            this.ID = id;
            this.IDType = idType;
        }
    }
}
