/*
 * Reads the same enum-named tables as the Access reader, but from a SQLite file, so
 * DatabaseVerifier can compare both lists table by table and row by row. Results are DataTables
 * with sorted views, and a null result means the read failed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;

namespace DORTAFEN.Migration
{
    public class SQLiteDatabaseReader
    {
        private SQLiteConnection connection = null;
        private string connectionString = string.Empty;
        /// <summary>
        /// Tables accumulate in this field across calls, so each read in the migration uses a new
        /// instance.
        /// </summary>
        private List<DataTable> tableList = new List<DataTable>();
        private DBLayer.MigrationStatusDetails status;

        public SQLiteDatabaseReader(string fileName, DBLayer.MigrationStatusDetails info)
        {
            connectionString = "Provider=System.Data.SQLite;Data Source=" + fileName;
            status = info;
        }

        /// <summary>
        /// The connection opens once for all tables and closes in finally, also on the early null
        /// return for a table that gave no result. An exception sets Fail in status and returns
        /// null.
        /// </summary>
        public List<DataTable> ReadDatabase()
        {
            try
            {
                OpenConnection();

                var arrayTables = Enum.GetNames(typeof(TableName));

                foreach (var tableName in arrayTables)
                {
                    DataTable dataTable = ReadTableData(tableName);

                    if (dataTable == null)
                    {
                        return null;
                    }

                    tableList.Add(dataTable);
                }
            }
            catch (Exception ex)
            {
                tableList = null;
                status.SetStatus(DBLayer.Status.Fail, ex, "Failed to read SQLite database : " + connectionString);
            }
            finally
            {
                CloseConnection();
            }

            return tableList;
        }

        private DataTable ReadTableData(string tableName)
        {
            string orderBy = string.Empty;
            DataSet dataSet = FillDataSet(CommonHelper.GetCommand(tableName, out orderBy));
            if (dataSet != null && dataSet.Tables.Count == 1)
            {
                DataTable dataTable = dataSet.Tables[0];
                dataTable.TableName = tableName;
                // Sorting the view by the same key as the Access reader puts both lists' views in
                // key order, which is how the verifier pairs rows.
                dataTable.DefaultView.Sort = orderBy;
                return dataTable;
            }

            return null;

        }
        /// <summary>
        /// The command and adapter are disposed once the data set is filled.
        /// </summary>
        private DataSet FillDataSet(string commandText)
        {
            using (var cmd = new SQLiteCommand())
            {
                cmd.Connection = connection;
                cmd.CommandText = commandText;
                cmd.CommandType = CommandType.Text;

                DataSet dataSet = new DataSet();

                using (SQLiteDataAdapter adapter = new SQLiteDataAdapter(cmd))
                {
                    adapter.Fill(dataSet);
                }

                return dataSet;
            }
        }


        private void OpenConnection()
        {
            if (this.connection == null)
            {
                this.connection = new SQLiteConnection(this.connectionString);
            }

            if (this.connection.State != ConnectionState.Open)
            {
                this.connection.Open();
            }
        }

        /// <summary>
        /// After the connection is disposed, forces a full collection and waits for pending
        /// finalizers, so objects tied to the connection are finalized before the read returns.
        /// Nothing happens when there is no connection.
        /// </summary>
        private void CloseConnection()
        {
            if (CloseConnection(ref this.connection))
            {
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
            }
        }

        /// <summary>
        /// Returns false for a null connection; otherwise it closes the connection if open,
        /// disposes it and clears the field.
        /// </summary>
        private bool CloseConnection(ref SQLiteConnection connection)
        {
            if (connection == null)
            {
                return false;
            }

            if (connection.State == ConnectionState.Open)
            {
                connection.Close();
            }

            connection.Dispose();
            connection = null;
            return true;
        }
    }
}
