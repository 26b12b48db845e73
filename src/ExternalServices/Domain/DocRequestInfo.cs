/*
 * Carries the result of one document request as settable properties, built either with defaults or
 * with every value given at once.
 */
using ServiceStack.DataAnnotations;

namespace Faturacao.ExternalServices.Domain
{
    public class DocRequestInfo
    {
        public string TipoDoc { set; get; }
        public string Serie { set; get; }
        public int Numero { set; get; }
        public string IDdoc { set; get; }
        public string LinhaAgGuid { set; get; }
        public string Mensagem { set; get; }
        public bool Sucesso { set; get; }
        public double Valor { set; get; }

        /// <summary>
        /// Strings start empty rather than null and Sucesso starts true, so a fresh instance reads
        /// as a success; Numero and Valor stay zero.
        /// </summary>
        public DocRequestInfo()
        {
            TipoDoc = "";
            Serie = "";
            IDdoc = "";
            LinhaAgGuid = "";
            Mensagem = "";
            Sucesso = true;
        }

        /// <summary>
        /// Copies each argument unchecked, so null strings passed here stay null.
        /// </summary>
        public DocRequestInfo(string LinhaAgGuid, string IDdoc, string TipoDoc,string Serie, int Numero, double Valor, string Mensagem, bool Sucesso)
        {
            this.IDdoc = IDdoc;
            this.TipoDoc = TipoDoc;
            this.Serie = Serie;
            this.Numero = Numero;
            this.LinhaAgGuid = LinhaAgGuid;
            this.Mensagem = Mensagem;
            this.Sucesso = Sucesso;
            this.Valor = Valor;
        }
    }
}
