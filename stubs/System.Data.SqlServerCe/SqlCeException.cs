// Stand-in for SQL Server Compact's SqlCeException: every SQLite error surfaces as one.
using System.Data.Common;

namespace System.Data.SqlServerCe
{
    public class SqlCeException : DbException
    {
        public SqlCeException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
