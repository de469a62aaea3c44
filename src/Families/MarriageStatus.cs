namespace Families
{
    /// <summary>
    /// Marriage status lookup row, cached by Database.GetMarriageStatuses.
    /// </summary>
    [SQLite.Table("tblMS")]
    public class MarriageStatus
    {
        [SQLite.PrimaryKey, SQLite.AutoIncrement]
        public int IDMS { get; set; }

        public string MarStatus { get; set; }

        public MarriageStatus()
        {
        }
    }
}
