// Substituto do SQL Server: conexão que abre o arquivo SQLite e cria comandos que traduzem o T-SQL.
using System.Data;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    public class ConexaoSqlServer : DbConnection
    {
        private readonly SqliteConnection Sqlite = new SqliteConnection();

        public override string ConnectionString { get => Sqlite.ConnectionString; set => Sqlite.ConnectionString = value; }
        public override string Database => Sqlite.Database;
        public override string DataSource => Sqlite.DataSource;
        public override string ServerVersion => Sqlite.ServerVersion;
        public override ConnectionState State => Sqlite.State;

        public override void ChangeDatabase(string databaseName) => Sqlite.ChangeDatabase(databaseName);
        public override void Open() => Sqlite.Open();
        public override void Close() => Sqlite.Close();
        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) => Sqlite.BeginTransaction(isolationLevel);
        /// <summary>
        /// These commands rewrite T-SQL for SQLite before running it, whereas SqlConnection
        /// commands send the text unchanged.
        /// </summary>
        protected override DbCommand CreateDbCommand() => new ComandoSqlServer(Sqlite.CreateCommand());
    }
}
