/*
 * Maps a tblTR row holding a caller-supplied IDTR key and a temple name.
 */
namespace FamiliesSync
{
    [SQLite.Table("tblTR")]
    public class TempleName
    {
        [SQLite.PrimaryKey]
        public int IDTR { get; set; }
        public string Temple { get; set; }
        public TempleName()
        {
        }
    }

}
