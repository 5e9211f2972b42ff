// Stand-in for SQL Server, registered as the ADO.NET provider "Stubs.SqlServer": the connection
// string's Data Source names a SQLite file, opened through Mono.Data.Sqlite. Commands are handed
// on after rewriting the two forms DBTemp sends that SQLite lacks: INFORMATION_SCHEMA.TABLES and
// three-part [db].[schema].[Table] names.
using System.Data;
using System.Data.Common;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace Stubs
{
    public sealed class SqlServerFactory : DbProviderFactory
    {
        public static readonly SqlServerFactory Instance = new SqlServerFactory();

        public override DbConnection CreateConnection()
        {
            return new SqliteConnection();
        }

        public override DbCommand CreateCommand()
        {
            return new SqlServerCommand();
        }

        public override DbDataAdapter CreateDataAdapter()
        {
            return new SqliteDataAdapter();
        }

        public override DbParameter CreateParameter()
        {
            return new SqliteParameter();
        }
    }

    internal sealed class SqlServerCommand : DbCommand
    {
        private const string TablesView =
            "(select name as TABLE_NAME, schema as TABLE_SCHEMA from pragma_table_list" +
            " where schema = 'main' and type = 'table' and name not like 'sqlite%')";
        private readonly SqliteCommand inner = new SqliteCommand();

        public override string CommandText
        {
            get { return inner.CommandText; }
            // Unlike SqlCommand, whose getter returns the text as set, this setter stores
            // rewritten text, so the getter gives the rewritten form: [hotel].[main].[Pokoje] is
            // kept as [main].[Pokoje].
            set
            {
                string q = Regex.Replace(value, @"(\[[^\]]*\]\.)?INFORMATION_SCHEMA\.TABLES", TablesView);
                inner.CommandText = Regex.Replace(q, @"\[[^\]]*\]\.(\[[^\]]*\]\.\[)", "$1");
            }
        }

        public override int CommandTimeout
        {
            get { return inner.CommandTimeout; }
            set { inner.CommandTimeout = value; }
        }

        public override CommandType CommandType
        {
            get { return inner.CommandType; }
            set { inner.CommandType = value; }
        }

        public override bool DesignTimeVisible
        {
            get { return inner.DesignTimeVisible; }
            set { inner.DesignTimeVisible = value; }
        }

        public override UpdateRowSource UpdatedRowSource
        {
            get { return inner.UpdatedRowSource; }
            set { inner.UpdatedRowSource = value; }
        }

        protected override DbConnection DbConnection
        {
            get { return inner.Connection; }
            set { inner.Connection = (SqliteConnection)value; }
        }

        protected override DbTransaction DbTransaction
        {
            get { return inner.Transaction; }
            set { inner.Transaction = (SqliteTransaction)value; }
        }

        protected override DbParameterCollection DbParameterCollection
        {
            get { return inner.Parameters; }
        }

        public override void Cancel()
        {
            inner.Cancel();
        }

        public override void Prepare()
        {
            inner.Prepare();
        }

        protected override DbParameter CreateDbParameter()
        {
            return inner.CreateParameter();
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            return inner.ExecuteReader(behavior);
        }

        public override int ExecuteNonQuery()
        {
            return inner.ExecuteNonQuery();
        }

        public override object ExecuteScalar()
        {
            return inner.ExecuteScalar();
        }
    }
}
