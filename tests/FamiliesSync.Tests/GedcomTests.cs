/*
 * Checks the GEDCOM library and its ANSEL encoding on their own, with no conversion around them.
 * One test loads an ANSEL file built from lines, reads its records through the typed properties
 * and saves it back, expecting the same bytes; another builds records in code and compares the
 * saved lines. The event test walks every value of the three event and attribute enums through
 * EventTagDictionary and AddChild. The last test encodes and decodes ANSEL text, including a
 * decoder fed one byte at a time.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Gedcom;
using Gedcom.Common;
using Gedcom.Records;
using Gedcom.Structures;
using Xunit;

namespace FamiliesSync.Tests {
    /// <summary>
    /// The GEDCOM library and the ANSEL encoding that the GEDCOM converters rest on.
    /// </summary>
    public class GedcomTests {
        /// <summary>
        /// An ANSEL file in the form Save writes (CRLF, values split at 200 characters) is read
        /// into typed records and written back byte for byte.
        /// </summary>
        [Fact]
        public void LoadReadsTypedLinesAndSaveWritesThemBack() {
            // The lines end in CRLF and the empty last element adds a CRLF after TRLR, as Save
            // writes. The NOTE value is exactly 200 characters so its CONC piece sits where Save
            // would split it; the CONT after it is empty, and the next one keeps a space after the
            // one that separates tag and value.
            string ged = string.Join("\r\n", "0 HEAD", "1 SOUR Test", "1 CHAR ANSEL",
                "0 @I1@ INDI", "1 NAME Jan /Kowalski/", "1 SEX M",
                "1 CHR", "2 DATE 1 JAN 1900", "2 PLAC Krak\u00F3w", "2 SOUR @S1@", "3 PAGE p. 5", "3 QUAY 2",
                "1 OCCU Farmer", "1 EVEN", "2 TYPE Journey", "2 SOUR Parish book",
                "1 NOTE " + new string('a', 200), "2 CONC bc", "2 CONT", "2 CONT  indented", "1 OBJE @O1@",
                "1 CHAN", "2 DATE 5 MAR 2020", "3 TIME 10:20:30",
                "0 @F1@ FAM", "1 HUSB @I1@", "1 CHIL @I2@", "1 CHIL @I3@", "1 DIV",
                "0 @I2@ INDI", "0 @I3@ INDI",
                "0 @O1@ OBJE", "1 FILE photo.jpg", "2 FORM jpg",
                "0 TRLR", "");
            Encoding ansel = new AnselEncoding();
            string file = Path.GetTempFileName();
            // Written as ANSEL bytes, so the ó in the place name is stored the ANSEL way and must
            // be read back as one character.
            File.WriteAllBytes(file, ansel.GetBytes(ged));
            GedcomDocument document = new GedcomDocument();
            // Starts at -1 so the assertion proves the callback ran; returning false lets loading
            // go on, and the last report is 100.
            int progress = -1;
            document.Load(file, ansel, p => { progress = p; return false; });
            Assert.Equal(100, progress);

            // IndividualRecords is looked up by cross-reference id, while FamilyRecords below is
            // taken by position.
            GedcomIndividualRecord person = (GedcomIndividualRecord)document.IndividualRecords["@I1@"];
            // CONC joins its text with no separator, each CONT starts a new line with \n, an empty
            // CONT gives an empty line, and the extra space is kept: 200 a's plus bc, then \n, \n
            // and " indented".
            Assert.Equal(new string('a', 200) + "bc\n\n indented", person.Notes[0].Text);
            // With nothing after the surname slashes, Suffix is an empty string rather than null.
            Assert.Equal(new[] { "Jan", "Kowalski", "" }, new[] { person.Name.GivenName, person.Name.LastName, person.Name.Suffix });
            Assert.Equal(Sex.Male, person.Sex);
            // The TIME line under CHAN's DATE supplies the time part of the same DateTime.
            Assert.Equal(new DateTime(2020, 3, 5, 10, 20, 30), person.ChangeDate.ChangeDate);
            // An absent structure comes back null here, but an absent value such as Cause below
            // comes back empty.
            Assert.Null(person.Address);

            // CHR is the christening; an attribute is not among Events; EVEN is named by TYPE.
            GedcomEventStructure christening = person.Events.Single(e => e.IndividualEventType == IndividualEventType.Baptism);
            Assert.Equal("Krak\u00F3w", christening.Place.Place);
            Assert.Equal("", christening.Cause);
            // A SOUR with a pointer is parsed as a citation, with its PAGE and its QUAY, the
            // latter as the number 2.
            GedcomSourceCitationStructure citation = Assert.IsType<GedcomSourceCitationStructure>(christening.ChildRecords.GetLineByTag(GedcomTag.SOUR));
            Assert.Equal(new object[] { "@S1@", "p. 5", 2 }, new object[] { citation.XRefId, citation.Page, citation.Quality });
            GedcomEventStructure occupation = person.EventsAndAttributes.Single(e => e.Tag == "OCCU");
            Assert.Equal(IndividualAttributeType.Occupation, occupation.IndividualAttributeType);
            Assert.Equal("Farmer", occupation.Data);
            // EVEN has type Other, and its TYPE line gives TypeDetail.
            GedcomEventStructure journey = person.Events.Single(e => e.IndividualEventType == IndividualEventType.Other);
            Assert.Equal("Journey", journey.TypeDetail);
            // IsType demands the exact type: a SOUR holding text instead of a pointer stays a
            // plain GedcomStructure, not a citation.
            Assert.IsType<GedcomStructure>(journey.ChildRecords.GetLineByTag("SOUR"));
            // The two events are CHR and EVEN; OCCU is not counted.
            Assert.Equal(2, person.Events.Count);

            GedcomFamilyRecord family = (GedcomFamilyRecord)document.FamilyRecords[0];
            Assert.Equal("@I1@", family.ChildRecords.GetLineByTag(GedcomTag.HUSB).XRefId);
            // The CHIL pointers, in file order.
            Assert.Equal(new[] { "@I2@", "@I3@" }, family.Children);
            // A DIV line with no value still makes a Divorce event, the family's only one.
            Assert.Equal(FamilyEventType.Divorce, family.Events.Single().FamilyEventType);
            // No CHAN line, so ChangeDate is null.
            Assert.Null(family.ChangeDate);

            // The OBJE line under the person only points at @O1@; the record is found by that id
            // and wrapped to read FILE, its FORM and TITL, which is empty when missing.
            GedcomMultimediaStructure media = new GedcomMultimediaStructure(document.MultimediaRecords[person.Multimedia[0].XRefId]);
            Assert.Equal(new[] { "@O1@", "photo.jpg", "jpg", "" }, new[] { media.Id, media.FileReference, media.Format, media.Title });

            string saved = Path.GetTempFileName();
            document.Save(saved, ansel);
            // Byte equality means Save rewrote the CRLF endings, the ANSEL bytes and the CONC
            // split at 200 characters just as they were read.
            Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(saved));
            File.Delete(file);
            File.Delete(saved);
        }

        /// <summary>
        /// Properties set on records made in code become their GEDCOM lines.
        /// </summary>
        [Fact]
        public void SaveWritesLinesOfPropertiesSetInCode() {
            GedcomDocument document = new GedcomDocument();
            GedcomHeaderRecord header = new GedcomHeaderRecord();
            // The constructor's value becomes the SOUR line's value.
            GedcomHeaderSourceStructure source = new GedcomHeaderSourceStructure("Families");
            source.Version = "1.0";
            source.Company = "Co";
            // source.Level is 1, so the address sits at level 3, under CORP; its CRLF splits it
            // into an ADDR line and a level 4 CONT line.
            source.Address = new GedcomAddressStructure(source.Level + 2, "Street 1\r\nTown");
            header.Source = source;
            // A null Destination writes no DEST line.
            header.Destination = null;
            header.Submitter = "@U0@";
            header.GEDCOMVersion = "5.5";
            header.GEDCOMForm = "LINEAGE-LINKED";
            header.CharacterSet = "UTF-8";
            document.AddRecord(header);
            // The number 7 gives the id @I7@.
            GedcomIndividualRecord person = new GedcomIndividualRecord(7);
            // Level 0 + 1 puts NAME at level 1, so GIVN and SURN go at level 2.
            GedcomNameStructure name = new GedcomNameStructure("Ann /Lee/", person.Level + 1);
            name.GivenName = "Ann";
            name.LastName = "Lee";
            person.Name = name;
            person.Sex = Sex.F;
            // The arguments are level 2, source number 3 (written @S3@), the page, quality 2 and
            // the text, which goes under a DATA line one level below.
            person.Name.ChildRecords.Add(new GedcomSourceCitationStructure(2, 3, "p. 1", 2, "Text"));
            person.AddChild("FAMS", "@F1@");
            document.AddRecord(person);

            string file = Path.GetTempFileName();
            document.Save(file, Encoding.UTF8);
            // The lines come out in the order the properties and children were set or added above.
            Assert.Equal(new[] { "0 HEAD", "1 SOUR Families", "2 VERS 1.0", "2 CORP Co", "3 ADDR Street 1", "4 CONT Town",
                "1 SUBM @U0@", "1 GEDC", "2 VERS 5.5", "2 FORM LINEAGE-LINKED", "1 CHAR UTF-8",
                "0 @I7@ INDI", "1 NAME Ann /Lee/", "2 GIVN Ann", "2 SURN Lee", "2 SOUR @S3@", "3 PAGE p. 1", "3 QUAY 2",
                "3 DATA", "4 TEXT Text", "1 SEX F", "1 FAMS @F1@", "0 TRLR" }, File.ReadAllLines(file));
            File.Delete(file);
        }

        /// <summary>
        /// Every event type name that EventTagDictionary holds gives back, through its tag, the
        /// same type: so an event read, stored by name and written comes back under its tag.
        /// </summary>
        [Fact]
        public void EventTypeNamesMapBackToTheirTags() {
            // Names EventTagDictionary holds no tag for; the assertion requires every other enum
            // name to have one.
            string[] notStored = { "Unknown", "Other", "Birth", "Baptism", "Death", "Burial", "Marriage" };
            GedcomIndividualRecord person = new GedcomIndividualRecord(1);
            GedcomFamilyRecord family = new GedcomFamilyRecord(1);
            foreach (Enum type in Enum.GetValues(typeof(IndividualEventType)).Cast<Enum>()
                .Concat(Enum.GetValues(typeof(IndividualAttributeType)).Cast<Enum>())
                .Concat(Enum.GetValues(typeof(FamilyEventType)).Cast<Enum>())) {
                string tag;
                // NotEqual of the two booleans means a name is found exactly when it is not in
                // notStored; the key is the lowercased enum name, and tag stays null when it is
                // not found.
                Assert.NotEqual(notStored.Contains(type.ToString()), GedcomEventStructure.EventTagDictionary.TryGetValue(type.ToString().ToLower(), out tag));
                if (tag != null) {
                    // Family event types are added to the family record and the others to the
                    // person.
                    GedcomEventStructure e = (GedcomEventStructure)(type is FamilyEventType ? (GedcomRecord)family : person).AddChild(tag, "");
                    // Enum equality needs both the same enum type and the same value, so the tag
                    // must come back under the very type it was found from.
                    Assert.Contains(type, new Enum[] { e.IndividualEventType, e.IndividualAttributeType, e.FamilyEventType });
                }
            }
        }

        /// <summary>
        /// ANSEL puts a diacritic before its letter, Unicode after it: both ways, with letters of
        /// ANSEL's own (Ł, æ, ơ) and with a diacritic that ends one piece a decoder is given.
        /// </summary>
        [Fact]
        public void AnselMovesDiacriticsBothWays() {
            Encoding ansel = new AnselEncoding();
            byte[] bytes = { 0xA1, 0xE2, (byte)'o', (byte)'d', 0xE2, (byte)'z', (byte)' ', 0xB5, 0xE2, 0xBC, (byte)'?' };
            string text = "\u0141\u00F3d\u017A \u00E6\u1EDB\u20AC";
            // The last character of text has no ANSEL form: it is written as '?', which reads back
            // as '?', so decoding gives the first seven characters and a '?'.
            Assert.Equal(text.Substring(0, 7) + "?", ansel.GetString(bytes));
            // The precomposed and the decomposed forms of the text encode to the same bytes, so
            // the encoder takes a letter with a separate combining mark as well as one already
            // combined.
            Assert.Equal(bytes, ansel.GetBytes(text));
            Assert.Equal(bytes, ansel.GetBytes(text.Normalize(NormalizationForm.FormD)));

            // A Decoder keeps state between calls, which a one-shot GetString cannot show.
            Decoder decoder = ansel.GetDecoder();
            char[] chars = new char[4];
            // Index 1 and count 1 pass only the diacritic byte; nothing comes out, since its
            // letter has not arrived.
            Assert.Equal(0, decoder.GetChars(new byte[] { (byte)'a', 0xE8 }, 1, 1, chars, 0));
            Assert.Equal(1, decoder.GetChars(new byte[] { (byte)'u' }, 0, 1, chars, 0));
            // The held diacritic combines with the u into one precomposed character.
            Assert.Equal('\u00FC', chars[0]);
        }
    }
}
