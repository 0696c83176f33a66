/*
 * Copies a fixed set of migrated DataTables into a SQLite database file inside a single
 * transaction. WriteDatabase opens the connection and starts a transaction, both kept in fields,
 * then calls InsertTable once per table in a set order. Each insert method builds one
 * parameterized INSERT per row, runs the batch through ExecuteQuery on the shared connection and
 * transaction, and passes the commands to SQLiteDatabaseHelper.DisposeCommands. The batch is
 * committed only if every table is found and every row inserts; otherwise it is rolled back.
 * Exceptions are reported through the MigrationStatusDetails given to the constructor, and the
 * connection and transaction are disposed at the end of every WriteDatabase call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;

using DORTAFEN.DBLayer;

namespace DORTAFEN.Migration
{
    public class SQLiteDatabaseWriter
    {
        #region Private Member Variables

        /// <summary>
        /// The connection and transaction are shared with ExecuteQuery, which attaches them to each
        /// command, so the insert methods only work while WriteDatabase holds both open.
        /// </summary>
        private SQLiteConnection connection;
        private SQLiteTransaction transaction;
        /// <summary>
        /// Receives a Fail status only from the exception path of WriteDatabase; a rollback caused
        /// by a missing table or a failed insert leaves it untouched.
        /// </summary>
        private MigrationStatusDetails status;
        private string connectionString = string.Empty;
        private List<DataTable> databaseTables = new List<DataTable>();

        #endregion Private Member Variables

        #region Public Methods and Operators

        /// <summary>
        /// The file name is appended to the connection string as given, for example "data.db" gives
        /// "...;Data Source=data.db", and nothing is opened until WriteDatabase runs.
        /// </summary>
        public SQLiteDatabaseWriter(string fileName, MigrationStatusDetails info)
        {
            connectionString = "Provider=System.Data.SQLite;Data Source=" + fileName;
            this.status = info;
        }

        /// <summary>
        /// Returns true only after a successful Commit; a missing table, an insert affecting no
        /// rows, or any exception all end in false.
        /// </summary>
        public bool WriteDatabase(List<DataTable> tables)
        {
            try
            {
                OpenConnection();
                // Every insert issued through ExecuteQuery joins this transaction, so Commit or
                // Rollback below settles all six tables together.
                transaction = connection.BeginTransaction();

                // The tables are written in a fixed order, and each one is written after the
                // tables whose ids its rows carry: MaterialMaster rows carry MachineId and
                // MaterialThickness rows carry MaterialId and MaterialTypeId. Because &&
                // short-circuits, the first table that fails stops the chain and later tables are
                // never attempted.
                if (InsertTable(tables, TableName.MachineMaster, InsertMachineMaster) &&
                    InsertTable(tables, TableName.MaterialMaster, InsertMaterialMaster)
                    && InsertTable(tables, TableName.MaterialType, InsertMaterialType)
                    && InsertTable(tables, TableName.MaterialThickness, InsertMaterialThickness)
                    && InsertTable(tables, TableName.MaterialLeadSettings, InsertMaterialLeadSettings)
                    && InsertTable(tables, TableName.MaterialAlternativeLeadSettings, InsertMaterialAlternativeLeadSettings))
                {
                    transaction.Commit();
                    return true;
                }
                else
                {
                    // This path throws nothing, so only the false return tells the caller that
                    // nothing was written.
                    transaction.Rollback();
                }
            }
            catch (Exception ex)
            {
                // The transaction is null here when OpenConnection or BeginTransaction threw,
                // since CloseConnection clears the field at the end of every call.
                if (transaction != null)
                {
                    transaction.Rollback();
                }
                status.SetStatus(Status.Fail, ex, "Failed to Insert database : " + connectionString);
            }
            finally
            {
                // Runs after the return in the success branch as well, so each call ends with the
                // connection and transaction disposed and both fields null.
                CloseConnection();
            }
            return false;
        }
        #endregion Public Methods and Operators

        #region Private Methods

        /// <summary>
        /// Returns the insert method's own result, or false when no table with the matching name is
        /// in the list.
        /// </summary>
        private bool InsertTable(List<DataTable> tables, TableName tableName, Func<DataTable, bool> action)
        {
            // Matches the enum member's name exactly and case-sensitively, for example
            // TableName.MaterialType matches a DataTable named "MaterialType". With duplicate
            // names, only the first match is used.
            var table = tables.Find(t => t.TableName == tableName.ToString());
            if (table != null)
            {
                return action(table);
            }
            // A missing table counts as a failure, so WriteDatabase rolls back everything already
            // inserted.
            return false;
        }
        /// <summary>
        /// Insert values from machineMasters DataTable intto Xtrimiser DB
        /// </summary>
        private bool InsertMachineMaster(DataTable machineMasterTable)
        {
            var commandList = new List<SQLiteCommand>();
            // Iterates the table's DefaultView, so rows come in view order and rows marked deleted
            // are skipped.
            foreach (DataRowView item in machineMasterTable.DefaultView)
            {
                var command = new SQLiteCommand();
                command.Parameters.Add(new SQLiteParameter("@MachineId", GetValue(item["MachineId"])));
                command.Parameters.Add(new SQLiteParameter("@MachineType", GetValue(item["MachineType"])));
                // IsEnable bypasses GetValue and is sent as an integer: true becomes 1 and false
                // becomes 0. A DBNull here throws InvalidCastException, which WriteDatabase
                // catches and turns into a rollback.
                command.Parameters.Add(new SQLiteParameter("@IsEnable", Convert.ToInt32(item["IsEnable"])));
                command.CommandText = @"INSERT INTO MachineMaster (MachineId, MachineType,IsEnable) VALUES (@MachineId, @MachineType, @IsEnable)";
                commandList.Add(command);
            }
            // ExecuteQuery returns 1 when every command inserted a row and -1 as soon as one did
            // not.
            var result = ExecuteQuery(commandList);
            SQLiteDatabaseHelper.DisposeCommands(ref commandList);
            // A table with no rows builds no commands, ExecuteQuery returns 1, and the table
            // counts as written.
            return result > 0;
        }
        /// <summary>
        /// Insert values from materialMaster DataTable into Xtrimier DB
        /// </summary>
        private bool InsertMaterialMaster(DataTable materialMasterTable)
        {
            var commandList = new List<SQLiteCommand>();
            foreach (DataRowView item in materialMasterTable.DefaultView)
            {
                var command = new SQLiteCommand();
                // Every value goes through GetValue, so it reaches SQLite as a string or as NULL.
                command.Parameters.Add(new SQLiteParameter("@MaterialId", GetValue(item["MaterialId"])));
                command.Parameters.Add(new SQLiteParameter("@MaterialName", GetValue(item["MaterialName"])));
                command.Parameters.Add(new SQLiteParameter("@MaterialDensity", GetValue(item["MaterialDensity"])));
                command.Parameters.Add(new SQLiteParameter("@MachineId", GetValue(item["MachineId"])));
                // Parameters are matched by name rather than position, so the order of the Add
                // calls above does not have to follow the column list.
                command.CommandText = @"INSERT INTO MaterialMaster (MaterialId, MaterialName,MaterialDensity, MachineId) VALUES (@MaterialId, @MaterialName, @MaterialDensity, @MachineId )";
                commandList.Add(command);
            }
            var result = ExecuteQuery(commandList);
            SQLiteDatabaseHelper.DisposeCommands(ref commandList);
            return result > 0;
        }
        /// <summary>
        /// Insert values from materialType DataTable into Xtrimier DB
        /// </summary>
        private bool InsertMaterialType(DataTable materialTypeTable)
        {
            var commandList = new List<SQLiteCommand>();
            foreach (DataRowView item in materialTypeTable.DefaultView)
            {
                var command = new SQLiteCommand();
                // MaterialTypeId and MaterialId are copied from the source row as they are.
                command.Parameters.Add(new SQLiteParameter("@MaterialTypeId", GetValue(item["MaterialTypeId"])));
                command.Parameters.Add(new SQLiteParameter("@MaterialId", GetValue(item["MaterialId"])));
                command.Parameters.Add(new SQLiteParameter("@MaterialTypeName", GetValue(item["MaterialTypeName"])));
                command.Parameters.Add(new SQLiteParameter("@CuttingType", GetValue(item["CuttingType"])));
                command.CommandText = @"INSERT INTO MaterialType ( MaterialTypeId, MaterialId, MaterialTypeName, CuttingType) VALUES (@MaterialTypeId, @MaterialId, @MaterialTypeName, @CuttingType )";
                commandList.Add(command);
            }
            var result = ExecuteQuery(commandList);
            SQLiteDatabaseHelper.DisposeCommands(ref commandList);
            return result > 0;
        }
        /// <summary>
        /// Insert values from materialThicknessTable DataTable into Xtrimier DB
        /// </summary>
        private bool InsertMaterialThickness(DataTable materialThicknessTable)
        {
            var commandList = new List<SQLiteCommand>();
            foreach (DataRowView item in materialThicknessTable.DefaultView)
            {
                var command = new SQLiteCommand();
                command.Parameters.Add(new SQLiteParameter("@MaterialThicknessId", GetValue(item["MaterialThicknessId"])));
                command.Parameters.Add(new SQLiteParameter("@MaterialId", GetValue(item["MaterialId"])));
                command.Parameters.Add(new SQLiteParameter("@MaterialTypeId", GetValue(item["MaterialTypeId"])));
                // The numeric settings are passed as invariant-culture strings from GetValue, for
                // example a Thickness of 2.5 is sent as "2.5".
                command.Parameters.Add(new SQLiteParameter("@Thickness", GetValue(item["Thickness"])));
                command.Parameters.Add(new SQLiteParameter("@Offset", GetValue(item["Offset"])));
                command.Parameters.Add(new SQLiteParameter("@CuttingSpeed", GetValue(item["CuttingSpeed"])));
                command.Parameters.Add(new SQLiteParameter("@GasFlow", GetValue(item["GasFlow"])));
                command.Parameters.Add(new SQLiteParameter("@ArcVoltage", GetValue(item["ArcVoltage"])));
                command.Parameters.Add(new SQLiteParameter("@PeircingTime", GetValue(item["PeircingTime"])));
                command.Parameters.Add(new SQLiteParameter("@Oxygen", GetValue(item["Oxygen"])));
                command.Parameters.Add(new SQLiteParameter("@Propane", GetValue(item["Propane"])));
                command.Parameters.Add(new SQLiteParameter("@TorchPiercingHeight", GetValue(item["TorchPiercingHeight"])));
                command.Parameters.Add(new SQLiteParameter("@TorchCuttingHeight", GetValue(item["TorchCuttingHeight"])));
                command.Parameters.Add(new SQLiteParameter("@MicrojointThickness", GetValue(item["MicrojointThickness"])));
                // The column list and the VALUES list are two literals joined with +, and there is
                // no space between VALUES and the opening parenthesis.
                command.CommandText = @"INSERT INTO MaterialThickness ( MaterialThicknessId, MaterialId, MaterialTypeId, Thickness, Offset, CuttingSpeed, GasFlow, ArcVoltage, PeircingTime, Oxygen, Propane, TorchPiercingHeight, TorchCuttingHeight, MicrojointThickness) VALUES" +
                                      "(@MaterialThicknessId,@MaterialId,@MaterialTypeId,@Thickness,@Offset,@CuttingSpeed,@GasFlow,@ArcVoltage,@PeircingTime,@Oxygen,@Propane,@TorchPiercingHeight,@TorchCuttingHeight,@MicrojointThickness)";
                commandList.Add(command);
            }
            var result = ExecuteQuery(commandList);
            SQLiteDatabaseHelper.DisposeCommands(ref commandList);
            return result > 0;
        }
        /// <summary>
        /// Insert values from materialLeadSettingsTable DataTable into Xtrimier DB
        /// </summary>
        private bool InsertMaterialLeadSettings(DataTable materialLeadSettingsTable)
        {
            var commandList = new List<SQLiteCommand>();
            // Built the same way as the other insert methods, with one command per visible row.
            foreach (DataRowView item in materialLeadSettingsTable.DefaultView)
            {
                var command = new SQLiteCommand();
                command.Parameters.Add(new SQLiteParameter("@MaterialLeadSettingsId", GetValue(item["MaterialLeadSettingsId"])));
                command.Parameters.Add(new SQLiteParameter("@MaterialThicknessId", GetValue(item["MaterialThicknessId"])));
                // Like IsEnable, this flag is converted with Convert.ToInt32 instead of GetValue,
                // so true and false are stored as 1 and 0.
                command.Parameters.Add(new SQLiteParameter("@IsCalculatedUsingFormulas", Convert.ToInt32(item["IsCalculatedUsingFormulas"])));
                command.Parameters.Add(new SQLiteParameter("@OuterLeadInLineAngle", GetValue(item["OuterLeadInLineAngle"])));
                command.Parameters.Add(new SQLiteParameter("@OuterLeadInLineLength", GetValue(item["OuterLeadInLineLength"])));
                command.Parameters.Add(new SQLiteParameter("@OuterLeadInArcRadius", GetValue(item["OuterLeadInArcRadius"])));
                command.Parameters.Add(new SQLiteParameter("@OuterLeadInArcLength", GetValue(item["OuterLeadInArcLength"])));
                command.Parameters.Add(new SQLiteParameter("@OuterLeadOutLineAngle", GetValue(item["OuterLeadOutLineAngle"])));
                command.Parameters.Add(new SQLiteParameter("@OuterLeadOutLineLength", GetValue(item["OuterLeadOutLineLength"])));
                command.Parameters.Add(new SQLiteParameter("@OuterLeadOutArcRadius", GetValue(item["OuterLeadOutArcRadius"])));
                command.Parameters.Add(new SQLiteParameter("@OuterLeadOutArcLength", GetValue(item["OuterLeadOutArcLength"])));
                command.Parameters.Add(new SQLiteParameter("@InnerLeadInLineAngle", GetValue(item["InnerLeadInLineAngle"])));
                command.Parameters.Add(new SQLiteParameter("@InnerLeadInLineLength", GetValue(item["InnerLeadInLineLength"])));
                command.Parameters.Add(new SQLiteParameter("@InnerLeadInArcRadius", GetValue(item["InnerLeadInArcRadius"])));
                command.Parameters.Add(new SQLiteParameter("@InnerLeadInArcLength", GetValue(item["InnerLeadInArcLength"])));
                command.Parameters.Add(new SQLiteParameter("@InnerLeadOutLineAngle", GetValue(item["InnerLeadOutLineAngle"])));
                command.Parameters.Add(new SQLiteParameter("@InnerLeadOutLineLength", GetValue(item["InnerLeadOutLineLength"])));
                command.Parameters.Add(new SQLiteParameter("@InnerLeadOutArcRadius", GetValue(item["InnerLeadOutArcRadius"])));
                command.Parameters.Add(new SQLiteParameter("@InnerLeadOutArcLength", GetValue(item["InnerLeadOutArcLength"])));
                // The parameter names follow the column names one for one, PeircingTime style
                // spellings included, so renaming a column means renaming both the parameter and
                // the item lookup.
                command.CommandText = @"INSERT INTO MaterialLeadSettings (MaterialLeadSettingsId, MaterialThicknessId, IsCalculatedUsingFormulas, OuterLeadInLineAngle, OuterLeadInLineLength, OuterLeadInArcRadius,  OuterLeadInArcLength, OuterLeadOutLineAngle, OuterLeadOutLineLength, OuterLeadOutArcRadius, OuterLeadOutArcLength, InnerLeadInLineAngle, InnerLeadInLineLength, InnerLeadInArcRadius, InnerLeadInArcLength, InnerLeadOutLineAngle, InnerLeadOutLineLength, InnerLeadOutArcRadius, InnerLeadOutArcLength) " +
                                      "VALUES (@MaterialLeadSettingsId,@MaterialThicknessId,@IsCalculatedUsingFormulas,@OuterLeadInLineAngle,@OuterLeadInLineLength,@OuterLeadInArcRadius,@OuterLeadInArcLength,@OuterLeadOutLineAngle,@OuterLeadOutLineLength,@OuterLeadOutArcRadius,@OuterLeadOutArcLength,@InnerLeadInLineAngle,@InnerLeadInLineLength,@InnerLeadInArcRadius,@InnerLeadInArcLength,@InnerLeadOutLineAngle,@InnerLeadOutLineLength,@InnerLeadOutArcRadius,@InnerLeadOutArcLength)";
                commandList.Add(command);
            }
            var result = ExecuteQuery(commandList);
            SQLiteDatabaseHelper.DisposeCommands(ref commandList);
            return result > 0;
        }
        /// <summary>
        /// Insert values from materialAlternativeLeadSettingsTable DataTable into Xtrimier DB
        /// </summary>
        private bool InsertMaterialAlternativeLeadSettings(DataTable materialAlternativeLeadSettingsTable)
        {
            var commandList = new List<SQLiteCommand>();
            foreach (DataRowView item in materialAlternativeLeadSettingsTable.DefaultView)
            {
                var command = new SQLiteCommand();
                // Uses the same column set as MaterialLeadSettings, but with its own id column as
                // the key.
                command.Parameters.Add(
                    new SQLiteParameter("@MaterialAlternativeLeadSettingsId",
                        GetValue(item["MaterialAlternativeLeadSettingsId"])));
                command.Parameters.Add(new SQLiteParameter("@MaterialThicknessId", GetValue(item["MaterialThicknessId"])));
                // The same integer conversion is used here, so a null flag throws and the whole
                // write rolls back.
                command.Parameters.Add(new SQLiteParameter("@IsCalculatedUsingFormulas", Convert.ToInt32(item["IsCalculatedUsingFormulas"])));
                command.Parameters.Add(new SQLiteParameter("@OuterLeadInLineAngle", GetValue(item["OuterLeadInLineAngle"])));
                command.Parameters.Add(new SQLiteParameter("@OuterLeadInLineLength", GetValue(item["OuterLeadInLineLength"])));
                command.Parameters.Add(new SQLiteParameter("@OuterLeadInArcRadius", GetValue(item["OuterLeadInArcRadius"])));
                command.Parameters.Add(new SQLiteParameter("@OuterLeadInArcLength", GetValue(item["OuterLeadInArcLength"])));
                command.Parameters.Add(new SQLiteParameter("@OuterLeadOutLineAngle", GetValue(item["OuterLeadOutLineAngle"])));
                command.Parameters.Add(new SQLiteParameter("@OuterLeadOutLineLength", GetValue(item["OuterLeadOutLineLength"])));
                command.Parameters.Add(new SQLiteParameter("@OuterLeadOutArcRadius", GetValue(item["OuterLeadOutArcRadius"])));
                command.Parameters.Add(new SQLiteParameter("@OuterLeadOutArcLength", GetValue(item["OuterLeadOutArcLength"])));
                command.Parameters.Add(new SQLiteParameter("@InnerLeadInLineAngle", GetValue(item["InnerLeadInLineAngle"])));
                command.Parameters.Add(new SQLiteParameter("@InnerLeadInLineLength", GetValue(item["InnerLeadInLineLength"])));
                command.Parameters.Add(new SQLiteParameter("@InnerLeadInArcRadius", GetValue(item["InnerLeadInArcRadius"])));
                command.Parameters.Add(new SQLiteParameter("@InnerLeadInArcLength", GetValue(item["InnerLeadInArcLength"])));
                command.Parameters.Add(new SQLiteParameter("@InnerLeadOutLineAngle", GetValue(item["InnerLeadOutLineAngle"])));
                command.Parameters.Add(new SQLiteParameter("@InnerLeadOutLineLength", GetValue(item["InnerLeadOutLineLength"])));
                command.Parameters.Add(new SQLiteParameter("@InnerLeadOutArcRadius", GetValue(item["InnerLeadOutArcRadius"])));
                command.Parameters.Add(new SQLiteParameter("@InnerLeadOutArcLength", GetValue(item["InnerLeadOutArcLength"])));
                // There is no space between the table name and its column list or before VALUES,
                // because the two joined literals meet directly.
                command.CommandText = @"INSERT INTO MaterialAlternativeLeadSettings(MaterialAlternativeLeadSettingsId, MaterialThicknessId, IsCalculatedUsingFormulas, OuterLeadInLineAngle, OuterLeadInLineLength, OuterLeadInArcRadius, OuterLeadInArcLength, OuterLeadOutLineAngle, OuterLeadOutLineLength, OuterLeadOutArcRadius, OuterLeadOutArcLength, InnerLeadInLineAngle, InnerLeadInLineLength, InnerLeadInArcRadius, InnerLeadInArcLength, InnerLeadOutLineAngle, InnerLeadOutLineLength, InnerLeadOutArcRadius, InnerLeadOutArcLength)" +
                                      "VALUES (@MaterialAlternativeLeadSettingsId,@MaterialThicknessId,@IsCalculatedUsingFormulas,@OuterLeadInLineAngle,@OuterLeadInLineLength,@OuterLeadInArcRadius,@OuterLeadInArcLength,@OuterLeadOutLineAngle,@OuterLeadOutLineLength,@OuterLeadOutArcRadius,@OuterLeadOutArcLength,@InnerLeadInLineAngle,@InnerLeadInLineLength,@InnerLeadInArcRadius,@InnerLeadInArcLength,@InnerLeadOutLineAngle,@InnerLeadOutLineLength,@InnerLeadOutArcRadius,@InnerLeadOutArcLength)";
                commandList.Add(command);
            }
            var result = ExecuteQuery(commandList);
            SQLiteDatabaseHelper.DisposeCommands(ref commandList);
            return result > 0;
        }
        /// <summary>
        /// Execute queries on Xtrimier DB
        /// </summary>
        private int ExecuteQuery(List<SQLiteCommand> commands)
        {
            // Commands run in list order, which is the row order of the DataView they came from.
            for (int index = 0; index < commands.Count; index++)
            {
                var command = commands[index];
                // Assigning the shared connection and transaction here is what ties each command
                // to the batch that WriteDatabase commits or rolls back.
                command.Connection = connection;
                command.Transaction = transaction;
                // A successful single-row INSERT reports 1 affected row. Any lower count stops the
                // loop, so the remaining commands in the list are never run.
                if (command.ExecuteNonQuery() < 1)
                {
                    return -1;
                }
            }
            // Also reached when the list is empty, so zero rows counts as success.
            return 1;
        }

        /// <summary>
        /// Null, DBNull and empty text all become DBNull so the column gets SQL NULL. Any other
        /// value is passed as a string, for example 2.5 becomes "2.5", and SQLite column affinity
        /// then decides how it is stored. Formatting uses the invariant culture, so the decimal
        /// separator is always a point.
        /// </summary>
        private object GetValue(object value)
        {
            if (value == null || value.ToString() == string.Empty)
            {
                return DBNull.Value;
            }
            return Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Reuses the field when it is already set and only opens a closed connection. After
        /// CloseConnection has nulled the field, the next WriteDatabase call creates a fresh
        /// connection from the stored string.
        /// </summary>
        private void OpenConnection()
        {
            if (connection == null)
            {
                connection = new SQLiteConnection(this.connectionString);
            }

            if (connection.State != ConnectionState.Open)
            {
                connection.Open();
            }
        }

        /// <summary>
        /// Uses | so both the connection and the transaction are released on every call.
        /// The forced collections and wait for finalizers let SQLite release its hold on the
        /// database file after Dispose.
        /// </summary>
        private void CloseConnection()
        {
            if (CloseConnection(ref connection) | CloseTransaction(ref transaction))
            {
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
            }
        }

        /// <summary>
        /// The ref parameter shadows the field of the same name, so setting it to null clears the
        /// field itself. It returns true only when there was a connection to dispose.
        /// </summary>
        private bool CloseConnection(ref SQLiteConnection connection)
        {
            if (connection == null)
            {
                return false;
            }
            // Close runs only when the connection is open, while Dispose always runs.
            if (connection.State == ConnectionState.Open)
            {
                connection.Close();
            }
            connection.Dispose();
            connection = null;

            return true;
        }

        /// <summary>
        /// Disposes the transaction, which by this point has already been committed or rolled back
        /// by WriteDatabase. The field is cleared through the ref parameter, and the method returns
        /// true only when there was a transaction to dispose.
        /// </summary>
        private bool CloseTransaction(ref SQLiteTransaction transaction)
        {
            if (transaction == null)
            {
                return false;
            }
            transaction.Dispose();
            transaction = null;
            return true;
        }
        #endregion Private Methods
    }
}
