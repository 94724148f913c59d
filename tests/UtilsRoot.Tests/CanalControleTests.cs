/*
 * Calls PackXMLTeleEventoCtrl with the error counter passed by reference, so a test can count
 * rejected posts.
 */
using Xunit;

namespace UtilsRoot.Tests
{
    //Canal de controle: eventos com erro e progresso da chamada do telecomando
    public class CanalControleTests
    {
        private static string Ctrl(string Post, ref int Erros)
        {
            bool Continua = false;
            return CProcessaEvento.PackXMLTeleEventoCtrl(Post, "1", ref Continua, 10, ref Erros);
        }

        [Fact]
        public void EventoBinarioOuFalha_ContaErroENaoGeraEvento()
        {
            Banco.Cria("");
            int Erros = 0;

            // A binary-form post and a post with the non-hex token id ZZ each return an empty
            // string and each add one to Erros.
            Assert.Equal("", Ctrl("02A1B2C3", ref Erros));
            Assert.Equal("", Ctrl("#5,0,4#ZZ,0,1#30,0,0", ref Erros));
            Assert.Equal(2, Erros);
        }

        [Fact]
        public void Evento140_GravaCallProgressETentativa_TokenExatoAteOFimDoPost()
        {
            // The row starts with Tentativas 2. The event 0x8C post carries 12 in token 27, as the
            // row's IdSeqMsg, and ends with A4 = 4; CallProgress 4 and Tentativas 3 are expected.
            Banco.Cria("INSERT INTO tTelecomando (IdSequencia, IdSeqMsg, StatusEnvio, Tentativas) VALUES (1, 12, 16, 2);");
            int Erros = 0;

            Assert.Contains("<NumeroSequenciaCtrl>1</NumeroSequenciaCtrl>", Ctrl("#58,0,1#5,0,8C#27,0,12#30,0,0#A4,0,4", ref Erros));
            Assert.Equal("4|3", Banco.Valor("SELECT CallProgress || '|' || Tentativas FROM tTelecomando"));
        }
    }
}
