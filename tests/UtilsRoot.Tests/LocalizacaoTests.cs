/*
 * Decodes a post with a fixed latitude and a chosen longitude and validity. Banco.Cria turns both
 * lookups off, and each test turns one back on.
 */
using Xunit;

namespace UtilsRoot.Tests
{
    //Localização (token 4 = 1): ponto de referência mais próximo, distância e direção; cidade e UF mais próximas
    public class LocalizacaoTests
    {
        private static string Posicao(string Longitude, int Validade)
        {
            // 023 32 51.0 S is -23.5475, the latitude of Praca. 046 38 46.0 O is -46.6461111, its
            // exact longitude. 046 38 10.0 O lies 0.01 degree east, about 1.02 km at that
            // latitude.
            return Banco.Decodifica("#5,0,4#4,0,1#2E,0,023 32 51.0 S#2F,0," + Longitude + "#30,0," + Validade);
        }

        [Fact]
        public void Localizacao_EmAte30mSenaoKmDirecaoEIndefinidaSemValidade()
        {
            Banco.Cria("INSERT INTO tPontoReferencia VALUES (-10, -40, 'Longe');" +
                "INSERT INTO tPontoReferencia VALUES (-23.5475, -46.6461111, 'Praca');");
            CProcessaEvento.VerificaLocalizacao = "S";

            Assert.Contains(" <Localizacao> Em Praca </Localizacao> ", Posicao("046 38 46.0 O", 0));
            Assert.Contains(" <Localizacao> 1.02 km a L de Praca </Localizacao> ", Posicao("046 38 10.0 O", 0));
            Assert.Contains(" <Localizacao> Indefinida </Localizacao> ", Posicao("046 38 10.0 O", 1));
        }

        [Fact]
        public void CidadeEUF_DaCidadeMaisProxima()
        {
            Banco.Cria("INSERT INTO tCidade VALUES (-22.9, -43.2, 'Rio de Janeiro', 'RJ');" +
                "INSERT INTO tCidade VALUES (-23.55, -46.63, 'São Paulo', 'SP');");
            CProcessaEvento.ObtemCidadeRegiao = "S";

            // The city is expected as Sao Paulo, without the accent stored in tCidade.
            Assert.Contains(" <Cidade> Sao Paulo </Cidade>  <UF> SP </UF> ", Posicao("046 38 10.0 O", 0));
        }
    }
}
