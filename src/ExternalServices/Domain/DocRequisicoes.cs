/*
 * Holds one document line used for requisitions and converts between it and a log name of the form
 * REQ_ + NomeDoc + _ + IdLinha. GetNomeParaLinhaLOG builds that name, and the two static methods
 * split it back into its document name and its line id.
 */
using System;

namespace Faturacao.ExternalServices.Domain
{
    public class DocRequisicoes
    {
        public const string PREFIX_LOG = "REQ_";
        public string IdDoc { get; set; }
        public string Entidade { get; set; }
        public string Nome { get; set; }
        public string NIF { get; set; }
        public string TipoDoc { get; set; }
        public string Serie { get; set; }
        public int NumDoc { get; set; }
        public string Artigo { get; set; }
        public string NomeArtigo { get; set; }
        public string NomeDoc { get; set; }
        public double TotalLinha { get; set; }
        public double TotalDoc { get; set; }
        public DateTime DataDoc { get; set; }
        public string IdLinha { get; set; }

        public DocRequisicoes(string idDoc, string entidade, string nome, string nif, string tipoDoc, string serie,
            int numDoc, string artigo, string nomeArtigo, string nomeDoc, double totalLinha, double totalDoc,
            DateTime dataDoc, string idLinha)
        {
            Entidade = entidade;
            Nome = nome;
            NIF = nif;
            TipoDoc = tipoDoc;
            Serie = serie;
            NumDoc = numDoc;
            Artigo = artigo;
            NomeArtigo = nomeArtigo;
            NomeDoc = nomeDoc;
            TotalLinha = totalLinha;
            TotalDoc = totalDoc;
            DataDoc = dataDoc;
            IdDoc = idDoc;
            IdLinha = idLinha;
        }

        public DocRequisicoes()
        {
        }

        /// <summary>
        /// For NomeDoc "FA1" and IdLinha "42" the result is "REQ_FA1_42"; an underscore inside
        /// either value makes the name unreadable by the two parsers below.
        /// </summary>
        public string GetNomeParaLinhaLOG()
        {
            return PREFIX_LOG + NomeDoc + "_" + IdLinha;
        }

        public static string GetIdLinhaFromNomeLOG(string nomeLog)
        {
            // Nome esta como REQ_ + NOMEBD_QUERYID e REQ_ + NOMEDOC_IDLINHA
            if (string.IsNullOrEmpty(nomeLog) || !nomeLog.StartsWith(PREFIX_LOG))
                return "";
            // Splitting "REQ_FA1_42" gives REQ, FA1 and 42, so index 2 is the line id; any other
            // part count, such as one caused by an extra underscore, yields an empty string.
            string[] parts = nomeLog.Split('_');
            if (parts.Length != 3) return "";
            return parts[2];
        }

        public static string GetNomeReqFromNomeLOG(string nomeLog)
        {
            if (string.IsNullOrEmpty(nomeLog) || !nomeLog.StartsWith(PREFIX_LOG))
                return "";
            // Same checks as GetIdLinhaFromNomeLOG, but returns the middle part, "FA1" in that
            // example.
            string[] parts = nomeLog.Split('_');
            if (parts.Length != 3) return "";
            return parts[1];
        }
    }
}
