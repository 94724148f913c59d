/*
 * Test helpers over the SQLite file named by the dbZalnoNo connection string. Cria rebuilds that
 * file from schema.sql plus a test's INSERTs and resets the static lookup flags; Decodifica and
 * Valor run the code and read results back. Every test rewrites the same file and flags, so the
 * assembly turns off parallel tests.
 */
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
        private static readonly string Conexao = ConfigurationManager.ConnectionStrings["dbZalnoNo"].ConnectionString;

        private static DbCommand Comando(string sql)
        {
            DbConnection Con = FabricaSqlServer.Instance.CreateConnection();
            Con.ConnectionString = Conexao;
            Con.Open();
            DbCommand Cmd = Con.CreateCommand();
            Cmd.CommandText = sql;
            return Cmd;
        }

        public static void Cria(string Linhas)
        {
            // Invariant culture makes decimals print and parse with a dot, as the expected texts
            // such as -5.5 and 1.02 need.
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            CProcessaEvento.VerificaLocalizacao = "N";
            CProcessaEvento.ObtemCidadeRegiao = "N";
            // Deleting the Data Source file gives the schema an empty database; the INSERTs run in
            // the same command text after it.
            File.Delete((string)new DbConnectionStringBuilder { ConnectionString = Conexao }["Data Source"]);
            DbCommand Cmd = Comando(File.ReadAllText(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "schema.sql")) + Linhas);
            using (Cmd.Connection)
                Cmd.ExecuteNonQuery();
        }

        public static string Decodifica(string Post)
        {
            bool Continua = false;
            return CProcessaEvento.PackXMLTeleEvento(Post, "1", ref Continua, 10);
        }

        public static string Valor(string sql)
        {
            DbCommand Cmd = Comando(sql);
            using (Cmd.Connection)
                return System.Convert.ToString(Cmd.ExecuteScalar());
        }
    }
}
