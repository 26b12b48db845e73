/*
 * Reads and writes document observation records, opening and disposing a session from
 * DB.GetSession inside each method. Save performs an upsert keyed on Id and hands back the same
 * object it received. The Get overloads return either the record for one document or every record.
 * GetIdsDocComObservacoes collects the ids of documents whose observation text is filled in, so
 * callers can check a document in a single set lookup.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection.Emit;
using SisoDb;
using Faturacao;
using Newtonsoft.Json;
using Faturacao.ExternalServices.Domain;
using Faturacao.DAL;

namespace Faturacao.API.V1
{
    public class APIDocumentoObservacoes : API
    {
        private string CnnStr = "";
        
        public APIDocumentoObservacoes(string identCnn)
            : base(identCnn)
        {
                CnnStr = identCnn;
         }
        
        public DocumentoObservacoes Save(DocumentoObservacoes docObs)
        {
            using (var Dbss = DB.GetSession())
            {
                // Existence is checked by Id, not IdDoc, so saving a new object for a document
                // that already has observations inserts a second record.
                if (Dbss.Exists<DocumentoObservacoes>(docObs.Id))
                    Dbss.Update(docObs);
                else
                {
                    Dbss.Insert(docObs);
                }
            }
            return docObs;
        }

        public DocumentoObservacoes Get(string IdDoc)
        {
            using (var Dbss = DB.GetSession())
            {
                // When nothing matches, DefaultIfEmpty supplies a single null, so the result is
                // null. When several records share the IdDoc, only the first in query order is
                // returned.
                return Dbss.Query<DocumentoObservacoes>().Where(x => x.IdDoc == IdDoc).ToList<DocumentoObservacoes>().DefaultIfEmpty().FirstOrDefault();
            }
        }
        public List<DocumentoObservacoes> Get()
        {
            using (var Dbss = DB.GetSession())
            {
                return Dbss.Query<DocumentoObservacoes>().ToList<DocumentoObservacoes>();
            }
        }
        public HashSet<string> GetIdsDocComObservacoes()
        {
            using (var Dbss = DB.GetSession())
            {
                // Records with a null or empty Observacao are left out, so a document whose text
                // was cleared is not listed.
                List<DocumentoObservacoes> Lista = Dbss.Query<DocumentoObservacoes>().Where(x => x.Observacao != null && x.Observacao != "").ToList<DocumentoObservacoes>();
                // The set collapses repeats: two records for document "A" give one entry.
                return new HashSet<string>(Lista.Select(x => x.IdDoc));
            }
        }
    }
}
