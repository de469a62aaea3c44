using Families;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace FamiliesSync
{
    /// <summary>
    /// Data layer over one SQLite file. Lookup tables and settings are read once into the
    /// dictionaries below and then kept in step by the methods that insert into them, so edits made
    /// to those tables through another connection are not seen by this instance.
    /// </summary>
    public class Database : SQLiteConnection
    {
        /// <summary>
        /// Public and never filled in this class; callers that use it must populate and clear it
        /// themselves.
        /// </summary>
        public Dictionary<int, Person> personCache;
        /// <summary>
        /// Each lookup table gets a pair of maps: text to ID (sorted so callers can list it
        /// alphabetically) and ID to text. Both maps of a pair are always created together, and
        /// after that they are always written together.
        /// </summary>
        private SortedDictionary<string, int> marriageStatusDictionary;
        private Dictionary<int, string> marriageStatusLookup;
        private SortedDictionary<string, int> cpRelationshipDictionary;
        private Dictionary<int, string> cpRelationshipLookup;
        private Dictionary<string, string> settingsDictionary;
        private SortedDictionary<string, int> sourceTypesDictionary;
        private Dictionary<int, string> sourceTypeLookup;

        /// <summary>
        /// The gedcom flag makes the constructor extend the schema with the underscore columns and
        /// the UpdateLog table; without it the file is opened exactly as it is.
        /// </summary>
        public Database(string path, bool gedcom)
            : base(path)
        {
            if (gedcom)
            {
                // SQLite has no "add column if not exists", so each call may fail on a file that
                // already has the column; AddColumn swallows that failure, which makes reopening
                // the same file harmless.
                AddColumn("tblBR", "_FORM text");
                AddColumn("tblBR", "_SCBK text");
                AddColumn("tblBR", "_ASID text");
                AddColumn("tblBR", "_AREA text");
                AddColumn("tblBR", "_KEYS text");
                AddColumn("tblBR", "_EXCL text");
                AddColumn("tblBR", "_CAPT text");
                AddColumn("tblIR", "_ID text");
                AddColumn("tblIR", "_LIVING text");
                AddColumn("tblIR", "_USED text");
                AddColumn("tblMR", "_ID text");
                AddColumn("tblSR", "_ITALIC text");
                AddColumn("tblSR", "_PAREN text");
                AddColumn("Images", "SubsetOf integer");

                // The change log that the GetChanged* methods read. IF NOT EXISTS keeps existing
                // log rows when the file is opened again.
                Execute("CREATE TABLE IF NOT EXISTS UpdateLog (Id INTEGER PRIMARY KEY, TableName TEXT, Operation INTEGER, KeyValue INTEGER, DateTime DATE)");
            }
        }

        /// <summary>
        /// Any error is ignored, not just "duplicate column", so a missing table or a bad column
        /// definition also passes silently.
        /// </summary>
        private void AddColumn(string tableName, string column)
        {
            try
            {
                string sql = $"alter table {tableName} add column {column}";
                Execute(sql);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Inserts the row and gives its key (the new rowid, which is the key column of every table
        /// here), where sqlite-net's own Insert gives the count of rows.
        /// </summary>
        public new int Insert(object obj)
        {
            base.Insert(obj);
            return (int)SQLite3.LastInsertRowid(Handle);
        }

        /// <summary>
        /// Inserts a row of T with its defaults and gives it back with its new key, so that a later
        /// Update writes that row.
        /// </summary>
        public T InsertDefault<T>() where T : new()
        {
            T row = new T();
            Insert(row);
            return row;
        }

        public enum Operation
        {
            Insert,
            Update,
            Delete
        }

        public enum PersonFilter
        {
            All,
            Male,
            Female
        }

        #region Person methods
        /// <summary>Gets list of person records.
        /// </summary>
        /// <returns>List of person records.
        /// </returns>
        public List<Person> GetPersons()
        {
            // IDIR 0 is skipped; it is the person table's anchor row, not a person, just as IDMR 0
            // is in the couple table.
            return Query<Person>("SELECT * FROM tblIR WHERE IDIR != 0").ToList();
        }

        /// <summary>
        /// Gets list of IDs of persons affected since the date specified.
        /// </summary>
        /// <param name="sinceDate">Search for records dated this date or later.</param>
        /// <returns>List of IDs of persons affected since the date.</returns>
        public List<int> GetChangedPersons(DateTime sinceDate)
        {
            List<int> idirs = new List<int>();
            // The log date is compared as text, so the column must store ISO-style strings for
            // ">=" to work. With this format, a log row dated "2020-03-05 14:00" matches a
            // sinceDate of 2020-03-05, because the longer string sorts after "2020-03-05".
            string qDate = sinceDate.ToString("yyyy-MM-dd");
            List<UpdateRecord> updates = Query<UpdateRecord>("SELECT * FROM UpdateLog WHERE DateTime >= ?", qDate).ToList();

            // check changes specifically to persons
            foreach (UpdateRecord ur in updates)
            {
                if (ur.TableName == "tblIR" && !idirs.Contains(ur.KeyValue))
                {
                    idirs.Add(ur.KeyValue);
                }
            }

            // check people affected by marriage changes
            foreach (UpdateRecord ur in updates)
            {
                // A couple change pulls in both partners. A partner ID of 0 marks an empty slot
                // and is skipped.
                if (ur.TableName == "tblMR")
                {
                    List<Couple> couples = Query<Couple>("SELECT * FROM tblMR WHERE IDMR = ?", ur.KeyValue).ToList();
                    foreach (Couple couple in couples)
                    {
                        if (couple.IDIRHusb != 0 && !idirs.Contains(couple.IDIRHusb))
                        {
                            idirs.Add(couple.IDIRHusb);
                        }
                        if (couple.IDIRWife != 0 && !idirs.Contains(couple.IDIRWife))
                        {
                            idirs.Add(couple.IDIRWife);
                        }
                    }
                }
            }

            // check people affected by event changes
            foreach (UpdateRecord ur in updates)
            {
                if (ur.TableName == "tblER")
                {
                    // Only event rows with IDType 0 are kept here, so only events owned by a
                    // person are counted; their IDIR is a person ID.
                    List<Event> events = Query<Event>("SELECT * FROM tblER WHERE IDER = ? AND IDType = 0", ur.KeyValue).ToList();
                    foreach (Event evt in events)
                    {
                        if (!idirs.Contains(evt.IDIR))
                        {
                            idirs.Add(evt.IDIR);
                        }
                    }
                }
            }

            // check people affected by name changes
            foreach (UpdateRecord ur in updates)
            {
                if (ur.TableName == "tblNX")
                {
                    List<NameRecord> names = Query<NameRecord>("SELECT * FROM tblNX WHERE IDNX = ?", ur.KeyValue).ToList();
                    foreach (NameRecord nr in names)
                    {
                        if (!idirs.Contains(nr.IDIR))
                        {
                            idirs.Add(nr.IDIR);
                        }
                    }
                }
            }

            // check people affected by media changes
            foreach (UpdateRecord ur in updates)
            {
                if (ur.TableName == "tblBR")
                {
                    // Only media rows with an IDType below 5 or equal to 30 are kept.
                    // These match the person, birth, baptism, death, burial and event values of
                    // MediaIdType.
                    List<ImageInfo> images = Query<ImageInfo>("SELECT * FROM tblBR WHERE IDBR = ? AND (IDType < 5 OR IDType = 30)", ur.KeyValue).ToList();
                    foreach (ImageInfo image in images)
                    {
                        if (!idirs.Contains(image.IDIR))
                        {
                            idirs.Add(image.IDIR);
                        }
                    }
                }
            }

            // check people affected by source changes
            foreach (UpdateRecord ur in updates)
            {
                if (ur.TableName == "tblSX")
                {
                    // Citation types 0 through 10 and 30 are the person-level IdType values, so
                    // here IDIME holds a person ID. Marriage-level types (20 and up, except 30)
                    // are left out.
                    List<DetailSource> sources = Query<DetailSource>("SELECT * FROM tblSX WHERE (Type <= 10 OR Type = 30) AND IDSX = ?", ur.KeyValue).ToList();
                    foreach (DetailSource source in sources)
                    {
                        if (!idirs.Contains(source.IDIME))
                        {
                            idirs.Add(source.IDIME);
                        }
                    }
                }
            }

            return idirs;
        }


        /// <summary>
        /// Returns the date of the first log row SQLite gives back with no ORDER BY, which is
        /// usually the lowest Id. tblHL entries are ignored. Returns DateTime.MinValue when the log
        /// is empty or the stored date cannot be parsed.
        /// </summary>
        public DateTime GetFirstChangeDate()
        {
            UpdateRecord update = Query<UpdateRecord>("SELECT * FROM UpdateLog WHERE TableName != 'tblHL'").FirstOrDefault();
            if (update == null)
            {
                return DateTime.MinValue;
            }
            else
            {
                DateTime result;
                if (DateTime.TryParse(update.DateTime, out result))
                {
                    return result;
                }
                else
                {
                    return DateTime.MinValue;
                }
            }
        }
        /// <summary>Gets list of IDs of people referenced in the specified list of marriages
        /// (usually used in conjunction with GetChangedCouples).
        /// </summary>
        /// <returns>List of IDs of persons referenced in marriage records.
        /// </returns>
        public List<int> GetReferencedPersons(List<int> idmrs)
        {
            // Partners of every given marriage, each listed once. Unknown marriage IDs and empty
            // partner slots (0) are skipped.
            List<int> referencedIdirs = new List<int>();

            foreach (int idmr in idmrs)
            {
                Couple couple = GetMarriage(idmr);

                if (couple != null)
                {
                    if (couple.IDIRHusb != 0 && !referencedIdirs.Contains(couple.IDIRHusb))
                    {
                        referencedIdirs.Add(couple.IDIRHusb);
                    }
                    if (couple.IDIRWife != 0 && !referencedIdirs.Contains(couple.IDIRWife))
                    {
                        referencedIdirs.Add(couple.IDIRWife);
                    }
                }
            }

            return referencedIdirs;
        }

        /// <summary>Gets person record for the given ID.
        /// </summary>
        /// <param name="id">Database ID for the desired person.</param>
        /// <returns>Person record.
        /// </returns>
        public Person GetPerson(int id)
        {
            return Query<Person>("SELECT * FROM tblIR WHERE IDIR = ? LIMIT 1", id).FirstOrDefault();
        }

        /// <summary>Adds a new person record with the specified information.
        /// </summary>
        /// <param name="person">Person record to add.</param>
        public Person AddPerson(Person person)
        {
            // set PrimaryAnchorRecord fields
            string strSQL = $"UPDATE tblIR SET IDAR = {person.IDIR + 1} WHERE ID = 1";
            Execute(strSQL);

            // set IR fields
            // Fixed default values that every new person record gets.
            person.PPCheck = 1;
            person.PPExclude = "none";

            // insert new IR record
            person.ID = Insert(person);

            // insert new NR (surname) record
            int IDNR = AddSurname(person.Surname);

            // insert new NC (name) record
            AddName(person, IDNR);

            return person;
        }

        /// <summary>Adds a new surname, or finds the existing one.
        /// </summary>
        /// <param name="surname">Surname.</param>
        /// <returns>Surname ID.</returns>
        public int AddSurname(string surname)
        {
            // The match ignores case: "smith" reuses an existing "Smith" row. A null surname
            // throws here.
            IEnumerable<SurnameRecord> surnames = Query<SurnameRecord>("SELECT * FROM tblNR WHERE upper(Surname) = ? LIMIT 1", surname.ToUpper());
            if (surnames.Count() > 0)
            {
                return surnames.First().IDNR;
            }
            SurnameRecord surnameRecord = new SurnameRecord();
            surnameRecord.Surname = surname;
            // Insert returns the new row's key, so a newly created surname returns its IDNR.
            return Insert(surnameRecord);
        }

        /// <summary>Adds a new name for the person.
        /// </summary>
        /// <param name="person">Person.</param>
        /// <param name="IDNR">Surname ID.</param>
        public void AddName(Person person, int IDNR)
        {
            // OrderX 0 marks the primary name; GetNames treats negative OrderX values as
            // additional names.
            NameRecord newName = new NameRecord { IDNR = IDNR, IDIR = person.IDIR, OrderX = 0 };
            newName.Surname = person.Surname;
            newName.SoundsLike = person.SoundsLike;
            newName.GivenName = person.GivenName;
            newName.Prefix = person.Prefix;
            newName.Title = person.Title;

            Insert(newName);
        }

        /// <summary>Gets name records for the person.
        /// </summary>
        /// <param name="IDIR">Person ID.</param>
        /// <param name="includeMarriedNames">Include other names besides default name.</param>
        /// <returns>List of name records.
        /// </returns>
        public List<NameRecord> GetNames(int IDIR, bool includeMarriedNames)
        {
            // Sorting by OrderX puts all negative (married or other) names first. That ordering is
            // what lets the loop below strip them from the front only.
            List<NameRecord> names = Query<NameRecord>("SELECT * FROM tblNX WHERE IDIR = ? ORDER BY OrderX", IDIR).ToList();

            if (!includeMarriedNames)
            {
                while (names.Count > 0 && names[0].OrderX < 0)
                {
                    names.RemoveAt(0);
                }
            }

            return names;
        }

        /// <summary>Gets couple record for the given marriage ID.
        /// </summary>
        /// <param name="marriageId">Marriage ID.</param>
        /// <returns>Marriage record.
        /// </returns>
        public Couple GetMarriage(int marriageId)
        {
            // ID 0 stands for "no marriage", so no query is run for it.
            if (marriageId == 0)
            {
                return null;
            }

            IEnumerable<Couple> couples = Query<Couple>("SELECT * FROM tblMR WHERE IDMR = ? LIMIT 1", marriageId);
            if (couples.Count() > 0)
            {
                return couples.First();
            }
            return null;
        }

        /// <summary>Gets couple record for no specified marriage.
        /// </summary>
        /// <returns>Marriage record.
        /// </returns>
        public Couple GetDefaultMarriage()
        {
            // The placeholder couple row at IDMR 0, which GetCouples leaves out.
            return Query<Couple>("SELECT * FROM tblMR WHERE IDMR = 0 LIMIT 1").FirstOrDefault();
        }

        /// <summary>Gets marriage records involving the given person.
        /// </summary>
        /// <param name="person">Person record.</param>
        /// <returns>List of marriage records.
        /// </returns>
        public List<Couple> GetMarriages(Person person)
        {
            List<Couple> marriages = new List<Couple>();
            // Gender 2 returns an empty list. Every other gender looks in both the husband and
            // wife columns, and husband marriages come before wife marriages.
            if (person.Gender != 2)
            {
                marriages.AddRange(Query<Couple>("SELECT * FROM tblMR WHERE IDIRHusb = ? ORDER BY HusbOrder", person.IDIR).ToList());
                marriages.AddRange(Query<Couple>("SELECT * FROM tblMR WHERE IDIRWife = ? ORDER BY WifeOrder", person.IDIR).ToList());
            }
            return marriages;
        }

        public List<Couple> GetMarriagesByDate(Person person)
        {
            List<Couple> marriagesByDate = new List<Couple>();
            if (person.Gender != 2)
            {
                // Unlike GetMarriages, only one column is searched here: gender 0 is treated as
                // husband and any other gender as wife. MarSD is a sortable date number.
                if (person.Gender == 0)
                {
                    marriagesByDate = Query<Couple>("SELECT * FROM tblMR WHERE IDIRHusb = ? ORDER BY MarSD", person.IDIR).ToList();
                }
                else
                {
                    marriagesByDate = Query<Couple>("SELECT * FROM tblMR WHERE IDIRWife = ? ORDER BY MarSD", person.IDIR).ToList();
                }
            }
            return marriagesByDate;
        }

        public Couple UpdateMarriage(Couple couple)
        {
            DateTime now = DateTime.Now;
            // Packs the date as yyyymmdd, e.g. 5 March 2024 gives 2024*10000 + 3*100 + 5 =
            // 20240305. The "HH" format is the 24-hour clock.
            couple.Updated = now.Year * 10000 + now.Month * 100 + now.Day;
            couple.UpdatedTime = now.ToString("HH:mm");
            // Update matches the row on the ID primary key, not on IDMR.
            this.Update(couple);
            return couple;
        }

        /// <summary>Gets list of couple records.
        /// </summary>
        /// <returns>List of couple records.</returns>
        public List<Couple> GetCouples()
        {
            return Query<Couple>("SELECT * FROM tblMR WHERE IDMR != 0").ToList();
        }

        /// <summary>Gets list of IDs of marriages affected since the date specified.
        /// </summary>
        /// <param name="sinceDate">Search for records dated this date or later.</param>
        /// <returns>List of IDs of marriages affected since the date.</returns>
        public List<int> GetChangedCouples(DateTime sinceDate)
        {
            List<int> idmrs = new List<int>();
            string qDate = sinceDate.ToString("yyyy-MM-dd");
            List<UpdateRecord> updates = Query<UpdateRecord>("SELECT * FROM UpdateLog WHERE DateTime >= ?", qDate).ToList();

            // check changes specifically to marriages
            foreach (UpdateRecord ur in updates)
            {
                if (ur.TableName == "tblMR" && !idmrs.Contains(ur.KeyValue))
                {
                    idmrs.Add(ur.KeyValue);
                }
            }

            return idmrs;
        }

        /// <summary>Gets list of IDs of marriages referenced in the specified list of persons
        /// (usually used in conjunction with GetChangedPersons).
        /// </summary>
        /// <returns>List of IDs of marriages referenced in person records.
        /// </returns>
        public List<int> GetReferencedMarriages(List<int> idirs)
        {
            // Parent and preferred marriages of the given people, each listed once. 0 (none) and
            // unknown people are skipped.
            List<int> referencedIdmrs = new List<int>();

            foreach (int idir in idirs)
            {
                Person person = GetPerson(idir);

                if (person != null)
                {
                    if (person.IDMRParents != 0 && !referencedIdmrs.Contains(person.IDMRParents))
                    {
                        referencedIdmrs.Add(person.IDMRParents);
                    }
                    if (person.IDMRPref != 0 && !referencedIdmrs.Contains(person.IDMRPref))
                    {
                        referencedIdmrs.Add(person.IDMRPref);
                    }
                }
            }

            return referencedIdmrs;
        }

        /// <summary>
        /// Get parents of the given person.
        /// </summary>
        /// <param name="person">Person.</param>
        /// <returns>List of marriages.</returns>
        public List<Couple> GetParents(Person person)
        {
            List<Couple> marriages = new List<Couple>();
            List<Child> childList = Query<Child>("SELECT * FROM tblCR WHERE IDIR = ?", person.IDIR).ToList();
            foreach (Child child in childList)
            {
                // A child row whose IDMR is 0 or missing adds a null entry, so callers must allow
                // for nulls in the list.
                marriages.Add(GetMarriage(child.IDMR));
            }
            return marriages;
        }

        #endregion

        #region MarriageStatus methods

        /// <summary>Gets marriage status dictionary.
        /// </summary>
        /// <returns>Marriage status dictionary.
        /// </returns>
        public SortedDictionary<string, int> GetMarriageStatuses()
        {
            // Loaded only on the first call. A duplicate status text keeps the last ID read for
            // that text.
            if (marriageStatusDictionary == null)
            {
                marriageStatusDictionary = new SortedDictionary<string, int>();
                marriageStatusLookup = new Dictionary<int, string>();

                IEnumerable<MarriageStatus> statusList = Query<MarriageStatus>("SELECT * FROM tblMS");
                foreach (MarriageStatus status in statusList)
                {
                    marriageStatusDictionary[status.MarStatus] = status.IDMS;
                    marriageStatusLookup[status.IDMS] = status.MarStatus;
                }
            }

            return marriageStatusDictionary;
        }

        /// <summary>Gets marriage status text.
        /// </summary>
        /// <param name="IDMS">Marriage status ID.</param>
        /// <returns>Marriage status.
        /// </returns>
        public string GetMarriageStatus(int IDMS)
        {
            if (marriageStatusLookup == null)
            {
                GetMarriageStatuses();
            }

            if (marriageStatusLookup.ContainsKey(IDMS))
            {
                return marriageStatusLookup[IDMS];
            }
            return "";
        }

        /// <summary>Gets marriage status ID, creating a new one if necessary.
        /// </summary>
        /// <param name="status">Marriage status.</param>
        /// <returns>Marriage status ID.
        /// </returns>
        public int GetMarriageStatusId(string status)
        {
            // Checks the lookup map and then reads the dictionary; this is valid only because both
            // are always created together.
            if (marriageStatusLookup == null)
            {
                GetMarriageStatuses();
            }

            if (marriageStatusDictionary.ContainsKey(status))
            {
                return marriageStatusDictionary[status];
            }

            MarriageStatus marriageStatus = new MarriageStatus();
            marriageStatus.MarStatus = status;
            // Insert returns the new row's key, which is the ID cached here.
            int IDMS = this.Insert(marriageStatus);
            marriageStatusLookup[IDMS] = status;
            marriageStatusDictionary[status] = IDMS;
            return IDMS;
        }


        #endregion

        #region Child methods

        /// <summary>Gets list of person records for children of the given marriage ID.
        /// </summary>
        /// <param name="IDMR">Marriage ID.</param>
        /// <returns>List of person records.
        /// </returns>
        public List<Person> GetChildren(int IDMR, out List<Child> childList)
        {
            List<Person> children = new List<Person>();
            // IDMR 0 never has children; an empty childList is returned so the out parameter is
            // always set.
            if (IDMR != 0)
            {
                childList = Query<Child>("SELECT * FROM tblCR WHERE IDMR = ? ORDER BY OrderX", IDMR).ToList();
                foreach (Child child in childList)
                {
                    // A child row that points at a missing person adds null to the list.
                    children.Add(this.GetPerson(child.IDIR));
                }
            }
            else
            {
                childList = new List<Child>();
            }

            return children;
        }

        public Child GetChildByIdir(int IDIR)
        {
            // Gives the first child row only; a person listed under several marriages has more
            // than one.
            return Query<Child>("SELECT * FROM tblCR WHERE IDIR = ? LIMIT 1", IDIR).FirstOrDefault();
        }

        #endregion

        #region CPRelationship methods

        /// <summary>Gets CP relationship dictionary.
        /// </summary>
        /// <returns>CP relationship dictionary.
        /// </returns>
        public SortedDictionary<string, int> GetCPRelationships()
        {
            if (cpRelationshipDictionary == null)
            {
                cpRelationshipDictionary = new SortedDictionary<string, int>();
                cpRelationshipLookup = new Dictionary<int, string>();

                IEnumerable<CPRelationship> cpList = Query<CPRelationship>("SELECT * FROM tblCP");
                foreach (CPRelationship relationship in cpList)
                {
                    cpRelationshipDictionary[relationship.CPRelation] = relationship.IDCP;
                    cpRelationshipLookup[relationship.IDCP] = relationship.CPRelation;
                }
            }

            return cpRelationshipDictionary;
        }

        /// <summary>Gets CP relationship text.
        /// </summary>
        /// <param name="IDCP">CP relationship ID.</param>
        /// <returns>CP relationship.
        /// </returns>
        public string GetCPRelationship(int IDCP)
        {
            if (cpRelationshipLookup == null)
            {
                GetCPRelationships();
            }

            if (cpRelationshipLookup.ContainsKey(IDCP))
            {
                return cpRelationshipLookup[IDCP];
            }
            return "";
        }

        /// <summary>Gets CP relationship ID, creating a new one if necessary.
        /// </summary>
        /// <param name="relationship">CP relationship.</param>
        /// <returns>CP relationship ID.
        /// </returns>
        public int GetCPRelationshipId(string relationship)
        {
            if (cpRelationshipLookup == null)
            {
                GetCPRelationships();
            }

            if (cpRelationshipDictionary.ContainsKey(relationship))
            {
                return cpRelationshipDictionary[relationship];
            }

            CPRelationship cpRelationship = new CPRelationship();
            cpRelationship.CPRelation = relationship;
            // As with statuses, the cached ID is the new key returned by Insert.
            int IDCP = this.Insert(cpRelationship);
            cpRelationshipLookup[IDCP] = relationship;
            cpRelationshipDictionary[relationship] = IDCP;
            return IDCP;
        }
        #endregion
        #region HRSettingItem methods

        /// <summary>Gets setting for the specified item.
        /// </summary>
        /// <param name="item">Item.</param>
        /// <returns>HR setting item.
        /// </returns>
        public string GetSetting(string item)
        {
            if (settingsDictionary == null)
            {
                settingsDictionary = new Dictionary<string, string>();
                List<HRSettingItem> settings = Query<HRSettingItem>("SELECT * FROM tblHR").ToList();
                foreach (HRSettingItem setting in settings)
                {
                    settingsDictionary[setting.Item] = setting.Setting;
                }
            }

            if (settingsDictionary.ContainsKey(item))
            {
                return settingsDictionary[item];
            }

            // null means the item has no setting, as opposed to an empty setting value.
            return null;
        }

        /// <summary>Sets setting for the specified item.
        /// </summary>
        /// <param name="item">Item.</param>
        /// <param name="setting">Setting value.</param>
        public void SetSetting(string item, string setting)
        {
            HRSettingItem hrsItem = new HRSettingItem();
            hrsItem.Item = item;
            hrsItem.Setting = setting;
            // Update returns 0 when no row has this item's key, and that result alone decides
            // whether to insert. The cache is updated after the write in both cases.
            if(this.Update(hrsItem) == 0)
            {
                this.Insert(hrsItem);
            }
            if(settingsDictionary== null)
            {
                settingsDictionary = new Dictionary<string, string>();
            }
            settingsDictionary[item] = setting;
        }

        #endregion

        #region Event methods

        /// <summary>Gets list of IDs of events affected since the date specified.
        /// </summary>
        /// <param name="sinceDate">Search for records dated this date or later.</param>
        /// <returns>List of IDs of events affected since the date.</returns>
        public List<int> GetChangedEvents(DateTime sinceDate)
        {
            List<int> ides = new List<int>();
            string qDate = sinceDate.ToString("yyyy-MM-dd");
            List<UpdateRecord> updates = Query<UpdateRecord>("SELECT * FROM UpdateLog WHERE DateTime >= ?", qDate).ToList();

            // check changes specifically to events
            foreach (UpdateRecord ur in updates)
            {
                if (ur.TableName == "tblER" && !ides.Contains(ur.KeyValue))
                {
                    ides.Add(ur.KeyValue);
                }
            }

            return ides;
        }

        #endregion

        #region Address methods

        /// <summary>Gets list of address records for the specified kind.
        /// </summary>
        /// <param name="kind">Address kind.</param>
        /// <returns>List of address records.
        /// </returns>
        public List<Address> GetAddresses(Address.AddressKind kind)
        {
            // The enum values Mailing, Event and Repository map to stored Kind values 0, 1 and 2.
            return Query<Address>("SELECT * FROM tblAR WHERE Kind = ?", (int)kind).ToList();
        }

        /// <summary>Gets address record.
        /// </summary>
        /// <param name="IDAR">Address record ID.</param>
        /// <returns>Address record.
        /// </returns>
        public Address GetAddress(int IDAR)
        {
            return Query<Address>("SELECT * FROM tblAR WHERE IDAR = ? LIMIT 1", IDAR).FirstOrDefault();
        }

        #endregion

        #region DetailSource methods

        public enum IdType
        {
            /// <summary>
            /// Unspecified and Person share the value 0, so converting 0 back to this enum cannot
            /// tell them apart.
            /// </summary>
            Unspecified = 0,
            Person = 0,
            Name = 1,
            Birth = 2,
            Baptism = 3,
            Death = 4,
            Burial = 5,
            GeneralNotes = 6,
            ResearchNotes = 7,
            MedicalNotes = 8,
            DeathCause = 9,
            AltName = 10,
            Status = 11,
            FatherRelationship = 12,
            MotherRelationship = 13,
            LDSBaptism = 15,
            LDSEndowment = 16,
            LDSSealedToParents = 17,
            LDSSealedToSpouse = 18,
            NeverMarried = 19,
            Marriage = 20,
            MarriageNote = 21,
            DidNotMarry = 22,
            HadNoChildren = 23,
            Confirmation = 26,
            Initiatory = 27,
            IndividualEvent = 30,
            MarriageEvent = 31,
            ToDo = 40
        }

        public enum MediaType
        {
            Picture,
            Audio,
            Video,
            Document,
            Url,
            Unknown,
            Folder
        }

        /// <summary>
        /// These numbers follow the media link column, which differs from IdType (for example,
        /// Birth is 1 here and 2 there).
        /// </summary>
        public enum MediaIdType : int
        {
            Person = 0,
            Birth = 1,
            Baptism = 2,
            Death = 3,
            Burial = 4,
            Marriage = 20,
            Event = 30,
            MasterSource = 40,
            DetailSource = 41,
            ToDo = 50,
            Address = 70,
            Location = 71,
            Temple = 72
        }

        /// <summary>Gets detail source records for the specified xref ID and detail type.
        /// </summary>
        /// <param name="id">The ID for which to get detail source records.</param>
        /// <param name="idType">Detail type.</param>
        /// <returns>List of detail source records.
        /// </returns>
        public List<DetailSource> GetDetailSources(int id, IdType idType)
        {
            // The same IDIME number means a person, a couple or an event depending on Type, so
            // Type has to be given together with it.
            return Query<DetailSource>("SELECT * FROM tblSX WHERE IDIME = ? AND Type = ? ORDER BY OrderX", id, (int)idType).ToList();
        }

        public enum SourceCategory
        {
            Person,
            Marriage
        }

        /// <summary>Gets detail source records for the specified xref ID and detail type.
        /// </summary>
        /// <param name="id">The ID for which to get detail source records.</param>
        /// <param name="category">Source category.</param>
        /// <returns>List of detail source records.
        /// </returns>
        public List<DetailSource> GetDetailSources(int id, SourceCategory category)
        {
            // Every value comes from a constant enum, so the text built here is always a fixed
            // list of Type = n terms joined by OR.
            StringBuilder sbWhere = new StringBuilder();
            if (category == SourceCategory.Person)
            {
                sbWhere.Append($"Type = {(int)IdType.Person}");
                sbWhere.Append($" OR Type = {(int)IdType.Name}");
                sbWhere.Append($" OR Type = {(int)IdType.GeneralNotes}");
                sbWhere.Append($" OR Type = {(int)IdType.ResearchNotes}");
                sbWhere.Append($" OR Type = {(int)IdType.MedicalNotes}");
                sbWhere.Append($" OR Type = {(int)IdType.DeathCause}");
                sbWhere.Append($" OR Type = {(int)IdType.LDSBaptism}");
                sbWhere.Append($" OR Type = {(int)IdType.LDSEndowment}");
            }
            else if (category == SourceCategory.Marriage)
            {
                sbWhere.Append($"Type = {(int)IdType.Marriage}");
                sbWhere.Append($" OR Type = {(int)IdType.LDSSealedToSpouse}");
                sbWhere.Append($" OR Type = {(int)IdType.DidNotMarry}");
                sbWhere.Append($" OR Type = {(int)IdType.MarriageNote}");
                sbWhere.Append($" OR Type = {(int)IdType.NeverMarried}");
                sbWhere.Append($" OR Type = {(int)IdType.HadNoChildren}");
            }

            // The parentheses keep the ORs inside the group so the IDIME test applies to all of
            // them. A category without a branch would produce "()" and fail.
            return Query<DetailSource>($"SELECT * FROM tblSX WHERE IDIME = ? AND ({sbWhere}) ORDER BY Type, OrderX", id).ToList();
        }

        /// <summary>Gets detail source record for the given ID.
        /// </summary>
        /// <param name="IDSX">Detail source ID.</param>
        /// <returns>Detail source record.
        /// </returns>
        public DetailSource GetDetailSource(int IDSX)
        {
            DetailSource detailSource = Query<DetailSource>("SELECT * FROM tblSX WHERE IDSX = ? LIMIT 1", IDSX).FirstOrDefault();
            // A missing ID returns a new empty record with IDSX 0 instead of null.
            if (detailSource == null)
            {
                detailSource = new DetailSource();
            }
            return detailSource;
        }
        #endregion

        #region SourceType methods

        /// <summary>Gets source types.
        /// </summary>
        /// <returns>Dictionary of source types.
        /// </returns>
        public SortedDictionary<string, int> GetSourceTypes()
        {
            if (sourceTypesDictionary == null)
            {
                sourceTypesDictionary = new SortedDictionary<string, int>();
                sourceTypeLookup = new Dictionary<int, string>();

                IEnumerable<SourceType> types = Query<SourceType>("SELECT * FROM tblST");
                foreach (SourceType type in types)
                {
                    sourceTypesDictionary[type.SrcType] = type.IDST;
                    sourceTypeLookup[type.IDST] = type.SrcType;
                }
            }

            return sourceTypesDictionary;
        }

        /// <summary>Gets source type text.
        /// </summary>
        /// <param name="IDST">Source type ID.</param>
        /// <returns>Source type.
        /// </returns>
        public string GetSourceType(int IDST)
        {
            if (sourceTypeLookup == null)
            {
                GetSourceTypes();
            }

            if (sourceTypeLookup.ContainsKey(IDST))
            {
                return sourceTypeLookup[IDST];
            }
            return "";
        }

        /// <summary>Gets source type ID, creating a new one if necessary.
        /// </summary>
        /// <param name="type">Source type.</param>
        /// <returns>Source type ID.
        /// </returns>
        public int GetSourceTypeId(string type)
        {
            if (sourceTypeLookup == null)
            {
                GetSourceTypes();
            }

            if (sourceTypesDictionary.ContainsKey(type))
            {
                return sourceTypesDictionary[type];
            }

            SourceType sourceType = new SourceType();
            sourceType.SrcType = type;
            // Same pattern as the other lookups: the cached ID is the new key returned by Insert.
            int IDST = this.Insert(sourceType);
            sourceTypeLookup[IDST] = type;
            sourceTypesDictionary[type] = IDST;
            return IDST;
        }

        #endregion

        #region Master Source methods

        /// <summary>Gets list of master sources.
        /// </summary>
        /// <returns>List of master source records.
        /// </returns>
        public List<MasterSource> GetMasterSources()
        {
            // IDSR 0 and 1 are left out of the list of real sources.
            return Query<MasterSource>("SELECT * FROM tblSR WHERE IDSR > 1").ToList();
        }

        #endregion


    }
}
