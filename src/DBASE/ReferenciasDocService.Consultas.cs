using Faturacao.DBASE.Models;
using System.Collections.Generic;
using System.Linq;

namespace Faturacao.DBASE
{
    public partial class ReferenciasDocService
    {
        /// <summary>
        /// The Multibanco reference generated for the document, with its amounts and entity; null when it has none.
        /// </summary>
        public ReferenciaGeradaDocFat DaInfoReferenciaMBDoDocumento(string IDDoc)
        {
            return ReadAll().FirstOrDefault(x => x.IDDoc == IDDoc);
        }

        /// <summary>
        /// The Multibanco reference generated for the document, or "" when it has none.
        /// </summary>
        public string DaReferenciaMBDoDocumento(string IDDoc)
        {
            var r = DaInfoReferenciaMBDoDocumento(IDDoc);
            return r == null ? "" : r.ReferenciaGerada ?? "";
        }

        /// <summary>
        /// The generated references of the documents that have one, by document id.
        /// </summary>
        public Dictionary<string, ReferenciaGeradaDocFat> DaDicIdDocMBDoDocumento(List<string> LstIdsDocs)
        {
            var dic = new Dictionary<string, ReferenciaGeradaDocFat>();
            foreach (var r in ReadAll().Where(x => LstIdsDocs.Contains(x.IDDoc)))
            {
                if (!dic.ContainsKey(r.IDDoc))
                    dic.Add(r.IDDoc, r);
            }
            return dic;
        }

        public Dictionary<string, string> DaDicIdDocReferenciaMBDoDocumento(List<string> LstIdsDocs)
        {
            return DaDicIdDocMBDoDocumento(LstIdsDocs).ToDictionary(x => x.Key, x => x.Value.ReferenciaGerada ?? "");
        }

        /// <summary>
        /// The documents of the given references generated in the given year, by reference (as given: the spaces
        /// between digit groups do not matter).
        /// </summary>
        public Dictionary<string, string> GetDocumntosDasReferencias(List<string> LstReferencias, int Ano)
        {
            var porRef = new Dictionary<string, string>();
            foreach (var r in ReadAll().Where(x => x.Data.Year == Ano && !string.IsNullOrEmpty(x.ReferenciaGerada)))
            {
                var chave = r.ReferenciaGerada.Replace(" ", "");
                if (!porRef.ContainsKey(chave))
                    porRef.Add(chave, r.IDDoc);
            }
            var dic = new Dictionary<string, string>();
            foreach (var referencia in LstReferencias)
            {
                var chave = referencia.Replace(" ", "");
                if (porRef.ContainsKey(chave))
                    dic[referencia] = porRef[chave];
            }
            return dic;
        }

        /// <summary>
        /// The whole stored records of the given references.
        /// </summary>
        public List<ReferenciaGeradaDocFat> GetDocumentosCompletosDasReferenciasEupago(List<string> LstReferencias)
        {
            return ReadAll().Where(x => LstReferencias.Contains(x.ReferenciaGerada)).ToList();
        }
    }
}
