using System;

namespace FamiliesSync
{
    /// <summary>
    /// Marked serializable so whole events can go through the .NET serializers as well as the
    /// database.
    /// </summary>
    [System.Serializable]
    [SQLite.Table("tblER")]
    public class Event
    {
        /// <summary>
        /// The database assigns this key on insert.
        /// </summary>
        [SQLite.PrimaryKey, SQLite.AutoIncrement]
        public int IDER { get; set; } // Event ID.
        public int IDIR { get; set; } // Person ID.
        public int IDType { get; set; } // Data Type is always EVENT.
        public int IDET { get; set; } // Event Type ID.
        public int OrderX { get; set; } // Order No. if there are more than one personal Events in the same day.
        public int EventSD { get; set; } // Event Start Date.
        public string EventD { get; set; } // Event Date.
        public int IDLREvent { get; set; } // Place of the Event.
        public string Desc { get; set; } // Event remarks: description of an Event or a detailed description of the Place.
        public int IDAR { get; set; } // Address ID.

        public string Description { get; set; } // Additional user description of the event.


        public Event()
        {
        }

        /// <summary>
        /// Birth starts at 0, so None at -1 sits below every real event value.
        /// </summary>
        public enum SpecialEventType
        {
            None = -1,
            Birth, Chris, Death, Buried
        }
    }
}
