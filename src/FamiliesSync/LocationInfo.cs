namespace FamiliesSync
{
    /// <summary>
    /// Place row. Row 1 stands for "no place", so real places get keys above 1.
    /// </summary>
    [SQLite.Table("tblLR")]
    public class LocationInfo
    {
        [SQLite.PrimaryKey, SQLite.AutoIncrement]
        public int IDLR { get; set; }
        public string Location { get; set; }
        public string Latitude { get; set; }
        public string Longitude { get; set; }
    }
}
