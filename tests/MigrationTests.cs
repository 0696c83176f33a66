/*
 * Exercises the migration end to end against real files in the common application data folder.
 * Each test builds SQLite files from the Data/AJANCNC.db template under .accdb and .db names, runs
 * the form, MigrationHelper, the readers, writer, verifier or SQLiteDatabaseHelper, and then
 * checks the rows with direct SQLite queries. The constructor empties the DataBase folder before
 * every test, and Dispose removes the whole MELVINO V7.0 folder afterwards, so no test sees
 * another test's files.
 */
using DORTAFEN.DBLayer;
using DORTAFEN.Migration;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Resources;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// MigrationHelper keeps its state in static fields and uses fixed folders.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DORTAFEN.Tests
{
    public class MigrationTests : IDisposable
    {
        /// <summary>
        /// Build output folder, where the Data/AJANCNC.db template is looked up.
        /// </summary>
        static readonly string Program = AppDomain.CurrentDomain.BaseDirectory;
        static readonly string Folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "MELVINO V7.0", "DataBase");
        static readonly string AccessMM = Path.Combine(Folder, "AJANCNC.accdb");
        static readonly string AccessInch = Path.Combine(Folder, "AJANCNCInch.accdb");
        static readonly string SQLiteMM = Path.Combine(Folder, "AJANCNC.db");
        static readonly string SQLiteInch = Path.Combine(Folder, "AJANCNCInch.db");

        /// <summary>
        /// Holds sixteen lead values and the closing parenthesis, appended after the three leading
        /// values of each lead settings row, so every such row has 19 values.
        /// </summary>
        const string Leads = ", 90, 5, 2.5, 3, 90, 5, 2.5, 3, 45, 4, 1.5, 2, 45, 4, 1.5, 2)";
        /// <summary>
        /// The NULL in the first MaterialThickness row and IsEnable 0 for machine 2 are what the
        /// GasFlow and IsEnable counts in the migration test rely on.
        /// </summary>
        const string Rows =
            "INSERT INTO MachineMaster VALUES (1, 'Plasma', 1), (2, 'Oxy', 0);" +
            "INSERT INTO MaterialMaster VALUES (1, 'Steel', 7.85, 1), (2, 'Aluminium', 2.7, 2);" +
            "INSERT INTO MaterialType VALUES (1, 1, 'Mild', '1'), (2, 2, 'Cast', '2');" +
            "INSERT INTO MaterialThickness VALUES (1, 1, 1, 2.5, 0.8, 3200, NULL, 120, 0.4, 6, 0.5, 3.2, 1.5, 0.3), (2, 2, 2, 5, 1, 2100, 40, 130, 0.8, 7, 0.6, 3.8, 1.8, 0.4);" +
            "INSERT INTO MaterialLeadSettings VALUES (1, 1, 0" + Leads + ", (2, 2, 1" + Leads + ";" +
            "INSERT INTO MaterialAlternativeLeadSettings VALUES (1, 1, 1" + Leads + ", (2, 2, 0" + Leads + ";";

        /// <summary>
        /// Deletes any DataBase folder left over and creates it empty, so each test starts with no
        /// database files.
        /// </summary>
        public MigrationTests()
        {
            if (Directory.Exists(Folder))
            {
                Directory.Delete(Folder, true);
            }

            Directory.CreateDirectory(Folder);
        }

        /// <summary>
        /// Removes the parent MELVINO V7.0 folder, not only DataBase, together with every file a
        /// test made there.
        /// </summary>
        public void Dispose()
        {
            Directory.Delete(Path.GetDirectoryName(Folder), true);
        }

        /// <summary>
        /// Overwrites the file with the template database and runs sql on it, so the .accdb files
        /// in these tests are SQLite files with the template's tables; an empty sql gives an
        /// unchanged copy of the template.
        /// </summary>
        private static void MakeDatabase(string file, string sql)
        {
            File.Copy(Path.Combine(Program, "Data", "AJANCNC.db"), file, true);
            Execute(file, sql);
        }

        /// <summary>
        /// Returns the first column of the first result row; SQLite hands back integers as long and
        /// reals as double, which is why the asserts compare with 1L, 0L and 7.85.
        /// </summary>
        private static object Execute(string file, string sql)
        {
            using (SQLiteConnection connection = new SQLiteConnection("Data Source=" + file))
            {
                connection.Open();
                return new SQLiteCommand(sql, connection).ExecuteScalar();
            }
        }

        [Fact]
        public void Start_WindowAsksTheMigrationQuestion()
        {
            Application.EnableVisualStyles();
            using (MigrationForm form = new MigrationForm())
            {
                form.Show();
                // The expected question text is read from the migration assembly's resources
                // rather than written out here.
                string question = new ResourceManager("DORTAFEN.Migration.Properties.Resources", typeof(MigrationForm).Assembly).GetString("MigrationToolText");
                // Flattens the form's controls one level deep, giving each top-level control
                // followed by its direct children.
                List<Control> controls = form.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(c.Controls.Cast<Control>())).ToList();

                Assert.Equal("MELVINO V8.0 Material Migration", form.Text);
                Assert.Contains("migrate", question);
                Assert.Contains(controls, c => c is Label && c.Text == question);
                // Sorting makes the check independent of the order in which the two buttons were
                // added.
                Assert.Equal(new[] { "No", "Yes" }, controls.OfType<Button>().Select(b => b.Text).OrderBy(t => t));
            }
        }

        [Fact]
        public void Migrate_MovesBothAccessDatabasesIntoSQLite()
        {
            MakeDatabase(AccessMM, Rows);
            // The inch file gets the material name Steel Inch so the check below can tell which
            // Access file each SQLite file came from.
            MakeDatabase(AccessInch, Rows.Replace("Steel", "Steel Inch"));
            string expectedMM = Path.Combine(Folder, "expected.db");
            string expectedInch = Path.Combine(Folder, "expectedInch.db");
            // Copies of the Access files are taken before Migrate, since the last asserts expect
            // no .accdb files left in the folder.
            File.Copy(AccessMM, expectedMM, true);
            File.Copy(AccessInch, expectedInch, true);

            Assert.True(MigrationHelper.Migrate());

            DatabaseVerifier verifier = new DatabaseVerifier();
            MigrationStatusDetails status = new MigrationStatusDetails();
            // Verify compares the tables read from each saved copy with those read from the
            // migrated file.
            Assert.True(verifier.Verify(new SQLiteDatabaseReader(expectedMM, status).ReadDatabase(), new SQLiteDatabaseReader(SQLiteMM, status).ReadDatabase()));
            Assert.True(verifier.Verify(new SQLiteDatabaseReader(expectedInch, status).ReadDatabase(), new SQLiteDatabaseReader(SQLiteInch, status).ReadDatabase()));
            Assert.Equal("Steel Inch", Execute(SQLiteInch, "select MaterialName from MaterialMaster where MaterialId = 1"));
            Assert.Equal(1L, Execute(SQLiteMM, "select count(*) from MaterialThickness where GasFlow is null"));
            Assert.Equal(0L, Execute(SQLiteMM, "select count(*) from MachineMaster where IsEnable = 1 and MachineId = 2"));
            // MigrationStatus stores the Status as its integer value, here 0 for Success.
            Assert.Equal((long)Status.Success, Execute(SQLiteMM, "select Status from MigrationStatus"));
            Assert.Empty(Directory.GetFiles(Folder, "*.accdb"));
            Assert.True(File.Exists(Path.Combine(Folder, "migration.txt")));
        }

        [Fact]
        public void Migrate_CommaDecimalCulture_WritesNumbers()
        {
            MakeDatabase(AccessMM, Rows);
            MakeDatabase(SQLiteMM, string.Empty);
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // In de-DE, 7.85 is written as 7,85; the assert below expects the density to read back
            // as the real 7.85, not as text or another number.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");

            try
            {
                MigrationStatusDetails status = new MigrationStatusDetails();
                Assert.True(new SQLiteDatabaseWriter(SQLiteMM, status).WriteDatabase(new OledbDatabaseReader(AccessMM, status).ReadDatabase()));
            }
            finally
            {
                // Restored in finally so that a failing write does not leave later tests running
                // in the German culture.
                Thread.CurrentThread.CurrentCulture = culture;
            }

            Assert.Equal(7.85, Execute(SQLiteMM, "select MaterialDensity from MaterialMaster where MaterialId = 1"));
        }

        [Fact]
        public void CopyAndEmpty_EmptiesEveryTableOrDeletesTheCopy()
        {
            string defaults = Path.Combine(Folder, "defaults.db");
            MakeDatabase(defaults, "INSERT INTO MachineMaster VALUES (1, 'Plasma', 1);");
            MigrationStatusDetails status = new MigrationStatusDetails();

            // A valid source gives a copy whose MachineMaster is empty, although the source had
            // one row.
            Assert.True(new SQLiteDatabaseHelper().CopyAndEmptyDatabase(defaults, SQLiteMM, status));
            Assert.Equal(0L, Execute(SQLiteMM, "select count(*) from MachineMaster"));

            // A file that is not SQLite makes the call return false, set Fail and leave no file at
            // the target path.
            File.WriteAllText(defaults, "not a database");
            Assert.False(new SQLiteDatabaseHelper().CopyAndEmptyDatabase(defaults, SQLiteMM, status));
            Assert.Equal(Status.Fail, status.Status);
            Assert.False(File.Exists(SQLiteMM));
        }

        [Fact]
        public void Migrate_NothingToMigrate_RecordsFileNotExist()
        {
            // Here the SQLite file already exists and no inch Access file is made; Migrate still
            // returns true, but it records Err_DBFileNotExist, copies no rows and leaves the
            // Access file in place.
            MakeDatabase(SQLiteMM, string.Empty);
            MakeDatabase(AccessMM, Rows);

            Assert.True(MigrationHelper.Migrate());

            Assert.Equal((long)Status.Err_DBFileNotExist, Execute(SQLiteMM, "select Status from MigrationStatus"));
            Assert.Equal(0L, Execute(SQLiteMM, "select count(*) from MachineMaster"));
            Assert.True(File.Exists(AccessMM));
        }

        [Fact]
        public void ErrorLog_FailedMigrationLogWriteIsAppendedToTheErrorLog()
        {
            // The error log is expected under a folder named c:, which is created here and deleted
            // with its contents in finally.
            string log = Path.Combine("c:", "migrationerrors.log");
            Directory.CreateDirectory("c:");
            File.Delete(log);
            MakeDatabase(SQLiteMM, string.Empty);
            // A folder named migration.txt blocks writing the migration log file, which produces
            // the error message asserted below.
            Directory.CreateDirectory(Path.Combine(Folder, "migration.txt"));

            try
            {
                new MigrationForm().Dispose();
                MigrationHelper.Migrate();

                Assert.Contains("Failed to write migration logs", File.ReadAllText(log));
            }
            finally
            {
                Directory.Delete("c:", true);
            }
        }

        [Fact]
        public void ErrorPaths_MissingTableOrDifferingValue()
        {
            MakeDatabase(AccessMM, Rows);
            // Dropping MaterialType from the inch file makes its read return null with status
            // Fail.
            MakeDatabase(AccessInch, Rows + "DROP TABLE MaterialType;");
            MakeDatabase(SQLiteMM, string.Empty);

            MigrationStatusDetails status = new MigrationStatusDetails();
            Assert.Null(new OledbDatabaseReader(AccessInch, status).ReadDatabase());
            Assert.Equal(Status.Fail, status.Status);

            status = new MigrationStatusDetails();
            List<DataTable> tables = new OledbDatabaseReader(AccessMM, status).ReadDatabase();
            // Without MaterialLeadSettings, WriteDatabase returns false and MachineMaster stays
            // empty; the status stays Success, the value a new MigrationStatusDetails already has.
            List<DataTable> withoutOne = tables.Where(t => t.TableName != "MaterialLeadSettings").ToList();
            Assert.False(new SQLiteDatabaseWriter(SQLiteMM, status).WriteDatabase(withoutOne));
            Assert.Equal(0L, Execute(SQLiteMM, "select count(*) from MachineMaster"));
            Assert.Equal(Status.Success, status.Status);

            List<DataTable> changed = new OledbDatabaseReader(AccessMM, status).ReadDatabase();
            // One changed cell in one table makes Verify return false, while a fresh read of the
            // same file still compares equal.
            changed[3].DefaultView[1]["Thickness"] = 6.0;
            Assert.True(new DatabaseVerifier().Verify(tables, new OledbDatabaseReader(AccessMM, status).ReadDatabase()));
            Assert.False(new DatabaseVerifier().Verify(tables, changed));
        }
    }
}
