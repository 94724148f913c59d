/*
 * Tests one public CProcessaEvento method apiece, checking the returned XML or what is written to
 * tTelecomando or read from tveiculo.
 */
using Xunit;

namespace UtilsRoot.Tests
{
    //Um teste por trabalho público de CProcessaEvento
    public class TrabalhosTests
    {
        /// <summary>
        /// Terminal 100 with IdSeqMsg 12, which the control posts give in token 27.
        /// </summary>
        private const string Telecomando =
            "INSERT INTO tTelecomando (IdSequencia, IdTerminal, CodMsg, IdSeqMsg, StatusEnvio) VALUES (1, 100, 7, 12, 16);";

        [Fact]
        public void PackXMLTeleEvento_NomeiaTokensEDecodificaComplemento()
        {
            Banco.Cria("INSERT INTO tToken VALUES (33, 'IdTerminal', 1); INSERT INTO tToken VALUES (5, 'Evento', 1);");
            bool Continua = false;

            // Tokens 0x21 = 33 and 5 are named by the tToken rows as IdTerminal and Evento; their
            // values are printed as sent, and Continua is expected to become true.
            string Xml = CProcessaEvento.PackXMLTeleEvento("#21,0,64#5,0,16#3A,0,21", "7", ref Continua, 10);

            Assert.Equal(" <TeleEvento> <NumeroSequencia>7</NumeroSequencia> <IdTerminal> 64 </IdTerminal>  <Evento> 16 </Evento> " +
                "<Tipo_Tratamento>Alarme</Tipo_Tratamento><Tipo_Area>Cerca de entrada restrita</Tipo_Area> </TeleEvento>", Xml);
            Assert.True(Continua);
        }

        [Fact]
        public void PackXMLTeleEventoCtrl_Evento129AtualizaStatusDoTelecomando()
        {
            Banco.Cria(Telecomando);
            bool Continua = false;
            int Erros = 0;

            // Event 0x81 = 129 with A4 = 3 and an IP in token B0 is expected to set StatusEnvio 1,
            // CallProgress 3, IP and DataHoraRec. With no tToken rows, token 5 shows as Token5.
            string Xml = CProcessaEvento.PackXMLTeleEventoCtrl("#5,0,81#21,0,64#27,0,12#28,0,1#A4,0,3#B0,0,127.0.0.1#30,0,0", "3", ref Continua, 10, ref Erros);

            Assert.StartsWith(" <TeleEvento> <NumeroSequenciaCtrl>3</NumeroSequenciaCtrl> <Token5> 81 </Token5> ", Xml);
            Assert.Equal(0, Erros);
            Assert.Equal("1|3|127.0.0.1", Banco.Valor("SELECT StatusEnvio || '|' || CallProgress || '|' || IP FROM tTelecomando WHERE DataHoraRec IS NOT NULL"));
        }

        [Fact]
        public void PackXMLTeleEventoCtrlImport_EnvolveOEventoDecodificado()
        {
            // No database is built; the given XML is wrapped unchanged after the sequence tag.
            Assert.Equal(" <TeleEvento> <NumeroSequenciaCtrlImport>9</NumeroSequenciaCtrlImport><Evento> 1 </Evento> </TeleEvento>",
                CProcessaEvento.PackXMLTeleEventoCtrlImport("<Evento> 1 </Evento>", "9"));
        }

        [Fact]
        public void Processa_CallProgress_Telecomando_GravaCallProgressEContaTentativa()
        {
            Banco.Cria(Telecomando);

            // The row starts without Tentativas; A4 = 2 is expected as CallProgress, with
            // Tentativas 1.
            CProcessaEvento.Processa_CallProgress_Telecomando("#5,0,8C#27,0,12#A4,0,2#30,0,0");

            Assert.Equal("2|1", Banco.Valor("SELECT CallProgress || '|' || Tentativas FROM tTelecomando"));
        }

        [Fact]
        public void ObtemModeloRastreador_LeOModeloDoTerminal()
        {
            Banco.Cria("INSERT INTO tveiculo VALUES (100, '3120');");

            Assert.Equal("3120", CProcessaEvento.ObtemModeloRastreador(100));
        }
    }
}
