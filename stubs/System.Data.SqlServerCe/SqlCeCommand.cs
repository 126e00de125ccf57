// Stand-in for SQL Server Compact's SqlCeCommand: runs the command on SQLite through
// Mono.Data.Sqlite, turning SQL CE's dialect into SQLite's where the two differ.
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public class SqlCeCommand : DbCommand
    {
        private static readonly Regex TopClause = new Regex(@"SELECT\s+TOP\s*\(([^)]*)\)\s*", RegexOptions.IgnoreCase);
        private static readonly Regex IdentityColumn = new Regex(@"\[int\]\s+IDENTITY\s*\(\s*1\s*,\s*1\s*\)", RegexOptions.IgnoreCase);

        private readonly SqlCeParameterCollection parameters = new SqlCeParameterCollection();
        private SqlCeConnection connection;

        public SqlCeCommand(string commandText, SqlCeConnection connection)
        {
            CommandText = commandText;
            this.connection = connection;
        }

        public override string CommandText { get; set; }

        public override int CommandTimeout { get; set; }

        public override CommandType CommandType { get; set; }

        public override bool DesignTimeVisible { get; set; }

        public override UpdateRowSource UpdatedRowSource { get; set; }

        public new SqlCeParameterCollection Parameters
        {
            get { return parameters; }
        }

        protected override DbParameterCollection DbParameterCollection
        {
            get { return parameters; }
        }

        protected override DbConnection DbConnection
        {
            get { return connection; }
            set { connection = (SqlCeConnection)value; }
        }

        // SQLite transactions belong to the connection, so the command needs no transaction of its own.
        protected override DbTransaction DbTransaction { get; set; }

        public override void Cancel()
        {
        }

        public override void Prepare()
        {
        }

        protected override DbParameter CreateDbParameter()
        {
            // Returns a SqliteParameter, where the real SqlCeCommand gives a SqlCeParameter.
            return new SqliteParameter();
        }

        public override int ExecuteNonQuery()
        {
            using (SqliteCommand command = CreateSqliteCommand())
            {
                int result = Run(command.ExecuteNonQuery);
                // SQL CE reports -1 rows for DDL.
                return IsDdl(command.CommandText) ? -1 : result;
            }
        }

        public override object ExecuteScalar()
        {
            using (SqliteCommand command = CreateSqliteCommand())
            {
                return Run(command.ExecuteScalar);
            }
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            SqliteCommand command = CreateSqliteCommand();
            return new SqlCeDataReader(Run(() => command.ExecuteReader(behavior)), command);
        }

        private static T Run<T>(Func<T> execute)
        {
            try
            {
                return execute();
            }
            catch (SqliteException e)
            {
                throw new SqlCeException(e.Message, e);
            }
        }

        private SqliteCommand CreateSqliteCommand()
        {
            SqliteCommand command = new SqliteCommand(ToSqlite(CommandText), connection.Inner);
            foreach (DbParameter parameter in parameters)
            {
                // Enum values travel as their numbers.
                object value = parameter.Value is Enum ? Convert.ToInt64(parameter.Value) : parameter.Value;
                command.Parameters.Add(new SqliteParameter(parameter.ParameterName, value ?? DBNull.Value));
            }
            return command;
        }

        /// <summary>
        /// Only statements that begin with CREATE count as DDL here, so ALTER or DROP return
        /// SQLite's count, where SQL CE reports -1 for DDL of any kind.
        /// </summary>
        private static bool IsDdl(string sql)
        {
            return sql.TrimStart().StartsWith("CREATE", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// SQL CE's 'SELECT TOP (n) ...' becomes SQLite's '... LIMIT n' at the end of the same
        /// SELECT, and an [int] IDENTITY(1,1) column becomes an auto-numbered integer key.
        /// </summary>
        internal static string ToSqlite(string sql)
        {
            sql = IdentityColumn.Replace(sql, "INTEGER");
            // SQL CE runs TOP itself, but this stub rewrites it: for example, SELECT TOP (5) a
            // FROM t becomes SELECT a FROM t LIMIT 5, and for a subquery the LIMIT goes just
            // before the parenthesis that closes it.
            for (Match top = TopClause.Match(sql); top.Success; top = TopClause.Match(sql))
            {
                int end = EndOfSelect(sql, top.Index + top.Length);
                sql = sql.Substring(0, top.Index) + "SELECT " + sql.Substring(top.Index + top.Length, end - top.Index - top.Length)
                    + " LIMIT " + top.Groups[1].Value + sql.Substring(end);
            }
            return sql;
        }

        /// <summary>
        /// The index of the parenthesis that closes the SELECT starting before 'start', or the
        /// end of the text.
        /// </summary>
        private static int EndOfSelect(string sql, int start)
        {
            int depth = 0;
            bool quoted = false;
            for (int i = start; i < sql.Length; i++)
            {
                char c = sql[i];
                if (c == '\'')
                {
                    quoted = !quoted;
                }
                else if (!quoted && c == '(')
                {
                    depth++;
                }
                else if (!quoted && c == ')' && depth-- == 0)
                {
                    return i;
                }
            }
            return sql.Length;
        }
    }

    /// <summary>
    /// The parameters of a SqlCeCommand, added by name and type and looked up by the same name.
    /// </summary>
    public class SqlCeParameterCollection : DbParameterCollection
    {
        private readonly List<DbParameter> items = new List<DbParameter>();

        /// <summary>
        /// The SqlDbType argument is ignored and the parameter gets only its name, while the real
        /// collection creates a SqlCeParameter of the given type.
        /// </summary>
        public DbParameter Add(string parameterName, SqlDbType type)
        {
            SqliteParameter parameter = new SqliteParameter(parameterName);
            items.Add(parameter);
            return parameter;
        }

        public override int Count { get { return items.Count; } }
        public override object SyncRoot { get { return items; } }
        public override int Add(object value) { items.Add((DbParameter)value); return items.Count - 1; }
        public override void AddRange(Array values) { foreach (object value in values) { Add(value); } }
        public override void Clear() { items.Clear(); }
        public override bool Contains(object value) { return items.Contains((DbParameter)value); }
        public override bool Contains(string value) { return IndexOf(value) >= 0; }
        public override void CopyTo(Array array, int index) { ((ICollection)items).CopyTo(array, index); }
        public override IEnumerator GetEnumerator() { return items.GetEnumerator(); }
        public override int IndexOf(object value) { return items.IndexOf((DbParameter)value); }
        public override int IndexOf(string parameterName) { return items.FindIndex(p => p.ParameterName == parameterName); }
        public override void Insert(int index, object value) { items.Insert(index, (DbParameter)value); }
        public override void Remove(object value) { items.Remove((DbParameter)value); }
        public override void RemoveAt(int index) { items.RemoveAt(index); }
        public override void RemoveAt(string parameterName) { items.RemoveAt(IndexOf(parameterName)); }
        protected override DbParameter GetParameter(int index) { return items[index]; }
        protected override DbParameter GetParameter(string parameterName) { return items[IndexOf(parameterName)]; }
        protected override void SetParameter(int index, DbParameter value) { items[index] = value; }
        protected override void SetParameter(string parameterName, DbParameter value) { items[IndexOf(parameterName)] = value; }
    }
}
