// Stand-in for the Jet OLE DB provider, which Mono lacks ("OleDb is not implemented"): the file
// named by Data Source in the connection string is opened as a SQLite database through
// Mono.Data.Sqlite, and SQL goes through unchanged. Only the members that DB2 calls are here.
using System.Data;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    public class OleDbConnection
    {
        internal SqliteConnection Inner;

        /// <summary>
        /// Like Jet, a missing file fails on Open instead of being created.
        /// </summary>
        public OleDbConnection(string connectionString)
        {
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
            builder.ConnectionString = connectionString;
            Inner = new SqliteConnection("Data Source=" + builder["Data Source"] + ";FailIfMissing=True");
        }

        public void Open()
        {
            Inner.Open();
        }

        public void Close()
        {
            Inner.Close();
        }

        public OleDbTransaction BeginTransaction()
        {
            return new OleDbTransaction(Inner.BeginTransaction());
        }
    }

    public class OleDbTransaction
    {
        internal SqliteTransaction Inner;

        internal OleDbTransaction(SqliteTransaction inner)
        {
            Inner = inner;
        }

        public void Commit()
        {
            Inner.Commit();
        }

        public void Rollback()
        {
            Inner.Rollback();
        }
    }

    public class OleDbCommand
    {
        internal SqliteCommand Inner = new SqliteCommand();
        private OleDbConnection connection;
        private OleDbTransaction transaction;

        public OleDbCommand(string query)
        {
            Inner.CommandText = query;
        }

        public OleDbCommand(string query, OleDbConnection connection) : this(query)
        {
            Connection = connection;
        }

        public OleDbConnection Connection
        {
            get { return connection; }
            set
            {
                connection = value;
                Inner.Connection = value == null ? null : value.Inner;
            }
        }

        public OleDbTransaction Transaction
        {
            get { return transaction; }
            set
            {
                transaction = value;
                Inner.Transaction = value == null ? null : value.Inner;
            }
        }

        public object ExecuteScalar()
        {
            return Inner.ExecuteScalar();
        }

        public int ExecuteNonQuery()
        {
            return Inner.ExecuteNonQuery();
        }
    }

    public class OleDbDataAdapter
    {
        private SqliteDataAdapter inner;

        public OleDbDataAdapter(OleDbCommand command)
        {
            inner = new SqliteDataAdapter(command.Inner);
        }

        public int Fill(DataSet dataSet)
        {
            return inner.Fill(dataSet);
        }
    }
}
