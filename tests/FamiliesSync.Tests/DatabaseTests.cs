/*
 * Tests Database on a fresh copy of empty.sqlite under a unique temporary name, so no test sees
 * another's rows. One test checks that the lookup and add methods insert a text once and then
 * return the same key. The other checks that logged changes to media count only for the person who
 * owns them.
 */
using System;
using System.IO;
using FamiliesSync;
using Xunit;

namespace FamiliesSync.Tests
{
    public class DatabaseTests
    {
        [Fact]
        public void LookupsInsertOnceAndGiveTheNewKey()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".sqlite");
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "empty.sqlite"), file);
            using (Database db = new Database(file, true))
            {
                // Row 1 is the "none" row of each table, so new rows get keys above it.
                int married = db.GetMarriageStatusId("Married");
                int divorced = db.GetMarriageStatusId("Divorced");
                Assert.NotEqual(married, divorced);
                Assert.Equal(married, db.GetMarriageStatusId("Married"));
                // Reading through a second Database on the same file shows the row was written to
                // the file.
                Assert.Equal("Divorced", new Database(file, false).GetMarriageStatus(divorced));

                int adopted = db.GetCPRelationshipId("Adopted");
                Assert.True(adopted > 1);
                Assert.Equal("Adopted", db.GetCPRelationship(adopted));
                Assert.True(db.GetSourceTypeId("Book") > 1);

                int smith = db.AddSurname("Smith");
                Assert.NotEqual(smith, db.AddSurname("Jones"));
                // A different case gives the same key, so the surname match ignores case.
                Assert.Equal(smith, db.AddSurname("SMITH"));

                Assert.NotNull(db.GetDefaultMarriage());
                Assert.Null(db.GetSetting("Version"));
                db.SetSetting("Version", "GEDCOM 1");
                // A second value for the same name replaces the first.
                db.SetSetting("Version", "GEDCOM 2");
                Assert.Equal("GEDCOM 2", new Database(file, false).GetSetting("Version"));
            }
        }

        [Fact]
        public void MediaChangesCountForTheOwningPersonOnly()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".sqlite");
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "empty.sqlite"), file);
            using (Database db = new Database(file, true))
            {
                // A picture of person 7, and one of marriage 3, both changed.
                int person = db.Insert(new ImageInfo { IDIR = 7, IDType = (int)Database.MediaIdType.Person });
                int marriage = db.Insert(new ImageInfo { IDIR = 3, IDType = (int)Database.MediaIdType.Marriage });
                // Both new keys are logged as changed in tblBR, so GetChangedPersons must itself
                // leave out the marriage's picture.
                db.Execute("INSERT INTO UpdateLog (TableName, Operation, KeyValue, DateTime) VALUES ('tblBR', 1, ?, datetime('now')), ('tblBR', 1, ?, datetime('now'))", person, marriage);
                Assert.Equal(new[] { 7 }, db.GetChangedPersons(DateTime.Today));
            }
        }
    }
}
