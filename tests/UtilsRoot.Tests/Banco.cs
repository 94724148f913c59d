using System.Configuration;
using System.Data.Common;
using System.Globalization;
using System.IO;
using SqlServerStandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace UtilsRoot.Tests
{
    //Recria o banco de dbZalnoNo a partir de src/schema.sql com as linhas que o teste pede
    static class Banco
    {
        public static void Cria(string Linhas)
        {
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            CProcessaEvento.VerificaLocalizacao = "N";
            CProcessaEvento.ObtemCidadeRegiao = "N";
            string Conexao = ConfigurationManager.ConnectionStrings["dbZalnoNo"].ConnectionString;
            File.Delete((string)new DbConnectionStringBuilder { ConnectionString = Conexao }["Data Source"]);
            using (DbConnection Con = FabricaSqlServer.Instance.CreateConnection())
            {
                Con.ConnectionString = Conexao;
                Con.Open();
                DbCommand Cmd = Con.CreateCommand();
                Cmd.CommandText = File.ReadAllText(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "schema.sql")) + Linhas;
                Cmd.ExecuteNonQuery();
            }
        }

        public static string Valor(string sql)
        {
            using (DbConnection Con = FabricaSqlServer.Instance.CreateConnection())
            {
                Con.ConnectionString = ConfigurationManager.ConnectionStrings["dbZalnoNo"].ConnectionString;
                Con.Open();
                DbCommand Cmd = Con.CreateCommand();
                Cmd.CommandText = sql;
                return string.Join("|", Cmd.ExecuteScalar());
            }
        }
    }
}
