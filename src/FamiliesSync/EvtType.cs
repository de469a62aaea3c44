using System;

namespace FamiliesSync
{
    [SQLite.Table("tblET")]
    public class EvtType
    {
        /// <summary>
        /// The database assigns this key on insert.
        /// </summary>
        [SQLite.PrimaryKey, SQLite.AutoIncrement]
        public int IDET { get; set; } // Event Type ID

        public string EventType { get; set; } // Event type

        /// <summary>
        /// The Show flags are stored as integers, not bools.
        /// </summary>
        public int ShowDate { get; set; } // Event type should show Date

        public int ShowDescription { get; set; } // Event type should show extra Description

        public int ShowPlace { get; set; } // Event type should show an Event Place

        public EvtType() { }
    }
}
