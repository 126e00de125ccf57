// Stand-in for SQL Server Compact's SqlCeConnection: opens the file named by the connection
// string's datasource with SQLite through Mono.Data.Sqlite.
using System.Data;
using System.Data.Common;
using System.Transactions;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public class SqlCeConnection : DbConnection
    {
        private string connectionString;
        private SqliteConnection inner;
        private Transaction enlistedTransaction;

        public SqlCeConnection(string connectionString)
        {
            this.connectionString = connectionString;
        }

        internal SqliteConnection Inner
        {
            get { return inner; }
        }

        /// <summary>
        /// The file named by the 'datasource' key of a SQL CE connection string.
        /// </summary>
        internal static string DataSourceOf(string connectionString)
        {
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
            builder.ConnectionString = connectionString;
            return (string)builder["datasource"];
        }

        public override string ConnectionString
        {
            get { return connectionString; }
            set { connectionString = value; }
        }

        public override string Database
        {
            get { return string.Empty; }
        }

        public override string DataSource
        {
            get { return DataSourceOf(connectionString); }
        }

        public override string ServerVersion
        {
            // A fixed string, where the real class reports the engine's full version.
            get { return "3.5"; }
        }

        public override ConnectionState State
        {
            get { return inner == null ? ConnectionState.Closed : inner.State; }
        }

        /// <summary>
        /// A second Open replaces the inner connection without checking state, where the real class
        /// throws InvalidOperationException on a connection that is already open.
        /// </summary>
        public override void Open()
        {
            // LINQ to SQL enlists the connection itself; Enlist=N keeps SQLite from doing it too.
            inner = new SqliteConnection("Data Source=" + DataSource + ";Enlist=N");
            inner.Open();
        }

        public override void Close()
        {
            if (inner != null)
            {
                inner.Dispose();
                inner = null;
            }
            enlistedTransaction = null;
        }

        public override void ChangeDatabase(string databaseName)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Joins the ambient transaction once; a second call for the same transaction does nothing.
        /// </summary>
        public override void EnlistTransaction(Transaction transaction)
        {
            if (transaction.Equals(enlistedTransaction))
            {
                return;
            }
            inner.EnlistTransaction(transaction);
            enlistedTransaction = transaction;
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            // The isolation level argument is ignored, while the real class begins the transaction
            // at the level asked for.
            return new SqlCeTransaction(this, inner.BeginTransaction());
        }

        protected override DbCommand CreateDbCommand()
        {
            return new SqlCeCommand(null, this);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Close();
            }
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// A local transaction that reports the SqlCeConnection that began it.
    /// </summary>
    public class SqlCeTransaction : DbTransaction
    {
        private readonly SqlCeConnection connection;
        private readonly SqliteTransaction inner;

        internal SqlCeTransaction(SqlCeConnection connection, SqliteTransaction inner)
        {
            this.connection = connection;
            this.inner = inner;
        }

        protected override DbConnection DbConnection
        {
            get { return connection; }
        }

        public override IsolationLevel IsolationLevel
        {
            get { return inner.IsolationLevel; }
        }

        public override void Commit()
        {
            inner.Commit();
        }

        public override void Rollback()
        {
            inner.Rollback();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                inner.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
