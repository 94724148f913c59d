/*
 * Each test sends a post whose token 5 holds the event in hex and whose token 3A holds a hex
 * complement, then checks the XML fragment expected for that event. Examples are 0x95 = 149 and
 * 0x94 = 148. Only the target test needs database rows.
 */
using Xunit;

namespace UtilsRoot.Tests
{
    //Complemento (token 3A) decodificado conforme o evento
    public class ComplementosTests
    {
        [Fact]
        public void Alvo_NomeDeTCfgAlvoVeicComOperacaoSemDiagnostico()
        {
            // The three rows share terminal 100 (token 21 = 0x64) and order 3. The third has 1 in
            // tOpRemota, and of the other two the later one, Cliente Novo, is expected.
            Banco.Cria("INSERT INTO tCfgAlvoVeic VALUES (1, 100, 3, 'Cliente Velho'); INSERT INTO tOpRemota VALUES (1, 0);" +
                "INSERT INTO tCfgAlvoVeic VALUES (2, 100, 3, 'Cliente Novo'); INSERT INTO tOpRemota VALUES (2, 0);" +
                "INSERT INTO tCfgAlvoVeic VALUES (3, 100, 3, 'Cliente Falho'); INSERT INTO tOpRemota VALUES (3, 1);");

            Assert.Contains("<OrdemEnvioAlvo> 3 </OrdemEnvioAlvo> <Nome_Alvo> Cliente Novo </Nome_Alvo>", Banco.Decodifica("#21,0,64#5,0,78#3A,0,00000003"));
        }

        [Fact]
        public void StatusMensagem149_TipoChegadaESaida()
        {
            Banco.Cria("");

            Assert.Contains(" <TipoMsg> 0 </TipoMsg> <SequenciaChegada> 3 </SequenciaChegada> <SequenciaSaida> 5 </SequenciaSaida>",
                Banco.Decodifica("#5,0,95#3A,0,00000583"));
        }

        [Fact]
        public void Area_DigitoInvalidoDaFalha()
        {
            Banco.Cria("");

            // XY is not hex, so both the treatment text and the area text are expected as their
            // failure messages.
            Assert.Contains("<Tipo_Tratamento>Falha no tratamento</Tipo_Tratamento><Tipo_Area>Falha no Tipo Area</Tipo_Area>",
                Banco.Decodifica("#5,0,17#3A,0,XY"));
        }

        [Fact]
        public void Temperatura_ValorNegativoEBitsDoStatus()
        {
            Banco.Cria("");

            // In 0000003CFFC90523, 0x003C gives interval 60, and 0xFFC9 read as signed 16 bits is
            // -55, expected in tenths as -5.5.
            Assert.Contains(" <Temperatura_Validade> 1 </Temperatura_Validade>  <Temperatura_Controle> 0 </Temperatura_Controle> " +
                " <Temperatura_Tecnologia> 1 </Temperatura_Tecnologia>  <Temperatura_Valor> -5.5 </Temperatura_Valor> " +
                " <Temperatura_Intervalo> 60 </Temperatura_Intervalo>  <Temperatura_AcaoAlarme> 2 </Temperatura_AcaoAlarme> " +
                " <Temperatura_Codigo> 3 </Temperatura_Codigo> ", Banco.Decodifica("#5,0,35#3A,0,0000003CFFC90523"));
        }

        [Fact]
        public void TemperaturaUmidade_UmidadePrimeiroETemperaturaDepois()
        {
            Banco.Cria("");

            // Two 16-digit blocks. The first holds 0x78 = 120 and 0x0258 = 600 and is humidity
            // (interval 120, value 60). The second holds 0x3C = 60 and 0x00FA = 250 and is
            // temperature (interval 60, value 25).
            string Xml = Banco.Decodifica("#5,0,ED#3A,0,00000078025801000000003C00FA0100");

            Assert.Contains(" <Temperatura_Valor> 25 </Temperatura_Valor>  <Temperatura_Intervalo> 60 </Temperatura_Intervalo> ", Xml);
            Assert.Contains(" <Umidade_Valor> 60 </Umidade_Valor>  <Umidade_Intervalo> 120 </Umidade_Intervalo> ", Xml);
        }

        [Fact]
        public void StatusSolar_SoComToken57MaiorQueZero()
        {
            Banco.Cria("");

            // Token 0x39 = 57 with value 1 gives voltages 0x78 = 120 and 0xC8 = 200 as 12.0 and
            // 20.0, and temperature 0x1E = 30; value 0 gives no RISOLAR tag.
            string Xml = Banco.Decodifica("#5,0,39#39,0,1#3A,0,361E050000C80078");

            Assert.Contains("<RISOLAR_Tensao_Bat>    12.0 </RISOLAR_Tensao_Bat>", Xml);
            Assert.Contains("<RISOLAR_Tensao_Painel>    20.0 </RISOLAR_Tensao_Painel>", Xml);
            Assert.Contains("<RISOLAR_Corrente_Bat> 5 </RISOLAR_Corrente_Bat>", Xml);
            Assert.Contains("<RISOLAR_Temperatura> 30 </RISOLAR_Temperatura>", Xml);
            Assert.Contains("<RISOLAR_Alimentacao> 2 </RISOLAR_Alimentacao>", Xml);
            Assert.Contains("<RISOLAR_Carregador> 1 </RISOLAR_Carregador>", Xml);
            Assert.Contains("<RISOLAR_Nivel_Bateria> 3 </RISOLAR_Nivel_Bateria>", Xml);
            Assert.DoesNotContain("RISOLAR_", Banco.Decodifica("#5,0,39#39,0,0#3A,0,361E050000C80078"));
        }

        [Fact]
        public void Hyundai_BitsDeAlarmesFalhasEInformacoesPeriodicas()
        {
            Banco.Cria("");

            Assert.Contains("<AlarmesHyundai> <NivelBaixoLiqRefr> 1 </NivelBaixoLiqRefr><EngineCheck> 0 </EngineCheck>" +
                "<PressaoAltaOleoMotor> 1 </PressaoAltaOleoMotor><OleoHidrTempAlta> 0 </OleoHidrTempAlta><LiqRefrSuperAquec> 1 </LiqRefrSuperAquec> </AlarmesHyundai> " +
                "<EventosHyundai> <ModoPotencia> 2 </ModoPotencia><ModoUsuario> 1 </ModoUsuario> </EventosHyundai> ",
                Banco.Decodifica("#5,0,C1#3A,0,155"));
            // SPN and FMI are expected as hex digit text, such as 1ABCD and 0B, and an inactive
            // slot as zeros.
            Assert.Contains("<FalhaMotorHyundai> <Ativo0> 1 </Ativo0><SPN0> 31234 </SPN0><FMI0> 0B </FMI0><Ativo1> 0 </Ativo1>" +
                "<SPN1> 00000 </SPN1><FMI1> 00 </FMI1><Ativo2> 1 </Ativo2><SPN2> 1ABCD </SPN2><FMI2> 01 </FMI2></FalhaMotorHyundai> ",
                Banco.Decodifica("#5,0,C2#3A,0,21ABCD0000006B123405"));
            Assert.Contains(" <InfoPeriodicasHyundai> <NivelCombustivel> 91 </NivelCombustivel> <ComunicacaoCLP> 1 </ComunicacaoCLP> " +
                "<Eficiencia> 80 </Eficiencia> <Horimetro> 256 </Horimetro> <TempoPotenciaH> 48 </TempoPotenciaH> <TempoPotenciaS> 32 </TempoPotenciaS> " +
                "<TempoUsuarioM> 16 </TempoUsuarioM> <SinalGSM> 100 </SinalGSM>  </InfoPeriodicasHyundai> ",
                Banco.Decodifica("#5,0,C4#3A,0,1F000010000020000030010000506C01"));
        }

        [Fact]
        public void TelemetriaMTO_VelocidadeRotacaoEInfracaoSemDuracao()
        {
            Banco.Cria("");

            // 0x5A = 90 is the maximum and 0x3C = 60 the duration. With 02 before it, 0x2A = 42 is
            // expected as 4200, and with 03 both value and duration come out 0.
            Assert.Contains("<TipoInfracao> 0 </TipoInfracao><ValorMaximoMedido> 90 </ValorMaximoMedido> <DuracaoInfracao>60</DuracaoInfracao> ",
                Banco.Decodifica("#5,0,B8#3A,0,000000005A00003C"));
            Assert.Contains("<ValorMaximoMedido> 4200 </ValorMaximoMedido> ", Banco.Decodifica("#5,0,B8#3A,0,000002002A00003C"));
            Assert.Contains("<TipoInfracao> 3 </TipoInfracao><ValorMaximoMedido> 0 </ValorMaximoMedido> <DuracaoInfracao>0</DuracaoInfracao> ",
                Banco.Decodifica("#5,0,B8#3A,0,000003002A00003C"));
        }

        [Fact]
        public void Recepcao169_TipoMensagemEConfirmacao()
        {
            Banco.Cria("");

            // The last byte, 02, is expected as the message type and the byte before it, 07, as
            // the confirmation id.
            Assert.Contains(" <TipoMensagem> 2 </TipoMensagem> <IdMsgConfirmacao> 7 </IdMsgConfirmacao>", Banco.Decodifica("#5,0,A9#3A,0,00000702"));
        }

        [Fact]
        public void StatusMensagem148_ComplementoLongoSemSequenciaSaida()
        {
            Banco.Cria("");

            string Xml = Banco.Decodifica("#5,0,94#3A,0,0000000000000005");

            Assert.Contains(" <TipoMsg> 1 </TipoMsg> <SequenciaChegada> 5 </SequenciaChegada>", Xml);
            Assert.DoesNotContain("SequenciaSaida", Xml);
        }
    }
}
