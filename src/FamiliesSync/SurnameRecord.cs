/*
 * Maps a tblNR row, an auto-assigned IDNR key with a surname text, and NameRecord.IDNR shares that
 * key's name.
 */
namespace FamiliesSync
{
    [SQLite.Table("tblNR")]
    public class SurnameRecord
    {
        [SQLite.PrimaryKey, SQLite.AutoIncrement]
        public int IDNR { get; set; }
        public string Surname { get; set; }
        public SurnameRecord()
        {
        }
    }
}
