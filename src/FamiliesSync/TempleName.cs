namespace FamiliesSync
{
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
