/*
 * Maps the tblIR person row and a minimal PersonLite that holds an auto key and an IDIR. Person
 * keeps an auto-increment ID alongside a separate IDIR. For each event it stores a date number,
 * date text, place or temple id, address id and note, together with audit and privacy columns. The
 * constructor starts name, note and reference strings as empty text, and nested enums give names
 * to actions, genders and privacy levels.
 */
using System;

using System.Xml.Serialization;

namespace FamiliesSync
{
    /// <summary>
    /// Has no Table attribute and holds only an auto-assigned ID and an IDIR.
    /// </summary>
    public class PersonLite
    {
        [SQLite.AutoIncrement]
        [SQLite.PrimaryKey]
        public int ID { get; set; }
        public int IDIR { get; set; }

    }

    /// <summary>
    /// Birth, Chris, Death and Buried each have a date number, a date text, a place ID, an address
    /// ID and a note.
    /// </summary>
    [SQLite.Table("tblIR")]
    public class Person
    {
        /// <summary>
        /// ID is the auto-increment table key; IDIR is a separate column that nothing here
        /// constrains.
        /// </summary>
        [SQLite.PrimaryKey]
        [SQLite.AutoIncrement]
        public int ID { get; set; }
        public int IDIR { get; set; }
        public string FSID { get; set; }
        /// <summary>
        /// Surname is the only property with an explicit backing field; the constructor writes that
        /// field directly, which has the same effect as the setter.
        /// </summary>
        private string surname;
        public string Surname { get { return surname; } set { surname = value; } }
        public string SoundsLike { get; set; }
        public string GivenName { get; set; }
        public string Prefix { get; set; }
        public string Title { get; set; }
        public byte Gender { get; set; }
        /// <summary>
        /// Each event pairs an int SD column with a text D column; nothing in this class keeps the
        /// two in step.
        /// </summary>
        public int BirthSD { get; set; }
        public string BirthD { get; set; }
        public int IDLRBirth { get; set; }
        public int ChrisSD { get; set; }
        public string ChrisD { get; set; }
        public int IDLRChris { get; set; }
        public int DeathSD { get; set; }
        public string DeathD { get; set; }
        public int IDLRDeath { get; set; }
        public int BuriedSD { get; set; }
        public string BuriedD { get; set; }
        public int IDLRBuried { get; set; }
        public int Cremated { get; set; }
        public int IDARBirth { get; set; }
        public int IDARChris { get; set; }
        public int IDARDeath { get; set; }
        public int IDARBuried { get; set; }
        public string BirthNote { get; set; }
        public string ChrisNote { get; set; }
        public string DeathNote { get; set; }
        public string BuriedNote { get; set; }
        public string BaptismNote { get; set; }
        public string EndowNote { get; set; }
        public byte Living { get; set; }
        public int BaptismSD { get; set; }
        public string BaptismD { get; set; }
        public byte BaptismKind { get; set; }
        /// <summary>
        /// Baptism, endowment, confirmation and initiatory carry IDTR ids where other events use
        /// IDLR place ids; IDTR is also the name of TempleName's key.
        /// </summary>
        public int IDTRBaptism { get; set; }
        public byte LDSB { get; set; }
        public int EndowSD { get; set; }
        public string EndowD { get; set; }
        public int IDTREndow { get; set; }
        public byte LDSE { get; set; }
        public int ConfirmationSD { get; set; }
        public string ConfirmationD { get; set; }
        public int IDTRConfirmation { get; set; }
        public string ConfirmationNote { get; set; }
        public int InitiatorySD { get; set; }
        public string InitiatoryD { get; set; }
        public int IDTRInitiatory { get; set; }
        public string InitiatoryNote { get; set; }
        public int IDMRPref { get; set; }
        public int IDMRParents { get; set; }
        public int IDAR { get; set; }
        public string UserRef { get; set; }
        public string AncestralRef { get; set; }
        public string Notes { get; set; }
        public string ReferencesX { get; set; }
        public string Medical { get; set; }
        public string DeathCause { get; set; }
        public byte PPCheck { get; set; }
        public int Added { get; set; }
        public string AddedTime { get; set; }
        public int Updated { get; set; }
        public string UpdatedTime { get; set; }
        public string IntelliShare { get; set; }
        public byte NeverMarried { get; set; }
        public string PPExclude { get; set; }
        public byte Private { get; set; }
        public string _ID { get; set; }
        public string _LIVING { get; set; }
        public string _USED { get; set; }

        /// <summary>
        /// Eighteen string fields get empty text, while others such as FSID, SoundsLike, every date
        /// text, IntelliShare, PPExclude and the underscore fields stay null.
        /// </summary>
        public Person()
        {
            surname = "";
            GivenName = "";
            Prefix = "";
            Title = "";
            BirthNote = "";
            ChrisNote = "";
            DeathNote = "";
            BuriedNote = "";
            BaptismNote = "";
            EndowNote = "";
            ConfirmationNote = "";
            InitiatoryNote = "";
            UserRef = "";
            AncestralRef = "";
            Notes = "";
            ReferencesX = "";
            Medical = "";
            DeathCause = "";
        }

        /// <summary>
        /// Members number from 0 in declared order, so Select is 0, Edit is 1 and AddUnlinked is 9;
        /// inserting a member shifts every value after it.
        /// </summary>
        public enum Action
        {
            Select, 
            Edit, 
            AddHusband, AddWife, AddFatherToHusband, AddMotherToHusband, AddFatherToWife,
            AddMotherToWife,
            AddChild,
            AddUnlinked
        }
        /// <summary>
        /// Male is 0, Female 1 and Unknown 2; the Gender column is a byte, so moving between the
        /// two needs a cast.
        /// </summary>
        public enum GenderType { Male, Female, Unknown }
        /// <summary>
        /// NotPrivate is 0, Private 1 and Invisible 2, matching the values the byte Private column
        /// can hold.
        /// </summary>
        public enum Privacy { NotPrivate, Private, Invisible }
    }
}
