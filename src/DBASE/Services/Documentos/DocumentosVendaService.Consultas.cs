using Faturacao.DBASE.Models.Documentos;
using System.Collections.Generic;
using System.Linq;

namespace Faturacao.DBASE.Services.Documentos
{
    public partial class DocumentosVendaService
    {
        /// <summary>
        /// The stored sales document with this external id, or null.
        /// </summary>
        public DocumentoDeVenda GetDocumento(string IdDoc)
        {
            return Get<DocumentoDeVenda>(x => x.ExternalIDdoc == IdDoc).FirstOrDefault();
        }

        public DocumentoDeVenda GetDocumento(string TipoDoc, string Serie, int Numero)
        {
            return Get<DocumentoDeVenda>(x => x.TipoDoc == TipoDoc && x.Serie == Serie && x.Numero == Numero).FirstOrDefault();
        }

        public bool ExisteDoc(string IdDoc)
        {
            return GetDocumento(IdDoc) != null;
        }

        /// <summary>
        /// The sales documents issued from an agenda (IdAgenda set).
        /// </summary>
        public List<DocumentoDeVenda> GetDocumentosAgenda()
        {
            return Get<DocumentoDeVenda>(x => x.IdAgenda > 0);
        }

        public List<DocumentoDeVenda> GetDocumentosAgenda(int IdAgenda)
        {
            return Get<DocumentoDeVenda>(x => x.IdAgenda == IdAgenda);
        }

        public List<DocumentoDeVenda> GetDocumentosAgenda(List<int> LstIdsAgendas)
        {
            return Get<DocumentoDeVenda>(x => LstIdsAgendas.Contains(x.IdAgenda));
        }

        /// <summary>
        /// The sales documents issued from an agenda whose type is one of the given codes.
        /// </summary>
        public List<DocumentoDeVenda> GetDocumentosAgendaTipoDoc(List<string> LstTiposDoc)
        {
            return Get<DocumentoDeVenda>(x => x.IdAgenda > 0 && LstTiposDoc.Contains(x.TipoDoc));
        }

        public List<DocumentoDeVenda> GetDocumentosIds(List<string> LstIdsDocs)
        {
            return Get<DocumentoDeVenda>(x => LstIdsDocs.Contains(x.ExternalIDdoc));
        }

        /// <summary>
        /// Of the given documents, those issued as payment notes.
        /// </summary>
        public List<DocumentoDeVenda> GetDocumentosIdsNotasPagamento(List<string> LstIdsDocs)
        {
            return Get<DocumentoDeVenda>(x => x.NotaPagamento && LstIdsDocs.Contains(x.ExternalIDdoc));
        }

        /// <summary>
        /// The fine records of the given generated fine documents.
        /// </summary>
        public List<DocumentoMulta> GetDocumentosMultaIds(List<string> lstIdDocsMulta)
        {
            return Get<DocumentoMulta>(x => lstIdDocsMulta.Contains(x.IDdocMultaGerada));
        }
    }
}
