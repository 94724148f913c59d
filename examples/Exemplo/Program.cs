using System;
using UtilsRoot;

namespace Exemplo
{
    //Faz o que o host faz: cada linha da entrada padrão é um post de rastreador, e escreve o XML do teleevento
    class Program
    {
        static void Main()
        {
            CProcessaEvento.VerificaLocalizacao = "S";
            CProcessaEvento.ObtemCidadeRegiao = "S";
            string Post;
            int NumSeq = 0;
            while ((Post = Console.ReadLine()) != null)
            {
                bool Continua = true;
                Console.WriteLine(CProcessaEvento.PackXMLTeleEvento(Post, (++NumSeq).ToString(), ref Continua, 10));
            }
        }
    }
}
