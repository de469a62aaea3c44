/*
 * Maps a tblMR row describing a couple, with a husband slot and a wife slot. Each slot holds a
 * person ID, an order, and copies of the names and birth sort date. The row also carries marriage
 * dates, status and notes. Database matches persons to couples through IDIRHusb and IDIRWife and
 * looks couples up by IDMR. It treats IDMR 0 as the default record rather than a real couple.
 */
namespace FamiliesSync
{
    [SQLite.Table("tblMR")]
    public class Couple
    {
        [SQLite.AutoIncrement, SQLite.PrimaryKey]
        public int ID { get; set; }
        /// <summary>
        /// Child rows and person records refer to a couple by this value, not by the
        /// auto-incremented ID.
        /// </summary>
        public int IDMR { get; set; }
        public int IDIRHusb { get; set; }
        public int HusbOrder { get; set; }
        public byte HusbPrefMar { get; set; }
        public string HusbSurname { get; set; }
        public string HusbGivenName { get; set; }
        public string HusbMarrSurname { get; set; }
        public int HusbBirthSD { get; set; }
        public int IDIRWife { get; set; }
        public int WifeOrder { get; set; }
        public byte WifePrefMar { get; set; }
        public string WifeSurname { get; set; }
        public string WifeGivenName { get; set; }
        public string WifeMarrSurname { get; set; }
        public int WifeBirthSD { get; set; }
        public int MarriedNameRule { get; set; }
        public int IDMS { get; set; }
        public string MarD { get; set; }
        public int MarSD { get; set; }
        public string MarEndD { get; set; }
        public int MarEndSD { get; set; }
        public int IDLRMar { get; set; }
        public int SealSD { get; set; }
        public string SealD { get; set; }
        public int IDTRSeal { get; set; }
        public int NoChildren { get; set; }
        public int NotMarried { get; set; }
        public string Notes { get; set; }
        public int Added { get; set; }
        public string AddedTime { get; set; }
        /// <summary>
        /// Updated is a yyyymmdd integer and UpdatedTime an HH:mm string. Database.UpdateMarriage
        /// sets both.
        /// </summary>
        public int Updated { get; set; }
        public string UpdatedTime { get; set; }
        public int IDAR { get; set; }
        public byte Private { get; set; }
        public string _ID { get; set; }

        public Couple()
        {
        }

        /// <summary>
        /// Fills the husband slot when Gender is 0 and the wife slot for any other value. A null
        /// person leaves every field at its default.
        /// </summary>
        public Couple(Person person)
        {
            if (person != null)
            {
                if (person.Gender == 0)
                {
                    this.IDIRHusb = person.IDIR;
                    this.HusbSurname = person.Surname;
                    this.HusbGivenName = person.GivenName;
                    this.HusbBirthSD = person.BirthSD;
                }
                else
                {
                    this.IDIRWife = person.IDIR;
                    this.WifeSurname = person.Surname;
                    this.WifeGivenName = person.GivenName;
                    this.WifeBirthSD = person.BirthSD;
                }
            }
        }

    }
}
