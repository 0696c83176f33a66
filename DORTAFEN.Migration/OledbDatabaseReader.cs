/*
 * Reads every table named by the TableName enum from an Access file through the ACE OLE DB
 * provider into DataTables, one per table. Each table's view is sorted by the column CommonHelper
 * gives. Failures are recorded in the status object passed in, and a null result means the read
 * did not complete.
 */
using DORTAFEN.DBLayer;
using System;
using System.Data;
using System.Data.OleDb;

namespace DORTAFEN.Migration
{
    public class OledbDatabaseReader
    {
        private OleDbConnection connection = null;
        private String connectionString = string.Empty;
        /// <summary>
        /// Tables accumulate in this field, so a second ReadDatabase call on the same instance
        /// would add to the earlier ones.
        /// </summary>
        private System.Collections.Generic.List<System.Data.DataTable> tableList = new System.Collections.Generic.List<System.Data.DataTable>();
        private MigrationStatusDetails status;

        public OledbDatabaseReader(string fileName, MigrationStatusDetails info)
        {
            connectionString = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + fileName;
            status = info;
        }

        /// <summary>
        /// One connection serves all tables and is closed in finally, including on the early null
        /// return. A table that cannot be read gives null without changing status; an exception
        /// gives null and sets Fail.
        /// </summary>
        public System.Collections.Generic.List<System.Data.DataTable> ReadDatabase()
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
                status.SetStatus(Status.Fail, ex, "Failed to read ACCESS database : " + connectionString);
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
                // The sort applies to DefaultView, which DatabaseVerifier uses to line up rows
                // from both databases.
                dataTable.DefaultView.Sort = orderBy;
                return dataTable;
            }

            return null;

        }
        private DataSet FillDataSet(string commandText)
        {
            // An empty statement, from a name CommonHelper does not know, yields null instead of a
            // query.
            if (string.IsNullOrEmpty(commandText))
            {
                return null;
            }

            OleDbCommand cmd = new OleDbCommand();
            cmd.Connection = connection;
            cmd.CommandText = commandText;
            cmd.CommandType = CommandType.Text;

            DataSet dataSet = new DataSet();

            OleDbDataAdapter adapter = new OleDbDataAdapter(cmd);
            adapter.Fill(dataSet);

            return dataSet;
        }

        /// <summary>
        /// Creates the connection on first use and opens it only if it is not already open.
        /// </summary>
        private void OpenConnection()
        {
            if (connection == null)
            {
                connection = new OleDbConnection(connectionString);
            }

            if (connection.State != System.Data.ConnectionState.Open)
            {
                connection.Open();
            }
        }

        private void CloseConnection()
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
