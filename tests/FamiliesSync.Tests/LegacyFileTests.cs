/*
 * Builds small family files from the blank templates with plain SQL, converts them to the device's
 * SQLite file with Form1.ConvertToDevice and back with ConvertFromDevice, and checks the rows on
 * both sides with Execute and Scalar. Each test gets a new instance and so its own temporary
 * folder, which Dispose deletes with everything the conversions wrote. The constructor also sets
 * the current folder, because the templates are opened by relative name. Device files that cannot
 * go back are checked to be refused before any family file is made.
 */
using System;
using System.Data.SQLite;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using FamiliesSync;
using Xunit;

namespace FamiliesSync.Tests
{
    /// <summary>
    /// A Legacy family file (an SQLite file with Access type names under the Jet
    /// stand-in) to the device's SQLite file and back.
    /// </summary>
    public class LegacyFileTests : IDisposable
    {
        /// <summary>
        /// A new GUID per instance; xUnit makes one instance per test, so tests never share files.
        /// </summary>
        readonly string folder = Path.Combine(Path.GetTempPath(), "legacy-" + Guid.NewGuid().ToString("N"));

        public LegacyFileTests()
        {
            Directory.CreateDirectory(folder);
            // SqliteToFdb copies the blank family file from the current folder.
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
        }

        public void Dispose()
        {
            // Recursive, so the converted files, pictures and media folder go too.
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Runs one statement on an SQLite file, with @p0, @p1 … bound to the values.
        /// </summary>
        static void Execute(string file, string sql, params object[] values)
        {
            // Each call opens its own connection and closes it, so no handle stays open while the
            // converter uses the file; opening a missing file creates it, which the refusal test
            // relies on.
            using (var connection = new SQLiteConnection("Data Source=" + file))
            {
                connection.Open();
                using (var command = new SQLiteCommand(sql, connection))
                {
                    // The value at position i binds to @pi, so the SQL must name them in that
                    // order.
                    for (int i = 0; i < values.Length; i++)
                        command.Parameters.AddWithValue("@p" + i, values[i]);
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Gives the first column of the first row; System.Data.SQLite returns integers as long,
        /// hence the 1L and 2L expected below.
        /// </summary>
        static object Scalar(string file, string sql)
        {
            using (var connection = new SQLiteConnection("Data Source=" + file))
            {
                connection.Open();
                using (var command = new SQLiteCommand(sql, connection))
                    return command.ExecuteScalar();
            }
        }

        [Fact]
        public void FamilyFileGoesToTheDeviceAndBack()
        {
            string pictures = Path.Combine(folder, "pictures");
            Directory.CreateDirectory(pictures);
            // Filled red so the picture has content; its size, 40 by 30, is what is checked after
            // the round trip.
            using (var bitmap = new Bitmap(40, 30))
            {
                using (Graphics graphics = Graphics.FromImage(bitmap))
                    graphics.Clear(Color.Red);
                bitmap.Save(Path.Combine(pictures, "john.png"), ImageFormat.Png);
            }
            // A text file for the document row below.
            File.WriteAllText(Path.Combine(pictures, "will.txt"), "The will");

            string fdb = Path.Combine(folder, "family.fdb");
            // Relative name, resolved against the current folder set in the constructor.
            File.Copy("new7-0.fdb", fdb);
            // Version rows in tblHR; the end of the test shows they are the only items left after
            // the round trip.
            Execute(fdb, "INSERT INTO tblHR (Item, Setting) VALUES ('LegacyVer', @p0), ('Version', @p1)", "7.0.0.130", "7");
            // The rows with IDIR 0 and IDMR 0 hold the next numbers to give.
            Execute(fdb, "INSERT INTO tblIR (ID, IDIR, IDAR) VALUES (1, 0, 3)");
            Execute(fdb, "INSERT INTO tblIR (ID, IDIR, Surname, GivenName, Gender) VALUES (2, 1, @p0, @p1, 0)", "Smith", "John");
            // The notes use « and » as tag brackets, which the device file holds as < and >.
            Execute(fdb, "INSERT INTO tblIR (ID, IDIR, Surname, GivenName, Gender, IDMRParents, Notes) VALUES (3, 2, @p0, @p1, 1, 1, @p2)",
                "Smith", "Mary", "«b»Born«/b» in York");
            // The counter row for marriages, like the IDIR 0 row above.
            Execute(fdb, "INSERT INTO tblMR (ID, IDMR, IDTRSeal) VALUES (1, 0, 2)");
            Execute(fdb, "INSERT INTO tblMR (ID, IDMR, IDIRHusb, HusbSurname) VALUES (2, 1, 1, @p0)", "Smith");
            // Order is an SQL keyword, so it is bracketed; on the device the column is OrderX.
            Execute(fdb, "INSERT INTO tblCR (IDCR, IDMR, IDIR, [Order]) VALUES (1, 1, 2, 1)");
            Execute(fdb, "INSERT INTO tblER (IDER, IDIR, IDET, EventD, [Desc]) VALUES (1, 1, 1, @p0, @p1)", "1900", "Farmer");
            // The folder row: a picture is found as PicPath plus its PicName.
            Execute(fdb, "INSERT INTO tblBP (IDBP, PicPath) VALUES (1, @p0)", pictures);
            // John's picture, whose IDBPPic 1 is the folder row above.
            Execute(fdb, "INSERT INTO tblBR (IDBR, IDIR, IDType, PicType, PicName, IDBPPic, PicPref, IDBPSound) VALUES (1, 1, 0, 0, @p0, 1, 1, 0)",
                "john.png");
            // A document with no caption file (PicName null).
            Execute(fdb, "INSERT INTO tblBR (IDBR, IDIR, IDType, PicType, PicSoundName, IDBPPic, PicPref, IDBPSound) VALUES (2, 1, 0, 3, @p0, 0, 0, 1)",
                "will.txt");

            var form1 = new Form1();
            // With documents copied, will.txt counts as the one document.
            form1.settings.CopyDocuments = true;
            string sqlite = Path.Combine(folder, "family.sqlite");
            string summary = form1.ConvertToDevice(fdb, sqlite);
            // The counter rows are not counted: two individuals and one family.
            Assert.StartsWith("0 errors, 2 individuals, 1 families, 1 pictures, 1 documents", summary);
            Assert.Equal("<b>Born</b> in York", Scalar(sqlite, "SELECT Notes FROM tblIR WHERE IDIR = 2"));
            // Order 1 arrives as OrderX.
            Assert.Equal(2L, Scalar(sqlite, "SELECT IDIR FROM tblCR WHERE IDMR = 1 AND OrderX = 1"));
            Assert.Equal("Farmer", Scalar(sqlite, "SELECT [Desc] FROM tblER WHERE IDIR = 1"));
            Assert.Equal(1L, Scalar(sqlite, "SELECT ImageId FROM tblBR WHERE IDBR = 1"));
            // The stored bytes are decoded to check they are the same 40 by 30 image.
            var image = (byte[])Scalar(sqlite, "SELECT Image FROM Images WHERE ImageId = 1");
            using (var picture = new Bitmap(new MemoryStream(image)))
                Assert.Equal(new Size(40, 30), picture.Size);

            string back = Path.Combine(folder, "back.fdb");
            summary = form1.ConvertFromDevice(sqlite, back);
            // No new pictures, since the only picture came from the family file.
            Assert.Equal("0 errors, 2 individuals, 1 families, 0 new pictures", summary);
            // The notes get their « » brackets back.
            Assert.Equal("«b»Born«/b» in York", Scalar(back, "SELECT Notes FROM tblIR WHERE IDIR = 2"));
            Assert.Equal("Smith", Scalar(back, "SELECT HusbSurname FROM tblMR WHERE IDMR = 1"));
            Assert.Equal(1L, Scalar(back, "SELECT [Order] FROM tblCR WHERE IDIR = 2"));
            Assert.Equal("john.png", Scalar(back, "SELECT PicName FROM tblBR WHERE IDBPPic = 1"));
            // The folder row's path comes back as given.
            Assert.Equal(pictures, Scalar(back, "SELECT PicPath FROM tblBP WHERE IDBP = 1"));
            // The converter's own FAMILIES_ settings stay behind.
            Assert.Equal("LegacyVer,Version", Scalar(back, "SELECT group_concat(Item) FROM tblHR"));

            // The family file that came back goes to the same device file again.
            summary = form1.ConvertToDevice(back, sqlite);
            // The converted-back file goes to the same, already existing, device file; the counts
            // match and Mary keeps IDIR 2.
            Assert.StartsWith("0 errors, 2 individuals, 1 families, 1 pictures", summary);
            Assert.Equal("Mary", Scalar(sqlite, "SELECT GivenName FROM tblIR WHERE IDIR = 2"));
        }

        [Fact]
        public void PictureAddedOnTheDeviceGoesToTheMediaFolder()
        {
            string media = Path.Combine(folder, "media");
            Directory.CreateDirectory(media);
            string fdb = Path.Combine(folder, "family.fdb");
            File.Copy("new8-0.fdb", fdb);
            // The [fs122] item holds the media folder, where pictures added on the device are
            // written.
            Execute(fdb, "INSERT INTO tblHR (Item, Setting) VALUES ('LegacyVer', @p0), ('Version', @p1), ('[fs122]', @p2)", "8.0.0.0", "8", media);
            var form1 = new Form1();
            string sqlite = Path.Combine(folder, "family.sqlite");
            // The blank template holds no people, so the device file has none either.
            form1.ConvertToDevice(fdb, sqlite);

            // IDBPPic -1 marks a picture taken on the device; the second name would leave the folder.
            byte[] png;
            using (var bitmap = new Bitmap(20, 10))
            using (var stream = new MemoryStream())
            {
                bitmap.Save(stream, ImageFormat.Png);
                png = stream.ToArray();
            }
            // Both picture rows below share this one image.
            Execute(sqlite, "INSERT INTO Images (ImageId, Image) VALUES (1, @p0)", png);
            Execute(sqlite, "INSERT INTO tblBR (IDBR, IDIR, IDType, PicType, PicName, IDBPPic, ImageId) VALUES (1, 1, 0, 0, @p0, -1, 1), (2, 1, 0, 0, @p1, -1, 1)",
                "new.png", "../outside.png");

            string back = Path.Combine(folder, "back.fdb");
            // One picture is written, and the name with a parent-folder step counts as the one
            // error.
            Assert.Equal("1 errors, 0 individuals, 0 families, 1 new pictures", form1.ConvertFromDevice(sqlite, back));
            Assert.True(File.Exists(Path.Combine(media, "new.png")));
            // The refused name leaves nothing outside the media folder.
            Assert.False(File.Exists(Path.Combine(folder, "outside.png")));
            // The media folder is added to tblBP, and the new pictures point at its row.
            Assert.Equal(media, Scalar(back, "SELECT PicPath FROM tblBP"));
            // Row 1, the written picture, points at that folder row.
            Assert.Equal(Scalar(back, "SELECT IDBP FROM tblBP"), Scalar(back, "SELECT IDBPPic FROM tblBR WHERE IDBR = 1"));
        }

        [Theory]
        [InlineData("GED55", "7.0", "This file originated from a GEDCOM file and cannot be transferred to Legacy")]
        [InlineData("5", "5.0", "Unsupported file version 5")]
        public void DeviceFileThatLegacyCannotTakeIsRefused(string version, string legacyVersion, string message)
        {
            // A device file with only tblHR is enough: the version check comes first.
            string sqlite = Path.Combine(folder, "device.sqlite");
            // Opening the missing file creates it.
            Execute(sqlite, "CREATE TABLE tblHR (Item text, Setting text)");
            Execute(sqlite, "INSERT INTO tblHR (Item, Setting) VALUES ('Version', @p0), ('LegacyVer', @p1)", version, legacyVersion);
            string fdb = Path.Combine(folder, "family.fdb");

            // Each refusal is a plain Exception whose message is checked.
            Exception refusal = Assert.Throws<Exception>(() => new Form1().ConvertFromDevice(sqlite, fdb));
            Assert.Equal(message, refusal.Message);
            // The refusal comes before the family file is made, so no file is left.
            Assert.False(File.Exists(fdb));
        }
    }
}
