/*
 * Converts genealogy data between a family file (.fdb or .ged) and a SQLite file for a device, in
 * both directions. The window asks for input and output files with dialogs and saves the chosen
 * folders and names in Settings. It then passes one conversion to RunConversion. The converters
 * run inside that call and report back through SetLabelAction and the progress delegate, which
 * pump window messages and return the Cancel flag. SqliteToFdb fills a copy of a blank .fdb
 * template table by table, building one INSERT per SQLite row and writing pictures to disk. It
 * keeps its counters and picture folder in static fields that each Convert call resets.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.OleDb;
using System.Data.SQLite;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;
using Mono.Zeroconf;


namespace FamiliesSync
{
    /// <summary>
    /// The main window. It runs the converters on its own thread: SetLabelAction and the progress
    /// delegate let the window repaint and carry the user's Cancel back to them.
    /// </summary>
    public partial class Form1 : Form
    {
        /// <summary>
        /// This build is not the GedFamilies edition.
        /// </summary>
        public static readonly bool IsGedFamilies = false;

        /// <summary>
        /// Where Legacy 6 and 7 keep the user's options in the registry.
        /// </summary>
        private const string LegacyUserKey = @"Software\VB and VBA Program Settings\Legacy\Options";

        /// <summary>
        /// Filter indexes are 1-based: index 1 selects .fdb and 2 selects .ged. The chosen index is
        /// stored as DefaultFilterIndex and reused by both directions' dialogs.
        /// </summary>
        private const string FamilyFileFilter = "Legacy family files (*.fdb)|*.fdb|GEDCOM files (*.ged)|*.ged";
        private const string SqliteFileFilter = "SQLite files (*.sqlite)|*.sqlite";

        /// <summary>
        /// Public because the converters read options such as Tracing through form1.settings.
        /// </summary>
        public Settings settings;
        /// <summary>
        /// Set by the Cancel button and cleared at the start of each RunConversion. It is only seen
        /// by a converter when the converter next calls SetLabelAction or UpdateProgress.
        /// </summary>
        private bool cancelRequested;
        /// <summary>
        /// Copied from the media prompt's Disabled box. It is kept only for the life of this window
        /// and is not saved.
        /// </summary>
        private bool skipMediaPrompt;

        public Form1()
        {
            InitializeComponent();
            // Upgrade brings values over from an earlier version's user settings, and clearing
            // UpgradeRequired makes that happen once.
            settings = new Settings();
            if (settings.UpgradeRequired)
            {
                settings.Upgrade();
                settings.UpgradeRequired = false;
            }
            // Mono saves a setting that still holds its default as an empty value, so each one is
            // marked as set to the value it holds.
            foreach (SettingsProperty property in settings.Properties)
            {
                object value = settings[property.Name];
                settings.PropertyValues[property.Name].PropertyValue = value;
            }
            settings.Save();
            // Restores the read-only choice from the last run; OnFormClosed and
            // buttonToDevice_Click write it back.
            checkBoxReadOnly.Checked = settings.LastReadOnly;
        }

        /// <summary>
        /// Name of the Legacy 6/7 user option that holds the default picture folder.
        /// </summary>
        public string DefaultPicturePath
        {
            // Returns the option's name, not a path; pass it to GetUserSetting to read the folder.
            get { return "DefaultPicturePath"; }
        }

        /// <summary>
        /// Reads a Legacy 6/7 user option; null where there is none.
        /// </summary>
        public string GetUserSetting(string name)
        {
            // OpenSubKey gives null when the key does not exist, and the using block closes the
            // key afterwards.
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(LegacyUserKey))
            {
                // The "as string" cast also yields null when the value is missing or is stored as
                // a non-string type.
                return key == null ? null : key.GetValue(name) as string;
            }
        }

        public void LogMessage(string message)
        {
            textBoxLog.AppendText(message + Environment.NewLine);
        }

        /// <summary>
        /// Shows what the converter is doing and lets the window handle its messages. Returns true
        /// once the user has pressed Cancel.
        /// </summary>
        public bool SetLabelAction(string text)
        {
            labelAction.Text = text;
            // DoEvents handles pending clicks, which is how a Cancel press can reach
            // cancelRequested while a conversion is running on this thread.
            Application.DoEvents();
            return cancelRequested;
        }

        private bool UpdateProgress(int progress)
        {
            // ProgressBar rejects values outside its range, so the value is clamped first: 130
            // becomes 100 and -5 becomes 0.
            progressBar.Value = Math.Max(0, Math.Min(100, progress));
            Application.DoEvents();
            return cancelRequested;
        }

        /// <summary>
        /// Converts a Legacy family file (.fdb) or a GEDCOM file (.ged) to the SQLite file for the
        /// device and gives the converter's summary line.
        /// </summary>
        public string ConvertToDevice(string inputFile, string outputFile)
        {
            // Auto is mapped to the R1024 member; otherwise the chosen enum member's integer value
            // is handed to the converter as is.
            int resolution = settings.MaxPictureResolution == Settings.Resolution.Auto ? (int)Settings.Resolution.R1024 : (int)settings.MaxPictureResolution;
            // The extension test ignores case, so ".GED" also selects the GEDCOM converter; every
            // other extension goes to FdbToSqlite.
            if (Path.GetExtension(inputFile).Equals(".ged", StringComparison.OrdinalIgnoreCase))
            {
                return GedToSqlite.Convert(this, resolution, inputFile, outputFile, checkBoxReadOnly.Checked, UpdateProgress);
            }
            return FdbToSqlite.Convert(this, resolution, inputFile, outputFile, checkBoxReadOnly.Checked, UpdateProgress);
        }

        /// <summary>
        /// Converts a SQLite file from the device back to a Legacy family file (.fdb) or a GEDCOM
        /// file (.ged), as the output name says, and gives the converter's summary line.
        /// </summary>
        public string ConvertFromDevice(string inputFile, string outputFile)
        {
            // The output name's extension picks the converter; any name not ending in .ged is
            // written as .fdb.
            if (Path.GetExtension(outputFile).Equals(".ged", StringComparison.OrdinalIgnoreCase))
            {
                return SqliteToGed.Convert(this, inputFile, outputFile, UpdateProgress);
            }
            return SqliteToFdb.Convert(this, inputFile, outputFile, UpdateProgress);
        }

        /// <summary>
        /// The settings screen: the grid shows the settings, which are saved when it closes.
        /// </summary>
        public Form CreateSettingsForm()
        {
            Form form = new Form();
            form.Text = "Families Sync - Settings";
            form.ClientSize = new Size(560, 600);
            form.StartPosition = FormStartPosition.CenterScreen;
            // The grid edits the live settings object directly, so changes take effect at once and
            // are saved when the form closes, however it is closed.
            FSPropertyGrid grid = new FSPropertyGrid();
            grid.Dock = DockStyle.Fill;
            form.Controls.Add(grid);
            grid.SelectedObject = settings;
            form.FormClosed += delegate { settings.Save(); };
            return form;
        }

        private void buttonToDevice_Click(object sender, EventArgs e)
        {
            // The media prompt comes before any dialog, so declining it or opening settings ends
            // the click without asking for files.
            if (!PromptSeparateMediaTable())
            {
                return;
            }
            using (OpenFileDialog open = new OpenFileDialog())
            using (SaveFileDialog save = new SaveFileDialog())
            {
                open.Title = "Family file to transfer to the device";
                open.Filter = FamilyFileFilter;
                open.FilterIndex = settings.DefaultFilterIndex;
                open.InitialDirectory = settings.SourcePath;
                // Only the file name is set, because InitialDirectory already supplies the folder.
                open.FileName = Path.GetFileName(settings.LastSourceFamilyFilename);
                if (open.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }
                save.Title = "SQLite file for the device";
                save.Filter = SqliteFileFilter;
                save.InitialDirectory = settings.SQLitePath;
                // The default output name comes from the input's base name; for example, Smith.fdb
                // suggests Smith.sqlite.
                save.FileName = Path.GetFileNameWithoutExtension(open.FileName) + ".sqlite";
                if (save.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }
                // Settings are only updated once both dialogs return OK. They are saved before
                // converting, so the chosen paths are kept even if the conversion throws.
                settings.DefaultFilterIndex = open.FilterIndex;
                settings.SourcePath = Path.GetDirectoryName(open.FileName);
                settings.LastSourceFamilyFilename = open.FileName;
                settings.SQLitePath = Path.GetDirectoryName(save.FileName);
                settings.LastSQLiteFilename = save.FileName;
                settings.LastReadOnly = checkBoxReadOnly.Checked;
                settings.Save();
                // The lambda runs inside the using block, so both dialogs and their FileName
                // values are still available.
                RunConversion(delegate { return ConvertToDevice(open.FileName, save.FileName); });
            }
        }

        private void buttonFromDevice_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog open = new OpenFileDialog())
            using (SaveFileDialog save = new SaveFileDialog())
            {
                open.Title = "SQLite file from the device";
                open.Filter = SqliteFileFilter;
                open.InitialDirectory = settings.SQLitePath;
                open.FileName = Path.GetFileName(settings.LastSQLiteFilename);
                if (open.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }
                save.Title = "Family file to write";
                save.Filter = FamilyFileFilter;
                save.FilterIndex = settings.DefaultFilterIndex;
                save.InitialDirectory = settings.DestinationPath;
                // The suggested name is the SQLite base name plus FilenameSuffix; the extension of
                // the name finally chosen decides the converter in ConvertFromDevice.
                save.FileName = Path.GetFileNameWithoutExtension(open.FileName) + settings.FilenameSuffix;
                if (save.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }
                settings.SQLitePath = Path.GetDirectoryName(open.FileName);
                settings.LastSQLiteFilename = open.FileName;
                settings.DestinationPath = Path.GetDirectoryName(save.FileName);
                settings.LastDestinationFamilyFilename = save.FileName;
                settings.Save();
                RunConversion(delegate { return ConvertFromDevice(open.FileName, save.FileName); });
            }
        }

        private void buttonSettings_Click(object sender, EventArgs e)
        {
            // ShowDialog does not dispose a form, so the using block releases it when the dialog
            // closes.
            using (Form form = CreateSettingsForm())
            {
                form.ShowDialog(this);
            }
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            // Only raises the flag. The running converter stops when it next calls SetLabelAction
            // or UpdateProgress, which dispatch this click through DoEvents.
            cancelRequested = true;
        }

        /// <summary>
        /// Documents, audio and video need the separate media table: where one of them is to be
        /// copied without it, the user may enable it, go to the settings screen or stop.
        /// </summary>
        private bool PromptSeparateMediaTable()
        {
            // No prompt is shown, and the conversion goes ahead, when the separate table is
            // already on, when the prompt was switched off, or when documents, audio and video are
            // all left uncopied.
            if (settings.SeparateMediaTable || skipMediaPrompt || !(settings.CopyDocuments || settings.CopyAudio || settings.CopyVideo))
            {
                return true;
            }
            using (FormPromptSingleImageTable prompt = new FormPromptSingleImageTable())
            {
                DialogResult result = prompt.ShowDialog(this);
                // The Disabled choice is taken whatever button closed the prompt.
                skipMediaPrompt = prompt.Disabled;
                // OK turns the separate table on, saves it, and lets the transfer continue.
                if (result == DialogResult.OK)
                {
                    settings.SeparateMediaTable = true;
                    settings.Save();
                    return true;
                }
                // Yes opens the settings screen and then still returns false, so the user has to
                // start the transfer again. Any other result just stops.
                if (result == DialogResult.Yes)
                {
                    buttonSettings_Click(this, EventArgs.Empty);
                }
                return false;
            }
        }

        /// <summary>
        /// Runs one conversion with the buttons locked and Cancel enabled, and logs its summary line
        /// or the message of what it threw.
        /// </summary>
        private void RunConversion(Func<string> conversion)
        {
            // Cancel state and progress are reset for each run.
            cancelRequested = false;
            // The other buttons stay disabled during the run because DoEvents would otherwise let
            // a click start a second conversion or open settings in the middle of one.
            buttonToDevice.Enabled = buttonFromDevice.Enabled = buttonSettings.Enabled = false;
            buttonCancel.Enabled = true;
            progressBar.Value = 0;
            try
            {
                string summary = conversion();
                // A null summary is logged as a cancellation. SqliteToFdb signals a cancel by
                // throwing instead, and its message arrives through the catch block.
                LogMessage(summary ?? "Transfer was cancelled by user");
            }
            catch (Exception ex)
            {
                // Only the exception's message is logged, so a failure ends the run with one log
                // line.
                LogMessage(ex.Message);
            }
            finally
            {
                // The finally block restores the buttons even after a failure, leaving Cancel
                // disabled until the next run.
                labelAction.Text = "";
                buttonToDevice.Enabled = buttonFromDevice.Enabled = buttonSettings.Enabled = true;
                buttonCancel.Enabled = false;
            }
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // The read-only choice is also saved here, so it is kept even when no transfer was
            // made.
            settings.LastReadOnly = checkBoxReadOnly.Checked;
            settings.Save();
            base.OnFormClosed(e);
        }
    }

    /// <summary>
    /// All its working state lives in static fields that Convert resets, so only one conversion can
    /// be in progress at a time.
    /// </summary>
    public class SqliteToFdb
    {
        /// <summary>
        ///   convert/transfer sqlite to fdb, including ext content like images
        /// </summary>
        public static string Convert (Form1 f1, string inputFile, string outputFile, UpdateProgressDelegate updateProgress)
        {
            // Reset the state kept for one run
            cancelled = false;
            // Used for logging, labels, Cancel checks and settings throughout the run.
            form1 = f1;
            // Counters
            individuals = 0;
            families = 0;
            okPictures = 0;
            errors = 0;
            // A null picPath and an idBP of 0 mean "not yet found"; later steps test for exactly
            // these values.
            picPath = null;
            idBP = 0;

            // Start Debug Log
            if (form1.settings.Tracing)
            {
                form1.LogMessage("Converting file " + inputFile);
            }

            // The connection opens before the try block, and the outer finally block closes it on
            // every exit.
            var connection =
                new SQLiteConnection("Data Source=" + inputFile + ";Version=3");
            connection.Open ();

            try
            {
                var tableCommand =
                    new SQLiteCommand("SELECT Setting FROM tblHR WHERE Item = 'Version'", connection);
                // tblHR holds Item/Setting pairs. A Version that starts with "GED" marks data that
                // came from a GEDCOM file, which is refused here.
                string firstVersion = (string) tableCommand.ExecuteScalar ();
                if (firstVersion.StartsWith ("GED")) {
                    throw new Exception (
                        "This file originated from a GEDCOM file and cannot be transferred to Legacy");
                }
                tableCommand =
                    new SQLiteCommand (
                        "SELECT Setting FROM tblHR WHERE Item = 'LegacyVer'",
                        connection);
                string legacyVersion = (string) tableCommand.ExecuteScalar ();
                tableCommand =
                    new SQLiteCommand (
                        "SELECT Setting FROM tblHR WHERE Item = 'Version'",
                        connection);
                string fileVersion = (string)tableCommand.ExecuteScalar ();

                string blankFile;
                // The tests run in order, so "7o" is only reached when LegacyVer does not start
                // with 6.0, 7.0 or 7.4; for example, LegacyVer "7.5" with Version "7o" gets
                // new7-5o.fdb. Anything unmatched throws. The template name is relative to the
                // current directory.
                if (legacyVersion.StartsWith ("6.0")) {
                    blankFile = "new6-0.fdb";
                } else if (legacyVersion.StartsWith ("7.0")) {
                    blankFile = "new7-0.fdb";
                } else if (legacyVersion.StartsWith("7.4")) {
                    blankFile = "new7-4.fdb";
                } else if (fileVersion == "7o") {
                    blankFile = "new7-5o.fdb";
                } else if (legacyVersion.StartsWith("7.5")) {
                    blankFile = "new7-5.fdb";
                } else if (legacyVersion.StartsWith("8.0")) {
                    blankFile = "new8-0.fdb";
                } else if (legacyVersion.StartsWith("9.0")) {
                    blankFile = "new9-0.fdb";
                } else {
                    throw new Exception (
                        "Unsupported file version " + fileVersion);
                }

                // Note that we may not change the input file as we may want to convert it back

                int majorVersion = int.Parse(legacyVersion.Substring(0, 1));
                // majorVersion comes from the first character of LegacyVer, so "8.0" gives 8 and
                // "7.5" gives 7.
                if (majorVersion >= 8)
                {
                    // default picture path for FT2014+
                    // first get root of MyDocsLFTPath from the lookup table
                    tableCommand = new SQLiteCommand("SELECT Setting FROM tblHR WHERE Item = '[fs122]'", connection);
                    // ExecuteScalar returns null when tblHR has no such row.
                    string rootPath = (string)tableCommand.ExecuteScalar();

                    // Without the row, a Media folder in a fixed subfolder of the user's Documents
                    // is used. Otherwise the stored path's [MyDocsLFTPath] placeholder is
                    // replaced, ignoring case, with that Documents subfolder.
                    if (rootPath == null)
                    {
                        picPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                            @"Legacy Family Tree\Media");
                    }
                    else
                    {
                        // do the substitution
                        picPath = FdbToSqlite.Replace (rootPath, "[MyDocsLFTPath]", Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                            @"Legacy Family Tree"), StringComparison.InvariantCultureIgnoreCase); 
                    }
                }
                else
                {
                    // Note that picPath is VERY important as relative paths are stored in the DB, so you must get the base right
                    picPath = form1.GetUserSetting(form1.DefaultPicturePath);
                }

                // Copy empty db.
                File.Copy (blankFile, outputFile,true);

                // The Jet OLE DB provider opens the fresh template copy, and the using block
                // closes it at the end.
                using (var outCon =
                        new OleDbConnection ("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + outputFile +
                                             "; Persist Security Info=False;")
                ) {
                    // Start Debug Log
                    if (form1.settings.Tracing) {
                        form1.LogMessage ("Creating file " + outputFile);
                    }

                    // Connect with both the FDB and SQLite databases
                    outCon.Open ();
                    // Read all tables names from .fdb file
                    var tableRestrictions =
                        new string[4] {
                            null, null, null, "Table"
                        };
                    // The "Table" restriction lists user tables only. The loop walks the
                    // template's tables, so SQLite tables the template lacks are never read.
                    var tables = outCon.GetSchema ("Tables", tableRestrictions);

                    // Probes for an Images table. If the query throws, pictures are expected as
                    // Base64 text in each row's Image column instead.
                    try {
                        // Version one check IMAGE table exists.
                        var testCommand =
                            new SQLiteCommand (
                                "SELECT * FROM Images LIMIT 1",
                                connection);
                        testCommand.ExecuteReader().Close();
                        separateImageTable = true;
                    } catch (Exception) {
                        separateImageTable = false;
                    }

                    // For each table name of  fdb file read the table schema
                    for (int i = 0;
                        i < tables.Rows.Count;
                        i++)
                    {
                        // Column 2 of the schema rows is TABLE_NAME.
                        string tablename = tables.Rows[i][2].ToString ();
                        // Cancel is checked before each table as well as every 100 rows.
                        cancelled = form1.SetLabelAction (string.Format("Converting {0} from SqLite: {1}", Path.GetFileNameWithoutExtension (inputFile), tablename));
                        if (cancelled) {
                            break;
                        }

                        // An OleDbCommand to read schema
                        var schemaCommand = new OleDbCommand (tablename, outCon) {
                            CommandType = CommandType.TableDirect
                        };
                        DataTable schemaTable;

                        // SchemaOnly returns column names and .NET types without reading any rows.
                        using (var schemaReader = schemaCommand.ExecuteReader(CommandBehavior.SchemaOnly)) {
                            schemaTable = schemaReader.GetSchemaTable ();
                        }

                        DataTable dbSchemaColumns = outCon.GetSchema("Columns");
                        // ItemArray[3] is COLUMN_NAME. Order and References are renamed to the
                        // SQLite names OrderX and ReferencesX, so their defaults are stored under
                        // those keys.
                        var tableColumns = dbSchemaColumns.Select("[TABLE_NAME]='" + tablename + "'");
                        var columnDefaults = new Dictionary <string, Object> ();
                        foreach (var column in tableColumns) {
                            string key = (string)column.ItemArray[3];
                            if (key == "Order") key = "OrderX";
                            if (key == "References") key = "ReferencesX";
                            columnDefaults.Add (key, column["COLUMN_DEFAULT"]);
                        }

                        // An OleDbCommand to insert/modify
                        var insertCommand = outCon.CreateCommand ();
                        try {
                            // Configure command
                            insertCommand.CommandType = CommandType.Text;
                            // Create scheme for database table fields
                            Dictionary <string, string> rawNames = new Dictionary <string, string> ();
                            // dbTypes is keyed by the template's column name and decides how each
                            // value is written into the INSERT text.
                            Dictionary <string, Type> dbTypes = new Dictionary <string, Type> ();

                            foreach (DataRow schemaRow in schemaTable.Rows) {
                                string columnName = (string)schemaRow["ColumnName"];
                                Type type = (Type)schemaRow["DataType"];
                                dbTypes [columnName] = type;
                                string sqliteName;
                                if (columnName == "Order") {
                                    sqliteName = "OrderX";
                                } else if (columnName == "References") {
                                    sqliteName = "ReferencesX";
                                } else {
                                    sqliteName = columnName;
                                }
                                // Maps the SQLite name back to the template name; for example,
                                // "OrderX" maps to "Order".
                                rawNames [sqliteName] = columnName;

                            }
                            // Get all data from sqlite
                            var sqlCmd =
                                new SQLiteCommand (string.Format("SELECT * FROM {0}", tablename), connection);
                            var sqlReader = sqlCmd.ExecuteReader ();

                            // Create record index lookup
                            Dictionary <string, int> ordinals = new Dictionary <string, int> ();

                            foreach (string name in rawNames.Keys) {
                                // Only columns with a recorded ordinal are written, so template
                                // columns that have no SQLite match keep their table defaults.
                                int ordinal = sqlReader.GetOrdinal (name);
                                if (ordinal >= 0) {
                                    ordinals [name] = ordinal;
                                }
                            }
                            // For the tblHL and tblHB we have to give a unique id
                            int idHL = 1;
                            int idHB = 1;
                            // Each table gets its own transaction. It is committed only after all
                            // rows are done without a cancel, so a cancelled table's rows are not
                            // kept.
                            OleDbTransaction trans = outCon.BeginTransaction ();
                            try {
                                insertCommand.Transaction = trans;
                                int counter = 0;
                                while (true) {
                                    try {
                                        // A read failure ends the table, but rows already inserted
                                        // are still committed. For tblHL the failure is neither
                                        // counted nor logged.
                                        if (!sqlReader.Read ()) break;
                                    } catch (Exception ex0) {
                                        if (tablename != "tblHL") {
                                            // tblHL has issues
                                            errors++;
                                            form1.LogMessage(string.Format("Error reading table {0}: {1}",
                                                                           tablename, ex0.Message));
                                        }
                                        break;
                                    }
                                    // hard limit
                                    if ((tablename == "tblHL") && idHL > 200) continue;

                                    // Start insert
                                    StringBuilder insertColumns = new StringBuilder ();
                                    StringBuilder insertValues = new StringBuilder ();
                                    insertColumns.Append (string.Format ("INSERT INTO {0} (", tablename));
                                    insertValues.Append (") VALUES (");

                                    counter++;
                                    // The label update and Cancel check run once per 100 rows.
                                    // Breaking here skips the commit below, because the check
                                    // after the loop sees the same flag.
                                    if (counter%100 == 0) {
                                        cancelled = form1.SetLabelAction (string.Format("Converting {0} from SqLite: {1} - {2} records", Path.GetFileNameWithoutExtension (inputFile), tablename, counter));
                                        if (cancelled) {
                                            break;
                                        }
                                    }
                                    // Set when a tblHR row is to be left out entirely; the row
                                    // loop then continues before any INSERT is run.
                                    bool skipRecord = false;
                                    // Set parameters
                                    foreach (string sqliteName in rawNames.Keys) {
                                        string columnName = rawNames [sqliteName];
                                        if (ordinals.ContainsKey (sqliteName)) {
                                            int position = ordinals [sqliteName];
                                            object value;
                                            try {
                                                // A column that cannot be read is left out of the
                                                // INSERT, and the rest of the row is still written.
                                                value = sqlReader [position];
                                            } catch (Exception ex) {
                                                errors++;
                                                form1.LogMessage(string.Format("Error reading {0} of table {1}: {2}", columnName, tablename, ex.Message));
                                                continue;
                                            }
                                            // Counts a person or family for each tblIR or tblMR
                                            // row whose id is not "0".
                                            if ((tablename == "tblIR") && (columnName == "IDIR")
                                                && (value.ToString () != "0")) individuals++;
                                            if ((tablename == "tblMR") && (columnName == "IDMR")
                                                && (value.ToString () != "0")) families++;
                                            // Check for default:
                                            if ((tablename == "tblIR") && columnDefaults.ContainsKey(columnName)) {
                                                string checkValue = columnDefaults[columnName] as string;
                                                if (checkValue != null) {
                                                    checkValue = checkValue.Replace ("\"", string.Empty);
                                                    if (value.ToString () == checkValue) {
                                                        continue;
                                                    }
                                                }
                                            }
                                            // tblHR settings whose Item starts with GEDCOM_ or
                                            // FAMILIES_ are not copied into the .fdb.
                                            if ((tablename == "tblHR") && (columnName == "Item")) {
                                                if (value.ToString ().StartsWith ("GEDCOM_") || 
                                                    value.ToString ().StartsWith("FAMILIES_")) {
                                                    skipRecord = true;
                                                    break;
                                                }
                                            }
                                            // A comma goes before every entry except the first;
                                            // both builders end in '(' until their first entry is
                                            // added.
                                            if (insertColumns [insertColumns.Length - 1] != '(') {
                                                insertColumns.Append (", ");
                                            }
                                            insertColumns.Append ("[" + columnName + "]");
                                            if (insertValues [insertValues.Length - 1] != '(') {
                                                insertValues.Append (", ");
                                            }
                                            Type valType = dbTypes [columnName];

                                            // An IDBPPic of -1 marks a picture carried inside the
                                            // SQLite file. The column is written with the current
                                            // idBP, and the image itself is saved to disk. The
                                            // value must be a boxed long for this cast.
                                            if ((tablename == "tblBR") && (columnName == "IDBPPic") &&
                                                ((int) (long) value == -1)) {
                                                insertValues.Append (
                                                    idBP.ToString ()); // assume this field shows up BEFORE all the others are converted, don't replace zero if encountered after
                                                // Add pic to picPath
                                                string fullName = "";
                                                try {
                                                    byte[] imageBytes;
                                                    if (separateImageTable) {
                                                        // The image bytes come from the Images table via the
                                                        // row's ImageId, or from Base64 text in the row's
                                                        // Image column.
                                                        long imageId = (long)sqlReader["ImageId"];
                                                        var imageCommand =
                                                            new SQLiteCommand ("SELECT Image FROM Images WHERE ImageId = " + imageId, connection);
                                                        imageBytes = (byte[])imageCommand.ExecuteScalar();
                                                    } else {
                                                        imageBytes = System.Convert.FromBase64String((string)sqlReader["Image"]);
                                                    }
                                                    Bitmap bitmap = new Bitmap(new MemoryStream(imageBytes));
                                                    string name = (string)sqlReader["PicName"];
                                                    // PicName is joined to picPath. Any name that
                                                    // resolves outside that folder, such as "..\x.jpg"
                                                    // or a rooted path, is refused.
                                                    fullName = Path.Combine(picPath, name);
                                                    if (!IsInsideFolder(picPath, fullName)) {
                                                        throw new IOException("Picture name points outside the picture folder");
                                                    }
                                                    bitmap.Save(fullName);
                                                    bitmap.Dispose();
                                                    okPictures++;
                                                } catch (Exception) {
                                                    errors++;
                                                    form1.LogMessage(string.Format("Failed to write new picture to {0}", fullName));
                                                }
                                            } else if ((tablename == "tblHL") && (columnName == "IDHL")) {
                                                // Sequential ids 1, 2, 3 and so on, for this table
                                                // only.
                                                insertValues.Append (idHL++);
                                            } else if ((tablename == "tblHB") && (columnName == "IDHB")) {
                                                insertValues.Append (idHB++);
                                            } else if (valType == typeof (string)) {
                                                // Strings are written as quoted SQL literals; a
                                                // missing value becomes the empty literal ''.
                                                if (value is System.DBNull) {
                                                    value = "";
                                                }
                                                // In note and source text columns, HTML-style tags
                                                // and tabs are turned into «…» markers such as «b»
                                                // and «tab».
                                                if ((columnName.Contains ("Notes")) || (columnName == "References")
                                                    || (columnName == "Medical") || (columnName == "Desc" && tablename == "tblER")
                                                    || (columnName == "SrcNote") || (columnName == "SrcText") || (columnName == "SrcDetNote") || (columnName == "SrcDetText"))
                                                {
                                                    var sb = new StringBuilder ((string)value);
                                                    sb.Replace ("<b>", "«b»");
                                                    sb.Replace ("</b>", "«/b»");
                                                    sb .Replace ("<i>", "«i»");
                                                    sb.Replace ("</i>", "«/i»");
                                                    sb.Replace ("<u>", "«u»");
                                                    sb.Replace ("</u>", "«/u»");
                                                    sb.Replace ("<sup>", "«sup»");
                                                    sb.Replace ("</sup>", "«/sup»");
                                                    sb.Replace ("\t", "«tab»");

                                                    value = sb.ToString ();
                                                }
                                                // Quick and dirty hack for newlines
                                                string text = ((string)value).Replace ("\n", "\r\n");
                                                while (text.Contains ("\r\r"))
                                                    text = text.Replace ("\r\r", "\r");

                                                // Single quotes are doubled inside the literal, so
                                                // O'Neil is written as 'O''Neil'.
                                                text = text.Replace ("'", "''");
                                                insertValues.Append ("'" + text + "'");

                                            } else if ((valType == typeof (double)) && !(value is DBNull)) {
                                                // The value is read as text and parsed with the
                                                // invariant culture, so "1.5" gives 1.5 on any
                                                // locale. Text that cannot be parsed gives 0.
                                                double d = 0;
                                                double.TryParse ((string)value, NumberStyles.Any, CultureInfo.InvariantCulture, out d);
                                                insertValues.Append (d.ToString (CultureInfo.InvariantCulture));
                                            } else {
                                                // Every other type is written through ToString, with
                                                // a missing value becoming 0.
                                                if (value is System.DBNull) {
                                                    value = 0;
                                                }
                                                insertValues.Append (value.ToString ());
                                            }

                                            // picPath gets set on the first scan of tblBP
                                            // idBP gets set when picPath is encountered in the picPath value
                                            if (string.IsNullOrEmpty(picPath) && (tablename == "tblBP") && (columnName == "PicPath") && !string.IsNullOrEmpty ((string)value)) {
                                                picPath = (string)value;
                                                idBP = (int)(long)sqlReader["IDBP"];
                                            }

                                            // For major version 8 and later, the row whose PicPath
                                            // equals the folder worked out earlier supplies idBP.
                                            if ((majorVersion >= 8) && 
                                                (idBP == 0) && 
                                                (columnName == "PicPath") && 
                                                !string.IsNullOrEmpty((string) value) && 
                                                (picPath == ((string) value))) {
                                                idBP = (int)(long)sqlReader["IDBP"];
                                            }
                                        }
                                    }

                                    // Skip skipped records
                                    if (skipRecord) continue;

                                    // The statement is assembled as, for example, INSERT INTO
                                    // tblHL ([A], [B]) VALUES (1, 'x');
                                    insertCommand.CommandText = insertColumns.ToString () + insertValues.ToString () + ");";
                                    // A failed insert is logged with its full statement text, and
                                    // the loop goes on with the next row.
                                    try {
                                        insertCommand.ExecuteNonQuery ();
                                    } catch (OleDbException ex02) {
                                        errors++;
                                        form1.LogMessage(string.Format ("Error inserting record [{0}]: {1}",
                                                                       insertCommand.CommandText, ex02.Message));
                                    }
                                }
                                // After the last row, the label shows the final count and Cancel
                                // is checked once more before committing.
                                sqlReader.Close ();
                                cancelled = form1.SetLabelAction (string.Format("Converting {0} from SQLite: {1} - {2} records", Path.GetFileNameWithoutExtension (inputFile), tablename, counter));
                                if (cancelled) {
                                    break;
                                }
                                trans.Commit ();
                            } finally {
                                // The finally block closes the reader and disposes the transaction
                                // even when the table ended with a break or an exception.
                                sqlReader.Close ();
                                if (trans != null) {
                                    trans.Dispose ();
                                }
                            }
                        } finally {
                            if (insertCommand != null) {
                                insertCommand.Dispose ();
                            }
                        }

                        // Set pic path for FT2014+ files
                        // FT7 files have a PicPath of a specific picture (which causes FT to append a file name to that path)
                        // FT2014 files have a PicPath of the default folder.  The pictures are stored one level deeper than this.
                        if ((majorVersion >= 8) && (tablename == "tblBP") && (idBP == 0))
                        {
                            // For major version 8 and later, when no tblBP row matched the picture
                            // folder, a row holding picPath (or a null value) is added. Its new id
                            // is then read with @@Identity on the same connection.
                            using (var oledbCommand = outCon.CreateCommand())
                            {
                                oledbCommand.CommandType = CommandType.Text;
                                oledbCommand.CommandText = "INSERT INTO tblBP (picPath) VALUES (?)";
                                oledbCommand.Parameters.AddWithValue("@picPath", (object)picPath ?? DBNull.Value);
                                oledbCommand.ExecuteNonQuery();

                                // get the identity
                                oledbCommand.Parameters.Clear();
                                oledbCommand.CommandText = "Select @@Identity";
                                idBP = (int)oledbCommand.ExecuteScalar();
                            }
                        }
                        // Set pic path if entire base does not have an assigned picture path
                        else if ((tablename == "tblBP") && (picPath == null))
                        {
                            // {Documents}\FamiliesSync\Photos
                            string userPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                            string famPath = Path.Combine(userPath, "FamiliesSync");
                            picPath = Path.Combine(famPath, "Photos\\");
                            // The Documents\FamiliesSync\Photos\ folder is stored with a trailing
                            // separator in the template's tblBP.
                            using (var oledbCommand = outCon.CreateCommand())
                            {
                                oledbCommand.CommandType = CommandType.Text;
                                oledbCommand.CommandText = "INSERT INTO tblBP (picPath) VALUES (?)";
                                oledbCommand.Parameters.AddWithValue("@picPath", picPath);
                                oledbCommand.ExecuteNonQuery();

                                // It must be identity "2", not "1" because FT2014 also has a bogus entry
                                idBP = 2;
                            }
                        }

                        // Progress counts whole tables: after the 3rd of 12 tables it is
                        // (3*100)/12 = 25.
                        cancelled = updateProgress.Invoke(((i + 1)*100)/tables.Rows.Count);
                        if (cancelled)
                            break;
                    }

                    // The bar is set to 100 even when the run was cancelled.
                    updateProgress.Invoke(100);
                    outCon.Close ();
                    // A cancel is reported by throwing. Tables committed before it stay in the
                    // output file.
                    if (cancelled) {
                        throw new Exception ("Transfer was cancelled by user");
                    }
                    // For example: "2 errors, 150 individuals, 60 families, 12 new pictures".
                    return string.Format ("{0} errors, {1} individuals, {2} families, {3} new pictures", errors,
                                          individuals, families, okPictures);
                }
            } finally {
                // The SQLite connection is closed on every exit, including exceptions thrown while
                // converting.
                connection.Close ();
            }
        }

        /// <summary>
        /// Resolves both paths and tests whether the path starts with the folder, ignoring case. A
        /// trailing separator is added to the folder so that C:\Pics does not accept
        /// C:\Pics2\a.jpg. An empty or null folder means the current directory.
        /// </summary>
        private static bool IsInsideFolder(string folder, string path)
        {
            string root = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString())) {
                root += Path.DirectorySeparatorChar;
            }
            return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Set from the return values of SetLabelAction and updateProgress; true ends the table
        /// loop.
        /// </summary>
        private static bool cancelled = false;
        /// <summary>
        /// The base folder for saved pictures. Relative picture paths in the database depend on it,
        /// and the tblBP rows added by Convert store it.
        /// </summary>
        private static string picPath;
        /// <summary>
        /// The id of the tblBP row that new tblBR pictures point to through IDBPPic.
        /// </summary>
        private static int idBP;
        private static Form1 form1;
        private static int individuals;
        private static int families;
        private static int okPictures;
        private static int errors;
        /// <summary>
        /// Set by the Images probe in each run; it selects where picture bytes are read from.
        /// </summary>
        private static bool separateImageTable;
    }

    /// <summary>
    /// Has the signature of a handler for a Mono.Zeroconf service-removed event.
    /// </summary>
    public delegate void OnServiceRemovedDelegate(object o, ServiceBrowseEventArgs args);

    /// <summary>
    /// Has the signature of a handler for a Mono.Zeroconf service-resolved event.
    /// </summary>
    public delegate void OnServiceResolvedDelegate(object o, ServiceResolvedEventArgs args);

    /// <summary>
    /// Takes a percentage from 0 to 100 and returns true when the user has asked to cancel.
    /// </summary>
    public delegate bool UpdateProgressDelegate(int progress);
}
