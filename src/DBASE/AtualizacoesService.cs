/*
 * Runs one-off data updates against the database at most once per process. The constructor
 * registers each update under a key. Run then loads the access record with id 1 and passes it,
 * with the key, to every registered handler. Each handler looks up a generic log under its key and
 * works only when none exists, then writes that log, so later runs skip it. A static flag guarded
 * by a static lock keeps Run from repeating the work, even when several instances or threads call
 * it.
 */
using System;
using System.Collections.Generic;
using InovarMais.Core;

namespace Faturacao.DBASE
{
    /// <summary>
    /// Classe para atualizar a BD, sempre que existir nova informaçao a atualizar na BD
    /// serviço execultado apenas 1 vez no APP
    /// </summary>
    public class AtualizacoesService
    {
        private string _cnnIdent;
        /// <summary>
        /// Maps each update key to its handler. The key is also the log key that marks the update
        /// done, and in the document-type update it is the ModifiedBy value written by the SQL.
        /// </summary>
        Dictionary<string, Action<string, AcessoServico>> dictAtualizacoes = null;
        /// <summary>
        /// Shared by all instances and set only after every handler has run. When no access record
        /// is found it stays false, so a later Run retries.
        /// </summary>
        private static bool runned = false;
        private static Object gate = new Object();

        public AtualizacoesService(string cnnIdent)
        {

            _cnnIdent = cnnIdent;

            //Faz registo das funçoes de atualizaçao
            this.dictAtualizacoes = new Dictionary<string, Action<string, AcessoServico>>();
            // A new update needs a new unique key here. A key that already has a log makes its
            // handler do nothing.
            dictAtualizacoes["Inovar_ATv1"] = (x, y) => VerificaAtualizacaoTiposDocumentos(x, y);
            dictAtualizacoes["Inovar_ATv4"] = (x, y) => VerificaServidorSMTP(x, y);
        }

        public void Run()
        {
            // Quick check without taking the lock. The second check inside the lock stops a thread
            // that waited for the lock from repeating updates finished by the thread ahead of it.
            if (AtualizacoesService.runned)
                return;
            lock (AtualizacoesService.gate)
            {
                if (AtualizacoesService.runned)
                    return;
                API.V1.AcessoAoServico aas = new API.V1.AcessoAoServico(_cnnIdent);
                var acesso = aas.Get(1);
                // Returning here leaves runned false, so the next call to Run tries again.
                if (acesso == null) return;
                foreach (var key in dictAtualizacoes.Keys)
                {
                    // Every handler receives the same acesso object, so changes one handler makes
                    // to it are visible to the handlers called after it.
                    dictAtualizacoes[key](key, acesso);
                }
                AtualizacoesService.runned = true;
            }
        }

        /// <summary>
        /// Runs once per key. It marks every document type active and copies Tipo into CodTipoDoc
        /// where needed. It may replace or prune the list, then saves the record. Finally it syncs
        /// TipoDoc from TipoDocExternal in three tables and writes the log.
        /// </summary>
        public void VerificaAtualizacaoTiposDocumentos(string keyAtualizacao, AcessoServico acesso)
        {
            var svc = new Logs.LogsService();
            var log = svc.GetLogGenerico(keyAtualizacao);
            if (log == null)
            {
                // existe alguma alteração aos tipos de documento, para processar apenas 1 vez, cria um Log Generico
                API.V1.AcessoAoServico aas = new API.V1.AcessoAoServico(_cnnIdent);

                // predefinidos novos tipos documentos
                foreach (var tipDoc in acesso.TipoDocs)
                {
                    tipDoc.Ativo = true;
                    // For example, Tipo "FT" with CodTipoDoc "FAC" gives CodTipoDoc "FT". A null
                    // or empty Tipo leaves CodTipoDoc unchanged.
                    if (tipDoc.Tipo != tipDoc.CodTipoDoc && !String.IsNullOrEmpty(tipDoc.Tipo))
                        tipDoc.CodTipoDoc = tipDoc.Tipo;
                }

                // Temporário - Apresentar a lista de tipos de documentos a que o cliente tinha acesso
                if (acesso.Nif == "600063500")
                {
                    // For this one NIF the whole list is replaced by four fixed types, which
                    // discards the entries prepared in the loop above.
                    acesso.TipoDocs.Clear();
                    acesso.TipoDocs.Add(new ConfigTipoDoc("FAC", "FAC", "Fatura", "", ExternalServices.Domain.ModuloFaturacao.Vendas, ExternalServices.TipoDoc.Fatura, "D", true));
                    acesso.TipoDocs.Add(new ConfigTipoDoc("FAP", "FAP", "Fatura", "", ExternalServices.Domain.ModuloFaturacao.Vendas, ExternalServices.TipoDoc.Fatura, "D", false));
                    acesso.TipoDocs.Add(new ConfigTipoDoc("NCR", "NCR", "Nota de crédito", "", ExternalServices.Domain.ModuloFaturacao.Vendas, ExternalServices.TipoDoc.NotaCredito, "C", true));
                    acesso.TipoDocs.Add(new ConfigTipoDoc("REC", "REC", "Recibo", "", ExternalServices.Domain.ModuloFaturacao.ContaCorrente, ExternalServices.TipoDoc.Recibo, "C", true));
                }

                // Documentos a ocultar nos documentos de conta corrente
                if (acesso.OcultarTipoFAC_RGC)
                {
                    // Removes only internal current-account documents coded RGC or FAC. A FAC in
                    // the sales module is kept.
                    acesso.TipoDocs.RemoveAll(x => 
                        x.TipoIdent == ExternalServices.TipoDoc.DocInterno &&
                        x.Modulo == ExternalServices.Domain.ModuloFaturacao.ContaCorrente &&
                        (x.CodTipoDoc == "RGC" || x.CodTipoDoc == "FAC")
                    );
                }

                // An exception from here or from the queries below skips the log write, so the
                // whole method runs again on a later Run.
                aas.Save(acesso);

                // ignora a validaçao do utilizador
                var SQLFA = "UPDATE dbo.faturacao_documentoDeVenda SET ModifiedBy=@keyAtualizacao, ModifiedOn=GETDATE(), TipoDoc=TipoDocExternal WHERE TipoDoc <> TipoDocExternal AND ISNULL(TipoDocExternal,'')<>''";
                SQL.X(_cnnIdent, SQLFA, SQL.Parameter("keyAtualizacao", keyAtualizacao));
                SQLFA = "UPDATE dbo.faturacao_documentoDeLiquidacao SET ModifiedBy=@keyAtualizacao, ModifiedOn=GETDATE(), TipoDoc=TipoDocExternal WHERE TipoDoc <> TipoDocExternal AND ISNULL(TipoDocExternal,'')<>''";
                SQL.X(_cnnIdent, SQLFA, SQL.Parameter("keyAtualizacao", keyAtualizacao));
                SQLFA = "UPDATE dbo.FATURACAO_DocumentoPendenteCC SET ModifiedBy=@keyAtualizacao, ModifiedOn=GETDATE(), TipoDoc=TipoDocExternal WHERE TipoDoc <> TipoDocExternal AND ISNULL(TipoDocExternal,'')<>''";
                SQL.X(_cnnIdent, SQLFA, SQL.Parameter("keyAtualizacao", keyAtualizacao));

                // Written last, so the key counts as done only after the save and all three
                // updates succeeded.
                svc.GravaLogGeneralizado("0", "", keyAtualizacao, "Atualizaçao dos tipos de documentos", "Atualizacao");
            }
        }

        public void VerificaAtualizacaoIZIpay(string keyAtualizacao, AcessoServico acesso)
        {
        }

        public void VerificaAtualizacaoMultibanco(string keyAtualizacao, AcessoServico acesso)
        {
        }

        /// <summary>
        /// Changes the stored SMTP host only when it exactly matches the old value, and saves only
        /// in that case. The log is written either way, so this check runs once per key.
        /// </summary>
        public void VerificaServidorSMTP(string keyAtualizacao, AcessoServico acesso)
        {

            var svc = new Logs.LogsService();
            var log = svc.GetLogGenerico(keyAtualizacao);
            if (log == null)
            {
                API.V1.AcessoAoServico aas = new API.V1.AcessoAoServico(_cnnIdent);

                if (acesso.EmailSMTP == "smtp-antigo.example")
                {
                    acesso.EmailSMTP = "mail.servidor.example";
                    aas.Save(acesso);
                }
                svc.GravaLogGeneralizado("0", "", keyAtualizacao, "Atualizaçao servidor SMTP de smtp-antigo.example para mail.servidor.example", "Atualizacao");
            }      

        }


    }
}
