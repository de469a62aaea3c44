using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Gedcom.Common;
using Gedcom.Records;

namespace Gedcom.Structures {
    /// <summary>
    /// A line below a record. An inline SOUR (one without a pointer) is a plain GedcomStructure.
    /// </summary>
    public class GedcomStructure : GedcomRecord {
        internal GedcomStructure(int level, string id, string xRefId, string tag, string data) : base(level, id, xRefId, tag, data) { }
    }

    /// <summary>
    /// HEAD.SOUR: the program that wrote the file, at level 1.
    /// </summary>
    public class GedcomHeaderSourceStructure : GedcomStructure {
        public GedcomHeaderSourceStructure(string data) : base(1, "", "", "SOUR", data) { }

        public string Version {
            get => GetText("VERS");
            set => SetText("VERS", value);
        }

        public string ProductName {
            get => GetText("NAME");
            set => SetText("NAME", value);
        }

        public string Company {
            get => GetText("CORP");
            set => SetText("CORP", value);
        }

        /// <summary>
        /// The company's address, CORP.ADDR.
        /// </summary>
        public GedcomAddressStructure Address {
            get => ChildRecords.GetLineByTag("CORP")?.GetStructure<GedcomAddressStructure>();
            set => (ChildRecords.GetLineByTag("CORP") ?? AddChild("CORP", "")).SetStructure(value);
        }
    }

    /// <summary>
    /// A NAME of an individual, such as "John /Smith/ Jr". A piece reads its own line (GIVN,
    /// SURN, NPFX, NSFX) where there is one, else the part of the name before, between or after
    /// the slashes. Setting a piece sets its line.
    /// </summary>
    public class GedcomNameStructure : GedcomStructure {
        public GedcomNameStructure(string text, int level) : base(level, "", "", "NAME", text) { }

        public string GivenName {
            get => GetPiece("GIVN", 0);
            set => SetText("GIVN", value);
        }

        public string LastName {
            get => GetPiece("SURN", 1);
            set => SetText("SURN", value);
        }

        public string Prefix {
            get => GetText("NPFX");
            set => SetText("NPFX", value);
        }

        public string Suffix {
            get => GetPiece("NSFX", 2);
            set => SetText("NSFX", value);
        }

        private string GetPiece(string tag, int part) {
            GedcomRecord line = ChildRecords.GetLineByTag(tag);
            if (line != null) {
                return line.Data;
            }
            string[] parts = Data.Split(new char[] { '/' }, 3);
            return part < parts.Length ? parts[part].Trim() : "";
        }
    }

    /// <summary>
    /// An event or attribute of an individual or a family. Its type is found from its tag. The
    /// names of the types are the event type names of the database, and EventTagDictionary maps
    /// them (lower case) back to the tags.
    /// </summary>
    public class GedcomEventStructure : GedcomStructure {
        private static readonly Dictionary<string, IndividualEventType> individualEvents = new Dictionary<string, IndividualEventType> {
            { "BIRT", IndividualEventType.Birth }, { "CHR", IndividualEventType.Baptism }, { "DEAT", IndividualEventType.Death },
            { "BURI", IndividualEventType.Burial }, { "CREM", IndividualEventType.Cremation }, { "ADOP", IndividualEventType.Adoption },
            { "BAPM", IndividualEventType.Baptized }, { "BARM", IndividualEventType.BarMitzvah }, { "BASM", IndividualEventType.BasMitzvah },
            { "BLES", IndividualEventType.Blessing }, { "CHRA", IndividualEventType.AdultChristening }, { "CONF", IndividualEventType.Confirmation },
            { "FCOM", IndividualEventType.FirstCommunion }, { "ORDN", IndividualEventType.Ordination }, { "NATU", IndividualEventType.Naturalization },
            { "EMIG", IndividualEventType.Emigration }, { "IMMI", IndividualEventType.Immigration }, { "CENS", IndividualEventType.Census },
            { "PROB", IndividualEventType.Probate }, { "WILL", IndividualEventType.Will }, { "GRAD", IndividualEventType.Graduation },
            { "RETI", IndividualEventType.Retirement }, { "EVEN", IndividualEventType.Other }
        };

        private static readonly Dictionary<string, IndividualAttributeType> individualAttributes = new Dictionary<string, IndividualAttributeType> {
            { "CAST", IndividualAttributeType.Caste }, { "DSCR", IndividualAttributeType.PhysicalDescription },
            { "EDUC", IndividualAttributeType.Education }, { "IDNO", IndividualAttributeType.IdentityNumber },
            { "NATI", IndividualAttributeType.Nationality }, { "NCHI", IndividualAttributeType.ChildrenCount },
            { "NMR", IndividualAttributeType.MarriageCount }, { "OCCU", IndividualAttributeType.Occupation },
            { "PROP", IndividualAttributeType.Property }, { "RELI", IndividualAttributeType.Religion },
            { "RESI", IndividualAttributeType.Residence }, { "SSN", IndividualAttributeType.SocialSecurityNumber },
            { "TITL", IndividualAttributeType.NobilityTitle }, { "FACT", IndividualAttributeType.Other }, { "_ATTR", IndividualAttributeType.Other }
        };

        private static readonly Dictionary<string, FamilyEventType> familyEvents = new Dictionary<string, FamilyEventType> {
            { "ANUL", FamilyEventType.Annulment }, { "CENS", FamilyEventType.Census }, { "DIV", FamilyEventType.Divorce },
            { "DIVF", FamilyEventType.DivorceFiled }, { "ENGA", FamilyEventType.Engagement }, { "MARR", FamilyEventType.Marriage },
            { "MARB", FamilyEventType.MarriageBann }, { "MARC", FamilyEventType.MarriageContract }, { "MARL", FamilyEventType.MarriageLicense },
            { "MARS", FamilyEventType.MarriageSettlement }, { "RESI", FamilyEventType.Residence }, { "EVEN", FamilyEventType.Other },
            { "_ATTR", FamilyEventType.Other }
        };

        /// <summary>
        /// Lower-case type name to tag, such as "occupation" to OCCU. Other and Unknown are left
        /// out (they are written with a TYPE line), and so are the vital events (birth, baptism,
        /// death, burial, marriage): those are kept in the person and couple rows, so a stored
        /// event of that name is written as EVEN with a TYPE line rather than as a second BIRT
        /// that the next import would drop.
        /// </summary>
        public static readonly Dictionary<string, string> EventTagDictionary = GetEventTags();

        internal GedcomEventStructure(int level, string xRefId, string tag) : base(level, "", xRefId, tag, "") { }

        public string Date => GetText("DATE");

        public GedcomPlaceStructure Place => GetStructure<GedcomPlaceStructure>();

        public GedcomAddressStructure Address => GetStructure<GedcomAddressStructure>();

        public string Cause => GetText("CAUS");

        public string TypeDetail => GetText("TYPE");

        /// <summary>
        /// The type as an individual event, or Unknown.
        /// </summary>
        public IndividualEventType IndividualEventType => FindType(individualEvents);

        /// <summary>
        /// The type as an individual attribute, or Unknown.
        /// </summary>
        public IndividualAttributeType IndividualAttributeType => FindType(individualAttributes);

        /// <summary>
        /// The type as a family event, or Unknown.
        /// </summary>
        public FamilyEventType FamilyEventType => FindType(familyEvents);

        /// <summary>
        /// Whether a line with this tag under this parent is an event or attribute.
        /// </summary>
        internal static bool IsEvent(GedcomRecord parent, string tag) {
            if (parent is GedcomIndividualRecord) {
                return individualEvents.ContainsKey(tag) || individualAttributes.ContainsKey(tag);
            }
            return parent is GedcomFamilyRecord && familyEvents.ContainsKey(tag);
        }

        private T FindType<T>(Dictionary<string, T> types) {
            T type;
            return types.TryGetValue(Tag, out type) ? type : default(T);
        }

        private static Dictionary<string, string> GetEventTags() {
            string[] notStored = { "unknown", "other", "birth", "baptism", "death", "burial", "marriage" };
            Dictionary<string, string> tags = new Dictionary<string, string>();
            var types = individualEvents.Select(p => new { Tag = p.Key, Name = p.Value.ToString().ToLower() })
                .Concat(individualAttributes.Select(p => new { Tag = p.Key, Name = p.Value.ToString().ToLower() }))
                .Concat(familyEvents.Select(p => new { Tag = p.Key, Name = p.Value.ToString().ToLower() }));
            foreach (var type in types.Where(t => !notStored.Contains(t.Name))) {
                tags[type.Name] = type.Tag;
            }
            return tags;
        }
    }

    public class GedcomPlaceStructure : GedcomStructure {
        public GedcomPlaceStructure(int level, string place) : base(level, "", "", "PLAC", place) { }

        public string Place => Data;
    }

    /// <summary>
    /// ADDR: the address as one (multi-line) value, with its parts on lines of their own.
    /// </summary>
    public class GedcomAddressStructure : GedcomStructure {
        public GedcomAddressStructure(int level, string text) : base(level, "", "", "ADDR", text) { }

        public string Address => Data;

        public string AddressLine1 => GetText("ADR1");

        public string AddressLine2 => GetText("ADR2");

        public string City => GetText("CITY");

        public string State => GetText("STAE");

        public string PostCode => GetText("POST");

        public string Country => GetText("CTRY");
    }

    /// <summary>
    /// OBJE: a pointer to an OBJE record, or the media item itself. FORM and TITL are read from
    /// the OBJE (GEDCOM 5.5) or from its FILE (5.5.1).
    /// </summary>
    public class GedcomMultimediaStructure : GedcomStructure {
        /// <summary>
        /// A view of the record that shares its lines, such as a top-level OBJE record.
        /// </summary>
        public GedcomMultimediaStructure(GedcomRecord record) : base(record.Level, record.Id, record.XRefId, record.Tag, record.Data) {
            ChildRecords = record.ChildRecords;
        }

        public string FileReference => GetText("FILE");

        public string Format => GetFromObjectOrFile("FORM");

        public string Title => GetFromObjectOrFile("TITL");

        private string GetFromObjectOrFile(string tag) {
            GedcomRecord line = ChildRecords.GetLineByTag(tag) ?? ChildRecords.GetLineByTag("FILE")?.ChildRecords.GetLineByTag(tag);
            return line == null ? "" : line.Data;
        }
    }

    /// <summary>
    /// NOTE below a record: its text, or a pointer to a NOTE record.
    /// </summary>
    public class GedcomNoteStructure : GedcomStructure {
        public GedcomNoteStructure(int level, string xRefId, string tag, string text) : base(level, "", xRefId, tag, text) { }

        public string Text => Data;
    }

    /// <summary>
    /// SOUR with a pointer to a source record, such as "@S3@".
    /// </summary>
    public class GedcomSourceCitationStructure : GedcomStructure {
        /// <summary>
        /// Writes PAGE (where given), QUAY and DATA.TEXT (where given).
        /// </summary>
        public GedcomSourceCitationStructure(int level, int idsr, string page, int quality, string text) : this(level, "@S" + idsr + "@") {
            SetText("PAGE", page);
            AddChild("QUAY", quality.ToString());
            if (!string.IsNullOrEmpty(text)) {
                AddChild("DATA", "").AddChild("TEXT", text);
            }
        }

        internal GedcomSourceCitationStructure(int level, string xRefId) : base(level, "", xRefId, "SOUR", "") { }

        public string Page => GetText("PAGE");

        /// <summary>
        /// QUAY, or 0 where there is none.
        /// </summary>
        public int Quality {
            get {
                int quality;
                return int.TryParse(GetText("QUAY"), out quality) ? quality : 0;
            }
        }
    }

    /// <summary>
    /// CHAN: the date and time of the last change.
    /// </summary>
    public class GedcomChangeDateStructure : GedcomStructure {
        internal GedcomChangeDateStructure(int level) : base(level, "", "", "CHAN", "") { }

        /// <summary>
        /// DATE (such as "7 MAR 2020") with its TIME, or DateTime.MinValue where the date is
        /// missing or not such a date.
        /// </summary>
        public DateTime ChangeDate {
            get {
                GedcomRecord date = ChildRecords.GetLineByTag("DATE");
                DateTime day;
                TimeSpan time;
                if (date == null || !DateTime.TryParseExact(date.Data.Trim(), "d MMM yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out day)) {
                    return DateTime.MinValue;
                }
                return TimeSpan.TryParse(date.GetText("TIME"), CultureInfo.InvariantCulture, out time) ? day + time : day;
            }
        }
    }
}
