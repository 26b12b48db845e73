/*
 * Persists sales documents, their lines and fine records through the base service's generic Get,
 * Save and DeleteAll helpers. Saving a document first runs CheckDates on it. Cancelling a document
 * reloads it, flags it and saves it again through the same save path. Two lookups turn fine
 * records into dictionaries, keyed either by the generated fine document or by its origin
 * document.
 */
using Faturacao.DBASE.Models.Documentos;
using System.Collections.Generic;

namespace Faturacao.DBASE.Services.Documentos
{
    public partial class DocumentosVendaService : BaseService
    {
        public List<DocumentoDeVenda> GetDocumentos()
        {
            return Get<DocumentoDeVenda>();
        }
        public List<LinhaDocumentoDeVenda> GetLinhasDocumentos()
        {
            return Get<LinhaDocumentoDeVenda>();
        }

        public DocumentoDeVenda SaveDocumento(DocumentoDeVenda p, string Utilizador)
        {
            // CheckDates runs before Save on every document save, including the one made by
            // AnulaDocumento.
            p.CheckDates();
            return Save(p, Utilizador);
        }

        public void RemoveAllDocumentosVenda()
        {
            // Lines are deleted before their documents, because DeleteAll<DocumentoDeVenda> on its
            // own leaves the lines in place.
            RemoveAllLinhasDocVenda();
            DeleteAll<DocumentoDeVenda>();
        }


        public LinhaDocumentoDeVenda SaveLinhaDocumento(LinhaDocumentoDeVenda p, string Utilizador)
        {
            return Save(p, Utilizador);
        }

        public void RemoveAllLinhasDocVenda()
        {
            DeleteAll<LinhaDocumentoDeVenda>();
        }

        /// <summary>
        /// Returns true both when the document was flagged as cancelled and when the lookup found
        /// nothing; any exception during the lookup or save is caught and reported as false.
        /// </summary>
        public bool AnulaDocumento(string IdDoc, string Utilizador)
        {
            try
            {
                var doc = GetDocumento(IdDoc);
                if (doc == null)
                    return true;
                doc.Anulado = true;
                SaveDocumento(doc, Utilizador);
                return true;
            }
            catch
            {
                return false;
            }
        }


        public Dictionary<string, string> GetDictIdMulta_IdDocOrigem(List<string> lstIdDocsMulta)
        {
            var resp = new Dictionary<string, string>();
            var lstMultas = GetDocumentosMultaIds(lstIdDocsMulta);
            if (lstMultas == null)
                return resp;
            else
            {
                foreach(var doc in lstMultas)
                {
                    // The indexer assignment means a repeated generated-fine id keeps the origin
                    // of the last record read.
                    resp[doc.IDdocMultaGerada] = doc.IDdocOrigMulta;
                }
            }

            return resp;
        }

        public Dictionary<string, string> GetDictIdDocOrigem_IdMulta(List<string> lstIdDocsMulta)
        {
            var resp = new Dictionary<string, string>();
            var lstMultas = GetDocumentosMultaIds(lstIdDocsMulta);
            if (lstMultas == null)
                return resp;
            else
            {
                foreach (var doc in lstMultas)
                {
                    // Here the origin id is the key, so when one origin has several fines only the
                    // last one's id is kept.
                    resp[doc.IDdocOrigMulta] = doc.IDdocMultaGerada;
                }
            }

            return resp;
        }


        public List<DocumentoMulta> GetDocumentosMulta()
        {
            return Get<DocumentoMulta>();
        }

        public DocumentoMulta SaveDocumentoMulta(DocumentoMulta p, string Utilizador)
        {
            return Save(p, Utilizador);
        }
    }
}
