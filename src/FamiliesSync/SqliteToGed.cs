/*
 * Exports a genealogy SQLite database to a GEDCOM 5.5 file, using the Gedcom library's document
 * model. Convert is the single entry point. It loads event-type and temple lookup tables into
 * static dictionaries and asks whether to export everything or only changes since a date. It then
 * adds header, submitter, individual, family, source and repository records in that order and
 * saves them in the configured character set. The Create*Record methods build each record and call
 * the Add* helpers, which query the database and append citations, media, addresses, notes and
 * events. All state lives in static fields that Convert resets, so exports cannot overlap, and the
 * source and repository passes read reference lists filled while earlier records are built.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Gedcom;
using Gedcom.Common;
using Gedcom.Records;
using Gedcom.Structures;

namespace FamiliesSync {
    public class SqliteToGed {
        /// <summary>
        /// Caller form, used only to show progress text in its status label during the export.
        /// </summary>
        private static Form1 form1;
        /// <summary>
        /// Database opened for the current Convert run. It is disposed before each early return and
        /// in the finally block around the record-building phase.
        /// </summary>
        private static Database db;
        /// <summary>
        /// Document under construction. Records are appended in creation order and saved as a whole
        /// at the end, and AddMedia fetches earlier OBJE records back out of it by xref so it can
        /// extend them.
        /// </summary>
        private static GedcomDocument document;
        /// <summary>
        /// Maps IDET to its event type, filled in Convert before any record is built. AddEvents
        /// indexes it directly, so an event whose IDET has no row throws KeyNotFoundException and
        /// aborts the export.
        /// </summary>
        private static Dictionary<int, EvtType> eventTypeDictionary = new Dictionary<int, EvtType>();
        /// <summary>
        /// When true, each distinct picture becomes one top-level OBJE record that parents point to
        /// by xref. When false, a full OBJE is embedded under every parent that uses the picture.
        /// </summary>
        private static bool referencedMedia = true;
        /// <summary>
        /// When true, AddNotes writes top-level NOTE records that parents reference by xref. When
        /// false, note text is written inline under the parent.
        /// </summary>
        private static bool referencedNotes = false;
        /// <summary>
        /// Next number for note xrefs. Convert resets it to 1, so numbering restarts in each file.
        /// </summary>
        private static int nextNoteId;

        /// <summary>
        /// Tag used for web addresses in the submitter record and in AddAddress, except in the
        /// GEDCOM_SOUR branch that writes _WEB instead.
        /// </summary>
        private static string webTag = "_URL";
        /// <summary>
        /// Normalised source IDs cited so far, each held once. AddSources fills it; in changes-only
        /// mode Convert writes only the source records listed here, so it must be complete before
        /// the source pass.
        /// </summary>
        private static List<int> idsrReferences = new List<int>();
        /// <summary>
        /// Counters for the summary string Convert returns. Convert resets them at the start of
        /// each run because static fields survive between calls.
        /// </summary>
        private static int individuals;
        private static int families;
        private static int okPictures;
        private static int errors;
        /// <summary>
        /// Holds the progress callback's last return value; true stops whichever loop reads it.
        /// </summary>
        private static bool cancelled;
        /// <summary>
        /// Maps IDTR to temple rows, used to fill the TEMP lines of ordinance records.
        /// </summary>
        private static Dictionary<int, TempleName> templeDictionary = new Dictionary<int, TempleName>();
        /// <summary>
        /// Pictures already exported in this run, each with IDBR overwritten by its export ID.
        /// AddMedia scans this list to reuse an OBJE record for a matching picture instead of
        /// writing a duplicate.
        /// </summary>
        private static List<ImageInfo> addedImages;
        /// <summary>
        /// Next export ID for media xrefs. Convert resets it to 1, so the first new picture of each
        /// file gets ID 1.
        /// </summary>
        private static int nextMediaId;
        /// <summary>
        /// Repository address IDs linked from exported sources, each held once. In changes-only
        /// mode only these repositories are written.
        /// </summary>
        private static List<int> idarReferences = new List<int>();

        /// <summary>
        /// Changed person and couple IDs in changes-only mode; these get full records. In a full
        /// export both lists stay empty, and every test that reads them is guarded by changesOnly.
        /// </summary>
        private static List<int> idirs = new List<int>();
        private static List<int> idmrs = new List<int>();
        /// <summary>
        /// People and couples that have not changed but are linked to changed ones. They are
        /// written as reduced records carrying names and links only.
        /// </summary>
        private static List<int> referencedIdirs = new List<int>();
        private static List<int> referencedIdmrs = new List<int>();
        /// <summary>
        /// Cut-off for a changes-only export; DateTime.MinValue stands for the whole file.
        /// </summary>
        private static DateTime sinceDate;
        /// <summary>
        /// True when only records changed since sinceDate are exported. Besides filtering records,
        /// it turns AddMedia into a no-op and makes AddEvents skip unchanged events.
        /// </summary>
        private static bool changesOnly;

        /// <summary>
        /// Returns a summary such as "0 errors, 12 individuals, 5 families, 0 new pictures", or
        /// null when the user backs out of either opening dialog. Throws when the Version setting
        /// is missing or does not start with GED. Also throws when cancellation is still flagged
        /// after the family loop. updateProgress receives a whole percentage from 0 to 99 and
        /// returns true to cancel.
        /// </summary>
        public static string Convert(Form1 f1, string inputFile, string outputFile, UpdateProgressDelegate updateProgress) {
            // The per-run counters are static, so they are reset here before anything is counted.
            form1 = f1;
            individuals = 0;
            families = 0;
            okPictures = 0;
            errors = 0;
            cancelled = false;


            db = new Database(inputFile, true);

            // Validate database version
            string version = db.GetSetting("Version");
            // A null Version fails too. The database is disposed by hand here because the
            // try/finally below has not been entered yet.
            if (version == null || !version.StartsWith("GED")) {
                db.Dispose();
                throw new Exception("This file originated from Legacy and cannot be transferred to GEDCOM");
            }

            // MinValue means no change has been recorded, which leads to the whole-file question
            // instead of the date picker.
            DateTime firstChangeDate = db.GetFirstChangeDate();
            if (firstChangeDate != DateTime.MinValue) {
                Families.FormGedcomSelect formSelectChanges = new Families.FormGedcomSelect(firstChangeDate);
                DialogResult result = formSelectChanges.ShowDialog();
                // Yes exports everything, No exports changes since the date picked in the dialog,
                // and any other result aborts with null.
                if (result == DialogResult.Yes) {
                    sinceDate = DateTime.MinValue;
                } else if (result == DialogResult.No) {
                    sinceDate = formSelectChanges.GetDate();
                } else {
                    db.Dispose();
                    return null;
                }
                // If the dialog hands back MinValue as the picked date, this also ends up as a
                // full export.
                changesOnly = sinceDate != DateTime.MinValue;
            } else {
                if (MessageBox.Show("No changes have been made to the file.  Do you want to transfer the whole file?", "Transfer whole file?",
                                    MessageBoxButtons.YesNo) == DialogResult.No) {
                    db.Dispose();
                    return null;
                }
                changesOnly = false;
            }

            // From here on the finally block disposes the database, whether the export succeeds,
            // is cancelled or throws.
            try {

                // Event Types
                IEnumerable<EvtType> evtTypeList = db.Query<EvtType>("SELECT * FROM tblET");
                // The dictionaries are static and would otherwise keep rows from an earlier
                // database. A duplicate ID in the table overwrites the earlier entry.
                eventTypeDictionary.Clear();
                foreach (EvtType evtType in evtTypeList) {
                    eventTypeDictionary[evtType.IDET] = evtType;
                }

                // Temple Names
                IEnumerable<TempleName> templeList = db.Query<TempleName>("SELECT * FROM tblTR");
                templeDictionary.Clear();
                foreach (TempleName tr in templeList) {
                    templeDictionary[tr.IDTR] = tr;
                }

                // Resets media and note numbering and the reference lists, so IDs start at 1 and
                // only this run's citations count.
                addedImages = new List<ImageInfo>();
                nextMediaId = 1;
                nextNoteId = 1;
                idsrReferences.Clear();
                idarReferences.Clear();
                document = new GedcomDocument();
                // The submitter is built first so the header knows whether to add its SUBM
                // pointer. The header is still the first record added to the document.
                GedcomSubmitterRecord submitterRecord = CreateSubmitterRecord();
                document.AddRecord(CreateHeaderRecord(outputFile, submitterRecord != null));
                if (submitterRecord != null) {
                    document.AddRecord(submitterRecord);
                }
                // In changes-only mode idirs and idmrs are replaced by the lists the database
                // returns. In a full export they stay empty.
                idirs.Clear();
                idmrs.Clear();
                referencedIdirs.Clear();
                referencedIdmrs.Clear();
                List<Person> persons = new List<Person>();
                List<Couple> couples = new List<Couple>();
                List<Couple> referencedCouples = new List<Couple>();
                List<Person> referencedPersons = new List<Person>();
                // Changes-only: fetch just the changed people and couples, dropping any ID 0
                // entries.
                if (changesOnly) {
                    idirs = db.GetChangedPersons(sinceDate);
                    idmrs = db.GetChangedCouples(sinceDate);
                    foreach (int idir in idirs) {
                        if (idir != 0) {
                            persons.Add(db.GetPerson(idir));
                        }
                    }
                    foreach (int idmr in idmrs) {
                        if (idmr != 0) {
                            couples.Add(db.GetMarriage(idmr));
                        }
                    }
                } else {
                    // A full export loads every person and couple in one call each.
                    persons = db.GetPersons();
                    couples = db.GetCouples();
                }
                // Include partners and children from families where there has been changes
                if (changesOnly) {
                    // Collects couples linked to changed people that are not themselves changed,
                    // without duplicates. For example, changed person 7 in unchanged couple 3 adds
                    // 3 here.
                    foreach (int idmr in db.GetReferencedMarriages(idirs)) {
                        if (!referencedIdmrs.Contains(idmr) &&
                            !idmrs.Contains(idmr)) {
                            referencedIdmrs.Add(idmr);
                        }
                    }
                    // For each such couple, lists a husband or wife who is neither changed nor
                    // already listed, so each extra person is fetched and written once.
                    foreach (int idmr in referencedIdmrs) {
                        if (idmr != 0) {
                            Couple couple = db.GetMarriage(idmr);
                            referencedCouples.Add(couple);
                            int idir = couple.IDIRHusb;
                            if (idir != 0 && !idirs.Contains(idir) && !referencedIdirs.Contains(idir)) {
                                referencedIdirs.Add(idir);
                            }
                            idir = couple.IDIRWife;
                            if (idir != 0 && !idirs.Contains(idir) && !referencedIdirs.Contains(idir)) {
                                referencedIdirs.Add(idir);
                            }
                        }
                    }
                    // Loads the referenced people, whose records later carry only name, sex,
                    // optional UID and FAMS links.
                    foreach (int idir in referencedIdirs) {
                        if (idir != 0) {
                            referencedPersons.Add(db.GetPerson(idir));
                        }
                    }
                }
                form1.SetLabelAction("Converting individuals");

                // Individual records
                for (int i = 0; i < persons.Count; i++) {
                    // Progress is (i * 100) / Count. With 250 people, i = 125 reports 50. A true
                    // return stops the loop before this person is written.
                    Person person = persons[i];

                    // Rows with IDIR 0 are skipped without a record, a count or a progress call.
                    if (person.IDIR != 0) {
                        cancelled = updateProgress((i * 100) / persons.Count);
                        if (cancelled) {
                            break;
                        }

                        document.AddRecord(CreateIndividualRecord(person));
                        individuals++;
                        form1.SetLabelAction(string.Format("Converting: {0} individuals, {1} new pictures", individuals, okPictures));
                    }
                }
                // Snapshot of the picture count, so the family phase reports only pictures added
                // after the individuals phase.
                int startPictures = okPictures; // for progress report

                // FTs for people from families
                if (changesOnly) {
                    // Referenced people are added after all changed people. They are counted as
                    // individuals but get no progress update or cancellation check.
                    for (int i = 0; i < referencedPersons.Count; i++) {
                        Person person = referencedPersons[i];
                        document.AddRecord(CreateReferencedIndividualRecord(person));
                        individuals++;
                    }
                }


                // Family records

                form1.SetLabelAction("Converting families");
                for (int i = 0; i < couples.Count; i++) {
                    // Same progress formula as the individuals loop. A true return stops before
                    // this couple is written.
                    cancelled = updateProgress((i * 100) / couples.Count);
                    if (cancelled) {
                        break;
                    }

                    Couple couple = couples[i];
                    // Don't add couples with no participants and no info 
                    if ((couple.IDIRHusb == 0 || couple.IDIRWife == 0) &&
                        (couple.IDAR == 0 && couple.IDLRMar == 0 &&
                         couple.MarSD == 0 && string.IsNullOrEmpty(couple.Notes))) {
                        // The couple is skipped when a spouse is missing and it has no address,
                        // place, sort date or notes. A couple with both spouses is always written,
                        // and so is a one-spouse couple with a place.
                        continue;
                    }

                    document.AddRecord(CreateFamilyRecord(couple));
                    families++;
                    form1.SetLabelAction(string.Format("Converting: {0} families, {1} new pictures", families, okPictures - startPictures));

                }
                // A cancelled transfer writes no file.
                if (cancelled) {
                    // The exception leaves Convert after the finally block disposes the database;
                    // document.Save is never reached.
                    throw new Exception("Transfer was cancelled by user");
                }
                // FFs for couples from people
                if (changesOnly) {
                    // Reduced family records for referenced couples. They are written after the
                    // cancellation check, with no progress updates.
                    for (int i = 0; i < referencedCouples.Count; i++) {
                        Couple couple = referencedCouples[i];
                        document.AddRecord(CreateReferencedFamilyRecord(couple));
                        families++;
                    }
                }

                // Source record
                List<MasterSource> srcList = db.GetMasterSources();
                // Sources come after all individuals and families because idsrReferences is only
                // complete now. In changes-only mode a source is kept only if some citation used
                // its normalised ID, so IDSR 100042 counts as 42.
                foreach (MasterSource item in srcList) {
                    int idsr = item.IDSR;
                    if (idsr > 100000) {
                        idsr -= 100000;
                    }
                    if (!changesOnly || idsrReferences.Contains(idsr)) {
                        document.AddRecord(CreateSourceRecord(item));
                    }
                }

                // Repository records
                List<Address> repoList = db.GetAddresses(Address.AddressKind.Repository);
                // Repositories must follow sources, because CreateSourceRecord fills
                // idarReferences during the loop just above.
                foreach (Address item in repoList) {
                    if (!changesOnly || idarReferences.Contains(item.IDAR)) {
                        document.AddRecord(CreateRepositoryRecord(item));
                    }
                }

                // Write GEDCOM file
                string encodingString = db.GetSetting("GEDCOM_CHAR");
                // A missing GEDCOM_CHAR defaults to UTF-8, the same default CreateHeaderRecord
                // writes into the header's character set.
                if (encodingString == null) {
                    encodingString = "UTF-8";
                }
                Encoding encoding = Util.GetEncodingFromChar(encodingString);
                form1.SetLabelAction("Writing GEDCOM file");
                // The file is written only here, after every record has been built. A cancelled or
                // failed run never reaches this call.
                document.Save(outputFile, encoding);
            } finally {
                db.Dispose();
            }
            return string.Format("{0} errors, {1} individuals, {2} families, {3} new pictures", errors, individuals, families, okPictures);
        }

        /// <summary>
        /// Builds the HEAD record from the settings: destination, today's transmission date, file
        /// name, GEDCOM 5.5 lineage-linked form and character set. It also adds an optional note
        /// and _UID. When haveSubmitter is true it adds a submitter pointer, and for one
        /// GEDCOM_SOUR value it adds a root-person pointer.
        /// </summary>
        private static GedcomHeaderRecord CreateHeaderRecord(string filename, bool haveSubmitter) {
            GedcomHeaderRecord record = new GedcomHeaderRecord();
            string prodname = Form1.IsGedFamilies ? "GedFamilies" : "Families";
            GedcomHeaderSourceStructure source = new GedcomHeaderSourceStructure(prodname);
            // The version comes from the running assembly's four-part version number.
            source.Version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            source.ProductName = prodname;
            source.Company = "SyleVio";
            // Level + 2 places the address one level below the source structure's own child lines.
            source.Address = new GedcomAddressStructure(source.Level + 2, "Sampleton");
            record.Source = source;
            record.Destination = db.GetSetting("GEDCOM_DEST");
            // Day, abbreviated month and year, with the month text in the current culture. Unlike
            // the CHAN dates it is not upper-cased.
            record.TransmissionDate = DateTime.Now.ToString("d MMM yyyy");
            if (haveSubmitter) {
                // This xref has to match the one the submitter record, added right after the
                // header, is written with.
                record.Submitter = "@U0@";
            }

            record.FileName = filename;
            record.GEDCOMVersion = "5.5";
            record.GEDCOMForm = "LINEAGE-LINKED";
            string encodingString = db.GetSetting("GEDCOM_CHAR");
            if (encodingString == null) {
                encodingString = "UTF-8";
            }
            record.CharacterSet = encodingString;

            string noteString = db.GetSetting("GEDCOM_HEADERNOTE");
            if (!string.IsNullOrEmpty(noteString)) {
                // The header note is written only when the setting is non-empty.
                record.AddChild("NOTE", noteString);
            }

            // Conversion info
            string uid = db.GetSetting("GEDCOM_HEADERUID");
            if (!string.IsNullOrEmpty(uid)) {
                record.AddChild("_UID", uid);
            }

            // Root individual for FH
            if (db.GetSetting("GEDCOM_SOUR") == "FAMILY_HISTORIAN") {
                int idmrHead = 0;
                if (int.TryParse(db.GetSetting("IDMRHead"), out idmrHead)) {
                    Couple couple = db.GetMarriage(idmrHead);
                    if (couple != null) {
                        int idir = couple.IDIRHusb;
                        if (idir == 0) {
                            idir = couple.IDIRWife;
                        }
                        // Level + 1 makes _ROOT a direct child of HEAD. For example, IDMRHead 12
                        // with husband 34 gives @I34@.
                        GedcomRecord rootRecord = new GedcomRecord(record.Level + 1, "", string.Format("@I{0}@", idir), "_ROOT", "");
                        record.ChildRecords.Add(rootRecord);
                    }
                }
            }
            return record;
        }

        /// <summary>
        /// Builds the submitter from the Compiler settings, or returns null when Compiler1 and
        /// Compiler2 are both empty; Convert then adds no submitter and the header gets no pointer.
        /// Compiler1 becomes the name and Compiler2 to Compiler4 form the address. Compiler5 and
        /// Compiler6 each become a phone line, Compiler8 the email and Compiler9 the web line.
        /// </summary>
        private static GedcomSubmitterRecord CreateSubmitterRecord() {
            string compiler1 = db.GetSetting("Compiler1");
            string compiler2 = db.GetSetting("Compiler2");
            if (string.IsNullOrEmpty(compiler1) && string.IsNullOrEmpty(compiler2)) {
                return null;
            }
            GedcomSubmitterRecord submitter = new GedcomSubmitterRecord();
            // The name line is always written, and is empty when only Compiler2 is set.
            submitter.AddChild("NAME", compiler1 ?? "");
            // Address parts are joined with line breaks placed only between non-empty parts.
            // Compiler2 "A" and Compiler4 "B" give two lines, with Compiler3 left out.
            StringBuilder address = new StringBuilder();
            string line = compiler2;
            if (!string.IsNullOrEmpty(line)) {
                address.Append(line);
            }
            line = db.GetSetting("Compiler3");
            if (!string.IsNullOrEmpty(line)) {
                if (address.Length > 0) {
                    address.AppendLine();
                }
                address.Append(line);
            }
            line = db.GetSetting("Compiler4");
            if (!string.IsNullOrEmpty(line)) {
                if (address.Length > 0) {
                    address.AppendLine();
                }
                address.Append(line);
            }
            if (address.Length > 0) {
                submitter.AddChild("ADDR", address.ToString());
            }
            line = db.GetSetting("Compiler5");
            if (!string.IsNullOrEmpty(line)) {
                submitter.AddChild("PHON", line);
            }
            line = db.GetSetting("Compiler6");
            if (!string.IsNullOrEmpty(line)) {
                submitter.AddChild("PHON", line);
            }
            line = db.GetSetting("Compiler8");
            if (!string.IsNullOrEmpty(line)) {
                // At signs are doubled because a single @ marks a cross-reference in GEDCOM lines.
                submitter.AddChild("_EMAIL", line.Replace("@", "@@"));
            }
            line = db.GetSetting("Compiler9");
            if (!string.IsNullOrEmpty(line)) {
                submitter.AddChild(webTag, line);
            }
            return submitter;
        }

        /// <summary>
        /// Builds a full individual record keyed by IDIR. It holds the names, sex, the birth,
        /// christening, death and burial events, custom events, address, ordinances, change date
        /// and media. It also holds the FAMS and FAMC links, flags and notes. The Add* helpers
        /// append children to the record they are given, may add top-level media or note records to
        /// the document, and record cited sources for the later source pass.
        /// </summary>
        public static GedcomIndividualRecord CreateIndividualRecord(Person person) {
            GedcomIndividualRecord individual = new GedcomIndividualRecord(person.IDIR);

            // Name
            string fullname = FormatName("", person.GivenName, person.Surname, "");
            GedcomNameStructure name = new GedcomNameStructure(fullname, individual.Level + 1);
            if (!string.IsNullOrEmpty(person.GivenName)) {
                name.GivenName = person.GivenName;
            }
            if (!string.IsNullOrEmpty(person.Surname)) {
                name.LastName = person.Surname;
            }
            if (!string.IsNullOrEmpty(person.Prefix)) {
                name.Prefix = person.Prefix;
            }
            if (!string.IsNullOrEmpty(person.Title)) {
                name.Suffix = person.Title;
            }
            individual.Name = name;

            // _USED is written only for the GEDCOM_SOUR value tested here, one level below the
            // name structure.
            if (db.GetSetting("GEDCOM_SOUR") == "FAMILY_HISTORIAN" && !string.IsNullOrEmpty(person._USED)) {
                individual.ChildRecords.Add(new GedcomRecord(name.Level + 1, "", "", "_USED", person._USED));
            }

            // AKA
            List<NameRecord> altNames = db.GetNames(person.IDIR, false);
            // Index 0 is never exported here, so only entries after the first count. A list of one
            // name or none writes nothing.
            if (altNames.Count > 1) {
                string dest = db.GetSetting("GEDCOM_DEST");
                // When GEDCOM_DEST starts with the prefix tested here, in any case, all alternates
                // are joined into one _AKA line such as "A /B/ or C /D/", and their citations are
                // not written. Otherwise each alternate becomes its own NAME structure with its
                // own citations.
                if (dest != null && dest.ToUpper().StartsWith("PAF")) {
                    StringBuilder sbAkas = new StringBuilder();
                    for (int i = 1; i < altNames.Count; i++) {
                        NameRecord nameRecord = altNames[i];
                        fullname = FormatName("", nameRecord.GivenName, nameRecord.Surname, "");
                        if (sbAkas.Length > 0) {
                            sbAkas.Append(" or ");
                        }
                        sbAkas.Append(fullname);
                    }
                    individual.ChildRecords.Add(new GedcomRecord(name.Level + 1, "", "", "_AKA", sbAkas.ToString()));
                } else {
                    for (int i = 1; i < altNames.Count; i++) {
                        NameRecord nameRecord = altNames[i];
                        fullname = FormatName("", nameRecord.GivenName, nameRecord.Surname, "");
                        name = new GedcomNameStructure(fullname, individual.Level + 1);
                        name.GivenName = nameRecord.GivenName;
                        name.LastName = nameRecord.Surname;
                        if (!string.IsNullOrEmpty(nameRecord.Prefix)) {
                            name.Prefix = nameRecord.Prefix;
                        }
                        if (!string.IsNullOrEmpty(nameRecord.Title)) {
                            name.Suffix = nameRecord.Title;
                        }
                        individual.ChildRecords.Add(name);
                        AddSources(name, db.GetDetailSources(nameRecord.IDNX, Database.IdType.AltName));
                    }
                }
            }

            // Citations for the primary name are read from individual.Name, because the name
            // variable may now hold the last alternate.
            AddSources(individual.Name, db.GetDetailSources(person.IDIR, Database.IdType.Name));
            
            // Gender
            if (person.Gender == 0) {
                individual.Sex = Sex.M;
            } else if (person.Gender == 1) {
                individual.Sex = Sex.F;
            }

            // Events
            GedcomRecord eventRecord;
            string eventDate;
            string location;

            // Birth
            eventRecord = new GedcomRecord(individual.Level + 1, "", "", "BIRT", "");
            eventDate = FormatDate(person.BirthD, false);
            if (!string.IsNullOrEmpty(eventDate)) {
                eventRecord.AddChild("DATE", eventDate);
            }
            location = GetLocation(person.IDLRBirth);
            if (!string.IsNullOrEmpty(location)) {
                eventRecord.ChildRecords.Add(new GedcomPlaceStructure(eventRecord.Level + 1, location));
            }
            // Citations, address, media and notes are added in this order for every standard
            // event, which fixes their order in the output.
            AddSources(eventRecord, db.GetDetailSources(person.IDIR, Database.IdType.Birth));
            // addr for birth
            AddAddress(eventRecord, person.IDARBirth);
            AddMedia(eventRecord, person.IDIR, Database.MediaIdType.Birth);
            AddNotes(eventRecord, person.BirthNote, person.IDIR, Database.IdType.Birth);
            if (eventRecord.ChildRecords.Count > 0) {
                individual.ChildRecords.Add(eventRecord);
            }

            // Christening
            eventRecord = new GedcomRecord(individual.Level + 1, "", "", "CHR", "");
            eventDate = FormatDate(person.ChrisD, false);
            if (!string.IsNullOrEmpty(eventDate)) {
                eventRecord.AddChild("DATE", eventDate);
            }
            location = GetLocation(person.IDLRChris);
            if (!string.IsNullOrEmpty(location)) {
                eventRecord.ChildRecords.Add(new GedcomPlaceStructure(eventRecord.Level + 1, location));
            }
            AddSources(eventRecord, db.GetDetailSources(person.IDIR, Database.IdType.Baptism));
            // addr for baptism
            AddAddress(eventRecord, person.IDARChris);
            AddMedia(eventRecord, person.IDIR, Database.MediaIdType.Baptism);
            AddNotes(eventRecord, person.ChrisNote, person.IDIR, Database.IdType.Baptism);
            if (eventRecord.ChildRecords.Count > 0) {
                individual.ChildRecords.Add(eventRecord);
            }

            // Death
            string death = string.IsNullOrEmpty(person.DeathD) && person.IDLRDeath == 0 && person.Living == 1 ? "Y" : "";
            eventRecord = new GedcomRecord(individual.Level + 1, "", "", "DEAT", death);
            eventDate = FormatDate(person.DeathD, false);
            if (!string.IsNullOrEmpty(eventDate)) {
                eventRecord.AddChild("DATE", eventDate);
            }
            location = GetLocation(person.IDLRDeath);
            if (!string.IsNullOrEmpty(location)) {
                eventRecord.ChildRecords.Add(new GedcomPlaceStructure(eventRecord.Level + 1, location));
            }
            // The cause gets its own citations under CAUS, separate from the death event's
            // citations added just after.
            if (!string.IsNullOrEmpty(person.DeathCause)) {
                GedcomRecord record = new GedcomRecord(eventRecord.Level + 1, "", "", "CAUS", person.DeathCause);
                AddSources(record, db.GetDetailSources(person.IDIR, Database.IdType.DeathCause));
                eventRecord.ChildRecords.Add(record);
            }
            AddSources(eventRecord, db.GetDetailSources(person.IDIR, Database.IdType.Death));
            // addr for death
            AddAddress(eventRecord, person.IDARDeath);
            AddMedia(eventRecord, person.IDIR, Database.MediaIdType.Death);
            AddNotes(eventRecord, person.DeathNote, person.IDIR, Database.IdType.Death);
            // Unlike the other events, the Y value alone is enough to keep an otherwise empty
            // DEAT.
            if (eventRecord.ChildRecords.Count > 0 || !string.IsNullOrEmpty(death)) {
                individual.ChildRecords.Add(eventRecord);
            }

            // Burial
            eventRecord = new GedcomRecord(individual.Level + 1, "", "", "BURI", "");
            eventDate = FormatDate(person.BuriedD, false);
            if (!string.IsNullOrEmpty(eventDate)) {
                eventRecord.AddChild("DATE", eventDate);
            }
            location = GetLocation(person.IDLRBuried);
            if (!string.IsNullOrEmpty(location)) {
                eventRecord.ChildRecords.Add(new GedcomPlaceStructure(eventRecord.Level + 1, location));
            }
            AddSources(eventRecord, db.GetDetailSources(person.IDIR, Database.IdType.Burial));
            // addr for burial
            AddAddress(eventRecord, person.IDARBuried);
            AddMedia(eventRecord, person.IDIR, Database.MediaIdType.Burial);
            AddNotes(eventRecord, person.BuriedNote, person.IDIR, Database.IdType.Burial);
            if (eventRecord.ChildRecords.Count > 0) {
                individual.ChildRecords.Add(eventRecord);
            }

            // Person-level citations follow the four standard events and come before the
            // identifiers and custom events.
            AddSources(individual, db.GetDetailSources(person.IDIR, Database.IdType.Person));

            if (!string.IsNullOrEmpty(person.AncestralRef)) {
                individual.AddChild("AFN", person.AncestralRef);
            }

            if (!string.IsNullOrEmpty(person.FSID)) {
                individual.AddChild("_FSFTID", person.FSID);
            }

            // In changes-only mode AddEvents writes only events that changed since the cut-off.
            AddEvents(individual, person.IDIR, Database.IdType.Person);
            
            AddAddress(individual, person.IDAR);


            // Keep this off seeking an answer
            if (db.GetSetting("GEDCOM_INDIVIDUALUID") == "1" && !string.IsNullOrEmpty(person.IntelliShare)) {
                individual.AddChild("_UID", person.IntelliShare);
            }


            if (person.BaptismKind == 1) { // Forgot about welcome and consider as LDS
                // BAPL needs BaptismKind 1 and either a date or a temple ID above 1. TEMP is added
                // only when the ID is a key in templeDictionary.
                if (!string.IsNullOrEmpty(person.BaptismD) || person.IDTRBaptism > 1) {
                    GedcomRecord ldsRecord = new GedcomRecord(individual.Level + 1, "", "", "BAPL", "");
                    if (!string.IsNullOrEmpty(person.BaptismD)) {
                        ldsRecord.AddChild("DATE", FormatDate(person.BaptismD, false));
                    }
                    if (templeDictionary.ContainsKey(person.IDTRBaptism)) {
                        ldsRecord.AddChild("TEMP", templeDictionary[person.IDTRBaptism].Temple);
                    }
                    individual.ChildRecords.Add(ldsRecord);
                }
            }
            // CONL, WAC and ENDL follow the same rule without a kind check: they are written when
            // there is a date or the temple ID is above 1.
            if (!string.IsNullOrEmpty(person.ConfirmationD) || person.IDTRConfirmation > 1) {
                GedcomRecord confirmRecord = new GedcomRecord(individual.Level + 1, "", "", "CONL", "");
                if (!string.IsNullOrEmpty(person.ConfirmationD)) {
                    confirmRecord.AddChild("DATE", FormatDate(person.ConfirmationD, false));
                }
                if (templeDictionary.ContainsKey(person.IDTRConfirmation)) {
                    confirmRecord.AddChild("TEMP", templeDictionary[person.IDTRConfirmation].Temple);
                }
                individual.ChildRecords.Add(confirmRecord);
            }
            if (!string.IsNullOrEmpty(person.InitiatoryD) || person.IDTRInitiatory > 1) {
                GedcomRecord initRecord = new GedcomRecord(individual.Level + 1, "", "", "WAC", "");
                if (!string.IsNullOrEmpty(person.InitiatoryD)) {
                    initRecord.AddChild("DATE", FormatDate(person.InitiatoryD, false));
                }
                if (templeDictionary.ContainsKey(person.IDTRInitiatory)) {
                    initRecord.AddChild("TEMP", templeDictionary[person.IDTRInitiatory].Temple);
                }
                individual.ChildRecords.Add(initRecord);
            }
            if (!string.IsNullOrEmpty(person.EndowD) || person.IDTREndow > 1) {
                GedcomRecord endowRecord = new GedcomRecord(individual.Level + 1, "", "", "ENDL", "");
                if (!string.IsNullOrEmpty(person.EndowD)) {
                    endowRecord.AddChild("DATE", FormatDate(person.EndowD, false));
                }
                if (templeDictionary.ContainsKey(person.IDTREndow)) {
                    endowRecord.AddChild("TEMP", templeDictionary[person.IDTREndow].Temple);
                }
                individual.ChildRecords.Add(endowRecord);
            }
            // The person's child row supplies the SLGC sealing here and the PEDI values for the
            // FAMC links below. When it is null, neither is written.
            Child child = db.GetChildByIdir(person.IDIR);
            if (child != null) {
                if (!string.IsNullOrEmpty(child.ParSealD) || child.IDTRParSeal > 1) {
                    GedcomRecord sealRecord = new GedcomRecord(individual.Level + 1, "", "", "SLGC", "");
                    if (!string.IsNullOrEmpty(child.ParSealD)) {
                        sealRecord.AddChild("DATE", FormatDate(child.ParSealD, false));
                    }
                    if (templeDictionary.ContainsKey(child.IDTRParSeal)) {
                        sealRecord.AddChild("TEMP", templeDictionary[child.IDTRParSeal].Temple);
                    }
                    individual.ChildRecords.Add(sealRecord);
                }
            }
            // CHAN 
            if (person.Updated != 0) {
                // GetDateTime turns the stored integer into a date, and the DATE value is
                // upper-cased month text with the time taken straight from UpdatedTime.
                DateTime dateTime = GetDateTime(person.Updated);
                GedcomRecord changeRecord = new GedcomRecord(individual.Level + 1, "", "", "CHAN", "");
                GedcomRecord dateRecord = new GedcomRecord(changeRecord.Level + 1, "", "", "DATE", dateTime.ToString("d MMM yyyy").ToUpper());
                dateRecord.AddChild("TIME", person.UpdatedTime);
                changeRecord.ChildRecords.Add(dateRecord);
                individual.ChildRecords.Add(changeRecord);
            }

            // Person-level media are attached after CHAN and before the family links.
            AddMedia(individual, person.IDIR, Database.MediaIdType.Person);
            
            //Spouse (first spouse is preferred)
            List<Couple> couples = db.GetMarriages(person);
            // A FAMS link is written only when the couple gets a full record. In changes-only mode
            // the couple must be in idmrs, and the participant-or-info test matches the skip rule
            // in Convert's family loop.
            foreach (Couple item in couples) {
                if (!changesOnly || idmrs.Contains(item.IDMR)) {
                    if ((item.IDIRHusb != 0 && item.IDIRWife != 0) ||
                        (item.IDAR != 0 || item.IDLRMar != 0 || item.MarSD != 0 || !string.IsNullOrEmpty(item.Notes))) {
                        individual.AddChild("FAMS", string.Format("@F{0}@", item.IDMR));
                    }
                }
            }
            // Parents
            List<Couple> parents = db.GetParents(person);
            // FAMC links are written for every non-null parent couple, with no changes-only
            // filter.
            foreach (Couple item in parents) {
                if (item != null) {
                    GedcomRecord record = new GedcomRecord(individual.Level + 1, "", "", "FAMC", string.Format("@F{0}@", item.IDMR));
                    individual.ChildRecords.Add(record);

                    // The same child row is used for every FAMC, so each parent family gets the
                    // same PEDI. Relationship IDs of 1 or less are ignored, and "Biological" is
                    // renamed "Birth".
                    if (child != null) {
                        string dadRelship = null;
                        string momRelship = null;
                        if (child.IDCPDad > 1) {
                            dadRelship = db.GetCPRelationship(child.IDCPDad);
                            if (dadRelship == "Biological") {
                                dadRelship = "Birth";
                            }
                        }
                        if (child.IDCPMom > 1) {
                            momRelship = db.GetCPRelationship(child.IDCPMom);
                            if (momRelship == "Biological") {
                                momRelship = "Birth";
                            }
                        }
                        // Equal relationships give one plain PEDI. Otherwise the father's is
                        // written with a suffix, or else the mother's: father "Adopted" with
                        // mother "Birth" gives "Adopted (father)".
                        if (dadRelship == momRelship && dadRelship != null) {
                            record.ChildRecords.Add(new GedcomRecord(record.Level + 1, "", "", "PEDI", dadRelship));
                        } else if (!string.IsNullOrEmpty(dadRelship)) {
                            record.ChildRecords.Add(new GedcomRecord(record.Level + 1, "", "", "PEDI", dadRelship + " (father)"));
                        } else if (!string.IsNullOrEmpty(momRelship)) {
                            record.ChildRecords.Add(new GedcomRecord(record.Level + 1, "", "", "PEDI", momRelship + " (mother)"));
                        }
                    }

                }
            }
            // _FLGS
            GedcomRecord flagRecord;
            // _FLGS is built only for the GEDCOM_SOUR value tested here, and is added only when at
            // least one flag was set.
            if (db.GetSetting("GEDCOM_SOUR") == "FAMILY_HISTORIAN") {
                flagRecord = new GedcomRecord(individual.Level + 1, "", "", "_FLGS", "");
                // The living flag needs both Living 0 and the text _LIVING equal to "Living".
                if (person.Living == 0 && person._LIVING == "Living") {
                    flagRecord.AddChild("__LIVING", "Living");
                }
                if (person.Private != 0) {
                    flagRecord.AddChild("__PRIVATE", "Private");
                }
                if (flagRecord.ChildRecords.Count > 0) {
                    individual.ChildRecords.Add(flagRecord);
                }
            }
            // Notes
            if (!string.IsNullOrEmpty(person.Notes)) {
                // General, research and medical notes are added in that order. The last two get a
                // label prefix, and each carries citations for its own IdType.
                AddNotes(individual, person.Notes, person.IDIR, Database.IdType.GeneralNotes);
            }
            if (!string.IsNullOrEmpty(person.ReferencesX)) {
                AddNotes(individual, "(Research): " + person.ReferencesX, person.IDIR, Database.IdType.ResearchNotes);
            }
            if (!string.IsNullOrEmpty(person.Medical)) {
                AddNotes(individual, "(Medical): " + person.Medical, person.IDIR, Database.IdType.MedicalNotes);
            }

            return individual;
        }

        /// <summary>
        /// Builds a full family record keyed by IDMR, holding spouses, the marriage event, status,
        /// custom couple events, sealing, children and change date. Every Add* helper used here
        /// works as it does for individuals, adding citations to the shared reference list.
        /// </summary>
        public static GedcomFamilyRecord CreateFamilyRecord(Couple couple) {
            GedcomFamilyRecord family = new GedcomFamilyRecord(couple.IDMR);

            // Spouse husband
            string spouseTag;
            if (couple.IDIRHusb > 0) {
                Person person = db.GetPerson(couple.IDIRHusb);
                // HUSB or WIFE follows the person's own gender, not the column it came from, so
                // two spouses of gender 0 both become HUSB.
                spouseTag = person.Gender == 0 ? "HUSB" : "WIFE";
                GedcomRecord record = new GedcomRecord(family.Level + 1, "", "", spouseTag, string.Format("@I{0}@", couple.IDIRHusb));

                // Add preferred flag
                if (db.GetSetting("GEDCOM_SOUR") == "LEGACY") {
                    Person spouse = db.GetPerson(couple.IDIRWife);
                    if (spouse != null && spouse.IDMRPref == couple.IDMR) {
                        record.AddChild("_PREF", "Y");
                    }
                }
                family.ChildRecords.Add(record);
            }
            // Spouse wife
            if (couple.IDIRWife > 0) {
                Person person = db.GetPerson(couple.IDIRWife);
                spouseTag = person.Gender == 0 ? "HUSB" : "WIFE";
                GedcomRecord record = new GedcomRecord(family.Level + 1, "", "", spouseTag, string.Format("@I{0}@", couple.IDIRWife));

                // Add preferred flag
                if (db.GetSetting("GEDCOM_SOUR") == "LEGACY") {
                    Person spouse = db.GetPerson(couple.IDIRHusb);
                    if (spouse != null && spouse.IDMRPref == couple.IDMR) {
                        record.AddChild("_PREF", "Y");
                    }
                }
                family.ChildRecords.Add(record);
            }

            // Marriage event
            GedcomRecord eventRecord = new GedcomRecord(family.Level + 1, "", "", "MARR", "");
            string marriageDate = FormatDate(couple.MarD, false);
            if (!string.IsNullOrEmpty(marriageDate)) {
                eventRecord.AddChild("DATE", marriageDate);
            }
            string location = GetLocation(couple.IDLRMar);
            if (!string.IsNullOrEmpty(location)) {
                eventRecord.ChildRecords.Add(new GedcomPlaceStructure(eventRecord.Level + 1, location));
            }
            if (!string.IsNullOrEmpty(couple.Notes)) {
                AddNotes(eventRecord, couple.Notes, couple.IDMR, Database.IdType.MarriageNote);
            }
            // _STAT goes on the family rather than the event, so a status alone does not keep an
            // empty MARR.
            string status = db.GetMarriageStatus(couple.IDMS);
            if (!string.IsNullOrEmpty(status)) {
                family.AddChild("_STAT", status);
            }
            AddSources(eventRecord, db.GetDetailSources(couple.IDMR, Database.IdType.Marriage));
            // Marriage address
            AddAddress(eventRecord, couple.IDAR);
            AddMedia(eventRecord, couple.IDMR, Database.MediaIdType.Marriage);
            if (eventRecord.ChildRecords.Count > 0) {
                family.ChildRecords.Add(eventRecord);
            }

            AddEvents(family, couple.IDMR, Database.IdType.MarriageEvent);

            // Sealing is written only when the temple ID is above 1, unlike the personal
            // ordinances, which also accept a date alone. TEMP additionally needs a non-empty
            // temple name.
            if (couple.IDTRSeal > 1) {
                GedcomRecord sealRecord = new GedcomRecord(family.Level + 1, "", "", "SLGS", "");
                if (!string.IsNullOrEmpty(couple.SealD)) {
                    sealRecord.AddChild("DATE", FormatDate(couple.SealD, false));
                }
                if (templeDictionary.ContainsKey(couple.IDTRSeal) && !string.IsNullOrEmpty(templeDictionary[couple.IDTRSeal].Temple)) {
                    sealRecord.AddChild("TEMP", templeDictionary[couple.IDTRSeal].Temple);
                }
                family.ChildRecords.Add(sealRecord);
            }

            List<Child> children;
            // GetChildren returns the persons and their child rows as two lists, and index i is
            // used in both, so their order must match.
            List<Person> childrenList = db.GetChildren(couple.IDMR, out children);
            for (int i = 0; i < childrenList.Count; i++) {
                Person person = childrenList[i];
                GedcomRecord record = new GedcomRecord(family.Level + 1, "", "", "CHIL", string.Format("@I{0}@", person.IDIR));

                // Add preferred flag
                if (db.GetSetting("GEDCOM_SOUR") == "LEGACY" && children[i].PrefChild == 1) {
                    record.AddChild("_PREF", "Y");
                }
                family.ChildRecords.Add(record);
            }

            // CHAN 
            if (couple.Updated != 0) {
                DateTime dateTime = GetDateTime(couple.Updated);
                GedcomRecord changeRecord = new GedcomRecord(family.Level + 1, "", "", "CHAN", "");
                GedcomRecord dateRecord = new GedcomRecord(changeRecord.Level + 1, "", "", "DATE", dateTime.ToString("d MMM yyyy").ToUpper());
                dateRecord.AddChild("TIME", couple.UpdatedTime);
                changeRecord.ChildRecords.Add(dateRecord);
                family.ChildRecords.Add(changeRecord);
            }

            return family;
        }

        /// <summary>
        /// Splits an integer yyyymmdd: year = date / 10000, month = (date / 100) % 100, day = date
        /// % 100. A month outside 1 to 12 or a day outside 1 to 31 becomes 1. Year 0, or a day past
        /// the month's end, still makes the DateTime constructor throw.
        /// </summary>
        private static DateTime GetDateTime(int date) {
            int year = date / 10000;
            int month = (date / 100) % 100;
            int day = date % 100;
            if (month < 1 || month > 12) {
                month = 1;
            }
            if (day < 1 || day > 31) {
                day = 1;
            }
            return new DateTime(year, month, day);
        }

        /// <summary>
        /// Reduced individual record for a person who is linked to a changed couple but has not
        /// changed. It holds name, sex, optional _UID and FAMS links, with no events, citations or
        /// media, so it adds nothing to idsrReferences.
        /// </summary>
        public static GedcomIndividualRecord CreateReferencedIndividualRecord(Person person) {
            GedcomIndividualRecord individual = new GedcomIndividualRecord(person.IDIR);

            // Name
            string fullname = FormatName("", person.GivenName, person.Surname, "");
            GedcomNameStructure name = new GedcomNameStructure(fullname, individual.Level + 1);
            name.GivenName = person.GivenName;
            name.LastName = person.Surname;
            if (!string.IsNullOrEmpty(person.Prefix)) {
                name.Prefix = person.Prefix;
            }
            if (!string.IsNullOrEmpty(person.Title)) {
                name.Suffix = person.Title;
            }
            individual.Name = name;

            // Gender
            if (person.Gender == 0) {
                individual.Sex = Sex.M;
            } else if (person.Gender == 1) {
                individual.Sex = Sex.F;
            }

            // Keep this off seeking an answer
            if (db.GetSetting("GEDCOM_INDIVIDUALUID") == "1" && !string.IsNullOrEmpty(person.IntelliShare)) {
                individual.AddChild("_UID", person.IntelliShare);
            }

            //Spouse (first spouse is preferred)
            List<Couple> couples = db.GetMarriages(person);
            // FAMS is limited to couples written in this export, either changed or referenced,
            // that also pass the participant-or-info test.
            foreach (Couple item in couples) {
                if ((item.IDIRHusb != 0 && item.IDIRWife != 0) ||
                    (item.IDAR != 0 || item.IDLRMar != 0 || item.MarSD != 0 || !string.IsNullOrEmpty(item.Notes))) {
                    if (idmrs.Contains(item.IDMR) || referencedIdmrs.Contains(item.IDMR)) {
                        individual.AddChild("FAMS", string.Format("@F{0}@", item.IDMR));
                    }
                }
            }

            return individual;
        }

        /// <summary>
        /// Reduced family record for a couple linked to a changed person. It holds spouse pointers
        /// and only those children who are themselves exported, so CHIL lines name only people
        /// written in this file.
        /// </summary>
        public static GedcomFamilyRecord CreateReferencedFamilyRecord(Couple couple) {
            GedcomFamilyRecord family = new GedcomFamilyRecord(couple.IDMR);

            // Spouses
            string spouseTag;
            if (couple.IDIRHusb > 0) {
                Person person = db.GetPerson(couple.IDIRHusb);
                spouseTag = person.Gender == 0 ? "HUSB" : "WIFE";
                family.AddChild(spouseTag, string.Format("@I{0}@", couple.IDIRHusb));
            }
            if (couple.IDIRWife > 0) {
                Person person = db.GetPerson(couple.IDIRWife);
                spouseTag = person.Gender == 0 ? "HUSB" : "WIFE";
                family.AddChild(spouseTag, string.Format("@I{0}@", couple.IDIRWife));
            }

            List<Child> children;
            List<Person> childrenList = db.GetChildren(couple.IDMR, out children);
            for (int i = 0; i < childrenList.Count; i++) {
                Person person = childrenList[i];

                if (idirs.Contains(person.IDIR) || referencedIdirs.Contains(person.IDIR)) {
                    family.AddChild("CHIL", string.Format("@I{0}@", person.IDIR));
                }
            }

            return family;
        }

        /// <summary>
        /// Builds a source record keyed by the normalised ID, with title, author, publication,
        /// note, text, formatting flags and type. A repository link adds the address ID to
        /// idarReferences, which is how Convert's repository pass knows to write it.
        /// </summary>
        public static GedcomSourceRecord CreateSourceRecord(MasterSource masterSource) {
            // An IDSR above 100000 refers to the record with the IDSR minus 100000
            int idsr = masterSource.IDSR;
            if (idsr > 100000) {
                idsr -= 100000;
            }
            GedcomSourceRecord source = new GedcomSourceRecord(idsr);
            if (!string.IsNullOrEmpty(masterSource.SrcName)) {
                source.AddChild("TITL", masterSource.SrcName);
            }
            if (!string.IsNullOrEmpty(masterSource.SrcAuthor)) {
                source.AddChild("AUTH", masterSource.SrcAuthor);
            }
            if (!string.IsNullOrEmpty(masterSource.SrcPubl)) {
                source.AddChild("PUBL", masterSource.SrcPubl);
            }
            if (!string.IsNullOrEmpty(masterSource.SrcNote)) {
                source.AddChild("NOTE", masterSource.SrcNote);
            }
            if (!string.IsNullOrEmpty(masterSource.SrcText)) {
                source.AddChild("TEXT", masterSource.SrcText);
            }
            if (!string.IsNullOrEmpty(masterSource._ITALIC)) {
                source.AddChild("_ITALIC", masterSource._ITALIC);
            }
            if (!string.IsNullOrEmpty(masterSource._PAREN)) {
                source.AddChild("_PAREN", masterSource._PAREN);
            }
            string sourceType = db.GetSourceType(masterSource.IDST);
            if (!string.IsNullOrEmpty(sourceType)) {
                source.AddChild("_TYPE", sourceType);
            }
            // An address ID of 0 means no repository, so no REPO line and no reference are added.
            if (masterSource.IDAR != 0) {
                if (!idarReferences.Contains(masterSource.IDAR)) {
                    idarReferences.Add(masterSource.IDAR);
                }
                source.AddChild("REPO", string.Format("@R{0}@", masterSource.IDAR));
            }
            // The media lookup uses the stored IDSR, not the normalised one used for the record's
            // ID.
            AddMedia(source, masterSource.IDSR, Database.MediaIdType.MasterSource);
            return source;
        }

        /// <summary>
        /// One address row supplies the repository's NAME and, through AddAddress, its ADDR and
        /// contact lines.
        /// </summary>
        public static GedcomRepositoryRecord CreateRepositoryRecord(Address address) {
            GedcomRepositoryRecord repository = new GedcomRepositoryRecord(address.IDAR);
            repository.AddChild("NAME", address.AddrName);
            AddAddress(repository, address.IDAR);
            return repository;
        }

        /// <summary>
        /// Builds a GEDCOM name value with the surname between slashes. The slashes are always
        /// written: given name A and surname B give "A /B/", a missing given name gives "/B/", and
        /// a missing surname gives "A //".
        /// </summary>
        private static string FormatName(string prefix, string givenName, string surname, string suffix) {
            StringBuilder name = new StringBuilder();
            if (!string.IsNullOrEmpty(prefix)) {
                name.Append(prefix);
            }
            if (!string.IsNullOrEmpty(givenName)) {
                if (name.Length > 0) {
                    name.Append(" ");
                }
                name.Append(givenName);
            }
            // This also adds the space after a prefix when there is no given name.
            if (name.Length > 0) {
                name.Append(" ");
            }
            name.Append("/");
            if (!string.IsNullOrEmpty(surname)) {
                name.Append(surname);
            }
            name.Append("/");
            // The suffix follows the closing slash after a space.
            if (!string.IsNullOrEmpty(suffix)) {
                if (name.Length > 0) {
                    name.Append(" ");
                }
                name.Append(suffix);
            }
            return name.ToString();
        }

        /// <summary>
        /// Decodes the stored date encoding. Char 0 is a qualifier code, char 1 is skipped, chars
        /// 2-9 hold the first date as ddmmyyyy, and chars 10-17 hold a second date for ranges. For
        /// example "1x07031850" gives "Abt 7 MAR 1850", and "5x0000185000001860" gives "Between
        /// 1850 and 1860". Any exception, such as a string too short for the substrings, yields "".
        /// </summary>
        public static string FormatDate(string date, bool yearOnly) {
            // Null or empty input gives an empty string. One-character values map a code to a
            // fixed word, or to a single space for unknown codes.
            if (string.IsNullOrEmpty(date)) {
                return string.Empty;
            }
            string qual = "";
            try {
                char type = date[0];
                if (date.Length == 1) {
                    switch (type) {
                    case '?':
                        return "Unknown";
                    case 'o':
                        return "See Notes";
                    case 'p':
                        return "Pre-1970";
                    default:
                        // A single space is not empty, so callers that test IsNullOrEmpty still
                        // write a DATE line with it.
                        return " ";
                    }
                }

                StringBuilder result = new StringBuilder();
                switch (type) {
                case ':':
                    // Code ':' holds free text: everything after the first backslash, or after the
                    // code character when there is none.
                    int pos = date.IndexOf("\\");
                    if (pos >= 0) {
                        return date.Substring(pos + 1);
                    } else {
                        return date.Substring(1);
                    }
                case '1':
                    qual = "Abt ";
                    break;

                case '2':
                    qual = "Cir ";
                    break;

                case '3':
                    qual = "Bef ";
                    break;

                case '4':
                    qual = "After ";
                    break;

                case '5':
                    qual = "Between ";
                    break;

                case 'F':
                    qual = "From ";
                    break;

                case '<':
                    qual = "<";
                    break;

                case 'T':
                    qual = "To ";
                    break;

                case 'g':
                    qual = "Est ";
                    break;

                case 'h':
                    qual = "Cal ";
                    break;

                default:
                    break;
                }
                // Codes with no prefix here, such as '0', 'M', '|', '?' and 'b', add nothing
                // before the date but may add text after it.
                result.Append(qual);

                // yearOnly takes chars 6-9, the yyyy part of the first date.
                if (yearOnly) {
                    result.Append(date.Substring(6, 4));
                } else if (type == 'b') {
                    // Code 'b' renders the first date as month and quarter through FormatDateQ.
                    result.Append(FormatDateQ(date.Substring(2, 8)));
                } else {
                    result.Append(FormatDate(date.Substring(2, 8)));
                }

                // Second-date codes read chars 10-17. '<' closes with ">", and '?' adds " ?". For
                // F, M and 0, a second date of all zeros is left out.
                switch (type) {
                case '5':
                    result.Append(" and ");
                    result.Append(FormatDate(date.Substring(10, 8)));
                    break;

                case '|':
                    result.Append(" or ");
                    result.Append(FormatDate(date.Substring(10, 8)));
                    break;

                case 'F':
                    if (!date.Substring(10, 8).Equals("00000000")) // "to 0000000"
                    {
                        result.Append(" to ");
                        result.Append(FormatDate(date.Substring(10, 8)));
                    }
                    break;

                case '<':
                    result.Append(">");
                    break;

                case '?':
                    result.Append(" ?");
                    break;

                case 'M':
                    if (!date.Substring(10, 8).Equals("00000000")) // "to 0000000"
                    {
                        result.Append(" to ");
                        result.Append(FormatDate(date.Substring(10, 8)));
                    }
                    break;

                case '0':
                    if (!date.Substring(10, 8).Equals("00000000")) // "to 0000000"
                    {
                        result.Append("-");
                        result.Append(FormatDate(date.Substring(10, 8)));
                    }
                    break;

                default:
                    break;
                }

                return result.ToString();
            } catch (Exception) {
                // An empty result makes callers skip the DATE line rather than write a broken one.
                return "";
            }
        }

        /// <summary>
        /// Formats eight ddmmyyyy digits and leaves out zero parts: a zero day drops "d ", a zero
        /// month drops "MMM " and a zero year drops " yyyy". The values 1 and 1970 only keep the
        /// DateTime valid. Day 00, month 03, year 0000 gives "MAR". The result is upper-cased.
        /// </summary>
        private static string FormatDate(string ddmmyyyy) {
            if (string.IsNullOrEmpty(ddmmyyyy)) {
                return null;
            }
            int day = int.Parse(ddmmyyyy.Substring(0, 2));
            int month = int.Parse(ddmmyyyy.Substring(2, 2));
            int year = int.Parse(ddmmyyyy.Substring(4, 4));

            // A day with no month or year returns just the number, so 15000000 gives "15".
            if (day != 0 && month == 0 && year == 0) {
                return day.ToString();
            }

            string format = "d MMM yyyy";
            if (day == 0) {
                format = format.Replace("d ", "");
                format = format.Replace("d, ", "");
                format = format.Replace("d/", "");
                format = format.Replace("/dd", "");
                day = 1;
            }
            if (month == 0) {
                format = format.Replace("MMM ", "");
                format = format.Replace("MM/", "");
                format = format.Replace("/MM", "");
                month = 1;
            }
            if (year == 0) {
                format = format.Replace(", yyyy", "");
                format = format.Replace(" yyyy", "");
                format = format.Replace("/yyyy", "");
                format = format.Replace("yyyy/", "");
                year = 1970;
            }
            DateTime date = new DateTime(year, month, day);
            return date.ToString(format).ToUpper();
        }

        /// <summary>
        /// Reads only month and year, ignoring the day, and writes the abbreviated month, a literal
        /// Q and the year. Unlike FormatDate, the result is not upper-cased.
        /// </summary>
        private static string FormatDateQ(string ddmmyyyy) {
            int month = int.Parse(ddmmyyyy.Substring(2, 2));
            int year = int.Parse(ddmmyyyy.Substring(4, 4));

            string format = "MMM' Q 'yyyy";
            DateTime date = new DateTime(year, month, 1);
            return date.ToString(format);
        }

        /// <summary>
        /// Get a description for the location
        /// </summary>
        /// <param name="id">The IDLR value of the location</param>
        /// <returns>A string containing all the details</returns>
        private static string GetLocation(int id) {
            LocationInfo location = null;
            // IDs 0 and 1 are not looked up and give an empty string, as does an ID with no tblLR
            // row.
            if (id > 1) {
                location = db.Query<LocationInfo>("SELECT * FROM tblLR WHERE IDLR = ? LIMIT 1", id).FirstOrDefault();
            }
            if (location == null) {
                return "";
            }
            return location.Location;
        }

        /// <summary>
        /// Extracts pictures (which GEDCOM calls media) from the database.  Adds the
        /// media records to the document that is being created and adds the reference to
        /// the gedcom record.
        /// </summary>
        /// <param name="parent">The parent gedcom record</param>
        /// <param name="id">The database ID for which we want pictures</param>
        /// <param name="idType">The database type for the database ID</param>
        private static void AddMedia(GedcomRecord parent, int id, Database.MediaIdType idType) {
            // A changes-only export writes no media at all, for any kind of owner.
            if (changesOnly) {
                return;
            }

            // Images with ImageId 0 are skipped
            List<ImageInfo> images = db.Query<ImageInfo>("SELECT * FROM tblBR WHERE IDIR = ? AND IDType = ? " +
                                                         "AND ImageId <> 0 ORDER BY PicPref DESC, PicOrder", id, (int)idType).ToList();
            // Rows come primary first, by PicPref descending, then by PicOrder, so the reference
            // lines appear in that order under the parent.
            foreach (ImageInfo imageInfo in images) {
                string form = imageInfo._FORM;
                string name;
                // PicType 0 uses the picture file name; any other type uses the sound file name.
                if (imageInfo.PicType == 0) {
                    name = imageInfo.PicName;
                } else {
                    name = imageInfo.PicSoundName;
                }
                string caption = imageInfo.PicCaption;
                string desc = imageInfo.PicDesc;
                string date = imageInfo.PicDate;
                bool primary = imageInfo.PicPref == 1;
                string scbk = imageInfo._SCBK;
                string keys = imageInfo._KEYS;
                string excl = imageInfo._EXCL;
                string capt = imageInfo._CAPT;
                string asid = imageInfo._ASID;
                string area = imageInfo._AREA;
                GedcomRecord objeRecord;
                
                // Shared mode: pictures equal in name, caption, date and description reuse one
                // top-level OBJE. Those four fields alone decide the match, even if keywords or
                // scrapbook values differ.
                if (referencedMedia) {
                    int idbr = 0;
                    // Search for image in already added ones so that it can be reused
                    foreach (ImageInfo info in addedImages) {
                        if (info.PicName == imageInfo.PicName && info.PicCaption == imageInfo.PicCaption &&
                            info.PicDate == imageInfo.PicDate && info.PicDesc == imageInfo.PicDesc) {
                            idbr = info.IDBR;
                            break;
                        }
                    }
                    string xref;
                    if (idbr != 0) { // Yes it is
                        xref = string.Format("@O{0}@", idbr);
                        // A reused picture is fetched by xref, so region notes and _PRIM can still
                        // be added to the shared record.
                        objeRecord = document.Records[xref];
                    } else {
                        // Give the image the next export id
                        idbr = nextMediaId++;
                        // The export ID replaces the row's IDBR in memory, and later matches read
                        // it back from addedImages to build the xref.
                        imageInfo.IDBR = idbr;
                        addedImages.Add(imageInfo);
                        xref = string.Format("@O{0}@", idbr);
                        // Level 0 with its own xref makes this a top-level record, added to the
                        // document once.
                        objeRecord = new GedcomRecord(0, xref, "", "OBJE", "");

                        objeRecord.AddChild("FORM", form);
                        if (!string.IsNullOrEmpty(caption)) {
                            objeRecord.AddChild("TITL", caption);
                        }
                        // The GEDCOM_SOUR value tested here switches FILE and NOTE to their
                        // underscore tags.
                        string fileTag = db.GetSetting("GEDCOM_SOUR") == "FAMILY_HISTORIAN" ? "_FILE" : "FILE";
                        string noteTag = db.GetSetting("GEDCOM_SOUR") == "FAMILY_HISTORIAN" ? "_NOTE" : "NOTE";
                        if (!string.IsNullOrEmpty(desc)) {
                            objeRecord.AddChild(noteTag, desc);
                        }
                        objeRecord.AddChild(fileTag, name);
                        if (!string.IsNullOrEmpty(date)) {
                            objeRecord.AddChild("_DATE", date);
                        }
                        if (!string.IsNullOrEmpty(scbk)) {
                            objeRecord.AddChild("_SCBK", scbk);
                        }
                        if (!string.IsNullOrEmpty(keys)) {
                            objeRecord.AddChild("_KEYS", keys);
                        }

                        document.AddRecord(objeRecord);
                    }

                    // Every use, new or reused, gets its own pointer line under the parent, and
                    // the region ID is repeated on that pointer.
                    GedcomRecord refRecord = new GedcomRecord(parent.Level + 1, "", xref, "OBJE", "");
                    if (!string.IsNullOrEmpty(asid)) {
                        refRecord.AddChild("_ASID", asid);
                    }
                    parent.ChildRecords.Add(refRecord);

                    if (!string.IsNullOrEmpty(asid)) {
                        // A region adds a NOTE with _ASID and _AREA to the shared OBJE, so a
                        // picture used with several regions collects one NOTE per use.
                        GedcomRecord regionRecord = new GedcomRecord(objeRecord.Level + 1, "", "", "NOTE", "");
                        objeRecord.ChildRecords.Add(regionRecord);
                        regionRecord.AddChild("_ASID", asid);
                        regionRecord.AddChild("_AREA", area);
                        if (!string.IsNullOrEmpty(excl)) {
                            regionRecord.AddChild("_EXCL", excl);
                        }
                        if (!string.IsNullOrEmpty(capt)) {
                            regionRecord.AddChild("_CAPT", capt);
                        }
                    }
                } else { // no reference
                    // Inline mode writes the whole picture under the parent each time, without
                    // keywords or region data.
                    objeRecord = new GedcomRecord(parent.Level + 1, "", "", "OBJE", "");

                    objeRecord.AddChild("FORM", form);
                    if (!string.IsNullOrEmpty(caption)) {
                        objeRecord.AddChild("TITL", caption);
                    }
                    objeRecord.AddChild("FILE", name);
                    if (!string.IsNullOrEmpty(desc)) {
                        objeRecord.AddChild("NOTE", desc);
                    }
                    if (!string.IsNullOrEmpty(date)) {
                        objeRecord.AddChild("_DATE", date);
                    }
                    if (!string.IsNullOrEmpty(scbk)) {
                        objeRecord.AddChild("_SCBK", scbk);
                    }
                    parent.ChildRecords.Add(objeRecord);
                }

                if (primary) {
                    // _PRIM goes on the OBJE record itself; in shared mode that is the top-level
                    // record, so a picture that is primary for any owner carries it.
                    objeRecord.AddChild("_PRIM", "Y");
                }
            }
        }


        /// <summary>
        /// Writes the custom events stored in tblER for one owner ID and type. Occupation,
        /// education and residence names are normalised; names found in
        /// GedcomEventStructure.EventTagDictionary use the mapped tag. Otherwise an address type or
        /// a described event becomes _ATTR and the rest become EVEN, both with a TYPE line. Each
        /// event gets date, place, note, address, citations and media.
        /// </summary>
        private static void AddEvents(GedcomRecord parent, int id, Database.IdType idType) {
            List<Event> eventList = db.Query<Event>("SELECT * FROM tblER WHERE IDIR = ? AND IDTYPE = ?", id, (int)idType).ToList();
            List<int> changedEventIds = null;
            if (changesOnly) {
                // The changed-event list is fetched once per call, not once per event.
                changedEventIds = db.GetChangedEvents(sinceDate);
            }
            foreach (Event evt in eventList) {
                // Skip unchanged events if they have been requested
                if (changesOnly && !changedEventIds.Contains(evt.IDER)) {
                    continue;
                }

                // Start by getting an internal representation of the event
                string etype = eventTypeDictionary[evt.IDET].EventType;

                string gedcomValue = "";
                string gedcomType = "";
                if (etype.ToLower() == "occupation") {
                    gedcomType = "Occupation";
                } else if (etype.ToLower() == "education") {
                    gedcomType = "Education";
                } else if (etype.ToLower() == "residence") {
                    gedcomType = "Residence";
                } else {
                    gedcomType = etype; // Custom event
                }
                gedcomValue = evt.Description ?? "";


                // Then format the details
                string date = FormatDate(evt.EventD, false);
                string location = GetLocation(evt.IDLREvent);

                string gedcomTag;
                // The lookup uses the lower-cased type name, so the stored capitalisation of a
                // type does not matter.
                if (GedcomEventStructure.EventTagDictionary.ContainsKey(gedcomType.ToLower())) {
                    gedcomTag = GedcomEventStructure.EventTagDictionary[gedcomType.ToLower()];
                } else if (gedcomType.ToLower() == "address" || !string.IsNullOrEmpty(gedcomValue)) {
                    gedcomTag = "_ATTR";
                } else {
                    gedcomTag = "EVEN";
                }

                GedcomRecord eventRecord = new GedcomRecord(parent.Level + 1, "", "", gedcomTag, gedcomValue);
                if (!GedcomEventStructure.EventTagDictionary.ContainsKey(gedcomType.ToLower())) {
                    eventRecord.AddChild("TYPE", gedcomType);
                }
                if (!string.IsNullOrEmpty(date)) {
                    eventRecord.AddChild("DATE", date);
                }
                if (!string.IsNullOrEmpty(location)) {
                    eventRecord.ChildRecords.Add(new GedcomPlaceStructure(eventRecord.Level + 1, location));
                }
                // Desc becomes a separate NOTE, while Description is the tag's own value.
                if (!string.IsNullOrEmpty(evt.Desc)) {
                    eventRecord.ChildRecords.Add(new GedcomNoteStructure(eventRecord.Level + 1, "", "NOTE", evt.Desc));
                }
                AddAddress(eventRecord, evt.IDAR);
                AddSources(eventRecord, db.GetDetailSources(evt.IDER, Database.IdType.IndividualEvent));
                AddMedia(eventRecord, evt.IDER, Database.MediaIdType.Event);

                // Custom events are always added, even when they have no children.
                parent.ChildRecords.Add(eventRecord);
            }
        }

        /// <summary>
        /// Writes one citation per detail source. IDSR is normalised by subtracting 100000 when
        /// above it, and each normalised ID is recorded once in idsrReferences, so 100007 and 7
        /// both cite source 7. Media for the citation are looked up by IDSX.
        /// </summary>
        private static void AddSources(GedcomRecord parent, List<DetailSource> detailSources) {
            foreach (DetailSource item in detailSources) {
                int idsr = item.IDSR;
                if (idsr > 100000) {
                    idsr -= 100000;
                }
                if (!idsrReferences.Contains(idsr)) {
                    idsrReferences.Add(idsr);
                }
                GedcomSourceCitationStructure sourceCitation = new GedcomSourceCitationStructure(parent.Level + 1, idsr, item.SrcDetail,
                                                                                                  item.SrcSurety, item.SrcDetText);
                if (!string.IsNullOrEmpty(item.SrcDetNote)) {
                    sourceCitation.AddChild("NOTE", item.SrcDetNote);
                }
                AddMedia(sourceCitation, item.IDSX, Database.MediaIdType.DetailSource);
                parent.ChildRecords.Add(sourceCitation);
            }
        }

        /// <summary>
        /// Looks up the address, and writes nothing when there is no row. The ADDR value comes from
        /// Address.ToString. Outside the tested GEDCOM_SOUR value it gets structured subfields, MAP
        /// and NOTE. Phone, email and web lines are added to the parent, not to ADDR.
        /// </summary>
        private static void AddAddress(GedcomRecord parent, int idar) {
            Address address = db.GetAddress(idar);
            if (address == null) {
                return;
            }
            GedcomRecord record;
            // FH have a GEDCOM extension for this
            if (db.GetSetting("GEDCOM_SOUR") != "FAMILY_HISTORIAN") {

                record = new GedcomRecord(parent.Level + 1, "", "", "ADDR", address.ToString());
                if (!string.IsNullOrEmpty(address.AddrName)) {
                    record.AddChild("_NAME", address.AddrName);
                }
                if (!string.IsNullOrEmpty(address.Address1)) {
                    record.AddChild("ADR1", address.Address1);
                }
                if (!string.IsNullOrEmpty(address.Address2)) {
                    record.AddChild("ADR2", address.Address2);
                }
                if (!string.IsNullOrEmpty(address.City)) {
                    record.AddChild("CITY", address.City);
                }
                if (!string.IsNullOrEmpty(address.State)) {
                    record.AddChild("STAE", address.State);
                }
                if (!string.IsNullOrEmpty(address.ZipCode)) {
                    record.AddChild("POST", address.ZipCode);
                }
                if (!string.IsNullOrEmpty(address.Country)) {
                    record.AddChild("CTRY", address.Country);
                }
                // Latitude and Longitude are separate children
                if (!string.IsNullOrEmpty(address.Latitude) && !string.IsNullOrEmpty(address.Longitude)) {
                    // Coordinates are parsed with the invariant culture and passed through
                    // Util.ConvertLatLong. The sign then picks N or S, and E or W, so a converted
                    // -33.9 gives "S33.9". Text that does not parse throws and aborts the export.
                    double lat = Util.ConvertLatLong(double.Parse(address.Latitude, NumberStyles.Any, CultureInfo.InvariantCulture), true);
                    string latitudeVal = (lat >= 0 ? "N" : "S") + Math.Abs(lat);
                    double lon = Util.ConvertLatLong(double.Parse(address.Longitude, NumberStyles.Any, CultureInfo.InvariantCulture), true);
                    string longitudeVal = (lon >= 0 ? "E" : "W") + Math.Abs(lon);
                    GedcomRecord mapRecord = new GedcomRecord(record.Level + 1, "", "", "MAP", "");
                    mapRecord.AddChild("LATI", latitudeVal);
                    mapRecord.AddChild("LONG", longitudeVal);
                    record.ChildRecords.Add(mapRecord);
                }
                if (!string.IsNullOrEmpty(address.AddrNotes)) {
                    record.AddChild("NOTE", address.AddrNotes);
                }

            } else { // FH
                // For the tested value only the flat ADDR is written; notes and home page are
                // added to the parent below.
                record = new GedcomRecord(parent.Level + 1, "", "", "ADDR", address.ToString());
            }
            parent.ChildRecords.Add(record);
            if (!string.IsNullOrEmpty(address.Phone1)) {
                parent.AddChild("PHON", address.Phone1);
            }
            if (!string.IsNullOrEmpty(address.Phone2)) {
                parent.AddChild("PHON", address.Phone2);
            }
            if (!string.IsNullOrEmpty(address.Email)) {
                // At signs are doubled, as in the submitter's email line.
                parent.AddChild("_EMAIL", address.Email.Replace("@", "@@"));
            }
            if (db.GetSetting("GEDCOM_SOUR") == "FAMILY_HISTORIAN") {
                if (!string.IsNullOrEmpty(address.HomePage)) {
                    parent.AddChild("_WEB", address.HomePage);
                }
                if (!string.IsNullOrEmpty(address.AddrNotes)) {
                    parent.AddChild("NOTE", address.AddrNotes);
                }
            } else if (!string.IsNullOrEmpty(address.HomePage)) {
                parent.AddChild(webTag, address.HomePage);
            }
        }

        /// <summary>
        /// Empty text writes nothing. In referenced mode the parent gets a pointer NOTE with a new
        /// xref, and a level-0 NOTE holding the text joins the document; otherwise the NOTE sits
        /// under the parent. Citations for id and idType attach to whichever NOTE holds the text.
        /// </summary>
        private static void AddNotes(GedcomRecord parent, string text, int id, Database.IdType idType) {
            if (!string.IsNullOrEmpty(text)) {
                GedcomRecord noteRecord;
                if (referencedNotes) {
                    string xref = string.Format("@N{0}@", nextNoteId++);
                    noteRecord = new GedcomRecord(parent.Level + 1, "", xref, "NOTE", "");
                    parent.ChildRecords.Add(noteRecord);
                    // noteRecord is reassigned so the lines below add the top-level text record,
                    // not the pointer, and attach citations to it.
                    noteRecord = new GedcomRecord(0, xref, "", "NOTE", text);
                } else {
                    noteRecord = new GedcomRecord(parent.Level + 1, "", "", "NOTE", text);
                }
                if (referencedNotes) {
                    document.AddRecord(noteRecord);
                } else {
                    parent.ChildRecords.Add(noteRecord);
                }
                AddSources(noteRecord, db.GetDetailSources(id, idType));
            }
        }
    }
}
