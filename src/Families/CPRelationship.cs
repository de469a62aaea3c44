/*
 * Maps tblCP rows; Database caches them as text-to-ID lookups.
 */
namespace Families
{
    [SQLite.Table("tblCP")]
    public class CPRelationship
    {
        [SQLite.AutoIncrement, SQLite.PrimaryKey]
        public int IDCP { get; set; }
        public string CPRelation { get; set; }
    }
}
