/*
 * Finds stored pending documents by external id or by agenda, and deletes a pending document with
 * its lines. Deletion opens its own connection and removes each document's lines before the
 * document itself.
 */
using Faturacao.DBASE.Models.Documentos;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ServiceStack.OrmLite;

namespace Faturacao.DBASE.Services.Documentos
{
    public partial class DocumentosPendentesCCService
    {
        /// <summary>
        /// The stored pending document with this external id, or null.
        /// </summary>
        public DocumentoPendenteCC GetDocumento(string IdDoc)
        {
            // When several records share the external id, only the first is returned.
            // GetIdAgendaDoDocumento uses this as its last lookup, after sales documents and
            // receipts.
            return Get<DocumentoPendenteCC>(x => x.ExternalIDdoc == IdDoc).FirstOrDefault();
        }

        public List<DocumentoPendenteCC> GetDocumentosAgenda(int IdAgenda)
        {
            return Get<DocumentoPendenteCC>(x => x.IdAgenda == IdAgenda);
        }

        /// <summary>
        /// Deletes the pending document with this external id and its lines.
        /// </summary>
        public void DeleteDocumento(string IdDoc)
        {
            using (IDbConnection db = DBFactory.Open())
            {
                // Every record with this external id is deleted, not only the first one that
                // GetDocumento returns.
                foreach (var doc in db.Select<DocumentoPendenteCC>(x => x.ExternalIDdoc == IdDoc))
                {
                    // The lines are found by the header's internal ID and deleted before the
                    // header, so no line is left pointing at a removed document.
                    foreach (var linha in db.Select<LinhaDocumentoPendenteCC>(x => x.DocumentoPendenteCCID == doc.ID))
                        db.DeleteById<LinhaDocumentoPendenteCC>(linha.ID);
                    db.DeleteById<DocumentoPendenteCC>(doc.ID);
                }
            }
        }
    }
}
