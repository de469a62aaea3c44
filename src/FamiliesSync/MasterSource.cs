/*
 * Maps one row of tblSR, a master source record with a source type id, descriptive text, an entry
 * date as a number and as text, and byte flags. The constructor starts most string fields as empty
 * text, not null.
 */
namespace FamiliesSync
{
    [SQLite.Table("tblSR")]
    public class MasterSource
    {
        /// <summary>
        /// IDSR is a primary key without AutoIncrement, so the caller supplies it.
        /// </summary>
        [SQLite.PrimaryKey] public int IDSR { get; set; }
        public int IDST { get; set; }
        public string SrcName { get; set; }
        public string SrcTitle { get; set; }
        public string SrcAuthor { get; set; }
        public string SrcPubl { get; set; }
        public string SrcText { get; set; }
        public string SrcNote { get; set; }
        public string SrcCallNum { get; set; }
        public int IDAR { get; set; }
        public int EnteredSD { get; set; }
        public string EnteredD { get; set; }
        public string FilingRef { get; set; }
        public byte Verified { get; set; }
        public byte Published { get; set; }
        public string SrcMPub { get;set; }
        public string SrcRollNum { get;set; }
        public string _ITALIC { get; set; }
        public string _PAREN { get; set; }

        /// <summary>
        /// EnteredD, _ITALIC and _PAREN stay null; the other ten string fields start as empty text.
        /// </summary>
        public MasterSource()
        {
            SrcName = "";
            SrcTitle = "";
            SrcAuthor = "";
            SrcPubl = "";
            SrcText = "";
            SrcNote = "";
            SrcCallNum = "";
            FilingRef = "";
            SrcMPub = "";
            SrcRollNum = "";
        }

    }
}
