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
                Assert.Equal("Divorced", new Database(file, false).GetMarriageStatus(divorced));

                int adopted = db.GetCPRelationshipId("Adopted");
                Assert.True(adopted > 1);
                Assert.Equal("Adopted", db.GetCPRelationship(adopted));
                Assert.True(db.GetSourceTypeId("Book") > 1);

                int smith = db.AddSurname("Smith");
                Assert.NotEqual(smith, db.AddSurname("Jones"));
                Assert.Equal(smith, db.AddSurname("SMITH"));

                Assert.NotNull(db.GetDefaultMarriage());
                Assert.Null(db.GetSetting("Version"));
                db.SetSetting("Version", "GEDCOM 1");
                db.SetSetting("Version", "GEDCOM 2");
                Assert.Equal("GEDCOM 2", new Database(file, false).GetSetting("Version"));
            }
        }
    }
}
