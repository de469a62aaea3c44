using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using Gedcom.Common;
using Gedcom.Structures;

namespace Gedcom {
    /// <summary>
    /// One GEDCOM line with the lines below it. The tree of ChildRecords is the whole content:
    /// the typed properties of the derived classes read and write child lines. Ids and pointers
    /// keep their @ signs ("@I1@"). Data is never null, and holds a value joined from CONC and
    /// CONT lines (CONT as "\n").
    /// </summary>
    public class GedcomRecord {
        private static readonly Regex pointerRegex = new Regex(@"^@[^@#\s][^@\s]*@$");

        public GedcomRecord(int level, string id, string xRefId, string tag, string data) {
            Level = level;
            Id = id ?? "";
            XRefId = xRefId ?? "";
            Tag = tag;
            Data = data ?? "";
            ChildRecords = new GedcomRecordList();
        }

        /// <summary>
        /// The level given when the line was made. Save writes the depth in the tree instead.
        /// </summary>
        public int Level { get; }

        public string Id { get; }

        /// <summary>
        /// The pointer that is the line's value, such as "@F1@", or "".
        /// </summary>
        public string XRefId { get; }

        public string Tag { get; }

        public string Data { get; internal set; }

        public GedcomRecordList ChildRecords { get; protected set; }

        public List<GedcomNoteStructure> Notes => ChildRecords.OfType<GedcomNoteStructure>().ToList();

        public List<GedcomMultimediaStructure> Multimedia => ChildRecords.OfType<GedcomMultimediaStructure>().ToList();

        /// <summary>
        /// Adds a line one level down. A value that is a pointer, such as "@I1@", becomes the
        /// line's XRefId. The line gets the same class as a line read by GedcomDocument.Load.
        /// </summary>
        public GedcomRecord AddChild(string tag, string data) {
            bool pointer = IsPointer(data);
            GedcomRecord child = GedcomDocument.CreateRecord(this, Level + 1, "", pointer ? data : "", tag, pointer ? "" : data);
            ChildRecords.Add(child);
            return child;
        }

        /// <summary>
        /// The first number in Id ("@I12@" gives 12), or 0 where there is none.
        /// </summary>
        public int GetId() {
            int id;
            return int.TryParse(Regex.Match(Id, @"\d+").Value, out id) ? id : 0;
        }

        internal static bool IsPointer(string value) {
            return value != null && pointerRegex.IsMatch(value);
        }

        /// <summary>
        /// The value of the first child line with this tag, or "" where there is none.
        /// </summary>
        internal string GetText(string tag) {
            GedcomRecord line = ChildRecords.GetLineByTag(tag);
            return line == null ? "" : line.Data;
        }

        /// <summary>
        /// Sets the value of the first child line with this tag, adding the line where there is
        /// none and the value is not empty.
        /// </summary>
        internal void SetText(string tag, string value) {
            GedcomRecord line = ChildRecords.GetLineByTag(tag);
            if (line != null) {
                line.Data = value ?? "";
            } else if (!string.IsNullOrEmpty(value)) {
                AddChild(tag, value);
            }
        }

        internal T GetStructure<T>() where T : GedcomRecord {
            return ChildRecords.OfType<T>().FirstOrDefault();
        }

        /// <summary>
        /// Puts the structure in place of the first child line with its tag, or adds it.
        /// </summary>
        internal void SetStructure(GedcomRecord value) {
            GedcomRecord old = ChildRecords.GetLineByTag(value.Tag);
            if (old != null) {
                ChildRecords[ChildRecords.IndexOf(old)] = value;
            } else {
                ChildRecords.Add(value);
            }
        }
    }

    /// <summary>
    /// Lines in order, also found by Id.
    /// </summary>
    public class GedcomRecordList : Collection<GedcomRecord> {
        /// <summary>
        /// Made at the first line with an Id: lines below records have none.
        /// </summary>
        private Dictionary<string, GedcomRecord> ids;

        /// <summary>
        /// The first line with this Id, or null.
        /// </summary>
        public GedcomRecord this[string id] {
            get {
                GedcomRecord record;
                return ids != null && ids.TryGetValue(id, out record) ? record : null;
            }
        }

        public GedcomRecord GetLineByTag(string tag) {
            return this.FirstOrDefault(r => r.Tag == tag);
        }

        public GedcomRecord GetLineByTag(GedcomTag tag) {
            return GetLineByTag(tag.ToString());
        }

        public GedcomRecordList GetLinesByTag(GedcomTag tag) {
            return GetLinesByTag(tag.ToString());
        }

        internal GedcomRecordList GetLinesByTag(string tag) {
            GedcomRecordList list = new GedcomRecordList();
            foreach (GedcomRecord record in this.Where(r => r.Tag == tag)) {
                list.Add(record);
            }
            return list;
        }

        protected override void InsertItem(int index, GedcomRecord item) {
            base.InsertItem(index, item);
            if (item.Id != "") {
                ids = ids ?? new Dictionary<string, GedcomRecord>();
                if (!ids.ContainsKey(item.Id)) {
                    ids[item.Id] = item;
                }
            }
        }
    }
}
