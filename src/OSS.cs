/*
 * Opens a connection from the config connection-string entry with the given name, using the
 * provider that entry names. It runs one SQL text and leaves the open reader in dr for the caller.
 * Dispose closes the reader and then the connection, so callers read everything first. Any
 * failure, including a missing entry, is only logged with the SQL and leaves dr null.
 */
using System;
using System.Configuration;
using System.Data.Common;

namespace UtilsRoot
{
    //Executa um comando SQL na conexão do config do host e deixa o leitor em dr (null em caso de erro)
    class OSS : IDisposable
    {
        public DbDataReader dr;
        private DbConnection Conexao;

        public OSS(string sql, string NomeConexao)
        {
            try
            {
                ConnectionStringSettings Config = ConfigurationManager.ConnectionStrings[NomeConexao];
                Conexao = DbProviderFactories.GetFactory(Config.ProviderName).CreateConnection();
                Conexao.ConnectionString = Config.ConnectionString;
                Conexao.Open();
                DbCommand Cmd = Conexao.CreateCommand();
                Cmd.CommandText = sql;
                dr = Cmd.ExecuteReader();
            }
            catch (Exception er)
            {
                WSLog.saveLOG("OSS Erro = " + er.Message + " sql = " + sql);
            }
        }

        public static void ExecClose(string sql, string NomeConexao)
        {
            // For statements whose rows are not needed: runs the statement and closes everything
            // at once.
            new OSS(sql, NomeConexao).Dispose();
        }

        public void Dispose()
        {
            // After a failed constructor either field can be null, so each is checked.
            if (dr != null)
                dr.Close();
            if (Conexao != null)
                Conexao.Close();
        }
    }
}
