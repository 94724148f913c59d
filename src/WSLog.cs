/*
 * Appends each message to WSLog.txt in the application base directory as one line: a millisecond
 * timestamp, the level in brackets, then the text; saveLOG always writes level 0.
 */
using System;
using System.IO;

namespace UtilsRoot
{
    //Grava as mensagens do serviço em WSLog.txt, no diretório base da aplicação
    class WSLog
    {
        /// <summary>
        /// Serialises appends from threads of this process.
        /// </summary>
        private static readonly object Trava = new object();

        public static void saveLOG(string Mensagem)
        {
            GravaLog(0, Mensagem);
        }

        public static void GravaLog(int Nivel, string Mensagem)
        {
            string sArquivo = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WSLog.txt");
            lock (Trava)
            {
                File.AppendAllText(sArquivo, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " [" + Nivel.ToString() + "] " + Mensagem + Environment.NewLine);
            }
        }
    }
}
