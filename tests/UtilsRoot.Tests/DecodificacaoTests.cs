/*
 * Checks how token ids become tag names, that a terminal whose model starts with 54 yields no
 * event, and how predefined message parts are joined.
 */
using Xunit;

namespace UtilsRoot.Tests
{
    //Nomes dos tokens, terminal de modelo 54 e mensagem predefinida (token D5)
    public class DecodificacaoTests
    {
        [Fact]
        public void NomeToken_TipoDiferenteDe1TiraATagESemLinhaDaTokenId()
        {
            Banco.Cria("INSERT INTO tToken VALUES (5, 'Evento', 2);");

            // Token 5's tToken row has type 2, so its tag disappears; token 30 has no row and
            // appears as Token48, its id in decimal.
            Assert.Equal(" <TeleEvento> <NumeroSequencia>1</NumeroSequencia> <Token48> 0 </Token48>  </TeleEvento>",
                Banco.Decodifica("#5,0,4#30,0,0"));
        }

        [Fact]
        public void TerminalDeModelo54_NaoGeraEvento()
        {
            // Token 21 value 64 is terminal 100 (0x64); its model 5401 makes both the plain entry
            // and the control entry return an empty string.
            Banco.Cria("INSERT INTO tveiculo VALUES (100, '5401');");
            bool Continua = false;
            int Erros = 0;

            Assert.Equal("", Banco.Decodifica("#21,0,64#5,0,4"));
            Assert.Equal("", CProcessaEvento.PackXMLTeleEventoCtrl("#5,0,4#21,0,64#30,0,0", "1", ref Continua, 10, ref Erros));
        }

        [Fact]
        public void MensagemPredefinida_JuntaAsPartesEIgnoraAQueFalta()
        {
            Banco.Cria("INSERT INTO tToken VALUES (38, 'Mensagem', 1);" +
                "INSERT INTO tmensagempre_dplus VALUES (5, 0, 'Chegou ');INSERT INTO tmensagempre_dplus VALUES (5, 1, 'no cliente');");

            Assert.Contains(" <Mensagem> Chegou no cliente </Mensagem> ", Banco.Decodifica("#5,0,4#D5,0,40"));
            Assert.DoesNotContain("<Mensagem>", Banco.Decodifica("#5,0,4#D5,0,48"));
        }
    }
}
