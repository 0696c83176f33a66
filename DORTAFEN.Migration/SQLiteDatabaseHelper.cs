/*
 * File and data operations on the SQLite databases used by the migration: copying a template over
 * a target, copying and emptying it, recording the outcome in a MigrationStatus table, and
 * clearing the migrated tables inside one transaction. Each method reports failures through the
 * status object passed in instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Globalization;

namespace DORTAFEN.Migration
{
    public class SQLiteDatabaseHelper
    {
        /// <summary>
        /// Overwrites the copy with the original and grants Users Modify access. A failed grant is
        /// recorded in info, but the method still returns true; only a failed copy returns false.
        /// </summary>
        public static bool CopyDatabase(string originalFilePath, string copyFilePath, DBLayer.MigrationStatusDetails info)
        {
            try
            {
                System.IO.File.Copy(originalFilePath, copyFilePath, true);
                FilePermissionsManager.GrantAccessToFileIfExists(copyFilePath, info);
                return true;
            }
            catch (Exception ex)
            {
                info.SetStatus(DBLayer.Status.Fail, ex, "Failed to copy default database database : " + originalFilePath);
            }

            return false;
        }

        /// <summary>
        /// Returns true only when the template was copied and emptied. If emptying fails, the copy
        /// is deleted. An exception appends to existing Fail remarks or sets Fail.
        /// </summary>
        public bool CopyAndEmptyDatabase(string originalFilePath, string copyFilePath, DBLayer.MigrationStatusDetails info)
        {
            try
            {
                System.IO.File.Copy(originalFilePath, copyFilePath, true);
                FilePermissionsManager.GrantAccessToFileIfExists(copyFilePath, info);
                if (!EmptyDatabase(copyFilePath, info))
                {
                    System.IO.File.Delete(copyFilePath);
                }
                else
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                if (info.Status == DBLayer.Status.Fail)
                {
                    info.Remarks += "Failed to clone database : " + originalFilePath;
                }
                else
                {
                    info.SetStatus(DBLayer.Status.Fail, ex, "Failed to clone database : " + originalFilePath);
                }
            }

            return false;
        }

        /// <summary>
        /// Inserts one row holding the time as yyyy-MM-dd HH:mm:ss in the invariant culture, the
        /// status as its integer value, the remarks, and the exception text (an empty string when
        /// there is no exception). A failure changes info to Fail and returns false; the connection
        /// is closed either way.
        /// </summary>
        public bool InsertStatus(string fileName, DateTime datetime, DBLayer.MigrationStatusDetails info)
        {
            SQLiteConnection connection = null;
            string connectionString = "Provider=System.Data.SQLite;Data Source=" + fileName;

            try
            {
                connection = new SQLiteConnection(connectionString);
                connection.Open();
                SQLiteCommand command = connection.CreateCommand();
                command.Parameters.Add(new SQLiteParameter("@DateTime", datetime.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)));
                command.Parameters.Add(new SQLiteParameter("@Status", Convert.ToInt32(info.Status)));
                command.Parameters.Add(new SQLiteParameter("@Remarks", Convert.ToString(info.Remarks)));
                command.Parameters.Add(new SQLiteParameter("@Exception", Convert.ToString((info.Exception != null) ? info.Exception.ToString() : string.Empty)));
                command.CommandText = "INSERT INTO MigrationStatus (DateTime, Status,Remarks,Exception) VALUES (@DateTime,@Status,@Remarks,@Exception)";
                command.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                info.SetStatus(DBLayer.Status.Fail, ex, "Failed to update Migration Status : " + fileName);
                return false;
            }
            finally
            {
                CloseConnection(ref connection);
            }
            return true;

        }

        /// <summary>
        /// Deletes all rows from the six migrated tables, starting with the lead-settings tables
        /// and ending with machinemaster, then clears sqlite_sequence so AUTOINCREMENT counters
        /// start again. All deletes share one transaction, which is committed only if none reports
        /// a negative count.
        /// </summary>
        private bool EmptyDatabase(string fileName, DBLayer.MigrationStatusDetails info)
        {
            SQLiteConnection connection = null;
            SQLiteTransaction transaction = null;
            List<SQLiteCommand> commandList = new List<SQLiteCommand>();
            string connectionString = "Provider=System.Data.SQLite;Data Source=" + fileName;

            commandList.Add(new SQLiteCommand("delete from materialalternativeleadsettings"));
            commandList.Add(new SQLiteCommand("delete from materialleadsettings"));
            commandList.Add(new SQLiteCommand("delete from materialthickness"));
            commandList.Add(new SQLiteCommand("delete from materialtype"));
            commandList.Add(new SQLiteCommand("delete from materialmaster"));
            commandList.Add(new SQLiteCommand("delete from machinemaster"));
            commandList.Add(new SQLiteCommand("delete from sqlite_sequence"));

            bool transRollback = false;

            try
            {
                connection = new SQLiteConnection(connectionString);
                connection.Open();

                using (transaction = connection.BeginTransaction())
                {
                    for (int index = 0; index < commandList.Count; index++)
                    {
                        SQLiteCommand command = commandList[index];
                        command.Connection = connection;
                        command.Transaction = transaction;
                        // ExecuteNonQuery returns the affected row count; a negative value rolls
                        // the transaction back and stops the loop.
                        if (command.ExecuteNonQuery() < 0)
                        {
                            transaction.Rollback();
                            transRollback = true;
                            break;
                        }
                    }

                    if (!transRollback)
                    {
                        transaction.Commit();
                    }

                }

            }
            catch (Exception ex)
            {
                // An exception marks the result as rolled back and disposes the uncommitted
                // transaction; the commands and connection are released in finally.
                transaction?.Dispose();
                transRollback = true;
                info.SetStatus(DBLayer.Status.Fail, ex, "Failed to delete database : " + fileName);
            }
            finally
            {
                DisposeCommands(ref commandList);
                CloseConnection(ref connection);
            }

            return !transRollback;
        }

        /// <summary>
        /// Disposes each non-null command, nulls its slot and empties the list; a null or empty
        /// list is left as is.
        /// </summary>
        public static void DisposeCommands(ref List<SQLiteCommand> commands)
        {
            if (commands == null || commands.Count == 0)
            {
                return;
            }

            for (int index = 0; index < commands.Count; index++)
            {
                SQLiteCommand command = commands[index];
                if (command != null)
                {
                    command.Dispose();
                    commands[index] = null;
                }
            }

            commands.Clear();
        }
        /// <summary>
        /// Closes an open connection, disposes it and clears the caller's reference; a null
        /// reference is ignored.
        /// </summary>
        private void CloseConnection(ref SQLiteConnection connection)
        {
            if (connection == null)
            {
                return;
            }

            if (connection.State == System.Data.ConnectionState.Open)
            {
                connection.Close();
            }

            connection.Dispose();
            connection = null;
        }
    }
}
