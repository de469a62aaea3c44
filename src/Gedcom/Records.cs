using System.Collections.Generic;
using System.Linq;
using Gedcom.Common;
using Gedcom.Structures;

namespace Gedcom.Records {
    /// <summary>
    /// The HEAD record. Setting a property sets or adds its line.
    /// </summary>
    public class GedcomHeaderRecord : GedcomRecord {
        public GedcomHeaderRecord() : base(0, "", "", "HEAD", "") { }

        public GedcomHeaderSourceStructure Source {
            get => GetStructure<GedcomHeaderSourceStructure>();
            set => SetStructure(value);
        }

        public string Destination {
            get => GetText("DEST");
            set => SetText("DEST", value);
        }

        public string TransmissionDate {
            get => GetText("DATE");
            set => SetText("DATE", value);
        }

        /// <summary>
        /// The pointer to the SUBM record, such as "@U0@".
        /// </summary>
        public string Submitter {
            get => ChildRecords.GetLineByTag("SUBM")?.XRefId ?? "";
            set => SetText("SUBM", value);
        }

        public string FileName {
            get => GetText("FILE");
            set => SetText("FILE", value);
        }

        /// <summary>
        /// GEDC.VERS
        /// </summary>
        public string GEDCOMVersion {
            get => ChildRecords.GetLineByTag("GEDC")?.GetText("VERS") ?? "";
            set => GetGedc().SetText("VERS", value);
        }

        /// <summary>
        /// GEDC.FORM
        /// </summary>
        public string GEDCOMForm {
            get => ChildRecords.GetLineByTag("GEDC")?.GetText("FORM") ?? "";
            set => GetGedc().SetText("FORM", value);
        }

        public string CharacterSet {
            get => GetText("CHAR");
            set => SetText("CHAR", value);
        }

        private GedcomRecord GetGedc() {
            return ChildRecords.GetLineByTag("GEDC") ?? AddChild("GEDC", "");
        }
    }

    /// <summary>
    /// The SUBM record, with the id "@U0@" when made in code.
    /// </summary>
    public class GedcomSubmitterRecord : GedcomRecord {
        public GedcomSubmitterRecord() : this("@U0@") { }

        internal GedcomSubmitterRecord(string id) : base(0, id, "", "SUBM", "") { }

        public string Name => GetText("NAME");
    }

    /// <summary>
    /// The INDI record, with the id "@I{id}@" when made in code.
    /// </summary>
    public class GedcomIndividualRecord : GedcomRecord {
        public GedcomIndividualRecord(int id) : this("@I" + id + "@") { }

        internal GedcomIndividualRecord(string id) : base(0, id, "", "INDI", "") { }

        /// <summary>
        /// The first NAME, or null.
        /// </summary>
        public GedcomNameStructure Name {
            get => GetStructure<GedcomNameStructure>();
            set => SetStructure(value);
        }

        public Sex Sex {
            get {
                string sex = GetText("SEX").Trim().ToUpper();
                return sex == "M" ? Sex.Male : sex == "F" ? Sex.Female : Sex.Unknown;
            }
            set => SetText("SEX", value == Sex.Male ? "M" : value == Sex.Female ? "F" : "U");
        }

        /// <summary>
        /// The events, without the attributes.
        /// </summary>
        public List<GedcomEventStructure> Events => EventsAndAttributes.Where(e => e.IndividualEventType != IndividualEventType.Unknown).ToList();

        public List<GedcomEventStructure> EventsAndAttributes => ChildRecords.OfType<GedcomEventStructure>().ToList();

        /// <summary>
        /// The REFN lines.
        /// </summary>
        public GedcomRecordList UserDefinedIDs => ChildRecords.GetLinesByTag("REFN");

        public GedcomAddressStructure Address => GetStructure<GedcomAddressStructure>();

        public GedcomChangeDateStructure ChangeDate => GetStructure<GedcomChangeDateStructure>();
    }

    /// <summary>
    /// The FAM record, with the id "@F{id}@" when made in code.
    /// </summary>
    public class GedcomFamilyRecord : GedcomRecord {
        public GedcomFamilyRecord(int id) : this("@F" + id + "@") { }

        internal GedcomFamilyRecord(string id) : base(0, id, "", "FAM", "") { }

        public List<GedcomEventStructure> Events => ChildRecords.OfType<GedcomEventStructure>().ToList();

        /// <summary>
        /// The pointers of the CHIL lines, in their order.
        /// </summary>
        public List<string> Children => ChildRecords.GetLinesByTag("CHIL").Select(c => c.XRefId).ToList();

        public GedcomChangeDateStructure ChangeDate => GetStructure<GedcomChangeDateStructure>();
    }

    /// <summary>
    /// The SOUR record, with the id "@S{id}@" when made in code.
    /// </summary>
    public class GedcomSourceRecord : GedcomRecord {
        public GedcomSourceRecord(int id) : this("@S" + id + "@") { }

        internal GedcomSourceRecord(string id) : base(0, id, "", "SOUR", "") { }

        public string Title => GetText("TITL");

        public string AbbreviatedTitle => GetText("ABBR");

        public string Author => GetText("AUTH");

        public string PublisherInfo => GetText("PUBL");

        /// <summary>
        /// The REFN lines.
        /// </summary>
        public GedcomRecordList UserDefinedIDs => ChildRecords.GetLinesByTag("REFN");

        /// <summary>
        /// The REPO lines, whose XRefId points at the repository.
        /// </summary>
        public GedcomRecordList SourceRepositories => ChildRecords.GetLinesByTag("REPO");
    }

    /// <summary>
    /// The REPO record, with the id "@R{id}@" when made in code.
    /// </summary>
    public class GedcomRepositoryRecord : GedcomRecord {
        public GedcomRepositoryRecord(int id) : this("@R" + id + "@") { }

        internal GedcomRepositoryRecord(string id) : base(0, id, "", "REPO", "") { }

        public GedcomAddressStructure Address => GetStructure<GedcomAddressStructure>();
    }
}
