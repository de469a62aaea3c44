namespace Families
{
    /// <summary>
    /// Declared in the Families namespace, not FamiliesSync.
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
