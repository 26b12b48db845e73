/*
 * Reads, saves and clears pending current-account documents and their lines through BaseService
 * helpers, and voids a document either by deleting it or by zeroing its total.
 */
using Faturacao.DBASE.Models.Documentos;
using System.Collections.Generic;
using ServiceStack.OrmLite;

namespace Faturacao.DBASE.Services.Documentos
{
    public partial class DocumentosPendentesCCService : BaseService
    {
        public List<DocumentoPendenteCC> GetDocumentos()
        {
            return Get<DocumentoPendenteCC>();
        }
        public List<LinhaDocumentoPendenteCC> GetLinhasDocumentos()
        {
            return Get<LinhaDocumentoPendenteCC>();
        }
        public DocumentoPendenteCC SaveDocumento(DocumentoPendenteCC p, string Utilizador)
        {
            // CheckDates runs before every document save made here, including the one from
            // AnulaDocumento; line saves don't call it.
            p.CheckDates();
            return Save(p, Utilizador);
        }
        public void RemoveAllDocumentos()
        {
            // Lines are deleted before documents, so clearing documents also clears every line.
            RemoveAllLinhasDoc();
            DeleteAll<DocumentoPendenteCC>();
        }
        public LinhaDocumentoPendenteCC SaveLinhaDocumento(LinhaDocumentoPendenteCC p, string Utilizador)
        {
            return Save(p, Utilizador);
        }
        public void RemoveAllLinhasDoc()
        {
            DeleteAll<LinhaDocumentoPendenteCC>();
        }

        /// <summary>
        /// Returns false instead of throwing when the delete, lookup or save fails; when apagaDoc
        /// is false and no document matches IdDoc, nothing changes and it still returns true.
        /// </summary>
        public bool AnulaDocumento(string IdDoc, bool apagaDoc, string utilizadorLog)
        {
            try
            {
                if (apagaDoc)
                {
                    DeleteDocumento(IdDoc);
                }
                else
                {
                    DocumentoPendenteCC d = GetDocumento(IdDoc);
                    if(d != null)
                    {
                        d.ValorTotal = 0;
                        SaveDocumento(d, utilizadorLog);
                    }
                }
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
