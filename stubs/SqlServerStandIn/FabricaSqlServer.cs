// Substituto do SQL Server para rodar aqui (o SQL Server não roda nesta máquina): uma DbProviderFactory
// cujas conexões são conexões Mono.Data.Sqlite num arquivo SQLite e cujos comandos reescrevem as formas
// T-SQL que o código usa (ComandoSqlServer.TraduzTSql) antes de o SQLite executá-las.
using System.Data.Common;

namespace SqlServerStandIn
{
    public sealed class FabricaSqlServer : DbProviderFactory
    {
        public static readonly FabricaSqlServer Instance = new FabricaSqlServer();

        public override DbConnection CreateConnection()
        {
            return new ConexaoSqlServer();
        }
    }
}
