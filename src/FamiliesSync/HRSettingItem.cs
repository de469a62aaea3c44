/*
 * Maps one row of table tblHR, a setting value keyed by its Item text.
 */
namespace FamiliesSync
{
    [SQLite.Table("tblHR")]
    public class HRSettingItem
    {
        [SQLite.PrimaryKey]
        public string Item { get; set; }
        public string Setting { get; set; }

        public HRSettingItem() { }

    }
}
