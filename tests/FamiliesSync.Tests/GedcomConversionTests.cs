/*
 * Runs a GEDCOM file through the device conversion and back, checking the SQLite rows each part
 * lands in and the GEDCOM text that comes out. The test writes a blank JPEG into a temporary
 * folder, fills the file's two picture paths with it, and converts with Form1.ConvertToDevice
 * through ToDevice, which supplies the template database. ConvertFromDevice asks a question in a
 * modal dialog, so each export call is preceded by Answer, whose timer closes that dialog with the
 * chosen result. The same Form1 and its settings serve every conversion in the test.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using FamiliesSync;
using Xunit;

namespace FamiliesSync.Tests
{
    public class GedcomConversionTests
    {
        const string Ged = @"0 HEAD
1 SOUR TESTER
1 DEST PAF
1 CHAR UTF-8
0 @I1@ INDI
1 NAME John /Smith/
1 SEX M
1 BIRT
2 DATE 12 MAR 1900
2 PLAC Springfield
2 SOUR @S1@
3 PAGE p. 12
1 DEAT
2 DATE 1970
2 PLAC Shelbyville
2 OBJE
3 FILE {1}
3 FORM jpg
1 OCCU Farmer
2 PLAC Ogdenville
1 NOTE @N1@
1 OBJE
2 FILE notes.txt
2 FORM txt
1 OBJE
2 FILE {0}
2 FORM jpg
2 TITL Portrait
1 FAMS @F1@
0 @I2@ INDI
1 NAME Mary /Jones/
1 SEX F
1 BIRT
2 DATE JUN 1902
2 PLAC Capital City
1 FAMS @F1@
0 @I3@ INDI
1 NAME Ann /Smith/
1 SEX F
1 FAMC @F1@
2 PEDI adopted
0 @I4@ INDI
1 NAME Tom /Smith/
1 SEX M
1 FAMC @F1@
0 @F1@ FAM
1 HUSB @I1@
1 WIFE @I2@
1 MARR
2 DATE 5 JUN 1925
2 PLAC North Haverbrook
1 CHIL @I3@
1 CHIL @I4@
0 @S1@ SOUR
1 TITL Parish register
0 @N1@ NOTE Kept the mill
0 TRLR
";

        /// <summary>
        /// Answers the next modal dialog (a MessageBox or FormGedcomSelect) with the given result.
        /// </summary>
        static void Answer(DialogResult result)
        {
            // This is the Windows Forms timer, whose Tick runs on the UI thread; a modal dialog's
            // own message loop keeps it ticking while the call that opened the dialog is blocked.
            Timer timer = new Timer { Interval = 50 };
            timer.Tick += delegate
            {
                // Until some modal form is open, each tick does nothing, so Answer must be called
                // before the blocking call, not after it.
                Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal);
                if (dialog != null)
                {
                    timer.Stop();
                    // Setting DialogResult on a modal form closes it and makes its ShowDialog
                    // return this value; the timer is stopped first so it answers only one dialog.
                    dialog.DialogResult = result;
                }
            };
            timer.Start();
        }

        /// <summary>
        /// GedToSqlite takes empty.sqlite from the program's folder, which here is the test host's.
        /// </summary>
        static string ToDevice(Form1 form1, string ged, string sqlite)
        {
            string template = Path.Combine(Application.StartupPath, "empty.sqlite");
            // Copied from the test output folder with overwrite, so a copy left by an earlier
            // failed run does not make File.Copy throw.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "empty.sqlite"), template, true);
            try
            {
                return form1.ConvertToDevice(ged, sqlite);
            }
            finally
            {
                // Removed even when the conversion throws, so the host's folder is left as it was.
                File.Delete(template);
            }
        }

        [Fact]
        public void GedcomToSqliteAndBack()
        {
            string dir = Path.Combine(Path.GetTempPath(), "ged-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string picture = Path.Combine(dir, "john.jpg");
            using (Bitmap bitmap = new Bitmap(80, 60))
            {
                bitmap.Save(picture, System.Drawing.Imaging.ImageFormat.Jpeg);
            }
            string grave = Path.Combine(dir, "grave.jpg");
            File.Copy(picture, grave);
            string ged = Path.Combine(dir, "tree.ged");
            // Replace fills the two path slots: {0} is the portrait, {1} the picture under the
            // death event.
            File.WriteAllText(ged, Ged.Replace("{0}", picture).Replace("{1}", grave));
            string sqlite = Path.Combine(dir, "tree.sqlite");

            Form1 form1 = new Form1();
            // The document before the portrait is not to be copied; the portrait still is.
            form1.settings.CopyDocuments = false;
            // The two pictures counted are the portrait and the death event's picture.
            Assert.StartsWith("0 errors, 4 individuals, 1 families, 2 pictures", ToDevice(form1, ged, sqlite));

            using (Database db = new Database(sqlite, false))
            {
                Person john = db.GetPersons().Single(p => p.GivenName == "John");
                Assert.Equal("Smith", john.Surname);
                // SEX M is stored as gender 0.
                Assert.Equal(0, john.Gender);
                // The NOTE line holds only a pointer, so the text comes from the @N1@ record.
                Assert.Equal("Kept the mill", john.Notes);
                Person mary = db.GetPersons().Single(p => p.GivenName == "Mary");
                // A date with month and year but no day keeps 00 in the last two digits of the
                // yyyymmdd number.
                Assert.Equal(19020600, mary.BirthSD);
                // Each place gets its own key, above the "no place" row 1.
                int[] places = { john.IDLRBirth, john.IDLRDeath, mary.IDLRBirth };
                Assert.All(places, id => Assert.True(id > 1));
                Assert.Equal(3, places.Distinct().Count());
                Assert.Equal("Springfield", db.Query<LocationInfo>("SELECT * FROM tblLR WHERE IDLR = ?", john.IDLRBirth).Single().Location);

                Couple couple = db.GetCouples().Single();
                Assert.Equal(john.IDIR, couple.IDIRHusb);
                Assert.Equal(mary.IDIR, couple.IDIRWife);
                // The marriage place also gets a row of its own, apart from the three persons'
                // places.
                Assert.True(couple.IDLRMar > 1 && !places.Contains(couple.IDLRMar));
                Assert.Equal(2, db.GetChildren(couple.IDMR, out List<Child> children).Count);
                // The first child is Ann, whose FAMC line carries PEDI adopted; it comes back as
                // the relationship on her father's link.
                Assert.Equal("Adopted", db.GetCPRelationship(children[0].IDCPDad));

                // Single proves birth and death are not event rows: they live in tblIR's own
                // columns, and only the occupation goes to tblER.
                Event occupation = db.Query<Event>("SELECT * FROM tblER WHERE IDIR = ?", john.IDIR).Single();
                Assert.Equal("Occupation", db.Query<EvtType>("SELECT * FROM tblET WHERE IDET = ?", occupation.IDET).Single().EventType);
                Assert.Equal("Ogdenville", db.Query<LocationInfo>("SELECT * FROM tblLR WHERE IDLR = ?", occupation.IDLREvent).Single().Location);

                // The birth's SOUR pointer and its PAGE become a detail source whose IDSR points
                // at the master source made from @S1@.
                DetailSource citation = db.GetDetailSources(john.IDIR, Database.IdType.Birth).Single();
                Assert.Equal("p. 12", citation.SrcDetail);
                Assert.Equal("Parish register", db.GetMasterSources().Single(s => s.IDSR == citation.IDSR).SrcTitle);

                // The death's picture is not among the IDType 0 rows, so only the portrait is
                // found here.
                ImageInfo image = db.Query<ImageInfo>("SELECT * FROM tblBR WHERE IDType = 0").Single();
                Assert.Equal(john.IDIR, image.IDIR);
                Assert.Equal("Portrait", image.PicCaption);
                // The picture's bytes are held once in Images, found through the row's ImageId.
                Assert.Equal(1, db.ExecuteScalar<int>("SELECT count(*) FROM Images WHERE ImageId = ?", image.ImageId));
            }

            // No change yet: the program asks whether to transfer the whole file.
            string whole = Path.Combine(dir, "whole.ged");
            // Armed before the call, since ConvertFromDevice blocks in the dialog until the timer
            // answers; Yes takes the whole file.
            Answer(DialogResult.Yes);
            Assert.StartsWith("0 errors, 4 individuals, 1 families", form1.ConvertFromDevice(sqlite, whole));
            string text = File.ReadAllText(whole);
            // The pictures come back as references to their files, found here by their file names.
            foreach (string line in new[] { "1 NAME John /Smith/", "1 BIRT", "2 PLAC Springfield", "1 DEAT", "1 OCCU Farmer",
                "2 PLAC North Haverbrook", "1 CHIL @I4@", "3 PAGE p. 12", "1 TITL Parish register", "Kept the mill", "john.jpg", "grave.jpg", "0 TRLR" })
            {
                Assert.Contains(line, text);
            }

            // A change on the device: the export offers the changes since a date and writes only those.
            using (Database db = new Database(sqlite, true))
            {
                Person tom = db.GetPersons().Single(p => p.GivenName == "Tom");
                tom.GivenName = "Thomas";
                // Update writes the renamed person back, so it counts as a change for the next
                // export.
                db.Update(tom);
            }
            string changes = Path.Combine(dir, "changes.ged");
            // No declines the whole file, so only the changes are written.
            Answer(DialogResult.No);
            form1.ConvertFromDevice(sqlite, changes);
            text = File.ReadAllText(changes);
            Assert.Contains("1 NAME Thomas /Smith/", text);
            // Ann and John's occupation were not changed, so they are left out.
            Assert.DoesNotContain("Ann", text);
            Assert.DoesNotContain("1 OCCU", text);

            // A cancelled transfer writes no file.
            string cancelled = Path.Combine(dir, "cancelled.ged");
            Answer(DialogResult.Yes);
            // A progress callback that returns true stops the conversion, which then throws; the
            // file it was writing does not stay behind.
            Assert.Throws<Exception>(() => SqliteToGed.Convert(form1, sqlite, cancelled, progress => true));
            Assert.False(File.Exists(cancelled));

            // The changes go to the device as a file of their own, rooted at its first person.
            string again = Path.Combine(dir, "changes.sqlite");
            ToDevice(form1, changes, again);
            using (Database db = new Database(again, false))
            {
                // IDMRHead holds the root family's IDMR as text; its husband is the first person
                // of the changes file, Thomas.
                Couple head = db.GetMarriage(int.Parse(db.GetSetting("IDMRHead")));
                Assert.Equal("Thomas", db.GetPerson(head.IDIRHusb).GivenName);
            }
        }
    }
}
