// Substituto do SQL Server: comando SQLite que recebe T-SQL e reescreve só as formas que o código usa:
// TOP n -> LIMIT n, (nolock) retirado, alias = expr -> expr AS alias na lista do select,
// isnull( -> ifnull(, getdate() -> datetime('now').
using System;
using System.Data;
using System.Data.Common;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    public class ComandoSqlServer : DbCommand
    {
        private const RegexOptions Opcoes = RegexOptions.IgnoreCase;
        private readonly SqliteCommand Sqlite;

        public ComandoSqlServer(SqliteCommand Sqlite)
        {
            this.Sqlite = Sqlite;
        }

        public static string TraduzTSql(string sql)
        {
            sql = Regex.Replace(sql, @"\(\s*nolock\s*\)", "", Opcoes);
            sql = Regex.Replace(sql, @"\bisnull\s*\(", "ifnull(", Opcoes);
            sql = Regex.Replace(sql, @"\bgetdate\s*\(\s*\)", "datetime('now')", Opcoes);
            if (!Regex.IsMatch(sql, @"^\s*select\s", Opcoes))
                return sql;
            Match Top = Regex.Match(sql, @"^\s*select\s+top\s+(\d+)\s", Opcoes);
            if (Top.Success)
                sql = "SELECT " + sql.Substring(Top.Length).TrimEnd(' ', ';') + " LIMIT " + Top.Groups[1].Value;
            return Regex.Replace(sql, @"(^\s*select\s+|,)\s*(\w+)\s*=\s*((?:[^,()]|\([^()]*\))+?)(?=\s*,|\s+from\s)", "$1$3 AS $2", Opcoes);
        }

        /// <summary>
        /// Unlike SqlCommand, the getter returns the rewritten SQLite text rather than the text
        /// that was set.
        /// </summary>
        public override string CommandText { get => Sqlite.CommandText; set => Sqlite.CommandText = TraduzTSql(value); }
        public override int CommandTimeout { get => Sqlite.CommandTimeout; set => Sqlite.CommandTimeout = value; }
        public override CommandType CommandType { get => Sqlite.CommandType; set => Sqlite.CommandType = value; }
        public override bool DesignTimeVisible { get => Sqlite.DesignTimeVisible; set => Sqlite.DesignTimeVisible = value; }
        public override UpdateRowSource UpdatedRowSource { get => Sqlite.UpdatedRowSource; set => Sqlite.UpdatedRowSource = value; }
        /// <summary>
        /// Unlike SqlCommand, setting Connection throws, and the getter returns the inner
        /// SqliteConnection rather than the wrapper that created the command.
        /// </summary>
        protected override DbConnection DbConnection { get => Sqlite.Connection; set => throw new NotSupportedException(); }
        protected override DbParameterCollection DbParameterCollection => Sqlite.Parameters;
        protected override DbTransaction DbTransaction { get => Sqlite.Transaction; set => Sqlite.Transaction = (SqliteTransaction)value; }

        public override void Cancel() => Sqlite.Cancel();
        public override void Prepare() => Sqlite.Prepare();
        protected override DbParameter CreateDbParameter() => Sqlite.CreateParameter();
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) => Sqlite.ExecuteReader(behavior);
        public override int ExecuteNonQuery() => Sqlite.ExecuteNonQuery();
        public override object ExecuteScalar() => Sqlite.ExecuteScalar();
    }
}
