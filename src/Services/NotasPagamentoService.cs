/*
 * Builds payment-note views from agenda lines that link a sales document to a credit note.
 * GetDocumentosIds loads the agenda lines for the requested ids. It batches lookups of generated
 * payment references, linked documents and credit notes into dictionaries keyed by document id. It
 * then emits one NotaPagamento per line whose two documents are both found. GetDocumento is the
 * single-id form.
 */
using Faturacao.DBASE;
using Faturacao.DBASE.Models;
using Faturacao.DBASE.Models.Agenda;
using Faturacao.DBASE.Models.Documentos;
using Faturacao.DBASE.Models.Multibanco;
using Faturacao.DBASE.Services.Agendas;
using Faturacao.DBASE.Services.Documentos;
using Faturacao.Helpers;
using PdfSharp.Pdf;
using ServiceStack.Text;
using System.Collections.Generic;
using System.Linq;
using Faturacao.DBASE.Models.Documentos;
using Faturacao.ExternalServices.Domain;
using Faturacao.DBASE.Services.Multibanco;
using InovarMais.Core.Shared;

namespace Faturacao.Services
{
    /// <summary>
    /// NotasPagamentoService
    /// </summary>
    public class NotasPagamentoService
    {
        /// <summary>
        /// GetDocumento
        /// </summary>
        /// <param name="IdDoc"></param>
        /// <returns></returns>
        public NotaPagamento GetDocumento(string IdDoc)
        {
            // An id can yield several notes, one per agenda line; only the first is returned, and
            // null when none is found.
            List<NotaPagamento> Lst = GetDocumentosIds(new List<string>() { IdDoc });
            if (Lst.Count == 0) return null;

            return Lst.First();

        }
        /// <summary>
        /// GetDocumentosIds
        /// </summary>
        /// <param name="LstIdDocs"></param>
        /// <returns></returns>
        public List<NotaPagamento> GetDocumentosIds(List<string> LstIdDocs)
        {
            List<NotaPagamento> Lst = new List<NotaPagamento>();
            // An empty list returns at once without any query; a null list throws.
            if (LstIdDocs.Count == 0) return Lst;

            AgendaService ag = new AgendaService();
            List<LinhaAgenda> LstDocsAg = ag.GetLinhasAgendasComNotasCredito(LstIdDocs);

            List<string> LstLinhasAgConsulta = LstDocsAg.Select(x => x.IDdoc).Distinct().ToList();
            ReferenciasDocService rds = new ReferenciasDocService();
            // Reference lookup keyed by the agenda line's IDdoc; lines without a reference take
            // the credit note's total below.
            Dictionary<string, ReferenciaGeradaDocFat> DcRef = rds.DaDicIdDocMBDoDocumento(LstLinhasAgConsulta);

            DocumentosVendaService dvs = new DocumentosVendaService();
            List<DocumentoDeVenda> LstDocsAssociados = dvs.GetDocumentosIdsNotasPagamento(LstLinhasAgConsulta);
            Dictionary<string, DocumentoDeVenda> DcDocsAssociados = new Dictionary<string, DocumentoDeVenda>();
            foreach (var d in LstDocsAssociados)
            {
                DocumentoDeVenda doc = (DocumentoDeVenda)d;
                // Keyed by ExternalIDdoc because agenda lines refer to documents by that id; if
                // two documents share it, the later one wins.
                DcDocsAssociados[doc.ExternalIDdoc] = doc;
            }
            // Drops agenda lines whose linked document was not returned, so the credit-note query
            // below only asks for notes that can be used.
            LstDocsAg = LstDocsAg.FindAll(x => DcDocsAssociados.ContainsKey(x.IDdoc));

            List<string> LstIdDocNC = LstDocsAg.Select(x => x.IdDocNC).Distinct().ToList();
            List<DocumentoDeVenda> LstNxDoc = dvs.GetDocumentosIds(LstIdDocNC);

            Dictionary<string, DocumentoDeVenda> DcDocumentoNC = new Dictionary<string, DocumentoDeVenda>();
            foreach (var d in LstNxDoc)
            {
                DocumentoDeVenda doc = (DocumentoDeVenda)d;
                DcDocumentoNC[doc.ExternalIDdoc] = doc;
            }

            var cnn = BaseService.DBFactory.ConnectionString;
            foreach (LinhaAgenda linha in LstDocsAg)
            {
                if (!DcDocsAssociados.ContainsKey(linha.IDdoc)) continue;
                if (!DcDocumentoNC.ContainsKey(linha.IdDocNC)) continue;
                string ReferenciaGerada = "";
                decimal Valor = 0;

                DocumentoDeVenda DocNotaCredito = DcDocumentoNC[linha.IdDocNC];
                // A stored reference's total takes priority, else the credit note's total.
                // Example: reference total 100.00 and credit note 80.00 gives 100.00; without a
                // reference, 80.00. ValorTotalReferenciaGerada.Value throws if the stored total is
                // null.
                if (DcRef.ContainsKey(linha.IDdoc))
                {
                    var r = DcRef[linha.IDdoc];
                    ReferenciaGerada = r.ReferenciaGerada;
                    Valor = r.ValorTotalReferenciaGerada.Value;
                }
                else
                {
                    Valor = (decimal)DocNotaCredito.ValorTotal;
                }
                
                DocumentoDeVenda DocFaturaNormal = DcDocsAssociados[linha.IDdoc];

                // The invoice is listed first and the credit note second.
                List<NotaPagamento.DocumentoAssociado> docsAssociados = new List<NotaPagamento.DocumentoAssociado>();

                docsAssociados.Add(new NotaPagamento.DocumentoAssociado(DocFaturaNormal.GetDescricaoDoc(), (decimal)DocFaturaNormal.ValorTotal, DocFaturaNormal.ExternalIDdoc, DocFaturaNormal.CodEntidade, DocFaturaNormal.NIFEntidade, DocFaturaNormal.TipoDoc, DocFaturaNormal.TipoDocExternal, DocFaturaNormal.Serie, DocFaturaNormal.Numero, DocFaturaNormal.NomeEntidade));
                docsAssociados.Add(new NotaPagamento.DocumentoAssociado(DocNotaCredito.GetDescricaoDoc(), (decimal)DocNotaCredito.ValorTotal, DocNotaCredito.ExternalIDdoc, DocNotaCredito.CodEntidade, DocNotaCredito.NIFEntidade, DocNotaCredito.TipoDoc, DocNotaCredito.TipoDocExternal, DocNotaCredito.Serie, DocNotaCredito.Numero, DocNotaCredito.NomeEntidade));


                // The note takes the invoice's identity and customer data but the credit note's
                // date, and DataDocumento.Value throws if that date is null. The entity comes from
                // ERVMZHelper.EntidadeDaData1, not from either document.
                NotaPagamento nota = new NotaPagamento(DocFaturaNormal.ExternalIDdoc, DocNotaCredito.DataDocumento.Value, Valor, DocFaturaNormal.NomeEntidade, DocFaturaNormal.GetDescricaoDoc(), DocFaturaNormal.CodEntidade, DocFaturaNormal.TipoDocExternal, DocFaturaNormal.Serie, DocFaturaNormal.Numero, DocFaturaNormal.NIFEntidade, DocFaturaNormal.CreatedOn, ERVMZHelper.EntidadeDaData1(), ReferenciaGerada ,docsAssociados);
                Lst.Add(nota);
            }

            return Lst;
        }

    }
}
