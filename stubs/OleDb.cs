// Stand-in for the Jet OLE DB provider (Microsoft.Jet.OLEDB.4.0), which exists on Windows only:
// the members of System.Data.OleDb that ESpotter calls, compiled into ESpotterNER as internal
// classes and handing the work on to SQLite through Mono.Data.Sqlite. The given SQL runs as it is.
namespace System.Data.OleDb
{
    using System.Data.Common;
    using System.IO;
    using System.Text.RegularExpressions;
    using Mono.Data.Sqlite;

    internal delegate void OleDbRowUpdatedEventHandler(object sender, OleDbRowUpdatedEventArgs e);

    internal class OleDbRowUpdatedEventArgs : EventArgs
    {
        public OleDbRowUpdatedEventArgs(DataRow row, OleDbCommand command)
        {
            Row = row;
            Command = command;
        }

        public DataRow Row { get; private set; }
        public OleDbCommand Command { get; private set; }
    }

    internal class OleDbConnection
    {
        internal SqliteConnection sqlite;

        public OleDbConnection(string connectionString)
        {
            // the Data Source's Windows path is taken as a path of this system
            string dataSource = Regex.Match(connectionString, @"Data Source=([^;]*)").Groups[1].Value.Trim();
            sqlite = new SqliteConnection("Data Source=" + dataSource.Replace('\\', Path.DirectorySeparatorChar) + ";FailIfMissing=True");
        }

        public void Open()
        {
            sqlite.Open();
        }

        public void Close()
        {
            sqlite.Close();
        }
    }

    internal class OleDbCommand
    {
        internal SqliteCommand sqlite;

        public OleDbCommand(string commandText, OleDbConnection connection)
        {
            Connection = connection;
            // Jet's last identity on this connection is SQLite's last inserted row id
            if (commandText.Trim().ToUpper() == "SELECT @@IDENTITY")
                commandText = "SELECT last_insert_rowid()";
            sqlite = new SqliteCommand(commandText, connection.sqlite);
        }

        public OleDbConnection Connection { get; private set; }

        public object ExecuteScalar()
        {
            return sqlite.ExecuteScalar();
        }
    }

    internal class OleDbDataAdapter
    {
        internal SqliteDataAdapter sqlite;
        private OleDbConnection connection;

        public event OleDbRowUpdatedEventHandler RowUpdated;

        public OleDbDataAdapter(OleDbCommand selectCommand)
        {
            connection = selectCommand.Connection;
            sqlite = new SqliteDataAdapter(selectCommand.sqlite);
            sqlite.RowUpdated += delegate(object sender, RowUpdatedEventArgs e)
            {
                if (RowUpdated != null)
                    RowUpdated(this, new OleDbRowUpdatedEventArgs(e.Row, new OleDbCommand(e.Command.CommandText, connection)));
            };
        }

        public OleDbDataAdapter(string selectCommandText, OleDbConnection selectConnection)
            : this(new OleDbCommand(selectCommandText, selectConnection))
        {
        }

        public int Fill(DataSet dataSet, string srcTable)
        {
            return sqlite.Fill(dataSet, srcTable);
        }

        public int Update(DataSet dataSet, string srcTable)
        {
            return sqlite.Update(dataSet, srcTable);
        }
    }

    internal class OleDbCommandBuilder
    {
        private SqliteCommandBuilder sqlite;

        public OleDbCommandBuilder(OleDbDataAdapter adapter)
        {
            // builds the adapter's insert, update and delete commands, as Jet's builder did
            sqlite = new SqliteCommandBuilder(adapter.sqlite);
        }
    }
}
