using System.Collections.Generic;
using System.Data;
using System.Linq;
using Faturacao.DBASE.Models.Documentos;
using ServiceStack.OrmLite;

namespace Faturacao.DBASE.Services.Documentos
{
    public partial class DocumentosLiquidacaoService
    {
        /// <summary>
        /// The stored receipt with this external id, or null.
        /// </summary>
        public DocumentoDeLiquidacao GetDocumento(string IdDoc)
        {
            return Get<DocumentoDeLiquidacao>(x => x.ExternalIDRecibo == IdDoc).FirstOrDefault();
        }

        public bool ExisteDoc(string IdDoc)
        {
            return GetDocumento(IdDoc) != null;
        }

        public List<DocumentoDeLiquidacao> GetDocumentosAgenda(int IdAgenda)
        {
            return Get<DocumentoDeLiquidacao>(x => x.IdAgenda == IdAgenda);
        }

        /// <summary>
        /// The lines of the receipt with this external id.
        /// </summary>
        public List<LinhaDocumentoDeLiquidacao> GetLinhasDocumento(string IdRecibo)
        {
            return Get<LinhaDocumentoDeLiquidacao>(x => x.ExternalIDRecibo == IdRecibo);
        }

        /// <summary>
        /// The external ids of the receipts that settle any of the given documents.
        /// </summary>
        public HashSet<string> GetIdsLiquidacoesDocumento(List<string> LstIdsDocs)
        {
            var linhas = Get<LinhaDocumentoDeLiquidacao>(x => LstIdsDocs.Contains(x.IdDocOrig));
            return new HashSet<string>(linhas.Select(x => x.ExternalIDRecibo));
        }

        /// <summary>
        /// Deletes the receipt with this external id and its lines.
        /// </summary>
        public void DeleteRecibo(string IdDoc)
        {
            using (IDbConnection db = DBFactory.Open())
            {
                foreach (var rec in db.Select<DocumentoDeLiquidacao>(x => x.ExternalIDRecibo == IdDoc))
                {
                    foreach (var linha in db.Select<LinhaDocumentoDeLiquidacao>(x => x.DocumentoDeLiquidacaoID == rec.ID))
                        db.DeleteById<LinhaDocumentoDeLiquidacao>(linha.ID);
                    db.DeleteById<DocumentoDeLiquidacao>(rec.ID);
                }
            }
        }
    }
}
