/*
 * Maps a tblCR row that makes a person (IDIR) a child of a couple (IDMR). Database finds a
 * person's parents through these rows and lists a couple's children sorted by OrderX.
 */
namespace FamiliesSync
{
    [SQLite.Table("tblCR")]
    public class Child
    {
        [SQLite.PrimaryKey, SQLite.AutoIncrement]
        public int IDCR { get; set; }
        public int IDMR { get; set; }
        public int IDIR { get; set; }
        public int OrderX { get; set; }
        public byte PrefChild { get; set; }
        public int IDCS { get; set; }
        public int IDCPDad { get; set; }
        public int IDCPMom { get; set; }
        public byte CPDadPrivate { get; set; }
        public byte CPMomPrivate { get; set; }
        public int ParSealSD { get; set; }
        public string ParSealD { get; set; }
        public int IDTRParSeal { get; set; }
        public byte LDSP { get; set; }

        /// <summary>
        /// Shows the IDs and order fields only. The sealing and privacy fields are left out.
        /// </summary>
        public override string ToString()
        {
            return string.Format("[Child: IDCR={0}, IDMR={1}, IDIR={2}, OrderX={3}, PrefChild={4}, IDCS={5}, IDCPDad={6}, IDCPMom={7}]", IDCR, IDMR, IDIR, OrderX, PrefChild, IDCS, IDCPDad, IDCPMom);
        }

    }
}
