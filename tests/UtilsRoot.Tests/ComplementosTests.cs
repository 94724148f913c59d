using Xunit;

namespace UtilsRoot.Tests
{
    //Complemento (token 3A) decodificado conforme o evento
    public class ComplementosTests
    {
        private static string Decodifica(string Post)
        {
            bool Continua = false;
            return CProcessaEvento.PackXMLTeleEvento(Post, "1", ref Continua, 10);
        }

        [Fact]
        public void Alvo_NomeDeTCfgAlvoVeicComOperacaoSemDiagnostico()
        {
            Banco.Cria("INSERT INTO tCfgAlvoVeic VALUES (1, 100, 3, 'Cliente Velho'); INSERT INTO tOpRemota VALUES (1, 0);" +
                "INSERT INTO tCfgAlvoVeic VALUES (2, 100, 3, 'Cliente Novo'); INSERT INTO tOpRemota VALUES (2, 0);" +
                "INSERT INTO tCfgAlvoVeic VALUES (3, 100, 3, 'Cliente Falho'); INSERT INTO tOpRemota VALUES (3, 1);");

            Assert.Contains("<OrdemEnvioAlvo> 3 </OrdemEnvioAlvo> <Nome_Alvo> Cliente Novo </Nome_Alvo>", Decodifica("#21,0,64#5,0,78#3A,0,00000003"));
        }

        [Fact]
        public void StatusMensagem149_TipoChegadaESaida()
        {
            Banco.Cria("");

            Assert.Contains(" <TipoMsg> 0 </TipoMsg> <SequenciaChegada> 3 </SequenciaChegada> <SequenciaSaida> 5 </SequenciaSaida>",
                Decodifica("#5,0,95#3A,0,00000583"));
        }
    }
}
