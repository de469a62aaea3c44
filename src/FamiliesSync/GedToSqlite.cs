/*
 * Converts a GEDCOM file into a SQLite database built from a bundled template, filling person,
 * family, event, source, address, location and media tables. Convert is the only public method: it
 * finds the character set, loads the document, gives every individual and family tag a numeric id,
 * then converts individuals, families and source records inside one transaction. At the end it
 * adds change-logging triggers and returns a summary line. The helpers share static state: the
 * open database, the loaded document, id counters, lookup caches, and the stringDate/intDate pair
 * that GetDate fills for its caller to read straight after. Two conversions running at once would
 * overwrite each other's state.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using Gedcom;
using Gedcom.Common;
using Gedcom.Records;
using Gedcom.Structures;

namespace FamiliesSync {

	/// <summary>
	/// All members are static; Convert resets the per-run fields before each conversion, and
	/// ValidateDate resets the date parse fields on each call.
	/// </summary>
	public class GedToSqlite {

		/// <summary>
		/// Holds the last answer from updateProgress; true only ends the loop that asked, and later
		/// stages still run and the data is still committed.
		/// </summary>
		static private bool cancelled = false;
		static private Form1 form1;
		static private Database db = null;
		static private string gedFile;
		/// <summary>
		/// Outputs of ValidateDate as eight-digit ddmmyyyy strings with zeros for missing parts,
		/// plus the normalised prefix word; GetDate reads them right after ValidateDate returns, so
		/// no other date call may come between.
		/// </summary>
		static private string date1Parsed = null;
		static private string date2Parsed = null;
		static private string displayPrefix = "";
		static private int individuals;
		static private int families;
		static private int okPictures;
		static private int okDocuments;
		static private int okAudio;
		static private int mediaItems;
		static private int okVideo;
		static private int errors;
		/// <summary>
		/// Next image id handed out by AddMedia, starting from 1 each run.
		/// </summary>
		static private int nextMediaId = 1;
		/// <summary>
		/// Next IDAR for addresses made by GetAddress; AddRepositories moves it past the repository
		/// rows before any person is converted.
		/// </summary>
		static private int nextIDAR = 1;
		/// <summary>
		/// Ends one past the highest IDMR seen in the family pass; used for the couple made for the
		/// tree root.
		/// </summary>
		static private int nextIDMR = 1;
		/// <summary>
		/// IDIR of the first converted individual, used as the tree root when the header has no
		/// _ROOT.
		/// </summary>
		static private int initialIDIR = 0;
		/// <summary>
		/// Results of GetDate: stringDate is the encoded date text and intDate the yyyymmdd sort
		/// value, or -99999999 when no first date was parsed.
		/// </summary>
		static private string stringDate;
		static private int intDate;
		static private int resolution;
		/// <summary>
		/// IDSR values that inline master sources may not take: 1 plus the number GetId yields for
		/// each source record; AddDetailSources adds each value it hands out.
		/// </summary>
		static private List<int> usedIDSRs = new List<int>();
		/// <summary>
		/// Maps a media path, or the path plus "|" and an _ASID for a cropped subset, to its image
		/// id so each file is loaded and stored once.
		/// </summary>
		static private Dictionary<string, int> mediaDictionary;
		/// <summary>
		/// Event types keyed by lower-case name, preloaded from tblET and extended when a new type
		/// appears.
		/// </summary>
		static private Dictionary<string, EvtType> eventTypeDictionary;
		/// <summary>
		/// Temple rows keyed by the upper-case text before the first '-' of their name, the same
		/// key GetTempleName derives from a TEMP value.
		/// </summary>
		static private Dictionary<string, TempleName> templeDictionary;
		/// <summary>
		/// Maps each individual and family xref tag to the numeric IDIR or IDMR it is stored under.
		/// </summary>
		static private Dictionary<string, int> tagDictionary;
		static private GedcomDocument document;

		/// <summary>
		/// Maps a lower-case first word of a date to the prefix word kept in displayPrefix; the
		/// single letters a, b and c are accepted too.
		/// </summary>
		static Dictionary<string, string> datePrefixes = new Dictionary<string, string> {{ "about", "Abt" }, { "abt", "Abt" }, { "a", "Abt" }, { "after", "After" }, { "aft", "After" }, { "before", "Bef" }, { "bef", "Bef" }, { "b", "Bef" }, { "between", "Between" }, { "bet", "Between" }, { "calculated", "Cal" }, { "cal", "Cal" }, { "circa", "Cir" }, { "cir", "Cir" }, { "c", "Cir" }, { "bc", "B.C." }, { "estimated", "Est" }, { "est", "Est" }, { "from", "From" }, { "to", "To" }};
		/// <summary>
		/// Maps a prefix word to the one-character code that starts an encoded stringDate.
		/// </summary>
		static Dictionary<string, string> datePrefixCodes = new Dictionary<string, string> {{ "Abt", "1" }, { "Cir", "2" }, { "Bef", "3" }, { "After", "4" }, { "Between", "5" }, { "Est", "g" }, { "Cal", "h" }, { "From", "F" }, { "To", "T" }, { "<", "<" }};

		/// <summary>
		/// Runs the whole conversion and returns a summary such as "0 errors, 120 individuals, 45
		/// families, 30 pictures". updateProgress gets a percentage and returns true to cancel; res
		/// caps picture width and height in pixels; readOnly is saved as a setting. Errors on
		/// single media files are counted and logged, while an unreadable file, a missing or
		/// unsupported charset, or a database error throws.
		/// </summary>
		public static string Convert(Form1 f1, int res, string inputFile, string outputFile, bool readOnly, UpdateProgressDelegate updateProgress) {

			// Every counter and cache is reset here because static state outlives a call; stale
			// entries would map tags or media paths to ids from an earlier output file.
			mediaDictionary = new Dictionary<string, int>();
			eventTypeDictionary = new Dictionary<string, EvtType>();
			templeDictionary = new Dictionary<string, TempleName>();
			tagDictionary = new Dictionary<string, int>();

			form1 = f1;
			individuals = 0;
			families = 0;
			okPictures = 0;
			okDocuments = 0;
			okAudio = 0;
			mediaItems = 0;
			okVideo = 0;
			errors = 0;
			nextMediaId = 1;
			nextIDAR = 1;
			nextIDMR = 1;
			initialIDIR = 0;
			usedIDSRs.Clear();
			gedFile = inputFile;

			string charSet = null;
			// Scans raw lines for a level-1 CHAR line before parsing, because the encoding must be
			// known to load the document; "1 CHAR UTF-8" gives "UTF-8". Lines are upper-cased
			// first, so the value is upper case too.
			try {
				using (StreamReader sr = new StreamReader(inputFile)) {
					while (!sr.EndOfStream) {
						string line = sr.ReadLine().Trim().ToUpper();
						string[] fields = line.Split(new char[] { ' ', '\t' });
						if (fields.Length >= 3 && fields[0].Trim() == "1" && fields[1].Trim() == "CHAR") {
							charSet = fields[2];
							break;
						}
					}
				}
			}
			catch (Exception ex) {
				throw new Exception(string.Format("Error reading {0}: {1}", inputFile, ex.Message));
			}
			if (charSet == null)
				throw new Exception(string.Format("No CHAR record in {0}", inputFile));

			// A null result from Util.GetEncodingFromChar stops the conversion before any output
			// file is created.
			Encoding encoding = Util.GetEncodingFromChar(charSet);
			if (encoding == null)
				throw new Exception(string.Format("{0} encoding is not supported", charSet));

			document = new GedcomDocument();
			form1.SetLabelAction(string.Format("Reading GEDCOM file {0}", Path.GetFileName(inputFile)));
			// The whole document is parsed into memory here; every later stage works from this
			// object and never rereads the file.
			document.Load(inputFile, encoding, updateProgress);

			resolution = res;

			string dir = Path.GetDirectoryName(outputFile);
			string templateFile = Path.Combine(Application.StartupPath, "empty.sqlite");
			string destFile = Path.Combine(dir, Path.GetFileName(outputFile));
			// The output starts as an overwritten copy of empty.sqlite from the program folder; a
			// leftover journal file of that name is removed so SQLite does not roll it back into
			// the fresh copy.
			File.Copy(templateFile, destFile, true);
			File.Delete(destFile + "-journal");

			try {
				db = new Database(destFile, true);

				// Existing event types are cached by lower-case name so GetEventsAndAttributes and
				// GetFamilyEvent reuse rows instead of adding duplicates.
				IEnumerable<EvtType> eventTypes = db.Query<EvtType>("SELECT * FROM tblET");
				foreach (EvtType e in eventTypes)
					eventTypeDictionary[e.EventType.ToLower()] = e;

				IEnumerable<TempleName> templeNames = db.Query<TempleName>("SELECT * FROM tblTR");
				// Key example: a temple named "ABC - Somewhere" is stored under "ABC".
				foreach (TempleName t in templeNames) {
					string[] strings = t.Temple.Split(new char[] { '-' });
					templeDictionary[strings[0].Trim().ToUpper()] = t;
				}

				// IDSR 1 and each source record's number are reserved before any inline source is
				// created.
				usedIDSRs.Add(1);
				foreach (GedcomRecord r in document.SourceRecords)
					usedIDSRs.Add(r.GetId());

				// Everything up to COMMIT runs in one transaction; if an exception escapes, the
				// finally block disposes the connection without committing.
				db.Execute("BEGIN TRANSACTION");

				db.SetSetting("GEDCOM_CHAR", charSet);

				// Repositories go first so their IDARs equal their record numbers and nextIDAR is
				// past them before GetAddress makes other addresses.
				AddRepositories(document.RepositoryRecords);

				GedcomHeaderRecord header = document.SelectHeader();

				db.SetSetting("GEDCOM_SOUR", header.Source.Data);
				db.SetSetting("GEDCOM_DEST", header.Destination);
				GedcomRecord noteRecord = header.ChildRecords.GetLineByTag("NOTE");
				if (noteRecord != null && !String.IsNullOrEmpty(noteRecord.Data))
					db.SetSetting("GEDCOM_HEADERNOTE", noteRecord.Data);
				GedcomRecord guidRecord = header.ChildRecords.GetLineByTag("_UID");
				if (guidRecord != null && !String.IsNullOrEmpty(guidRecord.Data))
					db.SetSetting("GEDCOM_HEADERUID", guidRecord.Data);

				db.SetSetting("FAMILIES_READONLY", readOnly ? "1" : "0");

				if (document.SubmitterRecords.Count > 0) {
					GedcomSubmitterRecord s = (GedcomSubmitterRecord)document.SubmitterRecords[0];

					if (!string.IsNullOrEmpty(s.Name))
						db.SetSetting("Compiler1", s.Name);

					GedcomRecord a = s.ChildRecords.GetLineByTag(GedcomTag.ADDR);
					if (a != null && !String.IsNullOrEmpty(a.Data)) {
						// Lines beyond the third are folded into the third so they fit three
						// settings: [a, b, c, d, e] becomes [a, b, "c d e"].
						List<string> addrs = new List<string>(a.Data.Split(new char[] { '\n' }));
						while (addrs.Count > 3) {
							addrs[addrs.Count - 2] += " " + addrs[addrs.Count - 1];
							addrs.RemoveAt(addrs.Count - 1);
						}
						if (addrs.Count > 0 && !string.IsNullOrEmpty(addrs[0]))
							db.SetSetting("Compiler2", addrs[0]);
						if (addrs.Count > 1 && !string.IsNullOrEmpty(addrs[1]))
							db.SetSetting("Compiler3", addrs[1]);
						if (addrs.Count > 2 && !string.IsNullOrEmpty(addrs[2]))
							db.SetSetting("Compiler4", addrs[2]);
					}

					GedcomRecordList ph = s.ChildRecords.GetLinesByTag(GedcomTag.PHON);
					if (ph.Count > 0)
						db.SetSetting("Compiler5", ph[0].Data);
					if (ph.Count > 1)
						db.SetSetting("Compiler6", ph[1].Data);

					GedcomRecord e = s.ChildRecords.GetLineByTag("_EMAIL");
					if (e != null && !String.IsNullOrEmpty(e.Data))
						db.SetSetting("Compiler8", e.Data.Replace("@@","@"));

					GedcomRecord url = s.ChildRecords.GetLineByTag("_URL");
					if (url != null && !String.IsNullOrEmpty(url.Data)) {
						db.SetSetting("Compiler9", url.Data);
					} else {
						GedcomRecord www = s.ChildRecords.GetLineByTag("_WEB");
						if (www != null && !String.IsNullOrEmpty(www.Data))
							db.SetSetting("Compiler9", www.Data);
					}
				}

				string version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
				db.SetSetting("Version", string.Format("GEDCOM {0}", version));

				// Ensure that every individual and family has a unique IDIR or IDMR
				int maxId = 0;
				HashSet<int> usedIds = new HashSet<int>();
				// A number GetId yields is kept only when it is positive and not seen before;
				// other records get 0 and are filled afterwards. Example: ids 3, 3, 0 keep 3 for
				// the first record, and the other two become 4 and 5 in the fill loop.
				foreach (GedcomIndividualRecord r in document.IndividualRecords) {
					string tag = r.Id;
					int id = r.GetId();
					if (id <= 0 || !usedIds.Add(id)) {
						id = 0;
					}
					else if (id > maxId) {
						maxId = id;
					}
					tagDictionary[tag] = id;
				}
				// Keys are fetched by position on each pass so values can change while walking
				// them; each key still at 0 takes the next number after the largest kept id.
				for (int i = 0; i < tagDictionary.Keys.Count; i++) {
					string tag = tagDictionary.Keys.ElementAt(i);
					if (tagDictionary[tag] == 0) {
						tagDictionary[tag] = ++maxId;
					}
				}
				// Families are numbered on their own, so maxId and the seen set start over;
				// individuals already hold nonzero ids, so the second fill loop leaves them alone.
				maxId = 0;
				usedIds.Clear();
				for (int i = 0; i < document.FamilyRecords.Count; i++) {
					GedcomFamilyRecord r = (GedcomFamilyRecord)document.FamilyRecords[i];
					string tag = r.Id;
					int id = r.GetId();
					if (id <= 0 || !usedIds.Add(id)) {
						id = 0;
					}
					else if (id > maxId) {
						maxId = id;
					}
					tagDictionary[tag] = id;
				}
				for (int i = 0; i < tagDictionary.Keys.Count; i++) {
					string tag = tagDictionary.Keys.ElementAt(i);
					if (tagDictionary[tag] == 0) {
						tagDictionary[tag] = ++maxId;
					}
				}

				form1.SetLabelAction("Converting individuals");
				for (int index = 0; index < document.IndividualRecords.Count; index++) {
					// Progress is an integer percentage: with 250 individuals, index 125 reports
					// 50.
					cancelled = updateProgress(index * 100 / document.IndividualRecords.Count);
					if (cancelled)
						break;

					GedcomIndividualRecord g = (GedcomIndividualRecord)document.IndividualRecords[index];

					// Save the GedcomIndividualRecord to tblIR
					Person person = new Person();
					person._ID = g.Id;
					person.IDIR = tagDictionary[person._ID];
					if (initialIDIR == 0)
						initialIDIR = person.IDIR;
					// Living starts at 0; SetVitalEventData sets it to 1 when a death event is
					// present.
					person.Living = 0;
					if (g.Name != null) {
						person.Surname = g.Name.LastName;
						person.GivenName = g.Name.GivenName;
						person.Prefix = g.Name.Prefix;
						person.Title = g.Name.Suffix;
					}
					else {
						// An individual with no NAME still gets this surname; the other name
						// fields stay unset.
						person.Surname = "[unnamed person]";
					}

					// Set _USED if GEDCOM is from FH
					//
					if (db.GetSetting("GEDCOM_SOUR") == "FAMILY_HISTORIAN") {
						GedcomRecord n = g.ChildRecords.GetLineByTag("NAME");
						if (n != null) {
							GedcomRecord u = n.ChildRecords.GetLineByTag("_USED");
							if (u != null && !String.IsNullOrEmpty(u.Data)) {
								person._USED = u.Data;
							}
						}
					}

					// Add AKAs if GEDCOM is from PAF
					//
					if (db.GetSetting("GEDCOM_DEST").ToUpper().StartsWith("PAF")) {
						GedcomRecord n = g.ChildRecords.GetLineByTag("NAME");
						GedcomRecord k = n == null ? null : n.ChildRecords.GetLineByTag("_AKA");
						if (k != null) {
							string[] aliases;
							// The _AKA text is split on commas if it has any, else on " or ", else
							// taken whole; "A /B/, C /D/" gives two aliases stored with OrderX 1
							// and 2.
							if (k.Data.Contains(",")) {
								aliases = k.Data.Split(new char[] { ','});
							}
							else if (k.Data.Contains(" or ")) {
								aliases = k.Data.Split(new string[] {" or "}, StringSplitOptions.RemoveEmptyEntries);
							}
							else {
								aliases = new [] { k.Data };
							}
							for (int i = 0; i < aliases.Length; i++) {
								string alias = aliases[i].Trim();
								// Given name before the first '/', surname after it
								string[] parts = alias.Split(new char[] { '/' }, 2);
								// Save the AKA to tblNR
								NameRecord a = new NameRecord();
								a.IDIR = person.IDIR;
								a.GivenName = parts[0].Trim();
								a.Surname = "";
								// A surname is kept only when the text after the first '/' has
								// more than one character: for "John /Smith/" the part "Smith/"
								// becomes "Smith", while "John /" leaves it empty.
								if (parts.Length > 1 && parts[1].Length > 1) {
									string lastName = parts[1].Trim();
									// Strip trailing / if present
									if (lastName.EndsWith("/")) {
										lastName = lastName.Substring(0, lastName.Length - 1);
									}
									a.Surname = lastName;
								}
								a.Prefix = "";
								a.Title = "";
								a.OrderX = i + 1;
								db.Insert(a);
							}
						}
					}
					else {
						// Add alternate names from GEDCOM record
						GedcomRecordList nameRecords = g.ChildRecords.GetLinesByTag(GedcomTag.NAME);
						if (nameRecords.Count > 1) {
							// The first NAME is stored on the person, so extra names start at
							// index 1, which is also their OrderX.
							for (int n = 1; n < nameRecords.Count; n++) {
								GedcomNameStructure gedcomName = (GedcomNameStructure)nameRecords[n];
								NameRecord nameRecord = new NameRecord();
								nameRecord.IDIR = person.IDIR;
								nameRecord.Surname = gedcomName.LastName;
								nameRecord.GivenName = gedcomName.GivenName;
								nameRecord.Prefix = gedcomName.Prefix;
								nameRecord.Title = gedcomName.Suffix;
								nameRecord.OrderX = n;
								int idnr = db.Insert(nameRecord);
								GedcomRecordList str = gedcomName.ChildRecords.GetLinesByTag(GedcomTag.SOUR);
								AddDetailSources(str, idnr, Database.IdType.AltName);
							}
						}
					}

					// Add details for first name
					//
					if (g.Name != null) {
						GedcomRecordList str = g.Name.ChildRecords.GetLinesByTag(GedcomTag.SOUR);
						AddDetailSources(str, person.IDIR, Database.IdType.Name);
					}

					// Male maps to 0, Female to 1 and any other value to 2.
					person.Gender = (byte)(g.Sex == Gedcom.Common.Sex.Male ? 0 : g.Sex == Gedcom.Common.Sex.Female ? 1 : 2);

					// Only the first user-defined id is kept as UserRef.
					if (g.UserDefinedIDs.Count > 0)
						person.UserRef = g.UserDefinedIDs[0].Data;

					person.IDAR = GetAddress(g);

					// Set living and private flags if GEDCOM is FH
					//
					if (db.GetSetting("GEDCOM_SOUR") == "FAMILY_HISTORIAN") {
						GedcomRecord flags = g.ChildRecords.GetLineByTag("_FLGS");
						if (flags != null) {
							foreach (GedcomRecord f in flags.ChildRecords) {
								if (f.Tag == "__LIVING") {
									person.Living = 0;
									person._LIVING = f.Data;
								}
								else if (f.Tag == "__PRIVATE") {
									person.Private = 1;
								}
							}
						}
					}

					// Find photo id
					GedcomRecord photoRecord = g.ChildRecords.GetLineByTag("_PHOTO");
					string photoId = null;
					if (photoRecord != null) {
						photoId = photoRecord.XRefId;
					}

					// Save media
					GetMedia(g.Multimedia, person.IDIR, Database.MediaIdType.Person, photoId);

					// Save VITAL EVENTS
					//
					List<GedcomEventStructure> events = g.Events;
					// Only the first event of each vital type fills the person's fields;
					// GetEventsAndAttributes skips all four types, so further ones are not stored.
					GedcomEventStructure birth = events.FirstOrDefault(s => s.IndividualEventType == IndividualEventType.Birth);
					if (birth != null) SetVitalEventData(birth, person);
					GedcomEventStructure christening = events.FirstOrDefault(s => s.IndividualEventType == IndividualEventType.Baptism);
					if (christening != null) SetVitalEventData(christening, person);
					GedcomEventStructure death = events.FirstOrDefault(s => s.IndividualEventType == IndividualEventType.Death);
					if (death != null) SetVitalEventData(death, person);
					GedcomEventStructure burial = events.FirstOrDefault(s => s.IndividualEventType == IndividualEventType.Burial);
					if (burial != null) SetVitalEventData(burial, person);

					// Save TEMPLE ORDINANCES
					//
					GedcomRecord bapl = g.ChildRecords.GetLineByTag("BAPL");
					// Each ordinance reads only its DATE and TEMP children; a TEMP whose key is
					// not in templeDictionary leaves that temple id unset. BaptismKind is 1
					// whenever a BAPL line exists.
					if (bapl != null) {
						person.BaptismKind = 1;
						GedcomRecord date = bapl.ChildRecords.GetLineByTag("DATE");
						if (date != null) {
							GetDate(date.Data);
							person.BaptismD = stringDate;
							person.BaptismSD = intDate;
						}
						GedcomRecord temp = bapl.ChildRecords.GetLineByTag("TEMP");
						if (temp != null && templeDictionary.ContainsKey(GetTempleName(temp.Data))) {
							person.IDTRBaptism = templeDictionary[GetTempleName(temp.Data)].IDTR;
						}
					}
					GedcomRecord conl = g.ChildRecords.GetLineByTag("CONL");
					if (conl != null) {
						GedcomRecord date = conl.ChildRecords.GetLineByTag("DATE");
						if (date != null) {
							GetDate(date.Data);
							person.ConfirmationD = stringDate;
							person.ConfirmationSD = intDate;
						}
						GedcomRecord temp = conl.ChildRecords.GetLineByTag("TEMP");
						if (temp != null && templeDictionary.ContainsKey(GetTempleName(temp.Data))) {
							person.IDTRConfirmation = templeDictionary[GetTempleName(temp.Data)].IDTR;
						}
					}
					GedcomRecord wac = g.ChildRecords.GetLineByTag("WAC");
					if (wac != null) {
						GedcomRecord date = wac.ChildRecords.GetLineByTag("DATE");
						if (date != null) {
							GetDate(date.Data);
							person.InitiatoryD = stringDate;
							person.InitiatorySD = intDate;
						}
						GedcomRecord temp = wac.ChildRecords.GetLineByTag("TEMP");
						if (temp != null && templeDictionary.ContainsKey(GetTempleName(temp.Data))) {
							person.IDTRInitiatory = templeDictionary[GetTempleName(temp.Data)].IDTR;
						}
					}
					GedcomRecord endl = g.ChildRecords.GetLineByTag("ENDL");
					if (endl != null) {
						GedcomRecord date = endl.ChildRecords.GetLineByTag("DATE");
						if (date != null) {
							GetDate(date.Data);
							person.EndowD = stringDate;
							person.EndowSD = intDate;
						}
						GedcomRecord temp = endl.ChildRecords.GetLineByTag("TEMP");
						if (temp != null && templeDictionary.ContainsKey(GetTempleName(temp.Data))) {
							person.IDTREndow = templeDictionary[GetTempleName(temp.Data)].IDTR;
						}
					}

					// Save sources from SOURCE NOTES
					//
					GedcomRecordList sourceRecords = g.ChildRecords.GetLinesByTag(GedcomTag.SOUR);
					AddDetailSources(sourceRecords, person.IDIR, Database.IdType.Person);

					// Save AncestralFileNumber
					GedcomRecord afnRecord = g.ChildRecords.GetLineByTag("AFN");
					if (afnRecord != null)
						person.AncestralRef = afnRecord.Data;

					// Save FamilySearchFamilyTreeId
					GedcomRecord fsftid = g.ChildRecords.GetLineByTag("_FSFTID");
					if (fsftid != null)
						person.FSID = fsftid.Data;

					// Save other EVENTS
					//	
					GetEventsAndAttributes(g.EventsAndAttributes, Database.IdType.Person, person.IDIR);

					// Save GUID
					GedcomRecord guid = g.ChildRecords.GetLineByTag("_UID");
					if (guid != null) {
						person.IntelliShare = guid.Data;
						db.SetSetting("GEDCOM_INDIVIDUALUID", "1");
					}

					// Save NOTEs
					//
					person.Notes = GetNotes(g.Notes, document.NoteRecords, person.IDIR, Database.IdType.GeneralNotes);
					person.ReferencesX = GetNotes(g.Notes, document.NoteRecords, person.IDIR, Database.IdType.ResearchNotes);
					person.Medical = GetNotes(g.Notes, document.NoteRecords, person.IDIR, Database.IdType.MedicalNotes);

					// Save CHANGE DATE
					//
					if (g.ChangeDate != null) {
						DateTime dt = g.ChangeDate.ChangeDate;
						if (dt != DateTime.MinValue) {
							// Updated is the change date as a yyyymmdd integer and UpdatedTime its
							// 24-hour time; DateTime.MinValue marks a missing date and leaves both
							// unset.
							person.Updated = dt.Year * 10000 + dt.Month * 100 + dt.Day;
							person.UpdatedTime = dt.ToString("HH:mm:ss");
						}
					}

					// The family pass later reads people back with GetPerson by IDIR, so every
					// individual must be stored before families start.
					person = db.AddPerson(person);

					individuals++;
					form1.SetLabelAction(string.Format("Converting: {0} individuals, {1} media items", individuals, okPictures + okDocuments + okAudio));

				}
				updateProgress(100);
				// Snapshot of media counts after the individual pass, so the family and source
				// labels show only media added since.
				mediaItems = okPictures + okDocuments + okAudio;

				form1.SetLabelAction("Converting families");
				for (int index = 0; index < document.FamilyRecords.Count; index++) {
					GedcomFamilyRecord r = (GedcomFamilyRecord)document.FamilyRecords[index];

					cancelled = updateProgress(index * 100 / document.FamilyRecords.Count);
					if (cancelled)
						break;

					Couple couple = new Couple();
					couple._ID = r.Id;
					couple.IDMR = tagDictionary[couple._ID];
					// nextIDMR ends one past the largest IDMR converted, or past the largest seen
					// so far if the pass is cancelled.
					if (couple.IDMR + 1 > nextIDMR)
						nextIDMR = couple.IDMR + 1;

					// Set OFFICIALs for first husband and first wife
					//

					GedcomRecordList husbands = r.ChildRecords.GetLinesByTag(GedcomTag.HUSB);
					GedcomRecordList wives = r.ChildRecords.GetLinesByTag(GedcomTag.WIFE);

					// If only one spouse, save as husband (and first wife will be null)
					GedcomRecord gedcomRecordHusband = null;
					GedcomRecord gedcomRecordWife = null;
					// Spouse choice: two or more HUSB lines fill both slots from the first two;
					// otherwise the first HUSB is husband and the first WIFE is wife; with no HUSB
					// and two or more WIFE lines the first two WIFE lines fill both slots; a lone
					// WIFE fills only the wife slot.
					if (husbands.Count > 0) {
						gedcomRecordHusband = husbands[0];
					}
					if (husbands.Count > 1) {
						gedcomRecordWife = husbands[1];
					}
					else if (wives.Count == 1 || (wives.Count > 1 && husbands.Count == 1)) {
						gedcomRecordWife = wives[0];
					}
					else if (wives.Count > 1) {
						gedcomRecordHusband = wives[0];
						gedcomRecordWife = wives[1];
					}

					// Names and birth sort dates come from the stored person, which is why
					// individuals are converted first. A _PREF of Y on one spouse's line makes
					// this family the other spouse's IDMRPref.
					if (gedcomRecordHusband != null && tagDictionary.ContainsKey(gedcomRecordHusband.XRefId)) {
						couple.IDIRHusb = tagDictionary[gedcomRecordHusband.XRefId];
						Person husband = db.GetPerson(couple.IDIRHusb);
						couple.HusbGivenName = husband.GivenName;
						couple.HusbSurname = husband.Surname;
						couple.HusbBirthSD = husband.BirthSD;
						GedcomRecord pref = gedcomRecordHusband.ChildRecords.GetLineByTag("_PREF");
						if (pref != null && pref.Data == "Y" && gedcomRecordWife != null && tagDictionary.ContainsKey(gedcomRecordWife.XRefId)) {
							Person wife = db.GetPerson(tagDictionary[gedcomRecordWife.XRefId]);
							if (wife != null) {
								wife.IDMRPref = couple.IDMR;
								db.Update(wife);
							}
						}
					}
					if (gedcomRecordWife != null && tagDictionary.ContainsKey(gedcomRecordWife.XRefId)) {
						couple.IDIRWife = tagDictionary[gedcomRecordWife.XRefId];
						Person wife = db.GetPerson(couple.IDIRWife);
						couple.WifeGivenName = wife.GivenName;
						couple.WifeSurname = wife.Surname;
						couple.WifeBirthSD = wife.BirthSD;
						GedcomRecord pref = gedcomRecordWife.ChildRecords.GetLineByTag("_PREF");
						if (pref != null && pref.Data == "Y" && couple.IDIRHusb != 0) {
							Person husb = db.GetPerson(couple.IDIRHusb);
							if (husb != null) {
								husb.IDMRPref = couple.IDMR;
								db.Update(husb);
							}
						}
					}

					// _STAT text is turned into an IDMS through the database's marriage status
					// lookup.
					GedcomRecord stat = r.ChildRecords.GetLineByTag("_STAT");
					if (stat != null && !string.IsNullOrEmpty(stat.Data))
						couple.IDMS = db.GetMarriageStatusId(stat.Data);

					// Save NOTE
					couple.Notes = GetNotes(r.Notes, document.NoteRecords, couple.IDMR, Database.IdType.MarriageNote);

					// Save MULTIMEDIA
					GetMedia(r.Multimedia, couple.IDMR, Database.MediaIdType.Marriage, null);

					// Set CIVIL MARRIAGE record
					//
					List< GedcomEventStructure> events = r.Events;
					// MARR events fill the couple's place, address, date, sources, media and
					// notes; with several, the last one's fields win, and each one's notes go
					// before the text gathered so far. Any other family event becomes its own
					// event row.
					foreach (GedcomEventStructure e in events) {
						if (e.FamilyEventType == FamilyEventType.Marriage) {
							couple.IDLRMar = GetLocation(e.Place);
							couple.IDAR = GetAddress(e);
							GetDate(e.Date);
							couple.MarD = stringDate;
							couple.MarSD = intDate;
							GedcomRecordList marriageSources = e.ChildRecords.GetLinesByTag(GedcomTag.SOUR);
							AddDetailSources(marriageSources, couple.IDMR, Database.IdType.Marriage);
							GetMedia(e.Multimedia, couple.IDMR, Database.MediaIdType.Marriage, null);
							if (e.Notes.Count > 0) {
								string noteString = GetNotes(e.Notes, document.NoteRecords, couple.IDMR, Database.IdType.MarriageNote);
								if (!string.IsNullOrEmpty(couple.Notes))
									noteString += "\n" + couple.Notes;
								couple.Notes = noteString;
							}
						}
						else {
							GetFamilyEvent(e, Database.IdType.MarriageEvent, couple.IDMR);
						}
					}

					// Set SEALING record
					GedcomRecord slgs = r.ChildRecords.GetLineByTag("SLGS");
					if (slgs != null) {
						GedcomRecord date = slgs.ChildRecords.GetLineByTag("DATE");
						if (date != null) {
							GetDate(date.Data);
							couple.SealD = stringDate;
							couple.SealSD = intDate;
						}
						GedcomRecord temp = slgs.ChildRecords.GetLineByTag("TEMP");
						if (temp != null && templeDictionary.ContainsKey(GetTempleName(temp.Data))) {
							couple.IDTRSeal = templeDictionary[GetTempleName(temp.Data)].IDTR;
						}
						else {
							// No valid IDTR was found
							couple.IDTRSeal = 1;
						}
					}

					// Save CHANGE DATE
					if (r.ChangeDate != null) {
						DateTime fdt = r.ChangeDate.ChangeDate;
						if (fdt != DateTime.MinValue) {
							couple.Updated = fdt.Year * 10000 + fdt.Month * 100 + fdt.Day;
							couple.UpdatedTime = fdt.ToString("HH:mm:ss");
						}
					}

					// Save FAMILY RECORD to tblMR
					db.Insert(couple);

					families++;

					// Subtracting mediaItems shows only media added during the family pass.
					form1.SetLabelAction(string.Format("Converting: {0} families, {1} media items",  families, okPictures + okDocuments + okAudio - mediaItems));

					// Set PARENT/CHILD ASSOCIATIONS
					//
					var chilRecords = r.ChildRecords.GetLinesByTag(GedcomTag.CHIL);
					// Each listed child that was converted gets IDMRParents set to this family, so
					// a child in several families ends with the last one, plus a link row with
					// status and both relationship ids defaulting to 1 and OrderX equal to its
					// position from 0.
					for (int childIndex = 0; childIndex < r.Children.Count; childIndex++) {
						string xrefId_Child = r.Children[childIndex];
						if (tagDictionary.ContainsKey(xrefId_Child)) {
							Person child = db.GetPerson(tagDictionary[xrefId_Child]);
							child.IDMRParents = couple.IDMR;
							db.Update(child);

							Child childLink = new Child();
							childLink.IDIR = child.IDIR;
							childLink.IDMR = couple.IDMR;
							childLink.IDCS = 1;
							childLink.IDCPDad = 1;
							childLink.IDCPMom = 1;
							childLink.OrderX = childIndex;
							// Check for preferred child
							GedcomRecord pref = chilRecords[childIndex].ChildRecords.GetLineByTag("_PREF");
							if (pref != null && pref.Data == "Y")
								childLink.PrefChild = 1;

							// The child's GEDCOM record is fetched by xref tag because SLGC and
							// FAMC sit on the individual, not on the family.
							GedcomIndividualRecord gedcomIndividual = (GedcomIndividualRecord)document.IndividualRecords[child._ID];
							GedcomRecord slgc = gedcomIndividual.ChildRecords.GetLineByTag("SLGC");
							if (slgc != null) {
								GedcomRecord date = slgc.ChildRecords.GetLineByTag("DATE");
								if (date != null) {
									GetDate(date.Data);
									childLink.ParSealD = stringDate;
									childLink.ParSealSD = intDate;
								}
								GedcomRecord temp = slgc.ChildRecords.GetLineByTag("TEMP");
								if (temp != null && templeDictionary.ContainsKey(GetTempleName(temp.Data))) {
									childLink.IDTRParSeal = templeDictionary[GetTempleName(temp.Data)].IDTR;
								}
							}
							// Only the individual's first FAMC line is read; its PEDI or _PEDI
							// text sets the relationship ids. "Foster mother" sets only IDCPMom to
							// the Foster id, and "birth" sets both to the Biological id.
							GedcomRecord famc = gedcomIndividual.ChildRecords.GetLineByTag("FAMC");
							if (famc != null) {
								foreach (GedcomRecord pedi in famc.ChildRecords) {
									if (pedi.Tag == "PEDI" || pedi.Tag == "_PEDI") {
										if (!string.IsNullOrEmpty(pedi.Data)) {
											string data = pedi.Data.ToLower();
											// Child relations can be "father" "mother" or both
											bool father = false;
											bool mother = false;
											// Text naming neither parent applies to both; "father"
											// is tested first, so "father and mother" changes only
											// the father's id.
											if (data.Contains("father")) {
												father = true;
											}
											else if (data.Contains("mother")) {
												mother = true;
											}
											else {
												father = true;
												mother = true;
											}
											// Child relations can also be "Adopted" "Biological" "Foster" "Sealing" "Step" "De Facto" "Illegitimate" or none
											int idcp = 0;
											if (data.Contains("adopted")) {
												idcp = db.GetCPRelationshipId("Adopted");
											}
											else if (data.Contains("birt")) {
												idcp = db.GetCPRelationshipId("Biological");
											}
											else if (data.Contains("foster")) {
												idcp = db.GetCPRelationshipId("Foster");
											}
											else if (data.Contains("sealing")) {
												idcp = db.GetCPRelationshipId("Sealing");
												father = true;
												mother = true;
											}
											else if (data.Contains("step")) {
												idcp = db.GetCPRelationshipId("Step");
											}
											else if (data.Contains("de facto")) {
												idcp = db.GetCPRelationshipId("De Facto");
											}
											else if (data.Contains("illegitimate")) {
												idcp = db.GetCPRelationshipId("Illegitimate");
												father = true;
												mother = true;
											}
											// A lookup result of 1 or less is ignored and the
											// default of 1 stays.
											if (idcp > 1) {
												if (father) {
													childLink.IDCPDad = idcp;
												}
												if (mother) {
													childLink.IDCPMom = idcp;
												}
											}
										}
									}
								}
							}
							db.Insert(childLink);
						}
					}
				}
				updateProgress(100);

				var defaultCouple = db.GetDefaultMarriage();
				defaultCouple.IDTRSeal = nextIDMR;
				db.Update(defaultCouple);

				// Ensure that every person who is in a marriage has an IDMRPref value
				foreach (var person in db.GetPersons()) {
					var couples = db.GetMarriagesByDate(person);
					if (couples.Count > 0) {
						if (person.IDMRPref == 0) {
							person.IDMRPref = couples[0].IDMR;
							db.Update(person);
						}
						for (int j = 0; j < couples.Count; j++) {
							var c = couples[j];
							if (c.IDIRHusb == person.IDIR) {
								c.HusbPrefMar = (byte)(c.IDMR == person.IDMRPref ? 1 : 0);
								c.HusbOrder = j;
							}
							else if (c.IDIRWife == person.IDIR) {
								c.WifePrefMar = (byte)(c.IDMR == person.IDMRPref ? 1 : 0);
								c.WifeOrder = j;
							}
							db.Update(c);
						}
					}
				}

				mediaItems = okPictures + okDocuments + okAudio;

				// Source records are converted last; their IDSRs are computed rather than looked
				// up, so citations written earlier already point at the right rows.
				AddMasterSources(document.SourceRecords, document.RepositoryRecords, updateProgress);

				int idirRoot = 0;
				GedcomRecord rootRecord = header.ChildRecords.GetLineByTag("_ROOT");
				if (rootRecord != null && !string.IsNullOrEmpty(rootRecord.XRefId)) {
					// Valid _ROOT in GEDCOM header
					idirRoot = GetId(rootRecord.XRefId);
				}
				else {
					// Otherwise use the first individual
					idirRoot = initialIDIR;
				}
				var treeRoot = db.GetPerson(idirRoot);
				if (treeRoot != null && treeRoot.IDIR != 0) {
					int idmrHead = treeRoot.IDMRPref;
					// A root person with no preferred marriage gets an empty couple with the next
					// IDMR, as husband when Gender is 0 and as wife otherwise, so IDMRHead names a
					// couple row.
					if (idmrHead == 0) {
						var c = new Couple();
						idmrHead = nextIDMR;
						c.IDMR = nextIDMR++;
						if (treeRoot.Gender == 0) {
							c.IDIRHusb = treeRoot.IDIR;
							c.HusbGivenName = treeRoot.GivenName;
							c.HusbSurname = treeRoot.Surname;
							c.HusbBirthSD = treeRoot.BirthSD;
						}
						else {
							c.IDIRWife = treeRoot.IDIR;
							c.WifeGivenName = treeRoot.GivenName;
							c.WifeSurname = treeRoot.Surname;
							c.WifeBirthSD = treeRoot.BirthSD;
						}
						db.Insert(c);

					}
					db.SetSetting("IDMRHead", idmrHead.ToString());
				}

				// Triggers are created after all rows are written, so the conversion's own inserts
				// and updates add nothing to UpdateLog.
				SetTrigger("tblAR", "IDAR");
				SetTrigger("tblBR", "IDBR");
				SetTrigger("tblCR", "IDCR");
				SetTrigger("tblCP", "IDCP");
				SetTrigger("tblER", "IDER");
				SetTrigger("tblHB", "IDHB");
				SetTrigger("tblHL", "IDHL");
				SetTrigger("tblHR", "Item");
				SetTrigger("tblIR", "IDIR");
				SetTrigger("tblLR", "IDLR");
				SetTrigger("tblMR", "IDMR");
				SetTrigger("tblNR", "IDNR");
				SetTrigger("tblNX", "IDNX");
				SetTrigger("tblSR", "IDSR");
				SetTrigger("tblSX", "IDSX");
				SetTrigger("tblTD", "IDTD");

				db.Execute("COMMIT TRANSACTION");
			}
			catch (SQLite.SQLiteException ex) {
				throw new Exception(string.Format("SQLite error: {0}: {1}", ex.Result, ex.ToString()));
			}
			finally {
				if (db != null)
					db.Dispose();
			}

			// Create return string with conversion stats
			// 
			StringBuilder sb = new StringBuilder();
			sb.Append(string.Format("{0} errors, {1} individuals, {2} families", errors, individuals, families));
			// Media counts are listed only for kinds the settings allow copying.
			if (form1.settings.CopyPictures)
				sb.Append(string.Format(", {0} pictures", okPictures));
			if (form1.settings.CopyDocuments)
				sb.Append(string.Format(", {0} documents", okDocuments));
			if (form1.settings.CopyAudio)
				sb.Append(string.Format(", {0} sound files", okAudio));
			if (form1.settings.CopyVideo)
				sb.Append(string.Format(", {0} video files", okVideo));

			return sb.ToString();
		}

		/// <summary>
		/// Adds insert, update and delete triggers to a table, each appending an UpdateLog row with
		/// the table name, operation code 0, 1 or 2, the key column (new value on insert and
		/// update, old on delete) and the current time.
		/// </summary>
		static void SetTrigger(string tableName, string keyName) {
			try {
				db.Execute(string.Format("CREATE TRIGGER insert_{0} AFTER INSERT ON {0}\nBEGIN\nINSERT INTO UpdateLog(TableName, Operation, KeyValue, DateTime) VALUES('{0}', 0, new.{1}, datetime('now'));\nEND;", tableName, keyName));
				db.Execute(string.Format("CREATE TRIGGER update_{0} AFTER UPDATE ON {0}\nBEGIN\nINSERT INTO UpdateLog(TableName, Operation, KeyValue, DateTime) VALUES('{0}', 1, new.{1}, datetime('now'));\nEND;", tableName, keyName));
				db.Execute(string.Format("CREATE TRIGGER delete_{0} AFTER DELETE ON {0}\nBEGIN\nINSERT INTO UpdateLog(TableName, Operation, KeyValue, DateTime) VALUES('{0}', 2, old.{1}, datetime('now'));\nEND;", tableName, keyName));
			}
			catch (Exception) {
				//swallow error if trigger already exists
			}
		}

		/// <summary>
		/// Fills the person's date, sort date, place and address for one vital event, then attaches
		/// its media, sources and notes under the matching type. GetDate runs before the switch, so
		/// each case reads the stringDate and intDate it left.
		/// </summary>
		static void SetVitalEventData(GedcomEventStructure vitalEvent, Person person) {
			string date = vitalEvent.Date;
			int idlr = GetLocation(vitalEvent.Place);
			int idar = GetAddress(vitalEvent);
			GetDate(date);
			switch (vitalEvent.IndividualEventType) {
				case IndividualEventType.Birth:
					person.BirthD = stringDate;
					person.BirthSD = intDate;
					person.IDLRBirth = idlr;
					person.IDARBirth = idar;
					GetMedia(vitalEvent.Multimedia, person.IDIR, Database.MediaIdType.Birth, null);
					if (vitalEvent.Notes.Count > 0)
						person.BirthNote = vitalEvent.Notes[0].Text;
					GedcomRecordList birthSources = vitalEvent.ChildRecords.GetLinesByTag(GedcomTag.SOUR);
					AddDetailSources(birthSources, person.IDIR, Database.IdType.Birth);
					// The final BirthNote is the joined text of all the event's notes from
					// GetNotes, which also stores each note's sources under Birth.
					person.BirthNote = GetNotes(vitalEvent.Notes, document.NoteRecords, person.IDIR, Database.IdType.Birth);
					break;
				case IndividualEventType.Baptism:
					person.ChrisD = stringDate;
					person.ChrisSD = intDate;
					person.IDLRChris = idlr;
					person.IDARChris = idar;
					GetMedia(vitalEvent.Multimedia, person.IDIR, Database.MediaIdType.Baptism, null);
					if (vitalEvent.Notes.Count > 0)
						person.ChrisNote = vitalEvent.Notes[0].Text;
					var baptismSources = vitalEvent.ChildRecords.GetLinesByTag(GedcomTag.SOUR);
					AddDetailSources(baptismSources, person.IDIR, Database.IdType.Baptism);
					person.ChrisNote = GetNotes(vitalEvent.Notes, document.NoteRecords, person.IDIR, Database.IdType.Baptism);
					break;
				case IndividualEventType.Death:
					person.DeathD = stringDate;
					person.DeathSD = intDate;
					person.IDLRDeath = idlr;
					person.IDARDeath = idar;
					person.DeathCause = vitalEvent.Cause;
					person.Living = 1;
					GetMedia(vitalEvent.Multimedia, person.IDIR, Database.MediaIdType.Death, null);
					if (vitalEvent.Notes.Count > 0)
						person.DeathNote = vitalEvent.Notes[0].Text;
					// A CAUS child replaces the cause taken from vitalEvent.Cause, and its own
					// sources are stored under DeathCause.
					var causRecord = vitalEvent.ChildRecords.GetLineByTag("CAUS");
					if (causRecord != null) {
							person.DeathCause = causRecord.Data;
							var deathCauseSources = causRecord.ChildRecords.GetLinesByTag(GedcomTag.SOUR);
							AddDetailSources(deathCauseSources, person.IDIR, Database.IdType.DeathCause);
					}
					var deathSources = vitalEvent.ChildRecords.GetLinesByTag(GedcomTag.SOUR);
					AddDetailSources(deathSources, person.IDIR, Database.IdType.Death);
					person.DeathNote = GetNotes(vitalEvent.Notes, document.NoteRecords, person.IDIR, Database.IdType.Death);
					break;
				case IndividualEventType.Burial:
					person.BuriedD = stringDate;
					person.BuriedSD = intDate;
					person.IDLRBuried = idlr;
					person.IDARBuried = idar;
					GetMedia(vitalEvent.Multimedia, person.IDIR, Database.MediaIdType.Burial, null);
					if (vitalEvent.Notes.Count > 0)
						person.BuriedNote = vitalEvent.Notes[0].Text;
					var burialSources = vitalEvent.ChildRecords.GetLinesByTag(GedcomTag.SOUR);
					AddDetailSources(burialSources, person.IDIR, Database.IdType.Burial);
					person.BuriedNote = GetNotes(vitalEvent.Notes, document.NoteRecords, person.IDIR, Database.IdType.Burial);
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Stores each non-vital event or attribute of a person as an event row keyed by id and
		/// idType, creating its event type on first use, then attaches media and sources to the new
		/// event id.
		/// </summary>
		static void GetEventsAndAttributes(List<GedcomEventStructure> events, Database.IdType idType, int id) {
			foreach (var e in events) {

				if (e.IndividualEventType == Gedcom.Common.IndividualEventType.Birth
						|| e.IndividualEventType == Gedcom.Common.IndividualEventType.Baptism
							|| e.IndividualEventType == Gedcom.Common.IndividualEventType.Death
								|| e.IndividualEventType == Gedcom.Common.IndividualEventType.Burial) {
					// No need to store these
					continue;
				}

				// The type name is the attribute type; if that is Unknown, the event type; if that
				// is Other or Unknown, the free-text TypeDetail.
				string eventType = e.IndividualAttributeType.ToString();
				if (eventType.ToLower() == "unknown")
					eventType = e.IndividualEventType.ToString();
				if (eventType.ToLower() == "other" || eventType.ToLower() == "unknown")
					eventType = e.TypeDetail;

				// New types are inserted with date, description and place display on, and cached
				// so later events reuse them.
				if (!eventTypeDictionary.ContainsKey(eventType.ToLower())) {
					var tmpType = new EvtType();
					tmpType.EventType = eventType;
					tmpType.ShowDate = 1;
					tmpType.ShowDescription = 1;
					tmpType.ShowPlace = 1;
					tmpType.IDET = db.Insert(tmpType);
					eventTypeDictionary[eventType.ToLower()] = tmpType;
				}

				var evt = new Event();
				evt.IDET = eventTypeDictionary[eventType.ToLower()].IDET;
				evt.IDIR = id;
				evt.IDType = (int)idType;
				GetDate(e.Date);
				evt.EventD = stringDate;
				evt.EventSD = intDate;
				evt.IDLREvent = GetLocation(e.Place);
				evt.IDAR = GetAddress(e);
				// Description takes the event's own value and Desc the first note's text, each
				// empty when missing.
				evt.Description = e.Data ?? "";
				if (e.Notes.Count > 0) {
					evt.Desc = e.Notes[0].Text;
				}
				else {
					evt.Desc = "";
				}

				// Media and sources are attached after the insert because they are keyed on the
				// new event id.
				int eventId = db.Insert(evt);

				GetMedia(e.Multimedia, eventId, Database.MediaIdType.Event, null);

				var records = e.ChildRecords.GetLinesByTag(GedcomTag.SOUR);
				AddDetailSources(records, eventId, Database.IdType.IndividualEvent);

			}
		}

		/// <summary>
		/// Stores one non-marriage family event like GetEventsAndAttributes does: the row's IDIR
		/// holds the family IDMR, IDType is Marriage, and its sources go under MarriageEvent.
		/// </summary>
		static void GetFamilyEvent(GedcomEventStructure eventStructure, Database.IdType idType, int id) {
			string eventType = eventStructure.FamilyEventType.ToString();
			if (eventType.ToLower() == "other" || eventType.ToLower() == "unknown")
				eventType = eventStructure.TypeDetail;

			if (!eventTypeDictionary.ContainsKey(eventType.ToLower())) {
				var tmpType = new EvtType();
				tmpType.EventType = eventType;
				tmpType.ShowDate = 1;
				tmpType.ShowDescription = 1;
				tmpType.ShowPlace = 1;
				tmpType.IDET = db.Insert(tmpType);
				eventTypeDictionary[eventType.ToLower()] = tmpType;
			}

			var evt = new Event();
			evt.IDET = eventTypeDictionary[eventType.ToLower()].IDET;
			evt.IDIR = id;
			evt.IDType = (int)Database.IdType.Marriage;
			GetDate(eventStructure.Date);
			evt.EventD = stringDate;
			evt.EventSD = intDate;
			evt.IDLREvent = GetLocation(eventStructure.Place);
			evt.IDAR = GetAddress(eventStructure);
			evt.Description = eventStructure.Data ?? "";
			if (eventStructure.Notes.Count > 0) {
				evt.Desc = eventStructure.Notes[0].Text;
			}
			else {
				evt.Desc = "";
			}

			int eventId = db.Insert(evt);

			GetMedia(eventStructure.Multimedia, eventId, Database.MediaIdType.Event, null);

			var records = eventStructure.ChildRecords.GetLinesByTag(GedcomTag.SOUR);
			AddDetailSources(records, eventId, Database.IdType.MarriageEvent);
		}

		/// <summary>
		/// Returns the IDLR for a place, reusing the first tblLR row with exactly the same text or
		/// inserting one with coordinates "0"; a null place gives 0.
		/// </summary>
		static int GetLocation(GedcomPlaceStructure placeStructure) {
			int idlr = 0;
			if (placeStructure != null) {
				string location = placeStructure.Place;
				LocationInfo locationInfo = db.Query<LocationInfo>("SELECT * FROM tblLR WHERE Location = ? LIMIT 1", location).FirstOrDefault();
				if (locationInfo == null) {
					locationInfo = new LocationInfo();
					locationInfo.Location = location;
					locationInfo.Latitude = "0";
					locationInfo.Longitude = "0";
					idlr = db.Insert(locationInfo);
				}
				else {
					idlr = locationInfo.IDLR;
				}
			}
			return idlr;
		}

		/// <summary>
		/// Returns an IDAR for the address of an individual, event or repository, or 0 when it has
		/// none. Addresses are shared by name, so two records with the same name text point at one
		/// row.
		/// </summary>
		static int GetAddress(GedcomRecord parentRecord) {
			GedcomAddressStructure addressStructure = null;
			if (parentRecord is GedcomIndividualRecord) {
				addressStructure = ((GedcomIndividualRecord)parentRecord).Address;
			}
			else if (parentRecord is GedcomEventStructure) {
				addressStructure = ((GedcomEventStructure)parentRecord).Address;
			}
			else if (parentRecord is GedcomRepositoryRecord) {
				addressStructure = ((GedcomRepositoryRecord)parentRecord).Address;
			}
			int idar = 0;
			if (addressStructure != null) {
				string name;
				// The name is the _NAME child when present, else the whole address text.
				GedcomRecord nameRecord = addressStructure.ChildRecords.GetLineByTag("_NAME");
				if (nameRecord != null) {
					name = nameRecord.Data;

				}
				else {
					name = addressStructure.Address;
				}

				// Check for an existing address with the same name
				Address tmpAddress = db.Query<Address>("SELECT * FROM tblAR WHERE AddrName = ? LIMIT 1", name).FirstOrDefault();
				if (tmpAddress == null) {
					tmpAddress = new Address();
					// A new address takes nextIDAR, which starts past the repository IDARs; the id
					// returned by the insert is what the caller gets.
					tmpAddress.IDAR = nextIDAR++;
					tmpAddress.Kind = 1;  // Used for both Personal and Repository
					tmpAddress.AddrName = name;
					SetAddress(tmpAddress, addressStructure, parentRecord);
					idar = db.Insert(tmpAddress);
				}
				else {
					idar = tmpAddress.IDAR;
				}
			}
			return idar;
		}

		/// <summary>
		/// Copies address parts, coordinates, first note, up to two phones, email and home page
		/// into address. Phones, email and web come from parentRecord, not from the address
		/// structure.
		/// </summary>
		static void SetAddress(Address address, GedcomAddressStructure addressStructure, GedcomRecord parentRecord) {
			address.Address1 = addressStructure.AddressLine1;
			address.Address2 = addressStructure.AddressLine2;
			address.City = addressStructure.City;
			address.State = addressStructure.State;
			address.Country = addressStructure.Country;
			address.ZipCode = addressStructure.PostCode;
			GedcomRecord map = addressStructure.ChildRecords.GetLineByTag("MAP");
			if (map != null) {
				GedcomRecord latitude = map.ChildRecords.GetLineByTag("LATI");
				// A coordinate is a hemisphere letter then a number: "N51.5" parses 51.5 and keeps
				// the converted value positive, while any letter other than N (or E for longitude)
				// negates the Util.ConvertLatLong result.
				string north = latitude.Data.Substring(0, 1).ToUpper();
				double dec = 0;
				double.TryParse(latitude.Data.Substring(1), NumberStyles.Any, CultureInfo.InvariantCulture, out dec);
				address.Latitude = (Util.ConvertLatLong(dec, false) * (north == "N" ? 1 : -1)).ToString();
				GedcomRecord longitude = map.ChildRecords.GetLineByTag("LONG");
				string east = longitude.Data.Substring(0, 1).ToUpper();
				double.TryParse(longitude.Data.Substring(1), NumberStyles.Any, CultureInfo.InvariantCulture, out dec);
				address.Longitude = (Util.ConvertLatLong(dec, false) * (east == "E" ? 1 : -1)).ToString();
			}
			else {
				address.Latitude = "";
				address.Longitude = "";
			}
			if (addressStructure.Notes.Count > 0)
				address.AddrNotes = addressStructure.Notes[0].Text;
			// Only the first two PHON lines are kept.
			GedcomRecordList phoneRecords = parentRecord.ChildRecords.GetLinesByTag(GedcomTag.PHON);
			if (phoneRecords != null) {
				for (int p = 0; p < phoneRecords.Count; p++) {
					GedcomRecord phone = phoneRecords[p];
					if (p == 0) {
						address.Phone1 = phone.Data;
					}
					else if (p == 1) {
						address.Phone2 = phone.Data;
					}
					else {
						break;
					}
				}
			}
			// _EMAIL is read after EMAIL and _URL after WWW, so the underscore tag wins when both
			// exist.
			var email = parentRecord.ChildRecords.GetLineByTag("EMAIL");
			if (email != null) {
				address.Email = email.Data.Replace("@@", "@");
			}
			email = parentRecord.ChildRecords.GetLineByTag("_EMAIL");
			if (email != null) {
				address.Email = email.Data.Replace("@@", "@");
			}
			var web = parentRecord.ChildRecords.GetLineByTag("WWW");
			if (web != null) {
				address.HomePage = web.Data;
			}
			web = parentRecord.ChildRecords.GetLineByTag("_URL");
			if (web != null) {
				address.HomePage = web.Data;
			}
		}

		/// <summary>
		/// Sets stringDate and intDate for a GEDCOM date text. A valid date is encoded as a code
		/// character, "0", the first ddmmyyyy and the second ddmmyyyy or eight zeros: "ABT 12 MAR
		/// 1850" becomes "101203185000000000" with intDate 18500312, given a current culture that
		/// knows MAR.
		/// </summary>
		static void GetDate(string date) {

			if (string.IsNullOrEmpty(date)) {
				stringDate = "";
				intDate = -99999999;
				return;
			}

			string displayString = ValidateDate(date);
			if (displayString == null) {
				// Return the date unconverted
				if (date1Parsed == null) {
					// Text that does not parse at all is kept behind a colon: "xyz" gives ":xyz".
					stringDate = ":" + date;
					intDate = -99999999;
				}
				else {
					// If the first date parsed but a later part failed, it is still encoded for
					// sorting and the original text follows a backslash: "12 MAR 1850 TO xyz"
					// gives ":001203185000000000\12 MAR 1850 TO xyz" with intDate 18500312.
					stringDate = string.Format(":00{0}00000000\\{1}", date1Parsed, date);
					intDate = GetDateSD(date1Parsed);
				}
				return;
			}
			// The three special words map to single-letter codes with no sort value.
			if (displayString.ToLower().Equals("unknown")) {
				stringDate = "?";
				intDate = -99999999;
				return;
			}
			if (displayString.ToLower().Equals("see notes")) {
				stringDate = "o";
				intDate = -99999999;
				return;
			}
			if (displayString.ToLower().Equals("pre-1970")) {
				stringDate = "p";
				intDate = -99999999;
				return;
			}

			var sb = new StringBuilder();
			// The code character is picked in this order: a known prefix, then a leading '<', a
			// trailing " ?", " or ", " to ", " q ". So "FROM 1850 TO 1860" gets F rather than M,
			// giving "F0" + "00001850" + "00001860".
			if (datePrefixCodes.ContainsKey(displayPrefix)) {
				sb.Append(datePrefixCodes[displayPrefix]);
			}
			else if (displayString.StartsWith("<")) {
				sb.Append("<");
			}
			else if (displayString.EndsWith(" ?")) {
				sb.Append("?");
			}
			else if (displayString.ToLower().Contains(" or ")) {
				sb.Append("|");
			}
			else if (displayString.ToLower().Contains(" to ")) {
				sb.Append("M");
			}
			else if (displayString.ToLower().Contains(" q ")) {
				sb.Append("b");
			}
			else {
				// Real date
				sb.Append("0");
			}

			sb.Append("0");  // Second character unused and must be 0
			sb.Append(date1Parsed);
			if (date2Parsed == null) {
				sb.Append("00000000");
			}
			else {
				sb.Append(date2Parsed);
			}
			stringDate = sb.ToString();
			// The sort value always comes from the first date only.
			intDate = GetDateSD(date1Parsed);
		}

		/// <summary>
		/// Turns ddmmyyyy into a yyyymmdd integer: "12031850" gives 18500312, and year-only
		/// "00001850" gives 18500000.
		/// </summary>
		static int GetDateSD(String ddmmyyyy) {
			int d = int.Parse(ddmmyyyy.Substring(0, 2));
			int m = int.Parse(ddmmyyyy.Substring(2, 2));
			int y = int.Parse(ddmmyyyy.Substring(4, 4));
			return y * 10000 + m * 100 + d;
		}

		/// <summary>
		/// Splits a date into an optional prefix and one or two date parts, parses them into
		/// date1Parsed and date2Parsed, and returns the prefix plus date text for display, or null
		/// when a part will not parse. The three shared fields are reset first, so an earlier
		/// result never leaks into a new call.
		/// </summary>
		static string ValidateDate(string date) {
			date1Parsed = null;
			date2Parsed = null;
			displayPrefix = "";
			if (date.ToLower().Equals("unknown"))
				return "Unknown";
			if (date.ToLower().Equals("see notes"))
				return "See Notes";
			if (date.ToLower().Equals("pre-1970"))
				return "Pre-1970";

			if (date.Length == 0)
				return date;
			// Only the first word is tested as a prefix; if it is not one, the whole text stays
			// the date.
			string[] dateTokens = date.Split(new char[] { ' ' }, 2);
			string firstToken = "";
			string displayDate = date;
			string firstDateText = date;
			string secondDateText = "";
			if (dateTokens.Length > 1) {
				firstToken = dateTokens[0].ToLower();
				if (datePrefixes.ContainsKey(firstToken)) {
					displayPrefix = datePrefixes[firstToken];
					displayDate = dateTokens[1];
					firstDateText = dateTokens[1];
				}
			}

			// Validate PERIOD
			if (displayPrefix.Equals("Between") && firstDateText.ToLower().Contains(" and ")) {
				int i = firstDateText.ToLower().IndexOf(" and ");
				secondDateText = firstDateText.Substring(i + 5);
				firstDateText = firstDateText.Substring(0, i);
			}
			else if (firstDateText.ToLower().Contains(" to ")) {
				int i = firstDateText.ToLower().IndexOf(" to ");
				secondDateText = firstDateText.Substring(i + 4);
				firstDateText = firstDateText.Substring(0, i);
			}
			else if (displayPrefix.Length == 0 && firstDateText.ToLower().Contains(" or ")) {
				int i = firstDateText.ToLower().IndexOf(" or ");
				secondDateText = firstDateText.Substring(i + 4);
				firstDateText = firstDateText.Substring(0, i);
			}

			// Handle " ?" at end of a string date
			bool isProbable = (firstDateText.EndsWith(" ?"));
			if (isProbable)
				firstDateText = firstDateText.Substring(0, firstDateText.Length - 2);

			// Handle <> around a single date
			bool isCalculated = firstDateText.StartsWith("<") && firstDateText.EndsWith(">");
			if (isCalculated)
				firstDateText = firstDateText.Substring(1, firstDateText.Length - 2);

			// Handle Q
			bool isQ = false;
			// The " q" marker is cut out, and the parsed month must then be 3, 6, 9 or 12 or the
			// date is rejected.
			if (firstDateText.ToLower().Contains(" q ")) {
				isQ = true;
				int qPos = firstDateText.ToLower().IndexOf(" q ");
				firstDateText = firstDateText.Substring(0, qPos) + firstDateText.Substring(qPos + 2);
			}

			// Validate first date
			date1Parsed = ParseDate(firstDateText);

			// A first part that fails may be a hyphenated year range: "1850-1860" retries with
			// "1850" and takes "1860" as the second date.
			if (date1Parsed == null) {
				if (firstDateText.Contains("-")) {
					// This may be a date range without the "TO" - year only
					int i = firstDateText.IndexOf("-");
					secondDateText = firstDateText.Substring(i + 1);
					firstDateText = firstDateText.Substring(0, i);
					date1Parsed = ParseDate(firstDateText);
				}
				if (date1Parsed == null)
					return null; // return invalid values

			}

			if (isQ) {
				switch (Int32.Parse(date1Parsed.Substring(2, 2))) {
				case 3:
				case 6:
				case 9:
				case 12: break;
				default:
					return null;
				}
			}
			// Validate second date (if there is one)
			if (secondDateText.Length > 0) {
				date2Parsed = ParseDate(secondDateText);
				if (date2Parsed == null)
					return null; // return invalid values

				// A first date missing its year or month borrows them from the second: "12 MAR TO
				// 15 APR 1850" parses "12030000" and "15041850", and the first becomes "12031850".
				if (date1Parsed.Substring(4, 4).Equals("0000"))
					date1Parsed = date1Parsed.Substring(0, 4) + date2Parsed.Substring(4, 4);
				if (date1Parsed.Substring(2, 2).Equals("00"))
					date1Parsed = date1Parsed.Substring(0, 2) + date2Parsed.Substring(2, 2) + date1Parsed.Substring(4, 4);
			}

			// Return calculated values
			StringBuilder sb = new StringBuilder();
			// The display text is the normalised prefix and then the date text after the prefix
			// word, unchanged; GetDate only tests it for markers.
			if (displayPrefix.Length > 0)
				sb.Append(displayPrefix + " ");
			// Append main date
			sb.Append(displayDate);

			return sb.ToString();
		}

		/// <summary>
		/// Returns ddmmyyyy with zeros for missing parts, or null. A four-digit number from 0 to
		/// 2100 is a year ("1850" gives "00001850"), a one- or two-digit number from 1 to 31 a day
		/// ("7" gives "07000000"); other text is tried as day-month-year, month-year, day-month and
		/// month, in that order.
		/// </summary>
		static string ParseDate(string date) {
			int day = 0;
			int month = 0;
			int year = -1;
			if (date.Length == 4) {
				int yearInt;
				if (int.TryParse(date, out yearInt)) {
					if (yearInt >= 0 && yearInt <= 2100) {
						year = yearInt;
					}
				}
			}
			else if (date.Length <= 2) {
				day = 0;
				int.TryParse(date, out day);
				if (day > 0 && day <= 31) {
					year = 0; // Day only
				}
			}

			if (year < 0) {
				DateTime datetime;
				// dd MMM YYYY	
				string format = "d MMM yyyy";
				// With a null provider the current culture supplies the month abbreviations for
				// MMM; AllowWhiteSpaces tolerates extra spaces.
				if (DateTime.TryParseExact(date, format, null, DateTimeStyles.AllowWhiteSpaces, out datetime)) {
					day = datetime.Day;
					month = datetime.Month;
					year = datetime.Year;
				}
				string adjFormat = "";
				// MMM YYYY	
				if (year < 0) {
					// Of these replacements only the first changes "d MMM yyyy", giving "MMM
					// yyyy".
					adjFormat = format.Replace("d ", "");
					adjFormat = adjFormat.Replace("dd, ", "");
					adjFormat = adjFormat.Replace("dd/", "");
					adjFormat = adjFormat.Replace("/dd", "");
					if (DateTime.TryParseExact(date, adjFormat, null, DateTimeStyles.AllowWhiteSpaces, out datetime)) {
						day = 0;
						month = datetime.Month;
						year = datetime.Year;
					}
				}
				// dd MMM
				if (year < 0) {
					// The day-month pattern comes from removing " yyyy", giving "d MMM".
					adjFormat = format.Replace(", yyyy", "");
					adjFormat = adjFormat.Replace(" yyyy", "");
					adjFormat = adjFormat.Replace("/yyyy", "");
					adjFormat = adjFormat.Replace("yyyy/", "");
					if (DateTime.TryParseExact(date, adjFormat, null, DateTimeStyles.AllowWhiteSpaces, out datetime)) {
						day = datetime.Day;
						month = datetime.Month;
						year = 0;
					}
				}
				// MMM
				if (year < 0) {
					// This builds on the day-month pattern, so removing "d " leaves "MMM".
					adjFormat = adjFormat.Replace("d ", "");
					adjFormat = adjFormat.Replace("dd, ", "");
					adjFormat = adjFormat.Replace("dd/", "");
					adjFormat = adjFormat.Replace("/dd", "");
					if (DateTime.TryParseExact(date, adjFormat, null, DateTimeStyles.AllowWhiteSpaces, out datetime)) {
						day = 0;
						month = datetime.Month;
						year = 0;
					}
				}
				if (year < 0)
					return null;
			}
			// Day 12, month 3, year 1850 gives "12031850".
			return string.Format("{0:d2}{1:d2}{2:d4}", day, month, year);

		}

		static int GetId(string idString) {
			if (string.IsNullOrEmpty(idString))
				return -1;
			var match = Regex.Match(idString, @"\d+");
			if (match.Captures.Count > 0)
				return int.Parse(match.Captures[0].Value);
			return -1;
		}

		/// <summary>
		/// Returns the trimmed upper-case text before the first '-', matching templeDictionary's
		/// keys; empty input gives "".
		/// </summary>
		static string GetTempleName(string text) {
			if (string.IsNullOrEmpty(text))
				return "";
			string[] strings = text.Split(new char[] { '-' });
			return strings[0].Trim().ToUpper();
		}

		/// <summary>
		/// Stores each media item of a record as an image row linked to id and idType. A pointer to
		/// a media record is resolved first, and an _ASID match with a valid _AREA adds a cropped
		/// subset image. An exception while handling one item is counted in errors and logged, and
		/// the loop moves on to the next.
		/// </summary>
		static void GetMedia(List<GedcomMultimediaStructure> mediaList, int id, Database.MediaIdType idType, string photoId) {
			for (int mediaIndex = 0; mediaIndex < mediaList.Count; mediaIndex++) {
				try {
					GedcomMultimediaStructure m = mediaList[mediaIndex];

					// Expand multimedia polyfiles if necessary
					string _asid = "";
					Rectangle _area = new Rectangle();
					string _excl = "";
					string _capt = "";
					bool polyfile = false;
					// A non-empty XRefId marks a pointer: its own _ASID is read before m is
					// replaced by the media record it points to.
					if (!string.IsNullOrEmpty(m.XRefId)) {
						GedcomRecord _asidRecord = m.ChildRecords.GetLineByTag("_ASID");
						if (_asidRecord != null) {
							_asid = _asidRecord.Data;
						}
						// Get the master multimedia record by reference
						m = new GedcomMultimediaStructure(document.MultimediaRecords[m.XRefId]);
						if (!string.IsNullOrEmpty(_asid)) {
							// _ASID given overrides _PHOTO but may also refer to an FH GPK
							GedcomRecordList fileRecords = m.ChildRecords.GetLinesByTag(GedcomTag.FILE);
							// The FILE line whose _ASID matches supplies the crop box, exclusion
							// and caption; a malformed box moves on to the next FILE line, and a
							// match ends the search.
							foreach (GedcomRecord fr in fileRecords) {
								var asidRecord = fr.ChildRecords.GetLineByTag("_ASID");
								if (asidRecord != null && asidRecord.Data == _asid) {
									GedcomRecord areaRecord = fr.ChildRecords.GetLineByTag("_AREA");
									if (areaRecord != null) {
										string s = areaRecord.Data;
										if (s.StartsWith("{")) {
											s = s.Substring(1);
										}
										if (s.EndsWith("}")) {
											s = s.Substring(0, s.Length - 1);
										}
										string[] parts = s.Split(new char[] { ',' });
										if (parts.Length != 4) {
											// Not a valid box, skip it
											continue;
										}
										try {
											int top = int.Parse(parts[0].Trim());
											int left = int.Parse(parts[1].Trim());
											int bottom = int.Parse(parts[2].Trim());
											int right = int.Parse(parts[3].Trim());
											// _AREA gives top, left, bottom, right with inclusive
											// edges: "{10,20,110,220}" makes a rectangle at x 20,
											// y 10, 201 wide and 101 high.
											_area = new Rectangle(left, top, right - left + 1, bottom - top + 1);
											polyfile = true;
										}
										catch (Exception) {
											continue;
										}
									}
									GedcomRecord exclRecord = fr.ChildRecords.GetLineByTag("_EXCL");
									if (exclRecord != null && !string.IsNullOrEmpty(exclRecord.Data)) {
										_excl = exclRecord.Data;
									}
									GedcomRecord captRecord = fr.ChildRecords.GetLineByTag("_CAPT");
									if (captRecord != null && !string.IsNullOrEmpty(captRecord.Data)) {
										_capt = captRecord.Data;
									}
									break;
								}
							}
						}
					}
					// A missing file reference falls back to a _FILE child; with neither, the item
					// is skipped without counting an error.
					string media = m.FileReference;
					if (string.IsNullOrEmpty(media)) {
						GedcomRecord file = m.ChildRecords.GetLineByTag("_FILE");
						if (file != null) {
							media = file.Data;
						}
					}
					if (string.IsNullOrEmpty(media))
						continue;
					string mediaPath;
					// Relative paths resolve against the GEDCOM file's folder.
					if (!Path.IsPathRooted(media)) {
						mediaPath = Path.Combine(Path.GetDirectoryName(gedFile), media);
					}
					else {
						mediaPath = media;
					}
					mediaPath = mediaPath.Replace("@@", "@");
					// When the format is empty, MM or OLE, the file extension is used instead:
					// "scan.JPG" gives "jpg".
					string format = m.Format.ToLower();
					if (string.IsNullOrEmpty(format) || format == "mm" || format == "ole") {
						format = Path.GetExtension(media).Substring(1).ToLower();
					}
					string title = m.Title;
					Database.MediaType mediaType;
					// The format picks the media type; url becomes Url when the path ends in .url
					// and Folder otherwise, and an unlisted format throws to the outer catch,
					// counting an error.
					if (format == "jpg" || format == "jpeg" || format == "png" || format == "tiff" || format == "tif" || format == "gif" || format == "bmp") {
						mediaType = Database.MediaType.Picture;
					}
					else if (format == "pdf" || format == "txt" || format == "doc" || format == "docx" || format == "xls" || format == "xlsx" || format == "csv" || format == "rtf" || format == "w8bn" || format == "text" || format == "htm" || format == "html") {
						mediaType = Database.MediaType.Document;
					}
					else if (format == "wav" || format == "mp3" || format == "aiff") {
						mediaType = Database.MediaType.Audio;
					}
					else if (format == "m4v" || format == "mp4" || format == "mov" || format == "avi" || format == "3gp") {
						mediaType = Database.MediaType.Video;
					}
					else if (format == "url") {
						mediaType = mediaPath.ToLower().EndsWith(".url") ? Database.MediaType.Url : Database.MediaType.Folder;
					}
					else {
						throw new Exception(string.Format("Unsupported media format: {0}", media));
					}

					GedcomRecord primRecord = m.ChildRecords.GetLineByTag("_PRIM");
					// An item is preferred when its _PRIM is Y or its record id equals the _PHOTO
					// pointer passed in for the person.
					byte picPref = (primRecord != null && primRecord.Data == "Y") ? (byte)1 : (byte)0;
					if (picPref == 0 && m.Id == photoId)
						picPref = 1;
					// Items the settings exclude are skipped before any file is read.
					if (!CheckMediaCopy(mediaType, (byte)idType, picPref))
						continue;

					int imageId = 0;
					try {
						// The full file is stored first; for a cropped subset a second image is
						// stored with SubsetOf set to the first one's id, and the subset's id is
						// the one the row links to.
						imageId = AddMedia(mediaPath, mediaType, 0, _asid, _area);
						if (polyfile) {
							imageId = AddMedia(mediaPath, mediaType, imageId, _asid, _area);
						}
					}
					catch (Exception ex) {
						// A failed AddMedia is counted and logged, but the row below is still
						// written with the imageId reached so far, 0 if the first call failed.
						errors++;
						form1.LogMessage(ex.Message);
					}

					// The row is created with defaults here and filled in by the Update at the end
					// of this block.
					ImageInfo image = db.InsertDefault<ImageInfo>();
					if (mediaType == Database.MediaType.Url) {
						image.ImageId = -1;
						image.PicSoundName = media;
					}
					else {
						image.ImageId = imageId;
						// Preserve only the filename without the path
						int i = media.LastIndexOf('\\');
						if (i < 0)
							i = media.LastIndexOf('/');
						string mediaWithoutPath;
						if (i >= 0) {
							mediaWithoutPath = media.Substring(i + 1);
						}
						else {
							mediaWithoutPath = media;
						}
						if (mediaType == Database.MediaType.Picture) {
							image.PicName = mediaWithoutPath;
						}
						else {
							image.PicSoundName = mediaWithoutPath;
						}
					}
					image.IDIR = id;
					image.IDType = (int)idType;
					image.PicCaption = title;
					image.PicType = (byte)mediaType;
					image._FORM = m.Format;
					// The note child is _NOTE when GEDCOM_SOUR holds the same value tested in the
					// individual pass, NOTE otherwise.
					string noteTag = db.GetSetting("GEDCOM_SOUR") == "FAMILY_HISTORIAN" ? "_NOTE" : "NOTE";
					var noteRecord = m.ChildRecords.GetLineByTag(noteTag);
					if (noteRecord != null) {
						image.PicDesc = noteRecord.Data;
					}
					if (picPref == 1)
						image.PicPref = 1;
					var dateRecord = m.ChildRecords.GetLineByTag("_DATE");
					if (dateRecord != null) {
						image.PicDate = dateRecord.Data;
					}
					var scbkRecord = m.ChildRecords.GetLineByTag("_SCBK");
					if (scbkRecord != null) {
						image._SCBK = scbkRecord.Data;
					}
					var keysRecord = m.ChildRecords.GetLineByTag("_KEYS");
					if (keysRecord != null) {
						image._KEYS = keysRecord.Data;
					}
					if (polyfile) {
						image._ASID = _asid;
						// The box is written back as top, left, bottom, right; "{10,20,110,220}"
						// round-trips because Bottom-1 and Right-1 undo the +1 sizes.
						image._AREA = string.Format("{{{0},{1},{2},{3}}}", _area.Y, _area.X, _area.Bottom - 1, _area.Right - 1);
					}
					if (!string.IsNullOrEmpty(_excl)) {
						image._EXCL = _excl;
					}
					if (!string.IsNullOrEmpty(_capt)) {
						image._CAPT = _capt;
					}
					db.Update(image);
				}
				catch (Exception ex) {
					errors++;
					form1.LogMessage(ex.Message);
					continue;
				}
			}
		}

		/// <summary>
		/// Loads one media file, stores its bytes and a thumbnail as an image record and returns
		/// the image id. Pictures are re-encoded as JPEG within resolution pixels each way with a
		/// 64-pixel thumbnail; other media are stored raw with their system icon as thumbnail. A
		/// key already seen returns its earlier id and writes nothing, so each file is counted
		/// once.
		/// </summary>
		static int AddMedia(string path, Database.MediaType mediaType, int subsetOf, string asid, Rectangle area) {
			int id = 0;
			bool duplicate = false;
			byte[] image = null;
			byte[] thumbnail = null;
			// The subset key adds "|" and the _ASID so a crop does not collide with its full
			// picture.
			string key = path;
			if (subsetOf > 0)
				key += "|" + asid;
			if (mediaDictionary.ContainsKey(key)) {
				id = mediaDictionary[key];
				duplicate = true;
			}
			else {
				if (mediaType == Database.MediaType.Picture) {
					System.Drawing.Image imageToStore;
					System.Drawing.Image imageClip = null;
					try {
						imageToStore = System.Drawing.Image.FromFile(path);

						// Crop the image if necessary
						if (subsetOf > 0 && area.Width > 0) {
							Bitmap clippedImage = new Bitmap(area.Width, area.Height);
							Graphics graphics = Graphics.FromImage(clippedImage);
							Rectangle rect = new Rectangle(0, 0, area.Width, area.Height);
							graphics.DrawImage(imageToStore, rect, area, GraphicsUnit.Pixel);
							graphics.Dispose();
							imageClip = clippedImage;
						}
					}
					catch (FileNotFoundException fex) {
						throw new Exception(string.Format("Picture file not found: {0}", fex.Message));
					}
					catch (Exception ex) {
						throw new Exception(string.Format("Error reading picture file {0}: {1}", path, ex.Message));
					}

					// Sizing with resolution 800: a 1600x1200 picture becomes 800x600; a 1000x2000
					// one first gets 800x1600, which is too tall, so it becomes 400x800. Integer
					// division rounds down.
					int maxWidth = resolution;
					int maxHeight = resolution;
					// ReSharper disable once PossibleLossOfFraction
					int width = maxWidth;
					if (imageToStore.Width <= width)
						width = imageToStore.Width;

					// ReSharper disable once PossibleLossOfFraction
					int height = imageToStore.Height * width / imageToStore.Width;
					if (height > maxHeight) {
						// ReSharper disable once PossibleLossOfFraction
						width = imageToStore.Width * maxHeight / imageToStore.Height;
						height = maxHeight;
					}

					try {
						Image imageResized;
						// Resizing happens only when the target height is below the source's;
						// otherwise the loaded picture is encoded as it is.
						if (height < imageToStore.Height) {
							Bitmap resizedBitmap = new Bitmap(width, height);
							Graphics graphicsResizedBitmap = Graphics.FromImage(resizedBitmap);
							graphicsResizedBitmap.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
							graphicsResizedBitmap.DrawImage(imageToStore, 0, 0, width, height);
							graphicsResizedBitmap.Dispose();
							imageResized = resizedBitmap;
						}
						else {
							imageResized = imageToStore;
						}

						// Every stored picture is JPEG whatever its source format; these bytes
						// come from the full picture, and a crop, if any, feeds only the
						// thumbnail.
						using (MemoryStream ms = new MemoryStream()) {
							imageResized.Save(ms, ImageFormat.Jpeg);
							ms.Seek(0, SeekOrigin.Begin);
							using (BinaryReader br = new BinaryReader(ms)) {
								image = br.ReadBytes((int)ms.Length);
							}
						}
						if (imageResized != imageToStore)
							imageResized.Dispose();

						if (imageClip != null) { //use the cropped image to create the thumbnail
							imageToStore.Dispose();
							imageToStore = imageClip;
						}
						// The larger ratio is used so the shorter side becomes 64: a 1600x1200
						// picture gives ratio 64/1200 and an 85x64 thumbnail.
						const int thumbSize = 64;
						float ratioX = (float)thumbSize / imageToStore.Width;
						float ratioY = (float)thumbSize / imageToStore.Height;
						float ratio = Math.Max(ratioX, ratioY);
						width = (int)(imageToStore.Width * ratio);
						height = (int)(imageToStore.Height * ratio);
						using (Image imageThumbnail = imageToStore.GetThumbnailImage(width, height, null, IntPtr.Zero))
						using (MemoryStream ms = new MemoryStream()) {
							imageThumbnail.Save(ms, ImageFormat.Jpeg);
							ms.Seek(0, SeekOrigin.Begin);
							using (BinaryReader br = new BinaryReader(ms)) {
								thumbnail = br.ReadBytes((int)ms.Length);
							}
						}
					}
					catch (Exception ex) {
						throw new Exception(string.Format("Error reformatting picture {0}: {1}", path, ex.Message));
					}
					finally {
						// After a swap to the crop this disposes the cropped bitmap, the original
						// having been disposed at the swap.
						imageToStore.Dispose();
					}
				}
				else if (mediaType != Database.MediaType.Unknown) {
					try {
						FileInfo fi = new FileInfo(path);
						// Size limits are in millions of bytes: a MaxDocumentSize of 5 rejects
						// documents over 5,000,000 bytes.
						if (mediaType == Database.MediaType.Document && fi.Length > form1.settings.MaxDocumentSize * 1000000) {
							throw new Exception(string.Format("Document file {0} exceeds maximum length", path));
						}
						if (mediaType == Database.MediaType.Audio && fi.Length > form1.settings.MaxAudioSize * 1000000) {
							throw new Exception(string.Format("Audio file {0} exceeds maximum length", path));
						}
						if (mediaType == Database.MediaType.Video && fi.Length > form1.settings.MaxVideoSize * 1000000) {
							throw new Exception(string.Format("Video file {0} exceeds maximum length", path));
						}
						if (mediaType != Database.MediaType.Url)
							image = File.ReadAllBytes(path);
						// Failing to get or convert the system icon only leaves the thumbnail
						// empty.
						try {
							Bitmap sysIcon = Util.GetSystemIcon(path);
							thumbnail = (byte[])TypeDescriptor.GetConverter(sysIcon).ConvertTo(sysIcon, typeof(byte[]));
						}
						catch {
							thumbnail = null;
						}
					}
					catch (FileNotFoundException fex) {
						throw new Exception(string.Format("Media file not found: {0}", fex.Message));
					}
					catch (Exception ex) {
						throw new Exception(string.Format("Error reading media file {0}: {1}", path, ex.Message));
					}
				}

				// Ids come from the per-run counter, not from the insert, and are cached under the
				// key before the record is written.
				id = nextMediaId++;
				mediaDictionary[key] = id;
			}
			// Only a new key writes an image record and raises its type's counter; Url and Folder
			// raise none.
			if (!duplicate) {
				var iRec = new ImageRecord();
				iRec.ImageId = id;
				iRec.Image = image;
				iRec.Thumbnail = thumbnail;
				iRec.SubsetOf = subsetOf;
				db.Insert(iRec);
				if (mediaType == Database.MediaType.Picture) {
					okPictures++;
				}
				else if (mediaType == Database.MediaType.Document) {
					okDocuments++;
				}
				else if (mediaType == Database.MediaType.Audio) {
					okAudio++;
				}
				else if (mediaType == Database.MediaType.Video) {
					okVideo++;
				}
			}
			return id;
		}

		/// <summary>
		/// Writes a detail-source row for each SOUR under a record, linked to id and idType, then
		/// stores the citation's media under the new row's id. A pointer citation refers to a
		/// master source by computed IDSR; an inline one first gets a master source of its own.
		/// </summary>
		static void AddDetailSources(GedcomRecordList sourceList, int id, Database.IdType idType) {
			foreach (GedcomStructure r in sourceList) {
				int srcId;
				if (r is GedcomSourceCitationStructure) {
					var sc = (GedcomSourceCitationStructure)r;
					var src = new DetailSource();
					// This matches the IDSR AddMasterSources gives the same record: "@S12@" gives
					// 100012.
					src.IDSR = GetId(sc.XRefId) + 100000;  // Add 100K to avoid "citation" IDSRs that clash with GedcomSourceRecord ID's. Non-sourced citation will be zero
					src.IDIME = id;
					src.Type = (byte)idType;
					src.SrcDetail = sc.Page;
					// Qualities 1 to 4 are kept; any other value becomes 3.
					if (sc.Quality > 0 && sc.Quality < 5)
						src.SrcSurety = (byte)sc.Quality;
					else
						src.SrcSurety = 3;  // Default
					GedcomRecord dataRecord = sc.ChildRecords.GetLineByTag("DATA");
					if (dataRecord != null) {
						GedcomRecord tRecord = dataRecord.ChildRecords.GetLineByTag("TEXT");
						if (tRecord != null) {
							src.SrcDetText = tRecord.Data;
						}
					}
					// Citation notes are joined with id 0, so GetNotes stores no further sources
					// for them.
					src.SrcDetNote = GetNotes(sc.Notes, document.NoteRecords, 0, Database.IdType.Person);
					srcId = db.Insert(src);
				}
				else {
					// it's an inline source record with no corresponding GedcomSourceRecord
					MasterSource ms = new MasterSource();
					// An inline master takes the lowest free IDSR from 2: with 1, 2, 3 and 5 in
					// use it gets 4, which is then reserved.
					ms.IDSR = 2;
					while (usedIDSRs.Contains(ms.IDSR))  // 1 is always in the list
						ms.IDSR++;
					usedIDSRs.Add(ms.IDSR);
					ms.IDST = 1;  // Default type
					ms.SrcName = r.Data;
					int idsr = db.Insert(ms);
					var src = new DetailSource();
					src.IDSR = idsr;
					src.IDIME = id;
					src.Type = (byte)idType;
					src.SrcSurety = 3;
					GedcomRecord tRecord = r.ChildRecords.GetLineByTag("TEXT");
					if (tRecord != null) {
						src.SrcDetail = tRecord.Data;
					}
					src.SrcDetNote = GetNotes(r.Notes, document.NoteRecords, 0, Database.IdType.Person);
					srcId = db.Insert(src);
				}
				GetMedia(r.Multimedia, srcId, Database.MediaIdType.DetailSource, null);
			}
		}

		/// <summary>
		/// Writes a master source for each source record with IDSR equal to its number plus 100000,
		/// reporting progress and honouring cancel like the other passes.
		/// </summary>
		static void AddMasterSources(GedcomRecordList sourceRecords, GedcomRecordList repositories, UpdateProgressDelegate updateProgress) {
			form1.SetLabelAction("Converting sources");
			for (int index = 0; index < sourceRecords.Count; index++) {

				cancelled = updateProgress(index * 100 / sourceRecords.Count);
				if (cancelled)
					break;
				var sr = (GedcomSourceRecord)sourceRecords[index];
				var src = new MasterSource();
				src.IDSR = sr.GetId() + 100000; // Larger to avoid matching IDSRs for inline DetailSources
				src.IDST = 1;  // Default type
				GedcomRecord typeRecord = sr.ChildRecords.GetLineByTag("_TYPE");
				if (typeRecord != null && !String.IsNullOrEmpty(typeRecord.Data))
					src.IDST = db.GetSourceTypeId(typeRecord.Data);
				// SrcName prefers the abbreviated title and falls back to the full title.
				src.SrcName = string.IsNullOrEmpty(sr.AbbreviatedTitle) ? sr.Title : sr.AbbreviatedTitle;
				src.SrcTitle = sr.Title;
				src.SrcPubl = sr.PublisherInfo;
				src.SrcAuthor = sr.Author;
				if (sr.Notes.Count > 0)
					src.SrcNote = sr.Notes[0].Text;
				GedcomRecord textRecord = sr.ChildRecords.GetLineByTag("TEXT");
				if (textRecord != null) {
					src.SrcText = textRecord.Data;
				}
				if (sr.UserDefinedIDs.Count > 0)
					src.SrcCallNum = sr.UserDefinedIDs[0].Data;

				if (sr.SourceRepositories.Count > 0) {
					string refId = sr.SourceRepositories[0].XRefId;
					// The first repository pointer's number is used directly as IDAR, matching the
					// IDAR AddRepositories gave that repository.
					src.IDAR = GetId(refId);
				}
				GedcomRecord itRecord = sr.ChildRecords.GetLineByTag("_ITALIC");
				if (itRecord != null) {
					src._ITALIC = itRecord.Data;
				}
				GedcomRecord paRecord = sr.ChildRecords.GetLineByTag("_PAREN");
				if (paRecord != null) {
					src._PAREN = paRecord.Data;
				}
				// Media can be linked before the insert because the IDSR is computed, not returned
				// by it.
				GetMedia(sr.Multimedia, src.IDSR, Database.MediaIdType.MasterSource, null);
				db.Insert(src);
				form1.SetLabelAction(string.Format("Converting: {0} sources, {1} media items", index + 1, okPictures + okDocuments + okAudio - mediaItems));
			}
			updateProgress(100);
		}


		/// <summary>
		/// Writes each repository as a repository-kind address whose IDAR is the repository's
		/// number, copying name, ADDR text, two phones, email, web page and NOTE.
		/// </summary>
		static void AddRepositories(GedcomRecordList repositories) {
			Address address;
			foreach (GedcomRepositoryRecord r in repositories) {
				address = new Address();
				address.IDAR = r.GetId();
				address.Kind = (byte)Address.AddressKind.Repository;
				GedcomRecord name = r.ChildRecords.GetLineByTag("NAME");
				if (name != null)
					address.AddrName = name.Data;
				GedcomRecord addr = r.ChildRecords.GetLineByTag("ADDR");
				if (addr != null)
					address.Address1 = addr.Data;
				GedcomRecordList phoneRecords = r.ChildRecords.GetLinesByTag(GedcomTag.PHON);
				if (phoneRecords != null) {
					for (int p = 0; p < phoneRecords.Count; p++) {
						GedcomRecord phone = phoneRecords[p];
						if (p == 0) {
							address.Phone1 = phone.Data;
						}
						else if (p == 1) {
							address.Phone2 = phone.Data;
						}
						else {
							break;
						}
					}
				}
				GedcomRecord email = r.ChildRecords.GetLineByTag("EMAIL");
				if (email != null)
					address.Email = email.Data.Replace("@@", "@");
				email = r.ChildRecords.GetLineByTag("_EMAIL");
				if (email != null)
					address.Email = email.Data.Replace("@@", "@");
				// Web tags are read WWW, then _URL, then _WEB, so the last one present wins.
				GedcomRecord www = r.ChildRecords.GetLineByTag("WWW");
				if (www != null)
					address.HomePage = www.Data;
				www = r.ChildRecords.GetLineByTag("_URL");
				if (www != null)
					address.HomePage = www.Data;
				www = r.ChildRecords.GetLineByTag("_WEB");
				if (www != null)
					address.HomePage = www.Data;
				GedcomRecord note = r.ChildRecords.GetLineByTag("NOTE");
				if (note != null)
					address.AddrNotes = note.Data;
				// nextIDAR follows the id of the latest insert, so addresses GetAddress makes
				// later are numbered after the last repository.
				nextIDAR = db.Insert(address) + 1;
			}
		}

		/// <summary>
		/// Joins with line breaks the text of the notes that suit idType and, when id is nonzero,
		/// stores each kept note's sources under id and idType. A note uses its own text or else
		/// the text of the note record it points to; a failed lookup gives "".
		/// </summary>
		static string GetNotes(List<GedcomNoteStructure> noteStructures, GedcomRecordList noteRecords, int id, Database.IdType idType) {
			StringBuilder sb = new StringBuilder();
			foreach (GedcomNoteStructure note in noteStructures) {
				string noteText;
				if (!string.IsNullOrEmpty(note.Text)) {
					noteText = note.Text;
				}
				else if (!string.IsNullOrEmpty(note.XRefId)) {
					try {
						noteText = noteRecords[note.XRefId].Data;
					}
					catch (Exception) {
						noteText = "";
					}
				}
				else {
					noteText = "";
				}
				// Notes starting "(Research)" or "(Medical)" are kept only for ResearchNotes or
				// MedicalNotes, and all other notes only for the other types.
				if (idType == Database.IdType.ResearchNotes && !noteText.StartsWith("(Research)"))
					continue;
				if (idType != Database.IdType.ResearchNotes && noteText.StartsWith("(Research)"))
					continue;
				if (idType == Database.IdType.MedicalNotes && !noteText.StartsWith("(Medical)"))
					continue;
				if (idType != Database.IdType.MedicalNotes && noteText.StartsWith("(Medical)"))
					continue;
				if (idType == Database.IdType.ResearchNotes || idType == Database.IdType.MedicalNotes) {
					// For those two types the label up to the first colon is dropped: "(Research):
					// check census" becomes "check census"; without a colon the text stays whole.
					string[] parts = noteText.Split(new char[] { ':' }, 2);
					if (parts.Length == 2)
						noteText = parts[1].Trim();
				}
				// An empty kept note still adds a line break between its neighbours.
				if (sb.Length > 0)
					sb.AppendLine();
				sb.Append(noteText);

				if (id != 0) {
					var records = note.ChildRecords.GetLinesByTag(GedcomTag.SOUR);
					AddDetailSources(records, id, idType);
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// Decides from the settings whether an item may be copied. Pictures need CopyPictures and,
		/// when only preferred pictures are wanted, picPref 1; documents, audio and video also need
		/// SeparateMediaTable. Then idType 0 needs CopyIndividualPictures, and the listed event,
		/// source and place values each need their own setting.
		/// </summary>
		static bool CheckMediaCopy(Database.MediaType mediaType, byte idType, byte picPref) {
			// idType is the numeric MediaIdType value; these lists sort those values into the
			// event, source and place groups tested below.
			List<int>
					events = new List<int> { 1, 2, 3, 4, 20, 30, 50, 72 },
					sources = new List<int> { 40, 41 },
					places = new List<int> { 70, 71 };
			if (mediaType == Database.MediaType.Picture) {
				if (!form1.settings.CopyPictures)
					return false;
				if (form1.settings.CopyPreferredPicturesOnly && picPref == 0)
					return false;
			}
			else {
				if (mediaType == Database.MediaType.Document) {
					if (!form1.settings.CopyDocuments || !form1.settings.SeparateMediaTable)
						return false;
				}
				if (mediaType == Database.MediaType.Audio) {
					if (!form1.settings.CopyAudio || !form1.settings.SeparateMediaTable)
						return false;
				}
				if (mediaType == Database.MediaType.Video) {
					if (!form1.settings.CopyVideo || !form1.settings.SeparateMediaTable)
						return false;
				}
			}
			if (idType == 0 && !form1.settings.CopyIndividualPictures)
				return false;
			if (events.Contains(idType) && !form1.settings.CopyEventPictures)
				return false;
			if (sources.Contains(idType) && !form1.settings.CopySourcePictures)
				return false;
			if (places.Contains(idType) && !form1.settings.CopyPlacePictures)
				return false;
			return true;
		}
	}
}
