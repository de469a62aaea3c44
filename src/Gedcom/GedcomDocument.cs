using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using FamiliesSync;
using Gedcom.Records;
using Gedcom.Structures;

namespace Gedcom {
    /// <summary>
    /// A GEDCOM 5.5 file: its top-level records in the order they were read or added.
    /// </summary>
    public class GedcomDocument {
        /// <summary>
        /// Values longer than this are split over CONC lines, which keeps lines within the 255
        /// characters that GEDCOM allows.
        /// </summary>
        private const int MaxValueLength = 200;

        /// <summary>
        /// Level, optional @id@, tag and the value after one delimiter.
        /// </summary>
        private static readonly Regex lineRegex = new Regex(@"^\s*(\d{1,2})[ \t]+(?:(@[^@]+@)[ \t]+)?([^ \t]+)(?:[ \t](.*))?$");

        private readonly Dictionary<string, GedcomRecordList> recordsByTag = new Dictionary<string, GedcomRecordList>();

        public GedcomRecordList Records { get; } = new GedcomRecordList();

        public GedcomRecordList IndividualRecords => RecordsByTag("INDI");

        public GedcomRecordList FamilyRecords => RecordsByTag("FAM");

        public GedcomRecordList SourceRecords => RecordsByTag("SOUR");

        public GedcomRecordList RepositoryRecords => RecordsByTag("REPO");

        public GedcomRecordList SubmitterRecords => RecordsByTag("SUBM");

        public GedcomRecordList NoteRecords => RecordsByTag("NOTE");

        public GedcomRecordList MultimediaRecords => RecordsByTag("OBJE");

        public void AddRecord(GedcomRecord record) {
            Records.Add(record);
            RecordsByTag(record.Tag).Add(record);
        }

        /// <summary>
        /// The HEAD record, or null where there is none.
        /// </summary>
        public GedcomHeaderRecord SelectHeader() {
            return RecordsByTag("HEAD").OfType<GedcomHeaderRecord>().FirstOrDefault();
        }

        /// <summary>
        /// Reads the file's records. Lines that are not GEDCOM lines are skipped, and TRLR is not
        /// kept. Progress is reported in percent of the file read; reading stops when the delegate
        /// returns true (cancelled).
        /// </summary>
        public void Load(string file, Encoding encoding, UpdateProgressDelegate updateProgress) {
            // lastAtLevel[n] is the last line read at level n, the parent of a line at level n + 1.
            List<GedcomRecord> lastAtLevel = new List<GedcomRecord>();
            using (StreamReader reader = new StreamReader(file, encoding)) {
                long length = reader.BaseStream.Length;
                int percent = -1;
                string line;
                while ((line = reader.ReadLine()) != null) {
                    int read = length == 0 ? 100 : (int)(reader.BaseStream.Position * 100 / length);
                    if (read != percent && updateProgress(percent = read)) {
                        break;
                    }
                    Match match = lineRegex.Match(line);
                    if (!match.Success) {
                        continue;
                    }
                    // A level that skips levels is taken as one below the last line.
                    int level = Math.Min(int.Parse(match.Groups[1].Value), lastAtLevel.Count);
                    string tag = match.Groups[3].Value;
                    string value = match.Groups[4].Value;
                    GedcomRecord parent = level == 0 ? null : lastAtLevel[level - 1];
                    if (parent != null && (tag == "CONC" || tag == "CONT")) {
                        parent.Data += (tag == "CONT" ? "\n" : "") + value;
                        continue;
                    }
                    bool pointer = GedcomRecord.IsPointer(value);
                    GedcomRecord record = CreateRecord(parent, level, match.Groups[2].Value, pointer ? value : "", tag, pointer ? "" : value);
                    if (parent != null) {
                        parent.ChildRecords.Add(record);
                    } else if (tag != "TRLR") {
                        AddRecord(record);
                    }
                    lastAtLevel.RemoveRange(level, lastAtLevel.Count - level);
                    lastAtLevel.Add(record);
                }
            }
        }

        /// <summary>
        /// Writes the records in the order they were added, then 0 TRLR. Multi-line values go on
        /// CONT lines and long ones are split over CONC lines.
        /// </summary>
        public void Save(string file, Encoding encoding) {
            using (StreamWriter writer = new StreamWriter(file, false, encoding)) {
                writer.NewLine = "\r\n";
                foreach (GedcomRecord record in Records) {
                    Write(writer, record, 0);
                }
                writer.WriteLine("0 TRLR");
            }
        }

        /// <summary>
        /// Makes the line of the class that its tag has under this parent (null for a top-level
        /// record): Load and GedcomRecord.AddChild both build lines through it.
        /// </summary>
        internal static GedcomRecord CreateRecord(GedcomRecord parent, int level, string id, string xRefId, string tag, string data) {
            GedcomRecord record;
            if (parent == null) {
                switch (tag) {
                case "HEAD": record = new GedcomHeaderRecord(); break;
                case "SUBM": record = new GedcomSubmitterRecord(id); break;
                case "INDI": record = new GedcomIndividualRecord(id); break;
                case "FAM": record = new GedcomFamilyRecord(id); break;
                case "SOUR": record = new GedcomSourceRecord(id); break;
                case "REPO": record = new GedcomRepositoryRecord(id); break;
                default: record = new GedcomRecord(level, id, xRefId, tag, data); break;
                }
            } else if (tag == "SOUR") {
                if (parent is GedcomHeaderRecord) {
                    record = new GedcomHeaderSourceStructure(data);
                } else if (xRefId != "") {
                    record = new GedcomSourceCitationStructure(level, xRefId);
                } else {
                    record = new GedcomStructure(level, id, xRefId, tag, data);
                }
            } else if (tag == "NAME" && parent is GedcomIndividualRecord) {
                record = new GedcomNameStructure(data, level);
            } else if (GedcomEventStructure.IsEvent(parent, tag)) {
                record = new GedcomEventStructure(level, xRefId, tag);
            } else {
                switch (tag) {
                case "PLAC": record = new GedcomPlaceStructure(level, data); break;
                case "ADDR": record = new GedcomAddressStructure(level, data); break;
                case "NOTE": record = new GedcomNoteStructure(level, xRefId, tag, data); break;
                case "OBJE": record = new GedcomMultimediaStructure(new GedcomRecord(level, id, xRefId, tag, data)); break;
                case "CHAN": record = new GedcomChangeDateStructure(level); break;
                default: record = new GedcomRecord(level, id, xRefId, tag, data); break;
                }
            }
            record.Data = data;
            return record;
        }

        private GedcomRecordList RecordsByTag(string tag) {
            GedcomRecordList list;
            if (!recordsByTag.TryGetValue(tag, out list)) {
                list = recordsByTag[tag] = new GedcomRecordList();
            }
            return list;
        }

        private static void Write(TextWriter writer, GedcomRecord record, int level) {
            string start = level + (record.Id == "" ? "" : " " + record.Id) + " " + record.Tag;
            string[] lines = record.Data.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');
            WriteValue(writer, start, record.XRefId != "" ? record.XRefId : lines[0], level + 1);
            for (int i = 1; i < lines.Length; i++) {
                WriteValue(writer, (level + 1) + " CONT", lines[i], level + 1);
            }
            foreach (GedcomRecord child in record.ChildRecords) {
                Write(writer, child, level + 1);
            }
        }

        /// <summary>
        /// Splits the value over CONC lines where needed, not next to a space (some readers trim
        /// spaces at line ends) nor inside a surrogate pair.
        /// </summary>
        private static void WriteValue(TextWriter writer, string start, string value, int concLevel) {
            while (value.Length > MaxValueLength) {
                int cut = MaxValueLength;
                while (cut > MaxValueLength / 2 && (value[cut - 1] == ' ' || value[cut] == ' ' || char.IsSurrogatePair(value[cut - 1], value[cut]))) {
                    cut--;
                }
                writer.WriteLine(start + " " + value.Substring(0, cut));
                value = value.Substring(cut);
                start = concLevel + " CONC";
            }
            writer.WriteLine(value.Length == 0 ? start : start + " " + value);
        }
    }
}
