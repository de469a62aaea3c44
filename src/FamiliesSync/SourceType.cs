/*
 * Maps a tblST row, an auto-assigned IDST key with a source type name, and MasterSource.IDST
 * shares that key's name.
 */
namespace FamiliesSync
{
    [SQLite.Table("tblST")]
    public class SourceType
    {
        [SQLite.AutoIncrement]
        [SQLite.PrimaryKey]
        public int IDST { get; set; }
        public string SrcType { get; set; }
        public SourceType()
        {
        }
    }

}
