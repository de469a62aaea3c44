using System;

namespace Families
{
    /// <summary>
    /// Id carries no key attribute, and DateTime is held as text.
    /// </summary>
    public class UpdateRecord
    {
        public int Id { get; set; }
        public string TableName { get; set; }
        public int Operation { get; set; }
        public int KeyValue { get; set; }
        public string DateTime { get; set; }

        public UpdateRecord()
        {
        }
    }
}
