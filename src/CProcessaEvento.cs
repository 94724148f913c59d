/*
 * Turns a tracker post into space-padded XML fragments wrapped in a TeleEvento element. A post is
 * a run of '#'-led fields: a hex token id, a middle part that is skipped, and a value.
 * PackXMLTeleEvento, PackXMLTeleEventoCtrl and ProcessaEventoCtrl all lead into ProcessaEvento,
 * which walks the fields in order and keeps the event code, terminal and message numbers as it
 * meets them. It sends the complement field to a decoder chosen by event code, and every other
 * field becomes a tag named from the tToken table. Decoders slice fixed hex positions, several
 * steps read tables through OSS, and failures are logged through WSLog before falling back to
 * defaults or empty text. Control posts for events 129 and 140 first update pending rows of
 * tTelecomando, and the two public static flags turn on the optional location and city tags for
 * every call in the process.
 */
using System;
using System.Globalization;
using System.Runtime;
using System.Runtime.InteropServices;
using System.Security;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;

namespace UtilsRoot
{
    /// <summary>
    /// All members are static, so the two flag fields below are shared by every caller and thread;
    /// apart from them, no member keeps state between calls.
    /// </summary>
    public class CProcessaEvento
    {
        /// <summary>
        /// Read by ProcessaEvento: only the exact text "S" adds the Localizacao tag from
        /// BuildTagLatLon, and only when the post also carried token 4 with value 1. Any other
        /// text, including "s", leaves the tag out.
        /// </summary>
        public static string VerificaLocalizacao = "N";
        /// <summary>
        /// Same rule as VerificaLocalizacao, but it controls the Cidade and UF tags built by
        /// BuildTagCidadeRegiao.
        /// </summary>
        public static string ObtemCidadeRegiao = "N";

        /// <summary>
        /// Reads hex digits with no prefix. Eight digits with the top bit set come back negative,
        /// because Int32.Parse with HexNumber reads them as two's complement. Empty text or a
        /// non-hex character throws FormatException.
        /// </summary>
        private static int Hex2Int(string Entrada)
        {
            return Int32.Parse(Entrada, NumberStyles.HexNumber);
        }

        /// <summary>
        /// Reads a 16-bit two's complement value, as used for the temperature and humidity
        /// readings. Example: "FFF6" is 65526, which is above 32767, so (65526 - 1) ^ 0xFFFF = 10
        /// and the result is -10; "0064" stays 100.
        /// </summary>
        private static int SigHex2Int(string Entrada)
        {
            int iRetorno = Int32.Parse(Entrada, NumberStyles.HexNumber);
            if (iRetorno > 32767)
            {
                iRetorno = iRetorno - 1;
                iRetorno = iRetorno ^ 0xffff;
                iRetorno = iRetorno * (-1);
            }
            return iRetorno;
        }

        /// <summary>
        /// 64-bit version of Hex2Int, so a complement of up to sixteen hex digits fits without
        /// overflow.
        /// </summary>
        private static long Hex2Long(string Entrada)
        {
            return Int64.Parse(Entrada, NumberStyles.HexNumber);
        }

        /// <summary>
        /// Reinterprets eight hex digits as an IEEE 754 single. The text is big-endian, most
        /// significant byte first, so the pairs are stored in reverse; on a little-endian machine
        /// the bytes then form the float. Example: "3F800000" gives bytes 00 00 80 3F and the value
        /// 1.0. Fewer than eight characters make Substring throw.
        /// </summary>
        private static float HexToSingle(string strHex)
        {
            byte[] bBytes = new byte [4];
            float[] f = new float[1];
            bBytes[3] = (byte)Hex2Int(strHex.Substring(0, 2));
            bBytes[2] = (byte)Hex2Int(strHex.Substring(2, 2));
            bBytes[1] = (byte)Hex2Int(strHex.Substring(4, 2));
            bBytes[0] = (byte)Hex2Int(strHex.Substring(6, 2));
            // Marshal.Copy writes the four bytes to an unmanaged block and reads the same block
            // back as one float, which reinterprets the bits without any numeric conversion.
            IntPtr iptr = Marshal.AllocHGlobal(4);
            Marshal.Copy(bBytes, 0, iptr, 4);
            Marshal.Copy(iptr, f, 0, 1);
            Marshal.FreeHGlobal(iptr);
            return f[0];
        }

        /// <summary>
        /// Same method as HexToSingle, for sixteen hex digits and a double; "3FF0000000000000"
        /// becomes 1.0.
        /// </summary>
        private static double HexToDouble(string strHex)
        {
            byte[] bBytes = new byte[8];
            double[] f = new double[1];
            bBytes[7] = (byte)Hex2Int(strHex.Substring(0, 2));
            bBytes[6] = (byte)Hex2Int(strHex.Substring(2, 2));
            bBytes[5] = (byte)Hex2Int(strHex.Substring(4, 2));
            bBytes[4] = (byte)Hex2Int(strHex.Substring(6, 2));
            bBytes[3] = (byte)Hex2Int(strHex.Substring(8, 2));
            bBytes[2] = (byte)Hex2Int(strHex.Substring(10, 2));
            bBytes[1] = (byte)Hex2Int(strHex.Substring(12, 2));
            bBytes[0] = (byte)Hex2Int(strHex.Substring(14, 2));
            IntPtr iptr = Marshal.AllocHGlobal(8);
            Marshal.Copy(bBytes, 0, iptr, 8);
            Marshal.Copy(iptr, f, 0, 1);
            Marshal.FreeHGlobal(iptr);
            return f[0];
        }

        /// <summary>
        /// Formats as uppercase hex, padded with zeros to Digits places; 255 with 5 digits gives
        /// "000FF". Larger values are not cut, so the result can be longer than Digits.
        /// </summary>
        private static string IntToHex(int Value, int Digits)
        {
            return Value.ToString("X" + Digits.ToString());
        }       

        /// <summary>
        /// Decimal parse in the current culture. Empty, non-numeric or overflowing text throws;
        /// callers either catch this or let it rise.
        /// </summary>
        private static int StrToInt(string Entrada)
        {
            return int.Parse(Entrada);
        }

        /// <summary>
        /// Appends one element whose tag is sSecao followed by sVar, with spaces around the value.
        /// Example: IncSecao("", "RISOLAR_", "Temperatura", "25") returns "
        /// &lt;RISOLAR_Temperatura&gt; 25 &lt;/RISOLAR_Temperatura&gt; ". The value is written as
        /// given, so callers must escape it first if needed.
        /// </summary>
        private static string IncSecao(string sXML, string sSecao, string sVar, string sVal)
        {
            return string.Format((string)"{0} <{1}{2}> {3} </{4}{5}> ",
                (string)sXML, (string)sSecao, (string)sVar, (string)sVal, (string)sSecao, (string)sVar);
        }        

        /// <summary>
        /// Decodes the status complement of the solar group of events into RISOLAR_ tags. Hex
        /// positions: char 0 battery level, char 1 a nibble holding power source and charger state,
        /// chars 2-3 temperature, chars 4-5 battery current, chars 8-11 panel voltage and chars
        /// 12-15 battery voltage, both voltages in tenths. Text shorter than 16 characters makes
        /// Substring throw.
        /// </summary>
        private static string Processa_Evt_StsSolar(int Evento, string ComplementoEvt)
        {
            string sComplementoEvt;
            int NivelBateria, Alimentacao, Carregador, iQuant;
            double Dec1;
            string iRetorno = "";

            sComplementoEvt = ComplementoEvt;

            // Tenths become units and are shown with "{0,7:N1}": width 7, one decimal,
            // current-culture separators. Example: "00FC" is 252, so 25.2 is written as "   25.2".
            Dec1 = (double)Hex2Int(sComplementoEvt.Substring(12, 4)) / 10;
            iRetorno = IncSecao(iRetorno, "RISOLAR_", "Tensao_Bat", string.Format("{0,7:N1}", Dec1));

            Dec1 = (double)Hex2Int(sComplementoEvt.Substring(8, 4)) / 10;
            iRetorno = IncSecao(iRetorno, "RISOLAR_", "Tensao_Painel", string.Format("{0,7:N1}", Dec1));

            // Whole bytes are read as unsigned, 0 to 255, with no sign handling.
            iQuant = Hex2Int(sComplementoEvt.Substring(4, 2));
            iRetorno = IncSecao(iRetorno, "RISOLAR_", "Corrente_Bat", string.Format("{0}", iQuant));

            iQuant = Hex2Int(sComplementoEvt.Substring(2, 2));
            iRetorno = IncSecao(iRetorno, "RISOLAR_", "Temperatura", string.Format("{0}", iQuant));

            // Only one hex digit is read here; its two low bits and its next two bits are separate
            // fields. Example: "B" is 1011 in binary, so Alimentacao = 3 and Carregador = (1011 &
            // 1100) >> 2 = 2.
            iQuant = Hex2Int(sComplementoEvt.Substring(1, 1));

            Alimentacao = iQuant & 3;
            iRetorno = IncSecao(iRetorno, "RISOLAR_", "Alimentacao", string.Format("{0}", Alimentacao));
                
            Carregador = (iQuant & (3 << 2)) >> 2;
            iRetorno = IncSecao(iRetorno, "RISOLAR_", "Carregador", string.Format("{0}", Carregador));
            
            // The first character is written as text, not as a number, after
            // SecurityElement.Escape.
            iRetorno =
                IncSecao(iRetorno, "RISOLAR_", "Nivel_Bateria", SecurityElement.Escape(sComplementoEvt.Substring(0, 1)));

            return iRetorno;
        }

        /// <summary>
        /// Decodes a 16-character temperature sensor complement. Chars 0-7 are the reading
        /// interval, chars 8-11 a signed value in tenths, char 13 a flags nibble, char 14 the alarm
        /// action and char 15 a code. Char 13 is read first with no length check, so text shorter
        /// than 14 characters throws before any guard runs.
        /// </summary>
        private static string Processa_Evt_Temperatura(string ComplementoEvt)
        {
            byte R2;
            byte R3;
            byte R4;
            byte R8;
            byte R16;
            
            double R5;
            int R6;
            int R7;
            string R9 = "";

            R7 = Hex2Int(ComplementoEvt.Substring(13, 1));

            // Keeps bit 0 of the nibble. Shifting left by 7 and casting back to byte drops every
            // higher bit, then shifting right by 7 brings bit 0 back alone. The cast between the
            // shifts matters: without it the int would keep all its bits.
            R16 = (byte)R7;
            R16 = (byte)(R16 << 7);
            R16 = (byte)(R16 >> 7);
            R9 += " <Temperatura_Validade> " + R16.ToString() + " </Temperatura_Validade> ";

            // Keeps bit 1 by the same method: a left shift by 6 puts bits 0-1 into bits 6-7 of the
            // byte, and a right shift by 7 keeps only the old bit 1.
            R4 = (byte)R7;
            R4 = (byte)(R4 << 6);
            R4 = (byte)(R4 >> 7);
            R9 += " <Temperatura_Controle> " + R4.ToString() + " </Temperatura_Controle> ";

            // Bits 2 and 3 of the nibble. Example: nibble "B" (1011) gives Validade 1, Controle 1
            // and Tecnologia 2.
            R8 = (byte)R7;
            R8 = (byte)(R8 >> 2);
            R9 += " <Temperatura_Tecnologia> " + R8.ToString() + " </Temperatura_Tecnologia> ";

            
            // Signed 16-bit value in tenths: "FF9C" is -100 and is written as -10. ToString uses
            // the current culture, so the decimal separator can be a comma.
            if (ComplementoEvt.Length >= 12)
                R5 = (double)(SigHex2Int(ComplementoEvt.Substring(8, 4)));
            else
                R5 = 0;

            R9 += " <Temperatura_Valor> " + (R5 / 10).ToString() + " </Temperatura_Valor> ";                                

            // All eight leading digits as one number; values with the top bit set come out
            // negative through Hex2Int.
            if (ComplementoEvt.Length >= 8)
                R6 = Hex2Int(ComplementoEvt.Substring(0, 8));
            else
                R6 = 0;

            R9 += " <Temperatura_Intervalo> " + R6.ToString() + " </Temperatura_Intervalo> ";                                

            // Optional trailing single hex digits, each 0-15, defaulting to 0 when the text ends
            // early.
            if (ComplementoEvt.Length >= 15)
                R3 = (byte)Hex2Int(ComplementoEvt.Substring(14, 1));
            else
                R3 = 0;

            R9 += " <Temperatura_AcaoAlarme> " + R3.ToString() + " </Temperatura_AcaoAlarme> ";                                

            if (ComplementoEvt.Length >= 16)
                R2 = (byte)Hex2Int(ComplementoEvt.Substring(15, 1));
            else
                R2 = 0;

            R9 += " <Temperatura_Codigo> " + R2.ToString() + " </Temperatura_Codigo> ";


            return R9;
        }

        /// <summary>
        /// Decodes a combined complement made of two 16-character blocks, each laid out like the
        /// one in Processa_Evt_Temperatura. Temperature fields come from the second block, chars
        /// 16-31, and humidity fields from the first, chars 0-15. The offset R20 picks the block.
        /// Char 29 is read first, so text shorter than 30 characters throws.
        /// </summary>
        private static string Processa_Evt_TemperaturaUmidade(string ComplementoEvt)
        {
            byte R2;
            byte R3;
            byte R4;
            byte R8;
            byte R16;

            double R5;
            int R6;
            int R7;
            string R9 = "";

            // Offset 16 selects the second block for the temperature pass; it is set back to 0
            // before the humidity pass.
            int R20 = StrToInt("16");

            // Flags nibble of the temperature block, at char 29; its bits are split exactly as in
            // Processa_Evt_Temperatura.
            R7 = Hex2Int(ComplementoEvt.Substring(13+R20, 1));

            R16 = (byte)R7;
            R16 = (byte)(R16 << 7);
            R16 = (byte)(R16 >> 7);
            R9 += " <Temperatura_Validade> " + R16.ToString() + " </Temperatura_Validade> ";

            R4 = (byte)R7;
            R4 = (byte)(R4 << 6);
            R4 = (byte)(R4 >> 7);
            R9 += " <Temperatura_Controle> " + R4.ToString() + " </Temperatura_Controle> ";

            R8 = (byte)R7;
            R8 = (byte)(R8 >> 2);
            R9 += " <Temperatura_Tecnologia> " + R8.ToString() + " </Temperatura_Tecnologia> ";


            if (ComplementoEvt.Length >= 12)
                R5 = (double)(SigHex2Int(ComplementoEvt.Substring(8+R20, 4)));
            else
                R5 = 0;
            
                
            R9 += " <Temperatura_Valor> " + (R5 / 10).ToString() + " </Temperatura_Valor> ";                                

            // Interval of the temperature block, chars 16-23.
            if (ComplementoEvt.Length >= 8)
                R6 = Hex2Int(ComplementoEvt.Substring(R20, 8));
            else
                R6 = 0;

            R9 += " <Temperatura_Intervalo> " + R6.ToString() + " </Temperatura_Intervalo> ";                                

            if (ComplementoEvt.Length >= 15)
                R3 = (byte)Hex2Int(ComplementoEvt.Substring(14+R20, 1));
            else
                R3 = 0;

            R9 += " <Temperatura_AcaoAlarme> " + R3.ToString() + " </Temperatura_AcaoAlarme> ";                                

            if (ComplementoEvt.Length >= 16)
                R2 = (byte)Hex2Int(ComplementoEvt.Substring(15 + R20, 1));
            else
                R2 = 0;

            R9 += " <Temperatura_Codigo> " + R2.ToString() + " </Temperatura_Codigo> ";



            //process the humidity
            R20 = StrToInt("0");

            // Humidity pass over the first block with R20 = 0. Its tags carry the Umidade_ prefix
            // and follow the temperature tags in the output.
            R7 = Hex2Int(ComplementoEvt.Substring(13 + R20, 1));

            R16 = (byte)R7;
            R16 = (byte)(R16 << 7);
            R16 = (byte)(R16 >> 7);
            R9 += " <Umidade_Validade> " + R16.ToString() + " </Umidade_Validade> ";

            R4 = (byte)R7;
            R4 = (byte)(R4 << 6);
            R4 = (byte)(R4 >> 7);
            R9 += " <Umidade_Controle> " + R4.ToString() + " </Umidade_Controle> ";

            R8 = (byte)R7;
            R8 = (byte)(R8 >> 2);
            R9 += " <Umidade_Tecnologia> " + R8.ToString() + " </Umidade_Tecnologia> ";


            if (ComplementoEvt.Length >= 12)
                R5 = (double)(SigHex2Int(ComplementoEvt.Substring(8 + R20, 4)));
            else
                R5 = 0;


            R9 += " <Umidade_Valor> " + (R5 / 10).ToString() + " </Umidade_Valor> ";

            if (ComplementoEvt.Length >= 8)
                R6 = Hex2Int(ComplementoEvt.Substring(R20, 8));
            else
                R6 = 0;

            R9 += " <Umidade_Intervalo> " + R6.ToString() + " </Umidade_Intervalo> ";

            if (ComplementoEvt.Length >= 15)
                R3 = (byte)Hex2Int(ComplementoEvt.Substring(14 + R20, 1));
            else
                R3 = 0;

            R9 += " <Umidade_AcaoAlarme> " + R3.ToString() + " </Umidade_AcaoAlarme> ";

            if (ComplementoEvt.Length >= 16)
                R2 = (byte)Hex2Int(ComplementoEvt.Substring(15 + R20, 1));
            else
                R2 = 0;

            R9 += " <Umidade_Codigo> " + R2.ToString() + " </Umidade_Codigo> ";


            return R9;
        }

        /// <summary>
        /// Decodes a single 16-character humidity complement with the same positions and bit rules
        /// as Processa_Evt_Temperatura, writing Umidade_ tags. Its output matches the humidity half
        /// of Processa_Evt_TemperaturaUmidade. Char 13 is read first, so shorter text throws.
        /// </summary>
        private static string Processa_Evt_Umidade(string ComplementoEvt)
        {
            byte R2;
            byte R3;
            byte R4;
            byte R8;
            byte R16;

            double R5;
            int R6;
            int R7;
            string R9 = "";

            int R20 = StrToInt("0");

            R7 = Hex2Int(ComplementoEvt.Substring(13 + R20, 1));

            R16 = (byte)R7;
            R16 = (byte)(R16 << 7);
            R16 = (byte)(R16 >> 7);
            R9 += " <Umidade_Validade> " + R16.ToString() + " </Umidade_Validade> ";

            R4 = (byte)R7;
            R4 = (byte)(R4 << 6);
            R4 = (byte)(R4 >> 7);
            R9 += " <Umidade_Controle> " + R4.ToString() + " </Umidade_Controle> ";

            R8 = (byte)R7;
            R8 = (byte)(R8 >> 2);
            R9 += " <Umidade_Tecnologia> " + R8.ToString() + " </Umidade_Tecnologia> ";


            // Signed value in tenths: "01F4" is 500 and is written as 50.
            if (ComplementoEvt.Length >= 12)
                R5 = (double)(SigHex2Int(ComplementoEvt.Substring(8 + R20, 4)));
            else
                R5 = 0;


            R9 += " <Umidade_Valor> " + (R5 / 10).ToString() + " </Umidade_Valor> ";

            if (ComplementoEvt.Length >= 8)
                R6 = Hex2Int(ComplementoEvt.Substring(R20, 8));
            else
                R6 = 0;

            R9 += " <Umidade_Intervalo> " + R6.ToString() + " </Umidade_Intervalo> ";

            if (ComplementoEvt.Length >= 15)
                R3 = (byte)Hex2Int(ComplementoEvt.Substring(14 + R20, 1));
            else
                R3 = 0;

            R9 += " <Umidade_AcaoAlarme> " + R3.ToString() + " </Umidade_AcaoAlarme> ";

            if (ComplementoEvt.Length >= 16)
                R2 = (byte)Hex2Int(ComplementoEvt.Substring(15 + R20, 1));
            else
                R2 = 0;

            R9 += " <Umidade_Codigo> " + R2.ToString() + " </Umidade_Codigo> ";


            return R9;
        }

        /// <summary>
        /// Returns an OrdemEnvioAlvo tag with the target number, then a Nome_Alvo tag. Nome_Alvo
        /// holds the newest name configured for this terminal and order number whose remote
        /// operation has DiagnosticoOpRemota = 0. The name from the table is written unescaped.
        /// When no row matches, or the read throws, the tag says the target was not identified.
        /// </summary>
        private static string Obtem_Nome_Alvo(int IdAlvo, int IdTerminal)
        {                      
            string iRetorno = "<OrdemEnvioAlvo> " + IdAlvo.ToString() + " </OrdemEnvioAlvo> ";
            string sqlCmd;
            // Both numbers are ints formatted into the text. TOP 1 with IdSequencia descending
            // takes the latest configuration when several exist.
            sqlCmd =
                "SELECT TOP 1 Nome_Alvo FROM tCfgAlvoVeic CAV " +
                "INNER JOIN tOpRemota OP ON CAV.IdSequencia = OP.IdSequencia " +
                "WHERE OP.DiagnosticoOpRemota = 0 AND CAV.IdTerminal = " +
                IdTerminal.ToString() + " AND  CAV.NumOrdemRef = " + IdAlvo.ToString() + " " +
                " ORDER BY CAV.IdSequencia DESC ";
            // OSS is created before the try block, its reader dr is used inside it, and the object
            // is disposed in finally on every path after creation.
            OSS Q = new OSS(sqlCmd, "dbZalnoNo");
            try
            {
                if (Q.dr.Read())
                {
                    iRetorno += "<Nome_Alvo> " + Q.dr[0].ToString() + " </Nome_Alvo>";
                    return iRetorno;
                }
                else
                {
                    iRetorno += "<Nome_Alvo> ALVO NR. " + IdAlvo.ToString() + " NAO IDENTIFICADO  </Nome_Alvo>";
                    return iRetorno;
                }
            }
            catch (Exception er)
            {
                WSLog.saveLOG("PedePosicaoAvulsa Erro = " + er.Message);
                iRetorno += "<Nome_Alvo> ALVO NR. " + IdAlvo.ToString() + " NAO IDENTIFICADO  </Nome_Alvo>";
                return iRetorno;
            }
            finally
            {
                Q.Dispose();
            }           
        }

        /// <summary>
        /// Decodes an area entry or exit complement from its first two decimal digits: digit 0 is
        /// the handling type and digit 1 the area type. Example: "13" gives ResultadoTratamento 2,
        /// written "Alerta", and TipoArea 3, written "Cerca de passagem".
        /// </summary>
        private static string Processa_Evt_Area(string ComplementoEvt)
        {
            int J = 0;
            int ResultadoTratamento = 0;
            int TipoArea;
            string iRetorno;

            try
            {
                // Adds 1 so that 0 can mean a parse failure: digits 0-3 map to cases 1-4 below.
                // Digits 4-9 give 5-10, which match no case and leave the Tipo_Tratamento tag
                // empty.
                ResultadoTratamento = StrToInt(ComplementoEvt.Substring(0, 1)) + 1;
            }
            catch (Exception er)
            {
                ResultadoTratamento = 0;
                WSLog.saveLOG("PedePosicaoAvulsa Erro = " + er.Message + " Erro ao obter complemento (Tratamento) do teleevento logístico nr. " + J.ToString() + " (Entrada de Area). ComplementoEvt = " + ComplementoEvt);
            }
            
            iRetorno = "<Tipo_Tratamento>";
            switch (ResultadoTratamento)
            {
                case 0:
                    iRetorno += "Falha no tratamento";
                    break;
                case 1:
                    iRetorno += "Teleevento normal";
                    break;
                case 2:
                    iRetorno += "Alerta";
                    break;
                case 3:
                    iRetorno += "Alarme";
                    break;
                case 4:
                    iRetorno += "Bloqueio";
                    break;
            }
            iRetorno += "</Tipo_Tratamento>";

            // -1 marks a parse failure. Digits 0-5 have a text below; digits 6-9 leave the
            // Tipo_Area tag empty.
            try
            {
                TipoArea = StrToInt(ComplementoEvt.Substring(1, 1));
            }
            catch (Exception er)
            {
                TipoArea = -1;
                WSLog.saveLOG("PedePosicaoAvulsa Erro = " + er.Message + " Erro ao obter complemento (Tipo_Area) do teleevento logístico nr. " + J.ToString() + " (Entrada de Area). ComplementoEvt = " + ComplementoEvt);
            }
            
            iRetorno += "<Tipo_Area>";
            switch (TipoArea)
            {
                case -1:
                    iRetorno += "Falha no Tipo Area";
                    break;
                case 0:
                    iRetorno += "Cerca de saída restrita";
                    break;
                case 1:
                    iRetorno += "Cerca de entrada restrita";
                    break;
                case 2:
                    iRetorno += "Cerca de patio";
                    break;
                case 3:
                    iRetorno += "Cerca de passagem";
                    break;
                case 4:
                    iRetorno += "Rota";
                    break;
                case 5:
                    iRetorno += "Alvo";
                    break;
            }
            iRetorno += "</Tipo_Area>";
            return iRetorno;
        }

        /// <summary>
        /// Returns retorna_se_verdadeiro when expressao is true and retorna_se_falso otherwise,
        /// like the ?: operator on ints.
        /// </summary>
        private static int iif(bool expressao, int retorna_se_verdadeiro, int retorna_se_falso)
        {
            int iRetorno;
            if (expressao)
                iRetorno = retorna_se_verdadeiro;
            else
                iRetorno = retorna_se_falso;
            return iRetorno;
        }

        /// <summary>
        /// Decodes the four Hyundai telemetry complements, chosen by Evento: 193 gives alarm and
        /// mode bits, 194 three engine fault records, 195 eight raw bytes, and 196 the bits of 193
        /// plus periodic readings. Any other code returns an empty string. Fields sit at fixed hex
        /// positions, so a complement too short for its event makes Substring throw; ProcessaEvento
        /// catches and logs this.
        /// </summary>
        private static string TrataEvtHyundai(int Evento, string ValToken)
        {
            int R8;
            string sStr;
            string retorno = "";
            int SPN_BITMASK;
            int SPN;
            int FMI;
            int SPNfTemp;
            int SPN1Temp;
            int SPN2Temp;
            int R7;
            int R10;

            if (Evento == 193)
            {
                // The whole complement is one number. Bits 0-4 are five alarm flags, read from the
                // lowest bit up by masking bit 0 and shifting right after each.
                R8 = Hex2Int(ValToken);

                retorno += "<AlarmesHyundai> ";
                retorno += "<NivelBaixoLiqRefr> " + (R8 & 0x1).ToString() + " </NivelBaixoLiqRefr>";
                R8 >>= 1;
                retorno += "<EngineCheck> " + (R8 & 0x1).ToString() + " </EngineCheck>";
                R8 >>= 1;
                retorno += "<PressaoAltaOleoMotor> " + (R8 & 0x1).ToString() + " </PressaoAltaOleoMotor>";
                R8 >>= 1;
                retorno += "<OleoHidrTempAlta> " + (R8 & 0x1).ToString() + " </OleoHidrTempAlta>";
                R8 >>= 1;
                retorno += "<LiqRefrSuperAquec> " + (R8 & 0x1).ToString() + " </LiqRefrSuperAquec>";
                R8 >>= 1;
                retorno += " </AlarmesHyundai> ";

                retorno += "<EventosHyundai> ";
                // After the five shifts, bits 5-6 give ModoPotencia; the shift by 3 skips bit 7,
                // so ModoUsuario is bits 8-9. Example: 0x123 gives NivelBaixoLiqRefr 1,
                // EngineCheck 1, the other alarms 0, ModoPotencia 1 and ModoUsuario 1.
                retorno += "<ModoPotencia> " + (R8 & 0x3).ToString() + " </ModoPotencia>";
                R8 >>= 3;
                retorno += "<ModoUsuario> " + (R8 & 0x3).ToString() + " </ModoUsuario>";
                retorno += " </EventosHyundai> ";
            }
            else
            {
                if (Evento == 194)
                {
                    // The byte at chars 18-19 holds one active flag per record: bit 0 for record
                    // 0, bit 1 for record 1, bit 2 for record 2. The complement must be at least
                    // 20 characters.
                    R10 = Hex2Int(ValToken.Substring(18, 2));
                    retorno += "<FalhaMotorHyundai> ";
                    retorno += "<Ativo0> " + (R10 % 2).ToString() + " </Ativo0>";
                    R10 >>= 1;
                    
                    // Record 0 is the three bytes at chars 12-17. Records 1 and 2 lie before it,
                    // at chars 6-11 and 0-5, so the records run from the end of the text toward
                    // its start.
                    SPN1Temp = Hex2Int(ValToken.Substring(12, 2));
                    SPN2Temp = Hex2Int(ValToken.Substring(14, 2));
                    SPNfTemp = Hex2Int(ValToken.Substring(16, 2));
                    // The SPN takes the top 3 bits of the first byte as bits 16-18, plus the next
                    // two bytes whole; the low 5 bits of the first byte are the FMI. Example:
                    // bytes 43 12 34 give SPN (2 << 16) | 0x1200 | 0x34 = 0x21234, written
                    // "21234", and FMI 3, written "03".
                    SPN_BITMASK = (SPN1Temp >> 5) << 16 | SPN2Temp << 8 | SPNfTemp;
                    FMI = (SPN1Temp) % 32;
                    retorno += "<SPN0> " + IntToHex(SPN_BITMASK, 5) + " </SPN0>";
                    retorno += "<FMI0> " + IntToHex(FMI, 2) + " </FMI0>";
                    
                    retorno += "<Ativo1> " + (R10 % 2).ToString() + " </Ativo1>";
                    R10 >>= 1;
                    
                    SPN1Temp = Hex2Int(ValToken.Substring(6, 2));
                    SPN2Temp = Hex2Int(ValToken.Substring(8, 2));
                    SPNfTemp = Hex2Int(ValToken.Substring(10, 2));
                    SPN_BITMASK = (SPN1Temp >> 5) << 16 | SPN2Temp << 8 | SPNfTemp;
                    FMI = (SPN1Temp) % 32;
                    retorno += "<SPN1> " + IntToHex(SPN_BITMASK, 5) + " </SPN1>";
                    retorno += "<FMI1> " + IntToHex(FMI, 2) + " </FMI1>";
                    
                    retorno += "<Ativo2> " + (R10 % 2).ToString() + " </Ativo2>";
                    SPN1Temp = Hex2Int(ValToken.Substring(0, 2));
                    SPN2Temp = Hex2Int(ValToken.Substring(2, 2));
                    SPNfTemp = Hex2Int(ValToken.Substring(4, 2));
                    SPN_BITMASK = (SPN1Temp >> 5) << 16 | SPN2Temp << 8 | SPNfTemp;
                    FMI = (SPN1Temp) % 32;
                    retorno += "<SPN2> " + IntToHex(SPN_BITMASK, 5) + " </SPN2>";
                    retorno += "<FMI2> " + IntToHex(FMI, 2) + " </FMI2>";
                    retorno += "</FalhaMotorHyundai> ";
                }
                else
                {
                    if (Evento == 195)
                    {
                        sStr = "";
                        // Walks the eight two-character pairs from chars 14-15 back to 0-1, so the
                        // bytes come out in reverse order, each followed by a space. Example:
                        // "0102030405060708" gives "08 07 06 05 04 03 02 01 ". Pairs are escaped
                        // but not parsed, so any text is accepted.
                        for (R7 = 14; R7 >= 0; R7 -= 2)
                            sStr = sStr + SecurityElement.Escape(ValToken.Substring(R7, 2)) + " ";
                        retorno += "<FalhaMaquinaHyundai> " + sStr + "</FalhaMaquinaHyundai>";
                    }
                    else
                    {
                        if (Evento == 196)
                        {
                            // The 16-bit word at chars 28-31 carries the same alarm and mode bits
                            // as event 193. The complement must be at least 32 characters.
                            R8 = Hex2Int(ValToken.Substring(28, 4));

                            retorno += "<AlarmesHyundai> ";
                            retorno += "<NivelBaixoLiqRefr> " + (R8 & 0x1).ToString() + " </NivelBaixoLiqRefr>";
                            R8 >>= 1;
                            retorno += "<EngineCheck> " + (R8 & 0x1).ToString() + " </EngineCheck>";
                            R8 >>= 1;
                            retorno += "<PressaoAltaOleoMotor> " + (R8 & 0x1).ToString() + " </PressaoAltaOleoMotor>";
                            R8 >>= 1;
                            retorno += "<OleoHidrTempAlta> " + (R8 & 0x1).ToString() + " </OleoHidrTempAlta>";
                            R8 >>= 1;
                            retorno += "<LiqRefrSuperAquec> " + (R8 & 0x1).ToString() + " </LiqRefrSuperAquec>";
                            R8 >>= 1;
                            retorno += " </AlarmesHyundai> ";

                            retorno += "<EventosHyundai> ";
                            retorno += "<ModoPotencia> " + (R8 & 0x3).ToString() + " </ModoPotencia>";
                            R8 >>= 3;
                            retorno += "<ModoUsuario> " + (R8 & 0x3).ToString() + " </ModoUsuario>";
                            retorno += " </EventosHyundai> ";


                            retorno += " <InfoPeriodicasHyundai> ";

                            // Fuel level and the PLC flag come from the high byte of that same
                            // word, chars 28-29. After bits 0-1 are dropped, bits 2-5 are
                            // multiplied by 100, divided by 12 and truncated, and bit 6 is the
                            // flag. Example: 6 gives 50 and 12 gives 100.
                            R8 = Hex2Int(ValToken.Substring(28, 2));

                            R8 >>= 2;
                            //NivelCombustivel
                            retorno += "<NivelCombustivel> " + (int)(((R8 & 0xf)*100.0) / 0xc) + " </NivelCombustivel> ";        
                            R8 >>= 4;
                            //Indica comunicação CLP
                            retorno += "<ComunicacaoCLP> " + (R8 & 0x1) + " </ComunicacaoCLP> ";     

                            //Eficiência
                            R10 = Hex2Int(ValToken.Substring(24, 4));
                            // 0xFFFF in this word is left out of the output rather than written as
                            // a number.
                            if (R10 != 0xFFFF) 
                              retorno += "<Eficiencia> " + R10 + " </Eficiencia> ";                   

                            //Horimetro
                            R8 = Hex2Int(ValToken.Substring(20, 4));
                            // Always written; the mask keeps the four digits read, 0 to 65535.
                            retorno += "<Horimetro> " + (R8 & 0xFFFF) + " </Horimetro> ";

                            //Tempo ATIVO modo potencia NORMAL ou ALTA
                            R8 = Hex2Int(ValToken.Substring(14, 6));
                            // This counter and the next two are written only when the Eficiencia
                            // word read above is not 0xFFFF, because R10 still holds that word.
                            if (R10 != 0xFFFF) 
                              retorno += "<TempoPotenciaH> " + (R8 & 0xFFFFFF) + " </TempoPotenciaH> ";

                            //Tempo ATIVO modo potencia SILENCIOSO
                            R8 = Hex2Int(ValToken.Substring(8, 6));
                            if (R10 != 0xFFFF)   
                              retorno += "<TempoPotenciaS> " + (R8 & 0xFFFFFF) + " </TempoPotenciaS> ";

                            //Tempo ATIVO modo usuario ALTA
                            R8 = Hex2Int(ValToken.Substring(2, 6));
                            if (R10 != 0xFFFF)
                                retorno += "<TempoUsuarioM> " + (R8 & 0xFFFFFF) + " </TempoUsuarioM> ";

                            //SinalGSM
                            R8 = Hex2Int(ValToken.Substring(0, 2));
                            // The low 5 bits of the first byte are scaled from 0-31 to 0-100 and
                            // truncated: 0x1F gives 100 and 0x10 gives 1600 / 31 = 51.
                            retorno += "<SinalGSM> " + (int)(((R8 & 0x1f) * 100.0) / 0x1f) + " </SinalGSM> ";
                            retorno += " </InfoPeriodicasHyundai> ";
                        }
                    }
                }
            }
            return retorno;
        }

        /// <summary>
        /// Replaces accented Latin letters with plain letters and turns a set of symbols into
        /// spaces: superscripts, currency and ordinal signs, loose accents and the apostrophe.
        /// Other characters pass unchanged. cIn and cOut are matched by index, 64 entries each, so
        /// an entry added to one must go at the same place in the other. Example: "Ação d'água"
        /// becomes "Acao d agua".
        /// </summary>
        private static string NormatizaTexto(string sText)
        {
            string sNewText;
            int l, pos;

            sNewText = "";
            l = sText.Length;
            pos = 0;
            for (int iP = 0; iP < l; iP++)
            {
                char[] cIn =
              {  'Á','À','Ã','Â','Ä','á','à','ã','â','ä','É','È','Ê','Ë','é','è','ê','ë',
                 'Í','Ì','Î','Ï','í','ì','î','ï','Ó','Õ','Ò','Ô','Ö','ó','ò','õ','ô','ö','Ú',
                 'Ù','Û','Ü','ú','ù','û','ü','Ç','ç','Ñ','ñ','¹','²','³','£','¢','¬','§','ª','º','°','~','^','´','`','¨','\''};
                
                // Array.IndexOf gives the position in cIn, or -1 when the character is not listed,
                // in which case it is copied as is.
                pos = Array.IndexOf(cIn, sText[iP]);
                if (pos >= 0)
                {
                    char[] cOut = {'A', 'A', 'A', 'A', 'A', 'a', 'a', 'a', 'a', 'a', 'E', 'E', 'E', 'E', 'e', 'e', 'e', 'e',
                 'I', 'I', 'I', 'I', 'i', 'i', 'i', 'i', 'O', 'O', 'O', 'O', 'O', 'o', 'o', 'o', 'o', 'o', 'U',
                 'U', 'U', 'U', 'u', 'u', 'u', 'u', 'C', 'c', 'N', 'n', ' ', ' ',' ',' ',' ',' ',' ',' ',' ',' ',
                 ' ', ' ',' ',' ',' ',' '};

                    sNewText += cOut[pos].ToString();
                }
                else
                    sNewText += sText[iP].ToString();
            }

            return sNewText;


        }

        /// <summary>
        /// Same mapping as NormatizaTexto with three more entries: '&amp;' becomes 'e', and '&lt;'
        /// and '&gt;' become '-', so none of these three characters reaches the output. Both arrays
        /// hold 67 entries in matching order. Example: "R&amp;D &lt;Sul&gt;" becomes "ReD -Sul-".
        /// </summary>
        private static string NormatizaTexto2(string sText)
        {
            string sNewText;
            int l, pos;

            sNewText = "";
            l = sText.Length;
            pos = 0;
            for (int iP = 0; iP < l; iP++)
            {
                char[] cIn =
              {  '&','Á','À','Ã','Â','Ä','á','à','ã','â','ä','É','È','Ê','Ë','é','è','ê','ë',
                 'Í','Ì','Î','Ï','í','ì','î','ï','Ó','Õ','Ò','Ô','Ö','ó','ò','õ','ô','ö','Ú',
                 'Ù','Û','Ü','ú','ù','û','ü','Ç','ç','Ñ','ñ','¹','²','³','£','¢','¬','§','ª','º','°','~','^','´','`','¨','\'','<','>'};

                pos = Array.IndexOf(cIn, sText[iP]);
                if (pos >= 0)
                {
                    char[] cOut = {'e', 'A', 'A', 'A', 'A', 'A', 'a', 'a', 'a', 'a', 'a', 'E', 'E', 'E', 'E', 'e', 'e', 'e', 'e',
                 'I', 'I', 'I', 'I', 'i', 'i', 'i', 'i', 'O', 'O', 'O', 'O', 'O', 'o', 'o', 'o', 'o', 'o', 'U',
                 'U', 'U', 'U', 'u', 'u', 'u', 'u', 'C', 'c', 'N', 'n', ' ', ' ',' ',' ',' ',' ',' ',' ',' ',' ',
                 ' ', ' ',' ',' ',' ',' ','-','-'};

                    sNewText += cOut[pos].ToString();
                }
                else
                    sNewText += sText[iP].ToString();
            }

            return sNewText;


        }

        /// <summary>
        /// Single entry point for token names; it always queries the database through
        /// FindTokenNameBD.
        /// </summary>
        private static string FindTokenName(int IdToken)
        {
            return FindTokenNameBD(IdToken);
        }

        /// <summary>
        /// Returns the tag name for a token id. A tToken row with TipoToken "1" gives its
        /// NomeToken, a row of any other type gives an empty string, and no row or a failed read
        /// gives "Token" plus the id. Example: id 99 with no row gives "Token99". BuildTag drops
        /// any field whose name is empty.
        /// </summary>
        private static string FindTokenNameBD(int IdToken)
        {
            string iRetorno;
            OSS Q;
            string Msg;

            iRetorno = "Token" + IdToken.ToString();

            Msg = "select * from tToken where idToken=" + IdToken.ToString();
            Q = new OSS(Msg, "dbZalnoNo");
            
            try
            {
                if (Q.dr.Read())
                {
                    // TrimEnd with an empty array removes trailing white space, so a fixed-width
                    // "1 " still matches.
                    if (Q.dr["TipoToken"].ToString().TrimEnd(new char[0]) == "1")
                    {
                        iRetorno = Q.dr["NomeToken"].ToString();
                    }
                    else
                    {
                        iRetorno = "";
                    }
                }
                
            }
            catch (Exception er)
            {
                WSLog.saveLOG("FindTokenName " + IdToken.ToString() + " Erro = " + er.Message);
            }
            finally
            {
                Q.Dispose();
            }

            return iRetorno;
        }

        /// <summary>
        /// Turns one field into " &lt;name&gt; value &lt;/name&gt; ". Token 38 goes through
        /// NormatizaTexto, which strips accents but does not escape. For post values,
        /// ProcessaEvento has already replaced '&amp;' and '&lt;' before this call. Every other
        /// value goes through SecurityElement.Escape. Each call queries tToken, so a post with many
        /// fields makes as many queries. An empty name means the field is logged and dropped.
        /// </summary>
        private static string BuildTag(int IdToken, string ValToken)
        {
            string sNomeToken;

            sNomeToken = FindTokenName(IdToken);

            if (IdToken == 38)
            {
                ValToken = NormatizaTexto(ValToken);

            }
            else
            {
                ValToken = SecurityElement.Escape(ValToken);
            }

            if (sNomeToken != "")
            {
                return " <" + sNomeToken + "> " + ValToken + " </" + sNomeToken + "> ";
            }
            else
            {
                WSLog.saveLOG("FindTokenName token " + IdToken.ToString() + " não encontrada");
                return "";
            }
        }

        /// <summary>
        /// Decodes a driving infraction complement: char 5 is the infraction type, chars 8-9 the
        /// peak measured and chars 12-15 the duration. Types 0 and 1 keep the peak as read, type 2
        /// multiplies it by 100, and other types write 0. Types 3 and 4 also write duration 0
        /// without reading it. Example: type 2 with "1E" at chars 8-9 gives 3000.
        /// </summary>
        private static string TrataTelemetriaMTO(string ComplementoEvt)
        {
            int iTipoInfracao, iDuracaoInfracao;
            int iValorMaximoMedido;

            string retorno = "";
            iTipoInfracao = Hex2Int(ComplementoEvt.Substring(5, 1));

            retorno = "<TipoInfracao> " + iTipoInfracao.ToString() + " </TipoInfracao>";

            //MTO Killer 105Ah
            if ((iTipoInfracao == 0) || (iTipoInfracao == 1))
                //Velocidade em km/h
                iValorMaximoMedido = Hex2Int(ComplementoEvt.Substring(8, 2));
            else
                if (iTipoInfracao == 2) 
                    //Rotaçao [x100 RPM]
                    iValorMaximoMedido = Hex2Int(ComplementoEvt.Substring(8, 2)) * 100;
                else iValorMaximoMedido = 0; //N/A

            retorno += "<ValorMaximoMedido> " + iValorMaximoMedido.ToString() + " </ValorMaximoMedido> ";

            if ((iTipoInfracao != 3) && (iTipoInfracao != 4))
                //N/A Marcha em Neutro/Ponto Morto Alto
                iDuracaoInfracao = Hex2Int(ComplementoEvt.Substring(12, 4));
            else
                iDuracaoInfracao = 0;

            retorno += "<DuracaoInfracao>" + iDuracaoInfracao.ToString() + "</DuracaoInfracao> ";

            return retorno;
       }        

        /// <summary>
        /// Rebuilds a predefined message from tmensagempre_dplus. The number splits into message id
        /// l = idMensagem / 8 and part idMensagem % 8 + 1. A remainder of 0 reads part 0 instead,
        /// or part 1 when the message has several rows. When the part read is above 0, the text of
        /// part 0 is put in front. The result goes through BuildTag with token 38, so it is
        /// normalized and named from tToken.
        /// </summary>
        private static string Processa_Evt_MensagemPre(int idMensagem)
        {
            int iQtdCaracteres, l, Ultima;
            Boolean bAchou = false;
            string texto = "";
            string iRetorno = "";

            string sqlCmd;
            OSS Q;
            OSS Q2;


            // Example: idMensagem 27 gives l = 3 and remainder 3, so part 4 is read and part 0 of
            // message 3 is prefixed. idMensagem 24 gives l = 3 and remainder 0, which is handled
            // by the count query below.
            iQtdCaracteres = idMensagem % 8;
            l = Convert.ToInt32(Math.Floor((double)idMensagem / 8));
            if (iQtdCaracteres == 0)
            {
                sqlCmd = "Select dp.* , (Select count(idMsg) From tmensagempre_dplus Where idMsg=dp.idMsg) As quant "
                       + "From tmensagempre_dplus As dp where idMsg= " + l.ToString() + " Order By dp.idMsg, dp.idMsgSub ";
                Q = new OSS(sqlCmd, "dbZalnoNo");
                try
                {
                    if (Q.dr.Read())
                    {
                        bAchou = true;

                        // quant counts every row of the message. More than one row means the
                        // message has parts, so part 1 is used; a single row keeps part 0, which
                        // is later read alone with nothing prefixed.
                        if(Int32.Parse(Q.dr["quant"].ToString()) > 1 ) {
                            iQtdCaracteres = iQtdCaracteres + 1;
                        }
                    }
                }
                catch (Exception er)
                {
                    WSLog.saveLOG("Processa_Evt_MensagemPre Erro = " + er.Message);
                }
                finally
                {
                    Q.Dispose();
                }
            }
            else
            {
                iQtdCaracteres = iQtdCaracteres + 1;
            }

            sqlCmd = "Select dp.* , (Select count(idMsg) From tmensagempre_dplus Where idMsg=dp.idMsg) As quant "
                   + " From tmensagempre_dplus As dp "
                   + " where idMsg=" + l.ToString() + " and idMsgSub=" + iQtdCaracteres.ToString() + "  "
                   + " Order By dp.idMsg, dp.idMsgSub ";

            Q = new OSS(sqlCmd, "dbZalnoNo");
            try
            {
                if (Q.dr.Read())
                {
                    bAchou = true;
                    texto = Q.dr["Mensagem"].ToString();

                    // Part 0 is the prefix for every higher part; if it is missing, the selected
                    // part is returned alone.
                    if (iQtdCaracteres > 0)
                    {
                        sqlCmd = "Select dp.* , (Select count(idMsg) From tmensagempre_dplus Where idMsg=dp.idMsg) As quant "
                        + " From tmensagempre_dplus As dp "
                        + " where idMsg=" + l.ToString() + " and idMsgSub=0  "
                        + " Order By dp.idMsg, dp.idMsgSub ";

                        Q2 = new OSS(sqlCmd, "dbZalnoNo");
                        try
                        {
                            if (Q2.dr.Read())
                            {
                                bAchou = true;
                                texto = Q2.dr["Mensagem"].ToString() + texto;
                            }

                        }
                        catch (Exception er3)
                        {
                            WSLog.saveLOG("Processa_Evt_MensagemPre 3 Erro = " + er3.Message);
                        }
                        finally
                        {
                            Q2.Dispose();
                        }


                    }
                }
            }
            catch (Exception er2)
            {
                WSLog.saveLOG("Processa_Evt_MensagemPre 2 Erro = " + er2.Message);
            }
            finally
            {
                Q.Dispose();
            }

            // bAchou can be set by the count query alone, so a tag with empty text is written when
            // the message exists but the requested part does not.
            if (bAchou)
                iRetorno = BuildTag(38, texto);

            return iRetorno;
        }

        /// <summary>
        /// Converts a fixed-layout coordinate text to signed decimal degrees: chars 0-2 degrees,
        /// chars 4-5 minutes, chars 7-8 seconds, char 10 tenths of a second and char 12 the
        /// hemisphere letter. Example: "023 32 45 6 S" gives 23 + 32/60 + 45/3600 + 6/36000 =
        /// 23.546, negated to -23.546 for S.
        /// </summary>
        private static double CoordPostToFloat(ushort EwrdTipo, string EstrCoordenada)
        {
            double iRetorno;
            string Letra;

            try
            {
                iRetorno = Double.Parse(EstrCoordenada.Substring(0, 3)) +
                    (Double.Parse(EstrCoordenada.Substring(4, 2))) / 60.0 +
                    (Double.Parse(EstrCoordenada.Substring(7, 2))) / 3600.0 +
                    (Double.Parse(EstrCoordenada.Substring(10, 1))) / 36000.0;
            }
            catch (Exception er)
            {
                WSLog.saveLOG("CoordPostToFloat Erro = " + er.Message + " EstrCoordenada=" + EstrCoordenada);
                iRetorno = 0;
            }

            // Read outside the try, so text shorter than 13 characters throws to the caller;
            // BuildTagLatLon and BuildTagCidadeRegiao both catch it.
            Letra = EstrCoordenada.Substring(12, 1); ;

            // EwrdTipo 0 is latitude: S negates, N keeps the value, any other letter gives 0.
            // EwrdTipo 1 is longitude: O or W negates, L or E keeps the value, any other letter
            // gives 0. Other EwrdTipo values leave the unsigned value.
            switch (EwrdTipo)
            {
                case 0:
                    if ((Letra == "S"))
                    {
                        iRetorno = -1 * iRetorno;
                    }
                    else
                        if ((Letra != "N"))
                    {
                        iRetorno = 0;
                    }
                    break;
                case 1:
                    if (Letra == "O" || Letra == "W")
                    {
                        iRetorno = -1 * iRetorno;
                    }
                    else
                        if ((Letra != "L") && (Letra != "E"))
                    {
                        iRetorno = 0;
                    }
                    break;
            }

            return iRetorno;
        }

        /// <summary>
        /// Asks the database functions Grau2Float2 and Referencia_Proxima for the reference point
        /// nearest the two coordinate texts and returns its PtoRef text. It returns an empty string
        /// when there is no row or the read throws. Null inputs become empty text, and single
        /// quotes are doubled before the values go inside the quoted literals.
        /// </summary>
        private static string CalculaLocalizacao(string dLat, string dLon)
        {
            string iRetorno = "";
            string sqlCmd;
            OSS Q;

            //obtemenção das cordenadas mais próximas ao ponto do evento
            sqlCmd = "SELECT dbo.Referencia_Proxima(dbo.Grau2Float2('" + (dLat ?? "").Replace("'", "''") + "'), dbo.Grau2Float2('" + (dLon ?? "").Replace("'", "''") + "')) AS PtoRef";
            WSLog.saveLOG("CalculaLocalizacao sqlCmd= " + sqlCmd);
            Q = new OSS(sqlCmd, "dbZalnoNo");
            try
            {
                if (Q.dr.Read())
                {
                    iRetorno = Q.dr["PtoRef"].ToString();
                }
            }
            catch (Exception er)
            {
                WSLog.saveLOG("CalculaLocalizacao Erro = " + er.Message);
            }
            finally
            {
                Q.Dispose();
            }
            
            return iRetorno;
        }

        /// <summary>
        /// Builds the Cidade and UF tags. Only a valid fix, iValidade 0, converts the coordinates
        /// and asks PointCalculations.CidadeMaisProxima for the nearest city and its region.
        /// Otherwise, or when any step throws, both tags are still written with empty values.
        /// NormatizaTexto2 strips accents and markup characters from the names.
        /// </summary>
        private static string BuildTagCidadeRegiao(int iValidade, string sLat, string sLon) {
            String sString;
            String sCidade = "";
            String sUF = "";

            if (iValidade == 0) {
                //Se Tag de localização montada caso contrário deixa variavel Localizacao em branco.
                sString = "";

                try {
                    double dLat = UtilsRoot.CProcessaEvento.CoordPostToFloat(0, sLat);
                    double dLon = UtilsRoot.CProcessaEvento.CoordPostToFloat(1, sLon);

                    var point = new PointF(dLat, dLon, "", "");
                    var res = PointCalculations.CidadeMaisProxima(point);
                    
                    sCidade = res.Cidade;
                    sUF = res.Regiao;


                } catch (Exception ex) {
                    WSLog.GravaLog(1, "BuildTagCidadeRegiao ERROR - " + ex.Message);
                }

                 
            }

            sString = " <Cidade> " + NormatizaTexto2(sCidade) + " </Cidade> ";
            sString += " <UF> " + NormatizaTexto2(sUF) + " </UF> ";

            return sString;
}

        /// <summary>
        /// Builds the Localizacao tag from the post's own coordinates. For a valid fix it finds the
        /// nearest reference point and writes "Em name" when the distance is at most 0.03, in the
        /// unit later printed as km. Otherwise it writes the distance, direction and name. An
        /// invalid fix or any exception gives "Indefinida".
        /// </summary>
        private static string BuildTagLatLon(int iValidade, string sLat, string sLon) {
            String sNomeToken;
            String sString;
            String sLocalizacao = "";

            sNomeToken = "Localizacao";


            if (iValidade == 0) {
                //Se Tag de localização montada caso contrário deixa variavel Localizacao em branco.
                sString = "";

                try
                {
                    double dLat = UtilsRoot.CProcessaEvento.CoordPostToFloat(0, sLat);
                    double dLon = UtilsRoot.CProcessaEvento.CoordPostToFloat(1, sLon);

                    PointR cPonto = new PointR(dLat, dLon, "");

                    double Raio = 0;
                    // ReferenciaMaisProxima fills Raio through ref, but the next line replaces it
                    // with the distance from the fix to the point returned.
                    PointR cPtoRef = PointCalculations.ReferenciaMaisProxima(cPonto, ref Raio);
                    Raio = PointCalculations.distance(cPonto, cPtoRef);

                    if (Raio <= 0.03)
                    {
                        sLocalizacao = "Em " + cPtoRef.Nome;
                    }
                    else
                    {
                        // Example: a distance of 1.234 is written as "1.23 km a", then the
                        // direction text, "de" and the name. The "0.00" format uses the current
                        // culture, so the separator may be a comma.
                        sLocalizacao = Raio.ToString("0.00") + " km a " + PointCalculations.DeterminaDirecao(cPonto, cPtoRef) + " de " + cPtoRef.Nome;
                    }
                }                
                catch (Exception e)
                {
                    WSLog.GravaLog(1, "BuildTagLatLon ERROR - " + e.Message);

                    //if localizacao indefida
                    sLocalizacao = "Indefinida";
                }

            }
            else
            {
                //if localizacao indefida
                sLocalizacao = "Indefinida";
            }
            
            sString = " <" + sNomeToken + "> " + NormatizaTexto2(sLocalizacao) + " </" + sNomeToken + "> ";

            return sString;
        }        

        /// <summary>
        /// Looks up the data type code (TipoCompilador) and tag name (Identificador) of one
        /// module-port slot of a custom event. ModuloPorta is the combined number Modulo * 65536 +
        /// Porta, so module 2, port 5 is 131077. Returns 0 with an empty identifier when the text
        /// is not a whole number, no row matches, or the read throws.
        /// </summary>
        private static int obtemTipoCompilador(string ModuloPorta, ref string Modulo_PortaIdentificador)
        {
            int iReturn = 0;
            OSS Q;
            string sqlCmd;
            long iModuloPorta;
            // Cleared first because Processa_Evt_Personalizado reuses one variable for all ten
            // slots; without this, a slot with no match would keep the previous slot's name.
            Modulo_PortaIdentificador = "";

            if (!long.TryParse(ModuloPorta, out iModuloPorta))
            {
                return iReturn;
            }

            sqlCmd = "SELECT Modulo_Porta = MD.Modulo * 65536 + MD.Porta, MD.Descricao, TipoLogico, MD.TipoCompilador as TipoCompilador, SQL_Processo,Identificador "
                   + "FROM tDef_Modulo_Porta as MD, tDef_Variavel as V "
                   + "WHERE MD.Porta=V.Porta and MD.Modulo = V.Modulo and (MD.Modulo * 65536 + MD.Porta) = " + iModuloPorta.ToString();
            WSLog.saveLOG("obtemTipoCompilador sqlCmd = " + sqlCmd);
            Q = new OSS(sqlCmd, "dbZalnoNo");
            try
            {
                if (Q.dr.Read())
                {
                    iReturn = Int32.Parse(Q.dr["TipoCompilador"].ToString());
                    Modulo_PortaIdentificador = Q.dr["Identificador"].ToString();
                }

            }
            catch (Exception er)
            {
                WSLog.saveLOG("obtemTipoCompilador Erro = " + er.Message);
            }

            finally
            {
                Q.Dispose();
            }
            return iReturn;
        }

        /// <summary>
        /// Every ProcessaComplemento method below follows one pattern: it reads a fixed number of
        /// hex characters from the front of the ref string and removes them. Calls made in slot
        /// order therefore walk through a packed complement from left to right. Empty or
        /// white-space text gives "" and consumes nothing, and a parse error is logged and leaves
        /// the value 0. This one reads 8 characters through Hex2Int: "000003E8" gives "1000".
        /// </summary>
        private static string ProcessaComplemento_INTEIRO32(ref string vcomplementoevt)
        {
            string vcomplemento;
            int complemento = 0;

            if (vcomplementoevt.TrimEnd(new char[0]) == "")
            {
                return "";
            }
            try
            {
                // When fewer than 8 characters remain, Substring throws before Remove, so nothing
                // is consumed. If the hex parse itself fails, the 8 characters are already gone.
                vcomplemento = vcomplementoevt.Substring(0, 8);
                vcomplementoevt = vcomplementoevt.Remove(0, 8);
                complemento = Hex2Int(vcomplemento);
            }
            catch (Exception er)
            {
                WSLog.saveLOG("ProcessaComplemento_INTEIRO32 " + vcomplementoevt + "  Erro = " + er.Message);
            }

            return complemento.ToString();
        }

        /// <summary>
        /// Reads 8 hex digits as seconds since 1970-01-01 and returns the date and time in the
        /// current culture's format, with no time zone conversion. Example: "00015180" is 86400
        /// seconds, giving 1970-01-02 00:00:00. A failed read leaves 0 and gives 1970-01-01.
        /// </summary>
        private static string ProcessaComplementoDATA(ref string vcomplementoevt)
        {
            string vcomplemento;
            int complemento = 0;

            if (vcomplementoevt.TrimEnd(new char[0]) == "")
            {
                return "";
            }
            double totalHoras;
            DateTime dataCalculada;
            try
            {
                vcomplemento = vcomplementoevt.Substring(0, 8);
                vcomplementoevt = vcomplementoevt.Remove(0, 8);
                complemento = Hex2Int(vcomplemento);
            }
            catch (Exception er)
            {
                WSLog.saveLOG("ProcessaComplementoDATA " + vcomplementoevt + "  Erro = " + er.Message);
            }
            // Seconds become hours for AddHours; the division is done in double, so part hours are
            // kept.
            totalHoras = complemento / 3600.0;
            dataCalculada = new DateTime(1970, 1, 1).AddHours(totalHoras);
            return dataCalculada.ToString();
        }

        /// <summary>
        /// Reads like ProcessaComplementoDATA but returns only the hour, 0-23: "0000A8C0" is 43200
        /// seconds and gives "12".
        /// </summary>
        private static string ProcessaComplementoHORA(ref string vcomplementoevt)
        {
            string vcomplemento;
            int complemento = 0;

            if (vcomplementoevt.TrimEnd(new char[0]) == "")
            {
                return "";
            }
            double totalHoras;
            DateTime dataCalculada;
            try
            {
                vcomplemento = vcomplementoevt.Substring(0, 8);
                vcomplementoevt = vcomplementoevt.Remove(0, 8);
                complemento = Hex2Int(vcomplemento);
            }
            catch (Exception er)
            {
                WSLog.saveLOG("ProcessaComplementoHORA " + vcomplementoevt + "  Erro = " + er.Message);
            }
            totalHoras = complemento / 3600.0;
            dataCalculada = new DateTime(1970, 1, 1).AddHours(totalHoras);
            return dataCalculada.Hour.ToString();
        }

        /// <summary>
        /// Reads like ProcessaComplementoDATA and returns the full date and time text from 8 hex
        /// digits of seconds since 1970.
        /// </summary>
        private static string ProcessaComplementoDATAHORA(ref string vcomplementoevt)
        {
            string vcomplemento;
            int complemento = 0;

            if (vcomplementoevt.TrimEnd(new char[0]) == "")
            {
                return "";
            }
            double totalHoras;
            DateTime dataCalculada;
            try
            {
                vcomplemento = vcomplementoevt.Substring(0, 8);
                vcomplementoevt = vcomplementoevt.Remove(0, 8);
                complemento = Hex2Int(vcomplemento);
            }
            catch (Exception er)
            {
                WSLog.saveLOG("ProcessaComplementoDATAHORA " + vcomplementoevt + "  Erro = " + er.Message);
            }
            totalHoras = complemento / 3600.0;
            dataCalculada = new DateTime(1970, 1, 1).AddHours(totalHoras);
            return dataCalculada.ToString();
        }

        /// <summary>
        /// Reads 8 hex digits as a 32-bit integer and writes it in decimal; "000003E8" gives
        /// "1000".
        /// </summary>
        private static string ProcessaComplementoINTEIRO32(ref string vcomplementoevt)
        {
            string vcomplemento;
            long complemento = 0;
            long resultado = 0;


            if (vcomplementoevt.TrimEnd(new char[0]) == "")
            {
                return "";
            }
            try
            {
                vcomplemento = vcomplementoevt.Substring(0, 8);
                vcomplementoevt = vcomplementoevt.Remove(0, 8);
                complemento = Hex2Int(vcomplemento);
            }
            catch (Exception er)
            {
                WSLog.saveLOG("ProcessaComplementoINTEIRO32 " + vcomplementoevt + "  Erro = " + er.Message);
            }

            if (complemento > 0x80000000)
            {
                resultado = complemento - 4294967296;
            }
            else
            {
                resultado = complemento;
            }
            return resultado.ToString();
        }

        /// <summary>
        /// Reads 8 hex digits as an IEEE single through HexToSingle; "41200000" gives 10.
        /// </summary>
        private static string ProcessaComplementoREAL32(ref string vcomplementoevt)
        {
            string vcomplemento;
            float complemento = 0;

            if (vcomplementoevt.TrimEnd(new char[0]) == "")
            {
                return "";
            }
            try
            {
                vcomplemento = vcomplementoevt.Substring(0, 8);
                vcomplementoevt = vcomplementoevt.Remove(0, 8);
                complemento = HexToSingle(vcomplemento);
            }
            catch (Exception er)
            {
                WSLog.saveLOG("ProcessaComplementoREAL32 " + vcomplementoevt + "  Erro = " + er.Message);
            }

            return complemento.ToString();
        }

        /// <summary>
        /// Consumes 16 hex digits, twice the width of the other readers, and reads them as an IEEE
        /// double through HexToDouble.
        /// </summary>
        private static string ProcessaComplementoREAL64(ref string vcomplementoevt)
        {
            string vcomplemento;
            double complemento = 0;

            if (vcomplementoevt.TrimEnd(new char[0]) == "")
            {
                return "";
            }
            try
            {
                vcomplemento = vcomplementoevt.Substring(0, 16);
                vcomplementoevt = vcomplementoevt.Remove(0, 16);
                complemento = HexToDouble(vcomplemento);
            }
            catch (Exception er)
            {
                WSLog.saveLOG("ProcessaComplementoREAL64 " + vcomplementoevt + "  Erro = " + er.Message);
            }

            return complemento.ToString();
        }

        /// <summary>
        /// Unsigned 16-bit reading of 4 hex digits, 0 to 65535. Text that trims to exactly "0"
        /// returns "0" without consuming anything.
        /// </summary>
        private static string ProcessaComplemento_INTEIRO16(ref string vcomplementoevt)
        {
            string vcomplemento;
            int complemento = 0;

            if (vcomplementoevt.TrimEnd(new char[0]) == "")
            {
                return "";
            }
            if (vcomplementoevt.TrimEnd(new char[0]) == "0")
            {
                return "0";
            }
            try
            {
                vcomplemento = vcomplementoevt.Substring(0, 4);
                vcomplementoevt = vcomplementoevt.Remove(0, 4);
                complemento = Hex2Int(vcomplemento);
            }
            catch (Exception er)
            {
                WSLog.saveLOG("ProcessaComplemento_INTEIRO16 " + vcomplementoevt + "  Erro = " + er.Message);
            }

            return complemento.ToString();
        }

        /// <summary>
        /// Signed 16-bit reading of 4 hex digits: values above 0x8000 have 0x10000 subtracted, so
        /// "FFFE" (65534) becomes -2. A lone "0" returns "0" without consuming anything.
        /// </summary>
        private static string ProcessaComplementoINTEIRO16(ref string vcomplementoevt)
        {
            string vcomplemento;
            int complemento = 0;

            if (vcomplementoevt.TrimEnd(new char[0]) == "")
            {
                return "";
            }
            if (vcomplementoevt.TrimEnd(new char[0]) == "0")
            {
                return "0";
            }
            try
            {
                vcomplemento = vcomplementoevt.Substring(0, 4);
                vcomplementoevt = vcomplementoevt.Remove(0, 4);
                complemento = Hex2Int(vcomplemento);
            }
            catch (Exception er)
            {
                WSLog.saveLOG("ProcessaComplementoINTEIRO16 " + vcomplementoevt + "  Erro = " + er.Message);
            }
            if (complemento > 0x8000)
            {
                //int16 assinado
                complemento -= 0x10000;
            }
            return complemento.ToString();
        }

        /// <summary>
        /// Unsigned byte: 2 hex digits, 0 to 255.
        /// </summary>
        private static string ProcessaComplemento_BYTE(ref string vcomplementoevt)
        {
            string vcomplemento;
            int complemento = 0;

            if (vcomplementoevt.TrimEnd(new char[0]) == "")
            {
                return "";
            }
            try
            {
                vcomplemento = vcomplementoevt.Substring(0, 2);
                vcomplementoevt = vcomplementoevt.Remove(0, 2);
                complemento = Hex2Int(vcomplemento);
            }
            catch (Exception er)
            {
                WSLog.saveLOG("ProcessaComplemento_BYTE " + vcomplementoevt + "  Erro = " + er.Message);
            }

            return complemento.ToString();
        }

        /// <summary>
        /// Signed byte from 2 hex digits: values above 128 have 256 subtracted, so "F0" (240)
        /// becomes -16.
        /// </summary>
        private static string ProcessaComplementoBYTE(ref string vcomplementoevt)
        {
            string vcomplemento;
            int complemento = 0;

            if (vcomplementoevt.TrimEnd(new char[0]) == "")
            {
                return "";
            }
            try
            {
                vcomplemento = vcomplementoevt.Substring(0, 2);
                vcomplementoevt = vcomplementoevt.Remove(0, 2);
                complemento = Hex2Int(vcomplemento);
            }
            catch (Exception er)
            {
                WSLog.saveLOG("ProcessaComplementoBYTE " + vcomplementoevt + "  Erro = " + er.Message);
            }
            if (complemento > 128)
                //int8 assinado
                complemento -= 256;
            return complemento.ToString();
        }

        /// <summary>
        /// Consumes 2 hex digits and returns the character code as a decimal number, not the
        /// character itself; "41" gives "65".
        /// </summary>
        private static string ProcessaComplementoCARACTER(ref string vcomplementoevt)
        {
            string vcomplemento;
            int complemento = 0;

            if (vcomplementoevt.TrimEnd(new char[0]) == "")
            {
                return "";
            }
            try
            {
                vcomplemento = vcomplementoevt.Substring(0, 2);
                vcomplementoevt = vcomplementoevt.Remove(0, 2);
                complemento = Hex2Int(vcomplemento);
            }
            catch (Exception er)
            {
                WSLog.saveLOG("ProcessaComplementoCARACTER " + vcomplementoevt + "  Erro = " + er.Message);
            }

            return complemento.ToString();
        }

        /// <summary>
        /// Consumes 2 hex digits and returns them as a decimal number; no mapping to true or false
        /// happens here.
        /// </summary>
        private static string ProcessaComplementoLOGICO(ref string vcomplementoevt)
        {
            string vcomplemento;
            int complemento = 0;

            if (vcomplementoevt.TrimEnd(new char[0]) == "")
            {
                return "";
            }
            try
            {
                vcomplemento = vcomplementoevt.Substring(0, 2);
                vcomplementoevt = vcomplementoevt.Remove(0, 2);
                complemento = Hex2Int(vcomplemento);
            }
            catch (Exception er)
            {
                WSLog.saveLOG("ProcessaComplementoLOGICO " + vcomplementoevt + "  Erro = " + er.Message);
            }

            return complemento.ToString();
        }

        /// <summary>
        /// Decodes a custom event defined in tEventoPersonalizado for IdEvento and Sistema. It
        /// writes the row's Descricao and Tipo unescaped, then visits columns Modulo1_Porta1 to
        /// Modulo10_Porta10 in order. Each slot's type code picks a reader that consumes its bytes
        /// from ComplementoEvt, and the slot's Identificador becomes the tag name. Slots must
        /// therefore be defined in the order the values are packed. No row gives "", and any
        /// exception discards the whole result.
        /// </summary>
        private static string Processa_Evt_Personalizado(int IdEventoPersonalizado, int EventoSistema, string ComplementoEvt)
        {
            string iRetornoComplement = "";
            string sModule_Port = "";
            int l, iTipoVariavel;
            OSS Q;
            string sqlCmd;

            WSLog.saveLOG("TFPrincipal.Processa_Evt_Personalizado inicio");
            sqlCmd = "SELECT * FROM tEventoPersonalizado WHERE IdEvento = " + IdEventoPersonalizado.ToString() + " AND Sistema = " + EventoSistema.ToString();
            WSLog.saveLOG("Processa_Evt_Personalizado sqlCmd= " + sqlCmd);

            Q = new OSS(sqlCmd, "dbZalnoNo");
            try
            {
                WSLog.saveLOG("Processa_Evt_Personalizado ponto 0");
                if (Q.dr.Read())
                {
                    iRetornoComplement = " <DescEvtPersonalizado> " + Q.dr["Descricao"].ToString() + " </DescEvtPersonalizado>";
                    iRetornoComplement = iRetornoComplement + " <TipoEvtPersonalizado>   " + Q.dr["Tipo"].ToString() + " </TipoEvtPersonalizado> ";
                    iRetornoComplement += " <Complemento> ";
                    WSLog.saveLOG("Processa_Evt_Personalizado ponto 0 a");

                    String sComplementoVal;
                    WSLog.saveLOG("TFPrincipal.Processa_Evt_Personalizado ponto 1");

                    // Type codes: 1 signed byte, 2 unsigned byte, 3 signed 16-bit, 4 unsigned
                    // 16-bit, 5 and 6 32-bit integers, 7 character code, 8 single, 9 double, 10
                    // logical, 12 hour, 13 date, 14 date and time. Code 11 and unknown codes,
                    // including 0 for an unmatched slot, consume nothing and leave the value
                    // empty.
                    for (l = 1; l <= 10; l++)
                    {
                        sComplementoVal = "";
                        WSLog.saveLOG("TFPrincipal.Processa_Evt_Personalizado ponto 1 - Modulo" + l.ToString() + "_Porta" + l.ToString() + " ComplementoEvt=" + ComplementoEvt);
                        // ComplementoEvt is this method's own copy, so passing it by ref lets each
                        // reader advance through it without changing the caller's string.
                        iTipoVariavel = obtemTipoCompilador(Q.dr["Modulo" + l.ToString() + "_Porta" + l.ToString()].ToString(), ref sModule_Port);                      
                        switch (iTipoVariavel)
                        {
                            case (1):
                                WSLog.saveLOG("TFPrincipal.Processa_Evt_Personalizado ponto 2");
                                sComplementoVal = ProcessaComplementoBYTE(ref ComplementoEvt);
                                break;
                            case (2):
                                WSLog.saveLOG("TFPrincipal.Processa_Evt_Personalizado ponto 3");
                                sComplementoVal = ProcessaComplemento_BYTE(ref ComplementoEvt);
                                break;
                            case (3):
                                WSLog.saveLOG("TFPrincipal.Processa_Evt_Personalizado ponto 4");
                                sComplementoVal = ProcessaComplementoINTEIRO16(ref ComplementoEvt);
                                break;
                            case (4):
                                WSLog.saveLOG("TFPrincipal.Processa_Evt_Personalizado ponto 5");
                                sComplementoVal = ProcessaComplemento_INTEIRO16(ref ComplementoEvt);
                                break;
                            case (5):
                                WSLog.saveLOG("TFPrincipal.Processa_Evt_Personalizado ponto 6");
                                sComplementoVal = ProcessaComplementoINTEIRO32(ref ComplementoEvt);
                                break;
                            case (6):
                                WSLog.saveLOG("TFPrincipal.Processa_Evt_Personalizado ponto 7");
                                sComplementoVal = ProcessaComplemento_INTEIRO32(ref ComplementoEvt);
                                break;
                            case (7):
                                WSLog.saveLOG("TFPrincipal.Processa_Evt_Personalizado ponto 8");
                                sComplementoVal = ProcessaComplementoCARACTER(ref ComplementoEvt);
                                break;
                            case (8):
                                WSLog.saveLOG("TFPrincipal.Processa_Evt_Personalizado ponto 9");
                                sComplementoVal = ProcessaComplementoREAL32(ref ComplementoEvt);
                                break;
                            case (9):
                                WSLog.saveLOG("TFPrincipal.Processa_Evt_Personalizado ponto 10");
                                sComplementoVal = ProcessaComplementoREAL64(ref ComplementoEvt);
                                break;
                            case (10):
                                WSLog.saveLOG("TFPrincipal.Processa_Evt_Personalizado ponto 11");
                                sComplementoVal = ProcessaComplementoLOGICO(ref ComplementoEvt);
                                break;
                            case (11):
                                WSLog.saveLOG("TFPrincipal.Processa_Evt_Personalizado ponto 12");
                                break;
                            case (12):
                                WSLog.saveLOG("TFPrincipal.Processa_Evt_Personalizado ponto 13");
                                sComplementoVal = ProcessaComplementoHORA(ref ComplementoEvt);
                                break;
                            case (13):
                                WSLog.saveLOG("TFPrincipal.Processa_Evt_Personalizado ponto 14");
                                sComplementoVal = ProcessaComplementoDATA(ref ComplementoEvt);
                                break;
                            case (14):
                                WSLog.saveLOG("TFPrincipal.Processa_Evt_Personalizado ponto 15");
                                sComplementoVal = ProcessaComplementoDATAHORA(ref ComplementoEvt);
                                break;
                        }

                        WSLog.saveLOG("TFPrincipal.Processa_Evt_Personalizado ponto 16");
                        // A slot with no identifier writes nothing, even when its type code made a
                        // reader consume bytes.
                        if (sModule_Port != "")
                            iRetornoComplement = iRetornoComplement + "<" + sModule_Port + "> " + sComplementoVal + " </" + sModule_Port + ">";
                    }
                    iRetornoComplement += " </Complemento> ";                        
                }
            }
            catch (Exception er)
            {
                WSLog.saveLOG("Processa_Evt_MensagemPre Erro = " + er.Message);
                iRetornoComplement = "";
            }
            finally
            {
                Q.Dispose();
            }
            return iRetornoComplement;
        }

        /// <summary>
        /// Builds a LocalizacaoVelha tag from the location already stored for an earlier event row,
        /// found by terminal and tracker message sequence through CalculaLocalizacao, not from
        /// coordinates. A valid fix that finds nothing gives "Indefinida", as does any invalid fix.
        /// NrSeqMR receives the IdSequencia of the row used.
        /// </summary>
        private static string BuildTagLoc(int iValidade, int idSeqMsg, int idNS, ref Boolean Continua, int TempoLocalizacao, ref long NrSeqMR)
        {
            String sNomeToken;
            String sString;
            String sLocalizacao = "";
            
            sNomeToken = "LocalizacaoVelha";
            
            
            if (iValidade == 0)
            {
                //Se Tag de localização montada caso contrário deixa variavel Localizacao em branco.
                sString = "";

                //obtem a localização a partir do evento
                sLocalizacao = CalculaLocalizacao(idSeqMsg, idNS, ref Continua, TempoLocalizacao, ref NrSeqMR);
                if (sLocalizacao == "")
                {
                    //if localizacao indefida
                    sLocalizacao = "Indefinida";
                }

            }
            else
            {
                //if localizacao indefida
                sLocalizacao = "Indefinida";
            }
            
            sString = " <" + sNomeToken + "> " + NormatizaTexto2(sLocalizacao) + " </" + sNomeToken + "> ";

            return sString;
        }     

        /// <summary>
        /// Polls tTeleEvento for the newest row of this terminal and message sequence and returns
        /// its Localizacao. A row older than TempoLocalizacao minutes causes a 5-second sleep and
        /// another try; no row at all retries at once. iContador is compared before its increment
        /// for the values 0 to 5, so there are at most six attempts and the wait can reach about 30
        /// seconds.
        /// </summary>
        private static string CalculaLocalizacao(int idSeqMsg, int idNS, ref Boolean Continua, int TempoLocalizacao, ref long NrSeqMR)
        {
            string iRetorno = "";
            string iRetornoLocalizacao = "";
            string sqlCmd;
            OSS Q;
            int iContador = 0;

            // Reset first, so NrSeqMR stays 0 unless a fresh row is taken.
            NrSeqMR = 0;
            WSLog.saveLOG("CalculaLocalizacao Inicio Veiculo= " + idNS.ToString() + " IdSeqMsg= " + idSeqMsg.ToString());

            //em caso de algum problema sai fora depois de 5 tentativas
            while ((iRetorno == "") && (iContador++ <= 5))
            {
                //obtemenção das cordenadas mais próximas ao ponto do evento
                sqlCmd = string.Format("SELECT TOP 1 IdSequencia, DATEDIFF(MINUTE, DataHoraRec, getdate()) as tempo, Localizacao AS PtoRef " +
                    "FROM tTeleEvento (nolock) WHERE (IDTerminal={0}) AND (IdSeqMsg={1}) " +
                    " ORDER BY idsequencia DESC", idNS, idSeqMsg);
                Q = new OSS(sqlCmd, "dbZalnoNo");
                try
                {
                    if (Q.dr.Read())
                    {
                        WSLog.saveLOG("CalculaLocalizacao achou tempo=" + Q.dr["tempo"].ToString() + " localizacao=" + Q.dr["PtoRef"].ToString());
                        //se a localizacao for muito velha espera consumirem esta antiga
                        if (Int32.Parse(Q.dr["tempo"].ToString()) > TempoLocalizacao)
                        {
                            // With a negative TempoLocalizacao, every row with an age of 0 minutes
                            // or more ends up here.
                            WSLog.saveLOG("CalculaLocalizacao localizacao muito antiga - esperando consumidor");
                            System.Threading.Thread.Sleep(5 * 1000); //esperar 5 segundos                            
                        }
                        else
                        {
                            // A fresh row with an empty Localizacao leaves iRetorno empty, so the
                            // loop retries in that case as well.
                            iRetorno = Q.dr["PtoRef"].ToString();
                            NrSeqMR = Int64.Parse(Q.dr["IdSequencia"].ToString());
                        }
                    }
                }
                catch (Exception er)
                {
                    WSLog.saveLOG("CalculaLocalizacao Erro = " + er.Message);
                }
                finally
                {
                    Q.Dispose();
                }
            }
            return iRetorno;
        }

        /// <summary>
        /// Parses the whole post in one pass and returns the joined tags. It returns "" for a post
        /// that does not start with '#' or whose terminal is filtered out. Values are acted on in
        /// arrival order, so the event code (token 5 or 56), message code (57) and terminal (33)
        /// must come before the complement (0x3A) for its decoder to see them.
        /// </summary>
        private static string ProcessaEvento(string Post, ref Boolean Continua, int TempoLocalizacao, string NumSeq)
        {
            int l, iTamanhoPost;
            string sComplemento = "";
            string sComplementoEvtPersonalizado = "";
            int iIdTerminal; int iCodigoMsg;
            int idEventoPersonalizado, idEventoSistema;
            int iQuantidadeCarac;
            string siNumero;
            int iCodigoToken;
            string compValorToken = "";
            int TipoMsg, SequenciaSaida;
            string sTipoMsg;
            int ResultadoOperacao = 0, TipoMensagem = 0, IdMsgConfirmacao = 0;
            bool bCallProgressTela = false;
            bool bLocalizacao = false;
            int iValidade = 0;
            string sLatitude = "";
            string sLongitude = "";
            int Evento;
            string sTemp;
            int j, LenComplementoEvt;
            int alvo = 0;

            bLocalizacao = false;
            Evento = 0;
            iIdTerminal = 0;
            sComplemento = "";
            iCodigoMsg = 0;
            idEventoSistema = 0;
            idEventoPersonalizado = 0;
            bCallProgressTela = false;
            sComplementoEvtPersonalizado = "";
            // Continua is set to true on every call; nothing later in this method changes it.
            Continua = true;

            // Index of the last character, which is why the scans below compare with <=.
            iTamanhoPost = Post.Length - 1;
            sLatitude = "";
            sLongitude = "";
            iValidade = 0;
            l = 0;
            // Each field starts at a '#', and the loop stops at the first position that is not
            // one, including the end of the text.
            while ((l <= iTamanhoPost) && (Post[l] == '#'))
            {
                
                j = l + 1;
                while ((l <= iTamanhoPost) && (Post[l] != ',')) l++;
                // l now sits on the first ',' or past the end, so chars j to l-1 are the token id.
                // Example: "#21,0,3F#" gives id "21", 33 in decimal, and value "3F".
                LenComplementoEvt = l;

                iCodigoToken = UtilsRoot.CProcessaEvento.Hex2Int(Post.Substring(j, LenComplementoEvt - j));
                // Steps past the comma and skips the middle part up to the second comma; j then
                // marks where the value starts.
                l++;
                while ((l <= iTamanhoPost) && (Post[l] != ',')) l++;
                j = l + 1;
                while ((l <= iTamanhoPost) && (Post[l] != '#')) l++;
                LenComplementoEvt = l;

                compValorToken = Post.Substring(j, LenComplementoEvt - j);

                // Token 5 carries the event code in hex. Event 104 marks a custom event, whose
                // complement is kept for Processa_Evt_Personalizado after the loop.
                if (iCodigoToken == 5)
                {
                    Evento = UtilsRoot.CProcessaEvento.Hex2Int(compValorToken);
                    if (Evento == 104)
                        bCallProgressTela = true;
                }

                // Token 56 sets the event code from decimal text and replaces any code set earlier
                // by token 5; whichever of the two comes last wins.
                if (iCodigoToken == 56)
                    Evento = UtilsRoot.CProcessaEvento.StrToInt(compValorToken);

                // Token 33 is the terminal; each occurrence costs one query in
                // ObtemModeloRastreador.
                if (iCodigoToken == 33)
                {
                    iIdTerminal = UtilsRoot.CProcessaEvento.Hex2Int(compValorToken);

                    string ModeloRastreador = ObtemModeloRastreador(iIdTerminal);
                    // A tracker model text longer than two characters that starts with "54" stops
                    // all processing and returns "", which PackXMLTeleEvento and
                    // PackXMLTeleEventoCtrl turn into no output. A model of exactly "54" is not
                    // filtered.
                    if ((ModeloRastreador.Length > 2) && (ModeloRastreador.Substring(0, 2) == ((54).ToString())))
                        return "";

                }

                if (iCodigoToken == 57)
                    iCodigoMsg = UtilsRoot.CProcessaEvento.StrToInt(compValorToken);

                if (iCodigoToken == 235)
                    idEventoPersonalizado = UtilsRoot.CProcessaEvento.StrToInt(compValorToken);

                if (iCodigoToken == 240)
                    idEventoSistema = UtilsRoot.CProcessaEvento.StrToInt(compValorToken);

                // Token 1 must be decimal text; StrToInt throws otherwise, and the exception
                // leaves ProcessaEvento.
                if (iCodigoToken == 1)
                    sTemp = UtilsRoot.CProcessaEvento.StrToInt(compValorToken).ToString();

                // Once event 104 has been seen, the complement is stored whole and decoded after
                // the loop, when tokens 235 and 240 may also have arrived.
                if ((iCodigoToken == 0x3A) && (bCallProgressTela != false))
                {
                    sComplementoEvtPersonalizado = compValorToken;//# Complemento Evento Personalizado
                }
                else
                    if (iCodigoToken == 0x3A)
                    {
                        // Complement decoders chosen by event code. An event code with no case
                        // adds nothing for the complement, and the 0x3A field never reaches
                        // BuildTag.
                        switch (Evento)
                        {

                            case 0x04://#Posicao#
                            case 0x05://#Posicao#
                            case 0x0D://#Posicao#
                            case 0x0E://#Posicao#
                            case 0x18://#Posicao#
                            case 0x19://#Posicao#
                                // For position events the complement is a hex reference number,
                                // written in decimal.
                                sComplemento += "<Referencia>" + UtilsRoot.CProcessaEvento.Hex2Long(compValorToken).ToString() + "</Referencia>";
                                break;
                            case 0x16://#Entrou em Area#
                            case 0x17://#Saiu de Area#
                                sComplemento +=
                                  UtilsRoot.CProcessaEvento.Processa_Evt_Area(compValorToken);
                                break;
                            case 0x35:
                                sComplemento += UtilsRoot.CProcessaEvento.Processa_Evt_Temperatura(compValorToken);
                                break;
                            case 0x39:
                            case 0x71:
                            case 0x72:
                            case 0x84:
                            case 0x85:
                            case 0x86:
                            case 0x87:
                            case 0x8A:
                                // The solar status is decoded only when token 57 has already given
                                // a message code above 0.
                                if (iCodigoMsg > 0)
                                    sComplemento += UtilsRoot.CProcessaEvento.Processa_Evt_StsSolar(Evento, compValorToken);
                                break;
                            case 0x78:
                            case 0x79:
                            case 0x7A:
                            case 0x7B:
                                try
                                {
                                    // The first 8 hex digits are the target order number; a short
                                    // or bad value is logged and target 0 is looked up.
                                    alvo = UtilsRoot.CProcessaEvento.Hex2Int(compValorToken.Substring(0, 8));
                                }
                                catch (Exception er)
                                {
                                    alvo = 0;
                                    WSLog.saveLOG("Erro  " + er.Message + " ao processar o complemento do teleevento logístico " + Evento.ToString() + ". ComplementoEvt = " + compValorToken + "; IdTerminal = " + iIdTerminal.ToString());
                                }
                                sComplemento += UtilsRoot.CProcessaEvento.Obtem_Nome_Alvo(alvo, iIdTerminal);
                                break;
                            case 0x7C:
                            case 0x7D:
                                try
                                {
                                    // Chars 2-7 hold the target number and chars 0-1 the operation
                                    // result. They are read separately, so a failure in one still
                                    // leaves the other.
                                    alvo = UtilsRoot.CProcessaEvento.Hex2Int(compValorToken.Substring(2, 6));
                                }
                                catch (Exception er)
                                {
                                    alvo = 0;
                                    WSLog.saveLOG("Erro  " + er.Message + " ao obter IdAlvo do complemento do teleevento logístico nr.  " + Evento.ToString() + ". ComplementoEvt = " + compValorToken + "; IdTerminal = " + iIdTerminal.ToString());
                                }
                                try
                                {
                                    ResultadoOperacao = UtilsRoot.CProcessaEvento.Hex2Int(compValorToken.Substring(0, 2));
                                }
                                catch (Exception er)
                                {
                                    ResultadoOperacao = 0;
                                    WSLog.saveLOG("Erro  " + er.Message + " ao obter Resultado_Operacao do complemento do teleevento logístico nr. " + Evento.ToString() + ". ComplementoEvt = " + compValorToken + "; IdTerminal = " + iIdTerminal.ToString());
                                }
                                sComplemento += UtilsRoot.CProcessaEvento.Obtem_Nome_Alvo(alvo, iIdTerminal);
                                sComplemento += " <Resultado_Operacao> " + ResultadoOperacao.ToString() + " </Resultado_Operacao>";
                                break;
                            // Event 236 is a single humidity complement; event 237 is the
                            // 32-character combined temperature and humidity complement.
                            case 236:
                                sComplemento += UtilsRoot.CProcessaEvento.Processa_Evt_Umidade(compValorToken);
                                break;
                            case 237:
                                sComplemento += UtilsRoot.CProcessaEvento.Processa_Evt_TemperaturaUmidade(compValorToken);
                                break;

                            case 193: //#Alarmes e eventos Hyundai
                            case 194: //#Alarmes IDs de falhas do motor ativas Hyundai
                            case 195: //#Falhas da máquina (MID = 128)
                            case 196: //#Informações periódicas Hyundai
                                try
                                {
                                    WSLog.saveLOG("TFPrincipal.Post2XML Recebido TeleEvento Logistico[0x95] Evento Telemetria Hyundai [CODIGO=" + Evento.ToString() + "] para IdTerminal [" + iIdTerminal.ToString() + "] TipoMensagem[" + TipoMensagem.ToString()
                                    + "] IdMsgConfirmacao[" + IdMsgConfirmacao.ToString() + "]");
                                    // Errors from a short complement are caught here and logged,
                                    // so the remaining fields still produce tags.
                                    sComplemento += UtilsRoot.CProcessaEvento.TrataEvtHyundai(Evento, compValorToken);

                                }
                                catch (Exception er)
                                {
                                    WSLog.saveLOG("Erro  " + er.Message + " Erro ao processar o complemento do teleevento logístico Evento Telemetria Hyundai para IdTerminal= " + iIdTerminal.ToString());
                                }
                                break;

                            case 149:
                            case 148:
                                try
                                {
                                    // The status byte is at chars 6-7 of an 8-character complement
                                    // and at chars 14-15 otherwise. Its top bit becomes TipoMsg,
                                    // written inverted (0 as "1", 1 as "0"), and its low 7 bits
                                    // are the arrival sequence. Example: "000012A5" gives byte
                                    // 0xA5, a TipoMsg tag of "0" and SequenciaChegada 37.
                                    TipoMsg = (int)(((UtilsRoot.CProcessaEvento.Hex2Int(compValorToken.Substring(((compValorToken.TrimEnd(new char[0]).Length == 8 ? 6 : 14)), 2))) & 0x80) >> 7);
                                    iQuantidadeCarac = (int)(UtilsRoot.CProcessaEvento.Hex2Int(compValorToken.Substring(((compValorToken.TrimEnd(new char[0]).Length == 8 ? 6 : 14)), 2))) & 0x7f;

                                    if (TipoMsg == 0)// #RepostaTelecomando Pendete
                                        sTipoMsg = " <TipoMsg> " + "1" + " </TipoMsg>";
                                    else if (TipoMsg == 1)
                                        sTipoMsg = " <TipoMsg> " + "0" + " </TipoMsg>";
                                    else
                                        sTipoMsg = " <TipoMsg> " + "-1" + " </TipoMsg>";

                                    sComplemento += sTipoMsg;
                                    sComplemento += " <SequenciaChegada> " + iQuantidadeCarac.ToString() + " </SequenciaChegada>";
                                    // Event 149 also writes the output sequence from the byte just
                                    // before, at chars 4-5 or 12-13; for "000012A5" that is 0x12 =
                                    // 18.
                                    if (Evento == 149)
                                    {
                                        siNumero = UtilsRoot.CProcessaEvento.Hex2Int(compValorToken.Substring(((compValorToken.TrimEnd(new char[0]).Length == 8 ? 4 : 12)), 2)).ToString();
                                        SequenciaSaida = UtilsRoot.CProcessaEvento.StrToInt(siNumero);
                                        sComplemento += " <SequenciaSaida> " + SequenciaSaida.ToString() + " </SequenciaSaida>";
                                    }
                                }
                                catch (Exception er)
                                {
                                    WSLog.saveLOG("Erro  " + er.Message + " Erro ao processar o complemento do teleevento logístico " + Evento.ToString() + ". ComplementoEvt = " + compValorToken + "; IdTerminal = " + iIdTerminal.ToString());
                                }
                                break;
                            case 169: //#Recepção 100% OK

                                try
                                {
                                    // The last byte of the complement is the message type and the
                                    // byte before it the confirmed message id. Example: a
                                    // complement ending in "0A03" gives TipoMensagem 3 and
                                    // IdMsgConfirmacao 10. These locals are also printed in the
                                    // Hyundai and MTO log lines, where they stay 0 unless an
                                    // earlier complement in the same post set them.
                                    TipoMensagem = UtilsRoot.CProcessaEvento.Hex2Int(compValorToken.Substring(compValorToken.Length - 2).Substring(0, 2));
                                    IdMsgConfirmacao = UtilsRoot.CProcessaEvento.Hex2Int(compValorToken.Substring(compValorToken.Length - 4).Substring(0, 2));
                                    sComplemento += " <TipoMensagem> " + TipoMensagem.ToString() + " </TipoMensagem>";
                                    sComplemento += " <IdMsgConfirmacao> " + IdMsgConfirmacao.ToString() + " </IdMsgConfirmacao>";
                                    WSLog.saveLOG("TFPrincipal.Post2XML Recebido TeleEvento Logistico[0x95] Evento[RECEPCAO_OK=169] para IdTerminal [" + iIdTerminal.ToString() + "] TipoMensagem[" + TipoMensagem.ToString()
                                    + "] IdMsgConfirmacao[" + IdMsgConfirmacao.ToString() + "]");


                                }
                                catch (Exception er)
                                {
                                    WSLog.saveLOG("Erro  " + er.Message + " Erro ao processar o complemento do teleevento logístico Evento[RECEPCAO_OK=169] para IdTerminal = " + iIdTerminal.ToString());
                                }
                                break;
                            case 178: //#Timeout durante a recepção da mensagem

                                try
                                {
                                    TipoMensagem = UtilsRoot.CProcessaEvento.Hex2Int(compValorToken.Substring(compValorToken.Length - 2).Substring(0, 2));
                                    IdMsgConfirmacao = UtilsRoot.CProcessaEvento.Hex2Int(compValorToken.Substring(compValorToken.Length - 4).Substring(0, 2));
                                    sComplemento += " <TipoMensagem> " + TipoMensagem.ToString() + " </TipoMensagem>";
                                    sComplemento += " <IdMsgConfirmacao> " + IdMsgConfirmacao.ToString() + " </IdMsgConfirmacao>";
                                    WSLog.saveLOG("TFPrincipal.Post2XML Recebido TeleEvento Logistico[0x95] Evento[RECEPCAO_OK=178] para IdTerminal [" + iIdTerminal.ToString() + "] TipoMensagem[" + TipoMensagem.ToString() + "] IdMsgConfirmacao[" + IdMsgConfirmacao.ToString() + "]");
                                }
                                catch (Exception er)
                                {
                                    WSLog.saveLOG("Erro  " + er.Message + " Erro ao processar o complemento do teleevento logístico Evento[TIMEOUT_RECEPCAO=178] para IdTerminal= " + iIdTerminal.ToString());
                                }
                                break;

                            // Event 179 reads the same two trailing bytes as events 169 and 178.
                            case 179:
                                try
                                {
                                    TipoMensagem = UtilsRoot.CProcessaEvento.Hex2Int(compValorToken.Substring(compValorToken.Length - 2).Substring(0, 2));
                                    IdMsgConfirmacao = UtilsRoot.CProcessaEvento.Hex2Int(compValorToken.Substring(compValorToken.Length - 4).Substring(0, 2));
                                    sComplemento += " <TipoMensagem> " + TipoMensagem.ToString() + " </TipoMensagem>";
                                    sComplemento += " <IdMsgConfirmacao> " + IdMsgConfirmacao.ToString() + " </IdMsgConfirmacao>";
                                    WSLog.saveLOG("TFPrincipal.Post2XML Recebido TeleEvento Logistico[0x95] Evento[FALHA_PROCESSAMENTO=179] para IdTerminal [" + iIdTerminal.ToString() + "] TipoMensagem[" + TipoMensagem.ToString() + "] IdMsgConfirmacao[" + IdMsgConfirmacao.ToString() + "]");
                                }
                                catch (Exception er)
                                {
                                    WSLog.saveLOG("Erro  " + er.Message + " Erro ao processar o complemento do teleevento logístico Evento[FALHA_PROCESSAMENTO=179] para IdTerminal= " + iIdTerminal.ToString());
                                }
                                break;
                            case 184: //#Telemetria MTO Killer
                                try
                                {
                                    WSLog.saveLOG("TFPrincipal.Post2XML Recebido TeleEvento Logistico[0x95] Evento Telemetria MTO Killer [CODIGO=" + Evento.ToString() + "] para IdTerminal [" + iIdTerminal.ToString() + "] TipoMensagem[" + TipoMensagem.ToString()
                                    + "] IdMsgConfirmacao[" + IdMsgConfirmacao.ToString() + "]");
                                    sComplemento += UtilsRoot.CProcessaEvento.TrataTelemetriaMTO(compValorToken);
                                }
                                catch (Exception er)
                                {
                                    WSLog.saveLOG("Erro  " + er.Message + " Erro ao processar o complemento do teleevento logístico Evento Telemetria Hyundai [CODIGO=" + Evento.ToString() + "] IdTerminal= " +
                                       iIdTerminal.ToString());
                                }
                                break;
                        }
                    }
                    else
                    {
                        // Token 0xD5 adds the rebuilt predefined message. Like every field other
                        // than the complement, it then also reaches BuildTag below with its raw
                        // number.
                        if (iCodigoToken == 0xD5)
                            sComplemento +=
                              UtilsRoot.CProcessaEvento.Processa_Evt_MensagemPre(UtilsRoot.CProcessaEvento.StrToInt(compValorToken));
                        // Only a value of exactly 1 for token 4 turns on the location tags added
                        // after the loop.
                        if ((iCodigoToken == 0x04) && (UtilsRoot.CProcessaEvento.StrToInt(compValorToken) == 1))
                        {
                            bLocalizacao = true;
                        }

                        // Latitude, longitude and validity are kept for BuildTagLatLon and
                        // BuildTagCidadeRegiao; they also become ordinary tags through BuildTag.
                        if (iCodigoToken == 0x2E)//#Latitude
                        {
                            sLatitude = compValorToken;
                        }
                        else if (iCodigoToken == 0x2F)//#Longitude
                        {
                            sLongitude = compValorToken;
                        }
                        else if (iCodigoToken == 0x30)//#Validade
                        {
                            // Validity 0 means a usable fix for the location builders; any other
                            // number makes them write "Indefinida" or empty city tags.
                            iValidade = UtilsRoot.CProcessaEvento.StrToInt(compValorToken);
                        }

                        if (iCodigoToken == 0x26)//#StatusEnvio
                        {
                            WSLog.saveLOG("IdToken == 38 ValToken=" + compValorToken);
                            // Char 1 is turned back into '#'. The value cannot contain '#' as
                            // sent, because the loop ends each value at the next '#'.
                            compValorToken = compValorToken.Replace(Convert.ToChar(1).ToString(), "#");

                            WSLog.saveLOG("IdToken == 38 ValToken=" + compValorToken);
                            // '&' is escaped before '<', so the ampersand of the "&lt;" added next
                            // is not escaped a second time.
                            compValorToken = compValorToken.Replace("&", "&amp;");
                            
                            WSLog.saveLOG("IdToken == 38 ValToken=" + compValorToken);
                            compValorToken = compValorToken.Replace("<", "&lt;");
                            
                            WSLog.saveLOG("IdToken == 38 ValToken=" + compValorToken);
                            compValorToken = compValorToken.Replace("^", " ");
                            
                            WSLog.saveLOG("IdToken == 38 ValToken=" + compValorToken);
                            compValorToken = compValorToken.Replace(Convert.ToChar(182).ToString(), "^");
                            
                            WSLog.saveLOG("IdToken == 38 ValToken=" + compValorToken);
                        }

                        if ((Evento == 129) && (iCodigoToken == 223))
                        {
                            //Evento de envio de telecomando ignora token que indica tamanho do comando
                            WSLog.saveLOG("(Evento == 129) && (IdToken == 223)");
                            // The tag is still written, with a single space as its value.
                            compValorToken = " ";
                        }

                        // Every field other than the complement ends here, including the event,
                        // terminal and coordinate tokens already used above.
                        sComplemento += BuildTag(iCodigoToken, compValorToken);
                    }
            } //#While

            // Custom event decoding runs after the loop, so it sees tokens 235 and 240 wherever
            // they appeared. With no 0x3A field, the complement passed is empty.
            if (bCallProgressTela)
            {
                sComplemento += UtilsRoot.CProcessaEvento.Processa_Evt_Personalizado(idEventoPersonalizado, idEventoSistema, sComplementoEvtPersonalizado);
            }
            string sTemp1 = "";
            // Both location builders use the last latitude, longitude and validity seen in the
            // post; if no validity arrived, it stays 0.
            if (bLocalizacao && (VerificaLocalizacao == "S"))
            {                
                sTemp1 = BuildTagLatLon(iValidade, sLatitude, sLongitude);
                sComplemento += sTemp1;
            }                

            if (bLocalizacao && (ObtemCidadeRegiao == "S"))
            {
                sComplemento += BuildTagCidadeRegiao(iValidade, sLatitude, sLongitude);

            }

            return sComplemento;
            
        }

        /// <summary>
        /// Packs one post as " &lt;TeleEvento&gt;
        /// &lt;NumeroSequencia&gt;NumSeq&lt;/NumeroSequencia&gt; tags &lt;/TeleEvento&gt;". When
        /// ProcessaEvento returns nothing, from having no tags or from a filtered tracker model,
        /// the whole result is an empty string. Parsing exceptions are not caught here.
        /// </summary>
        public static string PackXMLTeleEvento(string Evento, string NumSeq, ref Boolean Continua, int TempoLocalizacao)
        {
            string sComp;

            WSLog.saveLOG("PackXMLTeleEvento NumSeq=" + NumSeq.ToString() + "Evento=" + Evento);

            sComp = " <TeleEvento> ";
            sComp = sComp + "<NumeroSequencia>" + NumSeq + "</NumeroSequencia>";
            string sTemp = ProcessaEvento(Evento, ref Continua, TempoLocalizacao, NumSeq);
            sComp = sComp + sTemp;
            sComp += " </TeleEvento>";
            if (sTemp == "")
            {
                return "";
            }
            return sComp;
        }

        //separador = #
        private static string GetToken(string Post, string IdToken)
        {
            // Finds the first field whose id text equals IdToken and returns its value, or "" when
            // there is none. The match is textual, so ids must be written in hex exactly as in the
            // post: "21" finds "#21," but not "#021,". Unlike ProcessaEvento, the value stops at a
            // ',' as well as at '#'. Example: for "#27,0,15#28,0,2", IdToken "27" returns "15".
            int iPos;
            string sTemp;
            string sRetorno="";

            iPos = Post.IndexOf('#' + IdToken + ',');

            if (iPos < 0)
                return sRetorno;

            // Skips the '#' and reads the id, then the ',' and the middle part, then the second
            // ',', which leaves iPos at the value.
            iPos++;
            sTemp = "";
            while ((Post[iPos] != ',') && (Post[iPos] != '#'))
            {
                sTemp += Post[iPos];
                iPos++;
            }

            IdToken = sTemp;
            iPos++;

            while ((Post[iPos] != ',') && (Post[iPos] != '#'))
                iPos++;

            iPos++;
            sTemp = "";
            // Only this last scan checks the length, so a value at the very end of the post is
            // read up to the end.
            while ((iPos < Post.Length) && ((Post[iPos] != ',') && (Post[iPos] != '#')))
            {
                sTemp += Post[iPos];
                iPos++;
            }
            sRetorno = sTemp;
            if (sTemp == "")
                return sRetorno;

            return sRetorno;

        }

        /// <summary>
        /// Handles a command delivery status post. Tokens 27, 28, A4, B0, B1 and E3 give the
        /// tracker sequence, status, execution result, IP, port and operator. The numbers are
        /// parsed as decimal, so a non-decimal value throws out of this method. When
        /// ObtemCmdViaStatus finds a command for that sequence, its pending rows are updated. A
        /// command with no linked operation also has the post packed as a TeleEvento.
        /// </summary>
        private static string Processa_StatusEnvio_Telecomando(string strpost)
        {
            int iIdTerminal, iIdSequenciaRastreador, iIdStatus, iIdSequencia;
            int iCallProgress, iIdTransOperacao;
            string sTerminalId;
            int iPorta, iOperadora, iResultadoOperacao;
            string sIP;
            string sTemp;
            string sRetorno = "";
            bool b;

            b = true;
            iIdTerminal = 0;
            iIdSequenciaRastreador = 0;
            iIdSequencia = 0;
            iIdStatus = 0;
            iPorta = 0;
            iOperadora = 0xFF;
            sTerminalId = "";

            iCallProgress = 0;
            iResultadoOperacao = 0xFF;
            iIdTransOperacao = 0;
            sIP = "0.0.0.0";

            //Sequencia Rastreador
            sTemp = GetToken(strpost, "27");
            if (sTemp != "")
            {
                iIdSequenciaRastreador = Int32.Parse(sTemp);
            }

            //StatusEnvio assincrono #Telecomando
            sTemp = GetToken(strpost, "28");
            if (sTemp != "")
            {
                iIdStatus = Int32.Parse(sTemp);
            }

            //Resultado Execucao Comando
            sTemp = GetToken(strpost, "A4");
            if (sTemp != "")
            {
                iResultadoOperacao = Int32.Parse(sTemp);
            }

            //IP Rastreador
            sTemp = GetToken(strpost, "B0");
            if (sTemp != "")
            {
                // A value made only of white space counts as missing and keeps the default IP.
                if (sTemp.TrimEnd(new char[0]) == "")
                {
                    sIP = "0.0.0.0";
                }
                else
                {
                    sIP = sTemp;
                }
            }

            //Porta Rastreador
            sTemp = GetToken(strpost, "B1");
            if (sTemp != "")
            {
                iPorta = Int32.Parse(sTemp);
            }

            //Token rede - Operadora
            sTemp = GetToken(strpost, "E3");
            if (sTemp != "")
            {
                if (sTemp.TrimEnd(new char[0]) == "")
                {
                    iOperadora = 0xFF;
                }
                else
                {
                    iOperadora = Int32.Parse(sTemp);
                }
            }

            // The tracker sequence goes in as IdStatus, which ObtemCmdViaStatus uses as the
            // IdSeqMsg to search; the other ref arguments are filled from the row found.
            if (ObtemCmdViaStatus(ref iIdTerminal, ref iIdSequencia, ref iCallProgress, ref sTerminalId, ref iIdTransOperacao, ref iIdSequenciaRastreador))
            {
                //update ttelecomando set StatusEnvio  = 0/1/2, DataHoraRec objeto que salvou o comando em ttelecomando
                string Q;
                // Updates every row with this IdSeqMsg whose StatusEnvio is 16 or 200.
                // CallProgress receives the execution result from token A4, and the IP text has
                // its quotes doubled.
                Q = "update tTelecomando set StatusEnvio  = " + iIdStatus.ToString() + ", ";
                Q += "                        DataHoraRec  = GETDATE(), ";
                Q += "                        IP = '" + sIP.Replace("'", "''") + "', ";
                Q += "                        Port = " + iPorta.ToString() + ", ";
                Q += "                        Operadora = " + iOperadora.ToString() + ", ";
                Q += "                        CallProgress = " + iResultadoOperacao.ToString() + " ";
                Q += "where IdSeqMsg = " + iIdSequenciaRastreador.ToString() + " and (StatusEnvio = 16 or StatusEnvio = 200)";
                OSS.ExecClose(Q, "dbZalnoNo");


                // -1 comes from the IsNull default in ObtemCmdViaStatus and means no
                // tTransItensOperacao row was joined. Only then is the post also turned into a
                // TeleEvento, with TempoLocalizacao -1 and NumSeq "0".
                if (iIdTransOperacao == -1)
                {
                    sRetorno = " <TeleEvento> ";
                    sRetorno += ProcessaEvento(strpost, ref b, -1, "0");
                    sRetorno += " </TeleEvento>";
                }
            }
            return sRetorno;
        }

        /// <summary>
        /// Looks up the newest tTeleComando row whose IdSeqMsg equals IdStatus and fills the other
        /// ref arguments from it. TerminalID is "0" when no vehicle row joins, and IdTransOperacao
        /// is -1 when no operation row joins. Returns true only after every field has parsed. If a
        /// parse fails part way, the fields already set keep their new values and false is
        /// returned.
        /// </summary>
        private static Boolean ObtemCmdViaStatus(ref int IdTerminal, ref int IdSequencia, ref int CodMsg, ref string TerminalID, ref int IdTransOperacao, ref int IdStatus)
        {
            bool iRetorno = false;
            string Q;
            
           Q = ""; 
           Q += "select TOP 1 TC.IdSequencia, TC.IdTerminal, TC.CodMsg, TerminalID = isnull(VD.TerminalID,0),";
           Q += "       IdTransOperacao = IsNull(TIO.IdTransOperacao, -1)";
           Q += " from tTeleComando TC left join tTransItensOperacao TIO on TC.IdSequencia = TIO.IdSequencia";
           Q += " left join tVeicDPlus VD on TC.IdTerminal = VD.IdTerminal";
           Q += " where TC.IdSeqMsg = " + IdStatus.ToString() + " ";
           Q += " order by TC.IdSequencia DESC";

            OSS Q1 = new OSS(Q, "dbZalnoNo");
            try
            {
                if (Q1.dr.Read())
                {
                    IdTerminal = Int32.Parse(Q1.dr["IdTerminal"].ToString());
                    IdSequencia = Int32.Parse(Q1.dr["IdSequencia"].ToString());
                    CodMsg = Int32.Parse(Q1.dr["CodMsg"].ToString());
                    TerminalID = Q1.dr["TerminalID"].ToString();                    
                    IdTransOperacao= Int32.Parse(Q1.dr["IdTransOperacao"].ToString());
                    iRetorno = true;

                }
            }
            catch (Exception er)
            {
                WSLog.saveLOG("ObtemCmdViaStatus Erro = " + er.Message);
            }
            finally
            {
                Q1.Dispose();
            }

            return iRetorno;
        }

        /// <summary>
        /// Handles a call progress post. On rows whose IdSeqMsg comes from token 27 and whose
        /// StatusEnvio is still 16, token A4 becomes CallProgress and Tentativas grows by one,
        /// counting null as 0. A missing token leaves its value at 0, and a non-decimal one throws.
        /// </summary>
        public static void Processa_CallProgress_Telecomando(string strPost)
        {
            int iIdSequenciaRastreador = 0;
            int iCallprogress = 0;
            string sComando;
            string sTemp;

            //Sequencia Rastreador
            sTemp = GetToken(strPost, "27");
            if (sTemp != "")
                iIdSequenciaRastreador = Int32.Parse(sTemp);

            //Resultado Execucao Comando
            sTemp = GetToken(strPost, "A4");
            if (sTemp != "")
                iCallprogress = Int32.Parse(sTemp);

            sComando = "update tTelecomando set CallProgress = " + iCallprogress.ToString() + ", Tentativas = isnull(Tentativas, 0) + 1 where IdSeqMsg = " + iIdSequenciaRastreador.ToString() + " and StatusEnvio = 16";
            OSS.ExecClose(sComando, "dbZalnoNo");

        }

        /// <summary>
        /// Returns the rastreador column of tveiculo for the terminal, or "" when no row is found
        /// or the read throws. ProcessaEvento and ProcessaEventoCtrl compare its first two
        /// characters with "54".
        /// </summary>
        public static string ObtemModeloRastreador(int IdTerminal)
        {
            string sModelo = "";
            string sqlCmd = "";
            OSS Q = null;
            try
            {
                sqlCmd = "SELECT rastreador FROM tveiculo (nolock) WHERE (idterminal = " + IdTerminal.ToString() + ")";
                Q = new OSS(sqlCmd, "dbZalnoNo");
                if (Q.dr.Read())
                {
                    sModelo = Q.dr["Rastreador"].ToString();
                }
            }
            catch (Exception er)
            {
                WSLog.saveLOG(string.Format("ObtemModeloRastreador Query=[{0}] Exception=[{1}] ", sqlCmd, er.Message));
            }
            finally
            {
                Q.Dispose();
            }

            return sModelo;
        }
        
        /// <summary>
        /// Control entry point for one post. It reads the event code (token 5) and the terminal
        /// (token "21", the same id as token 33 in ProcessaEvento) with GetToken, and drops posts
        /// from "54" tracker models. It then runs the command status update for event 129 or the
        /// call progress update for event 140, and finally parses the post with ProcessaEvento. The
        /// database updates run first, so they take effect even when parsing later throws.
        /// </summary>
        public static string ProcessaEventoCtrl(String strPost, ref Boolean Continua, int TempoLocalizacao, string NumSeq)
        {
            string stemp;
            int iCodToken;
            int iTerminalId;
            string sComplemento;

            iCodToken = 0;
            stemp = GetToken(strPost, "5");
            if (stemp != "")
                iCodToken = UtilsRoot.CProcessaEvento.Hex2Int(stemp);

            iTerminalId = 0;

            stemp = GetToken(strPost, "21");
            if (stemp!= "")
            {
                iTerminalId = UtilsRoot.CProcessaEvento.Hex2Int(stemp);
                string ModeloRastreador = ObtemModeloRastreador(iTerminalId);
                if ((ModeloRastreador.Length > 2) && (ModeloRastreador.Substring(0,2) == ((54).ToString())))
                    return "";
            }

            sComplemento = "";

            //Token Evento 129
            if (iCodToken == 129) {
                Processa_StatusEnvio_Telecomando(strPost);
                //set posição into the past so don't log it
                TempoLocalizacao = -1;
            }

            if (iCodToken == 140) {
                Processa_CallProgress_Telecomando(strPost);
                //set posição into the past so don't log it
                TempoLocalizacao = -1;
            }
            // For events 129 and 140, TempoLocalizacao reaches ProcessaEvento as -1 whatever the
            // caller passed.
            sComplemento += ProcessaEvento(strPost, ref Continua, TempoLocalizacao, NumSeq);
            return sComplemento;

        }

        /// <summary>
        /// Packs one control post as a TeleEvento with NumeroSequenciaCtrl. Posts starting with
        /// "02" are counted in qtdEventosErro and skipped, and an exception while parsing also adds
        /// one and gives "". qtdEventosErro is only incremented, never reset, so it accumulates
        /// across calls that share the same variable. An empty result from ProcessaEventoCtrl also
        /// gives "", not an empty envelope.
        /// </summary>
        public static string PackXMLTeleEventoCtrl(string Evento, string NumSeq, ref Boolean Continua, int TempoLocalizacao, ref int qtdEventosErro)
        {
            string Retorno = "";
            
            WSLog.saveLOG("PackXMLTeleEventoCtrl NumSeq=" + NumSeq.ToString() + "Evento=" + Evento);
            
            string sComp = "";

            // Substring(0, 2) runs outside the try, so a post shorter than two characters throws
            // to the caller.
            if (Evento.Substring(0, 2) == "02")
            {
                //evento binario
                WSLog.saveLOG("PackXMLTeleEventoCtrl Erro=Evento binario NumSeq=" + NumSeq.ToString() + "Evento=" + Evento);

                qtdEventosErro++;
                return sComp;
            }
            else
            {
                try
                {

                    sComp = " <TeleEvento> ";
                    sComp = sComp + "<NumeroSequenciaCtrl>" + NumSeq + "</NumeroSequenciaCtrl>";

                    Retorno = ProcessaEventoCtrl(Evento, ref Continua, TempoLocalizacao, NumSeq);
                    sComp = sComp + Retorno;

                    sComp += " </TeleEvento>";
                }
                catch (Exception er)
                {
                    qtdEventosErro++;
                    sComp = "";
                    WSLog.saveLOG("PackXMLTeleEventoCtrl Erro=" + er.Message + " NumSeq=" + NumSeq.ToString() + "Evento=" + Evento);
                }

            }
            if (Retorno == "")
                return "";

            return sComp;
        }

        /// <summary>
        /// Wraps an already built fragment in a TeleEvento with NumeroSequenciaCtrlImport; Evento
        /// is inserted as is, with no parsing or escaping.
        /// </summary>
        public static string PackXMLTeleEventoCtrlImport(string Evento, string NumSeq)
        {
            WSLog.saveLOG("PackXMLTeleEventoCtrl NumSeq=" + NumSeq.ToString() + "Evento=" + Evento);
            string sComp = "";
            sComp = " <TeleEvento> ";
            sComp = sComp + "<NumeroSequenciaCtrlImport>" + NumSeq + "</NumeroSequenciaCtrlImport>";

            sComp = sComp + Evento;

            sComp += " </TeleEvento>";
            
            return sComp;
        }



    }
}
