/*
 * Moves material and machine data from the two Access databases (MM and Inch) into SQLite
 * databases built from templates shipped beside the executable. Migrate calls MigrateDatabase,
 * which checks the files, widens file permissions, copies the Access files, reads them, clones and
 * empties the templates, writes the data and reads it back to verify it. Migrate then stores the
 * outcome in the MM SQLite database and removes the Access files on success. One static status
 * object and one static log buffer are shared by these steps, and the buffer is written to
 * migration.txt at the end.
 */
using DORTAFEN.DBLayer;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Reflection;
using System.Text;

namespace DORTAFEN.Migration
{
    public class MigrationHelper
    {
        /// <summary>
        /// These initial values are replaced by the static constructor, which runs after the field
        /// initializers, so the paths actually used point to the Data folder beside the executing
        /// assembly.
        /// </summary>
        static string DefaultMMDBPath = @"Data Source=|DataDirectory|\Data\AJANCNC.db";
        static string DefaultInchDBPath = @"Data Source=|DataDirectory|\Data\AJANCNCInch.db";

        /// <summary>
        /// Shared status for the run. WriteToLogsIfFailed swaps in a fresh instance, so its value
        /// at any point reflects only the steps since the last swap.
        /// </summary>
        static MigrationStatusDetails status = new MigrationStatusDetails();
        static string filePrefix = DateTime.Now.Ticks.ToString();

        /// <summary>
        /// All Access, SQLite and log files live in one folder under the common application data
        /// directory.
        /// </summary>
        static string databasePath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"MELVINO V7.0\DataBase\");
        static string accessMMDatabasePath = System.IO.Path.Combine(databasePath, "AJANCNC.accdb");
        static string accessInchDatabasePath = System.IO.Path.Combine(databasePath, "AJANCNCInch.accdb");
        static string accessMigratedMMDatabasePath = System.IO.Path.Combine(databasePath, "AJANCNC_Migrated.accdb");
        static string accessMigratedInchDatabasePath = System.IO.Path.Combine(databasePath, "AJANCNCInch_Migrated.accdb");

        static string sqliteMMPath = System.IO.Path.Combine(databasePath, "AJANCNC.db");
        static string sqliteInchPath = System.IO.Path.Combine(databasePath, "AJANCNCInch.db");

        static string migrationLogs = System.IO.Path.Combine(databasePath, "migration.txt");

        /// <summary>
        /// Log text collects in memory through WriteToLogs and reaches disk only in FlushLogs.
        /// </summary>
        static StringBuilder logs = new StringBuilder(1024);


        static MigrationHelper()
        {
            string executable = Assembly.GetExecutingAssembly().Location;
            string applicationDirectory = Path.GetDirectoryName(executable);
            DefaultMMDBPath = Path.Combine(applicationDirectory, @"Data\AJANCNC.db");
            DefaultInchDBPath = Path.Combine(applicationDirectory, @"Data\AJANCNCInch.db");
        }

        /// <summary>
        /// Returns true when there was nothing to migrate (Err_DBFileNotExist) or the migration
        /// succeeded; Fail, and any other status, gives false. The status row is inserted before
        /// the switch, and a failed insert turns the status into Fail, so the dialog then reports a
        /// failure.
        /// </summary>
        public static bool Migrate()
        {
            MigrationStatusDetails status = MigrateDatabase();

            SQLiteDatabaseHelper helper = new SQLiteDatabaseHelper();
            helper.InsertStatus(sqliteMMPath, DateTime.Now, status);

            if (status.Status == Status.Fail)
            {
                WriteToLogs(status);
            }

            bool result = false;
            switch (status.Status)
            {
                case Status.Err_DBFileNotExist:
                    result = true;
                    break;
                case Status.Fail:
                    System.Windows.Forms.MessageBox.Show("Invalid database configuration. Please contact FENNENEX Elektronik.\n\n" + status.ToString());
                    break;
                case Status.Success:
                    // The Access files and their migrated copies are deleted only after a
                    // successful, verified migration.
                    RemoveAccessDB();
                    result = true;
                    break;
            }

            FlushLogs();

            return result;
        }

        private static void RemoveAccessDB()
        {
            RemoveFile(accessMMDatabasePath);
            RemoveFile(accessInchDatabasePath);
            RemoveFile(accessMigratedMMDatabasePath);
            RemoveFile(accessMigratedInchDatabasePath);
        }

        /// <summary>
        /// Deletes the file if present. If that throws, it grants Users Modify access and tries
        /// once more, ignoring any further error. The throwaway status keeps a grant failure out of
        /// the shared one.
        /// </summary>
        private static void RemoveFile(string file)
        {
            try
            {
                if (File.Exists(file)) { File.Delete(file); }
            }
            catch
            {
                try
                {
                    MigrationStatusDetails s = new MigrationStatusDetails();
                    FilePermissionsManager.GrantAccessToFileIfExists(file, s);
                    File.Delete(file);
                }
                catch
                { }
            }
        }

        /// <summary>
        /// Copies each Access database to its _Migrated name, overwriting an older copy. If the MM
        /// copy fails, the Inch copy is skipped. An Inch failure either appends to existing Fail
        /// remarks or sets Fail itself.
        /// </summary>
        private static void CopyAccessDB(MigrationStatusDetails info)
        {
            try
            {
                File.Copy(accessMMDatabasePath, accessMigratedMMDatabasePath, true);
            }
            catch (Exception ex)
            {
                info.SetStatus(Status.Fail, ex, "Failed to rename Access Database to migrated : " + accessMMDatabasePath);

                return;
            }


            try
            {
                File.Copy(accessInchDatabasePath, accessMigratedInchDatabasePath, true);
            }
            catch (Exception ex)
            {
                if (info.Status == Status.Fail)
                {
                    info.Remarks += "Failed to rename Access Database to migrated : " + accessInchDatabasePath;
                }
                else
                {
                    info.SetStatus(Status.Fail, ex, "Failed to rename Access Database to migrated : " + accessInchDatabasePath);
                }
            }
        }

        /// <summary>
        /// Overwrites migration.txt with the buffer and starts a new buffer. If writing fails, the
        /// error goes to ExceptionHelper and the buffered text is kept.
        /// </summary>
        private static void FlushLogs()
        {
            logs.AppendLine("--------- Migration Completed -----------");
            try
            {
                File.WriteAllText(migrationLogs, logs.ToString());
                logs.Clear();
                logs = new StringBuilder();
            }
            catch (Exception e)
            {
                CommonHelpers.ExceptionHelper.LogError(new Exception("Failed to write migration logs", e));
            }
        }

        /// <summary>
        /// Each failing step records Fail, keeping an earlier message if one is set, then logs the
        /// status and returns it at once. Later steps therefore run only after the earlier ones
        /// succeed.
        /// </summary>
        private static MigrationStatusDetails MigrateDatabase()
        {
            // Missing template files and missing Access files both end with Err_DBFileNotExist,
            // which Migrate treats as nothing to migrate.
            if (!File.Exists(DefaultMMDBPath) || !File.Exists(DefaultInchDBPath))
            {
                status.SetStatus(Status.Err_DBFileNotExist, new Exception("File Not Found"), "SQLite file not found in program directory :" + databasePath);
                WriteToLogs(status);
                return status;
            }

            if (!File.Exists(accessMMDatabasePath) || !File.Exists(accessInchDatabasePath))
            {
                status.SetStatus(Status.Err_DBFileNotExist, new Exception("File Not Found"), "Access database file not found in directory : " + databasePath);
                WriteToLogs(status);
                return status;
            }

            // Each grant is followed by WriteToLogsIfFailed, which logs a grant failure and then
            // resets status. Permission problems are therefore logged but do not stop the
            // migration.
            FilePermissionsManager.GrantAccessToFolder(databasePath, status);

            WriteToLogsIfFailed();
            FilePermissionsManager.GrantAccessToFileIfExists(accessMMDatabasePath, status);

            WriteToLogsIfFailed();
            FilePermissionsManager.GrantAccessToFileIfExists(accessInchDatabasePath, status);

            WriteToLogsIfFailed();
            FilePermissionsManager.GrantAccessToFileIfExists(sqliteMMPath, status);

            WriteToLogsIfFailed();
            FilePermissionsManager.GrantAccessToFileIfExists(sqliteInchPath, status);

            WriteToLogsIfFailed();


            CopyAccessDB(status);

            // The copies are read only when status is still Success after CopyAccessDB. If a copy
            // failed, status is already Fail, so the check after the MM read returns it.
            bool isMigratedFileUsed = status.Status == Status.Success;
            string accessMMDatabasePathToRead = isMigratedFileUsed ? accessMigratedMMDatabasePath : accessMMDatabasePath;
            string accessInchDatabasePathToRead = isMigratedFileUsed ? accessMigratedInchDatabasePath : accessInchDatabasePath;

            OledbDatabaseReader reader = new OledbDatabaseReader(accessMMDatabasePathToRead, status);
            List<DataTable> mmDataList = reader.ReadDatabase();

            // A null list without a recorded failure means a table could not be read, so a generic
            // message is set here.
            if (mmDataList == null || status.Status == Status.Fail)
            {
                if (status.Status != Status.Fail)
                {
                    status.SetStatus(Status.Fail, new Exception("Failed to read Access MM Database"), "failed to read Access MM Database");
                }

                WriteToLogs(status);
                return status;
            }

            reader = new OledbDatabaseReader(accessInchDatabasePathToRead, status);
            List<DataTable> inchDataList = reader.ReadDatabase();

            if (inchDataList == null || status.Status == Status.Fail)
            {
                if (status.Status != Status.Fail)
                {
                    status.SetStatus(Status.Fail, new Exception("Failed to read Access Inch Database"), "failed to read Access Inch Database");
                }

                WriteToLogs(status);
                return status;
            }

            SQLiteDatabaseHelper cloner = new SQLiteDatabaseHelper();
            // Each SQLite target is replaced by an emptied copy of its template before the data is
            // written into it.
            if (!cloner.CopyAndEmptyDatabase(DefaultMMDBPath, sqliteMMPath, status))
            {
                if (status.Status != Status.Fail)
                {
                    status.SetStatus(Status.Fail, new Exception("Failed to clone empty MM Database"), "failed to clone empty MM Database");
                }

                WriteToLogs(status);
                return status;
            }

            if (!cloner.CopyAndEmptyDatabase(DefaultInchDBPath, sqliteInchPath, status))
            {
                if (status.Status != Status.Fail)
                {
                    status.SetStatus(Status.Fail, new Exception("Failed to clone empty INCH Database"), "failed to clone empty INCH Database");
                }

                WriteToLogs(status);
                return status;
            }

            SQLiteDatabaseWriter writer = new SQLiteDatabaseWriter(sqliteMMPath, status);
            if (!writer.WriteDatabase(mmDataList))
            {
                if (status.Status != Status.Fail)
                {
                    status.SetStatus(Status.Fail, new Exception("Failed to write data to MM Database"), "failed to write data to MM Database");
                }

                WriteToLogs(status);
                return status;
            }

            writer = new SQLiteDatabaseWriter(sqliteInchPath, status);
            if (!writer.WriteDatabase(inchDataList))
            {
                if (status.Status != Status.Fail)
                {
                    status.SetStatus(Status.Fail, new Exception("Failed to write data to INCH Database"), "failed to write data to INCH Database");
                }

                WriteToLogs(status);
                return status;
            }

            DatabaseVerifier verifier = new DatabaseVerifier();
            // The written data is read back and compared with what was read from Access; a null
            // read-back also fails the comparison. On a mismatch the targets are overwritten with
            // the unemptied templates, and any restore failure is added to the remarks.
            if (!verifier.Verify(mmDataList, new SQLiteDatabaseReader(sqliteMMPath, status).ReadDatabase()))
            {
                status.SetStatus(Status.Fail, new Exception("Fail to verify mm database"), "Verification failed for " + sqliteMMPath);
                MigrationStatusDetails s = CopyDefaultDB();
                if (s.Status == Status.Fail)
                {
                    if (status.Status == Status.Fail)
                    {
                        status.Remarks += s.Remarks;
                    }
                    else
                    {
                        status.SetStatus(s);
                    }
                }

                WriteToLogs(status);
                return status;
            }

            if (!verifier.Verify(inchDataList, new SQLiteDatabaseReader(sqliteInchPath, status).ReadDatabase()))
            {
                status.SetStatus(Status.Fail, new Exception("Fail to verify inch database"), "Verification failed for " + sqliteInchPath);
                MigrationStatusDetails s = CopyDefaultDB();
                if (s.Status == Status.Fail)
                {
                    if (status.Status == Status.Fail)
                    {
                        status.Remarks += s.Remarks;
                    }
                    else
                    {
                        status.SetStatus(s);
                    }
                }

                WriteToLogs(status);
                return status;
            }

            // A failure recorded without an earlier return still restores the templates before the
            // status is returned.
            if (status.Status == Status.Fail)
            {
                CopyDefaultDB();
                WriteToLogs(status);


                return status;
            }

            return status;
        }


        /// <summary>
        /// Logs the shared status if it failed, then replaces it with a fresh instance in every
        /// case.
        /// </summary>
        private static void WriteToLogsIfFailed()
        {
            if (status.Status == Status.Fail)
            {
                WriteToLogs(status);
            }

            status = new MigrationStatusDetails();
        }

        /// <summary>
        /// Copies the MM template over its target and then the Inch template, skipping Inch if MM
        /// fails. The result is reported in a new status, not the shared one.
        /// </summary>
        private static MigrationStatusDetails CopyDefaultDB()
        {
            MigrationStatusDetails s = new MigrationStatusDetails();
            if (SQLiteDatabaseHelper.CopyDatabase(DefaultMMDBPath, sqliteMMPath, s))
            {
                SQLiteDatabaseHelper.CopyDatabase(DefaultInchDBPath, sqliteInchPath, s);
            }

            return s;
        }

        private static string CreateName(string name, string suffix, string extension)
        {
            return name + suffix + extension;
        }
        private static bool SwapFiles(string oldFile, string newFile)
        {
            try
            {
                File.Move(oldFile, newFile);
            }
            catch (Exception ex)
            {
                status.SetStatus(Status.Fail, ex, "(32 bit) Failed to rename file from : " + Path.GetFileName(oldFile) + " to : " + Path.GetFileName(newFile));
                return false;
            }

            return true;
        }
        private static void CleanUp()
        {
        }
        /// <summary>
        /// Appends the status between start and end markers, followed by a blank line; the string
        /// overload below does the same with info markers.
        /// </summary>
        public static void WriteToLogs(MigrationStatusDetails status)
        {
            logs.AppendLine("----------------- Status Start --------------------");
            logs.AppendLine(status.ToString());
            logs.AppendLine("----------------- Status End --------------------");
            logs.AppendLine();
        }

        public static void WriteToLogs(string text)
        {
            logs.AppendLine("----------------- Info Start --------------------");
            logs.AppendLine(text);
            logs.AppendLine("----------------- Info End --------------------");
            logs.AppendLine();
        }

    }
}
