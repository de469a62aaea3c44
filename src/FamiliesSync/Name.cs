/*
 * Holds the four text parts of a name; it has no table attribute, and every part starts null.
 */
namespace FamiliesSync
{
    public class Name
    {
        public string Surname { get; set; }
        public string GivenName { get; set; }
        public string Prefix { get; set; }
        public string Title { get; set; }

        public Name()
        {
        }
    }
}
