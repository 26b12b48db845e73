using System;
using System.Collections.Generic;
using System.Linq;
using Faturacao.DBASE.Models.Documentos;
using Faturacao.ExternalServices.Domain;

namespace Faturacao.DBASE.Services.Documentos
{
    public partial class DocumentosGeralService
    {
        /// <summary>
        /// The external ids of the documents marked as uncollectible.
        /// </summary>
        public HashSet<string> GetIdsDocsIncobraveis()
        {
            return new HashSet<string>(Get<DocumentoIncobravel>().Select(x => x.ExternalIDdoc));
        }

        /// <summary>
        /// The agenda a stored document (sale, receipt or pending) belongs to; 0 when it is in none.
        /// </summary>
        public int GetIdAgendaDoDocumento(string IdDoc)
        {
            var venda = new DocumentosVendaService().GetDocumento(IdDoc);
            if (venda != null && venda.IdAgenda > 0)
                return venda.IdAgenda;
            var recibo = new DocumentosLiquidacaoService().GetDocumento(IdDoc);
            if (recibo != null && recibo.IdAgenda > 0)
                return recibo.IdAgenda;
            var pendente = new DocumentosPendentesCCService().GetDocumento(IdDoc);
            if (pendente != null && pendente.IdAgenda > 0)
                return pendente.IdAgenda;
            return 0;
        }

        /// <summary>
        /// The settlement lines of the stored receipts, by the id of the document each settles. Cancelled receipts
        /// (marked Deleted) do not count.
        /// </summary>
        public Dictionary<string, List<LinhasLiquidacao>> GetDcIdDocsRecibos()
        {
            var dc = new Dictionary<string, List<LinhasLiquidacao>>();
            var dls = new DocumentosLiquidacaoService();
            var recibos = dls.GetDocumentos().FindAll(x => !x.Deleted).ToDictionary(x => x.ID);
            foreach (var lin in dls.GetLinhasDocumentos())
            {
                if (string.IsNullOrEmpty(lin.IdDocOrig) || !recibos.ContainsKey(lin.DocumentoDeLiquidacaoID))
                    continue;
                var rec = recibos[lin.DocumentoDeLiquidacaoID];
                if (!dc.ContainsKey(lin.IdDocOrig))
                    dc.Add(lin.IdDocOrig, new List<LinhasLiquidacao>());
                dc[lin.IdDocOrig].Add(new LinhasLiquidacao(lin.ExternalID, rec.ExternalIDRecibo, "", rec.CodEntidade, rec.TipoDoc, rec.Serie, rec.NumDoc,
                    rec.DataDoc ?? rec.CreatedOn, rec.Valor, lin.ValorRecebido, lin.ValorPendente, lin.TipoDocOrig, lin.SerieOrig, lin.NumDocOrig, lin.IdDocOrig,
                    rec.ModifiedOnExternal ?? rec.CreatedOn));
            }
            return dc;
        }

        /// <summary>
        /// The settings of a series of a document type, or null.
        /// </summary>
        public SerieConfig GetSerieConfig(string tipoDoc, string serie)
        {
            return Get<SerieConfig>(x => x.TipoDoc == tipoDoc && x.Serie == serie).FirstOrDefault();
        }

        public List<SerieConfig> GetListaSerieConfig(bool enviarPorEmail)
        {
            return Get<SerieConfig>(x => x.PermiteEnvioPorEmail == enviarPorEmail);
        }

        public List<SerieConfig> GetListaSerieConfigMostraContaCorrente(bool mostrar)
        {
            return Get<SerieConfig>(x => x.MostrarNaContaCorrente == mostrar);
        }
    }
}
