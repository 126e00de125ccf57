// Stand-in for SQL Server Compact's SqlCeEngine: creates an empty SQLite file.
using System.IO;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public class SqlCeEngine : IDisposable
    {
        private readonly string connectionString;

        public SqlCeEngine(string connectionString)
        {
            this.connectionString = connectionString;
        }

        public void CreateDatabase()
        {
            // Only datasource is read; the real engine also honours keys such as password.
            string path = SqlCeConnection.DataSourceOf(connectionString);
            if (File.Exists(path))
            {
                throw new SqlCeException("The database file already exists: " + path, null);
            }
            SqliteConnection.CreateFile(path);
        }

        public void Dispose()
        {
        }
    }
}
