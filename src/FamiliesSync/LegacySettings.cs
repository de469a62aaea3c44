/*
 * Loads and saves display and usage settings as XML in settings.xml under the user's Personal
 * folder, using XmlSerializer. Read falls back to a few defaults on any failure and never throws,
 * while Write wraps any failure in a new exception. DateFormat indexes parallel arrays to pick a
 * .NET format string.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Xml;

namespace FamiliesSync
{
    public class LegacySettings
    {
        public bool SurnameInUppercase { get; set; }
        public bool SurnameInSlashes { get; set; }
        public bool ShowIdAfterName { get; set; }
        public bool ShowHalfKids { get; set; }

        /// <summary>
        /// Enum order matches DateFormats and DisplayDateFormats index by index, so DDMMYYYY (2)
        /// maps to "dd/MM/yyyy", shown as "21/01/1910"; reordering any of the three breaks the
        /// match.
        /// </summary>
        public enum DateFormatType { DDMMMYYYY, MMMDDYYYY, DDMMYYYY, MMDDYYYY, YYYYMMDD }
        static public string[] DateFormats = { "dd MMM yyyy", "MMM dd, yyyy", "dd/MM/yyyy",
                                                        "MM/dd/yyyy", "yyyy/MM/dd" };
        static public string[] DisplayDateFormats = { "21 Jan 1910", "Jan 21, 1910", "21/01/1910",
                                                        "01/21/1910", "1910/01/21" };
        public DateFormatType DateFormat { get; set; }
        /// <summary>
        /// DateFormat must be 0 to 4, because any other value makes the array index throw.
        /// </summary>
        public string DateFormatString { get { return DateFormats[(int)DateFormat]; } }

        public string Passcode { get; set; }
        public string Password { get; set; }

        public string TrackingVersion { get; set; }
        public DateTime FirstUseDate { get; set; }
        public int UseCount { get; set; }
        public bool RatedCurrentVersion { get; set; }
        public bool DeclinedToRate { get; set; }
        public DateTime ReminderRequestDate { get; set; }
        public bool ExceptionReporting { get; set; }


        static public LegacySettings Read()
        {
            // Created before the try so that the catch can put defaults on this same object when
            // reading fails.
            LegacySettings settings = new LegacySettings();
            try
            {
                string path = System.Environment.GetFolderPath(
                    System.Environment.SpecialFolder.Personal);
                string fileName = Path.Combine(path, "settings.xml");
                // A missing file, bad XML or a type mismatch all land in the catch below.
                using (XmlTextReader reader = new XmlTextReader(fileName))
                {
                    // Prohibit makes a DTD in the file throw instead of being processed, which
                    // also ends in the catch.
                    reader.DtdProcessing = DtdProcessing.Prohibit;
                    XmlSerializer serializer = new XmlSerializer(typeof(LegacySettings));

                    settings = (LegacySettings)serializer.Deserialize(reader);
                }
            }
            catch
            {
                // Only these three are set on failure; every other member keeps its type default,
                // such as DateFormat DDMMMYYYY and UseCount 0.
                settings.SurnameInUppercase = true;
                settings.ShowIdAfterName = true;
                settings.ExceptionReporting = false;
            }
            return settings;
        }

        static public void Write(LegacySettings settings)
        {
            try
            {
                string path = System.Environment.GetFolderPath(
                    System.Environment.SpecialFolder.Personal);
                string fileName = Path.Combine(path, "settings.xml");
                // Creates the file or overwrites it, writing UTF-8.
                using (XmlTextWriter writer = new XmlTextWriter(fileName, Encoding.UTF8))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(LegacySettings));
                    serializer.Serialize(writer, settings);
                }
            }
            catch (Exception e)
            {
                // Any failure is rethrown with its message prefixed, and the original exception is
                // kept as the inner exception.
                throw new Exception(string.Format("Error writing settings: {0}", e.Message), e);
            }
        }
    }
}
