/*
 * Copies each five-character tbl table of a Jet family database, read through the Jet OLE DB
 * provider, into a new SQLite file. For each table it rebuilds the columns, primary key, defaults
 * and ID indexes, then copies the rows in one transaction per table. For tblBR, CheckMediaCopy
 * filters each row's media by the settings and GetMediaPath finds the file on disk. The media are
 * stored either as base64 text in the row or as blobs in a separate Images table, and pictures are
 * shrunk to the requested resolution and given a thumbnail. Run state lives in static fields that
 * Convert sets on entry and its helpers read, so GetMediaPath and CheckMediaCopy only work during
 * a Convert call. Progress and cancellation come back through form1.SetLabelAction and the
 * updateProgress delegate.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.SQLite;
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Text;
using System.Globalization;

namespace FamiliesSync
{
    //     inputFile - Full path name to Family database file.
    //     outputFile - Full path name to SQLite database file.
    //
    // This procedure converts the Family database into a SQLite database.
    //
    // It uses the Microsoft Jet OLEDB driver to open the Family database file.
    // It then uses the System.Data.SQLite driver to open the SQLite file.
    //   
    // For each table name obtained from the Family database it creates a corresponding table in the SQLite database, with the same column names,
    //      and with the column data types being text or integer.
    // It then copies all of the data from the Family tables to the SQLite tables.
    //
    // It returns a string with details of the number of records processed
    //

    public class FdbToSqlite
    {
        /// <summary>
        /// The form passed to Convert; every helper reads its settings and logs through it, so it
        /// must be set before GetMediaPath or CheckMediaCopy run.
        /// </summary>
        private static Form1 form1;

        /// <summary>
        /// Run totals for the summary string, zeroed by Convert at entry so each call counts
        /// afresh. individuals and families count tblIR and tblMR rows whose ID is nonzero, the ok
        /// fields count media read and stored, and errors counts media rows that failed.
        /// </summary>
        private static int individuals;
        private static int families;
        private static int okPictures;
        private static int okDocuments;
        private static int okAudio;
        private static int okVideo;
        private static int errors;
        /// <summary>
        /// Cancel flag taken from the return value of form1.SetLabelAction and of the
        /// updateProgress delegate; once true, the row loop and the table loop stop and Convert
        /// throws after closing both connections.
        /// </summary>
        private static bool cancelled = false;
        /// <summary>
        /// Its first character selects behaviour: '8' or '9' resolves media folders through
        /// pathDictionary, '6' adds missing columns to tblCR, tblIR and tblMR, and a failed read
        /// leaves "Unknown", which takes the older search in GetMediaPath.
        /// </summary>
        private static string fileVersion;
        /// <summary>
        /// Folder substituted for the [Default Media Folder] token in GetMediaPath; only read for
        /// version 8 and 9 files, and not reset at entry, so a failed read leaves whatever value it
        /// held before.
        /// </summary>
        private static string defaultMediaFolder;

        /// <summary>
        /// Folder of the input file, substituted for the [Family File Folder] token in
        /// GetMediaPath.
        /// </summary>
        private static string familyFileFolder;

        /// <summary>
        /// resolution is the largest width and height in pixels for stored pictures, and readOnly
        /// is written to tblHR as FAMILIES_READONLY. Returns a summary such as "0 errors, 120
        /// individuals, 45 families, 30 pictures", where each media count appears only when its
        /// Copy setting is on; throws instead if the user cancelled.
        /// </summary>
        public static string Convert(Form1 f1, int resolution, string inputFile, string outputFile, bool readOnly, 
            UpdateProgressDelegate updateProgress)
        {
            familyFileFolder = Path.GetDirectoryName(inputFile);
            cancelled = false;
            form1 = f1;
            individuals = 0;
            families = 0;
            okPictures = 0;
            okDocuments = 0;
            okAudio = 0;
            okVideo = 0;
            errors = 0;
            // Highest IDIR and IDMR seen, plus the counter values found in the rows whose IDIR or
            // IDMR is 0; after each table is copied they are compared to repair the stored next-ID
            // counters.
            int maximumIndividual = 0;
            int maximumFamily = 0;
            int nextFamily = 0;
            int nextIndividual = 0;
            // Ids for the Images table start at 1, so an ImageId of 0 in tblBR can mark no media
            // and -1 a URL.
            int nextMediaID = 1;

            // mediaIDs maps a resolved media path to its Images row so a file shared by several
            // tblBR rows is stored once. imagePaths maps tblBP ids to existing folders; it is
            // gathered while tblBP itself is copied and is used by GetMediaPath for files older
            // than version 8.
            Dictionary<string, int> mediaIDs = new Dictionary<string, int>();
            Dictionary<int, string> imagePaths = new Dictionary<int, string>();

            SQLiteConnection.CreateFile(outputFile);
            // The input path is concatenated into the Jet 4.0 connection string as given.
            using var conn = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + inputFile +
                                            "; Persist Security Info=False;");

            if (form1.settings.Tracing) form1.LogMessage("Converting file " + inputFile);
            conn.Open();
            OleDbDataReader dread;
            try
            {
                // The version is the Setting of the tblHR row whose Item is LegacyVer. If that row
                // is missing, Read returns false and the indexer throws; the catch below handles
                // this the same way as an unsupported first digit.
                var cmd = new OleDbCommand("SELECT Setting FROM tblHR WHERE Item = 'LegacyVer'", conn);
                dread = cmd.ExecuteReader();
                dread.Read();
                fileVersion = (string)dread["Setting"];
                dread.Dispose();
                // Only versions whose first character is 6 to 9 pass; for example "5.0" throws
                // here and the catch turns it into "Unknown".
                if (fileVersion[0] != '6' && fileVersion[0] != '7' && fileVersion[0] != '8' && fileVersion[0] != '9')
                    throw new Exception("This database version is not supported");
            }
            catch(Exception ex)
            {
                form1.LogMessage("Reading file version: " + ex.Message);
                // "Unknown" starts with 'U', so later checks treat the file as neither version 6
                // nor version 8/9.
                fileVersion = "Unknown";
            }

            form1.LogMessage(String.Format("Converting {0} written by Legacy {1}", inputFile, fileVersion));
            if (fileVersion[0] == '8' || fileVersion[0] == '9')
            {
                try
                {
                    // Version 8 and 9 files store media folders as tokenised paths. The [fs122]
                    // row holds the default media folder, and any [MyDocsLFTPath] token in it is
                    // expanded to a fixed subfolder of the user's Documents folder.
                    var cmd = new OleDbCommand("SELECT Setting FROM tblHR WHERE Item = '[fs122]'", conn);
                    dread = cmd.ExecuteReader();
                    dread.Read();
                    defaultMediaFolder = (string)dread["Setting"];
                    dread.Dispose();
                    defaultMediaFolder = Replace(defaultMediaFolder, "[MyDocsLFTPath]",
                        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Legacy Family Tree"),
                        StringComparison.InvariantCultureIgnoreCase);
                }
                catch(Exception ex)
                {
                    form1.LogMessage("Getting default media folder: " + ex.Message);
                }

                try
                {
                    // pathDictionary is static, so it is cleared before refilling to drop folders
                    // from an earlier call. Each IDBP maps to its raw PicPath with tokens still in
                    // place, and GetMediaPath expands them on each lookup.
                    pathDictionary.Clear();
                    var cmd = new OleDbCommand("SELECT * FROM tblBP", conn);
                    dread = cmd.ExecuteReader();
                    while (dread.Read())
                    {
                        int idBPPic = (int)dread["IDBP"];
                        string picPath = (string)dread["PicPath"];
                        pathDictionary[idBPPic] = picPath;
                    }
                    dread.Dispose();
                }
                catch (Exception e)
                {
                    // A failure partway leaves pathDictionary with the rows read so far; media
                    // under the unread ids later fail as missing files.
                    form1.LogMessage("Getting media paths: " + e.Message);
                }
            }

            // In the OLE DB Tables schema the fourth restriction is the table type, so only rows
            // typed "Table" are listed, leaving out views and system tables.
            string[] restrictions = new string[4];
            restrictions[3] = "Table";
            DataTable listTables = conn.GetSchema("Tables", restrictions);

            // The using block closes the SQLite file even if a table copy throws.
            using (var connection = new SQLiteConnection("Data Source=" + outputFile +
                                              ";Version=3;New=True;Compress=True;"))
            {
                if (form1.settings.Tracing) form1.LogMessage("Creating file " + outputFile);
                connection.Open();
                SQLiteCommand mediaCommand = null;

                // With SeparateMediaTable on, media bytes go into one Images table as blobs and
                // tblBR rows carry only ImageId. mediaCommand is built once and reused for every
                // insert, with its parameters later filled by position: ImageId, Image, Thumbnail.
                if (form1.settings.SeparateMediaTable)
                {
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText =
                            "CREATE TABLE Images (ImageId integer PRIMARY KEY AUTOINCREMENT, Image blob, Thumbnail blob)";
                        command.CommandType = CommandType.Text;
                        if (form1.settings.Tracing) form1.LogMessage("Creating table Images");
                        command.ExecuteNonQuery();
                        command.CommandText = "CREATE INDEX Images_ImageId_X ON Images(ImageId)";
                        command.ExecuteNonQuery();
                    }
                    mediaCommand = connection.CreateCommand();
                    mediaCommand.CommandType = CommandType.Text;
                    mediaCommand.CommandText = "INSERT INTO Images VALUES (:ImageId,:Image,:Thumbnail)";
                    mediaCommand.Parameters.Add("ImageId", DbType.Int32);
                    mediaCommand.Parameters.Add("Image", DbType.Binary);
                    mediaCommand.Parameters.Add("Thumbnail", DbType.Binary);
                }

                // Tables are handled in the order GetSchema lists them. tblBP has to be copied
                // before tblBR for imagePaths to hold folders when tblBR media are located.
                for (int i = 0; i < listTables.Rows.Count; i++)
                {
                    // Column 2 of a Tables schema row is TABLE_NAME.
                    string tableName = listTables.Rows[i][2].ToString();
                    // Only five-character names beginning with tbl, such as tblIR, are converted;
                    // tblXYZ or Sheet1 are skipped.
                    if (tableName.StartsWith("tbl") && tableName.Length == 5)
                    {
                        if (form1.settings.Tracing) form1.LogMessage("Converting table to SqLite: " + tableName);
                        // TableDirect with SchemaOnly returns column metadata without reading
                        // rows, one schema row per column. The copy loop sets parameters by index,
                        // so it relies on this order matching the field order of SELECT *.
                        var tableCommand = new OleDbCommand(tableName, conn) { CommandType = CommandType.TableDirect };
                        DataTable schema;
                        using (var schemaReader = tableCommand.ExecuteReader(CommandBehavior.SchemaOnly))
                        {
                            if (form1.settings.Tracing) form1.LogMessage("Reading schema table for " + tableName);
                            schema = schemaReader.GetSchemaTable();
                        }
                        using (var command = connection.CreateCommand())
                        {
                            // The Columns schema of the whole database is fetched for every table
                            // and filtered to this one. Names are renamed exactly as in the schema
                            // loop below so the default lookup by colName matches.
                            DataTable columns = conn.GetSchema("Columns", new string[4]);
                            DataRow[] columnRows = columns.Select("[TABLE_NAME]='" + tableName + "'");
                            var columnDefaults = new Dictionary<string, object>();
                            foreach (DataRow r in columnRows)
                            {
                                string name = (string)r.ItemArray[3];
                                if (name == "Order") name = "OrderX"; // Order is an SQLite reserved word so can't be used as a column name
                                if (name == "References") name = "ReferencesX"; // References is an SQLite reserved word - ReferenceX also used for Legacy table column name
                                // Add throws on a duplicate name. COLUMN_DEFAULT holds the Jet
                                // default expression text or DBNull.
                                columnDefaults.Add(name, r["COLUMN_DEFAULT"]);
                            }

                            // sbCreate, sbInsertCmd and rowCommand.Parameters are built in step,
                            // one entry per source column, so columns, placeholders and parameters
                            // share one order.
                            var sbCreate = new StringBuilder();
                            sbCreate.Append(String.Format("CREATE TABLE {0} (", tableName));

                            // Counts source columns so the primary-key rule can recognise the
                            // first one.
                            int column = 0;
                            using SQLiteCommand rowCommand = connection.CreateCommand();
                            rowCommand.CommandType = CommandType.Text;
                            var sbInsertCmd = new StringBuilder();
                            sbInsertCmd.Append(String.Format("INSERT INTO {0} VALUES (", tableName));
                            string primaryKeyName = null;
                            var columnNames = new List<string>();
                            foreach (DataRow r in schema.Rows)
                            {
                                string colName = (string)r["ColumnName"];
                                // Keeps the names before renaming; the version 6 checks below test
                                // for added columns in this list.
                                columnNames.Add(colName);

                                // Take care of Legacy internal table columns - positional to SQLite reserved keyword
                                if (colName == "Order") colName = "OrderX"; // Order is an SQLite reserved word so can't be used as a column name
                                if (colName == "References") colName = "ReferencesX"; // References is an SQLite reserved word - ReferenceX also used for Legacy table column name

                                // Only int, short and byte map to SQLite integer; every other type
                                // becomes text. For double this is spelt out, and its values are
                                // later written as invariant-culture strings.
                                var colType = (Type)r["DataType"];
                                DbType dbType = DbType.String;
                                string sqlType = "text";
                                if (colType == typeof(int) || colType == typeof(short) || colType == typeof(byte))
                                {
                                    dbType = DbType.Int32;
                                    sqlType = "integer";
                                }
                                else if (colType == typeof(double))
                                {
                                    dbType = DbType.String;
                                    sqlType = "text";
                                }

                                // The parameter takes the renamed column name, so for Order both
                                // the placeholder and the parameter are :OrderX.
                                rowCommand.Parameters.Add(colName, dbType);
                                var allowNulls = (bool)r["AllowDBNull"];
                                var isUnique = (bool)r["IsUnique"];
                                // A comma is added before every entry except the first, which is
                                // detected by the builder still ending in the opening parenthesis;
                                // after "CREATE TABLE tblIR (" the first column gets no comma.
                                if (sbCreate[sbCreate.Length - 1] != '(') sbCreate.Append(", ");
                                sbCreate.Append(String.Format("{0} {1}", colName, sqlType));
                                if (sbInsertCmd[sbInsertCmd.Length - 1] != '(') sbInsertCmd.Append(", ");
                                sbInsertCmd.Append(String.Format(":{0}", colName));
                                bool isPrimaryKey = false;
                                // tblIR and tblMR are keyed on their ID column. Other tables take
                                // their first column as key, except the listed tables, which get
                                // no primary key.
                                if (tableName == "tblIR" || tableName == "tblMR")
                                {
                                    if (colName == "ID") isPrimaryKey = true;
                                }
                                else
                                    if (column == 0
                                        && tableName != "tblDM"
                                        && tableName != "tblHR"
                                        && tableName != "tblIV"
                                        && tableName != "tblXI"
                                        && tableName != "tblXM"
                                        && tableName != "tblFS"
                                        && tableName != "tblFX") isPrimaryKey = true;

                                // SQLite accepts AUTOINCREMENT only on an INTEGER PRIMARY KEY, so
                                // this relies on the key column having mapped to integer above.
                                if (isPrimaryKey)
                                {
                                    sbCreate.Append(" PRIMARY KEY AUTOINCREMENT");
                                    // Remembered so that no separate index is built on the key
                                    // column.
                                    primaryKeyName = colName;
                                }

                                // A Jet default is copied with double quotes turned into single
                                // quotes, so a default of "" becomes ''. A column whose default is
                                // not a string gets no DEFAULT, and text columns missing from the
                                // Columns schema default to ''.
                                if (columnDefaults.ContainsKey(colName))
                                {
                                    var defVal = columnDefaults[colName] as string;
                                    if (defVal != null)
                                        sbCreate.Append(String.Format(" DEFAULT {0}", defVal.Replace("\"", "'")));
                                }
                                else if (sqlType == "text")
                                    sbCreate.Append(" DEFAULT ''");
                                column++;
                            }

                            // tblBR gains three columns after its source ones. Image and Thumbnail
                            // hold base64 text when media are stored inline. ImageId points into
                            // Images when media are stored separately, is 0 for no media and -1
                            // for a URL.
                            if (tableName == "tblBR")
                            {
                                sbCreate.Append(", Image text");
                                sbInsertCmd.Append(",:Image");
                                rowCommand.Parameters.Add("Image", DbType.String);
                                sbCreate.Append(", Thumbnail text");
                                sbInsertCmd.Append(",:Thumbnail");
                                rowCommand.Parameters.Add("Thumbnail", DbType.String);
                                sbCreate.Append(", ImageId integer");
                                sbInsertCmd.Append(",:ImageId");
                                rowCommand.Parameters.Add("ImageId", DbType.Int32);
                            }
                            else if (tableName == "tblCR" && fileVersion[0] == '6')
                            {
                                // Version 6 files may lack columns that later versions have, so
                                // missing ones are appended to keep the output schema uniform. The
                                // copy loop fills only the first fields.Length parameters, so no
                                // source value maps to these columns.
                                if (!columnNames.Contains("CPDadPrivate"))
                                {
                                    sbCreate.Append(", CPDadPrivate integer");
                                    sbInsertCmd.Append(",:CPDadPrivate");
                                    rowCommand.Parameters.Add("CPDadPrivate", DbType.Int32);
                                }
                                if (!columnNames.Contains("CPMomPrivate"))
                                {
                                    sbCreate.Append(", CPMomPrivate integer");
                                    sbInsertCmd.Append(",:CPMomPrivate");
                                    rowCommand.Parameters.Add("CPMomPrivate", DbType.Int32);
                                }
                            }
                            else if (tableName == "tblIR" && fileVersion[0] == '6')
                            {
                                if (!columnNames.Contains("FSID"))
                                {
                                    sbCreate.Append(", FSID text");
                                    sbInsertCmd.Append(",:FSID");
                                    rowCommand.Parameters.Add("FSID", DbType.String);
                                }
                            }
                            else if (tableName == "tblMR" && fileVersion[0] == '6')
                            {
                                if (!columnNames.Contains("Private"))
                                {
                                    sbCreate.Append(", Private integer");
                                    sbInsertCmd.Append(",:Private");
                                    rowCommand.Parameters.Add("Private", DbType.Int32);
                                }
                            }


                            sbCreate.Append(");");
                            sbInsertCmd.Append(");");
                            command.CommandText = sbCreate.ToString();
                            rowCommand.CommandText = sbInsertCmd.ToString();
                            command.CommandType = CommandType.Text;
                            if (form1.settings.Tracing) form1.LogMessage("Creating table " + tableName);
                            // The table is created before its indexes and data.
                            command.ExecuteNonQuery();

                            DataTable dataTableIndex;
                            {
                                {
                                    DataRow[] indexRows;
                                    restrictions = new string[4];
                                    // The Indexes schema of the whole database is read for every
                                    // table and filtered to this table by name.
                                    dataTableIndex = conn.GetSchema("Indexes", restrictions);
                                    if (dataTableIndex.Rows.Count > 0)
                                    {
                                        indexRows = dataTableIndex.Select("[TABLE_NAME]='" + tableName + "'");
                                        if (indexRows != null)
                                            foreach (DataRow indexRow in indexRows)
                                            {
                                                string indexColumn = System.Convert.ToString(indexRow["COLUMN_NAME"]);
                                                // Only non-key columns whose names begin with ID are
                                                // indexed, with names like tblER_IDIR_X. IF NOT
                                                // EXISTS absorbs a column that appears in several
                                                // Jet indexes.
                                                if (indexColumn != primaryKeyName && indexColumn.StartsWith("ID"))
                                                {
                                                    command.CommandText =
                                                        String.Format("CREATE INDEX IF NOT EXISTS {0}_{1}_X ON {0}({1})", tableName,
                                                            indexColumn);
                                                    command.ExecuteNonQuery();
                                                }
                                            }
                                    }

                                    if (form1.settings.Tracing) form1.LogMessage("Copying data to " + tableName);
                                    var cmdsel = new OleDbCommand(string.Format("SELECT * FROM {0}", tableName), conn);
                                    dread = cmdsel.ExecuteReader();

                                    // All rows of one table are inserted in a single transaction.
                                    // Leaving the using block without Commit, as the cancel breaks
                                    // do, rolls that table back.
                                    using (var transaction = connection.BeginTransaction())
                                    {
                                        int rowCount = 0;
                                        int imageCount = 0;
                                        while (dread.Read())
                                        {
                                            rowCount++;
                                            // The label is refreshed every 100 rows and its return
                                            // value becomes the cancel flag, which is checked on
                                            // every row.
                                            if (rowCount % 100 == 0)
                                                cancelled = form1.SetLabelAction(string.Format("Converting {0} to SQLite: {1} - {2} records", Path.GetFileNameWithoutExtension(inputFile), tableName,
                                                    rowCount));
                                            if (cancelled) break;
                                            Cursor.Current = Cursors.WaitCursor;
                                            var fields = new object[dread.VisibleFieldCount];
                                            dread.GetValues(fields);
                                            // Rows with IDIR or IDMR 0 are not counted; those rows
                                            // hold the next-ID counters read further down.
                                            if (tableName == "tblIR" && ((int)dread["IDIR"]) != 0)
                                                individuals++;
                                            else
                                                if (tableName == "tblMR" && ((int)dread["IDMR"]) != 0)
                                                families++;
                                            for (int j = 0; j < fields.Length; j++)
                                            {
                                                // Each field is converted for the parameter at the
                                                // same index. Strings pass through. DBNull becomes
                                                // "" for text parameters and 0 otherwise. Doubles
                                                // become invariant-culture text such as "1.5"
                                                // whatever the user's decimal separator. Anything
                                                // else, ints and dates included, is passed as its
                                                // ToString text.
                                                object value = fields[j];
                                                if (value is string)
                                                {
                                                    // Note-like columns, matched by parameter name, have
                                                    // their markup converted: « and » become < and >,
                                                    // then a literal <tab> becomes a tab. The order
                                                    // matters: "a«tab»b" becomes "a<tab>b" and then a, a
                                                    // tab character, and b.
                                                    if (rowCommand.Parameters[j].ParameterName.Contains("Note")
                                                        || rowCommand.Parameters[j].ParameterName == "ReferencesX"
                                                        || rowCommand.Parameters[j].ParameterName == "Medical"
                                                        || (rowCommand.Parameters[j].ParameterName == "Desc" && tableName == "tblER")
                                                        || rowCommand.Parameters[j].ParameterName == "SrcNote"
                                                        || rowCommand.Parameters[j].ParameterName == "SrcText"
                                                        || rowCommand.Parameters[j].ParameterName == "SrcDetNote"
                                                        || rowCommand.Parameters[j].ParameterName == "SrcDetText")
                                                    {
                                                        var noteText = new StringBuilder((string)value);
                                                        noteText.Replace("«", "<");
                                                        noteText.Replace("»", ">");
                                                        noteText.Replace("<tab>", "\t");
                                                        value = noteText.ToString();
                                                    }
                                                    rowCommand.Parameters[j].Value = value;
                                                }
                                                else if (value is DBNull)
                                                {
                                                    if (rowCommand.Parameters[j].DbType == DbType.String)
                                                        rowCommand.Parameters[j].Value = "";
                                                    else
                                                        rowCommand.Parameters[j].Value = 0;
                                                }
                                                else if (value is double)
                                                    rowCommand.Parameters[j].Value = ((double)value).ToString(CultureInfo.InvariantCulture);
                                                else
                                                    rowCommand.Parameters[j].Value = value.ToString();
                                            }

                                            // The IDIR 0 row holds the next individual number in
                                            // its IDAR column, and every other row can raise
                                            // maximumIndividual. The tblMR branch does the same
                                            // with IDMR and IDTRSeal.
                                            if (tableName == "tblIR")
                                            {
                                                int individualId = (int)dread["IDIR"];
                                                if (individualId == 0)
                                                    nextIndividual = (int)dread["IDAR"];
                                                else if (individualId > maximumIndividual)
                                                        maximumIndividual = individualId;
                                            } else
                                                if (tableName == "tblMR")
                                                {
                                                    int familyId = (int)dread["IDMR"];
                                                    if (familyId == 0)
                                                        nextFamily = (int)dread["IDTRSeal"];
                                                    else
                                                        if (familyId > maximumFamily)
                                                            maximumFamily = familyId;
                                                }
                                                else if (tableName == "tblBP")
                                                {
                                                    try
                                                    {
                                                        // fields[0] and fields[1] are taken as the tblBP id
                                                        // and folder, and only folders that exist are kept.
                                                        // A duplicate id makes Add throw, a non-string path
                                                        // fails the cast, and either case is silently
                                                        // skipped.
                                                        if (Directory.Exists((string)fields[1]))
                                                            imagePaths.Add((int)fields[0], (string)fields[1]);
                                                    }
                                                    catch (Exception)
                                                    {
                                                    }
                                                }
                                                else if (tableName == "tblBR")
                                                {
                                                    // PicType, IDType and PicPref are cast straight to
                                                    // byte, so they must be byte columns in the source
                                                    // or the cast throws out of Convert.
                                                    var picType = (byte)dread["PicType"];
                                                    // Rows whose media the settings exclude are still
                                                    // inserted, with empty Image and Thumbnail and
                                                    // ImageId 0.
                                                    if (!CheckMediaCopy(picType, (byte)dread["IDType"], (byte)dread["PicPref"]))
                                                    {
                                                        rowCommand.Parameters["Image"].Value = "";
                                                        rowCommand.Parameters["Thumbnail"].Value = "";
                                                        rowCommand.Parameters["ImageId"].Value = 0;
                                                    }
                                                    else
                                                    {
                                                        imageCount++;
                                                        // Every tenth media file refreshes the label; a
                                                        // cancel here leaves the row loop before this row is
                                                        // inserted.
                                                        if (imageCount % 10 == 0)
                                                        {
                                                            cancelled = form1.SetLabelAction(string.Format(
                                                                "Converting {0} to SqLite: tblBR (encoding media: {1})",
                                                                Path.GetFileNameWithoutExtension(inputFile),
                                                                imageCount));
                                                            if (cancelled) break;
                                                        }

                                                        // Pictures take their file name from PicName and
                                                        // their folder id from IDBPPic, and URLs take
                                                        // PicSoundNameURL. Sound, video and documents take
                                                        // PicSoundName, with PicName as an optional capture
                                                        // image, both under IDBPSound.
                                                        string captureFileName = "";
                                                        string mediaFileName = null;
                                                        int idBPPic = 0;
                                                        if (picType == (byte)PicType.Picture)
                                                        {
                                                            mediaFileName = dread["PicName"] as string;
                                                            idBPPic = (int)dread["IDBPPic"];
                                                        }
                                                        else if (picType == (byte)PicType.Url)
                                                            mediaFileName = dread["PicSoundNameURL"] as string;
                                                        else
                                                        {
                                                            mediaFileName = dread["PicSoundName"] as string;
                                                            captureFileName = dread["PicName"] as string;
                                                            idBPPic = (int)dread["IDBPSound"];
                                                        }

                                                        if (string.IsNullOrEmpty(mediaFileName))
                                                            continue;
                                                        else
                                                        {
                                                            // Get essential media details

                                                            if (!string.IsNullOrEmpty(mediaFileName) && picType != (byte)PicType.Url)
                                                            {
                                                                string mediaPath = null;

                                                                try
                                                                {
                                                                    // GetMediaPath returns null when a version 8/9
                                                                    // folder id is unknown, and "" when the older search
                                                                    // finds nothing. Both are reported as a missing file
                                                                    // and counted as an error.
                                                                    mediaPath = GetMediaPath(idBPPic, mediaFileName, imagePaths);
                                                                    if (mediaPath == null || mediaPath.Length == 0)
                                                                        throw new Exception(String.Format("Media file {0} missing",
                                                                            mediaFileName));
                                                                    var mediaID = 0;
                                                                    bool mediaIdAssigned = false;
                                                                    string originalImage = "";
                                                                    string thumbnailImage = "";
                                                                    byte[] originalImageBytes = null;
                                                                    byte[] thumbnailImageBytes = null;

                                                                    // Separate storage looks the resolved path up in
                                                                    // mediaIDs. A hit reuses that Images row and skips
                                                                    // reading the file, and a miss takes the next id, so
                                                                    // the first three distinct files get 1, 2 and 3.
                                                                    if (form1.settings.SeparateMediaTable)
                                                                    {
                                                                        if (mediaIDs.ContainsKey(mediaPath))
                                                                        {
                                                                            mediaID = mediaIDs[mediaPath];
                                                                            mediaIdAssigned = true;
                                                                        }
                                                                        else
                                                                        {
                                                                            mediaID = nextMediaID++;
                                                                            mediaIDs[mediaPath] = mediaID;
                                                                        }

                                                                    }

                                                                    // File contents are read only for a new path in
                                                                    // separate storage, and for every row in inline
                                                                    // storage.
                                                                    if (!mediaIdAssigned)
                                                                    {
                                                                        if (picType == (byte)PicType.Picture)
                                                                        {
                                                                            Image sourceImage;
                                                                            try
                                                                            {
                                                                                // Errors from loading the picture are rewrapped with
                                                                                // the path so the log message names the file.
                                                                                sourceImage = Image.FromFile(mediaPath);
                                                                            }
                                                                            catch (FileNotFoundException ex)
                                                                            {
                                                                                throw new Exception(String.Format("Picture file not found: {0}",
                                                                                    ex.Message));
                                                                            }
                                                                            catch (Exception ex)
                                                                            {
                                                                                throw new Exception(String.Format(
                                                                                    "Error reading picture file {0}: {1}", mediaPath,
                                                                                    ex.Message));
                                                                            }

                                                                            // The picture is scaled to fit a square of
                                                                            // resolution pixels and is never enlarged. With
                                                                            // resolution 800, 1600x1200 gives 800 by
                                                                            // 1200*800/1600 = 600. For 1200x1600 the height
                                                                            // first comes out at 1066, which is over 800, so the
                                                                            // result is 600x800. A 400x300 image stays 400x300.
                                                                            int screenX = resolution;
                                                                            int screenY = resolution;
                                                                            int actualX = screenX;
                                                                            if (sourceImage.Width <= actualX)
                                                                                actualX = sourceImage.Width;
                                                                            int actualY = sourceImage.Height * actualX / sourceImage.Width;
                                                                            if (actualY > screenY)
                                                                            {
                                                                                actualX = sourceImage.Width * screenY / sourceImage.Height;
                                                                                actualY = screenY;
                                                                            }

                                                                            try
                                                                            {
                                                                                // The resized copy is drawn with bicubic
                                                                                // interpolation into a new bitmap and saved as JPEG.
                                                                                // The stream is rewound before its full length is
                                                                                // read back into originalImageBytes.
                                                                                var bitmap = new Bitmap(actualX, actualY);
                                                                                var graphics =
                                                                                    Graphics.FromImage(bitmap);
                                                                                graphics.InterpolationMode =
                                                                                    InterpolationMode.HighQualityBicubic;
                                                                                graphics.DrawImage(sourceImage, 0, 0, actualX,
                                                                                    actualY);
                                                                                graphics.Dispose();
                                                                                using (var ms = new MemoryStream())
                                                                                {
                                                                                    bitmap.Save(ms, ImageFormat.Jpeg);
                                                                                    ms.Seek(0, SeekOrigin.Begin);
                                                                                    using (var reader = new BinaryReader(ms))
                                                                                    {
                                                                                        originalImageBytes = reader.ReadBytes((int)ms.Length);
                                                                                    }
                                                                                }
                                                                                bitmap.Dispose();

                                                                                // Create the thumbnail
                                                                                float scaleX = 64.0f / sourceImage.Width;
                                                                                // The thumbnail scale is the larger of the two
                                                                                // ratios, so the shorter side becomes 64 pixels;
                                                                                // 1600x1200 gives scale 64/1200 and an 85x64
                                                                                // thumbnail.
                                                                                float scaleY = 64.0f / sourceImage.Height;
                                                                                float scale = Math.Max(scaleX, scaleY);
                                                                                actualX = (int)(sourceImage.Width * scale);
                                                                                actualY = (int)(sourceImage.Height * scale);
                                                                                // The thumbnail is taken from the original image,
                                                                                // not from the resized bitmap, and saved as JPEG.
                                                                                using (Image thumbnail = sourceImage.GetThumbnailImage(actualX, actualY, null, IntPtr.Zero))
                                                                                using (var ms = new MemoryStream())
                                                                                {
                                                                                    thumbnail.Save(ms, ImageFormat.Jpeg);
                                                                                    ms.Seek(0, SeekOrigin.Begin);
                                                                                    using (var reader = new BinaryReader(ms))
                                                                                    {
                                                                                        thumbnailImageBytes = reader.ReadBytes((int)ms.Length);
                                                                                    }
                                                                                }
                                                                            }
                                                                            catch (Exception ex)
                                                                            {
                                                                                throw new Exception(String.Format(
                                                                                    "Error reformatting picture {0}: {1}", mediaPath,
                                                                                    ex.Message));
                                                                            }
                                                                            finally
                                                                            {
                                                                                // The source image is disposed on every path out of
                                                                                // the try, including the rethrow.
                                                                                sourceImage.Dispose();
                                                                            }

                                                                            // Base64 strings are used for inline storage;
                                                                            // separate storage writes the raw byte arrays
                                                                            // instead.
                                                                            originalImage = System.Convert.ToBase64String(originalImageBytes);
                                                                            thumbnailImage =
                                                                                System.Convert.ToBase64String(thumbnailImageBytes);
                                                                        }
                                                                        else
                                                                        {
                                                                            // Documents and sound files
                                                                            try
                                                                            {
                                                                                var fileInfo = new FileInfo(mediaPath);
                                                                                // Size limits count decimal megabytes, so a
                                                                                // MaxDocumentSize of 5 allows up to 5,000,000 bytes.
                                                                                // A missing file makes FileInfo.Length throw
                                                                                // FileNotFoundException, which the catch below
                                                                                // reports.
                                                                                if (picType == (byte)PicType.Document && fileInfo.Length > (form1.settings.MaxDocumentSize * 1000000))
                                                                                {
                                                                                    throw new Exception(String.Format("Document file {0} exceeds maximum length",
                                                                                        mediaPath));
                                                                                }
                                                                                if (picType == (byte)PicType.Sound && fileInfo.Length > (form1.settings.MaxAudioSize * 1000000))
                                                                                {
                                                                                    throw new Exception(String.Format("Audio file {0} exceeds maximum length",
                                                                                        mediaPath));
                                                                                }
                                                                                if (picType == (byte)PicType.Video && fileInfo.Length > (form1.settings.MaxVideoSize * 1000000))
                                                                                {
                                                                                    throw new Exception(String.Format("Video file {0} exceeds maximum length",
                                                                                        mediaPath));
                                                                                }
                                                                                // Non-picture files are stored byte for byte,
                                                                                // without resizing.
                                                                                originalImageBytes = File.ReadAllBytes(mediaPath);
                                                                                originalImage = System.Convert.ToBase64String(originalImageBytes);
                                                                                // The capture image is looked up under the same
                                                                                // IDBPSound folder id. Any failure leaves the
                                                                                // thumbnail as "" for inline storage or null in the
                                                                                // Images table.
                                                                                try
                                                                                {
                                                                                    string capturePath = GetMediaPath((int)dread["IDBPSound"],
                                                                                        captureFileName, imagePaths);
                                                                                    thumbnailImageBytes = File.ReadAllBytes(capturePath);
                                                                                    thumbnailImage = System.Convert.ToBase64String(thumbnailImageBytes);
                                                                                }
                                                                                catch { } // Captions are optional
                                                                            }
                                                                            catch (FileNotFoundException ex)
                                                                            {
                                                                                throw new Exception(String.Format("Media file not found: {0}",
                                                                                    ex.Message));
                                                                            }
                                                                            catch (Exception ex)
                                                                            {
                                                                                throw new Exception(String.Format(
                                                                                    "Error reading media file {0}: {1}", mediaPath,
                                                                                    ex.Message));
                                                                            }
                                                                        }
                                                                    }

                                                                    if (form1.settings.SeparateMediaTable)
                                                                    {
                                                                        if (!mediaIdAssigned)
                                                                        {
                                                                            // Parameters are set by position, in the order they
                                                                            // were added: ImageId, Image, Thumbnail.
                                                                            mediaCommand.Parameters[0].Value = mediaID;
                                                                            mediaCommand.Parameters[1].Value = originalImageBytes;
                                                                            mediaCommand.Parameters[2].Value = thumbnailImageBytes;
                                                                            mediaCommand.ExecuteNonQuery();
                                                                            // In separate storage the ok counts rise once per
                                                                            // distinct file; inline storage below counts each
                                                                            // row.
                                                                            if (picType == (byte)PicType.Picture)
                                                                                okPictures++;
                                                                            else if (picType == (byte)PicType.Document)
                                                                                okDocuments++;
                                                                            else if (picType == (byte)PicType.Sound)
                                                                                okAudio++;
                                                                            else if (picType == (byte)PicType.Video)
                                                                                okVideo++;
                                                                        }
                                                                        // The row stores no media text and points at the
                                                                        // shared Images row, including when the id was
                                                                        // reused.
                                                                        rowCommand.Parameters["Image"].Value = "";
                                                                        rowCommand.Parameters["Thumbnail"].Value = "";
                                                                        rowCommand.Parameters["ImageId"].Value = mediaID;
                                                                    }
                                                                    else
                                                                    {
                                                                        // Inline storage puts the base64 text in the row and
                                                                        // leaves ImageId 0.
                                                                        rowCommand.Parameters["Image"].Value = originalImage;
                                                                        rowCommand.Parameters["Thumbnail"].Value = thumbnailImage;
                                                                        rowCommand.Parameters["ImageId"].Value = 0;
                                                                        if (picType == (byte)PicType.Picture)
                                                                            okPictures++;
                                                                        else if (picType == (byte)PicType.Document)
                                                                            okDocuments++;
                                                                        else if (picType == (byte)PicType.Sound)
                                                                            okAudio++;
                                                                        else if (picType == (byte)PicType.Video)
                                                                            okVideo++;
                                                                    }
                                                                }
                                                                catch (Exception ex)
                                                                {
                                                                    // A failed media file still leaves its row inserted,
                                                                    // with empty media fields and ImageId 0. Removing
                                                                    // the path from mediaIDs makes a later row for the
                                                                    // same file try again instead of reusing an id whose
                                                                    // Images row was never written. The consumed id
                                                                    // number is not handed out again.
                                                                    errors++;
                                                                    form1.LogMessage(ex.Message);
                                                                    rowCommand.Parameters["Image"].Value = "";
                                                                    rowCommand.Parameters["Thumbnail"].Value = "";
                                                                    rowCommand.Parameters["ImageId"].Value = 0;
                                                                    if (mediaPath != null && mediaIDs.ContainsKey(mediaPath))
                                                                        mediaIDs.Remove(mediaPath);
                                                                }
                                                            }
                                                            else if (picType == (byte)PicType.Url)
                                                            {
                                                                // URL rows get ImageId -1 and no stored content, and
                                                                // are not counted in any ok total.
                                                                rowCommand.Parameters["Image"].Value = "";
                                                                rowCommand.Parameters["Thumbnail"].Value = "";
                                                                rowCommand.Parameters["ImageId"].Value = -1;
                                                            }
                                                        }
                                                    }
                                                }

                                            // One insert per source row, reusing the same command
                                            // with this row's values written over the previous
                                            // ones.
                                            rowCommand.ExecuteNonQuery();
                                        }
                                        dread.Dispose();

                                        // tblHR gets one extra row after its copy, inside the same
                                        // transaction, with Item FAMILIES_READONLY and Setting '1'
                                        // or '0' from readOnly.
                                        if (tableName == "tblHR")
                                        {
                                            command.CommandText =
                                                String.Format("INSERT INTO tblHR (Item, Setting) VALUES ('FAMILIES_READONLY', '{0}')",
                                                    readOnly ? "1" : "0");
                                            command.ExecuteNonQuery();
                                        }

                                        // This break and the one below leave the table loop, so
                                        // the transaction is disposed without a commit.
                                        if (cancelled) break;
                                        if (form1.settings.Tracing) form1.LogMessage("Copied data to " + tableName);

                                        // When the stored next-individual counter differs from the
                                        // largest IDIR plus one, it is rewritten in the row with
                                        // ID 1. With IDIR values up to 250 and a stored IDAR of
                                        // 260, IDAR becomes 251.
                                        if (tableName == "tblIR" && nextIndividual != (maximumIndividual + 1))
                                        {
                                            // Skip records that were once present but subsequently deleted
                                            command.CommandText = String.Format("UPDATE tblIR SET IDAR = {0} WHERE ID = 1",
                                                maximumIndividual + 1);
                                            command.ExecuteNonQuery();
                                        }
                                        // The same repair for families, writing the largest IDMR
                                        // plus one into IDTRSeal.
                                        if (tableName == "tblMR" && nextFamily != (maximumFamily + 1))
                                        {
                                            command.CommandText = String.Format("UPDATE tblMR SET IDTRSeal = {0} WHERE ID = 1",
                                                maximumFamily + 1);
                                            command.ExecuteNonQuery();
                                        }

                                        // A final label update shows the full row count and gives
                                        // a last chance to cancel before the commit.
                                        cancelled = form1.SetLabelAction(string.Format("Converting {0} to SQLite: {1} - {2} records", Path.GetFileNameWithoutExtension(inputFile), tableName,
                                            rowCount));
                                        if (cancelled) break;
                                        if (form1.settings.Tracing) form1.LogMessage("Committing transaction");
                                        transaction.Commit();
                                    }
                                }
                            }
                        }
                        // Progress is the share of schema rows walked, skipped tables included.
                        // Row 5 of 20 reports (4+1)*100/20 = 25.
                        cancelled = updateProgress.Invoke((i + 1) * 100 / listTables.Rows.Count);
                        if (cancelled) break;
                    }
                }

                // Progress is set to 100 even after a cancel, and the returned flag is ignored
                // here.
                updateProgress.Invoke(100);
                
                if (form1.settings.Tracing) form1.LogMessage("Closing SQLite file");
                connection.Close();
                connection.Dispose();
            }

            conn.Close();
            conn.Dispose();

            // Forces collection and finalization of objects left undisposed during the run, such
            // as the OLE DB commands, before the method returns.
            GC.Collect();
            GC.WaitForPendingFinalizers();

            // The cancel exception is raised only after both connections are closed. The output
            // file keeps every table committed before the cancel.
            if (cancelled) throw new Exception("Transfer was cancelled by user");
            if (form1.settings.Tracing) form1.LogMessage("Conversion complete");
            var sb = new StringBuilder();
            sb.Append(String.Format("{0} errors, {1} individuals, {2} families", errors, individuals, families));
            // Each media count is reported only when its kind is enabled for copying.
            if (form1.settings.CopyPictures) sb.Append(String.Format(", {0} pictures", okPictures));
            if (form1.settings.CopyDocuments) sb.Append(String.Format(", {0} documents", okDocuments));
            if (form1.settings.CopyAudio) sb.Append(String.Format(", {0} sound files", okAudio));
            if (form1.settings.CopyVideo) sb.Append(String.Format(", {0} video files", okVideo));
            return sb.ToString();
        }

        /// <summary>
        /// The values match the PicType byte column of tblBR and are compared after casting to
        /// byte.
        /// </summary>
        private enum PicType
        {
            Picture = 0,
            Sound = 1,
            Video = 2,
            Document = 3,
            Url = 4
        }

        /// <summary>
        /// Maps tblBP IDBP to raw PicPath for version 8/9 files. Convert clears and fills it, and
        /// GetMediaPath reads it.
        /// </summary>
        private static Dictionary<int, string> pathDictionary = new Dictionary<int, string>();

        /// <summary>
        /// For version 8/9 it expands the tokens in the folder stored for idBPPic and combines the
        /// result with filename, without checking that the file exists. Otherwise it tries, in this
        /// order, the imagePaths folder for idBPPic, LegacyPath, its Pictures subfolder, the user's
        /// default picture folder and every imagePaths folder, and returns the first file that
        /// exists or "".
        /// </summary>
        private static string GetMediaPath(int idBPPic, string filename, Dictionary<int, string> imagePaths)
        {
            if (fileVersion[0] == '8' || fileVersion[0] == '9')
            {
                if (!pathDictionary.ContainsKey(idBPPic))
                    return null;

                string mediaFolder = pathDictionary[idBPPic];
                // Tokens are replaced case-insensitively, in this order. A token whose value is
                // null is simply removed, because StringBuilder.Append adds nothing for null.
                mediaFolder = Replace(mediaFolder, "[Default Media Folder]", defaultMediaFolder,
                        StringComparison.InvariantCultureIgnoreCase);
                mediaFolder = Replace(mediaFolder, "[My Documents]", Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                    StringComparison.InvariantCultureIgnoreCase);
                mediaFolder = Replace(mediaFolder, "[Family File Folder]", familyFileFolder,
                    StringComparison.InvariantCultureIgnoreCase);
                mediaFolder = Replace(mediaFolder, "[My Pictures]", Environment.GetFolderPath(Environment.SpecialFolder.MyPictures),
                    StringComparison.InvariantCultureIgnoreCase);
                mediaFolder = Replace(mediaFolder, "[Desktop]", Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
                    StringComparison.InvariantCultureIgnoreCase);
                mediaFolder = Replace(mediaFolder, "[MyDocsLFTPath]",
                        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Legacy Family Tree"),
                        StringComparison.InvariantCultureIgnoreCase);
                mediaFolder = Replace(mediaFolder, "[AppPath]", form1.settings.LegacyPath,
                    StringComparison.InvariantCultureIgnoreCase);
                // Trailing backslashes are trimmed before combining, so "D:\Media\\" becomes
                // "D:\Media".
                if (!String.IsNullOrEmpty(mediaFolder))
                    while (mediaFolder[mediaFolder.Length - 1] == '\\') mediaFolder = mediaFolder.Substring(0, mediaFolder.Length - 1);
                return Path.Combine(mediaFolder, filename);
            }

            string mediaPath;
            // For older files, the folder recorded for this tblBP id is tried first.
            if (imagePaths.ContainsKey(idBPPic))
            {
                mediaPath = imagePaths[idBPPic];
                if (!String.IsNullOrEmpty(mediaPath))
                {
                    mediaPath = Path.Combine(mediaPath, filename);
                    if (File.Exists(mediaPath)) return mediaPath;
                }
            }

            // The LegacyPath setting is the second place searched.
            mediaPath = form1.settings.LegacyPath;
            if (!String.IsNullOrEmpty(mediaPath))
            {
                mediaPath = Path.Combine(mediaPath, filename);
                if (File.Exists(mediaPath)) return mediaPath;
            }

            // The Pictures subfolder of LegacyPath is the third place searched.
            mediaPath = Path.Combine(form1.settings.LegacyPath, "Pictures");
            if (!String.IsNullOrEmpty(mediaPath))
            {
                mediaPath = Path.Combine(mediaPath, filename);
                if (File.Exists(mediaPath)) return mediaPath;
            }

            // The fourth place is the folder stored under form1.DefaultPicturePath, read through
            // GetUserSetting.
            mediaPath = form1.GetUserSetting(form1.DefaultPicturePath);
            if (!String.IsNullOrEmpty(mediaPath))
            {
                mediaPath = Path.Combine(mediaPath, filename);
                if (File.Exists(mediaPath)) return mediaPath;
            }

            mediaPath = "";
            // Last resort: every tblBP folder gathered so far. A folder that makes Path.Combine
            // throw, such as one with invalid characters, is skipped.
            foreach (var folder in imagePaths.Values)
            {
                try
                {
                    var candidatePath = Path.Combine(folder, filename);
                    if (File.Exists(candidatePath))
                    {
                        mediaPath = candidatePath;
                        break;
                    }
                }
                catch (Exception)
                {
                }
            }

            // An empty string means not found, which Convert reports as a missing file.
            return mediaPath;
        }

        /// <summary>
        /// Decides from the settings whether a tblBR row's media is copied, first by media kind and
        /// then by the IDType of the record it is attached to.
        /// </summary>
        private static bool CheckMediaCopy(byte picType, byte idType, byte picPref)
        {
            // IDType codes grouped by the settings that govern them: events by CopyEventPictures,
            // sources by CopySourcePictures, places by CopyPlacePictures, and 0 by
            // CopyIndividualPictures.
            var events = new List<int> { 1, 2, 3, 4, 20, 30, 50, 72 };
            var sources = new List<int> { 40, 41 };
            var places = new List<int> { 70, 71 };
            // Pictures need CopyPictures, and with CopyPreferredPicturesOnly also a nonzero
            // PicPref. Documents, sound and video each need their own Copy setting, and URL rows
            // pass this stage unconditionally.
            if (picType == (byte)PicType.Picture)
            {
                if (!form1.settings.CopyPictures) return false;
                if (form1.settings.CopyPreferredPicturesOnly && picPref == 0) return false;
            }
            else if (picType == (byte)PicType.Document && !form1.settings.CopyDocuments)
                return false;
            else
                if (picType == (byte)PicType.Sound && !form1.settings.CopyAudio)
                    return false;
                else
                    if (picType == (byte)PicType.Video && !form1.settings.CopyVideo)
                        return false;

            // An IDType in none of the groups, such as 10, is copied once the media-kind check
            // passes; 30 with CopyEventPictures off is not.
            if (idType == 0 && !form1.settings.CopyIndividualPictures)
                return false;
            if (events.Contains(idType) && !form1.settings.CopyEventPictures)
                return false;
            if (sources.Contains(idType) && !form1.settings.CopySourcePictures)
                return false;
            if (places.Contains(idType) && !form1.settings.CopyPlacePictures)
                return false;
            return true;
        }

        /// <summary>
        /// Replaces every occurrence of oldValue, matched with the given comparison, by newValue,
        /// scanning left to right. Replace("[desktop]\x", "[Desktop]", "C:\U",
        /// InvariantCultureIgnoreCase) returns "C:\U\x".
        /// </summary>
        public static string Replace(string str, string oldValue, string newValue, StringComparison comparison)
        {
            StringBuilder sb = new StringBuilder();

            int previousIndex = 0;
            int index = str.IndexOf(oldValue, comparison);
            while (index != -1)
            {
                // Copies the text between the previous match and this one, then the replacement;
                // previousIndex then moves past the match.
                sb.Append(str.Substring(previousIndex, index - previousIndex));
                sb.Append(newValue);
                index += oldValue.Length;

                previousIndex = index;
                // The search resumes after the match, so text inserted from newValue is never
                // matched again.
                index = str.IndexOf(oldValue, index, comparison);
            }
            // Appends the tail after the last match, or the whole string when nothing matched.
            sb.Append(str.Substring(previousIndex));
            return sb.ToString();
        }
    }
}
