/*
 * Reads, appends to and saves the observation text of documents through APIDocumentoObservacoes
 * for one connection identity. The constructor also loads access record 1, falling back to an
 * empty record with an empty WsUrl.
 */
using Faturacao.API.V1;
using Faturacao.API.V2;
using Faturacao.ExternalServices.Domain;
using System;

namespace Faturacao.Services
{
    public class DocumentosObservacoesService
    {
        private APIDocumentoObservacoes APIDocsObs;
        private AcessoAoServico ApiAcesso;
        private AcessoServico DadosAcesso;

        private string CnnIdent;

        public DocumentosObservacoesService(string cnnIdent)
        {
            CnnIdent = cnnIdent;
            APIDocsObs = new APIDocumentoObservacoes(CnnIdent);
            ApiAcesso = new AcessoAoServico(CnnIdent);
            DadosAcesso = ApiAcesso.Get(1);
            if (DadosAcesso == null)
                DadosAcesso = new AcessoServico(0, "", "", "", false, false);
            if (DadosAcesso.WsUrl == null)
                DadosAcesso.WsUrl = "";
        }

        public DocumentoObservacoes GetObservacoes(string IdDoc)
        {
            DocumentoObservacoes result = APIDocsObs.Get(IdDoc);

            // With no stored record, returns a blank one already tied to IdDoc, so the caller can
            // fill it in and save it.
            if (result == null)
                return new DocumentoObservacoes() { IdDoc = IdDoc };
            else
                return result;
        }

        public void AtualizaObservacoes(string IdDoc, string Observ)
        {
            DocumentoObservacoes d = APIDocsObs.Get(IdDoc);
            if (d == null)
            {
                d = new DocumentoObservacoes() { IdDoc = IdDoc, Observacao = Observ };
            }
            else
            {
                // The check is a substring match, so adding "pago" is skipped if the stored text
                // already contains "pago parcial".
                if (d.Observacao.Contains(Observ))
                    return;
                // New text goes on its own line after the existing observations.
                d.Observacao += Environment.NewLine + Observ;
            }
            SaveObservacao(d);
        }

        public DocumentoObservacoes SaveObservacao(DocumentoObservacoes obsDoc)
        {
            return APIDocsObs.Save(obsDoc);
        }
    }
}
