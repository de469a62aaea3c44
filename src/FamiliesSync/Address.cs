/*
 * Maps a tblAR row to an Address and formats it as one readable line. Most text fields start empty
 * rather than null. Database reads these rows either by IDAR or by Kind, where Kind holds an
 * AddressKind value cast to its integer. ToString joins the filled parts in a fixed order: name,
 * street lines, city, state, zip code, country.
 */
using System.Linq;
using System.Text;

namespace FamiliesSync
{
    [SQLite.Table("tblAR")]
    public class Address
    {
        [SQLite.PrimaryKey]
        public int IDAR { get; set; }
        /// <summary>
        /// Holds an AddressKind as its integer. Database.GetAddresses filters on (int)kind, so
        /// Mailing is 0, Event is 1 and Repository is 2.
        /// </summary>
        public byte Kind { get; set; }
        public byte Style { get; set; }
        public string AddrName { get; set; }
        public string AddrSort { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string ZipCode { get; set; }
        public string Country { get; set; }
        public string Latitude { get; set; }
        public string Longitude { get; set; }
        public string Phone1 { get; set; }
        public string Phone2 { get; set; }
        public string Email { get; set; }
        public string HomePage { get; set; }
        public string AddrNotes { get; set; }
        public byte Private { get; set; }

        /// <summary>
        /// Empty strings let the IsNullOrEmpty checks in ToString treat unset and blank fields
        /// alike. Latitude and Longitude are not set here and stay null.
        /// </summary>
        public Address()
        {
            this.AddrName = "";
            this.AddrSort = "";
            this.Address1 = "";
            this.Address2 = "";
            this.City = "";
            this.State = "";
            this.ZipCode = "";
            this.Country = "";
            this.Phone1 = "";
            this.Phone2 = "";
            this.Email = "";
            this.HomePage = "";
            this.AddrNotes = "";
        }

        /// <summary>
        /// For example, AddrName "Home", City "Boston", State "MA" and ZipCode "02110", with the
        /// other fields empty, give "Home, Boston, MA 02110". The zip code follows the state after
        /// a space, not a comma.
        /// </summary>
        public override string ToString()
        {
            StringBuilder strBld = new StringBuilder();

            if (!string.IsNullOrEmpty(this.AddrName))
            {
                strBld.Append(this.AddrName);
            }
            if (!string.IsNullOrEmpty(this.Address1))
            {
                // The comma goes in only when a part is already there, so the first filled part
                // has no leading separator.
                if (strBld.Length > 0)
                {
                    strBld.Append(", ");
                }
                strBld.Append(this.Address1);
            }
            if (!string.IsNullOrEmpty(this.Address2))
            {
                if (strBld.Length > 0)
                {
                    strBld.Append(", ");
                }
                strBld.Append(this.Address2);
            }
            if (!string.IsNullOrEmpty(this.City))
            {
                if (strBld.Length > 0)
                {
                    strBld.Append(", ");
                }
                strBld.Append(this.City);
            }
            if (!string.IsNullOrEmpty(this.State))
            {
                strBld.Append(", " + this.State);
            }
            if (!string.IsNullOrEmpty(this.ZipCode))
            {
                strBld.Append(" " + this.ZipCode);
            }
            if (!string.IsNullOrEmpty(this.Country))
            {
                strBld.Append(", " + this.Country);
            }

            return strBld.ToString();
        }

        public enum AddressKind
        {
            Mailing,
            Event,
            Repository
        }

    }
}
