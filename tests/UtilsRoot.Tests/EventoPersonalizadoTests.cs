/*
 * Inserts a tEventoPersonalizado row (IdEvento 7, Sistema 2) with one module-port column per
 * variable, plus port types and names Var1, Var2 and so on. It then decodes an event 0x68 = 104
 * post carrying 7 and 2 in tokens EB and F0.
 */
using Xunit;

namespace UtilsRoot.Tests
{
    //Evento 104: variáveis do complemento dispostas por tEventoPersonalizado, tDef_Modulo_Porta e tDef_Variavel
    public class EventoPersonalizadoTests
    {
        private static string Variaveis(params int[] Tipos)
        {
            string Linhas = "INSERT INTO tEventoPersonalizado (IdEvento, Sistema, Descricao, Tipo";
            for (int i = 1; i <= Tipos.Length; i++)
                Linhas += ", Modulo" + i + "_Porta" + i;
            Linhas += ") VALUES (7, 2, 'Carga', 1";
            for (int i = 1; i <= Tipos.Length; i++)
                Linhas += ", " + (65536 + i);
            Linhas += ");";
            for (int i = 1; i <= Tipos.Length; i++)
                Linhas += "INSERT INTO tDef_Modulo_Porta VALUES (1, " + i + ", 'Porta', " + Tipos[i - 1] + ");" +
                    "INSERT INTO tDef_Variavel VALUES (1, " + i + ", 0, '', 'Var" + i + "');";
            return Linhas;
        }

        private static string Evento104(string Complemento)
        {
            return Banco.Decodifica("#5,0,68#EB,0,7#F0,0,2#3A,0," + Complemento);
        }

        [Fact]
        public void Real64_LeDezesseisDigitosEDeixaOResto()
        {
            Banco.Cria(Variaveis(9, 2));

            // Type 9 takes 4024000000000000, the IEEE double 10.0, and type 2 takes the remaining
            // 05 as 5.
            Assert.Contains("<Var1> 10 </Var1><Var2> 5 </Var2>", Evento104("402400000000000005"));
        }

        [Fact]
        public void HoraDataEDataHora_SegundosDesde1970()
        {
            Banco.Cria(Variaveis(12, 13, 14));

            Assert.Contains("<Var1> 14 </Var1><Var2> 12/14/2025 10:30:00 </Var2><Var3> 12/14/2025 10:30:00 </Var3>",
                Evento104("0000C4E0693E91A8693E91A8"));
        }

        [Fact]
        public void Variaveis_ComSinalSemSinalEReal32_NomeadasPorIdentificador()
        {
            Banco.Cria(Variaveis(1, 4, 8));

            // FF as type 1 is -1, FFFE as type 4 is 65534, and 41200000 as type 8 is the IEEE
            // single 10.0.
            Assert.Contains(" <DescEvtPersonalizado> Carga </DescEvtPersonalizado> <TipoEvtPersonalizado>   1 </TipoEvtPersonalizado>  <Complemento> " +
                "<Var1> -1 </Var1><Var2> 65534 </Var2><Var3> 10 </Var3> </Complemento> ", Evento104("FFFFFE41200000"));
        }
    }
}
