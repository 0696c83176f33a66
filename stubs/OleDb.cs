// Stand-in for the Access database engine (Microsoft.ACE.OLEDB.12.0) behind System.Data.OleDb, which
// Mono does not implement. It is compiled into the builds for systems other than Windows only, and holds
// only the members that OledbDatabaseReader calls. A stand-in Access database is an SQLite file holding
// the Access tables: the SQL is handed on to SQLite on the Data Source file of the connection string.
using System.Data.Common;
using System.Data.SQLite;

namespace System.Data.OleDb
{
    internal class OleDbConnection : IDisposable
    {
        private readonly string dataSource;

        internal SQLiteConnection SQLite;

        public OleDbConnection(string connectionString)
        {
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
            builder.ConnectionString = connectionString;
            this.dataSource = Convert.ToString(builder["Data Source"]);
        }

        public ConnectionState State
        {
            get { return this.SQLite == null ? ConnectionState.Closed : this.SQLite.State; }
        }

        public void Open()
        {
            this.SQLite = new SQLiteConnection("Data Source=" + this.dataSource + ";FailIfMissing=True");
            this.SQLite.Open();
        }

        public void Close()
        {
            if (this.SQLite != null)
            {
                this.SQLite.Close();
            }
        }

        public void Dispose()
        {
            if (this.SQLite != null)
            {
                this.SQLite.Dispose();
                this.SQLite = null;
            }
        }
    }

    internal class OleDbCommand
    {
        public OleDbConnection Connection { get; set; }

        public string CommandText { get; set; }

        public CommandType CommandType { get; set; }
    }

    internal class OleDbDataAdapter
    {
        private readonly OleDbCommand command;

        public OleDbDataAdapter(OleDbCommand command)
        {
            this.command = command;
        }

        public int Fill(DataSet dataSet)
        {
            using (SQLiteCommand sqliteCommand = new SQLiteCommand(this.command.CommandText, this.command.Connection.SQLite))
            {
                sqliteCommand.CommandType = this.command.CommandType;
                using (SQLiteDataAdapter adapter = new SQLiteDataAdapter(sqliteCommand))
                {
                    return adapter.Fill(dataSet);
                }
            }
        }
    }
}
