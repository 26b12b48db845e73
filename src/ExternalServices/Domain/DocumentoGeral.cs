/*
 * Describes a document's identity and owning entity, set once through a constructor that takes all
 * nine values, and builds a readable label for it in GetDescricaoDoc.
 */
using System;

namespace Faturacao.ExternalServices.Domain
{
    public class DocumentoGeral
    {
        private string m_ExternalIDdoc;
        public String ExternalIDdoc
        {
            get { return m_ExternalIDdoc; }
            set { m_ExternalIDdoc = value; }
        }

        private string m_CodEntidade;
        public String CodEntidade
        {
            get { return m_CodEntidade; }
            set { m_CodEntidade = value; }
        }

        private string m_NomeEntidade;
        public String NomeEntidade
        {
            get { return m_NomeEntidade; }
            set { m_NomeEntidade = value; }
        }

        private string m_NIFEntidade;
        public String NIFEntidade
        {
            get { return m_NIFEntidade; }
            set { m_NIFEntidade = value; }
        }

        private string m_TipoDoc;
        public String TipoDoc
        {
            get { return m_TipoDoc; }
            set { m_TipoDoc = value; }
        }

        private string m_TipoDocExternal;
        public String TipoDocExternal
        {
            get { return m_TipoDocExternal; }
            set { m_TipoDocExternal = value; }
        }

        private string m_Serie;
        public String Serie
        {
            get { return m_Serie; }
            set { m_Serie = value; }
        }

        private int m_Numero;
        public int Numero
        {
            get { return m_Numero; }
            set { m_Numero = value; }
        }

        /// <summary>
        /// Set from the constructor's notaPagamento argument; it decides whether GetDescricaoDoc
        /// rewrites the label.
        /// </summary>
        private bool m_NotaPagmento;
        public Boolean NotaPagmento
        {
            get { return m_NotaPagmento; }
            set { m_NotaPagmento = value; }
        }

        public DocumentoGeral(string externalIDdoc, string codEntidade, string nomeEntidade, string nifEntidade, string tipoDoc,
                                    string tipoDocExternal, string serie, int numero, bool notaPagamento)
        {
            ExternalIDdoc = externalIDdoc;
            CodEntidade = codEntidade;
            NomeEntidade = nomeEntidade;
            NIFEntidade = nifEntidade;
            TipoDoc = tipoDoc;
            TipoDocExternal = tipoDocExternal;
            Serie = serie;
            Numero = numero;
            NotaPagmento = notaPagamento;
        }

        /// <summary>
        /// Uses TipoDocExternal as the type prefix when it has text, otherwise TipoDoc, then
        /// appends Serie and Numero. For example, TipoDoc "FT", an empty TipoDocExternal, Serie "A"
        /// and Numero 12 give "FT A/12", while TipoDocExternal "FR" gives "FR A/12". A null Serie
        /// concatenates as empty, giving "FT /12".
        /// </summary>
        public string GetDescricaoDoc()
        {
            string documento = "";
            if (string.IsNullOrEmpty(TipoDocExternal))
                documento = TipoDoc + " " + Serie + "/" + Numero;
            else
                documento = TipoDocExternal + " " + Serie + "/" + Numero;

            // Only when the NotaPagmento flag is true is the label passed to
            // NotaPagamento.GetNomeDoc, whose return value then replaces it as the result.
            if (NotaPagmento)
                documento = NotaPagamento.GetNomeDoc(documento);
            return documento;
        }
    }
}
